/*
 * Holds a character's id and its skill. SetSkill fetches the skill lazily from the character and
 * skill tables and resets it on later calls. MatchProgress forwards match results to the skill and
 * does nothing while no skill exists.
 */
using ElneFen.Logic;
using PelbeLor.Library;
using System.Collections.Generic;

public class Character
{
	public int m_id = 0;
	public string m_uid;

	private Skill m_skill;

	public Skill Skill { get { return m_skill; } }

	public Skill SetSkill()
	{
		if(m_skill != null)
		{
			m_skill.Reset();
		}
		else
		{
			CharacterData data = null;
			// An unknown id leaves data null, so m_skill stays null and SetSkill returns null.
			if(!LogicDataManager.Instance.CharacterDataStorage.CharacterDataDict.TryGetValue(m_id, out data))
			{
			}

			if(data != null)
			{
				m_skill = LogicDataManager.Instance.SkillDataStorage.GetSkill(data.skill);
			}
		}

		return m_skill;
	}

	public void MatchProgress(List<Tile> matchedTiles)
	{
		if(m_skill == null)
		{
			return;
		}
		m_skill.MatchProgress(matchedTiles);
	}

	public void MatchProgress(TileKind kind, TileColorInfo color, int matchedCount)
	{
		if(m_skill == null)
		{
			return;
		}
		m_skill.MatchProgress(kind, color, matchedCount);
	}
}
