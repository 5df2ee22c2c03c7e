// Stand-in for the TalkingData analytics SDK (TalkingDataPlugin), written from the callers in src/: a tracked
// event is recorded in TrackedEvents and printed; nothing is sent anywhere.
using System;
using System.Collections.Generic;

public static class TalkingDataPlugin
{
    public static readonly List<string> TrackedEvents = new List<string>();

    public static void TrackEvent(string actionId)
    {
        lock (TrackedEvents)
            TrackedEvents.Add(actionId);
        Console.WriteLine("TalkingData: event " + actionId);
    }
}
