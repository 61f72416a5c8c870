/*
 * Drives the in-game play screen for a Unity puzzle stage: goal counters, star-rate bar, remaining
 * moves, booster item toggles, the color-paint panel, the character skill button and an in-game
 * comment box. Initialize looks up every child widget once by hierarchy path and must run before
 * Open, which rebuilds goals, star markers and moves from GameManager's current stage and
 * clear-condition checker. During play, outside code calls the Update and Show methods to refresh
 * the display, while button and toggle handlers check GameManager.Inputable and forward the action
 * to GameManager. Goal slots are tied to the enumeration order of the clear-condition dictionary,
 * and every goal lookup walks that dictionary in the same order to find a slot index.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text;
using System.Security;
using System.Collections.Generic;

using TMPro;
using PelbeLor.Library;

/// <summary>
/// Screen object managed through UIBase; UIManager-style callers reach it by GetUIType and drive it
/// through Initialize, Open and Close.
/// </summary>
public class UIGame : UIBase
{
    /// <summary>
    /// Slider width, in UI units, that stands for a full score rate of 1.0; linearScoreChange
    /// multiplies rates by it, e.g. rate 0.5 gives 103.25.
    /// </summary>
    private const float m_kFullScoreSizeWidth = 206.5f;
    
    private const string m_kIsButtonAppearStr = "IsButtonAppear";
    /// <summary>
    /// Animator bool that slides the color-paint panel in when true and out when false.
    /// </summary>
    private const string m_kIsColorPaintAppear = "IsColorPaintAppear";

    private const string m_kMoveTextAlertTirgger = "MoveTextAlertTrigger";
    private const string m_kMoveTextIdleTirgger = "MoveTextIdleTrigger";
    private const string m_kMoveAlertPanelTrigger = "MoveAlertPanel";

    //Item Sprite
    private const string m_kSpriteNumMove = "number_moves";
    private const string m_kSpriteNumScore = "number_scores";

    /// <summary>
    /// The four goal arrays are parallel: slot i holds the i-th entry of the clear-condition
    /// dictionary.
    /// </summary>
    private UnityEngine.UI.Image[] m_imageGoalItemBacks;
    private UnityEngine.UI.Image[] m_imageGoalItems;
    private Animator[] m_imageGoalAnimator;



    private TextMeshProUGUI[] m_textGoalItems;
    private GameObject[] m_clearCheck;
    /// <summary>
    /// Last remaining count seen per goal slot, compared in UpdateGameGoal to decide whether to
    /// shake the slot; it starts at zero for all four slots.
    /// </summary>
    private int[] prevCount = new int[4];

    private Animator m_moveUIAnimator;

    private TextMeshProUGUI m_moveText;
    /// <summary>
    /// Taken from the clear-condition checker in setInitInfo; goal slot indices follow its
    /// enumeration order.
    /// </summary>
    private Dictionary<int, int> m_clearConditionDictionary;

    private RectTransform[] m_starTransform;
    private GameObject[] m_starObject;

    private RectTransform m_StarRateTransform;
    private RectTransform m_scoreSlider;
    private Animator m_buttonsAnimator;

    /// <summary>
    /// Handle of the running slider animation, kept so a newer score update can stop it before
    /// starting another.
    /// </summary>
    private Coroutine m_scoreChangeCoroutine;

    //Item
    private Toggle[] m_inGameItemToggles;
    /// <summary>
    /// Item sprites are copied from each toggle's icon in Initialize so the disable panel can show
    /// the chosen item.
    /// </summary>
    private Sprite[] m_inGameItemSprites;
    private TextMeshProUGUI[] m_textInGameItemCount;
    private GameObject[] m_paintColorButtons;
    private GameObject[] m_checkParticles;

    private Animator m_characterBonusNotification;
    private TextMeshProUGUI m_characterBonusNotiPercentage;

    /// <summary>
    /// True while the color-paint panel is shown; it keeps the animator bool from being set again
    /// needlessly.
    /// </summary>
    private bool m_isOnColorPaint;
    private Animator m_colorPaintAnimator;
    private TextMeshProUGUI m_textInGameScore;

    private Transform m_itemDisablePanel;
    private TextMeshProUGUI m_itemText;
    private Image m_itemImage;
    private Button m_menuDisableBack;

    private Animator m_textMoveAlertAni;

    private Animator m_moveAlertPanelAni;

    private Animator m_moveCountPlusEffect;

    private Transform m_topPanelTrans;

    //skill
    private Image m_noskillButton;
    private Image m_skillButtonBack;
    private Image m_skillActiveEffect;
    private Image m_skillActiveEffect2;
    private Image m_skillActiveEffect3;
    private Image m_skillBack;
    private Image m_skillTarget;
    private Image m_skillImage;

    private GameObject m_dummyColorObject;

    /// <summary>
    /// Keeps the skill-ready sound to one play per time the gauge reaches full; reset once progress
    /// drops below 1.
    /// </summary>
    private bool skillSoundPlayed = false;

    public UIGame()
    {
    }

    //----------------------------------------------------------------------
    //	Name        : Initialize
    //	Description : UIBase virtual Method 
    //	Argument    : None
    //	return      : None
    //----------------------------------------------------------------------
    public override void Initialize()
    {
        // Goal slots are fixed at four, booster items at five and paint colors at six; the loops
        // below use the same counts.
        m_imageGoalItemBacks = new UnityEngine.UI.Image[4];
        m_imageGoalItems = new UnityEngine.UI.Image[4];

        m_imageGoalAnimator = new Animator[4];

        m_textGoalItems = new TextMeshProUGUI[4];
        m_clearCheck = new GameObject[4];

        m_inGameItemToggles = new Toggle[5];
        m_checkParticles = new GameObject[5];
        m_textInGameItemCount = new TextMeshProUGUI[5];
        m_inGameItemSprites = new Sprite[5];

        m_paintColorButtons = new GameObject[6];

        for (int i = 0; i < 4; ++i)
        {        
            // A missing path makes FindChild return null, so the chained GetComponent throws;
            // these child names must match the prefab.
            m_imageGoalItemBacks[i] = transform.FindChild(string.Format("Top/GoalBack/Item{0}", i)).GetComponent<UnityEngine.UI.Image>();
            m_imageGoalItems[i] = transform.FindChild(string.Format("Top/GoalBack/Item{0}/Item", i)).GetComponent<UnityEngine.UI.Image>();
            m_imageGoalAnimator[i] = transform.FindChild(string.Format("Top/GoalBack/Item{0}", i)).GetComponent<Animator>();

            m_textGoalItems[i] = m_imageGoalItemBacks[i].transform.FindChild("ItemNum").GetComponent<TextMeshProUGUI>();
            m_clearCheck[i] = m_imageGoalItemBacks[i].transform.FindChild("Clear").gameObject;
        }
        
        m_topPanelTrans = transform.FindChild("Top");
        m_moveUIAnimator = transform.FindChild("Top/MoveBack").GetComponent<Animator>();

        m_moveText = transform.FindChild("Top/MoveBack/Text").GetComponent<TextMeshProUGUI>();

        m_StarRateTransform = transform.FindChild("Top/ScoreLayout/StarRate").GetComponent<RectTransform>();

        m_starTransform = new RectTransform[3];
        m_starObject = new GameObject[3];
        for (int i = 0; i < 3; ++i)
        {
            // Each star marker holds a ScoreImage child that is shown once its score threshold is
            // reached.
            m_starTransform[i] = (m_StarRateTransform.FindChild("StarRate" + i)).GetComponent<RectTransform>();
            m_starObject[i] = (m_starTransform[i].FindChild("ScoreImage")).gameObject;

        }

        for(int i = 0; i < 5; ++i)
        {
            m_inGameItemToggles[i] = transform.FindChild("Bottom/ItemLayOut/ItemToggle" + i).GetComponent<Toggle>();
            m_textInGameItemCount[i] = m_inGameItemToggles[i].transform.FindChild("Background/Label").GetComponent<TextMeshProUGUI>();

            m_checkParticles[i] = m_inGameItemToggles[i].transform.FindChild("Background/CircleParticle").gameObject;

            // Toggle i pairs with item info entry i + 1 and item type 1 + i, as in the handlers
            // below.
            m_inGameItemSprites[i] = m_inGameItemToggles[i].transform.FindChild("Background/Image/Image").GetComponent<Image>().sprite;

            //잠금 해제 전에는 비활성화
            if (PelbeLor.Library.TMonoSingleton<StageEditorManager>.Instance == null &&
    ClientDataManager.Instance.MaxPlayAbleStage < PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.ItemInfoDataStorage.ItemInfoDataPack[i + 1].UnlockStageNum)
            {
                // Reached only outside the stage editor when the player's MaxPlayAbleStage is
                // below the item's UnlockStageNum; e.g. unlock stage 20 with max stage 15 locks
                // the toggle, resizes its graphic to native size, centers it and hides its count.
                m_inGameItemToggles[i].interactable = false;
                m_inGameItemToggles[i].targetGraphic.SetNativeSize();
                m_inGameItemToggles[i].targetGraphic.rectTransform.anchoredPosition = new Vector2(0f, 0f);
                m_textInGameItemCount[i].gameObject.SetActive(false);
            }
        }

        for(int i = 0; i < 6; ++i)
        {
            // Button i stands for TileColorInfo value i + 2, matching OnClickPaintColor and
            // SelectedTileColor.
            m_paintColorButtons[i] = transform.FindChild("ColorSelectPanel/Button"+i).gameObject;
        }
        m_dummyColorObject = transform.FindChild("ColorSelectPanel/Dummy").gameObject;

        m_scoreSlider = transform.FindChild("Top/ScoreLayout/ScoreSlider").GetComponent<RectTransform>();

        m_colorPaintAnimator = transform.FindChild("ColorSelectPanel").GetComponent<Animator>();

        m_textInGameScore = transform.FindChild("Top/ScoreLayout/Score").GetComponent<TextMeshProUGUI>();
        // The score text starts at "0" and later shows the score with group separators from
        // UpdateStarRate.
        m_textInGameScore.text = "0";

        m_itemDisablePanel = transform.FindChild("Bottom/ItemLayOut/ItemDisablePanel");
        m_itemText = m_itemDisablePanel.transform.FindChild("TopDisable/Text").GetComponent<TextMeshProUGUI>();
        m_itemImage = m_itemDisablePanel.transform.FindChild("TopDisable/ItemImage").GetComponent<Image>();

        m_menuDisableBack = transform.FindChild("Bottom/InGameButtons/MenuTouchDisabled").GetComponent<Button>();

        m_moveAlertPanelAni = transform.FindChild("RemainMoveAlert").GetComponent<Animator>();

        m_moveCountPlusEffect = transform.FindChild("MoveCountPlusEffect").GetComponent<Animator>();

        m_noskillButton = transform.FindChild("Bottom/SkillBack/NoSkill").GetComponent<Image>();
        m_skillButtonBack = transform.FindChild("Bottom/SkillBack/Button").GetComponent<Image>();
        m_skillActiveEffect = transform.FindChild("Bottom/SkillBack/GlowEffect").GetComponent<Image>();
        m_skillActiveEffect2 = transform.FindChild("Bottom/SkillBack/Button/GlowEffect2").GetComponent<Image>();
        m_skillActiveEffect3 = transform.FindChild("Bottom/SkillBack/GlowEffect3").GetComponent<Image>();
        m_skillBack = transform.FindChild("Bottom/SkillBack").GetComponent<Image>();
        m_skillTarget = transform.FindChild("Bottom/SkillBack/TargetBack/Target").GetComponent<Image>();
        m_skillImage = transform.FindChild("Bottom/SkillBack/TargetBack/SkillImage").GetComponent<Image>();

        m_characterBonusNotification = transform.FindChild("Top/CharacterBonus").GetComponent<Animator>();
        m_characterBonusNotiPercentage = transform.FindChild("Top/CharacterBonus/Point").GetComponent<TextMeshProUGUI>();
        // Stays hidden until ShowCharacterScoreBonusNotification turns it on.
        m_characterBonusNotification.gameObject.SetActive(false);

    }

    //----------------------------------------------------------------------
    //	Name        : Close
    //	Description : UIBase virtual Method 
    //	Argument    : None
    //	return      : None
    //----------------------------------------------------------------------
    public override void Close()
    {
        base.gameObject.SetActive(false);
    }

    //----------------------------------------------------------------------
    //	Name        : Open
    //	Description : UIBase virtual Method 
    //	Argument    : None
    //	return      : None
    //----------------------------------------------------------------------
    public override void Open()
    {
        // Goal, star and move state is rebuilt while the screen is still inactive; the item
        // toggles are reset only after it is shown.
        setInitInfo();
        base.gameObject.SetActive(true);

        UpdateSetItemInfo();
    }

    //----------------------------------------------------------------------
    //	Name        : Dispose
    //	Description : UIBase virtual Method 
    //	Argument    : None
    //	return      : None
    //----------------------------------------------------------------------
    public override void Dispose()
    {

    }

    //----------------------------------------------------------------------
    //	Name		:	GetUIType
    //	Description	:	UIBase virtual Method 
    //	Argument	:	None
    //	return		:	UIType
    //----------------------------------------------------------------------
    public override UIType GetUIType()
    {
        return UIType.kGame;
    }

    /// <summary>
    /// The alert panel's visibility and the move counter's animation state both follow the flag, so
    /// the two always switch together.
    /// </summary>
    public void SetMoveAlert(bool isAlertActivate)
    {
        m_moveAlertPanelAni.gameObject.SetActive(isAlertActivate);
        if(isAlertActivate)
        {
            m_moveUIAnimator.Play(AnimatorHash.Alert);
        }
        else
        {
            m_moveUIAnimator.Play(AnimatorHash.Idle);
        }
    }

    public void ShowMoveCountPlusEffect()
    {
        m_moveCountPlusEffect.gameObject.SetActive(true);
    }

    private void setInitInfo()
    {
        // All goal lookups later in the class read this dictionary, so Open must run before
        // UpdateGameGoal or GetGoalImagePosition.
        m_clearConditionDictionary = TMonoSingleton<GameManager>.Instance.m_clearConditionChecker.m_clearCondition.m_clearConditionDictionary;

        SetMoveAlert(false);

        m_moveCountPlusEffect.gameObject.SetActive(false);

        // All four slots are hidden first so slots beyond the number of conditions stay hidden,
        // and their clear marks from a previous stage are removed.
        for (int i = 0; i < 4; ++i)
        {
            m_imageGoalItemBacks[i].gameObject.SetActive(false);
            m_clearCheck[i].gameObject.SetActive(false);
            m_textGoalItems[i].gameObject.SetActive(true);
        }
        if (m_clearConditionDictionary != null)
        {
            int index = 0;
            // At most four conditions fit; a fifth entry would index past the four-slot arrays.
            // The goal icon and its inner image share the sprite for the condition key.
            foreach (KeyValuePair<int, int> item in m_clearConditionDictionary)
            {
                m_imageGoalItemBacks[index].sprite = SpriteManager.Instance.GetClearTileSprite(item.Key);
                m_imageGoalItems[index].sprite = m_imageGoalItemBacks[index].sprite;

                m_textGoalItems[index].text = item.Value.ToString();
                m_imageGoalItemBacks[index].gameObject.SetActive(true);
                index++;
            }
        }

        // Each marker is placed at its threshold's share of the bar width; e.g. Star1Score 1000,
        // StarMaxScore 5000 and a 300-wide bar put star 1 at x = 60, keeping its current y.
        m_starTransform[0].anchoredPosition = new Vector2((float)GameManager.Instance.CurrentStage.Star1Score / (float)TMonoSingleton<GameManager>.Instance.CurrentStage.StarMaxScore * m_StarRateTransform.sizeDelta.x,
                                                            m_starTransform[0].localPosition.y);
        m_starTransform[1].anchoredPosition = new Vector2((float)GameManager.Instance.CurrentStage.Star2Score / (float)TMonoSingleton<GameManager>.Instance.CurrentStage.StarMaxScore * m_StarRateTransform.sizeDelta.x, m_starTransform[1].localPosition.y);
        m_starTransform[2].anchoredPosition = new Vector2((float)GameManager.Instance.CurrentStage.Star3Score / (float)TMonoSingleton<GameManager>.Instance.CurrentStage.StarMaxScore * m_StarRateTransform.sizeDelta.x, m_starTransform[2].localPosition.y);

        for (int i = 0; i < 3; ++i)
        {
            m_starObject[i].SetActive(false);
        }

        // The slider starts at zero width and hidden; UpdateStarRate shows it on the first score
        // change.
        m_scoreSlider.sizeDelta = new Vector2(0f, m_scoreSlider.sizeDelta.y);
        m_scoreSlider.gameObject.SetActive(false);
        m_moveText.text = TMonoSingleton<GameManager>.Instance.m_clearConditionChecker.m_remainMoves.ToString();
    }

    public void UpdateItemCount()
    {
        // Item count labels are read from the user's item store using type 1 + i for toggle i.
        for(int i = 0; i < 5; ++i)
        {
            m_textInGameItemCount[i].text = ClientDataManager.Instance.GetUserItemCount( (IngameItemType)(1 + i) ).ToString();
        }
    }

    /// <summary>
    /// Slot 3 is the color changer item, so its paint panel is closed before its toggle is turned
    /// off.
    /// </summary>
    public void DIsableAllItemPanel()
    {
        for (int i = 0; i < 5; ++i)
        {        
            if(i == 3 && m_inGameItemToggles[i].isOn)
            {
                DisableColorPaintPanel();
            }

            m_inGameItemToggles[i].isOn = false;
            m_checkParticles[i].SetActive(false);
        }
    }
    /// <summary>
    /// Does the same reset as DIsableAllItemPanel and also refreshes each item's count label.
    /// </summary>
    public void UpdateSetItemInfo()
    {
        for (int i = 0; i < 5; ++i)
        {
            if (i == 3 && m_inGameItemToggles[i].isOn)
            {
                DisableColorPaintPanel();
            }

            m_inGameItemToggles[i].isOn = false;
            m_checkParticles[i].SetActive(false);
            m_textInGameItemCount[i].text = ClientDataManager.Instance.GetUserItemCount((IngameItemType)(1 + i)).ToString();
        }
    }
    /// <summary>
    /// With the default kind and color the key is passed to GetKey as none/none; a resulting key of
    /// 0 refreshes every slot, any other key only its matching slot.
    /// </summary>
    public void UpdateGameGoal(TileKind kind = TileKind.none, TileColorInfo color = TileColorInfo.none)
    {
        int key = ProtoBufClientData.ClearCondition.GetKey((int)kind, (int)color);
        int index = 0;

        foreach (KeyValuePair<int, int> item in m_clearConditionDictionary)
        {
            // Non-matching slots still advance the index so index stays equal to the slot the
            // entry was placed in by setInitInfo.
            if (key != 0 && item.Key != key)
            {
                index++;
                continue;
            }

            // Any change since the last call shakes the slot and plays the collect sound; since
            // prevCount starts at zero, a nonzero count shakes on its first update.
            if (item.Value != prevCount[index])
            {
                ShakeGameGoal(index);
                TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIGoalCollect);
            }
            prevCount[index] = item.Value;

            // Positive counts show the number; at zero or below the number is swapped for the
            // clear mark.
            if (item.Value > 0)
            {
                m_textGoalItems[index].text = item.Value.ToString();
            }
            else if (!m_clearCheck[index].gameObject.activeSelf)
            {
                m_textGoalItems[index].gameObject.SetActive(false);
                m_clearCheck[index].gameObject.SetActive(true);
                TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIGoalAchieved);
            }
            index++;
        }
    }

    public void ShakeGameGoal(int index)
    {
        // Fires the slot animator's Action trigger, the shake seen when a goal count changes.
        m_imageGoalAnimator[index].SetTrigger(AnimatorHash.Action);
    }

    public void UpdateStarRate()
    {
        // Score as a fraction of StarMaxScore, capped at 1; e.g. 3000 of 5000 gives 0.6, while
        // 6000 of 5000 is clamped to 1.
        float scoreRate = (float)PelbeLor.Library.TMonoSingleton<GameManager>.Instance.CurrentScore / (float)GameManager.Instance.CurrentStage.StarMaxScore;

        if(scoreRate > 1f)
        {
            scoreRate = 1f;
        }

        if(!m_scoreSlider.gameObject.activeSelf)
        {
            m_scoreSlider.gameObject.SetActive(true);
        }

        // Stopping the running animation first keeps two coroutines from writing the slider width
        // at once.
        if (m_scoreChangeCoroutine != null)
        {
            StopCoroutine(m_scoreChangeCoroutine);
        }

        m_scoreChangeCoroutine = StartCoroutine(linearScoreChange(scoreRate));

        // N0 adds group separators without decimals, e.g. 12345 shows as 12,345 in a culture using
        // commas.
        m_textInGameScore.text = string.Format( "{0:N0}", TMonoSingleton<GameManager>.Instance.CurrentScore);

        bool isSoundPlayed = false;

        // Stars are checked from highest to lowest so when one score jump passes several
        // thresholds only the highest new star plays its sound; e.g. jumping past Star2Score shows
        // stars 1 and 2 but plays only the Star2 sound.
        if (PelbeLor.Library.TMonoSingleton<GameManager>.Instance.CurrentScore >= GameManager.Instance.CurrentStage.Star3Score 
            && m_starObject[2].activeSelf == false)
        {
            m_starObject[2].SetActive(true);
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIIngameStar3);
            isSoundPlayed = true;
        }

        if (PelbeLor.Library.TMonoSingleton<GameManager>.Instance.CurrentScore >= GameManager.Instance.CurrentStage.Star2Score
            && m_starObject[1].activeSelf == false)
        {
            m_starObject[1].SetActive(true);

            if (isSoundPlayed == false)
            {
                TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIIngameStar2);
                isSoundPlayed = true;
            }
        }

        if (PelbeLor.Library.TMonoSingleton<GameManager>.Instance.CurrentScore >= GameManager.Instance.CurrentStage.Star1Score
            && m_starObject[0].activeSelf == false)
        {
            m_starObject[0].SetActive(true);

            if (isSoundPlayed == false)
            {
                TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIIngameStar1);
                isSoundPlayed = true;
            }
        }
    }

    /// <summary>
    /// Grows the slider from its current width toward scoreRate times the full width over limitTime
    /// seconds, one step per frame.
    /// </summary>
    IEnumerator linearScoreChange(float scoreRate, float limitTime = 0.2f)
    {
        float time = 0f;

        // Rates whose width would be 5 units or less leave the slider unchanged; e.g. 0.02 * 206.5
        // = 4.13 does nothing.
        if(scoreRate * m_kFullScoreSizeWidth > 5f)
        {
            if(scoreRate < 1f)
            {
                // The change is measured from the current width; e.g. current width 41.3 (rate
                // 0.2) and target 0.5 give deltaRate 0.3, moving toward 103.25.
                float deltaRate = scoreRate - m_scoreSlider.sizeDelta.x / m_kFullScoreSizeWidth;
                float currentSizeX = m_scoreSlider.sizeDelta.x;

                while (time < limitTime)
                {
                    time += Time.deltaTime;
                    m_scoreSlider.sizeDelta = new Vector2(currentSizeX + time / limitTime * deltaRate * m_kFullScoreSizeWidth,
                                                                m_scoreSlider.sizeDelta.y);
                    yield return null;
                }
            }
            else
            {
                // A full rate skips the animation and sets the full width at once.
                m_scoreSlider.sizeDelta = new Vector2(m_kFullScoreSizeWidth, m_scoreSlider.sizeDelta.y);
            }
        }
    }
    
    public void UpdateMoveText()
    {
        m_moveText.text = TMonoSingleton<GameManager>.Instance.m_clearConditionChecker.m_remainMoves.ToString();

        // The alert starts only when the count is exactly 5 and the stage is not cleared, also
        // putting the character into its worry animation and playing the alert sound; above 5 it
        // is turned off, and below 5 it is left as it is.
        if (PelbeLor.Library.TMonoSingleton<GameManager>.Instance.m_clearConditionChecker.m_remainMoves == 5 && !PelbeLor.Library.TMonoSingleton<GameManager>.Instance.m_clearConditionChecker.IsCleared())
        {
            SetMoveAlert(true);

            TMonoSingleton<GameManager>.Instance.PlayCharacterAnimation(AnimatorHash.Worry);
            TMonoSingleton<GameManager>.Instance.SetCharacterAnimationBool(AnimatorHash.Worry, true);

            PelbeLor.Library.TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIIngameMoveAlert);
        }
        else if (TMonoSingleton<GameManager>.Instance.m_clearConditionChecker.m_remainMoves > 5)
        {
            SetMoveAlert(false);
        }

    }

    /// <summary>
    /// The pause popup opens only while the game is in Playing state and accepting input.
    /// </summary>
    public void OnClickExit()
    {
        if (TMonoSingleton<GameManager>.Instance.GameState != GameState.Playing)
        {
            return;
        }

        if(!TMonoSingleton<GameManager>.Instance.Inputable)
        {
            return;
        }

        TMonoSingleton<UIManager>.Instance.Open( UIType.kPausePopUp, 0);
    }

    public void setQuitLevelMessagePopUp()
    {
    }

    /// <summary>
    /// Always reports the back press as handled. An open item disable panel cancels the item first,
    /// even outside Playing state; otherwise nothing happens outside Playing or while input is
    /// blocked, and the pause popup opens.
    /// </summary>
    public override bool OnBackPressed()
    {
        if (TMonoSingleton<GameManager>.Instance.GameState != GameState.Playing && !m_itemDisablePanel.gameObject.activeSelf)
        {
            return true;
        }

        if (!TMonoSingleton<GameManager>.Instance.Inputable)
        {
            return true;
        }

        if (m_itemDisablePanel.gameObject.activeSelf)
        {
            cancelItemUse();
            return true;
        }

        TMonoSingleton<UIManager>.Instance.Open(UIType.kPausePopUp, 0);
        return true;

    }


    /// <summary>
    /// The handler's flag means disabled, so it is inverted before passing to SoundManager; the
    /// same holds for OnClickFX.
    /// </summary>
    public void OnClickBGM(bool isDisable)
    {
        TMonoSingleton<SoundManager>.Instance.SetBGM(!isDisable);
    }

    public void OnClickFX(bool isDisable)
    {
        TMonoSingleton<SoundManager>.Instance.SetFX(!isDisable);
    }

    public void OnChangeMenu()
    {
        if(!TMonoSingleton<GameManager>.Instance.Inputable)
        {
            return;
        }

    }

    /// <summary>
    /// Called when item toggle index changes; turning on shows the item's description panel and, if
    /// the player owns the item, starts it in GameManager.
    /// </summary>
    public void OnChangeInGameItem(int index)
    {
        if(!TMonoSingleton<GameManager>.Instance.Inputable)
        {
            return;
        }

        if(m_inGameItemToggles[index].isOn)
        {
            m_checkParticles[index].SetActive(true);
            OnDisablePanelItemInfo(index);

            // Owned count is read with item type 1 + index; cases 0 to 4 map to drill, random box,
            // color clear, color changer and shuffle.
            if(ClientDataManager.Instance.GetUserItemCount((IngameItemType)(1 + index)) > 0)
            {
                TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.BoosterSelect);

                switch (index)
                {
                    case 0:
                        TMonoSingleton<GameManager>.Instance.UseIngameItemDrill();
                        break;
                    case 1:
                        TMonoSingleton<GameManager>.Instance.UseIngameItemRandomBox();
                        break;
                    case 2:
                        TMonoSingleton<GameManager>.Instance.UseIngameItemColorClear();
                        break;
                    case 3:
                        TMonoSingleton<GameManager>.Instance.UseIngameItemColorChanger();
                        break;
                    case 4:
                        TMonoSingleton<GameManager>.Instance.UseIngameItemShuffle();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Without the item, a buy popup for item 1 + index is opened and the toggle is
                // turned back off; the cast yields null if the opened UI is another type.
                UIBuyItemPopUp popUp = TMonoSingleton<UIManager>.Instance.Open(UIType.kBuyItemPopUp) as UIBuyItemPopUp;

                if(popUp != null)
                {
                    popUp.SetItemInfo(BPProtocol.RewardType.kItem, 1+index, UIType.kInvalid);
                }

                m_inGameItemToggles[index].isOn = false;
            }
        }
        else
        {
            // Turning a toggle off cancels whatever item GameManager has in use.
            TMonoSingleton<GameManager>.Instance.CancelItemUse();
        }
    }

    public void OnChangeToggles(bool isOn)
    {
        if(!isOn)
        {
            // Only the off transition cancels; turning on is handled by OnChangeInGameItem.
            cancelItemUse();
        }
    }

    /// <summary>
    /// Closes the paint panel if open, cancels the item in GameManager, plays the deselect sound
    /// and resets every toggle, particle and the disable panel.
    /// </summary>
    private void cancelItemUse()
    {
        if(m_isOnColorPaint)
        {
            DisableColorPaintPanel();
        }
        TMonoSingleton<GameManager>.Instance.CancelItemUse();
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.BoosterDeselect);

        for (int i = 0; i < 5; ++i)
        {
            m_checkParticles[i].SetActive(false);
            m_inGameItemToggles[i].isOn = false;
            OffDisablePanelItem();
        }
    }

    private void OnDisablePanelItemInfo(int index)
    {
        // Moving the toggle and its parent to last sibling draws them after the other UI children,
        // above the disable panel.
        m_inGameItemToggles[index].transform.parent.SetAsLastSibling();
        m_inGameItemToggles[index].transform.SetAsLastSibling();

        // Description text comes from the string table using the DescriptionID of item entry index
        // + 1.
        m_itemText.text = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(TMonoSingleton<LogicDataManager>.Instance.ItemInfoDataStorage.ItemInfoDataPack[index+1].DescriptionID);

        Color itemColor = Color.white;

        // Each of the five item slots gets its own fixed text color; other indexes keep white.
        if (index == 0)
        {
            itemColor = new Color(0.99215686f, 0.34117648f, 0.59607846f);
        }
        else if (index == 4)
        {
			itemColor = new Color(0.99215686f, 0.3882353f, 0.21176471f);
        }
        else if(index == 1)
        {
			itemColor = new Color(0.99607843f, 0.7137255f, 0.24313726f);
        }
        else if(index == 2)
        {
			itemColor = new Color(0.7529412f, 0.35686275f, 0.8627451f);
        }
        else if(index == 3)
        {
			itemColor = new Color(0.11764706f, 0.8039216f, 0.9137255f);
        }
        m_itemText.color = itemColor;
        m_itemImage.sprite = m_inGameItemSprites[index];
        m_itemImage.SetNativeSize();
        // The icon is set to its sprite's native size and then scaled by 1.3 in x and y.
        m_itemImage.transform.localScale = new Vector3(1.3f, 1.3f, 1f);

        m_itemDisablePanel.gameObject.SetActive(true);
    }

    private void OffDisablePanelItem()
    {
        // The panel is moved to last sibling before hiding so it is again drawn after its siblings
        // when next shown.
        m_itemDisablePanel.SetAsLastSibling();
        m_itemDisablePanel.gameObject.SetActive(false);
    }

    public void OnClickPaintColor(int index)
    {
        if(!TMonoSingleton<GameManager>.Instance.Inputable)
        {
            return;
        }

        // Button index maps to TileColorInfo index + 2, e.g. button 0 gives value 2; the
        // GameManager coroutine runs on this component, so it stops if this object is deactivated.
        StartCoroutine(TMonoSingleton<GameManager>.Instance.ChangeTargetColor((TileColorInfo)(index + 2)));
    }
    
    public void SelectedTileColor(TileColorInfo cInfo)
    {
        // All six buttons are shown, then the tile's current color is hidden; e.g. value 5 hides
        // Button3. Values below 2 or above 7 fall outside the array.
        for(int i = 0; i < 6; ++i)
        {
            m_paintColorButtons[i].SetActive(true);
        }
        m_paintColorButtons[(int)cInfo - 2].SetActive(false);

        if(!m_isOnColorPaint)
        {
            m_colorPaintAnimator.SetBool(m_kIsColorPaintAppear, true);

            // When the tutorial screen is active it is told the color step has started, once per
            // opening of the panel.
            if(((UITutorial)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kTutorial)).IsActive())
            {
                ((UITutorial)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kTutorial)).setColorTutorial(true);
            }
        }
        m_isOnColorPaint = true;
    }
    
    private void DisableColorPaintPanel()
    {
        // The dummy object is hidden each call, while the animator bool is cleared only if the
        // panel was open.
        SetActiveDummy(false);
        if (m_isOnColorPaint)
        {
            m_colorPaintAnimator.SetBool(m_kIsColorPaintAppear, false);
        }

        m_isOnColorPaint = false;
    }

    public void SetActiveDummy(bool isActive)
    {
        m_dummyColorObject.SetActive(isActive);
    }

    public void SetGoalImageActive(bool active)
    {
        // Toggles the common parent of the goal slots, hiding or showing all four together.
        m_imageGoalItemBacks[0].transform.parent.gameObject.SetActive(active);
    }

    public Sprite GetGoalImage(int index)
    {
        return m_imageGoalItems[index].sprite;
    }


    public Vector3 GetGoalImagePosition(int index)
    {
        return m_imageGoalItemBacks[index].transform.position;
    }

    /// <summary>
    /// Color changer and time bomb tiles first look for their own goal and fall back to the normal
    /// tile goal of the same color when none matches.
    /// </summary>
    public Vector3 GetGoalImagePosition(Tile tile)
    {
        if (tile.m_kind == TileKind.normal_colorchanger
            || tile.m_kind == TileKind.normal_timebomb)
        {
            var pos = GetGoalImagePosition(tile.m_kind, tile.m_colorInfo);
            if (pos == Vector3.zero)
            {
                pos = GetGoalImagePosition(TileKind.normal, tile.m_colorInfo);
            }
            return pos;
        }
        return GetGoalImagePosition(tile.m_kind, tile.m_colorInfo);
    }

    /// <summary>
    /// Returns the position of the first slot whose key matches the kind and color, or the kind
    /// with any color; Vector3.zero means no goal matches.
    /// </summary>
    public Vector3 GetGoalImagePosition(TileKind kind, TileColorInfo colorInfo)
    {
        int key = ProtoBufClientData.ClearCondition.GetKey((int)kind, (int)colorInfo);

        int keyAll = ProtoBufClientData.ClearCondition.GetKey((int)kind, (int)TileColorInfo.none);

        int index = 0;

        foreach (KeyValuePair<int, int> item in m_clearConditionDictionary)
        {
            // Slots are checked in dictionary order, so an any-color goal listed before the
            // exact-color goal is returned first.
            if(item.Key == key)
            {
                return m_imageGoalItemBacks[index].transform.position;
            }
            else if(item.Key == keyAll)
            {
                return m_imageGoalItemBacks[index].transform.position;
            }
            index++;
        }
        return Vector3.zero;
    }

    public Vector3 GetGoalCenterPosition()
    {
        // The parent of slot 0 is the goal container, so this is the center of all goal slots.
        return m_imageGoalItemBacks[0].transform.parent.position;
    }

    public Vector3 GetRemainMovePos()
    {
        return m_moveText.transform.position;
    }

    /// <summary>
    /// Fill is current over max, e.g. 3 of 4 gives 0.75; a max of 0 shows an empty gauge instead of
    /// dividing by zero.
    /// </summary>
    public void UpdateSkill(int current, int max)
    {
        if(max == 0)
        {
            m_skillButtonBack.fillAmount = 0;
        }
        else
        {
            m_skillButtonBack.fillAmount = (float)current / (float)max;
        }
    }

    public void UpdateSkill(float value)
    {
        m_skillButtonBack.fillAmount = value;

        // At 1 or more the glow effects and skill icon replace the target icon and the ready sound
        // plays once; below 1 the view reverts.
        if(value >= 1)
        {
            if(skillSoundPlayed == false)
            {
                TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UISkillActivated);
                skillSoundPlayed = true;
            }
            m_skillActiveEffect.gameObject.SetActive(true);
            m_skillActiveEffect2.gameObject.SetActive(true);
            m_skillActiveEffect3.gameObject.SetActive(true);
            m_skillTarget.gameObject.SetActive(false);
            m_skillImage.gameObject.SetActive(true);
        }
        else
        {
            skillSoundPlayed = false;
            m_skillActiveEffect.gameObject.SetActive(false);
            m_skillActiveEffect2.gameObject.SetActive(false);
            m_skillActiveEffect3.gameObject.SetActive(false);
            m_skillTarget.gameObject.SetActive(true);
            m_skillImage.gameObject.SetActive(false);
        }
    }

    public void InactivateSkillButton()
    {
        // Disables the button and clears fill and effects, but leaves the target icon as it is.
        m_skillButtonBack.GetComponent<Button>().interactable = false;
        m_skillButtonBack.fillAmount = 0;
        m_skillActiveEffect.gameObject.SetActive(false);
        m_skillActiveEffect2.gameObject.SetActive(false);
        m_skillActiveEffect3.gameObject.SetActive(false);
        m_skillImage.gameObject.SetActive(false);
    }

    public void NoskillButton()
    {
        m_noskillButton.gameObject.SetActive(true);
        m_skillTarget.gameObject.SetActive(false);
    }

    public void UpdateSkill(Skill skill)
    {
        // Only manually invoked skills update the gauge; null or other invoke types leave it
        // unchanged.
        if(skill == null || skill.InvokeType != InvokeType.manual)
        {
            return;
        }

        UpdateSkill(skill.GetProgress());
    }

    public void UpdateSkill()
    {
        // Nothing updates when no character is selected.
        if(ClientDataManager.Instance.CurrentCharacter != null)
        {
            Skill skill = ClientDataManager.Instance.CurrentCharacter.Skill;

            UpdateSkill(skill);
        }
    }

    public void ActivateSkill()
    {
        // Skill activation is ignored while GameManager is not accepting input.
        if (!TMonoSingleton<GameManager>.Instance.Inputable)
        {
            return;
        }

        TMonoSingleton<GameManager>.Instance.SkillProcess();
    }

    public void SkillUIInitialize()
    {
        Character character = ClientDataManager.Instance.GetCurrentCharacter();

        // Without a character the no-skill view is shown and the button is disabled.
        if (character == null)
        {
            NoskillButton();
            InactivateSkillButton();
            return;
        }

        var characterdata = TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.GetCharacterData(character.m_id);
        var skilldata = TMonoSingleton<LogicDataManager>.Instance.SkillDataStorage.GetSkillData(characterdata);


        Sprite sprite = null;
        if (characterdata != null)
        {
            sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillTargetSprite(characterdata.type);
        }

        // A missing target sprite shows the no-skill icon, and the skill image sprite is set only
        // when a target sprite was found.
        if (sprite == null)
        {
            m_skillTarget.sprite = TMonoSingleton<SpriteManager>.Instance.NoSkillIcon;
        }
        else
        {
            m_skillTarget.sprite = sprite;
            if (skilldata != null)
            {
                m_skillImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillSprite(skilldata.skillIcon);
            }
        }

        m_skillImage.gameObject.SetActive(false);

        // Without skill data the button is disabled and the target icon is drawn at half opacity.
        if (skilldata == null)
        {
            NoskillButton();
            InactivateSkillButton();
            m_skillTarget.color = new Color(1f, 1f, 1f, 0.5f);
        }
        else if (skilldata.invokeType == InvokeType.start
            || skilldata.invokeType == InvokeType.turn)
        {
            // Skills invoked at start or per turn cannot be pressed, so the button is disabled and
            // its backing greyed.
            InactivateSkillButton();
            m_skillBack.color = new Color(0.5f, 0.5f, 0.5f, 1f);
        }
    }


    public void OnClickComment()
    {
        // The comment panel is found by scene path on each call, and its input is cleared before
        // it opens.
        Transform trCanvasOverUI = GameObject.Find("UI Root/CanvasOverUI").transform;
        var inputField = trCanvasOverUI.FindChild("UIComment/Input").GetComponent<TMP_InputField>();

        inputField.text = string.Empty;

        trCanvasOverUI.FindChild("UIComment").gameObject.SetActive(true);
    }
    public void SendClickComment()
    {
        Transform trCanvasOverUI = GameObject.Find("UI Root/CanvasOverUI").transform;

        var inputField = trCanvasOverUI.FindChild("UIComment/Input").GetComponent<TMP_InputField>();

        // Empty input skips logging; text of only spaces still passes both checks.
        if (!inputField.text.Equals(string.Empty)
            && !string.IsNullOrEmpty(inputField.text))
        {
            int remainTileCount = 0;
            int remainVirusCount = 0;
            int remainColorChangerCount = 0;
            int remainTimeBombCount = 0;

            // Remaining tile, virus, color changer and time bomb counts are read to send with the
            // comment.
            GameManager.Instance.m_clearConditionChecker.GetRemainClearConditionCount(out remainTileCount, out remainVirusCount, out remainColorChangerCount, out remainTimeBombCount);

            GoogleAnalyticsBP.LogStageProgress(
                StageManager.Instance.CurrentStageType
                , GameManager.Instance.m_useStartItemMissile
                , GameManager.Instance.m_useStartItemBomb
                , GameManager.Instance.m_useStartItemColorCube
                , GameManager.Instance.m_oneClearItemUseCount
                , GameManager.Instance.m_colorClearItemUseCount
                , GameManager.Instance.m_colorChangerItemUseCount
                , GameManager.Instance.m_shuffleItemUseCount
                , GameManager.Instance.m_itemCreateUseCount
                , GameManager.Instance.CurrentStage.Number
                , "의견"
                , GameManager.Instance.m_remainMovesForAnalytics
                , GameManager.Instance.CurrentScore
                , GameManager.Instance.CurrentStarRate
                , GameManager.Instance.m_addMoveCount
                , (int)(Time.time - GameManager.Instance.m_gameStartTime)
                , remainTileCount
                , remainVirusCount
                , remainColorChangerCount
                , remainTimeBombCount
                , inputField.text);
        }

        // The comment panel closes whether or not anything was logged.
        trCanvasOverUI.FindChild("UIComment").gameObject.SetActive(false);
    }

    public void onClickCommentCancelButton()
    {
        Transform trCanvasOverUI = GameObject.Find("UI Root/CanvasOverUI").transform;

        trCanvasOverUI.FindChild("UIComment").gameObject.SetActive(false);
    }

    public void ShowCharacterScoreBonusNotification( int bonusRate )
    {
        // Formats the bonus as a signed percentage, e.g. 15 shows "+15%"; moving it to last
        // sibling draws it above the other top-panel elements.
        m_characterBonusNotiPercentage.text = string.Format("+{0}%" , bonusRate);
        m_characterBonusNotification.gameObject.SetActive(true);
        m_characterBonusNotification.transform.SetAsLastSibling();

        PelbeLor.Library.TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UICharacterBonusBegin);
    }

    public void ShowCantUseSkillAnimation()
    {
        // Plays the skill backing's CantSelect animation state with the failure sound.
        m_skillBack.GetComponent<Animator>().Play( AnimatorHash.CantSelect );

        PelbeLor.Library.TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UISkillFailure);
    }
}
