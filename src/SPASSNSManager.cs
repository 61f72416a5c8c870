/*
 * Wraps the Facebook SDK in a persistent singleton: it initialises the SDK on Awake, logs in with
 * read permissions, then loads the player's id, name and picture. Login retries initialisation up
 * to three times before failing. Friend queries wait in a coroutine until the picture load sets
 * IsLoginDataLoaded, then a Graph call's handler starts per-friend picture downloads, counts
 * completions in a shared field and fires the stored callback when the count reaches the friend
 * total. Invites, shares and app requests toggle the UI loading indicator around SDK dialogs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using Facebook.MiniJSON;
using System.Linq;
using BPProtocol;

public class SPASSNSManager : PelbeLor.Library.TMonoSingleton<SPASSNSManager>
{
	/// <summary>
	/// Invite image, also reused as the picture for link and feed shares.
	/// </summary>
	private const string m_kInviteAppImageUri = "http://images.example/invite.jpg";
    /// <summary>
    /// InviteFriend picks the Android link on Android and the iOS link on every other platform.
    /// </summary>
    private const string m_kAppAndroidLinkUri = "https://applinks.example/android";
    private const string m_kAppIosLinkUri = "https://applinks.example/ios";

    /// <summary>
    /// Store pages used as the shared link by ShareLink and FeedShare; any platform other than
    /// Android gets the iOS one.
    /// </summary>
    private const string m_kAppAndroidShareUri = "https://play.google.com/store/apps/details?id=com.example.app";
    private const string m_kAppIosSharekUri = "https://itunes.apple.com/us/app/example-app/id0000000000";

    private const string m_kIShareImageName = "myScreenCaptureImage";

    private string m_appRequestStr;

	/// <summary>
	/// Login re-enters itself after each of the first three init completions that leave the SDK
	/// uninitialised; the fourth gives up.
	/// </summary>
	private const int m_kResponseLimit = 3;
	/// <summary>
	/// Callback of the current friend query; a newer query overwrites it, and friendsInfoResult and
	/// the picture callbacks read whatever is stored when they finish.
	/// </summary>
	private Action m_updateQueryCallback;

	/// <summary>
	/// Graph path for the logged-in user; onLoggedIn reads the id and name fields from its result.
	/// </summary>
	string meQueryString = "/me";

	/// <summary>
	/// Read permissions requested at login; checkPermissions requires every one of them to be
	/// granted.
	/// </summary>
	List<string> m_appPermissions = new List<string>() { "public_profile", "email", "user_friends" };		

	/// <summary>
	/// Both dictionaries are keyed by user id and filled by updateUserInfos; ids already present
	/// are skipped by friendsInfoResult, so each picture is fetched once per id.
	/// </summary>
	Dictionary<string, FBUserInfos> m_userInfoDict = new Dictionary<string, FBUserInfos>();
	Dictionary<string, FBUserInfos> m_inviteAbleFriendsInfoDict = new Dictionary<string, FBUserInfos>();

	/// <summary>
	/// Labelled text of the last result passed to handleResult.
	/// </summary>
	string lastResponse;

	/// <summary>
	/// Counts init rounds during a Login retry sequence; reset to zero on success or give-up.
	/// </summary>
	private int m_responseCount;

	/// <summary>
	/// Multicast delegate: every callback handed to CallFBInit before completion is chained and all
	/// of them run once.
	/// </summary>
	private Action m_initCallback;

	/// <summary>
	/// Token string copied from the SDK's current token on each successful login.
	/// </summary>
	public string AccessToken;

    private string m_myUserId;
	private string m_myName;
	private Texture2D m_myPicture;
    public string MyUserId { get { return m_myUserId; } }
	public string MyName { get { return m_myName; } }
	public Texture2D MyPicture { get { return m_myPicture; } }
	public Dictionary<string, FBUserInfos> FriendsInfoDict { get { return m_userInfoDict; } }
	public Dictionary<string, FBUserInfos> InviteAbleFriendsInfoDict { get { return m_inviteAbleFriendsInfoDict; } }	

	public bool IsLogin { get { return FB.IsLoggedIn; } }
	public bool IsFBInitialized { get { return FB.IsInitialized; } }

	/// <summary>
	/// Set only by loadMyPicture; false until the player's picture load has ended.
	/// </summary>
	public bool m_isLoginDataLoaded;

    /// <summary>
    /// Which list the latest query asked for; it selects the target dictionary and picture source
    /// in friendsInfoResult and its callbacks.
    /// </summary>
    private bool m_isInviteAbleFriends;

	public bool IsLoginDataLoaded { get { return m_isLoginDataLoaded; } }

	/// <summary>
	/// Runs from Awake in the singleton base, so SDK initialisation starts as soon as the manager
	/// exists.
	/// </summary>
	public override void Initialize ()
	{
		m_isLoginDataLoaded = false; 
        CallFBInit();
	}

	public override void Destroy ()
	{
	}

	private void CallFBInit(Action callBack = null)
	{
		// The callback is queued and runs from the init-complete callback, once initialisation
		// has finished.
		if (callBack != null) m_initCallback += callBack;
		// FB.Init is issued on every call, including each Login retry.
		FB.Init(onInitComplete, isGameShown => { }, null);
	}

	private void onInitComplete()
	{
		// Taking and clearing the delegate before invoking it means a callback added while it
		// runs, such as a Login retry calling CallFBInit again, waits for the next completion
		// instead of being wiped.
		Action callBack = m_initCallback;
		m_initCallback = null;
		if (callBack != null) callBack();
	}

    public void Login(Action resultCallBack = null, Action FailCallBack = null)
	{
		if (FB.IsInitialized)
		{
			// The retry count is reset once initialisation has been seen or the retries are given
			// up, so each fresh Login call after that gets the full three retries.
			m_responseCount = 0;
            CallFBLogin(resultCallBack, FailCallBack);
		}
		else
		{
			// Runs when initialisation completes and re-enters Login, which takes the first branch
			// if the SDK is now initialised.
			Action action = delegate
			{
				m_responseCount++;
				// After more than three retries Login gives up and calls the fail callback.
				if (m_responseCount > m_kResponseLimit)
				{
					m_responseCount = 0;
					if (FailCallBack != null) FailCallBack();
					return;
				}
				// With retries the count goes 1, 2, 3 here; if the SDK is still uninitialised at 4
				// the sequence fails.
				Login(resultCallBack, FailCallBack);
			};
			CallFBInit(action);
		}
	}

    /// <summary>
    /// When already logged in and isForce is false, the dialog is skipped and the profile loads
    /// directly.
    /// </summary>
    private void CallFBLogin(Action resultCallBack, Action FailCallBack = null, bool isForce = false)
	{
		if (!FB.IsLoggedIn || isForce)
		{
			// A null result, an error, a missing token or any requested permission left ungranted
			// all call FailCallBack; only full success reaches onLoggedIn.
			FB.LogInWithReadPermissions(m_appPermissions, delegate(ILoginResult result)
			{
				if (result == null)
				{
					if (FailCallBack != null) FailCallBack();
				}
				else
				{
					if (result.Error != null)
					{
						if (FailCallBack != null) FailCallBack();
					}
					else if (result.AccessToken != null && checkPermissions(result.AccessToken.Permissions))
					{
						onLoggedIn(resultCallBack, FailCallBack);
					}
					else if (FailCallBack != null) FailCallBack();
				}
			});
		}
		else onLoggedIn(resultCallBack, FailCallBack);
	}

	/// <summary>
	/// Counts down from the number of requested permissions once per granted entry found in that
	/// list; example: public_profile, email, user_friends plus one other granted takes the count 3,
	/// 2, 1, 0 and passes.
	/// </summary>
	private bool checkPermissions(IEnumerable<string> permissions)
	{
		int reaminNum = m_appPermissions.Count;
		foreach (string permission in permissions)
		{
			if (m_appPermissions.Contains(permission)) reaminNum--;
		}
		return reaminNum == 0;
	}

	/// <summary>
	/// Does nothing when not logged in; clearing the picture makes the next login reload it in
	/// loadMyPicture.
	/// </summary>
	public void LogOut(bool resetClientData = false)
	{
		if (FB.IsLoggedIn)
        {
            FB.LogOut();
            m_myName = string.Empty;
            m_myPicture = null;
            if (resetClientData)
            {
                // Also wipes the game's user data and stored client data when asked.
                UserManager.Instance.ResetUserData();
                ClientDataManager.Instance.DeleteClientData();
            }
        }
	}

    private void onLoggedIn(Action resultCallBack, Action failCallBack)
    {
        // Copied before the profile query, so AccessToken is set even when that query fails.
        AccessToken = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
        FB.API(meQueryString, HttpMethod.GET, delegate (IGraphResult result)
        {
            if (result == null)
            {
                resultCallBack();
                return;
            }
            if (result.Error != null)
            {
                // An error result may carry an "error" object with a "type" string; only an
                // OAuthException (an invalid token) logs out and wipes client data. Every error
                // reports failure.
                object errorObj = null;
                object type = null;
                if (result.ResultDictionary != null && result.ResultDictionary.TryGetValue("error", out errorObj) && errorObj is Dictionary<string, object>)
                    ((Dictionary<string, object>)errorObj).TryGetValue("type", out type);
                // type stays null unless both lookups succeed, and Equals on the literal then
                // simply returns false.
                if ("OAuthException".Equals(type))
                {                  
                        LogOut();
                        ClientDataManager.Instance.DeleteClientData();               
                }
                failCallBack();
            }
            else
            {               
                // The casts expect the /me result to carry string id and name fields.
                m_myUserId = (string)result.ResultDictionary["id"];
                m_myName = (string)result.ResultDictionary["name"];
                // The picture loads asynchronously; IsLoginDataLoaded turns true once the load
                // finishes, which friend queries wait for.
                loadMyPicture();
                // Runs before the picture has loaded; friend queries go through
                // GetUserFriendsInfo, which waits for it.
                resultCallBack();
            }
        });
    }               

	public void InviteFriend(FacebookDelegate<IAppInviteResult> callback = null)
	{
		UIManager.Instance.OnLoadingActive(true);
		Uri appLinkUri = new Uri(Application.platform == RuntimePlatform.Android ? m_kAppAndroidLinkUri : m_kAppIosLinkUri);
		Uri appImageUri = new Uri(m_kInviteAppImageUri);						
		FB.Mobile.AppInvite(appLinkUri, appImageUri, callback);
	}

	public void ShareLink(string shareTitle, string shareMessage)
	{
		// On any other platform nothing is shared.
		if (Application.platform == RuntimePlatform.Android
			|| Application.platform == RuntimePlatform.IPhonePlayer
			|| Application.platform == RuntimePlatform.WebGLPlayer)
		{
			// WebGL gets the iOS store page, since only Android picks the Android one.
			FB.ShareLink(new Uri(Application.platform == RuntimePlatform.Android ? m_kAppAndroidShareUri : m_kAppIosSharekUri),
				shareTitle,
				shareMessage,
				new Uri(m_kInviteAppImageUri), ShareCallback);
		}
	}

    public void FeedShare(string shareTitle, string shareMessage, FriendInfo fInfo, Action ShareSuccess = null)
    {
        UIManager.Instance.OnLoadingActive(true);
        // A null fInfo leaves the target id null; every result hides the loading indicator, and
        // ShareSuccess runs only when the share is neither cancelled nor errored.
        FB.FeedShare(fInfo == null ? null : fInfo.PlatformUID,
            new Uri(Application.platform == RuntimePlatform.Android ? m_kAppAndroidShareUri : m_kAppIosSharekUri),
            shareTitle, shareTitle, shareMessage, new Uri(m_kInviteAppImageUri), null, result =>
            {
                if (result.Cancelled || !String.IsNullOrEmpty(result.Error))
                {
                    UIManager.Instance.OnLoadingActive(false);
                }
                else
                {
                    UIManager.Instance.OnLoadingActive(false);
                    if (ShareSuccess != null) ShareSuccess();                    
                }
            }
        );
    }

    private void ShareCallback(IShareResult result)
	{
        if (result.Cancelled || !String.IsNullOrEmpty(result.Error))
        {
            return;
        }
        else if (!String.IsNullOrEmpty(result.PostId))
        {
        }
	}

    /// <summary>
    /// isIviteFriend selects invitable friends, whose entries already include picture URLs, instead
    /// of regular friends.
    /// </summary>
    public void GetUserFriendsInfo(Action resultCallBack = null, bool isIviteFriend = false)
    {
         StartCoroutine(getUserFriendsInfo(resultCallBack, isIviteFriend));
    }
    /// <summary>
    /// Waits every frame until the player's own picture has loaded, so friend queries never start
    /// before login data is ready; a failed picture load also ends the wait.
    /// </summary>
    private IEnumerator getUserFriendsInfo(Action resultCallBack = null, bool isIviteFriend = false)
    {
        while (!m_isLoginDataLoaded)
        {
            yield return null;
        }

        // If the player logged out while waiting, nothing is queried and resultCallBack is not
        // called.
        if (IsLogin)
        {
            queryFriendsInfo(resultCallBack, isIviteFriend);
        }        
    }

    private void queryFriendsInfo(Action resultCallBack, bool isInviteAble = false)
    {
        m_isInviteAbleFriends = isInviteAble;
		// Regular friends come back up to 100 per page with pictures looked up per id later;
		// invitable friends up to 50 with a 77x77 picture URL inside each entry.
		var queryStr = !isInviteAble ? "/me/friends?limit=100" : "/me/invitable_friends?limit=50&fields=id,name,picture.width(77).height(77)";		
		m_updateQueryCallback = resultCallBack;
		FB.API(queryStr, HttpMethod.GET, friendsInfoResult);						
    }

    private void loadMyPicture()
    {
        // A cached picture is kept, so a later login only sets the flag.
        if (m_myPicture == null)
		{
			// MyUserId was set just before this call in onLoggedIn.
			LoadPictureAPI(SPASSNSManager.GetPictureURL(MyUserId, 77, 77), delegate(Texture2D pictureTexture)
			{
				// A null texture still marks login data loaded, so friend queries do not wait forever.
				if (pictureTexture != null)
				{
					m_myPicture = pictureTexture;
				}
				m_isLoginDataLoaded = true;
			});
		}
        else m_isLoginDataLoaded = true;
    }
    
	delegate void LoadPictureCallback(Texture texture);
	void friendsInfoResult(IResult result)
	{
		// On error the stored callback runs and no dictionary changes.
		if (result.Error != null)
		{
			m_updateQueryCallback();
			return;
		}

		// Entries come from the response's data array; a missing array gives an empty list.
		List<object> userList = SPASSNSManager.DeserializeFriendsInfo(result.RawResult);
		if (userList.Count == 0) 
		{
			if (m_updateQueryCallback != null) m_updateQueryCallback();
			return;
		}

		string userId;
		Dictionary<string, FBUserInfos> userInfoDict = !m_isInviteAbleFriends ? m_userInfoDict : m_inviteAbleFriendsInfoDict;		

		// Each entry increments the counter once when its handling ends and the callback fires
		// when it equals userList.Count; example: three friends with one already stored count 1 at
		// once and reach 3 after the other two downloads.
		m_firendReusltCount = 0;		
		foreach (object userObj in userList)
		{
            var user = (Dictionary<string, object>)userObj;
            userId = (string)user["id"];
			string pictureURL = "";
			// Regular friends need a Graph lookup for the picture URL; invitable entries carry it
			// under picture.data.url.
			if(!m_isInviteAbleFriends)
			{
				pictureURL = SPASSNSManager.GetPictureURL(userId, 77, 77);
			}
			else 
			{
				var picture = (Dictionary<string, object>)user["picture"];
                var data = (Dictionary<string, object>)picture["data"];
				pictureURL = (string)data["url"];			
			}			
			            
            if (false == userInfoDict.ContainsKey(userId))
            {
                if (!m_isInviteAbleFriends)
                {
                    // The first lambda runs only if the URL lookup fails, counting that friend as
                    // done without storing it; on success the URL goes to LoadPictureEnumerator,
                    // which downloads, stores and counts it.
                    LoadPictureAPI(pictureURL, pictureTexture =>
                    {
                        m_firendReusltCount++;
                        if (m_firendReusltCount == userList.Count && m_updateQueryCallback != null) m_updateQueryCallback();
                    }, imageURL =>
                        StartCoroutine(LoadPictureEnumerator(userList, userInfoDict, userId, imageURL, user)));
                }
                else
                {
                    StartCoroutine(LoadPictureEnumerator(userList, userInfoDict, userId, pictureURL, user));
                }
            }
			else
            {
				// Known ids are neither refetched nor updated but still count toward completion.
				m_firendReusltCount++;				
				if(m_firendReusltCount == userList.Count && m_updateQueryCallback != null) m_updateQueryCallback();
			}					
		}				
	}
	int m_firendReusltCount;
	/// <summary>
	/// Downloads one picture, stores the user with it and counts that user toward the query total.
	/// </summary>
	IEnumerator LoadPictureEnumerator(List<object> userList, Dictionary<string, FBUserInfos> userInfoDict,
		string userId, string pictureURL, Dictionary<string, object> user)
	{
		yield return StartCoroutine(LoadPictureEnumerator(pictureURL, delegate (Texture2D pictureTexture)
		{			
			// m_isInviteAbleFriends is read when the download ends, so the entry goes to the
			// dictionary of the query current at that moment.
			updateUserInfos(user, pictureTexture, m_isInviteAbleFriends);
			m_firendReusltCount++;
			if (m_firendReusltCount == userList.Count && m_updateQueryCallback != null) m_updateQueryCallback();
		}));
	}

	/// <summary>
	/// Builds a fresh entry from the id and name fields, replacing any earlier entry for that id.
	/// </summary>
	void updateUserInfos(object infoObj, Texture2D texture, bool isInviteFriend = false)
	{
        var info = (Dictionary<string, object>)infoObj;        
        var userId = (string)info["id"];
        FBUserInfos userInfo;
        userInfo = new FBUserInfos();
        userInfo.UserFbID = userId;            
        userInfo.UserName = (string)info["name"];        
        userInfo.texture = texture;

        Dictionary<string, FBUserInfos> userInfoDict = !isInviteFriend ? m_userInfoDict : m_inviteAbleFriendsInfoDict;
        if (userInfoDict.ContainsKey(userId))
        {
            userInfoDict[userId] = userInfo;
        }
        else
            userInfoDict.Add(userId, userInfo);
	}

	/// <summary>
	/// Yields until the WWW request completes, then hands its texture to callback.
	/// </summary>
	IEnumerator LoadPictureEnumerator(string url, Action<Texture2D> callback)
	{
		WWW www = new WWW(url);
		yield return www;
		callback(www.texture);		
	}

	/// <summary>
	/// Asks the Graph API for the picture as JSON, because of redirect=false, then either passes
	/// the URL to returnImageFunc or downloads it itself.
	/// </summary>
	void LoadPictureAPI(string url, Action<Texture2D> callback, Action<string> returnImageFunc = null)
	{
		FB.API(url, HttpMethod.GET, delegate(IGraphResult result)
		{
			if (result.Error != null) 
			{
				// A failed URL lookup reports a null texture to the callback.
				callback(null);
				return;
			}

			string photoPath = SPASSNSManager.DeserializePictureURLString(result.RawResult);
			// When returnImageFunc is given, callback is used only on failure and the caller
			// downloads the image itself.
			if (returnImageFunc != null) returnImageFunc(photoPath);
			else StartCoroutine(LoadPictureEnumerator(photoPath, callback));			
		});
	}

	/// <summary>
	/// Error text takes precedence over a raw result; a null result or one with neither gets a
	/// fixed label.
	/// </summary>
	protected void handleResult(IResult result)
	{
		if (result == null)
		{
			lastResponse = "Null Response\n";			
			return;
		}

		if (!String.IsNullOrEmpty(result.Error))
		{
			lastResponse = "Error Response:\n" + result.Error;			
		}
		else if (!String.IsNullOrEmpty(result.RawResult))
		{
			lastResponse = "Success Response:\n" + result.RawResult;
		}
		else
		{
			lastResponse = "Empty Response\n";
		}
	}		

	// https://developers.facebook.com/docs/graph-api/reference/v2.9/user/picture
    public static string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
    {
        // redirect=false is always appended, so query is never empty; example: id 42 with width
        // and height 77 gives /42/picture?g&width=77&height=77&redirect=false.
        string url = string.Format("/{0}/picture", facebookID);
        string query = width != null ? "&width=" + width.ToString() : "";
        query += height != null ? "&height=" + height.ToString() : "";
        query += type != null ? "&type=" + type : "";
        query += "&redirect=false";
        if (query != "") url += ("?g" + query);
        return url;
    }
	public static List<object> DeserializeFriendsInfo(string response)
	{
		var responseDictionary = Json.Deserialize(response) as Dictionary<string, object>;
        object dataList;
        var infoList = new List<object>();
		if (responseDictionary.TryGetValue("data", out dataList))
		{
            infoList = (List<object>)dataList;
		}
        return infoList;
    }

	public static string DeserializePictureURLString(string response)
	{
		return DeserializePictureURLObject(Json.Deserialize(response));
	}

	/// <summary>
	/// Expects an object holding a data object; returns its url string, or null when that key is
	/// absent.
	/// </summary>
	public static string DeserializePictureURLObject(object pictureObj)
	{
        var info = (Dictionary<string, object>)pictureObj;        
        var data = (Dictionary<string, object>)info["data"];
        object url = null;
        if (data.TryGetValue("url", out url))
        {
            return (string)url;
        }
        return null;
	}

    /// <summary>
    /// The loading indicator is hidden on every result, and callBackFunc runs first only when the
    /// request is neither cancelled nor errored.
    /// </summary>
    public void AppReqeust(string message, List<string> userIds, string title, Action callBackFunc)
    {
        UIManager.Instance.OnLoadingActive(true);

        var requestCallback = new FacebookDelegate<IAppRequestResult>(result => {
            if (result.Cancelled || !String.IsNullOrEmpty(result.Error))
            {
                UIManager.Instance.OnLoadingActive(false);
            }
            else
            {
                callBackFunc();
                UIManager.Instance.OnLoadingActive(false);
            }
        });
        // message is passed both as the request text and as its data payload.
        FB.AppRequest(message, userIds, null, null, null, message, title, requestCallback);         
    }		

	/// <summary>
	/// A null id or one absent from the friends dictionary falls back to the default user texture.
	/// </summary>
	public Texture2D GetFriendTexture(string fbID)
	{
		FBUserInfos friendInfo;
		if (fbID != null && FriendsInfoDict.TryGetValue(fbID, out friendInfo))
		{
			return friendInfo.texture;
		}

		return SpriteManager.Instance.DefaultUserTexture;
	}			
}
