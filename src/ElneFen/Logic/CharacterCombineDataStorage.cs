/*
 * Loads the character combine table from a plist and keeps one CharacterCombineData per integer
 * key. With local data the path is prefixed to the file name and the base Load reads it through
 * TextResourcesLoader. Otherwise only the bare name is passed, and TextAssetBundleLoader reads it.
 * Each entry's dictionary key also becomes its combineID.
 */
using System.Collections.Generic;
using ElneFen.Data;

namespace ElneFen.Logic
{
	/// <summary>
	/// Character combine data storage.
	/// </summary>
	public class CharacterCombineDataStorage: LogicDataStorageBase
	{
		private const string m_kPlistFileName = "CharacterCombine";
		private Dictionary<int, CharacterCombineData> m_characterCombineDataDict;
		
		public CharacterCombineDataStorage(string path, bool useLocalData = false)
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

		public Dictionary<int, CharacterCombineData> CharacterCombineDataDict
		{
			get { return m_characterCombineDataDict; }
		}
		
		public override void Load(PList plist)
		{
			m_characterCombineDataDict = new Dictionary<int, CharacterCombineData> ();
			
			foreach (var item in plist)
			{
				// Keys must be integer strings, since int.Parse throws on anything else; a
				// repeated key makes Add throw.
				var key = int.Parse(item.Key);
				CharacterCombineData data = CharacterCombineData.LoadFromPlist((PList)item.Value, key);
				// LoadFromPlist ignores its id argument, so combineID is set here after the call;
				// without this line every entry would keep combineID 0.
				data.combineID = key;
				m_characterCombineDataDict.Add(key, data);
			}
		}
	}
	
	public class CharacterCombineData
	{		
		/// <summary>
		/// The combine I.
		/// </summary>
		public int combineID;
		/// <summary>
		/// The material grade.
		/// </summary>
		public int materialGrade;
		/// <summary>
		/// The material count.
		/// </summary>
		public int materialCount;
		/// <summary>
		/// The type of the gacha.
		/// </summary>
		public int gachaType;

		public static CharacterCombineData LoadFromPlist(PList plist, int id)
		{
			CharacterCombineData data = new CharacterCombineData ();
			data.materialGrade = (int)plist["materialGrade"];
			data.materialCount = (int)plist["materialCount"];
			data.gachaType = (int)plist["gachaType"];

			return data;
		}
	}
}
