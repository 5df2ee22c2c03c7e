/*
 * Moves a RectTransform's pivot between fromPivot and toPivot; Vector2.Lerp clamps the value to 0
 * to 1, so easing overshoot does not carry through.
 */
using UnityEngine;

public class TweenUIPivot : BaseTween
{
    private RectTransform rectTransform;

    public Vector2 fromPivot;
    public Vector2 toPivot;

    public TweenUIPivot()
    {

    }

    protected override void OnInit()
    {
        rectTransform = transform as RectTransform;
    }

    protected override void Apply(float value)
    {
        rectTransform.pivot = Vector2.Lerp(fromPivot, toPivot, value);
    }

}
