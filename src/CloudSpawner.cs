/*
 * Spawns, moves and destroys clouds inside the volume of a BoxCollider. Start fills the volume
 * with 20 to 29 clouds. Every spawnInterval seconds, Update adds 3 to 6 clouds at the positive-x
 * edge, up to maxNumClouds. Each frame it pauses clouds outside the camera view, moves every
 * cloud, and destroys those that have left the collider's bounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class CloudSpawner : MonoBehaviour
{
	[SerializeField]
    private float spawnInterval = 10f;
    [SerializeField]
    private int maxNumClouds = 80;
    [SerializeField]
    private List<GameObject> clouds = new List<GameObject>();

	private BoxCollider collider;
	private float waitTime;
	private List<CloudController> spawnedClouds = new List<CloudController>();
	private List<CloudController> hiddenClouds = new List<CloudController>();

	private void Awake ()
	{
		collider = GetComponent<BoxCollider> ();
		waitTime = spawnInterval;
	}	

	// Use this for initialization
	void Start ()
	{
		// The int overload of Random.Range excludes the upper bound, so this gives 20 to 29
		// clouds.
		int numClouds = Random.Range (20, 30);
		float xExtents = collider.bounds.extents.x;
		// Initial clouds use only the positive half in x and half the depth in z.
		float zExtents = collider.bounds.extents.z / 2;
		Vector3 position = Vector3.zero;
		for (int i = 0; i < numClouds; i++)
		{
			position.x = Random.Range (0, xExtents);
			position.z = Random.Range (-zExtents, zExtents);
			SpawnCloud (position);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if (waitTime <= 0)
		{
			int numClouds = Random.Range (3, 7);
			for (int i = 0; i < numClouds; i++)
			{
				// The batch stops once the list holds exactly maxNumClouds clouds.
				if (spawnedClouds.Count == maxNumClouds)
				{
					break;
				}
				// New clouds start at the positive-x edge and CloudController moves them toward
				// negative x, across the volume.
				Vector3 position = new Vector3(collider.bounds.extents.x, 0, Random.Range(-collider.bounds.extents.z, collider.bounds.extents.z));
				SpawnCloud(position);
			}
			waitTime = spawnInterval;
		}
		else
		{
			waitTime -= Time.deltaTime;
		}
		foreach (CloudController cloud in spawnedClouds)
		{
			if (!cloud.IsOnScreen ())
			{
				// hiddenClouds keeps Hide from being called again each frame for a cloud that is
				// already paused.
				if (!hiddenClouds.Contains (cloud))
				{
					cloud.Hide();
					hiddenClouds.Add (cloud);
				}
			}
			else
			{
				cloud.Show ();
				hiddenClouds.Remove (cloud);
			}
			cloud.UpdatePosition ();
		}
		// Clouds to remove are collected first, because removing from spawnedClouds inside its own
		// foreach would throw.
		Stack<CloudController> removeList = new Stack<CloudController>();
		foreach (CloudController cloud in spawnedClouds)
		{
			if (!collider.bounds.Contains (cloud.transform.position))
			{
				removeList.Push (cloud);
			}
		}
		while (removeList.Count > 0)
		{
			spawnedClouds.Remove (removeList.Peek ());
			Destroy (removeList.Pop ().gameObject);
		}
	}

	void SpawnCloud(Vector3 position)
	{
		// clouds must hold at least one prefab; the index is drawn from 0 to Count-1.
		int randomCloud = Random.Range (0, clouds.Count);

		float randomSize = Random.Range(1f, 3f);
		Vector3 cloudScale = new Vector3(randomSize, randomSize, randomSize);

		GameObject cloudObject = Instantiate (clouds [randomCloud], transform);
		cloudObject.transform.localPosition = position;
		cloudObject.transform.localScale = cloudScale;
		CloudController cloud = cloudObject.GetComponent<CloudController>();
		// Init runs before the cloud joins spawnedClouds, so Update never calls a cloud whose
		// fields are unset.
		cloud.Init ();
		spawnedClouds.Add (cloud);
	}
}
