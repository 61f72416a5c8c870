/*
 * Drives a post-stage result screen with two panels: one shows the player passing a friend or NPC
 * in the stage ranking, and one shows the player beating a friend at a level. Callers fill one or
 * both panels through SetRankingUpInfo and SetBeatLevelInfo before Open. Those calls set flags
 * that choose which panel Open shows, and Close uses the same flags to step from the ranking-up
 * panel to the beat-level panel before returning to the main scene. OnClickShare posts to the SNS
 * feed and asks the server for the share reward, or falls back to a native share sheet.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelbeLor.Library;
using ElneFen.Logic;
using BPProtocol;

public class UIRankingUp : UIBase
{
    [SerializeField]
    TextMeshProUGUI m_textTitle;
    [SerializeField]
    TextMeshProUGUI m_textLevel;
    [SerializeField]
    TextMeshProUGUI m_textRankingShareRewardValue;
    [SerializeField]
    TextMeshProUGUI m_textBeatLevelShare;
    [SerializeField]
    TextMeshProUGUI m_textBeatLevelRewardValue;
    [SerializeField]
    TextMeshProUGUI m_textRankingUpShareDescription;
    [SerializeField]
    TextMeshProUGUI m_textBeatLevelShareDescription;
    [SerializeField]
    Text m_textRankMyName;
    [SerializeField]
    Text m_textFriendName;
    [SerializeField]
    TextMeshProUGUI m_textMyRank;
    [SerializeField]
    TextMeshProUGUI m_textFriendRank;
    [SerializeField]
    TextMeshProUGUI m_textMyScore;
    [SerializeField]
    TextMeshProUGUI m_textFriendScore;
    [SerializeField]
    Text m_textBeatLevelMyName;
    [SerializeField]
    Text m_textBeatLevelFriendName;

    [SerializeField]
    SpriteRenderer m_myProfileRenderer;
    [SerializeField]
    SpriteRenderer m_friendProfileRenderer;

    [SerializeField]
    RawImage m_rawImageMyProfile;
    [SerializeField]
    RawImage m_rawImageFriendProfile;

    [SerializeField]
    GameObject m_rankingUpPanelGo;
    [SerializeField]
    GameObject m_BeatLevelPanelGo;

    [SerializeField]
    Transform m_rankingUpMyCharacterPivot;
    [SerializeField]
    Transform m_rankingUpFriendCharacterPivot;
    [SerializeField]
    Transform m_beatLevelMyCharacterPivot;
    [SerializeField]
    Transform m_beatLevelFriendCharacterPivot;

    [SerializeField]
    private GameObject m_shareButton;
    [SerializeField]
    private GameObject m_disableShareButton;
    [SerializeField]
    private TextMeshProUGUI m_textshareRewardValue;
    [SerializeField]
    private GameObject m_shareRewardPanel;

    [SerializeField]
    private GameObject m_beatShareButton;
    [SerializeField]
    private GameObject m_beatDisableShareButton;
    [SerializeField]
    private TextMeshProUGUI m_beatTextshareRewardValue;
    [SerializeField]
    private GameObject m_beatShareRewardPanel;

    /// <summary>
    /// Set by the two Set...Info methods and cleared in Initialize, these flags decide which panel
    /// Open shows first and whether Close moves on to the beat-level panel.
    /// </summary>
    private bool m_showRankingUp;
    private bool m_showBeatLevel;
    /// <summary>
    /// True when the ranking-up opponent came from the NPC list, which turns OnClickShare to the
    /// native share path; OpenPanel(false) clears it again.
    /// </summary>
    private bool m_isNpc;

    private FriendInfo m_currentFriendInfo;
    private FriendInfo m_currentBeatLevelFriendInfo;

    /// <summary>
    /// Stage number from the last Set...Info call, sent with the server share message.
    /// </summary>
    private int m_stageNum;
    /// <summary>
    /// Grows by one on each createCharacter call and becomes that pivot's z, so successive pivots
    /// get z = 0, 1, 2, and so on; nothing shown resets it.
    /// </summary>
    private int m_zCount;

    /// <summary>
    /// Records which panel OpenPanel showed last, which picks the share message text, the friend to
    /// share with and which button set to disable after a reward.
    /// </summary>
    private bool m_isCurrentRankinupPanel;
    public override UIType GetUIType() { return UIType.kRankingUp; }
    public override void Dispose() { }
    public override bool OnBackPressed() { Close(); return true; }
    /// <summary>
    /// Both panel flags start off, so Open shows no panel unless a Set...Info call follows.
    /// </summary>
    public override void Initialize()
    {
        m_showBeatLevel = false;
        m_showRankingUp = false;
        m_textRankingShareRewardValue.text = string.Format("+{0}", TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.StageContinuePrice.ToString()); //계속하기
    }

    /// <summary>
    /// The ranking-up panel takes priority, and if neither flag is set only the root object is
    /// activated.
    /// </summary>
    public override void Open()
    {
        gameObject.SetActive(true);
        if (m_showRankingUp)
        {
            OpenPanel(true);
        }
        else if (m_showBeatLevel)
        {
            OpenPanel(false);
        }
    }

    /// <summary>
    /// Looks the opponent up by UID in the friends list first, then falls back to an NPC whose
    /// CurrentCharacter equals that UID, and fills the ranking-up panel's two columns.
    /// </summary>
    public void SetRankingUpInfo(int stageNum, int myRanking, int FriendRanking, ScoreInfo friendScoreInfo)
    {
        m_stageNum = stageNum;
        m_showRankingUp = true;
        var userName = friendScoreInfo.UID;
        m_textLevel.text = string.Format(string.Format(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.level.normal"), stageNum));
        m_currentFriendInfo = ClientDataManager.Instance.GetFriendsInfoList().Find(x => x.UID == userName);

        // Share controls are reset on every call, so the reward panel shows only if the branch
        // below turns it on.
        m_isNpc = false;
        m_shareButton.SetActive(true);
        m_disableShareButton.SetActive(false);
        m_shareRewardPanel.SetActive(false);

        if (m_currentFriendInfo == null)
        {
            m_currentFriendInfo = TMonoSingleton<NPCManager>.Instance.GetNPCList().Find(x => x.CurrentCharacter == userName);
            m_isNpc = true;
        }
        else
        {
            // The count is refreshed before the comparison: with a limit of 3, a count of 2 shows
            // the reward panel and a count of 3 leaves it hidden; NPC opponents never get it.
            ClientDataManager.Instance.UpdateShareCount();
            if(ClientDataManager.Instance.ShareCount < TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.ShareDailyLimit)
            {
                m_shareRewardPanel.SetActive(true);
            }
        }

        // If neither list matches, the friend column keeps whatever an earlier call put there.
        if (m_currentFriendInfo != null)
        {
            createCharacter(m_rankingUpFriendCharacterPivot , m_currentFriendInfo);
            m_textFriendRank.text = string.Format("{0}", FriendRanking);
            m_textFriendScore.text = string.Format("{0:N0}", friendScoreInfo.Score);
            // NPCs have no friend profile, so their character name and NPC profile texture are
            // used instead.
            m_textFriendName.text = !m_isNpc ? ClientDataManager.Instance.GetFriendName(m_currentFriendInfo, false) : m_currentFriendInfo.CurrentCharacter;
            m_rawImageFriendProfile.texture = !m_isNpc ? ClientDataManager.Instance.GetFriendTexture(m_currentFriendInfo, false) : TMonoSingleton<SpriteManager>.Instance.GetNPCProfileTexture(m_currentFriendInfo.CurrentCharacter);
        }

        createCharacter(m_rankingUpMyCharacterPivot);
        m_textMyRank.text = string.Format("{0}", myRanking);
        // My score is always read from PlayType.StageTypeNormal, whatever stage type was played.
        m_textMyScore.text = string.Format("{0:N0}", ClientDataManager.Instance.GetBestScore(PlayType.StageTypeNormal, stageNum));
        m_textRankMyName.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("ui.me");
        m_rawImageMyProfile.texture = ClientDataManager.Instance.getMyTexture();
        m_textRankingUpShareDescription.text = string.Format("{0}", TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("game.ui.beatlevel.description"));

        m_shareButton.SetActive(true);
    }

    /// <summary>
    /// Fills the beat-level panel for the given friend and shows its share reward panel only while
    /// today's share count is under the daily limit.
    /// </summary>
    public void SetBeatLevelInfo(int stageNum, FriendInfo fInfo)
    {
        m_stageNum = stageNum;
        m_showBeatLevel = true;
        m_currentBeatLevelFriendInfo = fInfo;

        m_beatShareButton.SetActive(true);
        m_beatDisableShareButton.SetActive(false);
        m_beatShareRewardPanel.SetActive(false);

        m_textLevel.text = string.Format(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.level.normal"), stageNum);

        var userName = fInfo.UID;

        if (fInfo != null)
        {
            createCharacter(m_beatLevelFriendCharacterPivot, fInfo);
            m_textBeatLevelFriendName.text = ClientDataManager.Instance.GetFriendName(fInfo, false);
            // Cuts a 77x77 sprite from the texture's lower-left corner with a centred pivot and 1
            // pixel per unit; the rect must lie inside the texture.
            m_friendProfileRenderer.sprite = Sprite.Create(ClientDataManager.Instance.GetFriendTexture(fInfo, false), new Rect(0, 0, 77, 77), new Vector2(0.5f, 0.5f), 1);
            ClientDataManager.Instance.UpdateShareCount();
            if(ClientDataManager.Instance.ShareCount < TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.ShareDailyLimit)
            {
                m_beatShareRewardPanel.SetActive(true);
            }
        }
        createCharacter(m_beatLevelMyCharacterPivot);
        m_textBeatLevelMyName.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("ui.me");
        string name = ClientDataManager.Instance.GetFriendName(fInfo, false);
        m_myProfileRenderer.sprite = Sprite.Create(ClientDataManager.Instance.getMyTexture(), new Rect(0, 0, 77, 77), new Vector2(0.5f, 0.5f), 1);
        m_textBeatLevelShareDescription.text = string.Format("{0}", TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("game.ui.beatlevel.description"));
    }

    /// <summary>
    /// Puts a fresh character prefab under a pivot: the player's current character when fInfo is
    /// null, otherwise the friend's equipped character, found by matching a CharacterInfo UID to
    /// the friend's CurrentCharacter. Only the first existing child is destroyed, and Destroy takes
    /// effect at the end of the frame.
    /// </summary>
    void createCharacter(Transform pivotTransform, FriendInfo fInfo = null)
    {
        if (pivotTransform.childCount > 0)
        {
            Destroy(pivotTransform.GetChild(0).gameObject);
        }
        BPProtocol.CharacterInfo characterInfo;
        if (fInfo == null)
        {
            characterInfo = new BPProtocol.CharacterInfo();
            characterInfo.DataID = ClientDataManager.Instance.CurrentCharacter.m_id;
        }
        else
        {
            characterInfo = fInfo.CharacterInfos.Find(x => x.UID == fInfo.CurrentCharacter);
        }

        var characterData = TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.GetCharacterData(characterInfo.DataID);

        GameObject characterGo = TMonoSingleton<SpriteManager>.Instance.GetCharacterPrefab(characterInfo.DataID);
        characterGo.transform.SetParent(pivotTransform);
        characterGo.transform.localScale = Vector3.one;
        // Characters whose data type is 4 are raised 0.3 units; missing data leaves the character
        // at the pivot origin.
        if(characterData != null)
        characterGo.transform.localPosition = characterData.type == 4 ? new Vector3(0, 0.3f,0) : Vector3.zero;
        else  characterGo.transform.localPosition =  Vector3.zero;
        // Each pivot gets its own z from the counter, so characters placed one after another sit
        // at different depths.
        pivotTransform.localPosition = new Vector3(pivotTransform.localPosition.x , pivotTransform.localPosition.y, m_zCount);
        // The prefab is moved to the EffectOverUI sorting layer so it draws above the UI panel.
        BPUtillity.SetSortingLayer(characterGo, SortingLayer.NameToID("EffectOverUI"));
        m_zCount++;
    }

    /// <summary>
    /// Shows exactly one of the two panels, sets the title and the share reward amount for it, and
    /// plays the Worry animation on the friend's character.
    /// </summary>
    public void OpenPanel(bool isRankingUp)
    {
        m_isCurrentRankinupPanel = isRankingUp;
        m_rankingUpPanelGo.SetActive(isRankingUp);
        m_BeatLevelPanelGo.SetActive(!isRankingUp);

        // Runs for either panel, so the ranking-up panel's disabled-share button is hidden each
        // time a panel is opened.
        m_disableShareButton.SetActive(false);

        if(isRankingUp)
        {
            m_textTitle.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("game.ui.rankup.title");
            // When no character is under the pivot, the animation is skipped.
            var friendAnimator = m_rankingUpFriendCharacterPivot.GetComponentInChildren<Animator>();
            if (friendAnimator != null)
                friendAnimator.Play(AnimatorHash.Worry);
            m_textshareRewardValue.text = string.Format("+{0}", TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.ShareRewardGold);
        }
        else
        {
            m_textTitle.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("game.ui.beatlevel.title");
            m_beatLevelFriendCharacterPivot.GetComponentInChildren<Animator>().Play(AnimatorHash.Worry);
            m_beatTextshareRewardValue.text = string.Format("+{0}", TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.ShareRewardGold);
            // Clearing the flag lets the beat-level share use the SNS feed even when the
            // ranking-up opponent was an NPC.
            m_isNpc = false;
        }
    }

    /// <summary>
    /// With both panels set, the first Close switches from ranking-up to beat-level; the next one,
    /// with the ranking-up panel now inactive, goes to the main scene.
    /// </summary>
    public override void Close()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        if (m_rankingUpPanelGo.activeSelf && m_showBeatLevel)
        {
            OpenPanel(false);
            return;
        }
        TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kMain);
    }

    /// <summary>
    /// Uses the SNS feed only when logged in and the opponent is not an NPC. After a feed share,
    /// the server message is sent only while the share count is under the daily limit, and its
    /// reply swaps the share button for its disabled twin and hides the reward panel.
    /// </summary>
    public void OnClickShare()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        var title = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.game.title");
        if (TMonoSingleton<SPASSNSManager>.Instance.IsLogin && !m_isNpc)
        {
            // Score and stage number come from StageManager's current stage, not from m_stageNum.
            var bestScore = ClientDataManager.Instance.GetBestScore(TMonoSingleton<StageManager>.Instance.CurrentStageType, TMonoSingleton<StageManager>.Instance.CurrentStageNum);
            var currentStageNum = TMonoSingleton<StageManager>.Instance.CurrentStageNum;

            string subject = m_isCurrentRankinupPanel ? string.Format(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.facebook.rankinup"), bestScore, currentStageNum, m_textFriendName.text) : string.Format(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.facebook.beatlevel"), currentStageNum, m_textBeatLevelMyName.text);

            var friendInfo = m_isCurrentRankinupPanel ? m_currentFriendInfo : m_currentBeatLevelFriendInfo;
            // With no friend for the current panel the method returns without sharing at all, and
            // the native fallback is not used.
            if (friendInfo == null) return;

            TMonoSingleton<SPASSNSManager>.Instance.FeedShare(title, subject, friendInfo, () =>
            {
                if(ClientDataManager.Instance.ShareCount < TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.ShareDailyLimit)
                {
                    TMonoSingleton<BPNetworkManager>.Instance.SendShareMessage(m_stageNum, () =>
                    {
                        if(m_isCurrentRankinupPanel)
                        {
                            m_shareButton.SetActive(false);
                            m_disableShareButton.SetActive(true);
                            m_shareRewardPanel.SetActive(false);
                        }
                        else
                        {
                            m_beatShareButton.SetActive(false);
                            m_beatDisableShareButton.SetActive(true);
                            m_beatShareRewardPanel.SetActive(false);
                        }
                        TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
                    });
                }
            });
        }
        else
        {
            // Requires a scene object named NativeShare that carries a NativeShare component.
            GameObject.Find("NativeShare").GetComponent<NativeShare>().Share(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.message.share"), string.Empty, string.Empty, title);
        }
    }

}
