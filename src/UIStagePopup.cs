/*
 * Drives the stage-entry popup. Open fills the stage title, star rating, clear goals and three
 * start-item toggles for the current stage from StageManager, spawns the selected character and
 * its skill icon, and opens a rank panel for normal stages or a reward panel for other stage
 * types. OnClickPlay turns the checked toggles into item requests and start flags on GameManager,
 * then enters the stage either at once or after the server accepts. OnClickClose decides by scene
 * whether to return to the main scene, reload the stage editor or just close, and Close also shuts
 * the companion rank or reward panel. Initialize must run before Open, since it finds every UI
 * reference by child path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PelbeLor.Library;
using TMPro;
using UnityEngine.UI;
using BPProtocol;
using ElneFen.Logic;
using ElneFen.Data;

public class UIStagePopUp : UIPopupBase
{
	#region Field(s)
	/// <summary>
	/// Number of start-item slots; every per-slot array and start-item loop below is sized by it.
	/// </summary>
	const int m_kStartItemMax = 3;
	/// <summary>
	/// Item ID of slot 0; slot i uses ID 6 + i, so the three toggles map to items 6, 7 and 8 in
	/// OnClickPlay, setItemValues, setItemOnOff and OnClickToggleButton.
	/// </summary>
	const int m_kStartItemFirstID = 6;

	[SerializeField]
	GameObject m_normalStageBG;
	[SerializeField]
	GameObject m_bonusStageBG;
	[SerializeField]
	TextMeshProUGUI m_textStageLevel;

	Image[] m_imageGoalItems;
	TextMeshProUGUI[] m_textGoalItems;
	GameObject[] m_starRateObj;
	Animator m_animator;

	Toggle[] m_startItemToggles;
    GameObject[] m_disabledStartItem;
	GameObject[] m_boostItemBackObj;
	TextMeshProUGUI[] m_textStartItemCount;
    Transform m_characterPivot;
    /// <summary>
    /// Character instance spawned by each Open and destroyed in aniEventDisableObject.
    /// </summary>
    GameObject m_currentCharacterGo;
    GameObject m_skillBack;
    Image m_skillIcon;

	/// <summary>
	/// Panel shown in place of the start-item row on a bonus stage whose star requirement is not
	/// met.
	/// </summary>
	GameObject m_disableBonustPanel;
	TextMeshProUGUI m_textCurrentStarValue;
	#endregion

	#region Method(s)
	/// <summary>
	/// Destroys the character spawned by Open before the base handler runs, so a character from an
	/// earlier opening does not stay under the pivot.
	/// </summary>
	public override void aniEventDisableObject()
    {
        Destroy(m_currentCharacterGo);
        base.aniEventDisableObject();
    }

    /// <summary>
    /// Looks up every widget by its path in the child hierarchy, so renaming or moving a child such
    /// as "BoostItem/BoostItem0" or "Mission/ItemGrid/Item3" breaks the lookup. Slot counts are
    /// fixed: four goal slots, three stars and m_kStartItemMax start items.
    /// </summary>
    public override void Initialize()
	{
		m_imageGoalItems = new Image[4];
		m_textGoalItems = new TextMeshProUGUI[4];
		m_startItemToggles = new Toggle[m_kStartItemMax];
        m_disabledStartItem = new GameObject[m_kStartItemMax];
		m_textStartItemCount = new TextMeshProUGUI[m_kStartItemMax];
		m_boostItemBackObj = new GameObject[m_kStartItemMax];

        m_characterPivot = this.transform.FindChild("CharacterPivot");

		for( int i = 0;i < 4;++i )
		{
			m_imageGoalItems[i] = this.transform.FindChild ("Mission/ItemGrid/Item" + i).GetComponent<Image>();
			m_textGoalItems[i] = m_imageGoalItems[i].transform.FindChild("ItemNum").GetComponent<TextMeshProUGUI>();
		}

		m_animator = this.GetComponent<Animator>();

		m_starRateObj = new GameObject[3];
		for( int i = 0;i < 3;++i )
		{
			m_starRateObj[i] = this.transform.FindChild("StarBack/Star" + i).gameObject;
		}

		for( int i = 0; i < m_kStartItemMax; i++ )
		{
			m_startItemToggles[i] = this.transform.FindChild ("BoostItem/BoostItem" + i).GetComponent<Toggle>();
            m_disabledStartItem[i] = this.transform.FindChild("BoostItem/DisabledItem" + i).gameObject;
			m_textStartItemCount[i] = m_startItemToggles[i].transform.FindChild ("Text").GetComponent<TextMeshProUGUI>();
			// The checkmark object is the selected marker; it starts hidden, is switched by
			// OnClickToggleButton and is reset by setInfoStage.
			m_boostItemBackObj[i] = m_startItemToggles[i].transform.FindChild("Background/Checkmark").gameObject;
			m_boostItemBackObj[i].SetActive( false );
			m_textStartItemCount[i].gameObject.SetActive( true );
		}

		m_disableBonustPanel = this.transform.FindChild("BonusDisablePanel").gameObject;
		m_textCurrentStarValue = m_disableBonustPanel.transform.FindChild("BG/Back/BoardImage/CurrentStarValue").GetComponent<TextMeshProUGUI>();

        m_skillBack = this.transform.FindChild("SkillBack").gameObject;
        m_skillIcon = this.transform.FindChild("SkillBack/SkillImage").GetComponent<Image>();
	}

    /// <summary>
    /// Hides the popup through its animator, then, only in the main or game scene, closes the rank
    /// panel for normal stages or the reward panel otherwise, matching what Open opened.
    /// </summary>
    public override void Close()
    {
        ClosePopUp(m_animator, false);
		
		if(SceneManager.Instance.CurrentScene == SceneType.kMain || SceneManager.Instance.CurrentScene == SceneType.kGame)
		{
			if (StageManager.Instance.CurrentStageType == PlayType.StageTypeNormal)
			{
				IUI ui = UIManager.Instance.GetUI(UIType.kRank);
				if(ui != null)
					ui.Close ();
			}
			else
			{
				IUI ui = UIManager.Instance.GetUI(UIType.kReward);
				if(ui != null)
					ui.Close ();
			}

			// Runs the same check again after one second, so a rank or reward panel present at
			// that point is also closed.
			StartCoroutine( checkClosePopup() );
		}
    }

	/// <summary>
	/// Re-reads the scene and stage type after the wait instead of reusing the values Close saw, so
	/// the panel it closes follows the state at that moment.
	/// </summary>
	private IEnumerator checkClosePopup()
	{
		yield return Yielders.WaitForSeconds(1f);

		if(SceneManager.Instance.CurrentScene == SceneType.kMain || SceneManager.Instance.CurrentScene == SceneType.kGame)
		{
			if (StageManager.Instance.CurrentStageType == PlayType.StageTypeNormal)
			{
				IUI uiRank = UIManager.Instance.GetUI(UIType.kRank);
				if(uiRank != null)
					uiRank.Close ();
			}
			else
			{
				IUI uiReward = UIManager.Instance.GetUI(UIType.kReward);
				if(uiReward != null)
					uiReward.Close ();
			}
		}
	}

    public override void Open()
    {
		// Returns early when already visible, so a second Open does not spawn another character or
		// reopen the side panel.
		if( this.gameObject.activeSelf == true ) return;

        base.Open();

        OpenAnimationPopup(m_animator, m_kPlayPopupHashID);

		
        // Fills the content before the object is made active; setInfoStage also clears toggles
        // left checked by a previous opening.
        setInfoStage(StageManager.Instance.CurrentStageType,StageManager.Instance.CurrentStageNum);
		this.gameObject.SetActive(true);	

        // The prefab is parented to the pivot keeping its local transform (worldPositionStays
        // false) and moved to the sorting layer named OverCharacterUI.
        m_currentCharacterGo = SpriteManager.Instance.GetCharacterPrefab(ClientDataManager.Instance.CurrentCharacter.m_id);
        m_currentCharacterGo.transform.SetParent(m_characterPivot, false);
        BPUtillity.SetSortingLayer(m_currentCharacterGo, SortingLayer.NameToID("OverCharacterUI"));

        Character currChar = ClientDataManager.Instance.GetCurrentCharacter();
        CharacterData currCharData = LogicDataManager.Instance.CharacterDataStorage.GetCharacterData(currChar.m_id);
        SkillData currData = LogicDataManager.Instance.SkillDataStorage.GetSkillData(currCharData);
        // With no skill data the whole skill area is hidden; it is shown again for a later
        // character that has a skill.
        if (currData == null)
            m_skillBack.SetActive(false);
        else
        {
            m_skillBack.SetActive(true);
            m_skillIcon.sprite = SpriteManager.Instance.GetSkillSprite(currData.skillIcon);
        }
    
	
		// The side panel depends on stage type: normal stages open the rank panel set to the
		// current stage, any other type opens the reward panel for the stage number.
		if( StageManager.Instance.CurrentStageType == PlayType.StageTypeNormal)
		{
			UIRank uiRank = (UIRank)UIManager.Instance.Open(UIType.kRank);
			if(uiRank != null)
				uiRank.SetCurrentStage();
		}
		else
		{
			UIReward uiReward = (UIReward)UIManager.Instance.Open (UIType.kReward);
			if(uiReward != null)
				uiReward.setRewardInfo(StageManager.Instance.CurrentStageNum);
		}

    }
	/// <summary>
	/// A tutorial is shown only when all four hold: main scene, current stage equal to the highest
	/// playable stage, a normal stage, and a kAfterStagePopup tutorial registered for that stage.
	/// </summary>
	public override void OpenAnimationEnd()
	{
		base.OpenAnimationEnd ();

		if(SceneManager.Instance.CurrentScene == SceneType.kMain && 
			StageManager.Instance.CurrentStageNum == ClientDataManager.Instance.MaxPlayAbleStage &&
			StageManager.Instance.CurrentStageType == PlayType.StageTypeNormal && 
			TutorialMananger.Instance.CheckTutorial(StageManager.Instance.CurrentStageNum, Tutorial.CheckType.kAfterStagePopup ) )
		{
			TutorialMananger.Instance.ShowTutorial( false );
		}
	}

    public override void Dispose()
    {
    }

    public override UIType GetUIType()
    {
        return UIType.kStagePopup;
    }

    /// <summary>
    /// Handles the back key like the close button while the popup is visible and returns true; when
    /// hidden it returns false.
    /// </summary>
    public override bool OnBackPressed()
    {
        if( this.gameObject.activeSelf == true )
        {
            OnClickClose();
            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Resets per-opening state before the helpers run: toggles off, counts shown, checkmarks
    /// hidden, the start-item row shown and the bonus-lock panel hidden. setBG must come after this
    /// reset, because on a locked bonus stage it hides the row and shows the panel again.
    /// </summary>
    void setInfoStage(PlayType stageType, int stageNum)
	{
        string strPlayType = StageManager.Instance.GetPlayTypeString( stageType );
        // The play-type string is used as a format pattern with the stage number as argument 0.
        m_textStageLevel.text = string.Format(strPlayType, stageNum);


		for( int i = 0; i < m_kStartItemMax; ++i)
		{
			m_startItemToggles[i].isOn = false;
			m_textStartItemCount[i].gameObject.SetActive( true );
			m_boostItemBackObj[i].SetActive( false );
		}
		m_startItemToggles[0].transform.parent.gameObject.SetActive( true );
		m_disableBonustPanel.SetActive( false );


        setBG(stageType);
        setStarRate(stageType, stageNum);
        setStageGoal(stageType, stageNum);
        setItemValues();
        setItemOnOff();
    }

    /// <summary>
    /// Switches between the normal and bonus backgrounds. For a bonus stage it compares
    /// GetStageMapStarTier for the current stage with that stage's needStar; e.g. tier 2 against
    /// needStar 3 gives roomSelect false, hiding the start-item row and showing the lock panel with
    /// 2. It reads StageManager.CurrentStageNum, and BonusStageDataDict needs an entry for it.
    /// </summary>
    void setBG( PlayType stageType )
    {
        if(stageType == PlayType.StageTypeBonus)
        {
            m_bonusStageBG.SetActive(true);
            m_normalStageBG.SetActive(false);

			int curNeedStar = StageManager.Instance.GetStageMapStarTier( StageManager.Instance.CurrentStageNum );
			bool roomSelect = curNeedStar >= LogicDataManager.Instance.BonusStageDataStorage.BonusStageDataDict[StageManager.Instance.CurrentStageNum].needStar;

			// 보너스 방 선택불가일때 
			m_startItemToggles[0].transform.parent.gameObject.SetActive( roomSelect );
			m_disableBonustPanel.SetActive( !roomSelect );
			if( roomSelect == false )
			{
				m_textCurrentStarValue.text = curNeedStar.ToString();
			}
        } else {
            m_bonusStageBG.SetActive(false);
            m_normalStageBG.SetActive(true);
        }
    }

    /// <summary>
    /// Hides all three stars, then shows the first N, where N is the stored star tier; a tier of 2
    /// lights Star0 and Star1, a tier of 0 leaves all hidden.
    /// </summary>
    void setStarRate(PlayType stageType, int stageNum)
    {
        for( int i = 0; i < 3; ++ i)
        {
            m_starRateObj[i].SetActive(false);
        }

        for( int i = 0; i < ClientDataManager.Instance.GetStarTier(stageType, stageNum); ++ i)
        {
            m_starRateObj[i].SetActive(true);
        }
    }

    /// <summary>
    /// Hides the four goal slots, then fills one slot per clear-condition entry in dictionary
    /// enumeration order: the key selects the tile sprite and the value is the required count. A
    /// stage type other than normal or bonus, or a spec with no condition dictionary, leaves every
    /// slot hidden.
    /// </summary>
    void setStageGoal(PlayType stageType, int stageNum)
    {
        for( int i = 0; i < 4; ++ i)
        {
            m_imageGoalItems[i].gameObject.SetActive(false);
        }

        StageSpec stageSpec = null;
        if(stageType == PlayType.StageTypeNormal)
        {
            stageSpec = StageManager.Instance.GetStageSpec( stageNum );

        } else if(stageType == PlayType.StageTypeBonus)
        {
            stageSpec = BonusStageManager.Instance.GetStageSpec( stageNum );
            
        }

        if(stageSpec != null && stageSpec.ClearCondition.m_clearConditionDictionary != null )
        {
            int i = 0;
            foreach ( KeyValuePair<int, int> clearType in stageSpec.ClearCondition.m_clearConditionDictionary) 
            {
                m_imageGoalItems[i].sprite = SpriteManager.Instance.GetClearTileSprite(clearType.Key);
                m_textGoalItems[i].text = clearType.Value.ToString();
                m_imageGoalItems[i].gameObject.SetActive(true);
                i++;
            }
        }
    }

    /// <summary>
    /// Enters the stage shown in the popup, carrying the checked start items.
    /// </summary>
    public void OnClickPlay()
    {
		// With fewer than one life and no unlimited life running the stage is not entered; the popup
		// hides without closing its companion panels and the no-heart popup opens.
		if( ClientDataManager.Instance.LifeInfo.Value < 1 && ClientDataManager.Instance.UnlimitedLife < System.DateTime.UtcNow )
		{
			SoundManager.Instance.PlayFX(SoundType.UIEnergyLack, false);
            ClosePopUp(m_animator, true, false);
			UIManager.Instance.Open(UIType.kNoHeartLeft);

			return;
		}
		
        GameManager.Instance.PlayCharacterAnimation(AnimatorHash.Idle);
		GameManager.Instance.SetCharacterAnimationBool(AnimatorHash.Worry, false);

        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched, false);

        // Each checked toggle becomes one request entry of count 1 with ID 6 + slot index; e.g.
        // checked slots 0 and 2 send items 6 and 8.
        List<ItemInfo> sendItemList = new List<ItemInfo>();

        for (int i = 0; i < m_kStartItemMax; ++i)
        {
            if (m_startItemToggles[i].isOn == true)
            {
                ItemInfo item = new ItemInfo();
                item.Count = 1;
                item.ItemID = (m_kStartItemFirstID + i);
                sendItemList.Add(item);
            }
        }

		// The in-game start flags also require the toggle object to be active, which setItemOnOff
		// clears for items whose unlock stage is above the highest playable stage; the request
		// list above checks only isOn.
		GameManager.Instance.m_useStartItemMissile    = m_startItemToggles[0].gameObject.activeSelf && m_startItemToggles[0].isOn;
		GameManager.Instance.m_useStartItemBomb       = m_startItemToggles[1].gameObject.activeSelf && m_startItemToggles[1].isOn;
		GameManager.Instance.m_useStartItemColorCube  = m_startItemToggles[2].gameObject.activeSelf && m_startItemToggles[2].isOn;

		// Runs before the scene branch, so the popup is already closed while a stage-entry request
		// is pending.
		UIManager.Instance.ClearPopUpList();

		Close();

        if(SceneManager.Instance.CurrentScene == SceneType.kMain)
        {
			// Stores the current stage number and type again, and turns off map input until the
			// entry finishes or its error dialog is dismissed.
			StageManager.Instance.SetCurrentStageNum(StageManager.Instance.CurrentStageType, StageManager.Instance.CurrentStageNum);
			StageMapManager.Instance.SetStageMapInput(false);

            // With no server the cached map is cleared and the game scene loaded at once, and the
            // item list is not sent.
            if(BPNetworkManager.Instance.IsNoneServer == true)
			{
				StageMapManager.Instance.ClearCachedMap();

                SceneManager.Instance.ChangeScene(SceneType.kGame);
			}
			else
			{
				// The cached map is cleared and the scene changed only after the server accepts
				// the entry; on failure the popup stays closed, and map input is
				// turned back on only after the error dialog, which is skipped for
				// FriendStageBuyException.
				BPNetworkManager.Instance.SendStageEnter(StageManager.Instance.CurrentStageNum, StageManager.Instance.CurrentStageType, sendItemList, ()=>{
				
						StageMapManager.Instance.ClearCachedMap();

						SceneManager.Instance.ChangeScene(SceneType.kGame);
					}, 
					(resultMessage, errorType)=> {
			

						if( errorType.Equals(RequestErrorType.FriendStageBuyException.ToString()) == false )
						{
							UIManager.Instance.OpenErrorMessage(resultMessage, errorType, string.Empty, ()=>{

								StageMapManager.Instance.SetStageMapInput(true);
							});
						}
					});
            }
        }
        else if(SceneManager.Instance.CurrentScene == SceneType.kGame)
        {
			// With EditorStageDataManager present the stage restarts locally with no request,
			// whatever IsNoneServer is.
			if( EditorStageDataManager.Instance != null)
			{
				GameManager.Instance.SetGameStateInvaild();
            	GameManager.Instance.RestartStage();
				
				return;
			}
            if(BPNetworkManager.Instance.IsNoneServer == true)
            {
                GameManager.Instance.SetGameStateInvaild();
                GameManager.Instance.RestartStage();
            }
            else
            {
                // In the game scene a retry sends the same entry request and, on success, restarts
                // the stage in place instead of changing scene.
                BPNetworkManager.Instance.SendStageEnter(StageManager.Instance.CurrentStageNum, StageManager.Instance.CurrentStageType, sendItemList, ()=>{

                    GameManager.Instance.SetGameStateInvaild();
                    GameManager.Instance.RestartStage();
                }, (requestType, message)=>{

                    // The popup stays on the list under the error, whose close reopens nothing: its Ok opens it again.
                    UIManager.Instance.AddPopupList(this);
                    UIManager.Instance.OpenErrorMessage(requestType, message, string.Empty, Open);
                    
                });
            }
        }
    }

    /// <summary>
    /// In the game scene outside the editor it returns to the main scene and closes via the
    /// animator without calling Close, so Close's rank or reward handling is skipped. With
    /// EditorStageDataManager present it clears the popup list and loads the "StageEditor" scene
    /// asynchronously before closing; in the main scene it only closes.
    /// </summary>
    public void OnClickClose()
    {
        if(EditorStageDataManager.Instance == null)
        {
            if(SceneManager.Instance.CurrentScene == SceneType.kGame)
            {
                SceneManager.Instance.ChangeScene(SceneType.kMain);
                ClosePopUp(m_animator);
                return;
            }
        }
        else
        {
            UIManager.Instance.ClearPopUpList();
            Application.LoadLevelAsync("StageEditor");
        }

        Close();
    }

	/// <summary>
	/// Deactivates the popup object, which lets Open's activeSelf guard pass again.
	/// </summary>
	void EndCloseAni()
	{
		this.gameObject.SetActive(false);
	}
   
    /// <summary>
    /// Writes the owned count for each slot; i runs from 1 to 3 and indexes i - 1, so slot 0 shows
    /// the count of item 6 and slot 2 that of item 8.
    /// </summary>
    void setItemValues()
    {
		for( int i = 1; i <= m_kStartItemMax; ++i )
			m_textStartItemCount[i - 1].text = ( ClientDataManager.Instance.GetUserItemCount( (IngameItemType)(m_kStartItemFirstID + i - 1) ) ).ToString();
    }

    /// <summary>
    /// Does nothing when StageEditorManager exists, leaving toggle visibility as it was. Otherwise
    /// a slot is locked, showing its DisabledItem object instead of the toggle, when the highest
    /// playable stage is below that item's UnlockStageNum; e.g. unlock stage 10 locks it at max
    /// playable 9 and unlocks it at 10.
    /// </summary>
    void setItemOnOff()
    {
        if (StageEditorManager.Instance != null)
        {
            return;
        }

        int stageNum = StageManager.Instance.CurrentStageNum;

        if(ClientDataManager.Instance.MaxPlayAbleStage < LogicDataManager.Instance.ItemInfoDataStorage.ItemInfoDataPack[m_kStartItemFirstID].UnlockStageNum)
        {
            m_startItemToggles[0].gameObject.SetActive(false);
            m_disabledStartItem[0].SetActive(true);
        }
        else
        {
            m_startItemToggles[0].gameObject.SetActive(true);
            m_disabledStartItem[0].SetActive(false);
        }

        if(ClientDataManager.Instance.MaxPlayAbleStage < LogicDataManager.Instance.ItemInfoDataStorage.ItemInfoDataPack[m_kStartItemFirstID + 1].UnlockStageNum)
        {
            m_startItemToggles[1].gameObject.SetActive(false);
            m_disabledStartItem[1].SetActive(true);
        }
        else
        {
            m_startItemToggles[1].gameObject.SetActive(true);
            m_disabledStartItem[1].SetActive(false);
        }

		if(ClientDataManager.Instance.MaxPlayAbleStage < LogicDataManager.Instance.ItemInfoDataStorage.ItemInfoDataPack[m_kStartItemFirstID + 2].UnlockStageNum)
		{
			m_startItemToggles[2].gameObject.SetActive(false);
			m_disabledStartItem[2].SetActive(true);
		}
		else
		{
			m_startItemToggles[2].gameObject.SetActive(true);
			m_disabledStartItem[2].SetActive(false);
		}
    }

    /// <summary>
    /// Takes the slot index 0 to 2. With none of the item owned the toggle is forced off, the popup
    /// hidden and the buy popup opened for item 6 + slot, given this popup's UI type; otherwise the
    /// checkmark and the select or deselect sound follow the toggle's current state.
    /// </summary>
    public void OnClickToggleButton(int toggleNum)
    {
		if(ClientDataManager.Instance.GetUserItemCount((IngameItemType)(m_kStartItemFirstID + toggleNum)) <= 0)
		{
            m_startItemToggles[toggleNum].isOn = false;
            m_textStartItemCount[toggleNum].gameObject.SetActive(true);
			m_boostItemBackObj[toggleNum].SetActive( false );

            // Same hiding call as the no-life path in OnClickPlay.
            ClosePopUp(m_animator, true, false );

            UIBuyItemPopUp buyItemPopUp = (UIBuyItemPopUp)UIManager.Instance.Open(UIType.kBuyItemPopUp);
            if (buyItemPopUp != null)
            {
                buyItemPopUp.SetItemInfo(RewardType.kItem, m_kStartItemFirstID + toggleNum, UIType.kStagePopup);
            }
		}
		else
		{
			if( m_startItemToggles[ toggleNum ].isOn )
			{
				m_boostItemBackObj[toggleNum].SetActive( true );
                SoundManager.Instance.PlayFX( SoundType.UILevelStarterItemSelected );
			}
			else
			{
				m_boostItemBackObj[toggleNum].SetActive( false );
                SoundManager.Instance.PlayFX( SoundType.UILevelStarterItemDeseleced );
			}
		}
    }
	#endregion
}
