// Stand-in for the Unity engine (UnityEngine): Mesh, MeshFilter, CombineInstance, BoneWeight, MeshTopology. Written from the callers in src/.
// Mesh keeps its vertex data for real; getters hand out copies and setters keep copies, as Unity does.
using System;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
        public float weight0 { get; set; }
        public float weight1 { get; set; }
        public float weight2 { get; set; }
        public float weight3 { get; set; }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        // Stored arrays are never changed in place (Instantiate copies a Mesh member by member).
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Color[] cols = new Color[0];
        Vector2[] uv0 = new Vector2[0];
        BoneWeight[] weights = new BoneWeight[0];
        Matrix4x4[] poses = new Matrix4x4[0];
        int[][] subIndices = { new int[0] };
        MeshTopology[] subTopology = { MeshTopology.Triangles };
        internal MeshFilter owner;

        public Mesh() { }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        T[] Channel<T>(T[] value, string what)
        {
            if (value == null || value.Length == 0) return new T[0];
            if (value.Length != verts.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return null;
            }
            return Copy(value);
        }

        public bool isReadable { get; private set; } = true;
        public int vertexCount { get { return verts.Length; } }
        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get { return Copy(verts); }
            set { verts = Copy(value); }
        }
        public Vector3[] normals
        {
            get { return Copy(norms); }
            set { norms = Channel(value, "normals") ?? norms; }
        }
        public Color[] colors
        {
            get { return Copy(cols); }
            set { cols = Channel(value, "colors") ?? cols; }
        }
        public Color32[] colors32
        {
            get { return Array.ConvertAll(cols, c => (Color32)c); }
            set { var c = Channel(value, "colors32"); if (c != null) cols = Array.ConvertAll(c, x => (Color)x); }
        }
        public Vector2[] uv
        {
            get { return Copy(uv0); }
            set { uv0 = Channel(value, "uv") ?? uv0; }
        }
        public BoneWeight[] boneWeights
        {
            get { return Copy(weights); }
            set { weights = Channel(value, "boneWeights") ?? weights; }
        }
        public Matrix4x4[] bindposes
        {
            get { return Copy(poses); }
            set { poses = Copy(value); }
        }

        public int subMeshCount { get { return subIndices.Length; } }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh < 0) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
            // The submesh list grows to reach any non-negative index, filling the new slots with
            // empty Triangles lists. Unity instead logs the out-of-bounds error for an index at or
            // above subMeshCount.
            int n = Math.Max(subIndices.Length, submesh + 1);
            var idx = new int[n][];
            var top = new MeshTopology[n];
            for (int i = 0; i < n; i++)
            {
                idx[i] = i < subIndices.Length ? subIndices[i] : new int[0];
                top[i] = i < subTopology.Length ? subTopology[i] : MeshTopology.Triangles;
            }
            // The indices are kept without being checked against vertexCount. Unity logs an error
            // for indices past the end of the vertices and does not set them.
            idx[submesh] = Copy(indices);
            top[submesh] = topology;
            subIndices = idx;
            subTopology = top;
            RecalculateBounds();
        }
        public int[] GetIndices(int submesh) { return Copy(subIndices[submesh]); }
        public uint GetIndexCount(int submesh) { return (uint)subIndices[submesh].Length; }
        public MeshTopology GetTopology(int submesh) { return subTopology[submesh]; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            for (int i = 1; i < verts.Length; i++) b.Encapsulate(verts[i]);
            bounds = b;
        }

        public void Clear() { Clear(true); }
        /// <summary>
        /// keepVertexLayout is ignored because there is no vertex layout here, so every channel is
        /// emptied and the mesh goes back to a single empty Triangles submesh.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0];
            norms = new Vector3[0];
            cols = new Color[0];
            uv0 = new Vector2[0];
            weights = new BoneWeight[0];
            poses = new Matrix4x4[0];
            subIndices = new[] { new int[0] };
            subTopology = new[] { MeshTopology.Triangles };
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        // No GPU here: the upload keeps the data; the flag is kept as Unity reports it.
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) isReadable = false; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // As Unity: the first get hands out an instance copy owned by this filter.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) { sharedMesh = new Mesh(); sharedMesh.owner = this; }
                else if (!ReferenceEquals(sharedMesh.owner, this))
                {
                    Mesh copy = Instantiate(sharedMesh);
                    copy.name = sharedMesh.name + " Instance";
                    copy.owner = this;
                    sharedMesh = copy;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }
}
