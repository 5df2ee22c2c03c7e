using UnityEngine;

// Turns the arm at its shoulder so that its hand reaches towards the target (a hand anchor on the steering wheel).
public class ArmIK : MonoBehaviour
{
	public Transform target;

	private Transform hand;

	private void Awake()
	{
		hand = transform;
		while ( hand.childCount > 0 )
			hand = hand.GetChild(0);
	}

	private void LateUpdate()
	{
		if ( target == null || hand == transform )
			return;

		Vector3 reach = hand.position - transform.position;
		Vector3 wanted = target.position - transform.position;
		transform.rotation = Quaternion.FromToRotation( reach, wanted ) * transform.rotation;
	}
}
