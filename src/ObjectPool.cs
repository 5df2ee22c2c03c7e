/*
 * Keeps one stack of inactive instances per prefab and hands them out by index or by prefab name,
 * instantiating when a stack is empty. Released objects are deactivated, parented under the pool
 * and pushed onto the stack found by their name, so an instance's name must stay equal to its
 * prefab's. Init must run before any get or release; Awake runs it from the inspector array unless
 * a pool already exists. checkoutCount counts how many instances of each prefab are currently
 * handed out.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool : MonoBehaviour {
    public GameObject[] objects;
    /// <summary>
    /// Maps prefab name to index; Dictionary.Add throws if two prefabs share a name.
    /// </summary>
    Dictionary<string, int> indexLookup;

    Stack<GameObject>[] pool;
    int[] checkoutCount;

    void Awake() {
        if (objects != null && objects.Length > 0 && pool == null) {
            Init(objects);
        }
    }

    public void Init(GameObject[] objectArray, bool prewarm = false) {
        objects = objectArray;
        pool = new Stack<GameObject>[objects.Length];
        for (int i = 0; i < objects.Length; i++) {
            pool[i] = new Stack<GameObject>();
        }

        indexLookup = new Dictionary<string, int>(objects.Length);
        for (int i = 0; i < objects.Length; i++) {
            indexLookup.Add(objects[i].name, i);
        }

        checkoutCount = new int[objects.Length];

        // Prewarming creates and returns one instance per prefab, so each stack starts holding one
        // object.
        if (prewarm) {
            for (int i = 0; i < objects.Length; i++) {
                ReleaseObject(GetObject(i));
            }
        }
    }

    /// <summary>
    /// Arrays are concatenated in order, so an index is a position in the merged array: with
    /// lengths 2 and 3, the second array's first prefab gets index 2.
    /// </summary>
    public void Init(GameObject[][] objectArrays, bool prewarm = false) {
        int total = 0;
        foreach (GameObject[] array in objectArrays) {
            total += array.Length;
        }

        GameObject[] merged = new GameObject[total];
        int offset = 0;
        foreach (GameObject[] array in objectArrays) {
            array.CopyTo(merged, offset);
            offset += array.Length;
        }

        Init(merged, prewarm);
    }

    public int GetObjectIndex(string objectName) {
        int index;
        if (!indexLookup.TryGetValue(objectName, out index)) {
            // -1 for unknown names lets the name-based overloads return null instead of throwing.
            return -1;
        }
        return index;
    }

    public GameObject GetPrefab(string objectName) {
        int index = GetObjectIndex(objectName);
        if (index < 0) {
            return null;
        }
        return GetPrefab(index);
    }

    public GameObject GetPrefab(int index) {
        return objects[index];
    }

    public GameObject GetObject(string objectName) {
        int index = GetObjectIndex(objectName);
        if (index < 0) {
            return null;
        }
        return GetObject(index);
    }

    public GameObject GetObject(int index = 0) {
        GameObject result;
        if (pool[index].Count > 0) {
            result = pool[index].Pop();
            // Detaches the instance from the pool object so it no longer sits under it.
            result.transform.SetParent(null, false);
        } else {
            result = Instantiate<GameObject>(objects[index]);
            // Copying the name drops Unity's "(Clone)" suffix, which ReleaseObject needs to find
            // the right stack.
            result.name = objects[index].name;
            // HACK: prewarming hack
            result.SetActive(true);
            // New instances leave here inactive, like ones taken from a stack.
            result.SetActive(false);
        }
        checkoutCount[index]++;

        return result;
    }

    public void ReleaseObject(GameObject obj) {
        if (obj.activeSelf) {
            obj.SetActive(false);
        }

        obj.transform.SetParent(transform, false);

        // Throws if the object's name matches no prefab, e.g. an object renamed after checkout.
        int index = indexLookup[obj.name];
        pool[index].Push(obj);

        checkoutCount[index]--;
    }

    public void LogCounts(string label) {
        string[] counts = new string[objects.Length];
        for (int i = 0; i < objects.Length; i++) {
            // Pooled plus checked-out gives the number of instances created so far for that
            // prefab.
            counts[i] = (pool[i].Count + checkoutCount[i]).ToString();
        }
    }
}
