/*
 * Shows one council member's seat: portrait, name, profession, an optional family crest tinted by
 * faction, and one active faction crest for the current loyalty. A highlight is made by moving
 * renderers onto another layer. Init must run before SetHighlight, since it records the layer to
 * restore.
 */
using UnityEngine;

public class MayorElectionChair : MonoBehaviour
{
    public MeshRenderer portraitFrame;
    public Individual individual;
    public TextMesh individualName;
    public TextMesh individualProfession;
    public GameObject[] factionCrests;
    public GameObject[] highlightRenderer;
    public MeshRenderer familyCrest;
    private int defaultLayer;

    public void Init(Individual _individual, string profession, factions loyality)
    {
        // This is read before any highlight change so that SetHighlight(false) can put the
        // renderers back; all of them are restored to the first renderer's layer.
        defaultLayer = highlightRenderer[0].layer;
        individual = _individual;
        portraitFrame.material.mainTexture = GameController.GetPortraitForIndividual(individual);
        SetLoyality(loyality);
        individualName.text = individual.CompleteName;
        individualProfession.text = profession;
        if (familyCrest != null)
        {
            // Hidden first so that a member without a family shows no crest, even if the object
            // was active before.
            familyCrest.gameObject.SetActive(false);
            if (individual.family != null)
            {
                familyCrest.gameObject.SetActive(true);
                familyCrest.material.SetTextureOffset("_MainTex", SpriteManager.instance.GetUVOffsetForFamilyIcon(individual.family));
                familyCrest.material.SetColor("_Color", UIStyleConfig.instance.factionColors[(int)individual.faction]);
            }
        }
    }

    public void SetLoyality(factions loyality)
    {
        for(int i = 0; i < factionCrests.Length;i++)
        {
            factionCrests[i].SetActive(false);
        }
        // Enum values below 6 pick the crest at the same index, and factions.none picks crest 6,
        // so the array needs at least seven entries for that case.
        if ((int)loyality < 6)
        {
            factionCrests[(int)loyality].SetActive(true);
        }
        if(loyality == factions.none)
        {
            factionCrests[6].SetActive(true);
        }

        // Only the value 0 removes the highlight; every other loyalty, none included, turns it on.
        if((int)loyality == 0)
        {
            SetHighlight(false);
        }
        else
        {
            SetHighlight(true);
        }
    }

    public void SetHighlight(bool highlighted)
    {
        for (int i = 0; i < highlightRenderer.Length;i++)
        {
            if (highlighted)
            {
                highlightRenderer[i].layer = 11;
            }
            else
            {
                highlightRenderer[i].layer = defaultLayer;
            }
        }
    }
}
