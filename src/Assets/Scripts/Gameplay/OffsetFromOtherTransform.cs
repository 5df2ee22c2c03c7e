/*
 * Keeps this object at a fixed world offset from another object found by name. It retries the name
 * lookup each frame until the object exists; the frame it is found, the target is only stored, and
 * the offset applies from the next frame.
 */
using UnityEngine;

public class OffsetFromOtherTransform : MonoBehaviour {

    public string otherName = string.Empty;

    public Vector3 offset;

    Transform target;
    bool targetFound = false;
    Transform xform;

    private void Awake() {
        xform = transform;
    }

    void Start () {
        var targetObj = GameObject.Find(otherName);
        if(targetObj != null) {
            target = targetObj.transform;
            targetFound = true;
        }
    }
	
	// Update is called once per frame
	void Update () {
        if(!targetFound) {
            var targetObj = GameObject.Find(otherName);
            if(targetObj != null) {
                target = targetObj.transform;
                targetFound = true;
            }
            return;
        }

        xform.position = target.position + offset;
	}
}
