/*
 * One of the two trait columns in character creation. Start creates an item for each trait of its
 * parity. Selecting an item locks it, unlocks the earlier selection, disables the matching row in
 * otherList and passes the trait to CharacterCreationMenu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TraitList : MonoBehaviour
{
	public bool negative;
	public GameObject traitObject;
	public CharacterCreationMenu creator;
	public Transform content;
	public TraitList otherList;
	public List<CharCreatorTraitItem> allItems;

	// Use this for initialization
	void Start ()
	{
		Trait[] allTraits = (Trait[]) System.Enum.GetValues(typeof(Trait));
		// negative gives 1 and so odd trait values, otherwise even ones. With 7 enum values, the
		// positive list gets 0, 2, 4 and the negative list gets 1, 3, 5, because i stays below
		// Length - 1.
		int factor = System.Convert.ToInt32(negative);
		allItems = new List<CharCreatorTraitItem> ();

		for (int i = factor; i < allTraits.Length-1; i += 2)
		{
			CharCreatorTraitItem item = Instantiate(traitObject, content).GetComponent<CharCreatorTraitItem>();
			item.Init((Trait)i, this);
			allItems.Add(item);
		}
	}

	public void SelectTrait(CharCreatorTraitItem _item)
    {
		// Row k holds trait 2k in one list and 2k+1 in the other, so the same index in otherList
		// is the other half of the chosen trait's pair.
		otherList.DisableElement(allItems.IndexOf(_item));
		creator.SelectTrait(_item.trait);

        // Returns the previously selected item to Normal and unlocks it before the new item is
        // locked.
        foreach (CharCreatorTraitItem item in allItems)
        {
            if (item.GetComponent<StyledButton>().CurrentStyle == StyledButton.Style.Selected)
            {
                item.button.StateTransition(StyledButton.Style.Normal);
                item.button.IsLocked = false;
            }
        }

		_item.button.StateTransition(StyledButton.Style.Selected);
		_item.button.IsLocked = true;
	}

	/// <summary>
	/// Re-enables every row before disabling one, so only the row paired with the latest selection
	/// stays disabled.
	/// </summary>
	public void DisableElement(int elementToDisable)
    {
        foreach (CharCreatorTraitItem _item in allItems)
        {
			_item.button.SetActiveIgnoreIfSameState(true);
        }

		allItems[elementToDisable].button.SetActive(false);
	}
}
