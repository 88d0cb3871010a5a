using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window for showing a hint. Data-driven to facilitate notifications for
/// triggered hints and general fire and forget hints for UI elements.
/// </summary>
public class HintWindow : WindowController
{
    #region serializableFields
    [SerializeField]
    private StyledButton buttonLeft;
    [SerializeField]
    private StyledButton buttonRight;
    [SerializeField]
    private Text numTriggeredHints;

    [SerializeField]
    private Transform parentRight;
    [SerializeField]
    private Transform parentLeft;
    [SerializeField]
    private Transform parentMiddle;
    #endregion

    #region privateFields
    private int currentHintIndex = -1;
    #endregion

    public enum HintWindowPosition { right, left, middle, noChange } 



    #region MonoBehaviours
    public void Show(bool show, HintWindowPosition position = HintWindowPosition.middle)
    {
        if(show)
        {
            ShowWindow();
        }
        else
        {
            CloseWindow();
        }


        //If we show a hint because a hint has just been triggered, show this hint.
        //Otherwise show the first triggered hint, if there are any.
        if (show)
        {

            List<HintManager.HintTrigger> triggeredHints = HintManager.instance.TriggeredHints;
            // Opening starts at the newest triggered hint, the last in the list; with none, the
            // index stays -1 and nothing is shown.
            currentHintIndex = triggeredHints.Count - 1;
            if (currentHintIndex >= 0)
            {
                DisplayHint(HintManager.instance.GetHint(triggeredHints[currentHintIndex]));
            }
        }

        // noChange matches no case, so the window keeps its current parent.
        switch (position)
        {
            case HintWindowPosition.right:
                transform.SetParent(parentRight, false);
                break;
            case HintWindowPosition.left:
                transform.SetParent(parentLeft, false);
                break;
            case HintWindowPosition.middle:
                transform.SetParent(parentMiddle, false);
                break;
        }                
    }

    public void NextHint()
    {
        List<HintManager.HintTrigger> triggeredHints = HintManager.instance.TriggeredHints;
        // Bounded at the last triggered hint; at the end the call does nothing.
        if (currentHintIndex < triggeredHints.Count - 1)
        {
            currentHintIndex++;
            DisplayHint(HintManager.instance.GetHint(triggeredHints[currentHintIndex]));
        }
    }

    public void PreviousHint()
    {
        List<HintManager.HintTrigger> triggeredHints = HintManager.instance.TriggeredHints;
        if (currentHintIndex > 0)
        {
            currentHintIndex--;
            DisplayHint(HintManager.instance.GetHint(triggeredHints[currentHintIndex]));
        }
    }

   

    //Updates the text on the buttons that shows the current hint index compared to the total number of hints
    public void UpdateNumTriggeredHintsText()
    {
        LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
        // The index is shown 1-based, e.g. index 0 of 3 hints reads as 1 of 3.
        dict.AddKeyForValue(currentHintIndex + 1);
        dict.AddKeyForValue(HintManager.instance.TriggeredHints.Count, 1);
        numTriggeredHints.text = dict.Replace("id_value_of_total");
        numTriggeredHints.text = "\n" + numTriggeredHints.text;

        //Hide and show the switch buttons if they are reached their bounds.
        buttonLeft.SetActive(currentHintIndex > 0);
        buttonRight.SetActive(currentHintIndex < HintManager.instance.TriggeredHints.Count - 1);
    }

    #endregion

    #region PrivateFunctions
    private void DisplayHint(Hint hint)
    {
        //Set data of the text at the bottom of the window       
        gameObject.GetComponent<TutorialHelpText>().SetKey(hint.baseTextID);


        // Read state is checked before it is marked, so the colour shows whether the hint was
        // already read before this viewing.
        if (HintManager.instance.CheckHintAsRead(hint))
        {
            gameObject.GetComponent<TutorialHelpText>().SetTextColorRead();
            
        }
        else
        {
            gameObject.GetComponent<TutorialHelpText>().SetTextColorNormal();
        }

        // Marking happens after the colour choice on purpose; swapping the order would always show
        // the read colour.
        HintManager.instance.MarkHintAsRead(hint);

        UpdateNumTriggeredHintsText();
    }

    #endregion

    #region WindowControllerFunctions
    protected override void OnInit()
    {
        //Nothing needed here
    }

    protected override void OnWindowOpened()
    {
    }

    protected override void OnUpdate()
    {
    }

    protected override void OnWindowClosed()
    {
    }
    #endregion

    #region VirtualFunctions
    protected virtual void InternalUpdate()
    {
        //deligate this to child class
    }
    #endregion
}
