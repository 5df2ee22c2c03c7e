// Stand-in for the Unity engine (UnityEngine): Renderer and its kinds, Light, LensFlare, LOD, LODGroup. Written from the callers in src/.
// Nothing is drawn: renderers keep their materials and settings; bounds come from the mesh as Unity computes them.
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats = new Material[0];   // replaced, never changed in place

        public bool enabled { get; set; } = true;

        // No cameras draw here: a renderer counts as seen while it would be drawn (enabled, in an active object).
        public bool isVisible { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public Material[] sharedMaterials
        {
            get { return (Material[])mats.Clone(); }
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set
            {
                var m = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1];
                m[0] = value;
                mats = m;
            }
        }

        // As Unity: reading material(s) replaces each shared material by an instance owned by this renderer.
        Material Instanced(Material m)
        {
            if (m == null || ReferenceEquals(m.owner, this)) return m;
            var copy = new Material(m);
            copy.name = m.name + " (Instance)";
            copy.owner = this;
            return copy;
        }

        public Material material
        {
            get
            {
                if (mats.Length == 0) return null;
                sharedMaterial = Instanced(mats[0]);
                return mats[0];
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                mats = Array.ConvertAll(mats, Instanced);
                return (Material[])mats.Clone();
            }
            set { sharedMaterials = value; }
        }

        // World-space box around the local bounds, as Unity reports it.
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = local.center, e = local.extents;
                var b = new Bounds(m.MultiplyPoint3x4(c + new Vector3(-e.x, -e.y, -e.z)), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return b;
            }
        }

        /// <summary>
        /// LineRenderer, TrailRenderer and SpriteRenderer keep this zero-size box, so their world
        /// bounds are a point at the object's origin. Unity's bounds enclose the line points, the
        /// trail or the sprite.
        /// </summary>
        internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds()
        {
            MeshFilter f = GetComponent<MeshFilter>();
            return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : base.LocalBounds();
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];

        public int positionCount
        {
            get { return points.Length; }
            set { var p = new Vector3[Math.Max(0, value)]; Array.Copy(points, p, Math.Min(points.Length, p.Length)); points = p; }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            var p = (Vector3[])points.Clone();
            p[index] = position;
            points = p;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public sealed class LensFlare : Behaviour { }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
    }

    public class LODGroup : Component
    {
        LOD[] levels = new LOD[0];

        static LOD Copy(LOD l)
        {
            return new LOD { screenRelativeTransitionHeight = l.screenRelativeTransitionHeight, renderers = l.renderers == null ? new Renderer[0] : (Renderer[])l.renderers.Clone() };
        }

        public void SetLODs(LOD[] lods) { levels = Array.ConvertAll(lods ?? new LOD[0], Copy); }
        public LOD[] GetLODs() { return Array.ConvertAll(levels, Copy); }
    }
}
