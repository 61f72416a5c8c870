using PelbeLor.Library;
using BPProtocol.Utility;
using System;
using System.Collections.Generic;
using PelbeLor;
using BPProtocol;
using UnityEngine;
using DG.Tweening;
using ElneFen.Logic;

/// <summary>
/// Data Chasing 클래스
/// </summary>
public class ClientDataManager
{
    /// <summary>
    /// 친구정보 캐싱 만료기간
    /// </summary>
    private const int m_kTimeOutSecond = 300;

    /// <summary>
    /// 마지막으로 클리어한 스테이지 키값
    /// </summary>
    private const string m_kLastClearedStageStr = "LastClearedStage";

    private const string m_kLastShowSendHeartPopup = "LastShowSendHeartPopup";

    /// <summary>
    /// 캐싱 키값
    /// </summary>
    private const string m_kClientChasingData = "clientChasingData";

    /// <summary>
    /// 사용자 플랫폼 정보
    /// </summary>
    public PlatformInfo PlatformInfo;

    /// <summary>
    /// 클라이언트에 캐쉬된 별점 정보(로비에서 2D 트위닝 처리를 위해)
    /// </summary>
    public VersionCacheInfo StarScore;

    // 친구정보
    /// <summary>
    /// 선택한 친구
    /// </summary>
    private FriendInfo m_selectedFriendInfo;

    /// <summary>
    /// 현재 클라이언트에 캐싱된 친구 정보 리스트
    /// </summary>
    private List<FriendInfo> m_friendsInfoList;

    /// <summary>
    /// 초대 가능한 친구 정보 리스트
    /// </summary>
    private List<FriendInfo> m_inviteableFriendInfoList;


    /// <summary>
    /// Client Data Mamanger의 Singleton 인스턴스
    /// </summary>
    private static ClientDataManager m_instance;

    /// <summary>
    /// 이번 게임을 위해서 사용된 아이템 정보 리스트
    /// </summary>
    private List<ItemInfo> m_usedItemInfoList;

    /// <summary>
    /// 데일리 리워드 만료 시간
    /// </summary>
    public DateTime DailyRewardExpireTime;

    /// <summary>
    /// 데일리 리워드 리스트
    /// </summary>
    public List<RewardInfo> DailyRewardInfo;

    /// <summary>
    /// 푸시 활성화 여부 (구동 중일때만 사용하고 이값이 변경되면 바로 서버로 보냄)
    /// </summary>
    private bool m_pushOn;

    /// <summary>
    /// 미션 만료 시간
    /// </summary>
    public DateTime MissionExpireTime;

    /// <summary>
    /// 클라이언트 쪽 캐싱 데이터
    /// </summary>
    private ClientCashingData m_clientCashingData;

    /// <summary>
    /// 유저 고유 ID
    /// </summary>
    public string UserUID;

    /// <summary>
    /// 현재 사용중인 캐릭터의 UID
    /// </summary>
    private Character m_currentCharacter;


    /// <summary>
    /// 등수가 오른 경우 프로퍼티 값을 true로 켜줌
    /// </summary>
    public bool IsRankingUp = false;

    /// <summary>
    /// 등수가 오르면 true로 설정
    /// </summary>
    public bool IsBeatLevel = false;

    /// <summary>
    /// 사용자가 획득중인 캐릭터들의 CharacterID 정보
    /// </summary>
    public List<int> m_gainedCharacterIDs;

    /// <summary>
    /// 사용자가 획득한 컬렉션들의 CollectionID 정보
    /// </summary>
    public List<int> m_completedCollectionIDs;

    /// <summary>
    /// 마지막 별점을 요청한날 (한번만 하기 위해서)
    /// </summary>
    private int m_lastRatingDay;

    /// <summary>
    /// 한번이라도 별점, 게시물 요청후 설정보여 계속 요청하는것을 방지
    /// </summary>
    private bool m_alreadyRated;

    /// <summary>
    /// 스테이지 클리어 정보
    /// </summary>
    public List<StageClearInfo> StageClearInfos = new List<StageClearInfo>();

    /// <summary>
    /// 생성중인 캐릭터들 저장하는 Dictionary
    /// </summary>
    public Dictionary<int, List<Character>> m_characters = new Dictionary<int, List<Character>>();

    /// <summary>
    /// 각 친구들의 스테이지별 랭킹을 모아놓은 Dictionary (업데이트할 스테이지별 정보가 생길때마다 넣어줌 보여질때마다 가져옴)
    /// </summary>
    private Dictionary<int, List<ScoreInfo>> m_friendRankingDict = new Dictionary<int, List<ScoreInfo>>();

    /// <summary>
    /// npc점수 + 친구점수 + 전광판(온라인)에서 넘어온 최종 스테이지별 랭킹
    /// </summary>
    private Dictionary<int, List<ScoreInfo>> m_stageRankingDict = new Dictionary<int, List<ScoreInfo>>();

    /// <summary>
    /// 랭킹 UI를 보여줄지 말지 결정
    /// </summary>
    private bool m_showRankUI = true;

    /// <summary>
    /// Client Data Manager의 Singleton 인스턴스
    /// </summary>
    private ClientDataManager()
    {
        // Order matters here. The cache is loaded first, so the friend and NPC lookups have a
        // dictionary to work with. Properties are reset next, and only then are settings read,
        // because loadSettingValue reaches into the SoundManager singleton.
        loadChasingData();          // 캐싱 정보 로드
        InitProperties();           // 전체 프로퍼티 초기화
        loadSettingValue();         // 설정값 로드
        LoadRatingDay();            // 별점 처리 날짜 로드

        PlatformInfo = new PlatformInfo();
        // Every session starts as a guest. IsSNSLogin stays false until something else switches
        // PlatformType to kFacebook.
        PlatformInfo.PlatformType = PlatformType.kGuest;       // 초기값은 게스트로 설정

        m_usedItemInfoList = new List<ItemInfo>();
        DecoInfoList = new List<DecoInfo>();
    }

    /// <summary>
    /// 생명 정보
    /// </summary>
    public RefreshableInfo LifeInfo { get; set;}

    /// <summary>
    /// 현재 플레이중인 스테이지
    /// </summary>
    public int CurrentPlayingStage { get; set; }

    /// <summary>
    /// 가장 최근에 클리어한 스테이지
    /// </summary>
    public int LastClearedStage { get; set; }

    /// <summary>
    /// 최대로 도달 가능한 스테이지
    /// </summary>
    public int MaxPlayAbleStage { get; set; }

    /// <summary>
    /// 세션 KEY값
    /// </summary>
    public string LastSessionKey { get; set; }

    /// <summary>
    /// 아이템 정보 리스트
    /// </summary>
    public List<ItemInfo> ItemInfos { get; set; }

    /// <summary>
    /// 레드스톤
    /// </summary>
    public int Gold { get; set; }

    /// <summary>
    /// 하트
    /// </summary>
    public int Cash { get; set; }

    /// <summary>
    /// 게시물 정보
    /// </summary>
    public List<PostInfo> PostInfos { get; set; }

    /// <summary>
    /// 일일 보상 마지막 수령 시간 (Json 중 LastDailyRewardReceiveTime에 의해서 Init된다.)
    /// </summary>
    public DateTime LastDailyRewardClaimTime { get; set; }

    /// <summary>
    /// 캐릭터의 무한 생명 남은 시간
    /// </summary>
    public DateTime UnlimitedLife { get; set; }

    /// <summary>
    /// 친구 정보
    /// </summary>
    public FriendsCacheInfo FriendsCacheInfo { get; set; }

    /// <summary>
    /// 이벤트 보상 정보
    /// </summary>
    public List<RewardInfo> GetEventRewardInfoList { get; set; }
    
    /// <summary>
    /// 데코 정보 목록
    /// </summary>
    public List<DecoInfo> DecoInfoList { get; set; }

    /// <summary>
    /// (보내진 하트 수는 일일 초기화가 되고 원래 갯수를 넘어가면 현재의 하트 수에서 보내지는 갯수가 제한됩니다.)
    /// 하트를 보낸 정보
    /// </summary>
    public LifeSendInfo LifeSendInfo { get; set; }

    public DateTime ShareLastCheck { get; set; }

    /// <summary>
    /// 공유 했는지 체크 Count
    /// </summary>
    public int ShareCount { get; set; }

    /// <summary>
    /// 선택한 친구
    /// </summary>
    public FriendInfo SelectedFriend { get { return m_selectedFriendInfo; } }

    /// <summary>
    /// SNS 로그인 여부
    /// </summary>
    public bool IsSNSLogin
    {
        get
        {
            return TMonoSingleton<SPASSNSManager>.Instance.IsLogin && PlatformInfo.PlatformType == PlatformType.kFacebook;
        }
    }

