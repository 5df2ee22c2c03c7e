using System.Collections.Generic;

// The player's stats as the game feeds them (GameServices.Stats): each change is queued as a stat mod, which
// GameServices applies to the user's stats (total, per round, days, day streak) when the round ends or the
// stats are refreshed, and then checks the missions and ranks against them.
public class StatsCollection
{
    internal StatsCollection(Dictionary<string, GameServices.UserStat> stats)
    {
    }

    public void Add(string name, int value)
    {
        GameServices.AddStatMod(name, GameServices.StatOp.Add, value);
    }

    public void Set(string name, int value)
    {
        GameServices.AddStatMod(name, GameServices.StatOp.Set, value);
    }
}
