// Stand-in for the Unity engine (UnityEngine.UI): Graphic, MaskableGraphic, Image, Text, VertexHelper; and
// UnityEngine.Sprites.DataUtility. Written from the callers in src/. Graphics keep their values; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Graphic's OnPopulateMesh clears a VertexHelper and fills it with the four corners of its
    /// rectangle and two triangles. VertexHelper appends to parallel lists, and DataUtility maps a
    /// sprite's rect into 0..1 texture coordinates.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly Vector3 s_DefaultNormal = Vector3.back;
        static readonly Vector4 s_DefaultTangent = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);

        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public virtual bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        /// <summary>
        /// Always gives the plain rect, even on a pixel-perfect canvas, unlike Unity, which snaps
        /// it to pixels there.
        /// </summary>
        public Rect GetPixelAdjustedRect() { return rectTransform.rect; }

        // The mesh of the graphic: a quad over its rectangle in its colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            var v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);
            Color32 color32 = color;
            vh.Clear();
            vh.AddVert(new Vector3(v.x, v.y), color32, new Vector2(0f, 0f), Vector2.zero, s_DefaultNormal, s_DefaultTangent);
            vh.AddVert(new Vector3(v.x, v.w), color32, new Vector2(0f, 1f), Vector2.zero, s_DefaultNormal, s_DefaultTangent);
            vh.AddVert(new Vector3(v.z, v.w), color32, new Vector2(1f, 1f), Vector2.zero, s_DefaultNormal, s_DefaultTangent);
            vh.AddVert(new Vector3(v.z, v.y), color32, new Vector2(1f, 0f), Vector2.zero, s_DefaultNormal, s_DefaultTangent);
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        float fill = 1f;
        Sprite overrideSpriteValue;

        public Sprite sprite { get; set; }
        public Sprite overrideSprite
        {
            get { return overrideSpriteValue != null ? overrideSpriteValue : sprite; }
            set { overrideSpriteValue = value; }
        }
        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
        public bool preserveAspect { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    // The vertices and triangles a graphic fills in, kept in lists.
    public class VertexHelper
    {
        readonly List<Vector3> positions = new List<Vector3>();
        readonly List<Color32> colors = new List<Color32>();
        readonly List<Vector2> uv0s = new List<Vector2>();
        readonly List<Vector2> uv1s = new List<Vector2>();
        readonly List<Vector3> normals = new List<Vector3>();
        readonly List<Vector4> tangents = new List<Vector4>();
        readonly List<int> indices = new List<int>();


        public void Clear()
        {
            positions.Clear();
            colors.Clear();
            uv0s.Clear();
            uv1s.Clear();
            normals.Clear();
            tangents.Clear();
            indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent)
        {
            positions.Add(position);
            colors.Add(color);
            uv0s.Add(uv0);
            uv1s.Add(uv1);
            normals.Add(normal);
            tangents.Add(tangent);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }
    }
}

namespace UnityEngine.Sprites
{
    public sealed class DataUtility
    {
        // Padding: how far the sprite's rectangle reaches past its packed texture rectangle (left, bottom, right, top).
        public static Vector4 GetPadding(Sprite sprite)
        {
            // Always zero here, whatever the sprite; Unity works it out from the sprite's packed
            // texture rect.
            return Vector4.zero;
        }

        // The sprite's corners in its texture's 0..1 coordinates.
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            Texture2D tex = sprite.texture;
            if (tex == null || tex.width == 0 || tex.height == 0) return new Vector4(0f, 0f, 1f, 1f);
            Rect r = sprite.rect;
            return new Vector4(r.x / tex.width, r.y / tex.height, r.xMax / tex.width, r.yMax / tex.height);
        }
    }
}
