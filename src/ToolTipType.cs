/// <summary>
/// Kind of a tooltip. goodinfo tooltips raise MissionEventShowGoodTooltip when shown.
/// </summary>
public enum ToolTipType
{
    basic = 0,
    goodinfo = 1
}
