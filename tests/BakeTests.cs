/*
 * Checks the vertex-colour tools through their public entry points. VertexFilter recolours a mesh
 * by theme flags, bakes several transformed meshes into one with optional lighting, and builds and
 * merges skinned meshes. LodFilter sorts child renderers into an LODGroup, and VertexBakeConfig
 * saves baked meshes and reads them back in a fresh instance. The inputs come from Triangle, whose
 * last vertex is always blue, so a test can tell recoloured vertices from untouched ones. The LOD
 * test reads the LODGroup only after EngineLoop.Step has run LodFilter's start-up.
 */
using UnityEngine;
using Xunit;

// J28: vertex colours recoloured by the theme's filters, meshes combined and light-baked, LODs sorted by name.
public class BakeTests : GameTest
{
    /// <summary>
    /// Builds a three-vertex mesh: the first two vertices get the given colour and the third is
    /// blue. All three normals point up, so a light from above reaches them at full strength.
    /// </summary>
    static Mesh Triangle(string name, Color color)
    {
        var mesh = new Mesh { name = name };
        mesh.vertices = new[] { Vector3.zero, Vector3.right, Vector3.forward };
        mesh.normals = new[] { Vector3.up, Vector3.up, Vector3.up };
        mesh.colors = new[] { color, color, Color.blue };
        mesh.SetIndices(new[] { 0, 1, 2 }, MeshTopology.Triangles, 0);
        return mesh;
    }

    [Fact]
    public void ThemeFiltersRecolourOnlyMatchingVertexColours()
    {
        // Grass is hue 0.2, saturation 0.8, value 0.5. The autumn flags are expected to move its
        // hue to 0.08 and leave its saturation at 0.8, as the asserts below check.
        Color grass = Color.HSVToRGB(0.2f, 0.8f, 0.5f);
        var filter = new GameObject("Tree").AddComponent<MeshFilter>();
        filter.sharedMesh = Triangle("Tree", grass);

        // GetFlags turns theme names into a flag set, and RebakeMesh puts a new mesh named with a
        // "_rebake" suffix into sharedMesh.
        VertexFilter.RebakeMesh(filter, VertexFilter.GetFlags(new[] { "autumn" }));

        Color[] colors = filter.sharedMesh.colors;
        Color.RGBToHSV(colors[0], out float h, out float s, out float v);
        Assert.Equal(0.08f, h, 3);
        Assert.Equal(0.8f, s, 3);
        // The blue vertex does not match the filter's colour, so it keeps its colour.
        Assert.Equal(Color.blue, colors[2]);
        Assert.Equal("Tree_rebake", filter.sharedMesh.name);

        var plain = new GameObject("Rock").AddComponent<MeshFilter>();
        plain.sharedMesh = Triangle("Rock", grass);
        // With no theme names there are no flags, so the grass colour comes through unchanged.
        VertexFilter.RebakeMesh(plain, VertexFilter.GetFlags(new string[0]));
        Assert.Equal(grass, plain.sharedMesh.colors[0]);
    }

