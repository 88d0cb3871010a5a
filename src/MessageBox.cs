/*
 * A side-panel entry that groups every message of one category. It keeps the list of MessageData,
 * shows the unread count and slides into its row in the column. The owning MessageSystem creates
 * it, calls SetData and then AddData. Round-based expiry runs in two passes, MarkMessagesToDelete
 * and then DeleteMessagesMarkedForDelete. Removing the last message makes the box ask the system
 * to discard it, and a left click opens or closes the shared detail panel for this entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessageBox : MonoBehaviour
{
    /// <summary>
    /// Height of one row in pixels: row n sits at y = -n * totalElementHeight, so row 2 with a
    /// height of 60 is at y = -120.
    /// </summary>
    public int totalElementHeight;
    /// <summary>
    /// A new box starts this far to the right of its row and slides left to x = 0.
    /// </summary>
    public int totalElementWidth;
    public Image icon;
    public Image hoverIcon;
    public GameObject countBackground;
    public Text countText;
    public CanvasGroup backGround;
    [HideInInspector]
    public MessageSystem currentSystem;
    public List<MessageData> currentData;
    [HideInInspector]
    public MessageDataType type;
    public TooltipTrigger tooltipTrigger;

    //lerping
    private float lerpTime = 0;
    private RectTransform rectTransform;
    private Vector3 startPos;
    private Vector3 targetPos;
    private bool alreadyLerping = false;

    //fading
    public float fadeOutTime;
    private float currentFadeOutTime = 0;

    //decision
    private bool decision = false;
    public bool Decision
    {
        get
        {
            return decision;
        }
    }

    //bools
    private bool isMoving = false;
    /// <summary>
    /// Set when a move is requested while the object is inactive, so that OnEnable can start the
    /// deferred slide.
    /// </summary>
    private bool positionMovePending = false;

    public void MarkMessagesToDelete()
    {
        foreach (MessageData data in currentData)
        {
            // Only positive counters count down, so a value of -1, which MessageSystem gives to
            // decision messages, never reaches 0 and never expires.
            if (data.numRoundsUntilDeleted > 0)
            {
                data.numRoundsUntilDeleted--;
            }
        }

    }

    public void DeleteMessagesMarkedForDelete()
    {
        // Loops over a copy because RemoveData changes currentData, and it discards this box once
        // the last entry is gone.
        List<MessageData> dataToDelete = new List<MessageData>(currentData);
        foreach (MessageData data in dataToDelete)
        {
            if (data.numRoundsUntilDeleted == 0)
            {
                RemoveData(data);
            }
        }
    }

    public void SetData(MessageDataType _type, int id, MessageSystem system, bool _decision = false)
    {
        type = _type;
        tooltipTrigger.SetNewKey(type.GetLocakey());
        currentSystem = system;
        // rectTransform is fetched here, and StartMoveToPosition reads it, so SetData must run
        // before any move.
        rectTransform = GetComponent<RectTransform>();
        rectTransform.anchoredPosition = new Vector3(totalElementWidth, id * -totalElementHeight);
        StartMoveToPosition(id);
        // A fresh list, so calling SetData again on an existing box leaves it empty.
        currentData = new List<MessageData>();
        decision = _decision;
        // The category's enum value indexes both icon arrays, so each array needs one sprite per
        // category, in enum order.
        icon.sprite = system.categoryIcons[(int)type];
        hoverIcon.sprite = system.categoryHoverIcons[(int)type];
    }

    public void AddData(MessageData data)
    {
        currentData.Add(data);
        RefreshCounter();
    }

    public void RemoveData(MessageData data)
    {
        currentData.Remove(data);
        // Once the box is empty the system destroys it and moves the lower boxes up, so the
        // counter is not refreshed.
        if (currentData.Count == 0)
        {
            currentSystem.DiscardMessage(this);
        }
        else
        {
            RefreshCounter();
        }
    }

    public void RefreshCounter()
    {
        int numUnreadmessages = 0;
        foreach (MessageData data in currentData)
        {
            if (!data.read)
            {
                numUnreadmessages++;
            }
        }

        // The badge is hidden entirely when nothing is unread, rather than showing 0.
        if (numUnreadmessages == 0)
        {
            countBackground.SetActive(false);
        }
        else
        {
            countBackground.SetActive(true);
            countText.text = numUnreadmessages.ToString();
        }
    }
    private void OnEnable()
    {
        // A coroutine stops when its object is disabled, so an interrupted slide is restarted here
        // from startPos with lerpTime reset to 0.
        if (isMoving)
        {
            StartCoroutine("MoveToPosition");
        }
        else if (positionMovePending)
        {
            positionMovePending = false;
            StartCoroutine("MoveToPosition");
        }
    }

    public void Hover()
    {
    }

    public void LeftClick()
    {
        SoundManager.instance.PlaySound("UI_click_button");
        // Clicking the entry that is already shown hides the detail panel, and clicking any other
        // entry moves the panel to that entry.
        if (currentSystem.detailBox.currentBox == this)
        {
            currentSystem.detailBox.HideDetailMessageBox();
        }
        else
        {
            currentSystem.ShowDetailedMessage(this);
        }
    }

    public void StartMoveToPosition(int id)
    {
        // The slide starts from wherever the box is now, so a move issued during a slide carries
        // on from the current point to the new row.
        startPos = rectTransform.anchoredPosition;
        targetPos = new Vector3(0, id * -totalElementHeight);
        // Coroutines run only on an active, enabled component, so otherwise the move waits for
        // OnEnable.
        if (isActiveAndEnabled)
        {
            StopCoroutine("MoveToPosition");
            StartCoroutine("MoveToPosition");
        }
        else
        {
            positionMovePending = true;
        }
    }

    /// <summary>
    /// Slides over currentSystem.lerpTime seconds of unscaled time, so it keeps running while the
    /// game is paused. With lerpTime 0.5, a 0.1 s frame moves the box 20% of the way, and
    /// Vector3.Lerp clamps t so the last step lands on targetPos.
    /// </summary>
    public IEnumerator MoveToPosition()
    {
        isMoving = true;
        lerpTime = 0;
        while (lerpTime < currentSystem.lerpTime)
        {
            lerpTime += Time.unscaledDeltaTime;
            rectTransform.anchoredPosition = Vector3.Lerp(startPos, targetPos, lerpTime / currentSystem.lerpTime);
            yield return new WaitForEndOfFrame();
        }
        isMoving = false;
    }
}
