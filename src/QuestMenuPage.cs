/*
 * Lists the current town's quests as spawned items, or shows a help text when there are none.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestMenuPage : TabPageController {

	[SerializeField]
	GameObject questPrefab;
	[SerializeField]
	Transform contentTransform;
	[SerializeField]
	List<TownQuestItem> allItems;
	[SerializeField]
	GameObject helpNoTasks;
	[SerializeField]
	GameObject captionOpenTasks;

	TownMenuController townMenuController;

	public void RefreshList(bool fullRefresh)
	{
		if (fullRefresh) {
			// A full refresh destroys all items and spawns one per quest, walking the quest list
			// from its end so the last quest comes first. Otherwise the existing items only
			// refresh themselves.
			for (int i = allItems.Count - 1; i >= 0; i--) {
				Destroy (allItems [i].gameObject);
			}

			allItems.Clear ();
			for (int i = townMenuController.CurrentTown.allQuests.Count - 1; i >= 0; i--) {
				Quest q = townMenuController.CurrentTown.allQuests [i];
				GameObject go = Instantiate (questPrefab, contentTransform);
				TownQuestItem tqi = go.GetComponent<TownQuestItem>();
				tqi.SetQuestData (q);
				allItems.Add (tqi);
			}

			// Forces the layout to recompute now so item sizes are correct in this frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate (contentTransform.GetComponent<RectTransform> ());
		} else {
			foreach(TownQuestItem t in allItems)
            {
                t.Refresh();
            }
		}

		// The help text and the caption exclude each other, depending on whether any item exists.
		helpNoTasks.SetActive (allItems.Count == 0);
		captionOpenTasks.SetActive (allItems.Count > 0);
	}

    protected override void OnInit()
    {
        this.townMenuController = (TownMenuController)WindowController;
    }

    protected override void OnShowPage()
    {
        MissionManager.instance.OnMissionEvent(new MissionEventOpenTownTasks(true, this.townMenuController.CurrentTown));
        RefreshList(true);
        HintManager.instance.TriggerHint(HintManager.HintTrigger.HintTasks, HintWindow.HintWindowPosition.left);
    }

    protected override void OnUpdatePage()
    {
        RefreshList(true);
    }
}
