/*
 * A single ranking row with separate friend and own-user layouts; SetUserInfo shows one of them.
 * Initialize must run first to find the UserImage child. Ranks 1 to 3 replace the number with a
 * medal sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelbeLor.Library;

public class UIRankUser : MonoBehaviour
{
    RawImage m_userImage;

    GameObject m_myRankBack;

    [SerializeField]
    TextMeshProUGUI m_textUserRank;

    [SerializeField]
    GameObject m_friendTrans;
    [SerializeField]
    GameObject m_myRankTrans;

    [SerializeField]
    Text m_textFriendName;
    [SerializeField]
    TextMeshProUGUI m_textFriendScore;

    [SerializeField]
    Text m_textMyName;
    [SerializeField]
    TextMeshProUGUI m_textMyScore;


    [SerializeField]
    Sprite[] m_rankingMedalSprites;

    [SerializeField]
    Image m_rankMedalImage;

    /// <summary>
    /// ランク ユーザー Initialize.
    /// </summary>
    public void Initialize()
    {
        // Looked up at runtime; the other references are serialized.
        m_userImage = transform.FindChild("UserImage").GetComponent<RawImage>();
        m_myRankBack = transform.FindChild("MyRankBack").gameObject;
    }

    /// <summary>
    /// Set user info
    /// </summary>
    /// <param name="rank"></param>
    /// <param name="userName"></param>
    /// <param name="score"></param>
    /// <param name="isMyRank"></param>
    /// <param name="userImage"></param>
    public void SetUserInfo(long rank, string userName, int score, bool isMyRank = false, Texture2D userImage = null)
    {
        m_userImage.texture = SpriteManager.Instance.DefaultUserTexture as Texture;

        if (userImage != null)
        {
            m_userImage.texture = userImage as Texture;
        }

        // Null or empty names fall back to "Temp User".
        if (userName == null || userName.Equals(string.Empty))
            userName = "Temp User";

        // Both layouts receive the name and score below, but only the active one is visible.
        m_friendTrans.SetActive(!isMyRank);
        m_myRankTrans.SetActive(isMyRank);
        
        // Comma Setting
        m_textUserRank.text = string.Format("{0:#,###0}", rank);

        // The #,###0 pattern groups thousands and keeps at least one digit: 1234567 shows
        // 1,234,567 and 0 shows 0. The rank text above uses it too.
        m_textFriendScore.text = string.Format("{0:#,###0}", score);
        m_textMyScore.text = string.Format("{0:#,###0}", score);

        m_textFriendName.text = userName;
        m_textMyName.text = userName;

        // Ranks 1, 2 and 3 index the medal array directly, so it needs at least four sprites.
        // Every other rank gets index 0, and its number text is shown again because rows are
        // reused.
        if(rank <= 3 && rank != 0)
        {
            m_textUserRank.gameObject.SetActive(false);
            m_rankMedalImage.sprite = m_rankingMedalSprites[rank];
        }
        else
        {
            m_rankMedalImage.sprite = m_rankingMedalSprites[0];
            m_textUserRank.gameObject.SetActive(true);
        }
    }

}
