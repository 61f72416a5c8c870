using System;
using System.Collections.Generic;
using ElneFen.Data;

namespace ElneFen.Logic
{
	/// <summary>
	/// EventPopup data storage.
	/// </summary>
	[Serializable]
	public class EventPopupDataStorage: LogicDataStorageBase
	{
		/// <summary>
		/// Table name only; local loads prefix the caller's path.
		/// </summary>
		private const string m_kPlistFileName = "EventPopupData";
		private Dictionary<int, EventPopupData> m_eventPopupDataDict;

		public EventPopupDataStorage(string path, bool useLocalData = false)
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

		public Dictionary<int, EventPopupData> EventPopupData
		{
			get { return m_eventPopupDataDict; }
		}

		public override void Load(PList plist)
		{
			m_eventPopupDataDict = new Dictionary<int, EventPopupData> ();
			
			foreach (var item in plist)
			{
				// Keys must parse as integers; a duplicate key throws.
				var key = int.Parse(item.Key);
				EventPopupData data = ElneFen.Logic.EventPopupData.LoadFromPlist((PList)item.Value);
				m_eventPopupDataDict.Add(key, data);
			}
		}
	}

	/// <summary>
	/// EventPopup data.
	/// </summary>
	[Serializable]
	public class EventPopupData
	{
		public EventPopupData()
		{
		}

		/// <summary>
		/// Popup type.
		/// </summary>
		/// <value>The type.</value>
		public int type {get; set;} // 타입 (1 : 광고용 이미지, 2: 이벤트 설명 이미지))

		/// <summary>
		/// Resource name of image.
		/// </summary>
		/// <value>The resource.</value>
		public string resource {get; set;}// 리소스 명(1 : H01… 식으로, kr쪽에 있는 이미지 넣을 것, 2 : event_ 로 시작하는 이름으로)

		/// <summary>
		/// Priority to select which popup show.
		/// </summary>
		/// <value>The priority.</value>
		public int priority {get; set;} // 출력 우선 순위

		/// <summary>
		/// Futher action.
		/// </summary>
		/// <value>The shortcut.</value>
		public int shortcut {get; set;} // 팝업에서 이동해야 할 지역 번호

		/// <summary>
		/// Start time of event
		/// </summary>
		/// <value>The start_time.</value>
		public DateTime start_time {get; set;}

		/// <summary>
		/// End time of event
		/// </summary>
		/// <value>The end_time.</value>
		public DateTime end_time {get; set;}

		/// <summary>
		/// Times are parsed with Convert.ToDateTime under the current culture, so the same string
		/// can read differently on devices set to different locales; an unparseable string throws.
		/// </summary>
		public static EventPopupData LoadFromPlist (PList plist)
		{
			return new EventPopupData()
			{
				type = (int)plist["type"],
				resource = (string)plist["resource"],
				priority = (int)plist["priority"],
				shortcut = (int)plist["shortcut"],
				start_time = Convert.ToDateTime((string)plist["start_time"]),
				end_time = Convert.ToDateTime((string)plist["end_time"])
			};
		}
	}
}
