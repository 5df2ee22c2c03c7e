using UnityEngine;

[ExecuteInEditMode]
public class SetTransformPosition : MonoBehaviour
{
    public Transform otherObject;
	private Transform xForm;

    // Use this for initialization
    void Awake()
    {
        xForm = transform;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Runs in edit mode too, so otherObject also follows this object in the editor.
        otherObject.position = xForm.position;
    }
}
