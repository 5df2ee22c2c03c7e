/*
 * Breaks scenery props when something enters their trigger: OnTriggerEnter uses the other
 * collider's layer to decide whether to break, and a vehicle hitting a car-stopping prop must be
 * able to survive and must take a hit first. Break and shot requests go through a
 * DestructibleRoot, either shared from an ancestor or owned by this object. That root raises
 * events, which OnDestruct and OnShot answer by spawning each EffectsSet's particles, material,
 * tint and sound. Blasted breaks push debris outward with an explosion falloff; other breaks
 * inherit the hitter's velocity.
 */
using System;
using UnityEngine;


/// <summary>
/// One debris effect: the particle type, an optional material override, a tint multiplied into the
/// start color and a sound that is skipped when set to None, all spawned at location.
/// </summary>
[Serializable]
public class EffectsSet
{
    public FXManager.FXType effect;
    public Material material;
    public AudioManager.SoundType sound;
    public Transform location;
    public Color particleTint = Color.white;
    public bool useTransformRotation;
}

public class DestructibleProp : MonoBehaviour
{
    public bool isTree;
    public bool canStopCar;
    public bool disableSelf;

    public EffectsSet[] effects;

    private DestructibleRoot destructibleRoot;

    /// <summary>
    /// Layer indices are looked up once in Awake for the comparisons in OnTriggerEnter.
    /// </summary>
    int driverLayer;
    int vehicleLayer;
    int projectileLayer;
    int hamsterLayer;
    int destructableLayer;

    void Awake()
    {
        driverLayer = LayerMask.NameToLayer("Driver");
        vehicleLayer = LayerMask.NameToLayer("Vehicle");
        projectileLayer = LayerMask.NameToLayer("Projectile");
        hamsterLayer = LayerMask.NameToLayer("HamsterBall");
        destructableLayer = LayerMask.NameToLayer("Destructible");

        // Without disableSelf the prop joins the nearest DestructibleRoot above it, or one added
        // to the scene root, so breaking it disables the whole group; with disableSelf its own
        // root disables only this object.
        if(!disableSelf)
        {
            destructibleRoot = transform.GetComponentInParent<DestructibleRoot>();

            if(destructibleRoot == null)
            {
                destructibleRoot = transform.root.gameObject.AddComponent<DestructibleRoot>();
            }
        }
        else
        {
            destructibleRoot = GetComponent<DestructibleRoot>();

            if(destructibleRoot == null)
            {
                destructibleRoot = gameObject.AddComponent<DestructibleRoot>();
            }
        }

        // These subscriptions are how Destruct and Shot reach OnDestruct and OnShot.
        destructibleRoot.postDestruct += OnDestruct;
        destructibleRoot.postShot += OnShot;
    }

    void OnTriggerEnter(Collider other)
    {
        int layer = other.gameObject.layer;

        if(layer == vehicleLayer)
        {
            if(canStopCar)
            {
                Vehicle vehicle = other.GetComponentInParent<Vehicle>();

                // A vehicle that could not survive the hit leaves the prop standing and takes no
                // hit here.
                if(!vehicle.CouldSurviveHit())
                {
                    return;
                }

                // Armor without an active shield gets the armor-break effect at the nearest point
                // of the vehicle's colliders.
                if(!vehicle.abilityManager.IsAbilityActive(Vehicle.Ability.Shield) && vehicle.abilityManager.IsAbilityActive(Vehicle.Ability.Armor))
                {
                    FindShieldBreakPoint(other);
                }

                vehicle.TakeHit();

                Destruct(other);
            }
            else
            {
                Destruct(other);
            }
        }
        else if(layer == projectileLayer)
        {
            // Projectiles mark the break as blasted, which switches the debris to explosion
            // velocity.
            Destruct(other, true);
        }
        else if(layer == driverLayer || layer == destructableLayer)
        {
            // Drivers and other destructibles break only props that cannot stop a car.
            if(!canStopCar)
            {
                Destruct(other);
            }
        }
        else if (layer == hamsterLayer)
        {
            Destruct(other);
        }
    }

    /// <summary>
    /// Returns a linear falloff from 1 at the source down to the range, floored at 0.1: distance 2
    /// with range 8 gives 0.75, and distance 8 or more gives 0.1.
    /// </summary>
    private float CalculateExplosionValue(Vector3 aSource, Vector3 aTarget, float aRange)
    {
        float distance = (aTarget - aSource).magnitude;

        if(distance > aRange)
        {
            return 0.1f;
        }
        
        float value = 1 - (distance / aRange);
        return value > 0.1 ? value : 0.1f;
    }

