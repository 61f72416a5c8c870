/*
 * Builds one mission record from a flat PList row, taking the ID from the caller rather than from
 * the row. Each field is a direct cast from a fixed key, so a missing key or a boxed value of
 * another type throws instead of defaulting.
 */
using ElneFen.Data;

namespace ElneFen.Logic
{
    public class MissionData
    {
        public int ID;
        public string name;
        public string desc;
        public string icon;
        public int isOneLevel;
        /// <summary>
        /// Stored in the PList as an int and cast to the enum, so a number with no matching
        /// GoalType member still loads without error.
        /// </summary>
        public GoalType goalType;
        public int goalCount;
        public int prerequisiteID;
        public int objectValue;
        public int displayValue;
        public int missionProb;
        public RewardData reward;

        /// <summary>
        /// The reward's three values come from flat keys in the same row, with its amount under
        /// rewardValue rather than the amount key that the package and random tables use.
        /// </summary>
        public static MissionData LoadFromPlist(PList plist, int id)
        {
            return new MissionData
            {
                ID = id,
                name = (string)plist["name"],
                desc = (string)plist["desc"],
                icon = (string)plist["icon"],
                isOneLevel = (int)plist["isOneLevel"],
                goalType = (GoalType)(int)plist["goalType"],
                goalCount = (int)plist["goalCount"],
                prerequisiteID = (int)plist["prerequisiteID"],
                objectValue = (int)plist["objectValue"],
                displayValue = (int)plist["displayValue"],
                reward = new RewardData
                {
                    RewardType = (int)plist["rewardType"],
                    RewardId = (int)plist["rewardID"],
                    RewardAmount = (int)plist["rewardValue"]
                },
                missionProb = (int)plist["missionProb"]
            };
        }

    }
}
