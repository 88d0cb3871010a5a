/*
 * Keeps a fixed pool of maxCarts inactive carts and, after random delays, starts the first
 * inactive one on this object's Bezier curve.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HorseCartSpawner : MonoBehaviour
{
	public GameObject horseCartPrefab;
	public Transform cartContainer;
	public float spawnDelayMin = 10f;
	public float spawnDelayMax = 30f;
	public int maxCarts = 3;
	public int startPos;
	public List<GameObject> carts = new List<GameObject>();

	private BezierCurve path;
	private float delay;

	// Use this for initialization
	void Start ()
	{
		// Seeds Unity's shared random generator from the current millisecond, which also affects
		// other scripts that use UnityEngine.Random.
		UnityEngine.Random.InitState(DateTime.Now.Millisecond);
		// The first spawn comes after 3 to 10 seconds; later ones come after spawnDelayMin to
		// spawnDelayMax.
		delay = UnityEngine.Random.Range(3f, 10f);
		path = GetComponent<BezierCurve>();
		for (int i = 0; i < maxCarts; ++i)
        {
			carts.Add(Instantiate(horseCartPrefab, cartContainer));
			carts[i].gameObject.SetActive(false);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		delay -= Time.deltaTime;
        if (delay <= 0)
		{
			SpawnHorseCart();
			delay = UnityEngine.Random.Range(spawnDelayMin, spawnDelayMax);
		}
	}
	
	void SpawnHorseCart()
	{
		// When every cart is active nothing spawns, but the delay still restarts.
		foreach (GameObject cart in carts)
		{
			if (!cart.activeSelf)
			{
				cart.SetActive(true);
				cart.GetComponent<HorseCart>().InitCart(startPos, path);
				break;
			}
		}
	}
}
