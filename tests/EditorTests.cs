using System.IO;
using System.Linq;
using BPProtocol;
using PelbeLor.Library;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The stage editor, started as the player starts it (--scene StageEditor: its scene boots itself),
/// on a copy of the project's data, since saving writes the stage data files.
/// </summary>
public class EditorTests
{
    [Fact]
    public void EditorListsEditsSavesReloadsAndTestPlaysAStage()
    {
        string root = BootEditor();
        Assert.Equal(15, Host.Find("Canvas/StageScrollView/Viewport/Content").transform.childCount);

        field("Canvas/MovePanel/MainPanel/InputField").text = "1";
        GameRun.Send("Canvas/TypePanel/MainPanel/Ice", "set_isOn", true);
        GameRun.Send("Canvas/StagePanel/MainGrid/TileButton0_0", "OnClick");
        field("Canvas/ClearConditionPanel/TextPanel/InputField0").text = "27";
        // A red tile beside stage 1's red one, and a second goal of blue tiles (the goal slots share a name).
        GameRun.Send("Canvas/TypePanel/MainPanel/normal", "set_isOn", true);
        GameRun.Send("Canvas/ColorPanel/MainPanel/Toggle" + (int)TileColorInfo.Red, "set_isOn", true);
        GameRun.Send("Canvas/StagePanel/MainGrid/TileButton0_2", "OnClick");
        GameRun.Send("Canvas/ColorPanel/MainPanel/Toggle" + (int)TileColorInfo.Blue, "set_isOn", true);
        GameRun.Send("Canvas/ClearConditionPanel/MainPanel/TileButton(Clone)#2", "OnClick");
        field("Canvas/ClearConditionPanel/TextPanel/InputField1").text = "5";
        GameRun.Send("Canvas", "OnClickSaveButton");
        Assert.Equal("Save Success", popUpText());

        // A fresh start reads the saved file.
        Program.BootScene(root, GameRun.NewDevice(), "StageEditor");
        GameRun.RunUntil(() => TMonoSingleton<StageEditorManager>.Instance.CurrentStageSpec != null, 5f);
        Assert.Equal("1", field("Canvas/MovePanel/MainPanel/InputField").text);
        Assert.Equal("27", field("Canvas/ClearConditionPanel/TextPanel/InputField0").text);
        Assert.Equal((int)TileKind.Ice, TMonoSingleton<StageEditorManager>.Instance.StageMain.MainTileButtonList[0].m_tileInfo.kind);
        Assert.Equal((int)TileColorInfo.Red, Host.Find("Canvas/StagePanel/MainGrid/TileButton0_2").GetComponent<TileButton>().m_tileInfo.color);
        Assert.Equal((int)TileColorInfo.Blue, Host.Find("Canvas/ClearConditionPanel/MainPanel/TileButton(Clone)#2").GetComponent<TileButton>().m_tileInfo.color);
        Assert.Equal("5", field("Canvas/ClearConditionPanel/TextPanel/InputField1").text);

        GameRun.Send("Canvas", "OnClickPlayButton");
        Assert.True(GameRun.RunUntil(() => TMonoSingleton<GameManager>.Instance != null && TMonoSingleton<GameManager>.Instance.m_tileBoard != null, 5f));
        GameManager game = TMonoSingleton<GameManager>.Instance;
        Assert.Equal(1, game.CurrentStage.MoveLimit);
        Assert.Equal(TileKind.Ice, game.m_tileBoard.GetTileAt(0, 0).m_kind);

        // The one move (in stage 1's tutorial, as on a new device), on the red pair, counts for the goal; out of
        // moves, the fail result leads back to the editor.
        GameRun.StartStage(GameState.Tutorial);
        GameObject result = Host.Find("UI Root/CanvasPopUp/UIResultPopUp");
        Assert.False(result.activeSelf);
        Transform pair = game.m_tileBoard.GetTileAt(0, 1).m_linkedGameObject.transform;
        Assert.InRange(Camera.main.WorldToScreenPoint(pair.position).x, 0f, Screen.width);
        Host.RunSeconds(4f);
        GameRun.Tap(pair);
        Assert.True(GameRun.RunUntil(() => game.GameState == GameState.GameOver, 30f));
        Assert.True(game.m_clearConditionChecker.m_clearCondition.m_clearConditionDictionary[ProtoBufClientData.ClearCondition.GetKey((int)TileKind.normal, (int)TileColorInfo.Red)] <= 25);
        GameRun.Send("UI Root/CanvasPopUp/UIAddMovePopUp", "Close");
        Assert.True(GameRun.RunPaced(() => result.activeInHierarchy));
        Assert.True(result.transform.Find("Fail").gameObject.activeSelf);
        StageEditorManager editor = TMonoSingleton<StageEditorManager>.Instance;
        GameRun.Send("UI Root/CanvasPopUp/UIResultPopUp", "OnClickOk");
        Assert.True(GameRun.RunUntil(() => TMonoSingleton<StageEditorManager>.Instance != editor && TMonoSingleton<StageEditorManager>.Instance.CurrentStageSpec != null, 5f));
        Assert.Equal("1", field("Canvas/MovePanel/MainPanel/InputField").text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void InsertRemoveCopyAndPasteKeepStagesNumberedByPosition()
    {
        BootEditor();
        EditorStageDataManager data = TMonoSingleton<EditorStageDataManager>.Instance;
        StageSpec third = data.GetStageSpec(3, PlayType.StageTypeNormal);

        TMonoSingleton<StageEditorManager>.Instance.ChangeStage(2);
        GameRun.Send("Canvas", "OnClickInsert");
        Assert.Equal(16, data.TotalStages);
        Assert.Equal(3, TMonoSingleton<StageEditorManager>.Instance.CurrentStageNum);
        Assert.Equal(4, third.Number);
        Assert.Equal(20, data.GetStageSpec(3, PlayType.StageTypeNormal).MoveLimit);

        GameRun.Send("Canvas", "OnClickRemove");
        Assert.Equal(15, data.TotalStages);
        Assert.Same(third, data.GetStageSpec(3, PlayType.StageTypeNormal));
        Assert.Equal(15, Host.Find("Canvas/StageScrollView/Viewport/Content").transform.childCount);

        TMonoSingleton<StageEditorManager>.Instance.ChangeStage(1);
        GameRun.Send("Canvas", "OnClicCopy");
        TMonoSingleton<StageEditorManager>.Instance.ChangeStage(4);
        GameRun.Send("Canvas", "OnClickPaste");
        StageSpec first = data.GetStageSpec(1, PlayType.StageTypeNormal);
        StageSpec pasted = data.GetStageSpec(4, PlayType.StageTypeNormal);
        Assert.Equal(4, pasted.Number);
        Assert.Equal(first.TileKindPreset, pasted.TileKindPreset);
        Assert.NotSame(first.TileKindPreset, pasted.TileKindPreset);
        Assert.Equal(first.MoveLimit, pasted.MoveLimit);
    }

    [Fact]
    public void PortalPairsAreSavedWholeAndAnOpenPairIsRefused()
    {
        BootEditor();
        GameRun.Send("Canvas", "OnClickAddPortal");
        GameRun.Send("Canvas/StagePanel/PortalGrid/PortalItem0_0", "OnClickItem");
        GameRun.Send("Canvas", "OnClickSaveButton");
        Assert.Equal("Check Main", popUpText());

        GameRun.Send("Canvas/StagePanel/PortalGrid/PortalItem0_0", "OnClickItem");
        GameRun.Send("Canvas/StagePanel/PortalGrid/PortalItem2_1", "OnClickItem");
        GameRun.Send("Canvas", "OnClickSaveButton");
        Assert.Equal("Save Success", popUpText());

        // The saved file holds the pair: In at (0, 0), Out at (2, 1), one id.
        TMonoSingleton<EditorStageDataManager>.Instance.LoadData();
        ProtoBufClientData.Portal[] portals = TMonoSingleton<EditorStageDataManager>.Instance.GetStageSpec(1, PlayType.StageTypeNormal).PortalList.ToArray();
        Assert.Equal(2, portals.Length);
        Assert.Equal(portals[0].ID, portals[1].ID);
        Assert.Equal(new[] { "In 0 0", "Out 2 1" }, System.Array.ConvertAll(portals, x => x.PortalType + " " + x.Row + " " + x.Column));
    }

    /// <summary>
    /// A column's allowed blocks are stored counted over the non-empty next blocks; reopening the column
    /// turns on the same blocks, past an empty slot between them.
    /// </summary>
    [Fact]
    public void AColumnReopensWithTheBlocksItAllowedPastAnEmptyNextBlock()
    {
        // Stage 1's next blocks are red, blue and green; yellow and purple go in after an empty slot.
        BootEditor();
        GameRun.Send("Canvas/TypePanel/MainPanel/normal", "set_isOn", true);
        GameRun.Send("Canvas/ColorPanel/MainPanel/Toggle" + (int)TileColorInfo.Yellow, "set_isOn", true);
        GameRun.Send("Canvas/NextBlockPanel/MainPanel/TileButton(Clone)#5", "OnClick");
        GameRun.Send("Canvas/ColorPanel/MainPanel/Toggle" + (int)TileColorInfo.Purple, "set_isOn", true);
        GameRun.Send("Canvas/NextBlockPanel/MainPanel/TileButton(Clone)#6", "OnClick");
        // Column 0 allows all but green and yellow.
        GameRun.Send("Canvas/StagePanel/ColumnToggles/Toggle0", "set_isOn", true);
        GameRun.Send("PopUpCanvas/LineBlockPopUp/MainPanel/TileButton2", "set_isOn", false);
        GameRun.Send("PopUpCanvas/LineBlockPopUp/MainPanel/TileButton4", "set_isOn", false);
        GameRun.Send("Canvas/StagePanel/ColumnToggles/Toggle0", "set_isOn", false);

        GameRun.Send("Canvas/StagePanel/ColumnToggles/Toggle0", "set_isOn", true);
        Assert.Equal(new[] { true, true, false, false, false, true, false, false, false },
            Enumerable.Range(0, 9).Select(i => Host.Find("PopUpCanvas/LineBlockPopUp/MainPanel/TileButton" + i).GetComponent<UnityEngine.UI.Toggle>().isOn).ToArray());
    }

    /// <summary>
    /// W and S move the kind toggle a row of nine kinds; with Shift they move the colour toggle,
    /// without an exception.
    /// </summary>
    [Fact]
    public void KeysWAndSMoveTheKindToggleOneRowAndWithShiftTheColour()
    {
        BootEditor();
        StageEditorManager editor = TMonoSingleton<StageEditorManager>.Instance;
        GameRun.Send("Canvas/TypePanel/MainPanel/normal", "set_isOn", true);
        GameRun.Send("Canvas/ColorPanel/MainPanel/Toggle" + (int)TileColorInfo.Red, "set_isOn", true);

        Host.Key(KeyCode.S, false);
        Host.RunFrames(2);
        Assert.Equal((int)TileKind.normal + 9, editor.CurrrentTileInfo.kind);
        Host.Key(KeyCode.W, false);
        Host.RunFrames(2);
        Assert.Equal((int)TileKind.normal, editor.CurrrentTileInfo.kind);
        Host.Key(KeyCode.S, true);
        Host.RunFrames(2);
        Host.Key(KeyCode.W, true);
        Host.RunFrames(2);

        Assert.Equal((int)TileColorInfo.Red, editor.CurrrentTileInfo.color);
        Assert.Empty(Host.Errors);
    }

    /// <summary>Starts the editor on a copy of the project's data and runs until it shows its first stage.</summary>
    private static string BootEditor()
    {
        string root = Path.Combine(Path.GetTempPath(), "editor-test-" + Path.GetRandomFileName());
        foreach (string folder in new[] { "Resources", "StreamingAssets", "BundleFiles" })
        {
            copy(Path.Combine(GameRun.Root, "src", folder), Path.Combine(root, "src", folder));
        }
        Program.BootScene(root, GameRun.NewDevice(), "StageEditor");
        GameRun.RunUntil(() => TMonoSingleton<StageEditorManager>.Instance.CurrentStageSpec != null, 5f);
        return root;
    }

    private static TMP_InputField field(string path)
    {
        return Host.Find(path).GetComponent<TMP_InputField>();
    }

    /// <summary>The editor's message once the save (and its capture) is through.</summary>
    private static string popUpText()
    {
        GameObject popUp = Host.Find("PopUpCanvas/EditorPopUp");
        GameRun.RunUntil(() => popUp.activeSelf, 2f);
        string text = popUp.transform.Find("MessageBack/Text").GetComponent<TextMeshProUGUI>().text;
        popUp.SetActive(false);
        return text;
    }

    private static void copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
        {
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }
        foreach (string folder in Directory.GetDirectories(from))
        {
            copy(folder, Path.Combine(to, Path.GetFileName(folder)));
        }
    }
}
