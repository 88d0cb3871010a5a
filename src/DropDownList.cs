/*
 * Runs a slide-out panel that lists the player's convoys, family members, towns with a council
 * mayor, or Hanse families each followed by their towns. ClickDropDownList picks a mode: the
 * matching Show method clears and rebuilds the item objects and calls Resize, then SetLerpData
 * starts the RealLerping coroutine, which slides the panel between a hidden offset equal to the
 * background height and zero. HardRefresh updates the counter labels and rebuilds the list if it
 * is open in that mode, while SoftRefresh only refreshes the existing items. Init must run first
 * because it assigns rectTransform.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Collections;

public class DropDownList : MonoBehaviour
{
    public GameObject dropDownItemPrefab;
    public GameObject dropDownFamilyItemPrefab;
    public RectTransform Scrollview;
    public RectTransform content;
    public Scrollbar contentScrollbar;
    public int MaxEntryTillScrollist;
    public int SpacePerEntry;
    public int LowerBuffer;
    public DropDownListMode dropDownMode;
    public List<DropDownListItem> allItems;

    public StyledButton convokeHanse;
    public TooltipTrigger convokeHanseTooltip;

    public Text convoyNumber;
    public Text familyNumber;
    public Text townNumber;
    public Text hanseNumber;


    public RectTransform backgroundImage;

    public bool notInFamilyTree;

    public TutorialHelpText helpText;

    public float lerpTime;
    /// <summary>
    /// Time elapsed in the current slide, compared against lerpTime by RealLerping.
    /// </summary>
    private float currentLerpTime = 0;
    public Vector2 startPos;
    public Vector2 targetPos;

    private RectTransform rectTransform;

    /// <summary>
    /// True while the panel is out or sliding out; only SetLerpData and OnDisable change it.
    /// </summary>
    public bool isOut;

    public void Init ()
    {
        rectTransform = (RectTransform)transform;

        // Refreshes fill the counter labels; they rebuild the list only if it is already out in
        // that mode.
        HardRefresh(DropDownListMode.Convoys);

        HardRefresh(DropDownListMode.FamilyMembers);

        HardRefresh(DropDownListMode.Towns);

        HardRefresh(DropDownListMode.Hanse);
      
        // Inspector values of zero or less fall back to 10 visible entries and 40 units per entry.
        if(MaxEntryTillScrollist <= 0)
        {
            MaxEntryTillScrollist = 10;
        }
        if(SpacePerEntry <= 0)
        {
            SpacePerEntry = 40;
        }
    }

    public void ClearList ()
    {
        // Destroys each item object, empties the list, closes any open help text and hides the
        // convoke button.
        foreach (var item in allItems)
        {
            Destroy(item.gameObject);
        }

        allItems.Clear();

        if (helpText.gameObject.activeSelf)
        {
            helpText.NotifyWindowClosed(gameObject);
        }
        convokeHanse.gameObject.SetActive(false);
    }

    public void LocationChange(GameLocation _location)
    {
        HideDropDown();
        
        if(_location == GameLocation.FamilyTree)
        {
            notInFamilyTree = false;
        }
        else
        {
            notInFamilyTree = true;
        }

        // HideDropDown clears isOut whenever a mode was open, so this soft refresh runs only if
        // the panel is still marked out afterward.
        if (isOut)
        {
            SoftRefresh();
        }
    }

    public void HardRefresh (DropDownListMode mode)
    {
        switch (mode)
        {
            case DropDownListMode.Convoys:
                convoyNumber.text = (GameController.instance.playerFleet.Count).ToString();           
                break;
            case DropDownListMode.FamilyMembers:

                familyNumber.text = (GameController.instance.playerFamily.FamilyMembers.Count).ToString();           
                break;
            case DropDownListMode.Towns:

                // The town and Hanse counters both show the number of towns with a council mayor.
                townNumber.text = (GameController.instance.playerFamily.council.GetTownsWithCouncilMayor().Count).ToString();           
                break;
            case DropDownListMode.Hanse:

                hanseNumber.text = (GameController.instance.playerFamily.council.GetTownsWithCouncilMayor().Count).ToString();           
                break;
            default:
                break;
        }

        // Checks the shared drop-down on the UI rather than this instance's isOut.
        if(GameController.instance.ui.dropDownList.isOut && dropDownMode == mode)
        {
            switch (dropDownMode)
            {
                case DropDownListMode.Convoys:
                    ShowConvoyList();
                    break;
                case DropDownListMode.FamilyMembers:
                    ShowFamilyList();
                    break;
                case DropDownListMode.Towns:
                    ShowPlayerTownList();
                    break;
                case DropDownListMode.Hanse:
                    ShowHanseList();
                    break;
                default:
                    break;
            }
        }
    }

    public void SoftRefresh ()
    {
        foreach (var item in allItems)
        {
            item.Refresh();
        }
    }

    private void SetLerpData(bool lerpON)
    {
        // Showing first snaps the panel to the hidden offset and then slides it to zero, while
        // hiding starts from wherever it is now, so an interrupted slide reverses smoothly. Calls
        // that match the current state do nothing. The coroutine is started and stopped by name,
        // because StopCoroutine with a string only stops coroutines started with a string.
        if(lerpON && !isOut)
        {
            rectTransform.anchoredPosition = new Vector3(0, backgroundImage.sizeDelta.y, 0);
            startPos = rectTransform.anchoredPosition;
            targetPos = Vector3.zero;
            isOut = true;
            StopCoroutine("RealLerping");
            currentLerpTime = 0;
            StartCoroutine("RealLerping");
        }
        else if(!lerpON && isOut)
        {
            startPos = rectTransform.anchoredPosition;
            targetPos = new Vector3(0, backgroundImage.sizeDelta.y, 0);
            isOut = false;
            StopCoroutine("RealLerping");
            currentLerpTime = 0;
            StartCoroutine("RealLerping");
        }
    }

    private IEnumerator RealLerping()
    {
        while(currentLerpTime < lerpTime)
        {
            // Unscaled time keeps the slide running while the game's time scale is 0. The fraction
            // can pass 1 on the last frame, and Vector3.Lerp clamps it; for example, with lerpTime
            // 0.3, a time of 0.32 gives the target position.
            currentLerpTime += Time.unscaledDeltaTime;
            rectTransform.anchoredPosition = Vector3.Lerp(startPos, targetPos, currentLerpTime / lerpTime);
            yield return new WaitForEndOfFrame();
        }

        // The convoke button is hidden only once a hide slide has finished.
        if (!isOut)
        {
            convokeHanse.gameObject.SetActive(false);
        }
    }

    public void HideDropDown()
    {
        if (dropDownMode != DropDownListMode.None)
        {
            // Resets the scrollbar value to 1 before closing.
            contentScrollbar.value = 1;

            if (helpText.gameObject.activeSelf)
            {
                helpText.NotifyWindowClosed(gameObject);
            }            

            dropDownMode = DropDownListMode.None;
            SetLerpData(false);
        }

        // Runs whether or not a mode was open.
        helpText.NotifyWindowClosed(gameObject);
    }

    public void ShowHelpText (string locaKey)
    {
        helpText.SetKey(locaKey, gameObject);
        helpText.gameObject.SetActive(true);
    }

    public void Enable(bool enable)
    {
        if (!enable)
        {
            // rectTransform stays null until Init, so disabling before Init skips the reset. If
            // the object was active, OnDisable then moves the panel to the hidden offset.
            if (rectTransform != null)
            {
                rectTransform.anchoredPosition = Vector3.zero;
            }
        }

        gameObject.SetActive(enable);
    }

    public void Resize (int elementCount, bool showExtraControls)
    {
        contentScrollbar.value = 1;

        Vector2 tempSize;

        // Short lists size the background to their entries plus LowerBuffer, and 60 more when
        // extra controls show. Longer lists cap it at MaxEntryTillScrollist entries plus 60 and
        // scroll. Example with 10 entries max, 40 per entry and LowerBuffer 20: 3 items give 140,
        // or 200 with extras, and 12 items give 460.
        if (elementCount < MaxEntryTillScrollist)
        {
            tempSize = Scrollview.sizeDelta;
            tempSize.y = 350;
            Scrollview.sizeDelta = tempSize;

            tempSize = backgroundImage.sizeDelta;
            tempSize.y = elementCount * SpacePerEntry + LowerBuffer;
            if (showExtraControls)
            {
                tempSize.y += 60;
            }
            backgroundImage.sizeDelta = tempSize;
        }
        else
        {
            tempSize = Scrollview.sizeDelta;
            tempSize.y = 350;
            Scrollview.sizeDelta = tempSize;

            tempSize = backgroundImage.sizeDelta;
            tempSize.y = MaxEntryTillScrollist * SpacePerEntry;
            tempSize.y += 60;
            backgroundImage.sizeDelta = tempSize;
        }

        tempSize = content.sizeDelta;
        // Hanse content is 1.4 times taller per item than other lists; for example, 5 items × 40 ×
        // 1.4 = 280.
        if(dropDownMode == DropDownListMode.Hanse)
        {
            tempSize.y = elementCount* SpacePerEntry * 1.4f;
        }
        else
        {
            tempSize.y = elementCount * SpacePerEntry;
        }

        content.sizeDelta = tempSize;
    }

    /// <summary>
    /// Takes an int so UI button events can pass the mode.
    /// </summary>
    public void ClickDropDownList(int mode)
    {
        ClickDropDownList((DropDownListMode)mode);
    }

    public void ClickDropDownList (DropDownListMode mode)
    {
        SoundManager.instance.PlaySound("UI_click_button", false);

        // Clicking the open mode closes the panel. Switching modes while the panel is out rebuilds
        // the list in place, because SetLerpData(true) does nothing when the panel is already out.
        if (dropDownMode == mode)
        {
            HideDropDown();
        }
        else
        {
			dropDownMode = mode;

            // The list is built and resized before SetLerpData reads the background height as the
            // hidden offset.
            switch (dropDownMode)
            {
                case DropDownListMode.Convoys:
                    ShowConvoyList();
                    break;
                case DropDownListMode.FamilyMembers:
                    ShowFamilyList();
                    break;
                case DropDownListMode.Towns:
                    ShowPlayerTownList();
                    break;
                case DropDownListMode.Hanse:
                    ShowHanseList();
                    break;
                default:
                    break;
            }

            SetLerpData(true);
        }
    }

    public void ShowConvoyList ()
    {
        ClearList();

        Resize(GameController.instance.playerFleet.Count, false);

        foreach (var item in GameController.instance.playerFleet)
        {
            var newItem = Instantiate(dropDownItemPrefab, content);
            DropDownListItem listItem = newItem.GetComponent<DropDownListItem>();
            listItem.list = this;
            allItems.Add(listItem);
            listItem.SetConvoy(item);
        }
    }

    public void ShowFamilyList()
    {
        ClearList();

        Resize(GameController.instance.playerFamily.FamilyMembers.Count, false);

        foreach (var item in GameController.instance.playerFamily.FamilyMembers)
        {
            var newItem = Instantiate(dropDownItemPrefab, content);
            DropDownListItem listItem = newItem.GetComponent<DropDownListItem>();
            listItem.list = this;
            allItems.Add(listItem);
            listItem.SetIndividual(item);
        }
    }

    public void ShowPlayerTownList()
    {
        ClearList();

        List<Town> playerTowns = GameController.instance.playerFamily.council.GetTownsWithCouncilMayor();

        Resize(playerTowns.Count, false);

        foreach (var item in playerTowns)
        {

            var newItem = Instantiate(dropDownItemPrefab, content);
            DropDownListItem listItem = newItem.GetComponent<DropDownListItem>();
            listItem.list = this;
            allItems.Add(listItem);
            listItem.SetTown(item);
        }
    }

    public void ShowHanseList()
    {
        ClearList();
        List<KeyValuePair<Family, List<Town>>> list = GameController.instance.playerFamily.council.GetTownsOfFamilies(true);

        foreach (KeyValuePair<Family, List<Town>> item in list)
        {
            var newItem = Instantiate(dropDownFamilyItemPrefab, content);
            DropDownListItem listItem = newItem.GetComponent<DropDownListItem>();
            listItem.list = this;
            allItems.Add(listItem);
            listItem.SetHanseFamily(item.Key);

            foreach (var town in item.Value)
            {
                var newTown = Instantiate(dropDownItemPrefab, content);
                DropDownListItem listTown = newTown.GetComponent<DropDownListItem>();
                allItems.Add(listTown);
                listTown.SetHanseTown(town);
                listTown.list = this;
            }
        }

        // Resize runs after building because its count includes the family headers as well as
        // their towns.
        Resize(allItems.Count, true);
        convokeHanse.gameObject.SetActive(true);
        // Passes true only when the player family is the one that can take over the council and
        // does not already chair it.
        convokeHanse.SetActive(GameController.instance.playerFamily.council.GetFamilyThatCanTakeOverCouncil(false) == GameController.instance.playerFamily && GameController.instance.playerFamily.council.chairFamily != GameController.instance.playerFamily);
    }

    public void MakePlayerFamilyChairFamily()
    {
        GameController.instance.playerFamily.council.MakePlayerFamilyNewChairFamily();
        convokeHanse.SetActive(false);
    }

    void OnDisable()
    {
        // Puts the panel back in its hidden state so the next open starts from the hidden offset;
        // this is skipped before Init has assigned rectTransform.
        if(rectTransform != null)
        {
            currentLerpTime = 0;
            isOut = false;
            rectTransform.anchoredPosition = new Vector3(0, backgroundImage.sizeDelta.y, 0);
            convokeHanse.gameObject.SetActive(false);
        }
    }
}
