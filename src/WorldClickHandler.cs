/*
 * Handles pointer clicks on the world. Once a convoy is selected, the left button only logs. The
 * right button sends the player's own selected convoy to the clicked point: it shows a click
 * effect, undocks the convoy if needed, sets the destination and unpauses movement.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WorldClickHandler : MonoBehaviour 
{
	/// <summary>
	/// Event triggered when any mouse button is pressed.
	/// </summary>
	/// <param name="data">Data.</param>
	public void OnWorldClick(BaseEventData data)
	{
		// The cast throws if the event data is not PointerEventData.
		PointerEventData pointerData = (PointerEventData)data;

		//If nothing is selected, this does not apply
		if (Selectable.currentlySelected[(int)SelectionType.Convoy] == null)
			return;

		// Buttons other than left and right, such as the middle button, are ignored.
		if (pointerData.button == PointerEventData.InputButton.Left)
		{
			WorldLeftClick(pointerData);
		}
		else if (pointerData.button == PointerEventData.InputButton.Right)
		{
			WorldRightClick(pointerData);
		}

	}

	/// <summary>
	/// Executes when the ClickPanel is left clicked.
	/// </summary>
	/// <param name="pointerData">Pointer data.</param>
	private void WorldLeftClick(PointerEventData pointerData)
	{
		Debug.Log("Left Click on World!");
		
	}

	/// <summary>
	/// Executes when the ClickPanel is right clicked.
	/// </summary>
	/// <param name="pointerData">Pointer data.</param>
	private void WorldRightClick(PointerEventData pointerData)
	{
		Debug.Log("Right Click on World!");
		

		// The current scenario can block right-click orders.
		if (ScenarioManager.instance.currentScenario.BlockWorldRightClick())
			return;

		// A right click that comes while the camera was moving and the pan button is 1 does not
		// give an order.
		if (CameraController.instance.WasMoving && CameraController.instance.panButton == 1)
			return;

		// Only a convoy owned by the controlled player can be ordered.
		if (Selectable.currentlySelected[(int)SelectionType.Convoy] == null || Selectable.currentlySelected[(int)SelectionType.Convoy].GetComponent<Convoy>().owner != GameController.instance.ControlledPlayer)
			return;

		if (Selectable.currentlySelected[(int)SelectionType.Convoy].GetComponent<Convoy>().isMutinying)
			return;

		
		Convoy c = Selectable.currentlySelected[(int)SelectionType.Convoy].GetComponent<Convoy>();
		// A destination set by clicking has no town as its start, so the start name becomes the
		// localized open-sea label.
		c.StartPosName = LocalizationManager.instance.GetLocalizedValue("id_ui_open_sea");
		
        Vector3 selectedPosition = pointerData.pointerPressRaycast.worldPosition;
        
        if (CameraController.instance.zoomState == ZoomState.Normal3DMap || CameraController.instance.zoomState == ZoomState.Close3DMap)
        { 
            // Uses the first inactive object from a pooled set of effects. If all of them are
            // active, no effect is shown.
            foreach (GameObject g in GameController.instance.worldController.fxWaterClicks)
            {
                if (g.activeSelf == false)
                {
                    g.SetActive(true);
                    g.transform.position = selectedPosition;
                    break;
                }
            }
        }
        else
        {
            foreach (GameObject g in GameController.instance.worldController.fxMapClicks)
            {
                if (g.activeSelf == false)
                {
                    g.SetActive(true);
                    g.transform.position = selectedPosition;
                    break;
                }
            }
        }
        
        //If convoy is docked -> undock
        if (c.docked)
        {
            // The convoy is undocked before the new destination is assigned.
            c.Undock();
        }

        // Set destination
        c.Destination = selectedPosition;

        //Update start target
        if (c.updatedStartTarget != null)
            c.updatedStartTarget();

        // Movement is resumed once the new destination is in place.
        Convoy.UnpauseForMovement();

	}
}
