/*
 * Recolours and merges mesh vertex data. ApplyColorFilters is the core: a rule set loaded from
 * Resources turns a mesh name and flag state into a sequence of symbols naming HSV filters. Those
 * filters rewrite each vertex colour, with an optional snow tint on upward-facing vertices.
 * RebakeMesh applies this to one MeshFilter and caches the result per name and flags. BakeMesh
 * merges transformed instances into one single-submesh mesh with tint, filters and baked light,
 * while CreateSkinnedMesh and CombineSkinnedMeshes merge parts into one skinned mesh.
 * LightBakeParams holds the ambient gradient and directional light that BakeMesh multiplies into
 * colours.
 */
using UnityEngine;

using System.Collections.Generic;

[System.Serializable]
public class LightBakeParams
{
	public Color ambientTop;
	public Color ambientMid;
	public Color ambientBot;
	public Color lightColor;
	public Vector3 lightDir;

	public void UseCurrentAmbient()
	{
		ambientTop = RenderSettings.ambientSkyColor.linear;
		ambientMid = RenderSettings.ambientEquatorColor.linear;
		ambientBot = RenderSettings.ambientGroundColor.linear;
	}

	public void Set(Light light)
	{
		// Negating forward makes lightDir point from the surface toward the light, which is the
		// direction the dot product in CalcLighting expects.
		lightDir   = -light.transform.forward;
		lightColor = light.color * light.intensity;
	}

	public void Set(Vector3 direction, Color color)
	{
		lightDir   = direction;
		lightColor = color;
	}

	public Color CalcLighting(Vector3 normal)
	{
		// cheeky three-way lerp in a compatible curve to directional ambient lighting.
		float upness = normal.y;
		// Blends mid with top for upward normals and mid with bottom for downward ones. normal.y =
		// 0.5 gives half mid plus half top, 0 gives pure mid, and -1 gives pure bottom.
		var ambient = (upness > 0)
					? (ambientMid * (1-upness) +  ambientTop * upness)
					: (ambientMid * (1+upness) +  ambientBot * -upness);

		// already in linear space so just mul and add.
		var diffuse = lightColor * Mathf.Max(0, Vector3.Dot(normal, lightDir));

		// assume gamma space to mul with vertex colors later.
		return ambient.gamma + diffuse;
	}
}

public class VertexFilter
{
	/// <summary>
	/// Static caches shared by every call: rebaked meshes keyed by name, suffix and flags; filters
	/// keyed by asset name without its Filter suffix; the rule set; and the logic state of the snow
	/// symbol.
	/// </summary>
	static Dictionary<string, Mesh>                 rebakedMeshes;
	static Dictionary<string, VertexFilterSettings> filters;
	static GenerationRules          rules;
	static int                      snowState;

	static void LoadFilters()
	{
		// Rules and filters load independently, each only on first use; later calls return early.
		if (rules == null)
		{
			rules = GenerationRules.FromResource("Common/VertexFilters/filter_rules");
			snowState = rules.GetLogicState(new string[] { "snow" });
		}

		if (filters != null)
			return;

		filters = new Dictionary<string,VertexFilterSettings>();

		var configs = Resources.LoadAll<VertexFilterSettings>("Common/VertexFilters");
		foreach(var i in configs)
		{
			string name = i.name;
			// An asset named RockFilter is stored as Rock, so it matches the symbols the rule
			// sequence yields. Two assets that reduce to the same name make Add throw.
			if (name.EndsWith("Filter")) name = name.Substring(0, name.Length - 6);

			filters.Add(name, i);
		}
	}

	public static int GetFlags(string[] inStrs)
	{
		LoadFilters();
		return rules.GetLogicState(inStrs);
	}

	public static bool FilterNeedsNormals(int flags)
	{
		// True when flags shares any bit with the snow state, meaning ApplyColorFilters may read
		// normals.
		return (flags & snowState) != 0;
	}

