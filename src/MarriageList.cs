/*
 * Shows spouse candidates from other families for one person and performs the marriage once one is
 * chosen. IndividualDetailView opens it via ShowListFor, each candidate row gets SetData with this
 * list, and choosing or closing re-inits the detail view for the original person.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MarriageList : WindowController
{
	public RectTransform content;

	public GameObject itemPrefab;

	public Text noSpousesAvailableText;

	private Individual individual;

	private List<MarriageListItem> allItems = new List<MarriageListItem>();

	public void ShowListFor(Individual _individual)
	{
		individual = _individual;
		ShowWindow();
	}

	/// <summary>
	/// chosenSpouse is the partner; individual is the person the list was opened for. The family's
	/// standing with its council faction changes first by the configured marriage amount, naming
	/// only this person. A woman who heads her family marries with autoMarryToMaleFamily false;
	/// everyone else passes true.
	/// </summary>
	public void ChooseSpouse(Individual chosenSpouse)
	{
		List<Individual> list = new List<Individual>();
		list.Add(individual);
		individual.family.council.CouncilFactionData.familyDiplomacy.ChangeStanding(individual.family, CouncilManager.instance.councilConfig.marryPersonTradeFaction, list);
		if (!individual.male && individual.family.paterfamilias == individual)
		{
			individual.Marry(chosenSpouse, autoMarryToMaleFamily: false);
		}
		else
		{
			individual.Marry(chosenSpouse, autoMarryToMaleFamily: true);
		}
		SoundManager.instance.PlayEffectSound("cheers", 1);
		SoundManager.instance.PlayEffectSound("marry", 0);
		Achievements.instance.SetAchievement("ACHIEVEMENT_MARRY");
		GameController.instance.ui.individualView.Init(individual);
		base.gameObject.SetActive(value: false);
	}

	public void Close()
	{
		GameController.instance.ui.individualView.Init(individual);
		CloseWindow();
	}

	protected override void OnInit()
	{
	}

	protected override void OnWindowOpened()
	{
		UpdateList();
	}

	protected override void OnUpdate()
	{
		UpdateList(scrollToBeginning: false);
	}

	protected override void OnWindowClosed()
	{
	}

	private void UpdateList(bool scrollToBeginning = true)
	{
		// Rows are rebuilt from FindPossibleSpousesInOtherFamilies. The scroll position is kept or
		// reset as in JobList, and the no-spouses text shows only when no rows result.
		ScrollRect component = content.transform.parent.parent.gameObject.GetComponent<ScrollRect>();
		float verticalNormalizedPosition = component.verticalNormalizedPosition;
		foreach (MarriageListItem allItem in allItems)
		{
			Object.Destroy(allItem.gameObject);
		}
		allItems.Clear();
		if (allItems.Count > 0)
		{
			content.sizeDelta = new Vector2(0f, (float)allItems.Count * (((RectTransform)allItems[0].transform).sizeDelta.y + 10f));
		}
		List<Individual> list = individual.family.FindPossibleSpousesInOtherFamilies(individual);
		for (int i = 0; i < list.Count; i++)
		{
			MarriageListItem component2 = Object.Instantiate(itemPrefab, content).GetComponent<MarriageListItem>();
			component2.SetData(list[i], this);
			allItems.Add(component2);
		}
		if (allItems.Count > 0)
		{
			// Height is rows × (row height + 10 spacing); e.g. 3 rows of 80 give 270.
			content.sizeDelta = new Vector2(0f, (float)allItems.Count * (((RectTransform)allItems[0].transform).sizeDelta.y + 10f));
			if (scrollToBeginning)
			{
				component.verticalNormalizedPosition = 1f;
			}
			else
			{
				component.verticalNormalizedPosition = verticalNormalizedPosition;
			}
		}
		noSpousesAvailableText.gameObject.SetActive(allItems.Count == 0);
	}
}
