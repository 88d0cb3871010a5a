/*
 * Shows one individual as a framed portrait with a name, a faction crest and, for regular
 * factions, a tinted family crest; clicking it opens that individual's detail view. Init hides
 * every crest before enabling the right one, so the same object can be set up again for another
 * person.
 */
using UnityEngine;

public class Portrait : MonoBehaviour
{
    public MeshRenderer portraitFrame;
    public Individual individual;

    public TextMesh individualName;
    
    public GameObject[] factionCrests;

	public MeshRenderer familyCrest;

    public void Init(Individual _individual)
    {
        individual = _individual;

        portraitFrame.material.mainTexture = GameController.GetPortraitForIndividual(individual);

        individualName.text = individual.name;
		

		if (familyCrest != null) {
			familyCrest.gameObject.SetActive(false);
		}

		for (int f = 0; f < factionCrests.Length; f++)
		{
			factionCrests[f].SetActive(false);
		}

        // Faction values below factions._num index factionCrests directly. Pirates use slot _num +
        // 1 and any other value uses slot _num, so the array needs _num + 2 entries.
        if(individual.faction < factions._num)
        {
			factionCrests[(int) individual.faction].SetActive(true);		
			if(familyCrest != null && individual.family != null){
				familyCrest.gameObject.SetActive(true);
				// The family icon is selected by shifting the material's texture offset, and it is
				// tinted with the faction's colour.
				familyCrest.material.SetTextureOffset("_MainTex", SpriteManager.instance.GetUVOffsetForFamilyIcon(individual.family));
				familyCrest.material.SetColor("_Color", UIStyleConfig.instance.factionColors[(int) individual.faction]);
			}
        }
        else
        {
            if(individual.faction == factions.pirates)
            {
                factionCrests[(int)factions._num + 1].SetActive(true);
            }
            else
            {
                factionCrests[(int)factions._num].SetActive(true);
            }
        }

    }

    public void Clicked()
    {
        SoundManager.instance.PlaySound("UI_click_button", false);
        
        GameController.instance.ui.individualView.Init(individual, false);
    }

    public void EnableAndInit (Individual _individual)
    {
       // Activates the object before Init, so a hidden portrait can be reused.
       gameObject.SetActive(true);
        Init(_individual);

    }

}
