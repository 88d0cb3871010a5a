using UnityEngine;
using static SceneWiring;

public static partial class GameHost
{
	/// <summary>The battle scene: what the sea battle's scene file holds.</summary>
	static void BuildBattleScene()
	{
	}
}
