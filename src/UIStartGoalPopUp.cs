/*
 * Shows the stage goals at the start of play and hands over to the game once they are dismissed.
 * Open copies the clear conditions from GameManager into four icon slots, hides the game UI's own
 * goal icons and starts a three-second timer; the timer or a screen tap calls Close. Close flies
 * each shown icon to the matching goal slot of the game UI, then after 1.1 seconds sets the game
 * state to Tutorial or StartItemSetting, starts the stage, hides itself and shows the game UI's
 * goal icons again. The isClosed flag lets only the first Close of each opening act.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PelbeLor.Library;
using TMPro;
using BPProtocol;
using UnityEngine.UI;
using DG.Tweening;

public class UIStartGoalPopUp : UIPopupBase
{
	#region Field(s)
	Image[] m_imageGoalItems;
	TextMeshProUGUI[] m_textGoalItems;
	Dictionary<int,int> m_clearConditionDictionary;
	Animator m_animator;
    TextMeshProUGUI m_textTitle;
    /// <summary>
    /// Set by the first Close and cleared by Open; a later Close from the timer or a tap returns at
    /// once.
    /// </summary>
    bool isClosed;
	#endregion

	#region Method(s)
	public override void Initialize()
	{
		m_imageGoalItems = new Image[4];
		m_textGoalItems = new TextMeshProUGUI[4];

		m_animator = this.GetComponent<Animator>();

        m_textTitle = this.transform.FindChild("PanelBack/Title").GetComponent<TextMeshProUGUI>();

		for( int i = 0;i < 4;++i )
		{
			m_imageGoalItems[i] = this.transform.FindChild ("PanelBack/Grid/Item" + i).GetComponent<Image>();
			m_textGoalItems[i] = m_imageGoalItems[i].transform.FindChild("ItemNum").GetComponent<TextMeshProUGUI>();
		}
	}
	/// <summary>
	/// Takes the dictionary reference held by GameManager's clear condition checker and fills one
	/// slot per entry in enumeration order, key as tile sprite and value as required count; Close
	/// later walks the same dictionary.
	/// </summary>
	public void setGoalInfo()
	{
        m_clearConditionDictionary = GameManager.Instance.m_clearConditionChecker.m_clearCondition.m_clearConditionDictionary;
		// 모두 삭제
		for( int i = 0;i < 4;++i )
		{
			m_imageGoalItems[i].gameObject.SetActive(false);
			m_textGoalItems[i].gameObject.SetActive(true);
		}

		if (m_clearConditionDictionary != null )
		{
			int i = 0;
			foreach (KeyValuePair<int, int> clearType in m_clearConditionDictionary) 
			{
				m_imageGoalItems[i].sprite = SpriteManager.Instance.GetClearTileSprite(clearType.Key);
				m_textGoalItems[i].text = clearType.Value.ToString();
				m_imageGoalItems[i].gameObject.SetActive(true);

				i++;
			}
		}
	}

	public override void Open()
	{
		base.Open();
		
		setGoalInfo();
		StartCoroutine(closeCorutine());
		// The timer waits three seconds before its Close, so the flag is already cleared when that
		// call runs.
		isClosed = false;

		UIGame uigame = (UIGame)UIManager.Instance.GetUI( UIType.kGame );
		uigame.SetGoalImageActive( false );

		SoundManager.Instance.PlayFX(SoundType.UILevelStart, false);//유저가 play (level Start) 를 누르면 wait 다음에 들어오는 effect 소리.
		SoundManager.Instance.PlayFX(SoundType.UIGoalPanelIn, false);
	}
    public override void Close()
    {
		if( isClosed ) return;
		
		isClosed = true;
        StopCoroutine("closeCorutine");

		int itemNumCnt = 0;
        UIGame gameUI = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        // Walks the dictionary in the same order as setGoalInfo, so the icon in slot n flies to
        // the game UI's goal n over 0.5 seconds and shows the arrival effect when the tween
        // completes.
        foreach (KeyValuePair<int, int> clearType in m_clearConditionDictionary)
        {
			GameObject fungusObject = EffectManager.Instance.ShowEffect(EffectType.FlyingMissionObject, m_imageGoalItems[itemNumCnt].transform.position);
			Vector3 targetPosition = gameUI.GetGoalImagePosition(itemNumCnt);
			targetPosition.z = 0;

			fungusObject.transform.DOMove( targetPosition, 0.5f).SetEase(Ease.InQuad).OnComplete(()=>{ // show arrived effect.
				EffectManager.Instance.ShowEffect(EffectType.FlyingMissionObjectArrived, targetPosition );
			});

			fungusObject.GetComponentInChildren<SpriteRenderer>().sprite = gameUI.GetGoalImage( itemNumCnt );
			m_imageGoalItems[itemNumCnt].gameObject.SetActive(false);

            itemNumCnt++;
        }

		SoundManager.Instance.PlayFX(SoundType.UIGoalPanelFly, false);

		// The handover waits 1.1 seconds, longer than the 0.5-second flights, before changing game
		// state and starting the stage.
		StartCoroutine( BPUtillity.SleepEndEvent(()=> {
			if(TutorialMananger.Instance.CheckTutorial(StageManager.Instance.CurrentStageNum, Tutorial.CheckType.kGameStart))
			{
				GameManager.Instance.ChangeGameState(GameState.Tutorial);
				TutorialMananger.Instance.ShowTutorial( false );
			}
			else
			{
				GameManager.Instance.ChangeGameState(GameState.StartItemSetting);
			}

			GameManager.Instance.PlayCharacterAnimation(AnimatorHash.Hello);
			GameManager.Instance.StageStart();

			ClosePopUp( m_animator, false );
			UIManager.Instance.ClearPopUpList();
            this.gameObject.SetActive(false);

            gameUI.SetGoalImageActive( true );
		}, 1.1f ) );

		m_animator.SetTrigger( m_kCloseTriggerHashID );

		SoundManager.Instance.PlayFX(SoundType.UIGoalPanelOut, false);
    }

    public override void Dispose()
    {
    }

    IEnumerator closeCorutine()
    {
        yield return Yielders.WaitForSeconds(3.0f);
        Close();
    }

    public void OnClickScreen()
	{
		Close();
	}
    public override UIType GetUIType()
    {
        return UIType.kStartGoalPopUp;
    }

    /// <summary>
    /// Reports the back key as handled without acting on it.
    /// </summary>
    public override bool OnBackPressed()
    {
        return true;
    }
	#endregion
}
