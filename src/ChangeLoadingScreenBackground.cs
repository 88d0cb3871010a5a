/*
 * Shows a random sprite from loadingScreen on this object's Image, picked again on Start and each
 * time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeLoadingScreenBackground : MonoBehaviour {

	public Sprite[] loadingScreen;

	// Use this for initialization
	void Start () {
		// The int overload of Random.Range excludes its maximum, so selector is always below
		// Length.
		int selector = Random.Range(0, loadingScreen.Length);
		gameObject.GetComponent<Image>().sprite = loadingScreen[selector];
	}

	void OnEnable()
	{
		int selector = Random.Range(0, loadingScreen.Length);
		gameObject.GetComponent<Image>().sprite = loadingScreen[selector];
	}
}
