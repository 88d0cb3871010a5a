/*
 * Serializable container that holds every active message as one flat list for save and load.
 */
using System.Collections.Generic;

public class MessageSerializationHelper : SerializableNoMonoBehaviour
{
    public List<MessageData> activeMessages = new List<MessageData>();

}
