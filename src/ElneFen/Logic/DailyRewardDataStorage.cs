/*
 * Loads daily reward tables where each integer key maps to a list of reward entries, and splits
 * every entry into two weighted lists that share one RewardData. Construction picks the local or
 * bundle source and loads at once, and each Load rebuilds the dictionary.
 */
using System.Collections.Generic;
using ElneFen.Data;
using PelbeLor.Library;

namespace ElneFen.Logic
{
	public class DailyRewardDataStorage: LogicDataStorageBase
	{
		public const string m_kPlistFileName = "DailyRewardClient";
		private Dictionary<int, DailyRewardData> m_dailyRewardData;
		
		public DailyRewardDataStorage(string path, bool useLocalData = false)
		{
			setDataType(useLocalData);

			if(m_useLocalData)
			{
				Load (path + m_kPlistFileName);}
			else
			{
				Load (m_kPlistFileName);
			}
		}
		
		public Dictionary<int, DailyRewardData> DailyRewardDataDict
		{
			get { return m_dailyRewardData; }
		}
		
		public override void Load(PList plist)
		{
			m_dailyRewardData = new Dictionary<int, DailyRewardData> ();
			
			foreach (var item in plist)
			{
				var key = int.Parse(item.Key);
				// Each value is cast to List<object> rather than PList, so the plist must store an
				// array under every key or the cast throws.
				m_dailyRewardData.Add(key, DailyRewardData.LoadFromPlist((List<object>)item.Value));
			}
		}
	}

	public class DailyRewardData
	{
		/// <summary>
		/// List of pair with prob_select and reward data 
		/// </summary>
		public List<Tuple< int, RewardData >> rouletteProbData;
		/// <summary>
		/// List of pair with prob_roulette and reward data
		/// </summary>
		public List<Tuple< int, RewardData >> rewardProbData;

		public static DailyRewardData LoadFromPlist(List<object> targetList)
		{
			DailyRewardData result = new DailyRewardData();
			result.rouletteProbData = new List<Tuple<int, RewardData>>();
			result.rewardProbData	= new List<Tuple<int, RewardData>>();

			foreach(var item in targetList)
			{
				PList dailyRewardData = (PList)item;
				int prob_Select = (int)dailyRewardData["probSelect"];
				int prob_roulette = (int)dailyRewardData["probRoulette"];

				// One RewardData instance goes into both lists, so a change made through one list
				// shows in the other.
				RewardData rewardData = new RewardData () {RewardType = (int)dailyRewardData["rewardType"], RewardId = (int)dailyRewardData["rewardID"], RewardAmount = (int)dailyRewardData["amount"]};

				// rouletteProbData takes the probRoulette weight and rewardProbData takes
				// probSelect. Both lists follow the file's entry order, so index i in each refers
				// to the same entry.
				result.rouletteProbData.Add(new Tuple<int, RewardData>(prob_roulette, rewardData));
				result.rewardProbData.Add(new Tuple<int, RewardData>(prob_Select, rewardData));
			}

			return result;
		}
	}
}