	public static void ApplyColorFilters(string name, int rulesState, Color[] colors, Vector3[] normals)
	{
		if (colors == null)
			return;

		ProductionRule rule;
		// A mesh name with its own production rule uses it; otherwise the Default rule drives the
		// sequence.
		string prodName = rules.TryGetRule(name, out rule) ? name : "Default";

		SequenceProducer gen = new SequenceProducer(rules, prodName, state:rulesState);

		List<VertexFilterSettings> filtersApplied = new List<VertexFilterSettings>();
		bool applySnow = false;
		int  clampFlags = 0;

		while(true)
		{
			string symbol;
			symbol = gen.GetNextSymbol();
			if (symbol == null)
				break; // end of sequence.

			if (symbol == "Snow")
			{
				// Snow applies only when normals line up one-to-one with colours; otherwise it
				// stays off.
				applySnow = normals != null && normals.Length == colors.Length;
				continue;
			}

			if (symbol[0] == '+') // legacy support from fixed-function filtering system
			{
				// Sets the bit for the position the next added filter will take. A '+' filter
				// therefore lets evaluation continue past it.
				clampFlags |= 1 << filtersApplied.Count;
				symbol = symbol.Substring(1);
			}

			VertexFilterSettings filter;
			if (filters.TryGetValue(symbol, out filter))
			{
				filtersApplied.Add(filter);
			}
		}

		if (filtersApplied.Count == 0)
			return; // easy out

		// Apply
		for(int i=0; i < colors.Length; ++i)
		{
			float hue, sat, val;
			Color.RGBToHSV(colors[i], out hue, out sat, out val);

			for(int j=0; j < filtersApplied.Count; ++j)
			{
				VertexFilterSettings filter = filtersApplied[j];

				// use standard values to evaluate match.
				if (!filter.Matches(hue, sat, val))
					continue;

				// now modify values.
				filter.ApplyHSV(ref hue, ref sat, ref val);

				// clamp to match filter.
				if ((clampFlags & (1 << j)) == 0)
					break;
			}

			colors[i] = Color.HSVToRGB(hue, sat, val);

			if (applySnow && normals[i].y > 0.5f)
			{
				// desaturate/adjust for snow.
				float mono = Mathf.GammaToLinearSpace(colors[i].r)
						   + Mathf.GammaToLinearSpace(colors[i].g)
						   + Mathf.GammaToLinearSpace(colors[i].b);
				// Averaging linear channels, returning to gamma and scaling by 1.5 brightens the
				// colour. Raising blue then leans it cool: mono 0.5 gives (0.5, 0.5, 0.6).
				mono = Mathf.LinearToGammaSpace(mono / 3f) * 1.5f;

				colors[i] = new Color(mono, mono, mono * 0.8f + 0.2f);
			}
		}
	}

	public static void RebakeMesh(MeshFilter filter, int flags)
	{
		LoadFilters();

		string nameSuffix = "_rebake";

		// The cache key is the source name plus suffix plus flags, the same string used when
		// storing below, since the rebaked name already holds the suffix. A hit swaps in the
		// shared rebaked mesh without copying.
		if (rebakedMeshes == null)
			rebakedMeshes = new Dictionary<string, Mesh>();
		else if (rebakedMeshes.ContainsKey(filter.sharedMesh.name + nameSuffix + flags))
		{
			filter.sharedMesh = rebakedMeshes[filter.sharedMesh.name + nameSuffix + flags];
			return;
		}

		Mesh org    = filter.sharedMesh;
		// Mesh.normals and Mesh.colors return copies, so filtering them leaves the original mesh
		// unchanged.
		Vector3[] normals = org.normals;
		Color[]   colors  = org.colors;

		ApplyColorFilters(org.name, flags, colors, normals);

		// Only positions, normals, colours and each submesh's indices and topology carry over;
		// other channels such as UVs do not.
		var rebaked = new Mesh();
		rebaked.name     = org.name + nameSuffix;
		rebaked.vertices = org.vertices;
		rebaked.normals  = normals;
		rebaked.colors   = colors;

		for(int i = 0; i < org.subMeshCount; ++i)
			rebaked.SetIndices(org.GetIndices(i), org.GetTopology(i), i);

		// false keeps the data readable from script.
		rebaked.UploadMeshData(false);

		rebakedMeshes.Add(rebaked.name + flags, rebaked);
		filter.sharedMesh = rebaked;
	}

