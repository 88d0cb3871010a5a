/*
 * Shows two dice results by enabling one face object per die and firing the throw trigger on the
 * animator. Finished reports whether layer 0 of the animator is in the FinishedThrow state.
 * ResetAnim fires the reset trigger only once after each throw.
 */
using UnityEngine;

public class DiceThrow : MonoBehaviour
{
    public GameObject[] dice1Variations;
    public GameObject[] dice2Variations;

    [SerializeField] private Animator diceAnimator; // animator for dice animation
    /// <summary>
    /// Starts as true, so calling ResetAnim before any throw does nothing.
    /// </summary>
    private bool reseted = true;

	public bool Finished
    {
        get
        {
            AnimatorStateInfo state = diceAnimator.GetCurrentAnimatorStateInfo(0);

            if (state.IsName("throw"))
                Debug.Log("throw");
            else if (state.IsName("idle"))
                Debug.Log("idle");
            else if (state.IsName("FinishedThrow"))
                Debug.Log("FinishedThrow");

            return diceAnimator.GetCurrentAnimatorStateInfo(0).IsName("FinishedThrow");
        }
    }

    private void Start()
    {
        // All faces stay hidden until the first throw enables one for each die.
        foreach (GameObject dice1Variation in dice1Variations)
        {
            dice1Variation.SetActive(false);
        }

        foreach (GameObject dice2Variation in dice2Variations)
        {
            dice2Variation.SetActive(false);
        }
    }

    private void Update()
    {
    }

    public void ResetAnim()
    {
        // This guard prevents the reset trigger from being queued again before another throw.
        if (reseted) return;
        diceAnimator.SetTrigger("ResetDice");
        reseted = true;
    }

    public void ThrowDice(int value1, int value2)
    {
        Debug.Log("Die 1: " + value1);
        Debug.Log("Die 2: " + value2);

        foreach (GameObject dice1Variation in dice1Variations)
        {
            dice1Variation.SetActive(false);
        }

        foreach (GameObject dice2Variation in dice2Variations)
        {
            dice2Variation.SetActive(false);
        }

        // A value of 1 selects index 0, so each value must lie between 1 and the length of its
        // die's array.
        dice1Variations[value1 - 1].SetActive(true);
        dice2Variations[value2 - 1].SetActive(true);

        diceAnimator.SetTrigger("ThrowDice");
        SoundManager.instance.PlaySound("battle_dice_roll", false);

        reseted = false;
    }
}
