/*
 * A single track piece that sits in WorldBuilder's linked list. On setup it finds its StartPoint
 * and EndPoint children, generates rule props and replaces the renderers of its mesh groups with
 * vertex-lit combined meshes. Those meshes are shared through WorldBuilder's per-theme cache,
 * keyed by prefab name and material. Per-use randomness goes through OnGenerate callbacks, which
 * wait in a queue until Generate supplies a seeded generator. OnTearDown callbacks run when the
 * section returns to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldSection : MonoBehaviour
{
  [System.NonSerialized] public Transform xForm;
  /// <summary>
  /// Placement always goes through GetStartPoint and GetEndPoint, which swap these two when the
  /// section is reversed.
  /// </summary>
  [System.NonSerialized] public Transform startPoint, endPoint;
  [System.NonSerialized] public float sectionLength;
  [System.NonSerialized] public int sectionSteps;
  [System.NonSerialized] public bool reversed;
  [System.NonSerialized] public WorldSection previous, next;
  /// <summary>
  /// Null until Generate and again after TearDown. OnGenerate queues callbacks while it is null.
  /// </summary>
  System.Random rng;
  Queue<System.Action<System.Random>> generateQueue
    = new Queue<System.Action<System.Random>>();
  Queue<System.Action> teardownQueue = new Queue<System.Action>();

  /// <summary>
  /// These flags make prop generation and baking run once per object, except for a forced rebake.
  /// </summary>
  bool rulePropsGenerated = false;
  bool lightingBaked = false;

  public Transform GetStartPoint() {
    return reversed ? endPoint : startPoint;
  }

  public Transform GetEndPoint() {
    return reversed ? startPoint : endPoint;
  }

  /// <summary>
  /// Recolours vertex meshes under the Meshes, Bumps and Road children using the theme's filter
  /// flags. It does nothing when no flag is set.
  /// </summary>
  private void Reskin() {
    int flags = VertexFilter.GetFlags(ThemeInfo.current.stateFlags);
    if (flags == 0) return;
    for (int i = 0; i < xForm.childCount; i++) {
      Transform child = xForm.GetChild(i);
      string name = child.name;
      if (
        StringStartsWith(name, "Meshes") ||
        StringStartsWith(name, "Bumps") ||
        StringStartsWith(name, "Road")) {
        MeshFilter[] mfs = child.GetComponentsInChildren<MeshFilter>();
        foreach (var mf in mfs) {
          VertexFilter.RebakeMesh(mf, flags);
        }
      }
    }
  }

  public static System.Action<WorldSection> AddScoreMarker;

  /// <summary>
  /// Both Awake and OnEnable call this, but the null check on xForm limits it to one run.
  /// sectionSteps rounds the local Z span and halves it with integer division, so a span of 21
  /// gives 10.
  /// </summary>
  protected virtual void Setup() {
    if (xForm != null) return;
    xForm = transform;
    startPoint = xForm.Find("StartPoint");
    endPoint = xForm.Find("EndPoint");
    sectionLength = (endPoint.position - startPoint.position).magnitude;
    sectionSteps = Mathf.RoundToInt(
      endPoint.localPosition.z - startPoint.localPosition.z) / 2;

    GenerateRuleProps();

    BakeLighting();
  }

  private void GenerateRuleProps() {
    if (rulePropsGenerated) return;
    rulePropsGenerated = true;
    
    RuleProp[] ruleProps = GetComponentsInChildren<RuleProp>(true);
    foreach (var ruleProp in ruleProps) {
      ruleProp.Generate();
    }
  }

  /// <summary>
  /// Ordinal, character-by-character prefix test. An empty sub always matches.
  /// </summary>
  private bool StringStartsWith(string str, string sub) {
    int len = str.Length;
    int sublen = sub.Length;
    if (sublen > len) return false;
    bool startsWith = true;
    for (int i = 0; i < sublen && startsWith; i++) {
      startsWith = str[i] == sub[i];
    }
    return startsWith;
  }

  private bool StringEndsWith(string str, string sub) {
    int len = str.Length;
    int sublen = sub.Length;
    if (sublen > len) return false;
    bool endsWith = true;
    int start = len - sublen;
    for (int i = 0; i < sublen && endsWith; i++) {
      endsWith = str[start + i] == sub[i];
    }
    return endsWith;
  }

  /// <summary>
  /// Fills each bake group's meshes for this section, from the theme cache when every key is
  /// present, otherwise by baking them. Source renderers under Meshes, Bumps, Road and Animated
  /// children are disabled, and the results are shown through Bake_N children.
  /// </summary>
  public void BakeLighting(bool forceRebake=false) {
    // Until WorldBuilder.instance is set, this object was never Setup()
    if (WorldBuilder.instance == null) return;
    if (lightingBaked && !forceRebake) return;

    lightingBaked = true;

    GenerateRuleProps();

    var bakeConfig = WorldBuilder.instance.bakeConfig;
    var meshes = new Mesh[bakeConfig.bakeGroups.Length][];

    Matrix4x4 worldToLocal = Matrix4x4.identity;
    List<float>[] cFarBefore = null;
    List<CombineInstance>[] combine = null;

    string prefix = gameObject.name;
    // Pool clones share the prefab's cache keys by dropping the 7-character "(Clone)" suffix.
    if (StringEndsWith(prefix, "(Clone)")) {
      prefix = prefix.Substring(0, prefix.Length-7);
    }

    bool allFound = true;
    Dictionary<string, Mesh[]> cache = WorldBuilder.bakedSectionMeshes[ThemeInfo.currentIndex];
    for (int i = 0; i < bakeConfig.bakeGroups.Length; i++)
    {
      string key = prefix + "." + bakeConfig.bakeGroups[i].target.material.name;
      bool found = cache.TryGetValue(key, out meshes[i]);
      allFound = allFound && found;
    }

    bool useCached = allFound && !forceRebake;
    if (!useCached) {
      worldToLocal = transform.worldToLocalMatrix;
      cFarBefore = new List<float>[bakeConfig.bakeGroups.Length];
      combine = new List<CombineInstance>[bakeConfig.bakeGroups.Length];
      for (int i = 0; i < combine.Length; i++) {
        cFarBefore[i] = new List<float>();
        combine[i] = new List<CombineInstance>();
      }
    }

    for (int xChildIndex = 0; xChildIndex < xForm.childCount; xChildIndex++) {
      Transform child = xForm.GetChild(xChildIndex);
      string name = child.name;
      if (!(StringStartsWith(name, "Meshes") ||
            StringStartsWith(name, "Bumps") ||
            StringStartsWith(name, "Road") ||
            StringStartsWith(name, "Animated"))) {
        continue;
      }

      var ruleProps = child.GetComponentsInChildren<RuleProp>(true);
      foreach (var ruleProp in ruleProps) {
        ruleProp.isBaked = true;
      }

      // Inactive renderers are included only on a forced rebake.
      var meshRenderers = child.GetComponentsInChildren<MeshRenderer>(forceRebake);
      foreach (MeshRenderer meshRenderer in meshRenderers) {
        if (meshRenderer == null) continue;

        int bakeGroupIdx, bakeGroupSubIdx;
        bakeConfig.GetBakeSource(meshRenderer.sharedMaterial, out bakeGroupIdx, out bakeGroupSubIdx);
        if (bakeGroupIdx < 0) continue;

        // Disable mesh renderer so that it doesn't uselessly render with
        // a non-baked mesh. Even if not baking, this process disables all
        // the other meshes anyway.
        meshRenderer.enabled = false;

        if (useCached) {
          // Only need to turn off the meshes if using cached meshes
          continue;
        }

        MeshFilter meshFilter = meshRenderer.GetComponent<MeshFilter>();

        CombineInstance inst = new CombineInstance();
        inst.mesh = meshFilter.sharedMesh;
        // Compute how to transform the child object into this combined object space
        inst.transform = worldToLocal * meshFilter.transform.localToWorldMatrix;
        inst.subMeshIndex = bakeGroupSubIdx;

        // Records the far Z of each mesh's bounds in section space. The meshes of a group are
        // later sorted by this value, so the combined chunks run front to back.
        float cFar = Mathf.Abs(inst.transform.MultiplyVector(inst.mesh.bounds.extents).z);
        float cFarVertMax = inst.transform.MultiplyPoint3x4(inst.mesh.bounds.center).z + cFar;
        cFarBefore[bakeGroupIdx].Add(cFarVertMax);
        combine[bakeGroupIdx].Add(inst);
      }
    }

    if (!useCached) {
      // Get ambient properties out of the current scene to bake into vertex lighting
      LightBakeParams lightParams = new LightBakeParams();
      lightParams.UseCurrentAmbient();

      ThemeInfo theme = ThemeInfo.current;

      if (theme.overrideLighting) {
        lightParams.lightDir = (Quaternion.Euler(theme.lightRotation) * -Vector3.forward);
        lightParams.lightColor = theme.lightColor*theme.lightIntensity;
      } else {
        lightParams.lightDir = -WorldBuilder.instance.bakeLight.transform.forward;
        lightParams.lightColor = Color.white * 1.03f;
      }

      int logicState = VertexFilter.GetFlags(ThemeInfo.current.stateFlags);

      for (int i = 0; i < bakeConfig.bakeGroups.Length; i++)
      {
        var group = bakeConfig.bakeGroups[i];
        string key = prefix + "." + group.target.material.name;
        if (combine[i].Count <= 0) {
          // An empty group is cached as null, so the key exists and later lookups count it as
          // found.
          cache[key] = null;
          continue;
        }

        VertexChannels channels = group.GetOutputChannels();

        float[] positions = cFarBefore[i].ToArray();
        CombineInstance[] meshList = combine[i].ToArray();

        // Break down meshes into digestable groups that each render consistently
        System.Array.Sort<float, CombineInstance>(positions, meshList);

        float min = positions[0];
        float max = positions[positions.Length-1];
        // Splits the group into chunks spanning about 150 units. Epsilon makes a zero span still
        // give one chunk. For a span of 0..400 with 10 meshes: ceil(2.67)=3 chunks,
        // perMesh=ceil(10/3)=4, and the recount gives ceil(10/4)=3. With 5 meshes over 1000 units,
        // 7 chunks gives perMesh 1, so the recount drops it to 5.
        int meshCount = Mathf.CeilToInt(float.Epsilon + 
          (max - min) / 150f);

        int perMesh = (combine[i].Count + meshCount - 1) / meshCount;
        meshCount = (combine[i].Count + perMesh - 1) / perMesh;

        // Existing meshes from the cache are passed to BakeMesh as its last argument, and the
        // array only grows.
        if (meshes[i] == null) {
          meshes[i] = new Mesh[meshCount];
        }
        else if (meshes[i].Length < meshCount) {
          System.Array.Resize(ref meshes[i], meshCount);
        }
        for (int j = 0; j < meshCount; j++) {
          int start = j * perMesh;
          CombineInstance[] meshPortion = new CombineInstance[
            Mathf.Min((j + 1) * perMesh, combine[i].Count) - start
          ];
          System.Array.Copy(meshList, start, meshPortion, 0, meshPortion.Length);
          meshes[i][j] = VertexFilter.BakeMesh(
            meshPortion,
            group.sources,
            channels,
            logicState,
            lightParams,
            meshes[i][j]);

          string meshName = key + "_" + j;
          if (meshes[i][j] != null) {
            meshes[i][j].name = meshName;
          }
        }

        // Writes the result back only when the cache was incomplete or the bake was forced.
        if (!allFound || forceRebake) {
          cache[key] = meshes[i];
        }
      }
    }

    // If Bake_0 already exists, the baked children are already in place, so none are added twice.
    if (transform.Find("Bake_0") != null) return;

    int bakedIndex = 0;
    for (int i = 0; i < bakeConfig.bakeGroups.Length; i++)
    {
      var group = bakeConfig.bakeGroups[i];
      var renderMaterial = group.target.material;
      if (meshes[i] == null) {
        continue;
      }
      for (int j = 0; j < meshes[i].Length; j++) {
        SetupBakedMeshRenderer(meshes[i][j], renderMaterial, "Bake_" + bakedIndex++);
      }
    }
  }

  GameObject SetupBakedMeshRenderer(Mesh mesh, Material renderMaterial, string name) {
    GameObject bakedMesh = new GameObject(name);
    bakedMesh.transform.SetParent(transform, false);
    bakedMesh.transform.localPosition = Vector3.zero;

    MeshFilter mf = bakedMesh.AddComponent<MeshFilter>();
    mf.mesh = mesh;
    var newRenderer = bakedMesh.AddComponent<MeshRenderer>();

    // Lighting and reflection probes don't work and are manually
    // baked in vertex colors, so turn those off too.
    newRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    newRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
    newRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
    newRenderer.sharedMaterial = renderMaterial;

    return bakedMesh;
  }

  /// <summary>
  /// Tears down the rule props and destroys Bake_0, Bake_1 and so on, stopping at the first missing
  /// index.
  /// </summary>
  public void ThemeTearDown() {
    var ruleProps = GetComponentsInChildren<RuleProp>(true);
    foreach (var ruleProp in ruleProps) {
      ruleProp.TearDown();
    }
    
    int idx = 0;
    Transform bakedMesh;
    while ((bakedMesh = transform.Find("Bake_" + idx++)) != null) {
      Destroy(bakedMesh.gameObject);
    }
  }

  /// <summary>
  /// Rebuilds this pooled section for the current theme from cached bakes only. If any bake group
  /// key is missing it returns false and changes nothing; otherwise it regenerates the rule props
  /// and swaps in new Bake_N children.
  /// </summary>
  public bool TryRegenerate() {
    var bakeConfig = WorldBuilder.instance.bakeConfig;
    var meshes = new Mesh[bakeConfig.bakeGroups.Length][];

    string prefix = gameObject.name;
    if (StringEndsWith(prefix, "(Clone)")) {
      prefix = prefix.Substring(0, prefix.Length-7);
    }

    Dictionary<string, Mesh[]> cache = WorldBuilder.bakedSectionMeshes[ThemeInfo.currentIndex];
    for (int i = 0; i < bakeConfig.bakeGroups.Length; i++)
    {
      string key = prefix + "." + bakeConfig.bakeGroups[i].target.material.name;
      if (!cache.TryGetValue(key, out meshes[i])) {
        return false;
      }
    }

    var ruleProps = GetComponentsInChildren<RuleProp>(true);
    foreach (var ruleProp in ruleProps) {
      ruleProp.TearDown();
      ruleProp.Generate();
      // Only props that were part of a bake have their renderers hidden, because the cached meshes
      // may already include their geometry.
      if (!ruleProp.isBaked) continue;

      var meshRenderers = ruleProp.GetComponentsInChildren<MeshRenderer>();
      foreach (MeshRenderer meshRenderer in meshRenderers) {
        if (meshRenderer == null) continue;

        int bakeGroupIdx, bakeGroupSubIdx;
        bakeConfig.GetBakeSource(meshRenderer.sharedMaterial, out bakeGroupIdx, out bakeGroupSubIdx);
        if (bakeGroupIdx < 0) continue;

        // Disable all meshes because reused bakes are from a different source object
        // Problematic bakes won't show up at the cost of some render time.
        meshRenderer.enabled = false;
      }
    }

    int idx = 0;
    Transform bakedMesh;
    while ((bakedMesh = transform.Find("Bake_" + idx++)) != null) {
      Destroy(bakedMesh.gameObject);
    }

    idx = 0;
    for (int i = 0; i < bakeConfig.bakeGroups.Length; i++)
    {
      var group = bakeConfig.bakeGroups[i];
      var renderMaterial = group.target.material;
      if (meshes[i] == null) {
        continue;
      }
      for (int j = 0; j < meshes[i].Length; j++) {
        SetupBakedMeshRenderer(meshes[i][j], renderMaterial, "Bake_" + idx++);
      }
    }
    return true;
  }

  void Awake()
  {
    Setup();
  }

  void OnEnable() {
    Setup();
  }

  void Start() {
    // Retries the bake for sections set up before WorldBuilder.instance was assigned.
    BakeLighting();
  }

  /// <summary>
  /// Runs the callback at once when this use of the section is already generated; otherwise it
  /// waits for Generate.
  /// </summary>
  public void OnGenerate(System.Action<System.Random> callback) {
    if (rng != null) {
      callback(rng);
    }
    else {
      generateQueue.Enqueue(callback);
    }
  }

  public void OnTearDown(System.Action callback) {
    teardownQueue.Enqueue(callback);
  }

  /// <summary>
  /// Queued callbacks share one generator built from the seed, so the same seed and the same
  /// registration order repeat the same results. The generator is then kept so that late callbacks
  /// continue the same stream.
  /// </summary>
  public void Generate(int seed) {
    var rng = new System.Random(seed);
    while (generateQueue.Count > 0) {
      generateQueue.Dequeue()(rng);
    }
    this.rng = rng;
    if (AddScoreMarker != null) {
      AddScoreMarker(this);
    }
  }

  /// <summary>
  /// Runs and empties the teardown callbacks, then clears rng so the next use of the pooled section
  /// queues its generate callbacks again.
  /// </summary>
  public void TearDown() {
    while (teardownQueue.Count > 0) {
      teardownQueue.Dequeue()();
    }
    rng = null;
  }
}
