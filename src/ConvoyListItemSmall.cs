/*
 * Shows a convoy's name as a clickable row; SetConvoy must run before OnClick, which passes the
 * stored convoy to the attached onClick handler.
 */
using UnityEngine.UI;
using UnityEngine;

public class ConvoyListItemSmall : MonoBehaviour
{
    [SerializeField]
    Text convoyNameText;

    public delegate void OnItemClick(Convoy convoy);
    public OnItemClick onClick;

    Convoy convoy;

    public void SetConvoy(Convoy convoy)
    {
        this.convoy = convoy;
        convoyNameText.text = convoy.name;
    }

    public void OnClick()
    {
        if (onClick != null)
        {
            onClick(convoy);
        }
    }
}
