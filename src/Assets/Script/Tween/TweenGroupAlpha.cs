/*
 * Tweens the required CanvasGroup's alpha from from to to, unclamped, following the base tween's
 * curve.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class TweenGroupAlpha : BaseTween
{
    [Range(0f, 1f)]
	public float from = 1;

    [Range(0f, 1f)]
    public float to = 1;

    private CanvasGroup group;

    protected override void OnInit()
    {
        group = GetComponent<CanvasGroup>();
    }

    protected override void Apply(float value)
    {
        group.alpha = Mathf.LerpUnclamped(from, to, value);
    }
}