	public static Mesh BakeMesh(CombineInstance[] instances, VertexBakeConfig.BakeSource[] sources, VertexChannels channels = VertexChannels.Colors, int flags = 0, LightBakeParams lightParams = null, Mesh uberMesh = null)
	{
		LoadFilters();

		// Totals are summed first so that each output array is allocated once. The index total
		// over every submesh sizes the single merged triangle list.
		int vertexCount = 0;
		uint indexCount = 0;
		foreach(var instance in instances)
		{
			vertexCount += instance.mesh.vertexCount;
			for(int i = 0; i < instance.mesh.subMeshCount; ++i)
				indexCount  += instance.mesh.GetIndexCount(i);
		}

		if (vertexCount > 65000)
			return null; // too big for uint16.

		Vector3[] verts   = new Vector3[vertexCount];
		// Only channels requested in the mask get arrays; the rest stay null and are never
		// assigned to the mesh.
		Vector3[] normals = (channels & VertexChannels.Normals) != 0 ? new Vector3[vertexCount] : null;
		Color[]   colors  = (channels & VertexChannels.Colors ) != 0 ? new Color[vertexCount]   : null;
		Vector2[] uvs     = (channels & VertexChannels.UVs    ) != 0 ? new Vector2[vertexCount]  : null;

		int[] tris  = new int[indexCount];

		int baseVert  = 0;
		int baseIndex = 0;
		foreach(var instance in instances)
		{
			var mat   = instance.transform;
			int size  = instance.mesh.vertexCount;
			var vs    = instance.mesh.vertices;
			var ns    = instance.mesh.normals;

			for(int i=0; i < size; ++i)
				verts[baseVert + i] = mat.MultiplyPoint(vs[i]);

			if (ns != null)
				for(int i = 0; i < ns.Length; ++i)
					ns[i] = mat.MultiplyVector(ns[i]).normalized;

			if (normals != null)
				ns.CopyTo(normals, baseVert);

			if (uvs != null)
			{
				Vector2[] us = instance.mesh.uv;
				// Each instance's subMeshIndex selects its entry in sources, not a submesh of the
				// instance.
				if (sources[instance.subMeshIndex].offsetUVs)
				{
					var material = sources[instance.subMeshIndex].material;
					Vector2 offset = material.mainTextureOffset;
					Vector2 scale  = material.mainTextureScale;
					// Applies scale, then offset. With scale (2,2) and offset (0.5,0), uv
					// (0.25,0.5) becomes (1,1).
					for(int i=0; i < us.Length; ++i)
					{
						us[i].Scale(scale);
						us[i] += offset;
					}
				}
				us.CopyTo(uvs, baseVert);
			}

			if (colors != null)
			{
				Color[] cols = instance.mesh.colors;
				// Missing or mismatched colours become white, so tint, filters and light still
				// have a base to work on.
				if (cols == null || cols.Length != size)
				{
					cols = new Color[size];
					for(int i = 0; i < size; ++i)
						cols[i] = Color.white;
				}

				// The order is tint, then filters, then lighting, so HSV filters match the tinted
				// but unlit colour.
				if (sources[instance.subMeshIndex].tint)
				{
					Color tint = sources[instance.subMeshIndex].material.color;
					for(int i=0; i < size; ++i)
						cols[i] *= tint;
				}

				if (flags != 0)
					ApplyColorFilters(instance.mesh.name, flags, cols, ns);

				if (lightParams != null && sources[instance.subMeshIndex].light)
				{
					for(int i=0; i < size; ++i)
						cols[i] *= lightParams.CalcLighting(ns[i]);
				}

				cols.CopyTo(colors, baseVert);
			}

			// if the transform is left handed, we must flip the winding order.
			bool leftHanded = 0 > mat.determinant;

			for(int i = 0; i < instance.mesh.subMeshCount; ++i)
			{
				int[] idxs = instance.mesh.GetIndices(i);
				for(int j=0; j < idxs.Length; ++j)
					idxs[j] += baseVert;

				if (leftHanded)
				{
					for(int j=0; j < idxs.Length; j+=3)
					{
						// Swapping the second and third index of each triangle reverses its
						// winding.
						int swap = idxs[j+1]; idxs[j+1] = idxs[j+2]; idxs[j+2] = swap;
					}
				}

				idxs.CopyTo(tris, baseIndex);
				baseIndex += idxs.Length;
			}

			baseVert += size;
		}

		// A supplied uberMesh is cleared, reused and returned. Clear(false) also drops its vertex
		// layout.
		if (uberMesh == null)
			uberMesh = new Mesh();
		else
		{
			// DANGER: assume meshFilter filling with sharedMesh != null
			uberMesh.Clear(false);
		}

		uberMesh.vertices = verts;

		if (normals != null) uberMesh.normals = normals;
		if (colors  != null) uberMesh.colors  = colors;
		if (uvs     != null) uberMesh.uv      = uvs;

		// Every instance's submeshes end up in submesh 0 as one triangle list; that is the only
		// submesh VertexFilteredMeshInfo.FromMesh reads.
		uberMesh.SetIndices(tris, MeshTopology.Triangles, 0);
		uberMesh.RecalculateBounds();
		uberMesh.UploadMeshData(false);

		return uberMesh;
	}

