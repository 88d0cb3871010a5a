/*
 * Sets a house's fire and plaque effects. On enable, it copies hasFire and hasPlaque from a parent
 * HexZoom if one exists. Turning fire on activates a single random fire emitter, and only when
 * none is lit yet. Turning it off disables every fire emitter.
 */
using UnityEngine;
using System;


public class TownHouse : MonoBehaviour
{
	public GameObject smokeEmitter;
	public GameObject[] fireEmitter;
	public GameObject plaqueEmitter;

	private bool hasFire;
	private bool hasPlaque;

	void OnEnable()
	{

		if (this.GetComponentInParent<HexZoom>() != null)
		{
			if (this.GetComponentInParent<HexZoom>().hasFire == true)
			{
				Setfire(true);
			}
			else
			{
				Setfire(false);
			}
			if (this.GetComponentInParent<HexZoom>().hasPlaque == true)
			{
				SetPlaque(true);
			}
			else
			{
				SetPlaque(false);
			}

		}
	}

	public void Setfire(bool state)
	{
		if (state == true)
		{
			if (hasFire == false)
			{
				// Random.Range with ints excludes the upper bound. An empty array gives Range(0,
				// 0), which returns 0, and the length check then skips the indexing.
				var index = UnityEngine.Random.Range(0, fireEmitter.Length);
				if (fireEmitter.Length > 0)
				{
					fireEmitter[index].SetActive(true);
				}


				hasFire = true;
			}

		}
		else
		{
			foreach (GameObject go in fireEmitter)
			{
				go.SetActive(false);
			}
			hasFire = false;
		}

	}
	public void SetPlaque(bool state)
	{
		if (state == true)
		{
			if (hasPlaque == false)
			{
				plaqueEmitter.SetActive(state);
				hasPlaque = true;
			}

		}
		else
		{
			plaqueEmitter.SetActive(false);
			hasPlaque = false;
		}

	}

}
