/*
 * Drives the family tree screen: it swaps the world map camera for a dedicated family camera, then
 * fills fixed rows of portrait slots with relatives of a chosen focus person. UpdateFamilyTree
 * hides every slot, stores the focus person in shared state and calls Version2. Version2 gathers
 * candidates from the family's living and dead members plus the focus person's siblings and
 * children, buckets them by relationship, sorts each bucket with a comparer for that generation,
 * and places them into capped rows without showing anyone twice. GetPortraitFor then searches the
 * shown frames to find the portrait for a given individual.
 */
using UnityEngine;

using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// On Start it registers itself with the game's UI. ActivateFamilyTree and DeactivateFamilyTree
/// bracket the time the tree is visible, and UpdateFamilyTree only redraws in between.
/// </summary>
public class BetterFamilyTree : MonoBehaviour
{
    /// <summary>
    /// Enabled and made the current camera only while the tree is shown.
    /// </summary>
    public Camera familycam;
    public Texture2D[] malePortraits;
    public Texture2D[] femalePortraits;
    /// <summary>
    /// Loaded from the controlled player on the first update while active, and kept after
    /// deactivation; Start resets it to null, so anything reading it needs such an update to have
    /// run first.
    /// </summary>
    Family family;

    /// <summary>
    /// paterFamiliasFrame holds the focus person's couple and is the root that GetPortraitFor
    /// searches; playerParentsFrame is hidden in Start and only shown by ActivatePlayerParents.
    /// </summary>
    public PortraitCouple paterFamiliasFrame;
    public PortraitParents playerParentsFrame;
    public Text[] familyName;

    /// <summary>
    /// Found by name in Start, and looked up again on activation if that lookup returned null.
    /// </summary>
    GameObject directionalLight;
    Camera worldmapCam;
    /// <summary>
    /// Gates UpdateFamilyTree. ActivateFamilyTree sets it and DeactivateFamilyTree clears it.
    /// </summary>
    bool isActive;
    [Header("PortraitCouple References")]
    public PortraitCouple paterFamiliasPortraits;
    public PortraitCouple parentsPortraits;
    /// <summary>
    /// Row slots are filled in sorted order by Version2. The first row takes up to five people and
    /// the other three rows take up to six, so each list needs that many entries whenever that many
    /// candidates exist, or indexing by the slot counter runs past the end.
    /// </summary>
    public List<PortraitCouple> firstGenPortraits;
    public List<PortraitCouple> secondGenPortraits;
    public List<PortraitCouple> thirdGenPortraits;
    public List<PortraitCouple> fourthGenPortraits;

    /// <summary>
    /// Shared with the four comparers, which measure every relationship, family membership and heir
    /// check against this person.
    /// </summary>
    Individual currentFocusPerson;

    void Start()
    {
        // Publishes this instance on the game's UI object.
        GameController.instance.ui.familyTree = this;
        directionalLight = GameObject.Find("Directional Light");
        // The camera that is current at startup is kept so DeactivateFamilyTree can restore it.
        worldmapCam = CameraManager.CurrentCamera;
        family = null;
        playerParentsFrame.gameObject.SetActive(false);
    }

    public void ActivateFamilyTree()
    {
        // This must come before UpdateFamilyTree, which does nothing while inactive. The family is
        // also only loaded there, so the name loop below depends on this order.
        isActive = true;
        if (directionalLight == null)
        {
            directionalLight = GameObject.Find("Directional Light");
        }
        directionalLight.SetActive(true);
        RenderSettings.ambientIntensity = 0f;
        UpdateFamilyTree();

        // Every Text in familyName gets the same family name; an empty array skips the loop.
        for (int i = 0; i < familyName.Length; i++)
        {
            familyName[i].text = family.familyName;
        }

        // Enabling the family camera and making it current takes the view away from the world map
        // camera saved in Start.
        familycam.gameObject.SetActive(true);
        CameraManager.CurrentCamera = familycam;
    }

    public void UpdateFamilyTreeOLD()
    {
       
        if (isActive)
        {
            if (family == null)
            {
                family = GameController.instance.ControlledPlayer.GetComponent<Family>();
            }

            paterFamiliasFrame.Init(family.progenitor);
        }
        
    }

