/*
 * Holds scene references set in the inspector: terrain transforms, the world light, two limit
 * transforms and two five-slot arrays of click effects.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldController : MonoBehaviour {

#region Instanciation / Public Variables

	public Transform[] terrainObjects;
	public GameObject worldLight;
	public Transform movingLeftLimit;
	public Transform americanLeftLimit;
	public GameObject[] fxWaterClicks = new GameObject[5];
	public GameObject[] fxMapClicks = new GameObject[5];

#endregion
}
