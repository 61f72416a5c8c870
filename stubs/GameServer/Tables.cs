// Stand-in for the game server: the game's data tables it answers from. They are the plists the client
// ships (src/Resources/LogicData), the stage files of the local bundle folder (for the star scores) and the
// server's own coupon table (Coupons.xml beside this file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using ElneFen.Data;
using ProtoBuf;

namespace GameServer
{
    public partial class Server
    {
        #region Tables
        private PList m_defaultGive;
        private PList m_gameConstants;
        private PList m_gachaStock;
        private PList m_randomTable;
        private PList m_characterCombine;
        private PList m_characters;
        private PList m_characterCollection;
        private PList m_storeStock;
        private PList m_iap;
        private PList m_dailyReward;
        private PList m_decorations;
        private PList m_missions;
        private PList m_achievements;
        private PList m_bonusStages;
        private PList m_socialConfig;
        /// <summary>The server's own coupon table (Coupons.xml beside this file), by coupon code.</summary>
        private PList m_coupons;

        /// <summary>Star1Score..Star3Score of each stage, by play type and stage number.</summary>
        private readonly Dictionary<BPProtocol.PlayType, Dictionary<int, int[]>> m_stageStars = new Dictionary<BPProtocol.PlayType, Dictionary<int, int[]>>();
        #endregion

        private readonly Random m_random = new Random();

        private void LoadTables()
        {
            m_defaultGive = loadTable("DefaultGive");
            m_gameConstants = loadTable("GameConstants");
            m_gachaStock = loadTable("GachaStock");
            m_randomTable = loadTable("RandomTable");
            m_characterCombine = loadTable("CharacterCombine");
            m_characters = loadTable("Character");
            m_characterCollection = loadTable("CharacterCollection");
            m_storeStock = loadTable("StoreStock");
            m_iap = loadTable("IAP");
            m_dailyReward = loadTable("DailyRewardClient");
            m_decorations = loadTable("DecorationData");
            m_missions = loadTable("MissionTable");
            m_achievements = loadTable("AchievementTable");
            m_bonusStages = loadTable("BonusStageData");
            m_socialConfig = row(loadTable("SocialConfig"), 1);
            m_coupons = loadTable("Coupons", Path.Combine("stubs", "GameServer"));

            string stageFolder = Path.Combine(ProjectRoot, "src", "BundleFiles", "Android", "stagedata");
            m_stageStars[BPProtocol.PlayType.StageTypeNormal] = loadStars<StageStarsFile>(Path.Combine(stageFolder, "StageData.bytes"));
            m_stageStars[BPProtocol.PlayType.StageTypeBonus] = loadStars<BonusStageStarsFile>(Path.Combine(stageFolder, "BonusStageData.bytes"));
        }

        /// <summary>A plist table of the project: the game's (src/Resources/LogicData) or, by its folder, the server's.</summary>
        private PList loadTable(string name, string folder = null)
        {
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(Path.Combine(ProjectRoot, folder ?? Path.Combine("src", "Resources", "LogicData"), name + ".xml"), settings))
            {
                return new PList(reader);
            }
        }

        #region Stage stars
        /// <summary>The stage fields the server reads (ProtoBufClientData.StageSpec's numbers); the rest are skipped.</summary>
#pragma warning disable 0649 // set by the protobuf reader
        [ProtoContract]
        private class StageStars
        {
            [ProtoMember(1)] public int Number;
            [ProtoMember(8)] public int Star1Score;
            [ProtoMember(9)] public int Star2Score;
            [ProtoMember(10)] public int Star3Score;
        }
#pragma warning restore 0649

        private interface IStageStarsFile
        {
            List<StageStars> Stages { get; }
        }

        /// <summary>StageData.bytes: a StageSpecInfo (version, specs).</summary>
        [ProtoContract]
        private class StageStarsFile : IStageStarsFile
        {
            [ProtoMember(2)] public List<StageStars> Specs = new List<StageStars>();
            public List<StageStars> Stages { get { return Specs; } }
        }

