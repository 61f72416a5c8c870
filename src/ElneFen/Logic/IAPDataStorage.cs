/*
 * Loads in-app purchase definitions keyed by integer id. Each holds store product identifiers, a
 * base price, a set of per-region price strings and the reward granted. The constructor picks the
 * local or bundle source and loads at once, and the dictionary is replaced on each Load.
 */
using UnityEngine;
using System.Collections.Generic;
using ElneFen.Data;

namespace ElneFen.Logic
{
	public class IAPDataStorage: LogicDataStorageBase
	{
		public const string m_kPlistFileName = "IAP";
		private Dictionary<int, IAPData> m_iapDataDict;
		
		public IAPDataStorage(string path, bool useLocalData = false)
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
		
		public Dictionary<int, IAPData> IAPDataDict
		{
			get { return m_iapDataDict; }
		}
		
		public override void Load(PList plist)
		{
			m_iapDataDict = new Dictionary<int, IAPData> ();
			
			foreach (var item in plist)
			{
				var key = int.Parse(item.Key);
				// No id is passed in and IAPData keeps no copy of its key, so an entry's id is
				// known only from the dictionary it sits in.
				m_iapDataDict.Add(key, IAPData.LoadFromPlist((PList)item.Value));
			}
		}
	}

	public class IAPData
	{
		public IAPData()
		{
		
		}

		public string google {get; set;}
		public string apple {get; set;}
		/// <summary>
		/// base_price is read as an int, while every regional price is kept as a string exactly as
		/// the table gives it, with no numeric conversion.
		/// </summary>
		public int base_price {get; set;} // 기본 기준 가격
		public string price_kr {get; set;}// 대한민국
		public string price_en {get; set;}// 미국, 영국, 캐나다
		public string price_jp {get; set;}// 일본
		public string price_cn {get; set;}// 중화인민공화국
		public string price_tw {get; set;}// 중화민국
		public string price_de {get; set;}// 독일
		public string price_br {get; set;}// 브라질
		public string price_fr {get; set;}// 프랑스
		public string price_es {get; set;}// 스페인
		public string price_ru {get; set; }// 러시아
		/// <summary>
		/// reward is built from the rewardType, rewardID and amount keys of the same entry, the
		/// same layout the daily reward and collection tables use.
		/// </summary>
		public RewardData reward {get; set;}

		public static IAPData LoadFromPlist(PList plist)
		{
			return new IAPData ()
			{
				google = (string)plist["google"],
				apple = (string)plist["apple"],
				base_price = (int)plist["base_price"],
				price_kr = (string)plist["price_kr"],
				price_en = (string)plist["price_en"],
				price_jp = (string)plist["price_jp"],
				price_cn = (string)plist["price_cn"],
				price_tw = (string)plist["price_tw"],
				price_de = (string)plist["price_de"],
				price_br = (string)plist["price_br"],
				price_fr = (string)plist["price_fr"],
				price_es = (string)plist["price_es"],
				price_ru = (string)plist["price_ru"],
				reward = new RewardData(){RewardType = (int)plist["rewardType"], RewardId = (int)plist["rewardID"], RewardAmount = (int)plist["amount"]}
			};
		}
	}
}
