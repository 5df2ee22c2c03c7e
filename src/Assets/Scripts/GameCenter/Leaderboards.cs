/*
 * Wraps Unity's Social API for leaderboards by translating a game-side leaderboard id into its
 * GPGS id through GameCenter_GPGSConfig.instance.leaderboards. When the id is missing from that
 * dictionary, each method does nothing and calls no callback.
 */
using UnityEngine;
using System;

public static class Leaderboards
{
  public static void ReportScore(string leaderboardId, long score, bool setAsDefault, System.Action<bool> onComplete = null)
  {
    GameCenter_GPGSConfig.Leaderboard lbEntry;
    if(GameCenter_GPGSConfig.instance.leaderboards.TryGetValue(leaderboardId, out lbEntry))
    {
      UnityEngine.Social.ReportScore(score, lbEntry.gpgsID, onComplete);
    }
  }

  public static void ReportTime(string leaderboardId, float levelTime, bool setAsDefault, System.Action<bool> onComplete = null)
  {
    GameCenter_GPGSConfig.Leaderboard lbEntry;
    if(GameCenter_GPGSConfig.instance.leaderboards.TryGetValue(leaderboardId, out lbEntry))
    {
      // Times are reported as whole milliseconds, so 1.5f seconds becomes 1500; the cast
      // truncates, which drops any fraction of a millisecond.
      UnityEngine.Social.ReportScore((long)(levelTime * 1000), lbEntry.gpgsID, onComplete);
    }
  }

  public static void Show(string leaderboardId)
  {
    GameCenter_GPGSConfig.Leaderboard lbEntry;
    if(GameCenter_GPGSConfig.instance.leaderboards.TryGetValue(leaderboardId, out lbEntry))
    {
      UnityEngine.Social.ShowLeaderboardUI();
    }
  }

  public static void GetScores(string leaderboardId, bool friendsOnly, GKLeaderboardTimeScope timeScope
      , int skip, int limit 
      , Action<LeaderboardScore[]> onResult)
  {
    GameCenter_GPGSConfig.Leaderboard lbEntry;
    if(GameCenter_GPGSConfig.instance.leaderboards.TryGetValue(leaderboardId, out lbEntry))
    {
      // onResult is invoked from inside the LoadScores callback, with the page built there.
      UnityEngine.Social.LoadScores(lbEntry.gpgsID, scores =>
      {
        var result = new System.Collections.Generic.List<LeaderboardScore>();
        // Pages the loaded scores from index skip until limit entries are collected or the array
        // ends. With 30 scores, skip 10 and limit 5, this yields indexes 10 to 14; skip 30 or
        // limit 0 yields an empty array.
        for(int i = skip; i < scores.Length && result.Count < limit; i++)
        {
          var score = new LeaderboardScore();
          score.player.id = scores[i].userID;
          // Only the local user's name is known here, so other players get their user id as
          // display name.
          score.player.displayName = scores[i].userID == UnityEngine.Social.localUser.id ? UnityEngine.Social.localUser.userName : scores[i].userID;
          score.rank = scores[i].rank;
          score.value = scores[i].value;
          result.Add(score);
        }
        onResult(result.ToArray());
      });
    }
  }

}
