/*
 * Holds one scroll row: up to three characters padded with null, per-column toggle flags and the
 * row's display flags.
 */
using ElneFen.Logic;
using System.Collections.Generic;

public class UICharacterData
{
	public List<CharacterData> m_characterDataList;

	public bool[] ToggleArray = new bool[3];

	public bool m_IsToggle;

	public bool m_isFriendHome;

	public UICharacterData(List<CharacterData> charList, bool isToggle = false, bool isFriend = false)
	{
		m_characterDataList = charList;
		m_IsToggle = isToggle;
		m_isFriendHome = isFriend;
	}
}
