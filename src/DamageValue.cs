/*
 * Moves a damage readout from a start to an end anchored position, fades its three icons and text
 * over the last 30% of the move, then holds it before destroying the GameObject. Animate starts a
 * run, and Update drives the move phase and then the hold phase from one shared countdown.
 */
using UnityEngine;
using UnityEngine.UI;

public class DamageValue : MonoBehaviour
{
    public UnityEngine.UI.Image imageHull;
    public UnityEngine.UI.Image imageSails;
    public UnityEngine.UI.Image imageMoral;
    public UnityEngine.UI.Text text;
    public UnityEngine.UI.Text typeText;
    public UnityEngine.UI.Image typeBackground;

    private Vector2 startPos;
    private Vector2 endPos;

    private float duration;
    private float timeLeft;

    private float stayDurationAfterAnimation;

    private bool animating;
    private bool isStaying;

    private RectTransform rect;

    private void Start()
    {
        rect = this.GetComponent<RectTransform>();
    }

    public void Animate(Vector2 start, Vector2 end, float duration, float stayDurationAfterAnimation)
    {
        startPos = start;
        endPos = end;
        this.stayDurationAfterAnimation = stayDurationAfterAnimation;

        this.duration = duration;
        timeLeft = duration;
        animating = true;

        rect = this.GetComponent<RectTransform>();
        // timeLeft equals duration here, so t is 0 and the element snaps to the start position at
        // once.
        float t = (this.duration - timeLeft) / this.duration;

        rect.anchoredPosition = Vector2.Lerp(startPos, endPos, t);
    }

    void Update()
    {
        if (!animating && !isStaying)
            return;

        if (timeLeft > 0)
        {
            if (animating)
            {
                float t = (duration - timeLeft) / duration;

                rect.anchoredPosition = Vector2.Lerp(startPos, endPos, t);
                
                if (t >= 0.7f) //Start our damage disspering
                {
                    Color c = imageSails.color;
                    // Alpha falls linearly from 1 at t = 0.7 to 0 at t = 1; t = 0.85 gives 1 -
                    // 0.15 × 3.33 = 0.5.
                    c.a = 1f - ((t - 0.7f) * (1f / 0.3f));

                    imageSails.color = c;
                    // All three images take the sails image's colour, including its RGB.
                    imageHull.color = c;
                    imageMoral.color = c;

                    Color t2 = text.color;
                    t2.a = c.a;
                    text.color = t2;
                }
            }

            // Unscaled time keeps the effect running while Time.timeScale is 0.
            timeLeft -= Time.unscaledDeltaTime;
        }
        else
        {
            if (animating)
            {
                // The countdown is reused for the hold, during which the element does not move or
                // fade.
                timeLeft = stayDurationAfterAnimation;

                animating = false;
                isStaying = true;
            }
            else
            {
                Destroy(this.gameObject);
                isStaying = false;
            }
        }
    }
}
