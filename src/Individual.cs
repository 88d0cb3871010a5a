/*
 * Models one person in the family simulation: sex, age, parents, spouse, traits, job, location and
 * several countdowns. Construction picks sex, faction, name, portrait and traits, and seeds
 * marriage, pregnancy and illness timers from GameController.instance.familyConfig. Marry,
 * HaveAChildNonRandom, Die and RecallFromJob change this person together with linked objects
 * (spouse, family roster, town or ship) and then refresh UI windows. Marriage is routed so that
 * the man runs it. Child creation is routed to a living wife when a married man is asked.
 * GetRelationshipOf walks parent links and, for descendant roles, asks the other person and
 * inverts the answer.
 */
using UnityEngine;
using System.Collections.Generic;

public class Individual : SerializableNoMonoBehaviour
{
    #region Creation variables (don't save)

    /// <summary>
    /// HaveAChildNonRandom appends each new child here on the bearing parent and, if there is one,
    /// on her spouse.
    /// </summary>
    public List<Individual> children = new List<Individual>();

    #endregion

    #region Saved variables

    public string name;
    public bool male;
    public bool dead;
    public int age;
    public int mourningDuration;
    public int durationUntilMarriageSearch;

    public int durationUntilPregnancyCheck;
    public int durationUntilIllnessCheck;
    public int illnessDuration;
    public int illnessProtectionTime;
    /// <summary>
    /// Die sets this instead of killing a mayor, and then returns without marking the person dead.
    /// </summary>
    public bool waitsForDead;

    public Individual spouse;
    public Individual promisedSpouse;
    public Individual father;
    public Individual mother;

    public Family family;

    public bool oldestLivingDaughter;
    public Trait firstTrait;
    public Trait secondTrait;
    public factions faction;

    public Location currentLocation;

    public int portraitID;

    public int infertilityAge;

    /// <summary>
    /// HaveAChildNonRandom resets this to 0 when a child is created.
    /// </summary>
    public int pregnant;

    /// <summary>
    /// This public backing field bypasses the clamp and the achievement check in captainsPoints.
    /// </summary>
    public byte _captainsPoints = 3;
    public byte captainsPoints
    {
        get { return _captainsPoints; }
        // Values above 6 are stored as 6. For example, assigning 9 stores 6, and for a member of
        // the player family it also sets the six-captain-points achievement.
        set
        {
            _captainsPoints = value;
            if (_captainsPoints > 6)
                _captainsPoints = 6;

            if (_captainsPoints == 6 && family == GameController.instance.playerFamily)
                Achievements.instance.SetAchievement("ACHIEVEMENT_6_CAPTAINS_POINTS");
        }
    }

    public byte diplomaticPoints = 3;

    public Jobmode _jobMode;
    /// <summary>
    /// Every assignment, including Jobmode.none, first moves a jobless spouse along. It then starts
    /// a cooldown for the job being entered: now + numMonthsBetweenSameJobAfterRecall[job] *
    /// secondsMonth. For example, 2 months at 30 s per month gives TotalTime + 60.
    /// </summary>
    public Jobmode jobMode
    {
        get
        {
            return _jobMode;
        }
        set
        {
            _jobMode = value;
            SpouseFollowLocation();
            canNotTakeJobBefore[(int)jobMode] = GameController.instance.TotalTime + GameController.instance.generalConfig.numMonthsBetweenSameJobAfterRecall[(int)jobMode] * GameController.instance.generalConfig.secondsMonth;
        }
    }

    /// <summary>
    /// Indexed by (int)Jobmode, with one slot for each of the five job modes this class uses. Each
    /// slot holds the TotalTime before which that job can't be taken again.
    /// </summary>
    private double[] canNotTakeJobBefore = new double[5];
    /// <summary>
    /// Returns 0 once TotalTime has reached the stored limit. Otherwise it returns the remaining
    /// seconds divided by secondsMonth, which can be fractional: 45 s left with 30 s months gives
    /// 1.5.
    /// </summary>
    public double GetNumMonthsBeforeCanTakeJob(Jobmode job)
    {
        if (GameController.instance.TotalTime >= canNotTakeJobBefore[(int)job])
            return 0;
        else
            return (canNotTakeJobBefore[(int)job] - GameController.instance.TotalTime) / GameController.instance.generalConfig.secondsMonth;
    }

