/*
 * Keeps one selected object per selection type in a shared static array, and shows hover and
 * selection by moving the listed GameObjects and their children onto other layers. Left clicks
 * select and right clicks call the action handler. Select deselects the previous holder of that
 * slot before taking it. Hover changes are skipped while this object holds its slot, so the
 * selection look stays.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class Selectable : MonoBehaviour
{

	/// <summary>
	/// Indexed by the int value of selectionType, so that value must lie in 0 to 2.
	/// </summary>
	public static Selectable[] currentlySelected = new Selectable[3];

	public delegate void OnSelect(PointerEventData pointerData);

	public delegate void OnDeselect(PointerEventData pointerData);

	public delegate void OnAction(PointerEventData pointerData);

	public delegate void OnHoverEnter(PointerEventData pointerData);

	public delegate void OnHoverExit(PointerEventData pointerData);

	public OnSelect selectHandler;

	public OnDeselect deselectHandler;

	public OnAction actionHandler;

	public OnHoverEnter hoverEnterHandler;

	public OnHoverExit hoverExitHandler;

	public List<GameObject> highlightedObjects = new List<GameObject>();

	public int defaultLayer;

	public SelectionType selectionType;
	public bool selectionAllowedInTradeRouteEditor;

	public void OnClick(BaseEventData data)
	{
		// Clicks are ignored until the game controller, its UI and the trade route controller all
		// exist.
		if(GameController.instance == null || GameController.instance.ui == null || GameController.instance.ui.tradingRoutesController == null)
			return;
		if(GameController.instance.ui.tradingRoutesController.IsOpen && !selectionAllowedInTradeRouteEditor)
			return;
		
		// The cast throws if the event data is not pointer data.
		PointerEventData pointerData = (PointerEventData)data;
		if (pointerData.button == PointerEventData.InputButton.Left)
		{
			Select(pointerData);
			SoundManager.instance.PlaySound("UI_click_button", false);
		}
		else if (pointerData.button == PointerEventData.InputButton.Right && actionHandler != null)
			actionHandler(pointerData);
	}

	public void OnPointerEnter(BaseEventData data)
	{
		if (currentlySelected[(int)selectionType] == this)
			return;
		else
		{
			// Roots always get layer 11 here, but the next loop skips children tagged NoOutline.
			foreach (GameObject go in highlightedObjects)
				go.layer = 11;

			foreach (GameObject go in highlightedObjects)
			{
				Transform[] trans = go.GetComponentsInChildren<Transform>();
				foreach (Transform t in trans)
					if (t.tag != "NoOutline")
						t.gameObject.layer = 11;
			}
		}

		if (hoverEnterHandler != null)
			hoverEnterHandler((PointerEventData)data);
	}

	public void OnPointerExit(BaseEventData data)
	{
		if (currentlySelected[(int)selectionType] == this)
			return;
		else
		{
			// Unlike hover enter, every child, NoOutline ones included, goes back to defaultLayer.
			foreach (GameObject go in highlightedObjects)
				go.layer = defaultLayer;

			foreach (GameObject go in highlightedObjects)
			{
				Transform[] trans = go.GetComponentsInChildren<Transform>();
				foreach (Transform t in trans)
					t.gameObject.layer = defaultLayer;
			}
		}

		if (hoverExitHandler != null)
			hoverExitHandler((PointerEventData)data);
	}

	public void Select(PointerEventData pointerData)
	{
		// Deselect runs first and clears the slot. Selecting the current holder again skips it.
		if (currentlySelected[(int)selectionType] != null && currentlySelected[(int)selectionType] != this)
			currentlySelected[(int)selectionType].Deselect(pointerData);

		currentlySelected[(int)selectionType] = this;

		
		foreach (GameObject go in highlightedObjects)
		{
			Transform[] trans = go.GetComponentsInChildren<Transform>();
			foreach (Transform t in trans)
				if (t.tag != "NoOutline")
					t.gameObject.layer = 10;
		}

		if (selectHandler != null)
			selectHandler(pointerData);
	}

	/// <summary>
	/// The default of null lets code outside the event system deselect; the handler then gets null.
	/// </summary>
	public void Deselect(PointerEventData pointerData = null)
	{
		// Clears the slot even when another object holds it.
		currentlySelected[(int)selectionType] = null;

		foreach (GameObject go in highlightedObjects)
			go.layer = defaultLayer;

		foreach (GameObject go in highlightedObjects)
		{
			Transform[] trans = go.GetComponentsInChildren<Transform>();
			foreach (Transform t in trans)
				t.gameObject.layer = defaultLayer;
		}

		if (deselectHandler != null)
			deselectHandler(pointerData);
	}
}
