/*
 * Pushes a vehicle's rigidbody along the reversed average mesh normal of this volume while the
 * vehicle stays inside. It pushes at most once per physics step, and only the volume the vehicle
 * entered last applies force.
 */
using UnityEngine;

/// <summary>
/// 루프 주행시 차체가 밀리지 않도록 붙여주는 영역 스크립트
/// </summary>
public class LoopStickingVolume : MonoBehaviour
{
	public static int currentForceMeshIndex = -1;

	private int siblingIndex;
	private bool processedStay;
	private Vector3 normalAverage = Vector3.zero;
	private Rigidbody carRB;

	void Awake ()
	{
		// BlueLoopPieceVolume, BlueLoopPieceVolume ... 순으로 차례대로 생성해야 한다.
		siblingIndex = transform.GetSiblingIndex ();
		var normals = GetComponent<MeshFilter>().mesh.normals;

		foreach (var normal in normals)
		{
			// Negated so the summed direction points against the mesh's outward normals.
			normalAverage -= transform.TransformDirection(normal);
		}

		normalAverage /= normals.Length;
		normalAverage.Normalize();
	}

	void OnTriggerEnter (Collider col)
	{
		if (col.gameObject.layer != LayerMask.NameToLayer("Vehicle"))
			return;
		
		carRB = col.GetComponentInParent<Rigidbody>();
		currentForceMeshIndex = siblingIndex;
	}

	void OnTriggerStay (Collider col)
	{
		if (col.gameObject.layer != LayerMask.NameToLayer("Vehicle"))
			return;

		if (currentForceMeshIndex != siblingIndex)
			return;

		// Cleared every FixedUpdate, so the push happens at most once per physics step even if
		// several vehicle colliders report a stay.
		if (processedStay)
			return;
		
		carRB.AddForce(normalAverage * 10000f);
		processedStay = true;
	}

	void FixedUpdate()
	{
		processedStay = false;
	}
}
