/*
 * Loads mission definitions keyed by integer id and offers lookup by id. MissionData.LoadFromPlist
 * receives each key during Load, and GetMissionData reads only from the dictionary that Load
 * built.
 */
using ElneFen.Data;
using UnityEngine;
using System.Collections.Generic;
using PelbeLor.Library;

namespace ElneFen.Logic
{
	public class MissionDataStorage: LogicDataStorageBase
	{
		private const string m_kPlistFileName = "MissionTable";

		private Dictionary<int, MissionData> m_missionDataDict;
		
		public MissionDataStorage(string path, bool useLocalData = false)
		{
			setDataType(useLocalData);

			if(m_useLocalData)
			{
				Load (path + m_kPlistFileName);
			}
			else
			{
				Load (m_kPlistFileName);
			}
		}
		
		public Dictionary<int, MissionData> MissionDataDict
		{
			get { return m_missionDataDict; }
		}
		
		public override void Load(PList plist)
		{
			m_missionDataDict = new Dictionary<int, MissionData> ();

			foreach (var item in plist)
			{
				var key = int.Parse(item.Key);
				MissionData data = MissionData.LoadFromPlist((PList)item.Value, key);

				m_missionDataDict.Add(key, data);
			}
		}

		public MissionData GetMissionData(int ID)
		{
			MissionData result = null;
			
			// On a miss TryGetValue leaves result null, so this logs an error and returns null,
			// and callers must check for it.
			if(!m_missionDataDict.TryGetValue(ID, out result))
			{
				LogUtility.PrintLogError("Not Founded Mission ID");
			}
			
			return result;
		}
	}
}
