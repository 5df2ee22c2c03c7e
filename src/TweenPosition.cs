/*
 * Moves its object between from and to, or between from and from + to when toIsOffset is set. It
 * writes anchoredPosition plus local z for UI rects, uses MovePosition for a Rigidbody, and sets
 * localPosition otherwise.
 */
using UnityEngine;

public class TweenPosition : BaseTween
{
    public Vector3 from;
    public Vector3 to;
    public bool toIsOffset = false;

    private Transform xForm;
    private RectTransform rectForm;
    private Rigidbody rBody;

    public TweenPosition()
    {

    }

    protected override void OnInit()
    {
        xForm = transform;
        rectForm = xForm as RectTransform;

        if (Application.isPlaying)
        {
            rBody = GetComponent<Rigidbody>();
            if (rBody != null)
            {
                // In play mode, a Rigidbody forces FixedUpdate so MovePosition runs in the physics
                // step.
                if (updateType != UpdateType.FixedUpdate) updateType = UpdateType.FixedUpdate;
            }
        }
    }

    protected override void Apply(float value)
    {
        // LerpUnclamped lets eased values outside 0 to 1 overshoot. With from (1,0,0), to (2,0,0)
        // and toIsOffset set, the end is (3,0,0), and value 0.5 gives (2,0,0).
        var result = Vector3.LerpUnclamped(from, toIsOffset ? (from + to) : to, value);
        if (rectForm != null)
        {
            // anchoredPosition carries only x and y, so z is copied into localPosition separately.
            rectForm.anchoredPosition = result;
            if (GetComponent<RectTransform>().localPosition.z != result.z) {
                GetComponent<RectTransform>().localPosition = new Vector3(GetComponent<RectTransform>().localPosition.x, GetComponent<RectTransform>().localPosition.y, result.z);
            }
        }
        else
        if (rBody != null)
        {
            // MovePosition takes world space, so the local result is converted through the parent.
            rBody.MovePosition(xForm.parent == null ? result : xForm.parent.TransformPoint(result));
        }
        else
            xForm.localPosition = result;
    }
}
