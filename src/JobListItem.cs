/*
 * One clickable row of a JobList, bound either to a town or to a convoy's flagship while the other
 * target stays null. OnClick hands both targets to SelectLocation, which uses whichever one the
 * job mode needs.
 */
using UnityEngine;
using UnityEngine.UI;

public class JobListItem : MonoBehaviour
{
	public Text locationName;

	private JobList list;

	private Town town;

	private Ship ship;

	public void Init(JobList _list, Town _town)
	{
		list = _list;
		town = _town;
		ship = null;
		locationName.text = LocalizationManager.instance.GetLocalizedValue(town.name);
		// In scenarios limited to one town, rows for any town other than the one keyed
		// id_name_luebeck are disabled.
		if (ScenarioManager.instance.currentScenario.OnlyLuebeck() && town.name != "id_name_luebeck")
		{
			GetComponent<StyledButton>().SetActive(active: false);
		}
	}

	public void Init(JobList _list, Convoy _convoy)
	{
		list = _list;
		town = null;
		ship = _convoy.FlagShip;
		locationName.text = ship.mName;
	}

	public void OnClick()
	{
		list.SelectLocation(town, ship);
	}

	public string GetTownName()
	{
		return town.name;
	}
}
