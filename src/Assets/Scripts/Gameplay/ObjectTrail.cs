/*
 * Spawns a stream or a pile of pooled objects from the player driver's main body, depending on the
 * chosen trail type. Init picks the matching TrailType, fills the pool and subscribes to events:
 * pile trails start when the driver comes to rest, while other trails start on a crash and stop on
 * rest or game over. The Spawn coroutine emits objPerSecond objects and scatters them, and
 * non-pile objects can take on the pelvis velocity. It stops after duration seconds for piles, or
 * once spawningTrail clears for other trails; StopSpawning then deactivates this object.
 */
using System.Collections;
using UnityEngine;

public class ObjectTrail : MonoBehaviour {
    public static ObjectTrail instance;
    public TrailType[] objectTrailTypes;

    [System.Serializable]
    public class TrailType {
        public Trail trailType;
        public GameObject[] trailObjects;
        public AudioClip audioFX;
        public float objPerSecond;
        public float scatterValue;
        public bool isPile;
        public bool spawnInOrder;
        public float inheritVelocityScale;
    }

    public enum Trail {
        None,
        Christmas,
    }

    private TrailType currentTrail;
    private Transform emissionPoint;
    private AudioSource source;
    /// <summary>
    /// Seconds that a pile keeps spawning.
    /// </summary>
    private float duration = 5f;

    [System.NonSerialized]
    public ObjectPool pool;
    [System.NonSerialized]
    public Driver driver;

    /// <summary>
    /// spawningTrail is the outside request to keep a non-pile trail going; spawning is the loop's
    /// own flag and also makes a second Spawn call exit at once.
    /// </summary>
    bool spawningTrail = false;
    bool spawning = false;

    private void Awake() {
        instance = this;
        source = GetComponent<AudioSource>();
        pool = GetComponent<ObjectPool>();
    }

    public void Init(Trail trail) {
        // The first matching entry wins; if none match, currentTrail keeps its previous value.
        for(int i = 0; i < objectTrailTypes.Length; i++) {
            if(trail ==  objectTrailTypes[i].trailType) {
                currentTrail = objectTrailTypes[i];
                break;
            }
        }

        pool.Init(currentTrail.trailObjects, true);
        if(currentTrail.isPile) {
            Driver.OnBecameRested += StartSpawning;
        }
        else {
            Vehicle.onVehicleCrashed += StartSpawning;
            Driver.OnBecameRested += StopSpawning;
            GameOverScreen.onDisplayed += StopSpawning;
        }
    }

    /// <summary>
    /// Removes the same handlers that Init added; a component that was never initialised has none
    /// to remove.
    /// </summary>
    private void OnDisable() {
        if(currentTrail == null) {
            return;
        }

        if(currentTrail.isPile) {
            Driver.OnBecameRested -= StartSpawning;
        }
        else {
            Vehicle.onVehicleCrashed -= StartSpawning;
            Driver.OnBecameRested -= StopSpawning;
            GameOverScreen.onDisplayed -= StopSpawning;
        }
    }

    private void StartSpawning() {
        driver = GameManager.instance.playerVehicle.myDriver;
        emissionPoint = driver.mainBody.transform;

        if(currentTrail.audioFX) {
            source.clip = currentTrail.audioFX;
            source.Play();
        }

        if(!currentTrail.isPile) {
            spawningTrail = true;
        }
        StartCoroutine(Spawn());
    }

    private void StopSpawning() {
        if(!currentTrail.isPile) {
            spawningTrail = false;
        }
        // Deactivating the object halts its coroutines, and StopAllCoroutines also stops any Spawn
        // still running.
        gameObject.SetActive(false);
        StopAllCoroutines();
    }

    private IEnumerator Spawn() {
        if(spawning) {
            yield break;
        }

        spawning = true;
        float startTime = Time.time;

        int spawnIndex = 0;

        while(spawning) {
            // With one object type the index stays 0; in order, it advances before use, so with 3
            // types the spawns go 1, 2, 0, 1 and so on.
            if(currentTrail.trailObjects.Length > 1) {
                if(currentTrail.spawnInOrder) {
                    spawnIndex = (spawnIndex + 1) % currentTrail.trailObjects.Length;
                }
                else {
                    spawnIndex = Random.Range(0, currentTrail.trailObjects.Length);
                }
            }

            var obj = pool.GetObject(spawnIndex).GetComponent<ObjectTrailObject>();

            obj.gameObject.SetActive(true);
            obj.transform.rotation = Random.rotation;
            obj.transform.position = emissionPoint.position;
            if(currentTrail.scatterValue > 0) {
                var scatter = currentTrail.scatterValue;
                obj.transform.position += new Vector3(Random.Range(-scatter, scatter), Random.Range(-scatter, scatter), Random.Range(-scatter, scatter));
            }
            // Init may send the object straight back to the pool if there is no collider below it.
            obj.Init(this);

            if(currentTrail.isPile) {
                // Pile objects are lifted 5 units after Init has checked for ground.
                obj.transform.position += new Vector3(0f, 5f, 0f);
                if((Time.time - startTime) > duration) {
                    spawning = false;
                }
            }
            else {
                if(currentTrail.inheritVelocityScale > 0) {
                    obj.GetComponent<Rigidbody>().velocity = driver.pelvis.velocity * currentTrail.inheritVelocityScale;
                }

                if(!spawningTrail) {
                    spawning = false;
                }
            }

            // The wait is 1 / objPerSecond, so 4 per second waits 0.25 s between spawns.
            yield return new WaitForSeconds(1 / currentTrail.objPerSecond);
        }

        StopSpawning();
    }
}
