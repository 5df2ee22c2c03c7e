/*
 * Builds an endless track of pooled sections along +Z ahead of a target. Awake loads per-theme
 * baked section meshes from a file cache, fixes the RNG seed, loads the generation rules and
 * prepares the prop and section pools. It also builds the symbol sequence. Start takes the scene's
 * StartSection as the tail of a linked list. StartBuild seeds that tail and appends sections until
 * enough track lies ahead. Update then appends at the far end and releases sections left behind,
 * one of each per frame. The section pool and baked mesh tables are static, so they survive scene
 * reloads, and are checked against the current theme index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldBuilder : MonoBehaviour
{
  /// <summary>
  /// Theme index that LoadSectionMeshes writes into; Awake sets it only around cache loads and
  /// resets it to -1 afterwards.
  /// </summary>
  static int bakedSectionTheme = -1;
  /// <summary>
  /// Theme the pooled sections were last prepared for; -1 marks them as torn down.
  /// </summary>
  static int sectionsPoolTheme = -1;

  public static WorldBuilder instance;
  public static int rngSeed = -1;
  public float sectionZOffset;

  Transform target;
  const string axiom = "Level";
  public int stepCount = 0;

  public VertexBakeConfig bakeConfig;
  public Light bakeLight;

  /// <summary>
  /// One dictionary per theme index, keyed "SectionName.MaterialName". A null array value records a
  /// bake group with nothing to bake.
  /// </summary>
  public static Dictionary<string, Mesh[]>[] bakedSectionMeshes;

  public static event System.Action<WorldSection> onWorldSectionAdded;

  static ObjectPool sectionsPool;
  WorldSection firstSection, lastSection;

  static GenerationRules rules, prop_rules;
  static int rulesState;
  SequenceProducer sequence;
  System.Random rng;

  public static string rulesHash;
  public static string propRulesHash;

  public static System.Action GetRNGSeed;

  public ObjectPool propsPool;
  static FileCache cache;

  public GameObject GetPrefab(string propName) {
    return propsPool.GetPrefab(propName);
  }

  public GameObject GetProp(string propName) {
    return propsPool.GetObject(propName);
  }

  public void DespawnProp(GameObject prop) {
    if (propsPool != null) {
      propsPool.ReleaseObject(prop);
    }
    else {
      Destroy(prop);
    }
  }

  /// <summary>
  /// Writes the current theme's table as a count, then for each key its string, a byte mesh count
  /// and each mesh. Null entries are written as a count of 0, which LoadSectionMeshes reads back as
  /// null.
  /// </summary>
  static void SaveSectionMeshes(System.IO.Stream output) {
    System.IO.BinaryWriter bout = new System.IO.BinaryWriter(output);
    bout.Write(bakedSectionMeshes[ThemeInfo.currentIndex].Count);
    foreach (var pair in bakedSectionMeshes[ThemeInfo.currentIndex])
    {
      bout.Write(pair.Key);
      if (pair.Value != null) {
        bout.Write((byte)pair.Value.Length);
        foreach (Mesh m in pair.Value) {
          VertexFilteredMeshInfo.FromMesh(m, VertexChannels.All).Write(bout);
        }
      }
      else {
        bout.Write((byte)0);
      }
    }
  }

  /// <summary>
  /// Reads every key and mesh into local arrays first and adds them only after all reads succeed. A
  /// bad count or a failed mesh read therefore adds nothing to the table.
  /// </summary>
  static bool LoadSectionMeshes(System.IO.Stream input) {
    System.IO.BinaryReader bin = new System.IO.BinaryReader(input);
    int numPairs = bin.ReadInt32();
    // A count outside 1..1024 is treated as a bad file.
    if (numPairs <= 0 || numPairs > 1024) return false;
    VertexFilteredMeshInfo info = new VertexFilteredMeshInfo();
    string[] keys = new string[numPairs];
    Mesh[][] lists = new Mesh[numPairs][];
    for (int i = 0; i < numPairs; i++) {
      keys[i] = bin.ReadString();
      int numMeshes = bin.ReadByte();
      if (numMeshes == 0) continue;
      lists[i] = new Mesh[numMeshes];
      for (int j = 0; j < numMeshes; j++) {
        if (!info.Read(bin)) {
          return false;
        }
        lists[i][j] = info.ToMesh();
      }
    }
    for (int i = 0; i < numPairs; i++ ) {
      // Writes into the theme chosen by bakedSectionTheme, which the caller must set beforehand.
      bakedSectionMeshes[bakedSectionTheme].Add(keys[i], lists[i]);
    }
    return true;
  }

  /// <summary>
  /// Destroys the baked meshes of every theme except exceptTheme and drops those dictionaries.
  /// Awake or BakeLighting must recreate the current theme's dictionary before it is used again.
  /// </summary>
  public static void UnloadSectionMeshes(int exceptTheme=-1) {
    for (int i = 0; i < bakedSectionMeshes.Length; i++) {
      if (i == exceptTheme || bakedSectionMeshes[i] == null) continue;
      foreach (var pair in bakedSectionMeshes[i]) {
        if (pair.Value != null) {
          foreach (Mesh m in pair.Value) {
            Destroy(m);
          }
        }
      }
      // Allow dictionary to be GC if it's not the current theme
      bakedSectionMeshes[i] = null;
    }
  }

  /// <summary>
  /// Walks the list from firstSection, unlinking each section and returning it to the pool.
  /// Teardown callbacks run after deactivation and before release.
  /// </summary>
  public void CleanUpScene() {
    if (sectionsPool == null) return;
    WorldSection ws = firstSection;
    while (ws != null) {
      var n = ws.next;
      ws.previous = ws.next = null;
      ws.gameObject.SetActive(false);
      ws.TearDown();
      sectionsPool.ReleaseObject(ws.gameObject);
      ws = n;
    }
    firstSection = null;
    lastSection = null;
    target = null;
  }

  /// <summary>
  /// Runs section-level theme teardown on every pooled section when the pool was prepared for
  /// another theme. It marks the pool as belonging to no theme, so the next Awake regenerates it.
  /// </summary>
  public static void ThemeTearDown() {
    if (sectionsPool != null && sectionsPoolTheme != ThemeInfo.currentIndex) {
      Transform tr = sectionsPool.transform;
      for (int i = 0; i < tr.childCount; i++) {
        WorldSection section = tr.GetChild(i).GetComponent<WorldSection>();
        if (section != null) section.ThemeTearDown();
      }
      sectionsPoolTheme = -1;
    }
  }

  /// <summary>
  /// Coroutine that requests each section prefab named by a terminal symbol of the rules, one per
  /// frame step.
  /// </summary>
  public static IEnumerator PreloadAsync()
  {
    LoadRules();

    // load all sections by iterating over the files available in the rules file
    foreach (string sectionName in rules.GetTerminalSymbolsSet()) {
      ResourceRequest request = Resources.LoadAsync<GameObject>(Global.ResourceRoot + "/Sections/" + sectionName);
      yield return request;
    }
  }

  /// <summary>
  /// The order matters: instance is set first because section setup during pool creation reads
  /// WorldBuilder.instance.
  /// </summary>
  void Awake () {
    instance = this;

    if (cache == null) {
      cache = new FileCache("lightbake", Global.LightbakeVersion);
    }

    if (bakedSectionMeshes == null) {
      int numThemes = ThemeInfoSet.instance.data.Length;
      bakedSectionMeshes = new Dictionary<string, Mesh[]>[numThemes];
      // systemMemorySize is in megabytes. Above 512 all themes are loaded up front; otherwise only
      // the current theme is loaded below.
      if (SystemInfo.systemMemorySize > 512) {
        for (int i = 0; i < numThemes; i++) {
          bakedSectionMeshes[i] = new Dictionary<string, Mesh[]>();
        }
        for (int i = 0; i < numThemes; i++) {
          bakedSectionTheme = i;
          cache.Load(ThemeInfoSet.instance.data[i].name + ".vfm", LoadSectionMeshes);
        }
        bakedSectionTheme = -1;
      }
    }

    if (bakedSectionMeshes[ThemeInfo.currentIndex] == null) {
      bakedSectionTheme = ThemeInfo.currentIndex;
      bakedSectionMeshes[bakedSectionTheme] = new Dictionary<string, Mesh[]>();
      cache.Load(ThemeInfoSet.instance.data[bakedSectionTheme].name + ".vfm", LoadSectionMeshes);
      bakedSectionTheme = -1;
    }

    // An empty table means no bake file was read, so the bakes made during this Awake are written
    // back at the end.
    bool lightbakeLoaded = (bakedSectionMeshes[ThemeInfo.currentIndex].Count != 0);

    // GetRNGSeed may set rngSeed, for example from a recording. If it leaves the seed negative, a
    // fresh random seed is drawn. Either way the generator is rebuilt from rngSeed, so the same
    // seed replays the same track.
    rngSeed = -1;
    if (GetRNGSeed != null) {
      GetRNGSeed();
    }
    if (rngSeed < 0) {
      rng = new System.Random();
      rngSeed = rng.Next();
    }
    rng = new System.Random(rngSeed);

    LoadRules();
    LoadPropRules();

    GameObject[][] prefabs = new GameObject[2][];
    prefabs[0] = Resources.LoadAll<GameObject>("Common/Props");
    prefabs[1] = Resources.LoadAll<GameObject>(Global.ResourceRoot + "/Props");

    GameObject propPoolObject = new GameObject();
    propPoolObject.name = "Prop_Pool";
    propsPool = propPoolObject.AddComponent<ObjectPool>();
    propsPool.Init(prefabs, true);

    // Pooled sections from a previous scene are reused for a new theme only if every one can
    // rebuild from the cached bakes. A single failure discards the whole pool.
    if (sectionsPool != null && sectionsPoolTheme != ThemeInfo.currentIndex) {
      Transform tr = sectionsPool.transform;
      for (int i = 0; i < tr.childCount; i++) {
        WorldSection section = tr.GetChild(i).GetComponent<WorldSection>();
        if (section == null || !section.TryRegenerate()) {
          Destroy(sectionsPool.gameObject);
          sectionsPool = null;
          break;
        }
      }
      sectionsPoolTheme = ThemeInfo.currentIndex;
    }

    if (sectionsPool == null) {
      GameObject[] sectionPrefabs = Resources.LoadAll<GameObject>(Global.ResourceRoot + "/Sections");
      GameObject sectionPoolObject = new GameObject();
      // The section pool outlives scene loads; the props pool is rebuilt every Awake.
      DontDestroyOnLoad(sectionPoolObject);
      sectionPoolObject.name = "Section_Pool";
      sectionsPool = sectionPoolObject.AddComponent<ObjectPool>();
      sectionsPool.Init(sectionPrefabs, true);
      sectionsPoolTheme = ThemeInfo.currentIndex;
    }

    sequence = new SequenceProducer(rules, axiom, rng, rules.GetLogicState(ThemeInfo.current.stateFlags));

    if (!lightbakeLoaded) {
      // Stores whatever the current theme's table holds at this point, including bakes made by
      // sections set up during pool creation.
      cache.Store(ThemeInfo.current.name + ".vfm", SaveSectionMeshes);
    }

    VertexBakeConfig.SaveAllBakes();
  }

  /// <summary>
  /// Distances in world Z units: sections are appended while less than 140 units of track lie
  /// ahead. The oldest is released once the target is more than 120 units past its end.
  /// </summary>
  public int minDistanceFromEnd = 140;
  public int minDistanceFromStart = 120;

  void OnDestroy() {
    CleanUpScene();
    if (this == instance) {
      instance = null;
    }
  }


  /// <summary>
  /// If no StartSection exists, lastSection stays null, and StartBuild must not be called.
  /// </summary>
  void Start () {
    GameObject startSectionMarker = GameObject.Find("StartSection");
    WorldSection startSection = (startSectionMarker == null) ? null : startSectionMarker.GetComponent<WorldSection>();
    if (startSection == null) {
      return;
    }

    lastSection = startSection;
  }

  /// <summary>
  /// Generates the start section and then appends until the gap reaches minDistanceFromEnd, with at
  /// most 40 tries so that pool misses cannot loop forever. firstSection becomes the first appended
  /// section, so the start section is never released by UpdateSections or CleanUpScene.
  /// </summary>
  public void StartBuild (Transform target) {
    this.target = target;
    WorldSection ws = lastSection;
    ws.Generate(rng.Next());

    // create some segments ahead of the player
    float playerZ = target.position.z;
    int attempts = 0;
    // The gap is truncated to int before the comparison, so 139.9 counts as 139.
    while ((int)(lastSection.endPoint.position.z - playerZ) < minDistanceFromEnd && attempts++ < 40) {
      AddSection();
    }
    firstSection = ws.next;
  }

  /// <summary>
  /// Takes the next symbol from the sequence. A leading '-' means the section is placed backwards,
  /// so "-X" spawns X turned 180° about Y. If the pool has no object for the name, nothing is
  /// appended and the symbol is skipped.
  /// </summary>
  void AddSection() {
    string sectionName = sequence.GetNextSymbol();
    bool reversed = false;
    if (sectionName[0] == '-') {
      sectionName = sectionName.Substring(1);
      reversed = true;
    }

    GameObject newSection = sectionsPool.GetObject(sectionName);
    if (newSection == null) {
      return;
    }
    WorldSection ws = newSection.GetComponent<WorldSection>();
    stepCount += ws.sectionSteps;
    if (onWorldSectionAdded != null) {
      onWorldSectionAdded(ws);
    }

    // sectionZOffset pulls each new section back along Z so that it overlaps the previous end
    // point.
    Vector3 pos = lastSection.GetEndPoint().position - Vector3.forward*sectionZOffset;
    if (reversed) {
      Vector3 localEndPoint = ws.endPoint.localPosition;
      // After a 180° Y turn a local point (x,y,z) lands at (-x,y,-z) from the pivot. Subtracting
      // that places the local end point, now the entry, exactly at pos.
      ws.xForm.position = pos - new Vector3(-localEndPoint.x, localEndPoint.y, -localEndPoint.z);
      ws.xForm.localRotation = Quaternion.Euler(0, 180, 0);
    }
    else {
      ws.xForm.position = pos - ws.startPoint.localPosition;
      ws.xForm.localRotation = Quaternion.identity;
    }
    ws.reversed = reversed;
    ws.previous = lastSection;
    lastSection.next = ws;
    lastSection = ws;

    // Section must be active to load meshes in start
    newSection.SetActive(true);

    ws.Generate(rng.Next());
  }

  /// <summary>
  /// Appends at most one section and releases at most one per call. With the target at z=100 and
  /// the last end at z=230, the gap of 130 is under 140, so a section is added. A first section
  /// ending at z=-30 lies 130 behind, which is over 120, so it is released.
  /// </summary>
  public void UpdateSections () {
    float playerZ = target.position.z;
    float lastZ = lastSection.GetEndPoint().position.z;
    int distanceLeft = (int)(lastZ - playerZ);
    if (distanceLeft < minDistanceFromEnd) {
      AddSection();
    }

    float firstZ = firstSection.GetEndPoint().position.z;
    if (playerZ - firstZ > minDistanceFromStart) {
      WorldSection afterFirst = firstSection.next;
      firstSection.gameObject.SetActive(false);
      firstSection.TearDown();
      firstSection.next = null;
      afterFirst.previous = null;
      sectionsPool.ReleaseObject(firstSection.gameObject);
      firstSection = afterFirst;
    }
  }

  void Update () {
    // target is set only by StartBuild, so nothing streams before the build starts.
    if (target == null) {
      return;
    }

    UpdateSections();
  }

  public WorldSection GetFirstSection() {
    return firstSection;
  }

  public WorldSection GetLastSection() {
    return lastSection;
  }

  public void ForEachActiveSection(System.Action<WorldSection> action) {
    for (var cur = firstSection; cur != null; cur = cur.next) {
      action(cur);
    }
  }

  public void LogCounts() {
    sectionsPool.LogCounts("sectionsPoolCounts");
    propsPool.LogCounts("propsPoolCounts");
  }

  /// <summary>
  /// The stored hash is passed along, so a recording's rules hash selects which rules content is
  /// loaded.
  /// </summary>
  private static void LoadRules() {
    rules = GenerationRules.FromResource(Global.ResourceRoot + "/rules", rulesHash);
  }

  private static void LoadPropRules() {
    prop_rules = GenerationRules.FromResource(Global.ResourceRoot + "/prop_rules", propRulesHash);
    // Prop rules logic state for the current theme's flags, cached for GetPropRulesStateForTheme.
    rulesState = prop_rules.GetLogicState(ThemeInfo.current.stateFlags);
  }

  public static GenerationRules GetRules() {
    return rules;
  }

  public static GenerationRules GetPropRules() {
    return prop_rules;
  }

  public static int GetPropRulesStateForTheme() {
    return rulesState;
  }
}
