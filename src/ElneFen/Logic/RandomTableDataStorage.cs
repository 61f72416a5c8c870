/*
 * Loads RandomTable into a dictionary from table id to a list of weighted rewards, each a Tuple
 * pairing the row's prob value with its RewardData. Construction picks the data name the same way
 * as the other storages, then the Load(PList) override fills the dictionary, keeping rows in their
 * PList order. RewardData, declared below, is the plain reward record shared by the mission,
 * package, store and random tables.
 */
using System.Collections.Generic;
using ElneFen.Data;

namespace ElneFen.Logic
{
    public class RandomTableDataStorage : LogicDataStorageBase
    {
        private const string m_kPlistFileName = "RandomTable";
        private Dictionary<int, List<PelbeLor.Library.Tuple<int, RewardData>>> m_randomTableDataDict;

        public RandomTableDataStorage(string path, bool useLocalData = false)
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

        public Dictionary<int, List<PelbeLor.Library.Tuple<int, RewardData>>> RandomTableDataDict
        {
            get { return m_randomTableDataDict; }
        }

        public override void Load(PList plist)
        {
            m_randomTableDataDict = new Dictionary<int, List<PelbeLor.Library.Tuple<int, RewardData>>>();

            foreach (var pair in plist)
            {
                int key = int.Parse(pair.Key);
                // The empty list is added first and then filled through the indexer; a repeated
                // parsed key makes Add throw before any of that key's rows are read.
                m_randomTableDataDict.Add(key, new List<PelbeLor.Library.Tuple<int, RewardData>>());
                foreach (var item in ((List<object>)pair.Value))
                {
                    PList currentPlist = (PList)item;
                    // prob is kept as the raw value from the row; nothing here sums or normalizes
                    // the weights.
                    m_randomTableDataDict[key].Add(
                        new PelbeLor.Library.Tuple<int, RewardData>(
                            (int)currentPlist["prob"],
                            new RewardData
                            {
                                RewardType = (int)currentPlist["rewardType"],
                                RewardId = (int)currentPlist["rewardID"],
                                RewardAmount = (int)currentPlist["amount"]
                            }
                        )
                    );
                }
            }
        }
    }

    public class RewardData
    {
        public int RewardId;
        public int RewardType;
        public int RewardAmount;
    }
}
