/*
 * Converts one tutorial entry from a plist into a TutorialData. Integer entries are unboxed and
 * cast to the Tutorial enums, SkipEnable comes from an integer flag, and DisableTouchTime is read
 * as a float. The three name and ID strings pass through stringCheck, so empty text becomes null.
 */
using UnityEngine;
using ElneFen.Data;

namespace BPClient.Logic
{
	/// <summary>
	/// PList로 정의된 TutorialData의 Format
	/// </summary>
	public class TutorialData
	{
		public int StageNum;
		public Tutorial.CheckType CheckType;
		public Tutorial.ObjectType ObjectType;
		public string OverObjectName;
		
		public int NextTutorialID;
		public Tutorial.EndType EndType;
		public string AnimationPrefabName;
		
		public int BlockArrowPosition;
		
		public Tutorial.ArrowDirection ArrowDirection;
		public int TextPanelPos;
		public Tutorial.CharacterSpriteType CharacterSpriteType;
		public int ArrowSpriteID;
		public bool SkipEnable;
		public Tutorial.RepeatType RepeatType;
		public float DisableTouchTime;
		public string DescriptionID;
		
		/// <summary>
		/// PList로부터 데이터 읽어들임
		/// </summary>
		/// <param name="plist"></param>
		public static TutorialData LoadFromPlist(PList plist)
		{
			TutorialData data = new TutorialData();
			
			// These are unboxing casts, so each entry must be boxed as int, and as float for
			// DisableTouchTime; the enum casts accept any integer without checking that it is
			// defined.
			data.StageNum = (int)plist["StageNum"];
			data.CheckType = (Tutorial.CheckType)((int)plist["CheckType"]);
			data.ObjectType = (Tutorial.ObjectType)((int)plist["ObjectType"]);
			data.OverObjectName = stringCheck((string)plist["OverObjectName"]);
			
			data.BlockArrowPosition = (int)plist["BlockArrowPosition"];
			
			data.NextTutorialID = (int)plist["NextTutorialID"];
			data.EndType = (Tutorial.EndType)((int)plist["EndType"]);
			data.AnimationPrefabName = stringCheck((string)plist["AnimationPrefabName"]);
			
			data.ArrowDirection = (Tutorial.ArrowDirection)((int)plist["ArrowDirection"]);
			data.ArrowSpriteID = (int)plist["ArrowSpriteID"];
			data.TextPanelPos = (int)plist["TextPanelPos"];
			data.CharacterSpriteType = (Tutorial.CharacterSpriteType)((int)plist["CharacterSpriteType"]);
			
			data.RepeatType = (Tutorial.RepeatType)((int)plist["RepeatType"]);
			// Only exactly 1 enables skipping; 0, 2 or -1 all give false.
			data.SkipEnable = (int)plist["SkipEnable"] == 1;
			data.DisableTouchTime = (float)plist["DisableTouchTime"];
			
			data.DescriptionID = stringCheck((string)plist["DescriptionID"]);
			
			return data;
		}
		
		/// <summary>
		/// Turns an empty string into null, so callers can test the optional names with a single
		/// null check.
		/// </summary>
		private static string stringCheck(string str)
		{
			if(str == null || str.Equals(string.Empty))
				return null;
			else
				return str;
		}
	}
}
