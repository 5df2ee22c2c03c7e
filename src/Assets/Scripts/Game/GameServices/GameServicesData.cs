/*
 * Defines the two data models behind GameServices: the player's save record, written and read as a
 * versioned binary stream, and the definitions parsed from the missions JSON dictionary. User owns
 * its stats and achievement sets, and each nested record writes its own version byte ahead of its
 * fields, so each type's format can change separately. Config.Setup builds ranks, rewards,
 * achievement sets, stat names and localisation from the deserialised JSON, and each definition
 * type's ToDictionary rebuilds a dictionary with the keys Setup reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

public static partial class GameServices
{
    #region Save Data

    private class User
    {
        /// <summary>
        /// Header the reading constructor checks before anything else; a mismatch rejects the file.
        /// </summary>
        private const UInt32 Magic = 0xFA117800;
        /// <summary>
        /// Written by Save. The reading constructor understands only 1, so a format change needs a
        /// new value and a matching LoadV case.
        /// </summary>
        private const Byte Version = 1;

		/// <summary>
		/// Random 32-hex-digit ID ("N" format) created for a new player and carried through saves.
		/// </summary>
		public string uuid_;
        /// <summary>
        /// ID of the player's current Rank in Config.ranks_, matched as a string.
        /// </summary>
        public string rankId_;
        /// <summary>
        /// Incremented by StartRound and compared against the roundDay_ of _per_round stats.
        /// </summary>
        public long round_;
        public bool roundActive_;
        /// <summary>
        /// Keyed by stat name, including the _per_round, _days and _day_streak companions.
        /// </summary>
        public Dictionary<string, UserStat> stats_;
        /// <summary>
        /// Keyed by AchievementSet id; holds only sets with at least one completion in the current
        /// period.
        /// </summary>
        public Dictionary<string, UserAchSet> achs_;
        public DateTime lastProcessed_;

        public User()
        {
            uuid_ = Guid.NewGuid().ToString("N");
            stats_ = new Dictionary<string, UserStat>();
            achs_ = new Dictionary<string, UserAchSet>();
        }

        /// <summary>
        /// Reads what Save writes. It throws InvalidDataException on a bad header or unknown
        /// version, and Initialize turns that into a failed load.
        /// </summary>
        public User(BinaryReader reader)
        {
            stats_ = new Dictionary<string, UserStat>();
            achs_ = new Dictionary<string, UserAchSet>();

            UInt32 magic = reader.ReadUInt32();
            if (magic != Magic)
            {
                throw new InvalidDataException("Not a user file");
            }
            Byte version = reader.ReadByte();

            switch (version)
            {
            case 1:
                LoadV1(reader);
                break;
            default:
                throw new InvalidDataException("Unknown user file version " + version);
            }
        }

        private void LoadV1(BinaryReader reader)
        {
            // Field order must mirror Save exactly; BinaryReader.ReadString expects the
            // length-prefixed form that BinaryWriter.Write(string) produces.
            uuid_ = reader.ReadString();
            rankId_ = reader.ReadString();
            round_ = reader.ReadInt64();
            roundActive_ = reader.ReadBoolean();
            // Each stat is a key followed by a self-versioned UserStat record.
            int c = reader.ReadInt32();
            for (int i = 0; i < c; ++i)
            {
                string key = reader.ReadString();
                stats_[key] = new UserStat(reader);
            }
            c = reader.ReadInt32();
            for (int i = 0; i < c; ++i)
            {
                string key = reader.ReadString();
                achs_[key] = new UserAchSet(reader);
            }
            // The ticks are read back as UTC; the DateTime Kind itself is not stored.
            lastProcessed_ = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
        }

        /// <summary>
        /// Writes the magic, version, uuid, rank ID, round, round flag, counted stats, counted
        /// achievement sets and processed time, in the order LoadV1 reads them.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Magic);
            writer.Write(Version);
            writer.Write(uuid_);
            writer.Write(rankId_);
            writer.Write(round_);
            writer.Write(roundActive_);
            // Dictionary.Count is an int, which matches the ReadInt32 count on load.
            writer.Write(stats_.Count);
            foreach (var kv in stats_)
            {
                writer.Write(kv.Key);
                kv.Value.Save(writer);
            }
            writer.Write(achs_.Count);
            foreach (var kv in achs_)
            {
                writer.Write(kv.Key);
                kv.Value.Save(writer);
            }
            writer.Write(lastProcessed_.Ticks);
        }
    }

    /// <summary>
    /// Completion records for one achievement set, plus the period ID stamped when the set's first
    /// completion was recorded.
    /// </summary>
    private class UserAchSet
    {
        // v1, dayWeekMonth_ is Int32
        // v2, dayWeekMonth_ is Int64
        private const Byte Version = 2;

        public Dictionary<string, UserAch> achs_;
        /// <summary>
        /// A day, week or month ID depending on the set's recurrence; 0 for Once sets.
        /// </summary>
        public long dayWeekMonth_;

        public UserAchSet()
        {
            achs_ = new Dictionary<string, UserAch>();
        }

        public UserAchSet(BinaryReader reader)
        {
            achs_ = new Dictionary<string, UserAch>();

            // Both versions share one layout except the width of the trailing period ID, read as
            // Int32 for 1 and Int64 for 2; Save always writes version 2.
            Byte version = reader.ReadByte();
            switch (version)
            {
            case 1:
                LoadV1(reader);
                break;
            case 2:
                LoadV2(reader);
                break;
            default:
                break;
            }
        }

        private void LoadV1(BinaryReader reader)
        {
            int c = reader.ReadInt32();
            for (int i = 0; i < c; ++i)
            {
                string key = reader.ReadString();
                achs_[key] = new UserAch(reader);
            }
            dayWeekMonth_ = reader.ReadInt32();
        }

        private void LoadV2(BinaryReader reader)
        {
            int c = reader.ReadInt32();
            for (int i = 0; i < c; ++i)
            {
                string key = reader.ReadString();
                achs_[key] = new UserAch(reader);
            }
            dayWeekMonth_ = reader.ReadInt64();
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(achs_.Count);
            foreach (var kv in achs_)
            {
                writer.Write(kv.Key);
                kv.Value.Save(writer);
            }
            writer.Write(dayWeekMonth_);
        }
    }

    /// <summary>
    /// Completion time of one achievement, written as ticks and read back as UTC.
    /// </summary>
    private class UserAch
    {
        private const Byte Version = 1;

        public DateTime date_;

        public UserAch()
        {
        }

        public UserAch(BinaryReader reader)
        {
            Byte version = reader.ReadByte();
            switch (version)
            {
            case 1:
                LoadV1(reader);
                break;
            default:
                break;
            }
        }

        private void LoadV1(BinaryReader reader)
        {
            date_ = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(date_.Ticks);
        }
    }

    /// <summary>
    /// One stored counter: value_ is the count, and roundDay_ is a day ID for overall, _days and
    /// _day_streak entries but a round number for _per_round entries.
    /// </summary>
    internal class UserStat
    {
        private const Byte Version = 1;

        public long value_;
        public long roundDay_;

        public UserStat()
        {
        }

        public UserStat(BinaryReader reader)
        {
            Byte version = reader.ReadByte();
            switch (version)
            {
                case 1:
                    LoadV1(reader);
                    break;
                default:
                    break;
            }
        }

        private void LoadV1(BinaryReader reader)
        {
            value_ = reader.ReadInt64();
            roundDay_ = reader.ReadInt64();
        }

        public void Save(BinaryWriter writer)
        {
            // Version byte, value and stamp make 17 bytes per stat, plus the key that User.Save
            // writes before it.
            writer.Write(Version);
            writer.Write(value_);
            writer.Write(roundDay_);
        }
    }

    #endregion

    #region Defs Data

    /// <summary>
    /// Parsed definitions. Every list starts empty, so a section missing from the JSON leaves it
    /// empty rather than null.
    /// </summary>
    private class Config
    {
        public List<Rank> ranks_;
        public List<Reward> rewards_;
        public List<AchievementSet> achSets_;
        public List<string> stats_;
        public Localisation loc_;

        public Config()
        {
            ranks_ = new List<Rank>();
            rewards_ = new List<Reward>();
            achSets_ = new List<AchievementSet>();
            stats_ = new List<string>();
            loc_ = new Localisation();
        }

        /// <summary>
        /// Sections are read in a fixed order, and ranks must come before achSets. The
        /// single-reward form in Achievement reads the rank list through GameServices, which sees
        /// these ranks because Initialize assigned config_ before calling Setup.
        /// </summary>
        public void Setup(IDictionary<string, object> dict)
        {
            object tmp;
            if (dict.TryGetValue("ranks", out tmp))
            {
                var list = tmp as IList<object>;
                foreach (object o in list)
                {
                    // Each element must be a JSON object; the direct cast throws otherwise.
                    ranks_.Add(new Rank((IDictionary<string, object>)o));
                }
            }

            if (dict.TryGetValue("rewards", out tmp))
            {
                var list = tmp as IList<object>;
                foreach (object o in list)
                {
                    rewards_.Add(new Reward((IDictionary<string, object>)o));
                }
            }

            if (dict.TryGetValue("achSets", out tmp))
            {
                var list = tmp as IList<object>;
                foreach (object o in list)
                {
                    achSets_.Add(new AchievementSet((IDictionary<string, object>)o));
                }
            }

            if (dict.TryGetValue("stats", out tmp))
            {
                var list = tmp as IList<object>;
                foreach (object o in list)
                {
                    stats_.Add((string)o);
                }
            }

            // The loc object maps a language key to a table of token-to-text entries.
            if (dict.TryGetValue("loc", out tmp))
            {
                loc_ = new Localisation((IDictionary<string, object>)tmp);
            }
            else
            {
                loc_ = new Localisation();
            }
        }

        /// <summary>
        /// Inverse of Setup, producing plain dictionaries and lists keyed as Setup expects.
        /// </summary>
        public IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();

            var ranks = new List<IDictionary<string, object>>();
            foreach (var o in ranks_)
            {
                ranks.Add(o.ToDictionary());
            }
            dict["ranks"] = ranks;

            var rewards = new List<IDictionary<string, object>>();
            foreach (var o in rewards_)
            {
                rewards.Add(o.ToDictionary());
            }
            dict["rewards"] = rewards;

            var achSets = new List<IDictionary<string, object>>();
            foreach (var o in achSets_)
            {
                achSets.Add(o.ToDictionary());
            }
            dict["achSets"] = achSets;

            var stats = new List<string>();
            foreach (var o in stats_)
            {
                stats.Add(o);
            }
            dict["stats"] = stats;

            dict["loc"] = loc_.ToDictionary();

            return dict;
        }
    }

    /// <summary>
    /// One step of the rank ladder: the player reaches it when stat_ is at least value_, and
    /// reaching it grants qty_ of rewardId_.
    /// </summary>
    private class Rank
    {
        public string id_;
        public string title_;
        public string desc_;
        public string stat_;
        public long value_;
        public string rewardId_;
        public long qty_;
        public string image_;
        /// <summary>
        /// Defaults to 1 when the JSON gives no multiplier; the float literal widens to double
        /// exactly.
        /// </summary>
        public double multiplier = 1.0f;

        public Rank()
        {
        }

        public Rank(IDictionary<string, object> dict)
        {
            object o;
            if (dict.TryGetValue("id", out o))
            {
                id_ = (string)o;
            }
            if (dict.TryGetValue("title", out o))
            {
                title_ = (string)o;
            }
            if (dict.TryGetValue("desc", out o))
            {
                desc_ = (string)o;
            }
            if (dict.TryGetValue("stat", out o))
            {
                stat_ = (string)o;
            }
            if (dict.TryGetValue("value", out o))
            {
                // Unboxing cast: the JSON value must be boxed as a long, and a value boxed as any
                // other numeric type throws InvalidCastException.
                value_ = (long)o;
            }
            if (dict.TryGetValue("rewardId", out o))
            {
                rewardId_ = (string)o;
            }
            if (dict.TryGetValue("qty", out o))
            {
                qty_ = (long)o;
            }
            if (dict.TryGetValue("image", out o))
            {
                image_ = (string)o;
            }
            if (dict.TryGetValue("multiplier", out o))
            {
                multiplier = Convert.ToDouble(o);
                usingRankingMultiplier = true;
            }
        }

        public IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();
            dict["id"] = id_;
            dict["title"] = title_;
            dict["desc"] = desc_;
            dict["stat"] = stat_;
            dict["value"] = value_;
            dict["rewardId"] = rewardId_;
            dict["qty"] = qty_;
            dict["image"] = image_;
            dict["multiplier"] = multiplier;
            return dict;
        }
    }

    /// <summary>
    /// An ID and title pair from the rewards section.
    /// </summary>
    private class Reward
    {
        public string id_;
        public string title_;

        public Reward()
        {
        }

        public Reward(IDictionary<string, object> dict)
        {
            object o;
            if (dict.TryGetValue("id", out o))
            {
                id_ = (string)o;
            }
            if (dict.TryGetValue("title", out o))
            {
                title_ = (string)o;
            }
        }

        public IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();
            dict["id"] = id_;
            dict["title"] = title_;
            return dict;
        }
    }

    /// <summary>
    /// A group of achievements sharing an active window from starts_ to ends_ and a recurrence that
    /// decides when completions are cleared.
    /// </summary>
    private class AchievementSet
    {
        public string id_;
        public string name_;
        public DateTime starts_;
        public DateTime ends_;
        public Recurs recurs_;
        public List<Achievement> achievements_;

        public AchievementSet()
        {
            achievements_ = new List<Achievement>();
        }

        public AchievementSet(IDictionary<string, object> dict)
        {
            achievements_ = new List<Achievement>();

            object o;
            if (dict.TryGetValue("id", out o))
            {
                id_ = (string)o;
            }
            if (dict.TryGetValue("name", out o))
            {
                name_ = (string)o;
            }
            if (dict.TryGetValue("starts", out o))
            {
                // RoundtripKind keeps any UTC or offset marker in the string. If parsing fails or
                // the key is absent, the field stays DateTime.MinValue, and a MinValue end date
                // means the set is never active.
                DateTime.TryParse((string)o, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out starts_);
            }
            if (dict.TryGetValue("ends", out o))
            {
                DateTime.TryParse((string)o, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out ends_);
            }
            if (dict.TryGetValue("recurs", out o))
            {
                // Enum.Parse is case-sensitive here and throws on any name other than Once, Daily,
                // Weekly or Monthly; without the key the set defaults to Once.
                recurs_ = (Recurs)Enum.Parse(typeof(Recurs), (string)o);
            }
            if (dict.TryGetValue("achievements", out o))
            {
                achievements_ = new List<Achievement>();
                var list = o as IList<object>;
                foreach (object a in list)
                {
                    achievements_.Add(new Achievement((IDictionary<string, object>)a));
                }
            }
        }

        public IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();
            dict["id"] = id_;
            dict["name"] = name_;
            // Round-trip "o" format, which the RoundtripKind parse above reads back.
            dict["starts"] = starts_.ToString("o", CultureInfo.InvariantCulture);
            dict["ends"] = ends_.ToString("o", CultureInfo.InvariantCulture);
            dict["recurs"] = recurs_.ToString();

            var achievements = new List<IDictionary<string, object>>();
            foreach (var o in achievements_)
            {
                achievements.Add(o.ToDictionary());
            }
            dict["achievements"] = achievements;

            return dict;
        }
    }

    /// <summary>
    /// One achievement: all of its conditions must hold to complete it, and rewards_ lists the
    /// grants for each rank.
    /// </summary>
    private class Achievement
    {
        public string id_;
        public string title_;
        public string desc_;
        public List<Condition> conditions_;
        public List<AchReward> rewards_;
        public string image_;

        public Achievement()
        {
            conditions_ = new List<Condition>();
            rewards_ = new List<AchReward>();
        }

        public Achievement(IDictionary<string, object> dict)
        {
            conditions_ = new List<Condition>();
            rewards_ = new List<AchReward>();

            object o;
            if (dict.TryGetValue("id", out o))
            {
                id_ = (string)o;
            }
            if (dict.TryGetValue("title", out o))
            {
                title_ = (string)o;
            }
            if (dict.TryGetValue("desc", out o))
            {
                desc_ = (string)o;
            }
            if (dict.TryGetValue("conditions", out o))
            {
                var list = o as IList<object>;
                foreach (object d in list)
                {
                    conditions_.Add(new Condition((IDictionary<string, object>)d));
                }
            }
            if (dict.TryGetValue("rewards", out o))
            {
                var list = o as IList<object>;
                foreach (object d in list)
                {
                    rewards_.Add(new AchReward((IDictionary<string, object>)d));
                }
            }
            // Single-reward form, expanded into one AchReward per configured rank, with the
            // quantity scaled by that rank's multiplier and truncated. For example, qty 10 with
            // multipliers 1, 1.5 and 2.25 gives 10, 15 and 22.
            if (dict.TryGetValue("reward", out o))
            {
                var r = (IDictionary<string, object>)o;
                object v;
                long qty = 0;
                string id = string.Empty;

                if (r.TryGetValue("qty", out v))
                {
                    qty = (long)v;
                }
                if (r.TryGetValue("rewardId", out v))
                {
                    id = (string)v;
                }
                // Reads GameServices ranks while Config.Setup is still running, so it sees only
                // the ranks parsed so far.
                for (int i = 0; i < GameServices.GetRankCount(); ++i)
                {
                    rewards_.Add(new AchReward(GameServices.GetRankID(i), id, (long)(qty * (double)GameServices.GetRankMultiplier(i))));
                }
            }
            if (dict.TryGetValue("image", out o))
            {
                image_ = (string)o;
            }
        }

        public IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();
            dict["id"] = id_;
            dict["title"] = title_;
            dict["desc"] = desc_;

            var conditions = new List<IDictionary<string, object>>();
            foreach (var o in conditions_)
            {
                conditions.Add(o.ToDictionary());
            }
            dict["conditions"] = conditions;

            var rewards = new List<IDictionary<string, object>>();
            foreach (var o in rewards_)
            {
                rewards.Add(o.ToDictionary());
            }
            // The expanded rewards are written back under "rewards", so a single "reward" entry
            // comes back as its per-rank expansion after a round trip.
            dict["rewards"] = rewards;

            dict["image"] = image_;

            return dict;
        }
    }

    /// <summary>
    /// A stat test comparing stat_ with value_ using comparison_; a stat the player has never
    /// recorded fails every test.
    /// </summary>
    private class Condition
    {
        public string stat_;
        public Comparison comparison_;
        public long value_;

        public Condition()
        {
        }

        public Condition(IDictionary<string, object> dict)
        {
            object o;
            if (dict.TryGetValue("stat", out o))
            {
                stat_ = (string)o;
            }
            if (dict.TryGetValue("comparison", out o))
            {
                // Enum.Parse is case-sensitive and needs one of the Comparison names exactly.
                comparison_ = (Comparison)Enum.Parse(typeof(Comparison), (string)o);
            }
            if (dict.TryGetValue("value", out o))
            {
                value_ = (long)o;
            }
        }

        public IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();
            dict["stat"] = stat_;
            dict["comparison"] = comparison_.ToString();
            dict["value"] = value_;
            return dict;
        }
    }

    /// <summary>
    /// A grant of qty_ of rewardId_, paid only when the player's current rank ID equals rankId_.
    /// </summary>
    private class AchReward
    {
        public string rankId_;
        public string rewardId_;
        public long qty_;

        public AchReward()
        {
        }

        public AchReward(IDictionary<string, object> dict)
        {
            object o;
            if (dict.TryGetValue("rankId", out o))
            {
                rankId_ = (string)o;
            }
            if (dict.TryGetValue("rewardId", out o))
            {
                rewardId_ = (string)o;
            }
            if (dict.TryGetValue("qty", out o))
            {
                qty_ = (long)o;
            }
        }

        public AchReward(string rankId, string rewardId, long qty)
        {
            rankId_ = rankId;
            rewardId_ = rewardId;
            qty_ = qty;
        }

        public IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();
            dict["rankId"] = rankId_;
            dict["rewardId"] = rewardId_;
            dict["qty"] = qty_;
            return dict;
        }
    }

    /// <summary>
    /// Per-language token tables, keyed by the value compared with Translation.Language.
    /// </summary>
    private class Localisation
    {
        public Dictionary<string, Language> langs_;

        public Localisation()
        {
            langs_ = new Dictionary<string, Language>();
        }

        public Localisation(IDictionary<string, object> dict)
        {
            langs_ = new Dictionary<string, Language>();
            foreach (var kv in dict)
            {
                langs_[kv.Key] = new Language((IDictionary<string, object>)kv.Value);
            }
        }

        public IDictionary<string, object> ToDictionary()
        {
            var langs = new Dictionary<string, object>();
            foreach (var kv in langs_)
            {
                langs[kv.Key] = kv.Value.ToDictionary();
            }
            return langs;
        }
    }

    private class Language
    {
        public Dictionary<string, string> text_;

        public Language()
        {
            text_ = new Dictionary<string, string>();
        }

        public Language(IDictionary<string, object> dict)
        {
            text_ = new Dictionary<string, string>();
            foreach (var kv in dict)
            {
                text_[kv.Key] = (string)kv.Value;
            }
        }

        public IDictionary<string, object> ToDictionary()
        {
            var text = new Dictionary<string, object>();
            foreach (var kv in text_)
            {
                text[kv.Key] = kv.Value;
            }
            return text;
        }

        public string Get(string token)
        {
            string s;
            if (!text_.TryGetValue(token, out s))
            {
                // A missing token comes back wrapped in !![[ ]]!!, so untranslated text shows up
                // instead of appearing blank.
                s = "!![[ " + token + " ]]!!";
            }
            return s;
        }
    }

    /// <summary>
    /// These names must match the comparison strings in the definitions JSON.
    /// </summary>
    private enum Comparison
    {
        Equal, NotEqual, Greater, GreaterEqual, Less, LessEqual
    }

    /// <summary>
    /// Once is the default value, used when a set omits recurs.
    /// </summary>
    private enum Recurs
    {
        Once, Daily, Weekly, Monthly
    }

    #endregion
}
