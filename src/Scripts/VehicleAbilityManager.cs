/*
 * Tracks the vehicle's five pickup abilities, each a VehicleAbility timed in seconds except armor,
 * which counts hit points instead. An ability either runs now or waits as a stored duration in
 * storedAbilityDuration until UseStoredAbility fires it through the replay activation path and
 * records the claim with BrakesReplayManager. Start doubles the power of abilities tied to
 * available special vehicles. SetupAbilities runs per round to fill stored slots from the current
 * vehicle's special and from ad rewards kept in a static array. Update ticks each active ability
 * while the game is unpaused, and status changes go out through two static events.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class VehicleAbilityManager : MonoBehaviour
{
    #region portable abilities fields

    /// <summary>
    /// Armor counts points rather than time: the base duration slot receives the max point count,
    /// and the empty Update override means armor never expires by itself, only through Deactivate.
    /// </summary>
    class ArmorAbility : VehicleAbility
    {
        int maxArmor;
        int currentArmor;
        bool doubleArmor;

        public ArmorAbility(Vehicle.Ability abilityType, int max) : base(abilityType, max) { type = abilityType; maxArmor = max; }

        /// <summary>
        /// Sets the point count directly rather than adding to it. Prop collisions are switched off
        /// while any armor remains.
        /// </summary>
        public override void Activate(int startingArmor)
        {
            currentArmor = startingArmor;

            GameManager.SetPropCollisionsEnabled(false);
            active = true;

            if (onPickupStatusChanged != null)
                onPickupStatusChanged.Invoke(type, true);
        }
        /// <summary>
        /// Adds one point, or two once DoublePower was called, capped at maxArmor; e.g. doubled
        /// with 2 points gives 4, clamped to 3. It refuses at 3 or more, and prop collisions are
        /// disabled only on the first activation.
        /// </summary>
        public override void Activate()
        {
            if (currentArmor >= 3)
                return;

            if (!active)
                GameManager.SetPropCollisionsEnabled(false);

            active = true;
            currentArmor += doubleArmor ? 2 : 1;
            currentArmor = Mathf.Min(currentArmor, maxArmor);

            if (onPickupStatusChanged != null)
                onPickupStatusChanged.Invoke(type, true);
        }

        /// <summary>
        /// The float is truncated to whole points, so 2.9 starts with 2 armor.
        /// </summary>
        public override void ActivateForReplay(float ghostDuration)
        {
            Activate((int)ghostDuration);
        }

        /// <summary>
        /// Removes one hit; at zero the ability goes inactive and prop collisions come back. With
        /// no points left it returns before the event fires.
        /// </summary>
        public override void Deactivate() {
            if (currentArmor < 1)
                return;

            currentArmor -= 1;

            if (currentArmor == 0) {
                active = false;
                GameManager.SetPropCollisionsEnabled(true);
            }


            if (onPickupStatusChanged != null)
                onPickupStatusChanged.Invoke(type, false);
        }

        public override void Update() {
        
        }

        public override void DoublePower()
        {
            doubleArmor = true;
        }

        public override void Reset()
        {
            currentArmor = 0;
            active = false;
        }

        public int CurrentPoints()
        {
            return currentArmor;
        }

        public override bool HasDoublePower()
        {
            return doubleArmor == true;
        }
    }

    /// <summary>
    /// Timed ability. duration is the length of the next activation, defaultDuration the authored
    /// base, and currentDuration the countdown that Update drives.
    /// </summary>
    public class VehicleAbility
    {
        public bool active;
        protected Vehicle.Ability type;

        public float defaultDuration;
        public float duration;
        float currentDuration;
        bool doublePower;

        public VehicleAbility(Vehicle.Ability abilityType, float abilityDuration)
        {
            type = abilityType;
            defaultDuration = duration = abilityDuration;
        }

        /// <summary>
        /// Expiry is checked before the decrement, so Deactivate runs on the frame after the timer
        /// reaches zero or below. Hourglass counts in unscaled time, so Time.timeScale does not
        /// stretch it.
        /// </summary>
        public virtual void Update() {
            if (currentDuration <= 0)
            {
                Deactivate();
            }

            currentDuration -= type == Vehicle.Ability.Hourglass ? Time.unscaledDeltaTime : Time.deltaTime;
        }

        /// <summary>
        /// E.g. a 15 s ability with 6 s left returns 0.4. The value can dip slightly below 0 on the
        /// last frame.
        /// </summary>
        public float NormalizedTimeRemaining()
        {
            return currentDuration / duration;
        }

        /// <summary>
        /// doublePower is remembered so Reset keeps the doubled length after each deactivation.
        /// </summary>
        public virtual void DoublePower()
        {
            doublePower = true;
            duration = defaultDuration * 2f;
        }

        /// <summary>
        /// Compares lengths, so a duration changed by an ad reward or replay activation also reads
        /// as doubled until Reset.
        /// </summary>
        public virtual bool HasDoublePower()
        {
            return duration != defaultDuration;
        }

        /// <summary>
        /// Re-activating an active ability restarts its timer, but the status event fires only on
        /// the first activation.
        /// </summary>
        public virtual void Activate()
        {
            currentDuration = duration;

            if (active)
                return;

            active = true;

            if (onPickupStatusChanged != null)
                onPickupStatusChanged.Invoke(type, true);
        }

        public virtual void Activate(int init) { }

        /// <summary>
        /// Takes the longer of the reward and the current duration; e.g. reward 20 with duration 15
        /// runs for 20.
        /// </summary>
        public virtual void ActivateAdRewardAbility(float rewardDuration) {
            duration = Mathf.Max(rewardDuration, duration);
            currentDuration = duration;

            Activate();
        }

        /// <summary>
        /// The replay length replaces duration for this run only, since Reset restores the default
        /// or doubled length after deactivation.
        /// </summary>
        public virtual void ActivateForReplay(float ghostDuration)
        {
            duration = ghostDuration;
            currentDuration = duration;

            Activate();
        }

        public virtual void Deactivate()
        {
            if (onPickupStatusChanged != null)
                onPickupStatusChanged.Invoke(type, false);

            Reset();
        }

        public virtual void Reset()
        {
            duration = doublePower ? defaultDuration * 2f : defaultDuration;
            currentDuration = duration;
            active = false;
        }
    }

    #endregion

    #region member fields

    public static Action<Vehicle.Ability, bool> onPickupStatusChanged;
    public static Action<Vehicle.Ability, bool> onStoredPickupStatusChanged;

    /// <summary>
    /// Indexed by (int)Vehicle.Ability throughout, so the entry order has to match the enum values.
    /// </summary>
    VehicleAbility[] abilities = new VehicleAbility[]
    {
        new VehicleAbility(Vehicle.Ability.Missiles, 15f),
        new VehicleAbility(Vehicle.Ability.Shield, 15f),
        new ArmorAbility(Vehicle.Ability.Armor, 3),
        new VehicleAbility(Vehicle.Ability.LMG, 10f),
        new VehicleAbility(Vehicle.Ability.Hourglass, 12f)
    };

    /// <summary>
    /// Static, so ad rewards outlive this component and are moved into stored slots by the next
    /// SetupAbilities.
    /// </summary>
    static float[] adDurationsRemaining = new float[5];

    /// <summary>
    /// A value above zero means the ability is stored and waiting, and the value is the duration it
    /// will run for.
    /// </summary>
    float[] storedAbilityDuration = new float[5];

    #endregion

    #region interface

    public VehicleAbility GetAbility(int index)
    {
        return abilities[index];
    }

    public bool HasStoredAbility(int index)
    {
        return storedAbilityDuration[index] > 0;
    }

    /// <summary>
    /// Runs the stored duration through ActivateForReplay, logs it as a claimed pickup for replays,
    /// updates the next pickup distance, then empties the slot.
    /// </summary>
    public void UseStoredAbility(int index)
    {
        if (!HasStoredAbility(index))
            return;

        abilities[index].ActivateForReplay(storedAbilityDuration[index]);

        BrakesReplayManager.instance.AddClaimedPickupToCurrent((int)PickupManager.pickupTypebyVehicleAbility[index], storedAbilityDuration[index]);
        PickupManager.SetNextPickupDistance((Vehicle.Ability)index);

        storedAbilityDuration[index] = 0;
    }

    void StoreAbility(int index, float duration)
    {
        storedAbilityDuration[index] = duration;

        if (onStoredPickupStatusChanged != null)
            onStoredPickupStatusChanged.Invoke((Vehicle.Ability)index, true);
    }

    void ClearStoredAbilities()
    {
        for (int i = 0; i < storedAbilityDuration.Length; ++i)
        {
            storedAbilityDuration[i] = 0;
        }
    }

    void Awake()
    {
        // Ghost vehicles get no abilities, so the component removes itself.
        if (GetComponent<Vehicle>().bGhost)
        {
            enabled = false;
            Destroy(this);
        }

    }

    /// <summary>
    /// Each available special vehicle doubles its special ability for whichever vehicle is driven;
    /// a negative ability value (none) is skipped.
    /// </summary>
    void Start()
    {
        // Vehicle Specials
        foreach (var sIndex in VehicleInfoSet.instance.specialSet)
        {
            if (GameData.GetVehicleAvailable(sIndex) == false)
                continue;

            var vData = VehicleInfoSet.instance.data[sIndex];
            var sAbility = (int)vData.specialAbility;
            if (sAbility < 0)
                continue;

            abilities[sAbility].DoublePower();
        }
    }


    /// <summary>
    /// Stored slots are cleared first, so nothing carries over between rounds.
    /// </summary>
    public void SetupAbilities()
    {
        ClearStoredAbilities();

        //no stored pickups or pickup at start during a replay
        if (BrakesReplayManager.PlayingReplay())
            return;

        // Armor's duration becomes the points one pickup adds, 2 when doubled or 1 otherwise,
        // which GetAbilityDuration reports.
        if (abilities[(int)Vehicle.Ability.Armor].HasDoublePower() == true)
            abilities[(int)Vehicle.Ability.Armor].duration = 2;
        else
            abilities[(int)Vehicle.Ability.Armor].duration = 1;

        var specialAbility = (int)VehicleInfoSet.instance.data[GameData.GetVehicle()].specialAbility;
        if (specialAbility >= 0)
        {
			//start armor
            if (specialAbility == (int)Vehicle.Ability.Armor)
            {
                // An armor special starts active with 3 points and is logged for replays at once.
                // Any other special is stored to be triggered later.
                abilities[specialAbility].Activate(3);
                BrakesReplayManager.instance.AddClaimedPickupToCurrent((int)PickupManager.pickupTypebyVehicleAbility[specialAbility], 3);
            }
            else
            {
                StoreAbility(specialAbility, abilities[specialAbility].duration);
            }
        }

        // An ad reward is consumed only when its slot is free; if the vehicle special already
        // filled it, the reward stays for a later round.
        for (int i = 0; i < adDurationsRemaining.Length; ++i)
        {
            if (adDurationsRemaining[i] > 0 && !HasStoredAbility(i))
            {
                StoreAbility(i, adDurationsRemaining[i]);
                adDurationsRemaining[i] = 0;
            }
        }
	}

    void Update()
    {
        // Timers freeze while paused or when no GameManager exists.
        if (GameManager.instance == null || GameManager.instance.paused)
            return;

        for (var i = 0; i < abilities.Length; i++)
        {
            if (!abilities[i].active)
                continue;

            abilities[i].Update();
        }
    }
    #endregion

    #region helpers

    public bool UseStoredAbilities()
    {
        bool usedAny = false;

        // Stored abilities can fire only after the game has started; returns whether any fired.
        if (GameManager.gameStarted)
        {
            for (int i = 0; i < storedAbilityDuration.Length; ++i)
            {
                if (HasStoredAbility(i))
                {
                    UseStoredAbility(i);
                    usedAny = true;
                }
            }
        }

        return usedAny;
    }

    public bool IsAbilityActive(Vehicle.Ability type)
    {
        return abilities[(int)type].active;
    }

    public void SetAdDuration(Vehicle.Ability type, float rewardTime)
    {
        adDurationsRemaining[(int)type] = rewardTime;
    }

    public bool IsAdReady(Vehicle.Ability type)
    {
        return adDurationsRemaining [(int)type] > 0;
    }

    public void ActivateAbility(Vehicle.Ability type)
    {
        abilities[(int)type].Activate();
    }

    public void ActivateAbility(Vehicle.Ability type, int initializingValue) {
        abilities[(int)type].Activate(initializingValue);
    }

    public void ActivateAbilityForReplay(Vehicle.Ability type, float duration)
    {
        abilities[(int)type].ActivateForReplay(duration);
    }

    public void DeactivateAbility(Vehicle.Ability type)
    {
        abilities[(int)type].Deactivate();
    }

    /// <summary>
    /// A stored ability reports a full bar, 1, since its timer has not started.
    /// </summary>
    public float GetNormalizedTimeRemaining(Vehicle.Ability type)
    {
        if (HasStoredAbility((int)type))
        {
            return 1;
        }
        return abilities[(int)type].NormalizedTimeRemaining();
    }
    public int GetCurrentArmorPoints()
    {
        ArmorAbility armor = abilities[(int)Vehicle.Ability.Armor] as ArmorAbility;
        return armor.CurrentPoints();
    }

    public float GetAbilityDuration(Vehicle.Ability type)
    {
        return abilities[(int)type].duration;
    }
    #endregion

}