    /// <summary>
    /// Shows the player-parents frame and fills it from the family's progenitor, so family must
    /// already have been loaded by an update while active. With focus left true, the family camera
    /// also moves onto the player and parents.
    /// </summary>
    public void ActivatePlayerParents(bool focus = true)
    {

        playerParentsFrame.gameObject.SetActive(true);
        playerParentsFrame.Init(family.progenitor);
        if (focus == true)
        {
            familycam.GetComponent<familycamera>().FocusOnPlayerAndParents(false);
        }
    }

    /// <summary>
    /// Lets the player click the parents in the player-parents frame and highlights both;
    /// StopHighlightParents only turns the highlight off again.
    /// </summary>
    public void MakeParentsClickable()
    {
        playerParentsFrame.SetClickable();
        playerParentsFrame.SetHighlightFather(true);
        playerParentsFrame.SetHighlightMother(true);
    }

    /// <summary>
    /// Makes the player portrait in the player-parents frame clickable.
    /// </summary>
    public void MakePlayerClickable()
    {
        playerParentsFrame.SetPlayerClickable();
    }

    public void StopHighlightParents()
    {
        playerParentsFrame.SetHighlightFather(false);
        playerParentsFrame.SetHighlightMother(false);
    }

  

    /// <summary>
    /// Hands the view back to the world map camera captured in Start and hides the family camera.
    /// Later UpdateFamilyTree calls are ignored until the next activation.
    /// </summary>
    public void DeactivateFamilyTree()
    {
        directionalLight.SetActive(true);
        CameraManager.CurrentCamera = worldmapCam;

        familycam.gameObject.SetActive(false);
        isActive = false;
    }

    /// <summary>
    /// Finds the on-screen portrait for an individual. The three portraits of the player-parents
    /// frame are checked first, then the tree under paterFamiliasFrame is searched. Returns null
    /// when nothing matches.
    /// </summary>
    public Portrait GetPortraitFor(Individual individual)
    {
        if (playerParentsFrame.playerPortrait.individual == individual)
        {
            return playerParentsFrame.playerPortrait;
        }

        if (playerParentsFrame.spousePortrait.individual == individual)
        {
            return playerParentsFrame.spousePortrait;
        }

        if (playerParentsFrame.portrait.individual == individual)
        {
            return playerParentsFrame.portrait;
        }

        return GetPortraitFor(individual, paterFamiliasFrame);
    }

    /// <summary>
    /// Depth-first search: this couple's own two portraits first, then each child frame in list
    /// order, so the first match in that order is returned. A branch with no match yields null and
    /// the search moves on to the next sibling frame.
    /// </summary>
    Portrait GetPortraitFor(Individual individual, PortraitCouple couple)
    {
        if (couple.portrait.individual == individual)
        {
            return couple.portrait;
        }

        if (couple.spousePortrait.individual == individual)
        {
            return couple.spousePortrait;
        }

        foreach (PortraitCouple child in couple.childrenFrames)
        {
            Portrait p = GetPortraitFor(individual, child);

            if (p != null)
            {
                return p;
            }
        }

        return null;
    }

    /// <summary>
    /// Redraws all rows around focusPerson, or around the family's paterfamilias when no person is
    /// given.
    /// </summary>
    public void UpdateFamilyTree(Individual focusPerson = null)
    {
        if (isActive)
        {
            // Read from the controlled player's Family component only once; later updates reuse
            // it.
            if (family == null)
            {
                family = GameController.instance.ControlledPlayer.GetComponent<Family>();
            }

            if (focusPerson == null)
            {
                focusPerson = family.paterfamilias;
            }

            // Version2 sorts with the comparers, and they read this field, so it has to be set
            // first.
            currentFocusPerson = focusPerson;

            // Hiding every slot first clears anything the previous update showed for a focus
            // person with more relatives.
            DisableAllPortraits();

            Version2(focusPerson);
        }
    }

    /// <summary>
    /// Hides the head couple frame, the parents frame and every slot in all four generation rows.
    /// </summary>
    void DisableAllPortraits()
    {
        paterFamiliasPortraits.gameObject.SetActive(false);
        parentsPortraits.gameObject.SetActive(false);

        foreach (PortraitCouple p in firstGenPortraits)
        {
            p.gameObject.SetActive(false);
        }

        foreach (PortraitCouple p in secondGenPortraits)
        {
            p.gameObject.SetActive(false);
        }

        foreach (PortraitCouple p in thirdGenPortraits)
        {
            p.gameObject.SetActive(false);
        }

        foreach (PortraitCouple p in fourthGenPortraits)
        {
            p.gameObject.SetActive(false);
        }
    }

