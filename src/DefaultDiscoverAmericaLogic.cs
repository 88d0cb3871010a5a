/// <summary>
/// Triggers America's discovery only in the month whose counter equals exactly 17893.
/// </summary>
public class DefaultDiscoverAmericaLogic : ScenarioStep
{
	public override void OnNextMonth()
	{
		base.OnNextMonth();
		if (GameController.instance.gameMonths == 17893)
		{
			GameController.instance.DiscoverAmerica();
		}
	}
}
