/*
 * Makes a leg rig show the player driver's leg meshes. Awake caches the six MeshFilters of a left
 * and a right chain, each made of an upper leg, a lower leg and a foot. Each OnEnable then copies
 * the matching six meshes from the player vehicle's driver, so re-enabling the object picks up
 * whichever driver is current.
 */
using UnityEngine;

public class SetLegMeshes : MonoBehaviour 
{	
    private MeshFilter upperLegLeft;
    private MeshFilter lowerLegLeft;
    private MeshFilter footLeft;
    private MeshFilter upperLegRight;
    private MeshFilter lowerLegRight;
    private MeshFilter footRight;
	
	private void Awake() {
		Transform xForm = transform;
		
		upperLegLeft = xForm.Find("UpperLegLeft").GetComponent<MeshFilter>();
		// The lower leg and foot are found by nested paths, so each must sit as a child of the
		// part above it.
		lowerLegLeft = xForm.Find("UpperLegLeft/LowerLegLeft").GetComponent<MeshFilter>();
		footLeft = xForm.Find("UpperLegLeft/LowerLegLeft/FootLeft").GetComponent<MeshFilter>();
		
		upperLegRight = xForm.Find("UpperLegRight").GetComponent<MeshFilter>();
		lowerLegRight = xForm.Find("UpperLegRight/LowerLegRight").GetComponent<MeshFilter>();
		footRight = xForm.Find("UpperLegRight/LowerLegRight/FootRight").GetComponent<MeshFilter>();
	}
	
	private void OnEnable() {
		Driver driver = GameManager.instance.playerVehicle.myDriver;
		
		upperLegLeft.mesh = driver.upperLegLeft.mesh;
		lowerLegLeft.mesh = driver.lowerLegLeft.mesh;
		footLeft.mesh = driver.footLeft.mesh;
		
		upperLegRight.mesh = driver.upperLegRight.mesh;
		lowerLegRight.mesh = driver.lowerLegRight.mesh;
		footRight.mesh = driver.footRight.mesh;
	}
}
