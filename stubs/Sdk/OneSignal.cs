// Stand-in for the OneSignal push SDK (OneSignal): the members the game calls. Calls are recorded
// in the lists below and sent nowhere.
using System.Collections.Generic;

public static class OneSignal
{
    /// <summary>Every tag sent, in order: key and value.</summary>
    public static readonly List<(string Key, string Value)> SentTags = new List<(string Key, string Value)>();

    public static void SendTag(string tagName, string tagValue)
    {
        SentTags.Add((tagName, tagValue));
    }
}
