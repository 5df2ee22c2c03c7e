// Stand-in for the Unity engine (UnityEngine): RenderSettings, QualitySettings, Terrain and its data, Gizmos. Written from the callers in src/.
// Nothing is drawn: the settings keep their values; gizmos are editor drawing and do nothing.
namespace UnityEngine
{
    public sealed class RenderSettings : Object
    {
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; } = 0f;
        public static float fogEndDistance { get; set; } = 300f;
        public static Material skybox { get; set; }
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
    }

    public sealed class QualitySettings : Object
    {
        public static float shadowDistance { get; set; } = 150f;
    }

    public sealed class TreePrototype
    {
        public GameObject prefab { get; set; }
    }

    public sealed class SplatPrototype
    {
        public Texture2D texture { get; set; }
        public Texture2D normalMap { get; set; }
        public Vector2 tileSize { get; set; } = new Vector2(15f, 15f);
        public Vector2 tileOffset { get; set; }
        public Color specular { get; set; }
        public float metallic { get; set; }
        public float smoothness { get; set; }
    }

    public sealed class TerrainData : Object
    {
        TreePrototype[] trees = new TreePrototype[0];
        SplatPrototype[] splats = new SplatPrototype[0];

        public TreePrototype[] treePrototypes { get { return (TreePrototype[])trees.Clone(); } set { trees = value == null ? new TreePrototype[0] : (TreePrototype[])value.Clone(); } }
        public SplatPrototype[] splatPrototypes { get { return (SplatPrototype[])splats.Clone(); } set { splats = value == null ? new SplatPrototype[0] : (SplatPrototype[])value.Clone(); } }

        // No terrain renderer: there is nothing to rebuild from the prototypes.
        public void RefreshPrototypes() { }
    }

    public sealed class Terrain : Behaviour
    {
        // The first active terrain, as Unity finds it.
        public static Terrain activeTerrain { get { return FindObjectOfType<Terrain>(); } }

        public TerrainData terrainData { get; set; }
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
