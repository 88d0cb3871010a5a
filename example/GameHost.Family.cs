using System;
using UnityEngine;
using UnityEngine.UI;
using static SceneWiring;

public static partial class GameHost
{
	/// <summary>
	/// The family windows as the UI scene holds them: the individual view's buttons wired to its
	/// handlers, the marriage and job lists inside their scroll views with their row prefabs (whose
	/// button reaches the row) and the marriage list's close button, and the status bar's family
	/// tree button.
	/// </summary>
	static void BuildFamilyWindows(UiMain ui)
	{
		IndividualDetailView view = ui.individualView;
		// The buttons and trait texts carry their tooltips.
		foreach (Component c in new Component[] { view.openFamilyTreeButton, view.setAsCaptian, view.setAsAgent, view.setAsMayorCandidate,
			view.recallFromJob, view.searchForSpouse, view.setAsHeir, view.trait1Text, view.trait2Text })
		{
			Wire(c.gameObject.AddComponent<TooltipTrigger>());
		}
		view.searchForSpouse.leftClick.AddListener(view.SearchSpouse);
		view.setAsCaptian.leftClick.AddListener(() => view.ShowJobs((int)Jobmode.captain));
		view.setAsAgent.leftClick.AddListener(() => view.ShowJobs((int)Jobmode.commercialAgent));
		view.setAsMayorCandidate.leftClick.AddListener(() => view.ShowJobs((int)Jobmode.mayorCandidate));
		view.recallFromJob.leftClick.AddListener(view.RecallFromJob);
		view.setAsHeir.leftClick.AddListener(view.SetAsHeir);
		view.openFamilyTreeButton.leftClick.AddListener(view.FocusInTree);
		StyledButton decide = view.decideForSpouse.AddComponent<StyledButton>();
		Wire(decide);
		decide.leftClick.AddListener(view.ChooseSpouse);
		ui.statusBar.familyTreeButton.leftClick.AddListener(ui.ToggleFamilyTree);

		// The lists find their scroll view two levels above their content.
		view.marriageScreen.content = ScrollContent(view.marriageScreen.transform);
		view.marriageScreen.itemPrefab = Prefab("Host/MarriageListItem", typeof(MarriageListItem), typeof(StyledButton));
		Listen(view.marriageScreen.itemPrefab.GetComponent<StyledButton>(), view.marriageScreen.itemPrefab.GetComponent<MarriageListItem>(), "Select");
		Listen(Create<StyledButton>("CloseButton", view.marriageScreen.transform), view.marriageScreen, "Close");
		view.jobScreen.listParent = ScrollContent(view.jobScreen.transform);
		view.jobScreen.listItemPrefab = Prefab("Host/JobListItem", typeof(JobListItem), typeof(StyledButton));
		Listen(view.jobScreen.listItemPrefab.GetComponent<StyledButton>(), view.jobScreen.listItemPrefab.GetComponent<JobListItem>(), "OnClick");
	}

	/// <summary>Opens a family member's view as the player does: the family members list from the status bar, then the member's row.</summary>
	public static void OpenFamilyMember(Individual member)
	{
		UiMain ui = GameController.instance.ui;
		if (ui.dropDownList.dropDownMode != DropDownListMode.FamilyMembers)
		{
			Click(ui.statusBar.showFamilyMemberButton);
		}
		Click(ui.dropDownList.allItems.Find(row => Get<Individual>(row, "individual") == member).GetComponent<StyledButton>());
	}

	static RectTransform ScrollContent(Transform window)
	{
		GameObject scrollView = Build("ScrollView", window, typeof(ScrollRect));
		return (RectTransform)NewObject("Content", NewObject("Viewport", scrollView.transform).transform).transform;
	}

	/// <summary>
	/// The family tree's frames: the couple frames of each generation, the camera with its preset
	/// positions and the borders it keeps within.
	/// </summary>
	static void BuildFamilyTreeFrames(BetterFamilyTree tree)
	{
		tree.paterFamiliasPortraits = tree.paterFamiliasFrame;
		tree.firstGenPortraits = Couples("FirstGen", 5, tree.transform);
		tree.secondGenPortraits = Couples("SecondGen", 6, tree.transform);
		tree.thirdGenPortraits = Couples("ThirdGen", 6, tree.transform);
		tree.fourthGenPortraits = Couples("FourthGen", 6, tree.transform);

		familycamera camera = tree.familycam.gameObject.AddComponent<familycamera>();
		var positions = new FamilySceneCameraPosition[8];
		for (int i = 0; i < positions.Length; i++)
		{
			positions[i] = Create<FamilySceneCameraPosition>("CameraPosition" + i, tree.transform);
			positions[i].transform.localPosition = new Vector3(0, 10 - 5 * (i % 5), -20);
		}
		Set(camera, "cameraPositions", positions);
		Set(camera, "upperLeftBorder", new[] { Point("UpperLeftFar", tree.transform, -50, 50, -30), Point("UpperLeftNear", tree.transform, -20, 20, -5) });
		Set(camera, "lowerRightBorder", new[] { Point("LowerRightFar", tree.transform, 50, -50, -30), Point("LowerRightNear", tree.transform, 20, -20, -5) });
	}

	static System.Collections.Generic.List<PortraitCouple> Couples(string name, int count, Transform parent)
	{
		var couples = new System.Collections.Generic.List<PortraitCouple>();
		for (int i = 0; i < count; i++)
		{
			couples.Add(Create<PortraitCouple>(name + i, parent));
		}
		return couples;
	}

	static Transform Point(string name, Transform parent, float x, float y, float z)
	{
		Transform point = NewObject(name, parent).transform;
		point.localPosition = new Vector3(x, y, z);
		return point;
	}
}
