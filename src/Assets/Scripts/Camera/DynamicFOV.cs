/*
 * Each LateUpdate sets the camera's field of view so that fovHeight world units at the target's
 * depth fill the view, clamped to minFov and maxFov. Without an assigned target, Awake uses the
 * Lookat component's target.
 */
using UnityEngine;

public class DynamicFOV : MonoBehaviour 
{
	private Camera myCamera;
	private Lookat lookAt;
	public Transform target;
	private Transform xForm;
	public float fovHeight = 2.0f;
	public float minFov = 35.0f;
	public float maxFov = 65.0f;

	private void Awake()
	{
		xForm = transform;
		myCamera = GetComponent<Camera>();
		if (target == null)
		{
			lookAt = GetComponent<Lookat>();
			if (lookAt != null)
			{
				target = lookAt.target;
			}
		}
	}

	private void LateUpdate()
	{
		UpdateFieldOfView();
	}

	private void UpdateFieldOfView()
	{
		Vector3 targetVector = target.position - xForm.position;
		float depth = Vector3.Dot(targetVector, xForm.forward);

		float angle = Mathf.Atan(fovHeight * 0.5f / depth);
		myCamera.fieldOfView = angle * 2 * Mathf.Rad2Deg;

		if (myCamera.fieldOfView > maxFov)
			myCamera.fieldOfView = maxFov;
		else if (myCamera.fieldOfView < minFov)
			myCamera.fieldOfView = minFov;
	}
}
