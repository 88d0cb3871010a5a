/*
 * Attaches tooltip text to a UI element and drives the shared Tooltip owned by GameController's
 * ui. Pointer enter fills, arms and positions the tooltip and marks this trigger active, while
 * pointer exit hides it. Disable or destroy hide it only when this trigger is the active one. The
 * text comes from a localization key, or is assigned to tooltipText directly and followed by
 * UpdateText.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    [SerializeField] private string tooltipKey;

    [FormerlySerializedAs("keyMode")] public bool initWithKey = true;

    public RectTransform tooltipPosition;
    public Transform tooltipPositionWorld;
    public ToolTipType tooltiptype;
    public string tooltipText;
    Vector3 pos;
    
    public void Awake ()
    {
        // Without initWithKey, or with an empty key, tooltipText keeps whatever was serialized or
        // set from outside.
        if (initWithKey && tooltipKey != string.Empty && tooltipKey != null)
        {
            SetNewKey(tooltipKey);
        }
    }

    public void RefreshKey()
    {
        if (tooltipKey != null && tooltipKey != string.Empty)
        {
            SetAndDisplayNewKey(tooltipKey);
        }
    }

    public void OnPointerEnter(PointerEventData data)
    {
        Tooltip tooltip = GameController.instance.ui.tooltip;
        tooltip.Show();
        tooltip.SetData(tooltipText);
        // Marking this trigger active lets its later UpdateText calls refresh the open panel. The
        // pointer x saved below is used only by the fallback placement.
        tooltip.activeTrigger = this;
        tooltip.MoveOutOfView();
        pos = data.position;
        DisplayTooltip();
    }

    public void SetNewKey(string _key)
    {
        tooltipKey = _key;
        tooltipText = LocalizationManager.instance.GetLocalizedValue(_key);
    }

    public void SetAndDisplayNewKey(string _key)
    {
        SetNewKey(_key);
        UpdateText();
    }

    public void UpdateText ()
    {
        if (GameController.instance != null && GameController.instance.ui != null)
        {
            Tooltip tooltip = GameController.instance.ui.tooltip;
            // Only the active trigger pushes its text, so other triggers changing their text don't
            // overwrite what is on screen.
            if (tooltip.activeTrigger == this)
            {
                tooltip.SetData(tooltipText);
            }
        }
    }

    public void OnPointerExit(PointerEventData data)
    {
        GameController.instance.ui.tooltip.Hide();
    }

    public void OnDisable()
    {
        if (GameController.instance.ui.tooltip.activeTrigger == this)
        {
            GameController.instance.ui.tooltip.Hide();
        }
    }

    public void OnDestroy()
    {
        if (GameController.instance != null)
        {
            if (GameController.instance.ui.tooltip.activeTrigger == this)
            {
                GameController.instance.ui.tooltip.Hide();
            }
        }
    }

    void DisplayTooltip ()
    {
        Tooltip tooltip = GameController.instance.ui.tooltip;

        if (tooltiptype == ToolTipType.goodinfo)
        {
            MissionManager.instance.OnMissionEvent(new MissionEventShowGoodTooltip(true));
        }
        if (tooltip.tooltiptype == ToolTipType.goodinfo)
        {
            MissionManager.instance.OnMissionEvent(new MissionEventShowGoodTooltip(true));
        }

        // Placement priority: an explicit RectTransform first, then a world transform projected
        // through the current camera, then this object's own position with the pointer's x,
        // anchored below its bottom edge.
        if (tooltipPosition != null)
        {
            tooltip.SetPosition(tooltipPosition.position, false);
        }

        else if (tooltipPositionWorld != null)
        {
            tooltip.SetPosition(CameraManager.CurrentCamera.WorldToScreenPoint(tooltipPositionWorld.position), false);
        }
        else
        {
            Vector2 currentPos = transform.position;
            currentPos.x = pos.x;
            tooltip.SetPosition(currentPos, true);
        }
    }
}
