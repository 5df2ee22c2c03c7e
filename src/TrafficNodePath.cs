/*
 * Collects the PathNode components on this object and its children into path; RefreshPath collects
 * them again after changes, and ClearNodeStates marks each node unoccupied.
 */
using UnityEngine;

public class TrafficNodePath : MonoBehaviour
{
    [System.NonSerialized]
    public PathNode[] path;

    void Awake()
    {
        path = GetComponentsInChildren<PathNode>();
    }

    public void RefreshPath()
    {
        path = GetComponentsInChildren<PathNode>();
    }

    public void ClearNodeStates()
    {
        for (int i = 0; i < path.Length; i++)
            path[i].occupied = false;
    }
}