    /// <summary>
    /// General substanding increased for a family which married with this person
    /// </summary>
    public float substandingChangeForMarriage;

    #endregion

    #region Initialization

    /// <summary>
    /// Random sex, with no location and no parents.
    /// </summary>
    public Individual() : this(null, null, null) { }
    /// <summary>
    /// Random.value &gt; 0.5f picks the sex with roughly even odds.
    /// </summary>
    public Individual(Location _location, Individual _father = null, Individual _mother = null)
        : this(Random.value > 0.5f, _location, _father, _mother)
    {
    }
    /// <summary>
    /// Faction is chosen in this order: an explicit faction, then the mother's, then the father's,
    /// then a random one. A defaultPerson gets no traits and zero captain and diplomatic points.
    /// </summary>
    public Individual(bool _male, Location _location, Individual _father = null, Individual _mother = null, bool defaultPerson = false, factions _faction = factions._num)
    {
        male = _male;
        father = _father;
        mother = _mother;
        currentLocation = _location;
        // The int overload of Random.Range excludes its maximum, so the portrait is one of 0..9.
        portraitID = Random.Range(0, 10);

        if (_faction != factions._num)
        {
            faction = _faction;
        }
        else if (mother != null)
        {
            faction = mother.faction;
        }
        else if (father != null)
        {
            faction = father.faction;
        }
        else
        {
            // Because the int maximum is excluded, this picks one of the first six faction values.
            faction = (factions)Random.Range(0, 6);
        }

        FamilyConfig _config = GameController.instance.familyConfig;
        // The first name depends on faction, so faction has to be settled before this call.
        name = Family.GetRandomFirstName(male, faction);

        // Only women get a pregnancy check timer and an infertility age.
        if (!male)
        {
            durationUntilPregnancyCheck = _config.pregnancyPauseCheck.GetRandom();
            infertilityAge = _config.maximumPregnancyAge.GetRandom();
        }

        // This goes through the jobMode setter, so it needs GameController.instance.generalConfig
        // and also starts a cooldown on the none slot. spouse is still null here, so
        // SpouseFollowLocation returns at once.
        jobMode = Jobmode.none;

        if (male)
            durationUntilMarriageSearch = _config.maleMarriageStartAge.GetRandom();
        else
            durationUntilMarriageSearch = _config.femaleMinimumMarriageStartAge;

        // The first illness check comes after 0..11 steps.
        durationUntilIllnessCheck = Random.Range(0, 12);

        if (defaultPerson)
        {
            firstTrait = Trait.None;
            secondTrait = Trait.None;

            // Goes through the setter, which stores 0.
            captainsPoints = 0;
            diplomaticPoints = 0;
        }
        else
        {
            SetTraits();
        }
    }

    #endregion

    #region Getter and Setter

    public string CompleteName
    {
        get
        {
            string nameWithFamilyName = name;
            if (family != null)
                nameWithFamilyName += " " + family.familyName;

            return nameWithFamilyName;
        }
    }

    /// <summary>
    /// Generation 0 returns this person. Each higher generation recurses one level up, father's
    /// side before mother's, and skips unknown parents. Generation 2 therefore yields up to four
    /// grandparents: father's father, father's mother, mother's father, mother's mother.
    /// </summary>
    public List<Individual> GetAncestors(int generation)
    {
        List<Individual> list = new List<Individual>();
        if (generation == 0)
            list.Add(this);
        else
        {
            if (father != null)
                list.AddRange(father.GetAncestors(generation - 1));
            if (mother != null)
                list.AddRange(mother.GetAncestors(generation - 1));
        }
        return list;
    }

    #endregion

    #region Traits and Skills

    public bool HasTrait(Trait trait)
    {
        return firstTrait == trait || secondTrait == trait;
    }

