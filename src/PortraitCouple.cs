/*
 * Draws one node of a family tree: a person, their living spouse and, through Init, their children
 * in nested PortraitCouple frames that set up their own children in turn. InitCouple, InitSolo and
 * InitParents fill only this node and leave childrenFrames untouched.
 */
using UnityEngine;

public class PortraitCouple : MonoBehaviour
{
    public Portrait portrait;
    public Portrait spousePortrait;
    public PortraitCouple[] childrenFrames;

    public void Init(Individual individual)
    {
        portrait.Init(individual);

        if (individual.spouse != null && ! individual.spouse.dead)
        {
            spousePortrait.gameObject.SetActive(true);
            spousePortrait.Init(individual.spouse);
        }
        else
        {
            spousePortrait.gameObject.SetActive(false);
        }

        // All child frames are hidden first, so frames left over from a previous person do not
        // stay visible.
        foreach (PortraitCouple pc in childrenFrames)
        {
            pc.gameObject.SetActive(false);
        }

        int c = 0;

        for (int i = 0; i < individual.children.Count; i++)
        {
			// Children who belong to another family are skipped and take no frame, and c counts
			// only the frames in use. With three frames and five children in this family, the
			// first three are shown and the loop stops.
			if(individual.children[i].family != individual.family) continue;
            if (c < childrenFrames.Length)
            {
                childrenFrames[c].gameObject.SetActive(true);
                // This call recurses, so each child's descendants are laid out in that child's own
                // frames.
                childrenFrames[c].Init(individual.children[i]);
                c++;
            }
            else
            {
                Debug.Log("Du hast mehr Kinder als Bilderrahmen, kaufe weitere mit Hansetoken");
                break;
            }
        }
    }


    public void InitCouple(Individual individual)
    {
        gameObject.SetActive(true);
        
        portrait.Init(individual);

        if (individual.spouse != null && !individual.spouse.dead)
        {
            spousePortrait.gameObject.SetActive(true);
            spousePortrait.Init(individual.spouse);
        }
        else
        {
            spousePortrait.gameObject.SetActive(false);
        }
    }


    public void InitSolo(Individual individual)
    {
        gameObject.SetActive(true);
        spousePortrait.gameObject.SetActive(false);
        portrait.Init(individual);
    }

    /// <summary>
    /// The father goes in the main slot and the mother in the spouse slot; a missing parent hides
    /// its slot.
    /// </summary>
    public void InitParents(Individual individual)
    {
        gameObject.SetActive(true);
        if (individual.father != null)
        {
            portrait.EnableAndInit(individual.father);
        }
        else
        {
            portrait.gameObject.SetActive(false);
        }
        if (individual.mother != null)
        {
            spousePortrait.EnableAndInit(individual.mother);
        }
        else
        {
            spousePortrait.gameObject.SetActive(false);
        }
    }
}
