/// <summary>
/// A row of the filter window.
/// </summary>
public interface IFilterListItemType
{
    /// <summary>
    /// Sets the row's toggle from the map filter without firing its callback.
    /// </summary>
    void UpdateToggle();
}
