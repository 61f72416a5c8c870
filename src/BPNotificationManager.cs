/*
 * Schedules a local reminder for when lives refill while the app is paused, and clears all pending
 * local notifications at startup and on resume. Initialize hooks OnApplicationPauseCallback into
 * SystemManager, so the pause logic only runs once Initialize has been called.
 */
using System;

using UnityEngine;

using PelbeLor.Library;

public class BPNotificationManager : TMonoSingleton<BPNotificationManager> {
	private const int HeartFullNotificationID = 1004;

	public override void Destroy() {}

	public override void Initialize() {
		TMonoSingleton<SystemManager>.Instance
			.SetOnApplicationPauseCallback(OnApplicationPauseCallback);

		// Any exception from cancelling is swallowed so Initialize still completes.
		try
		{
			LocalNotification.CancelAllNotifications();
		}
		catch(System.Exception)
		{

		}
	}

	// Platform specific code should be exists in LocalNotification. Using LocalNotification in other classes.
	public void OnApplicationPauseCallback(bool pauseStatus) {
		// 게임 시작 전이면 넘어간다
		if (SceneManager.Instance.CurrentScene == SceneType.kLogo
			|| SceneManager.Instance.CurrentScene == SceneType.kLogin) {
			return;
		}

		if (pauseStatus) {
			//포즈하면 푸시 등록한다
			if (ClientDataManager.Instance.PushOn) {
				int lifeRemainTime = ClientDataManager.Instance.GetLifeMaxRemainTime();
				// Zero or less schedules nothing; otherwise the reminder fires after
				// lifeRemainTime and reuses the fixed HeartFullNotificationID on every pause.
				if(lifeRemainTime > 0) {
					LocalNotification.SendNotification(HeartFullNotificationID, lifeRemainTime, 0, 
			                                   LogicDataManager.Instance.StringBagStorage.GetString("common.game.title"), 
					                         LogicDataManager.Instance.StringBagStorage.GetString("message.push.heart.full"), 
			                                   "", "notify_icon_small");
				}
			}
		} else {
			//다시 돌아오면 등록된 Local Notification 삭제
			try {
				LocalNotification.CancelAllNotifications ();
			} catch (Exception) {
			}
		}
	}
}