        /// <summary>BonusStageData.bytes: a bare list of specs.</summary>
        [ProtoContract]
        private class BonusStageStarsFile : IStageStarsFile
        {
            [ProtoMember(1)] public List<StageStars> Specs = new List<StageStars>();
            public List<StageStars> Stages { get { return Specs; } }
        }

        private static Dictionary<int, int[]> loadStars<T>(string path) where T : IStageStarsFile
        {
            Dictionary<int, int[]> stars = new Dictionary<int, int[]>();
            if (!File.Exists(path))
            {
                Console.Error.WriteLine("game server stand-in: no stage file " + path + "; stages count no stars");
                return stars;
            }
            using (FileStream stream = File.OpenRead(path))
            {
                foreach (StageStars stage in Serializer.Deserialize<T>(stream).Stages)
                {
                    stars[stage.Number] = new int[] { stage.Star1Score, stage.Star2Score, stage.Star3Score };
                }
            }
            return stars;
        }

        /// <summary>Stars of a score on a stage, as the client's GetStarTier counts them.</summary>
        private int starsOf(BPProtocol.PlayType playType, int stage, int score)
        {
            Dictionary<int, int[]> table;
            int[] limits;
            if (!m_stageStars.TryGetValue(playType, out table) || !table.TryGetValue(stage, out limits))
            {
                return 0;
            }
            return score >= limits[2] ? 3 : score >= limits[1] ? 2 : score >= limits[0] ? 1 : 0;
        }
        #endregion

        #region Table helpers
        private static PList row(PList table, int id)
        {
            return table[id.ToString(CultureInfo.InvariantCulture)] as PList;
        }

        private int constant(string key)
        {
            return (int)m_gameConstants[key];
        }

        /// <summary>One of the items, drawn with the given weights.</summary>
        private T pick<T>(IList<T> items, Func<T, int> weight)
        {
            int total = 0;
            foreach (T item in items)
            {
                total += weight(item);
            }
            int roll = m_random.Next(Math.Max(total, 1));
            foreach (T item in items)
            {
                roll -= weight(item);
                if (roll < 0)
                {
                    return item;
                }
            }
            return items[items.Count - 1];
        }

        /// <summary>The last daily reset (resetHour, UTC) at or before now, as TimeUtility.CalculateLastHourResetTime.</summary>
        private static DateTime lastReset(int resetHour)
        {
            DateTime now = DateTime.UtcNow;
            DateTime reset = new DateTime(now.Year, now.Month, now.Day, resetHour, 0, 0, DateTimeKind.Utc);
            return reset > now ? reset.AddDays(-1) : reset;
        }

        /// <summary>
        /// Whether a stock row (gacha or store) is on sale now: startDate..expireDate ("yyyyMMddHHmm", "0" for
        /// none), and within the duration of the current period when both are set ("ddHHmm", "0" for none).
        /// </summary>
        private static bool onSale(PList stock)
        {
            DateTime now = DateTime.UtcNow;
            DateTime start = date(stock["startDate"], DateTime.MinValue);
            DateTime expire = date(stock["expireDate"], DateTime.MaxValue);
            if (now < start || now > expire)
            {
                return false;
            }
            if ((string)stock["period"] == "0" || (string)stock["duration"] == "0")
            {
                return true;
            }
            TimeSpan period = span((string)stock["period"]);
            TimeSpan duration = span((string)stock["duration"]);
            long passed = (long)((now - start).TotalSeconds / period.TotalSeconds);
            return now <= start.AddSeconds(period.TotalSeconds * passed) + duration;
        }

        /// <summary>A table date ("yyyyMMddHHmm", UTC), or none for "0".</summary>
        private static DateTime date(object yyyyMMddHHmm, DateTime none)
        {
            return (string)yyyyMMddHHmm == "0" ? none : DateTime.ParseExact((string)yyyyMMddHHmm, "yyyyMMddHHmm", CultureInfo.InvariantCulture);
        }

        private static TimeSpan span(string ddHHmm)
        {
            return new TimeSpan(int.Parse(ddHHmm.Substring(0, 2)), int.Parse(ddHHmm.Substring(2, 2)), int.Parse(ddHHmm.Substring(4, 2)), 0);
        }
        #endregion
    }
}
