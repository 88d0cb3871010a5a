/*
 * Drives the shared tooltip panel. A trigger fills its text with SetData, places it with
 * SetPosition, and calls Show or Hide, which only arm countdowns. The panel is actually activated
 * or deactivated by DoUpdate once its counter runs out.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour {
	
    [HideInInspector]
    public TooltipTrigger activeTrigger;

    public ToolTipType tooltiptype;
	public Text basicText;

    int numUpdatesUntilClose = 0;
    int numUpdatesUntilOpen = 0;

    public void SetData (string text)
    {
        // Activated just for the layout rebuild so that SetPosition reads a current size. The old
        // active state is then restored, leaving visibility to the countdowns.
        bool prevActive = gameObject.activeInHierarchy;
        gameObject.SetActive(true);
        basicText.text = text;
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.GetComponent<RectTransform>());
        gameObject.SetActive(prevActive);
    }

    public void MoveOutOfView ()
    {
        bool prevActive = gameObject.activeInHierarchy;
        gameObject.SetActive(true);
        RectTransform rect = (RectTransform)transform;
        Vector3 pos = new Vector3(Screen.width*2,Screen.height*2);
        rect.position = pos;
        gameObject.SetActive(prevActive);
    }

    public void SetPosition(Vector3 position, bool considerSize)
    {
        bool prevActive = gameObject.activeInHierarchy;
        gameObject.SetActive(true);
        RectTransform rect = (RectTransform)transform;
        Vector3 pos = position;

        if(considerSize)
        {
            // Trigger height is scaled from a 1080-high reference. Adding
            // height*(1-pivot.y)-height subtracts height*pivot.y, which moves the point to the
            // trigger's bottom edge. For example, a 40-unit trigger with pivot 0.5 on a 540-high
            // screen is shifted by -10.
            float height = activeTrigger.GetComponent<RectTransform>().rect.size.y * Screen.height/1080f;
            pos.y += (height* (1.0f - activeTrigger.GetComponent<RectTransform>().pivot.y)) - height;
        }

        Vector2 toolTipSize = rect.rect.size;
        toolTipSize.x = toolTipSize.x * Screen.height / 1920f;
        toolTipSize.y = toolTipSize.y * Screen.height / 1080f;

        if (pos.x + toolTipSize.x/2f > Screen.width)
        {
            pos.x = Screen.width-toolTipSize.x;
        }
        if(pos.x - toolTipSize.x/2f < 0)
        {
            pos.x = toolTipSize.x/2f;
        }
        if(pos.y + toolTipSize.y > Screen.height)
        {
            pos.y = Screen.height-toolTipSize.y;
        }
        // If the panel would run below the screen and the anchor was a trigger's bottom edge, it
        // is placed above the original position plus a scaled 50-unit gap instead.
        if(pos.y - toolTipSize.y < 0)
        {
            if (considerSize)
            {
                pos.y = position.y;
                pos.y += toolTipSize.y + 50f * (Screen.height / 1920f);
            }
            else
            {
                pos.y = toolTipSize.y;
            }
        }
        rect.position = pos;
        gameObject.SetActive(prevActive);
    }

    public void Show ()
    {
        // Show clears a pending close and Hide clears a pending open, so hovering back within five
        // DoUpdate calls cancels the other change.
        numUpdatesUntilClose = 0;
        numUpdatesUntilOpen = 5;
    }

    public void Hide ()
    {
        numUpdatesUntilClose = 5;
        numUpdatesUntilOpen = 0;
    }

    public void DoUpdate ()
    {
        if (numUpdatesUntilClose > 0)
        {
            numUpdatesUntilClose --;
            if(numUpdatesUntilClose == 0)
            {
                gameObject.SetActive(false);
            }
        }

        if (numUpdatesUntilOpen > 0)
        {
            numUpdatesUntilOpen --;
            if(numUpdatesUntilOpen == 0)
            {
                gameObject.SetActive(true);
            }
        }
    }
}
