// Stand-in for Fabric's Crashlytics and Answers SDKs (Fabric.Crashlytics, Fabric.Answers): the
// members the game calls. User identifiers are recorded in the list below; nothing is sent.
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
    public class Crashlytics
    {
        /// <summary>Every user identifier set, in order.</summary>
        public static readonly List<string> UserIdentifiers = new List<string>();

        public static void SetUserIdentifier(string identifier)
        {
            UserIdentifiers.Add(identifier);
        }
    }
}

namespace Fabric.Answers
{
    public class Answers
    {
        public static void LogPurchase(decimal? price = null, string currency = null, bool? success = null, string itemName = null, string itemType = null, string itemId = null, Dictionary<string, object> customAttributes = null)
        {
        }
    }
}
