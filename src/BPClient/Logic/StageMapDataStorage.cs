/*
 * Loads the stage map table. The constructor picks the file name, prefixing the given path only
 * when local data is used, and the Load(PList) override turns each top-level plist entry into a
 * StageMapData keyed by its integer id. StageMapData.LoadFromPlist copies the background name and
 * eight arrays of prefab names, icon names and positions, which callers read through
 * StageMapDataPack.
 */
using UnityEngine;
using System.Collections.Generic;
using ElneFen.Data;
using ElneFen.Logic;

namespace BPClient.Logic
{
	public class StageMapDataStorage : LogicDataStorageBase
    {
        // Plist 파일 Object
        const string m_kPlistFileName = "StageMapData";

        /// <summary>
        /// Null until Load(PList) runs; each call builds a new dictionary, so a reload replaces the
        /// previous table instead of merging into it.
        /// </summary>
        Dictionary<int, StageMapData> m_StageMapDataPack;

        /// <summary>
        /// 생성자
        /// </summary>
        public StageMapDataStorage(string path, bool useLocalData = false)
        {
            setDataType(useLocalData);

            if (m_useLocalData)
            {
                Load(path + m_kPlistFileName);
            }
            else
            {
                // Plist 파일 로드
                Load(m_kPlistFileName);
            }
        }

        public Dictionary<int, StageMapData> StageMapDataPack
        {
            get { return m_StageMapDataPack; }
        }

        /// <summary>
        /// PList로부터 데이터를 읽어들임
        /// </summary>
        /// <param name="plist"></param>
        public override void Load(PList plist)
        {
			
            m_StageMapDataPack = new Dictionary<int, StageMapData>();

            foreach (KeyValuePair<string, object> keyValue in plist)
            {
                // Keys are parsed as decimal integers, so "01" and "1" both become 1 and the
                // second Add throws ArgumentException; a non-numeric key throws FormatException.
                int key = int.Parse(keyValue.Key);
                // Every top-level value must itself be a PList dictionary, or this cast throws
                // InvalidCastException.
                PList value = (PList)keyValue.Value;

                StageMapData stageMapData = StageMapData.LoadFromPlist(value);
                m_StageMapDataPack.Add(key, stageMapData);
            }
        }
    }

    /// <summary>
    /// PList로 정의된 StageMapData의 Format
    /// </summary>
	public class StageMapData
    {
      public List<string> ObjectPrefabList { get; set; }
        public List<float> StagePositionXList { get; set; }
        public List<float> StagePositionYList { get; set; }
        public List<string> DisableStageIconList { get; set; }
        public List<string> EnableStageIconList { get; set; }
		public List<string> BonusPrefabList { get; set; }
		public List<float> BonusPrefabXPosList { get; set; }
		public List<float> BonusPrefabYPosList { get; set; }
		public string BgResourceStr { get; set; }

        /// <summary>
        /// PList로부터 데이터 읽어들임
        /// </summary>
        /// <param name="plist"></param>
        public static StageMapData LoadFromPlist(PList plist)
        {
            StageMapData stageMapData = new StageMapData();
			stageMapData.ObjectPrefabList = new List<string>();
			stageMapData.StagePositionXList = new List<float>();
			stageMapData.StagePositionYList = new List<float>();
			stageMapData.EnableStageIconList = new List<string>();
			stageMapData.DisableStageIconList = new List<string>();
			stageMapData.BonusPrefabList = new List<string>();
			stageMapData.BonusPrefabXPosList = new List<float>();
			stageMapData.BonusPrefabYPosList = new List<float>();
			// Cast directly, so BgResourceStr must be a string entry in the plist.
			stageMapData.BgResourceStr = (string)plist["BgResourceStr"];

            // Each array is read on its own; nothing here checks that the X and Y position lists,
            // or the bonus X and Y lists, match their prefab lists in length.
            List<object> tempList = (List<object>)plist["ObjectPrefabList"];
            foreach(object obj in tempList)
            {
                stageMapData.ObjectPrefabList.Add(obj.ToString());
            }
			tempList = (List<object>)plist["StagePositionXList"];
			foreach(object obj in tempList)
			{
				// (float)obj is an unboxing cast, so the plist value must be boxed exactly as
				// float; a boxed double or int throws InvalidCastException instead of converting.
				stageMapData.StagePositionXList.Add((float)obj);
			}
			tempList = (List<object>)plist["StagePositionYList"];
			foreach(object obj in tempList)
			{
				stageMapData.StagePositionYList.Add((float)obj);
			}
			tempList = (List<object>)plist["EnableStageIconList"];
			foreach(object obj in tempList)
			{
				stageMapData.EnableStageIconList.Add(obj.ToString());
			}
			tempList = (List<object>)plist["DisableStageIconList"];
			foreach(object obj in tempList)
			{
				stageMapData.DisableStageIconList.Add(obj.ToString());
			}
			tempList = (List<object>)plist["BonusPrefabList"];
			foreach(object obj in tempList)
			{
				stageMapData.BonusPrefabList.Add(obj.ToString());
			}
			tempList = (List<object>)plist["BonusPrefabXPosList"];
			foreach(object obj in tempList)
			{
				stageMapData.BonusPrefabXPosList.Add((float)obj);
			}
			tempList = (List<object>)plist["BonusPrefabYPosList"];
			foreach(object obj in tempList)
			{
				stageMapData.BonusPrefabYPosList.Add((float)obj);
			}

            return stageMapData;
        }
    }
}
