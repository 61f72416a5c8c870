/*
 * Loads the PackageTable data into a dictionary from package id to the list of rewards that
 * package grants. The constructor passes a data name to the inherited Load(string), and the
 * Load(PList) override here turns each top-level key into an int and each value, a list of PList
 * rows, into a PackageTableData.
 */
using System.Collections.Generic;
using ElneFen.Data;

namespace ElneFen.Logic
{
    public class PackageTableDataStorage : LogicDataStorageBase
    {
        private const string m_kPlistFileName = "PackageTable";
        private Dictionary<int, PackageTableData> m_packageTableDataDict;

        public PackageTableDataStorage(string path, bool useLocalData = false)
        {
            // Called before m_useLocalData is read; with local data the path argument is prefixed
            // to the file name, otherwise path is ignored.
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

        public Dictionary<int, PackageTableData> PackageTableDataDict
        {
            get { return m_packageTableDataDict; }
        }

        public override void Load(PList plist)
        {
            m_packageTableDataDict = new Dictionary<int, PackageTableData>();
            
            foreach (var pair in plist)
            {
                // Keys are strings in the PList, so int.Parse throws on a non-numeric key, and Add
                // throws when two keys parse to the same number, such as "7" and "07".
                int key = int.Parse(pair.Key);
                
                m_packageTableDataDict.Add(key, PackageTableData.LoadFromPlist((List<object>)pair.Value));
            }
        }
    }

    public class PackageTableData
    {
        public List<RewardData> rewardList;

        public static PackageTableData LoadFromPlist(List<object> targetList)
        {
            var data = new PackageTableData();
            data.rewardList = new List<RewardData>();
            foreach (var item in targetList)
            {
                // Every list element must be a PList row with rewardType, rewardID and amount
                // keys; any other element type fails this cast.
                PList currentPlist = (PList)item;
                data.rewardList.Add(
                     new RewardData
                     {
                         RewardType = (int)currentPlist["rewardType"],
                         RewardId = (int)currentPlist["rewardID"],
                         RewardAmount = (int)currentPlist["amount"]
                     }
                );
            }
            return data;
        }
    }
}
