/*
 * Parses the "AchievementTable" property list into AchievementData records keyed by numeric ID. It
 * also builds a second map from each prerequisite ID to the achievement that follows it. The
 * constructor picks the table source through setDataType and then loads it. Lookups go through
 * GetAchievementData or the two dictionary properties.
 */
using System;
using System.Collections.Generic;
using ElneFen.Data;

namespace ElneFen.Logic
{
    public class AchievementDataStorage : LogicDataStorageBase
    {
        private const string m_kPlistFileName = "AchievementTable";

        private Dictionary<int, AchievementData> m_achievementDataDict;
        private Dictionary<int, int> m_nextAchievementDict;

        public AchievementDataStorage(string path, bool useLocalData = false)
        {
            // With local data, the given path is prefixed to the table name; otherwise only the
            // bare name is passed to Load.
            setDataType(useLocalData);
            if (m_useLocalData == true)
                Load(path + m_kPlistFileName);
            else
                Load(m_kPlistFileName);
        }

        public Dictionary<int, AchievementData> AchievementDataDict
        {
            get { return m_achievementDataDict; }
        }

        public Dictionary<int, int> NextAchievementDict
        {
            get { return m_nextAchievementDict; }
        }

        public override void Load(PList plist)
        {
            // Both dictionaries are rebuilt on each load, so earlier entries are dropped.
            m_achievementDataDict = new Dictionary<int, AchievementData>();
            m_nextAchievementDict = new Dictionary<int, int>();

            foreach (var pair in plist)
            {
                // Each key must be a decimal integer string, or Int32.Parse throws.
                var id = Int32.Parse(pair.Key);
                var data = AchievementData.LoadFromPlist((PList)pair.Value, id);
                m_achievementDataDict.Add(id, data);

                // A prerequisite of 0 means none. Each prerequisite may lead to only one
                // achievement, because a second one with the same prerequisite makes Add throw.
                // Example: achievement 102 with prerequisiteID 101 gives NextAchievementDict[101]
                // = 102.
                if (data.prerequisiteID != 0)
                {
                    m_nextAchievementDict.Add(data.prerequisiteID, id);
                }
            }
        }

        public AchievementData GetAchievementData(int ID)
        {
            AchievementData temp = null;
            // temp stays null for an unknown ID, so the method returns null.
            if (m_achievementDataDict.TryGetValue(ID, out temp) == false)
            {
            }

            return temp;
        }
    }

    public class AchievementData
    {
        public int ID;
        public string name;
        public string desc;
        public string icon;
        public int isOneLevel;
        public int prerequisiteID;
        public GoalType goalType;
        public int goalCount;
        public int objectValue;
        public int displayValue;

        public string achievementGoogleID;
        public string achievementAppleID;

        public RewardData reward;


        public static AchievementData LoadFromPlist(PList plist, int id)
        {
            // Each value is unboxed with an exact cast, so a value stored as another type throws
            // InvalidCastException. goalType is read as an int and then converted to GoalType. The
            // reward fields come from rewardType, rewardID and rewardValue.
            return new AchievementData
            {
                ID = id,
                name = (string)plist["name"],
                desc = (string)plist["desc"],
                icon = (string)plist["icon"],
                isOneLevel = (int)plist["isOneLevel"],
                goalCount = (int)plist["goalCount"],
                prerequisiteID = (int)plist["prerequisiteID"],
                goalType = (GoalType)(int)plist["goalType"],
                objectValue = (int)plist["objectValue"],
                displayValue = (int)plist["displayValue"],
                reward = new RewardData()
                {
                    RewardType = (int)plist["rewardType"],
                    RewardId = (int)plist["rewardID"],
                    RewardAmount = (int)plist["rewardValue"]
                },

                achievementGoogleID = (string)plist["achievementGoogleID"],
                achievementAppleID = (string)plist["achievementAppleID"]
            };
        }
    }
}
