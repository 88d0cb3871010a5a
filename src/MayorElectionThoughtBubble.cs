/*
 * Cycles the AI's thought bubble through the strategies it could use, switching every
 * durationPerElement seconds of unscaled time until ShowFinal fixes one choice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MayorElectionThoughtBubble : MonoBehaviour
{
    public GameObject[] allStrategies;
    public float durationPerElement;
    float currentWaitTime;
    int currentIndex;
    bool madeDecision = false;

    List<GameObject> activeObjects = new List<GameObject>();

    /// <summary>
    /// Builds the cycle in the fixed order diplomacy, marriage, bribe, from allStrategies 0 to 2.
    /// At least one flag must be true, since entry 0 is shown at once.
    /// </summary>
    public void StartIterateTroughStrategies(bool diplomacy, bool marriage, bool bribe)
    {
        activeObjects.Clear();
        if(diplomacy)
        {
            activeObjects.Add(allStrategies[0]);
        }
        if(marriage)
        {
            activeObjects.Add(allStrategies[1]);
        }
        if(bribe)
        {
            activeObjects.Add(allStrategies[2]);
        }
        for(int i = 0; i < allStrategies.Length;i++)
        {
            allStrategies[i].SetActive(false);
        }
        gameObject.SetActive(true);
        currentWaitTime = 0;
        currentIndex = 0;
        madeDecision = false;
        activeObjects[0].SetActive(true);
    }

    public void ShowFinal(int finalThing)
    {
        madeDecision = true;
        activeObjects[currentIndex].SetActive(false);
        // Picks from allStrategies by fixed index, so the final image need not be one that was in
        // the cycle.
        allStrategies[finalThing].SetActive(true);
    }

    private void Update()
    {
        if(madeDecision)
        {
            return;
        }
        currentWaitTime += Time.unscaledDeltaTime;

        if (currentWaitTime > durationPerElement)
        {
            currentWaitTime = 0;
            activeObjects[currentIndex].SetActive(false);
            currentIndex++;
            // Wraps around; with three entries, index 2 moves to 3 % 3 = 0.
            currentIndex %= activeObjects.Count;
            activeObjects[currentIndex].SetActive(true);
        }
    }
}
