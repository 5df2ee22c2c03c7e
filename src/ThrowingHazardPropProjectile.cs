/*
 * A pooled projectile that keeps its forward axis along its velocity and returns to its pool five
 * seconds after being enabled. On a trigger contact with a layer in burstMask, it spawns a burst
 * effect and releases itself. On vehicle hits it pushes the vehicle with hitForce when
 * CouldSurviveHit is false. On small destructible hits it calls Destruct on the prop.
 */
using UnityEngine;

public class ThrowingHazardPropProjectile : MonoBehaviour {

    public LayerMask burstMask;
    int vehicleLayer, destructibleSmallLayer;

    public float hitForce;

    Rigidbody rBody;

    [System.NonSerialized]
    public ObjectPool pool;
    float startTime, disablingTime;

    // Use this for initialization
    void Awake()
    {
        vehicleLayer = LayerMask.NameToLayer("Vehicle");
        destructibleSmallLayer = LayerMask.NameToLayer("DestructibleSmall");
        rBody = GetComponent<Rigidbody>();
    }

    void OnEnable()
    {
        // Reset on every enable, so the five-second lifetime restarts each time the pool reuses
        // the object.
        startTime = Time.time;
    }

    void Update()
    {
        transform.forward = rBody.velocity.normalized;
        if (Time.time - startTime > 5f)
            pool.ReleaseObject(gameObject);
    }

    void OnTriggerEnter(Collider col)
    {
        int layer = col.gameObject.layer;
        // Mask test: for layer 8 the bit is 256, and the projectile reacts only if that bit is set
        // in burstMask.
        if ((burstMask & (1 << layer)) != (1 << layer))
            return;

        if (layer == vehicleLayer)
        {
            var vehicleBody = col.GetComponentInParent<Rigidbody>();
            // The impulse is applied only when the player vehicle could not survive the hit; the
            // burst effect plays either way.
            if (!GameManager.instance.playerVehicle.CouldSurviveHit())
                vehicleBody.AddForce(rBody.velocity.normalized * hitForce, ForceMode.Impulse);
            var heightBoosterDir = vehicleBody.velocity;
            // The burst direction scales x by 5 and raises y to at least 5, so a vehicle velocity
            // of (2, -1, 3) gives (10, 5, 3).
            heightBoosterDir = new Vector3(heightBoosterDir.x * 5, Mathf.Max(heightBoosterDir.y, 5), heightBoosterDir.z);
            FXManager.instance.CreateFX(FXManager.FXType.SnowballBurst, transform.position, Quaternion.identity, heightBoosterDir);

        }
        else if (layer == destructibleSmallLayer)
        {
            DestructibleProp destructible = col.GetComponent<DestructibleProp>();
            if (destructible)
                destructible.Destruct(GetComponent<Collider>());
            FXManager.instance.CreateFX(FXManager.FXType.SnowballBurst, transform.position, Quaternion.identity);
        }
        else
        {
            FXManager.instance.CreateFX(FXManager.FXType.SnowballBurst, transform.position, Quaternion.identity);
        }

        // Every accepted hit returns the projectile to the pool that ThrowingHazardProp assigned
        // when throwing it.
        pool.ReleaseObject(gameObject);
    }
}
