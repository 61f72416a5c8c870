/*
 * Loads StoreStock into a dictionary from item id to StoreStockData, one PList row per item. Each
 * row's dates and spans arrive as digit strings parsed by TimeUtility, with the string "0" meaning
 * no limit.
 */
using System;
using System.Collections.Generic;
using ElneFen.Data;

namespace ElneFen.Logic
{
    public class StoreStockDataStorage : LogicDataStorageBase
    {
        private const string m_kPlistFileName = "StoreStock";
        private Dictionary<int, StoreStockData> m_storeStockDataDict;

        public StoreStockDataStorage(string path, bool useLocalData = false)
        {
            setDataType(useLocalData);

            if (m_useLocalData)
            {
                Load(path + m_kPlistFileName);
            }
            else
            {
                Load(m_kPlistFileName);
            }
        }

        public Dictionary<int, StoreStockData> StoreStockDataDict
        {
            get { return m_storeStockDataDict; }
        }

        public override void Load(PList plist)
        {
            m_storeStockDataDict = new Dictionary<int, StoreStockData>();
            
            foreach (var pair in plist)
            {
                // A non-numeric key makes int.Parse throw and a repeated one makes Add throw.
                int key = int.Parse(pair.Key);
                m_storeStockDataDict.Add(key, StoreStockData.LoadFromPlist((PList)pair.Value));
            }
        }
    }

    public class StoreStockData
    {
        public string name;
        public string description;
        public int priceType;
        public int priceValue;
        public int amount;
        /// <summary>
        /// Parsed from a twelve-digit string read as four digits of year, then two each of month,
        /// day, hour and minute, with seconds zero and unspecified kind; "0" maps startDate to
        /// DateTime.MinValue and expireDate to DateTime.MaxValue, so any time falls inside an open
        /// window.
        /// </summary>
        public DateTime startDate;
        public DateTime expireDate;
        /// <summary>
        /// Parsed from six digits read as two each of days, hours and minutes, so "011230" gives 1
        /// day 12 hours 30 minutes; "0" maps to TimeSpan.MaxValue.
        /// </summary>
        public TimeSpan period;
        public TimeSpan duration;
        public RewardData reward;

        public int limitStar;
        public int limitStage;

        /// <summary>
        /// The amount key feeds both the amount field and reward.RewardAmount, and the reward id is
        /// read from rewardId with a lowercase d, unlike the rewardID key in the other tables.
        /// </summary>
        public static StoreStockData LoadFromPlist(PList plist)
        {
            return new StoreStockData
            {
                name = (string)plist["name"],
                description = (string)plist["description"],
                priceType = (int)plist["priceType"],
                priceValue = (int)plist["priceValue"],
                amount = (int)plist["amount"],
                startDate = ((string)plist["startDate"] == "0")? DateTime.MinValue : TimeUtility.GetDateTimeByTimeString((string)plist["startDate"]),
                expireDate = ((string)plist["expireDate"] == "0")? DateTime.MaxValue : TimeUtility.GetDateTimeByTimeString((string)plist["expireDate"]),
                period = ((string)plist["period"] == "0")? TimeSpan.MaxValue : TimeUtility.GetTimeSpanByTimeString((string)plist["period"]),
                duration = ((string)plist["duration"] == "0")? TimeSpan.MaxValue : TimeUtility.GetTimeSpanByTimeString((string)plist["duration"]),
                reward = new RewardData
                {
                    RewardType = (int)plist["rewardType"],
                    RewardId = (int)plist["rewardId"],
                    RewardAmount = (int)plist["amount"]
                },
                limitStar = (int)plist["limitStar"],
                limitStage = (int)plist["limitStage"]
            };
        }
    }
}
