using UnityEngine;
using static SceneWiring;

public static partial class GameHost
{
	/// <summary>The council scene: what the mayor election's scene file holds.</summary>
	static void BuildCouncilScene()
	{
	}
}
