/*
 * Specializes the shared family logic for the family the player controls. On Init it registers
 * itself as GameController's player family and creates the founding head, and afterwards it
 * answers the base class's hooks with player-facing messages. Each message is a MessageData with
 * localization keys and a location, plus a LocalizationDictionaryHelper whose numbered entries
 * fill placeholders in the description; it is then queued in MessageSystem. Succession uses an
 * optional heir chosen by the player and a computed defaultHeir: GetCurrentHeir prefers the chosen
 * one, and SetNewPaterfamilias uses it up when the head dies. Changes to membership and to the
 * heir both push refreshes to the UI.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerFamily : Family
{
    /// <summary>
    /// Towns listed with a Kontor; this starts as an empty list in Init, so it is null until Init
    /// has run.
    /// </summary>
    public List<Town> townsWithKontor;
	
    /// <summary>
    /// The heir chosen by the player; null means none was chosen, and GetCurrentHeir then falls
    /// back to defaultHeir.
    /// </summary>
    public Individual heir
    {
        // After we set the heir, reload the UI, to maintain proper disableness of various heir-related
        // UI elements
        get
        {
            return _heir;
        }
        set
        {
            _heir = value;
            GameController.instance.ui.individualView.UpdateWindow();
            GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.FamilyMembers);
        }
    }

    /// <summary>
    /// Backing field for heir; writing it directly skips the UI refresh that the property setter
    /// performs.
    /// </summary>
    private Individual _heir;

    public PlayerFamily()
    {
        
    }
	
	/// <summary>
	/// Registers this instance as GameController's player family before anything else and builds
	/// the founding head in the hometown. Only then does it call base.Init, so the base setup runs
	/// with paterfamilias, progenitor and the first member already in place.
	/// </summary>
	public override void Init(FactionCouncil fc)
    {
        GameController.instance.playerFamily = this;

        // The hometown is looked up by GameObject name, so homeTownName must match a scene object
        // that has a Town component.
        hometown = GameObject.Find(homeTownName).GetComponent<Town>();
        // The founding head is created male with no parents; factions._num is passed here, and the
        // faction is set to hanse just below.
        paterfamilias = new Individual(true, new Location(hometown), null, null, false, factions._num);
		
        // Ages are counted in months: 20 * 12 = 240 months, which makes a 20-year-old head.
        paterfamilias.age = 20 * 12;
        paterfamilias.family = this;
        paterfamilias.faction = factions.hanse;
        // The founder is both the first head and the progenitor of the line.
        progenitor = paterfamilias;
        AddFamilyMember(paterfamilias);
		
        townsWithKontor = new List<Town>();
		
        base.Init(fc);
    }
	
    /// <summary>
    /// Runs the base step first, then scans every member for age milestones. The checks compare age
    /// by equality, so each message goes out only on the step when age equals the configured value
    /// exactly.
    /// </summary>
    protected override void Simulate()
    {
        base.Simulate();

        foreach (Individual p in FamilyMembers)
        {
            // Underage playable children reached majority
            if (p.age == familyConfig.majorityAge)
            {
                // Only children of the current head get the coming-of-age message; the child's
                // name fills placeholder 1 of the description.
                if (p.father == p.family.paterfamilias || p.mother == p.family.paterfamilias)
                {
                    MessageData md = new MessageData();
                    md.titleKey = "id_glossary_majority";
                    md.locationName = p.currentLocation.LocationName;
                    md.descriptionKey = "id_message_child_grown_up_description";
                    md.location = new MessageLocation(p.currentLocation);
                    md.messageType = MessageDataType.playerFamily;

                    LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
                    dict.AddKeyForString(p.name, 1);
                    md.replacedValues = dict.KeyValues;

                    MessageSystem.instance.AddMessage(md);
                }
            }
				
            // Unmarried adults need to be married
            if (p == paterfamilias)
            {

                // The head counts as unmarried when the spouse is missing or dead, and is reminded
                // only while still childless.
                if (p.spouse == null || p.spouse.dead)
                {
                    if (p.children.Count == 0)
                    {
                        // Reminders go out at three configured ages, read from indexes 0 to 2 of
                        // unmarriedMessage, so that array needs at least three entries; the focus
                        // callback is built for this person's marriage.
                        if (p.age == familyConfig.unmarriedMessage[0] || p.age == familyConfig.unmarriedMessage[1] || p.age == familyConfig.unmarriedMessage[2])
                        {
                            MessageData md = new MessageData();
                            md.titleKey = "id_message_unmarried_title";
                            md.locationName = p.currentLocation.LocationName;
                            md.descriptionKey = "id_message_unmarried_description";

                            md.useFocusCallback = true;
                            md.focusCallback = new MessageCallbackFocusForMarriage(p);
                            md.messageType = MessageDataType.playerFamily;
                            MessageSystem.instance.AddMessage(md);
                        }
                    }
                }
            }
            else if (p.male && CanBeMarriedByPlayer(p))
            {
                // Other male members whom the head can marry off get a single reminder, at the
                // first configured age only; their name fills placeholder 0.
                if (p.spouse == null || p.spouse.dead)
                {
                    if (p.age == familyConfig.unmarriedMessage[0])
                    {
                        MessageData md = new MessageData();
                        md.titleKey = "id_message_unmarried_title";
                        md.locationName = p.currentLocation.LocationName;
                        md.descriptionKey = "id_message_unmarried_relative";
                        md.location = new MessageLocation(p.currentLocation);
                        md.messageType = MessageDataType.playerFamily;
						
						
                        LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
                        dict.AddKeyForString(p.name, 0);
                        md.replacedValues = dict.KeyValues;
						
                        MessageSystem.instance.AddMessage(md);

                    }

                }
            }
        }
    }

    /// <summary>
    /// The person's name fills placeholder 0, and placeholder 1 gets the localized word for how
    /// that person relates to the head, found through GetRelationshipOf and GetRelationshipLoca.
    /// </summary>
    protected override void PregnantMessage(Individual person_)
    {
        MessageData md = new MessageData();
        md.titleKey = "id_glossary_pregnant";
        md.locationName = person_.currentLocation.LocationName;
        md.descriptionKey = "id_message_pregnancy_description";
        md.location = new MessageLocation(person_.currentLocation);
        md.messageType = MessageDataType.playerFamily;
				
				
        LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
        dict.AddKeyForString(person_.name, 0);
        dict.AddKeyForString(LocalizationManager.instance.GetLocalizedValue(GetRelationshipLoca(paterfamilias.GetRelationshipOf(person_))), 1);
        md.replacedValues = dict.KeyValues;
			
        MessageSystem.instance.AddMessage(md);
    }

    /// <summary>
    /// Both variants put the relationship to the head in placeholder 0; only the single-birth text
    /// also adds the person's name, as placeholder 1.
    /// </summary>
    protected override void ChildBornMessage(Individual person_, bool _twins)
    {
        if (_twins)
        {
            MessageData md = new MessageData();
            md.titleKey = "id_glossary_birth";
            md.locationName = person_.currentLocation.LocationName;
            md.descriptionKey = "id_message_twins_born_description";
            md.location = new MessageLocation(person_.currentLocation);
            md.messageType = MessageDataType.playerFamily;
				
				
            LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
            dict.AddKeyForString(LocalizationManager.instance.GetLocalizedValue(GetRelationshipLoca(paterfamilias.GetRelationshipOf(person_))), 0);
            md.replacedValues = dict.KeyValues;
			
            MessageSystem.instance.AddMessage(md);
        }
        else
        {
            MessageData md = new MessageData();
            md.titleKey = "id_glossary_birth";
            md.locationName = person_.currentLocation.LocationName;
            md.descriptionKey = "id_message_child_born_description";
            md.location = new MessageLocation(person_.currentLocation);
            md.messageType = MessageDataType.playerFamily;
				
				
            LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
            dict.AddKeyForString(LocalizationManager.instance.GetLocalizedValue(GetRelationshipLoca(paterfamilias.GetRelationshipOf(person_))), 0);
            dict.AddKeyForString(person_.name, 1);
            md.replacedValues = dict.KeyValues;
			
            MessageSystem.instance.AddMessage(md);
        }
    }

    /// <summary>
    /// The base class updates the member list first, and the family UI is refreshed afterwards;
    /// RemoveFamilyMember below follows the same order.
    /// </summary>
    public override void AddFamilyMember(Individual _person)
    {
        base.AddFamilyMember(_person);
        GameController.instance.ui.UpdateFamily();
    }

    public override void RemoveFamilyMember(Individual _person)
    {
        base.RemoveFamilyMember(_person);
        GameController.instance.ui.UpdateFamily();
    }


    /// <summary>
    /// Marriage rights are checked against the current head, so they follow paterfamilias whenever
    /// it changes.
    /// </summary>
    public override bool CanBeMarriedByPlayer(Individual individual)
    {
        return CanBeMarriedBy(paterfamilias, individual);
    }

    /// <summary>
    /// Picks the description by whether the ill person is the head; in both cases the helper stays
    /// empty, so the text gets no replaced values.
    /// </summary>
    protected override void IllnessMessage(Individual _person)
    {
        if (_person == paterfamilias)
        {
            MessageData md = new MessageData();
            md.titleKey = "id_glossary_mortallyill";
            md.locationName = _person.currentLocation.LocationName;
            md.descriptionKey = "id_message_mortallyill_description";
            md.location = new MessageLocation(_person.currentLocation);
            md.messageType = MessageDataType.playerFamily;
				
				
            LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
            md.replacedValues = dict.KeyValues;
			
            MessageSystem.instance.AddMessage(md);
        }
        else
        {
            MessageData md = new MessageData();
            md.titleKey = "id_glossary_mortallyill";
            md.locationName = _person.currentLocation.LocationName;
            md.descriptionKey = "id_message_mortallyill_relative_description";
            md.location = new MessageLocation(_person.currentLocation);
            md.messageType = MessageDataType.playerFamily;
				
				
            LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
            md.replacedValues = dict.KeyValues;
			
            MessageSystem.instance.AddMessage(md);
        }
    }

    public override void DeadMessage(Individual _person, Individual _battleOpponent)
    {
		// With no members, or the head dying with no heir, the dynasty ends: a decision message offers game over instead
		// of passing on succession.
		if (FamilyMembers.Count == 0 || (_person == paterfamilias && GetCurrentHeir() == null))
	{
	    // The decision message has no map location and offers MessageCallbackGameOver as option3;
	    // the family name fills placeholder 0.
	    DecisionMessageData md = new DecisionMessageData();
	    md.titleKey = "id_message_death_title";
	    md.locationName = _person.currentLocation.LocationName;
	    md.descriptionKey = "id_message_death_own_description";
	    md.location = null;
	    md.messageType = MessageDataType.playerFamily;
	    md.option3 = new MessageCallbackGameOver();
			
	    LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
	    dict.AddKeyForString(familyName, 0);
	    md.replacedValues = dict.KeyValues;
			
	    MessageSystem.instance.AddDecisionMessage(md);
	}
	else
	{
	    // Person died at sea
	    if (_battleOpponent != null)
	    {
		// A death at sea carries no map location; the dead person and the opponent fill
		// placeholders 0 and 1.
		MessageData md = new MessageData();
		md.titleKey = "id_glossary_death";
		md.locationName = _person.currentLocation.LocationName;
		md.descriptionKey = "id_message_death_as_captain_description";
		md.location = null;
		md.messageType = MessageDataType.playerFamily;
				
				
		LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
		dict.AddKeyForString(_person.name, 0);
		dict.AddKeyForString(_battleOpponent.name, 1);
		md.replacedValues = dict.KeyValues;
				
		MessageSystem.instance.AddMessage(md);
				
	    }
	    // Person is player character and simply died in a town
	    else if (_person == paterfamilias)
	    {
		MessageData md = new MessageData();
		md.titleKey = "id_glossary_death";
		md.locationName = _person.currentLocation.LocationName;
		md.descriptionKey = "id_message_death_own_description";
		md.location = new MessageLocation(_person.currentLocation);
		md.messageType = MessageDataType.playerFamily;
				
				
		LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
		dict.AddKeyForString(_person.family.familyName, 0);
		md.replacedValues = dict.KeyValues;
				
		MessageSystem.instance.AddMessage(md);
	    }
	    // Any other case: someone else of the family died (in a town)
	    else 
	    {
		MessageData md = new MessageData();
		md.titleKey = "id_glossary_death";
		md.locationName = _person.currentLocation.LocationName;
		md.descriptionKey = "id_message_death_other_description";
		md.location = new MessageLocation(_person.currentLocation);
		md.messageType = MessageDataType.playerFamily;
				
				
		LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
		dict.AddKeyForString(_person.name, 0);
		
		md.replacedValues = dict.KeyValues;
				
		MessageSystem.instance.AddMessage(md);
	    }
	    // If person is paterfamilias, choose a new one from the family
	    if (_person == paterfamilias)
	    {
		// Succession runs only after the death message is queued, and never in the game-over
		// branch above.
		SetNewPaterfamilias();
	    }
	}
    }


    /// <summary>
    /// Collects members of the opposite sex from the seeker who are free to marry out. Women
    /// qualify only if their jobMode is none. Each candidate must also have no spouse and no
    /// promised spouse, be older than majorityAge, not be marriageable by the player, and not be
    /// the oldest living daughter.
    /// </summary>
    protected override List<Individual> FindPossibleSpousesInFamily(Individual seeker_)
    {
        List<Individual> possibleSpouses = new List<Individual>();

        foreach (Individual p in FamilyMembers)
        {
            Debug.Log(name + " male: " + p.male + " spouse: " + (p.spouse != null) + " age: " + p.age);
            if (p.male != seeker_.male)
            {
                if (p.male || p.jobMode == Jobmode.none)
                {
                    // The age test is strictly greater than majorityAge, so someone exactly at
                    // majority is not yet offered.
                    if (p.spouse == null && p.promisedSpouse == null && p.age > p.family.familyConfig.majorityAge
                        && !CanBeMarriedByPlayer(p) && !p.oldestLivingDaughter
                        )
                    {
                        // Because && binds tighter than ||, this reads: either an heir is chosen
                        // and p is not that heir, or none is chosen and p is not the default heir.
                        if (this.heir != null && p != this.heir || (this.heir == null && p != this.defaultHeir))
                        { //exclude the heir, so he can continue the family
                            possibleSpouses.Add(p);
                        }
                    }
                }
            }
        }

        return possibleSpouses;
    }

    /// <summary>
    /// No member is picked here. The player is told about the election, with the localized town
    /// name in placeholder 0, and the message is deleted after 13 rounds; null is returned, so no
    /// candidate is named.
    /// </summary>
    public override Individual FindCandidateForElection(Town _town)
    {
        MessageData md = new MessageData();

        md.titleKey = "id_glossary_mayorelection";
        md.locationName = LocalizationManager.instance.GetLocalizedValue(_town.name);
        md.descriptionKey = "id_message_election_player_description";
        md.location = new MessageLocation(_town);
        md.messageType = MessageDataType.mayorElection;
        md.numRoundsUntilDeleted = 13;

        LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
        dict.AddKeyForString(md.locationName, 0);
        md.replacedValues = dict.KeyValues;

        MessageSystem.instance.AddMessage(md);

        return null;
    }

    //Player's family has no jobs to fill or wait for.
    public override List<Individual> GatherIndividualsForJobs()
    {
        return new List<Individual>();
    }

    /// <summary>
    /// Takes a member who has left. A departed default heir is recomputed at once, while a departed
    /// chosen heir is cleared through the property, which also refreshes the UI.
    /// </summary>
    public override void CheckHeir(Individual gonePerson)
    {
        if (defaultHeir == gonePerson) defaultHeir = FindDefaultHeir();
        if (heir == gonePerson) heir = null;
    }

    public override Individual GetCurrentHeir()
    {
        if (heir != null) return heir;
        return defaultHeir;
    }

    /// <summary>
    /// The chosen heir takes priority over the default heir. In both branches defaultHeir is
    /// recomputed after the head changes, and clearing heir goes through the setter, which
    /// refreshes the UI.
    /// </summary>
    public override void SetNewPaterfamilias()
    {
	if (heir != null )
	{
	    paterfamilias = heir;
	    // Cleared only after it has been copied into paterfamilias; clearing it first would lose
	    // the successor.
	    heir = null;
	    defaultHeir = FindDefaultHeir();
	}
	else if (defaultHeir != null)
	{
	    paterfamilias = defaultHeir;
	    defaultHeir = FindDefaultHeir();
	}

	// An underage new head gets a notice whose title depends on sex; the notice has no replaced
	// values.
	if (! paterfamilias.IsAdult())
	{
	    MessageData md = new MessageData();
	    md.titleKey = paterfamilias.male ? "id_ui_paterfamilias" : "id_ui_materfamilias";
	    md.locationName = paterfamilias.currentLocation.LocationName;
	    md.descriptionKey = "id_ui_playercharacter_is_underage";
	    md.location = new MessageLocation(paterfamilias.currentLocation);
	    md.messageType = MessageDataType.playerFamily;
	    md.replacedValues = null;
	    MessageSystem.instance.AddMessage(md);
	}
    }

    public virtual void DoMarriageProposal(Individual asker, Individual toMarry)
    {

    }
}
