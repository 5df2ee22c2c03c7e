/*
 * Pre-instantiates a fixed pool of particle systems for each effect type and hands them out in
 * rotation. Awake builds parallel arrays indexed by enum value minus one, lets the current theme
 * swap prefabs, and records each type's start color and material from its first instance. CreateFX
 * takes the next instance in a type's pool, moves it, restores those recorded values and restarts
 * it. The overloads then adjust its velocity-over-lifetime curves.
 */
using UnityEngine;

public class FXManager : MonoBehaviour {

    /// <summary>
    /// Must match the number of enum values after None and the length of both arrays built in
    /// Awake.
    /// </summary>
    private const int FX_COUNT = 12;
    public enum FXType
    {
        None = 0,
        SmallDustImpact = 1,
        CoinCollect = 2,
        Foliage = 3,
        TreeTrunk = 4,
        Fence = 5,
        Grass = 6,
        Spark = 7,
        WaterSplash = 8,
        Explosion = 9,
        PrizeBurst = 10,
        ArmorBreak = 11,
        SnowballBurst = 12
    }

    public static FXManager instance;
    int[] currentEffectIndex;
    ParticleSystem[][] effectPools;
    Color[] particleStartColors;
    Material[] particleStartMaterials;

    public int numSmallDustImpact;
    public GameObject smallDustImpactEffect;

    public int numCoinCollect;
    public GameObject coinCollectEffect;

    public int numFoliage;
    public GameObject foliageEffect;

    public int numTreeTrunk;
    public GameObject treeTrunkEffect;

    public int numFence;
    public GameObject fenceEffect;

    public int numGrass;
    public GameObject grassEffect;

    public int numSparks;
    public GameObject sparkEffect;

    public int numWaterSplash;
    public GameObject waterSplashEffect;

    public int numExplosion;
    public GameObject explosionEffect;

    public int numPrizeBurst;
    public GameObject prizeBurstEffect;

    public int numArmorBurst;
    public GameObject armorBurstEffect;

    public int numSnowballBurst;
    public GameObject snowballBurstEffect;

    void Awake()
    {
        instance = this;

        // Order here and in fxArray follows the enum, since index i holds type i + 1.
        int[] counts = { numSmallDustImpact, 
                         numCoinCollect, 
                         numFoliage, 
                         numTreeTrunk, 
                         numFence, 
                         numGrass, 
                         numSparks, 
                         numWaterSplash, 
                         numExplosion, 
                         numPrizeBurst, 
                         numArmorBurst,
                        numSnowballBurst};

        GameObject[] fxArray = { smallDustImpactEffect, 
                                 coinCollectEffect, 
                                 foliageEffect, 
                                 treeTrunkEffect, 
                                 fenceEffect, 
                                 grassEffect, 
                                 sparkEffect, 
                                 waterSplashEffect, 
                                 explosionEffect, 
                                 prizeBurstEffect, 
                                 armorBurstEffect,
                                 snowballBurstEffect};

        ThemeInfo theme = ThemeInfo.current;

        if(theme.fxOverrides != null)
        {
            foreach(FXOverride fxo in theme.fxOverrides)
            {
                // Enum value minus one gives the array slot; for example Spark (7) replaces slot
                // 6, sparkEffect.
                fxArray[(int)fxo.type - 1] = fxo.effect;
            }
        }

        GameObject parentObj = new GameObject();
        parentObj.name = "FX_Pool";

        effectPools = new ParticleSystem[FX_COUNT][];
        currentEffectIndex = new int[FX_COUNT];
        particleStartColors = new Color[FX_COUNT];
        particleStartMaterials = new Material[FX_COUNT];

        for (int i = 0; i < FX_COUNT; i++)
        {
            effectPools[i] = new ParticleSystem[counts[i]];
            for(int j=0; j<counts[i]; j++)
            {
                effectPools[i][j] = Instantiate(fxArray[i], Vector3.zero, Quaternion.identity).GetComponent<ParticleSystem>();
                effectPools[i][j].gameObject.transform.parent = parentObj.transform;
            }

            // Captured once from the first instance so CreateFX can restore them each time an
            // instance is reused.
            particleStartColors[i] = effectPools[i][0].main.startColor.color;
            particleStartMaterials[i] = effectPools[i][0].GetComponent<ParticleSystemRenderer>().material;
        }
    }

    public ParticleSystem CreateFX(FXType _type, Vector3 _pos, Quaternion _rot)
    {
        int fIndex = (int)_type - 1;
        int currIndex = currentEffectIndex[fIndex];
        // Round-robin: with a pool of 3 and current index 2, the next call gets (2 + 1) % 3 = 0,
        // so the oldest instance is reused even if it is still playing.
        currentEffectIndex[fIndex] = (currIndex + 1) % effectPools[fIndex].Length;

        ParticleSystem pSystem = effectPools[fIndex][currIndex];
        pSystem.transform.position = _pos;
        pSystem.transform.rotation = _rot;
        ParticleSystem.MainModule main = pSystem.main;
        // Restores the captured start color and material, undoing changes that earlier callers
        // made to this shared instance.
        main.startColor = particleStartColors[fIndex];
        pSystem.GetComponent<ParticleSystemRenderer>().material = particleStartMaterials[fIndex];

        pSystem.gameObject.SetActive(true);
        // Clear removes particles left from the instance's previous use before it plays again.
        pSystem.Clear();
        pSystem.Play();

        return pSystem;
    }

    public ParticleSystem CreateFX(FXType _type, Vector3 _pos, Quaternion _rot, Vector3 force)
    {
        ParticleSystem pSystem = CreateFX(_type, _pos, _rot);

        // The module and curve types are structs, so each curve is copied, edited and assigned
        // back for the change to take effect.
        ParticleSystem.VelocityOverLifetimeModule vol = pSystem.velocityOverLifetime;
        vol.enabled = true;

        ParticleSystem.MinMaxCurve xCurve = vol.x;
        ParticleSystem.MinMaxCurve yCurve = vol.y;
        ParticleSystem.MinMaxCurve zCurve = vol.z;

        ParticleSystem.MinMaxCurve[] curves = { xCurve, yCurve, zCurve };

        for (int i = 0; i < 3; i++)
            curves[i].constantMax = force[i];

        vol.x = curves[0];
        vol.y = curves[1];
        vol.z = curves[2];

        return pSystem;
    }

    /// <summary>
    /// Adds the velocity to each axis's current upper bound, e.g. a constantMax of 2 with
    /// velocity.x 5 becomes 7. It does not enable the module itself.
    /// </summary>
    public void ApplyInheritedVelocityToParticleSystem(ParticleSystem pSystem, Vector3 velocity)
    {
        // CreateFX restores only color and material, so values set here stay on the instance when
        // it is handed out again.
        ParticleSystem.VelocityOverLifetimeModule vol = pSystem.velocityOverLifetime;

        ParticleSystem.MinMaxCurve xCurve = vol.x;
        xCurve.constantMax += velocity.x;
        vol.x = xCurve;

        ParticleSystem.MinMaxCurve yCurve = vol.y;
        yCurve.constantMax += velocity.y;
        vol.y = yCurve;

        ParticleSystem.MinMaxCurve zCurve = vol.z;
        zCurve.constantMax += velocity.z;
        vol.z = zCurve;
    }
	
}