    /// <summary>
    /// The first trait comes from the even values 0..18 and the second from the odd values 1..19.
    /// The index used for the first trait is removed before the second is drawn. For example, index
    /// 3 gives first trait 6 and rules out 7 for the second, so the pair 2k and 2k+1 never occurs
    /// together.
    /// </summary>
    private void SetTraits()
    {
        List<int> temp = new List<int>();
        for (int i = 0; i < 10; i++)
            temp.Add(i);

        int _random = Random.Range(0, 10);
        firstTrait = (Trait)((temp[_random]) * 2);
        temp.RemoveAt(_random);

        _random = Random.Range(0, 9);
        secondTrait = (Trait)((temp[_random]) * 2 + 1);
        temp.RemoveAt(_random);
    }

    #endregion

    #region Family actions

    /// <summary>
    /// A person without a family counts as adult. Otherwise age is compared with the family's own
    /// config.
    /// </summary>
    public bool IsAdult()
    {
        if (family == null)
            return true;

        return age >= family.familyConfig.majorityAge;
    }

    /// <summary>
    /// When called on a woman with autoMarryToMaleFamily, the call is forwarded to the man. The
    /// spouse then joins the man's family, takes his faction and loses any job. calledInSimulate
    /// skips adding the spouse to the family roster.
    /// </summary>
    public void Marry(Individual _spouse, bool autoMarryToMaleFamily = true, bool calledInSimulate = false)
    {
        if (this == GameController.instance.startCharacter)
            MissionManager.instance.OnMissionEvent(new MissionEventMarrySpouse());

        if (autoMarryToMaleFamily && !male)
        {
            _spouse.Marry(this, true, calledInSimulate);
            return;
        }

        spouse = _spouse;
        // Saved before spouse.family is overwritten, so the old family can still drop the spouse
        // and re-check its heir.
        Family _spouseFormerFamily = spouse.family;
        spouse.family = family;
        spouse.faction = faction;
        // Runs after the family change, so a recalled spouse is sent to the new family's hometown.
        spouse.RecallFromJob();
        spouse.spouse = this;

        if (_spouseFormerFamily != null)
        {
            _spouseFormerFamily.RemoveFamilyMember(spouse);
            _spouseFormerFamily.CheckHeir(spouse);
        }

        if (family != null && !calledInSimulate)
            family.AddFamilyMember(spouse);

        // RecallFromJob leaves a mayor in office. The governed town is found by scanning all towns
        // and is switched to the mayor's new faction. Its crest and the town lists are then
        // refreshed.
        if (spouse.jobMode == Jobmode.mayor)
        {
            Town _town = null;
            foreach (Transform town in TownManager.instance.allTowns)
            {
                Town _temp = town.gameObject.GetComponent<Town>();
                if (_temp.mayor == spouse)
                {
                    _town = _temp;
                    break;
                }
            }

            if (_town != null)
            {
                _town.Council.CouncilTownData.Faction = _town.mayor.faction;
                _town.townCrest.SetTown(_town);
                GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.Towns);
                GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.Hanse);
                GameController.instance.ui.CheckTownMenuForTownDataChange(_town);
            }
        }
        else
        {
            // The spouse was just recalled, so this normally moves them to this person's location.
            SpouseFollowLocation();
        }

        GameController.instance.ui.individualView.marriageScreen.UpdateWindow();
    }

    public Individual HaveAChild(bool calledInSimulate = false)
    {
        return HaveAChildNonRandom(Random.value > 0.5f, calledInSimulate);
    }

    /// <summary>
    /// A married man with a living wife forwards the call to her. Otherwise this person is recorded
    /// as the child's mother and spouse as the father.
    /// </summary>
    public Individual HaveAChildNonRandom(bool _male, bool calledInSimulate = false)
    {
        //var spouse to prevent assigning father as spouse to existing daughters
        if (male && spouse != null && !spouse.dead)
            return spouse.HaveAChildNonRandom(_male, calledInSimulate);

        // The child starts at the current location. Its faction comes from this person as mother,
        // because the constructor prefers the mother's faction.
        Individual child = new Individual(_male, currentLocation, spouse, this);
        children.Add(child);
        if (spouse != null)
            spouse.children.Add(child);

        if (family != null)
        {
            child.family = family;
            if (!calledInSimulate)
                family.AddFamilyMember(child);
        }
        pregnant = 0;
        return child;
    }

    /// <summary>
    /// Set variables of person if it dies
    /// </summary>
    public void Die(Individual opponentInBattle = null)
    {
        // Dying a second time only logs. A mayor isn't killed here: waitsForDead is set and the
        // call returns without marking the person dead.
        if (!dead)
        {
            //Wait until all jobs are finished
            if (jobMode == Jobmode.mayor)
            {
                waitsForDead = true;
                return;
            }

            // Clears any captain, agent or candidate post and sends the person home before they
            // are marked dead.
            RecallFromJob();
            dead = true;

            // The survivor starts mourning and loses the link. This person's own spouse field is
            // left pointing at the survivor.
            if (spouse != null)
            {
                spouse.mourningDuration = GameController.instance.familyConfig.mourningDuration.GetRandom();
                spouse.spouse = null;
            }

            // The family roster is updated in order: the member is removed, added to the dead
            // list, the heir is re-checked and the death message is sent.
            if (family != null)
            {
                family.RemoveFamilyMember(this);
                family.deadFamilyMembers.Add(this);
                family.CheckHeir(this);
                family.DeadMessage(this, opponentInBattle);
            }

            if (GameController.instance.ui.currentSelectedIndividual == this)
                GameController.instance.ui.individualView.UpdateWindow();

            GameController.instance.ui.individualView.marriageScreen.UpdateWindow();
            GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.FamilyMembers);
        }
        else
            Debug.Log("No undead People!");
    }

    /// <summary>
    /// Recalls from a job
    /// </summary>
    /// <param name="force">If true the person is also recalled when having no job or being mayor</param>
    public bool RecallFromJob(bool force = false)
    {
        // Expects currentLocation to be the ship for a captain, and the town for a commercial
        // agent or mayor candidate.
        if (jobMode == Jobmode.captain)
        {
            currentLocation.GetShip().Captain = null;
            GameController.instance.ui.convoyMenu.UpdateCommander();
        }
        else if (jobMode == Jobmode.commercialAgent)
        {
            currentLocation.GetTown().RemoveTradeCommercialAgent(family);
        }
        else if (jobMode == Jobmode.mayorCandidate)
        {
            currentLocation.GetTown().mayorCandidate = null;
        }

        // Without force, only a real job other than mayor is cleared. The setter starts the none
        // cooldown and moves the spouse once. The second SpouseFollowLocation runs after the move
        // home, so a jobless spouse ends up in the hometown too.
        if ((jobMode != Jobmode.none && jobMode != Jobmode.mayor) || force)
        {
            jobMode = Jobmode.none;
            if (family != null)
                currentLocation = new Location(family.hometown);

            SpouseFollowLocation();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks the location of the current spouse
    /// </summary>
    private void SpouseFollowLocation()
    {
        // Only a jobless spouse is moved. The spouse shares the same Location object. If this
        // person is not in a town, the spouse goes to the family hometown instead, which needs
        // family to be set.
        if (spouse == null)
            return;

        if (spouse.jobMode == Jobmode.none)
        {
            spouse.currentLocation = currentLocation;

            if (spouse.currentLocation.GetTown() == null)
                spouse.currentLocation = new Location(family.hometown);
        }
    }

    /// <summary>
    /// Checks run in a fixed order and the first match wins. Siblings share at least one known
    /// parent. In-laws are only a child's spouse. An uncle or aunt shares a parent with one of this
    /// person's parents. A cousin is found by asking whether this person's mother is the other's
    /// aunt, or this person's father is the other's uncle.
    /// </summary>
    public Relationship GetRelationshipOf(Individual secondIndividual, bool selfcalled = false)
    {
        if (secondIndividual == this)
            return Relationship.Self;

        if (secondIndividual == spouse)
            return Relationship.Spouse;
        if (secondIndividual == mother)
            return Relationship.Mother;
        if (secondIndividual == father)
            return Relationship.Father;
        if ((father != null && secondIndividual.father == father) || (mother != null && secondIndividual.mother == mother))
        {
            if (secondIndividual.male)
                return Relationship.Brother;
            else
                return Relationship.Sister;
        }
        if (secondIndividual.spouse != null)
        {
            if (secondIndividual.spouse.father == this || secondIndividual.spouse.mother == this)
            {
                if (secondIndividual.male)
                    return Relationship.SonInLaw;
                else
                    return Relationship.DaughterInLaw;
            }
        }
        if ((mother != null && secondIndividual.father != null && secondIndividual.father == mother.father) || (father != null && secondIndividual.father != null && secondIndividual.father == father.father) ||
            (mother != null && secondIndividual.mother != null && secondIndividual.mother == mother.mother) || (father != null && secondIndividual.mother != null && secondIndividual.mother == father.mother))
        {
            if (secondIndividual.male)
                return Relationship.Uncle;
            else
                return Relationship.Aunt;
        }
        if ((mother != null && secondIndividual.GetRelationshipOf(mother, true) == Relationship.Aunt) || (father != null && secondIndividual.GetRelationshipOf(father, true) == Relationship.Uncle))
        {
            if (secondIndividual.male)
                return Relationship.CousinMale;
            else
                return Relationship.CousinFemale;
        }
        if ((mother != null && secondIndividual == mother.mother) || (father != null && secondIndividual == father.mother))
            return Relationship.Grandmother;
        if ((mother != null && secondIndividual == mother.father) || (father != null && secondIndividual == father.father))
            return Relationship.Grandfather;
        if ((mother != null && ((mother.mother != null && secondIndividual == mother.mother.mother) || (mother.father != null && secondIndividual == mother.father.mother))) ||
            (father != null && ((father.mother != null && secondIndividual == father.mother.mother) || (father.father != null && secondIndividual == father.father.mother))))
            return Relationship.GreatGrandmother;
        if ((mother != null && ((mother.mother != null && secondIndividual == mother.mother.father) || (mother.father != null && secondIndividual == mother.father.father))) ||
            (father != null && ((father.mother != null && secondIndividual == father.mother.father) || (father.father != null && secondIndividual == father.father.father))))
            return Relationship.GreatGrandfather;

        // Asks the other person for their view and turns ascendant answers into descendant ones.
        // For example, a parent gets Mother from its child and returns Son or Daughter by the
        // child's sex. selfcalled stops this reverse call from recursing again.
        if (!selfcalled)
        {
            switch (secondIndividual.GetRelationshipOf(this, true))
            {
                case Relationship.Mother:
                case Relationship.Father:
                    if (secondIndividual.male)
                        return Relationship.Son;
                    else
                        return Relationship.Daughter;
                case Relationship.Aunt:
                case Relationship.Uncle:
                    if (secondIndividual.male)
                        return Relationship.Nephew;
                    else
                        return Relationship.Niece;
                case Relationship.Grandmother:
                case Relationship.Grandfather:
                    if (secondIndividual.male)
                        return Relationship.Grandson;
                    else
                        return Relationship.Granddaughter;
                case Relationship.GreatGrandmother:
                case Relationship.GreatGrandfather:
                    if (secondIndividual.male)
                        return Relationship.GreatGrandson;
                    else
                        return Relationship.GreatGranddaughter;
            }
        }

        // Anyone left over, including people with no known link, is reported as Related.
        return Relationship.Related;
    }

    /// <summary>
    /// A mayor candidate maps to the diplomat key. Any unmatched job falls back to the none key.
    /// </summary>
    public string GetProfessionLocaKey()
    {
        switch (jobMode)
        {
            case Jobmode.none:
                return "id_ui_profession_none";
            case Jobmode.captain:
                return male ? "id_ui_profession_captain_male" : "id_ui_profession_captain_female";
            case Jobmode.mayorCandidate:
                return male ? "id_ui_profession_diplomat_male" : "id_ui_profession_diplomat_female";
            case Jobmode.mayor:
                return male ? "id_ui_profession_mayor_male" : "id_ui_profession_mayor_female";
            case Jobmode.commercialAgent:
                return male ? "id_ui_profession_trade_male" : "id_ui_profession_trade_female";
        }

        return "id_ui_profession_none";
    }

    #endregion

    public void FocusForMarriage()
    {
        FocusInFamilyTree();
    }

    /// <summary>
    /// Opens the family-tree UI and, when init is true, refreshes the individual view window.
    /// </summary>
    public void FocusInFamilyTree(bool init = true)
    {
        GameController.instance.ui.SetFamilyTreeStatus(true);
        if (init)
            GameController.instance.ui.individualView.UpdateWindow();
    }
}
