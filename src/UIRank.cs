/*
 * Horizontal ranking strip for the current stage, built from a pool of UIRankUser rows under the
 * scroll content. Initialize creates seven inactive rows. ShowCurrentRank grows the pool to fit
 * the score list but never shrinks it, and hides any surplus rows. Open hides the rows and the
 * Facebook button, and shows a loading image when a server is used. SetCurrentStage asks
 * ClientDataManager for the current stage's scores. ShowCurrentRank fills the rows, hides the
 * loading image and scrolls to the user's entry.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using BPProtocol;
using TMPro;
using PelbeLor.Library;

public class UIRank : UIBase
{
  /// <summary>
  /// Rows created up front. Later lists longer than the pool add rows through createRankUser.
  /// </summary>
  private const int m_kBaseRankUserNum = 7;
	/// <summary>
	/// Current friends rank list.
	/// </summary>
    List<UIRankUser> m_currentRankList;

    Transform m_contentTrans;

    ScrollRect m_rankScrollRect;

    Transform m_faceBookButtonTransfofm;
    TextMeshProUGUI m_textFacebookButton;

    GameObject m_loadingImage;

    /// <summary>
    /// UIButton을 초기화 한다.
    /// </summary>
    public override void Initialize()
    {
        m_currentRankList = new List<UIRankUser>();
        m_contentTrans = transform.FindChild("PanelBack/RankScrollRect/ViewPort/Content");
        m_rankScrollRect = transform.FindChild("PanelBack/RankScrollRect").GetComponent<ScrollRect>();
        m_faceBookButtonTransfofm = transform.FindChild("PanelBack/RankScrollRect/ViewPort/Content/FaceBookButton");
        m_textFacebookButton = m_faceBookButtonTransfofm.FindChild("Text").GetComponent<TextMeshProUGUI>();
        m_loadingImage = transform.FindChild("ImgLoading").gameObject;

        for (int i = 0; i < m_kBaseRankUserNum; i++)
        {
            createRankUser();
        }
    }

    /// <summary>
    /// UIType
    /// </summary>
    /// <returns></returns>
    public override UIType GetUIType()
    {
        return UIType.kRank;
    }

    /// <summary>
    /// Dispose the UIRank.
    /// </summary>
    public override void Dispose()
    {

    }

    /// <summary>
    /// Close the popup window.
    /// </summary>
    public override void Close()
    {
        for(int i = 0;i < m_currentRankList.Count;i++)
        {
            m_currentRankList[i].gameObject.SetActive(false);
        }
        base.gameObject.SetActive(false);
        SendClosedEvent();
	}

    /// <summary>
    /// Open the popup window.
    /// </summary>
    public override void Open()
    {
        // Resets only when inactive, so calling Open on a visible panel leaves its rows as they
        // are.
        if (!base.gameObject.activeSelf)
        {
            for (int i = 0; i < m_currentRankList.Count; i++)
            {
                m_currentRankList[i].gameObject.SetActive(false);
            }

            //ランクステージこの始めはfacebook 招顔表示しません。
            m_faceBookButtonTransfofm.gameObject.SetActive(false);
            base.gameObject.SetActive(true);
            //サーバーに依存するときはロードマクヨウイメージ表示
            if (!TMonoSingleton<BPNetworkManager>.Instance.IsNoneServer)
            {
                m_loadingImage.SetActive(true);
            }
        }
    }

    public void SetCurrentStage()
    {
        // When the panel is hidden, the loading image is cleared and no score request is made.
        if (!this.gameObject.activeSelf)
        {
            //非表示にする場合、何もしない
            m_loadingImage.SetActive(false);
            return;
        }

        ClientDataManager.Instance.SetStageScoreList(TMonoSingleton<StageManager>.Instance.CurrentStageNum, true);
    }

    /// <summary>
    /// Show current stage's rank list.
    /// </summary>
	public void ShowCurrentRank(List<ScoreInfo> scoreList)
	{
        // The button reads as add-friend when logged in and as Facebook login otherwise.
        // OnClickFacebookButton branches on the same flag.
        m_textFacebookButton.text = TMonoSingleton<SPASSNSManager>.Instance.IsLogin ? LogicDataManager.Instance.StringBagStorage.GetString("main.ui.sidepanel.ranking.addfriend") : LogicDataManager.Instance.StringBagStorage.GetString("common.facebook.login");

        Texture2D currentTexture = null;

        if (scoreList != null)
        {
            string NPCName;

			// NPC List Count.
			int npcListCount = scoreList.Count - m_currentRankList.Count;

			// scrollRect currrent position.
			int scrollRectCurrentPosition = 0;

			// Create UIRankUser.
			if (npcListCount > 0)
			{
				// Extra rows needed: 12 scores with 7 rows creates 5. A zero or negative
				// difference creates none.
				for (int i = 0; i < npcListCount; i++)
					createRankUser();
			}

			// 1. loop score.count.
			// 1-1 if. this score info == me.
            // init isMyRank
            bool isMyRank = false;

            long rankNumber = 0;
			for (int i = 0; i < scoreList.Count; ++i)
			{
                // Rank is the 1-based list position, so the order of scoreList decides it.
                rankNumber = i + 1;
                isMyRank = false;

                // set NPC
                NPCName = scoreList[i].UID;

                currentTexture = null;

                if (ClientDataManager.Instance.UserUID.Equals(scoreList[i].UID))
                {
                    isMyRank = true;
                    // The user's index is kept for scrolling. If the user is absent, it stays 0
                    // and the strip scrolls to the start.
                    scrollRectCurrentPosition = i;

                    NPCName = "me";
                }

                // For other users, a friend match replaces the name and texture. For the user's
                // own row, only the user's texture is set, and only when the friend list is not
                // null.
                List<FriendInfo> friendsTable = ClientDataManager.Instance.GetFriendsInfoList();

                if (friendsTable != null)
                {
                    var currentFriend = friendsTable.Find(x => x.UID == scoreList[i].UID);

                    if (isMyRank)
                    {
                        currentTexture = ClientDataManager.Instance.getMyTexture();
                    }
                    else
                    {
                        if (currentFriend != null)
                        {
                            currentTexture = ClientDataManager.Instance.GetFriendTexture(currentFriend, false);

                            NPCName = ClientDataManager.Instance.GetFriendName(currentFriend, false);
                        }
                    }

                }

                // Matches NPC CurrentCharacter against the name chosen so far (UID, "me" or friend
                // name). On a match, the NPC profile texture overrides any earlier one.
                FriendInfo currentNpc = TMonoSingleton<NPCManager>.Instance.GetNPCList().Find(x => x.CurrentCharacter.Equals(NPCName));

                if (currentNpc != null)
                {
                    currentTexture = SpriteManager.Instance.GetNPCProfileTexture(NPCName);
                }

				m_currentRankList[i].SetUserInfo(rankNumber, NPCName, scoreList[i].Score, isMyRank, currentTexture);
				m_currentRankList[i].gameObject.SetActive(true);
			}

			// Rows beyond the list length are hidden rather than destroyed.
			for (int i = scoreList.Count; i < m_currentRankList.Count; ++i)
			{
				m_currentRankList[i].gameObject.SetActive(false);
			}


			// Set position.
			float scrollValue = scoreList.Count > 1 ? (float)scrollRectCurrentPosition / (float)(scoreList.Count - 1) : 0.0f;
			// Normalized position is the user's index over the last index. With 10 scores and the
			// user at index 3 this is 3/9, about 0.33. A single score gives 0.
			StartCoroutine(setkScrollRectPosition(scrollValue));
        }

        // Hidden even when scoreList is null, in which case the rows are left unchanged.
        m_loadingImage.SetActive(false);
	}

    /// <summary>
    /// Set the scrollrect position.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    IEnumerator setkScrollRectPosition(float value)
    {
        // FaceBook 콜 되는 순간 강제로 rank로 스크롤
        yield return new WaitForEndOfFrame();
        // Waiting for the end of the frame lets the content reflect the rows just activated before
        // the position is applied.
        m_rankScrollRect.horizontalNormalizedPosition = value;

        // Moved to last sibling so the button sits after every row, including rows created in this
        // call. Open had hidden it.
        m_faceBookButtonTransfofm.SetAsLastSibling();
        m_faceBookButtonTransfofm.gameObject.SetActive(true);
    }

    /// <summary>
    /// Create the rankuser.
    /// </summary>
    void createRankUser()
    {
        // Create RankUserPrefab.
        GameObject rankUserObj = GameObject.Instantiate(TMonoSingleton<ResourceManager>.Instance.Load<GameObject>("Prefabs/UI/UIRankUser"));

        // Setting parenting.
        rankUserObj.transform.SetParent(m_contentTrans, false);
        // SetParent with false keeps the prefab's local values, and scale is forced to one.
        rankUserObj.transform.localScale = Vector3.one;
        rankUserObj.SetActive(false);

        // Add component.
        UIRankUser npc = rankUserObj.GetComponent<UIRankUser>();
        // Caches the row's image references, which SetUserInfo relies on.
        npc.Initialize();

        m_currentRankList.Add(npc);
    }

    /// <summary>
    /// On click facebook Button.
    /// </summary>
    public void OnClickFacebookButton()
    {
        if(!TMonoSingleton<SPASSNSManager>.Instance.IsLogin)
        {
            // Logged out starts the Facebook join flow. Logged in invites friends and turns off
            // the UIManager loading overlay when the callback returns, whatever the result.
            TMonoSingleton<BPNetworkManager>.Instance.FacebookJoin();
        }
        else
        {
            SPASSNSManager.Instance.InviteFriend((result) => 
            {
                TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
            });
        }
    }

    /// <summary>
    /// 뒤로가기
    /// </summary>
    /// <returns></returns>
    public override bool OnBackPressed()
    {
        // Returns false without calling the base handler.
        return false;
    }

}
