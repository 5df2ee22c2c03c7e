/*
 * Keeps all player progress on the device. Initialize loads rank, achievement and localisation
 * definitions from a JSON resource into config_ and restores the player's User record from
 * persistent storage, creating a fresh one when none can be read. Gameplay code queues stat
 * changes with AddStatMod. ApplyStatMods, run by EndRound or RefreshStats, folds them into
 * overall, per-round, days and day-streak counters and then calls ProcessAchievements, which
 * completes achievements, clears expired recurring sets and raises the rank. Initialize must run
 * before any other member because every path reads config_, user_ or statMods_, and the
 * Create*Stub methods feed the same state, localised, to caller callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using UnityEngine;

// Clientside replacement for a game services backend.
//
// Note there's no SignIn or any other network communication.
//
// Save and load a missions config json and the player's progress clientside.
// Perform basic processing such as verifying achievements.
// Compute progress towards the player's current rank.
// Create lists of details about all achievements and ranks.
//
// This class should be used as the only way to access the player's progress.

public static partial class GameServices
{
    /// <summary>
    /// Resource name of the definitions JSON; LoadResourceJson joins it to Global.ResourceRoot.
    /// </summary>
    private const string MissionsFilename = "missions.json";
    /// <summary>
    /// Base name of the save file; Initialize and Save append .dat, .tmp and .old to it under
    /// Application.persistentDataPath to get the three paths handed to Persist.
    /// </summary>
    private const string UserFileName = "user-missions";
    /// <summary>
    /// Definitions parsed once in Initialize. It stays null when the resource is missing or empty,
    /// and every rank, achievement and localisation lookup below dereferences it.
    /// </summary>
    private static Config config_;
    /// <summary>
    /// Built in Initialize from the user's stats dictionary and exposed through Stats.
    /// </summary>
    private static StatsCollection statsCollection_;
    /// <summary>
    /// The player's whole saved state; the stat and achievement code changes it in place and Save
    /// serialises all of it.
    /// </summary>
    private static User user_;

    /// <summary>
    /// The index is a position in the configured rank list, from 0 to GetRankCount() - 1, and the
    /// stored double is narrowed to float. Achievement parsing calls these three while the config
    /// is still being set up.
    /// </summary>
    public static float GetRankMultiplier(int rank) {return (float)config_.ranks_ [rank].multiplier;}
    public static string GetRankID(int rank) {return config_.ranks_ [rank].id_;}
    public static int GetRankCount() {return config_.ranks_.Count;}

    public static bool Available { get { return true; } }

    public static StatsCollection Stats { get { return statsCollection_; }}

    public static event Action OnServiceAvailabilityChanged;
    /// <summary>
    /// Raised by ProcessAchievements with a reward ID and a quantity for each reward earned by
    /// completing an achievement or reaching a new rank.
    /// </summary>
    public static event Action<string, long> OnGrantDigitalProductItem;

    // delegates for client world interface
    public delegate void RankStubDelegate(int index, string name, string description, float progress, long value, long valueToNext);
    public delegate void OtherRankStubDelegate(int rank, string name, string description, long value, string reward, long rewardQty);
    public delegate void AchievementStubsDelegate(string name, string desc, float ratio, string[] rewards, int[] qtys, string image);

    /// <summary>
    /// Both pass an ID, a localised title, a localised description and an image name, in that
    /// order, as raised in ProcessAchievements.
    /// </summary>
    public static event Action<string, string, string, string> onMissionComplete;
    public static event Action<string, string, string, string> onRankUp;

    public static void Initialize(string gameId)
    {
        // The queue must exist before the AddStatMod call at the end of this method.
        statMods_ = new Queue<StatMod>();

        // Load defs file which describes the missions / ranks / etc.
        string missionsJson = LoadResourceJson(MissionsFilename);
        if (!string.IsNullOrEmpty(missionsJson))
        {
            var dict = MiniJSON.Json.Deserialize(missionsJson) as IDictionary<string, object>;
            // config_ is assigned before Setup runs because Achievement parsing reads the rank
            // list back through GetRankCount, GetRankID and GetRankMultiplier, and those go
            // through config_.
            config_ = new Config();
            config_.Setup(dict);
        }

        // Load the user state file.
        string fileBase = Application.persistentDataPath + "/" + UserFileName;
        // The callback returns false when reading throws, including the InvalidDataException the
        // User reader raises for a wrong header or version. A corrupt file therefore counts as a
        // failed load and does not abort start-up.
        if (!Persist.LoadDataOrBackup(fileBase + ".dat", fileBase + ".tmp", fileBase + ".old",
        (Stream s) => {
            try
            {
                user_ = new User(new BinaryReader(s));
            }
            catch
            {
                return false;
            }
            return true;
        }, true))
        {
            // No readable save, so a new player starts at the first configured rank and then gets
            // stats seeded by the import step.
            user_ = new User();
            user_.rankId_ = config_.ranks_[0].id_;

            // Runs only for a new player, so imported values never overwrite saved ones.
            ImportFromAdColony();
        }

        // Update the logged in state when launching the app.
        AddStatMod("logged_in", StatOp.Add, 1);
        statsCollection_ = new StatsCollection(user_.stats_);
    }

    public static void Save()
    {
        // Serialises to memory first, so the complete byte array exists before Persist is asked to
        // write any file.
        using (MemoryStream ms = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                user_.Save(writer);

                byte[] data = new byte[ms.Length];
                ms.Position = 0;
                ms.Read(data, 0, (int)ms.Length);

                string fileBase = Application.persistentDataPath + "/" + UserFileName;
                // The lambda only writes the captured bytes; choosing between the .dat, .tmp and
                // .old paths is left to Persist.
                Persist.SaveDataWithBackup(fileBase + ".dat", fileBase + ".tmp", fileBase + ".old",
                (Stream s) =>
                {
                    s.Write(data, 0, data.Length);
                }, true);
            }
        }
    }

    /// <summary>
    /// Returns the text of the TextAsset at Global.ResourceRoot/filename, or null when
    /// Resources.Load finds nothing; Initialize treats null like an empty file.
    /// </summary>
    private static string LoadResourceJson(string filename)
    {
        string path = Global.ResourceRoot + "/" + filename;
        TextAsset textAsset = Resources.Load<TextAsset>(path);

        if (textAsset != null)
        {
            return textAsset.text;
        }

        return null;
    }

    public static void ImportFromAdColony()
    {
        // Seeds user_.stats_ from the name-to-value pairs DraranorCompass.GetStats returns, and
        // does nothing when it returns null.
        var stats = DraranorCompass.GetStats();
        if (stats == null)
        {
            return;
        }

        DateTime now = DateTime.UtcNow;
        // Same day ID scheme as ApplyStatMods: day of year plus year * 365. For example, 1 March
        // 2024 gives 61 + 738760 = 738821.
        long currentDayID = now.DayOfYear + (now.Year * 365);
        foreach (var kv in stats)
        {
            var s = new UserStat();
            s.value_ = kv.Value;
            // A per-round stat keeps a round number in roundDay_, not a day, so 0 ties it to no
            // real round yet; every other stat is stamped with today.
            s.roundDay_ = kv.Key.EndsWith("_per_round") ? 0 : currentDayID;
            // Dictionary.Add throws on a key that already exists, so this expects an empty stats
            // table, as it is when called from Initialize.
            user_.stats_.Add(kv.Key, s);
        }
    }

    public static void StartRound()
    {
        // An unfinished round is closed first, so its queued mods are applied and saved under the
        // old round number.
        if (user_.roundActive_)
        {
            EndRound();
        }
        // Bumping round_ makes every existing _per_round stat stale, and ApplyStatMods restarts a
        // stale one from the first amount it sees.
        user_.round_++;
        user_.roundActive_ = true;
    }

    public static void EndRound()
    {
        // Does nothing outside a round, so repeated calls neither count extra rounds nor save
        // again.
        if (user_.roundActive_)
        {
                // Queued before applying, so rounds_per_round is counted while roundActive_ is
                // still true.
                AddStatMod("rounds", StatOp.Add, 1);
            ApplyStatMods();
            user_.roundActive_ = false;

            // Persists straight after applying, so any rank or achievement change the mods caused
            // is saved with them.
            Save();
        }
    }

    public static void RefreshStats()
    {
        // Applies queued mods and runs the achievement and rank checks without ending a round or
        // saving.
        ApplyStatMods();
    }

    internal enum StatOp
    {
        Set,    // set to amount
        Add,    // add amount
    }

    // A change to a stat that's been requested, described for later processing.
    class StatMod
    {
        public string name_;
        public StatOp op_;
        public long amount_;
    }

    // Queue up changes to stats as the game is playing. This gets processed
    // later in ApplyStatMods which also verifies player's progress against
    // their current rank as well as achievement conditions. 
    internal static void AddStatMod(string stat, StatOp op, long amount)
    {
        // Nothing is checked or applied here. The name decides which four stats ApplyStatMods
        // touches; for example, "rounds" also feeds rounds_per_round, rounds_days and
        // rounds_day_streak.
        var statMod = new StatMod();
        statMod.name_ = stat;
        statMod.op_ = op;
        statMod.amount_ = amount;

        statMods_.Enqueue(statMod);
    }

    /// <summary>
    /// Pending changes, drained in FIFO order by ApplyStatMods and created in Initialize.
    /// </summary>
    private static Queue<StatMod> statMods_;

    // Process the accumulated stat mods after they've been added and update
    // all the various stats (total, round, day) as well as run achievement and rank logic.
    private static void ApplyStatMods()
    {
        DateTime now = DateTime.UtcNow;
        long currentDayID = now.DayOfYear + (now.Year * 365);

        // Each drained mod updates four entries: the stat itself, its _per_round total, its _days
        // count of distinct days touched and its _day_streak run of consecutive days.
        while (statMods_.Count > 0)
        {
            var statMod = statMods_.Dequeue();

            // The three companion entries are created empty first, so both branches below can
            // always write to them.
            UserStat roundStat;
            if (!user_.stats_.TryGetValue(statMod.name_ + "_per_round", out roundStat))
            {
                roundStat = new UserStat();
                user_.stats_[statMod.name_ + "_per_round"] = roundStat;
            }

            UserStat daysStat;
            if (!user_.stats_.TryGetValue(statMod.name_ + "_days", out daysStat))
            {
                daysStat = new UserStat();
                user_.stats_[statMod.name_ + "_days"] = daysStat;
            }

            UserStat dayStreakStat;
            if (!user_.stats_.TryGetValue(statMod.name_ + "_day_streak", out dayStreakStat))
            {
                dayStreakStat = new UserStat();
                user_.stats_[statMod.name_ + "_day_streak"] = dayStreakStat;
            }

            UserStat overallStat;
            // Existing stat: apply the operation, then roll the companions forward using their
            // roundDay_ stamps.
            if (user_.stats_.TryGetValue(statMod.name_, out overallStat))
            {
                // update overall value
                switch (statMod.op_)
                {
                case StatOp.Add:
                    overallStat.value_ += statMod.amount_;
                    break;
                case StatOp.Set:
                    overallStat.value_ = statMod.amount_;
                    break;
                }
                
                // update round value if the stat has started being counted this round.
                if (user_.roundActive_)
                {
                    // The roundDay_ of a _per_round entry holds the round number in which it was
                    // last touched.
                    if (roundStat.roundDay_ == user_.round_)
                    {
                        switch (statMod.op_)
                        {
                        case StatOp.Add:
                            roundStat.value_ += statMod.amount_;
                            break;
                        case StatOp.Set:
                            roundStat.value_ = statMod.amount_;
                            break;
                        }
                    }
                    else
                    {
                        // The first touch in a new round starts the round total from this amount
                        // for either op. For example, Add 3 then Add 2 in round 7 gives 5, and a
                        // following Add 1 in round 8 gives 1.
                        roundStat.value_ = statMod.amount_;
                    }
                }

                // Counts days, not calls: ten mods on the same day add 1 only once.
                if (daysStat.roundDay_ != currentDayID)
                {
                    daysStat.value_ += 1;
                }

                // A touch yesterday extends the streak, a gap of two or more days restarts it at
                // 1, and another touch today leaves it unchanged. For example, a last touch on day
                // 738820 with today 738821 turns a streak of 4 into 5.
                if (dayStreakStat.roundDay_ == currentDayID - 1)
                {
                    dayStreakStat.value_ += 1;
                }
                else if (dayStreakStat.roundDay_ < currentDayID - 1)
                {
                    dayStreakStat.value_ = 1;
                }

                // The stamps are written only after all the comparisons above, which need the
                // previous values.
                overallStat.roundDay_ = currentDayID;
                roundStat.roundDay_ = user_.round_;
                daysStat.roundDay_ = currentDayID;
                dayStreakStat.roundDay_ = currentDayID;
            }
            else
            {
                // First time this stat is seen: overall takes the amount whatever the op, and days
                // and streak both start at 1.
                overallStat = new UserStat();
                overallStat.value_ = statMod.amount_;

                // Outside a round the per-round total starts at 0.
                roundStat.value_ = user_.roundActive_ ? statMod.amount_ : 0;

                daysStat.value_ = 1;
                dayStreakStat.value_ = 1;

                overallStat.roundDay_ = currentDayID;
                roundStat.roundDay_ = user_.round_;
                daysStat.roundDay_ = currentDayID;
                dayStreakStat.roundDay_ = currentDayID;

                // The stat's own key decides the existing-or-new branch next time, so it is added
                // last.
                user_.stats_.Add(statMod.name_, overallStat);
            }
        }

        // Runs once after the queue is empty, so any achievements_completed mods it queues wait
        // for the next call.
        ProcessAchievements();
    }

    // create a stub for client world to invoke delegate passing rank strings and values.
    public static void CreateRankStub(RankStubDelegate onCreateStub)
    {
        // get the localisation filter for table/key translations
        Language lang;
        // Localisation from the definitions file is used when it has a table for
        // Translation.Language; otherwise the shared Translation table is used. Language.Get
        // returns a marked placeholder for unknown tokens.
        Func<string, string> loc = null;
        if (config_.loc_.langs_.TryGetValue(Translation.Language, out lang))
        {
            loc = lang.Get;
        }
        else
        {
            loc = Translation.Get;
        }

        // search for the current rank and then in subsequent (higher) ranks for a Criteria definition
        int currentRank = -1;
        int nextRank = -1;
        // Finds the first rank whose id matches the player's and then takes the very next index;
        // the loop stops as soon as both are known.
        for (int i = 0, l = config_.ranks_.Count; i < l; ++i)
        {
            var rank = config_.ranks_[i];
            if (rank.id_ == user_.rankId_)
            {
                currentRank = i;
            }

            if (currentRank != -1 && i > currentRank)
            {
                nextRank = i;
                break;
            }
        }

        // If the player's rank ID is not in the list, the callback is never invoked.
        if (currentRank != -1)
        {
            if (nextRank != -1)
            {
                var current = config_.ranks_[currentRank];
                var next = config_.ranks_[nextRank];

                UserStat userStat;
                if (user_.stats_.TryGetValue(current.stat_, out userStat))
                {
                    // compute progress towards the required rank
                    long sinceLastRank = userStat.value_ - current.value_;
                    long valueToNext = next.value_ - current.value_;
                    float progress = (float)sinceLastRank / valueToNext;

                    onCreateStub(currentRank, loc(current.title_), loc(current.desc_), progress, sinceLastRank, valueToNext);
                }
                else
                {
                    // player has not progressed towards rank criteria at all.
                    long valueToNext = next.value_ - current.value_;
                    // No recorded stat yet, so the stub shows zero progress but still the full gap
                    // to the next rank.
                    onCreateStub(currentRank, loc(current.title_), loc(current.desc_), 0f, 0, valueToNext);
                }
            }
            else
            {
                // no next rank, so player has completed all ranks.
                var current = config_.ranks_[currentRank];
                // The last rank in the list is shown as complete, with both values 0.
                onCreateStub(currentRank, loc(current.title_), loc(current.desc_), 1f, 0, 0);
            }
        }
    }

    // create stubs for each of the ranks to be displayed for other ranks
    public static void CreateOtherRankStubs(Action<int> onCreateList, OtherRankStubDelegate onCreateStub)
    {
        // get the localisation filter for table/key translations
        Language lang;
        Func<string, string> loc = null;
        if (config_.loc_.langs_.TryGetValue(Translation.Language, out lang))
        {
            loc = lang.Get;
        }
        else
        {
            loc = Translation.Get;
        }

        // onCreateList receives the count before any stub so the caller can size its list. Stubs
        // then follow in configured order, one per rank, with unlocalised reward IDs.
        int c = config_.ranks_.Count;
        onCreateList(c);

        for (int i = 0; i < c; ++i)
        {
            var rank = config_.ranks_[i];

            onCreateStub(
                i, loc(rank.title_), loc(rank.desc_), rank.value_, rank.rewardId_, rank.qty_);
        }
    }

    // create stubs for each of the achievements and the current player progress towards completion.
    public static void CreateAchievementStubs(Action<int> onCreateList, AchievementStubsDelegate onCreateStub)
    {
        // Brings completions and recurring resets up to date first, so an achievement just met
        // shows as complete and a reset set shows as open.
        ProcessAchievements();

        // get the localisation filter for table/key translations
        Language lang;
        Func<string, string> loc = null;
        if (config_.loc_.langs_.TryGetValue(Translation.Language, out lang))
        {
            loc = lang.Get;
        }
        else
        {
            loc = Translation.Get;
        }

        DateTime now = DateTime.UtcNow;

        // The count covers every achievement in every set, but stubs are produced only for sets
        // whose start/end window contains now, so the callback can fire fewer times than
        // announced.
        int achSetCount = config_.achSets_.Count;
        int c = 0;
        for (int i = 0; i < achSetCount; ++i)
        {
            c += config_.achSets_[i].achievements_.Count;
        }

        // total within the set - a bit of a hack
        onCreateList(c);

        for (int i = 0; i < achSetCount; ++i)
        {
            var achSet = config_.achSets_[i];

            UserAchSet userAchSet;
            // userAchSet stays null when nothing in the set has been completed in the current
            // period.
            user_.achs_.TryGetValue(achSet.id_, out userAchSet);

            List<float> ratios = new List<float>(1);
            if (now >= achSet.starts_ && now <= achSet.ends_)
            {
                for (int j = 0, d = achSet.achievements_.Count; j < d; ++j)
                {
                    var ach = achSet.achievements_[j];

                    // The rewards and quantities include entries for every rank, not only the
                    // player's, and quantities are narrowed to int.
                    var rewards = Array.ConvertAll(ach.rewards_.ToArray(), a => a.rewardId_);

                    var qtys = Array.ConvertAll(ach.rewards_.ToArray(), a => (int)a.qty_);

                    // A completed achievement reports 1 without looking at stats.
                    if (userAchSet != null && userAchSet.achs_.ContainsKey(ach.id_))
                    {
                        onCreateStub(loc(ach.title_), loc(ach.desc_), 1.0f, rewards, qtys, ach.image_);
                    }
                    else
                    {
                        ratios.Clear();
                        int conditionCount = (ach.conditions_ == null) ? 0 : ach.conditions_.Count;
                        for (int k = 0; k < conditionCount; ++k)
                        {
                            var check = ach.conditions_[k];

                            // Per-round conditions count as 0 here because the stored value may
                            // belong to an earlier round.
                            if (check.stat_.EndsWith("_per_round"))
                            {
                                // don't show progress for per round stats
                                ratios.Add(0.0f);
                            }
                            else
                            {
                                UserStat userStat;
                                if (user_.stats_.TryGetValue(check.stat_, out userStat))
                                {
                                    // Greater and GreaterEqual report stat / target as a partial
                                    // ratio, so 4 of 10 gives 0.4; the other comparisons give only
                                    // 0 or 1.
                                    switch (check.comparison_)
                                    {
                                    case Comparison.Equal:
                                        ratios.Add((userStat.value_ == check.value_) ? 1.0f : 0.0f);
                                        break;
                                    case Comparison.Greater:
                                    case Comparison.GreaterEqual:
                                        ratios.Add((float)userStat.value_ / check.value_);
                                        break;
                                    case Comparison.Less:
                                    case Comparison.LessEqual:
                                        ratios.Add((check.comparison_ == Comparison.LessEqual ? userStat.value_ <= check.value_ : userStat.value_ < check.value_) ? 1.0f : 0.0f);
                                        break;
                                    case Comparison.NotEqual:
                                        ratios.Add((userStat.value_ != check.value_) ? 1.0f : 0.0f);
                                        break;
                                    }
                                }
                                else
                                {
                                    ratios.Add(0.0f);
                                }
                            }
                        }

                        // average all condition completion ratios
                        float ratio = 0.0f;
                        // Plain mean of the condition ratios, so 0.4 and 1 give 0.7; an
                        // achievement with no conditions reports 0.
                        if (ratios.Count > 0)
                        {
                            for (int k = 0; k < ratios.Count; ++k)
                            {
                                ratio += ratios[k];
                            }
                            ratio /= ratios.Count;
                        }
                        onCreateStub(loc(ach.title_), loc(ach.desc_), ratio, rewards, qtys, ach.image_);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Completes each achievement whose conditions now hold and grants its rewards, clears
    /// recurring sets whose period has passed, and promotes the rank at most once per call. It
    /// fires onMissionComplete, onRankUp and OnGrantDigitalProductItem along the way.
    /// </summary>
    private static void ProcessAchievements()
    {
        DateTime now = DateTime.UtcNow;
        int currentYear = now.Year;
        long currentDayID = now.DayOfYear + (currentYear * 365);
        // Period IDs for recurring sets: a week is week of year plus year * 54 and a month is
        // month plus year * 12, so June 2024 gives 6 + 24288 = 24294. A set's completions stay
        // valid while the stamp stored at completion equals the current ID.
        long currentWeekID = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(now, CalendarWeekRule.FirstDay, DayOfWeek.Sunday) + (currentYear * 54);
        long currentMonthID = now.Month + (currentYear * 12);

        for (int i = 0, c = config_.achSets_.Count; i < c; ++i)
        {
            var achSet = config_.achSets_[i];

            UserAchSet userAchSet;
            if (user_.achs_.TryGetValue(achSet.id_, out userAchSet))
            {
                 // see if recurring achievements have been reset
                switch (achSet.recurs_)
                {
                    case Recurs.Daily:
                        if (userAchSet.dayWeekMonth_ != currentDayID)
                        {
                            user_.achs_.Remove(achSet.id_);
                            userAchSet = null;
                        }
                        break;
                    case Recurs.Weekly:
                        if (userAchSet.dayWeekMonth_ != currentWeekID)
                        {
                            user_.achs_.Remove(achSet.id_);
                            userAchSet = null;
                        }
                        break;
                    case Recurs.Monthly:
                        if (userAchSet.dayWeekMonth_ != currentMonthID)
                        {
                            user_.achs_.Remove(achSet.id_);
                            userAchSet = null;
                        }
                        break;
                    // Once sets keep their completions until the set's end date passes.
                    case Recurs.Once:
                    default:
                        break;
                }

                // achievement set past end date
                if (userAchSet != null && now > achSet.ends_)
                {
                    user_.achs_.Remove(achSet.id_);
                    userAchSet = null;
                }
            }

            // Nothing in a set can complete outside its start/end window.
            if (now >= achSet.starts_ && now <= achSet.ends_)
            {
                for (int j = 0, d = achSet.achievements_.Count; j < d; ++j)
                {
                    var ach = achSet.achievements_[j];

                    // Already completed achievements are skipped, so each one completes at most
                    // once until its set record is cleared.
                    if (userAchSet == null || !userAchSet.achs_.ContainsKey(ach.id_))
                    {
                        bool conditionsSatisfied = true;
                        // With no conditions, conditionsSatisfied stays true and the achievement
                        // completes on the first pass inside its window.
                        int conditionCount = (ach.conditions_ == null) ? 0 : ach.conditions_.Count;
                        // Stops at the first failing condition. A stat that has never been
                        // recorded fails its condition for every comparison, even Less or
                        // NotEqual.
                        for (int k = 0; k < conditionCount && conditionsSatisfied; ++k)
                        {
                            var check = ach.conditions_[k];

                            UserStat userStat;
                            if (user_.stats_.TryGetValue(check.stat_, out userStat))
                            {
                                switch (check.comparison_)
                                {
                                    case Comparison.Equal:
                                        conditionsSatisfied = userStat.value_ == check.value_;
                                        break;
                                    case Comparison.Greater:
                                        conditionsSatisfied = userStat.value_ > check.value_;
                                        break;
                                    case Comparison.GreaterEqual:
                                        conditionsSatisfied = userStat.value_ >= check.value_;
                                        break;
                                    case Comparison.Less:
                                        conditionsSatisfied = userStat.value_ < check.value_;
                                        break;
                                    case Comparison.LessEqual:
                                        conditionsSatisfied = userStat.value_ <= check.value_;
                                        break;
                                    case Comparison.NotEqual:
                                        conditionsSatisfied = !(userStat.value_ == check.value_);
                                        break;
                                }
                            }
                            else
                            {
                                conditionsSatisfied = false;
                            }
                        }

                        if (conditionsSatisfied)
                        {
                            // The set record is created on the first completion and stamped with
                            // the current period; Once sets keep 0.
                            if (userAchSet == null)
                            {
                                userAchSet = new UserAchSet();
                                user_.achs_[achSet.id_] = userAchSet;

                                switch (achSet.recurs_)
                                {
                                    case Recurs.Daily:
                                        userAchSet.dayWeekMonth_ = currentDayID;
                                        break;
                                    case Recurs.Weekly:
                                        userAchSet.dayWeekMonth_ = currentWeekID;
                                        break;
                                    case Recurs.Monthly:
                                        userAchSet.dayWeekMonth_ = currentMonthID;
                                        break;
                                    case Recurs.Once:
                                    default:
                                        break;
                                }
                            }

                            var userAch = new UserAch();
                            userAchSet.achs_[ach.id_] = userAch;
                            userAch.date_ = now;
                            // This is queued, not applied: this run has already drained the queue,
                            // so the count lands at the next ApplyStatMods.
                            AddStatMod("achievements_completed", StatOp.Add, 1);

                            if (onMissionComplete != null)
                            {
                                Language lang;
                                Func<string, string> loc = null;
                                if (config_.loc_.langs_.TryGetValue(Translation.Language, out lang))
                                {
                                    loc = lang.Get;
                                }
                                else
                                {
                                    loc = Translation.Get;
                                }

                                onMissionComplete(ach.id_, loc(ach.title_), loc(ach.desc_), ach.image_);
                            }

                            if (ach.rewards_ != null && ach.rewards_.Count > 0 && OnGrantDigitalProductItem != null)
                            {
                                for (int k = 0, l = ach.rewards_.Count; k < l; ++k)
                                {
                                    var reward = ach.rewards_[k];
                                    // Only rewards tagged with the player's current rank are
                                    // granted. For a single JSON reward expanded per rank, that
                                    // means the amount scaled by the current rank's multiplier.
                                    if (reward.rankId_ == user_.rankId_)
                                    {
                                        OnGrantDigitalProductItem(reward.rewardId_, reward.qty_);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // find the player's current rank index
        int currentRank = -1;
        // calculate final rank index due to having earned enough to
        // progress multiple exclusive ranks while inactive
        int finalIndex = -1;
        // Records the highest rank after the current one whose threshold stat is met. A match
        // found before the loop reaches the current rank is rejected by the comparison below
        // unless a later rank overwrites it, and if the current ID is not found, every met rank
        // qualifies.
        for (int i = 0, c = config_.ranks_.Count; i < c; ++i)
        {
            var rank = config_.ranks_[i];
            if (rank.id_ == user_.rankId_)
            {
                currentRank = i;
            }

            UserStat userStat;
            if (i > currentRank && user_.stats_.TryGetValue(rank.stat_, out userStat) &&
                    userStat.value_ >= rank.value_)
            {
                finalIndex = i;
            }
        }

        // check we made progress anywhere
        if (finalIndex > currentRank)
        {
            var rank = config_.ranks_[finalIndex];
            user_.rankId_ = rank.id_;

            if (onRankUp != null)
            {
                Language lang;
                Func<string, string> loc = null;
                if (config_.loc_.langs_.TryGetValue(Translation.Language, out lang))
                {
                    loc = lang.Get;
                }
                else
                {
                    loc = Translation.Get;
                }

                onRankUp(rank.id_, loc(rank.title_), loc(rank.desc_), rank.image_);
            }

            if (OnGrantDigitalProductItem != null)
            {
                OnGrantDigitalProductItem(rank.rewardId_, rank.qty_);
            }
        }

        // Stamped on every call, even when nothing changed.
        user_.lastProcessed_ = now;
    }

    /// <summary>
    /// Set to true by Rank parsing when any rank in the definitions has a multiplier; nothing here
    /// sets it back to false.
    /// </summary>
    public static bool usingRankingMultiplier = false;
}
