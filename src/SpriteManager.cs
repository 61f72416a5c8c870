using System.Collections.Generic;
using BPProtocol;
using ElneFen.Logic;
using PelbeLor.Library;
using UnityEngine;

/// <summary>
/// Hands the UI its sprites, textures and character models. The art is loaded from Resources:
/// SetSprites loads the fixed sets once the logic data is there, everything else is loaded on
/// first use and cached by path.
/// </summary>
public class SpriteManager : TMonoSingleton<SpriteManager>
{
	private Dictionary<string, Sprite> m_spriteCache;

	private Dictionary<string, Sprite> m_missionSpriteDict;

	private Dictionary<string, Texture2D> m_npcProfileTextureDict;

	private Sprite[] m_gradeIconSprites;

	private Texture2D m_defaultUserTexture;

	private Texture2D m_defaultNPCProfileTexture;

	private Sprite m_dailyRewardItemGold;

	private Sprite m_dailyRewardItemDiamond;

	private Sprite m_dailyRewardItemApple;

	private Sprite m_gachaPremiumButtonBG;

	private Sprite m_gachaNormalButtonBG;

	private Sprite m_gachaPremiumCoupon;

	private Sprite m_gachaNormalCoupon;

	private Sprite m_noSkillIcon;

	#region Properties
	/// <summary>
	/// Mission and achievement icons by their table "icon" name.
	/// </summary>
	public Dictionary<string, Sprite> MissionSpriteDict
	{
		get { return m_missionSpriteDict; }
	}

	/// <summary>
	/// Grade icons by grade; index 0 is the icon for no grade.
	/// </summary>
	public Sprite[] GradeIconSprites
	{
		get { return m_gradeIconSprites; }
	}

	public Texture2D DefaultUserTexture
	{
		get { return m_defaultUserTexture; }
	}

	public Sprite DailyRewardItemGold
	{
		get { return m_dailyRewardItemGold; }
	}

	public Sprite DailyRewardItemDiamond
	{
		get { return m_dailyRewardItemDiamond; }
	}

	public Sprite DailyRewardItemApple
	{
		get { return m_dailyRewardItemApple; }
	}

	public Sprite GachaPremiumButtonBG
	{
		get { return m_gachaPremiumButtonBG; }
	}

	public Sprite GachaNormalButtonBG
	{
		get { return m_gachaNormalButtonBG; }
	}

	public Sprite GachaPremiumCoupon
	{
		get { return m_gachaPremiumCoupon; }
	}

	public Sprite GachaNormalCoupon
	{
		get { return m_gachaNormalCoupon; }
	}

	public Sprite NoSkillIcon
	{
		get { return m_noSkillIcon; }
	}
	#endregion

	public override void Initialize()
	{
		m_spriteCache = new Dictionary<string, Sprite>();
		m_missionSpriteDict = new Dictionary<string, Sprite>();
		m_npcProfileTextureDict = new Dictionary<string, Texture2D>();
		m_gradeIconSprites = new Sprite[0];
	}

	public override void Destroy()
	{
		m_spriteCache.Clear();
		m_missionSpriteDict.Clear();
		m_npcProfileTextureDict.Clear();
	}

