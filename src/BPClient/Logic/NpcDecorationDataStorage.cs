using System.Collections.Generic;
using ElneFen.Data;
using ElneFen.Logic;

namespace BPClient.Logic
{
	/// <summary>
	/// Decorations of each NPC's home, keyed by the NPC's character type, read from the
	/// NpcDecorationData plist.
	/// </summary>
	public class NpcDecorationDataStorage : LogicDataStorageBase
	{
		// Plist 파일 Object
		public const string m_kPlistFileName = "NpcDecorationData";

		Dictionary<int, NpcDecorationData> m_npcDecorationDataPack;

		/// <summary>
		/// 생성자
		/// </summary>
		public NpcDecorationDataStorage(string path, bool useLocalData = false)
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

		public Dictionary<int, NpcDecorationData> NpcDecorationDataPack
		{
			get { return m_npcDecorationDataPack; }
		}

		/// <summary>
		/// PList로부터 데이터를 읽어들임
		/// </summary>
		/// <param name="plist"></param>
		public override void Load(PList plist)
		{
			m_npcDecorationDataPack = new Dictionary<int, NpcDecorationData>();

			foreach (KeyValuePair<string, object> keyValue in plist)
			{
				int key = int.Parse(keyValue.Key);
				m_npcDecorationDataPack.Add(key, NpcDecorationData.LoadFromPlist((PList)keyValue.Value));
			}
		}
	}

	/// <summary>
	/// PList로 정의된 NpcDecorationData의 Format
	/// DecoIDList and IndexList are parallel: entry i of each gives one decoration and the room
	/// slot it is placed in.
	/// </summary>
	public class NpcDecorationData
	{
		public List<int> DecoIDList { get; set; }
		public List<int> IndexList { get; set; }

		/// <summary>
		/// PList로부터 데이터 읽어들임
		/// </summary>
		/// <param name="plist"></param>
		public static NpcDecorationData LoadFromPlist(PList plist)
		{
			NpcDecorationData npcDecorationData = new NpcDecorationData();
			npcDecorationData.DecoIDList = new List<int>();
			npcDecorationData.IndexList = new List<int>();

			foreach (object obj in (List<object>)plist["DecoIDList"])
			{
				npcDecorationData.DecoIDList.Add((int)obj);
			}
			foreach (object obj in (List<object>)plist["IndexList"])
			{
				npcDecorationData.IndexList.Add((int)obj);
			}

			return npcDecorationData;
		}
	}
}