    void Version1(Individual focusPerson)
    {
        List<Individual> firstGenRelated = new List<Individual>();
        //well this is for siblings specifically. 
        if (focusPerson.father != null)
        {
            foreach (Individual i in focusPerson.father.children)
            {
                if (i != focusPerson)
                {
                    firstGenRelated.Add(i);
                }
            }
        }

        if (focusPerson.mother != null)
        {
            foreach (Individual i in focusPerson.mother.children)
            {
                if (!firstGenRelated.Contains(i) && i != focusPerson)
                {
                    firstGenRelated.Add(i);
                }
            }
        }

        int firstGenCount = firstGenRelated.Count;
        if (firstGenRelated.Count > 5)
        {
            firstGenCount = 5;
        }
        for (int i = 0; i < firstGenCount; i++)
        {
            firstGenPortraits[i].InitCouple( firstGenRelated[i]);
        }

        List<Individual> secondGenRelated = new List<Individual>();
      
        foreach (Individual i in focusPerson.children)
        {
            secondGenRelated.Add(i);
        }

        int secondGenCount = secondGenRelated.Count;
        if (secondGenRelated.Count > 6)
        {
            secondGenCount = 6;
        }
        for (int i = 0; i < secondGenCount; i++)
        {
            secondGenPortraits[i].InitCouple( secondGenRelated[i] );
        }
    }

