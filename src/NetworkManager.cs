/*
 * Sends protobuf request messages to the game server and routes the replies back to callers.
 * RequestMessage wraps a message in a RequestPacket that carries session, device and version data,
 * and keeps a replayable closure so a failed transport can be retried. Queued sends pass
 * WWWPostJob instances through three lists: requested, posted and awaiting processing. Update
 * advances at most one step per frame, so callbacks run on a later frame. Replies that report a
 * stale session trigger a relogin and a resend before the caller's callbacks run.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using BPProtocol;
using BPProtocol.Utility;

using ProtoBuf.Meta;

using PelbeLor.Library;

public class NetworkManager : TMonoSingleton<NetworkManager> {
	/// <summary>
	/// A job moves from m_requestQueue to m_postedQueue while its coroutine runs, then to
	/// m_responseQueue until Update calls Process on it.
	/// </summary>
	private List<INetworkJob> m_requestQueue;
	private List<INetworkJob> m_postedQueue;
	private List<INetworkJob> m_responseQueue;

	/// <summary>
	/// When set, every request carries it and bumps its RequestNum; before SetSessionData is
	/// called, requests go out without auth info.
	/// </summary>
	private AuthenticationSessionInfo m_sessionInfo;
	public static event System.Action<ResultPacket> OnRequestMessageReceiveSuccessed;

	private MessagePacket m_lastRequestMessagePacket; // 최근 request 했던 메시지 패킷
	private System.Action m_lastReqeustFunction; // 최근 request 했던 메시지 패킷을 실행할 수 있는 함수

	public System.Action<RequestErrorType> SessionKeyInvalidRecieved;

	// 에러 타입과 실패시 실행 될 함수
	public System.Action<RequestErrorType, System.Action<RequestErrorType>> ShowOnFailedErrorType;

	private System.Action<int> m_showRetryReqeustMessage; // 재시도 시도 횟수를 인자로 하여 실행시킬 함수 (현재 시도 횟수가 0부터 시작. 1은 첫 재시도)

	/// <summary>
	/// Reset to 0 on each RequestMessage call and bumped on every run of the stored closure. The
	/// first failure therefore reports 1, and a failed retry through SendLastReqeustAction reports
	/// 2.
	/// </summary>
	private int m_currentTryCount = 0; // 시도 횟수, 재 시도 할 경우, 1번 시도한 것으로 침

	#region Public Methods
	public override void Initialize() {
		m_requestQueue = new List<INetworkJob>();
		m_postedQueue = new List<INetworkJob>();
		m_responseQueue = new List<INetworkJob>();

		// Initialize must run before any send, because the job lists are created here.
		ProtobufUtility.SetSerializer(new PrecompiledSerializer());
	}

	public override void Destroy() {}

	public void SetSessionData(AuthenticationSessionInfo sessionInfo) {
		m_sessionInfo = sessionInfo;
	}
	
	private void sendPacket<T, U>(string url, T requestPacket, Action<U> OnSuccessed, Action<string> OnFailed)
				where T : IEncodable, IClientToServerPacket
				where U : class, IPacket, new() {
		INetworkJob job = new WWWPostJob<T, U>(url, requestPacket, OnSuccessed, OnFailed);

		if (!isWaitSend() && canPost()) {
			// Sends at once only when nothing is queued, in flight or awaiting Process; otherwise
			// the job waits its turn, which keeps queued requests in call order.
			send(job);
		}
		else {
			m_requestQueue.Add(job);
		}
	}

	/// <summary>
	/// Starts the job immediately and bypasses m_requestQueue, so it can run alongside a queued
	/// request; its reply still enters m_responseQueue and is processed in order.
	/// </summary>
	private void sendPacketAsync<T, U>(string url, T requestPacket, Action<U> OnSuccessed, Action<string> OnFailed)
				where T : IEncodable, IClientToServerPacket
				where U : class, IPacket, new() {
		INetworkJob job = new WWWPostJob<T, U>(url, requestPacket, OnSuccessed, OnFailed);

		send(job);
	}
	#endregion

	#region 재시도

	// 재시도 할 때 보여줘야하는 메시지를 실행할 수 있는 Action을 갱신할 함수
	public void SetRetryActions(System.Action<int> showRetryReqeustMessage)
	{
		m_showRetryReqeustMessage = showRetryReqeustMessage;
	}

// 최근에 발생한 리퀘스트를 재전송한다
	public void SendLastReqeustAction()

	{
		// Replays the closure stored by the latest RequestMessage or RequestMessageAsync, reusing
		// its already built RequestPacket. Invoking it before any request has been made throws,
		// because the delegate is null.
		m_lastReqeustFunction ();
	}

	#endregion

	#region RequestMessage wrapping method

	// 요청 메시지를 보내는 함수
	// OnSuccessed : 요청이 성공시 응답 메시지를 입력받을 함수
	// OnFailed : 요청이 실패시 에러 ID를 입력받을 함수
	public void RequestMessage<T, U>(T requestMessage, Action<U> OnSuccessed, Action<RequestErrorType> OnFailed)
		where T:IEncodable, IMessage
		where U:class, IMessage, new() {
		

		// 재시도 횟수를 0로 초기화
		m_currentTryCount = 0;

		RequestPacket createdReqeustMessage = createRequest<T>(requestMessage);
		m_lastReqeustFunction = () => {
		
			// The packet was built once, outside the closure, so a retry resends the same
			// RequestPacket, including its RequestNum.
			m_currentTryCount++;

			// 메세지 보내기
			sendPacket<RequestPacket, ResultPacket>(
				NetworkConfig.RequestUrl, 
				createdReqeustMessage, 
				(requestResult) => {
					onRequestMessageReceiveSuccessed<U>(requestResult, OnSuccessed, OnFailed);
				},
				(error) => {
				// A transport failure never reaches OnFailed here. The action set by
				// SetRetryActions receives the attempt count, so that action must be assigned
				// before any failure.
				m_showRetryReqeustMessage(m_currentTryCount);
					//연결 실패
				}
			);
		
		};

		m_lastReqeustFunction ();

	}

	// void message용은 리퀘스트 메시지 아이템만 받는다
	public void RequestMessage<T>(T requestMessage, Action OnSuccessed, Action<RequestErrorType> OnFailed)
		where T:IEncodable, IMessage {
		

		// 재시도 횟수를 0로 초기화
		m_currentTryCount = 0;

		RequestPacket createdReqeustMessage = createRequest<T>(requestMessage);
		m_lastReqeustFunction = () => {

			
			m_currentTryCount++;

			// 메세지 보내기
			sendPacket<RequestPacket, ResultPacket>(
				NetworkConfig.RequestUrl, 
				createdReqeustMessage, 
				requestResult => {
					onRequestMessageReceiveSuccessed(requestResult, OnSuccessed, OnFailed);
				},
				error => {
							m_showRetryReqeustMessage(m_currentTryCount);
					//연결 실패
				}
			);
		};

		m_lastReqeustFunction ();
	}
	
	public void RequestMessageAsync<T, U>(T requestMessage, Action<U> OnSuccessed, Action<RequestErrorType> OnFailed) 
				where T:IEncodable, IMessage 
				where U:class, IMessage, new() {

		// 재시도 횟수를 0로 초기화
		m_currentTryCount = 0;

		RequestPacket createdReqeustMessage = createRequest<T> (requestMessage);

		m_lastReqeustFunction = () => {		
			// 재시도 횟수 증가
			m_currentTryCount++;

			// 메세지 보내기
			sendPacket<RequestPacket, ResultPacket>(
				NetworkConfig.RequestUrl, 
				createdReqeustMessage, 
				(requestResult) => {
					onRequestMessageReceiveSuccessed<U>(requestResult, OnSuccessed, OnFailed);
				},
				(error) => {
				m_showRetryReqeustMessage(m_currentTryCount);
					//연결 실패
				}
			);
		};

		m_lastReqeustFunction ();
	}
		#endregion

	#region create request socket

	// 유저가 요청하는 메시지를 생성
	private RequestPacket createRequest<T>(T requestMessage) where T : IEncodable, IMessage {
		return createRequest (MessagePacket.PackMessage(requestMessage));
	}

	private RequestPacket createRequest(MessagePacket messagePacket) {
		// Request special notification messages are not used in request "last message" when relogin.
		RequestPacket requestPacket = new RequestPacket ();

		if (m_sessionInfo != null) {
			// Incremented before Encode, so each packet carries a new counter value.
			m_sessionInfo.RequestNum++;

			requestPacket.AuthInfo = new AuthenticationInfo {
				AuthType = AuthenticaionType.Session,
				Payload = m_sessionInfo.Encode ()
			};
		}

		requestPacket.RequestMessage = messagePacket;

		requestPacket.DeviceID = UnityEngine.SystemInfo.deviceUniqueIdentifier;
		requestPacket.Region = ApplicationMain.CountryCode;
		requestPacket.Version = ApplicationMain.ClientVersion;

		// Every runtime other than iPhone, including the editor, reports Android.
		if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
			requestPacket.Platform = DevicePlatformType.iOS;
		else
			requestPacket.Platform = DevicePlatformType.Android;

		// Special notification messages are not recorded, so a relogin resend replays the last
		// ordinary message packet.
		if (messagePacket.MessageType != MessageType.RequestSpecialNotification) {
			m_lastRequestMessagePacket = messagePacket;
	
		}

		return requestPacket;
	}


	#endregion



	private void onRequestMessageReceiveSuccessed<U>(ResultPacket result, Action<U> OnSuccessed, Action<RequestErrorType> OnFailed) 
				where U:class, IMessage, new() {
		if (result.ErrorType == RequestErrorType.InvalidSessionKey || result.ErrorType == RequestErrorType.InvalidChecksum) {
			// An invalid session key or checksum triggers a relogin. After that,
			// m_lastRequestMessagePacket is resent in a fresh RequestPacket with the new session
			// data, and any error code on that resend sends the player to the login scene.
			SendReloginRequestMessage(() => {
				sendPacket<RequestPacket, ResultPacket>(
					NetworkConfig.RequestUrl, 
					createRequest (m_lastRequestMessagePacket), 
					(requestResult) => {
						if (requestResult.ErrorType == RequestErrorType.Success) {
							// Mission and achievement progress arrives in the result's UpdateInfo
							// and is applied before the typed payload reaches OnSuccessed; the
							// MissionManager check also gates the achievements.
							if (TMonoSingleton<MissionManager>.Instance != null
								&& requestResult.UpdateInfo != null) {
								if (requestResult.UpdateInfo.MissionList != null) {
									foreach (var mission in requestResult.UpdateInfo.MissionList) {
										TMonoSingleton<MissionManager>.Instance.UpdateProgress(
											mission.MissionID, mission.Count, mission.IsClear); 
									}
								}
								if (requestResult.UpdateInfo.AchivementList != null) {
									foreach (var achivement in requestResult.UpdateInfo.AchivementList) {
										TMonoSingleton<AchievementManager>.Instance.UpdateProgress(
											achivement.AchievementID, achivement.Count, achivement.IsClear); 
									}
								}
							}

							OnSuccessed(ProtobufUtility.Deserialize<U>(requestResult.ResultMessage.Payload));
						} else {
							SceneManager.Instance.ChangeScene(SceneType.kLogin);
						}
					},
					error => {
						onRequestMessageReceiveFailed(error, OnFailed);
					}
				);
			});
		} else {
			// Every other error type is handled by the untyped overload; on Success, its callback
			// applies progress and deserializes the payload into U.
			onRequestMessageReceiveSuccessed(result, () => {
				if (TMonoSingleton<MissionManager>.Instance != null
					&& result.UpdateInfo != null) {
					if (result.UpdateInfo.MissionList != null) {
						foreach (var mission in result.UpdateInfo.MissionList) {
							TMonoSingleton<MissionManager>.Instance.UpdateProgress(
								mission.MissionID, mission.Count, mission.IsClear); 
						}
					}
					if (result.UpdateInfo.AchivementList != null) {
						foreach (var achivement in result.UpdateInfo.AchivementList) {
							TMonoSingleton<AchievementManager>.Instance.UpdateProgress(
								achivement.AchievementID, achivement.Count, achivement.IsClear); 
						}
					}
				}

				OnSuccessed(ProtobufUtility.Deserialize<U>(result.ResultMessage.Payload));
			}, OnFailed);
		}
	}

	private void onRequestMessageReceiveSuccessed(ResultPacket result, Action OnSuccessed, Action<RequestErrorType> OnFailed) {
		if (result.ErrorType == RequestErrorType.Success) {
			OnSuccessed();
			// The static event fires after the caller's callback and receives the raw
			// ResultPacket.
			if(OnRequestMessageReceiveSuccessed != null)
				OnRequestMessageReceiveSuccessed(result);
		}
		else if (result.ErrorType == RequestErrorType.InvalidSessionKey || result.ErrorType == RequestErrorType.InvalidChecksum) {
			SendReloginRequestMessage(() => {

				sendPacket<RequestPacket, ResultPacket>(
					NetworkConfig.RequestUrl, 
					createRequest (m_lastRequestMessagePacket), 
					(requestResult) => {
						if (requestResult.ErrorType == RequestErrorType.Success) {
							OnSuccessed();
							if(OnRequestMessageReceiveSuccessed != null)
								OnRequestMessageReceiveSuccessed(requestResult);
						} else {
							SceneManager.Instance.ChangeScene(SceneType.kLogin);
						}
					},
					error => {
						onRequestMessageReceiveFailed(error, OnFailed);
					}
				);
			});
		} else if (result.ErrorType == RequestErrorType.DuplicateLogin) {
			// DuplicateLogin goes to SessionKeyInvalidRecieved rather than OnFailed, so that
			// handler must be assigned.
			SessionKeyInvalidRecieved(result.ErrorType);
		} else { // 나머지는 다 에러 코드 뱉어냄
			// Any other error code goes to the handler set by SetShowNetworkErrorAction, together
			// with OnFailed for it to run.
			ShowOnFailedErrorType(result.ErrorType, OnFailed);
		}
	}

	public void SendReloginRequestMessage(Action OnSuccessed) {
		UserReloginRequestMessage requestMessage = new UserReloginRequestMessage();
		
		requestMessage.ID = UserManager.Instance.UserProperty.userID;
		requestMessage.Password = UserManager.Instance.UserProperty.userPW;
		requestMessage.LastSessionKey = ClientDataManager.Instance.LastSessionKey;
		
		// Relogin goes through RequestMessage itself, so it replaces the stored retry closure and
		// resets m_currentTryCount. A failed relogin returns the player to the login scene.
		RequestMessage<UserReloginRequestMessage, UserReloginResultMessage> (requestMessage, (userReloginResultMessage) => {
			ClientDataManager.Instance.LastSessionKey = userReloginResultMessage.SessionKey;
			
			// The new session key is stored both in ClientDataManager and in the session info that
			// later createRequest calls encode.
			SetSessionData(new AuthenticationSessionInfo {
				UID = ClientDataManager.Instance.UserUID,
				SessionKey = ClientDataManager.Instance.LastSessionKey
			});

			OnSuccessed();
		}, (errorType) => {
			SceneManager.Instance.ChangeScene(SceneType.kLogin);
		});
	}


	public void SetShowNetworkErrorAction(System.Action<RequestErrorType, System.Action<RequestErrorType>> showOnFailedErrorType)
	{
		ShowOnFailedErrorType = showOnFailedErrorType;
	}

	// 클라이언트의 요청 자체가 실패하였을 경우 OnFailed를 실행합니다.
	private void onRequestMessageReceiveFailed(string error, Action<RequestErrorType> OnFailed) {
		// 서버에 요청이 안닿았을때 OnFailed 함수 실행
		OnFailed(RequestErrorType.ClientWebRequestFail);
	}

	#region Private Methods
	void send(INetworkJob job) {
		StartCoroutine(sendRoutine(job));
	}

	IEnumerator sendRoutine(INetworkJob job) {
		m_postedQueue.Add(job);

		// The job stays in m_postedQueue for the whole post, which keeps canPost false for queued
		// sends.
		yield return StartCoroutine((job.DoJob()));

		m_postedQueue.Remove(job);
		// Process is not called here; Update picks the job up on a later frame.
		m_responseQueue.Add(job);
	}

	private void sendFromQueue() {
		if (0 >= m_requestQueue.Count)
			return;

		INetworkJob job = m_requestQueue[0];
		m_requestQueue.RemoveAt(0);
		
		send(job);
	}

	private void processFromQueue() {
		if (0 >= m_responseQueue.Count)
			return;

		INetworkJob job = m_responseQueue[0];
		m_responseQueue.RemoveAt(0);

		job.Process();
	}

	private bool canPost() {
		return !(isWaitResponse() || isWaitProcess());
	}

	private bool isWaitResponse() {
		return 0 < m_postedQueue.Count;
	}

	private bool isWaitSend() {
		return 0 < m_requestQueue.Count;
	}

	private bool isWaitProcess() {
		return 0 < m_responseQueue.Count;
	}
	#endregion

	#region MonoBehaviour Methods

	void Update() {
		// Only one action happens per frame. A queued send goes first, but only when no reply is
		// pending, so a pending reply is always processed before the next queued send.
		if (isWaitSend() && canPost()) {
			sendFromQueue();
		} else if (isWaitProcess()) {
			processFromQueue();
		}
	}
	#endregion
}
