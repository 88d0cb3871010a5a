/*
 * StyledButton.cs
 *
 * This script should be attached to any selectable gameObject you'd like to style
 * as a river town button. By chaining these together you can create a button group
 * that locks, keeping a button's staying visualized until another button's pressed.
 */

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static UIStyleConfig;

/// <summary>
/// Pointer handlers are entry points; StyledButtonGroup.ClickButton also calls OnPointerClick
/// directly with a synthetic left-button event.
/// </summary>
public class StyledButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    /// <summary>
    /// Only read when transitioning to Style.Normal, so a change takes effect on the next return to
    /// Normal.
    /// </summary>
    [SerializeField] AlertState alertState;

    public bool handleRightClick;
    public bool handleMiddleClick;
    public bool handleLeftClick = true;
    public bool resetStyleWhenDisabled = true;

    public enum AlertState
    {
        None,
        AlertNegative,
        AlertPositive
    }

    public enum Style
    {
        /// <summary>
        /// The first visualization state of the button.
        /// </summary>
        Normal,

        /// <summary>
        /// The second state when this button is interactable and can hear cursor events.
        /// </summary>
        Hover,

        /// <summary>
        /// The state while this button is being pressed.
        /// </summary>
        Click,

        /// <summary>
        /// The state when this button is unavailable to be used.
        /// </summary>
        Inactive,

        /// <summary>
        /// State when button was selected.
        /// </summary>
        Selected
    }

    public enum SoundBehavior
    {
        None,
        Default,
        Close,
        Tab
    }

    /// <summary>
    /// If true this button will lock when clicked and will need to be unlocked in order to function normally.
    /// This will also check the larger button group this button belongs to to only allow one button in the group
    /// to be locked at a time.
    /// </summary>
    public bool lockable;

    /// <summary>
    /// The isLocked property.
    /// </summary>
    public bool IsLocked
    {
        get { return isLocked; }
        set { isLocked = value; }
    }

    /// <summary>
    /// The gameObjects attached to this script will have shadows added
    /// to them from this list so please make sure to leave them empty if you do
    /// not wish it to to have any shadows.
    /// </summary>
    public Shadow[] shadows;

    /// <summary>
    /// The gameObjects attached to this script will have outlines added
    /// to them from this list so please make sure to leave them empty if you do
    /// not wish it to to have any outlines.
    /// </summary>
    public Outline[] outlines;

    /// <summary>
    /// The gameObjects attached to this script will have white outlines added
    /// to them from this list (when they reach the hover state) so please make
    /// sure to leave them empty if you do not wish it to to have any white outlines.
    /// </summary>
    public MaskableGraphic[] hoverObjects;

    /// <summary>
    /// The graphics in this list are recolored according to the button's
    /// normal, alert and inactive states.
    /// </summary>
    public MaskableGraphic[] affectedGraphics;

    // An event system that allows for custom events to be attached to any
    // press of this button.
    public UnityEvent leftClick;
    public UnityEvent middleClick;
    public UnityEvent rightClick;

    /// <summary>
    /// StyledButtonGroup has an exposed button list, and it checks indexes
    /// to find out which buttons are in a group.
    /// </summary>
    [HideInInspector] public int lockableID;

    /// <summary>
    /// StyledButtonGroup is responsible for letting this button know which lockableID it has.
    /// By finding that out, we can determine with Unlock if this button should lock.
    /// </summary>
    [HideInInspector] public StyledButtonGroup buttonGroup;

    public SoundBehavior soundBehavior;

    /// <summary>
    /// True while this button is locked; a locked button keeps its style on hover and press.
    /// </summary>
    private bool isLocked;

    private Vector2 defaultPosition;

    private bool inactive;
    private bool isInit;
    private bool somethingMissing;
    private Style currentStyle;

    /// <summary>
    /// Gets the current style.
    /// </summary>
    public Style CurrentStyle
    {
        get { return currentStyle; }
    }

    /// <summary>
    /// Init can also run earlier from StateTransition if another script styles this button before
    /// Awake, hence the isInit guard.
    /// </summary>
    private void Awake()
    {
        if (!isInit)
        {
            Init();
        }
    }

    private void Init()
    {
        // Captured before any style offset is applied, so the click and selected shifts are
        // measured from the resting position.
        defaultPosition = ((RectTransform)transform).anchoredPosition;

        // Go through the shadow, outline, and hover arrays and set the relevant effects.
        foreach (Shadow shadow in shadows)
        {
            if (shadow == null)
            {
                Debug.LogError("shadow missing button styles disabled", gameObject);
                // Once set, StateTransition does nothing for the rest of this object's life, since
                // the styling loops would hit the null entry.
                somethingMissing = true;
            }
            else
            {
                shadow.effectColor = UIStyleConfig.instance.shadowColor;
            }
        }

        foreach (Outline outline in outlines)
        {
            if (outline == null)
            {
                Debug.LogError("outline missing button styles disabled", gameObject);
                somethingMissing = true;
            }
            else
            {
                outline.effectDistance = UIStyleConfig.instance.outlineDistance;
                outline.effectColor = UIStyleConfig.instance.outlineColor;
            }
        }

        foreach (MaskableGraphic hover in hoverObjects)
        {
            if (hover == null)
            {
                Debug.LogError("hover missing button styles disabled", gameObject);
                somethingMissing = true;
            }
            else
            {
                // Hover graphics start hidden; only Hover, Click, Inactive and Selected turn them
                // on.
                hover.enabled = false;
            }
        }

        isInit = true;
        // isInit must be set first, or StateTransition would call Init again and recurse.
        StateTransition(Style.Normal);
    }

    // Executes logic when this button is pressed down: visualizing state-change.
    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left && !handleLeftClick)
        {
            return;
        }
        if (eventData.button == PointerEventData.InputButton.Middle && !handleMiddleClick)
        {
            return;
        }
        if (eventData.button == PointerEventData.InputButton.Right && !handleRightClick)
        {
            return;
        }

        // Button filters run before the inactive check, so an unhandled button on an inactive
        // button gives no sound either.
        if (inactive)
        {
            return;
        }
        if (isLocked)
        {
            return;
        }

        StateTransition(Style.Click);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left && !handleLeftClick)
        {
            return;
        }
        if (eventData.button == PointerEventData.InputButton.Middle && !handleMiddleClick)
        {
            return;
        }
        if (eventData.button == PointerEventData.InputButton.Right && !handleRightClick)
        {
            return;
        }

        // An inactive button still takes clicks to play the inactive sound, but fires no events.
        if (inactive)
        {
            SoundManager.instance.PlaySound("UI_click_inactive_button");
            return;
        }

        // buttonGroup is only assigned by StyledButtonGroup.Awake; a lockable button outside any
        // group throws here.
        if (lockable == true)
        {
            // Selected is applied while isLocked is still false; the group then unlocks every
            // other button, which resets them to Normal or Inactive.
            StateTransition(Style.Selected);
            isLocked = true;
            buttonGroup.LockButton(lockableID);
        }
        else if (currentStyle != Style.Inactive)
        {
            // A press on a non-lockable button ends in Hover, since the pointer is still over it.
            StateTransition(Style.Hover);
        }

        // The event matching the pressed button fires after the style change, so listeners see the
        // new lock state.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            leftClick.Invoke();
        }
        else if (eventData.button == PointerEventData.InputButton.Middle)
        {
            middleClick.Invoke();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            rightClick.Invoke();
        }

        switch(soundBehavior)
        {
            case SoundBehavior.None:
                break;
            case SoundBehavior.Default:
                SoundManager.instance.PlaySound("UI_click_button");
                break;
            case SoundBehavior.Close:
                SoundManager.instance.PlaySound("UI_close_element");
                break;
            case SoundBehavior.Tab:
                SoundManager.instance.PlaySound("UI_change_tab");
                break;
        }
    }

    // Executes logic when the mouse moves over this button: visualizing state-change.
    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (inactive)
        {
            return;
        }
        if (!isLocked)
        {
            StateTransition(Style.Hover);
        }
    }

    // Executes logic when the mouse moves away from this button: visualizing state-change.
    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (inactive)
        {
            return;
        }
        // A locked button keeps its Selected look when the pointer leaves.
        if (!isLocked)
        {
            StateTransition(Style.Normal);
        }
    }

    /// <summary>
    /// Without this reset a button hidden mid-press or mid-hover would reappear shifted or glowing.
    /// </summary>
    void OnDisable()
    {
        if (!isLocked && resetStyleWhenDisabled)
        {
            StateTransition(inactive ? Style.Inactive : Style.Normal);
        }
    }

    /// <summary>
    /// Visualizes the various button states by adding/removing shadows, adding/removing outlines,
    /// and adding/removing white outlines. Passing Style.Normal will return all four arrays
    /// to their unityEditor set-up, making a button 'normal'.
    /// </summary>
    public void StateTransition(Style style)
    {
        // With a null entry in any array this method never changes style, so the button stays in
        // its editor set-up.
        if (somethingMissing)
        {
            return;
        }

        if (!isInit)
        {
            Init();
        }

        // constantly update the button's default position so that we can visualize
        // it effectively shifting down when clicked.
        if (currentStyle == Style.Normal || currentStyle == Style.Hover)
        {
            defaultPosition = ((RectTransform)transform).anchoredPosition;
        }

        // makes actively sure that the hover gameObject is disabled before it's
        // potentially forced back on if this button is being visualized as
        // hovered or selected
        foreach (var hover in hoverObjects)
        {
            hover.enabled = false;
        }

        switch (style)
        {
            case Style.Normal:
                foreach (var shadow in shadows)
                {
                    shadow.enabled = true;

                    // forcibly sets it's shadow distance.
                    shadow.effectDistance = UIStyleConfig.instance.shadowDistancedefault;
                }

                foreach (var outline in outlines)
                {
                    outline.enabled = false;
                }

                ((RectTransform)transform).anchoredPosition = defaultPosition;

                switch (alertState)
                {
                    case AlertState.None:
                        foreach (var affectedGraphic in affectedGraphics)
                        {
                            affectedGraphic.color = UIStyleConfig.instance.defaultColor;
                        }
                        break;
                    case AlertState.AlertNegative:
                        foreach (var affectedGraphic in affectedGraphics)
                        {
                            affectedGraphic.color = UIStyleConfig.instance.negativeAlertColor;
                        }
                        break;
                    case AlertState.AlertPositive:
                        foreach (var affectedGraphic in affectedGraphics)
                        {
                            affectedGraphic.color = UIStyleConfig.instance.positiveAlertColor;
                        }
                        break;
                }
                
                break;
            // Hover leaves shadows and affected graphic colors as they were, so it inherits
            // Normal's alert color.
            case Style.Hover:
                foreach (var outline in outlines)
                {
                    outline.enabled = true;
                }

                foreach (var hover in hoverObjects)
                {
                    hover.enabled = true;
                    hover.color = UIStyleConfig.instance.glowHoverColor;
                }

                ((RectTransform)transform).anchoredPosition = defaultPosition;
                break;
            case Style.Click:
                foreach (var outline in outlines)
                {
                    outline.enabled = false;
                }

                foreach (var shadow in shadows)
                {
                    shadow.enabled = true;

                    // forcibly sets it's shadow distance.
                    shadow.effectDistance = UIStyleConfig.instance.shadowDistanceClick;
                }

                foreach (var hover in hoverObjects)
                {
                    hover.enabled = true;
                    hover.color = UIStyleConfig.instance.glowHoverColor;
                }

                ((RectTransform)transform).anchoredPosition = defaultPosition + UIStyleConfig.instance.buttonOffsetClick;

                break;
            // Inactive does not reset the anchored position, so a shifted button stays shifted.
            case Style.Inactive:
                foreach (var outline in outlines)
                {
                    outline.enabled = false;
                }

                foreach (var shadow in shadows)
                {
                    shadow.enabled = true;
                    shadow.effectDistance = UIStyleConfig.instance.shadowDistancedefault;
                }

                foreach (var hover in hoverObjects)
                {
                    hover.enabled = true;
                    hover.color = UIStyleConfig.instance.inactiveColor;
                }

                foreach (var affectedGraphic in affectedGraphics)
                {
                    affectedGraphic.color = UIStyleConfig.instance.inactiveColor;
                }

                break;
            case Style.Selected:
                foreach (var shadow in shadows)
                {
                    shadow.enabled = true;

                    // forcibly sets it's shadow distance.
                    shadow.effectDistance = UIStyleConfig.instance.shadowDistanceSelected;
                }

                foreach (var outline in outlines)
                {
                    outline.enabled = false;
                }

                foreach (var hover in hoverObjects)
                {
                    hover.enabled = true;
                    hover.color = UIStyleConfig.instance.glowLockedColor;
                }

                ((RectTransform)transform).anchoredPosition = defaultPosition + UIStyleConfig.instance.buttonOffsetSelected;

                break;
        }

        // Recorded after the visuals, so the position check above compares against the previous
        // style.
        currentStyle = style;
    }

    public void SetActive(bool active)
    {
        inactive = !active;
        if(inactive)
        {
            StateTransition(Style.Inactive);
        }
        else
        {
            StateTransition(Style.Normal);
        }
    }

    /// <summary>
    /// Skips the transition when the state is unchanged, so repeated calls do not reset a Selected
    /// or hovered look.
    /// </summary>
    public void SetActiveIgnoreIfSameState(bool active)
    {
        if(inactive != !active)
        {
            inactive = !active;
            if (inactive)
            {
                StateTransition(Style.Inactive);
            }
            else
            {
                StateTransition(Style.Normal);
            }
        }
    }

    /// <summary>
    /// Only toggles input handling; the current look stays until the next transition.
    /// </summary>
    public void SetActiveNoVisualChange(bool active)
    {
        inactive = !active;
    }

    /// <summary>
    /// Used primarily by StyledButtonGroups, unlocks this button and resets its visualization
    /// to the inactive state if it is inactive, otherwise to the normal state.
    /// </summary>
    public void Unlock()
    {
        isLocked = false;

        // An inactive button keeps its greyed look when unlocked instead of turning Normal.
        StateTransition(inactive ? Style.Inactive : Style.Normal);
    }
}
