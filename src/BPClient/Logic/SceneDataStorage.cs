using System.Collections.Generic;
using ElneFen.Data;
using ElneFen.Logic;

namespace BPClient.Logic
{
	/// <summary>
	/// Scene data keyed by SceneType, read from the SceneData plist. The plist keys are the
	/// SceneType numbers.
	/// </summary>
	public class SceneDataStorage : LogicDataStorageBase
	{
		// Plist 파일 Object
		public const string m_kPlistFileName = "SceneData";

		Dictionary<SceneType, SceneData> m_sceneDataDict;

		/// <summary>
		/// 생성자
		/// </summary>
		public SceneDataStorage(string path, bool useLocalData = false)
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

		public Dictionary<SceneType, SceneData> SceneDataDict
		{
			get { return m_sceneDataDict; }
		}

		/// <summary>
		/// PList로부터 데이터를 읽어들임
		/// </summary>
		/// <param name="plist"></param>
		public override void Load(PList plist)
		{
			m_sceneDataDict = new Dictionary<SceneType, SceneData>();

			foreach (KeyValuePair<string, object> keyValue in plist)
			{
				SceneType key = (SceneType)int.Parse(keyValue.Key);
				m_sceneDataDict.Add(key, SceneData.LoadFromPlist((PList)keyValue.Value));
			}
		}
	}
}
