/*
 * Plain data for one leaderboard entry: player identity, rank, context and value.
 */
using UnityEngine;

public class LeaderboardScore
{
  public struct Player
  {
    public string id;
    public string alias;
    public string displayName;
  }

  public Player player;

  public long rank;
  public long context;
  public long value;
  public string formattedValue;
}
