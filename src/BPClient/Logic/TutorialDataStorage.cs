/*
 * Loads the tutorial table, using a path-prefixed file name only for local data, and maps each
 * top-level plist key, parsed as an integer tutorial ID, to a TutorialData built by
 * TutorialData.LoadFromPlist.
 */
using UnityEngine;
using System.Collections.Generic;
using ElneFen.Data;
using ElneFen.Logic;

namespace BPClient.Logic
{
	public class TutorialDataStorage : LogicDataStorageBase
	{
		// Plist 파일 Object
		public const string m_kPlistFileName = "TutorialData";
		
		Dictionary<int, TutorialData> m_tutorialDataPack;
		
		/// <summary>
		/// 생성자
		/// </summary>
		public TutorialDataStorage(string path, bool useLocalData = false)
		{
			setDataType(useLocalData);
			
			if(m_useLocalData)
			{
				Load(path + m_kPlistFileName);
			}
			else
			{
				// Plist 파일 로드
				Load(m_kPlistFileName);
			}
		}
		
		public Dictionary<int, TutorialData> TutorialDataPack
		{
			get { return m_tutorialDataPack; }
		}
		
		/// <summary>
		/// PList로부터 데이터를 읽어들임
		/// </summary>
		/// <param name="plist"></param>
		public override void Load(PList plist)
		{
			m_tutorialDataPack = new Dictionary<int, TutorialData>();
			
			foreach(KeyValuePair<string, object> keyValue in plist)
			{
				// Keys that parse to the same number, such as "7" and "07", make Add throw
				// ArgumentException; each call starts a fresh dictionary.
				int key = int.Parse(keyValue.Key);
				PList value = (PList)keyValue.Value;
				
				TutorialData itemData = TutorialData.LoadFromPlist(value);
				m_tutorialDataPack.Add(key, itemData);
			}
		}
	}
}
