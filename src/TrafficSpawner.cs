using System;
using System.Collections.Generic;
using UnityEngine;

// Keeps carCount VehicleTraffic cars, taken from the ObjectPool beside it, driving along the TrafficNodePath
// below it (without a path: from the spawner straight on to the end trigger). A car that reaches the
// TrafficEndTrigger or the end of its path goes back to the pool and a new one starts at the beginning of the path.
// Every choice comes from a seed that a replay hands back (onGetSeed) or that is made here and handed on (onSetSeed).
public class TrafficSpawner : MonoBehaviour
{
    public static event Func<int> onGetSeed;
    public static event Action<int> onSetSeed;

    public int carCount = 3;

    ObjectPool carPool;
    TrafficNodePath nodePath;
    TrafficEndTrigger endTrigger;
    System.Random rng;
    bool fillPath;
    List<VehicleTraffic> cars = new List<VehicleTraffic>();

    void Awake()
    {
        carPool = GetComponent<ObjectPool>();
        nodePath = GetComponentInChildren<TrafficNodePath>();
        endTrigger = GetComponentInChildren<TrafficEndTrigger>();
        endTrigger.mySpawner = this;
    }

    void OnEnable()
    {
        fillPath = true;
    }

    void OnDisable()
    {
        for (int i = 0; i < cars.Count; i++)
            carPool.ReleaseObject(cars[i].gameObject);

        cars.Clear();
    }

    void Update()
    {
        if (cars.Count >= carCount)
            return;

        // The seed is drawn when the path is first filled (a pool's prewarm enables a section without filling it)
        if (fillPath)
        {
            int seed = onGetSeed != null ? onGetSeed() : -1;
            if (seed < 0)
            {
                seed = UnityEngine.Random.Range(0, int.MaxValue);
                if (onSetSeed != null)
                    onSetSeed(seed);
            }

            rng = new System.Random(seed);
        }

        // The first cars are spread over the free nodes of the path, later ones enter at its start
        if (fillPath && nodePath != null)
            nodePath.ClearNodeStates();

        while (cars.Count < carCount)
            SpawnCar();

        fillPath = false;
    }

    void SpawnCar()
    {
        GameObject car = carPool.GetObject(rng.Next(0, carPool.objects.Length));
        VehicleTraffic traffic = car.GetComponent<VehicleTraffic>();
        Transform carXForm = car.transform;

        traffic.mySpawner = this;
        traffic.endPointXForm = endTrigger.transform;
        traffic.endPoint = endTrigger.transform.position;
        traffic.usingPath = nodePath != null;

        if (traffic.usingPath)
        {
            PathNode[] path = nodePath.path;
            VehicleTrafficPathController pathController = car.GetComponent<VehicleTrafficPathController>();
            pathController.pathNodes = path;

            int node = fillPath ? Mathf.Max(pathController.GetEmptyNode(ref rng), 0) : 0;
            int nextNode = Mathf.Min(node + 1, path.Length - 1);
            pathController.currentNodeIndex = nextNode;
            pathController.startNodePreset = true;

            carXForm.position = path[node].transform.position;
            carXForm.rotation = nextNode > 0 ? Quaternion.LookRotation(path[nextNode].transform.position - path[nextNode - 1].transform.position) : transform.rotation;
        }
        else
        {
            carXForm.position = transform.position;
            carXForm.rotation = transform.rotation;
        }

        car.SetActive(true);
        cars.Add(traffic);
    }

    public void EndTriggerReached(GameObject other)
    {
        VehicleTraffic traffic = other.GetComponentInParent<VehicleTraffic>();
        if (traffic == null || !cars.Remove(traffic))
            return;

        carPool.ReleaseObject(traffic.gameObject);
    }
}
