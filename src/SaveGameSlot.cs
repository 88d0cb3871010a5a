/*
 * One entry in the save and load lists. Assigning info redraws its labels and portrait, and a
 * click forwards the slot itself to the handler the owning window subscribed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SaveGameSlot : MonoBehaviour
{
	public OnSaveGameSlotClick OnSaveGameSlotClickHandler;

	[SerializeField]
	Text saveGameText;

	[SerializeField]
	StyledButton button;

	[SerializeField]
	Text characterName;

	[SerializeField]
	Text saveGameDate;

	[SerializeField]
	RawImage characterImage;

	SaveGameInfo _info;

	public SaveGameInfo info
	{
		get
		{
			return _info;
		}
		set
		{
			_info = value;
			// A null info marks the new-save entry, shown with a localized label, today's date,
			// and the current paterfamilias's name and portrait.
			if (_info == null)
			{
				saveGameText.text = LocalizationManager.instance.GetLocalizedValue("id_load_save_window_new_save_game");
				saveGameDate.text = DateTime.Now.ToShortDateString();
				characterName.text = GameController.instance.playerFamily.paterfamilias.CompleteName;
				characterImage.texture = GameController.GetPortraitForIndividual(GameController.instance.playerFamily.paterfamilias);
			}
			else
			{
				saveGameText.text = info.header.name;
				saveGameDate.text = _info.lastWriteTime.ToShortDateString();
				characterName.text = _info.header.playerName;
				characterImage.texture = GameController.GetPortraitForIndividual(_info.header.portraitID, _info.header.male, false);
			}
		}
	}

	public void OnClicked()
	{
		OnSaveGameSlotClickHandler(this);
	}

	public delegate void OnSaveGameSlotClick(SaveGameSlot slot);
}