	/// <summary>
	/// Each instance becomes one bone. Its vertices are baked through its transform and bound to
	/// bone index pass with full weight, and its bind pose is the inverse of that transform. Bones
	/// posed at the original transforms therefore leave every part where it was.
	/// </summary>
	public static Mesh CreateSkinnedMesh(CombineInstance[] instances, int flags)
	{
		LoadFilters();

		int vertexCount = 0;
		foreach(var instance in instances)
			vertexCount += instance.mesh.vertexCount;

		Vector3[]    verts       = new Vector3[vertexCount];
		Vector3[]    normals     = new Vector3[vertexCount];
		Color[]      colors      = new Color[vertexCount];
		BoneWeight[] boneWeights = new BoneWeight[vertexCount];

		List<int>    triList     = new List<int>();

		int baseVert  = 0;
		for(int pass=0; pass < instances.Length; ++pass)
		{
			var instance = instances[pass];
			var mat   = instance.transform;
			int size  = instance.mesh.vertexCount;
			var vs    = instance.mesh.vertices;
			var cols  = instance.mesh.colors;
			var ns    = instance.mesh.normals;

			if (ns != null)
				for(int i = 0; i < ns.Length; ++i)
					ns[i] = mat.MultiplyVector(ns[i]).normalized;

			// Apply filters
			ApplyColorFilters(instance.mesh.name, flags, cols, ns);

			for(int i=0; i < size; ++i)
			{
				verts[baseVert + i]   = mat.MultiplyPoint(vs[i]);
				// Missing normals or colours fall back, per vertex, to zero and white.
				normals[baseVert + i] = i < ns.Length   ? ns[i]   : Vector3.zero;
				colors [baseVert + i] = i < cols.Length ? cols[i] : Color.white;

				boneWeights[baseVert + i].boneIndex0 = pass;
				boneWeights[baseVert + i].weight0 = 1;
			}

			// if the transform is left handed, we must flip the winding order.
			bool leftHanded = 0 > mat.determinant;

			for(int i = 0; i < instance.mesh.subMeshCount; ++i)
			{
				int[] idxs = instance.mesh.GetIndices(i);
				for(int j=0; j < idxs.Length; ++j)
					idxs[j] += baseVert;

				if (leftHanded)
				{
					for(int j=0; j < idxs.Length; j+=3)
					{
						int swap = idxs[j+1]; idxs[j+1] = idxs[j+2]; idxs[j+2] = swap;
					}
				}

				triList.AddRange(idxs);
			}

			baseVert += size;
		}

		var mesh = new Mesh();

		mesh.vertices     = verts;
		mesh.normals      = normals;
		mesh.colors       = colors;
		mesh.boneWeights  = boneWeights;
		mesh.bindposes    = System.Array.ConvertAll(instances, instance => instance.transform.inverse);

		mesh.SetIndices(triList.ToArray(), MeshTopology.Triangles, 0);
		mesh.RecalculateBounds();
		mesh.UploadMeshData(false);

		return mesh;
	}

