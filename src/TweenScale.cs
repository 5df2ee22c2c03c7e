/*
 * Sets localScale by unclamped interpolation between from and to, so eased values can overshoot;
 * both default to unit scale.
 */
using UnityEngine;

public class TweenScale : BaseTween {

    private Transform xForm;

    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public TweenScale()
    {

    }

    protected override void OnInit()
    {
        xForm = transform;
    }

    protected override void Apply(float value)
    {
        xForm.localScale = Vector3.LerpUnclamped(from, to, value);
    }
}
