/*
 * Each LateUpdate follows the target's transform. A missing target is looked up by targetName in
 * Start and again every frame, and nothing is copied on the frame it is found.
 */
using UnityEngine;

//copies the target's position (plus an offset) and rotation without being parented to it.

public class CopyTransform : MonoBehaviour {
	public Transform target;
	public string targetName;
	public Vector3 offset = Vector3.zero;
	Transform xForm;
	public bool copyRotation = true;
	public bool copyPosition = true;

	
	void Awake() {
		xForm = transform;
	}
	
	void Start () {
		if (target == null && !string.IsNullOrEmpty(targetName)) {
			GameObject obj = GameObject.Find(targetName);
			target = (obj != null) ? obj.transform : null;
		}
	}
	
	
	/// <summary>
	/// Running in LateUpdate lets the target finish its own movement for the frame before it is
	/// copied.
	/// </summary>
	void LateUpdate () {
		if (target == null) {
			if (!string.IsNullOrEmpty(targetName)) {
				GameObject obj = GameObject.Find(targetName);
				target = (obj != null) ? obj.transform : null;
			}
			return;
		}
		
		if (copyPosition) {
			// The offset is added along world axes, so it does not turn with the target.
			xForm.position = new Vector3(target.position.x + offset.x, target.position.y + offset.y, target.position.z + offset.z);
		}
		if (copyRotation) {
			xForm.rotation = target.rotation;
		}
	}
}
