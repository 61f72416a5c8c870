/*
 * Generates and serves six NPC friend entries, one for each character type 1 to 6. Initialize
 * groups the IDs of characters with grade above 1 by type. CheckStageMapIndex then works per
 * 30-stage block of the player's progress and decides whether updateNPC rolls fresh entries or the
 * saved ones are reused. Each entry gets a random cleared stage, a random character, a star score,
 * a localized name and a decoration pack, and the whole set is saved through ClientDataManager.
 * GetCharacterScoreList turns each entry's progress into a fixed score for a given stage.
 */
using System.Linq;
using System.Collections.Generic;

using PelbeLor.Library;

using ElneFen.Logic;

using BPProtocol;

public class NPCManager : TMonoSingleton<NPCManager> {
	public const int kCharacterTypeMaxNum = 6;
	/// <summary>
	/// Star score multiplier for each type, indexed by type - 1: type 1 earns 3 per cleared stage,
	/// while types 5 and 6 earn 1.
	/// </summary>
	public static int[] CharacterStarTierValues = {3,2,2,2,1,1};

	public const string m_kNPCUID = "NPC";

	private List<CharacterData> m_characterDataList;

	/// <summary>
	/// NPC들이 가질 수 있는 캐릭터를 담는 컨테이너. 키는 캐릭터의 타입(TuxedoSam ~ Kitty), 밸류는 CharacterID.
	/// 머라이어의 경우 Melody.1, Melody.2가 한 리스트 안에 있는 형태이다.
	/// </summary>
	private Dictionary<int, List<int>> m_npcCurrentCharacterDataDict;

	/// <summary>
	/// NPC들의 정보. 현재 NPC의 캐릭터, 클리어 스테이지, 스타 점수 등이 담겨 있다.
	/// Key : CharacterType, Value : FriendInfo
	/// </summary>
	private Dictionary<int, FriendInfo> m_NPCDataDict;

	private ClientCashingData m_clientCashingData;

	public override void Destroy() {}
	
	public override void Initialize() {
		m_npcCurrentCharacterDataDict = new Dictionary<int, List<int>> ();

		m_characterDataList = TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage
			.CharacterDataDict.Select(x=>x.Value).ToList();

		if (TMonoSingleton<SpriteManager>.Instance != null) {
			TMonoSingleton<SpriteManager>.Instance.ResetNpcProfileTexture();
		}

		// Types run from 1 to kCharacterTypeMaxNum, and each type gets an entry even when no
		// character qualifies, leaving that entry as an empty list.
		for (int i = 1; i <= kCharacterTypeMaxNum; i++) {
			List<int> characterIDList = new List<int>();
			for (int j = 0; j < m_characterDataList.Count; j++) {
				if (m_characterDataList[j].type == i
					&& m_characterDataList[j].grade > 1) {
					characterIDList.Add(m_characterDataList[j].ID);
				}
			}

			m_npcCurrentCharacterDataDict.Add (i, characterIDList);
		}

		m_clientCashingData = ClientDataManager.Instance.ClientCashingData;

		// Otherwise m_NPCDataDict stays null until CheckStageMapIndex is called.
		if (ClientDataManager.Instance.LastClearedStage == 0) {
			CheckStageMapIndex();
		}
	}

	/// <summary>
	/// last clear stage에 따라 인덱스를 바꾼다.
	/// </summary>
	public void CheckStageMapIndex() {
		// Maps progress to a 30-stage block numbered from 1: clearing 0 to 29 stages gives 1, 45
		// gives 2, and 60 gives 3.
		int stageMapHalfIndex = ClientDataManager.Instance.LastClearedStage / 30 + 1;

		// Rolling only when the block number exceeds the cached one keeps the entries stable
		// within a block. Once TotalStages or more are cleared, nothing new is rolled.
		if (stageMapHalfIndex > m_clientCashingData.MapStageHalfIndex) {
			//스테이지 인덱스가 변한 것은, 즉 스테이지를 진행한 것이다. 실제 진행됐는지 확인한다.
			//그런데 이 코드가 실행됐다면 이미 스테이지 진행이 된 것임.
			//진행이 완료됐다보고 마지막에 스테이지를 클리어한 것이 기록된 lastClearedStageNum을 참고해 빈 스테이지에 대한 것을 채운다.
			if (ClientDataManager.Instance.LastClearedStage < 
					TMonoSingleton<StageManager>.Instance.TotalStages) {
				updateNPC(stageMapHalfIndex);
			}
		} else {
			if (m_NPCDataDict == null) {
				//게임이 crash됐던 경우 NPC 데이터가 save되지 않으므로, 그대로 사용한다.
				m_NPCDataDict = ClientDataManager.Instance.GetNPCData();
			}
		}
	}

