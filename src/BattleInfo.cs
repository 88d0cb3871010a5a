/*
 * Holds the two convoys of a pending battle. When the controlled player owns one of them, it posts
 * a two-option decision message whose options call the supplied callbacks. Both constructors leave
 * the nullable skip flag null, and neither skip nor wasManualBattleSimulatedToEnd is read here.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography;
using Newtonsoft.Json;

public class BattleInfo : SerializableNoMonoBehaviour
{
    public Convoy attacker;
    public Convoy defender;
    public bool? skip;
    public bool wasManualBattleSimulatedToEnd = false;

    public BattleInfo()
    {
        attacker = null;
        defender = null;
        skip = null;
    }

    public BattleInfo(Convoy attacker, Convoy defender)
    {
        this.attacker = attacker;
        this.defender = defender;
        skip = null;
    }

    public bool IsPlayerBattle
    {
        // Compares both convoy owners with the controlled player, so it is false for battles
        // between two other owners.
        get { return attacker.owner == GameController.instance.ControlledPlayer || defender.owner == GameController.instance.ControlledPlayer; }
    }

    public Convoy PlayerConvoy
    {
        // Returns the defender whenever the attacker is not the controlled player's, even when
        // neither convoy is. The result only means something when IsPlayerBattle is true.
        get { return attacker.owner == GameController.instance.ControlledPlayer ? attacker : defender; }
    }

    public void ShowUIMessage(MessageCallback callbackManually, MessageCallback callbackSkip)
    {
        // If the controlled player owns the attacker, this branch runs even if it also owns the
        // defender. If it owns neither convoy, no message is posted.
        if (attacker.owner == GameController.instance.ControlledPlayer)
        {
            DecisionMessageData message = new DecisionMessageData();
            message.titleKey = "id_message_decision_you_attacked_title";
            // In the attacking view the message is anchored at the attacker convoy with an empty
            // location name. The defending view anchors it at the defender convoy and names the
            // attacker.
            message.locationName = string.Empty;
            message.descriptionKey = "id_message_decision_you_attacked_description";
            message.option1Key = "id_message_decision_you_attacked_option1";
            message.option2Key = "id_message_decision_you_attacked_option2";
            message.location = new MessageLocation(attacker);
            message.option1 = callbackManually;
            message.option2 = callbackSkip;
            message.messageType = MessageDataType.shipBattle;

            LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
            // Both branches put the defender's name and faction in placeholder 0 and the
            // attacker's in placeholder 1.
            dictionaryHelper.AddKeyForString(defender.name, 0);
            dictionaryHelper.AddKeyForString(attacker.name, 1);
            dictionaryHelper.AddKeyForFaction(defender.owner.Data.Faction, 0);
            dictionaryHelper.AddKeyForFaction(attacker.owner.Data.Faction, 1);
            message.replacedValues = dictionaryHelper.KeyValues;

            MessageSystem.instance.AddDecisionMessage(message);
        }
        else if (defender.owner == GameController.instance.ControlledPlayer)
        {
            DecisionMessageData message = new DecisionMessageData();
            message.titleKey = "id_message_decision_convoy_attacked_title";
            message.locationName = attacker.name;
            message.descriptionKey = "id_message_decision_convoy_attacked_description";
            message.option1Key = "id_message_decision_convoy_attacked_option1";
            message.option2Key = "id_message_decision_convoy_attacked_option2";
            message.location = new MessageLocation(defender);
            message.option1 = callbackManually;
            message.option2 = callbackSkip;
            message.messageType = MessageDataType.shipBattle;

            LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
            dictionaryHelper.AddKeyForString(defender.name, 0);
            dictionaryHelper.AddKeyForString(attacker.name, 1);
            dictionaryHelper.AddKeyForFaction(defender.owner.Data.Faction, 0);
            dictionaryHelper.AddKeyForFaction(attacker.owner.Data.Faction, 1);
            message.replacedValues = dictionaryHelper.KeyValues;

            MessageSystem.instance.AddDecisionMessage(message);
        }


    }
}
