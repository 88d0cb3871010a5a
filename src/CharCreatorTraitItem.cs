/*
 * One clickable trait entry: Init stores the trait and its owning TraitList and sets the localized
 * label and tooltip, and a click reports this item back to that list.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharCreatorTraitItem : MonoBehaviour
{
	public Text text;
	public Trait trait;
	public StyledButton button;

	private TraitList traitList;

	public void Init(Trait _trait, TraitList _traitList)
	{
		this.trait = _trait;
		this.traitList = _traitList;
		UpdateTextAndTooltip();
	}

	public void UpdateTextAndTooltip ()
    {
		// Keys come from the trait's numeric value, so trait 3 uses id_trait_3 and
		// id_tooltip_trait_3.
		text.text = LocalizationManager.instance.GetLocalizedValue("id_trait_" + (int) trait);
		GetComponent<TooltipTrigger>().SetNewKey("id_tooltip_trait_" + (int)trait);
	}

	public void OnClick()
	{
		traitList.SelectTrait(this);
	}
}
