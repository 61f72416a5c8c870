using UnityEngine;
using PelbeLor.Library;

/// <summary>
/// The stage editor's start, on the StageEditor scene's StageEditorMain object (the editor is played
/// directly, without the login scene): the logic tables, which the scene's managers read as they wake,
/// the stage data bundle, which the test play's stage managers read, and the user's data the editor's
/// way.
/// </summary>
public class StageEditorMain : MonoBehaviour
{
    void Awake()
    {
        // Back from test play, the editor manager of the visit before still holds that visit's screen: the
        // scene's own manager takes its place (the stage data manager stays, with the stages as edited).
        if (TMonoSingleton<StageEditorManager>.Instance != null)
        {
            DestroyImmediate(TMonoSingleton<StageEditorManager>.Instance.gameObject);
        }

        TMonoSingleton<LogicDataManager>.Create().LoadLogicData();

        // The bundle stays loaded for the way back from test play.
        AssetBundleDownLoader downLoader = TMonoSingleton<AssetBundleDownLoader>.Create();
        if (!downLoader.m_bundleStorage.ContainsKey("stagedata"))
        {
            downLoader.m_bundleStorage.Add("stagedata", AssetBundle.LoadFromFile(Application.dataPath.Replace("Assets", string.Empty) + "BundleFiles/Android/stagedata"));
        }

        ClientDataManager.Instance.InitPropertiesForEditor();
    }
}
