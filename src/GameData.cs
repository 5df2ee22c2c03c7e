/*
 * Holds the player's saved progress in one private instance, `current`, reached only through
 * static accessors. It covers the vehicle and costume unlock bit sets, the selected driver,
 * costumes and vehicle, coin ledgers, present timers, trial state and lifetime stats. Per-run
 * counters live in public static fields: ApplySessionStats folds them into the saved totals and
 * ResetSessionStats zeroes them. Purchase state is static and is never written by SaveData; the
 * IAP bit sets, piggybank flag and IAP coins change only in ApplyNonConsumable. Load must run
 * before any accessor, since they all dereference `current`. Save writes a versioned binary layout
 * that Load_v_0_X reads back, older minor versions included.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

public class GameData
{
    public const int DEFAULT_DRIVER = 0;
    public const int DRIVER_COUNT = 2;

    public const int DEFAULT_COSTUME_PHIL = 0;
    public const int DEFAULT_COSTUME_ANITA = 0;

    /// <summary>
    /// Size of each costume bit set; 16 bytes hold 128 bits, so costume indices 0 to 127 fit.
    /// </summary>
    const int COSTUME_BYTES = 16;

    public const int DEFAULT_VEHICLE = 0;

    /// <summary>
    /// Size of each vehicle bit set; 16 bytes give 128 bits, so vehicle indices 0 to 127 fit.
    /// </summary>
    const int VEHICLE_BYTES = 16;

    /// <summary>
    /// TimeToNextPresent adds this many hours to the last award time.
    /// </summary>
    const double PRESENT_INTERVAL_HOURS = 6f;

    const int TRIAL_OFFER_INTERVAL_INITIAL = 5;
    /// <summary>
    /// Non-trial runs that must pass before IsTrialAvailable turns true; also the starting
    /// countdown for a new save.
    /// </summary>
    const int TRIAL_OFFER_INTERVAL = 5;
    /// <summary>
    /// Number of runs a trial vehicle lasts after ActivateTrial.
    /// </summary>
    const int TRIAL_RUNS = 3;

    /// <summary>
    /// Buying this vehicle sets piggybankOwned, which makes GetCoinValue return 2 instead of 1.
    /// </summary>
    public const int PIGGYBANK_VEHICLE = 51;

    /// <summary>
    /// LoadData sets this vehicle's unlock bit whenever ownSkylineModHack is true.
    /// </summary>
    const int SKYLINE_MOD_VEHICLE = 76;

    /// <summary>
    /// IsCostumeFree treats these three indices as available without unlock or purchase.
    /// </summary>
    const int PEWDIEPIE_COSTUME = 45;   // free future
    const int DAN_TDM_COSTUME = 66;     // free future
    const int SEPTIC_COSTUME = 77;      // free future

    public const int HEARSE_VEHICLE = 90;

    public const int CHRISTMAS_VEHICLE = 95;

    public const int PACECAR_VEHICLE = 110; // Indy 500

    public const int JAPAN_VEHICLE = 116;

    public const int PUMPKIN_HEAD_COSTUME = 81;

    public const int DRAGULA_VEHICLE = 90; // copy of the hearse

    public const int HALLOWEEN_2_COSTUME = 81;

    public const int SANTA_COSTUME_M = 84;
    public const int SANTA_COSTUME_F = 85;

    public const int PIT_CREW_COSTUME = 92;

    public const int SKATER_COSTUME = 96;

    public const int SKATER_VEHICLE = 121;

    public const int JAPAN_COSTUME = 95;

    /// <summary>
    /// ApplyNonConsumable sets adsRemoved when it receives this product ID.
    /// </summary>
    public const string UNLOCK_ADS_PRODUCT_ID = "brakes.removeads";


    /// <summary>
    /// Null until Load runs; every instance-backed accessor dereferences it.
    /// </summary>
    private static GameData current = null;

    /// <summary>
    /// Flags are stored as a raw uint in `flags`, so several can be set, cleared or tested at once.
    /// </summary>
    [Flags]
    public enum GameFlag : uint
    {
        None = 0,
    }
    /// <summary>
    /// Bits of GameFlag, saved and loaded as a single uint.
    /// </summary>
    uint flags;

    int prizesCollected;
    int presentsCollected;
    DateTime presentLastAwardedTime = DateTime.UtcNow;
    int presentsForSeasonCollected;
    DateTime presentForSeasonLastAwardedTime = DateTime.UtcNow;

    int trialsUsed;

    /// <summary>
    /// Counts down once per non-trial run; a trial can be offered when it reaches zero or below.
    /// </summary>
    int trialOfferRunsTilNext = TRIAL_OFFER_INTERVAL;
    /// <summary>
    /// IsTrial is true while this is above zero; ApplySessionStats takes one off per trial run.
    /// </summary>
    int trialRunsRemaining;

    /// <summary>
    /// -1 means no trial vehicle; a value of 0 or more with no runs left is how IsTrialComplete
    /// spots a finished trial.
    /// </summary>
    int trialVehicleIndex = -1;

    int coinsSpentPrizes;
    int coinsSpentProducts;
    int coinsCollectedTotal;
    int coinsByAd;
    int coinsByPresent;
    int coinsByMission;
    int coinsfromcarsforcoins;


    int driverIndex;

    int vehicleIndex;
    /// <summary>
    /// Bit set with index i at byte i/8, bit i&amp;7; it is filled in the constructor and by
    /// SetVehicleUnlocked.
    /// </summary>
    byte[] vehiclesUnlocked;

    /// <summary>
    /// Selected costume per driver, indexed by driver number; only two entries are saved.
    /// </summary>
    int[] costumeIndex;
    byte[] costumesUnlocked;

    /// <summary>
    /// Purchase bit sets share the unlock layout but are static, so they are not part of the save
    /// file.
    /// </summary>
    static byte[] costumesIAP = new byte[COSTUME_BYTES];
    static byte[] vehiclesIAP = new byte[VEHICLE_BYTES];

    static int coinsFromIAP = 0;
    static bool piggybankOwned = false;

    /// <summary>
    /// -1 means no promo; any index equal to the promo value counts as free.
    /// </summary>
    static int vehiclePromo = -1;
    static int costumePromo = -1;

    static bool ownSkylineModHack = false;

    /// <summary>
    /// Set when the ads product is applied; public, so other code can read or set it directly.
    /// </summary>
    public static bool adsRemoved = false;

    float travelledDistanceMax;
    float travelledDistanceTotal;
    float thrownDistanceMax;
    float thrownDistanceTotal;
    float thrownHeightMax;
    int carFlipsMax;
    int carFlipsTotal;
    int treesHitTotal;

    /// <summary>
    /// Per-run values written during play; ApplySessionStats turns them into saved maxima and
    /// totals.
    /// </summary>
    public static float travelledDistance;
    public static float thrownDistance;
    public static float thrownHeight;
    public static int carFlips;
    public static int treesHit;
    public static int coinsCollected;

    /// <summary>
    /// True after a Load that fell back to a fresh GameData.
    /// </summary>
    static bool newSaveGame = false;

    /// <summary>
    /// Private, so instances are only made by Load; the result is a fresh state with the default
    /// vehicle and default costumes unlocked.
    /// </summary>
    GameData()
    {
        // vehicle init: default only one vehicle unlocked
        this.vehiclesUnlocked = new byte[GameData.VEHICLE_BYTES];
        for (int i = 0; i < GameData.VEHICLE_BYTES; i++)
        {
            this.vehiclesUnlocked[i] = 0;
        }
        // With DEFAULT_VEHICLE 0 this sets bit 0 of byte 0, giving 0x01; an index of 13 would set
        // bit 5 of byte 1.
        this.vehiclesUnlocked[GameData.DEFAULT_VEHICLE / 8] |= (byte)(1 << (GameData.DEFAULT_VEHICLE & 0x7));

        // driver/costume init: default costume of both drivers

        this.costumeIndex = new int[GameData.DRIVER_COUNT];

        this.costumesUnlocked = new byte[GameData.COSTUME_BYTES];
        for (int i = 0; i < GameData.COSTUME_BYTES; i++)
        {
            this.costumesUnlocked[i] = 0;
        }

        // costumeIndex is all zeros at this point, so both drivers mark costume 0, which matches
        // both default costume constants.
        for (int j = 0; j < GameData.DRIVER_COUNT; j++)
        {
            int ci = this.costumeIndex[j];
            this.costumesUnlocked[ci / 8] |= (byte)(1 << (ci & 0x7));
        }
    }


    /// <summary>
    /// True only when every bit of flag is set; for None (0) it is always true.
    /// </summary>
    public static bool GetFlag(GameFlag flag)
    {
        return ((GameData.current.flags & (uint)flag) == (uint)flag);
    }

    public static void SetFlag(GameFlag flag)
    {
        GameData.current.flags |= (uint)flag;
    }

    public static void ClearFlag(GameFlag flag)
    {
        GameData.current.flags &= ~(uint)flag;
    }

    /// <summary>
    /// Routes to SetFlag or ClearFlag so callers can apply a boolean directly.
    /// </summary>
    public static void SetFlag(GameFlag flag, bool state)
    {
        if (state)
        {
            GameData.SetFlag(flag);
        }
        else
        {
            GameData.ClearFlag(flag);
        }
    }


    public static bool HasPaidToRemoveAds()
    {
        return GameData.adsRemoved;
    }


    /// <summary>
    /// Stores the index without range checks; GetEligiblePrizeCostumes passes it to GetCostume,
    /// which indexes costumeIndex.
    /// </summary>
    public static void SetDriver(int index)
    {
        current.driverIndex = index;
    }

    public static int GetDriver()
    {
        return current.driverIndex;
    }


    /// <summary>
    /// Index 53 gives byte 6, bit 5 (mask 0x20); an index of 128 or more runs past the 16-byte
    /// array and throws.
    /// </summary>
    public static void SetCostumeUnlocked(int index)
    {
        current.costumesUnlocked[index / 8] |= (byte)(1 << (index & 0x7));
    }

    public static bool GetCostumeUnlocked(int index)
    {
        // Shifts the target bit down to position 0 and masks it, the read side of
        // SetCostumeUnlocked.
        return ((current.costumesUnlocked[index / 8] >> (index & 0x7)) & 1) != 0;
    }

    public static bool GetCostumePurchased(int index)
    {
        return ((GameData.costumesIAP[index / 8] >> (index & 0x7)) & 1) != 0;
    }

    public static void SetCostumePromo(int index)
    {
        GameData.costumePromo = index;
    }

    public static int GetCostumePromo()
    {
        return GameData.costumePromo;
    }

    /// <summary>
    /// A costume is free when it is the current promo or one of the three fixed free indices.
    /// </summary>
    static bool IsCostumeFree(int index)
    {
        return index == GameData.costumePromo || index == GameData.PEWDIEPIE_COSTUME || index == GameData.DAN_TDM_COSTUME || index == GameData.SEPTIC_COSTUME;
    }

    /// <summary>
    /// Earned, bought or free all count; GetCostume relies on this check for its fallback.
    /// </summary>
    public static bool GetCostumeAvailable(int index)
    {
        return GameData.GetCostumeUnlocked(index) || GameData.GetCostumePurchased(index) || GameData.IsCostumeFree(index);
    }


    public static void SetCostume(int driver, int index)
    {
        current.costumeIndex[driver] = index;
    }

    /// <summary>
    /// Checks the stored choice on every read; if it is no longer available, for example after a
    /// promo changes, the driver's default costume is stored and returned, so this getter can write
    /// state.
    /// </summary>
    public static int GetCostume(int driver)
    {
        if (!GetCostumeAvailable(current.costumeIndex[driver]))
        {
            SetCostume(driver, (driver == 0) ? GameData.DEFAULT_COSTUME_PHIL : GameData.DEFAULT_COSTUME_ANITA);
        }
        return current.costumeIndex[driver];
    }

    /// <summary>
    /// ORs every byte together, so any single purchase bit makes the result nonzero.
    /// </summary>
    public static bool HasInAppPurchasedAnyCostume()
    {
        byte value = 0;
        foreach (byte byteValue in GameData.costumesIAP)
        {
            value |= byteValue;
        }

        return (value != 0);
    }


    public static void SetVehicleUnlocked(int index)
    {
        current.vehiclesUnlocked[index / 8] |= (byte)(1 << (index & 0x7));
    }

    public static bool GetVehicleUnlocked(int index)
    {
        return ((current.vehiclesUnlocked[index / 8] >> (index & 0x7)) & 1) != 0;
    }

    public static bool GetVehiclePurchased(int index)
    {
        return ((GameData.vehiclesIAP[index / 8] >> (index & 0x7)) & 1) != 0;
    }

    public static void SetVehiclePromo(int index)
    {
        GameData.vehiclePromo = index;
    }

    public static int GetVehiclePromo()
    {
        return GameData.vehiclePromo;
    }

    /// <summary>
    /// Unlike costumes, only the promo index makes a vehicle free.
    /// </summary>
    static bool IsVehicleFree(int index)
    {
        return index == GameData.vehiclePromo;
    }

    public static bool GetVehicleAvailable(int index)
    {
        return GameData.GetVehicleUnlocked(index) || GameData.GetVehiclePurchased(index) || GameData.IsVehicleFree(index);
    }

    public static void SetVehicle(int index)
    {
        current.vehicleIndex = index;
    }

    /// <summary>
    /// Same fallback as GetCostume: an unavailable stored vehicle is replaced by DEFAULT_VEHICLE
    /// before it is returned.
    /// </summary>
    public static int GetPrimaryVehicle()
    {
        if (!GetVehicleAvailable(current.vehicleIndex))
        {
            SetVehicle(GameData.DEFAULT_VEHICLE);
        }
        return current.vehicleIndex;
    }

    /// <summary>
    /// During a trial the trial index is returned without an availability check; otherwise the
    /// checked primary vehicle is returned.
    /// </summary>
    public static int GetVehicle()
    {
        return IsTrial() ? current.trialVehicleIndex : GetPrimaryVehicle();
    }

    public static bool HasInAppPurchasedAnyVehicle()
    {
        byte value = 0;
        foreach (byte byteValue in GameData.vehiclesIAP)
        {
            value |= byteValue;
        }

        return (value != 0);
    }


    public static bool HasInAppPurchasedAnything()
    {
        return true;
    }

    public static void AddPrizeCollected()
    {
        ++current.prizesCollected;
    }

    /// <summary>
    /// Stamps the award time in UTC; TimeToNextPresent measures from this.
    /// </summary>
    public static void SetPresentCollected()
    {
        current.presentLastAwardedTime = DateTime.UtcNow; // DateTime ignores daylight savings, I think
        ++current.presentsCollected;
    }

    /// <summary>
    /// Zero before the first present; otherwise the span until PRESENT_INTERVAL_HOURS after the
    /// last award, which is negative once overdue. For example, an award at 10:00 UTC checked at
    /// 13:30 leaves 2.5 hours.
    /// </summary>
    public static TimeSpan TimeToNextPresent()
    {
        if(current.presentsCollected == 0)
        {
            return TimeSpan.Zero;
        }

        return current.presentLastAwardedTime.AddHours(PRESENT_INTERVAL_HOURS).Subtract(DateTime.UtcNow);
    }

    public static int GetPresentsCollected()
    {
        return current.presentsCollected;
    }

    public static void SetPresentForSeasonCollected()
    {
        current.presentForSeasonLastAwardedTime = DateTime.UtcNow;
        ++current.presentsForSeasonCollected;
    }

    /// <summary>
    /// The first seasonal present is always allowed. After that, the last award must be earlier
    /// than local midnight today converted to UTC, which limits it to one per local calendar day.
    /// </summary>
    public static bool EligibleForPresentForSeason()
    {
        return current.presentsForSeasonCollected == 0 || current.presentForSeasonLastAwardedTime < DateTime.Today.ToUniversalTime();
    }

    public static int GetPresentsForSeasonCollected()
    {
        return current.presentsForSeasonCollected;
    }


    /// <summary>
    /// Reaches zero after TRIAL_OFFER_INTERVAL non-trial runs counted down by ApplySessionStats.
    /// </summary>
    public static bool IsTrialAvailable()
    {
        return (current.trialOfferRunsTilNext <= 0);
    }

    /// <summary>
    /// Starts a trial: it restarts the offer countdown, grants TRIAL_RUNS runs and records the
    /// vehicle that GetVehicle will return.
    /// </summary>
    public static void ActivateTrial(int index)
    {
        ++current.trialsUsed;
        current.trialOfferRunsTilNext = TRIAL_OFFER_INTERVAL;
        current.trialRunsRemaining = TRIAL_RUNS;
        current.trialVehicleIndex = index;
    }

    /// <summary>
    /// Declining only restarts the countdown; no trial state changes.
    /// </summary>
    public static void RejectTrial()
    {
        current.trialOfferRunsTilNext = TRIAL_OFFER_INTERVAL;
    }

    /// <summary>
    /// Ends the trial at once and clears the vehicle, so IsTrialComplete is false afterwards.
    /// </summary>
    public static void CancelTrial()
    {
        GameData.ClearTrialVehicle();
        current.trialRunsRemaining = 0;
    }

    public static bool IsTrial()
    {
        return (current.trialRunsRemaining > 0);
    }

    /// <summary>
    /// True once the runs have run out while the trial vehicle is still recorded, meaning
    /// ClearTrialVehicle has not been called yet.
    /// </summary>
    public static bool IsTrialComplete()
    {
        return (!GameData.IsTrial() && current.trialVehicleIndex >= 0);
    }

    public static int GetTrialVehicle()
    {
        return current.trialVehicleIndex;
    }

    public static void ClearTrialVehicle()
    {
        current.trialVehicleIndex = -1;
    }

    public static void SpendCoinsOnPrize(int count)
    {
        current.coinsSpentPrizes += count;
    }

    public static void SpendCoinsOnProduct(int count)
    {
        current.coinsSpentProducts += count;
    }

    public static int GetCoinValue()
    {
        return (GameData.piggybankOwned) ? 2 : 1;
    }

    /// <summary>
    /// Adds to the per-run counter, so the coin shows in GetTotalCoinCount at once and moves into
    /// coinsCollectedTotal at ApplySessionStats.
    /// </summary>
    public static void AddCollectedCoin()
    {
        GameData.coinsCollected += GameData.GetCoinValue();
    }

    public static void AddCoinsByAd(int count)
    {
        current.coinsByAd += count;
    }

    public static void AddPresentCoins(int count)
    {
        current.coinsByPresent += count;
    }

    public static void AddMissionCoins(int count)
    {
        current.coinsByMission += count;
    }
    public static void AddCoinsByCoinsForCars(int count)
    {
        current.coinsfromcarsforcoins += count;
    }


    /// <summary>
    /// Balance is all income minus all spending. The current run's coins and coinsCollectedTotal
    /// are both included, but ApplySessionStats moves one into the other and zeroes the first, so
    /// nothing is counted twice. Example: 100 banked, 20 this run, 30 from ads and 50 spent on
    /// prizes gives 100.
    /// </summary>
    public static int GetTotalCoinCount()
    {
        return -current.coinsSpentPrizes - current.coinsSpentProducts + GameData.coinsCollected + current.coinsCollectedTotal + current.coinsByAd + current.coinsByPresent + current.coinsByMission + GameData.coinsFromIAP + current.coinsfromcarsforcoins;
    }

    /// <summary>
    /// Counts earned coins only: IAP coins, coins-for-cars, spending and the current run's
    /// unapplied coins are left out. ApplyAchievements uses it for the coin targets.
    /// </summary>
    public static int GetCoinEarnTotal()
    {
        return current.coinsCollectedTotal + current.coinsByAd + current.coinsByPresent + current.coinsByMission;
    }

    /// <summary>
    /// Prize candidates skip the default vehicle, anything outside the prize pool or marked
    /// special, anything purchased or unlocked, and the vehicle now in use (trial or primary). The
    /// loop index is used as the vehicle index.
    /// </summary>
    public static VehicleInfo[] GetEligiblePrizeCars()
    {
        VehicleInfo[] all = VehicleInfoSet.instance.data;
        var available = new List<VehicleInfo>(all.Length);
        for (int i = 0; i < all.Length; i++)
        {
            if (i == GameData.DEFAULT_VEHICLE) continue;
            if (!all[i].available_prizepool) continue;
            if (all[i].special) continue;
            if (GameData.GetVehiclePurchased(i) || i == GameData.GetVehicle()) continue;
            if (GameData.GetVehicleUnlocked(i)) continue;
            available.Add(all[i]);
        }
        return available.ToArray();
    }

    /// <summary>
    /// Skips the default costume index, purchased or unlocked costumes, the current driver's
    /// costume, costumes with a special ability and those outside the prize pool. The GetCostume
    /// call here may reset an unavailable selection to its default.
    /// </summary>
    public static CostumeItemInfo[] GetEligiblePrizeCostumes()
    {
        CostumeItemInfo[] all = CostumeInfoSet.instance.data;
        var available = new List<CostumeItemInfo>(all.Length);
        for (int i = 0; i < all.Length; i++)
        {
            if (i == GameData.DEFAULT_COSTUME_PHIL) continue;
            if (i == GameData.DEFAULT_COSTUME_ANITA) continue;
            if (GameData.GetCostumePurchased(i) || GameData.GetCostume(GameData.GetDriver()) == i) continue;
            if (CostumeInfoSet.instance.GetCostume(i).specialAbility != CrashEffect.Effect.None) continue;
            if (!CostumeInfoSet.instance.GetCostume(i).available_prizepool) continue;
            if (GameData.GetCostumeUnlocked(i)) continue;
            available.Add(all[i]);
        }
        return available.ToArray();
    }

    /// <summary>
    /// Call once per finished run before ResetSessionStats. Each call adds the run's distances,
    /// flips and trees to the totals again and raises the maxima. Coins move to the saved total and
    /// the run counter is zeroed. Then a trial run uses up one trial run, and any other run lowers
    /// the offer countdown, which can go below zero.
    /// </summary>
    public static void ApplySessionStats()
    {
        current.travelledDistanceMax = Mathf.Max(GameData.travelledDistance, current.travelledDistanceMax);
        current.travelledDistanceTotal += GameData.travelledDistance;
        current.thrownDistanceMax = Mathf.Max(GameData.thrownDistance, current.thrownDistanceMax);
        current.thrownDistanceTotal += GameData.thrownDistance;
        current.thrownHeightMax = Mathf.Max(GameData.thrownHeight, current.thrownHeightMax);
        current.carFlipsMax = Mathf.Max(GameData.carFlips, current.carFlipsMax);
        current.carFlipsTotal += GameData.carFlips;
        current.treesHitTotal += GameData.treesHit;
        current.coinsCollectedTotal += GameData.coinsCollected;
        GameData.coinsCollected = 0;

        if (GameData.IsTrial())
        {
            current.trialRunsRemaining--;
        }
        else
        {
            current.trialOfferRunsTilNext--;
        }
    }

    /// <summary>
    /// Zeroes only the per-run counters; the saved totals are untouched.
    /// </summary>
    public static void ResetSessionStats()
    {
        GameData.travelledDistance = 0.0f;
        GameData.thrownDistance = 0.0f;
        GameData.thrownHeight = 0.0f;
        GameData.carFlips = 0;
        GameData.treesHit = 0;
        GameData.coinsCollected = 0;
    }

    public static float GetTravelledDistanceMax()
    {
        return current.travelledDistanceMax;
    }

    public static float GetTravelledDistanceTotal()
    {
        return current.travelledDistanceTotal;
    }

    public static float GetThrownDistanceMax()
    {
        return current.thrownDistanceMax;
    }

    public static float GetThrownDistanceTotal()
    {
        return current.thrownDistanceTotal;
    }

    public static float GetThrownHeightMax()
    {
        return current.thrownHeightMax;
    }

    public static int GetCarFlipsMax()
    {
        return current.carFlipsMax;
    }

    public static int GetCarFlipsTotal()
    {
        return current.carFlipsTotal;
    }

    public static int GetTreesHitTotal()
    {
        return current.treesHitTotal;
    }

    /// <summary>
    /// Puts the earlier run distance back into the live counter. Subtracting it from the total
    /// offsets the amount that a later ApplySessionStats adds again.
    /// </summary>
    public static void Revive(float previousTravelledDistance)
    {
        GameData.travelledDistance = previousTravelledDistance;
        current.travelledDistanceTotal -= previousTravelledDistance;
    }


    /// <summary>
    /// Distance goals pass a ratio clamped to 0..1; a best run of 750 gives runbronze 1, runsilver
    /// 0.5 and rungold 0.25. Count goals pass the count and target to Achievements. ReportAll then
    /// sends everything.
    /// </summary>
    public static void ApplyAchievements()
    {
        Achievements.SetProgress("runbronze", Mathf.Clamp01(current.travelledDistanceMax / 500.0f));
        Achievements.SetProgress("runsilver", Mathf.Clamp01(current.travelledDistanceMax / 1500.0f));
        Achievements.SetProgress("rungold", Mathf.Clamp01(current.travelledDistanceMax / 3000.0f));

        Achievements.SetProgress("distancebronze", Mathf.Clamp01(current.travelledDistanceTotal / 500.0f));
        Achievements.SetProgress("distancesilver", Mathf.Clamp01(current.travelledDistanceTotal / 5000.0f));
        Achievements.SetProgress("distancegold", Mathf.Clamp01(current.travelledDistanceTotal / 50000.0f));

        Achievements.SetProgress("flybronze", Mathf.Clamp01(current.thrownDistanceTotal / 100.0f));
        Achievements.SetProgress("flysilver", Mathf.Clamp01(current.thrownDistanceTotal / 1000.0f));
        Achievements.SetProgress("flygold", Mathf.Clamp01(current.thrownDistanceTotal / 10000.0f));

        var coinCount = GetCoinEarnTotal();
        Achievements.SetProgress("coinbronze", coinCount, 500);
        Achievements.SetProgress("coinsilver", coinCount, 1500);
        Achievements.SetProgress("coingold", coinCount, 5000);

        Achievements.SetProgress("treebronze", current.treesHitTotal, 10);
        Achievements.SetProgress("treesilver", current.treesHitTotal, 100);
        Achievements.SetProgress("treegold", current.treesHitTotal, 1000);

        Achievements.SetProgress("flipbronze", current.carFlipsTotal, 1);
        Achievements.SetProgress("flipsilver", current.carFlipsTotal, 10);
        Achievements.SetProgress("flipgold", current.carFlipsTotal, 100);

        Achievements.ReportAll();
    }

    public static bool IsConsumable(string product_id)
    {
        return false;
    }

    public static void ApplyConsumable(string product_id, long quantity)
    {
        return;
    }

    /// <summary>
    /// Checks the product ID against vehicles, costumes, packs and the ads product, in that order.
    /// A vehicle or costume that is already purchased returns at once, so the later steps,
    /// including the channel save, are skipped. Bonus coins are credited only on the first
    /// purchase.
    /// </summary>
    public static void ApplyNonConsumable(string product_id)
    {
        int vi = VehicleInfoSet.instance.GetIndex(product_id);
        // The index must fit the purchase bit set: 16 bytes times 8 gives 128.
        if (vi >= 0 && vi < GameData.vehiclesIAP.Length * 8)
        {
            if (GetVehiclePurchased(vi))
            {
                return;
            }

            GameData.vehiclesIAP[vi / 8] |= (byte)(1 << (vi & 0x7));
            
            if (vi == PIGGYBANK_VEHICLE)
            {
                GameData.piggybankOwned = true;
            }

            VehicleInfo vehicleInfo = VehicleInfoSet.instance.data[vi];
            if (vehicleInfo.bonusCoins > 0)
            {
                GameData.coinsFromIAP += vehicleInfo.bonusCoins;
            }
        }

        int ci = CostumeInfoSet.instance.GetIndex(product_id);
        if (ci >= 0 && ci < GameData.costumesIAP.Length * 8)
        {
            if (GetCostumePurchased(ci))
            {
                return;
            }

            GameData.costumesIAP[ci / 8] |= (byte)(1 << (ci & 0x7));

            CostumeItemInfo costumeInfo = CostumeInfoSet.instance.data[ci];
            if (costumeInfo.bonusCoins > 0)
            {
                GameData.coinsFromIAP += costumeInfo.bonusCoins;
            }
        }

        var pack = PurchasePacks.GetPackFromPackProductID(product_id);
        if (pack != null)
        {
            // Pack gold is granted only when the pack is not yet in PurchasedPack. Child items are
            // applied every time, but their purchase bits make repeats return early.
            bool recorded = ChannelManager.Instance.ChannelData.PurchasedPack.Contains(product_id);
            foreach (string childpackID in pack.productIDs)
            {
                // Gold entries have the form "gold,<count>"; "gold,500" adds 500 to the present
                // coins. int.Parse throws if the count is malformed.
                if (childpackID.Contains("gold,"))
                {
                    int GoldCount = int.Parse(childpackID.Split(',')[1]);
                    if (GameData.current != null && !recorded)
                    {

                        GameData.AddPresentCoins(GoldCount);
                    }
                }
                else
                {

                    // Each child product ID goes through this same method, so packs can contain
                    // vehicles, costumes or further packs.
                    GameData.ApplyNonConsumable(childpackID);
                }
            }

            if (!recorded)
            {
                ChannelManager.Instance.ChannelData.PurchasedPack.Add(product_id);
            }
        }
        // Runs whenever the method gets this far, whether or not a pack matched.
        ChannelManager.Instance.SaveChannelData();

        if (product_id == GameData.UNLOCK_ADS_PRODUCT_ID)
        {
            GameData.adsRemoved = true;
        }
    }

    /// <summary>
    /// Raised at the end of every Load, whether it succeeded or fell back.
    /// </summary>
    public static event System.Action gameLoaded;

    /// <summary>
    /// Written at both the start and the end of the save; a mismatch at either place fails the
    /// load.
    /// </summary>
    const uint MAGIC_NONCE = 0xD0D0FA17;

    /// <summary>
    /// SaveData writes this version; LoadData accepts major 0 with a minor of 12 or lower.
    /// </summary>
    const ushort VERSION_MAJOR = 0;
    const ushort VERSION_MINOR = 12;

    internal static string androidSavePath = null;
    /// <summary>
    /// Fetches the app's internal files directory through the Android Java bridge on first use and
    /// caches it. It is internal, so other code can preset it and skip the Java calls.
    /// </summary>
    private static string GetSaveGamePath()
    {
        if (androidSavePath == null)
        {
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    // equivalent to `Context.getFilesDir().getAbsolutePath()`
                    using (var unityFilesDir = unityActivity.Call<AndroidJavaObject>("getFilesDir"))
                    {
                        androidSavePath = unityFilesDir.Call<string>("getAbsolutePath");
                    }
                }
            }
        }

        return androidSavePath;
    }

    public static bool Save()
    {
        // Persist gets the .dat, .tmp and .old paths along with SaveData as the writer.
        string path = GetSaveGamePath() + "/savegame";
        return Persist.SaveDataWithBackup(path + ".dat", path + ".tmp", path + ".old", current.SaveData, true);
    }

    /// <summary>
    /// Clears current so IsLoaded is false during the load. A failed load swaps in a fresh
    /// GameData, marks the save as new and still raises gameLoaded.
    /// </summary>
    public static bool Load()
    {
        string path = GetSaveGamePath() + "/savegame";
        current = null;

        // Reading into a separate instance keeps a partly read stream from ever becoming current.
        var g = new GameData();
        bool success = Persist.LoadDataOrBackup(path + ".dat", path + ".tmp", path + ".old", g.LoadData, true);
        current = success ? g : new GameData();

        newSaveGame = !success;

        if(gameLoaded != null)
        {
            gameLoaded();
        }

        return success;
    }

    public static bool IsLoaded()
    {
        return current != null;
    }

    public static bool IsNewSaveGame()
    {
        return newSaveGame;
    }

    /// <summary>
    /// The field order here must match Load_v_0_X for minor 12. Any new field needs a higher
    /// VERSION_MINOR and a guarded read. Both bit sets are written raw at their full 16 bytes.
    /// </summary>
    void SaveData(Stream output)
    {
        var bout = new BinaryWriter(output);

        bout.Write(MAGIC_NONCE);
        bout.Write(VERSION_MAJOR);
        bout.Write(VERSION_MINOR);
        bout.Write(this.flags);
        bout.Write(this.prizesCollected);
        bout.Write(this.presentsCollected);
        bout.Write(this.presentLastAwardedTime.Ticks);
        bout.Write(this.presentsForSeasonCollected);
        bout.Write(this.presentForSeasonLastAwardedTime.Ticks);
        bout.Write(this.trialsUsed);
        bout.Write(this.trialOfferRunsTilNext);
        bout.Write(this.trialRunsRemaining);
        bout.Write(this.trialVehicleIndex);
        bout.Write(this.coinsSpentPrizes);
        bout.Write(this.coinsSpentProducts);
        bout.Write(this.coinsCollectedTotal);
        bout.Write(this.coinsByAd);
        bout.Write(this.coinsByPresent);
        bout.Write(this.coinsByMission);
        bout.Write(this.coinsfromcarsforcoins);
        bout.Write(this.driverIndex);
        bout.Write(this.costumeIndex[0]);
        bout.Write(this.costumeIndex[1]);
        bout.Write(this.costumesUnlocked);
        bout.Write(this.vehicleIndex);
        bout.Write(this.vehiclesUnlocked);
        bout.Write(this.travelledDistanceMax);
        bout.Write(this.travelledDistanceTotal);
        bout.Write(this.thrownDistanceMax);
        bout.Write(this.thrownDistanceTotal);
        bout.Write(this.thrownHeightMax);
        bout.Write(this.carFlipsMax);
        bout.Write(this.carFlipsTotal);
        bout.Write(this.treesHitTotal);

        // don't think it's needed but here goes nothing
        bout.Write(MAGIC_NONCE);
    }

    /// <summary>
    /// Checks the marker, then the version. Any unknown version returns false, which makes Load
    /// fall back to a fresh game.
    /// </summary>
    bool LoadData(Stream input)
    {
        BinaryReader bin = new BinaryReader(input);

        uint nonce = bin.ReadUInt32();
        if (nonce != MAGIC_NONCE)
        {
            return false;
        }

        ushort vmaj = bin.ReadUInt16();
        ushort vmin = bin.ReadUInt16();
        if (vmaj == 0)
        {
            if (vmin <= 12)
            {
                return this.Load_v_0_X(bin, vmaj, vmin);
            }
        }

        return false;
    }

    /// <summary>
    /// Treats any short read as a failure and throws IOException instead of leaving the buffer
    /// partly filled.
    /// </summary>
    void BufferRead(BinaryReader bin, byte[] buffer, int count)
    {
        int read = bin.Read(buffer, 0, count);
        if(read < count)
        {
            throw new IOException();
        }
    }

    /// <summary>
    /// Reads in SaveData's order, skipping fields the given minor version never wrote; skipped
    /// fields keep their constructor defaults.
    /// </summary>
    bool Load_v_0_X(BinaryReader bin, ushort versionMajor, ushort versionMinor)
    {
        // Minor 8 reads 12 costume bytes and 12 vehicle bytes, while minor 4 reads 8 and 8.
        // Shorter sets fill only the leading bytes, and the rest stay zero.
        int costumeBytes = (versionMinor >= 9) ? COSTUME_BYTES : ((versionMinor >= 8) ? 12 : 8);
        int vehicleBytes = (versionMinor >= 9) ? VEHICLE_BYTES : ((versionMinor >= 5) ? 12 : 8);

        this.flags = bin.ReadUInt32();
        this.prizesCollected = bin.ReadInt32();
        this.presentsCollected = bin.ReadInt32();
        this.presentLastAwardedTime = new DateTime(bin.ReadInt64(), DateTimeKind.Utc);
        if (versionMinor >= 11)
        {
            this.presentsForSeasonCollected = bin.ReadInt32();
            this.presentForSeasonLastAwardedTime = new DateTime(bin.ReadInt64(), DateTimeKind.Utc);
        }
        if (versionMinor >= 2)
        {
            this.trialsUsed = bin.ReadInt32();
            this.trialOfferRunsTilNext = bin.ReadInt32();
            this.trialRunsRemaining = bin.ReadInt32();
        }
        if (versionMinor >= 6)
        {
            this.trialVehicleIndex = bin.ReadInt32();
        }
        this.coinsSpentPrizes = bin.ReadInt32();
        if (versionMinor >= 10)
        {
            this.coinsSpentProducts = bin.ReadInt32();
        }
        this.coinsCollectedTotal = bin.ReadInt32();
        this.coinsByAd = bin.ReadInt32();
        this.coinsByPresent = bin.ReadInt32();
        if (versionMinor >= 7)
        {
            this.coinsByMission = bin.ReadInt32();
        }
        if (versionMinor >= 12)
        {
            this.coinsfromcarsforcoins = bin.ReadInt32();
        }

        // Before minor 3 no driver is stored, so driverIndex stays 0.
        if (versionMinor >= 3)
        {
            this.driverIndex = bin.ReadInt32();
        }
        // Before minor 4 the costume choices and costume bits keep their defaults, so only costume
        // 0 is unlocked.
        if (versionMinor >= 4)
        {
            this.costumeIndex[0] = bin.ReadInt32();
            this.costumeIndex[1] = bin.ReadInt32();
            this.BufferRead(bin, this.costumesUnlocked, costumeBytes);
        }
        this.vehicleIndex = bin.ReadInt32();
        this.BufferRead(bin, this.vehiclesUnlocked, vehicleBytes);

        this.travelledDistanceMax = bin.ReadSingle();
        this.travelledDistanceTotal = bin.ReadSingle();
        this.thrownDistanceMax = bin.ReadSingle();
        this.thrownDistanceTotal = bin.ReadSingle();
        this.thrownHeightMax = bin.ReadSingle();
        this.carFlipsMax = bin.ReadInt32();
        this.carFlipsTotal = bin.ReadInt32();
        this.treesHitTotal = bin.ReadInt32();

        // For minor 5 and older, an active trial moves the loaded vehicleIndex into
        // trialVehicleIndex and resets the primary vehicle to the default.
        if (versionMinor <= 5)
        {
            if (trialRunsRemaining > 0)
            {
                this.trialVehicleIndex = this.vehicleIndex;
                this.vehicleIndex = DEFAULT_VEHICLE;
            }
        }
        // In a minor 8 save, trial runs with no trial vehicle end the trial.
        if (versionMinor == 8)
        {
            if (trialRunsRemaining > 0 && trialVehicleIndex < 0)
            {
                this.trialRunsRemaining = 0;    // HACK fix earlier bug on partner promo trial
            }
        }

        // When ownSkylineModHack is true, every load grants this vehicle's unlock bit.
        if (GameData.ownSkylineModHack)
        {
            this.vehiclesUnlocked[SKYLINE_MOD_VEHICLE / 8] |= (byte)(1 << (SKYLINE_MOD_VEHICLE & 0x7));
        }

        // don't think it's needed but here goes nothing
        uint nonce = bin.ReadUInt32();
        // The trailing marker must match, otherwise the whole load reports failure.
        return (nonce == MAGIC_NONCE);
    }
}