    /// <summary>
    /// The search starts one unit above this prop and checks every collider under the hitting
    /// collider's parent; if none are found, the point stays at the world origin.
    /// </summary>
    private void FindShieldBreakPoint(Collider col)
    {
        //Find the closest bounding box to the colliding object.
        Collider[] cols = col.transform.parent.GetComponentsInChildren<Collider>();

        Vector3 from = transform.position + Vector3.up;
        Vector3 closestPointOnBounds = Vector3.zero; // Closest point on the bounding box of bColl.
        float closestPointDistance = float.PositiveInfinity; // Distance to closestPointOnBounds from aColl.

        for (int i = 0; i < cols.Length; ++i)
        {
            // Find closest point on the bounding box of bColl from aColl.
            Vector3 thePointOnBounds = cols[i].ClosestPointOnBounds(from);

            // Distance from aColl to thePointOnBounds
            float theDistance = Vector3.Distance(thePointOnBounds, from);

            if (theDistance < closestPointDistance)
            {
                // theDistance is smaller than the closest distance we have so far.
                closestPointOnBounds = thePointOnBounds;
                closestPointDistance = theDistance;
            }
        }

        FXManager.instance.CreateFX(FXManager.FXType.Spark, closestPointOnBounds, Quaternion.identity);

        Vector3 velocity = col.transform.root.GetComponentInChildren<Rigidbody>().velocity;
        // Raising y to at least 5 throws the armor pieces upward: a velocity of (10, -2, 0)
        // becomes (10, 5, 0).
        velocity = new Vector3(velocity.x, Mathf.Max(velocity.y, 5f), velocity.z);

        FXManager.instance.CreateFX(FXManager.FXType.ArmorBreak, closestPointOnBounds, Quaternion.LookRotation(velocity.normalized), velocity);
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.ArmorHit, true, false, col.transform);
    }

    /// <summary>
    /// Forwards to the root, which raises its pre and post events and then deactivates its object.
    /// </summary>
    public void Destruct(Collider other, bool blasted = false)
    {
        if(destructibleRoot != null)
        {
            destructibleRoot.OnDestruct(other, blasted);
        }
    }

    public void Shot(Vector3 fromDirection, float force)
    {
        if(destructibleRoot != null)
        {
            destructibleRoot.OnShot(fromDirection, force);
        }
    }

    void OnDestruct(Collider other, bool blasted)
    {
        // The hitter's Rigidbody is read from its root and used only for unblasted breaks.
        Rigidbody rbParent = other.transform.root.GetComponentInChildren<Rigidbody>();

        // spawn destructed prop
        foreach (EffectsSet effect in effects)
        {
            Vector3 fxVelocity = Vector3.zero;

            if(blasted)
            {
                // Blasted debris moves away from the impact at the falloff times
                // Missile.explosionForce, and the vertical part is then set to half that value.
                float explosionValue = CalculateExplosionValue(other.transform.position, effect.location.position, Missile.explosionRadius) * Missile.explosionForce;

                fxVelocity = (effect.location.position - other.transform.position).normalized * explosionValue;
                fxVelocity.y = 0.5f * explosionValue;
            }
            else
            {
                // Unblasted debris inherits the hitter's velocity plus 3 upward.
                fxVelocity = rbParent.velocity;
                fxVelocity.y += 3f;
            }
           
            ParticleSystem particleSys = FXManager.instance.CreateFX(effect.effect, effect.location.position, effect.useTransformRotation ? Quaternion.identity : effect.location.rotation, fxVelocity);

            var main = particleSys.main;
            // Tinting multiplies the prefab's start color, so white leaves it unchanged.
            main.startColor = main.startColor.color * effect.particleTint;

            if (effect.material != null)
            {
                particleSys.GetComponent<ParticleSystemRenderer>().material = effect.material;
            }

            if (effect.sound != AudioManager.SoundType.None)
            {
                AudioManager.instance.PlaySoundEffect(effect.sound, true, false, effect.location);
            }
        }
        // Only trees broken without a blast count toward GameData.treesHit.
        if(isTree && !blasted)
        {
            GameData.treesHit++;
        }
    }

    void OnShot(Vector3 fromDirection, float force)
    {
        foreach (EffectsSet effect in effects)
        {
            ParticleSystem particleSys = FXManager.instance.CreateFX(effect.effect, effect.location.position, effect.useTransformRotation ? Quaternion.identity : effect.location.rotation);

            var main = particleSys.main;
            main.startColor = main.startColor.color * effect.particleTint;

            if (effect.material != null)
            {
                particleSys.GetComponent<ParticleSystemRenderer>().material = effect.material;
            }

            // One curve is reused and its constantMax keeps growing, so each axis includes the
            // earlier terms: fromDirection (1, 0, 0) with force 4 gives x 4, y 6 and z 6.
            var velocity = particleSys.velocityOverLifetime;
            ParticleSystem.MinMaxCurve velocityX = new ParticleSystem.MinMaxCurve();

            velocityX.constantMax += fromDirection.x * force;
            velocity.x = velocityX;

            velocityX.constantMax += 0.5f * force;
            velocity.y = velocityX;

            velocityX.constantMax += fromDirection.z * force;
            velocity.z = velocityX;

            if (effect.sound != AudioManager.SoundType.None)
            {
                AudioManager.instance.PlaySoundEffect(effect.sound, true, false, effect.location);
            }
        }
    }
}
