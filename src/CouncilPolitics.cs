/*
 * Lets the player step a faction relationship through Diplomatic, Neutral and War with left and
 * right arrow buttons, and shows one of three images for the current value. Assigning
 * currentRelationship redraws the image, and each arrow handler then calls onSettingChanged so a
 * listener can read the new value. elementEnabled shows or hides the arrow objects, while
 * elementActive passes its flag to the arrows' own SetActive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A faction's relationship selector. Enabled shows the arrows, and active makes them clickable.
/// </summary>
public class CouncilPolitics : MonoBehaviour
{
	public Image imageWar;
	public Image imageDiplomacy;
	public Image imageNeutral;

	public StyledButton buttonLeft;
	public StyledButton buttonRight;

	public delegate void OnSettingChanged();
	public OnSettingChanged onSettingChanged;

	/// <summary>
	/// Until first assigned, this holds Diplomatic, the enum's zero value, but no image has been
	/// chosen for it yet.
	/// </summary>
	private FactionRelationship _currentRelationship;
	public bool _enabled;
	public bool elementEnabled
	{
		get { return _enabled; }
		set { _enabled = value; buttonLeft.gameObject.SetActive(_enabled); buttonRight.gameObject.SetActive(_enabled); }
	}

	bool _active;
	public bool elementActive
	{
		get { return _active; }
		set { _active = value; buttonLeft.SetActive(_active); buttonRight.SetActive(_active); }
	}
	public FactionRelationship currentRelationship
	{
		get
		{
			return _currentRelationship;
		}
		set
		{
			_currentRelationship = value;
			// The redraw runs on every assignment, so setting the value from outside the arrow
			// handlers also updates the display.
			UpdateImage();
		}
	}

	public void OnNextRelationship()
	{
		// Cycles Diplomatic, then Neutral, then War, then back to Diplomatic. Any other value is
		// left unchanged, but listeners are still notified.
		switch (currentRelationship)
		{
			case FactionRelationship.Diplomatic:
				currentRelationship = FactionRelationship.Neutral;
				break;
			case FactionRelationship.Neutral:
				currentRelationship = FactionRelationship.War;
				break;
			case FactionRelationship.War:
				currentRelationship = FactionRelationship.Diplomatic;
				break;
		}
		if (onSettingChanged != null)
		{
			onSettingChanged();
		}
	}

	public void OnPreviousRelationship()
	{
		// Reverse of OnNextRelationship's cycle.
		switch (currentRelationship)
		{
			case FactionRelationship.Neutral:
				currentRelationship = FactionRelationship.Diplomatic;
				break;
			case FactionRelationship.War:
				currentRelationship = FactionRelationship.Neutral;
				break;
			case FactionRelationship.Diplomatic:
				currentRelationship = FactionRelationship.War;
				break;
		}
		if (onSettingChanged != null)
		{
			onSettingChanged();
		}
	}

	void UpdateImage()
	{
		// All three images are hidden first, so exactly one shows for a known relationship and
		// none for any other value.
		imageWar.gameObject.SetActive(false);
		imageDiplomacy.gameObject.SetActive(false);
		imageNeutral.gameObject.SetActive(false);

		switch (currentRelationship)
		{
			case FactionRelationship.Diplomatic:
				imageDiplomacy.gameObject.SetActive(true);
				break;
			case FactionRelationship.Neutral:
				imageNeutral.gameObject.SetActive(true);
				break;
			case FactionRelationship.War:
				imageWar.gameObject.SetActive(true);
				break;
		}
	}
}
