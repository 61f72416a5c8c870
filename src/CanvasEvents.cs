/*
 * Routes the stage editor's button clicks and input-field edits to the StageEditorManager
 * singleton and its portal, conveyor-portal and capture managers, so each handler holds little
 * logic of its own. The play and score-editor handlers run the same sequence. Stage data must
 * first pass CheckStageDatas; then the current spec is initialized and editor panels and toggles
 * are disabled before the target scene loads asynchronously. The fill handler works out which
 * layer panel to fill from the selected tile kind and the layer toggles, and it can stop without
 * filling anything.
 */
using UnityEngine;
using PelbeLor.Library;
using ProtoBufClientData;

public class CanvasEvents : MonoBehaviour {

    public void OnClickInsert() {
        StageEditorManager.Instance.InsertStage();
    }

    public void OnClickRemove() {
        StageEditorManager.Instance.RemoveStage();
    }

    public void OnClicCopy() {
        StageEditorManager.Instance.CopyStage();
    }

    public void OnClickPaste() {
        StageEditorManager.Instance.PasteStage();
    }

    public void OnClickSaveButton() {
        StageEditorManager.Instance.SaveCurrentStage();
    }

    public void OnClickPlayButton() {
        // When CheckStageDatas returns false nothing else runs, and the editor stays in place.
        if(StageEditorManager.Instance.CheckStageDatas()) {
            StageEditorManager.Instance.CurrentStageSpec.Initialize();
            StageEditorManager.Instance.NextBlockPanel.DisableMagicPanel();
            StageEditorManager.Instance.StageMain.DisableToggles();
            Application.LoadLevelAsync("EditorGameScene");
        }
    }

    public void OnClickScoreEditor() {
        if(StageEditorManager.Instance.CheckStageDatas()) {
            StageEditorManager.Instance.CurrentStageSpec.Initialize();
            StageEditorManager.Instance.NextBlockPanel.DisableMagicPanel();
            StageEditorManager.Instance.StageMain.DisableToggles();
            Application.LoadLevelAsync("ScoreEditorScene");
        }
    }

    public void OnClickLoadScene() {
        Application.LoadLevelAsync("StageEditor");
    }

    public void OnEndEditCount(string num) {
        // byte.Parse throws on text outside 0 to 255 or on an empty field, for example "300" or
        // "", so the count is only set for valid input.
        StageEditorManager.Instance.SetCurrentTileCount(byte.Parse(num));
    }

    public void OnEndEditCharacter(string num) {
        // int.Parse throws on text that is not a whole number, leaving the current character
        // unchanged.
        StageEditorManager.Instance.SetCurrnetCharacter(int.Parse(num));
    }

    public void OnClickAddPortal() {
        // The portal mode flag is raised before the warning and before the coroutine that enables
        // portal placement on the main panel.
        StageEditorPortalManager.Instance.IsInPortal = true;
        StageEditorManager.Instance.SetPortalWarnning("IN", true);
        StartCoroutine(StageEditorManager.Instance.StageMain.ActivePortal(true));
    }

    public void OnClickDeletePortal() {
        // The delete is only forwarded once the portal list exists.
        if(StageEditorPortalManager.Instance.EditorPortalList != null) {
            StageEditorManager.Instance.OnClickDeletePortalItem();
        }
    }

    public void OnClickFillButton() {
        // The panel is chosen from the selected tile kind. Wrapper kinds go to the over panel and
        // the underlayer board to the under panel. The conveyor belt portal is never filled, and
        // any other kind fills the main panel.
        EditorPanelType panelType = EditorPanelType.kStageMainPanel;
        if(Tile.IsWrapperTileKind((TileKind)StageEditorManager.Instance.CurrrentTileInfo.kind)) {
            panelType = EditorPanelType.kOverMainPanel;
        }
        else if(StageEditorManager.Instance.CurrrentTileInfo.kind == (int)TileKind.UnderlayerBoard) {
            panelType = EditorPanelType.kUnderLayMainPanel;
        }
        else if(StageEditorManager.Instance.CurrrentTileInfo.kind == (int)TileKind.ConveyorBeltPortal) {
            return;
        }

        // With an empty kind the active layer toggles decide, and the under layer wins over the
        // wrapper layer. If the under-object toggle is on, nothing is filled: for example, kind
        // none with both IsUnderOn and IsUnderObjectOn set returns early.
        if(StageEditorManager.Instance.CurrrentTileInfo.kind == (int)TileKind.none) {
            if(StageEditorManager.Instance.StageMain.IsUnderOn) {
                panelType = EditorPanelType.kUnderLayMainPanel;
            }
            else if(StageEditorManager.Instance.StageMain.IsWrapperOn) {
                panelType = EditorPanelType.kOverMainPanel;
            }
            if(StageEditorManager.Instance.StageMain.IsUnderObjectOn) {
                return;
            }
        }
        StageEditorManager.Instance.StageMain.FillTileList(panelType);
    }

    public void OnClickAllCaptureScreen() {
        // The flag is set before ChangeStage reloads the current stage number, so code that runs
        // during that change already sees it.
        EditorCaptureScreenMananger.Instance.IsAllLevelCaptureScreen = true;
        StageEditorManager.Instance.ChangeStage(StageEditorManager.Instance.CurrentStageNum);
    }

    public void OnClickExtendStageNameButton(bool isClickEvent) {
        StageEditorManager.Instance.OnClickExtendStageNameButton(isClickEvent);
    }

    public void OnClickAddConveyorPortal() {
        // When StartBatching returns false, the whole action is cancelled before any tile or
        // warning changes.
        if(!StageEditorConveyorPortalManager.Instance.StartBatching()) {
            return;
        }

        // Makes the conveyor belt portal the current tile if it isn't already, so the under-layer
        // placement started below uses that kind.
        if(StageEditorManager.Instance.GetCurrentSelectedTile() != TileKind.ConveyorBeltPortal) {
            StageEditorManager.Instance.SetCurrentTileEvent(new TileInfo((int)TileKind.ConveyorBeltPortal, 0, 0, 0));
        }
        
        StageEditorManager.Instance.SetPortalWarnning("1", true);
        StartCoroutine(StageEditorManager.Instance.StageMain.ActiveUnderLay(true));
    }

    public void OnClickDeleteConveyorPortal() {
        // As with portals, the delete is only forwarded once the conveyor portal list exists.
        if(StageEditorConveyorPortalManager.Instance.EditorConveyorPortalList != null) {
            StageEditorManager.Instance.OnClickDeleteConveyorPortalItem();
        }
    }
}
