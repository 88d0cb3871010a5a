/*
 * Holds the shared UI colors and offsets that are set in the inspector. Other UI code reads them
 * through the static instance, for example tab tints, text colors and faction colors.
 */
using UnityEngine;

public class UIStyleConfig : MonoBehaviour {
    /// <summary>
    /// Set by the first UIStyleConfig that runs Awake. Any code that reads it before that point
    /// gets null.
    /// </summary>
    public static UIStyleConfig instance;

    [Header("ButtonStyle")]
    public Color shadowColor;
    public Vector2 shadowDistancedefault;
    public Vector2 shadowDistanceClick;
    public Vector2 shadowDistanceSelected;

    public Vector2 buttonOffsetClick;
    public Vector2 buttonOffsetInactive;
    public Vector2 buttonOffsetSelected;

    public Color defaultColor;
    public Color inactiveColor;

    public Color positiveAlertColor;
    public Color negativeAlertColor;
    public Color stagnantColor;

    public Color defaultTextColor;
    public Color disabledTextColor;

    public Color glowHoverColor;
    public Color glowLockedColor;

    public Vector2 outlineDistance;
    public Color outlineColor;

    [Header("ElectionWindow")]
    public Color positiveReputationChangeColor;
    public Color negativeReputationChangeColor;

    [Header("FactionColors")]
    public Color[] factionColors;

    /// <summary>
    /// The first instance keeps the slot. Any later copy destroys its entire GameObject, so only
    /// one config remains active.
    /// </summary>
    void Awake() {
        if (instance == null)
            instance = this;

        else if (instance != this)
            Destroy(this.gameObject);
    }
}
