/// <summary>
/// Which editor panel a TileButton belongs to: the three layers of the stage board, the goals,
/// the next blocks or the magic hat slots. It decides what a click on the button does.
/// </summary>
public enum EditorPanelType
{
    kStageMainPanel = 0,
    kOverMainPanel = 1,
    kUnderLayMainPanel = 2,
    kClearConditionPanel = 3,
    kNextBlockPanel = 4,
    kMagicBoxPanel = 5,
}
