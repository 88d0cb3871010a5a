/*
 * Keeps one integer standing and one fractional SubStanding for each faction, with the standings
 * meant to total 100. Init rescales the serialized list to percentages and builds a dictionary
 * that holds the same StandingData objects. ChangeStanding adds to SubStanding and turns each full
 * 100 into one standing point. When a whole point moves, the other factions are rescaled so the
 * total returns to 100, and the town whose council holds this instance gets its menu rechecked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Diplomacy : SerializableNoMonoBehaviour
{
	/// <summary>
	/// Serialized source of the standings; the dictionary built by Init holds these same
	/// StandingData objects, so a change made through either is seen by both.
	/// </summary>
	public List<StandingDataHelper> FactionsStandingsList;

	private Dictionary<factions, StandingData> FactionsStandings;

	/// <summary>
	/// Must run before the getters or ChangeStanding, which all read the dictionary built here.
	/// </summary>
	public void Init()
	{
		NormalizeStandings();

		InitializeFactionsStandings();
	}

	private void InitializeFactionsStandings()
	{
		// The dictionary is built only once, and when a faction appears twice in the list, the
		// first entry wins.
		if (FactionsStandings == null)
		{
			FactionsStandings = new Dictionary<factions, StandingData>();
			foreach (StandingDataHelper item in FactionsStandingsList)
			{
				if (!FactionsStandings.ContainsKey(item.Faction))
				{
					FactionsStandings.Add(item.Faction, item.StandingData);
				}
			}
		}
	}

	private void NormalizeStandings()
	{
		float num = 0;
		for (int i = 0; i < FactionsStandingsList.Count; i++)
		{
			num += FactionsStandingsList[i].StandingData.Standing;
		}

		for (int j = 0; j < FactionsStandingsList.Count; j++)
		{
			// Each standing becomes its percent share of the total, truncated: 10 and 30 (total
			// 40) become 25 and 75, while 1, 1, 1 become 33 each, so the result can total less
			// than 100.
			FactionsStandingsList[j].StandingData.Standing = (int)(FactionsStandingsList[j].StandingData.Standing / num * 100);
		}
	}

	public int GetStanding(factions faction_)
	{
		StandingData standingData = new StandingData();
		FactionsStandings.TryGetValue(faction_, out standingData);

		return standingData.Standing;
	}

	public float GetSubStanding(factions faction_)
	{
		StandingData standingData = new StandingData();
		FactionsStandings.TryGetValue(faction_, out standingData);
		return standingData.SubStanding;
	}

	/// <summary>
	/// Sorts a new list, so the dictionary's order is untouched, though the StandingData values are
	/// shared; List.Sort is not stable, so equal standings come back in no fixed order.
	/// </summary>
	public List<KeyValuePair<factions, StandingData>> GetSortedStandings(bool ascending_ = true)
	{
		List<KeyValuePair<factions, StandingData>> list = new List<KeyValuePair<factions, StandingData>>();
		list.AddRange(FactionsStandings);

		if (ascending_)
		{
			list.Sort((KeyValuePair<factions, StandingData> x, KeyValuePair<factions, StandingData> y) => x.Value.Standing.CompareTo(y.Value.Standing));
		}
		else
		{
			list.Sort((KeyValuePair<factions, StandingData> x, KeyValuePair<factions, StandingData> y) => y.Value.Standing.CompareTo(x.Value.Standing));
		}

		return list;
	}

	public void ChangeStanding(factions faction_, int amount_)
	{
		// While the current scenario reports that standings are not updated, the change is
		// dropped.
		if (ScenarioManager.instance != null && ScenarioManager.instance.currentScenario != null && !ScenarioManager.instance.currentScenario.IsStandingUpdated())
		{
			return;
		}

		if (FactionsStandings.ContainsKey(faction_))
		{
			StandingData value = FactionsStandings[faction_];
			// Example: Standing 20, SubStanding 50 and amount 180 give 230; two carries leave
			// Standing 22 and SubStanding 30, and each carry is capped at 100.
			value.SubStanding += amount_;

			int standing = value.Standing;

			if (value.SubStanding >= 100f)
			{
				while (value.SubStanding >= 100f)
				{
					value.Standing = Math.Min(100, value.Standing + 1);
					value.SubStanding -= 100f;
				}
				value.SubStanding = Mathf.Max(StandingData.LOWER_THRESHOLD, value.SubStanding);
			}
			else if (value.SubStanding <= 0f)
			{
				// The test is <= 0, so landing exactly on 0 also costs a point: SubStanding 50
				// with amount -50 ends one point lower with SubStanding 100 before the upper
				// clamp.
				while (value.SubStanding <= 0f)
				{
					value.Standing = Math.Max(0, value.Standing - 1);
					value.SubStanding += 100f;
				}
				value.SubStanding = Mathf.Min(value.SubStanding, StandingData.UPPER_THRESHOLD);
			}

			// Only a whole-point change rebalances the other factions.
			if (standing != value.Standing)
			{
				RecalculateStandingPercentage(faction_);
			}
		}
	}

	private void RecalculateStandingPercentage(factions faction_)
	{
		int sum = 0;
		foreach (KeyValuePair<factions, StandingData> item in FactionsStandings)
		{
			sum += item.Value.Standing;
		}

		// Others hold myBeforeValue and may hold myAfterValue. Example: A rises to 30, B is 50, C
		// is 21; the others hold 71 but may hold 70, so B becomes 49, C stays 21 and the total is
		// 100.
		int myBeforeValue = sum - FactionsStandings[faction_].Standing;
		int myAfterValue = 100 - FactionsStandings[faction_].Standing;
		float multiplier;

		if (myBeforeValue == 0)
		{
			multiplier = 0;
		}
		else
		{
			multiplier = (float)myAfterValue / (float)myBeforeValue;
		}

		int normalizedSum = FactionsStandings[faction_].Standing;
		foreach (KeyValuePair<factions, StandingData> item in FactionsStandings)
		{
			if (item.Key != faction_)
			{
				item.Value.Standing = Mathf.RoundToInt(multiplier * item.Value.Standing);
				normalizedSum += item.Value.Standing;
			}
		}

		// Rounding can leave the total a few points off, so random other factions move one point
		// at a time toward 100. A picked faction leaves the list until the list empties and is
		// refilled, and factions that would go below zero are skipped.
		int remainingCalculate = normalizedSum > 100 ? -1 : 1;
		List<factions> candidates = new List<factions>();
		while (normalizedSum != 100)
		{
			if (candidates.Count == 0)
			{
				foreach (KeyValuePair<factions, StandingData> item in FactionsStandings)
				{
					if (item.Key != faction_ && item.Value.Standing + remainingCalculate >= 0)
					{
						candidates.Add(item.Key);
					}
				}
			}

			if (candidates.Count == 0)
			{
				break;
			}

			factions randomFaction = candidates[UnityEngine.Random.Range(0, candidates.Count)];
			FactionsStandings[randomFaction].Standing += remainingCalculate;
			normalizedSum += remainingCalculate;
			candidates.Remove(randomFaction);
		}

		// Only the first town whose council holds this exact instance is rechecked.
		foreach (Transform child in TownManager.instance.allTowns)
		{
			Town t = child.GetComponent<Town>();
			if (t.Council.CouncilTownData.CouncilDiplomacy == this)
			{
				GameController.instance.ui.CheckTownMenuForTownDataChange(t);
				break;
			}
		}
	}

	public int GetMinReputationToTradeGoodsOfQuality(goodQuality quality, factions faction)
	{
		return GameController.instance.generalConfig.minReputationToTradeGoodQuality[(int)quality];
	}
}
