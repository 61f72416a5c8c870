using UnityEngine;
using System;
using System.Collections.Generic;
using ElneFen.Data;

namespace ElneFen.Logic
{
	/// <summary>
	/// Gacha stock data storage.
	/// </summary>
	public class GachaStockDataStorage: LogicDataStorageBase
	{
		/// <summary>
		/// Table name only; local loads prefix the caller's path.
		/// </summary>
		public const string m_kPlistFileName = "GachaStock";

		// Gacha Stock Data Pack
		private Dictionary<int, GachaStockData> m_gachaStockDataPack;
		
		// Gacha Stock Data Pool (By Type)
		public Dictionary<int, List<GachaStockData>> m_gachaStockPool;
		
		public GachaStockDataStorage(string path, bool useLocalData = false)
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

		public Dictionary<int, GachaStockData> GachaStockDataPack
		{
			get { return m_gachaStockDataPack; }
		}
		
		/// <summary>
		/// Each stock is stored by id and also grouped by gachaType into a pool.
		/// </summary>
		public override void Load(PList plist)
		{
			m_gachaStockDataPack = new Dictionary<int, GachaStockData> ();
			m_gachaStockPool = new Dictionary<int, List<GachaStockData>> ();
			
			foreach (var item in plist)
			{
				var key = int.Parse(item.Key);

				GachaStockData gachaStockData = GachaStockData.LoadFromPlist((PList)item.Value);
				// The id comes from the plist key, since LoadFromPlist does not set it.
				gachaStockData.stockId = key;

				m_gachaStockDataPack.Add(key, gachaStockData);

				if(!m_gachaStockPool.ContainsKey(gachaStockData.gachaType))
				{
					m_gachaStockPool.Add(gachaStockData.gachaType, new List<GachaStockData> ());
				}

				m_gachaStockPool[gachaStockData.gachaType].Add(gachaStockData);
			}
			
			// Each pool is sorted by start date, latest first.
			foreach(List<GachaStockData> list in m_gachaStockPool.Values)
			{
				list.Sort((x, y) => y.startDate.CompareTo(x.startDate));
			}
		}

		/// <summary>
		/// Gets the current gacha data from pool.
		/// </summary>
		/// <returns>The current gacha data from pool.</returns>
		public GachaStockData GetGachaDataFromPool(int gachaType, DateTime referenceTime)
		{
			// An unknown type returns null.
			if (!m_gachaStockPool.ContainsKey(gachaType))
			{
				return null;
			}

			// The first entry in pool order that is active at referenceTime wins.
			foreach(GachaStockData data in m_gachaStockPool[gachaType])
			{
				// If start date is later than current time then continue to loop
				if(data.startDate > referenceTime)
				{
					continue;
				}
				// in case of expired
				if(data.expireDate < referenceTime)
				{
					continue;
				}
				
				// considering for only once case
				if(data.duration == TimeSpan.MaxValue)
				{
					return data;
				}

				// consider duration
				// calc passed real time
				// handle loop logit

				// 주어진 기준 시간 - 시작시간
				TimeSpan passedTime = (referenceTime - data.startDate);
				// This counts whole periods since the start. For example, with start 00:00, period
				// 24h, duration 2h and reference 49:00, the count is 2, the window is 48:00 to
				// 50:00, and the entry is active.
				int passedCount = (int)Math.Truncate(passedTime.TotalSeconds/data.period.TotalSeconds);
				// A period of "0" loads as MaxValue, giving a count of 0, so only the first window
				// is used.
				DateTime periodStartTime = data.startDate.AddSeconds(data.period.TotalSeconds * passedCount);
				DateTime periodEndTime = periodStartTime + data.duration;
				
				// 이벤트 기간보다 이른 경우
				if(periodStartTime > referenceTime)
				{
					continue;
				}
				// 이벤트 기간보다 늦은 경우
				if(periodEndTime < referenceTime)
				{
					continue;
				}
				return data;
			}

			return null;
		}
	}

	/// <summary>
	/// Gacha stock data.
	/// </summary>
	public class GachaStockData
	{
		/// <summary>
		/// The id.
		/// </summary>
		public int stockId;
		/// <summary>
		/// The type of the gacha.
		/// </summary>
		public int gachaType;
		/// <summary>
		/// The gacha I.
		/// </summary>
		public int  gachaID;
		/// <summary>
		/// The description.
		/// </summary>
		public string description;
		/// <summary>
		/// The type of the price.
		/// </summary>
		public int priceType;
		/// <summary>
		/// The price value.
		/// </summary>
		public int priceValue;
		/// <summary>
		/// The price discount percent.
		/// </summary>
		public int priceDiscountPercent;
		/// <summary>
		/// The price discount value.
		/// </summary>
		public int priceDiscountValue;
		/// <summary>
		/// The coupon I.
		/// </summary>
		public int  couponID;
		/// <summary>
		/// The start date.
		/// </summary>
		public DateTime startDate;
		/// <summary>
		/// The expire date.
		/// </summary>
		public DateTime expireDate;
		/// <summary>
		/// The period.
		/// </summary>
		public TimeSpan period;
		/// <summary>
		/// The duration.
		/// </summary>
		public TimeSpan duration;

		public static GachaStockData LoadFromPlist(PList plist)
		{
			return new GachaStockData()
			{
				gachaID = (int)plist["gachaID"],
				gachaType = (int)plist["gachaType"],
				description = (string)plist["description"],
				priceType = (int)plist["priceType"],
				priceValue = (int)plist["priceValue"],
				priceDiscountPercent = (int)plist["priceDiscountPercent"],
				priceDiscountValue = (int)plist["priceDiscountValue"],
				couponID = (int)plist["couponID"],
				startDate = ((string)plist["startDate"]) == "0" ? DateTime.MinValue : TimeUtility.GetDateTimeByTimeString((string)plist["startDate"]),
				expireDate = ((string)plist["expireDate"]) == "0" ? DateTime.MaxValue : TimeUtility.GetDateTimeByTimeString((string)plist["expireDate"]),
				period = ((string)plist["period"]) == "0" ? TimeSpan.MaxValue : TimeUtility.GetTimeSpanByTimeString((string)plist["period"]),
				duration = ((string)plist["duration"]) == "0" ? TimeSpan.MaxValue : TimeUtility.GetTimeSpanByTimeString((string)plist["duration"])
			};
		}
	}
}
