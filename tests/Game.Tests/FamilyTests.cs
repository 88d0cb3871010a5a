/*
 * Runs a fresh game through the game host and checks family life, driven by the family config:
 * monthly ageing, marriage, pregnancy, illness, death and succession, plus family jobs and the
 * family tree. Every test first calls NewGame. It then edits individuals and config rows directly
 * or through the developer menu and detail view, and finally either advances one game month with
 * RunMonth or clicks UI buttons and asserts the resulting state. All helpers read the same
 * GameController.instance. The detail view has to be initialised with a person before a
 * developer-menu action or view button is used, because those act on the person the view shows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Family life, the player's family choices, family jobs and the family tree, run from a new game.</summary>
public class FamilyTests : OwnDocuments
{
	/// <summary>
	/// These getters reach through GameController.instance on each call, so they always follow the
	/// game booted by the latest NewGame.
	/// </summary>
	static PlayerFamily Family => GameController.instance.playerFamily;
	static UiMain Ui => GameController.instance.ui;
	static IndividualDetailView View => GameController.instance.ui.individualView;
	static FamilyConfig Config => GameController.instance.familyConfig;

	/// <summary>
	/// Waits up to 600 frames for the main menu, then starts a game for "Anna" and passes the
	/// optional callback on to the character-creation menu before the start.
	/// </summary>
	static void NewGame(System.Action<CharacterCreationMenu> choices = null)
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna", choices));
	}

	/// <summary>
	/// Waits until the month counter passes its starting value. A month is 600 frames at normal
	/// speed, so the 700-frame budget leaves about 100 frames of margin.
	/// </summary>
	static void RunMonth()
	{
		int month = GameController.instance.gameMonths;
		Assert.True(GameHost.RunUntil(() => GameController.instance.gameMonths > month, 700));
	}

	/// <summary>The AI families whose only member is their head, who holds no office.</summary>
	static List<Family> LoneAIFamilies()
	{
		// A single member means the head has no relatives in the family yet, and no office means
		// no job blocks marriage. Tests index [0], [1] and [2], so at least three such families
		// must exist.
		return GameController.instance.allFamilies.Where(f => f is FamilyAI && f.FamilyMembers.Count == 1 && f.paterfamilias.jobMode == Jobmode.none).ToList();
	}

	/// <summary>The developer menu's "5 daughters of 20" for this family's head; returns the daughters.</summary>
	static List<Individual> GiveDaughters(Family family)
	{
		// The developer action works on the individual the view shows, so Init must run first. The
		// head's whole children list is returned.
		View.Init(family.paterfamilias);
		DeveloperUI.instance.Get5Daughters20YearsOld();
		return family.paterfamilias.children.ToList();
	}

	/// <summary>The developer menu's "marry random" for this person; returns the new spouse.</summary>
	static Individual MarryRandom(Individual person)
	{
		View.Init(person);
		DeveloperUI.instance.MarryRandom();
		return person.spouse;
	}

	/// <summary>The person's search for a spouse, the first row offered and the decision, as the player clicks them; returns the chosen spouse.</summary>
	static Individual MarryFirstOffered(Individual person)
	{
		View.Init(person);
		GameHost.Click(View.searchForSpouse);
		// Only the rows now placed under the marriage screen's content are read.
		MarriageListItem[] offers = View.marriageScreen.content.GetComponentsInChildren<MarriageListItem>();
		Assert.NotEmpty(offers);
		GameHost.Click(offers[0].GetComponent<StyledButton>());
		// Clicking a row selects its person in the UI, so the chosen spouse is read before the
		// decision button confirms the marriage.
		Individual chosen = Ui.currentSelectedIndividual;
		GameHost.Click(View.decideForSpouse.GetComponent<StyledButton>());
		return chosen;
	}

	static void Click(Component row)
	{
		GameHost.Click(row.GetComponent<StyledButton>());
	}

	static bool Inactive(StyledButton button)
	{
		// Reads the button's field named "inactive" by name, because the tests need the greyed-out
		// state.
		return SceneWiring.Get<bool>(button, "inactive");
	}

	[Fact]
	public void AMonthAgesMarriesBearsAndBuriesAsTheFamilyConfigSays()
	{
		NewGame();
		List<Family> ai = LoneAIFamilies();
		List<Individual> daughters = GiveDaughters(ai[0]);
		Individual groom = ai[1].paterfamilias;
		groom.durationUntilMarriageSearch = 1;
		Individual anna = Family.paterfamilias;
		Individual wife = MarryRandom(anna);
		wife.durationUntilPregnancyCheck = 1;
		// Clearing all traits leaves the config rows alone to decide the outcome. Check timers of
		// 1 make each check fall due in the coming month.
		wife.firstTrait = wife.secondTrait = anna.firstTrait = anna.secondTrait = Trait.None;
		Config.probabilitiesToGetPregant[0].probabilityToGetPregant = 100;
		Individual old = ai[2].paterfamilias;
		// Ages count months, as the one-month step of anna's age below shows.
		old.age = 700;
		old.durationUntilIllnessCheck = 1;
		old.illnessProtectionTime = 0;
		old.firstTrait = old.secondTrait = Trait.None;
		Config.probabilitiesToDie[0].probabilityToDie = 100;
		Config.illnessDuration = new minMaxInt { minimum = 1, maximum = 1 };
		int age = anna.age;

		RunMonth();

		Assert.Equal(age + 1, anna.age);
		Assert.Contains(groom.spouse, daughters);
		Assert.Contains(groom.spouse, ai[1].FamilyMembers);
		Assert.DoesNotContain(groom.spouse, ai[0].FamilyMembers);
		// A pregnancy that began this month shows as 9.
		Assert.Equal(9, wife.pregnant);
		Assert.True(old.dead);
		// The dead head has been replaced by a living member of the same family.
		Assert.NotSame(old, ai[2].paterfamilias);
		Assert.False(ai[2].paterfamilias.dead);
	}

	[Fact]
	public void PregnancyAndIllnessChancesFollowTheConfigRowsForChildrenAndAge()
	{
		NewGame();
		// Rows are keyed by children already born. The mother with two children falls under the
		// row for 2, so her chance is 0. The childless bride falls under the row for 0, so hers is
		// 100.
		Config.probabilitiesToGetPregant = new[]
		{
			new ProbabilityToGetPregant { childNumber = 0, probabilityToGetPregant = 100 },
			new ProbabilityToGetPregant { childNumber = 2, probabilityToGetPregant = 0 },
		};
		// Age rows in months. At 700, fifty falls under the 600 row and has a 0 chance. At 730,
		// sixty falls under the 720 row and has a 100 chance. An illness length of 1 resolves the
		// illness within the month.
		Config.probabilitiesToDie = new[] { new ProbabilityToDie { age = 600, probabilityToDie = 0 }, new ProbabilityToDie { age = 720, probabilityToDie = 100 } };
		Config.illnessDuration = new minMaxInt { minimum = 1, maximum = 1 };
		List<Family> ai = LoneAIFamilies();
		// A mother of two in the player's family, a new wife in an AI family.
		Individual mother = MarryRandom(Family.paterfamilias);
		mother.HaveAChild();
		mother.HaveAChild();
		Individual bride = MarryRandom(ai[0].paterfamilias);
		bride.age = 240;
		Individual fifty = ai[1].paterfamilias, sixty = ai[2].paterfamilias;
		fifty.age = 700;
		sixty.age = 730;
		foreach (Individual person in new[] { mother, bride, Family.paterfamilias, ai[0].paterfamilias, fifty, sixty })
		{
			person.firstTrait = person.secondTrait = Trait.None;
			person.durationUntilPregnancyCheck = person.durationUntilIllnessCheck = 1;
			person.illnessProtectionTime = 0;
		}

		RunMonth();

		Assert.Equal(0, mother.pregnant);
		Assert.Equal(9, bride.pregnant);
		Assert.False(fifty.dead);
		Assert.True(sixty.dead);
	}

	[Fact]
	public void WithoutAnHeirTheHeadsDeathEndsTheGame()
	{
		NewGame();
		// An illness length of 1 ends this month. A new game gives the head no spouse or child, so
		// nobody can succeed.
		Family.paterfamilias.illnessDuration = 1;

		RunMonth();

		Assert.True(Family.paterfamilias.dead);
		MessageDetailBox box = MessageSystem.instance.detailBox;
		// The third option of the detail box carries the game-over callback. Calling Option3
		// stands in for the player's click.
		Assert.IsType<MessageCallbackGameOver>(box.currentData.option3);
		Assert.True(box.button3.activeSelf);
		box.Option3();
		Assert.True(Ui.gameOverScreen.IsOpen);
	}

	[Fact]
	public void ARelativesDeathLeavingNoHeirIsANoticeAndNotTheEndOfTheGame()
	{
		NewGame();
		Individual wife = MarryRandom(Family.paterfamilias);
		// With no children, the wife is next in line, so her death is the one that removes the
		// last heir.
		Assert.Same(wife, Family.GetCurrentHeir());
		View.Init(wife);

		DeveloperUI.instance.Die();

		Assert.False(Family.paterfamilias.dead);
		Assert.IsNotType<MessageCallbackGameOver>(MessageSystem.instance.detailBox.currentData?.option3);
		// The death shows up only as a notice in the player-family message box.
		Assert.Contains(MessageSystem.instance.activeMessageBoxes[MessageDataType.playerFamily].currentData, m => m.descriptionKey == "id_message_death_other_description");
	}

	[Fact]
	public void TheHeadSearchesASpouseMarriesHerAndSetsAnHeir()
	{
		NewGame();
		Family bridesFamily = LoneAIFamilies()[0];
		GiveDaughters(bridesFamily);
		Individual anna = Family.paterfamilias;
		Individual bride = MarryFirstOffered(anna);

		Assert.Same(bride, anna.spouse);
		Assert.Same(anna, bride.spouse);
		Assert.Same(Family, bride.family);
		Assert.Contains(bride, Family.FamilyMembers);
		// The bride leaves her own family's member list and joins the player's.
		Assert.DoesNotContain(bride, bridesFamily.FamilyMembers);

		// A child comes before the wife in the line of heirs; the head names her heir.
		Individual child = bride.HaveAChild();
		// A child outranks the wife in the line of heirs. Setting an explicit heir overrides that
		// order.
		Assert.Same(child, Family.GetCurrentHeir());
		View.Init(bride);
		GameHost.Click(View.setAsHeir);
		Assert.Same(bride, Family.heir);
		Assert.Same(bride, Family.GetCurrentHeir());
	}

	[Fact]
	public void AWomanLeadingTheFamilyKeepsItWhenSheMarriesAndHerHusbandJoinsIt()
	{
		NewGame(creation => creation.maleToggle.isOn = false);
		// A family's second grown son, who is not its heir, is free to marry.
		Individual father = LoneAIFamilies().First(f => f.paterfamilias.male).paterfamilias;
		MarryRandom(father);
		father.HaveAChildNonRandom(true).age = 300;
		father.HaveAChildNonRandom(true).age = 290;
		Individual anna = Family.paterfamilias;
		Individual groom = MarryFirstOffered(anna);

		Assert.Same(groom, anna.spouse);
		// The wife stays head of her family, and the husband becomes a member of it.
		Assert.Same(Family, anna.family);
		Assert.Same(Family, groom.family);
		Assert.Same(anna, Family.paterfamilias);
		Assert.Contains(groom, Family.FamilyMembers);
	}

	[Fact]
	public void TheMarriageListOffersFreeAdultsOfOtherFamiliesAndAMinorIsRefused()
	{
		NewGame();
		Family other = LoneAIFamilies()[0];
		List<Individual> daughters = GiveDaughters(other);
		// Four daughters are excluded, each for one reason: under the majority age, holding a job,
		// promised to someone, and the family's default heir. Only the rest should be offered.
		daughters[1].age = Config.majorityAge - 1;
		daughters[2].jobMode = Jobmode.commercialAgent;
		daughters[3].promisedSpouse = Family.paterfamilias;
		View.Init(Family.paterfamilias);

		GameHost.Click(View.searchForSpouse);
		List<Individual> offered = View.marriageScreen.content.GetComponentsInChildren<MarriageListItem>()
			.Select(item => SceneWiring.Get<Individual>(item, "individual")).ToList();
		// Both sides are sorted by name, so list order does not affect the comparison.
		Assert.Equal(daughters.Where(d => d != daughters[1] && d != daughters[2] && d != daughters[3] && d != other.defaultHeir).OrderBy(d => d.name), offered.OrderBy(d => d.name));

		GameHost.Click(GameHost.Button(View.marriageScreen, "CloseButton"));
		Assert.False(View.marriageScreen.IsOpen);
		Individual wife = MarryRandom(Family.paterfamilias);
		Individual baby = wife.HaveAChild();
		View.Init(baby);
		// For a minor the search button is inactive and clicking it opens nothing. The family may
		// still arrange the child's marriage, but the child cannot marry the head.
		Assert.True(Inactive(View.searchForSpouse));
		GameHost.Click(View.searchForSpouse);
		Assert.False(View.marriageScreen.IsOpen);
		Assert.True(Family.CanBeMarriedByPlayer(baby));
		Assert.False(Family.CanBeMarriedBy(baby, Family.paterfamilias));
	}

	[Fact]
	public void TheChosenHeirOrElseTheOldestSonThenDaughterSucceedsTheHead()
	{
		NewGame();
		Individual anna = Family.paterfamilias;
		Individual wife = MarryRandom(anna);
		Individual daughter = wife.HaveAChildNonRandom(false);
		Individual son = wife.HaveAChildNonRandom(true);
		// The newborn son is the heir at once.
		Assert.Same(son, Family.GetCurrentHeir());
		daughter.age = 30;
		son.age = 10;
		// Even when the daughter is older, the default heir stays the son.
		Assert.Same(son, Family.FindDefaultHeir());

		View.Init(daughter);
		GameHost.Click(View.setAsHeir);
		Assert.Same(daughter, Family.GetCurrentHeir());
		// Die acts on the daughter still shown in the view. Her death clears the chosen heir and
		// falls back to the default.
		DeveloperUI.instance.Die();
		Assert.Null(Family.heir);
		Assert.Same(son, Family.GetCurrentHeir());

		View.Init(anna);
		DeveloperUI.instance.Die();
		// The son takes over as head, and his mother becomes the next heir.
		Assert.Same(son, Family.paterfamilias);
		Assert.Same(wife, Family.GetCurrentHeir());
	}

	[Fact]
	public void AMemberIsMadeCaptainAgentAndMayorCandidateAndRecalled()
	{
		NewGame();
		Individual anna = Family.paterfamilias;
		View.Init(anna);

		GameHost.Click(View.setAsCaptian);
		JobListItem[] ships = View.jobScreen.listParent.GetComponentsInChildren<JobListItem>();
		// The ship list has one row per fleet in the player's fleet list. Recalling the captain
		// hands the flagship back to its default captain.
		Assert.Equal(GameController.instance.playerFleet.Count, ships.Length);
		Click(ships[0]);
		Ship flagship = GameController.instance.playerFleet[0].FlagShip;
		Assert.Equal(Jobmode.captain, anna.jobMode);
		Assert.Same(anna, flagship.Captain);
		GameHost.Click(View.recallFromJob);
		Assert.Equal(Jobmode.none, anna.jobMode);
		Assert.Same(flagship.defaultCaptain, flagship.Captain);

		GameHost.Click(View.setAsAgent);
		// Waits one frame so the town rows are built before they are counted.
		GameHost.Frame();
		JobListItem[] towns = View.jobScreen.listParent.GetComponentsInChildren<JobListItem>();
		Assert.Equal(TownManager.instance.townIDs.Values.Count(t => t.mayor.faction == factions.hanse), towns.Length);
		Click(towns[0]);
		// The agent's town is read from anna's location, so taking the job moves her there.
		Town town = anna.currentLocation.GetTown();
		Assert.Equal(Jobmode.commercialAgent, anna.jobMode);
		Assert.Same(anna, town.commercialAgents[Family]);
		GameHost.Click(View.recallFromJob);
		Assert.Null(town.commercialAgents[Family]);

		// The council side opens the election: the town waits for the player's candidate.
		Family.hometown.Council.waitForPlayerAction = 1;
		View.Init(anna);
		GameHost.Click(View.setAsMayorCandidate);
		GameHost.Frame();
		Click(View.jobScreen.listParent.GetComponentsInChildren<JobListItem>().Single(row => row.GetTownName() == Family.hometown.name));
		Assert.Equal(Jobmode.mayorCandidate, anna.jobMode);
		Assert.Same(anna, Family.hometown.mayorCandidate);
		GameHost.Click(View.recallFromJob);
		Assert.Null(Family.hometown.mayorCandidate);
		// A recalled candidate stays in, or goes back to, the hometown.
		Assert.Same(Family.hometown, anna.currentLocation.GetTown());
	}

	[Fact]
	public void AnAgentWaitsTheConfiguredMonthsBeforeTheSameJobAgain()
	{
		NewGame();
		Individual anna = Family.paterfamilias;
		View.Init(anna);
		GameHost.Click(View.setAsAgent);
		Click(View.jobScreen.listParent.GetComponentsInChildren<JobListItem>()[0]);
		GameHost.Click(View.recallFromJob);

		// Recall starts a one-month wait before the same job can be taken. During that wait the
		// agent button is inactive and does not open the job screen.
		Assert.Equal(1, (int)System.Math.Round(anna.GetNumMonthsBeforeCanTakeJob(Jobmode.commercialAgent)));
		Assert.True(Inactive(View.setAsAgent));
		GameHost.Click(View.setAsAgent);
		Assert.False(View.jobScreen.IsOpen);

		// A month is 600 frames at normal speed.
		Assert.False(GameHost.RunUntil(() => anna.GetNumMonthsBeforeCanTakeJob(Jobmode.commercialAgent) == 0, 500));
		// Within 500 frames the wait is not yet over. Within about 200 frames more it is, which
		// brackets the 600-frame month.
		Assert.True(GameHost.RunUntil(() => anna.GetNumMonthsBeforeCanTakeJob(Jobmode.commercialAgent) == 0, 200));
		View.Init(anna);
		Assert.False(Inactive(View.setAsAgent));
	}

	[Fact]
	public void TheStatusBarButtonShowsTheFamilyTreeAsTheFamilyStands()
	{
		NewGame();
		Individual anna = Family.paterfamilias;
		Individual wife = MarryRandom(anna);
		Individual son = wife.HaveAChildNonRandom(true);
		Individual daughter = wife.HaveAChildNonRandom(false);
		BetterFamilyTree tree = Ui.familyTree;

		GameHost.Click(Ui.statusBar.familyTreeButton);

		Assert.Equal(GameLocation.FamilyTree, GameController.instance.CurrentLocation);
		Assert.Same(tree.familycam, CameraManager.CurrentCamera);
		Assert.Equal(Family.familyName, tree.familyName[0].text);
		Assert.Same(anna, tree.paterFamiliasFrame.portrait.individual);
		Assert.Same(wife, tree.paterFamiliasFrame.spousePortrait.individual);
		// Only active second-generation frames count, and they follow birth order: son first, then
		// daughter.
		Assert.Equal(new[] { son, daughter }, tree.secondGenPortraits.Where(p => p.gameObject.activeSelf).Select(p => p.portrait.individual));
		Assert.Equal(anna.name, tree.paterFamiliasFrame.portrait.individualName.text);

		// The status-bar button toggles. A second click leaves the tree and goes back to the world
		// map.
		GameHost.Click(Ui.statusBar.familyTreeButton);
		Assert.Equal(GameLocation.Worldmap, GameController.instance.CurrentLocation);
	}
}
