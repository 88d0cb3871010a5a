/*
 * Animates a panel's height between zero and targetLength over lerpTime seconds of unscaled time,
 * so the animation keeps running while the game's time scale is zero. OpenPanel and ClosePanel
 * only record a start time and set isLerping, and Update does the resizing. isOpen flips only when
 * an animation finishes, and its value sets the direction of each step. The object is activated
 * before opening and deactivated once closing completes, while ClosePanelImmediately skips the
 * animation. helpText is notified when closing starts or when the panel closes immediately.
 */
using System;
using UnityEngine;


public class DropDownPanel : MonoBehaviour
{

    [HeaderAttribute("Animation")]
    [SerializeField]
    private float lerpTime=1;

    [SerializeField]
    private float targetLength = 300;


    [SerializeField]
    private RectTransform content;

    [SerializeField]
    private TutorialHelpText helpText;


    bool isOpen;
    
    bool isLerping;

    float lerpStartTime;

    Vector2 currentSize;

    RectTransform rectTransform;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        var temp = rectTransform.sizeDelta;
        temp.y = 0;
        rectTransform.sizeDelta = temp;
    }

    public void OpenPanel()
    {
        if (isOpen)
        {
            return;
        }
        gameObject.SetActive(true);
        lerpStartTime = Time.unscaledTime;
        currentSize = rectTransform.sizeDelta;
        isLerping = true;
    }

    public void ClosePanel()
    {
        if (!isOpen)
        {
            return;
        }
        lerpStartTime = Time.unscaledTime;
        currentSize = rectTransform.sizeDelta;
        isLerping = true;
        helpText.NotifyWindowClosed(gameObject);
    }

    public void ClosePanelImmediately()
    {
        if (isOpen || isLerping)
        {
            isLerping = false;
            currentSize.y = 0;
            rectTransform.sizeDelta = currentSize;
            isOpen = false;
            gameObject.SetActive(false);
            helpText.NotifyWindowClosed(gameObject);
        }
    }

    public void ShowHelpText(String id)
    {
        helpText.SetKey(id, gameObject);
    }

    private void Update()
    {
        if (isLerping)
        {
            var timeBetween = Time.unscaledTime - lerpStartTime;
            // With lerpTime 1 and targetLength 300, a frame 0.25 s after opening gives a fraction
            // of 0.25 and a height of 75; the same moment while closing gives 225.
            var clampedQ = Mathf.Clamp(timeBetween / lerpTime, 0f, 1f);
            if (isOpen)
            {
                currentSize.y = targetLength - targetLength * clampedQ;
            }
            else
            {
                currentSize.y = targetLength * clampedQ;
            }
            rectTransform.sizeDelta = currentSize;
            if (clampedQ == 1)
            {
                if (isOpen)
                {
                    gameObject.SetActive(false);
                }
                isLerping = false;
                isOpen = !isOpen;
            }
        }
    }
}
