/*
 * Loads SocialConfig into a dictionary from int key to SocialConfigData, filled by reflection
 * rather than by hand-written casts. Each value in the top-level PList is itself a PList whose
 * keys must match SocialConfigData property names exactly.
 */
using System.Collections.Generic;
using ElneFen.Data;
using UnityEngine;

namespace ElneFen.Logic
{
    public class SocialConfigDataStorage : LogicDataStorageBase
    {
        public const string m_kPlistFileName = "SocialConfig";
        private Dictionary<int, SocialConfigData> m_SocialConfigDataPack;

        public SocialConfigDataStorage(string path, bool useLocalData = false)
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

        public Dictionary<int, SocialConfigData> SocialConfigDataPack
        {
            get { return m_SocialConfigDataPack; }
        }

        public override void Load(PList plist)
        {
            m_SocialConfigDataPack = new Dictionary<int, SocialConfigData>();

            foreach (var pair in plist)
            {
                var key = int.Parse(pair.Key);
                var packDic = (PList)pair.Value;
                // DataUtility creates the object through the public parameterless constructor,
                // then sets each property named by a key; an unknown key makes GetProperty return
                // null so the SetValue call throws, and a value that is not an int also fails to
                // set.
                var data = DataUtility<SocialConfigData>.LoadFromPlist(packDic);

                m_SocialConfigDataPack.Add(key, data);
            }
        }
    }
    
    public class SocialConfigData
    {
        public SocialConfigData()
        {
        }

        public int friendsCacheTime { get; set; }
        public int friendsCacheCount { get; set; }
        public int lifeSendDailyLimit { get; set; }
        public int lifeSendDailyLimitPerFriend { get; set; }
        public int lifeReceiveLimit { get; set; }
        public int lifeReceiveLimitPerFriend { get; set; }
        public int postExpiredMinute { get; set; }
        public int resetHour { get; set; }
    }
}
