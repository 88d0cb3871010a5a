/*
 * Keeps a lookup from trigger to hint, built from the inspector array on Start, and records which
 * hints have fired and which have been read. TriggerHint fires a registered hint at most once,
 * updates the hint button, and refreshes the open window or opens it when auto-show is on. Both
 * lists live in a serialization helper that Serialize swaps for the loaded one and prunes to known
 * triggers.
 */
using System.Collections.Generic;
using UnityEngine;

public class HintManager : MonoBehaviour
{
	public enum HintTrigger
	{
		HintFactionStanding,
		HintMayor,
		HintFamilyStanding,
		HintInhabitants,
		HintResources,
		HintResourceBuildings,
		HintProductionBuildings,
		HintCaptain,
		HintCommercialAgent,
		HintMarriage,
		HintHeir,
		HintCannons,
		HintSails,
		HintFilterConvoys,
		HintFilterTowns,
		HintFilterGoods,
		HintFilterProduced,
		HintFilterProcessed,
		HintCompass,
		HintProvisions,
		HintProvisionsShip,
		HintSplitConvoy,
		HintCaptainsPoints,
		HintStowageLoad,
		HintConsumptionPeriod,
		HintConsumptionGrowShrink,
		HintConsumptionGoodQuality,
		HintCannonBuffPlus,
		HintCannonBuffMinus,
		HintDiplomacyBuffPlus,
		HintDiplomacyBuffMinus,
		HintRename,
		HintPerishable,
		HintMagnifyingGlass,
		HintMutiny,
		HintSailDamage,
		HintPlagueOnShip,
		HintPlagueCity,
		HintFire,
		HintElectedAsMayor,
		HintAmerica,
		HintDiplomacyWindow,
		HintBuyShip,
		HintTownCrest,
		HintDropDownList,
		HintMarketMenuItems,
		HintTasks,
		HintStorage
	}

	public static HintManager instance;

	public Hint[] hints;

	public HintButton hintButton;

	public HintWindow hintWindow;

	public bool hintTriggerEnabled = true;

	private Dictionary<HintTrigger, Hint> hintTriggers = new Dictionary<HintTrigger, Hint>();

	private HintSerializationHelper serializationHelper = new HintSerializationHelper();

	/// <summary>
	/// These return the helper's own lists, so after Serialize replaces the helper they refer to
	/// the loaded lists.
	/// </summary>
	public List<HintTrigger> TriggeredHints => serializationHelper.triggeredHints;

	public List<HintTrigger> ReadHints => serializationHelper.readHints;

	public Hint GetHint(HintTrigger trigger)
	{
		if (!hintTriggers.ContainsKey(trigger))
		{
			return null;
		}
		return hintTriggers[trigger];
	}

	public void TriggerHint(HintTrigger trigger, HintWindow.HintWindowPosition posWhenOpen)
	{
		// Because the trigger is recorded as fired below, each hint fires once per save state and
		// later calls return here.
		if (!hintTriggerEnabled || GameController.instance.isPresimulating || ((bool)MissionManager.instance && MissionManager.instance.ignoreEvents) || TriggeredHints.Contains(trigger) || !hintTriggers.ContainsKey(trigger))
		{
			return;
		}
		TriggeredHints.Add(trigger);
		if (hintButton != null)
		{
			hintButton.OnHintsChanged();
		}
		// An open window is refreshed in place; a closed one is opened at posWhenOpen only when
		// auto-show is on.
		if (hintWindow.gameObject.activeSelf)
		{
			hintWindow.Show(true, HintWindow.HintWindowPosition.noChange);
		}
		else if (IOManager.instance.autoShowHints)
		{
			hintButton.ShowHintWindow(show: true, posWhenOpen);
		}
	}

	public int GetNumUnreadHints()
	{
		// A plain difference of counts: 5 fired and 2 read give 3.
		return TriggeredHints.Count - ReadHints.Count;
	}

	public void MarkHintAsRead(Hint hint)
	{
		if (!ReadHints.Contains(hint.trigger))
		{
			ReadHints.Add(hint.trigger);
		}
	}

	public bool CheckHintAsRead(Hint hint)
	{
		if (ReadHints.Contains(hint.trigger))
		{
			return true;
		}
		return false;
	}

	public void Serialize(Serializer serializer)
	{
		SerializableNoMonoBehaviour nonMonoOnj = serializationHelper;
		serializer.SerializeNonMonoObject(ref nonMonoOnj);
		serializationHelper = (HintSerializationHelper)nonMonoOnj;
		List<HintTrigger> list = new List<HintTrigger>(serializationHelper.triggeredHints);
		// Iterates a copy because removing from the list being enumerated would throw; Start must
		// have filled the lookup first, or every entry is dropped.
		foreach (HintTrigger item in list)
		{
			if (!hintTriggers.ContainsKey(item))
			{
				serializationHelper.triggeredHints.Remove(item);
			}
		}
		List<HintTrigger> list2 = new List<HintTrigger>(serializationHelper.readHints);
		foreach (HintTrigger item2 in list2)
		{
			if (!hintTriggers.ContainsKey(item2))
			{
				serializationHelper.readHints.Remove(item2);
			}
		}
		if (hintButton != null)
		{
			hintButton.OnHintsChanged();
		}
	}

	private void Start()
	{
		instance = this;
		Hint[] array = hints;
		foreach (Hint hint in array)
		{
			// A later hint with the same trigger replaces an earlier one.
			hintTriggers[hint.trigger] = hint;
		}
	}
}
