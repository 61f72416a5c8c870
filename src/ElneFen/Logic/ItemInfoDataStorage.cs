/*
 * Loads item info entries keyed by integer id, each with a description id string and the stage
 * number that unlocks it. Source selection and loading happen in the constructor as in the other
 * storages.
 */
using System.Collections.Generic;
using ElneFen.Data;

namespace ElneFen.Logic
{
	public class ItemInfoDataStorage: LogicDataStorageBase
	{
		public const string m_kPlistFileName = "ItemInfoData";
		private Dictionary<int, ItemInfoData> m_ItemInfoDataPack;
		
		public ItemInfoDataStorage(string path, bool useLocalData = false)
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
		
		public Dictionary<int, ItemInfoData> ItemInfoDataPack
		{
			get { return m_ItemInfoDataPack; }
		}
		
		public override void Load(PList plist)
		{
			m_ItemInfoDataPack = new Dictionary<int, ItemInfoData> ();
			
			foreach (var item in plist)
			{
				var key = int.Parse(item.Key);

				// ItemInfoData does not store its key, so callers must keep the dictionary key to
				// know which item an entry describes.
				ItemInfoData itemInfoData = ItemInfoData.LoadFromPlist((PList)item.Value);
				
				m_ItemInfoDataPack.Add(key, itemInfoData);
			}		
		}
	}
	
	public class ItemInfoData
	{
		public string DescriptionID;
		public int UnlockStageNum;
		
		public static ItemInfoData LoadFromPlist(PList plist)
		{
			return new ItemInfoData()
			{
				DescriptionID = (string)plist["DescriptionID"],
				UnlockStageNum = (int)plist["UnlockStageNum"]
			};
		}
	}
}
