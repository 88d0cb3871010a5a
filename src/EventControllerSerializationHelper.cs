using System.Collections.Generic;

/// <summary>
/// Saved form of the event controller: the running events and, per town id, the months until a
/// fire can break out there.
/// </summary>
public class EventControllerSerializationHelper : SerializableNoMonoBehaviour
{
    public List<EventBase> runningEvents = new List<EventBase>();

    public Dictionary<string, int> monthsUntilFire = new Dictionary<string, int>();
}
