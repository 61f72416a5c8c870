/*
 * Drives the heart popup in two modes chosen by SetInfo. In send mode it shows friends the player
 * can send a heart to. In request mode it shows either the friend list or the invitable-friend
 * list, depending on the friend toggle. Initialize builds separate send and request UIHeartData
 * lists from the cached friends, and the invitable list is fetched on first use. OnClickSelectAll
 * and OnClickOk act on whichever list the mode and toggle select. OnClickOk posts an app request
 * for the checked rows; in send mode it then reports the hearts to the server and marks those rows
 * as sent.
 */
using UnityEngine;
using PelbeLor.Library;
using BPProtocol;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class UIHeart : UIPopupBase 
{
	/// <summary>
	/// Screen type the heart popup is opened with (UIManager keeps it in its history).
	/// </summary>
	public enum UIScreenType
	{
		PlayerScreen = 0,
	}

    private Animator m_animator;

    [SerializeField]
	private TextMeshProUGUI m_textTitle;
	[SerializeField]
	private TextMeshProUGUI m_textButton;
	[SerializeField] 
	private TextMeshProUGUI m_textSelectAll;
	
	[SerializeField] 
	private TextMeshProUGUI m_textFriendToggle;
	[SerializeField] 
	private TextMeshProUGUI m_textAllToggle;
	[SerializeField] 
	private UIHeartList m_requestScrollHeartList;
	[SerializeField] 
	private UIHeartList m_sendScrollHeartList;

    /// <summary>
    /// Send-mode rows, built with isRequest false, so each row's IsSendAble comes from the player's
    /// life-send records.
    /// </summary>
    private List<UIHeartData> m_sendHeartFriendDataList;

    /// <summary>
    /// Request-mode rows for friends, one per friend, kept apart from the send rows so that checks
    /// in one mode never show in the other.
    /// </summary>
    private List<UIHeartData> m_requestFriendDataList;

    /// <summary>
    /// Stays null until the first time the "all" toggle is switched on and the invitable friends
    /// arrive in createInvaiteAbleFriendInfo; after that the cached list is reused.
    /// </summary>
    private List<UIHeartData> m_requestInviteAbleFriendList;

	/// <summary>
	/// Set by SetInfo and read by OnClickSelectAll and OnClickOk to choose between the send and
	/// request lists.
	/// </summary>
	private bool m_isRequest = true;

	[SerializeField] private Toggle m_requestFriendToggle;

	[SerializeField] private GameObject m_sendPanel;
	[SerializeField] private GameObject m_requestPanel;

    public override void Dispose()
    {
    }

    public override void Initialize()
    {

        // When a StageEditorManager instance exists, initialization stops here, so the animator
        // and friend lists are never set.
        if (TMonoSingleton<StageEditorManager>.Instance != null)
            return;

        this.m_animator = GetComponent<Animator>();
        this.m_sendHeartFriendDataList = new List<UIHeartData> ();
        this.m_requestFriendDataList = new List<UIHeartData> ();
		List<FriendInfo> fInfoList = ClientDataManager.Instance.GetFriendsInfoList ();
		for ( int i = 0; i < fInfoList.Count; i ++ )
		{
			// Each friend gets two separate data objects, one for request mode (true) and one for
			// send mode (false), so their toggle states stay independent.
			UIHeartData heartData = new UIHeartData ( fInfoList[i] , true );
			UIHeartData sendData = new UIHeartData ( fInfoList[i] , false );
			this.m_sendHeartFriendDataList.Add ( sendData );
			this.m_requestFriendDataList.Add ( heartData );
		}
    }

    public override UIType GetUIType()
    {
        return UIType.kHeart;
    }

    public override void Open()
    {
        base.Open();
        
		this.gameObject.SetActive ( true );


    }

    public override void Close()
    {
        ClosePopUp( m_animator );
    }

    public void SetInfo ( bool isReqeust )
    {
		this.m_isRequest = isReqeust;
		this.m_textTitle.text = TMonoSingleton< LogicDataManager>.Instance.StringBagStorage.GetString ( isReqeust ? "uiheart.title.2" : "uiheart.title.1");
		this.m_textButton.text = TMonoSingleton< LogicDataManager>.Instance.StringBagStorage.GetString ( isReqeust ? "uiheart.button.text.2" : "uiheart.button.text.1");
		this.m_textSelectAll.text = TMonoSingleton< LogicDataManager >.Instance.StringBagStorage.GetString ( "uiheart.selectall");

		this.m_sendPanel.SetActive ( !isReqeust );
		this.m_requestPanel.SetActive ( isReqeust );

		// Send mode clears every check before binding, so each opening starts with nothing
		// selected; rows already sent keep IsSendAble false.
		if ( isReqeust == false )
		{
			for ( int i = 0; i < this.m_sendHeartFriendDataList.Count; i ++ )
			{
				this.m_sendHeartFriendDataList[i].IsToogleOn = false;
			}
			this.m_sendScrollHeartList.SetScrollListData ( this.m_sendHeartFriendDataList );
		}
		else
		{
			// Setting isOn to a value it already has raises no change event, so
			// OnChangeRequstFriendToggle is called directly below to make sure the friend list
			// gets bound.
			this.m_requestFriendToggle.isOn = true;
			for ( int i = 0; i < this.m_requestFriendDataList.Count; i ++ )
			{
				// Re-enables the per-row request button on every friend row, including rows
				// disabled by an earlier UIHeartItem.OnClickRequestHeart.
				this.m_requestFriendDataList[i].isReqeustAble = true;
			}
			OnChangeRequstFriendToggle ( true );
		}
    }

	/// <summary>
	/// Acts only when the toggle turns on; turning it off does nothing, and the "all" toggle's
	/// handler loads its own list instead.
	/// </summary>
	public void OnChangeRequstFriendToggle ( bool isOn )
	{
		if ( isOn )
		{
			TMonoSingleton<SoundManager>.Instance.PlayFX( SoundType.UIButtonTouched);
			for ( int i = 0; i < this.m_requestFriendDataList.Count; i ++ )
			{
				this.m_requestFriendDataList[i].IsToogleOn = false;
			}
			this.m_requestScrollHeartList.SetScrollListData ( this.m_requestFriendDataList );
			this.m_requestScrollHeartList.UpdateCurrentMoved ();
			// Returns the scroll view to its start after the data changes.
			this.m_requestScrollHeartList.SetScrollMove ( 0 );
		}
	}
	
	public void OnChangeRequstAllToggle ( bool isOn )
	{
		if ( isOn )
		{
			TMonoSingleton<SoundManager>.Instance.PlayFX( SoundType.UIButtonTouched);
			// On the first call the list is fetched asynchronously and bound when
			// createInvaiteAbleFriendInfo runs; later calls clear the checks on the cached list
			// and rebind it at once.
			if ( this.m_requestInviteAbleFriendList == null )
			{
				ClientDataManager.Instance.GetInviteAbleFriendInfoList ( createInvaiteAbleFriendInfo );
			}
			else
			{
				for ( int i = 0; i < this.m_requestInviteAbleFriendList.Count; i ++ )
				{
					this.m_requestInviteAbleFriendList[i].IsToogleOn = false;
				}
				this.m_requestScrollHeartList.SetScrollListData ( this.m_requestInviteAbleFriendList );
				this.m_requestScrollHeartList.UpdateCurrentMoved ();
				this.m_requestScrollHeartList.SetScrollMove ( 0 );
			}
			
		}
	}

	private void createInvaiteAbleFriendInfo ( List< FriendInfo> fInfoList )
	{
		this.m_requestInviteAbleFriendList = new List< UIHeartData > ();
		for ( int i = 0; i < fInfoList.Count; i ++ )
		{
			// Rows are built as request and invite rows, so UIHeartData skips the life-send lookup
			// and IsSendAble stays true.
			UIHeartData heartData = new UIHeartData ( fInfoList[i] , true ,true );
			
			this.m_requestInviteAbleFriendList.Add ( heartData );
		}
		this.m_requestScrollHeartList.SetScrollListData ( this.m_requestInviteAbleFriendList );
		this.m_requestScrollHeartList.UpdateCurrentMoved ();
		this.m_requestScrollHeartList.SetScrollMove ( 0 );
	}

	public void OnClickSelectAll ()
	{
		TMonoSingleton<SoundManager>.Instance.PlayFX( SoundType.UIButtonTouched);
		List< UIHeartData > allData;
		UIHeartList uiList;
		if ( m_isRequest )
		{
			// In request mode the target list follows the friend toggle; the invitable list can
			// still be null before it has been fetched, and then nothing happens.
			allData = this.m_requestFriendToggle.isOn ? this.m_requestFriendDataList : this.m_requestInviteAbleFriendList;
			uiList = this.m_requestScrollHeartList;
			if ( allData == null )
				return;
		}
		else
		{
			allData = this.m_sendHeartFriendDataList;
			uiList = this.m_sendScrollHeartList;
		}
		// isAllChecked stays true only if every sendable row is already checked; unsendable rows
		// are ignored. For example, with three sendable rows of which two are checked it becomes
		// false and the next loop checks all three; pressing again finds all three checked and
		// clears them. On an empty list nothing changes.
		bool isAllChecked = true;
		for ( int i = 0; i < allData.Count; i ++ )
		{
			if ( allData[i].IsToogleOn == false )
			{
				if ( allData[i].IsSendAble != false )
				{
					isAllChecked = false;
					break;
				}
			}
		}

		for ( int i = 0; i < allData.Count; i ++ )
		{
			if ( allData[i].IsSendAble == false )
				continue;
			allData[i].IsToogleOn = !isAllChecked;
		}
		// Rebinding and refreshing make the visible items show the new check states.
		uiList.SetScrollListData ( allData );
		uiList.UpdateCurrentMoved ();
	}

	public void OnClickOk ()
	{
		TMonoSingleton<SoundManager>.Instance.PlayFX( SoundType.UIButtonTouched);
		List< UIHeartData > allData;
		if ( m_isRequest )
		{
			allData = this.m_requestFriendToggle.isOn ? this.m_requestFriendDataList : this.m_requestInviteAbleFriendList;
		}
		else
		{
			allData = this.m_sendHeartFriendDataList;
		}
		if ( allData == null )
			return;
		// Platform UIDs go to the app request, server UIDs go to SendPlatformLife, and the row
		// objects are kept so they can be marked after the server call succeeds.
		List<string> uidList = new List<string> ();
		List<string> fUIDList = new List<string> ();
        List<UIHeartData> sendHeartList = new List<UIHeartData>();
        for ( int i = 0; i < allData.Count; i ++ )
		{
			if ( allData[i].IsToogleOn == true )
			{
				uidList.Add ( allData[i].FriendInfo.PlatformUID );
				fUIDList.Add ( allData[i].FriendInfo.UID );
                sendHeartList.Add(allData[i]);
            }
		}

		// Nothing is sent when no row is checked.
		if ( uidList.Count == 0 )
			return;

		string currentTitle = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString ( "common.game.title");
        string appReqeust;
        if (m_isRequest)
        {
            appReqeust = string.Format(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.facebook.reqeustheart"),
                           TMonoSingleton<SPASSNSManager>.Instance.MyName);

            // Request mode only posts the app request; its callback is empty, so no row state
            // changes.
            TMonoSingleton<SPASSNSManager>.Instance.AppReqeust(appReqeust, uidList, currentTitle, () =>
            {

            });
        }
        else
        {
            appReqeust = string.Format(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.facebook.sendheart"),
                           TMonoSingleton<SPASSNSManager>.Instance.MyName);

            // Send mode calls the server only after the app request callback. Only after the
            // server callback are the sent rows made unsendable and unchecked and the visible send
            // items refreshed.
            TMonoSingleton<SPASSNSManager>.Instance.AppReqeust(appReqeust, uidList, currentTitle, () =>
            {
                TMonoSingleton<BPNetworkManager>.Instance.SendPlatformLife(fUIDList, () =>
                {
                    for (int i = 0; i < sendHeartList.Count; i++ )
                    {
                        sendHeartList[i].IsSendAble = false;
                        sendHeartList[i].IsToogleOn = false;
                    }
                    m_sendScrollHeartList.UpdateCurrentMoved();
                });
            });
        }
	}

	
}