    /// <summary>
    /// Builds the tree for focusPerson in three stages: gather candidates, bucket them by
    /// relationship, then place the sorted buckets into rows.
    /// </summary>
    void Version2(Individual focusPerson)
    {
        //filter these people into an order of importance.
        //assuming they're in the family tree, order means:
        //1-parents
        //2-brothers
        //3-sisters
        //4-male cousins
        //5-female cousins
        //SECOND GEN:
        //1-Daughters in the family
        //2-Nephews
        //3-nieces
        //THIRD GEN:
        //grandsons
        //FOURTH GEN:
        //greatgrandsons
        ReadOnlyCollection<Individual> FamilyMembers = family.FamilyMembers;
        // The candidate pool, in insertion order, is: living members, dead members, then siblings
        // through either parent, then the focus person's own children. The Contains checks keep
        // each person once, since siblings and children may already be family members.
        List<Individual> relatives = new List<Individual>();
        foreach (Individual use in FamilyMembers)
        {
            if (!relatives.Contains(use))
            {
                relatives.Add(use);
            }
        }
        foreach (Individual use in family.deadFamilyMembers)
        {
            if (!relatives.Contains(use))
            {
                relatives.Add(use);
            }
        }
        if (focusPerson.father != null)
        {
            foreach (Individual i in focusPerson.father.children)
            {
                if (!relatives.Contains(i))
                {
                    relatives.Add(i);
                }
            }
        }

        if (focusPerson.mother != null)
        {
            foreach (Individual i in focusPerson.mother.children)
            {
                if (!relatives.Contains(i))
                {
                    relatives.Add(i);
                }
            }
        }
        foreach (Individual i in focusPerson.children)
        {
            if (!relatives.Contains(i))
            {
                relatives.Add(i);
            }
        }

        List<Individual> relatedSet1 = new List<Individual>();
        List<Individual> relatedSet2 = new List<Individual>();
        List<Individual> relatedSet3 = new List<Individual>();
        List<Individual> relatedSet4real = new List<Individual>();
        // superloop records everyone already put into a bucket. Seeding it with the focus person,
        // their spouse and both parents keeps these people out of the generation rows, since they
        // get their own frames below.
        List<Individual> superloop = new List<Individual>();
        superloop.Add(focusPerson);
        superloop.Add(focusPerson.spouse);
        if(focusPerson.father != null)
        {
            superloop.Add(focusPerson.father);
        }

        if (focusPerson.mother != null)
        {
            superloop.Add(focusPerson.mother);
        }
        //actually sort all the others into appropiate lists
        foreach (Individual indiv in relatives)
        {
            // The candidate's relationship to the focus person picks its bucket. Siblings and
            // cousins go to relatedSet1. Children, in-laws, nephews and nieces go to relatedSet2.
            // Grandchildren go to relatedSet3, and great-grandchildren go to relatedSet4real.
            Relationship r = focusPerson.GetRelationshipOf(indiv);
            // Relationships outside the four groups below fall through every branch and are
            // dropped. Sons go into the second generation row, not here.
            if(r == Relationship.Related || r == Relationship.Grandmother || r == Relationship.Grandfather || r == Relationship.Mother || r == Relationship.Father)
            {
                //don't display. Shouldn't be here, since these guys are either not direct relatives, or part of 'focusPerson's branch'
            }else if (r == Relationship.Brother || r == Relationship.Sister || r == Relationship.CousinMale || r == Relationship.CousinFemale)
            {
                if (!superloop.Contains(indiv))
                {
                    relatedSet1.Add(indiv);
                    superloop.Add(indiv);
                }
            }else if (r == Relationship.Daughter || r == Relationship.DaughterInLaw || r == Relationship.Nephew || r == Relationship.Niece || r == Relationship.Son || r == Relationship.SonInLaw)
            {
                if (!superloop.Contains(indiv))
                {
                    relatedSet2.Add(indiv);
                    superloop.Add(indiv);
                }
            }else if(r == Relationship.Granddaughter || r == Relationship.Grandson)
            {
                if (!superloop.Contains(indiv))
                {
                    relatedSet3.Add(indiv);
                    superloop.Add(indiv);
                }
            }else if(r == Relationship.GreatGranddaughter || r == Relationship.GreatGrandson)
            {
                if (!superloop.Contains(indiv))
                {
                    relatedSet4real.Add(indiv);
                    superloop.Add(indiv);
                }
            }
        }

        //prioneer - other brother -sister - cousins
        relatedSet1.Sort(CompareRelationFirstGen);
        relatedSet2.Sort(CompareRelationSecondGen);
        relatedSet3.Sort(CompareRelationThirdGen);
        relatedSet4real.Sort(CompareRelationFourthGen);

        // Despite its name, firstGenRelated tracks everyone already drawn in any of the four rows.
        // It starts with the focus person, their spouse and their parents, so none of them
        // reappears as a relative or as a relative's spouse.
        List<Individual> firstGenRelated = new List<Individual>();

        // The focus person fills the head couple frame, and their parents fill the parents frame.
        paterFamiliasFrame.InitCouple(focusPerson);
        firstGenRelated.Add(focusPerson);
        if (focusPerson.spouse != null)
            firstGenRelated.Add(focusPerson.spouse);
        parentsPortraits.InitParents(focusPerson);
        if(focusPerson.father != null)
            firstGenRelated.Add(focusPerson.father);
        if (focusPerson.mother != null)
            firstGenRelated.Add(focusPerson.mother);

        // The first row has five slots. j walks the sorted bucket while realcount counts filled
        // slots, so a person skipped as already drawn uses no slot and the loop can reach further
        // down the list.
        int firstGenCount = relatedSet1.Count;
        if (firstGenCount > 5)
        {
            firstGenCount = 5;
        }
        int realcount = 0;
        for (int j = 0; realcount < firstGenCount && j < relatedSet1.Count; j++)
        {
            if (!firstGenRelated.Contains(relatedSet1[j]))
            {
                firstGenRelated.Add(relatedSet1[j]);
                // A relative whose spouse is not yet drawn is shown as a couple, and the spouse is
                // marked as drawn. If the spouse is already on the tree, for example as the focus
                // person or as a relative placed earlier, only this relative is drawn, with
                // InitSolo. An unmarried relative also goes through InitCouple.
                if (relatedSet1[j].spouse != null)
                {
                    if (!firstGenRelated.Contains(relatedSet1[j].spouse))
                    {
                        firstGenRelated.Add(relatedSet1[j].spouse);
                        firstGenPortraits[realcount].InitCouple(relatedSet1[j]);
                    }
                    else
                    {
                        firstGenPortraits[realcount].InitSolo(relatedSet1[j]);
                    }
                }
                else
                {
                    firstGenPortraits[realcount].InitCouple(relatedSet1[j]);
                }
                realcount++;
            }
        }

        // The second row works the same way with six slots. Example: the bucket sorts to Son S,
        // unmarried Daughter D, then DaughterInLaw W, who is S's wife. S takes slot 0 as a couple
        // and marks W as drawn. D takes slot 1. When j reaches W she is skipped, so realcount2
        // stays at 2.
        int secondGenCount = relatedSet2.Count;
        if (secondGenCount > 6)
        {
            secondGenCount = 6;
        }
        int realcount2 = 0;
        for (int j = 0; realcount2 < secondGenCount && j < relatedSet2.Count; j++)
        {
            if (!firstGenRelated.Contains(relatedSet2[j]))
            {
                firstGenRelated.Add(relatedSet2[j]);
                if (relatedSet2[j].spouse != null)
                {
                    if (!firstGenRelated.Contains(relatedSet2[j].spouse))
                    {
                        firstGenRelated.Add(relatedSet2[j].spouse);
                        secondGenPortraits[realcount2].InitCouple(relatedSet2[j]);
                    }
                    else {
                        secondGenPortraits[realcount2].InitSolo(relatedSet2[j]);
                    }
                }
                else
                {
                    secondGenPortraits[realcount2].InitCouple(relatedSet2[j]);
                }
                realcount2++;
            }
        }

        // Third row: grandchildren, up to six slots, placed the same way.
        int thirdGenCount = relatedSet3.Count;
        if (thirdGenCount > 6)
        {
            thirdGenCount = 6;
        }
        int realcount3 = 0;
        for (int j = 0; realcount3 < thirdGenCount && j < relatedSet3.Count; j++)
        {
            if (!firstGenRelated.Contains(relatedSet3[j]))
            {
                firstGenRelated.Add(relatedSet3[j]);
                if (relatedSet3[j].spouse != null)
                { 
                    if (!firstGenRelated.Contains(relatedSet3[j].spouse))
                    {
                        firstGenRelated.Add(relatedSet3[j].spouse);
                        thirdGenPortraits[realcount3].InitCouple(relatedSet3[j]);
                    }
                    else {
                        thirdGenPortraits[realcount3].InitSolo(relatedSet3[j]);
                    }
                }
                else
                {
                    thirdGenPortraits[realcount3].InitCouple(relatedSet3[j]);
                }
                realcount3++;
            }
        }

        // Fourth row: great-grandchildren, up to six slots, placed the same way.
        int fourthGenCount = relatedSet4real.Count;
        if (fourthGenCount > 6)
        {
            fourthGenCount = 6;
        }

        int realcount4 = 0;
        for (int j = 0; realcount4 < fourthGenCount && j < relatedSet4real.Count; j++)
        {
            if (!firstGenRelated.Contains(relatedSet4real[j]))
            {
                firstGenRelated.Add(relatedSet4real[j]);
                if (relatedSet4real[j].spouse != null)
                {
                    if (!firstGenRelated.Contains(relatedSet4real[j].spouse))
                    {
                        firstGenRelated.Add(relatedSet4real[j].spouse);
                        fourthGenPortraits[realcount4].InitCouple(relatedSet4real[j]);
                    }
                    else {
                        fourthGenPortraits[realcount4].InitSolo(relatedSet4real[j]);
                    }
                }
                else
                {
                        fourthGenPortraits[realcount4].InitCouple(relatedSet4real[j]);
                }
                realcount4++;
            }
        }
    }

