// Stand-in for the game's local-notification plug-in (LocalNotification, the platform code behind
// BPNotificationManager): the members the game calls. Calls are recorded in Calls and logged; nothing is
// scheduled. The meaning of two of SendNotification's arguments is not known from the callers
// (called with 0 and ""); they are recorded as given.
using System.Collections.Generic;

public static class LocalNotification
{
    /// <summary>
    /// Every call, in order: the method name ("SendNotification" or "CancelAllNotifications") and,
    /// for SendNotification, its arguments (delay in seconds).
    /// </summary>
    public static readonly List<(string Method, int Id, int DelaySeconds, int Number, string Title, string Message, string Extra, string SmallIcon)> Calls
        = new List<(string Method, int Id, int DelaySeconds, int Number, string Title, string Message, string Extra, string SmallIcon)>();

    public static void SendNotification(int id, int delaySeconds, int number, string title, string message, string extra, string smallIcon)
    {
        Calls.Add(("SendNotification", id, delaySeconds, number, title, message, extra, smallIcon));
        UnityEngine.Debug.Log("LocalNotification.SendNotification " + id + " in " + delaySeconds + " s: \"" + title + "\", \"" + message + "\"");
    }

    public static void CancelAllNotifications()
    {
        Calls.Add(("CancelAllNotifications", 0, 0, 0, null, null, null, null));
        UnityEngine.Debug.Log("LocalNotification.CancelAllNotifications");
    }
}
