/*
 * Fills one results row for a council member's chair with the portrait, full name and a title
 * chosen by chair ID. The crest is built from the first candidate's faction together with the
 * member's family and faction. Each of the two InfluenceItem entries is initialized with one
 * candidate's election data for this chair: ced0 for the first and ced1 for the second.
 */
using UnityEngine;
using UnityEngine.UI;

public class VotersItem : MonoBehaviour
{
	public RawImage portrait;
	public Text nameField;
	public Text titleField;
	public FactionCrestAndFamilyIcon votersCrest;
	public InfluenceItem item1;
	public InfluenceItem item2;

	public Text wasNotInfluenced;

	public void Init(int id, Individual individual, CandidateElectionData ced0, CandidateElectionData ced1, MayorGameData loyalities)
	{
		portrait.texture = GameController.GetPortraitForIndividual(individual);
		nameField.text = individual.name;
		wasNotInfluenced.gameObject.SetActive(false);
		if (individual.family != null)
		{
			nameField.text = nameField.text + " " + individual.family.familyName;
		}
		if (id < 2)
		{
			titleField.text = LocalizationManager.instance.GetLocalizedValue("id_ui_title_diplomat");
		}
		else if (id == 2)
		{
			titleField.text = LocalizationManager.instance.GetLocalizedValue("id_ui_title_church_representative");
		}
		else if (id == 3)
		{
			titleField.text = LocalizationManager.instance.GetLocalizedValue("id_ui_title_mayor");
		}
		else
		{
			titleField.text = LocalizationManager.instance.GetLocalizedValue("id_ui_title_councilman");
		}
		votersCrest.InitFor(ced0.candidate.faction, individual.family, true, individual.faction, false, true);
		item1.Init(ced0, id);
		item2.Init(ced1, id);

		// When neither entry is active after its Init, the row shows a not-influenced message
		// naming the faction of ced0's candidate.
		if (!item1.gameObject.activeSelf && !item2.gameObject.activeSelf)
		{
			LocalizationDictionaryHelper ldh = new LocalizationDictionaryHelper();
			ldh.AddKeyForString(LocalizationDictionaryHelper.LocalizeFaction(ced0.candidate.faction));
			wasNotInfluenced.text = ldh.Replace("id_ui_mayorgame_resultscreen_notinfluenced");
			wasNotInfluenced.gameObject.SetActive(true);
		}
	}
}
