/*
 * One row of the convoy drop-down: it shows a convoy's name and, on click, hands that convoy to
 * OnSelectItem. Assigning null clears the convoy but leaves the old label text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConvoyDropDownItem : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField]
    private Text convoyNameText;
    public delegate void OnClick(Convoy convoy);
    public OnClick OnSelectItem;

    private Convoy convoy;

    public Convoy Convoy
    {
        get { return convoy; }
        set
        {
            if (value != null)
            {
                convoyNameText.text = value.name;
            }
            convoy = value;
        }
    }

    public void OnItemClick()
    {
        if (OnSelectItem != null)
        {
            OnSelectItem(convoy);
        }
    }
}
