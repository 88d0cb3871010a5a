/*
 * Fills a battle-result captain panel from a write-only Combatant property. It takes the captain
 * of the convoy's flagship, shows their portrait and crest or family icon, and writes a localized
 * bonus line.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultPlayerImage : MonoBehaviour
{
	[SerializeField]
	private RawImage portrait;
	[SerializeField]
	private Text additionalCaptainPoints;
	[SerializeField]
	private FactionCrestAndFamilyIcon crestAndFamilyIcon;

	#region public

	public Combatant Captain
	{
		set
		{
			Individual captain = value.convoy.FlagShip.Captain;
			portrait.texture = GameController.GetPortraitForIndividual(captain);

			// The cannon bonus is checked first, so if both flags are set only the cannon text
			// shows; with neither flag the line is cleared.
			if (value.getsAdditionalCannon)
			{
                additionalCaptainPoints.text = LocalizationManager.instance.GetLocalizedValue("id_fight_summary_additional_cannon");
            }
			else if (value.getsAdditionalShield)
			{
				additionalCaptainPoints.text = LocalizationManager.instance.GetLocalizedValue("id_fight_summary_additional_shield");
			}
			else
			{
				additionalCaptainPoints.text = string.Empty;
			}

			crestAndFamilyIcon.InitForPerson(captain);
		}
	}

	#endregion
}
