// Stand-in for Fabric's Crashlytics and Answers SDKs (Fabric.Crashlytics, Fabric.Answers): the
// members the game calls. Calls are recorded in the lists below and sent nowhere.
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
        /// <summary>Every purchase event logged, in order, with the arguments given.</summary>
        public static readonly List<(decimal? Price, string Currency, bool? Success, string ItemName, string ItemType, string ItemId, Dictionary<string, object> CustomAttributes)> Purchases
            = new List<(decimal? Price, string Currency, bool? Success, string ItemName, string ItemType, string ItemId, Dictionary<string, object> CustomAttributes)>();

        public static void LogPurchase(decimal? price = null, string currency = null, bool? success = null, string itemName = null, string itemType = null, string itemId = null, Dictionary<string, object> customAttributes = null)
        {
            Purchases.Add((price, currency, success, itemName, itemType, itemId, customAttributes));
        }
    }
}
