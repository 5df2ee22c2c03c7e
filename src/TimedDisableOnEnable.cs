/*
 * Each enable starts a coroutine that waits delay scaled seconds, then returns the object to pool
 * if one was assigned and otherwise deactivates it.
 */
using UnityEngine;
using System.Collections;

public class TimedDisableOnEnable : MonoBehaviour
{
    [System.NonSerialized]
    public ObjectPool pool;
    public float delay = 2;

    void OnEnable()
    {
        StartCoroutine(DelayedDisable());
    }

    IEnumerator DelayedDisable()
    {
        yield return new WaitForSeconds(delay);

        if(pool != null)
        {
            pool.ReleaseObject(gameObject);
        }
        else { 
            gameObject.SetActive(false);
        }
    }
}
