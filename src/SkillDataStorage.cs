/*
 * Loads the Skill table into a dictionary from skill id to SkillData and turns SkillData into
 * Skill objects on request. Load(PList) parses each row with SkillData.LoadFromPlist, which reads
 * the enum fields from their names as strings. GetSkill looks up an id and builds the Skill
 * subclass matching skillType, while GetSkillData maps a CharacterData to its skill's data through
 * the private id lookup.
 */
using System.Collections.Generic;

public class SkillDataStorage : ElneFen.Logic.LogicDataStorageBase
{
    private const string m_kPlistFileName = "Skill";
    private Dictionary<int, SkillData> m_skillDataDict;

    public SkillDataStorage(string path, bool useLocalData = false)
    {
        setDataType(useLocalData);

        if (m_useLocalData)
        {
            Load(path + m_kPlistFileName);
        }
        else
        {
            Load(m_kPlistFileName);
        }
    }

    public Dictionary<int, SkillData> SkillDataDict
    {
        get { return m_skillDataDict; }
    }

    public override void Load(ElneFen.Data.PList plist)
    {
        m_skillDataDict = new Dictionary<int, SkillData>();

        foreach (var pair in plist)
        {
            int key = int.Parse(pair.Key);

            // The parsed key is also passed in as the SkillData ID, so ID always equals its
            // dictionary key.
            m_skillDataDict.Add(key, SkillData.LoadFromPlist((ElneFen.Data.PList)pair.Value, key));
        }
    }

    public SkillData GetSkillData(ElneFen.Logic.CharacterData characterData)
    {
        // A null character gives null rather than throwing; an unknown skill id also gives null
        // from the private overload.
        if (characterData == null)
            return null;

        return GetSkillData(characterData.skill);
    }
    
    private SkillData GetSkillData(int id)
    {
        SkillData skillData = null;
        if (m_skillDataDict.TryGetValue(id, out skillData) == false)
            return null;
        return skillData;
    }
    
    public Skill GetSkill(int id)
    {
        SkillData skillData = null;
        if (m_skillDataDict.TryGetValue(id, out skillData) == false)
            return null;

        Skill skill = null;

        // Six skill types map to six Skill subclasses; any other skillType leaves skill null, so
        // callers get null both for an unknown id and for an unhandled type.
        if (skillData.skillType == SkillType.generateNormal)
        {
            skill = new MakeTile(skillData);
        }
        else if (skillData.skillType == SkillType.removeNormal)
        {
            skill = new RemoveTile(skillData);
        }
        else if (skillData.skillType == SkillType.generateWrapper)
        {
            skill = new MakeWrapper(skillData);
        }
        else if (skillData.skillType == SkillType.removeWrapper)
        {
            skill = new RemoveWrapper(skillData);
        }
        else if (skillData.skillType == SkillType.addmove)
        {
            skill = new AddMove(skillData);
        }
        else if (skillData.skillType == SkillType.removeRandom)
        {
            skill = new RemoveRandomTile(skillData);
        }
        
        return skill;
    }
}

public class SkillData
{
    public int ID;
    // 스킬 설명
    public string description;
    // 스킬 발동 타입
    public SkillType skillType;
    // 제거 타입
    // 타일 종류
    public TileKind targetTile;
    // 타일 색상
    public TileColorInfo targetColor;
    // 제거 할 갯수
    public int targetNum;

    // 발동 타입
    public InvokeType invokeType;
    // 발동 스킬 파라미터
    // 스킬에 필요한 수치
    public int skillParam;
    // 스킬 파라미터 - 게이지 관련 스킬
    public string skillParamString;

    // 생성 타입
    // 타일 종류
    public TileKind tileKind;
    // 타일 색상
    public TileColorInfo tileColor;
    // 생성 갯수
    public int tileNum;

    // 스킬 아이콘
    public string skillIcon;

    /// <summary>
    /// Enum fields are stored as names and parsed with Enum.Parse, which here is case-sensitive and
    /// throws on an unknown name; it also accepts a numeric string such as "3", which then casts
    /// even if no member has that value. The int cast before each enum cast leaves the value
    /// unchanged.
    /// </summary>
    public static SkillData LoadFromPlist(ElneFen.Data.PList plist, int id)
    {
        return new SkillData
        {
            ID = id,
            description = (string)plist["description"],
            skillType = (SkillType)(int)System.Enum.Parse(typeof(SkillType), (string)plist["skillType"]),
            targetTile = (TileKind)(int)System.Enum.Parse(typeof(TileKind), (string)plist["targetTile"]),
            targetColor = (TileColorInfo)(int)System.Enum.Parse(typeof(TileColorInfo), (string)plist["targetColor"]),
            targetNum = (int)plist["targetNum"],
            invokeType = (InvokeType)(int)System.Enum.Parse(typeof(InvokeType), (string)plist["invokeType"]),
            skillParam = (int)plist["skillParam"],
            skillParamString = (string)plist["skillParamString"],
            tileKind = (TileKind)(int)System.Enum.Parse(typeof(TileKind), (string)plist["tileKind"]),
            tileColor = (TileColorInfo)(int)System.Enum.Parse(typeof(TileColorInfo), (string)plist["tileColor"]),
            tileNum = (int)plist["tileNum"],
            skillIcon = (string)plist["skillIcon"]
        };
    }
}
