/*
 * Tracks the reputation of the families in one council as integer standings totalling 100, each
 * with a fractional SubStanding. Init seeds the first three families. ChangeStanding scales an
 * amount by the traits of the individuals who caused it and carries SubStanding into whole points.
 * A point change rescales the other families to keep the total at 100. Each accepted change also
 * drives player-facing effects: an animation, an achievement check, a dropdown refresh and a
 * mission event. Rescaling warns the player when another family's gain cost them reputation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FamilyDiplomacy : SerializableNoMonoBehaviour
{
	private Dictionary<Family, StandingData> familiesStandings;

	/// <summary>
	/// Needs at least three families, and only the first three get standings. Example: the first
	/// family gets 40 and 60 remain, so tempRep is 20. The float Random.Range gives 20 to 40, say
	/// 27.6, which is cast to 27, and the third gets 33.
	/// </summary>
	public void Init(List<Family> families, bool isHanse = false)
	{
		familiesStandings = new Dictionary<Family, StandingData>();
		StandingData stardingData1 = new StandingData();
		StandingData stardingData2 = new StandingData();
		StandingData stardingData3 = new StandingData();

		if (isHanse)
		{
			stardingData1.Standing = 10;
		}
		else
		{
			stardingData1.Standing = CouncilManager.instance.councilConfig.familyReputation.GetRandom(true);
		}

		float remainingRep = 100 - stardingData1.Standing;
		float tempRep = remainingRep / 3;

		stardingData2.Standing = (int)UnityEngine.Random.Range(tempRep, tempRep * 2);
		stardingData3.Standing = (int)remainingRep - stardingData2.Standing;

		familiesStandings.Add(families[0], stardingData1);
		familiesStandings.Add(families[1], stardingData2);
		familiesStandings.Add(families[2], stardingData3);

		// The seeded values total 100 when the first standing is at most 100, giving a multiplier
		// of 1 and no change.
		RecalculateStandingPercentage(families[0]);
	}

	public int GetStanding(Family _family)
	{
		// Indexes the dictionary directly, so a family outside this council throws
		// KeyNotFoundException.
		return familiesStandings[_family].Standing;
	}

	public float GetSubStanding(Family _family)
	{
		return familiesStandings[_family].SubStanding;
	}

	public void ChangeStanding(Family _family, float amount_, List<Individual> standingChangeTriggers_ = null)
	{
		if (ScenarioManager.instance != null && ScenarioManager.instance.currentScenario != null && !ScenarioManager.instance.currentScenario.IsStandingUpdated())
		{
			return;
		}

		// A zero amount exits before any side effect.
		if (amount_ == 0)
		{
			return;
		}

		float multiplier = 1;
		if (standingChangeTriggers_ != null)
		{
			// Each trigger multiplies once, and Righteous wins over Mendacious. Example: amount 50
			// with two Righteous triggers at 1.5 gives 112.5.
			foreach (Individual person in standingChangeTriggers_)
			{
				if (person.HasTrait(Trait.Righteous))
				{
					multiplier *= GameController.instance.familyConfig.righteousStandingMultiplier;
				}
				else if (person.HasTrait(Trait.Mendacious))
				{
					multiplier *= GameController.instance.familyConfig.mendaciousStandingMultiplier;
				}
			}
		}

		amount_ *= multiplier;

		StandingData standingData = familiesStandings[_family];
		standingData.SubStanding += amount_;

		float oldStanding = standingData.Standing;

		// Each full 100 of SubStanding is one point, kept within 0..100, and SubStanding is then
		// clamped to the StandingData thresholds.
		if (standingData.SubStanding >= 100f)
		{
			while (standingData.SubStanding >= 100f)
			{
				standingData.Standing = Math.Min(100, standingData.Standing + 1);
				standingData.SubStanding -= 100f;
			}
			standingData.SubStanding = Mathf.Max(StandingData.LOWER_THRESHOLD, standingData.SubStanding);
		}
		else if (standingData.SubStanding <= 0f)
		{
			while (standingData.SubStanding <= 0f)
			{
				standingData.Standing = Math.Max(0, standingData.Standing - 1);
				standingData.SubStanding += 100f;
			}
			standingData.SubStanding = Mathf.Min(standingData.SubStanding, StandingData.UPPER_THRESHOLD);
		}

		if (oldStanding != standingData.Standing)
		{
			RecalculateStandingPercentage(_family);
		}

		if (_family == GameController.instance.playerFamily)
		{
			// The animation shows the trait-scaled amount.
			StatusBar.instance.StandingAnimation(amount_);
		}

		if (familiesStandings.ContainsKey(GameController.instance.playerFamily))
		{
			// The achievement needs the player strictly ahead of every other family, so a tie
			// blocks it.
			bool isPlayerBestFamily = true;
			foreach (KeyValuePair<Family, StandingData> item in familiesStandings)
			{
				if (item.Key == GameController.instance.playerFamily)
				{
					continue;
				}

				if (item.Value.Standing >= familiesStandings[GameController.instance.playerFamily].Standing)
				{
					isPlayerBestFamily = false;
					break;
				}
			}

			if (isPlayerBestFamily)
			{
				Achievements.instance.SetAchievement("ACHIEVEMENT_FAMILY_HAS_HIGHEST_REPUTATION");
			}
		}

		// Runs on every accepted change, even when no whole point moved.
		GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.Hanse);

		if (_family == GameController.instance.GetFamilyFor(GameController.instance.ControlledPlayer))
		{
			MissionManager.instance.OnMissionEvent(new MissionEventGetReputationforFaction(true));
		}
	}

	public List<KeyValuePair<Family, StandingData>> GetSortedStandings(bool ascending_ = true)
	{
		List<KeyValuePair<Family, StandingData>> list = new List<KeyValuePair<Family, StandingData>>();
		list.AddRange(familiesStandings);

		if (ascending_)
		{
			list.Sort((KeyValuePair<Family, StandingData> x, KeyValuePair<Family, StandingData> y) => x.Value.Standing.CompareTo(y.Value.Standing));
		}
		else
		{
			list.Sort((KeyValuePair<Family, StandingData> x, KeyValuePair<Family, StandingData> y) => y.Value.Standing.CompareTo(x.Value.Standing));
		}

		return list;
	}

	private void RecalculateStandingPercentage(Family _family)
	{
		// The player's standing before rescaling, compared afterwards to detect a loss.
		int prevPlayerFamRep = 0;

		if (familiesStandings.ContainsKey(GameController.instance.playerFamily))
		{
			prevPlayerFamRep = familiesStandings[GameController.instance.playerFamily].Standing;
		}

		int sum = 0;
		foreach (KeyValuePair<Family, StandingData> item in familiesStandings)
		{
			sum += item.Value.Standing;
		}

		// The changed family keeps its value, and the others are scaled from what they hold to
		// what is left of 100.
		int myBeforeValue = sum - familiesStandings[_family].Standing;
		int myAfterValue = 100 - familiesStandings[_family].Standing;
		float multiplier;

		if (myBeforeValue == 0)
		{
			multiplier = 0;
		}
		else
		{
			multiplier = (float)myAfterValue / (float)myBeforeValue;
		}

		int normalizedSum = familiesStandings[_family].Standing;
		foreach (KeyValuePair<Family, StandingData> item in familiesStandings)
		{
			if (item.Key != _family)
			{
				item.Value.Standing = Mathf.RoundToInt(multiplier * item.Value.Standing);
				normalizedSum += item.Value.Standing;
			}
		}

		int remainingCalculate = normalizedSum > 100 ? -1 : 1;
		List<Family> candidates = new List<Family>();
		// Picked families stay in the candidate list, which is filled once, so the same family can
		// take several steps in a row.
		while (normalizedSum != 100)
		{
			if (candidates.Count == 0)
			{
				foreach (KeyValuePair<Family, StandingData> item in familiesStandings)
				{
					if (item.Key != _family && item.Value.Standing + remainingCalculate >= 0)
					{
						candidates.Add(item.Key);
					}
				}
			}

			if (candidates.Count == 0)
			{
				break;
			}

			Family randomFamily = candidates[UnityEngine.Random.Range(0, candidates.Count)];
			familiesStandings[randomFamily].Standing += remainingCalculate;
			normalizedSum += remainingCalculate;
		}

		// The warning animation and hint appear only when another family's change pushed the
		// player's standing down.
		if (_family != GameController.instance.playerFamily && familiesStandings.ContainsKey(GameController.instance.playerFamily))
		{
			int playerRepValue = familiesStandings[GameController.instance.playerFamily].Standing;
			if (playerRepValue < prevPlayerFamRep)
			{
				StatusBar.instance.StandingAnimation(-200);
				HintManager.instance.TriggerHint(HintManager.HintTrigger.HintFamilyStanding, HintWindow.HintWindowPosition.noChange);
			}
		}
	}
}
