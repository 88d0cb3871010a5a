/*
 * Fills one row of the influence list with the influence a candidate placed on a council seat,
 * showing an icon and a text.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfluenceItem : MonoBehaviour {

	public Sprite diplomaticSprite;
	public Sprite marriageSprite;
	public Sprite bribeSprite;

	public Image icon;
	public Text count;

	public void Init(CandidateElectionData ced, int id)
	{
		string loc = LocalizationManager.instance.GetLocalizedValue ("id_ui_mayorgame_by");
		// Only one kind is shown, in this order: diplomacy, then marriage, then bribe. A row with
		// none of them is hidden.
		if (ced.influences [id].triedDiplomacy > 0) {
			icon.sprite = diplomaticSprite;
			count.text = ced.influences[id].triedDiplomacy + " " +loc+ " " + ced.candidate.CompleteName; 
		} else if (ced.influences [id].possibleSpouse != null) {
			icon.sprite = marriageSprite;
			count.text = ced.influences [id].possibleSpouse.CompleteName; 
		} else if (ced.influences [id].triedBribe > 0) {
			icon.sprite = bribeSprite;
			count.text = ced.influences[id].triedBribe + " " +loc+ " " + ced.candidate.CompleteName; 
		} else {
			gameObject.SetActive (false);
		}
	}
}
