/*
 * Boots the game scene from the editor. It creates the game's singleton managers and gives the
 * stage managers the normal and bonus specs held by EditorStageDataManager. It sets the stage type
 * and number from StageEditorManager before LoadStartStage, so the stage that starts is the one
 * being edited. It then sets up decorations, attaches the current character, and opens the game
 * UI, with the start-goal popup following one second later.
 */
using UnityEngine;
using PelbeLor.Library;
using ProtoBufClientData;
public class EditorGameMain : MonoBehaviour {

    bool m_isLoadFirst = true;
    
    void Start() {
        Application.targetFrameRate = 60;
        TMonoSingleton<ResourceManager>.Create();
        TMonoSingleton<LogicDataManager>.Create();
        TMonoSingleton<UpdateManager>.Create();
        TMonoSingleton<SystemManager>.Create();
        TMonoSingleton<SceneManager>.Create();
        
        TMonoSingleton<UserManager>.Create();
        TMonoSingleton<UIManager>.Create();
        TMonoSingleton<ScreenManager>.Create();
        TMonoSingleton<StageManager>.Create();
        TMonoSingleton<SpriteManager>.Create();
        TMonoSingleton<TileSpriteManager>.Create();
        TMonoSingleton<ScoreCalculator>.Create();
        
        TMonoSingleton<ScreenManager>.Instance.setCheckOrientation(true);

        TMonoSingleton<ResourceManager>.Create();
        TMonoSingleton<SystemManager>.Create();
        TMonoSingleton<UpdateManager>.Create();
        TMonoSingleton<SceneManager>.Create();
        TMonoSingleton<StageManager>.Create();
        TMonoSingleton<BonusStageManager>.Create();
        TMonoSingleton<UIManager>.Create();
        TMonoSingleton<GameManager>.Create();
        TMonoSingleton<SoundManager>.Create();

        TMonoSingleton<SceneManager>.Instance.SetCurrentScene(SceneType.kGame);
        TMonoSingleton<UIManager>.Instance.InitUI();
        TMonoSingleton<SoundManager>.Instance.PlayBGM(SoundType.BGMIngame1, false);
        // The normal and bonus spec lists both come from the editor's data manager rather than
        // being loaded here.
        TMonoSingleton<StageManager>.Instance.SetStageSpecs(TMonoSingleton<EditorStageDataManager>.Instance.StageSpecList);
        TMonoSingleton<BonusStageManager>.Instance.SetStageSpecs(TMonoSingleton<EditorStageDataManager>.Instance.BonusStageSpecList);
        TMonoSingleton<StageManager>.Instance.SetCurrentStageNum(
            TMonoSingleton<StageEditorManager>.Instance.CurrentStageType,
            TMonoSingleton<StageEditorManager>.Instance.CurrentStageSpec.Number);

        TMonoSingleton<TutorialMananger>.Instance.InitTutorialCamera();
        TMonoSingleton<GameManager>.Instance.LoadStartStage();

        DecorationManager decoManager = GameObject.Find("DecorationPrefab").GetComponent<DecorationManager>();
        decoManager.Initialize();
        decoManager.InitDecorationRoom(ClientDataManager.Instance.DecoInfoList);

        GameObject characterObject = TMonoSingleton<SpriteManager>.Instance.GetCharacterPrefab(ClientDataManager.Instance.CurrentCharacter.m_id);
        // The character is only parented and handed to GameManager when the prefab lookup returned
        // one.
        if(characterObject != null && decoManager != null) {
            characterObject.transform.SetParent(decoManager.CharacterTransform, false);
            TMonoSingleton<GameManager>.Instance.SetCharacter(characterObject);
        }

        TMonoSingleton<UIManager>.Instance.Open(UIType.kGame, 0);
        // SleepEndEvent runs the callback after 1.0 seconds, so the start-goal popup opens over
        // the already opened game UI.
        StartCoroutine(BPUtillity.SleepEndEvent(() => {
            TMonoSingleton<UIManager>.Instance.Open(UIType.kStartGoalPopUp, 0);
        }, 1.0f));
    }
}