	/// <summary>
	/// Loads the fixed sprite sets. Needs the logic data (mission, achievement and character
	/// tables).
	/// </summary>
	public void SetSprites()
	{
		LogicDataManager logicData = TMonoSingleton<LogicDataManager>.Instance;

		m_missionSpriteDict.Clear();
		foreach (MissionData data in logicData.MissionDataStorage.MissionDataDict.Values)
		{
			addMissionSprite(data.icon);
		}
		foreach (AchievementData data in logicData.AchievementDataStorage.AchievementDataDict.Values)
		{
			addMissionSprite(data.icon);
		}

		// One icon per grade up to one above the highest, which a combine can reach.
		int maxGrade = 0;
		foreach (CharacterData data in logicData.CharacterDataStorage.CharacterDataDict.Values)
		{
			maxGrade = Mathf.Max(maxGrade, data.grade);
		}
		m_gradeIconSprites = new Sprite[maxGrade + 2];
		for (int grade = 0; grade < m_gradeIconSprites.Length; grade++)
		{
			m_gradeIconSprites[grade] = getSprite(string.Format("Sprites/Grade/grade_{0}", grade));
		}

		m_defaultUserTexture = Resources.Load<Texture2D>("Textures/Profile/default_user");
		m_defaultNPCProfileTexture = Resources.Load<Texture2D>("Textures/Profile/default_npc");
		m_dailyRewardItemGold = getSprite("Sprites/DailyReward/gold");
		m_dailyRewardItemDiamond = getSprite("Sprites/DailyReward/diamond");
		m_dailyRewardItemApple = getSprite("Sprites/DailyReward/apple");
		m_gachaPremiumButtonBG = getSprite("Sprites/Gacha/button_premium");
		m_gachaNormalButtonBG = getSprite("Sprites/Gacha/button_normal");
		m_gachaPremiumCoupon = getSprite("Sprites/Gacha/coupon_premium");
		m_gachaNormalCoupon = getSprite("Sprites/Gacha/coupon_normal");
		m_noSkillIcon = getSprite("Sprites/Skill/no_skill");
	}

	#region Characters
	/// <summary>
	/// A new instance of the character's model, or null for an unknown character id.
	/// </summary>
	public GameObject GetCharacterPrefab(int characterID)
	{
		CharacterData data = TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.GetCharacterData(characterID);
		if (data == null)
		{
			return null;
		}

		GameObject prefab = Resources.Load<GameObject>("Prefabs/Character/" + data.image);
		if (prefab == null)
		{
			return null;
		}
		return Object.Instantiate(prefab);
	}

	/// <summary>
	/// The character's picture by the table's "image" name.
	/// </summary>
	public Sprite GetCharacterSprite(string image)
	{
		return getSprite("Sprites/Character/" + image);
	}

	/// <summary>
	/// The character's picture by character id; null for an unknown id.
	/// </summary>
	public Sprite GetCharacterSprite(int characterID)
	{
		CharacterData data = TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.GetCharacterData(characterID);
		if (data == null)
		{
			return null;
		}
		return GetCharacterSprite(data.image);
	}

	public Sprite GetGradeIconSprite(int grade)
	{
		if (grade < 0 || grade >= m_gradeIconSprites.Length)
		{
			return null;
		}
		return m_gradeIconSprites[grade];
	}

	/// <summary>
	/// The skill's icon; an empty icon name (no skill) gives the no-skill icon.
	/// </summary>
	public Sprite GetSkillSprite(string skillIcon)
	{
		if (string.IsNullOrEmpty(skillIcon))
		{
			return m_noSkillIcon;
		}
		return getSprite("Sprites/Skill/" + skillIcon);
	}

	/// <summary>
	/// The frame behind a skill icon, by how the skill is invoked; isLarge gives the large frame
	/// of the popups.
	/// </summary>
	public Sprite GetSkillBGSprite(InvokeType invokeType, bool isLarge = false)
	{
		return getSprite(string.Format("Sprites/Skill/skill_bg_{0}{1}", invokeType.ToString(), isLarge ? "_large" : string.Empty));
	}

	/// <summary>
	/// The target mark of the skill of a character type (CharacterData.type).
	/// </summary>
	public Sprite GetSkillTargetSprite(int characterType)
	{
		return getSprite(string.Format("Sprites/Skill/skill_target_{0}", characterType));
	}
	#endregion

	#region Profiles
	/// <summary>
	/// Forgets the NPC profile textures; the NPCs are made anew.
	/// </summary>
	public void ResetNpcProfileTexture()
	{
		m_npcProfileTextureDict.Clear();
	}

