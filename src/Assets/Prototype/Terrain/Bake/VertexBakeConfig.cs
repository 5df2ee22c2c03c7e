/*
 * Keeps baked meshes for one theme at a time in each config asset, keyed by bake name, and
 * persists them through a FileCache as a "<theme>.vfm" file. Load first tries the cache through
 * LoadMeshes and otherwise starts with an empty dictionary. AddMeshes fills the dictionary and
 * clears the saved flag, and Save writes it back through SaveMeshes. Every enabled config joins a
 * static set, so SaveAllBakes and UnloadAllBakes act on all of them. OnEnable also builds a lookup
 * from each source material to its group and source index.
 */
using UnityEngine;
using System.Collections.Generic;

using System.IO;
using BinaryReader = System.IO.BinaryReader;
using BinaryWriter = System.IO.BinaryWriter;

[CreateAssetMenu(fileName = "VertexBakeConfig")]
public class VertexBakeConfig : ScriptableObject
{
	/// <summary>
	/// Filled in OnEnable and emptied in OnDestroy; SaveAllBakes and UnloadAllBakes walk it.
	/// </summary>
	static HashSet<VertexBakeConfig> configs = new HashSet<VertexBakeConfig>();

	[System.Serializable]
	public class BakeSource
	{
		public Material material;
		[Tooltip("Bake in lighting.")]
		public bool light;
		[Tooltip("Bake in material tint colour.")]
		public bool tint;
		[Tooltip("Bake in uv offset from material.")]
		public bool offsetUVs;
	}

	[System.Serializable]
	public class BakeTarget
	{
		public Material material;
		public bool outputColors;
		public bool outputNormals;
		public bool outputUVs;
	}

	[System.Serializable]
	public class BakeGroup
	{
		public BakeSource[] sources;
		public BakeTarget   target;

		/// <summary>
		/// Turns the target's three output switches into a mask; with colours and UVs switched on,
		/// the result is Colors | UVs.
		/// </summary>
		public VertexChannels GetOutputChannels()
		{
			VertexChannels channels = VertexChannels.None;

			if (target.outputColors)  channels |= VertexChannels.Colors;
			if (target.outputNormals) channels |= VertexChannels.Normals;
			if (target.outputUVs)     channels |= VertexChannels.UVs;

			return channels;
		}
	}

	/// <summary>
	/// Passed to FileCache together with the asset name. When this is empty no cache is created, so
	/// Load always starts empty and Save does nothing.
	/// </summary>
	[Tooltip("Changing this value will cause cached bakes to be rebuilt.")]
	public string cacheVersion;

	public BakeGroup[] bakeGroups;

	static public void SaveAllBakes()
	{
		foreach(var config in configs)
		{
			if (!config.IsSaved())
				config.Save();
		}
	}

	static public void UnloadAllBakes()
	{
		foreach(var config in configs)
			config.Unload();
	}


	FileCache cache;
	string currentTheme;
	Dictionary<string, Mesh[]> bakedMeshes;
	bool                       meshesSaved;

	public string GetCurrentTheme()
	{
		return currentTheme;
	}

	public bool IsSaved()
	{
		return meshesSaved;
	}

	/// <summary>
	/// Packs the group index into the high 16 bits and the source index into the low 16 bits.
	/// </summary>
	Dictionary<Material, int> srcLookup;

	/// <summary>
	/// Unpacks the id stored in srcLookup. For group 2, source 5 the id is 131077, and 131077
	/// &gt;&gt; 16 = 2 while 131077 &amp; 0xffff = 5. A material found in no source yields -1 for
	/// both.
	/// </summary>
	public void GetBakeSource(Material mat, out int group, out int source)
	{
		int id;
		if (srcLookup.TryGetValue(mat, out id))
		{
			group  = id >> 16;
			source = id & 0x00ffff;
		}
		else
		{
			group = source = -1;
		}
	}

	void OnEnable()
	{
		// Theme and saved flag are reset only when no meshes are held, so an instance re-enabled
		// while still holding meshes keeps its state.
		if (bakedMeshes == null)
		{
			currentTheme = null;
			meshesSaved  = false;
		}

		if (!string.IsNullOrEmpty(cacheVersion) && cache == null)
			cache = new FileCache(name, cacheVersion);

		configs.Add(this);

		srcLookup = new Dictionary<Material, int>();
		if (bakeGroups != null)
		{
			for(int i=0; i < bakeGroups.Length; ++i)
			{
				var group   = bakeGroups[i];
				if (group.sources != null)
				{
					for (int j = 0; j < group.sources.Length; ++j)
						srcLookup.Add(group.sources[j].material, (i << 16) + j);
				}
			}
		}
	}

