/*
 * Overwrites its transform's local y, and optionally x, with Perlin noise sampled along time and
 * scaled by heightScale and widthScale. Because PerlinNoise returns roughly 0 to 1, y stays near 0
 * to heightScale. CameraManager disables this component while airborne.
 */
using UnityEngine;

public class CameraNoise : MonoBehaviour 
{
	private Transform xForm;
	public float heightScale = 1.0f;
	public float widthScale = 1.0f;
	public float yfrequency = 1.0f;
	public float xfrequency = 1.0f;
	public bool verticalNoise = true;
	public bool horizontalNoise;

	private void Awake()
	{
		xForm = transform;
	}

	void Update()
	{
		float height = heightScale * Mathf.PerlinNoise(Time.time * yfrequency, 0.0f); 
		float width = widthScale * Mathf.PerlinNoise(Time.time * xfrequency, 0.0f);
		Vector3 pos = xForm.localPosition;
		if (verticalNoise)
		{
			pos.y = height;
		}
		if (horizontalNoise)
		{
			pos.x = width;
		}
		xForm.localPosition = pos; 
	}

}
