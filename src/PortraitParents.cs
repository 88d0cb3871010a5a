/*
 * Stages the progenitor's parents as a pair of portraits, together with death pictures,
 * highlights, a letter scroll and a player portrait for a later reveal. Init makes up deceased
 * parents when the progenitor has none and picks parent portrait IDs that differ from the
 * progenitor's. It leaves the parent portraits unclickable and everything unhighlighted.
 * SetClickable and SetPlayerClickable then enable interaction step by step. KillParents runs its
 * body only once: it swaps the parent portraits for the player's and removes the parents from the
 * player family.
 */
using UnityEngine;

public class PortraitParents : MonoBehaviour
{
    /// <summary>
    /// There are two candidate portrait IDs per parent; Init uses the second one only when the
    /// progenitor's own ID equals the first.
    /// </summary>
    public int portraitIDFather1;
    public int portraitIDFather2;
    public int portraitIDMother1;
    public int portraitIDMother2;

    public GameObject fatherDead;
    public GameObject motherDead;
    public MeshRenderer fatherDeadPicture;
    public MeshRenderer motherDeadPicture;
    
    public Portrait portrait;
	public Portrait spousePortrait;
    public Portrait playerPortrait;
    public GameObject letterScroll;
    public GameObject particles;
    public GameObject highLightFather;
    public GameObject highLightMother;
    public GameObject highLightPlayer;
    
    public TextMesh fatherName;
    public TextMesh motherName;

    private Individual mother;
    private Individual father;
    /// <summary>
    /// Guards KillParents so that its removals happen only once.
    /// </summary>
    private bool parentsDead = false;
	
	
	public GameObject normalParentsPortraitsDisabler;

    public void Init(Individual progenitor)
    {
        playerPortrait.gameObject.SetActive(false);

        // Parents are made up only when the progenitor has neither father nor mother; if just one
        // is set, the existing pair is used as it is.
        if (progenitor.father == null && progenitor.mother == null)
        {
            mother = new Individual(false, progenitor.currentLocation, null, null, false, factions._num);
            // Ages are in months: (52 * 12) + 12 = 636 gives 53 years, and the father's (67 * 12)
            // + 12 = 816 gives 68 years.
            mother.age = (52 * 12) + 12;
            mother.portraitID = 0;
            mother.male = false;
            mother.name = Family.GetRandomFirstName(false, progenitor.faction);
            
            father = new Individual(true, progenitor.currentLocation, null, null, false, factions._num);
            father.age = (67 * 12) + 12;
            father.portraitID = 0;
            father.name = Family.GetRandomFirstName(true, progenitor.faction);
            father.male = true;
            father.faction = progenitor.faction;
            // Both die before being married and linked to the progenitor; only the father is added
            // to the family.
            father.Die(null);
            mother.Die(null);

            father.family = progenitor.family;
            father.Marry(mother, true,false);
            progenitor.father = father;
            progenitor.mother = mother;
            mother.children.Add(progenitor);
            father.children.Add(progenitor);
            progenitor.family.AddFamilyMember(father);
        }
        else
        {
            mother = progenitor.mother;
            father = progenitor.father;
        }
		

		
        // A male progenitor with portraitIDFather1 gets a father with portraitIDFather2; otherwise
        // the father takes portraitIDFather1. Mothers follow the same rule against female
        // progenitors.
        if (progenitor.male && progenitor.portraitID == portraitIDFather1)
        {
            SetFather2();
        }
        else
        {
            SetFather1();
        }

        if (! progenitor.male && progenitor.portraitID == portraitIDMother1)
        {
            SetMother2();
        }
        else
        {
            SetMother1();
        }

        // The parent portraits start unclickable; SetClickable turns their colliders on later.
        portrait.GetComponent<Collider>().enabled = false;
		spousePortrait.GetComponent<Collider>().enabled = false;
        playerPortrait.gameObject.SetActive(false);
        portrait.Init(father);
		spousePortrait.Init(mother);
        letterScroll.SetActive(false);
        // The death pictures are loaded by portrait ID; for example, a father with ID 3 uses
        // Portraits/male/m3dead.
        fatherDeadPicture.material.mainTexture = Resources.Load("Portraits/male/m" + father.portraitID + "dead") as Texture;
        motherDeadPicture.material.mainTexture = Resources.Load("Portraits/female/w" + mother.portraitID + "dead") as Texture;
        fatherDead.SetActive(false);
        motherDead.SetActive(false);

		normalParentsPortraitsDisabler.SetActive(false);

        SetHighlightFather(false);
        SetHighlightMother(false);
        SetHighlightPlayer(false);
    }

    void SetFather1()
    {
        father.portraitID = portraitIDFather1;
    }

    void SetFather2()
    {
        father.portraitID = portraitIDFather2;
    }

    void SetMother1()
    {
        mother.portraitID = portraitIDMother1;
    }

    void SetMother2()
    {
        mother.portraitID = portraitIDMother2;
    }

    public void SetClickable()
    {
        portrait.GetComponent<Collider>().enabled = true;
		spousePortrait.GetComponent<Collider>().enabled = true;		
        letterScroll.SetActive(true);
    }

    public void SetPlayerClickable()
    {
        playerPortrait.GetComponent<Collider>().enabled = true;
        SetHighlightPlayer(true);
    }

    /// <summary>
    /// Removes the current paterfamilias's father and mother from the player family and refreshes
    /// the family dropdown. It then sets parentsDead, so repeated calls do nothing.
    /// </summary>
    public void KillParents()
    {
        if (!parentsDead)
        {
            playerPortrait.gameObject.SetActive(true);
            playerPortrait.GetComponent<Collider>().enabled = false;
            portrait.gameObject.SetActive(false);
            spousePortrait.gameObject.SetActive(false);
            letterScroll.SetActive(false);
            particles.SetActive(false);
            GameController.instance.playerFamily.RemoveFamilyMember(GameController.instance.playerFamily.paterfamilias.father);
            GameController.instance.playerFamily.RemoveFamilyMember(GameController.instance.playerFamily.paterfamilias.mother);
            StatusBar.instance.dropDownList.HardRefresh(DropDownListMode.FamilyMembers);
            parentsDead = true;
        }
    }

    public void SetHighlightFather(bool active)
    {
        highLightFather.SetActive(active);
    }

    public void SetHighlightMother(bool active)
    {
        highLightMother.SetActive(active);
    }

    public void SetHighlightPlayer(bool active)
    {
        highLightPlayer.SetActive(active);
    }
}