	void OnDestroy()
	{
		Unload();
		configs.Remove(this);
	}

	/// <summary>
	/// Writes an entry count, then for each entry its bake name, a one-byte mesh count (at most
	/// 255) and one record per mesh. A null mesh is written as a single zero char, which LoadMeshes
	/// peeks for.
	/// </summary>
	void SaveMeshes(Stream output)
	{
		BinaryWriter bin = new BinaryWriter(output);
		bin.Write(bakedMeshes.Count);

		foreach(var kvp in bakedMeshes)
		{
			bin.Write(kvp.Key);

			Mesh[] meshes = kvp.Value;
			bin.Write((byte)meshes.Length);

			foreach(var mesh in meshes)
			{
				if (mesh != null)
					VertexFilteredMeshInfo.FromMesh(mesh).Write(bin);
				else
					bin.Write('\0'); // first byte of magic nonce, so invalid.
			}
		}
	}

	bool LoadMeshes(Stream input)
	{
		BinaryReader bin = new BinaryReader(input);

		// Try to limit stupidly sizes dictionaries being allocated.
		int numKeys = bin.ReadInt32();
		// Accepts 1 to 1024 entries. A saved empty theme therefore fails to load back, and Load
		// falls back to a fresh dictionary.
		if (numKeys <= 0 || numKeys > 1024)
			return false;

		var meshInfo = new VertexFilteredMeshInfo();

		var keys  = new string[numKeys];
		var smesh = new Mesh[numKeys][];

		for(int i = 0; i < numKeys; ++i)
		{
			keys[i] = bin.ReadString();
			int count = bin.ReadByte();
			smesh[i] = new Mesh[count];
			for(int j = 0; j < count; ++j)
			{
				if (bin.PeekChar() == '\0')
				{
					bin.ReadChar(); // skip the 0
				}
				else
				{
					if (!meshInfo.Read(bin))
						return false;

					smesh[i][j] = meshInfo.ToMesh();
				}
			}
		}

		// bakedMeshes is replaced only after every record has been read, so a failed read leaves
		// it null, as Unload set it.
		bakedMeshes = new Dictionary<string, Mesh[]>(numKeys);

		for(int i = 0; i < numKeys; ++i)
			bakedMeshes.Add(keys[i], smesh[i]);

		return true;
	}

	/// <summary>
	/// Destroys every held mesh and clears the theme. It does nothing when the current theme equals
	/// unlessTheme; with the default null, that means it also does nothing once no theme is loaded.
	/// </summary>
	public void Unload(string unlessTheme = null)
	{
		if (currentTheme == unlessTheme)
			return; // nothing to do.

		if (bakedMeshes != null)
		{
			foreach(var kvp in bakedMeshes)
			{
				if (kvp.Value != null)
				{
					foreach(var mesh in kvp.Value)
						GameObject.Destroy(mesh);
				}
			}
		}

		currentTheme = null;
		bakedMeshes  = null;
		meshesSaved  = false;
	}

	public void Load(string themeName)
	{
		if (themeName == currentTheme)
			return; // already loaded.

		Unload();

		// Meshes that came from the cache are already on disk, so they count as saved.
		if (cache != null && cache.Load(themeName + ".vfm", LoadMeshes))
		{
			meshesSaved = true;
			currentTheme = themeName;
			return;
		}

		Unload();

		bakedMeshes = new Dictionary<string, Mesh[]>();
		currentTheme = themeName;
	}

	public void Save()
	{
		if (currentTheme == null || cache == null)
			return;

		cache.Store(currentTheme + ".vfm", SaveMeshes);

		meshesSaved = true;
	}

	public void AddMeshes(string themeName, string bakeName, Mesh[] meshes)
	{
		// Load must have run for the dictionary to exist; a repeated bakeName makes Add throw.
		bakedMeshes.Add(bakeName, meshes);
		meshesSaved = false;
	}

	public bool TryGetMeshes(string themeName, string bakeName, out Mesh[] meshes)
	{
		// A null themeName searches whatever theme is loaded, so Load must have run first. Any
		// other name loads that theme, discarding the current one.
		if (themeName != null && themeName != currentTheme)
			Load(themeName);

		return bakedMeshes.TryGetValue(bakeName, out meshes);
	}
}
