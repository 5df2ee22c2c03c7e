/*
 * Awake records the direct children. Each time this object is enabled, it activates any recorded
 * child that is not active in the hierarchy, then deactivates every object in disableList, so that
 * list wins where the two overlap.
 */
using UnityEngine;

public class EnableChildrenOnEnable : MonoBehaviour
{
	public GameObject[] children;

	public GameObject[] disableList;

	private void Awake()
	{
		children = new GameObject[transform.childCount];
		int i = 0;
		foreach ( Transform child in transform )
			if ( child != transform )	// don't disable transform, if you disable our children it disables us...
			{
				children[i] = child.gameObject;
				i++;
			}
	}

	private void OnEnable()
	{
		for ( int i = 0; i < children.Length; i++ )
			if ( children[i].activeInHierarchy == false )
				children[i].SetActive(true);
		if ( disableList.Length != 0 )
		{
			for ( int i = 0; i < disableList.Length; i++ )
				disableList[i].SetActive(false);
		}
	}
}
