/*
 * Sets the playback speed of the "MainMenu" clip on this object's legacy Animation component, once
 * at start.
 */
using UnityEngine;

public class MainMenuBackground : MonoBehaviour {

	[Header("Background Animation")]
	[SerializeField]
	private float backgroundSpeed;

	private Animation backgroundAnim;

	private void Awake() {
		backgroundAnim = GetComponent<Animation>();
	}

	public void Start () {

		// An object with no Animation component is left alone.
		if(backgroundAnim == null) {
			return;
		}

        AnimationState myAnimation = backgroundAnim["MainMenu"];
        myAnimation.speed = backgroundSpeed;

    }
	
}
