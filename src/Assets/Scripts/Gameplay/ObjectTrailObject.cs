/*
 * Sets up an object spawned by ObjectTrail. Init sends it back to the pool if no collider lies
 * below it; otherwise it picks a random mesh, randomises its uniform scale and grows the mesh from
 * zero. With a lifeTime of zero or more, it waits, then shrinks and returns itself to the pool,
 * unless the driver is rested at that moment.
 */
using System.Collections;
using UnityEngine;

public class ObjectTrailObject : MonoBehaviour {
    [Range(0,1)]public float scaleVariance;
    public Mesh[] meshVariants;
    public float scalingSpeed;
    [Tooltip("The time until the object despawns. A value of -1 denotes no despawn.")]public float lifeTime = -1;

    private ObjectTrail trail;
    private Transform xForm;

    // Settings/State
    Transform meshRoot;

    void Awake() {
        xForm = transform;
        meshRoot = xForm.Find("Mesh");
    }

    public void Init(ObjectTrail t) {
        trail = t;
        if(!Physics.Raycast(xForm.position, Vector3.down)) {
            trail.pool.ReleaseObject(gameObject);
            return;
        }
        meshRoot.GetComponent<MeshFilter>().mesh = meshVariants[Random.Range(0, meshVariants.Length)];

        if(scaleVariance > 0) {
            // Only x is read, so the scale becomes uniform; a variance of 0.2 on scale 1 gives a
            // value from 0.8 to 1.2.
            var variance = xForm.localScale.x * scaleVariance;
            xForm.localScale = Vector3.one * (xForm.localScale.x + Random.Range(-variance, variance));
        }

        StartCoroutine(ScaleIn());
    }

    private IEnumerator ScaleIn() {
        float t = 0f;
        while(t < 1f) {
            t += Time.deltaTime * scalingSpeed;
            meshRoot.localScale = Vector3.one * t;
            yield return null;
        }

        if(lifeTime > -1f) {
            yield return new WaitForSeconds(lifeTime);
            StartCoroutine(ScaleOut());
        }
    }

    private IEnumerator ScaleOut() {
        if(trail.driver.rested) {
            yield break;
        }

        float t = 0f;
        while(t < 1f) {
            t += Time.deltaTime * scalingSpeed;
            meshRoot.localScale = Vector3.one * (1f -t);
            yield return null;
        }

        trail.pool.ReleaseObject(gameObject);
    }
}
