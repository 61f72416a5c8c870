/*
 * Wraps each game-server request in a method that builds the request message, shows the loading
 * overlay, sends it through the NetworkManager singleton and, on success, copies the result into
 * ClientDataManager and the mission, achievement and UI managers before calling the caller's
 * callback. Initialize creates NetworkManager and registers this class's retry, failure and
 * invalid-session handlers with it. Startup goes through initNetwork: it joins with freshly
 * generated credentials when no user ID is stored, then logs in. LoginBP fills the session key and
 * all client state that later requests rely on. Failure paths call RequestErrorProcess to hide the
 * overlay, and most then pass the request type and error names to an optional fail callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BPProtocol;
using Facebook.Unity;
using UnityEngine;
using ElneFen.Logic;
using BPProtocol.Utility;
using BPProtocol.ServiceModel.DataContract;
using BPProtocol.ServiceModel.Requests;
using PelbeLor.Library;

/// <summary>
/// A TMonoSingleton that overrides Initialize and Destroy. Every server call below goes through the
/// NetworkManager instance that Initialize creates, so Initialize has to run before any request
/// method.
/// </summary>
public class BPNetworkManager : TMonoSingleton<BPNetworkManager>
{
	/// <summary>
	/// When true, SendStageEnter and SendStageClear skip the server and call their success callback
	/// right away.
	/// </summary>
	public bool IsDeveleopment = false;

	/// <summary>
	/// False after Initialize. It becomes true when the login started by initLogin succeeds, or at
	/// the start of initNetwork in offline mode.
	/// </summary>
	public bool IsLoggedIn { get; set; }

	/// <summary>
	/// Set by the first JoinPlatform success that has no friend list, so that later successes
	/// without a list skip the friend-info request.
	/// </summary>
	bool isGetFriendData = false;
	/// <summary>
	/// True when initNetwork had to create a brand-new account. JoinPlatform reads it to decide
	/// whether an existing platform account may replace this one without asking.
	/// </summary>
	bool isFirstLogin = false;

	/// <summary>
	/// Set on every successful LoginBP. It is true when the server answered with a guest account
	/// while the social session was still logged in, in which case that session is logged out and
	/// client data is deleted.
	/// </summary>
	public bool IsGuestFacebookLogin=false;

	/// <summary>
	/// Offline switch. When it is true, JoinBP and LoginBP call their success callback without
	/// sending anything, and initNetwork marks the user logged in at once.
	/// </summary>
	public bool IsNoneServer { get; set; }

	/// <summary>
	/// Busy flag shared by TryGetMissionReward and TryGetAchievementReward, so that only one of the
	/// two reward claims is in flight at a time. It is cleared on both success and failure.
	/// </summary>
	bool m_waitForServer;

	/// <summary>
	/// Retry threshold read by ShowRetryReqeustMessage. With 3, try counts 0, 1 and 2 offer a
	/// resend, and 3 or more sends the player back to login.
	/// </summary>
	readonly int m_ktryNetworkMax = 3;
	/// <summary>
	/// Creates NetworkManager first, because the following lines configure its Instance. It then
	/// installs the handlers that turn retries, failures and invalid sessions into popups.
	/// </summary>
	public override void Initialize()
	{
		NetworkManager.Create();

		// NetworkManager calls this with its current try count when a request needs a retry
		// decision.
		NetworkManager.Instance.SetRetryActions(ShowRetryReqeustMessage);
		NetworkManager.Instance.SetShowNetworkErrorAction(ShowOnFailedErrorType);
		// The popup for an invalid session key offers only OK, which reloads the login scene. It
		// matches the InvalidSessionKey case in ShowOnFailedErrorType.
		NetworkManager.Instance.SessionKeyInvalidRecieved = (BPProtocol.RequestErrorType errorType) => {
			string textTitle = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice");
			string textMessage = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("error.message.sessionkeyinvalid");
			string buttonOK = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok");
			UIMessagePopUp uiMessagePopup = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
			Action okAction = delegate {
				TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kLogin);
			};
			uiMessagePopup.SetMassegePopUp(BPMessageType.kOk, textTitle, textMessage, buttonOK, "Cancel", "No", true, okAction, null);
		};
		// Starts with an empty PlatformInfo. LoginBP treats a null Payload as a guest login, and
		// SetFacebookLogin fills in the type and payload later.
		ClientDataManager.Instance.PlatformInfo = new PlatformInfo();
		IsLoggedIn = false;
	}
	/// <summary>
	/// Turns a request failure into UI. Account, database, transaction, purchase validation,
	/// stage, coupon and store errors go back to the caller's OnFailed so it can react. An invalid session, or any error not listed, shows a
	/// popup that returns to login. The overlay is hidden first on every path.
	/// </summary>
	public void ShowOnFailedErrorType(RequestErrorType errorType, Action<RequestErrorType> OnFailed)
	{
		TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);

		switch (errorType)
		{
		case RequestErrorType.userNotFoundByUidError:
		case RequestErrorType.userNotFoundByIdErrorforLogin:
		case RequestErrorType.userAlreadyExistIdErrorforJoin:
		case RequestErrorType.userNotFoundByPlatformIDErrorforLogin:
		case RequestErrorType.userAlreadyExistPlatformIDErrorforJoin:
		case RequestErrorType.userAlreadyExistPlatformIDErrorforPlatformJoin:
		case RequestErrorType.userAlreadyExistPlatformIDErrorforPlatformLogin:
		case RequestErrorType.userNotFoundByPlatformIDErrorforPlatformLoadAccount:
		case RequestErrorType.userNotFoundByFacebookIDErrorforFacebookLoadAccount:
		case RequestErrorType.userAlreadyExistFacebookIDErrorforFacebookLogin:
		case RequestErrorType.userAlreadyExistFacebookIDErrorforFacebookJoin:
		case RequestErrorType.userNotFoundByFacebookIDErrorforFacebookLogin:
		case RequestErrorType.databaseError:
		case RequestErrorType.transactionError:
		case RequestErrorType.transactionUpdateError:
		case RequestErrorType.verifyProcessError:
		case RequestErrorType.invalidMessageFormatError:
		case RequestErrorType.lastClearStageError:
		// A refused purchase validation: the login drops a pending request that can never pass.
		case RequestErrorType.IAP_ERROR_INVALIDATE_INVALID_SIGNATURE:
		case RequestErrorType.IAP_ERROR_INVALIDATE_ALREADY_REGIST:
		case RequestErrorType.IAP_ERROR_INVALIDATE_ALREADY_PURCHASED:
		case RequestErrorType.IAP_ERROR_INVALIDATE_NO_SUCH_PURCHASEINFO:
		case RequestErrorType.IAP_ERROR_INVALIDATE_ALREADY_VALIDATED:
		case RequestErrorType.IAP_VALIDATION_STARTUP:
		case RequestErrorType.IAP_ERROR_INVALIDATE_FORGED:
		// Errors the callers handle themselves: stage, coupon and store results.
		case RequestErrorType.StageCheckResultInvalidUnkown:
		case RequestErrorType.FIRST_ENTER_STAGE_ITEM_INFO_VALIDATION:
		case RequestErrorType.FriendStageBuyException:
		case RequestErrorType.CharacterCollectCompleted:
		case RequestErrorType.COUPON_USE_NON_EXISTING_USE_CASE_FAIL:
		case RequestErrorType.COUPON_USE_EXCEED_USE_LIMIT_COUNT_FAIL:
		case RequestErrorType.COUPON_USE_NON_EXISTING_COUPON_CHANNEL_FAIL:
		case RequestErrorType.COUPON_USE_INVALID_COUPON_KEY_FAIL:
		case RequestErrorType.COUPON_USE_NON_EXISTING_COUPON_KEY_FAIL:
		case RequestErrorType.COUPON_USE_EXPIRED_COUPON_FAIL:
		case RequestErrorType.E_PURCHASE_NO:
		case RequestErrorType.E_INVALID_MALFORMED:
		case RequestErrorType.E_INVALID_INVALID:
		case RequestErrorType.E_INVALID_SOFTERR:
		case RequestErrorType.E_INVALID_RETRY:
		case RequestErrorType.E_INVALID_FRAUD:
		case RequestErrorType.E_INVALID_RECURVE:
		// Hands the same error value back, so each caller can branch on it, for example to show
		// its own coupon or store message.
		OnFailed(errorType);
			break;
		// The popup text and OK action are the same as the SessionKeyInvalidRecieved handler
		// installed in Initialize: OK reloads the login scene.
		case RequestErrorType.InvalidSessionKey:
			string textTitle = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice");
			string textMessage = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("error.message.sessionkeyinvalid");
			string buttonOK = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok");
			UIMessagePopUp uiMessagePopup = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
			Action okAction = delegate {
				TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kLogin);
			};
			uiMessagePopup.SetMassegePopUp(BPMessageType.kOk, textTitle, textMessage, buttonOK, "Cancel", "No", true, okAction, null);
			break;
		// Any error not listed above ends here. It uses the network2 message and the longer
		// SetMassegePopUp overload with an OK-type X button, and OK also returns to login.
		case RequestErrorType.unknownError:
		default:
			string unknownErrorTitle = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice");
			string unknownErrorMessage = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("error.message.network2");
			string unknownErrorButtonOK = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok");
			UIMessagePopUp unknownErrorPopup = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
			Action unknownErrorOkAction = delegate {
				TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kLogin);
			};
			unknownErrorPopup.SetMassegePopUp(BPMessageType.kOk, unknownErrorTitle, unknownErrorMessage, unknownErrorButtonOK, "Cancel", "No", true, unknownErrorOkAction, null, null, MessageXButtonType.kOk, false, null);
			break;
		}
		return;
	}
	/// <summary>
	/// Decides between resending and giving up. For example, with m_ktryNetworkMax at 3, tryCount 2
	/// shows the network1 popup whose button resends the last request, while tryCount 3 shows
	/// network2 and returns to login.
	/// </summary>
	public void ShowRetryReqeustMessage(int tryCount)
	{
		if (tryCount < m_ktryNetworkMax)
		{
			TMonoSingleton<UIManager>.Instance.OpenErrorMessage(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice"), TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("error.message.network1"), TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("error.message.network1.button"), delegate {
				// Resends whichever request NetworkManager recorded as its last one.
				TMonoSingleton<NetworkManager>.Instance.SendLastReqeustAction();
			});
		}
		else
		{	
			// Passes an empty button label here. Closing this popup always leads back to the login
			// scene, so the failed request is not repeated.
			TMonoSingleton<UIManager>.Instance.OpenErrorMessage(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice"), TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("error.message.network2"), string.Empty, delegate {
				TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kLogin);
			});
		}
	}

	public override void Destroy()
	{
	}

	/// <summary>
	/// Entry point for getting a session. It creates an account when there is no stored ID, then
	/// logs in. A failed join shows an error popup whose button runs this method again.
	/// </summary>
	public void initNetwork()
	{
		// Offline mode marks the user logged in now. The join and login calls below still run, but
		// they short-circuit to success.
		if (IsNoneServer) {
			IsLoggedIn = true;
		}

		// join
		if (TMonoSingleton<UserManager>.Instance.UserProperty.userID == null || TMonoSingleton<UserManager>.Instance.UserProperty.userID == string.Empty)
		{
			// Both the ID and the password are random GUID strings, so each new install gets
			// unique guest credentials.
			var id = Guid.NewGuid().ToString();
			var passwd = Guid.NewGuid().ToString();

			isFirstLogin = true;

			// The credentials are saved only in the success callback. If the join fails, nothing
			// is stored, and the retry through initNetwork generates a new pair of GUIDs.
			JoinBP(id, passwd, delegate
			{
				TMonoSingleton<UserManager>.Instance.SaveUserInfo(id, passwd);
				initLogin();
			}, 
			(requestTypeStr, message) => 
				TMonoSingleton<UIManager>.Instance.OpenErrorMessage( requestTypeStr, message, string.Empty, delegate {
					initNetwork();
				}));
		}
		// login
		else
		{
			// A stored ID means the account already exists, so JoinPlatform will not treat this as
			// a fresh install.
			isFirstLogin = false;
			initLogin();
		}
	}

	/// <summary>
	/// Logs in with the credentials saved by UserManager. On failure, the error popup's button
	/// calls initLogin again, which retries with the same stored credentials.
	/// </summary>
	void initLogin()
	{
		LoginBP(TMonoSingleton<UserManager>.Instance.UserProperty.userID, TMonoSingleton<UserManager>.Instance.UserProperty.userPW, delegate
		{
			IsLoggedIn = true;
		}, 
			(requestTypeStr, message) => 
				TMonoSingleton<UIManager>.Instance.OpenErrorMessage( requestTypeStr, message, string.Empty, delegate {
					initLogin();			
				}));
	}

	/// <summary>
	/// Registers a new account with the device ID, country code, client version and platform. On
	/// success it calls joinSuccess; on failure it hides the overlay and forwards the request type
	/// and error name if joinFail was given.
	/// </summary>
	public void JoinBP(string id, string pw, Action joinSuccess, Action<string, string> joinFail = null)
	{
		UserJoinRequestMessage userJoinRequestMessage = new UserJoinRequestMessage
		{
			Id = id,
			Password = pw,
		};
		userJoinRequestMessage.DeviceID = SystemInfo.deviceUniqueIdentifier;
		userJoinRequestMessage.Region = ApplicationMain.CountryCode;
		userJoinRequestMessage.Version = ApplicationMain.ClientVersion;
		// Any runtime other than iPhone, including the editor, is reported as Android.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			userJoinRequestMessage.Platform = DevicePlatformType.iOS;
		}
		else
		{
			userJoinRequestMessage.Platform = DevicePlatformType.Android;
		}

		// In offline mode the message is built but never sent.
		if (IsNoneServer) 
		{
			joinSuccess();
			return;
		}
		// waiting for server
		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		// The overlay is hidden before joinSuccess runs, because the caller (initNetwork) goes
		// straight on to a login that shows the overlay again.
		TMonoSingleton<NetworkManager>.Instance.RequestMessage<UserJoinRequestMessage, UserJoinResultMessage>(userJoinRequestMessage, delegate(UserJoinResultMessage joinResultMessage)
		{
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);

			joinSuccess();
		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
			if (joinFail != null)
				joinFail(userJoinRequestMessage.MessageType.ToString(), errorType.ToString());
		});

	}

	/// <summary>
	/// Logs in and, on success, rebuilds the whole client state from the server reply before
	/// calling loginSuccess. The lastClearStageError failure gets its own account-recovery popup;
	/// every other failure goes to loginFail.
	/// </summary>
	public void LoginBP(string id, string pw, Action loginSuccess, Action<string, string> loginFail)
	{
		if (IsNoneServer) 
		{
			loginSuccess();
			return;
		}

		UserLoginRequestMessage userLoginRequestMessage = new UserLoginRequestMessage();
		userLoginRequestMessage.ID = id;
		userLoginRequestMessage.Password = pw;
		userLoginRequestMessage.DeviceID = SystemInfo.deviceUniqueIdentifier;
		userLoginRequestMessage.Region = ApplicationMain.CountryCode;
		userLoginRequestMessage.Version = ApplicationMain.ClientVersion;
		// Item-use records held by UserManager travel with the login. They are cleared once the
		// login succeeds.
		userLoginRequestMessage.ItemUse = TMonoSingleton<UserManager>.Instance.GetItemUseList();

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			userLoginRequestMessage.Platform = DevicePlatformType.iOS;
		}
		else
		{
			userLoginRequestMessage.Platform = DevicePlatformType.Android;
		}

		// Falls back to a guest login with a null payload when the social session is not logged in
		// or no payload was set, so a Facebook type is never sent without its encoded token.
		if(!TMonoSingleton<SPASSNSManager>.Instance.IsLogin || null == ClientDataManager.Instance.PlatformInfo.Payload)
		{
			ClientDataManager.Instance.PlatformInfo.PlatformType = PlatformType.kGuest;
			ClientDataManager.Instance.PlatformInfo.Payload = null;
		}

		// The request holds the same PlatformInfo instance that ClientDataManager keeps, not a
		// copy made here.
		userLoginRequestMessage.PlatformInfo = ClientDataManager.Instance.PlatformInfo;

		// waiting for server
		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);
		TMonoSingleton<NetworkManager>.Instance.RequestMessage<UserLoginRequestMessage, UserLoginResultMessage>(userLoginRequestMessage, delegate(UserLoginResultMessage loginResultMessage)
		{
			// Resets client-side state before the reply is copied in, so nothing from an earlier
			// session carries over.
			ClientDataManager.Instance.LoginReset();

			// The server decided this is a guest account even though the social session is active.
			// The social session is dropped and local data wiped to match, and
			// IsGuestFacebookLogin records this case.
			if(loginResultMessage.Platform == PlatformType.kGuest && TMonoSingleton<SPASSNSManager>.Instance.IsLogin)
			{
				TMonoSingleton<SPASSNSManager>.Instance.LogOut(false);
				ClientDataManager.Instance.DeleteClientData();
				IsGuestFacebookLogin = true;
			}
			else
			{
				IsGuestFacebookLogin = false;
			}


			// Stores the UID and session key so that NetworkManager can authenticate every later
			// request.
			var info = new AuthenticationSessionInfo
			{
				UID = loginResultMessage.UID,
				SessionKey = loginResultMessage.SessionKey
			};
			TMonoSingleton<NetworkManager>.Instance.SetSessionData(info);
			TMonoSingleton<UserManager>.Instance.ClearItemUseInfo();

			ClientDataManager.Instance.LastSessionKey = loginResultMessage.SessionKey;

			// A null list becomes an empty one, so later lookups such as the Find in
			// SendStageClear never run on null.
			if(loginResultMessage.StageClearInfos != null)
				ClientDataManager.Instance.StageClearInfos = loginResultMessage.StageClearInfos;
			else
				ClientDataManager.Instance.StageClearInfos = new List<StageClearInfo>();

			ClientDataManager.Instance.LastClearedStage = loginResultMessage.LastClearStage;
			// The next stage after the last cleared one becomes playable and current. For example,
			// LastClearStage 10 gives MaxPlayAbleStage 11 and CurrentPlayingStage 11.
			ClientDataManager.Instance.MaxPlayAbleStage = loginResultMessage.LastClearStage +1;
			ClientDataManager.Instance.CurrentPlayingStage = loginResultMessage.LastClearStage +1;
			ClientDataManager.Instance.LifeSendInfo = loginResultMessage.LifeSendInfo;
			ClientDataManager.Instance.DecoInfoList = loginResultMessage.DecoList;
			ClientDataManager.Instance.UnlimitedLife = loginResultMessage.UnlimitedLife;
			ClientDataManager.Instance.ShareLastCheck = loginResultMessage.ShareLastCheck;
			ClientDataManager.Instance.ShareCount = loginResultMessage.ShareCount;

			if(ClientDataManager.Instance.DecoInfoList == null)
			{
				ClientDataManager.Instance.DecoInfoList = new List<DecoInfo>();
			}

			// An account without life-send data gets a fresh record with zero sends and the
			// current UTC time. Otherwise UpdateLifeSendInfo brings the existing record up to
			// date.
			if(ClientDataManager.Instance.LifeSendInfo == null)
			{
				ClientDataManager.Instance.LifeSendInfo = new LifeSendInfo();
				ClientDataManager.Instance.LifeSendInfo.LastSendTime = DateTime.UtcNow;
				ClientDataManager.Instance.LifeSendInfo.SendCount = 0;
				ClientDataManager.Instance.LifeSendInfo.LifeSendFriendInfos = new List<LifeSendFriendInfo>();
			}
			else
			{
				ClientDataManager.Instance.UpdateLifeSendInfo();
			}

			// Clamps progress to the stages the client has. For example, with 200 TotalStages and
			// a reported LastClearStage of 205, all three values become 200.
			if(ClientDataManager.Instance.LastClearedStage > TMonoSingleton<StageManager>.Instance.TotalStages)
			{
				ClientDataManager.Instance.LastClearedStage = TMonoSingleton<StageManager>.Instance.TotalStages;
				ClientDataManager.Instance.MaxPlayAbleStage = TMonoSingleton<StageManager>.Instance.TotalStages;
				ClientDataManager.Instance.CurrentPlayingStage = TMonoSingleton<StageManager>.Instance.TotalStages;
			}

			ClientDataManager.Instance.LifeInfo = loginResultMessage.LifeInfo;

			// The friends cache from the reply is kept only while the social session is logged in.
			if (TMonoSingleton<SPASSNSManager>.Instance.IsLogin)
			{
				ClientDataManager.Instance.FriendsCacheInfo = loginResultMessage.FriendsCacheInfo;
			}

			ClientDataManager.Instance.StarScore = loginResultMessage.StarScore;
			// A null item list leaves the ItemInfos already held by ClientDataManager unchanged.
			if(loginResultMessage.ItemInfos != null)
			{
				ClientDataManager.Instance.ItemInfos = loginResultMessage.ItemInfos;
			}
			ClientDataManager.Instance.UserUID = loginResultMessage.UID;
			// The server UID is used as the push-notification tag and the crash-report user
			// identifier, and it is saved through UserManager.
			OneSignal.SendTag("user_id", ClientDataManager.Instance.UserUID);
			Fabric.Crashlytics.Crashlytics.SetUserIdentifier(ClientDataManager.Instance.UserUID);
			TMonoSingleton<UserManager>.Instance.SaveUserUID(ClientDataManager.Instance.UserUID);
			ClientDataManager.Instance.LastDailyRewardClaimTime = loginResultMessage.LastDailyRewardClaimTime;
			ClientDataManager.Instance.Cash = loginResultMessage.Cash;
			ClientDataManager.Instance.Gold = loginResultMessage.Gold;

			//캐릭터 정보 갱신
			if(loginResultMessage.CharacterInfos != null)
			{
				// Registers each owned character by data ID and UID before the current character
				// is set on the next line.
				foreach(BPProtocol.CharacterInfo c in loginResultMessage.CharacterInfos)
				{
					ClientDataManager.Instance.AddNewCharacter(c.DataID, c.UID);
				}
			}

			ClientDataManager.Instance.SetCurrentCharacter(loginResultMessage.CurrentCharacter);

			if( null != loginResultMessage.CharacterCollectionInfo )
			{
				ClientDataManager.Instance.StoreCollection( loginResultMessage.CharacterCollectionInfo.CharacterList, loginResultMessage.CharacterCollectionInfo.CompletedCollectionList );
			}

			ClientDataManager.Instance.DailyRewardExpireTime = loginResultMessage.DailyRewardExpireTime;
			ClientDataManager.Instance.DailyRewardInfo = loginResultMessage.DailyRewardList;

			ClientDataManager.Instance.MissionExpireTime = loginResultMessage.MissionExpireTime;
			if(loginResultMessage.MissionList != null)
			{
				// Missions from the reply are added without a reset first, unlike
				// TryGetNewDailyMission, which calls ResetAll before recreating them.
				foreach(MissionInfo missionInfo in loginResultMessage.MissionList)
				{
					TMonoSingleton<MissionManager>.Instance.CreateMission(missionInfo.MissionID, missionInfo.Count, missionInfo.IsClear);
				}
			}

			if(loginResultMessage.AchievementList != null)
			{
				foreach(AchievementInfo achievementInfo in loginResultMessage.AchievementList)
				{
					TMonoSingleton<AchievementManager>.Instance.CreateAchievement(achievementInfo.AchievementID, achievementInfo.Count, achievementInfo.IsClear);
				}
			}

			// Hides the overlay before loginSuccess, which in initLogin sets IsLoggedIn.
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);

			loginSuccess();
		},delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);

			// loginFail is not called on this branch. The popup takes over instead, and the
			// caller's retry popup does not appear.
			if(errorType == RequestErrorType.lastClearStageError)
			{
				string textTitle = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice");
				string textMessage = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("error.message.account");
				string buttonOK = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("main.ui.option.cs.title");
				string buttonCancel = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("error.message.account.reset");
				UIMessagePopUp uiMessagePopup = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
				// The first button opens a mail draft to support. Its subject is the localized
				// error title in brackets, and its body is the localized template filled with
				// login type, stored user UID, client version, OS and device model.
				Action okAction = delegate {

					string loginType = string.Empty;
					if (ClientDataManager.Instance.PlatformInfo.PlatformType == PlatformType.kFacebook)
					{
						loginType = "Facebook";
					}
					else
					{
						loginType = "Guest";
					}

					string serviceReceiver = "cs@support.example";
					string serviceTitle = string.Format("[{0}]", TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("main.ui.option.cs.mailtitle.error"));
					string serviceMessage = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("main.ui.option.cs.mailmessage");
					// The template's {0} to {4} placeholders follow the argument order given here.
					serviceMessage = string.Format(serviceMessage, loginType, TMonoSingleton<UserManager>.Instance.UserProperty.userUID, ApplicationMain.ClientVersion, SystemInfo.operatingSystem, SystemInfo.deviceModel);
					Application.OpenURL(string.Format("mailto:{0}?subject={1}&body={2}", serviceReceiver, escapeURL(serviceTitle), escapeURL(serviceMessage)));
				};
				// The second button gives up on the account: it deletes client data, resets the
				// stored user data and reloads the login scene.
				Action cancelAction = delegate {
					ClientDataManager.Instance.DeleteClientData();
					TMonoSingleton<UserManager>.Instance.ResetUserData();
					TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kLogin);
				};

				uiMessagePopup.SetMassegePopUp(BPMessageType.kOkAndCancel, textTitle, textMessage, buttonOK, buttonCancel, "No", true, okAction, cancelAction, null, MessageXButtonType.kOk, false, null);
			}
			else
			{
				loginFail(userLoginRequestMessage.MessageType.ToString(), errorType.ToString());
			}
		});
	}

	string escapeURL(string url)
	{
		return WWW.EscapeURL(url).Replace("+", "%20");
	}

	/// <summary>
	/// Marks the shared PlatformInfo as a Facebook login and stores the encoded FBID and access
	/// token as its payload. LoginBP, JoinPlatform, platformLoadAccount and the friend and life
	/// requests send this payload.
	/// </summary>
	public void SetFacebookLogin(string fbID, string accessToken)
	{
		FacebookInfo fbInfo = new FacebookInfo();
		fbInfo.FBID = fbID;
		fbInfo.AccessToken = accessToken;
		ClientDataManager.Instance.PlatformInfo.PlatformType = PlatformType.kFacebook;
		ClientDataManager.Instance.PlatformInfo.Payload = fbInfo.Encode();
	}

	/// <summary>
	/// Links the current account to the platform identity in PlatformInfo. isOverwirte true asks
	/// the server to overwrite an existing link. After success, it may fetch friend info before
	/// calling joinSuccess.
	/// </summary>
	public void JoinPlatform(bool isOverwirte, Action joinSuccess, Action<string, string> joinFail, List<string> friendsList = null, bool isLogin = false)
	{
	
		PlatformJoinRequestMessage joinRequestMessage = new PlatformJoinRequestMessage();
		joinRequestMessage.PlatformInfo = ClientDataManager.Instance.PlatformInfo;
		joinRequestMessage.IsOverwrite = isOverwirte;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessage<PlatformJoinRequestMessage>(joinRequestMessage, delegate
		{
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
			// A non-empty friend list always triggers a friend-info fetch before joinSuccess. The
			// overlay is already off at this point.
			if (friendsList != null && friendsList.Count != 0)
			{
				GetPlatformFriendsInfo(friendsList, delegate {
					joinSuccess();
				});

			}
			else if( !isGetFriendData )
			{
				// With no friend list, the fetch runs only once per manager lifetime. The flag is
				// set before the request so that a second join does not repeat it.
				isGetFriendData = true;
				TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);
				GetPlatformFriendsInfo(friendsList, delegate {
					TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
					joinSuccess();
				});

			}
			else
			{
				joinSuccess();
			}
		}, delegate(RequestErrorType errorType)
		{
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
			// The Facebook ID already belongs to another account.
			if (errorType == RequestErrorType.userAlreadyExistFacebookIDErrorforFacebookJoin)
			{
				// A fresh install that has not cleared any stage has nothing to lose, so the
				// existing account is loaded without asking.
				if (isFirstLogin && ClientDataManager.Instance.LastClearedStage == 0)
				{
					//BackUp Account
					platformLoadAccount(delegate {
						//LoadAccount
						joinSuccess();
					}, joinFail);
				}
				else
				{
					// Otherwise the player chooses. Button 1 retries the join with overwrite set
					// to true, button 2 loads the existing account, and the X button runs
					// CancelJoinPlatform, which undoes the social login.
					UIMessagePopUp uiMessagePopup = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
					if (uiMessagePopup != null)
					{
						Action call = delegate {
							StartCoroutine(CancelJoinPlatform());
						};
						uiMessagePopup.SetMassegePopUp(BPMessageType.kOkAndCancel, TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("message.1.title"), TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("message.1.description"), TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("message.1.button.1"), TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("message.1.button.2"), string.Empty, true, delegate {
							JoinPlatform(true, joinSuccess, joinFail, friendsList);
						}, delegate {
							platformLoadAccount(delegate {
								//LoadAccount
								joinSuccess();
							}, joinFail);
						}, null, MessageXButtonType.kOk, false, call);
					}
				}
			}
			else if (errorType == RequestErrorType.userAlreadyExistPlatformIDErrorforPlatformJoin)
			{
				// An identity that is already linked to this platform counts as a successful join.
				joinSuccess();
			}
			else
			{
				RequestErrorProcess(errorType);
				joinFail(joinRequestMessage.MessageType.ToString(), errorType.ToString());
			}
		});
	}

	/// <summary>
	/// Logs out of the social session and keeps the overlay up until IsLogin turns false or about 5
	/// seconds of frame time have passed. For example, if the logout is seen on the third frame,
	/// the loop stops there.
	/// </summary>
	IEnumerator CancelJoinPlatform()
	{
		TMonoSingleton<SPASSNSManager>.Instance.LogOut(false);
		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);
		float time = 0;
		while (time < 5f)
		{
			yield return null;
			// The check comes after each yielded frame, before that frame's time is added, so a
			// logout that completes during a frame ends the wait at once.
			if ( !TMonoSingleton<SPASSNSManager>.Instance.IsLogin )
				break;
			time += Time.deltaTime;
		}
		TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
	}

	/// <summary>
	/// Asks the server for the ID and password tied to the current platform identity and saves them
	/// through UserManager. The next initLogin therefore signs in to that account.
	/// </summary>
	public void platformLoadAccount(Action successLoad, Action<string, string> failLoad)
	{
		PlatformLoadAccountRequestMessage platformLoadAccountRequestMessage = new PlatformLoadAccountRequestMessage();
		platformLoadAccountRequestMessage.PlatformInfo = ClientDataManager.Instance.PlatformInfo;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessage<PlatformLoadAccountRequestMessage, PlatformLoadAccountResultMessage>(platformLoadAccountRequestMessage, delegate(PlatformLoadAccountResultMessage platformLoadAccountResulttMessage)
		{
			// The loaded credentials replace whatever UserManager held before.
			TMonoSingleton<UserManager>.Instance.SaveUserInfo(platformLoadAccountResulttMessage.ID, platformLoadAccountResulttMessage.Password);

			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
			successLoad();

		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
			failLoad(platformLoadAccountRequestMessage.MessageType.ToString(), errorType.ToString());
		});
	}
	/// <summary>
	/// Runs the full social join. On success it deletes client data and reloads the login scene so
	/// the game starts over with the linked or loaded account. On failure it only shows an error
	/// popup.
	/// </summary>
	public void FacebookJoin()
	{
		FacebookJoinNework(delegate {
			ClientDataManager.Instance.DeleteClientData();
			TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kLogin);
		
		}, delegate(string resultType, string resultMessage) {
			TMonoSingleton<UIManager>.Instance.OpenErrorMessage(resultType, resultMessage);
		});
	}
		
	/// <summary>
	/// Logs out of any existing social session first so Login starts fresh. After a successful
	/// login and friend fetch, it stores the token in PlatformInfo and calls JoinPlatform with the
	/// friend IDs.
	/// </summary>
	public void FacebookJoinNework(Action successFunction, Action<string, string> failFunction)
	{
		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		if (TMonoSingleton<SPASSNSManager>.Instance.IsLogin)
			TMonoSingleton<SPASSNSManager>.Instance.LogOut(false);

		TMonoSingleton<SPASSNSManager>.Instance.Login(delegate {
			// Login Success  
			// get frinds Info
			TMonoSingleton<SPASSNSManager>.Instance.GetUserFriendsInfo(delegate
			{
				List<string> friendsList = new List<string>();

				foreach(KeyValuePair<string, FBUserInfos> kvp in TMonoSingleton<SPASSNSManager>.Instance.FriendsInfoDict)
				{
					// The friends dictionary is keyed by user ID and can include the player's own
					// ID, which is left out of the list sent to the server.
					if(!TMonoSingleton<SPASSNSManager>.Instance.MyUserId.Equals(kvp.Key))
					{
						friendsList.Add(kvp.Key);
					}
				}

				SetFacebookLogin(TMonoSingleton<SPASSNSManager>.Instance.MyUserId, TMonoSingleton<SPASSNSManager>.Instance.AccessToken);
				//사업 서버에 퍼블릭 로그인.
				JoinPlatform(false, delegate {
					successFunction();
				}, failFunction, friendsList, false);
			}, false);

		}, delegate {
			// Login Failed
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
		});
	}

	/// <summary>
	/// Requests server info only for the friends that ClientDataManager reports as needing an
	/// update. An empty or null filtered list calls GetInfoSuccess at once, and a request error
	/// also calls it, so the join flow continues either way.
	/// </summary>
	public void GetPlatformFriendsInfo(List<string> friendsList, Action GetInfoSuccess)
	{
		List<string> filterUpdateTime = ClientDataManager.Instance.GetUpdatableFriendList(friendsList);
		if (filterUpdateTime == null || filterUpdateTime.Count == 0) 
		{
			GetInfoSuccess();
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
			return;
		}
		PlatformFriendInfoRequestMessage platformFriendInfoRequestMessage = new PlatformFriendInfoRequestMessage();
		platformFriendInfoRequestMessage.PlatformInfo = ClientDataManager.Instance.PlatformInfo;
		platformFriendInfoRequestMessage.FriendList = filterUpdateTime;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessageAsync<PlatformFriendInfoRequestMessage, PlatformFriendInfoResultMessage>(platformFriendInfoRequestMessage, delegate(PlatformFriendInfoResultMessage platformFriendInfoResultMessage)
		{
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);

			ClientDataManager.Instance.SetFreindsInfo(platformFriendInfoResultMessage.FriendInfos);

			GetInfoSuccess();
		}, delegate (RequestErrorType errorType) 
		{
			RequestErrorProcess(errorType);
			GetInfoSuccess();
		});
	}

	/// <summary>
	/// Tells the server a stage is starting, with the play type and the items brought in. After the
	/// server accepts, those items are consumed locally and the used-item record is cleared.
	/// </summary>
	public void SendStageEnter(int stageNum, PlayType playType = PlayType.StageTypeNormal, List<ItemInfo> itemList = null, Action stageEnterSuccess = null, Action<string, string> stageEnterFail = null)
	{
		if (IsDeveleopment)
		{
			stageEnterSuccess();
			return;
		}
		StageEnterRequestMessage stageEnterRequestMessage = new StageEnterRequestMessage();
		stageEnterRequestMessage.Stage = stageNum;
		stageEnterRequestMessage.PlayType = playType;
		stageEnterRequestMessage.ItemUse = itemList;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessage<StageEnterRequestMessage, StageEnterResultMessage>
		(stageEnterRequestMessage, delegate(StageEnterResultMessage stageEnterResultMessage)
		{
			// Consumes one local item per entry in itemList, with ItemID cast to the in-game item
			// type. This happens only after the server has accepted the entry.
			for(int i = 0; i < itemList.Count; i++)
			{
				ClientDataManager.Instance.UseUserItem((IngameItemType)itemList[i].ItemID);
			}
			ClientDataManager.Instance.ClearUsedItemInfo();

			// For normal stages, the map's bonus star rate is updated only when a StageMapManager
			// instance exists.
			if (playType == PlayType.StageTypeNormal &&  TMonoSingleton<StageMapManager>.Instance != null )
			{
				TMonoSingleton<StageMapManager>.Instance.UpdateCurrentBonusStageStarRate(stageNum, true);
			}

			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
			stageEnterSuccess();
		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
			if (stageEnterFail != null)
				stageEnterFail(stageEnterRequestMessage.MessageType.ToString(), errorType.ToString());
		});
	}

	/// <summary>
	/// Reports a finished stage with its score, result and used items. On a successful bonus clear,
	/// it grants the server rewards and queues popups for newly reached reward tiers.
	/// </summary>
	public void SendStageClear(int stageNum, int Score, int inMove, int remainMove, int skillUseCount, bool isClear, List<ItemInfo> usedItemList, PlayType playType = PlayType.StageTypeNormal, System.Action stageClearRequestSuccess = null, System.Action<string, string> stageClearRequestFail = null)
	{
		if (IsDeveleopment)
		{
			stageClearRequestSuccess();
			return;
		}

		StageClearRequestMessage stageClearRequestMessage = new StageClearRequestMessage();
		stageClearRequestMessage.Stage = stageNum;
		stageClearRequestMessage.PlayType = playType;
		stageClearRequestMessage.Score = Score;
		stageClearRequestMessage.IsSuccess = isClear;
		stageClearRequestMessage.ItemUse = usedItemList;
		// The play log comes from MissionManager and is built from the move counts and skill uses
		// passed in.
		stageClearRequestMessage.PlayLog = TMonoSingleton<MissionManager>.Instance.ReportProgressToServer(inMove, remainMove, skillUseCount);

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessage<StageClearRequestMessage, StageClearResultMessage>(stageClearRequestMessage, delegate(StageClearResultMessage stageClearResultMessage)
		{
			ClientDataManager.Instance.ClearUsedItemInfo();

			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
			TMonoSingleton<UserManager>.Instance.ClearItemUseInfo();

			if(isClear)
			{

				if (playType == PlayType.StageTypeBonus)
				{
					List<StageClearRewardInfo> stageClearRewardInfoList = stageClearResultMessage.RewardInfos;
					// The stored clear record for this bonus stage is updated in place, so the
					// next clear compares against the new tier.
					StageClearInfo stageClearInfo = ClientDataManager.Instance.StageClearInfos.Find(x => x.PlayType == playType && x.Stage == stageNum);
					int beforeRewardTier = stageClearInfo.ReceivedRewardTier;
					stageClearInfo.ReceivedRewardTier = stageClearResultMessage.ReceivedRewardTier;

					if( null != stageClearRewardInfoList )
					{
						for (int i = 0; i < stageClearRewardInfoList.Count; i++)
						{
							ClientDataManager.Instance.GiveReward(stageClearRewardInfoList[i].RewardResult);
						}
					}

					// The rewards of the newly received star tiers are shown on the map, by the
					// reward popup, before the next stage popup.
					List<RewardInfo> eventRewardInfoList = new List<RewardInfo>();
					BonusStageData bonusStageData = TMonoSingleton<LogicDataManager>.Instance.BonusStageDataStorage.BonusStageDataDict[stageNum];
					// Collects the rewards for every tier above the old one, up to the one just
					// received. For example, going from tier 1 to tier 3 adds the reward data at
					// tiers 2 and 3.
					for (int tier = beforeRewardTier + 1; tier <= stageClearResultMessage.ReceivedRewardTier; tier++)
					{
						RewardData rewardData = bonusStageData.rewardDatas[tier];
						eventRewardInfoList.Add(new RewardInfo { RewardType = (RewardType)rewardData.RewardType, TypeID = rewardData.RewardId, Amount = rewardData.RewardAmount });
					}
					// The event reward list is replaced only when at least one new tier was
					// reached.
					if (eventRewardInfoList.Count > 0)
					{
						ClientDataManager.Instance.GetEventRewardInfoList = eventRewardInfoList;
					}
				}
				// The map's star rate is updated whenever a StageMapManager instance exists,
				// whatever the play type.
				if(playType == PlayType.StageTypeNormal || TMonoSingleton<StageMapManager>.Instance != null)
				{
					if( TMonoSingleton<StageMapManager>.Instance != null )
					{
						TMonoSingleton<StageMapManager>.Instance.UpdateCurrentBonusStageStarRate(stageNum,false);
					}
				}


			}

			stageClearRequestSuccess();
		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
			if (stageClearRequestFail != null)
				stageClearRequestFail(stageClearRequestMessage.MessageType.ToString(), errorType.ToString());
		});
	}

	// Ranking Scene
	public void GetGlobalStageRanking(int stageNum, Action<List<ScoreInfo>, long> rankingRequestMessageSuccess, Action<string, string> rankingRequestMessageFail = null)
	{
		// Global ranking requests are sent asynchronously without the loading overlay. Success
		// passes the score list and the player's own ranking.
		RankingGlobalRequestMessage rankingGlobalRequestMessage = new RankingGlobalRequestMessage();
		rankingGlobalRequestMessage.Stage = stageNum;

		TMonoSingleton<NetworkManager>.Instance.RequestMessageAsync<RankingGlobalRequestMessage, RankingGlobalResultMessage>(rankingGlobalRequestMessage, delegate(RankingGlobalResultMessage rankingGlobalResultMessage)
		{
			rankingRequestMessageSuccess(rankingGlobalResultMessage.ScoreInfos, rankingGlobalResultMessage.userRanking);
		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
			if(rankingRequestMessageFail != null)
				rankingRequestMessageFail(rankingGlobalRequestMessage.MessageType.ToString(), errorType.ToString());
		});
	}

	// Ranking Scene
	public void GetFriendsStageRanking(int stageNum, Action<int, List<ScoreInfo>> rankingRequestMessageSuccess, Action<string, string> rankingRequestMessageFail = null)
	{
		// Builds the friend UID list from the cached friend infos. A null or empty cache answers
		// at once with an empty score list and sends no request.
		List<FriendInfo> friendsInfoList = ClientDataManager.Instance.GetFriendsInfoList();
		if( null != friendsInfoList )
		{
			if(friendsInfoList.Count == 0)
			{
				rankingRequestMessageSuccess(stageNum, new List< ScoreInfo >());
				return;
			}

			List<string> friendList = new List<string>();
			RankingFriendsRequestMessage rankingFriendsRequestMessage = new RankingFriendsRequestMessage();
			rankingFriendsRequestMessage.Stage = stageNum;

			for(int k = 0; k < friendsInfoList.Count; k++)
			{
				friendList.Add(friendsInfoList[k].UID);
			}

			rankingFriendsRequestMessage.FriendList = friendList;

			TMonoSingleton<NetworkManager>.Instance.RequestMessageAsync<RankingFriendsRequestMessage, RankingFriendsResultMessage>(rankingFriendsRequestMessage, delegate(RankingFriendsResultMessage rankingFriendsResultMessage)
			{
				// A null score list in the reply becomes an empty one before it reaches the
				// callback.
				if(rankingFriendsResultMessage.ScoreInfos == null)
					rankingFriendsResultMessage.ScoreInfos = new List<ScoreInfo>();

				rankingRequestMessageSuccess(stageNum, rankingFriendsResultMessage.ScoreInfos);

			},delegate(RequestErrorType errorType)
			{
				RequestErrorProcess(errorType);
			});

		}
		else
		{
			rankingRequestMessageSuccess(stageNum, new List<ScoreInfo>());
		}



	}

	/// <summary>
	/// Buys a gacha character. On success it charges for it and hands the result to the gacha
	/// popup. Payment follows this order: a coupon item, then the discounted price, then the full
	/// price.
	/// </summary>
	public void TryGachaCharacter(GachaStockData gData, bool isCoupon, bool isDiscount)
	{
		//get character json from server
		CharacterGachaBuyRequest buyRequest = new CharacterGachaBuyRequest();
		buyRequest.GachaType = (CharacterGachaType)gData.gachaType;
		buyRequest.StockId = gData.stockId;
		buyRequest.IsCoupon = isCoupon;
		buyRequest.isDiscount = isDiscount;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessage<CharacterGachaBuyRequest, CharacterGachaBuyResult>(buyRequest, delegate(CharacterGachaBuyResult characterGachaBuyResult)
		{
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);

			// isNew is read before AddNewCharacter. Read afterwards, the character would already
			// count as owned.
			bool isNew = !ClientDataManager.Instance.IsCharacterAlreadyGained(characterGachaBuyResult.result.DataID);

			Character gachaCharacter = ClientDataManager.Instance.AddNewCharacter(characterGachaBuyResult.result.DataID, characterGachaBuyResult.result.UID);

			if(isCoupon)
			{
				ClientDataManager.Instance.UseUserItem((IngameItemType)gData.couponID);
			}
			else if(isDiscount)
			{
				ClientDataManager.Instance.DecreaseCurrency((CurrencyType)gData.priceType, gData.priceDiscountValue);
			}
			else
			{
				ClientDataManager.Instance.DecreaseCurrency((CurrencyType)gData.priceType, gData.priceValue);
			}

			(TMonoSingleton<UIManager>.Instance.GetUI(UIType.kGachaPopup) as UIGachaPopup).GachaSuccessResult(gData, gachaCharacter, isNew);
		}, delegate(RequestErrorType errorType) {
			RequestErrorProcess(errorType);
			TMonoSingleton<UIManager>.Instance.OpenErrorMessage("Error", errorType.ToString());
		});
	}

	/// <summary>
	/// Combines material characters into a new one. The combine rule is looked up by the grade of
	/// the first character in the list. If that rule or the selected UIDs cannot be found, it
	/// returns without a request or UI.
	/// </summary>
	public void Combine(List<CharacterData> combineCharacterList, GachaStockData gData)
	{
		CharacterCombineData cData;
		if (!TMonoSingleton<LogicDataManager>.Instance.CharacterCombineDataStorage.CharacterCombineDataDict.TryGetValue(combineCharacterList[0].grade, out cData))
		{
			return;
		}

		// The combine gacha stock is chosen from the pool for the rule's gacha type at the current
		// UTC time.
		GachaStockData combineGachaStock = TMonoSingleton<LogicDataManager>.Instance.GachaStockDataStorage.GetGachaDataFromPool(cData.gachaType, DateTime.UtcNow);

		List<string> selectedCharacterUID;

		if (!ClientDataManager.Instance.GetSelectedCharacterUID(combineCharacterList, out selectedCharacterUID))
		{
			return;
		}

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		CharacterCombineRequest combineRequest = new CharacterCombineRequest();
		combineRequest.CombineType = (CharacterCombineType)cData.combineID;
		combineRequest.StockId = combineGachaStock.stockId;
		combineRequest.MaterialCharacters = selectedCharacterUID;

		TMonoSingleton<NetworkManager>.Instance.RequestMessage<CharacterCombineRequest, CharacterCombineResult>(combineRequest, delegate(CharacterCombineResult characterCombineResult)
		{
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);

			ClientDataManager.Instance.AddNewCharacter(characterCombineResult.result.DataID, characterCombineResult.result.UID);
			// The charge uses the price in the gData argument, not the pooled combine stock.
			ClientDataManager.Instance.DecreaseCurrency((CurrencyType)gData.priceType, gData.priceValue);

			(TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency) as UICurrency).UpdateCurrency(true);
			(TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCharacterCombine) as UICharacterCombine).CombineResult(selectedCharacterUID, characterCombineResult.result.DataID);
			TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UICharacterCombineResult);
		}, delegate(RequestErrorType errorType) {
			RequestErrorProcess(errorType);
			TMonoSingleton<UIManager>.Instance.OpenErrorMessage("Error", errorType.ToString());
		});
	}

	/// <summary>
	/// Sends a character switch and returns the character right away, before the server answers.
	/// The current character is set only in the success callback.
	/// </summary>
	public Character ChangeCharacter(int prevID, int id)
	{
		Character character = ClientDataManager.Instance.FindCharacter(id);

		CharacterChangeRequest characterChangeRequest = new CharacterChangeRequest();
		characterChangeRequest.UID = character.m_uid;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessage<CharacterChangeRequest>(characterChangeRequest, delegate
		{
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
			ClientDataManager.Instance.SetCurrentCharacter(character);

			TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UICharacterSelected);

			UICharacterSelect uiCharacterSelect = TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCharacterSelect) as UICharacterSelect;
			if (uiCharacterSelect != null)
			{
				uiCharacterSelect.UpdateCurrentCharacter();
			}
		}, delegate(RequestErrorType errorType) {
			RequestErrorProcess(errorType);
		});

		return character;
	}

	/// <summary>
	/// Requests a daily-reward refresh. The caller's callback gets the result before the overlay is
	/// hidden.
	/// </summary>
	public void RefreshDailyReward(Action<DailyRewardRefreshResult> DailyRewardRefreshSuccess, Action<string, string> DailyRewardRefreshFail)
	{
		DailyRewardRefreshRequest dailyRewardRefreshRequest = new DailyRewardRefreshRequest();

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessage<DailyRewardRefreshRequest, DailyRewardRefreshResult>(dailyRewardRefreshRequest, delegate(DailyRewardRefreshResult dailyRewardRefreshResult)
		{
			DailyRewardRefreshSuccess(dailyRewardRefreshResult);
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
			DailyRewardRefreshFail(dailyRewardRefreshRequest.MessageType.ToString(), errorType.ToString());
		});
	}

	public void GetDailyReward(Action<RewardInfo, RewardResultInfo> DailyRewardRequestMessageSuccess, Action<string, string> DailyRewardRequestMessageFail = null)
	{
		// Decided before sending: a spin that is not free is a cash request and is charged the
		// configured refresh price after success.
		bool isFreeSpin = ClientDataManager.Instance.IsDailyRewardFree();

		DailyRewardClaimRequest dailyRewardClaimRequest = new DailyRewardClaimRequest();
		dailyRewardClaimRequest.isCash = !isFreeSpin;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessage<DailyRewardClaimRequest, DailyRewardClaimResult>(dailyRewardClaimRequest, delegate(DailyRewardClaimResult dailyRewardClaimResult)
		{
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
			// The claim time recorded is the client's UTC now, not a server time.
			ClientDataManager.Instance.LastDailyRewardClaimTime = DateTime.UtcNow;
			if (!isFreeSpin)
			{
				ClientDataManager.Instance.DecreaseCurrency((CurrencyType)TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.DailyRewardRefreshPriceType, TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.DailyRewardRefreshPrice);
			}

			DailyRewardRequestMessageSuccess(dailyRewardClaimResult.ResultRewardInfo, dailyRewardClaimResult.RewardResult);
		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
			if (DailyRewardRequestMessageFail != null)
				DailyRewardRequestMessageFail(dailyRewardClaimRequest.MessageType.ToString(), errorType.ToString());
		});
	}

	/// <summary>
	/// Fetches mail in the background without the overlay. It stores the list and rebuilds the mail
	/// items only if the main state UI is open.
	/// </summary>
	public void GetPostData()
	{
		PostDataRequestMessage postDataRequestMessage = new PostDataRequestMessage();
		TMonoSingleton<NetworkManager>.Instance.RequestMessageAsync<PostDataRequestMessage, PostDataResultMessage>(postDataRequestMessage, delegate(PostDataResultMessage postDataResultMessage)
		{
			ClientDataManager.Instance.PostInfos = postDataResultMessage.PostList;
			UIMainState uiMainState = TMonoSingleton<UIManager>.Instance.GetUI(UIType.kMainState) as UIMainState;
			if(uiMainState != null)
			{
				uiMainState.CreateMailItem(ClientDataManager.Instance.PostInfos);
			}
		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
		});
	}

	/// <summary>
	/// An empty post list returns immediately without a request and without calling either
	/// callback.
	/// </summary>
	public void SendPostReceive(List<string> postList, Action<RewardResultInfo> PostReceiveSuccess, Action<string, string> PostReceiveRequestMessageFail = null)
	{
		if (postList.Count == 0)
		{
			return;
		}
		PostReceiveRequestMessage postReceiveRequestMessage = new PostReceiveRequestMessage();
		postReceiveRequestMessage.PostList = postList;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessageAsync<PostReceiveRequestMessage, PostReceiveResultMessage>(postReceiveRequestMessage, delegate(PostReceiveResultMessage postReceiveResultMessage)
		{
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);

			PostReceiveSuccess(postReceiveResultMessage.RewardResult);
		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
		});
	}

	/// <summary>
	/// Sends lives to friends through the platform. On success it stamps the send time and adds a
	/// record with SendCount 1 for each friend not already listed. Existing records are left
	/// unchanged.
	/// </summary>
	public void SendPlatformLife(List<string> friendList, Action sendLifeSuccess)
	{
		PlatformSendLifeRequestMessage sendLifeRequestMessage = new PlatformSendLifeRequestMessage();
		sendLifeRequestMessage.FriendList = friendList;
		sendLifeRequestMessage.PlatformInfo = ClientDataManager.Instance.PlatformInfo;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);
		TMonoSingleton<NetworkManager>.Instance.RequestMessage<PlatformSendLifeRequestMessage, PlatformSendLifeResultMessage>(sendLifeRequestMessage, delegate(PlatformSendLifeResultMessage resultMessage)
		{
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);

			ClientDataManager.Instance.LifeSendInfo.LastSendTime = DateTime.UtcNow;

			if(ClientDataManager.Instance.LifeSendInfo.LifeSendFriendInfos == null)
			{
				ClientDataManager.Instance.LifeSendInfo.LifeSendFriendInfos = new List<LifeSendFriendInfo>();
			}

			for(int i = 0; i < friendList.Count; i++)
			{
				LifeSendFriendInfo friend = ClientDataManager.Instance.LifeSendInfo.LifeSendFriendInfos.Find(x => x.UID == friendList[i]);
				if(friend == null)
				{
					LifeSendFriendInfo updatedFriend = new LifeSendFriendInfo();
					updatedFriend.UID = friendList[i];
					updatedFriend.SendCount = 1;
					ClientDataManager.Instance.LifeSendInfo.LifeSendFriendInfos.Add(updatedFriend);
				}
			}

			sendLifeSuccess();

		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
		});
	}

	/// <summary>
	/// Buys a store stock item. On success it grants the server's reward result, then calls the
	/// callback before hiding the overlay.
	/// </summary>
	public void TryStoreStockBuy(int stockId, Action storeStockBuySuccess, Action<string, string> storeStockBuyFail = null)
	{
		StoreStockBuyRequestMessage storeStockBuyRequestMessage = new StoreStockBuyRequestMessage();
		storeStockBuyRequestMessage.StockId = stockId;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessageAsync<StoreStockBuyRequestMessage, StoreStockBuyResultMessage>(storeStockBuyRequestMessage, delegate(StoreStockBuyResultMessage storeStockBuyResultMessage)
		{
			ClientDataManager.Instance.GiveReward(storeStockBuyResultMessage.RewardResult);

			storeStockBuySuccess();
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);

		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
			if (storeStockBuyFail != null)
				storeStockBuyFail(storeStockBuyRequestMessage.MessageType.ToString(), errorType.ToString());
		});
	}

	/// <summary>
	/// Only hides the loading overlay. Every failure path above calls it before showing a popup or
	/// calling a fail callback.
	/// </summary>
	public void RequestErrorProcess(RequestErrorType errorType)
	{
		TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
	}
		
	/// <summary>
	/// Asks the server to continue a stage, and calls onSuccess once it replies.
	/// </summary>
	public void SendStageContinue(PlayType playType, int stageNum, Action onSuccess)
	{
		StageContinueRequestMessage message = new StageContinueRequestMessage();
		message.PlayType = playType;
		message.Stage = stageNum;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessage<StageContinueRequestMessage>(message, delegate()
		{
			

			onSuccess();
		}, delegate(RequestErrorType errorType) {
			RequestErrorProcess(errorType);
		});
	}

	/// <summary>
	/// Buys a decoration at its unlock or original price, depending on isUnlocked. After success it
	/// adds a DecoInfo with Index -1 to the client list.
	/// </summary>
	public void BuyDecorationItem(DecorationData dData, bool isUnlocked, Action buyDecoSueccess, Action<string, string> buyDecoFail)
	{
		DecoBuyRequest decoBuyReqeust = new DecoBuyRequest();
		decoBuyReqeust.DecoID = dData.DecoID;
		decoBuyReqeust.IsUnlocked = isUnlocked;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessageAsync<DecoBuyRequest, DecoBuyResult>(decoBuyReqeust, delegate(DecoBuyResult decoBuyResult)
		{

			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);

			ClientDataManager.Instance.DecreaseCurrency((CurrencyType)(isUnlocked ? dData.CurrencyTypeUnlock : dData.CurrencyTypeOriginal), isUnlocked ? dData.CurrencyValueUnlock : dData.CurrencyValueOriginal);

			DecoInfo dInfo = new DecoInfo();
			dInfo.DecoID = dData.DecoID;
			dInfo.Index = -1;

			ClientDataManager.Instance.AddDecoInfo(dInfo);

			buyDecoSueccess();

		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
			buyDecoFail(decoBuyReqeust.MessageType.ToString(), errorType.ToString());
		});
	}

	/// <summary>
	/// Sends the equipped decoration list in the background. The success callback does nothing, and
	/// a failure only hides the overlay.
	/// </summary>
	public void EquipDecorationItem(List<DecoInfo> dList)
	{
		DecoEquipRequest request = new DecoEquipRequest();
		request.decoList = dList;

		TMonoSingleton<NetworkManager>.Instance.RequestMessageAsync<DecoEquipRequest, DecoEquipResult>(request, delegate(DecoEquipResult decoEquipResult)
		{

		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
		});
	}

	/// <summary>
	/// Claims a mission reward. While a mission or achievement claim is in flight, further calls
	/// return at once. The mission is cleared and redrawn only when the main state UI exists, but
	/// the reward is granted either way.
	/// </summary>
	public void TryGetMissionReward(int missionID)
	{
		if (m_waitForServer)
		{
			return;
		}

		MissionRewardRequest missionRewardRequest = new MissionRewardRequest();
		missionRewardRequest.MissionID = missionID;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);
		m_waitForServer = true;

		TMonoSingleton<NetworkManager>.Instance.RequestMessageAsync<MissionRewardRequest, MissionRewardResult>(missionRewardRequest, delegate(MissionRewardResult missionRewardResult)
		{
			UIMainState uiMainState = TMonoSingleton<UIManager>.Instance.GetUI(UIType.kMainState) as UIMainState;
			if(uiMainState != null)
			{
				TMonoSingleton<MissionManager>.Instance.ClearMission(missionID);
				uiMainState.UpdateMissionItems();
			}
			ClientDataManager.Instance.GiveReward(missionRewardResult.RewardResult);

			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
			m_waitForServer = false;
		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
			m_waitForServer = false;
		});
	}

	/// <summary>
	/// Replaces all missions with the server's new daily list and expiry time, then calls
	/// onSuccess.
	/// </summary>
	public void TryGetNewDailyMission(System.Action onSuccess)
	{
		MissionInfoRequest missionInfoRequest = new MissionInfoRequest();

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessageAsync<MissionInfoRequest, MissionInfoResult>(missionInfoRequest, delegate(MissionInfoResult missionInfoResult)
		{
			TMonoSingleton<MissionManager>.Instance.ResetAll();
			foreach(MissionInfo info in missionInfoResult.MissionInfoList)
			{
				TMonoSingleton<MissionManager>.Instance.CreateMission(info.MissionID, info.Count, info.IsClear);
			}
			ClientDataManager.Instance.MissionExpireTime = missionInfoResult.MissionExpireTime;

			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);

			onSuccess();
		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
		});
	}

	/// <summary>
	/// Claims an achievement reward under the same in-flight guard as missions. It clears the
	/// achievement, adds the next one if the server sent one, and re-sorts the list by achievement
	/// ID before redrawing.
	/// </summary>
	public void TryGetAchievementReward(int achievementID)
	{
		if (m_waitForServer)
		{
			return;
		}

		AchievementRewardRequest achievementRewardRequest = new AchievementRewardRequest();
		achievementRewardRequest.AchievementID = achievementID;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);
		m_waitForServer = true;

		TMonoSingleton<NetworkManager>.Instance.RequestMessageAsync<AchievementRewardRequest, AchievementRewardResult>(achievementRewardRequest, delegate(AchievementRewardResult achievementRewardResult)
		{
			UIMainState uiMainState = TMonoSingleton<UIManager>.Instance.GetUI(UIType.kMainState) as UIMainState;
			if(uiMainState != null)
			{
				TMonoSingleton<AchievementManager>.Instance.ClearAchievement(achievementID);
				if (achievementRewardResult.NextAchievement != null)
				{
					TMonoSingleton<AchievementManager>.Instance.CreateAchievement(achievementRewardResult.NextAchievement.AchievementID, achievementRewardResult.NextAchievement.Count, achievementRewardResult.NextAchievement.IsClear);
				}

				// Sorting by ID puts a newly added next achievement in order among the existing
				// items.
				TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList.Sort((UIAchievementItemData a, UIAchievementItemData b) => a.AchievementData.ID.CompareTo(b.AchievementData.ID));

				uiMainState.UpdateAchievementItems();
			}
			ClientDataManager.Instance.GiveReward(achievementRewardResult.RewardResult);

			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
			m_waitForServer = false;
		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
			m_waitForServer = false;
		});
	}

	/// <summary>
	/// Sends the share message.
	/// </summary>
	/// <param name="stageNum">Stage number.</param>
	/// <param name="successShareAction">Success share action.</param>
	public void SendShareMessage(int stageNum, Action successShareAction)
	{
		// On success it grants the reward, records the share time as client UTC now, and
		// increments the local share count, which LoginBP loads from the server.
		ShareRewardRequest shareRewardRequest = new ShareRewardRequest();
		shareRewardRequest.Stage = stageNum;

		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

		TMonoSingleton<NetworkManager>.Instance.RequestMessage<ShareRewardRequest, ShareRewardResult>(shareRewardRequest, delegate(ShareRewardResult shareRewardResult)
		{
			ClientDataManager.Instance.GiveReward(shareRewardResult.RewardResult);
			ClientDataManager.Instance.ShareLastCheck = DateTime.UtcNow;
			ClientDataManager.Instance.ShareCount ++;

			TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
			successShareAction();
		}, delegate(RequestErrorType errorType)
		{
			RequestErrorProcess(errorType);
		});
	}
}
