/*
 * Keeps the player's achievement entries for the UI in two collections, a list and an id-keyed
 * dictionary, that share the same UIAchievementItemData objects. CreateAchievement builds an entry
 * from the static achievement table when the id is in it, then applies the given progress.
 * UpdateProgress applies later progress, posts an in-game notice when the entry reports
 * completion, and reports a percentage to GameCenterManager for entries that carry a Google
 * achievement id. ResetAll empties both collections, while Initialize and Destroy do nothing.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using PelbeLor.Library;

public class AchievementManager : TMonoSingleton<AchievementManager>
{
	#region Field

	/// <summary>
	/// The list keeps creation order for display, and the dictionary serves lookups by id.
	/// </summary>
	private List<UIAchievementItemData> m_uiAchievementItemDataList = new List<UIAchievementItemData>();
	private Dictionary<int, UIAchievementItemData> m_uiAchievementItemDataDict = new Dictionary<int, UIAchievementItemData>();

	#endregion

	#region Property

	public List<UIAchievementItemData> AchievementItemDataList { get { return m_uiAchievementItemDataList; } }
	public Dictionary<int, UIAchievementItemData> AchievementItemDataDict { get { return m_uiAchievementItemDataDict; } }

	#endregion


	#region Public Methodes

	public override void Destroy()
	{
	}

	public override void Initialize()
	{
		
	}

	
	public void ResetAll()
	{
		m_uiAchievementItemDataList.Clear();
		m_uiAchievementItemDataDict.Clear();
	}

	public void CreateAchievement(int id, int progressCount, bool isCleared)
	{
		ElneFen.Logic.AchievementData data;
		// Ids missing from the static table are ignored, so no entry is made for them.
		if(LogicDataManager.Instance.AchievementDataStorage.AchievementDataDict.TryGetValue(id, out data))
		{
			UIAchievementItemData itemData;
			// A repeat call for an existing id reuses its entry and only updates its progress.
			if ( !m_uiAchievementItemDataDict.TryGetValue(id, out itemData)) {
				itemData = new UIAchievementItemData();
				itemData.Initialize(data);
				
				m_uiAchievementItemDataDict.Add(data.ID, itemData);
				m_uiAchievementItemDataList.Add(itemData);
			}
			
			m_uiAchievementItemDataDict[id].UpdateProgress(progressCount, isCleared);
		}
	}

	//progress update
	public void UpdateProgress(int id, int progressValue, bool isCleared)
	{
		UIAchievementItemData uiAchievementItemData;
		if(m_uiAchievementItemDataDict.TryGetValue(id, out uiAchievementItemData))
		{
			//call this method when a mission has done
			// !!if progress value same the condition, return true

			if(uiAchievementItemData.UpdateProgress(progressValue, isCleared))
			{
				Sprite sprite;
				// When the icon is not found, TryGetValue leaves sprite null, so the notice is
				// created without one.
				SpriteManager.Instance.MissionSpriteDict.TryGetValue(uiAchievementItemData.AchievementData.icon, out sprite);

				string notice = uiAchievementItemData.GetDescriptionString();
				NoticeManager.Instance.CreateNotice(NoticeType.Achievement, id,
				                                    sprite,
				                                    LogicDataManager.Instance.StringBagStorage.GetString("common.notice.achievementcomplete"),
				                                    notice);
			}
			
			// This runs on every update of a known id, not only on completion.
			updateGameCenterAchievement(uiAchievementItemData.AchievementData, uiAchievementItemData.CurrentProgress, uiAchievementItemData.MaxProgress);
		}
	}


	//절대로 Google 업적 초기화하지 말것.
	
	//using Google Play
	private void updateGameCenterAchievement(ElneFen.Logic.AchievementData data, int current, int total)
	{
		string googleID = data.achievementGoogleID;
		if (!String.IsNullOrEmpty (googleID)) {
			// Example: 3 of 10 gives 30.0. The result callback below is empty, so the outcome of
			// the report is ignored.
			double percent = ((double)current / (double)total) * 100.0;;
			GameCenterManager.Instance.ReportAchievement (googleID, percent, (bool r) => {

			});
		}
	}

	public void ClearAchievement(int id)
	{
		UIAchievementItemData itemData;
		if(m_uiAchievementItemDataDict.TryGetValue(id, out itemData))
		{
			// This only sets the flag; the progress values stay as they are.
			itemData.IsAlreadyCleared = true;
		}
	}
	
	public void RemoveAchievement(int id)
	{
		m_uiAchievementItemDataDict.Remove(id);
	}
	#endregion
}