    /// <summary>
    /// 실제 참조할 인스턴스를 결정하고 리턴한다.
    /// </summary>
    public static ClientDataManager Instance
    {
        get
        {   
            // Lazy creation with no lock. The first access builds the instance and runs the whole
            // constructor, PlayerPrefs reads included, so it should come from the main thread.
            if (m_instance == null)
                m_instance = new ClientDataManager();

            return m_instance;
        }
    }

    /// <summary>
    /// 이번 게임을 위해서 사용된 아이템 정보 리스트
    /// </summary>
    public List<ItemInfo> UsedItemInfoList { get { return m_usedItemInfoList; } }

    /// <summary>
    /// 푸시 활성화 여부
    /// </summary>
    /// <value>The push on.</value>
    public bool PushOn { get { return m_pushOn; } }

    /// <summary>
    /// 최초 프로퍼티 초기화 작업
    /// </summary>
    public void InitProperties()
    {
        // API Invoke가 오기 전에 NetworkError를 테스트 하기 위해 프로퍼티 초기화 작업을 한다.
        ItemInfos = new List<ItemInfo>();

        // Offline mode has no server data, so fixed starting values are used.
        if (TMonoSingleton<BPNetworkManager>.Instance.IsNoneServer)
        {
            LifeInfo = new RefreshableInfo();
            LifeInfo.Value = 5;
            LifeInfo.LastRefreshTime = DateTime.UtcNow;
            LastClearedStage = PlayerPrefs.GetInt(m_kLastClearedStageStr, 0);
            // In these offline defaults the playing stage starts one past its current value, which
            // is 0 for a new instance, and the reachable maximum starts equal to it.
            CurrentPlayingStage = CurrentPlayingStage + 1;
            MaxPlayAbleStage = CurrentPlayingStage;
            Gold = 20000;
            Cash = 1000;
            LastDailyRewardClaimTime = new DateTime(2016, 6, 1);
        }
    }

    /// <summary>
    /// 계정 Logout 시 초기화 작업
    /// </summary>
    public void LoginReset()
    {
        // Only character and collection state is cleared on logout. Currency, items and the cache
        // are left as they are.
        if (m_characters != null)
        {
            m_characters.Clear();
        }
        if (m_gainedCharacterIDs != null)
        {
            m_gainedCharacterIDs.Clear();
        }
        if (m_completedCollectionIDs != null)
        {
            m_completedCollectionIDs.Clear();
        }
    }

    /// <summary>
    /// 에디터 환경 전용 프로퍼티 초기화 작업
    /// </summary>
    public void InitPropertiesForEditor()
    {
        LifeInfo = new RefreshableInfo();
        LifeInfo.Value = 5;
        LifeInfo.LastRefreshTime = DateTime.UtcNow;
        LastClearedStage = 0;
        CurrentPlayingStage = CurrentPlayingStage + 1;
        MaxPlayAbleStage = CurrentPlayingStage;
        Gold = 20000;
        Cash = 1000;
        LastDailyRewardClaimTime = new DateTime(2016, 6, 1);
    }

    /// <summary>
    /// [일일 정보] 클라이언트 캐싱 데이터
    /// </summary>
    public ClientCashingData ClientCashingData
    {
        get
        {
            return m_clientCashingData;
        }
    }

