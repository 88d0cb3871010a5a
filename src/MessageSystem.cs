/*
 * Singleton that owns the message column: one MessageBox per message category, stacked in
 * boxesToMove order, plus the shared detail panel. Each incoming message goes to the box for its
 * category, and that box is created in the next free row if it is missing. Decision messages turn
 * the box into a decision box and open the detail panel at once. Discarding a box slides every box
 * below it up one row. Expiry runs each round through CheckForMessagesToDelete, is held back while
 * the panel is open, and completes in OnDetailBoxClosed. Serialize flattens every message on save
 * and rebuilds the boxes on load.
 */
using System.Collections.Generic;
using UnityEngine;

public class MessageSystem : MonoBehaviour
{
    /// <summary>
    /// Slide duration in seconds that every MessageBox reads for its move animation.
    /// </summary>
    public float lerpTime;

    public GameObject messageBoxPrefab;
    public MessageDetailBox detailBox;

    public Dictionary<MessageDataType, MessageBox> activeMessageBoxes = new Dictionary<MessageDataType, MessageBox>();
    /// <summary>
    /// Boxes in row order: the index of a box in this list is its row.
    /// </summary>
    public List<MessageBox> boxesToMove = new List<MessageBox>();

    /// <summary>
    /// Indexed by the MessageDataType value, with one sprite per category.
    /// </summary>
    public Sprite[] categoryIcons;
    public Sprite[] categoryHoverIcons;

    public static MessageSystem instance;

    private bool messageDeletionPending = false;

    private MessageSerializationHelper serializationHelper = new MessageSerializationHelper();

    private void Awake()
    {
        // A second instance destroys its own GameObject, so only the first one stays registered.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    public void AddMessage(MessageData data)
    {
        AddMessage(data, false);
    }
    public void AddDecisionMessage(DecisionMessageData data)
    {
        AddMessage(data, true);
        // -1 never counts down to 0, so decisions do not expire. This also resets the counter for
        // decisions rebuilt on load.
        data.numRoundsUntilDeleted = -1;        // no deletion for decisions
        // The box for this type exists by now, because AddMessage creates it when it is missing.
        ShowDetailedMessage(activeMessageBoxes[data.messageType]);
    }

    public void ShowDetailedMessage(MessageBox box)
    {
        MissionManager.instance.missionButton.CloseMissionWindow();
        detailBox.gameObject.SetActive(true);
        detailBox.SetData(box);
    }

    public void DiscardMessage(MessageBox box)
    {
        bool push = false;
        // Loops over the box count, which matches boxesToMove as long as both are kept in step.
        // Every box after the discarded one moves up to row i - 1, so discarding row 1 of 4 moves
        // rows 2 and 3 to rows 1 and 2.
        for (int i = 0; i < activeMessageBoxes.Count; i++)
        {
            if (!push)
            {
                if (boxesToMove[i] == box)
                {
                    push = true;
                }
            }
            else
            {
                boxesToMove[i].StartMoveToPosition(i - 1);
            }
        }
        // Removed only after the loop, so the indices above still match the old rows.
        boxesToMove.Remove(box);
        activeMessageBoxes.Remove(box.type);
        Destroy(box.gameObject);
    }

    public void DiscardAllMessages()
    {
        // DiscardMessage shrinks the list on each pass, so index 0 is always the next box.
        while (boxesToMove.Count > 0)
        {
            DiscardMessage(boxesToMove[0]);
        }
    }

    public void CheckForMessagesToDelete()
    {
        foreach (KeyValuePair<MessageDataType, MessageBox> box in activeMessageBoxes)
        {
            box.Value.MarkMessagesToDelete();
        }

        // While the panel shows a box, removal would change the list that the panel indexes, so
        // removal waits for OnDetailBoxClosed. The countdown itself still runs now.
        if (detailBox.currentBox != null)
        {
            messageDeletionPending = true;
        }
        else
        {
            DeleteMarkedMessages();
        }
    }

    public void OnDetailBoxClosed()
    {
        if (messageDeletionPending)
        {
            DeleteMarkedMessages();
        }
    }

    private void DeleteMarkedMessages()
    {
        messageDeletionPending = false;
        // Loops over a copy because a box that becomes empty calls DiscardMessage, which removes
        // it from activeMessageBoxes.
        Dictionary<MessageDataType, MessageBox> activeMessageBoxesCopy = new Dictionary<MessageDataType, MessageBox>(activeMessageBoxes);
        foreach (KeyValuePair<MessageDataType, MessageBox> box in activeMessageBoxesCopy)
        {
            box.Value.DeleteMessagesMarkedForDelete();
        }
    }

    //serialization
    public void Serialize(Serializer serializer)
    {
        // Loading first clears every existing box, so the saved messages are not added on top of
        // them.
        if (!serializer.IsWriting())
        {
            DiscardAllMessages();
        }
        else
        {
            // save
            serializationHelper.activeMessages.Clear();
            // Messages are saved in dictionary enumeration order and re-added in that order on
            // load.
            foreach (KeyValuePair<MessageDataType, MessageBox> messageBox in activeMessageBoxes)
            {
                foreach (MessageData messageData in messageBox.Value.currentData)
                {
                    serializationHelper.activeMessages.Add(messageData);
                }
            }
        }

        // SerializeNonMonoObject takes a ref to the base type, so the helper passes through a
        // base-typed local and is cast back. On load it may be replaced by a new object.
        SerializableNoMonoBehaviour tempMonoBehaviourWrapper = serializationHelper;
        serializer.SerializeNonMonoObject(ref tempMonoBehaviourWrapper);
        serializationHelper = (MessageSerializationHelper)tempMonoBehaviourWrapper;

        if (!serializer.IsWriting())
        {
            List<MessageData> copyList = new List<MessageData>();
            foreach (MessageData data in serializationHelper.activeMessages)
            {
                copyList.Add(data);
            }

            // load
            foreach (MessageData data in copyList)
            {
                // The runtime type decides the path: decision messages, including subclasses, go
                // through AddDecisionMessage, which also reopens the detail panel.
                if (typeof(DecisionMessageData).IsAssignableFrom(data.GetType()))
                {
                    AddDecisionMessage((DecisionMessageData)data);
                }
                else
                {
                    AddMessage(data);
                }
            }
        }
    }

    private void AddMessage(MessageData data, bool isDecisionMessage)
    {
        // A new box takes the next row, so the third category added gets row 2.
        if (!activeMessageBoxes.ContainsKey(data.messageType))
        {
            MessageBox messageBox = Instantiate(messageBoxPrefab, transform).GetComponent<MessageBox>();
            messageBox.SetData(data.messageType, activeMessageBoxes.Count, this, isDecisionMessage);
            boxesToMove.Add(messageBox);
            activeMessageBoxes.Add(data.messageType, messageBox);
        }
        if (isDecisionMessage)
        {
            // A normal box that receives a decision is reset as a decision box in its current row,
            // and SetData gives it a new empty list.
            if (!activeMessageBoxes[data.messageType].Decision)
            {
                activeMessageBoxes[data.messageType].SetData(data.messageType, boxesToMove.IndexOf(activeMessageBoxes[data.messageType]), this, isDecisionMessage);
            }
            activeMessageBoxes[data.messageType].AddData(data);
        }
        else
        {
            // A non-decision message is not added when the box for its category is a decision box.
            if (!activeMessageBoxes[data.messageType].Decision)
            {
                activeMessageBoxes[data.messageType].AddData(data);
            }
        }
    }
}
