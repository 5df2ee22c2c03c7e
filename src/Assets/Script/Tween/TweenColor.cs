/*
 * Tweens the color of a UI Graphic or SpriteRenderer, or both, on the same object from from to to,
 * without clamping, so overshooting curves extrapolate.
 */
using UnityEngine;
using UnityEngine.UI;

public class TweenColor : BaseTween
{
	public Color from = Color.white;
    public Color to = Color.white;

    private Graphic graphic;
    private SpriteRenderer sprite;

    protected override void OnInit()
    {
        graphic = GetComponent<Graphic>();
        sprite = GetComponent<SpriteRenderer>();
    }

    protected override void Apply(float value)
    {
        if (graphic != null)
            graphic.color = Color.LerpUnclamped(from, to, value);
        if(sprite != null)
            sprite.color = Color.LerpUnclamped(from, to, value);
    }
}
