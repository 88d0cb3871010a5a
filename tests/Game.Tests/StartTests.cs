/*
 * Checks booting to the main menu, a new game's first three months, the character creation's names
 * and sex, and placeholder filling in a chosen language, each on a game booted inside the test.
 */
using UnityEngine.UI;
using Xunit;

// The engine stand-in holds one world at a time: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests : OwnDocuments
{
	[Fact]
	public void BootShowsTheMainMenu()
	{
		GameHost.Boot();

		Assert.True(GameHost.RunUntil(() => GameHost.MainMenuShown, 600));
		Assert.NotNull(IOManager.instance);
		Assert.True(LocalizationManager.instance.IsReady());
		// The splash scene is checked only after one more frame past the menu.
		GameHost.Frame();
		Assert.False(ApplicationManager.instance.GetSceneInfo(Scenes.SplashScreen).isLoaded);
	}

	[Fact]
	public void ANewGameRunsMonthsWithTownsThatProduceAndTrade()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);

		Assert.True(GameHost.StartNewGame("Anna"));
		Assert.Equal("Anna", GameController.instance.playerFamily.paterfamilias.name);
		// The state line is compared before and after three months: the date must move three
		// months, and the towns' part must change, showing that production and trade ran.
		string start = GameHost.StateLine();
		int endMonth = GameController.instance.gameMonths + 3;
		Assert.True(GameHost.RunUntil(() => GameController.instance.gameMonths >= endMonth, 3 * 700));

		Assert.StartsWith("1450-01-01 money=5000 ships=2", start);
		Assert.StartsWith("1450-04-01", GameHost.StateLine());
		Assert.NotEqual(start.Substring(start.IndexOf("towns:")), GameHost.StateLine().Substring(GameHost.StateLine().IndexOf("towns:")));
	}

	[Fact]
	public void TheCharacterCreationTakesTheTypedNamesAndTheSex()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		// Filled inside the creation callback and read after StartNewGame returns.
		Text complete = null;

		// A typed first name stays when the sex changes; a random one would be replaced.
		Assert.True(GameHost.StartNewGame("Anna", creation =>
		{
			GameHost.TypeText(SceneWiring.Get<InputField>(creation, "lastName"), "Hansen");
			creation.maleToggle.isOn = false;
			complete = SceneWiring.Get<Text>(creation, "completeName");
		}));

		Individual founder = GameController.instance.playerFamily.paterfamilias;
		Assert.Equal("Anna Hansen", complete.text);
		Assert.Equal("Anna", founder.name);
		Assert.Equal("Hansen", GameController.instance.playerFamily.familyName);
		Assert.False(founder.male);
	}
}

public class LocalizationTests : OwnDocuments
{
	[Fact]
	public void PlaceholdersAreFilledInTheChosenLanguage()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		// Language index 2 is the one the English text is checked in; the dictionary then fills
		// the first string placeholder with "cog" and the first value with 250.
		LocalizationManager.instance.CurrentLanguage = 2;

		LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
		dict.AddKeyForString("cog", DictionaryValueIndex.First);
		dict.AddKeyForValue(250, DictionaryValueIndex.First);

		// TrimEnd drops a trailing carriage return that the stored text may keep.
		Assert.Equal("Buy a cog for 250 silver?", dict.Replace("id_ui_confirm_buy_ship").TrimEnd('\r'));
	}
}
