/*
 * Draws one pooled row of a heart list from a UIHeartData. Setup binds the row at a given index of
 * the shared list. Its toggle writes the check state back to that data object, which is the same
 * one UIHeart reads in OnClickSelectAll and OnClickOk. The per-row buttons post a single app
 * request through SPASSNSManager and then update both the data and the visible controls.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;
using BPProtocol;
using PelbeLor.Library;

public class UIHeartItem : PooledScrollRectElement< UIHeartData >
{

	[SerializeField] 
	private RawImage m_userImage;
	[SerializeField] 
	private Text m_textUserName;

    [SerializeField] private GameObject m_reqeustButtons;
    [SerializeField] private GameObject m_sendButtons;

	[SerializeField] private GameObject m_reqeustDisableButton;
	[SerializeField] private GameObject m_sendDisableButton;

	[SerializeField] private Toggle m_heartToggle;

    /// <summary>
    /// References the list's own UIHeartData object, so changes made here persist when the pooled
    /// element is later set up for another row.
    /// </summary>
    private UIHeartData m_currentData;

	public Toggle HeartToggle { get { return this.m_heartToggle; } }

    public override void Setup(int placement, List<UIHeartData> allData)
    {

        // An index outside the list leaves the element showing whatever it was bound to before.
        if (placement < 0 || placement >= allData.Count)
        {
            return;
        }

        this.m_currentData = allData[placement];

		this.m_textUserName.text = ClientDataManager.Instance.GetFriendName ( this.m_currentData.FriendInfo , this.m_currentData.isInviteFriend );
		Texture friendTexture = ClientDataManager.Instance.GetFriendTexture ( this.m_currentData.FriendInfo , this.m_currentData.isInviteFriend );
		this.m_userImage.texture = friendTexture;
        
        this.m_heartToggle.isOn = allData[placement].IsToogleOn;
        // Interactable state and the send-disable button are reset first because a pooled element
        // may still carry the state of a previous row.
        this.m_heartToggle.interactable = true;
        this.m_sendDisableButton.SetActive ( false );
		
		// Only plain send rows can be disabled; request and invite rows always keep an
		// interactable toggle.
		if ( this.m_currentData.IsRequest == false && this.m_currentData.isInviteFriend == false )
		{
			this.m_sendDisableButton.SetActive ( allData[placement].IsSendAble == false );
            this.m_heartToggle.interactable = allData[placement].IsSendAble;
		}

        this.m_sendButtons.SetActive (!this.m_currentData.IsRequest);
        this.m_reqeustButtons.SetActive (this.m_currentData.IsRequest);
		// A request row shows its disabled button once isReqeustAble is false, which happens after
		// a successful single request.
		this.m_reqeustDisableButton.SetActive ( this.m_currentData.isReqeustAble == false );
    }

    public void OnChangeToggle ( bool isOn )
    {
        // Writes the check back to the shared data so that select-all and OK see the user's
        // choice.
        this.m_currentData.IsToogleOn = isOn;
    }

    public void SetToggle ( bool isOn )
    {
        this.m_heartToggle.isOn = isOn;
    }

    public void OnClickRequestHeart ()
    {
		TMonoSingleton<SoundManager>.Instance.PlayFX( SoundType.UIButtonTouched);
		List<string> uidList = new List<string> ();

        uidList.Add(this.m_currentData.FriendInfo.PlatformUID);

		string currentTitle = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString ( "common.game.title");

		string appReqeust = string.Format ( TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString ("common.facebook.reqeustheart"),
								 TMonoSingleton< SPASSNSManager>.Instance.MyName );
		// The row is marked as requested only in the callback, after the app request returns.
		TMonoSingleton< SPASSNSManager >.Instance.AppReqeust ( appReqeust , uidList , currentTitle , () => 
		{
			this.m_currentData.isReqeustAble = false;
			this.m_reqeustDisableButton.SetActive ( true );
		});


    }

    public void OnClickSendHeart ()
    {
		TMonoSingleton<SoundManager>.Instance.PlayFX( SoundType.UIButtonTouched);
		List<string> uidList = new List<string> ();
		List<string> serverFList = new List<string> ();
		
		uidList.Add ( this.m_currentData.FriendInfo.PlatformUID );
		serverFList.Add ( this.m_currentData.FriendInfo.UID );

		string currentTitle = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString ( "common.game.title");

		string appReqeust = string.Format ( TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString ("common.facebook.sendheart"),
											TMonoSingleton< SPASSNSManager>.Instance.MyName);

		TMonoSingleton< SPASSNSManager >.Instance.AppReqeust ( appReqeust , uidList , currentTitle , () => 
		{
			// The server is told about the heart only after the app request callback. Only the
			// server callback disables the row and unchecks both the data and the toggle.
			TMonoSingleton< BPNetworkManager>.Instance.SendPlatformLife ( serverFList , () =>
			{
				this.m_currentData.IsSendAble = false;
                this.m_currentData.IsToogleOn = false;
                this.m_heartToggle.isOn = false;
                this.m_heartToggle.interactable = false;
                this.m_sendDisableButton.SetActive ( true );
			});
		});
    }
}
