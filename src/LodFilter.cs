/*
 * Builds a three-level LOD setup for this object's LODGroup at start from its child mesh
 * renderers. Renderers whose names end in "_LOD1" or "_LOD2" go to that level and all others to
 * level 0. The first transition height grows with the largest renderer's bounds diagonal and is
 * scaled by rangeBias. Instances share a static scratch LOD array and lists, which are emptied
 * after each SetLODs call.
 */
using UnityEngine;

[RequireComponent(typeof(LODGroup))]
public class LodFilter : MonoBehaviour {
    [Range(0.01f, 10f)]
    public float rangeBias = 1;
    private const int numLods = 3;
    /// <summary>
    /// Shared by every instance, one bucket per LOD level; Start clears them after use so the next
    /// object starts from empty buckets.
    /// </summary>
    private static System.Collections.Generic.List<Renderer>[] lists = new System.Collections.Generic.List<Renderer>[]{
	    new System.Collections.Generic.List<Renderer>(),
	    new System.Collections.Generic.List<Renderer>(),
	    new System.Collections.Generic.List<Renderer>()
    };
    private static LOD[] lods = new LOD[numLods];

    private void Start() {
        Transform tr = transform;
        bool hasLODMesh = false;

        MeshRenderer[] renderers = tr.GetComponentsInChildren<MeshRenderer>();
        int numRenderers = renderers.Length;

        float largestRenderer = 0f;

        for (int i = 0; i < numRenderers; i++) {
            // The group is rebuilt only if at least one child carries an LOD suffix; otherwise the
            // LODGroup is left as it is.
            hasLODMesh |= IsLodMesh(renderers[i].gameObject.name);

            float size = renderers[i].bounds.size.magnitude;
            if (size > largestRenderer) {
                largestRenderer = size;
            }
        }

        if (hasLODMesh) {
            // Example: a largest diagonal of 50 gives (10 + 5) * 0.01 = 0.15, and with rangeBias 1
            // level 1 starts at 0.15 of screen height. The cap of 1 applies before the bias, so a
            // bias above 1 can push it past 1.
            float heightRatio = Mathf.Min(1f, (10f + largestRenderer * 0.1f) * 0.01f) * rangeBias;

            LODGroup group = tr.GetComponent<LODGroup>();
            if (!ReferenceEquals(group, null)) {
                lods[0].screenRelativeTransitionHeight = heightRatio;
                lods[1].screenRelativeTransitionHeight = heightRatio * 0.2f;
                // A height of 0 keeps the last level in use at any screen size instead of culling
                // the object.
                lods[2].screenRelativeTransitionHeight = 0f;

                for (int i = 0; i < numRenderers; i++) {
                    lists[GetLodIndex(renderers[i].gameObject.name)].Add(renderers[i]);
                }

                for (int i = 0; i < numLods; i++) {
                    lods[i].renderers = lists[i].ToArray();
                }

                group.SetLODs(lods);

                // Drops the renderer references and empties the static lists so the shared state
                // holds nothing between objects.
                for (int i = 0; i < numLods; i++) {
                    lods[i].renderers = null;
                    lists[i].Clear();
                }
            }
        }
    }

    private bool IsLodMesh(string name) {
        int len = name.Length;
        // Needs more than five characters, "_LOD", then a digit 1 or 2. Names ending in "_LOD0" or
        // "_LOD3", or exactly "_LOD1", do not count.
        return len > 5 && name[len - 5] == '_' && name[len - 4] == 'L' && name[len - 3] == 'O' && name[len - 2] == 'D' && name[len - 1] >= '1' && name[len - 1] <= '2';
    }

    private int GetLodIndex(string name) {
        if (IsLodMesh(name)) {
            // The digit minus '0' gives the level, e.g. "Rock_LOD2" maps to 2.
            return name[name.Length - 1] - '0';
        }

        return 0;
    }
}
