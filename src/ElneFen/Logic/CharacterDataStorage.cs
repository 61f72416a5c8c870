using System.Collections.Generic;
using ElneFen.Data;
using PelbeLor.Library;

namespace ElneFen.Logic
{
	/// <summary>
	/// Character data storage.
	/// </summary>
	public class CharacterDataStorage: LogicDataStorageBase
	{
		/// <summary>
		/// Table name only; local loads prefix the caller's path.
		/// </summary>
		private const string m_kPlistFileName = "Character";
		private Dictionary<int, CharacterData> m_characterDataDict;

		public CharacterDataStorage(string path, bool useLocalData = false)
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

		public Dictionary<int, CharacterData> CharacterDataDict
		{
			get { return m_characterDataDict; }
		}
		
		public override void Load(PList plist)
		{
			m_characterDataDict = new Dictionary<int, CharacterData> ();
			
			foreach (var item in plist)
			{
				// Keys must parse as integers; a duplicate key throws.
				var key = int.Parse(item.Key);
				m_characterDataDict.Add(key, CharacterData.LoadFromPlist((PList)item.Value, key));
			}
		}

		/// <summary>
		/// Gets the bonus.
		/// </summary>
		/// <returns>The bonus.</returns>
		/// <param name="ID">I.</param>
		public int GetBonus(int ID)
		{
			CharacterData data = null;
			// A missing ID gives a bonus of 0 rather than an error.
			if(!m_characterDataDict.TryGetValue(ID, out data))
			{
				return 0;
			}

			return data.bonus;
		}

		/// <summary>
		/// Gets the data of the character.
		/// </summary>
		/// <returns>The character data.</returns>
		/// <param name="ID">Character I.</param>
		public CharacterData GetCharacterData(int ID)
		{
			CharacterData result = null;

			// A missing ID is logged and null is returned, so callers must check for null.
			if(!m_characterDataDict.TryGetValue(ID, out result))
			{
				LogUtility.PrintLogError("Not Founded Chracter ID");
			}

			return result;
		}
	}
	
	/// <summary>
	/// Character data.
	/// </summary>
	public class CharacterData
	{
		/// <summary>
		/// Named values of grade; legend is the top grade, which cannot be combined further.
		/// </summary>
		public enum Grade
		{
			legend = 5,
		}

		public CharacterData()
		{
		}
		
		/// <summary>
		/// The I.
		/// </summary>
		public int ID;
		/// <summary>
		/// The name.
		/// </summary>
		public string name;
		/// <summary>
		/// The image.
		/// </summary>
		public string image;
		/// <summary>
		/// The bonus.
		/// </summary>
		public int		bonus;
		/// <summary>
		/// The type.
		/// </summary>
		public int		type;
		/// <summary>
		/// The grade.
		/// </summary>
		public int		grade;
		/// <summary>
		/// The skill
		/// </summary>
		public int		skill;

		public static CharacterData LoadFromPlist(PList plist, int id)
		{
			return new CharacterData()
			{
				ID		= id,
				name	= (string)plist["name"],
				image	= (string)plist["image"],
				bonus	= (int)plist["bonus"],
				grade	= (int)plist["grade"],
				skill	= (int)plist["skill"],
				type	= (int)plist["type"]
			};
		}

		/// <summary>
		/// The description string is a format string whose placeholders take either the skill
		/// parameter text and target count, or the tile count and target count.
		/// </summary>
		public static string GetCharacterDescription(SkillData sData)
		{
			try
			{
				// A non-empty parameter string picks the first form.
				if (!string.IsNullOrEmpty(sData.skillParamString))
				{

				return string.Format(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(sData.description), TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(sData.skillParamString), sData.targetNum);
				}
				else
				{
					return string.Format(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(sData.description), sData.tileNum, sData.targetNum);
				}
			}
			catch(System.Exception e)
			{
				PelbeLor.Library.LogUtility.PrintLogError("Character Skill description have to be changed" + e.ToString());
				return TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(sData.description);
			}
		}
	}
}
