/*
 * Loads a single record of starting amounts (gold, cash, life, gacha stock, and item and deco
 * counts) from one plist rather than a keyed table. The constructor chooses the source and loads
 * at once, and the DefaultGiveData property returns the last loaded record.
 */
using System.Collections.Generic;
using ElneFen.Data;

namespace ElneFen.Logic
{
	public class DefaultGiveDataStorage: LogicDataStorageBase
	{
		private static readonly string m_kPlistFileName = "DefaultGive";
		private DefaultGiveData m_defaultGiveData;
		
		public DefaultGiveDataStorage(string path, bool useLocalData = false)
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

		public DefaultGiveData DefaultGiveData
		{
			get { return m_defaultGiveData; }
		}
		
		public override void Load(PList plist)
		{
			// Each Load replaces the held record as a whole instead of merging into it.
			m_defaultGiveData = DefaultGiveData.LoadFromPlist(plist);
		}
	}

	public class DefaultGiveData
	{
		public DefaultGiveData()
		{
		}

		public int gold { get; set; }
		public int cash { get; set; }
		public int life { get; set; }
		public int characterGachaStock { get; set; }
		public Dictionary<int, int> item { get; set; }
		public Dictionary<int, int> deco { get; set; }

		public static DefaultGiveData LoadFromPlist(PList plist)
		{
			DefaultGiveData result = new DefaultGiveData();
			result.gold = (int)plist["gold"];
			result.cash = (int)plist["cash"];
			result.life = (int)plist["life"];
			result.characterGachaStock = (int)plist["characterGachaStock"];

			result.item = new Dictionary<int, int> ();
			result.deco = new Dictionary<int, int> ();

			// item and deco are nested tables whose string keys are parsed as integer ids and
			// whose values are cast to int counts; an entry "3" holding 5 becomes item[3] = 5.
			foreach(var item in (PList)plist["item"])
			{
				result.item.Add(int.Parse(item.Key), (int)item.Value);
			}

			foreach(var item in (PList)plist["deco"])
			{
				result.deco.Add(int.Parse(item.Key), (int)item.Value);
			}


			return result;
		}
	}
}