	public static Mesh CombineSkinnedMeshes(Mesh[] meshes, int flags)

	{
		LoadFilters();

		int vertexCount = 0;
		foreach(var part in meshes)
			vertexCount += part.vertexCount;

		// Bind poses of all meshes are concatenated, with baseIDs holding each mesh's first slot.
		// Meshes with 3 and 2 bind poses give baseIDs {0, 3} and 5 slots, so bone 1 of the second
		// mesh becomes 4. At least one mesh is needed, since baseIDs[0] is written
		// unconditionally.
		var bases         = System.Array.ConvertAll(meshes, mesh => mesh.bindposes);
		var baseCounts    = System.Array.ConvertAll(bases, bindPoseSet => bindPoseSet.Length);
		var baseIDs       = new int[baseCounts.Length]; baseIDs[0] = 0;
		for(int i=1; i < baseCounts.Length; ++i)
			baseIDs[i]    = baseIDs[i-1] + baseCounts[i-1];
		int totalBaseCount   = baseIDs[baseCounts.Length-1] + baseCounts[baseCounts.Length-1];

		var bindposes     = new Matrix4x4[totalBaseCount];
		for(int i=0; i < meshes.Length; ++i)
		for(int j=0; j < baseCounts[i]; ++j)
			bindposes[baseIDs[i] + j] = bases[i][j];

		Vector3[]    verts       = new Vector3[vertexCount];
		Vector3[]    normals     = new Vector3[vertexCount];
		Color[]      colors      = new Color[vertexCount];
		BoneWeight[] boneWeights = new BoneWeight[vertexCount];

		List<int>    triList     = new List<int>();

		int baseVert  = 0;
		for(int pass=0; pass < meshes.Length; ++pass)
		{
			var instance = meshes[pass];
			int size  = instance.vertexCount;
			var vs    = instance.vertices;
			var cols  = instance.colors;
			var ns    = instance.normals;
			var bw    = instance.boneWeights;

			ApplyColorFilters(instance.name, flags, cols, ns);

			for(int i=0; i < size; ++i)
			{
				// Positions are copied untransformed and winding is left as is; each part's space
				// is carried only by its bind poses.
				verts[baseVert + i]   = vs[i];
				normals[baseVert + i] = i < ns.Length   ? ns[i]   : Vector3.zero;
				colors [baseVert + i] = i < cols.Length ? cols[i] : Color.white;

				// Each of the four bone indices is shifted into the combined bind pose array,
				// while the weights copy unchanged.
				boneWeights[baseVert + i].boneIndex0 = bw[i].boneIndex0 + baseIDs[pass];
				boneWeights[baseVert + i].boneIndex1 = bw[i].boneIndex1 + baseIDs[pass];
				boneWeights[baseVert + i].boneIndex2 = bw[i].boneIndex2 + baseIDs[pass];
				boneWeights[baseVert + i].boneIndex3 = bw[i].boneIndex3 + baseIDs[pass];

				boneWeights[baseVert + i].weight0 = bw[i].weight0;
				boneWeights[baseVert + i].weight1 = bw[i].weight1;
				boneWeights[baseVert + i].weight2 = bw[i].weight2;
				boneWeights[baseVert + i].weight3 = bw[i].weight3;
			}

			for(int i = 0; i < instance.subMeshCount; ++i)
			{
				int[] idxs = instance.GetIndices(i);
				for(int j=0; j < idxs.Length; ++j)
					idxs[j] += baseVert;

				triList.AddRange(idxs);
			}

			baseVert += size;
		}

		var mesh = new Mesh();

		mesh.vertices     = verts;
		mesh.normals      = normals;
		mesh.colors       = colors;
		mesh.boneWeights  = boneWeights;
		mesh.bindposes    = bindposes;

		mesh.SetIndices(triList.ToArray(), MeshTopology.Triangles, 0);
		mesh.RecalculateBounds();
		mesh.UploadMeshData(false);

		return mesh;
	}
}
