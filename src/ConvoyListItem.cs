/*
 * Displays one convoy's name in a list row and, when its delete control fires, hands itself to
 * whatever OnDelete handler the owning list attached.
 */
using UnityEngine.UI;
using UnityEngine;

public class ConvoyListItem : MonoBehaviour
{
    [SerializeField]
    Text convoyNameText;

    public delegate void OnDeleteClick(ConvoyListItem listItem);
    public OnDeleteClick OnDelete;

    public Convoy convoy;

    public void SetConvoy(Convoy convoy)
    {
        this.convoy = convoy;
        convoyNameText.text = convoy.name;
    }

    public void OnDeleteItem()
    {
        if (OnDelete != null)
        {
            OnDelete(this);
        }
    }
}
