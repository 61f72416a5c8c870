/*
 * Loads decoration definitions from a plist into a dictionary keyed by integer id. Each entry is
 * built by DecorationData.LoadFromPlist with that id stored as DecoID. The constructor's
 * useLocalData flag decides both the name passed (path prefix or bare name) and, through the base
 * class, which loader reads it.
 */
using UnityEngine;
using System.Collections.Generic;
using ElneFen.Data;

namespace ElneFen.Logic
{
	/// <summary>
	/// decoration data 저장.
	/// </summary>
	public class DecorationDataStorage: LogicDataStorageBase
	{
		private const string m_kPlistFileName = "DecorationData";

		private Dictionary<int, DecorationData> m_DecorationDataDict;

		public DecorationDataStorage(string path, bool useLocalData = false)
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

		public Dictionary<int, DecorationData> DecorationDataDict
		{
			get { return m_DecorationDataDict; }
		}
		
		public override void Load(PList plist)
		{
			m_DecorationDataDict = new Dictionary<int, DecorationData> ();
			
			foreach (var item in plist)
			{
				// int.Parse throws on a non-numeric key and Add throws on a repeated one, so a bad
				// table aborts the load with the dictionary only partly filled.
				var key = int.Parse(item.Key);
				m_DecorationDataDict.Add(key, DecorationData.LoadFromPlist((PList)item.Value, key));
			}
		}
	}

	/// <summary>
	/// decoration data.
	/// </summary>
	public class DecorationData
	{
		/// <summary>
		/// DecoID comes from the dictionary key passed in, not from a field inside the entry.
		/// </summary>
		public int DecoID;
		public int Type;
		public string NameID;
		public int Width;
		public int Height;
		public int CharacterType;
		public int UnlockStar;
		public int CurrencyTypeOriginal;
		public int CurrencyValueOriginal;
		public int CurrencyTypeUnlock;
		public int CurrencyValueUnlock;
		public string DescriptionID;
		public string SpriteID;
		
		public static DecorationData LoadFromPlist(PList plist, int id)
		{
			// Each value is unboxed by a direct cast, so the stored type must match exactly; an
			// int field holding a string makes the cast throw and aborts the load.
			return new DecorationData()
			{
				DecoID = id,
				Type = (int)plist["Type"],
				NameID = (string)plist["NameID"],
				Width = (int)plist["Width"],
				Height = (int)plist["Height"],
				CharacterType = (int)plist["CharacterType"],
				UnlockStar = (int)plist["UnlockStar"],
				CurrencyTypeOriginal = (int)plist["CurrencyTypeOriginal"],
				CurrencyValueOriginal = (int)plist["CurrencyValueOriginal"],
				CurrencyTypeUnlock = (int)plist["CurrencyTypeUnlock"],
				CurrencyValueUnlock = (int)plist["CurrencyValueUnlock"],
				DescriptionID = (string)plist["DescriptionID"],
				SpriteID = (string)plist["SpriteID"]
			};
		}
	}
}
