/// <summary>
/// The values are fixed: they index the 4x4 category/quality grids and the need loops run over 0
/// to 3. The names are part of the localization keys (id_ui_category_name).
/// </summary>
public enum goodCategory
{
    nutrition = 0,
    clothing = 1,
    utility = 2,
    none = 3
}
