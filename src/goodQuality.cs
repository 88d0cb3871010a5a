/// <summary>
/// Ascending from 0 to 3: the values index the quality arrays and are compared with the market
/// level. The names are part of the localization keys (id_ui_name).
/// </summary>
public enum goodQuality
{
    basic = 0,
    plain = 1,
    noble = 2,
    luxury = 3
}
