/*
 * Shows a battle ship's hull, sails and morale, and lets the shown values trail the real ones so
 * changes can be revealed step by step. CheckForChangedValues queues each new value it finds. Each
 * ProgressToNext call moves one queued value into view, and ProgressToLastUpdate jumps to the
 * latest values and empties the queues. Update redraws the texts every frame and destroys the
 * object once StatusPosition is null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShipStatus : MonoBehaviour
{
	#region attributes

	private const int boardingThreshhold = 0;

	[SerializeField, Header("UI Components")]
	private Text hullStatusText;
	[SerializeField]
	private Text sailsStatusText;
	[SerializeField]
	private Text moralStatusText;
	[SerializeField]
	private Image sailsDestroyedImage;
	[SerializeField]
	private Image demoralizedImage;
	[SerializeField]
	private Image destroyedImage;
	[HideInInspector]
	public RectTransform rect;
	
	/// <summary>
	/// current* hold the last values read from the ship, and visualized* hold the values on screen.
	/// </summary>
	private BattleShip ship;
	private Transform statusPosition;
	private int currentHull;
	private int currentSails;
	private int currentMoral;
	private int visualizedHull;
	private int visualizedSails;
	private int visualizedMoral;

	/// <summary>
	/// Each queue holds new values in the order they were found. Hull 100, then 80, then 60 queues
	/// 80 and 60; the next-hull call shows 80, then 60, and after that it keeps 60.
	/// </summary>
	private Queue<int> pendingHullChanges = new Queue<int>();
	private Queue<int> pendingSailsChanges = new Queue<int>();
	private Queue<int> pendingMoralChanges = new Queue<int>();

	#endregion

	#region public

	/// <summary>
	/// A new ship starts with shown values equal to its real ones and with no pending steps. The
	/// value must not be null.
	/// </summary>
	public BattleShip ShipReference
    {
		get { return ship; }
		set
        {
			ship = value;
			currentHull = ship.Hull;
			currentSails = ship.Sails;
			currentMoral = ship.Moral;
			visualizedHull = ship.Hull;
			visualizedSails = ship.Sails;
			visualizedMoral = ship.Moral;
			ProgressToLastUpdate();
			UpdateStatusText();
		}
    }

	public Transform StatusPosition
    {
		get { return statusPosition; }
		set
        {
			statusPosition = value;
        }
    }

	/// <summary>
	/// A value is queued only when it differs from the last check, so several changes between two
	/// checks show up as their final value.
	/// </summary>
	public void CheckForChangedValues()
    {
		if (ship.Hull != currentHull)
        {
			pendingHullChanges.Enqueue(ship.Hull);
			currentHull = ship.Hull;
		}
		if (ship.Sails != currentSails)
        {
			pendingSailsChanges.Enqueue(ship.Sails);
			currentSails = ship.Sails;
		}
		if (ship.Moral != currentMoral)
        {
			pendingMoralChanges.Enqueue(ship.Moral);
			currentMoral = ship.Moral;
		}
	}

	public void ProgressToNextHullUpdate()
    {
		if (pendingHullChanges.Count > 0)
        {
			visualizedHull = pendingHullChanges.Dequeue();
		}
	}

	public void ProgressToNextSailsUpdate()
    {
		if (pendingSailsChanges.Count > 0)
        {
			visualizedSails = pendingSailsChanges.Dequeue();
		}
	}

	public void ProgressToNextMoralUpdate()
    {
		if (pendingMoralChanges.Count > 0)
        {
			visualizedMoral = pendingMoralChanges.Dequeue();
		}
	}

	/// <summary>
	/// Skips every queued step at once and shows the latest values.
	/// </summary>
	public void ProgressToLastUpdate()
    {
		visualizedMoral = currentMoral;
		visualizedSails = currentSails;
		visualizedHull = currentHull;

		pendingMoralChanges.Clear();
		pendingSailsChanges.Clear();
		pendingHullChanges.Clear();
	}

	#endregion

	#region private

	private void Start()
    {
		rect = GetComponent<RectTransform>();
	}

	private void Update()
    {
		if (statusPosition == null)
        {
			Destroy(gameObject);
        }
		UpdateStatusText();
	}

	/// <summary>
	/// The destroyed, demoralized and sails images are only switched on here, so they stay visible
	/// even if a value rises again. Hull counts as destroyed only at exactly 0, while sails and
	/// morale trigger at 0 or below.
	/// </summary>
	private void UpdateStatusText()
    {
        if (visualizedSails <= 0)
        {
			sailsDestroyedImage.gameObject.SetActive(true);
		}
        sailsStatusText.text = visualizedSails.ToString();

        if (visualizedMoral <= 0)
        {
			demoralizedImage.gameObject.SetActive(true);
		}
		moralStatusText.text = visualizedMoral.ToString();
		
		if (visualizedHull == 0)
        {
			destroyedImage.gameObject.SetActive(true);
		}
		hullStatusText.text = visualizedHull.ToString();
    }

	#endregion
}
