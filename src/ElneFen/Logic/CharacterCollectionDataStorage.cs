using System.Collections.Generic;
using ElneFen.Data;

namespace ElneFen.Logic
{
	/// <summary>
	/// Character collection data storage.
	/// </summary>
	public class CharacterCollectionDataStorage: LogicDataStorageBase
	{
		/// <summary>
		/// Table name only; the loader decides where it is found.
		/// </summary>
		private const string m_kPlistFileName = "CharacterCollection";
		private Dictionary<int, CharacterCollectionData> m_characterCollectionDataDict;
		
		public CharacterCollectionDataStorage(string path, bool useLocalData = false)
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

		public Dictionary<int, CharacterCollectionData> CharacterCollectionDataDict
		{
			get { return m_characterCollectionDataDict; }
		}
		
		public override void Load(PList plist)
		{
			m_characterCollectionDataDict = new Dictionary<int, CharacterCollectionData> ();
			
			foreach (var item in plist)
			{
				// Keys must parse as integers, and a repeated key throws.
				var key = int.Parse(item.Key);
				m_characterCollectionDataDict.Add(key, CharacterCollectionData.LoadFromPlist((PList)item.Value, key));
			}
		}
	}

	/// <summary>
	/// Chararcter collection data.
	/// </summary>
	public class CharacterCollectionData
	{
		/// <summary>
		/// The I.
		/// </summary>
		public int ID;
		/// <summary>
		/// The reward data.
		/// </summary>
		public RewardData rewardData;
		/// <summary>
		/// The title.
		/// </summary>
		public string	title;
		/// <summary>
		/// The desc.
		/// </summary>
		public string	desc;
		/// <summary>
		/// The icon.
		/// </summary>
		public string	icon;
		/// <summary>
		/// The character list.
		/// </summary>
		public List<int> characterList;

		/// <summary>
		/// Load from PList
		/// </summary>
		/// <returns>The from plist.</returns>
		/// <param name="plist">Target PList</param>
		/// <param name="id">Character Index</param>
		public static CharacterCollectionData LoadFromPlist(PList plist, int id)
		{
			CharacterCollectionData result = new CharacterCollectionData();
			result.ID = id;
			result.title = (string)plist["title"];
			result.desc = (string)plist["desc"];
			result.icon = (string)plist["icon"];
			// This table uses "amount" for the reward value, not "rewardValue" as in bonus stages.
			result.rewardData = new RewardData() {RewardType = (int)plist["rewardType"], RewardId = (int)plist["rewardID"], RewardAmount = (int)plist["amount"]};
			result.characterList = new List<int>();
			// The "character" entry must be a list of boxed ints; any other element type throws on
			// the cast in the loop.
			foreach(int item in (List<object>)plist["character"])
			{
				result.characterList.Add(item);
			}

			return result;
		}
	}
}
