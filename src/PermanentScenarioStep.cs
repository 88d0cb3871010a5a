/*
 * A scenario step that calls DiscoverAmerica when the month counter equals one fixed value. It
 * reads border-map colors from the green channel before that discovery and from the blue channel
 * after it.
 */
using UnityEngine;

public class PermanentScenarioStep : ScenarioStep {
	
	public PermanentScenarioStep():base(){
	}
	
	public override void OnNextMonth (){
		base.OnNextMonth();
		if(GameController.instance.gameMonths == 17893){
			GameController.instance.DiscoverAmerica();
		}
	}
	
	public override float GetBorderMapColorValue (Color c)
	{
		if(!GameController.instance.americaDiscovered){
			return c.g;
		}
		return c.b;
	}
}