    /// <summary>
    /// Comparison for List.Sort, where a negative result puts indiv1 first. The tiers are checked
    /// in order, and the first that separates the two decides: living before dead, the focus
    /// person's family before outsiders, the current heir first, then Brother, Sister, CousinMale,
    /// CousinFemale. Example: a living Sister compared with a dead Brother returns -1 at the first
    /// tier, so she sorts ahead even though brothers rank higher.
    /// </summary>
    int CompareRelationFirstGen(Individual indiv1, Individual indiv2)
    {
        if(indiv1 == indiv2)
        {
            return 0;
        }

        if((!indiv1.dead && !indiv2.dead) || (indiv1.dead && indiv2.dead))
        {
            //Continue to family comparison
        }else if(indiv1.dead && !indiv2.dead)
        {
            //send down dead people
            return 1;
        }else if(!indiv1.dead && indiv2.dead)
        {
            //send down dead people
            return -1;
        }

       

        // When both are in the focus person's family, or both are outside it, this tier ties and
        // the heir check decides.
        if((indiv1.family == currentFocusPerson.family && indiv2.family == currentFocusPerson.family )|| (indiv1.family != currentFocusPerson.family && indiv2.family != currentFocusPerson.family))
        {
            //Continue to check relationships
        }else if(indiv1.family == currentFocusPerson.family && indiv2.family != currentFocusPerson.family)
        {
            return -1;
        }else if(indiv1.family != currentFocusPerson.family && indiv2.family == currentFocusPerson.family)
        {
            return 1;
        }

        // The heir comes from the focus person's family and is fetched again on every comparison;
        // whichever of the two is the heir sorts first.
        if (currentFocusPerson.family.GetCurrentHeir() == indiv1)
        {
            return -1;
        }

        if (currentFocusPerson.family.GetCurrentHeir() == indiv2)
        {
            return 1;
        }
        
        // Relationships are taken from the focus person's point of view, the same way Version2
        // bucketed them.
        Relationship indiv1Rel = currentFocusPerson.GetRelationshipOf(indiv1);
        Relationship indiv2Rel = currentFocusPerson.GetRelationshipOf(indiv2);

        if(indiv1Rel == indiv2Rel)
        {
            return 0;
        }

        if(indiv1Rel == Relationship.Brother)
        {
            return -1;
        }

        if (indiv1Rel == Relationship.Sister)
        {
            if(indiv2Rel == Relationship.Brother)
            {
                return 1;
            }

            return -1;
        }

        if (indiv1Rel == Relationship.CousinMale)
        {
            if (indiv2Rel == Relationship.CousinFemale)
            {
                return -1;
            }

            return 1;
        }

        if (indiv1Rel == Relationship.CousinFemale)
        {
            return 1;
        }

        return 1;
    }

