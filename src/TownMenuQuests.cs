/*
 * Keeps one TownQuestItem per quest of the current town. A full refresh destroys and recreates the
 * items, while a plain refresh only asks each existing item to update its completion state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TownMenuQuests : MonoBehaviour
{
    public GameObject questPrefab;
    public Transform contentTransform;

    [HideInInspector]
    public TownMenu townMenu;

    public List<TownQuestItem> allItems;
    public void Init()
    {
        RefreshList(true);
    }

    public void RefreshList(bool fullRefresh = false)
    {
        if(fullRefresh)
        {
            for(int i = allItems.Count-1; i >= 0; --i)
            {
                Destroy(allItems[i].gameObject);
            }
            allItems.Clear();
            // Walking allQuests backwards adds the last quest first, so the list shows the quests
            // in reverse order.
            for (int i = townMenu.currentTown.allQuests.Count-1; i >= 0 ; --i)
            {
                Quest quest = townMenu.currentTown.allQuests[i];

                GameObject go = Instantiate(questPrefab, contentTransform);
                TownQuestItem button = go.GetComponent<TownQuestItem>();
                button.SetQuestData(quest);
                allItems.Add(button);
            }
        }
        else
        {
            foreach(TownQuestItem item in allItems)
            {
                item.Refresh();
            }
        }
    }
}
