/*
 * UI handler that reports each parent being shown to the mission manager at most once per
 * instance; showing the father also plays the letter animation.
 */
using UnityEngine;
using UnityEngine.Events;

public class ClickOnParents : MonoBehaviour
{
	public Animator letterScroll;

	public GameObject particles;

	private bool fatherShowed;

	private bool motherShowed;

	public void ShowFather()
	{
		if (!fatherShowed)
		{
			MissionManager.instance.OnMissionEvent(new MissionEventShowFather(showFather: true));
			fatherShowed = true;
			ShowLetter();
		}
	}

	public void ShowMother()
	{
		if (!motherShowed)
		{
			MissionManager.instance.OnMissionEvent(new MissionEventShowMother(showMother: true));
			motherShowed = true;
		}
	}

	public void ShowLetter()
	{
		// Does nothing unless this object has an Animator; otherwise it slides, reveals the scroll
		// and turns on the particles.
		if ((bool)GetComponent<Animator>())
		{
			GetComponent<Animator>().SetTrigger("slide");
			letterScroll.gameObject.SetActive(true);
			letterScroll.SetTrigger("apears");
			particles.SetActive(true);
		}
	}
}