    [Fact]
    public void BakeMeshCombinesTransformedAndLitMeshes()
    {
        // One bake source with lighting on is passed for both instances.
        var source = new VertexBakeConfig.BakeSource { light = true };
        var light = new LightBakeParams();
        // The light points straight up and is white, so a vertex's red channel is its normal's dot
        // product with up: 1 for an up normal and 0 for a sideways one.
        light.Set(Vector3.up, Color.white);
        // The second instance is moved 10 m along x and turned 90° about z. Its vertex (1,0,0)
        // becomes (0,1,0) and then (10,1,0), and its up normal becomes (-1,0,0).
        var instances = new[]
        {
            new CombineInstance { mesh = Triangle("A", Color.white), transform = Matrix4x4.identity },
            new CombineInstance { mesh = Triangle("B", Color.white), transform = Matrix4x4.TRS(new Vector3(10, 0, 0), Quaternion.Euler(0, 0, 90), Vector3.one) },
        };

        Mesh baked = VertexFilter.BakeMesh(instances, new[] { source }, VertexChannels.Colors | VertexChannels.Normals, 0, light);

        // The baked mesh has 3 + 3 vertices. The second triangle's indices are shifted by 3, which
        // makes 0 to 5.
        Assert.Equal(6, baked.vertexCount);
        Assert.True(baked.vertices[4] == new Vector3(10, 1, 0));
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, baked.GetIndices(0));
        // Vertex 3's normal was turned to left, so it is side-on to the up light and gets red 0.
        // That shows no ambient term is added.
        Assert.True(baked.normals[3] == Vector3.left);
        Assert.Equal(1f, baked.colors[0].r, 3);       // faces the light
        Assert.Equal(0f, baked.colors[3].r, 3);       // turned away from it, no ambient
    }

    [Fact]
    public void SkinnedMeshesTakePartsWithoutColoursOrNormals()
    {
        // This mesh has no colours and no normals, so the skinned mesh has to fill them in.
        var bare = new Mesh { name = "Bare" };
        bare.vertices = new[] { Vector3.zero, Vector3.right, Vector3.forward };
        bare.SetIndices(new[] { 0, 1, 2 }, MeshTopology.Triangles, 0);
        var instances = new[]
        {
            new CombineInstance { mesh = Triangle("A", Color.red), transform = Matrix4x4.identity },
            new CombineInstance { mesh = bare, transform = Matrix4x4.identity },
        };

        // The colours the bare mesh lacks come out white. Each instance becomes its own bone, so
        // the bare mesh's vertices (3 onwards) are weighted to bone 1.
        Mesh skinned = VertexFilter.CreateSkinnedMesh(instances, 0);
        Assert.Equal(Color.red, skinned.colors[0]);
        Assert.Equal(Color.white, skinned.colors[3]);
        Assert.Equal(1, skinned.boneWeights[3].boneIndex0);

        // Giving bare three default bone weights and one bind pose lets it be merged as an already
        // skinned mesh. The merged mesh has 6 + 3 = 9 vertices. Bare's vertices start at 6, and
        // their bone index is shifted past the skinned mesh's two bones to 2.
        bare.boneWeights = new BoneWeight[3];
        bare.bindposes = new[] { Matrix4x4.identity };
        Mesh combined = VertexFilter.CombineSkinnedMeshes(new[] { skinned, bare }, 0);
        Assert.Equal(9, combined.vertexCount);
        Assert.Equal(Color.white, combined.colors[6]);
        Assert.Equal(2, combined.boneWeights[6].boneIndex0);
    }

    [Fact]
    public void LodFilterSortsRenderersIntoLodsByName()
    {
        // The children are named _Mesh, _LOD1 and _LOD2, which LodFilter uses to choose each
        // renderer's LOD level.
        var root = new GameObject("Prop", typeof(LodFilter));
        foreach (string name in new[] { "Prop_Mesh", "Prop_LOD1", "Prop_LOD2" })
        {
            var child = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            child.GetComponent<MeshFilter>().sharedMesh = Triangle(name, Color.white);
            child.transform.SetParent(root.transform);
        }

        // The step runs LodFilter's start-up, which builds the LODGroup the asserts read.
        EngineLoop.Step();

        LOD[] lods = root.GetComponent<LODGroup>().GetLODs();
        Assert.Equal("Prop_Mesh", lods[0].renderers[0].name);
        Assert.Equal("Prop_LOD1", lods[1].renderers[0].name);
        Assert.Equal("Prop_LOD2", lods[2].renderers[0].name);
        // LOD0 switches at a larger screen height than LOD1, so the detailed mesh gives way first
        // as the object shrinks on screen.
        Assert.True(lods[0].screenRelativeTransitionHeight > lods[1].screenRelativeTransitionHeight);
    }

    [Fact]
    public void BakeConfigSavesBakedMeshesAndLoadsThemBack()
    {
        // Each call makes a new instance. The mesh found at 176 therefore has to come from the
        // saved bake, not from what the first instance holds in memory.
        VertexBakeConfig Config()
        {
            // As the engine loads the asset: serialized fields first, then OnEnable.
            var c = ScriptableObject.CreateInstance<VertexBakeConfig>();
            c.name = "PropBake";
            c.cacheVersion = "3";
            EngineLoop.CallMessage(c, "OnEnable", null);
            return c;
        }
        Mesh tree = Triangle("Tree", Color.green);
        VertexBakeConfig first = Config();
        // The theme is loaded before meshes are added to it.
        first.Load("Desert");
        first.AddMeshes("Desert", "Tree", new[] { tree });
        // Saves the bakes of all configs at once, through a static call.
        VertexBakeConfig.SaveAllBakes();

        Assert.True(Config().TryGetMeshes("Desert", "Tree", out Mesh[] loaded));
        Assert.Equal(tree.vertices, loaded[0].vertices);
        Assert.Equal(tree.colors32, loaded[0].colors32);
        Assert.Equal(tree.GetIndices(0), loaded[0].GetIndices(0));
        // A theme that was never baked gives false.
        Assert.False(Config().TryGetMeshes("Jungle", "Tree", out _));
    }
}
