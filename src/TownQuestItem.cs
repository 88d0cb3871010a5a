/*
 * Fills one quest card from a Quest: the localized title and text, the good to deliver and its
 * amount, an optional duration, and reward and malus slots chosen by whether the town's mayor
 * belongs to factions.hanse. SetQuestData must run first because Refresh and CompleteQuest use the
 * stored quest. Refresh updates only the deliver button and its tooltip.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public class TownQuestItem : MonoBehaviour
{
    

    public TooltipTrigger tooltipGoods;
    public Image goodToDeliver;
    public Text amount;
    public Text titleField;
    public Text textField;
    public Text durationText;

    public StyledButton button;
    public TooltipTrigger buttonTooltip;

    private TownMenuQuests questMenu;

    public RectTransform layoutRoot;
    public QuestBonusAndMalus[] rewards;
    public GameObject[] conjunctionText;
    Quest quest;
    public void SetQuestData(Quest _quest)
    {
        quest = _quest;
        //Update everything with quest data

        titleField.text = LocalizationManager.instance.GetLocalizedValue(quest.titleKey);
        // An empty text key leaves the body empty, so the faction text below is added without a
        // leading line break.
        if (quest.textKey != string.Empty)
        {
            textField.text = LocalizationManager.instance.GetLocalizedValue(quest.textKey);
        }
        else
        {
            textField.text = string.Empty;
        }
        amount.text = quest.count.ToString();
        durationText.gameObject.SetActive(false);
        // A duration of zero or less hides the text. Exactly one month picks the singular key and
        // any other count the plural one, with the month count passed as value 0.
        if (quest.durationInMonths > 0)
        {
            durationText.gameObject.SetActive(true);
            LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
            dict.AddKeyForValue(quest.durationInMonths, 0);
            
            if (quest.durationInMonths != 1)
            {
                durationText.text = dict.Replace("id_quest_active");
            }
            else
            {
                durationText.text = dict.Replace("id_quest_active_singular");
            }
        }
        goodToDeliver.sprite = GameController.instance.GetIconFromGoodId(quest.requestedGoods);
        tooltipGoods.SetAndDisplayNewKey("id_goodname_" + GameController.instance.mBaseGoods[quest.requestedGoods].mGoodNameID);

        // Every slot and conjunction is hidden first, so only the slots filled below stay visible.
        foreach(QuestBonusAndMalus b in rewards)
        {
            b.gameObject.SetActive(false);
        }
        
        foreach (GameObject go in conjunctionText)
        {
            go.SetActive(false);
        }

        

        int index = 0;
        //Handle rewards
        if (quest.town.mayor.faction == factions.hanse)
        {
            if(quest.titleKey != string.Empty)
            {
                titleField.text = LocalizationManager.instance.GetLocalizedValue(quest.titleKey);
            }
            // The faction-specific text goes on a new line after the body, or fills an empty body.
            if(quest.overwriteKeyForHanseTowns != string.Empty)
            {
                if (textField.text != string.Empty)
                {
                    textField.text += "\n";
                }
                textField.text += LocalizationManager.instance.GetLocalizedValue(quest.overwriteKeyForHanseTowns);
            }
            // Rewards fill the slots first and maluses take the ones left. Filling stops once
            // every slot in rewards is used, so extra entries are dropped: with three slots, two
            // rewards and two maluses show both rewards and only the first malus.
            foreach (Reward rew in quest.rewardsForHanseTowns)
            {   
                
                rewards[index].gameObject.SetActive(true);
                rew.FillUIElement(rewards[index]);
                ++index;
                if(index >= rewards.Length)
                {
                    break;
                }
            }
            if(index < rewards.Length)
            {
                foreach (Reward rew in quest.malusForHanseTowns)
                {

                    rewards[index].gameObject.SetActive(true);
                    rew.FillUIElement(rewards[index]);
                    ++index;
                    if (index >= rewards.Length)
                    {
                        break;
                    }
                }
            }
        }
        else
        {
            if (quest.titleKey != string.Empty)
            {
                titleField.text = LocalizationManager.instance.GetLocalizedValue(quest.titleKey);
            }
            if (quest.overwriteKeyForNonHanseTowns != string.Empty)
            {
                if (textField.text != string.Empty)
                {
                    textField.text += "\n";
                }
                textField.text += LocalizationManager.instance.GetLocalizedValue(quest.overwriteKeyForNonHanseTowns);
            }
            foreach (Reward rew in quest.rewardsForNonHanseTowns)
            {
                rewards[index].gameObject.SetActive(true);
                rew.FillUIElement(rewards[index]);
                ++index;
                if (index >= rewards.Length)
                {
                    break;
                }
            }
            if(index < rewards.Length)
            {
                foreach (Reward rew in quest.malusForNonHanseTowns)
                {

                    rewards[index].gameObject.SetActive(true);
                    rew.FillUIElement(rewards[index]);
                    ++index;
                    if (index >= rewards.Length)
                    {
                        break;
                    }
                }
            }

        }

        //Force update on layout group, so we can enable the conjunction text immediatly afterwards
        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutRoot);
        // One conjunction goes between each pair of filled slots: three filled slots enable
        // conjunctions 0 and 1, so conjunctionText needs at least one entry fewer than rewards.
        for(int i=0; i < index-1; ++i)
        {
            conjunctionText[i].SetActive(true);
        }
        Refresh();
    }
    
    public void Refresh()
    {
        // The button is shown only when the quest can be completed, and the tooltip key matches
        // that state.
        if (quest.CanBeCompleted())
        {
            buttonTooltip.SetAndDisplayNewKey("id_task_deliver_requested");
        }
        else
        {
            buttonTooltip.SetAndDisplayNewKey("id_task_deliver_requested_not_fulfilled");
        }
        button.SetActive(quest.CanBeCompleted());
    }
    public void CompleteQuest()
    {
        // The quest is completed before it is removed from its town; this card is not refreshed or
        // destroyed here.
        quest.Complete();
        quest.town.RemoveQuest(quest);
    }
}
