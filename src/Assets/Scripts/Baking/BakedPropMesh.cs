/*
 * Replaces a prop's child mesh renderers with merged meshes, one per bake group per LOD level,
 * when the prop wakes. BakeMesh first runs the child RuleProps and marks them baked. It then
 * either reuses meshes the VertexBakeConfig already holds for this theme and prop name, or
 * combines matching renderers through VertexFilter and stores the result. Matched source renderers
 * are disabled, new child renderers are created for the baked meshes, and any LODGroup is pointed
 * at them. Flags make each step run at most once per instance.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class BakedPropMesh : MonoBehaviour
{
	[SerializeField]
	private VertexBakeConfig bakeConfig;
	private bool rulePropsGenerated;
	private bool meshBaked;

	private void Awake()
	{
		this.BakeMesh();
	}

	private void GenerateRuleProps()
	{
		if (this.rulePropsGenerated)
		{
			return;
		}
		this.rulePropsGenerated = true;
		foreach (RuleProp item in base.GetComponentsInChildren<RuleProp>(true))
		{
			item.Generate();
		}
	}

	private void BakeMesh()
	{
		if (this.meshBaked)
		{
			return;
		}
		this.meshBaked = true;
		this.GenerateRuleProps();
		Transform transform = base.transform;
		string name = base.gameObject.name;
		// Instantiated copies get the 7-character "(Clone)" suffix; removing it lets clones share
		// the prefab's cache entry, so "Lamp(Clone)" becomes "Lamp".
		if (name.EndsWith("(Clone)"))
		{
			name = name.Substring(0, name.Length - 7);
		}
		Mesh[] meshes = null;
		bool useExistingMesh = this.bakeConfig.TryGetMeshes(ThemeInfo.current.name, name, out meshes);
		foreach (RuleProp item in transform.GetComponentsInChildren<RuleProp>(true))
		{
			item.isBaked = true;
		}
		LODGroup lodGroup = base.GetComponent<LODGroup>();
		LOD[] lods = null;
		Renderer[][] lodRenderers;
		if (lodGroup != null)
		{
			lods = lodGroup.GetLODs();
			// With an LODGroup each LOD level keeps its own renderer list; without one, all child
			// MeshRenderers form a single level.
			lodRenderers = Array.ConvertAll(lods, lod => lod.renderers);
		}
		else
		{
			lodRenderers = new Renderer[1][]
			{
				transform.GetComponentsInChildren<MeshRenderer>()
			};
		}
		int flags = useExistingMesh ? 0 : VertexFilter.GetFlags(ThemeInfo.current.stateFlags);
		for (int levelOfDetailIndex = 0; levelOfDetailIndex < lodRenderers.Length; levelOfDetailIndex++)
		{
			Renderer[] renderers = lodRenderers[levelOfDetailIndex];
			// worldToLocal times each child's localToWorld expresses its mesh in the prop's own
			// space, so the merged mesh lines up when its renderer sits at local zero.
			Matrix4x4 worldToLocal = Matrix4x4.identity;
			List<CombineInstance>[] combineGroups = null;
			if (!useExistingMesh)
			{
				worldToLocal = base.transform.worldToLocalMatrix;
				combineGroups = new List<CombineInstance>[this.bakeConfig.bakeGroups.Length];
				for (int i = 0; i < combineGroups.Length; i++)
				{
					combineGroups[i] = new List<CombineInstance>();
				}
			}
			foreach (Renderer renderer in renderers)
			{
				if (renderer == null)
				{
					continue;
				}
				int bakeIndex;
				int subMeshIndex;
				this.bakeConfig.GetBakeSource(renderer.sharedMaterial, out bakeIndex, out subMeshIndex);
				// A negative bake index means the material is not in the config; such renderers
				// stay enabled and are not merged.
				if (bakeIndex < 0)
				{
					continue;
				}
				// Matched renderers are hidden even when cached meshes are reused, since a baked
				// renderer takes their place.
				renderer.enabled = false;
				if (useExistingMesh)
				{
					continue;
				}
				MeshFilter meshFilter = renderer.GetComponent<MeshFilter>();
				combineGroups[bakeIndex].Add(new CombineInstance
				{
					mesh = meshFilter.sharedMesh,
					transform = (worldToLocal * meshFilter.transform.localToWorldMatrix),
					subMeshIndex = subMeshIndex
				});
			}
			if (useExistingMesh)
			{
				continue;
			}
			for (int groupIndex = 0; groupIndex < this.bakeConfig.bakeGroups.Length; groupIndex++)
			{
				if (combineGroups[groupIndex].Count <= 0)
				{
					continue;
				}
				VertexBakeConfig.BakeGroup bakeGroup = this.bakeConfig.bakeGroups[groupIndex];
				VertexChannels outputChannels = bakeGroup.GetOutputChannels();
				Mesh mesh = VertexFilter.BakeMesh(combineGroups[groupIndex].ToArray(), bakeGroup.sources, outputChannels, flags, null, null);
				if (mesh == null)
				{
					continue;
				}
				mesh.name = $"{name}_{bakeGroup.target.material.name}_LOD{levelOfDetailIndex}";
				if (meshes == null)
				{
					// The flat array is allocated on the first successful bake and indexed as lod
					// * groupCount + group; with 3 groups, LOD1 group 2 is slot 5. Slots stay null
					// for empty groups.
					meshes = new Mesh[lodRenderers.Length * this.bakeConfig.bakeGroups.Length];
				}
				int meshIndex = levelOfDetailIndex * this.bakeConfig.bakeGroups.Length + groupIndex;
				meshes[meshIndex] = mesh;
			}
		}
		if (!useExistingMesh)
		{
			// Storing the result lets later instances with the same theme and name take the reuse
			// path and skip combining.
			this.bakeConfig.AddMeshes(ThemeInfo.current.name, name, meshes);
		}
		Renderer[][] bakedRenderers = new Renderer[lodRenderers.Length][];
		for (int levelOfDetailIndex = 0; levelOfDetailIndex < lodRenderers.Length; levelOfDetailIndex++)
		{
			bakedRenderers[levelOfDetailIndex] = new Renderer[this.bakeConfig.bakeGroups.Length];
			for (int groupIndex = 0; groupIndex < this.bakeConfig.bakeGroups.Length; groupIndex++)
			{
				int bakedIndex = levelOfDetailIndex * this.bakeConfig.bakeGroups.Length + groupIndex;
				// Only filled slots get a renderer, so bakedRenderers can hold null entries for
				// groups with nothing to bake.
				if (meshes[bakedIndex] != null)
				{
					Material material = this.bakeConfig.bakeGroups[groupIndex].target.material;
					string rendererName = material.name + "_LOD" + levelOfDetailIndex;
					MeshRenderer bakedRenderer = SetupBakedMeshRenderer(meshes[bakedIndex], material, rendererName);
					bakedRenderers[levelOfDetailIndex][groupIndex] = bakedRenderer;
				}
			}
		}
		if (lodGroup == null)
		{
			return;
		}
		for (int levelOfDetailIndex = 0; levelOfDetailIndex < lods.Length; levelOfDetailIndex++)
		{
			// Each LOD now lists only its baked renderers; the disabled originals are dropped from
			// it.
			lods[levelOfDetailIndex].renderers = bakedRenderers[levelOfDetailIndex];
		}
		lodGroup.SetLODs(lods);
	}

	private MeshRenderer SetupBakedMeshRenderer(Mesh mesh, Material renderMaterial, string name)
	{
		GameObject gameObject = new GameObject(name);
		gameObject.transform.SetParent(base.transform, false);
		gameObject.transform.localPosition = Vector3.zero;
		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
		meshFilter.mesh = mesh;
		MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
		// Baked renderers cast no shadows and ignore light and reflection probes.
		meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
		meshRenderer.lightProbeUsage = LightProbeUsage.Off;
		meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
		meshRenderer.sharedMaterial = renderMaterial;
		return meshRenderer;
	}
}