	private void updateNPC(int stageMapHalfIndex) {
		m_clientCashingData.MapStageHalfIndex = stageMapHalfIndex;

		m_NPCDataDict = new Dictionary<int, FriendInfo>();
		for (int i = 1; i <= kCharacterTypeMaxNum; i++) {
			FriendInfo friendInfo = new FriendInfo();
			// Places the entry inside the current block: block 2 with an offset of 27 gives stage
			// 57, and with star tier 3 that is a StarScore of 171.
			friendInfo.LastClearStage = (stageMapHalfIndex - 1) * 30 
				+ getLastClearedStageNum(i);
			friendInfo.StarScore = friendInfo.LastClearStage 
				* CharacterStarTierValues[i - 1];

			CharacterInfo newCharacterInfo = new CharacterInfo();
			newCharacterInfo.DataID = getCharacterID(i);
			newCharacterInfo.UID = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage
				.GetString(string.Format("character.name.{0}", 6 - i + 1001));				
			
			friendInfo.CharacterInfos = new List<CharacterInfo>();
			friendInfo.CharacterInfos.Add(newCharacterInfo);
			// The character's UID field holds the display name, and CurrentCharacter refers to it
			// by that value.
			friendInfo.CurrentCharacter = newCharacterInfo.UID;

			friendInfo.UID = m_kNPCUID;

			friendInfo.DecoInfos = new List<DecoInfo>();

			//deco pack
			BPClient.Logic.NpcDecorationData decDecorationData;
			if (TMonoSingleton<LogicDataManager>.Instance.NpcDecorationDataStorage
					.NpcDecorationDataPack.TryGetValue(i, out decDecorationData)) {
				// DecoIDList and IndexList are read in parallel by position, so IndexList must be
				// at least as long as DecoIDList.
				for (int j = 0; j < decDecorationData.DecoIDList.Count; j++) {
					DecoInfo decoInfo = new DecoInfo();
					decoInfo.DecoID = decDecorationData.DecoIDList[j];
					decoInfo.Index = decDecorationData.IndexList[j];

					friendInfo.DecoInfos.Add(decoInfo);
				}
			}

			if (m_NPCDataDict.ContainsKey(i)) {
				m_NPCDataDict[i] = friendInfo;
			} else {
				m_NPCDataDict.Add(i, friendInfo);
			}
		}

		ClientDataManager.Instance.SaveNpcData(m_NPCDataDict);
	}

	//캐릭터 타입에 따라 어쩨 랜덤한 스테이지 번호를 가지게 한다.
	//캐릭터 타입이 낮을수록 레벨이 낮은 스테이지가 나온다.
	private int getLastClearedStageNum(int charTypeID) {
		// Higher type IDs get lower offsets: type 6 asks for the range 0 to 4, and type 1 asks for
		// 25 to 29.
		int charTypeIndex = kCharacterTypeMaxNum - charTypeID; //TuxedoSam은 0, Kitty는 5가 되도록 한다

		return RandomUtility.GenerateRange(charTypeIndex * 5, (charTypeIndex + 1) * 5 - 1);
	}

	//Changelog 1.37 : Remove tier distort
	private int getCharacterID(int charTypeID) {
		int distortCharacterID = 0;

		List<int> characterList;
		if (m_npcCurrentCharacterDataDict
				.TryGetValue(charTypeID, out characterList)) {
			// Draws one ID from the type's list of grade-above-1 characters; a type with no entry
			// in the dictionary returns 0.
			distortCharacterID = characterList[RandomUtility.GenerateRange(0, characterList.Count - 1)];
		}

		return distortCharacterID;
	}

	/// <summary>
	/// 현재 NPC들의 정보를 담은 리스트를 반환한다.
	/// </summary>
	/// <returns>The NPC list.</returns>
	public List<FriendInfo> GetNPCList() {
		return m_NPCDataDict.Select(x => x.Value).ToList();
	}

	/// <summary>
	/// 해당 스테이지에서 1 2 3 NPC의 플레이어 이름과 점수를 묶어 리스트로 반환한다.
	/// </summary>
	/// <param name="stageNum">Stage number.</param>
	public List<ScoreInfo> GetCharacterScoreList(int stageNum) {
		StageSpec stageSpec = TMonoSingleton<StageManager>.Instance.GetStageSpec(stageNum);
		int score = 0;
		List<ScoreInfo> scoreInfoList = new List<ScoreInfo>();

		for (int i = 1; i <= kCharacterTypeMaxNum; i++) {
			// An entry only appears on stages at or below its LastClearStage. m_NPCDataDict must
			// already be filled by CheckStageMapIndex.
			if (stageNum <= m_NPCDataDict[i].LastClearStage) {
				//최대 점수 이하로 들어온 경우만 점수값을 준다.
				switch ((CharacterType)i) {
				case CharacterType.TuxedoSam:
					//1 Star only
					score = stageSpec.Star1Score;
					break;
				case CharacterType.Badtzmaru:
					// The math is integer: with Star1 1000 and Star2 4000, Badtzmaru gets 2000 and
					// Keroppi gets 1000 + 1000 * 2 = 3000, because the division happens before the
					// doubling.
					score = stageSpec.Star1Score
						+ (stageSpec.Star2Score - stageSpec.Star1Score) / 3;
					break;
				case CharacterType.Keroppi:
					score = stageSpec.Star1Score
						+ (stageSpec.Star2Score - stageSpec.Star1Score) / 3 * 2;
					break;
				case CharacterType.Purin:
					score = stageSpec.Star2Score;
					break;
				case CharacterType.Melody:
					score = stageSpec.Star2Score
						+ (stageSpec.Star3Score - stageSpec.Star2Score) / 2;
					break;
				case CharacterType.Kitty:
					score = stageSpec.Star3Score; //same as StarScore3
					break;
				default:
					break;
				}

				ScoreInfo scoreInfo = new ScoreInfo();
				scoreInfo.UID = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage
						.GetString(string.Format("character.name.{0}", 6 - i + 1001));
				scoreInfo.Score = score;

				scoreInfoList.Add(scoreInfo);
			}
		}

		return scoreInfoList;
	}
}
