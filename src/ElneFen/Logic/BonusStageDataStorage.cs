using System.Collections.Generic;
using ElneFen.Data;

namespace ElneFen.Logic
{
	/// <summary>
	/// Bonus stage data storage.
	/// </summary>
	public class BonusStageDataStorage: LogicDataStorageBase
	{
		/// <summary>
		/// The table name carries no extension; with local data the caller's path is put in front
		/// of it.
		/// </summary>
		private const string m_kPlistFileName = "BonusStageData";
		private Dictionary<int, BonusStageData> m_bonusStageDataDict;

		public BonusStageDataStorage(string path, bool useLocalData = false)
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

		public Dictionary<int, BonusStageData> BonusStageDataDict
		{
			get { return m_bonusStageDataDict; }
		}
		
		public override void Load(PList plist)
		{
			m_bonusStageDataDict = new Dictionary<int, BonusStageData> ();
			
			foreach (var item in plist)
			{
				// Keys must be integer strings; a non-numeric key throws, and a duplicate key
				// throws on Add.
				var key = int.Parse(item.Key);
				m_bonusStageDataDict.Add(key, BonusStageData.LoadFromPlist((PList)item.Value, key));
			}
		}
	}

	/// <summary>
	/// Bonus stage data.
	/// </summary>
	public class BonusStageData
	{
		/// <summary>
		/// Star rate count in bonus stage.
		/// </summary>
		private const int m_kStarRateCount = 3;
		/// <summary>
		/// The bonus stage number.
		/// </summary>
		public int			bonusStageNumber;
		/// <summary>
		/// The start stage.
		/// </summary>
		public int			startStage;
		/// <summary>
		/// The end stage.
		/// </summary>
		public int			endStage;
		/// <summary>
		/// The need star.
		/// </summary>
		public int			needStar;
		/// <summary>
		/// The reward datas.
		/// </summary>
		public Dictionary<int, RewardData> rewardDatas;

		/// <summary>
		/// Load from plist.
		/// </summary>
		/// <returns>The from plist.</returns>
		/// <param name="plist">Plist.</param>
		/// <param name="id">Identifier.</param>
		public static BonusStageData LoadFromPlist(PList plist, int id)
		{
			BonusStageData result = new BonusStageData ();

			result.bonusStageNumber = (int)plist ["bonusStageNumber"];
			result.startStage = (int)plist ["startStage"];
			result.endStage = (int)plist ["endStage"];
			result.needStar = (int)plist ["needStar"];
			result.rewardDatas = new Dictionary<int, RewardData>();
			// Rewards are keyed 1 to 3, one per star rate, read from "rewardType1" through
			// "rewardValue3"; every one of those keys must exist.
			for(int i = 1;i <= m_kStarRateCount; i++)
			{
				// Each cast to int throws if the entry is absent or holds another type.
				result.rewardDatas.Add( i , new RewardData() {RewardType = (int)plist["rewardType" + i], RewardId = (int)plist["rewardID" + i], RewardAmount = (int)plist["rewardValue" + i]});
			}

			return result;
		}
	}
}
