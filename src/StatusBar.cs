/*
 * Top status bar that shows the date, money and council standing, plays money and standing change
 * animations, and owns the game speed. SetSpeedInternal stores the chosen button id and sets
 * Time.timeScale. Callers can pause in a nested way with PauseAndPushSpeed and PopSpeed, which
 * keep the speed buttons disabled until every push is popped. Init must run once the controlled
 * player exists, since it hooks MoneyAnimation to that player's animation callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class StatusBar : MonoBehaviour
{
    public Text versionText;
    public LocalizedText seasonText;
    public Text yearText;
    public Text moneyText;
    public Text standingText;
    public Image standingImage;
    public GameObject developMenu;

    public DropDownList dropDownList;

    public RectTransform moneyAnimationParent;
    public GameObject moneyAnimationPrefab;
    public float moneyAnimationDuration;

    public float standingAnimationDuration;
    public float standingAnimationScale;
    public RectTransform standingAnimationParent;

    public Color positiveMoneyColor;
    public Color negativeMoneyColor;

    /// <summary>
    /// Set in Awake; the last StatusBar to wake owns it.
    /// </summary>
    public static StatusBar instance;

    public GameObject openFamilyTree;
    public GameObject openWorldmap;
    public GameObject familyTreeWorldMapParent;
    public Animator coinAnimator;

    public StyledButton familyTreeButton;
    public StyledButton showHanseTownsButton;
    public StyledButton showConvoyListButton;
    public StyledButton showFamilyMemberButton;
    public StyledButton showHanseCouncil;
    public StyledButton editTradeRoutesButton;
    public StyledButton showFiltersButton;
    public Image filterActiveIcon;
    public StyledButton showPoliticsButton;

    public GameObject missionButton;

    public GameObject highlightWorldmapButton;
    public GameObject highlightFamilyListButton;
    public GameObject highlightConvoyListButton;
    public GameObject highlightMoney;

    public GameObject itemsInvisibleInCharacterCreationScreen;

    [SerializeField] private int speed;
    /// <summary>
    /// previousSpeed is used only by the Space-key toggle. It is separate from lastUnpausedSpeed,
    /// which the pause helpers and SetSpeedInternal maintain.
    /// </summary>
    [SerializeField] private bool paused = false;
    [SerializeField] private int previousSpeed = 1;
    [SerializeField] private StyledButtonGroup speedGroup;

    /// <summary>
    /// Speeds saved by PauseAndPushSpeed, most recent on top. While it is non-empty, the speed
    /// buttons are disabled and the plain pause and unpause helpers do nothing.
    /// </summary>
    private Stack<int> pushedSpeed = new Stack<int>();

    private int lastUnpausedSpeed = 1;
    private int lastUserSpeedSelection = 1;
    /// <summary>
    /// Cleared by SetSpeed around its button click, so a SetSpeedInternal call made during that
    /// click does not record the change as the user's choice.
    /// </summary>
    private bool isUserInput = true;

    private void Awake()
    {
        instance = this;
    }

    public void PauseGameAndSaveSpeedIfUnpaused()
    {
        // Acts only when no pushes are outstanding and the game is running. It therefore neither
        // fights a pushed pause nor replaces the saved speed with 0 when already paused.
        if (pushedSpeed.Count == 0 && speed > 0)
        {
            lastUnpausedSpeed = speed;
            SetSpeed(0);
        }
    }

    public void UnpauseGameAndRestoreLastUnpausedSpeedIfUnpaused()
    {
        if (pushedSpeed.Count == 0 && speed == 0)
        {            
            SetSpeed(lastUnpausedSpeed);
            // The restored speed is also recorded as the user's choice, because SetSpeed itself
            // suppresses that record.
            lastUserSpeedSelection = lastUnpausedSpeed;
        }
    }

    public void ClearAllPushedSpeedsAndResumeGame()
    {
        // Drops every pushed speed, re-enables the buttons and resumes at speed 1, whatever was
        // saved.
        pushedSpeed.Clear();
        speedGroup.ActivateGroup();
        SetSpeed(1);
    }

    public void PauseAndPushSpeed()
    {
        // Nested example: at speed 2, two pushes leave the stack as [2, 0] with speed 0. The first
        // PopSpeed restores 0 with the buttons still disabled; the second restores 2 and
        // re-enables them.
        pushedSpeed.Push(GetSpeed());
        SetSpeed(0);
        speedGroup.DeactivateGroup();
    }

    public void PopSpeed()
    {
        if (pushedSpeed.Count > 0)
        {
            int lastSet = pushedSpeed.Peek();
            pushedSpeed.Pop();
            if (pushedSpeed.Count == 0)
            {
                speedGroup.ActivateGroup();
            }

            SetSpeed(lastSet);
        }
    }

    public void Init ()
    {
        moneyText.text = string.Empty;
        standingText.text = string.Empty;
        developMenu.SetActive(false);

        // Needs GameController's ControlledPlayer to exist. That player's animation callback then
        // reaches MoneyAnimation.
        GameController.instance.ControlledPlayer.animationCallback += MoneyAnimation;
        GameController.instance.ControlledPlayer.showAnimations = true;

        versionText.text = ApplicationManager.instance.GetGameVersion();
    }

    public void UpdateText()
    {
        if (GameController.instance.GameIsReady)
        {
            // gameMonths counts from 0, so a value of 14 gives month index 2 and year 2. The year
            // goes into the season text through [YEAR], so yearText is left empty.
            int month = GameController.instance.gameMonths % 12;
            int year = (GameController.instance.gameMonths / 12) + 1;
            Dictionary<string,string> dic = new Dictionary<string, string>();
            dic["[DAY]"] = GameController.instance.dayInMonth.ToString();
            dic["[YEAR]"] = year.ToString();
            seasonText.SetNewKey("id_month_" + month, dic);

            yearText.text = string.Empty;
        }
    }

    public void MoneyAnimation (float moneyDifference)
    {
        // Each call spawns a new prefab instance that moves from zero to the parent's height over
        // moneyAnimationDuration. A difference of 0 uses the negative color, and the value is
        // rounded to two places, so 3.14159 shows as 3.14.
        coinAnimator.SetTrigger("Restart");
        GameObject animation = (GameObject)Instantiate(moneyAnimationPrefab, moneyAnimationParent);
        animation.GetComponent<LerpHelper>().SetLerp(Vector2.zero, new Vector2(0, moneyAnimationParent.sizeDelta.y), moneyAnimationDuration);
        Text diffText = animation.GetComponent<Text>();
        if (moneyDifference > 0)
        {
            diffText.color = positiveMoneyColor;
        }
        else
        {
            diffText.color = negativeMoneyColor;
        }

        diffText.text = Math.Round(moneyDifference,2).ToString();
    }

    public void StandingAnimation (float subStandingDifference)
    {
        // The standing image pulses and is tinted with the change color, and
        // ResetStandingImageColor is passed to Animate to bring back the default text color. The
        // floating label reuses the money prefab and money duration, and its sign bands match
        // StandingValueChange.
        standingImage.GetComponent<StandingAnimation>().Animate(standingAnimationScale, standingAnimationDuration, ResetStandingImageColor);
        GameObject animation = (GameObject)Instantiate(moneyAnimationPrefab, standingAnimationParent);
        animation.GetComponent<LerpHelper>().SetLerp(Vector2.zero, new Vector2(0, standingAnimationParent.sizeDelta.y), moneyAnimationDuration);
 
        Text diffText = animation.GetComponent<Text>();
        string text = string.Empty;
        Color col;
        if (subStandingDifference >= 0)
        {
            col = UIStyleConfig.instance.positiveReputationChangeColor;
            if (subStandingDifference <= GameController.instance.maxSlightlyPositiveStandingChange)
            {
                text = "+";
            }
            else if (subStandingDifference <= GameController.instance.maxPositiveStandingChange)
            {
                text = "++";
            }
            else
            {
                text = "+++";
            }
        }
        else
        {
            col = UIStyleConfig.instance.negativeReputationChangeColor;
            if (subStandingDifference >= GameController.instance.minSlightlyNegativeStandingChange)
            {
                text = "-";
            }
            else if (subStandingDifference >= GameController.instance.minNegativeStandingChange)
            {
                text = "--";
            }
            else
            {
                text = "---";
            }
        }
        diffText.text = text;
        diffText.color = col;
        standingImage.color = col;
    }

    private void ResetStandingImageColor()
    {
        standingImage.color = UIStyleConfig.instance.defaultTextColor;
    }

    void Update ()
    {
        if (GameController.instance.GameIsReady)
        {
            // Money and standing are refreshed every frame rather than only on change.
            moneyText.text = GameController.instance.ControlledPlayer.Data.Money.ToString();
            standingText.text = GameController.instance.playerFamily.FactionCouncilStanding.ToString()+"%";
        }

        if (GameController.instance.ui.KeyInputAllowed)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                TogglePause();
            }

            // Number keys click the speed buttons outside SetSpeed, so isUserInput is true for
            // them.
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                speedGroup.ClickButton(1);
            }

            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                speedGroup.ClickButton(2);
            }

            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                speedGroup.ClickButton(3);
            }
        }
    }

    public void ToggleDevelopMenu()
    {
        developMenu.SetActive(!developMenu.activeSelf);
    }

    public void ToggleFamilyTreeButton (bool toOpen)
    {
        openFamilyTree.SetActive(toOpen);
        openWorldmap.SetActive(!toOpen);
        // Trade-route editing is enabled exactly when the open-family-tree button is shown.
        EnableTradeRoutesButton(toOpen);
    }

    public void EnableTradeRoutesButton(bool enable)
    {
        // The button's style is not reset when it is disabled, and its tooltip key is swapped to
        // explain the disabled state.
        editTradeRoutesButton.resetStyleWhenDisabled = false;
        editTradeRoutesButton.SetActive(enable);
        if (enable)
        {
            editTradeRoutesButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_trade_routes");
        }
        else
        {
            editTradeRoutesButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_edit_trade_routes_only_possible_on_worldmap");
        }
    }

    public void ToggleHarborCouncil(bool active)
    {
        showHanseCouncil.SetActive(active);
    }

    public int GetSpeed()
    {
        return speed;
    }

    public int GetLastUserSpeedSelection()
    {
        return lastUserSpeedSelection;
    }
   
    public void SetSpeed (int buttonId)
    {
        isUserInput = false;
        speedGroup.ClickButton(buttonId);
        isUserInput = true;
    }

    public void SetSpeedInternal(int buttonId)
    {
        if (isUserInput)
        {
            lastUserSpeedSelection = buttonId;
        }

        // lastUnpausedSpeed is saved only on a transition into pause; pausing while already paused
        // keeps the older value.
        if (buttonId == 0 && speed != 0) //Only save last unpause if we pause
        {
            lastUnpausedSpeed = speed;
        }

        speed = buttonId;
        // Button ids map to time scales 0, 1, 2 and 5. Any other id changes speed but leaves
        // paused and Time.timeScale as they were.
        switch (buttonId)
        {
            case 0:
                paused = true;
                Time.timeScale = 0.0f;
                break;
            case 1:
                paused = false;
                Time.timeScale = 1f;
                break;
            case 2:
                paused = false;
                Time.timeScale = 2f;
                break;
            case 3:
                paused = false;
                Time.timeScale = 5f;
                break;
        }
    }

    void TogglePause ()
    {
        // Space restores previousSpeed, whose default is 1 and which is updated only here.
        // Resuming after a pause made elsewhere therefore returns to the speed last saved by this
        // toggle.
        if (paused)
        {
            speedGroup.ClickButton(previousSpeed);
        }
        else
        {
            previousSpeed = speed;
            speedGroup.ClickButton(0);
        }
    }

    public void SetHighlightWoldmapButton (bool active)
    {
        highlightWorldmapButton.SetActive(active);
    }
    public void SetHighlightMoney(bool active)
    {
        highlightMoney.SetActive(active);
    }
    public void SetHighlightFamilyList(bool active)
    {
        highlightFamilyListButton.SetActive(active);
    }
    public void SetHighlightConvoyList(bool active)
    {
        highlightConvoyListButton.SetActive(active);
    }
}
