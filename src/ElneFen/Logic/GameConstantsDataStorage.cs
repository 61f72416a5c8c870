/*
 * Holds a single GameConstantsData record filled from the GameConstants plist. As in the other
 * storages, useLocalData picks the loader and the file name form, and every Load replaces the
 * record.
 */
using UnityEngine;
using ElneFen.Data;

namespace ElneFen.Logic
{
	public class GameConstantsDataStorage: LogicDataStorageBase
	{
		private static readonly string m_kPlistFileName = "GameConstants";
		private GameConstantsData m_gameConstantsData;
		
		public GameConstantsDataStorage(string path, bool useLocalData = false)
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

		public GameConstantsData GameConstantsData
		{
			get { return m_gameConstantsData; }
		}
		
		public override void Load(PList plist)
		{
			// Unlike the other storages, the record is built by the generic DataUtility helper
			// rather than by field-by-field casts. For that reason no plist key names appear in
			// this file.
			m_gameConstantsData = DataUtility<GameConstantsData>.LoadFromPlist(plist);
		}
	}

	public class GameConstantsData
	{
		public GameConstantsData()
		{
		}
		
		public int MaxLife {get; set;}
		public int LifeRefreshMinute {get; set;}
		public int LifeRefreshAmount {get; set;}
		public int LastStage { get; set; }
		public int DailyRefreshTime{ get; set;}
		public int DailyRewardRefreshPrice{ get; set;}
		public int DailyRewardRefreshPriceType{ get; set;}
		public int StageContinuePrice{ get; set;}
		public int StageContinuePriceType{ get; set;}
		public int TileBoardInitializeRetryProbMax{ get; set;}
		public int TileBoardInitializeRetryProbPerPlay{ get; set;}

		// Share Data
		public int ShareDailyLimit{ get ; set; }
		public int ShareRewardGold{ get ; set; }
	}
}
