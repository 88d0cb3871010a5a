using System;
using UnityEngine;

/// <summary>
/// The start: dotnet run --project example -- [--new-game NAME] [--months N]
/// Shows the main menu; with --new-game starts a game with that character name and runs N months.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string name = null;
		int months = 1;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--new-game" && i + 1 < args.Length)
			{
				name = args[++i];
			}
			else if (args[i] == "--months" && i + 1 < args.Length)
			{
				months = int.Parse(args[++i]);
			}
			else
			{
				Console.Error.WriteLine("usage: example [--new-game NAME] [--months N]");
				return 2;
			}
		}

		GameHost.Boot();
		if (!GameHost.RunUntil(() => GameHost.MainMenuShown, 600))
		{
			Console.Error.WriteLine("The main menu was not reached.");
			return 1;
		}
		Console.WriteLine("Main menu shown.");
		if (name == null)
		{
			return 0;
		}
		if (!GameHost.StartNewGame(name))
		{
			Console.Error.WriteLine("The new game did not start.");
			return 1;
		}
		Console.WriteLine(GameHost.StateLine());
		for (int i = 0; i < months; i++)
		{
			int nextMonth = GameController.instance.gameMonths + 1;
			if (!GameHost.RunUntil(() => GameController.instance.gameMonths >= nextMonth, 100000))
			{
				Console.Error.WriteLine("The month did not pass.");
				return 1;
			}
			Console.WriteLine(GameHost.StateLine());
		}
		return 0;
	}
}
