/*
 * Entry points for scene initialization; each takes a taskDone(success, progress) callback and
 * reports (true, 1) when it finishes. Login setup checks server status, downloads asset bundles,
 * then creates or resets the managers, sets up purchasing and network, and starts the login check.
 * The stage map setup loads the map before opening its UI, then shows dated event popups one at a
 * time, each held back per user until the next local midnight through PlayerPrefs. Game setup
 * creates core managers, builds the decoration room and character, and queues delayed popups. The
 * character and user home scenes open their UI and report done at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElneFen.Data;
using ElneFen.Logic;
using PelbeLor.Library;
using UnityEngine;
using UnityEngine.Purchasing;

public class SceneMaster : MonoBehaviour
{
	public void LoginSceneInitialize(Action<bool, float> taskDone)
	{
		base.StartCoroutine(this.InitializeLoginScene());
		// Reported right after the coroutine starts, so the caller sees the task as done while
		// login setup still runs over later frames.
		taskDone(true, 1f);
	}

	private IEnumerator InitializeLoginScene()
	{
		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true, false);
		TMonoSingleton<BPNetworkManager>.Create();
		yield return base.StartCoroutine(this.CheckServerStatus());
		// The loading indicator is shown again because a server status popup hides it.
		TMonoSingleton<UIManager>.Instance.OnLoadingActive(true, false);
		// The download finishes before logic data is loaded and before any of the managers below
		// are created.
		yield return base.StartCoroutine(this.downloadBundle());
		TMonoSingleton<SPASSNSManager>.Create();
		TMonoSingleton<LogicDataManager>.Instance.LoadLogicData();
		TMonoSingleton<StageManager>.Create();
		TMonoSingleton<BonusStageManager>.Create();
		TMonoSingleton<ScreenManager>.Create();
		TMonoSingleton<SpriteManager>.Create();
		TMonoSingleton<SpriteManager>.Instance.SetSprites();
		TMonoSingleton<TileSpriteManager>.Create();
		TMonoSingleton<GameCenterManager>.Create();
		TMonoSingleton<ScoreCalculator>.Create();
		TMonoSingleton<EffectManager>.Create();
		TMonoSingleton<GameManager>.Create();
		TMonoSingleton<TileAnimatorManager>.Create();
		TMonoSingleton<LoginManager>.Create();
		// On a return to login the existing NPC, mission and achievement managers are
		// reinitialized or reset rather than created again.
		if (TMonoSingleton<NPCManager>.Instance == null)
		{
			TMonoSingleton<NPCManager>.Create();
		}
		else
		{
			TMonoSingleton<NPCManager>.Instance.Initialize();
		}
		if (TMonoSingleton<MissionManager>.Instance == null)
		{
			TMonoSingleton<MissionManager>.Create();
		}
		else
		{
			TMonoSingleton<MissionManager>.Instance.ResetAll();
		}
		if (TMonoSingleton<AchievementManager>.Instance == null)
		{
			TMonoSingleton<AchievementManager>.Create();
		}
		else
		{
			TMonoSingleton<AchievementManager>.Instance.ResetAll();
		}
		TMonoSingleton<TutorialMananger>.Create();
		TMonoSingleton<NoticeManager>.Create();
		TMonoSingleton<SoundManager>.Create();
		TMonoSingleton<SoundManager>.Instance.PlayBGM(SoundType.BGMTitle, false);
		this.generateIAPManager();
		TMonoSingleton<BPNetworkManager>.Instance.IsLoggedIn = false;
		TMonoSingleton<BPNetworkManager>.Instance.IsNoneServer = false;
		NetworkConfig.SetRequestUrl(true);
		TMonoSingleton<BPNetworkManager>.Instance.initNetwork();
		// Not waited on; the loading indicator is hidden right after it starts.
		base.StartCoroutine(TMonoSingleton<LoginManager>.Instance.LoginCheck());
		TMonoSingleton<BPNotificationManager>.Create();
		TMonoSingleton<UIManager>.Instance.OnLoadingActive(false, false);
		yield break;
	}

	private IEnumerator CheckServerStatus()
	{
		ServerStatus status = new ServerStatus();
		status.DisplayAlertPopup = new Action<ServerStatus.BPMessagePopupData>(this.displayPopup);
		// Each time Load invokes the delegate it was given, a new Load starts on the same
		// ServerStatus object.
		this.loadSererStatus(status);
		while (!status.loaded)
		{
			yield return null;
		}
		// Holds until the status allows play and no popup is open, so a notice popup blocks the
		// rest of login setup.
		while (!status.CanPlay() || TMonoSingleton<UIManager>.Instance.IsPopupOpened())
		{
			yield return null;
		}
		yield return null;
		yield break;
	}

	private void loadSererStatus(ServerStatus serverStatus)
	{
		base.StartCoroutine(serverStatus.Load(delegate
		{
			this.loadSererStatus(serverStatus);
		}));
	}

	private IEnumerator downloadBundle()
	{
		AssetBundleDownLoader downloader = TMonoSingleton<AssetBundleDownLoader>.Create();
		downloader.ClearLoadedBundles();
		if (EditorSettingScript.BundleOption == EditorSettingScript.AssetBundle.Server)
		{
			downloader.SetURL(NetworkConfig.AssetBundleDownloadPath, NetworkConfig.AssetBundleDownloadSecondPath);
		}
		else
		{
			downloader.SetURL(downloader.GetLocalAssetBundlePath(), downloader.GetLocalAssetBundlePath());
		}
		yield return base.StartCoroutine(downloader.CheckNewVersion(delegate(bool r)
		{
			// Once set, this flag stays true on this instance, so a later call on the same object
			// does not wait here.
			this.m_assetBundleVersionChecked = true;
		}));
		while (!this.m_assetBundleVersionChecked)
		{
			yield return null;
		}
		// Bundles are downloaded only when UseAssetBundle is on; progress reports are ignored.
		if (AssetBundleDownLoader.UseAssetBundle)
		{
			yield return base.StartCoroutine(downloader.Download(delegate(AssetBundleDownLoadProgressInfo i)
			{
			}));
		}
		yield return null;
		yield break;
	}

	private void displayPopup(ServerStatus.BPMessagePopupData data)
	{
		// The loading indicator is hidden so that the popup is visible.
		TMonoSingleton<UIManager>.Instance.OnLoadingActive(false, false);
		UIMessagePopUp uimessagePopUp = TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp, 0) as UIMessagePopUp;
		string title = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice");
		uimessagePopUp.SetMassegePopUp(data.messageType, title, data.message, data.okayButtonString, data.cancelButtonString, data.cancelButtonString, false, data.okayButtonAction, data.cancelButtonAction, null, MessageXButtonType.kCancel, false, null);
	}

	private void generateIAPManager()
	{
		TMonoSingleton<IAPManager>.Create();
		TMonoSingleton<IAPManager>.Instance.SetProducts(this.getPurchasingDataList());
	}

	private List<IAPManager.PurchasingData> getPurchasingDataList()
	{
		// Every IAP row becomes one consumable product, in dictionary order, with no check for
		// duplicate ids.
		List<IAPManager.PurchasingData> list = new List<IAPManager.PurchasingData>();
		Dictionary<int, IAPData> iapDataDict = TMonoSingleton<LogicDataManager>.Instance.IAPDataStorage.IAPDataDict;
		foreach (KeyValuePair<int, IAPData> keyValuePair in iapDataDict)
		{
			IAPManager.PurchasingData item;
			item.productId = keyValuePair.Value.google;
			item.type = ProductType.Consumable;
			list.Add(item);
		}
		return list;
	}

	public void StageSceneInitialize(Action<bool, float> taskDone)
	{
		TMonoSingleton<BPNetworkManager>.Instance.GetPostData();
		ClientDataManager.Instance.UpdateLifeSendInfo();
		TMonoSingleton<QualityManager>.Instance.ApplyFramerate(Quality.Default);
		if (TMonoSingleton<StageMapManager>.Instance == null)
		{
			TMonoSingleton<StageMapManager>.Create();
		}
		else
		{
			TMonoSingleton<StageMapManager>.Instance.Initialize();
		}
		TMonoSingleton<ScreenManager>.Instance.setCheckOrientation(true);
		((UIMainState)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kMainState)).gameObject.SetActive(false);
		TMonoSingleton<UIManager>.Instance.OnLoadingActive(false, false);
		TMonoSingleton<TutorialMananger>.Instance.InitTutorialCamera();
		base.StartCoroutine(this.waitForLoadStageMapRoutine(taskDone));
	}

	private IEnumerator waitForLoadStageMapRoutine(Action<bool, float> taskDone)
	{
		yield return base.StartCoroutine(TMonoSingleton<StageMapManager>.Instance.LoadStageMap());
		TMonoSingleton<UIManager>.Instance.Open(UIType.kMainState, 0);
		TMonoSingleton<StageMapManager>.Instance.StartStageMapAni();
		// Popups run on their own coroutine, so taskDone below does not wait for them.
		base.StartCoroutine(this.displayNoticePopups());
		TMonoSingleton<SoundManager>.Instance.PlayBGM(SoundType.BGMMap, true);
		TMonoSingleton<SoundManager>.Instance.ChangeBGMVolume(SoundVolumeStandard.Normal);
		taskDone(true, 1f);
		yield break;
	}

	private IEnumerator displayNoticePopups()
	{
		// The popup component is fetched once and refilled for each entry.
		UIEventPopup eventPopup = TMonoSingleton<UIManager>.Instance.GetUI(UIType.kEventPopup) as UIEventPopup;
		List<EventPopupData> showingPopupList = this.getShowingPopupDataList();
		int count = 0;
		// Shows one popup at a time, moving to the next only once no popup is open; an empty list
		// shows nothing.
		while (count < showingPopupList.Count)
		{
			TMonoSingleton<UIManager>.Instance.Open(UIType.kEventPopup, 0);
			eventPopup.SetPopupData(showingPopupList[count], new Action<EventPopupData>(this.setPopupNewAvailableTime));
			while (TMonoSingleton<UIManager>.Instance.IsPopupOpened())
			{
				yield return null;
			}
			count++;
		}
		yield break;
	}

	private List<EventPopupData> getShowingPopupDataList()
	{
		Dictionary<int, EventPopupData> eventPopupData = TMonoSingleton<LogicDataManager>.Instance.EventPopupDataStorage.EventPopupData;
		List<EventPopupData> list = new List<EventPopupData>();
		foreach (EventPopupData popupData in eventPopupData.Values)
		{
			// The window is checked in UTC, with the start inclusive and the end exclusive; the
			// per-user cooldown is checked in local time.
			if (DateTime.UtcNow >= popupData.start_time && DateTime.UtcNow < popupData.end_time && this.isEventPopupAvailabled(popupData))
			{
				list.Add(popupData);
			}
		}
		// Sorts by descending priority: priorities 1, 5, 3 become 5, 3, 1.
		list.Sort((EventPopupData x1, EventPopupData x2) => x2.priority.CompareTo(x1.priority));
		return list;
	}

	private void setPopupNewAvailableTime(EventPopupData data)
	{
		DateTime now = DateTime.Now;
		// Moves to the next local midnight: at 15:30, TotalHours is 15.5, so 8.5 hours are added.
		now = now.AddHours(24.0 - now.TimeOfDay.TotalHours);
		// The key combines popup resource and user id, so each user has a separate cooldown per
		// popup.
		string key = string.Format("hudeventpopup_{0}_{1}", data.resource, ClientDataManager.Instance.UserUID);
		PlayerPrefs.SetString(key, TimeUtility.GetUnixTimestamp(now).ToString());
	}

	private bool isEventPopupAvailabled(EventPopupData data)
	{
		return DateTime.Now > this.getEventPopupAvailableTime(data);
	}

	private DateTime getEventPopupAvailableTime(EventPopupData data)
	{
		string key = string.Format("hudeventpopup_{0}_{1}", data.resource, ClientDataManager.Instance.UserUID);
		string storedTimestamp = PlayerPrefs.GetString(key, string.Empty);
		long timestamp;
		// A missing or unparsable entry gives a time two days back, which is earlier than local
		// now in any time zone, so the popup counts as available.
		if (string.IsNullOrEmpty(storedTimestamp) || !long.TryParse(storedTimestamp, out timestamp))
		{
			return DateTime.UtcNow.AddDays(-2.0);
		}
		return TimeUtility.GetTimeFromTimestamp(timestamp);
	}

	public void GameSceneInitialize(Action<bool, float> taskDone)
	{
		// Gameplay runs at High (60 fps), while the stage map uses Default (45 fps).
		PelbeLor.Library.TMonoSingleton<QualityManager>.Instance.ApplyFramerate(Quality.High);
		PelbeLor.Library.TMonoSingleton<ScreenManager>.Instance.setCheckOrientation(true);
		TMonoSingleton<ResourceManager>.Create();
		TMonoSingleton<SystemManager>.Create();
		TMonoSingleton<UpdateManager>.Create();
		TMonoSingleton<SceneManager>.Create();
		TMonoSingleton<StageManager>.Create();
		TMonoSingleton<UIManager>.Create();
		TMonoSingleton<LogicDataManager>.Create();
		TMonoSingleton<TutorialMananger>.Instance.InitTutorialCamera();
		TMonoSingleton<SoundManager>.Instance.PlayBGM(SoundType.BGMIngame1, true);
		TMonoSingleton<SoundManager>.Instance.ChangeBGMVolume(SoundVolumeStandard.Normal);
		TMonoSingleton<GameManager>.Instance.LoadStartStage();
		// The room is built from the user's decoration list before the character is parented into
		// it.
		DecorationManager decorationManager = GameObject.Find("DecorationPrefab").GetComponent<DecorationManager>();
		decorationManager.Initialize();
		decorationManager.InitDecorationRoom(ClientDataManager.Instance.DecoInfoList);
		GameObject characterPrefab = TMonoSingleton<SpriteManager>.Instance.GetCharacterPrefab(ClientDataManager.Instance.CurrentCharacter.m_id);
		if (characterPrefab != null && decorationManager != null)
		{
			// With worldPositionStays false, the character keeps its local pose relative to
			// CharacterTransform.
			characterPrefab.transform.SetParent(decorationManager.CharacterTransform, false);
			TMonoSingleton<GameManager>.Instance.SetCharacter(characterPrefab);
		}
		TMonoSingleton<UIManager>.Instance.Open(UIType.kGame, 0);
		((UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency)).UpdateCurrency();
		UIResultPopUp uiResult = (UIResultPopUp)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kPopUpResult);
		UIStagePopUp uistagePopup = (UIStagePopUp)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kStagePopup);
		// The result and stage popups are turned on now and handed to SleepEndEvent with 0.1,
		// which turns them off again.
		uiResult.gameObject.SetActive(true);
		uistagePopup.gameObject.SetActive(true);
		base.StartCoroutine(BPUtillity.SleepEndEvent(delegate
		{
			uiResult.gameObject.SetActive(false);
			uistagePopup.gameObject.SetActive(false);
		}, 0.1f));
		ClientDataManager.Instance.IsRankingUp = false;
		// The start/goal popup is opened through the same helper with a 1 second value, after
		// taskDone has already been reported.
		base.StartCoroutine(BPUtillity.SleepEndEvent(delegate
		{
			PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kStartGoalPopUp, 0);
		}, 1f));
		TMonoSingleton<UIManager>.Instance.OnLoadingActive(false, false);
		taskDone(true, 1f);
	}

	public void CharacterSceneInitialize(Action<bool, float> taskDone)
	{
		TMonoSingleton<UIManager>.Instance.Open(UIType.kCharacterSelect, 0);
		((UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency)).UpdateCurrency();
		taskDone(true, 1f);
	}

	public void UserHomeSceneInitialize(Action<bool, float> taskDone)
	{
		UIUserHome uiuserHome = (UIUserHome)TMonoSingleton<UIManager>.Instance.Open(UIType.kUserHome, 0);
		// The cast result is checked, so a failed open skips filling in the friend's home.
		if (uiuserHome != null)
		{
			uiuserHome.SetUserHome(ClientDataManager.Instance.SelectedFriend);
		}
		TMonoSingleton<TutorialMananger>.Instance.InitTutorialCamera();
		// The tutorial check uses the highest playable stage; a match shows the tutorial through
		// SleepEndEvent with 0.2.
		if (TMonoSingleton<TutorialMananger>.Instance.CheckTutorial(ClientDataManager.Instance.MaxPlayAbleStage, Tutorial.CheckType.kTutorailLoad))
		{
			base.StartCoroutine(BPUtillity.SleepEndEvent(delegate
			{
				PelbeLor.Library.TMonoSingleton<TutorialMananger>.Instance.ShowTutorial(false);
			}, 0.2f));
		}
		taskDone(true, 1f);
	}

	private bool m_assetBundleVersionChecked;

	private Action<bool, float> RequestDungeonDatataskDone;
}