    /// <summary>
    /// Second-row comparison. It uses the same living, family and heir tiers as the first-row
    /// comparer, then the relationship ranking below.
    /// </summary>
    int CompareRelationSecondGen(Individual indiv1, Individual indiv2)
    {
        //get these guys out of the way
        if (indiv1 == indiv2)
        {
            return 0;
        }

        if ((!indiv1.dead && !indiv2.dead) || (indiv1.dead && indiv2.dead))
        {
            //Continue to family comparison
        }
        else if (indiv1.dead && !indiv2.dead)
        {
            //send down dead people
            return 1;
        }
        else if (!indiv1.dead && indiv2.dead)
        {
            //send down dead people
            return -1;
        }
        if ((indiv1.family == currentFocusPerson.family && indiv2.family == currentFocusPerson.family) || (indiv1.family != currentFocusPerson.family && indiv2.family != currentFocusPerson.family))
        {
            //continue to check relationships
        }
        else if (indiv1.family == currentFocusPerson.family && indiv2.family != currentFocusPerson.family)
        {
            return -1;
        }
        else if (indiv1.family != currentFocusPerson.family && indiv2.family == currentFocusPerson.family)
        {
            return 1;
        }

        if (currentFocusPerson.family.GetCurrentHeir() == indiv1)
        {
            return -1;
        }

        if (currentFocusPerson.family.GetCurrentHeir() == indiv2)
        {
            return 1;
        }

        // The ranking here is Son, then Daughter, then Nephew, then Niece, then SonInLaw, then
        // DaughterInLaw.
        Relationship indiv1Rel = currentFocusPerson.GetRelationshipOf(indiv1);
        Relationship indiv2Rel = currentFocusPerson.GetRelationshipOf(indiv2);

        if (indiv1Rel == indiv2Rel)
        {
            return 0;
        }

        if (indiv1Rel == Relationship.Son)
        {
            return -1;
        }

        if (indiv1Rel == Relationship.Daughter)
        {
            if (indiv2Rel == Relationship.Son)
            {
                return 1;
            }

            return -1;
        }

        if (indiv1Rel == Relationship.Nephew)
        {
            if (indiv2Rel == Relationship.Son || indiv2Rel == Relationship.Daughter)
            {
                return 1;
            }

            return -1;
        }

        if (indiv1Rel == Relationship.Niece)
        {
            if (indiv2Rel == Relationship.SonInLaw || indiv2Rel == Relationship.DaughterInLaw)
            {
                return -1;
            }

            return 1;
        }

        if (indiv1Rel == Relationship.SonInLaw)
        {
            if (indiv2Rel == Relationship.DaughterInLaw)
            {
                return -1;
            }

            return 1;
        }

        if (indiv1Rel == Relationship.DaughterInLaw)
        {
            return 1;
        }

        // Reached when indiv1's relationship is none of the six ranked ones. The pair is logged
        // and treated as equal.
        Debug.LogError("Didn't catch relation!" + indiv1.CompleteName + " " + indiv1Rel.ToString() + ".   " + indiv2.CompleteName + " "+ indiv2Rel.ToString());
        return 0;
    }

