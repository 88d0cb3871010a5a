/*
 * Activates toEnable while this object's renderer is visible to any camera and deactivates it
 * otherwise.
 */
using UnityEngine;

public class VisibilityCheck : MonoBehaviour {
	public GameObject toEnable;
	
	private void OnBecameVisible() {
		toEnable.SetActive(true);
	}
	
	private void OnBecameInvisible() {
		toEnable.SetActive(false);
	}
}
