using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

using PelbeLor.Library;


public class LoginManager : PelbeLor.Library.TMonoSingleton<LoginManager>
{
	public bool isFirstLogin;

	#region TMonoSingleton Abstract Method Override

	public override void Initialize ()
	{
		
	}
	
	public override void Destroy ()
	{
		
	}
	#endregion

	/// <summary>
	/// facebook login 체크 후 로그인 상태 확인
	/// </summary>
	private void checkSNSLogin()
	{
		// facebook 로그인 되어 있지 않으면 로그인 안했다고 판단
		// 로그인 되어 있어도 sns 로그인 정보가 없으면 (이미 서버에 로그인 했었지만 sns 로그인 정보가 없음, 즉 guest 상태)
		// 별도로 로그인 정보를 넘겨줌


		if(!SPASSNSManager.Instance.IsLogin)
		{
			// No SNS session means the player is treated as not logged in and only the login UI
			// opens.
			openLoginUI();
		}
		else
		{
			// Without a server the SNS login is skipped entirely.
			if(BPNetworkManager.Instance.IsNoneServer)
			{
				openLoginUI();
				return;
			}
			SPASSNSManager.Instance.Login(
				// login 성공 후 처리
				() =>
			{
				UIManager.Instance.OnLoadingActive(true);

				// 사용자 정보 요청
				SPASSNSManager.Instance.GetUserFriendsInfo(()=>
					{
					// 컨텐츠 매니저에게 사용자 아이디( 페이스북 아이디 )  설정
					List<string> platformFriendIDList = new List<string>();
					foreach (var item in SPASSNSManager.Instance.FriendsInfoDict) 
					{
						// The player's own ID is excluded so only real friends are sent to the
						// server.
						if(!SPASSNSManager.Instance.MyUserId.Equals( item.Key ))
						{
							platformFriendIDList.Add( item.Key );
						}
					}
					
					// The social ID and token are handed over before the friends request, which
					// runs after them.
					BPNetworkManager.Instance.SetFacebookLogin(SPASSNSManager.Instance.MyUserId, SPASSNSManager.Instance.AccessToken);

					// 서버에 플레이어 친구 목록 정보 요청
					if( platformFriendIDList != null && platformFriendIDList.Count > 0 )
					{
						BPNetworkManager.Instance.GetPlatformFriendsInfo(platformFriendIDList, () => {
							// 다 받아 오면 업데이트 
							openLoginUI();
							UIManager.Instance.OnLoadingActive(false);
						});
					}
					else
					{
						openLoginUI();
						UIManager.Instance.OnLoadingActive(false);
					}
				});

			},
				() =>
			{
				openLoginUI();
				UIManager.Instance.OnLoadingActive(false);
			});
		}
	}

	private void openLoginUI()
	{
		if(SceneManager.Instance.CurrentScene == SceneType.kLogin)
		{
			UIManager.Instance.Open(UIType.kLoginBase,0);
		}
	}

	/// <summary>
	/// Coroutine: waits for the server login, then up to 5 s for a guest SNS session to end, then
	/// for SDK init, and only then checks the SNS login.
	/// </summary>
	public IEnumerator LoginCheck()
	{
		float time = 0;

		while(!BPNetworkManager.Instance.IsLoggedIn)
		{
			yield return null;
		}
		
		if(BPNetworkManager.Instance.IsGuestFacebookLogin)
		{
			//이전사용자 Auto 로그인, SNS(F)로그아웃/백키로그아웃/로딩중일때 Loading 처리(Skip버튼 OFF)
			time = 0;
			// A session that does not end still moves on after 5 s, so the flow cannot hang here.
			while(SPASSNSManager.Instance.IsLogin)
			{
				time += Time.deltaTime;
				
				// 타임아웃 5초
				if(time > 5f)
					break;
				
				yield return null;
			}

			BPNetworkManager.Instance.IsGuestFacebookLogin = false;
		}

		// 페이스북 로그인 완료까지 기다림
		while (!SPASSNSManager.Instance.IsFBInitialized)
		{
			yield return null;
		}
		
		checkSNSLogin();


		// Hides the loading overlay right away, even while the asynchronous SNS login is still
		// running.
		UIManager.Instance.OnLoadingActive(false, false);
	}
}
