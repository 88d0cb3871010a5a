/*
 * Fills one ship row of the battle result screen from a BattleShip. Assigning Ship computes the
 * hull, sails and morale changes as current minus initial value and inserts each into a localized
 * summary string. It also activates the single ship picture that matches the ship's type. There
 * are two picture arrays, one for flagships and one for other ships, and both are indexed by the
 * Type enum's integer value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BattleResultShipIcon : MonoBehaviour
{
    [Header("UI Components")]
		[SerializeField]
		private Image shipIconImage;
		[SerializeField]
		private Image destroyedImage;
		[SerializeField]
		private Text shipNameText;
		[SerializeField]
		private Text shipTypeText;
		[SerializeField]
		private Text hullText;
		[SerializeField]
		private Text sailsText;
		[SerializeField]
		private Text moralText;

		public GameObject[] shipImagesNoFlagShips;
		public GameObject[] shipImagesFlagShips;
		
		public BattleShip Ship
		{
				set
				{
						var hull = new LocalizationDictionaryHelper();
						// Changes are current minus initial, so hull dropping from 100 to 70 gives
						// -30.
						hull.AddKeyForValue(value.Hull - value.InitialHull, 0);
						
						var sails = new LocalizationDictionaryHelper();
						sails.AddKeyForValue(value.Sails - value.InitialSails, 0);
						
						var moral = new LocalizationDictionaryHelper();
						moral.AddKeyForValue(value.Moral - value.InitialMoral, 0);

					// Both arrays are fully hidden first, so reassigning Ship leaves only one
					// picture shown.
					for(int i=0;i<shipImagesNoFlagShips.Length;i++)
					{
						shipImagesNoFlagShips[i].SetActive(false);
					}

					for(int i=0;i<shipImagesFlagShips.Length;i++)
					{
						shipImagesFlagShips[i].SetActive(false);
					}

						// The picture is chosen by casting Type to int; a type without an entry in
						// the selected array throws.
						if (value.RealShip.IsFlagShip() == true)
						{
							shipImagesFlagShips[(int)value.Type].SetActive(true);
						}
						else
						{
							shipImagesNoFlagShips[(int)value.Type].SetActive(true);
						}

						hullText.text = hull.Replace("id_fight_summary_hull_damage");
						sailsText.text = sails.Replace("id_fight_summary_sails_damage");
						moralText.text = moral.Replace("id_fight_summary_moral_damage");
						shipNameText.text = value.RealShip.mName;
						shipTypeText.text = LocalizationDictionaryHelper.LocalizeBattleShipType(value.Type);
				}
		}
}
