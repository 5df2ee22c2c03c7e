/*
 * Draws an Image's sprite as a single quad and stores an edge band in each vertex's second UV
 * channel for the material. The band's width follows how many sprite texels fall on each screen
 * pixel. A null sprite falls back to the base Image mesh.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Sprites;

public class SdfImage : Image
{
    /// <summary>
    /// Multiplies the texel-per-pixel ratio to give the half-width of the band around edge.
    /// </summary>
    const float softness = 0.125f;
    const float edge = 0.5f;
    /// <summary>
    /// Caps the half-width so the band (edge - pxr, edge + pxr) stays between 0.01 and 0.99.
    /// </summary>
    const float aaMax = 0.49f;

	/// <summary>
	/// A multiplier on the antialiasing. Useful, for example,
	/// if you want to boost the antialiasing on a zoomed-in
	/// image to make it look better when zoomed out.
	/// </summary>
    public float antiAliasScale = 1f;
    
    //This is copied from parent class. In a cleaner implementation, we could use inheritance here.
    static readonly Vector4 s_DefaultTangent = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
    static readonly Vector3 s_DefaultNormal = Vector3.back;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        if (overrideSprite == null)
        {
            base.OnPopulateMesh(vh);
            return;
        }

        Vector4 dd = GetDrawingDimensions(preserveAspect);
        Vector4 uv = DataUtility.GetOuterUV(overrideSprite);
        Vector2 tex = overrideSprite.rect.size;
        Vector4 pad = DataUtility.GetPadding(overrideSprite);
        tex.x -= (pad.x + pad.z);
        tex.y -= (pad.y + pad.w);

        // Both diagonals ignore padding on the texture side; scale is in screen pixels after the
        // canvas scale and antiAliasScale.
        float texd = tex.magnitude;
        float scale = new Vector3(dd.z - dd.x, dd.w - dd.y).magnitude * canvas.scaleFactor * antiAliasScale;
        // For a 256x256 sprite drawn at 256x256, pxr is 0.125, giving (0.375,0.625); drawn at
        // 64x64, the value 0.5 is capped at 0.49.
        float pxr = Mathf.Min(aaMax, softness * texd / scale);
        Vector2 sfuv = new Vector2(edge - pxr, edge + pxr);
        Color32 color32 = color;
        vh.Clear();
        vh.AddVert(new Vector3(dd.x, dd.y), color32, new Vector2(uv.x, uv.y), sfuv, s_DefaultNormal, s_DefaultTangent);//TL, 
        vh.AddVert(new Vector3(dd.x, dd.w), color32, new Vector2(uv.x, uv.w), sfuv, s_DefaultNormal, s_DefaultTangent);//BL, 
        vh.AddVert(new Vector3(dd.z, dd.w), color32, new Vector2(uv.z, uv.w), sfuv, s_DefaultNormal, s_DefaultTangent);//BR, 
        vh.AddVert(new Vector3(dd.z, dd.y), color32, new Vector2(uv.z, uv.y), sfuv, s_DefaultNormal, s_DefaultTangent);//TR, 
        vh.AddTriangle(0, 1, 2);
        vh.AddTriangle(2, 3, 0);
    }

    Vector4 GetDrawingDimensions(bool shouldPreserveAspect)
    {
        Vector4 padding = overrideSprite == null ? Vector4.zero : DataUtility.GetPadding(overrideSprite);
        Vector2 size = overrideSprite == null ? Vector2.zero : new Vector2(overrideSprite.rect.width, overrideSprite.rect.height);

        Rect r = GetPixelAdjustedRect();
        int spriteW = Mathf.RoundToInt(size.x);
        int spriteH = Mathf.RoundToInt(size.y);

        // Padding expressed as fractions of the sprite's size, giving the inner rectangle's edges
        // from 0 to 1.
        var v = new Vector4(
                padding.x / spriteW,
                padding.y / spriteH,
                (spriteW - padding.z) / spriteW,
                (spriteH - padding.w) / spriteH);

        // For a 200x100 sprite in a 100x100 rect, the height shrinks to 50 and y moves by 50 times
        // pivot.y, so the spare space splits according to the pivot.
        if (shouldPreserveAspect && size.sqrMagnitude > 0.0f)
        {
            var spriteRatio = size.x / size.y;
            var rectRatio = r.width / r.height;

            if (spriteRatio > rectRatio)
            {
                var oldHeight = r.height;
                r.height = r.width * (1.0f / spriteRatio);
                r.y += (oldHeight - r.height) * rectTransform.pivot.y;
            }
            else
            {
                var oldWidth = r.width;
                r.width = r.height * spriteRatio;
                r.x += (oldWidth - r.width) * rectTransform.pivot.x;
            }
        }

        // Maps the padding fractions into the adjusted rect, giving xMin, yMin, xMax and yMax in
        // local coordinates.
        v = new Vector4(
                r.x + r.width * v.x,
                r.y + r.height * v.y,
                r.x + r.width * v.z,
                r.y + r.height * v.w
                );

        return v;
    }
}