    /// <summary>
    /// Third-row comparison. It uses the same first three tiers, then ranks Grandson before
    /// Granddaughter.
    /// </summary>
    int CompareRelationThirdGen(Individual indiv1, Individual indiv2)
    {
        //get these guys out of the way
        if (indiv1 == indiv2)
        {
            return 0;
        }

        if ((!indiv1.dead && !indiv2.dead) || (indiv1.dead && indiv2.dead))
        {
            //Continue to family comparison
        }
        else if (indiv1.dead && !indiv2.dead)
        {
            //send down dead people
            return 1;
        }
        else if (!indiv1.dead && indiv2.dead)
        {
            //send down dead people
            return -1;
        }
        if ((indiv1.family == currentFocusPerson.family && indiv2.family == currentFocusPerson.family) || (indiv1.family != currentFocusPerson.family && indiv2.family != currentFocusPerson.family))
        {
            //continue to check relationships
        }
        else if (indiv1.family == currentFocusPerson.family && indiv2.family != currentFocusPerson.family)
        {
            return -1;
        }
        else if (indiv1.family != currentFocusPerson.family && indiv2.family == currentFocusPerson.family)
        {
            return 1;
        }

        if (currentFocusPerson.family.GetCurrentHeir() == indiv1)
        {
            return -1;
        }

        if (currentFocusPerson.family.GetCurrentHeir() == indiv2)
        {
            return 1;
        }
      
        Relationship indiv1Rel = currentFocusPerson.GetRelationshipOf(indiv1);
        Relationship indiv2Rel = currentFocusPerson.GetRelationshipOf(indiv2);

        if (indiv1Rel == indiv2Rel)
        {
            return 0;
        }

        if(indiv1Rel == Relationship.Grandson)
        {
            return -1;
        }

        if (indiv1Rel == Relationship.Granddaughter)
        {
            return 1;
        }

        return 1;
    }

    /// <summary>
    /// Fourth-row comparison. It uses the same first three tiers, then ranks GreatGrandson before
    /// GreatGranddaughter.
    /// </summary>
    int CompareRelationFourthGen(Individual indiv1, Individual indiv2)
    {
        //get these guys out of the way
        if (indiv1 == indiv2)
        {
            return 0;
        }

        if ((!indiv1.dead && !indiv2.dead) || (indiv1.dead && indiv2.dead))
        {
            //Continue to family comparison
        }
        else if (indiv1.dead && !indiv2.dead)
        {
            //send down dead people
            return 1;
        }
        else if (!indiv1.dead && indiv2.dead)
        {
            //send down dead people
            return -1;
        }
        if ((indiv1.family == currentFocusPerson.family && indiv2.family == currentFocusPerson.family) || (indiv1.family != currentFocusPerson.family && indiv2.family != currentFocusPerson.family))
        {
            //continue to check relationships
        }
        else if (indiv1.family == currentFocusPerson.family && indiv2.family != currentFocusPerson.family)
        {
            return -1;
        }
        else if (indiv1.family != currentFocusPerson.family && indiv2.family == currentFocusPerson.family)
        {
            return 1;
        }

        if (currentFocusPerson.family.GetCurrentHeir() == indiv1)
        {
            return -1;
        }

        if (currentFocusPerson.family.GetCurrentHeir() == indiv2)
        {
            return 1;
        }
     
        Relationship indiv1Rel = currentFocusPerson.GetRelationshipOf(indiv1);
        Relationship indiv2Rel = currentFocusPerson.GetRelationshipOf(indiv2);

        if (indiv1Rel == indiv2Rel)
        {
            return 0;
        }

        if (indiv1Rel == Relationship.GreatGrandson)
        {
            return -1;
        }

        if (indiv1Rel == Relationship.GreatGranddaughter)
        {
            return 1;
        }

        return 1;
    }
}
