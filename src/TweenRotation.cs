/*
 * Interpolates Euler angles from from to to and applies them as local rotation. With a Rigidbody
 * present, it forces FixedUpdate and applies the rotation in world space through MoveRotation.
 */
using UnityEngine;

public class TweenRotation : BaseTween {

	private Transform xForm;
    private Rigidbody rBody;
    public Vector3 from;
	public Vector3 to;
    public TweenRotation()
    {

    }

    protected override void OnInit()
    {
        xForm = transform;
        if (Application.isPlaying)
        {
            rBody = GetComponent<Rigidbody>();
            if (rBody != null)
            {
                if (updateType != UpdateType.FixedUpdate) updateType = UpdateType.FixedUpdate;
            }
        }
    }

    protected override void Apply(float value)
    {
        // Each Euler component is lerped separately, so a turn from 0 to 270 passes 135 at value
        // 0.5 rather than taking the shorter way.
        Quaternion result = Quaternion.Euler(Vector3.LerpUnclamped(from, to, value));
        if (rBody == null)
            xForm.localRotation = Quaternion.Euler(Vector3.LerpUnclamped(from, to, value));
        else
            rBody.MoveRotation(xForm.parent == null ? result : xForm.parent.rotation * result);
    }

}