    /// <summary>
    /// 캐싱 정보를 저장한다.
    /// </summary>
    private void saveChasingData()
    {
        // PlayerPrefs holds only strings and numbers, so the serialized bytes are stored as
        // Base64.
        PlayerPrefs.SetString(m_kClientChasingData, Utility.BytesToBase64String(BinaryUtil<ClientCashingData>.Serialize(m_clientCashingData)));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 캐싱 정보를 로드
    /// </summary>
    private void loadChasingData()
    {
        if (PlayerPrefs.HasKey(m_kClientChasingData) == true)
        {
            m_clientCashingData = BinaryUtil<ClientCashingData>.Deserialize(Utility.Base64StringToBytes(PlayerPrefs.GetString(m_kClientChasingData)));
            

            // If stored data fails to deserialize, the cache is reset and saved, so later reads
            // never see null.
            if (m_clientCashingData == null) // 오류가 난 경우는 다시 초기화해서 저장한다.
            {
                m_clientCashingData = new ClientCashingData();
                saveChasingData();
            }
        }
        else
        {
            m_clientCashingData = new ClientCashingData();
            saveChasingData();
        }
    }

    /// <summary>
    /// 캐싱 정보를 삭제한다.
    /// </summary>
    public void DeleteClientData()
    {
        // The key is deleted and then saved again, empty, at the end, so a later load finds a
        // valid empty cache.
        PlayerPrefs.DeleteKey(m_kClientChasingData);

        m_clientCashingData = new ClientCashingData();

        FriendsCacheInfo = null;
        m_stageRankingDict.Clear();
        m_friendRankingDict.Clear();

        // StageMapManager exists only in some scenes. It is reset only when present.
        if (TMonoSingleton<StageMapManager>.Instance != null)
            TMonoSingleton<StageMapManager>.Instance.ResetPreLastStageNum();

        // Nulling both lists makes GetFriendsInfoList and GetInviteAbleFriendInfoList rebuild them
        // on next use.
        m_friendsInfoList = null;
        m_inviteableFriendInfoList = null;
        saveChasingData();
    }

    /// <summary>
    /// 현재 사용하려는 캐릭터
    /// </summary>
    public Character CurrentCharacter
    {
        get
        {
            return m_currentCharacter;
        }
    }

    /// <summary>
    /// 생성 캐릭터 검색
    /// </summary>
    /// <returns>Character</returns>
    /// <param name="uid">UID</param>
    public Character GetCharacter(string uid)
    {
        if (string.IsNullOrEmpty(uid) == true) return null;

        foreach(var cIdList in m_characters)
        {
            var find = cIdList.Value.Find(c => c.m_uid.Equals(uid));
            if (find != null) return find;
        }

        return null;
    }

    /// <summary>
    /// ID로 생성 캐릭터 검색
    /// </summary>
    /// <param name="id">찾으려는 캐릭터의 ID</param>
    /// <returns>Character</returns>
    public Character FindCharacter(int id)
    {
        List<Character> cList = null;
        if (m_characters.TryGetValue(id, out cList) == false) return null;
        if (cList.Count == 0) return null;

        // Characters sharing an ID are interchangeable here, so any copy is returned at random.
        // The upper bound of Random.Range for ints is exclusive.
        return cList[UnityEngine.Random.Range(0, cList.Count)];
    }

    /// <summary>
    ///  사용할 캐릭터 설정
    /// </summary>
    /// <returns>Character</returns>
    /// <param name="character">캐릭터</param>
    public Character SetCurrentCharacter(Character character)
    {
        m_currentCharacter = character;
        return m_currentCharacter;
    }

    /// <summary>
    /// 사용할 캐릭터 설정
    /// </summary>
    /// <returns>Character</returns>
    /// <param name="uid">UID</param>
    public Character SetCurrentCharacter(string uid)
    {
        m_currentCharacter = GetCharacter(uid);
        return m_currentCharacter;
    }

    /// <summary>
    /// 캐릭터 수 리턴
    /// </summary>
    /// <returns>캐릭터 수</returns>
    /// <param name="id">캐릭터 ID</param>
    public int GetCharacterCount(int id)
    {
        List<Character> cList = null;
        if (m_characters.TryGetValue(id, out cList) == false) return 0;

        return cList.Count;
    }

    /// <summary>
    /// 조합가능한 캐릭터 수를 리턴.. 현재는 조합 중인 캐릭터는 조합을 할 수 없다!
    /// </summary>
    /// <returns>조합가능 캐릭터 수</returns>
    /// <param name="id">캐릭터ID</param>
    public int GetCombinableCharacterCount(int id)
    {
        if (m_currentCharacter != null && m_currentCharacter.m_id == id)
        {
            // The character in use cannot be combined, so one copy of its ID is left out of the
            // count.
            return GetCharacterCount(id)-1;
        }
        return GetCharacterCount(id);
    }
    /// <summary>
    /// 현재 사용중인 캐릭터 리턴
    /// </summary>
    /// <returns>현재 사용중인 캐릭터</returns>
    public Character GetCurrentCharacter()
    {
        return m_currentCharacter;
    }

    /// <summary>
    /// 캐릭터 생성
    /// </summary>
    /// <returns>생성한 캐릭터</returns>
    /// <param name="id">ID</param>
    /// <param name="uid">UID</param>
    public Character AddNewCharacter(int id, string uid)
    {
        Character newCharactor = new Character();
        newCharactor.m_id = id;
        newCharactor.m_uid = uid;

        AddCharacter(newCharactor);

        return newCharactor;
    }

    /// <summary>
    /// 캐릭터 추가
    /// </summary>
    /// <param name="character">캐릭터</param>
    public void AddCharacter(Character character)
            {
                List<Character> cList;
                if (m_characters.TryGetValue(character.m_id, out cList) == false)
                {
                    cList = new List<Character>();
                    m_characters.Add(character.m_id, cList);
                }

                cList.Add(character);


        // A collection list may not have arrived from the server yet, so it is created on first
        // add. IDs stay unique.
        if (m_gainedCharacterIDs == null)
        {
            m_gainedCharacterIDs = new List<int>();
        }

        if (!m_gainedCharacterIDs.Contains(character.m_id))
        {
            m_gainedCharacterIDs.Add(character.m_id);
        }
    }

    /// <summary>
    /// 생성중인 캐릭터를 소모
    /// </summary>
    /// <returns>제거에 성공하면 True, 실패하면 False</returns>
    /// <param name="uid">제거할 캐릭터의 UID</param>
    public bool RemoveCharacter(string uid)
    {
        foreach(var cIdList in m_characters)
        {
            Character removeC = cIdList.Value.Find(c => c.m_uid.Equals(uid));
            if (removeC != null)
            {
                // 해당 캐릭터 소모
                cIdList.Value.Remove(removeC);

                // 캐릭터가 하나도 없다면 Dictionary에서 제거
                if (cIdList.Value.Count == 0)
                    m_characters.Remove(cIdList.Key);

                return true;
            }
        }

        return false;   // ID에 맞는 캐릭터가 없다!
    }

    /// <summary>
    /// 캐릭터 조합 tutorial 가능 여부를 확인 (갖고있는 캐릭터가 1개 초과하면 불가능)
    /// </summary>
    public bool IsGachaTutorialAble()
    {
        if (m_characters != null)
        {
                // The tutorial is offered only while the user owns at most one character overall,
                // across all IDs.
                if (m_characters.Count > 1)
                {
                    return false;
                }
                else if (m_characters.Count == 1)
                {
                    foreach (KeyValuePair<int, List<Character>> pair in m_characters)
                    {
                        if (pair.Value.Count > 1)
                        {
                            return false;
                        }
                    }
                }
        }

        return true;
    }

        public bool GetSelectedCharacterUID(List<CharacterData> characterList, out List<string> selectedCharacterUID)
        {
            selectedCharacterUID = new List<string>();

            // Each entry needs one owned copy that is not the current character. m_characters[cID]
            // throws KeyNotFoundException if that ID is not owned at all, and m_currentCharacter
            // must be set.
            int currentCharacterCount = 1;

            foreach (var characterData in characterList)
            {
                var cID = characterData.ID;

                var cList = m_characters[cID];

                if (cList.Count < currentCharacterCount) return false;

                int count = 0;

                for (int idx = 0; idx < cList.Count; idx++)
                {
                    // The character in use is skipped so it is never picked as material. The
                    // selected UIDs are collected across all entries.
                    if (cList[idx].m_uid.Equals(m_currentCharacter.m_uid) == false)
                    {
                        ++count;

                        selectedCharacterUID.Add(cList[idx].m_uid);
                    }

                    if (count >= currentCharacterCount) break;
                }

                if (count < currentCharacterCount) return false;
            }

            return true;
        }

    /// <summary>
    /// 게임이 끝나고 로비로 이동하면 실행 (클리어 or 실패)
    /// 각 플레이중인 스테이지에 대한 랭킹을 작성해둔다.
    /// </summary>
    public void SetStageScoreList(int stageNum, bool isShowUI = true)
    {
            // The stage editor must not feed rankings, so nothing is recorded while it exists.
            if (TMonoSingleton<StageEditorManager>.Instance != null)
            {
                return;
            }
            m_showRankUI = isShowUI;
            List<ScoreInfo> scoreList;
            // A stage's ranking is built once per session. Later calls reuse the cached list and
            // only redraw it, until DeleteClientData clears the dictionary.
            if (!m_stageRankingDict.TryGetValue(stageNum, out scoreList))
            {
                scoreList = new List<ScoreInfo>();

                createMyScoreInfo(stageNum, scoreList);

                List<ScoreInfo> npcList = TMonoSingleton<NPCManager>.Instance.GetCharacterScoreList(stageNum);

                scoreList.AddRange(npcList);

                m_stageRankingDict.Add(stageNum, scoreList);

                // When logged in, sorting and showing are left to UpdateFriendScoreList once the
                // server answers, so this returns before the UI step. Offline, the list holds only
                // my score and the NPCs.
                if (TMonoSingleton<SPASSNSManager>.Instance.IsLogin)
                {
                    TMonoSingleton<BPNetworkManager>.Instance.GetFriendsStageRanking(stageNum, UpdateFriendScoreList);
                    return;
                }
                else
                {
										scoreList.Sort((x, y) => y.Score.CompareTo(x.Score));        // 점수 높은 순으로 정렬
                }
            }

            if (m_showRankUI)
            {
                showRankUI(scoreList);
            }

    }

        /// <summary>
        /// 나의 점수 정보를 가져온다.
        /// </summary>
        /// <param name="stageNum">스테이지번호</param>
        ///  <param name="sList">점수 정보</param>
        private void createMyScoreInfo(int stageNum, List<ScoreInfo> sList)
        {
            int myScore = GetBestScore(PlayType.StageTypeNormal, stageNum);
            ScoreInfo myScoreInfo = new ScoreInfo();
            if (myScore > 0)
            {
                myScoreInfo.Score = myScore;
                myScoreInfo.UID = UserUID;
                sList.Add(myScoreInfo);
            }
        }

        /// <summary>
        /// 랭킹 UI 보여줌
        /// </summary>
        /// <param name="scoreList">score List</param>
        private void showRankUI(List<ScoreInfo> fList)
        {
            if (TMonoSingleton<StageEditorManager>.Instance != null)
            {
                    return;
            }
            var rankUI = (UIRank)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kRank);
            if (rankUI != null && rankUI.gameObject.activeSelf)
            {
                rankUI.ShowCurrentRank(fList);
            }
        }

    /// <summary>
    /// NPC와 Scale 관계를 고려해 친구 정보들을 소환해준다.
    /// </summary>
		public void UpdateFriendScoreList(int stageNum, List<ScoreInfo> fList)
    {
        List<ScoreInfo> scoreList;
        if (!m_friendRankingDict.TryGetValue(stageNum, out scoreList))
        {
            scoreList = new List<ScoreInfo>();

            createMyScoreInfo(stageNum, scoreList);

            scoreList.AddRange(fList);

            m_friendRankingDict.Add(stageNum, scoreList);
        }
        else
        {
            createMyScoreInfo(stageNum, scoreList);
        }

				List<ScoreInfo> npcScoreList;
				// Friend scores are merged into the shown ranking only if SetStageScoreList
				// already created this stage's entry. Otherwise the friend list is kept in
				// m_friendRankingDict only.
				if (!m_stageRankingDict.TryGetValue (stageNum, out npcScoreList)) {
					return;
				}

				// fList is appended each time this callback runs for the stage.
				npcScoreList.AddRange (fList);
				npcScoreList.Sort ((x, y) => y.Score.CompareTo (x.Score));        // 점수 높은 순으로 정렬

        if (m_showRankUI)
        {
            showRankUI(npcScoreList);
        }
    }

