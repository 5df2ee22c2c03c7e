// Stand-in for the Unity engine (UnityEngine.Social, UnityEngine.SocialPlatforms): a sign-in service stand-in,
// not a rebuilt one. Written from the callers in src/. The local user signs in at once; reported scores and
// achievement progress are kept in memory, for the signed-in user, and loaded back; the platform UIs print.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Keeps one local user, who becomes authenticated on the first Authenticate call.
    /// ReportProgress and ReportScore store data only after that, keeping the highest progress for
    /// each achievement and the highest score for each board. LoadAchievements and LoadScores pass
    /// copies or a single best score straight to their callbacks, and ResetReports empties both
    /// stores.
    /// </summary>
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }

    public interface IScore
    {
        string leaderboardID { get; set; }
        long value { get; set; }
        string userID { get; }
        int rank { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        class LocalUser : ILocalUser
        {
            public string userName { get { return "Player"; } }
            public string id { get { return "local-player"; } }
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                if (callback != null)
                    callback(true);
            }
        }

        class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed { get { return percentCompleted >= 100.0; } }
        }

        class Score : IScore
        {
            public string leaderboardID { get; set; }
            public long value { get; set; }
            public string userID { get; set; }
            public int rank { get; set; }
        }

        static readonly LocalUser user = new LocalUser();
        static readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
        static readonly Dictionary<string, long> scores = new Dictionary<string, long>();

        public static ILocalUser localUser { get { return user; } }

        // A fresh player's service: nothing reported yet (EngineLoop.Reset).
        internal static void ResetReports() { achievements.Clear(); scores.Clear(); }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = user.authenticated;
            if (ok)
            {
                Achievement a;
                if (!achievements.TryGetValue(achievementID, out a))
                    achievements[achievementID] = a = new Achievement { id = achievementID };
                a.percentCompleted = Math.Max(a.percentCompleted, progress);
            }
            if (callback != null)
                callback(ok);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback(achievements.Values.Select(a => (IAchievement)new Achievement { id = a.id, percentCompleted = a.percentCompleted }).ToArray());
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = user.authenticated;
            if (ok)
            {
                long best;
                if (!scores.TryGetValue(board, out best) || score > best)
                    scores[board] = score;
            }
            if (callback != null)
                callback(ok);
        }

        public static void LoadScores(string leaderboardID, Action<IScore[]> callback)
        {
            long best;
            callback(scores.TryGetValue(leaderboardID, out best)
                ? new IScore[] { new Score { leaderboardID = leaderboardID, value = best, userID = user.id, rank = 1 } }
                : new IScore[0]);
        }

        public static void ShowAchievementsUI()
        {
            Console.WriteLine("Social: achievements UI (" + achievements.Count + " achievements)");
        }

        public static void ShowLeaderboardUI()
        {
            Console.WriteLine("Social: leaderboard UI (" + scores.Count + " leaderboards)");
        }
    }
}
