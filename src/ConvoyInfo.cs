/*
 * Lists a convoy's ships as a row of icons. SetConvoy destroys the previous icons, then either
 * hides the panel for null or shows it and adds one shipIconPrefab under shipListContainer for
 * each ship in GetShipList.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConvoyInfo : MonoBehaviour
{
	#region attributes

	public GameObject shipListContainer;
	public GameObject shipIconPrefab;

	private Convoy convoy;
	private List<GameObject> shipIcons = new List<GameObject>(5);

	#endregion

	#region public

	public void SetConvoy(Convoy convoy)
    {
		this.convoy = convoy;
            // The old icons are removed before the null check, so passing null also empties the
            // panel; Unity's Destroy takes effect at the end of the frame.
            foreach (GameObject icon in this.shipIcons)
            {
                Destroy(icon);
            }
		this.shipIcons.Clear();

		if (convoy == null)
		{
			gameObject.SetActive(false);
		}
		else
		{
            if (!gameObject.activeInHierarchy)
                gameObject.SetActive(true);
			foreach (Ship ship in convoy.GetShipList())
            {
				GameObject shipIcon = Instantiate(shipIconPrefab, shipListContainer.transform);
				this.shipIcons.Add(shipIcon);
            }
		}
	}

	#endregion
}
