/*
 * Opens the tutorial by resetting the world to a fixed starting state and showing the family tree
 * with most status bar buttons hidden. OnStepStarted removes the player's convoys, fills Luebeck's
 * ship offers and the player's kontor there with set amounts of goods, and zeroes the player's
 * money. It then triggers a single input-learning mission, whose completion ends the step.
 * InitAfterLoad hides UI, turns off messages, events and hint triggers and pauses the game.
 * TutorialStepMarriage.FinishAfterLoad turns these back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class TutorialStepGoToFamilyGalleryAndShowHint : TutorialStep
{
    private Mission _mission;

    public TutorialStepGoToFamilyGalleryAndShowHint()
        : base()
    {
    }

    public override void OnStepStarted()
    {
        base.OnStepStarted();

        // Defaults are applied before InitAfterLoad, and money is zeroed after both, just before
        // the mission starts.
        SetTutorialDefaultValues();
        InitAfterLoad();
        GameController.instance.ControlledPlayer.Data.Money = 0;

        _mission = new MissionLearnGameInputs();
        MissionManager.instance.TriggerMission(_mission, true);
    }

    public override void InitAfterLoad()
    {
        base.InitAfterLoad();

        Debug.Log("InitAfterLoad()");
        // Guarded so that a family menu which is already open is not toggled again.
        if (!GameController.instance.ui.familyMenuOpen)
        {
            GameController.instance.ui.ToggleFamilyTree();
        }
        GameController.instance.ui.familyTree.ActivatePlayerParents(true);
        GameController.instance.ui.familyTree.ActivateFamilyTree();

        // Hides the status bar buttons; TutorialStepMarriage.FinishAfterLoad shows all of them
        // again except familyTreeButton and familyTreeWorldMapParent.
        GameController.instance.ui.statusBar.familyTreeButton.SetActive(false);
        GameController.instance.ui.statusBar.familyTreeWorldMapParent.SetActive(false);
        GameController.instance.ui.statusBar.showConvoyListButton.SetActive(false);
        GameController.instance.ui.statusBar.showHanseTownsButton.SetActive(false);
        GameController.instance.ui.statusBar.showFamilyMemberButton.SetActive(false);
        GameController.instance.ui.statusBar.showHanseCouncil.SetActive(false);
        GameController.instance.ui.statusBar.showPoliticsButton.SetActive(false);
        GameController.instance.ui.statusBar.editTradeRoutesButton.gameObject.SetActive(false);
        GameController.instance.ui.statusBar.UpdateText();

        // Turns off messages, game events and hint triggers and pauses with a pushed speed; the
        // marriage step's FinishAfterLoad restores messages, events and speed.
        MessageSystem.instance.gameObject.SetActive(false);
        GameController.instance.ui.individualView.tutorialActive = true;
        GameController.instance.preventEvents = true;

        GameController.instance.ui.EnableMissionButton(true);
        GameController.instance.ui.statusBar.PauseAndPushSpeed();

        HintManager.instance.hintTriggerEnabled = false;
    }

    /// <summary>
    /// Destroys every convoy the controlled player owns and looks up good IDs by their name IDs. It
    /// then replaces Luebeck's ship offers and stocks the player family's kontor there.
    /// </summary>
    private void SetTutorialDefaultValues()
    {

        //Delete player boats
        Convoy[] convoys = UnityEngine.Object.FindObjectsOfType<Convoy>();
        foreach (Convoy c in convoys)
        {
            if (c.owner == GameController.instance.ControlledPlayer)
            {
                UnityEngine.Object.DestroyObject(c.gameObject);
            }
        }

        //Set goods
        goodId herringID = 0;
        // Each ID stays 0 when its name is missing from mBaseGoods.
        goodId amberID = 0;
        goodId incenseID = 0;
        goodId flourID = 0;
        goodId armorID = 0;
        goodId ashID = 0;
        goodId fishoilID = 0;
        goodId leatherID = 0;
        goodId glassID = 0;
        goodId stockfishID = 0;
        // Each good matches at most one branch of the chain; a later good with the same name ID
        // would overwrite the earlier ID.
        foreach (KeyValuePair<goodId, Good> goodPair in GameController.instance.mBaseGoods)
        {
            if (goodPair.Value.mGoodNameID == "herring")
            {
                herringID = goodPair.Key;
            }
            else if (goodPair.Value.mGoodNameID == "amber")
            {
                amberID = goodPair.Key;
            }
            else if (goodPair.Value.mGoodNameID == "incense")
            {
                incenseID = goodPair.Key;
            }
            else if (goodPair.Value.mGoodNameID == "flour")
            {
                flourID = goodPair.Key;
            }
            else if (goodPair.Value.mGoodNameID == "armor")
            {
                armorID = goodPair.Key;
            }
            else if (goodPair.Value.mGoodNameID == "ash")
            {
                ashID = goodPair.Key;
            }
            else if (goodPair.Value.mGoodNameID == "fishoil")
            {
                fishoilID = goodPair.Key;
            }
            else if (goodPair.Value.mGoodNameID == "leather")
            {
                leatherID = goodPair.Key;
            }
            else if (goodPair.Value.mGoodNameID == "glass")
            {
                glassID = goodPair.Key;
            }
            else if (goodPair.Value.mGoodNameID == "stockfish")
            {
                stockfishID = goodPair.Key;
            }
        }

        Town targetTown = null;
        List<Town> tmpTownList = Enumerable.ToList(TownManager.instance.townIDs.Values);
        foreach (Town town in tmpTownList)
        {
            if (town.name == "id_name_luebeck")
            {
                targetTown = town;
                break;
            }
        }

        //set ships
        targetTown.offerList.Clear();
        // The offer list ends with two cog entries followed by two galleon entries, and each pair
        // adds the same ShipOffer object twice.
        ShipOffer shipOffer = new ShipOffer(ShipType.cog);
        targetTown.offerList.Add(shipOffer);
        targetTown.offerList.Add(shipOffer);
        shipOffer = new ShipOffer(ShipType.galleon);
        targetTown.offerList.Add(shipOffer);
        targetTown.offerList.Add(shipOffer);

        // Stores fixed amounts in the player family's kontor in Luebeck: 9 amber, 7 incense, 16
        // flour, 8 armor, 28 ash, 18 leather and 14 stockfish, each at a price of 0 and the
        // current date.
        TradeInformation tradeInformation = new TradeInformation(amberID, 9, 0f, GameController.instance.currentDate, null);
        targetTown.kontorStorages[GameController.instance.playerFamily].Store(tradeInformation);
        tradeInformation = new TradeInformation(incenseID, 7, 0f, GameController.instance.currentDate, null);
        targetTown.kontorStorages[GameController.instance.playerFamily].Store(tradeInformation);
        tradeInformation = new TradeInformation(flourID, 16, 0f, GameController.instance.currentDate, null);
        targetTown.kontorStorages[GameController.instance.playerFamily].Store(tradeInformation);
        tradeInformation = new TradeInformation(armorID, 8, 0f, GameController.instance.currentDate, null);
        targetTown.kontorStorages[GameController.instance.playerFamily].Store(tradeInformation);
        tradeInformation = new TradeInformation(ashID, 28, 0f, GameController.instance.currentDate, null);
        targetTown.kontorStorages[GameController.instance.playerFamily].Store(tradeInformation);
        tradeInformation = new TradeInformation(leatherID, 18, 0f, GameController.instance.currentDate, null);
        targetTown.kontorStorages[GameController.instance.playerFamily].Store(tradeInformation);
        tradeInformation = new TradeInformation(stockfishID, 14, 0f, GameController.instance.currentDate, null);
        targetTown.kontorStorages[GameController.instance.playerFamily].Store(tradeInformation);
    }

    public override void OnMissionWindowTriggered()
    {
        base.OnMissionWindowTriggered();
    }

    public override void OnMissionAccomplished(Mission mission)
    {
        base.OnMissionAccomplished(mission);

        // Completing the input mission ends the step.
        if (mission == _mission)
        {
            ScenarioManager.instance.currentScenario.EndCurrentStep(true);
        }
    }
}
