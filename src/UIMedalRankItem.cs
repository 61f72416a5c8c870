/*
 * Ranking rows for the medal leaderboard. UIMedalRankData holds one entry, and
 * UIMedalRankItem.Setup binds it at its list position to rank badge, score, name, level, avatar
 * and character art. A null FriendInfo marks the local player's own row: values come from
 * ClientDataManager and every friend button is hidden. For friends, the send-heart and user-home
 * buttons call into SPASSNSManager, BPNetworkManager and SceneManager.
 */
using System;
using System.Collections.Generic;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using UnityEngine.UI;
using TextMesh = TMPro.TextMeshProUGUI;

using UnityObject = UnityEngine.Object;

public class UIMedalRankData
{
    /// <summary>
    /// Null for the local player. Setup and the click handlers branch on this.
    /// </summary>
    public FriendInfo FriendInfo;
    public string UserName;
    public int StarScore;
    public Texture UserTexture;

    public UIMedalRankData(string name, int starScore, Texture userTexture, FriendInfo fInfo = null)
    {
        UserName = name;
        StarScore = starScore;
        UserTexture = userTexture;
        FriendInfo = fInfo;
    }
}
    

public class UIMedalRankItem : PooledScrollRectElement<UIMedalRankData>
{    
    [SerializeField] TextMesh m_textMedalCount;
    [SerializeField] private Text m_textUserName;
    [SerializeField] private TextMesh m_textRank;
    [SerializeField] TextMesh m_textLevel;
    [SerializeField] RawImage m_userImage;
    [SerializeField] Image m_imageCharacter;
    [SerializeField] private Image m_imageRank;
    [SerializeField] private Sprite[] m_rankBackSprite;
    [SerializeField] private GameObject m_buttonSendHeartGo;
    [SerializeField] private GameObject m_buttonDisableHeartGo;
    [SerializeField] private GameObject m_buttonUserHomeGo;

    private FriendInfo m_fInfo;

    /// <summary>
    /// Scale passed to BPUtillity.SetImageNativeSize for the character image.
    /// </summary>
    private float m_kCharacterScaleRate = 0.68f;
    
    public override void Setup(int placement, List<UIMedalRankData> allData)
    {
        if (placement < 0 || placement >= allData.Count)
            return;

        m_fInfo = allData[placement].FriendInfo;
        m_textRank.text = (placement + 1).ToString();

        // The number is shown only from fourth place on. Placements 0 to 2 get their own badge
        // sprite and all later ones share index 3, so m_rankBackSprite needs at least four
        // entries.
        m_textRank.gameObject.SetActive(placement >= 3);
        
        m_imageRank.sprite = placement < 3 ? m_rankBackSprite[placement] : m_rankBackSprite[3];

        m_textMedalCount.text = allData[placement].StarScore.ToString();
        m_textUserName.text = $"{allData[placement].UserName}";
        // The level shows the friend's last cleared stage, or the player's own stage for their
        // row.
        m_textLevel.text = $"Lv.{(m_fInfo != null ? m_fInfo.LastClearStage : ClientDataManager.Instance.LastClearedStage)}";
        m_userImage.texture = allData[placement].UserTexture;

        if (null == m_fInfo)
        {
            m_buttonUserHomeGo.SetActive(false);
            m_buttonSendHeartGo.SetActive(false);
            m_buttonDisableHeartGo.SetActive(false);

            m_imageCharacter.sprite =
                SpriteManager.Instance.GetCharacterSprite(ClientDataManager.Instance.CurrentCharacter.m_id);
        }
        else
        {
            // If the friend's current character is not among their CharacterInfos, Setup returns
            // here. The buttons and character image then keep what a previous binding set, and no
            // resizing is done.
            BPProtocol.CharacterInfo info = m_fInfo.CharacterInfos.Find(x => x.UID == m_fInfo.CurrentCharacter);
            if (null == info)
                return;

            // A heart can be sent only when the friend's UID is not already in
            // LifeSendFriendInfos.
            bool canSendHeart =
                (ClientDataManager.Instance.LifeSendInfo.LifeSendFriendInfos.Find(x => x.UID == m_fInfo.UID) ==
                 null);

            m_buttonUserHomeGo.SetActive(true);
            m_buttonDisableHeartGo.SetActive(!canSendHeart);
            m_buttonSendHeartGo.SetActive(canSendHeart);

            m_imageCharacter.sprite =
                SpriteManager.Instance.GetCharacterSprite(info.DataID);
        }

        // Runs after either branch so the new sprite gets its native size scaled by
        // m_kCharacterScaleRate.
        BPUtillity.SetImageNativeSize(m_imageCharacter, m_kCharacterScaleRate);
    }

    public void OnClickSendHeart()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        
        // The platform request targets the friend's PlatformUID, while the game server call below
        // uses their UID.
        List<string> fbIDList = new List<string>();
        fbIDList.Add(m_fInfo.PlatformUID);

        List<string> fUIDList = new List<string>();
        fUIDList.Add(m_fInfo.UID);

        string title = LogicDataManager.Instance.StringBagStorage.GetString("common.game.title");
        string message =
            string.Format(LogicDataManager.Instance.StringBagStorage.GetString("common.facebook.sendheart"),
                SPASSNSManager.Instance.MyName);

        // The game server life send happens only inside the platform request's callback. Only its
        // success handler swaps the row to the disabled-heart button.
        SPASSNSManager.Instance.AppReqeust(message, fbIDList, title,
            delegate
            {
                BPNetworkManager.Instance.SendPlatformLife(fUIDList,
                    () =>
                {
                    m_buttonSendHeartGo.SetActive(false);
                    m_buttonDisableHeartGo.SetActive(true);
                });
            });
    }

    public void OnClickUserHome()
    {
        // Rows for the local player have no FriendInfo, so the click does nothing there.
        if (null != m_fInfo)
        {
            SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
            
            // The selected friend must be stored before the scene change so the user home scene
            // can read it.
            ClientDataManager.Instance.SetSelectedFriend(m_fInfo);
            SceneManager.Instance.ChangeScene(SceneType.kUserHome, null);
        }
    }
}
