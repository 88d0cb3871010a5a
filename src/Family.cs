/*
 * Runs a family troop as a monthly simulation. Init, or loading from a save, hooks Simulate to the
 * game controller's month event. Each run ages every member and passes them through the marriage,
 * illness and pregnancy steps. Those steps only collect people who should die or join, and
 * Simulate applies both lists after the member loop so the member list never changes while it is
 * being enumerated. Each person who joins goes through AddFamilyMember, which recomputes the
 * default heir using a fixed ranking of relationships to the paterfamilias. Static helpers load
 * per-faction name lists into the game controller; they must run before Init or GetRandomFirstName
 * draw names.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Random = UnityEngine.Random;
using System.Collections.ObjectModel;

/// <summary>
/// A Family troop
/// </summary>
[System.Serializable]
public abstract class Family : SerializableMonoBehaviour
{
    /// <summary>
    /// Live member list. Outside code reads it only through the FamilyMembers wrapper and changes
    /// it through AddFamilyMember and RemoveFamilyMember.
    /// </summary>
    private List<Individual> familyMembers = new List<Individual>();
    public Individual progenitor;       //progenitor of whole family, also possible
    /// <summary>
    /// Must be set before Init. Init reads its faction for the last name, FindDefaultHeir tags
    /// relationships against it, and FindPossibleSpousesInOtherFamilies takes the faction council
    /// from it.
    /// </summary>
    public Individual paterfamilias;    //current head of family
    /// <summary>
    /// Backing field for defaultHeir. Writing it directly skips the UI refresh that the property
    /// setter performs.
    /// </summary>
    public Individual _defaultHeir;        //in case the paterfamilias dies
    //name of the towns this family is from
    public string homeTownName;
    /// <summary>
    /// Filled in Init by GetComponent, so it stays null when no PlayerTrader sits on the same
    /// object.
    /// </summary>
    public PlayerTrader playerTrader;

    [HideInInspector]
    public Town hometown;               //the hometown of this family
    
    /// <summary>
    /// Drawn in Init from the last-name list of the paterfamilias' faction.
    /// </summary>
    public string familyName;           //name of the family, from random lists; may not be unique
    [HideInInspector]
    public FamilyConfig familyConfig;   //local copy of the familyConfig
    public List<Individual> deadFamilyMembers = new List<Individual>();
    public FactionCouncil council;      //faction council that this family belongs to; assigned when spawning
    /// <summary>
    /// -1 is the marker for a crest that was never specified.
    /// </summary>
    public int familyCrest=-1;          //if no crest specified in json -1 is filled

    public ReadOnlyCollection<Individual> FamilyMembers
    {
        get
        {
            // AsReadOnly wraps the live list without copying it, so the view shows later adds and
            // removals, and enumerating it while the list changes throws.
            return familyMembers.AsReadOnly();
        }
    }

    //default heir property that updates ui if set
    public Individual defaultHeir
    {
        get
        {
            return _defaultHeir;
        }
        set
        {
            // Only the player's family refreshes the family panel and individual view; other
            // families just store the value.
            _defaultHeir = value;
            if (this == GameController.instance.playerFamily)
            {
                GameController.instance.ui.UpdateFamily();
                GameController.instance.ui.individualView.UpdateWindow();
            }
        }
    }

    /// <summary>
    /// The faction council standing.
    /// </summary>
    public int FactionCouncilStanding
    {
        get
        {
            // Both standing properties read through council, so they need Init to have assigned it
            // first.
            return council.CouncilFactionData.familyDiplomacy.GetStanding(this);
        }
    }

    /// <summary>
    /// The faction council sub standing.
    /// </summary>
    public float FactionCouncilSubStanding
    {
        get
        {
            return council.CouncilFactionData.familyDiplomacy.GetSubStanding(this);
        }
    }


    /// <summary>
    /// Initializes this family.
    /// </summary>
    public virtual void Init(FactionCouncil fc)
    {
        // Order matters here: paterfamilias must already exist, because its faction selects the
        // last-name list. The dictionary lookup throws if InitNamesFromFile has not filled that
        // faction.
        council = fc;
        familyConfig = GameController.instance.familyConfig;

        List<string> lastNamesOfCurrentFaction = GameController.instance.lastNamesForFaction[paterfamilias.faction];

        // Integer Random.Range excludes the upper bound, so any index can be drawn and Count
        // itself never is. An empty list leaves no valid index.
        familyName = lastNamesOfCurrentFaction[Random.Range(0, lastNamesOfCurrentFaction.Count)];
        playerTrader = GetComponent<PlayerTrader>();
        
        GameController.instance.allFamilies.Add(this);
        // Each subscription adds one more Simulate call per month, so a family must go through
        // Init only once.
        GameController.instance.nextMonthHandler += Simulate;
    }

    /// <summary>
    /// Gets the council agent.
    /// </summary>
    /// <returns>The council agent.</returns>
    public Individual GetCouncilAgent()
    {
        // The paterfamilias wins whenever adult, without a dead check. Otherwise the first living
        // adult in member order is chosen, and if there is none the paterfamilias is returned
        // anyway.
        if (paterfamilias.IsAdult())
        {
            return paterfamilias;
        }

        foreach (var person in familyMembers)
        {
            if (person.IsAdult() && !person.dead)
            {
                return person;
            }
        }

        return paterfamilias; //no living family member is adult, return paterfamilias anyway
    }

    /// <summary>
    /// run a month long simulation in the family
    /// </summary>
    protected virtual void Simulate()
    {
        // Deaths and new members are only collected during the loop. Adding to or removing from
        // familyMembers while FamilyMembers is being enumerated would throw.
        var personsToDie = new List<Individual>();
        var personsToAdd = new List<Individual>();

        //simulate month
        foreach (Individual person in FamilyMembers)
        {
            // Age grows by one per Simulate call, and every age threshold in familyConfig is
            // compared against this counter.
            person.age++;

            // All three steps run for the same person in the same call. Someone just queued to die
            // by the illness step still reaches the pregnancy step and can conceive or give birth
            // before Die runs.
            SimulationStepMarriage(person, ref personsToAdd);
            SimulationStepIllness(person, ref personsToDie);
            SimulationStepPregnancy(person, ref personsToAdd);
            
            if (GameController.instance.ui.currentSelectedIndividual == person)
            {
                GameController.instance.ui.individualView.UpdateWindow();
            }

            // The marriage screen is refreshed once per member, not once per call.
            GameController.instance.ui.individualView.marriageScreen.UpdateWindow();
        }

        //actually kill persons in person array that should die. this is delayed to be consistent in our person array.
        foreach (var person in personsToDie)
        {
            person.Die();

            // Succession looks only at the first entry of children and requires it to be alive.
            // Otherwise only a log line is written and paterfamilias keeps pointing at the dead
            // person. defaultHeir is not recomputed in this loop.
            if (person == paterfamilias) //paterfamilias died, make his oldest son paterfamilias
            {
                if (person.children.Count > 0 && !person.children[0].dead)
                {
                    paterfamilias = person.children[0];
                }
                else
                {
                    Debug.Log("Du bist gestorben ohne Nachkommen zu haben, kaufe dir einen mit Hansetoken");
                }
            }
        }

        //add spouses that have been combined from other families to family, since family cannot be changed inside loop.
        foreach (var person in personsToAdd)
        {
            // AddFamilyMember recomputes the default heir after adding, so the heir reflects the
            // family with this person in it.
            AddFamilyMember(person); 
        }
    }

    /// <summary>
    /// Subclass notification hooks. The twins flag tells ChildBornMessage that a second child was
    /// born in the same call.
    /// </summary>
    protected abstract void ChildBornMessage(Individual person_, bool _twins);
    protected abstract void PregnantMessage(Individual person_);
    /// <summary>
    /// The automatic marriage search in SimulationStepMarriage skips anyone for whom this returns
    /// true.
    /// </summary>
    public abstract bool CanBeMarriedByPlayer(Individual _person);

    /// <summary>
    /// simulation step marriage.
    /// </summary>
    /// <param name="_person">person to handle marriage</param>
    /// <param name="_personsToAdd">person to be added to current family if married</param>
    protected void SimulationStepMarriage(Individual _person, ref List<Individual> _personsToAdd)
    {
        // Mourning counts down on every call, married or not, so it keeps sinking below zero. Any
        // value at or below zero lets the search proceed.
        _person.mourningDuration--;
        if (_person.spouse == null && !CanBeMarriedByPlayer(_person) && _person.mourningDuration<=0)
        {
            // The search timer ticks only while the person is single, out of mourning and not
            // marriable by the player.
            _person.durationUntilMarriageSearch--;
            if (_person.durationUntilMarriageSearch <= 0)
            {
                // Only men search. A woman's timer keeps running down but nothing more happens
                // here, so women marry only by being picked as a partner.
                if (_person.male)
                {
                    Individual oldestEligiblepartner = null;
                    //children of marriage will be added to fmaily of person
                    List<Individual> possiblePartners = FindPossibleSpousesInOtherFamilies(_person);
                    // The loop keeps in oldestEligiblepartner the candidate with the lowest age,
                    // and on equal ages the earlier one stays. For example, candidate ages 30, 22,
                    // 22 select the first 22.
                    foreach (Individual currentPartner in possiblePartners)
                    {
                        if (oldestEligiblepartner == null)
                        {
                            oldestEligiblepartner = currentPartner;
                        }
                        else if (currentPartner.age < oldestEligiblepartner.age)
                        {
                            oldestEligiblepartner = currentPartner;
                        }
                    }
                    if (oldestEligiblepartner != null)
                    {
                        // The partner is queued for this family rather than added at once, because
                        // Simulate is still enumerating members.
                        _person.Marry(oldestEligiblepartner, true, true);
                        _personsToAdd.Add(oldestEligiblepartner);
                    }
                    else
                    {
                        // No candidate was found in any family, so another search waits 12 more
                        // calls.
                        _person.durationUntilMarriageSearch = 12;
                    }
                }
            }
        }
    }

    /// <summary>
    /// simulation step illness.
    /// </summary>
    /// <param name="_person">person to simulate</param>
    /// <param name="personsToDie">persons that should die in this ports array</param>
    protected void SimulationStepIllness(Individual _person, ref List<Individual> personsToDie)
    {
        //immortal start character (developer setting)
        if (DeveloperUI.instance.immortalStartCharacter)
        {
            // With the developer switch on, the start character skips every part of this step.
            // That includes an illness already running, so this step never queues them to die.
            if (_person == GameController.instance.startCharacter)
            {
                return;
            }
        }

        // While protection lasts, no illness roll happens and durationUntilIllnessCheck is not
        // decremented.
        if (_person.illnessProtectionTime > 0) //no normal death possible if recently get birth
        {
            _person.illnessProtectionTime--;
            // Age is compared with the natural maximum only on the call where protection reaches
            // exactly zero. A person at or past that age then gets an illness at once, with no
            // roll.
            if (_person.illnessProtectionTime == 0 && _person.age >= familyConfig.naturalDeath.maximum) //maximum age is reached, simulate high probability of death until dead
            {
                _person.illnessDuration = familyConfig.illnessDuration.GetRandom(true);
            }
        }
        else
        {
            // A check fires only when the counter lands exactly on zero while the person is not
            // ill; the counter then restarts at 12.
            _person.durationUntilIllnessCheck--;
            if (_person.durationUntilIllnessCheck == 0 && _person.illnessDuration == 0)
            {
                _person.durationUntilIllnessCheck = 12;
                // The comparison is strict, so a person exactly at the minimum age is never rolled
                // for.
                if (_person.age > familyConfig.naturalDeath.minimum)
                {
                    // Scanning from the last entry down takes the first bracket whose age is
                    // reached, which is the highest reached bracket when the entries are in
                    // ascending age. Example config: ages 40 and 60 with probabilities 5 and 20.
                    // At age 65, index 1 matches, and an Ailing person with an ailingMultiplier of
                    // 2 falls ill when the roll is below 40.
                    for (int i = (familyConfig.probabilitiesToDie.Length - 1); i >= 0; i--)
                    {
                        if (_person.age >= familyConfig.probabilitiesToDie[i].age)
                        {
                            float deathProbabilityMultiplier = 1;

                            // Buoyant is checked first, so a person with both traits gets only the
                            // buoyant multiplier.
                            if (_person.HasTrait(Trait.Buoyant))
                            {
                                deathProbabilityMultiplier = familyConfig.buoyantMultiplier;
                            }
                            else if (_person.HasTrait(Trait.Ailing))
                            {
                                deathProbabilityMultiplier = familyConfig.ailingMultiplier;
                            }

                            // Probabilities are percentages: a uniform roll from 0 to 100 is
                            // compared with the scaled value, so a product above 100 always hits.
                            if (Random.Range(0f, 100f) < familyConfig.probabilitiesToDie[i].probabilityToDie*deathProbabilityMultiplier)
                            {
                                _person.illnessDuration = familyConfig.illnessDuration.GetRandom(true);
                            }
                            // Exactly one bracket is rolled per check, whether or not the roll
                            // hits.
                            break;
                        }
                    }
                }
            }
        }

        //illness progression
        if (_person.illnessDuration > 0)
        {
            // Progression runs in the same call that drew the illness. A drawn duration of 1
            // queues the death at once, while 3 becomes 2 now and reaches zero two calls later.
            _person.illnessDuration--;
            if (_person.illnessDuration == 0)
            {
                // The person is only queued here; Simulate calls Die after every member has been
                // processed.
                personsToDie.Add(_person);
            }
        }
    }

    /// <summary>
    /// simulation step pregnancy
    /// </summary>
    /// <param name="_person">person to simulate</param>
    /// <param name="_personsToAdd">new persons should be added in this list</param>
    protected void SimulationStepPregnancy(Individual _person, ref List<Individual> _personsToAdd)
    {
        // Only women carry pregnancy state.
        if (!_person.male)
        {
            // Entered with a spouse, or while already pregnant. A pregnancy continues even when
            // there is no spouse.
            if (_person.spouse != null || _person.pregnant != 0)
            {
                // When pregnant is 0, passing the outer test means spouse is non-null, so
                // dereferencing it here is guarded. A pregnant widow goes to the countdown branch
                // instead.
                if (_person.pregnant == 0 && !_person.spouse.dead && _person.age < _person.infertilityAge)
                {
                    _person.durationUntilPregnancyCheck--;
                    if (_person.durationUntilPregnancyCheck <= 0)
                    {
                        // The next check is scheduled before rolling, so a miss still waits a full
                        // random pause.
                        _person.durationUntilPregnancyCheck = (int)familyConfig.pregnancyPauseCheck.GetRandom(true);

                        //look for number of surviving children
                        int children = 0;
                        // Only children who are alive and still listed in the mother's family
                        // count toward the bracket.
                        foreach (Individual person in _person.children)
                        {
                            //child must be alive...
                            if (!person.dead && _person.family.FamilyMembers.Contains(person))
                            {
                                children++;
                            }
                        }

                        // Same backward bracket scan as for death. With hypothetical brackets at 0
                        // and 2 children, a mother with 3 counted children uses the entry for 2.
                        for (int i = (familyConfig.probabilitiesToGetPregant.Length - 1); i >= 0; i--)
                        {
                            if (children >= familyConfig.probabilitiesToGetPregant[i].childNumber)
                            {
                                float pregnancyProbabilityMultiplier = 1;

                                // Affectionate on either partner takes precedence over Coldhearted
                                // on either partner.
                                if (_person.HasTrait(Trait.Affectionate) || _person.spouse.HasTrait(Trait.Affectionate))
                                {
                                    pregnancyProbabilityMultiplier = familyConfig.positivePregnancyProbabilityMultiplier;
                                }
                                else if (_person.HasTrait(Trait.Coldhearted) || _person.spouse.HasTrait(Trait.Coldhearted))
                                {
                                    pregnancyProbabilityMultiplier = familyConfig.negativePregnancyProbabilityMultiplier;
                                }

                                if (Random.Range(0f, 100f) < familyConfig.probabilitiesToGetPregant[i].probabilityToGetPregant*pregnancyProbabilityMultiplier)
                                {
                                    // pregnant doubles as a countdown: it is set to 9, lowered by
                                    // one per call, and the birth happens when it reaches zero.
                                    _person.pregnant = 9;
                                    PregnantMessage(_person);
                                }
                                break;
                            }
                        }
                    }
                }
                else if (_person.pregnant > 0)
                {
                    _person.pregnant--;
                    if (_person.pregnant == 0)
                    {
                        // Newborns are queued like spouses and only join the member list after the
                        // loop in Simulate.
                        Individual child = _person.HaveAChild(true);
                        _personsToAdd.Add(child);

                        //simulate also twins
                        if (UnityEngine.Random.Range(0, 100) < familyConfig.probabilityForTwins)
                        {
                            Individual child2 = _person.HaveAChild(true);
                            _personsToAdd.Add(child2);

                            // Only the first child is passed; the flag covers the second.
                            ChildBornMessage(child, true);
                        }
                        else
                        {
                            ChildBornMessage(child, false);
                        }

                        // Unlocks when the start character is either parent, whichever family the
                        // child is born into.
                        if (child.father == GameController.instance.startCharacter ||
                            child.mother == GameController.instance.startCharacter)
                        {
                            Achievements.instance.SetAchievement("ACHIEVEMENT_CHILD");
                        }

                        if (GameController.instance.playerFamily == this)
                        {
                            // Checked only for the player's family. A single living person in the
                            // list returned by GetAncestors(3) unlocks the achievement.
                            List<Individual> greatGrandparents = child.GetAncestors(3);
                            foreach (Individual person in greatGrandparents)
                            {
                                if (!person.dead)
                                {
                                    Achievements.instance.SetAchievement("ACHIEVEMENT_GREAT_GRAND_CHILDREN_ALIVE");
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The family has been instantiated from a json
    /// </summary>
    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        // Re-subscribes Simulate when reading, so a loaded family takes part in the monthly run.
        // Writing adds nothing, so saving does not register Simulate a second time.
        base.FinalizeSerializationFromSerializer(serializer);
        if (!serializer.IsWriting())
        {
            GameController.instance.nextMonthHandler += Simulate;
        }
    }

    /// <summary>
    /// Inits the names from file.
    /// </summary>
    public static void InitNamesFromFile()
    {
        //set for each faction the lastNames list
        string[] filenames = { ".txt", "GremioMerc.txt", "GuildeDesMarch.txt", "Hollandse.txt", "Knudsgilde.txt", "MerchAdv.txt" };
        // The two arrays are parallel: index i pairs a file suffix with a faction, and each pass
        // below joins its prefix with that suffix.
        factions[] factionenums = { factions.hanse, factions.spain, factions.france, factions.netherland, factions.danmark, factions.england, };

        // Dictionary.Add throws on a key that is already present, so this method can run only once
        // per game controller. A missing file makes the StreamReader constructor throw.
        for (int i = 0; i < 6; i++)
        {
            List<string> readInNames = new List<string>();
            string line;
            System.IO.StreamReader file = new System.IO.StreamReader(Application.streamingAssetsPath + "/lastNames" + filenames[i]);
            while ((line = file.ReadLine()) != null)
            {
                // Every space in a line is removed, not just leading or trailing ones. Blank lines
                // are still added as empty names.
                readInNames.Add(line.Replace(" ", string.Empty));
            }
            GameController.instance.lastNamesForFaction.Add(factionenums[i], readInNames);

        }

        // Same pass for male first names, with the same suffix per faction.
        for (int i = 0; i < 6; i++)
        {
            List<string> readInNames = new List<string>();
            string line;
            System.IO.StreamReader file = new System.IO.StreamReader(Application.streamingAssetsPath + "/firstNamesMale" + filenames[i]);
            while ((line = file.ReadLine()) != null)
            {
                readInNames.Add(line.Replace(" ", string.Empty));
            }
            GameController.instance.firstMaleNamesForFaction.Add(factionenums[i], readInNames);
        }

        // Same pass for female first names.
        for (int i = 0; i < 6; i++)
        {
            List<string> readInNames = new List<string>();
            string line;
            System.IO.StreamReader file = new System.IO.StreamReader(Application.streamingAssetsPath + "/firstNamesFemale" + filenames[i]);
            while ((line = file.ReadLine()) != null)
            {
                readInNames.Add(line.Replace(" ", string.Empty));
            }
            GameController.instance.firstFemaleNamesForFaction.Add(factionenums[i], readInNames);
        }
    }

    /// <summary>
    /// get first name out of sorted lists, called from individual.cs
    /// </summary>
    /// <returns></returns>
    public static string GetRandomFirstName(bool male_, factions faction_)
    {
        List<string> readInNames;
        if (male_)
        {
            // The indexer throws for a faction that InitNamesFromFile did not load.
            readInNames = GameController.instance.firstMaleNamesForFaction[faction_];
        }
        else
        {
            readInNames = GameController.instance.firstFemaleNamesForFaction[faction_];
        }

        // The upper bound is excluded, so every name can be drawn; an empty list would leave no
        // valid index.
        return readInNames[Random.Range(0, readInNames.Count)];
    }

    /// <summary>
    ///  get localized string from relationship, called from individualview to show the relationship of the displayed individual to the currently selected one
    /// </summary>
    /// <param name="relation"></param>
    /// <returns></returns>
    public string GetRelationshipLoca(Relationship relation)
    {
        // Returns localization keys, not display text. Related and any value without its own case
        // map to the same generic relative key.
        switch (relation)
        {
            case Relationship.Spouse:
                return "id_family_spouse";
            case Relationship.Father:
                return "id_family_father";
            case Relationship.Mother:
                return "id_family_mother";
            case Relationship.Son:
                return "id_family_son";
            case Relationship.Daughter:
                return "id_family_daughter";
            case Relationship.Brother:
                return "id_family_brother";
            case Relationship.Sister:
                return "id_family_sister";
            case Relationship.Uncle:
                return "id_family_uncle";
            case Relationship.Aunt:
                return "id_family_aunt";
            case Relationship.Nephew:
                return "id_family_nephew";
            case Relationship.Niece:
                return "id_family_niece";
            case Relationship.Grandson:
                return "id_family_grandson";
            case Relationship.Granddaughter:
                return "id_family_granddaughter";
            case Relationship.Grandfather:
                return "id_family_grandfather";
            case Relationship.Grandmother:
                return "id_family_grandmother";
            case Relationship.GreatGrandson:
                return "id_family_great_grandson";
            case Relationship.GreatGranddaughter:
                return "id_family_great_granddaughter";
            case Relationship.GreatGrandmother:
                return "id_family_great_grandmother";
            case Relationship.GreatGrandfather:
                return "id_family_great_grandfather";
            case Relationship.CousinFemale:
                return "id_family_femalecousin";
            case Relationship.CousinMale:
                return "id_family_malecousin";
            case Relationship.DaughterInLaw:
                return "id_family_daughterinlaw";
            case Relationship.SonInLaw:
                return "id_family_soninlaw";
            case Relationship.Related:
                return "id_family_relative";
            default:
                return "id_family_relative";
        }
    }

    /// <summary>
    /// Only add family member to family, do not actually set the family of an individual and let individual know that he has been added
    /// </summary>
    /// <param name="_person"></param>
    public virtual void AddFamilyMember(Individual _person)
    {
        // No duplicate check is made, so adding a present person lists them twice. Every add
        // reruns FindDefaultHeir through the defaultHeir setter, which also refreshes the UI for
        // the player family.
        familyMembers.Add(_person);
        defaultHeir = FindDefaultHeir();
    }

    public virtual void RemoveFamilyMember(Individual _person)
    {
        // Unlike adding, removal does not recompute defaultHeir.
        familyMembers.Remove(_person);
    }

    /// <summary>
    /// Determines if _toMarry can be marrie by _decider
    /// </summary>
    /// <param name="_decider"></param>
    /// <param name="_toMarry"></param>
    /// <returns></returns>
    public bool CanBeMarriedBy(Individual _decider, Individual _toMarry)
    {
        // A decider may decide for themselves, for any son or daughter, and for siblings strictly
        // younger. A decider aged 30 covers a brother of 25 but not one who is also 30.
        if (_toMarry == _decider)
        {
            return true;
        }
        Relationship relationship = _decider.GetRelationshipOf(_toMarry);

        if (relationship == Relationship.Daughter ||
            relationship == Relationship.Son)
        {
            return true;
        }

        if (relationship == Relationship.Brother || relationship == Relationship.Sister)
        {
            if (_toMarry.age < _decider.age)
            {
                return true;
            }
        }
        return false;
    }
    
    public List<Individual> FindPossibleSpousesInOtherFamilies(Individual seeker_)
    {
        List<Individual> ret = new List<Individual>();
        // Both branches skip the seeker's own family and collect candidates from every other
        // registered family.
        foreach (Family currentFamily in GameController.instance.allFamilies)
        {
            //It is not ideal to put the player-check here, but it is for the gender-patch
            if (currentFamily is PlayerFamily)
            {
                var pf = (PlayerFamily) currentFamily;
                if (pf != seeker_.family)
                {
                    ret.AddRange(pf.FindPossibleSpousesInFamily(seeker_));
                }
            }
            else if (currentFamily != seeker_.family)
            {
                ret.AddRange(currentFamily.FindPossibleSpousesInFamily(seeker_));
            }
        }

        // As a side effect, each candidate's substandingChangeForMarriage is overwritten, so the
        // most recent search decides the value a candidate carries.
        foreach(var person in ret)
        {
            if(person.faction == seeker_.faction)
            {
                person.substandingChangeForMarriage = CouncilManager.instance.councilConfig.marryPersonSameFaction;
            }
            else
            {
                // For other factions, the relationship is judged from the council of this family's
                // paterfamilias' faction, not from the seeker's.
                FactionCouncil council = CouncilManager.instance.GetCouncil(paterfamilias.faction) as FactionCouncil;
                FactionRelationship relation = council.GetRelationShipTo(person.faction);

                if(relation == FactionRelationship.Diplomatic)
                {
                    person.substandingChangeForMarriage = CouncilManager.instance.councilConfig.marryPersonDiplomaticFaction;
                }
                else if(relation == FactionRelationship.War)
                {
                    person.substandingChangeForMarriage = CouncilManager.instance.councilConfig.marryPersonWarFaction;
                }
                else
                {
                    // Any relationship other than diplomatic or war uses the trade value.
                    person.substandingChangeForMarriage = CouncilManager.instance.councilConfig.marryPersonTradeFaction;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Finds a random spouse for person, or creates a new one
    /// </summary>
    /// <param name="person_"></param>
    /// <returns></returns>
    protected virtual Individual FindASpouse(Individual person_)
    {
        List<Individual> possiblepartners = FindPossibleSpousesInOtherFamilies(person_);
        // Picks uniformly among all candidates, unlike the automatic search, which keeps the
        // lowest age.
        Individual partner = possiblepartners.Count > 0 ? possiblepartners[Random.Range(0, possiblepartners.Count)] : null;
        if (partner == null)
        {
            // With no candidate, a new opposite-sex person is created at this family's hometown
            // with no parents and faction _num.
            partner = new Individual(!person_.male, new Location(this.hometown), null, null, false, factions._num);
            // Random.Range(0, 10) yields 0 to 9, so the age lies from majorityAge to majorityAge
            // plus 9.
            partner.age = familyConfig.majorityAge + Random.Range(0, 10);
        }
        return partner;
    }

    /// <summary>
    /// Gets the current heir.
    /// </summary>
    /// <returns>The current heir.</returns>
    public virtual Individual GetCurrentHeir()
    {
        // Returns the cached value last computed by FindDefaultHeir or set directly; subclasses
        // may override it.
        return defaultHeir;
    }

    /// <summary>
    /// Finds the default heir. Performance heavy.
    /// </summary>
    /// <remarks> could be done probably better with a LINQ query, but could not get it to work</remarks>
    /// <returns>The default heir.</returns>
    public Individual FindDefaultHeir() 
    {
        // Every member is tagged once with its relationship to the paterfamilias, and the groups
        // are then tried in a fixed order. The oldest member of the first non-empty group wins.
        var relative = new List<KeyValuePair<Relationship, Individual>>();

        //fill kvp list with paterfamilia to family relationship
        foreach (var person in familyMembers)
        {
            // Requires paterfamilias to be non-null, since every member is compared against it.
            relative.Add(new KeyValuePair<Relationship, Individual>(paterfamilias.GetRelationshipOf(person), person));
        }

        //sons
        var obj = relative.FindAll(rtp => rtp.Key == Relationship.Son);
        // Sons are tried first, then daughters, sons-in-law, daughters-in-law, grandsons and
        // granddaughters.
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }

        //daughters
        obj = relative.FindAll(rtp => rtp.Key == Relationship.Daughter);
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }

        //sons in law
        obj = relative.FindAll(rtp => rtp.Key == Relationship.SonInLaw);
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }

        //daughters-in-law
        obj = relative.FindAll(rtp => rtp.Key == Relationship.DaughterInLaw);
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }

        obj = relative.FindAll(rtp => rtp.Key == Relationship.Grandson);
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }

        obj = relative.FindAll(rtp => rtp.Key == Relationship.Granddaughter);
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }

        // The spouse, father and mother come from the paterfamilias' own links and must be alive.
        // The other groups come from the tagged member list.
        if (paterfamilias.spouse != null && !paterfamilias.spouse.dead)
        {
            return paterfamilias.spouse;
        }

        // After the spouse come brothers, sisters, nephews and nieces, then the father and mother,
        // then uncles, aunts and cousins.
        obj = relative.FindAll(rtp => rtp.Key == Relationship.Brother);
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }

        obj = relative.FindAll(rtp => rtp.Key == Relationship.Sister);
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }

        obj = relative.FindAll(rtp => rtp.Key == Relationship.Nephew);
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }

        obj = relative.FindAll(rtp => rtp.Key == Relationship.Niece);
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }

        if (paterfamilias.father != null && !paterfamilias.father.dead)
        {
            return paterfamilias.father;
        }
        if (paterfamilias.mother != null && !paterfamilias.mother.dead)
        {
            return paterfamilias.mother;
        }

        obj = relative.FindAll(rtp => rtp.Key == Relationship.Uncle);
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }

        obj = relative.FindAll(rtp => rtp.Key == Relationship.Aunt);
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }

        obj = relative.FindAll(rtp => rtp.Key == Relationship.CousinMale);
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }

        obj = relative.FindAll(rtp => rtp.Key == Relationship.CousinFemale);
        if (obj.Count > 0)
        {
            return GetOldestFromList(obj);
        }
        // Null when no group matches and no spouse or parent qualifies.
        return null;
    }

    /// <summary>
    /// get the oldest as individualmore readable
    /// </summary>
    /// <param name="listToSort"></param>
    /// <returns></returns>
    public Individual GetOldestFromList(List<KeyValuePair<Relationship, Individual>> listToSort)
    {
        // Sorts the given list in place, oldest first. List.Sort is unstable, so among equal ages
        // any entry may end up first. Callers pass fresh FindAll results, so no shared list is
        // reordered.
        listToSort.Sort((x, y) => y.Value.age.CompareTo(x.Value.age));
        // Requires a non-empty list; every caller checks Count above zero first.
        return listToSort[0].Value;
    }

    /// <summary>
    /// Remodel paterfamilias, possible paterfamilias are the heir of the current and none dead  spouses
    /// </summary>
    public abstract void CheckHeir(Individual gonePerson);
    public abstract void SetNewPaterfamilias();
    /// <summary>
    /// FindPossibleSpousesInOtherFamilies calls this on every other family, and the results then
    /// get their marriage substanding set there.
    /// </summary>
    protected abstract List<Individual> FindPossibleSpousesInFamily(Individual seeker_);
    public abstract Individual FindCandidateForElection(Town _town);
    public abstract List<Individual> GatherIndividualsForJobs();

    protected abstract void IllnessMessage(Individual _person);

    /// <summary>
    /// Message from this family about the passing of the given person
    /// </summary>
    /// <param name="_person"></param>
    public abstract void DeadMessage(Individual _person, Individual _battleOpponent);
}
