/*
 * Serializable data for one message: localization keys, a location or focus callback, up to three
 * option actions, and its read and expiry state.
 */
using System.Collections.Generic;

public class MessageData : SerializableNoMonoBehaviour
{
    public string titleKey;
    public string locationName;
    public string descriptionKey;
    public Dictionary<string, string> replacedValues;
    public MessageLocation location;
    public bool useFocusCallback;
    public MessageCallback focusCallback;
    public MessageDataType messageType;
    /// <summary>
    /// Rounds left before the message expires. Each expiry pass lowers it by one, and at 0 the
    /// message is removed.
    /// </summary>
    public int numRoundsUntilDeleted = 3;
    public MessageCallback option1;
    public MessageCallback option2;
    public MessageCallback option3;
    public string option1Key;
    public string option2Key;
    public bool read = false;
    public bool pausedGame = false;
    public bool blockOpition2 = false;
}

public class DecisionMessageData : MessageData { }