        /// <summary>
        /// 클리어 하기전 나의 점수 업데이트 및 랭킹 텍스트 업데이트(내가 클리어 할때마다 불리는 곳 한곳)
        /// </summary>
        /// <param name="stageNum">스테이지번호</param>
        public void UpdateClearedMyScore(int stageNum)
        {
            List<ScoreInfo> scoreList;

            if (!m_stageRankingDict.TryGetValue(stageNum, out scoreList))
            {
                scoreList = new List<ScoreInfo>();
                createMyScoreInfo(stageNum, scoreList);
                m_stageRankingDict.Add(stageNum, scoreList);
            }
            else
            {
                ScoreInfo _myScoreInfo = scoreList.Find(x => x.UID == UserUID);

                if (_myScoreInfo != null)
                {
                    _myScoreInfo.Score = GetBestScore(PlayType.StageTypeNormal, stageNum);
                }
                else
                {
                    createMyScoreInfo(stageNum, scoreList);
                }
            }

            // My index is read before sorting, while my entry still sits where it was appended or
            // updated. Comparing it with the sorted index shows whether my new best score moved me
            // up.
            int beforeRank = scoreList.FindIndex(x => x.UID == UserUID);

            // A descending sort puts index 0 at first place. Ties keep no guaranteed order,
            // because List.Sort is not stable.
            scoreList.Sort((x, y) => y.Score.CompareTo(x.Score));         // 점수 높은 순으로 정렬

            int afterRank = scoreList.FindIndex(x => x.UID == UserUID);
            IsRankingUp = false;
            if (afterRank < beforeRank)
            {
                IsRankingUp = true;
                if (scoreList.Count > afterRank + 1)
                {
                    ScoreInfo tempFrontRank = scoreList[afterRank + 1];
                    int tempRank = afterRank + 2;
                    // 친구인지 구분해서 보여줌 (NPC도 고려)
                    if (TMonoSingleton<SPASSNSManager>.Instance.IsLogin)
                    {
                        List<FriendInfo> friendInfoList = GetFriendsInfoList();

                        // When logged in, this shows the nearest friend below me rather than any
                        // entry below me. It falls back to the immediate next entry, NPC or not,
                        // when no friend is found below.
                        for (int i = afterRank + 1; i < scoreList.Count; i++)
                        {
                            if (friendInfoList.Find(x => x.UID == scoreList[i].UID) != null)
                            {
                                tempRank = i + 1;
                                tempFrontRank = scoreList[i];
                                break;
                            }
                        }
                    }
                    ((UIRankingUp)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kRankingUp)).SetRankingUpInfo(stageNum, afterRank + 1, tempRank, tempFrontRank);
                }
            }
        }

    /// <summary>
    /// 유저 및 NPC 정보가 업데이트된 최종 결과를 보냄(UI 초기화 할때 호출됨)
    /// </summary>
    public List<ScoreInfo> GetStageScoreList(int stageNum)
        {
            List<ScoreInfo> scoreList = null;
            m_stageRankingDict.TryGetValue(stageNum, out scoreList);

            return scoreList;
        }

        /// <summary>
        /// 마지막 레벨에 도달했을때, 친구의 마지막 레벨과 같은지 비교한다.
        /// </summary>
       public void CheckBeatLevel(int myLastClearedStage)
        {
            IsBeatLevel = false;
            if (m_friendsInfoList != null)
            {
                for (int i = 0; i < m_friendsInfoList.Count; i++)
                {
                    if (myLastClearedStage == m_friendsInfoList[i].LastClearStage)
                    {
                        IsBeatLevel = true;
                        ((UIRankingUp)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kRankingUp)).SetBeatLevelInfo(myLastClearedStage + 1, m_friendsInfoList[i]);
                    }
                }
            }
        }

        #region 예전 사용했던 랭킹 업데이트 처리 (사용 현재는 안함)
        /// <summary>
        /// 추가 될 랭킹 리스트를 만들어 준다. (나의 랭킹을 만들어줌)
        /// </summary>
        /// <param name="stageType"> 스테이지 타입</param>
        /// <param name="stageNum">게임 스테이지 번호</param>
        /// <param name="addList">리스트 Param</param>
        private void addMyRank(PlayType stageType, int stageNum, List<ScoreInfo> addList)
        {
            ScoreInfo scoreInfo = new ScoreInfo();
            scoreInfo.UID = UserUID;
            scoreInfo.Score = GetBestScore(stageType, stageNum);
            addList.Add(scoreInfo);
        }

    /// <summary>
    /// 친구점수에 업데이트가 필요한지 서버에 묻고 업데이트가 필요한 경우 정보를 요청함.(보통 스테이지 메인 화면으로 돌아왔을때..)
    /// </summary>
    public void CheckFriendRankingUp(int StageNum)
    {
    }

    /// <summary>
    /// 스테이지별 랭킹을 정렬. 
    /// </summary>
    /// <param name="myRankDict">나의 랭킹</param>
    /// <param name="stageNum">게임 스테이지 번호</param>
    /// <param name="rankList">리스트</param>
    /// <param name="userRank"> 유저의 랭킹 (클리어시 -1)</param>
    /// <param name="isCleared">스테이지 클리어 여부</param>
    private void sortRankList(Dictionary<int, long> myRankDict, int stageNum, List<ScoreInfo> rankList, long userRank = -1, bool isCleared = true)
    {
        rankList.Sort((x, y) => y.Score.CompareTo(x.Score));         // 점수 높은 순으로 정렬

        long preRank;

        if (myRankDict.TryGetValue(stageNum, out preRank))
        {
            myRankDict[stageNum] = myRankDict[stageNum];
            if (myRankDict[stageNum] < preRank)
            {
                IsRankingUp = true;
            }
        }
        else if (isCleared)
        {
            if (userRank != 0 && userRank != -1)
            {
                myRankDict.Add(stageNum, userRank);
            }
            else
            {
                myRankDict.Add(stageNum, rankList.FindIndex(x => x.UID == UserUID) + 1);
            }
            if (rankList.Count > myRankDict[stageNum] && rankList.Count != 1)
            {
                IsRankingUp = true;
            }
        }
    }
    #endregion

    /// <summary>
    /// 친구 정보를 저장한다.
    /// </summary>
    /// <param name="fInfoList">친구 정보</param>
    public void SetFreindsInfo(List<FriendInfo> fInfoList)
    {
        if ( fInfoList == null )
            return;
        

        for(int i = 0; i < fInfoList.Count ; i++ )
        {
			// A friend's cleared stage is capped at TotalStages, so it never points past the last
			// stage. This happens before the UID check, so skipped entries are capped too.
			if(fInfoList[i].LastClearStage > TMonoSingleton<StageManager>.Instance.TotalStages)
				fInfoList[i].LastClearStage = TMonoSingleton<StageManager>.Instance.TotalStages;

            FriendCachingInfo cInfo = new FriendCachingInfo();
            cInfo.FriendInfo = fInfoList[i];
            cInfo.CachingTime = DateTime.UtcNow;

            // Entries without a UID cannot be keyed and are left out of the cache.
            if (fInfoList[i].UID == null)
            {
                continue;
            }

            if (m_clientCashingData.FriendsInfoDict.ContainsKey(fInfoList[i].UID))
            {
                m_clientCashingData.FriendsInfoDict[fInfoList[i].UID] = cInfo.Encode();
            }
            else
            {
                m_clientCashingData.FriendsInfoDict.Add(fInfoList[i].UID, cInfo.Encode());
            }
        }

        // The whole cache is written back once after the loop, not once per friend.
        saveChasingData();
    }

    /// <summary>
    /// 게스트가 아닌경우 SNS 친구 정보를 요청한다.
    /// </summary>
    public void GetInviteAbleFriendInfoList(Action<List<FriendInfo>> SuccesssFuction)
    {
        // Invitable friends are requested from the SNS once per session. Later calls get the
        // cached list immediately.
        if (m_inviteableFriendInfoList == null)
        {
            m_inviteableFriendInfoList = new List<FriendInfo>();

            // The loading overlay stays up until the SNS callback returns.
            TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);
            TMonoSingleton<SPASSNSManager>.Instance.GetUserFriendsInfo(() =>
                {
                    foreach (var pair in TMonoSingleton<SPASSNSManager>.Instance.InviteAbleFriendsInfoDict)
                    {
                        var finfo = new FriendInfo();

                        finfo.PlatformUID = pair.Key;
                        finfo.UID = pair.Key;
                       
                        m_inviteableFriendInfoList.Add(finfo);
                    }

                    SuccesssFuction.Invoke(m_inviteableFriendInfoList);
                    TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
                }, true);
        }
        else
        {
            SuccesssFuction.Invoke(m_inviteableFriendInfoList);
        }
    }


    /// <summary>
    /// 현재 클라이언트에 캐싱된 친구 정보 리스트를 리턴한다.
    /// </summary>
    /// <returns>정보가 없으면 Count가 0인 리스트, 있다면 친구 정보 리스트</returns>
    public List<FriendInfo> GetFriendsInfoList()
    {
        // 캐싱된 친구 정보 리스트가 없다면 초기화하고 빈 리스트 리턴
        if (m_clientCashingData.FriendsInfoDict == null || m_clientCashingData.FriendsInfoDict.Count == 0)
        {
           m_friendsInfoList = new List<FriendInfo>();
        }

        // The decoded list is built lazily from the cache once and reused. An empty or missing
        // cache always yields a fresh empty list.
        if (m_friendsInfoList == null)
        {
            m_friendsInfoList = new List<FriendInfo>();
            foreach (var fInfo in m_clientCashingData.FriendsInfoDict)
            {
                // Each cached value is a protobuf-encoded FriendCachingInfo. Only its FriendInfo
                // is kept, and the caching time is dropped.
                var friend = ProtobufUtility.Deserialize<FriendCachingInfo>(fInfo.Value);
                m_friendsInfoList.Add(friend.FriendInfo);
            }
        }

        return m_friendsInfoList;
    }

    /// <summary>
    /// 친구 아이콘을 가져온다.
    /// </summary>
    /// <returns>Texture2D</returns>
    /// <param name="friendInfo">친구</param>
    public Texture2D GetFriendTexture(FriendInfo friendInfo, bool isInviteAble = false)
    {
        FBUserInfos userInfos;
        Texture2D texture = TMonoSingleton<SpriteManager>.Instance.DefaultUserTexture;

        if (TMonoSingleton<SPASSNSManager>.Instance.IsLogin && friendInfo != null && string.IsNullOrEmpty(friendInfo.PlatformUID) == false)
        {
            bool found;
            if (!isInviteAble)
            {
                found = TMonoSingleton<SPASSNSManager>.Instance.FriendsInfoDict.TryGetValue(friendInfo.PlatformUID, out userInfos);
            }
            else
            {
                found = TMonoSingleton<SPASSNSManager>.Instance.InviteAbleFriendsInfoDict.TryGetValue(friendInfo.PlatformUID, out userInfos);
            }
            if (found)
                texture = userInfos.texture;
        }

        return texture;
    }

    /// <summary>
    /// 일일 리워드의 친구 게시물 이미지
    /// </summary>
    /// <returns>Texture2D</returns>
    /// <param name="friendInfo">친구</param>
    public Texture2D GetFriendPostTexture(string uid)
    {
        FBUserInfos userInfos;
        Texture2D texture = TMonoSingleton<SpriteManager>.Instance.DefaultUserTexture;

        if (TMonoSingleton<SPASSNSManager>.Instance.IsLogin)
        {
            var fInfo = GetFriendsInfoList().Find(x => x.UID == uid);

            if (fInfo != null)
            {
                if (TMonoSingleton<SPASSNSManager>.Instance.FriendsInfoDict.TryGetValue(fInfo.PlatformUID, out userInfos))
                    texture = userInfos.texture;
            }
        }

        return texture;
    }

    /// <summary>
    /// 나의 프로필 이미지를 리턴해준다.
    /// </summary>
    /// <returns>Texture2D</returns>
    public Texture2D getMyTexture()
    {
        Texture2D texture = TMonoSingleton<SPASSNSManager>.Instance.MyPicture;
        
        if (texture == null)
        {
            texture = TMonoSingleton<SpriteManager>.Instance.DefaultUserTexture;
        }
        
        return texture;
    }

    /// <summary>
    /// 친구의 이름을 가져온다.
    /// </summary>
    /// <returns>String</returns>
    /// <param name="friendInfo"></param>
    public string GetFriendName(FriendInfo friendInfo, bool isInviteAble = false)
    {
        FBUserInfos userInfos;
        string friendName = friendInfo.CurrentCharacter;

        if (TMonoSingleton<SPASSNSManager>.Instance.IsLogin)
        {
            if (string.IsNullOrEmpty(friendInfo.PlatformUID) == false)
            {
                if (!isInviteAble)
                {
                    TMonoSingleton<SPASSNSManager>.Instance.FriendsInfoDict.TryGetValue(friendInfo.PlatformUID, out userInfos);
                }
                else
                {
                    TMonoSingleton<SPASSNSManager>.Instance.InviteAbleFriendsInfoDict.TryGetValue(friendInfo.PlatformUID, out userInfos);
                }

                friendName = userInfos.UserName;
            }
            else if (friendInfo.UID.Equals("NPC") == false)
            {
                friendName = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.game.title");
            }
        }
        return friendName;
    }

    /// <summary>
    /// 친구의 이름을 가져온다.
    /// </summary>
    /// <returns>친구 이름 (못찾았다면 게임이름으로 설정됨)</returns>
    /// <param name="uid"></param>
    public string GetFriendName(string uid)
        {
            FBUserInfos userInfos;
            string friendName = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.game.title");   // 기본 닉네임은 게임 이름
            if (TMonoSingleton<SPASSNSManager>.Instance.IsLogin)
            {
                var fInfo = GetFriendsInfoList().Find(x => x.UID == uid);
                if (fInfo != null)
                {
                    if (TMonoSingleton<SPASSNSManager>.Instance.FriendsInfoDict.TryGetValue(fInfo.PlatformUID, out userInfos))
                        friendName = userInfos.UserName;
                }
            }
            return friendName;

        }

    /// <summary>
    /// 서버 갱신 필요한 친구 리스트만 돌려준다.
    /// </summary>
    /// <param name="fList">친구 리스트</param>
    /// <returns>갱신이 필요한 친구 리스트</returns>
    public List<string> GetUpdatableFriendList(List<string> fList)
    {
        // With nothing cached, every friend needs fetching and the removal check is skipped.
        if (m_clientCashingData.FriendsInfoDict == null || m_clientCashingData.FriendsInfoDict.Count == 0)
            return fList;

        List<string> updatableFriendList = new List<string>();

        for (int i = 0; i < fList.Count; i++)
        {
            byte[] serializeBytes;
            if (m_clientCashingData.FriendsInfoDict.TryGetValue(fList[i], out serializeBytes))
            {
                FriendCachingInfo fi = ProtobufUtility.Deserialize<FriendCachingInfo>(serializeBytes);

                System.TimeSpan time = System.DateTime.UtcNow - fi.CachingTime;
                // Friend data older than m_kTimeOutSecond (300 s) is fetched again. Friends not in
                // the cache are always fetched.
                if ( time.TotalSeconds > m_kTimeOutSecond)
                        {
                            updatableFriendList.Add(fList[i]);
                        }
                    }
                    else
                    {
                        updatableFriendList.Add(fList[i]);
                    }
        }

        // 연동이 끊어진 친구 정보 삭제
        CheckRemoveFriends(fList);

        return updatableFriendList;
    }

    /// <summary>
    /// 체크해서 연동이 끊어진 친구들은 정보를 날림
    /// </summary>
    /// <param name="fList"></param>
    private void CheckRemoveFriends(List<string> fList)
    {
        // Keys are collected first, because removing from a Dictionary while enumerating it
        // throws.
        List<string> removeKeyList = new List<string>();
                        //연동이 풀린 친구는 리스트에서 제거하기 위해 비교
                        foreach (var fItem in m_clientCashingData.FriendsInfoDict)
        {
                var result = fList.Find(x => x.Equals(fItem.Key));
            if (result == null)
            {
                removeKeyList.Add(fItem.Key);
            }
        }
        for (int i = 0; i < removeKeyList.Count; i++)
        {
                            //캐싱된 친구정보 리스트에서 연동끊어진 친구 삭제
                            m_clientCashingData.FriendsInfoDict.Remove(removeKeyList[i]);
        }
    }
    /// <summary>
    /// 캐싱 정보에 NPC 데이터를 저장한다.
    /// </summary>
    /// <param name="npcDict">Dictionary<int, BPProtocol.FriendInfo>.</param>
    public void SaveNpcData(Dictionary<int, BPProtocol.FriendInfo> npcDict)
    {
        foreach (var npc in npcDict)
        {
            FriendCachingInfo cInfo = new FriendCachingInfo();

            cInfo.FriendInfo = npc.Value;
            cInfo.CachingTime = DateTime.UtcNow;

            if (m_clientCashingData.NPCDataDict.ContainsKey(npc.Key))
            {
                m_clientCashingData.NPCDataDict[npc.Key] = cInfo.Encode();
            }
            else
            {
                m_clientCashingData.NPCDataDict.Add(npc.Key, cInfo.Encode());
            }
        }

        saveChasingData();
    }

    /// <summary>
    /// 캐싱된 NPC 데이터를 가져온다
    /// </summary>
    /// <returns>Dictionary<int, BPProtocol.FriendInfo></returns>
    public Dictionary<int, BPProtocol.FriendInfo> GetNPCData()
    {
        Dictionary<int, BPProtocol.FriendInfo> npcDict = new Dictionary<int, BPProtocol.FriendInfo>();

        foreach (var npc in m_clientCashingData.NPCDataDict)
        {
            FriendCachingInfo fi = ProtobufUtility.Deserialize<FriendCachingInfo>(npc.Value);

            npcDict.Add(npc.Key, fi.FriendInfo);
        }

        return npcDict;
    }

    /// <summary>
    /// FreeDaily 리워드 유무 확인
    /// </summary>
    /// <returns>true or false</returns>
    public bool IsDailyRewardFree()
    {
        int dailyRefreshTime = TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.DailyRefreshTime;

        DateTime current = DateTime.UtcNow;
        // This is today's reset moment in UTC. With DailyRefreshTime 5 and a current time of
        // 03:00, today's 05:00 is still ahead, so the window start falls back to yesterday at
        // 05:00.
        DateTime lastRefresh = new DateTime(current.Year, current.Month, current.Day, dailyRefreshTime, 0, 0, DateTimeKind.Utc);

        if (lastRefresh > current)
        {
            lastRefresh = lastRefresh.AddDays(-1);
        }

        // A claim stamped after the start of the current window means the free reward has been
        // used. A claim exactly at the boundary still counts as free.
        if (LastDailyRewardClaimTime > lastRefresh)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// 유저가 가진 아이템 Count 증가
    /// </summary>
    /// <param name="itemType">아이템 타입</param>
    /// <param name="count">아이템 Count</param>
    public void AddUserItem(IngameItemType itemType, int count)
    {
        if (ItemInfos == null)
        {
            return;
        }

        // A missing entry is created at 0, so a first reward of a new item type still registers.
        ItemInfo itemInfo = ItemInfos.Find(x => x.ItemID == (int)itemType);
        if (itemInfo == null)
        {
            itemInfo = new ItemInfo();
            itemInfo.ItemID = (int)itemType;
            itemInfo.Count = 0;

            ItemInfos.Add(itemInfo);
        }

        itemInfo.Count += count;
    }

    /// <summary>
    /// 유저가 가진 아이템 Count 1 감소
    /// </summary>
    /// <returns>The user item.</returns>
    /// <param name="itemType">Item type.</param>
    public bool UseUserItem(IngameItemType itemType)
    {
        if (ItemInfos == null)
        {
            return false;
        }

        ItemInfo itemInfo = ItemInfos.Find(x => x.ItemID == (int)itemType);
        if (itemInfo != null && itemInfo.Count > 0)
        {
            ItemInfo itemUsedInfo = m_usedItemInfoList.Find(x => x.ItemID == (int)itemType);
            if (itemUsedInfo == null)
            {
                itemUsedInfo = new ItemInfo();
                itemUsedInfo.ItemID = (int)itemType;

                m_usedItemInfoList.Add(itemUsedInfo);

            }

            // The used count is raised before the owned count is lowered. Both happen only when at
            // least one item is owned, so Count never goes below zero here.
            itemUsedInfo.Count++;

            itemInfo.Count--;

            //일반적인 게임 아이템 사용일때 바로 서버에 알림
            if (TMonoSingleton<StageEditorManager>.Instance == null && itemType <= IngameItemType.kItemRefresh)
            {
						TMonoSingleton<UserManager>.Instance.SetItemUse(m_usedItemInfoList);
            }

            return true;

        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// 이번 게임을 위해서 사용한 아이템 정보
    /// </summary>
    public void ClearUsedItemInfo()
    {
        m_usedItemInfoList.Clear();
    }

    /// <summary>
    /// 유저가 가진 아이템의 Count 리턴
    /// </summary>
    /// <returns>아이템 Count</returns>
    /// <param name="itemType">아이템 타입</param>
    public int GetUserItemCount(IngameItemType itemType)
    {
        if (ItemInfos == null)
        {
            return 0;
        }

        ItemInfo itemInfo = ItemInfos.Find(x => x.ItemID == (int)itemType);
        if (itemInfo == null)
        {
            return 0;
        }

        return itemInfo.Count;
    }

    /// <summary>
    /// Reward 받기 (Json - UpdateResult 에서 RewardResult 에 의해 초기화 된다.)
    /// </summary>
    /// <returns>The reward.</returns>
    /// <param name="rewardResult">Reward result.</param>
    public bool GiveReward(RewardResultInfo rewardResult)
    {
        if (rewardResult == null)
        {
            return false;
        }

        GameConstantsData gameContents = TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData;

        Gold += rewardResult.Gold;
        Cash += rewardResult.Cash;
        LifeInfo.Value += rewardResult.Life;
        // Rewarded lives are added first, and Refresh then settles them against the refill amount,
        // interval in seconds and MaxLife.
        LifeInfo.Refresh(gameContents.LifeRefreshAmount, gameContents.LifeRefreshMinute * 60, gameContents.MaxLife);
        foreach (BPProtocol.CharacterInfo info in rewardResult.CharacterInfos)
        {
            AddNewCharacter(info.DataID, info.UID);
        }
        foreach (ItemInfo item in rewardResult.ItemInfos)
        {
            ItemInfo userItemInfo = ItemInfos.Find(x => x.ItemID == item.ItemID);
            if (userItemInfo == null)
            {
                // An unowned item's reward object is stored as the user's entry itself, not
                // copied.
                ItemInfos.Add(item);
            }
            else
            {
                userItemInfo.Count += item.Count;
            }
        }
        // UnlimitedLife is in hours. An active period is extended from its current end, and an
        // expired one restarts from now. For example, 2 h left plus a 3 h reward leaves 5 h.
        if (rewardResult.UnlimitedLife > 0)
        {
            // 무한 생명 시간이 남아있으면 그 위에 누적 시켜준다.
            if (UnlimitedLife > DateTime.UtcNow)
            {
                UnlimitedLife = UnlimitedLife.AddHours(rewardResult.UnlimitedLife);
            }
            else
            {
                UnlimitedLife = DateTime.UtcNow;    // 현재 시간에서 UnlimitedLife 만큼 더함
                UnlimitedLife = UnlimitedLife.AddHours(rewardResult.UnlimitedLife);
            }
        }

        // 크리스탈과 생명은 로비나 게임씬 어디에서도 사용될수 있기 때문에 리워드를 받았을 경우 업데이트되도록 해 준다.
        var currenyUI = (UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency);
        // The currency UI is refreshed only when it is on screen, because rewards can arrive in
        // the lobby or in a game.
        if (currenyUI != null && currenyUI.gameObject.activeSelf)
        {
            currenyUI.UpdateCurrency();
        }

        // 게임중에 보상을 받을 경우 업데이트를 해준다. (기버티켓 획득 보상 팝업, 이벤트 배너)
        if (TMonoSingleton<SceneManager>.Instance.CurrentScene == SceneType.kGame)
        {
            var uiGame = (UIGame)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kGame);
            if (uiGame != null)
            {
                uiGame.UpdateSetItemInfo();
            }
        }

		if (rewardResult.DecoInfos != null)
		{
			foreach (var indeco in rewardResult.DecoInfos)
			{
				AddDecoInfo (indeco);
			}
		}


        return true;
    }

    /// <summary>
    /// 생명의 마지막 refresh 시간 리턴
    /// </summary>
    /// <returns>생명의 마지막 refresh 시간</returns>
    public int GetLifeRemainTime()
    {

        int remainTime = -1;
        if (LifeInfo.Value < TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.MaxLife)
        {
            TimeSpan tempRemainTime = DateTime.UtcNow - LifeInfo.LastRefreshTime;
            // Seconds until the next single life refills. With LifeRefreshMinute 30 and the last
            // refresh 10 minutes ago, this gives 1800 - 600 = 1200. It stays -1 when lives are at
            // MaxLife.
            remainTime = Convert.ToInt32((TimeSpan.FromMinutes(TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.LifeRefreshMinute) - tempRemainTime).TotalSeconds);
        }

        return remainTime;
    }

    /// <summary>
    /// 생명 최대되는 시간 리턴
    /// </summary>
    /// <returns>생명 최대되는 시간</returns>
    public int GetLifeMaxRemainTime()
    {
        int remainTime = GetLifeRemainTime();
        // -1 means lives are already full, so there is no time to add.
        if (remainTime < 0)
        {
            return -1;
        }

        // Adds one full interval for each further missing life after the one already counting
        // down. With MaxLife 5, Value 2, 30-minute refills and 1200 s left: 1200 + 1800 * (5 - 2 -
        // 1) = 4800 s.
        remainTime += TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.LifeRefreshMinute * 60 * (TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.MaxLife - LifeInfo.Value - 1);

        return remainTime;
    }

    /// <summary>
    /// 스테이지 클리어 정보 업데이트
    /// </summary>
    /// <param name="stageNum">스테이지 번호</param>
    /// <param name="bestScore">해당 스테이지에 대한 최고 점수</param>
    public void SetStageClearInfo(PlayType stageType, int stageNum, int bestScore, int starRate)
    {
        // Editor plays never write clear data, the star total or map state.
        if (TMonoSingleton<StageEditorManager>.Instance != null)
        {
            return;
        }

        StageClearInfo stageClearInfo = StageClearInfos.Find(x => x.PlayType == stageType && x.Stage == stageNum);
        if (stageClearInfo != null)
        {
            // The previous tier must be read before the score below is raised, since GetStarTier
            // derives the tier from the stored score.
            int before = GetStarTier(stageType, stageNum);

            // Only the gain in stars is added to the running total. Going from 1 star to 3 adds 2,
            // and replaying at a lower tier adds nothing.
            if (starRate > before)
            {
                StarScore.Value += starRate - before;
            }

            if (stageClearInfo.Score < bestScore)
            {
                stageClearInfo.Score = bestScore;
            }
        }
        else
        {
            stageClearInfo = new StageClearInfo();
            stageClearInfo.PlayType = stageType;
            stageClearInfo.Stage = stageNum;
            stageClearInfo.Score = bestScore;
            stageClearInfo.ReceivedRewardTier = 0;
            

            StarScore.Value += starRate;

            // 보스전인 경우 받을수 있는 보상을 모두 받도록 해 준다.
            if (stageType == PlayType.StageTypeBonus)
            {
                // A boss stage marks every reward tier up to its star rate as received on the
                // first clear, so those tiers are never offered again.
                stageClearInfo.ReceivedRewardTier = starRate;
            }

            StageClearInfos.Add(stageClearInfo);

            // The first clear of a normal stage opens the next one, as the server records it; the map
            // walks the icon on when it sees the last cleared stage grow, and a friend whose last
            // cleared stage was the one before is beaten.
            if (stageType == PlayType.StageTypeNormal && stageNum > LastClearedStage)
            {
                LastClearedStage = stageNum;
                MaxPlayAbleStage = stageNum + 1;
                CheckBeatLevel(stageNum - 1);
            }

            if (TMonoSingleton<StageMapManager>.Instance != null)
            {
                TMonoSingleton<StageMapManager>.Instance.SetMapBgClearStageInfo(stageNum);
            }
        }
    }

    /// <summary>
    /// 해당 스테이지의 베스트 스코아 리턴
    /// </summary>
    /// <returns>베스트 스코아</returns>
    /// <param name="stageNum">스테이지 번호</param>
    public int GetBestScore(PlayType stageType, int stageNum)
    {
        StageClearInfo stageClearInfo = StageClearInfos.Find(x => x.PlayType == stageType && x.Stage == stageNum);
        if (stageClearInfo != null)
        {
            return stageClearInfo.Score;
        }

        // -1 marks "never cleared" and is kept apart from a real score of 0.
        return -1;
    }

    /// <summary>
    /// 해당 스테이지를 클리어 했는지 괌녀
    /// </summary>
    /// <returns>True - 클리어</returns>
    /// <param name="stageNum">스테이지 번호</param>
    public bool IsClearedStage(PlayType stageType, int stageNum)
    {
        StageClearInfo stageClearInfo = StageClearInfos.Find(x => x.PlayType == stageType && x.Stage == stageNum);
        return stageClearInfo != null;
    }

    /// <summary>
    /// 해당 스테이지의 받을수 있는 StarTier 리턴
    /// </summary>
    /// <returns>받을수 있는  StarTier</returns>
    /// <param name="stageNum">스테이지 번호</param>
    public int GetStarTier(PlayType stageType, int stageNum)
    {
        //이 스테이지에 대한 클리어 정보를 찾는다-
        StageClearInfo stageClearInfo = StageClearInfos.Find(x => x.PlayType == stageType && x.Stage == stageNum);
        int starTire = 0;
        if (stageClearInfo != null)
        { 
            StageSpec stageSpec = null;

            if (stageType == PlayType.StageTypeNormal)
            {
                stageSpec = TMonoSingleton<StageManager>.Instance.GetStageSpec(stageNum);
            }
            else if (stageType == PlayType.StageTypeBonus)
            {
                stageSpec = TMonoSingleton<BonusStageManager>.Instance.GetStageSpec(stageNum);
            }

            // Tiers are checked from highest to lowest against the spec thresholds. A score below
            // Star1Score gives 0 stars even on a cleared stage. Play types other than StageTypeNormal
            // and StageTypeBonus find no spec.
            if (stageClearInfo.Score >= stageSpec.Star3Score)
            {
                starTire = 3;
            }
            else if (stageClearInfo.Score >= stageSpec.Star2Score)
            {
                starTire = 2;
            }
            else if (stageClearInfo.Score >= stageSpec.Star1Score)
            {
                starTire = 1;
            }
        }
       
        return starTire;
    }

    #region Collection
    /// <summary>
    /// 서버로부터 받은 정보를 저장
    /// </summary>
    /// <returns>The collections.</returns>
    /// <param name="gainedCharacterIDs">Gained character identifiers.</param>
    /// <param name="completedCollectionIDs">Completed collection identifiers.</param>
    public void StoreCollection(List<int> gainedCharacterIDs, List<int> completedCollectionIDs)
    {
        // The server's lists are stored by reference and replace any local ones.
        m_gainedCharacterIDs = gainedCharacterIDs;
        m_completedCollectionIDs = completedCollectionIDs;
    }

    /// <summary>
    /// Gained character ID 중에 있는지 확인
    /// </summary>
    /// <returns><c>true</c> if this instance is already gained the specified characterID; otherwise, <c>false</c>.</returns>
    /// <param name="characterID">Character I.</param>
    public bool IsCharacterAlreadyGained(int characterID)
    {
        if (m_gainedCharacterIDs == null || m_gainedCharacterIDs.Count == 0)
        {
            return false;
        }

        return m_gainedCharacterIDs.Contains(characterID);
    }

    /// <summary>
    /// Completed collection ID 중에 있는지 확인
    /// </summary>
    /// <returns><c>true</c> if this instance is collection complete the specified collectionID; otherwise, <c>false</c>.</returns>
    /// <param name="collectionID">Collection I.</param>
    public bool IsCollectionComplete(int collectionID)
    {
        if (m_completedCollectionIDs == null || m_completedCollectionIDs.Count == 0)
        {
            return false;
        }

        return m_completedCollectionIDs.Contains(collectionID);
    }

    /// <summary>
    /// 이미 보상을 받은 완성된 컬렉션 ID를 추가 
    /// </summary>
    /// <param name="collectionID">Collection I.</param>
    public void AddCollectionComplete(int collectionID)
    {
        if (m_completedCollectionIDs == null)
        {
            m_completedCollectionIDs = new List<int>();
        }

        if (!m_completedCollectionIDs.Contains(collectionID))
        {
            m_completedCollectionIDs.Add(collectionID);
        }
    }


    /// <summary>
    /// 현재 획득한 캐릭터들로 완성 가능한 컬렉션이 있는지 확인
    /// </summary>
    /// <returns>
    /// true: 보상받지 않은 Complete 컬렉션이 존재함.
    /// false: 모든 컬렉션 보상을 받은 상태임.
    /// </returns>
    public bool HasCompleteButNoRewardCollection()
    {
        // 현재 획득한 캐릭터의 정보가 없는 경우 넘어간다.
        if (m_characters == null)
        {
            return false;
        }

        Dictionary<int, CharacterCollectionData>.Enumerator dictEnumerator = TMonoSingleton<LogicDataManager>.Instance.CharacterCollectionDataStorage.CharacterCollectionDataDict.GetEnumerator();
        while (dictEnumerator.MoveNext())
        {
            CharacterCollectionData collectionData = dictEnumerator.Current.Value;
            if (collectionData == null)
            {
                continue;
            }
            if (collectionData.characterList == null)
            {
                continue;
            }

            bool isComplete = false;

            // 획득한 캐릭터 정보를 확인하여 해당 컬렉션 완성됐는지 확인
            for (int i = 0;i < collectionData.characterList.Count;++i)
            {
                // A collection counts as complete only if every listed character ID has at least
                // one owned character. An empty characterList leaves isComplete false, so it is
                // never reported.
                if (m_characters.ContainsKey(collectionData.characterList[i]) == false)
                {
                    // 컬렉션 완성 못 함
                    isComplete = false;
                    break;
                }

                isComplete = true;
            }

            // 모든 재료 캐릭터점뷰 false라면 해당 컬렉션은 획득못한 상황임
            if (isComplete == false)
            {
                continue;
            }

            // A null completed list means no collection reward has been taken yet, so any complete
            // collection counts.
            if (m_completedCollectionIDs == null || (m_completedCollectionIDs.Contains(collectionData.ID) == false))
            {
                // 완성은 됐지만 받지 않은 컬렉셕이 있다
                return true;
            }
        }

        return false;
    }
    #endregion

    /// <summary>
    /// 무료로 조합 가능한 쿠폰이 있는지
    /// </summary>
    /// <returns>true/false</returns>
    public bool HasFreeGachaCoupon()
    {
        if (ItemInfos == null)
        {
            return false;
        }

        foreach (ItemInfo item in ItemInfos)
        {
            if (item == null)
            {
                continue;
            }

            if (item.ItemID == (int)IngameItemType.kItemNormalGachaCoupon && item.Count > 0)
            {
                return true;
            }

            if (item.ItemID == (int)IngameItemType.kItemEventGachaCoupon && item.Count > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 선택한 친구를 저장한다.
    /// </summary>
    /// <param name="finfo"></param>
    public void SetSelectedFriend(FriendInfo finfo)
    {
        m_selectedFriendInfo = finfo;
    }

    /// <summary>
    /// 재화 값을 리턴해준다.
    /// </summary>
    /// <returns>재화 값</returns>
    /// <param name="cType"> 원하는 재화의 CurrencyType</param>
    public int GetCurrency(CurrencyType cType)
    {
        if (cType == CurrencyType.kGold)
        {
            return Gold;
        }
        else if (cType == CurrencyType.kCash)
        {
            return Cash;
        }
        return 0;
    }

    /// <summary>
    /// 재화 감소 시켜준다.
    /// </summary>
    /// <returns>정상 - true| 잔액 부족 - false</returns>
    /// <param name="cType"> 원하는 재화의 CurrencyType</param>
    /// <param name="value">감소 시킬 값</param>
    public bool DecreaseCurrency(CurrencyType cType, int value)
    {
        if (cType == CurrencyType.kGold)
        {
            // A request larger than the balance changes nothing and returns false. Currency types
            // other than kGold and kCash return true without any change.
            if (Gold >= value)
            {
                Gold -= value;
            }
            else return false;
        }
        else if (cType == CurrencyType.kCash)
        {
            if (Cash >= value)
            {
                Cash -= value;
            }
            else return false;
        }

        return true;
    }

    /// <summary>
    /// 재화 사용할 잔액 체크
    /// </summary>
    /// <returns>정상 - true| 잔액 부족 - false</returns>
    /// <param name="cType"> 원하는 재화의 CurrencyType</param>
    /// <param name="value">사용하고 싶은 재화의 양</param>
    public bool CheckBuyAbleCurrency(CurrencyType cType, int value)
    {
        // Same rules as DecreaseCurrency, but the balance is not touched.
        if (cType == CurrencyType.kGold)
        {
            if (Gold < value) return false;
        }
        else if (cType == CurrencyType.kCash)
        {
            if (Cash < value) return false;
        }

        return true;
    }

    /// <summary>
    /// 개수 만큼 life 증가시킨다.
    /// </summary>
    /// <param name="value">Life 개수</param>
    public void AddLife(int value)
    {
        LifeInfo.Value += value;

        // Unlike GiveReward, this clamps straight to MaxLife.
        if (LifeInfo.Value > TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.MaxLife)
        {
            LifeInfo.Value = TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.MaxLife;
        }
    }

    /// <summary>
    /// 해당 친구에게 Heart를 보낼수 있는지 여부를 체크한다.
    /// </summary>
    /// <returns></returns>
    public bool IsSendAbleHeart(string uid)
    {
        // A friend can get one heart per daily period. UpdateLifeSendInfo clears the list at
        // reset.
        return LifeSendInfo.LifeSendFriendInfos.Find(x => x.UID.Equals(uid)) == null;
    }

    /// <summary>
    /// 하트를 보낸 정보를 업데이트 한다.
    /// </summary>
    public void UpdateLifeSendInfo()
    {
        GameConstantsData gameContents = TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData;
        // DateTime.MinValue marks "never sent". It starts a fresh daily record.
        if (LifeSendInfo.LastSendTime == DateTime.MinValue)
        {
            LifeSendInfo.LastSendTime = DateTime.UtcNow;
            LifeSendInfo.SendCount = 0;
            LifeSendInfo.LifeSendFriendInfos = new List<LifeSendFriendInfo>();
        }
        else
        {
            DateTime current = DateTime.UtcNow;

            // The sent list is reset only after the first daily reset hour following the last send
            // has passed. SendCount is not cleared on this path.
            DateTime refreshTime = ElneFen.Data.TimeUtility.CalculateLastHourResetTime(LifeSendInfo.LastSendTime, gameContents.DailyRefreshTime).AddDays(1);
            if (refreshTime < DateTime.UtcNow)
            {
                LifeSendInfo.LifeSendFriendInfos = new List<LifeSendFriendInfo>();
                LifeSendInfo.LastSendTime = DateTime.UtcNow;
            }
        }
    }

    public bool isAbleShowHeartSendPopup()
    {
        DateTime lastClick = BinaryUtil<DateTime>.Deserialize(Utility.Base64StringToBytes(PlayerPrefs.GetString(m_kLastShowSendHeartPopup)));
        if (lastClick != DateTime.MinValue)
        {
            GameConstantsData gameContents = TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData;

            DateTime refreshTime = ElneFen.Data.TimeUtility.CalculateLastHourResetTime(lastClick, gameContents.DailyRefreshTime).AddDays(1);
            // Returning true also stamps now, so the popup shows at most once per daily reset
            // period.
            if (refreshTime > DateTime.UtcNow)
            {
                return false;
            }
        }

        PlayerPrefs.SetString(m_kLastShowSendHeartPopup, Utility.BytesToBase64String(BinaryUtil<DateTime>.Serialize(DateTime.UtcNow)));
        PlayerPrefs.Save();
        return true;
    }

    /// <summary>
    /// 유저가 가진 아이템 수
    /// </summary>
    /// <param name="itemType"></param>
    /// <returns></returns>
    public int GetItemCount(IngameItemType itemType)
    {
        ItemInfo item = ItemInfos.Find(x => x.ItemID == (int)itemType);
        if (item == null) return 0;

        return item.Count;
    }

    /// <summary>
    /// 데코정보를 저장한다.
    /// </summary>
    /// <param name="dInfo"></param>
    public void AddDecoInfo(DecoInfo dInfo)
    {
        // Duplicate detection uses DecoInfo equality, so with reference equality an equal but
        // separate object is still added.
        if (!DecoInfoList.Contains(dInfo))
        {
            DecoInfoList.Add(dInfo);
        }
    }

    /// <summary>
    /// 데일리 리워드 갱신 여부
    /// </summary>
    /// <returns></returns>
    public bool NeedDailyRewardRefresh()
    {
        // A refresh is needed when the list is missing or empty, or once the expiry has passed.
        if (DailyRewardInfo == null || DailyRewardInfo.Count == 0 || DateTime.UtcNow > DailyRewardExpireTime)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 푸시 활성화 여부 설정 (서버와 싱크)
    /// </summary>
    public void SetPush(bool on)
    {
        m_pushOn = on;
    }

    #region 로컬 설정 데이터
    /// <summary>
    /// 설정값 로드
    /// </summary>
    private void loadSettingValue()
    {
        // Settings default to on (1) when nothing has been saved yet. Any non-zero value counts as
        // on.
        var bgmOn = PlayerPrefs.GetInt("Bgm", 1);
        if (bgmOn != 0)
        {
            TMonoSingleton<SoundManager>.Instance.SetBGM(true);
        }
        else
        {
            TMonoSingleton<SoundManager>.Instance.SetBGM(false);
        }

        var fxOn = PlayerPrefs.GetInt("Sound", 1);
        if (fxOn != 0)
        {
            TMonoSingleton<SoundManager>.Instance.SetFX(true);
        }
        else
        {
            TMonoSingleton<SoundManager>.Instance.SetFX(false);
        }

        var pushOn = PlayerPrefs.GetInt("Push", 1);
        if (pushOn != 0)
        {
            SetPush(true);
        }
        else
        {
            SetPush(false);
        }
    }

    /// <summary>
    /// 설정값 저장
    /// </summary>
    public void SaveSettingValue()
    {
        PlayerPrefs.SetInt("Bgm", TMonoSingleton<SoundManager>.Instance.IsBGMOn() == true ? 1 : 0);
        PlayerPrefs.SetInt("Sound", TMonoSingleton<SoundManager>.Instance.IsFXOn() == true ? 1 : 0);
        // Push state is saved locally only from the in-memory flag set through SetPush.
        PlayerPrefs.SetInt("Push", PushOn == true ? 1 : 0);
        PlayerPrefs.Save();

    }

    /// <summary>
    /// 별점, 게시물 요청 날짜 로드
    /// </summary>
    private void LoadRatingDay()
    {
        m_lastRatingDay = PlayerPrefs.GetInt("LastRatingDay", 0);
        m_alreadyRated = PlayerPrefs.GetInt("AlreadyRated", 0) == 1;
    }

    /// <summary>
    /// 별점. 게시물 요청 날짜 저장
    /// </summary>
    public void SaveRateToday()
    {
        // Only the day of the month is kept, so IsAlreadyRateToday compares day numbers only.
        m_lastRatingDay = DateTime.UtcNow.Day;
        PlayerPrefs.SetInt("LastRatingDay", m_lastRatingDay);
    }

    /// <summary>
    /// 별점, 게시물 데이터가 오늘 한번이라도 요청했는지 체크
    /// </summary>
    public bool IsAlreadyRateToday()
    {
        // Once rated, the prompt is suppressed for good, whatever the day.
        if (m_alreadyRated)
            return true;

        return m_lastRatingDay == DateTime.UtcNow.Day;
    }

    /// <summary>
    /// 별점, 게시물 한번이라도 요청해서, 계속 요청하는것을 방지 해줌
    /// </summary>
    public void SaveAlreadyRate()
    {
        PlayerPrefs.SetInt("AlreadyRated", 1);
    }

    #endregion

    /// <summary>
    /// 공유 가능시 CountUp
    /// </summary>
    public void UpdateShareCount()
    {
        // DateTime.MinValue marks "never shared". Otherwise the count resets once the next daily
        // reset hour after ShareLastCheck has passed.
        if (ShareLastCheck == DateTime.MinValue)
        {
            ShareLastCheck = DateTime.UtcNow;
            ShareCount = 0;
        }
        else
        {
            GameConstantsData gameContents = TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData;

            DateTime refreshTime = ElneFen.Data.TimeUtility.CalculateLastHourResetTime(ShareLastCheck, gameContents.DailyRefreshTime).AddDays(1);
            if (refreshTime < DateTime.UtcNow)
            {
                ShareLastCheck = DateTime.UtcNow;
                ShareCount = 0;
            }
        }
    }
}
