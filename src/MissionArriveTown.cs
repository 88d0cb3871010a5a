/*
 * Mission that stores a target town and localization keys for its caption and description, and
 * resolves both keys through LocalizationManager when asked. Event handling is left entirely to
 * the base Mission.
 */
using UnityEngine;

public class MissionArriveTown : Mission
{
    private string _descriptionKey;
    private string _captionKey;
    private Convoy _convoy;
    private Town _targetTown;
    public MissionArriveTown()
        : base()
    {
    }

    /// <summary>
    /// Keeps keys rather than translated text, so the caption and description are looked up in the
    /// active language each time they are shown.
    /// </summary>
    public MissionArriveTown(Town targetTown, string caption, string description)
    {
        _captionKey = caption;
        _descriptionKey = description;
        _targetTown = targetTown;
    }

    public override string GetCaption()
    {
        return LocalizationManager.instance.GetLocalizedValue(_captionKey);
    }

    public override string GetDescription()
    {
        return LocalizationManager.instance.GetLocalizedValue(_descriptionKey);
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);
    }
}