	/// <summary>
	/// The profile picture of an NPC by its name (FriendInfo.CurrentCharacter): the picture of
	/// its character, or the default NPC picture when no NPC has that name.
	/// </summary>
	public Texture2D GetNPCProfileTexture(string npcName)
	{
		Texture2D texture;
		if (m_npcProfileTextureDict.TryGetValue(npcName, out texture))
		{
			return texture;
		}

		texture = m_defaultNPCProfileTexture;
		FriendInfo npc = TMonoSingleton<NPCManager>.Instance.GetNPCList().Find(x => x.CurrentCharacter == npcName);
		if (npc != null && npc.CharacterInfos != null && npc.CharacterInfos.Count > 0)
		{
			CharacterData data = TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.GetCharacterData(npc.CharacterInfos[0].DataID);
			if (data != null)
			{
				texture = Resources.Load<Texture2D>("Textures/Profile/" + data.image);
			}
		}

		m_npcProfileTextureDict.Add(npcName, texture);
		return texture;
	}

	public Texture2D GetDefalutNPCProfileTexture()
	{
		return m_defaultNPCProfileTexture;
	}
	#endregion

	#region Rewards and currencies
	/// <summary>
	/// The picture of a reward; isHorizontal gives the wide variant used beside text.
	/// </summary>
	public Sprite GetRewardSprite(RewardType rewardType, int rewardID = 0, bool isHorizontal = false)
	{
		return getSprite(string.Format("Sprites/Reward/{0}_{1}{2}", rewardType.ToString(), rewardID, isHorizontal ? "_h" : string.Empty));
	}

	/// <summary>
	/// The picture of a reward on the daily roulette and in the mail.
	/// </summary>
	public Sprite GetRouletteRewardSprite(RewardType rewardType, int typeID)
	{
		return getSprite(string.Format("Sprites/Roulette/{0}_{1}", rewardType.ToString(), typeID));
	}

	public Sprite GetCurrency(CurrencyType currencyType)
	{
		return getSprite("Sprites/Currency/" + currencyType.ToString());
	}

	/// <summary>
	/// The currency icon of a price type number from the tables (a CurrencyType).
	/// </summary>
	public Sprite GetPriceTypeSprite(int priceType)
	{
		return GetCurrency((CurrencyType)priceType);
	}

	public Sprite GetItemSprite(IngameItemType itemType)
	{
		return getSprite("Sprites/Item/" + itemType.ToString());
	}

	/// <summary>
	/// The shop's highlight badge; null where the highlight has no picture.
	/// </summary>
	public Sprite GetShopHighlightSprite(ShopHighlight highlight)
	{
		return getSprite("Sprites/Shop/highlight_" + highlight.ToString());
	}

	/// <summary>
	/// The shop's highlight belt; null where the highlight has no picture.
	/// </summary>
	public Sprite GetShopHighlightBeltSprite(ShopHighlight highlight)
	{
		return getSprite("Sprites/Shop/highlight_belt_" + highlight.ToString());
	}
	#endregion

	#region Stages
	/// <summary>
	/// The goal picture of a stage clear condition, by its key.
	/// </summary>
	public Sprite GetClearTileSprite(int clearConditionKey)
	{
		return getSprite(string.Format("Sprites/ClearTile/{0}", clearConditionKey));
	}

	/// <summary>
	/// A stage icon of the map by its name in the stage map table.
	/// </summary>
	public Sprite GetStageIconSprite(string iconName)
	{
		return getSprite("Sprites/StageIcon/" + iconName);
	}
	#endregion

	/// <summary>
	/// The sign-in service's icon: Game Center on iPhone, Google Play elsewhere.
	/// </summary>
	public Sprite GetGameCenterIcon(RuntimePlatform platform)
	{
		if (platform == RuntimePlatform.IPhonePlayer)
		{
			return getSprite("Sprites/Setting/gamecenter");
		}
		return getSprite("Sprites/Setting/googleplay");
	}

	private void addMissionSprite(string icon)
	{
		if (string.IsNullOrEmpty(icon) || m_missionSpriteDict.ContainsKey(icon))
		{
			return;
		}
		m_missionSpriteDict.Add(icon, getSprite("Sprites/Mission/" + icon));
	}

	private Sprite getSprite(string path)
	{
		Sprite sprite;
		if (m_spriteCache.TryGetValue(path, out sprite) == false)
		{
			sprite = Resources.Load<Sprite>(path);
			m_spriteCache.Add(path, sprite);
		}
		return sprite;
	}
}
