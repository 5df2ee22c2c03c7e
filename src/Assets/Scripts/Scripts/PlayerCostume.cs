/*
 * Dresses a doll by copying meshes from a costume prefab. Setup keeps only the child MeshFilters
 * that are neither under a "Head" parent nor named "HeadShadow". SetCostume instantiates the
 * costume, copies each sharedMesh onto the doll filter at the same position in child order, and
 * destroys the copy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class PlayerCostume : MonoBehaviour
{
	/***************************************
    * Member Variables
    ***************************************/

	// held to pass last minute change to cost
	private MeshFilter[] dollMeshes;

	/***************************************
     * Initialization
     ***************************************/
	
	void Awake()
	{
		if (dollMeshes == null)
		{
			Setup();
		}
	}
	
	public void Setup()
	{
		List<MeshFilter> filters = new List<MeshFilter>();
		dollMeshes = GetComponentsInChildren<MeshFilter>();
		for (int i = 0; i < dollMeshes.Length; i++)
		{
			// Head parts are excluded, so costume prefabs must list their meshes in the same order
			// as the remaining body filters.
			if (dollMeshes[i].transform.parent.name != "Head" && dollMeshes[i].name != "HeadShadow")
			{
				filters.Add(dollMeshes[i]);
			}
		}
		dollMeshes = filters.ToArray();
	}

    /***************************************
    * Public Functions
    ***************************************/

    public void SetCostume(int costumeIndex)
    {
		SetCostume(Instantiate<GameObject>(CostumeInfoSet.instance.GetCostume(costumeIndex).LoadPrefab()));
	}

	public void SetCostume(CostumeItemInfo data)
	{
		SetCostume(Instantiate<GameObject>(data.LoadPrefab()));
	}

    public void SetCostume(GameObject costumePrefab)
    {
		MeshFilter[] costumeMeshes = costumePrefab.GetComponentsInChildren<MeshFilter>();
		for (int i = 0; i < costumeMeshes.Length; i++)
		{
			// The costume may not have more MeshFilters than the filtered doll list, or this index
			// runs past the array.
			dollMeshes[i].sharedMesh = costumeMeshes[i].sharedMesh;
		}
		Destroy(costumePrefab);
    }
}
