/*
 * Stretches an object between an anchor and a target. Each LateUpdate it moves to the anchor,
 * turns its forward axis toward the target and, when scale is on, sets its z scale to the distance
 * times lengthScale. Its x and y scale keep the width and height scales read once in Awake.
 */
using UnityEngine;

public class ScalingLengthLookAt : MonoBehaviour
{
    public Transform target;

    public Transform anchor;
    public bool useParentUp = true;
    public bool scale = true;

    public float widthScale = 1.0f;
    public float heightScale = 1.0f;
    public float lengthScale = 1.0f;
    
    private Vector3 currentScale;
    
	private Transform xForm;
	private Vector3 relativePos;

	private Quaternion newRotation;
	
	private void Awake() {
		xForm = transform;
		
		if (target == null) {
		    gameObject.SetActive(false);
		}
		
		currentScale = Vector3.one;

        currentScale.x = 1.0f * widthScale;
        currentScale.y = 1.0f * heightScale;
	}

    public void LateUpdate()
    { 
        xForm.position = anchor.position;

        relativePos = target.position - xForm.position;

        if (useParentUp) {
            newRotation = Quaternion.LookRotation (relativePos, xForm.parent.forward);
        } else {
            newRotation = Quaternion.LookRotation (relativePos);
        }

        xForm.rotation = newRotation;

        if (scale) {
            // Example: a target 4 units away with lengthScale 0.5 gives a z scale of 2.
            currentScale.z = Vector3.Distance(xForm.position, target.position) * lengthScale;

            xForm.localScale = currentScale;
        }
    }
}
