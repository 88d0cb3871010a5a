/*
 * Each CheckAnimation call fires "fastswim" or "dive" with a one-in-six chance each, otherwise
 * nothing.
 */
using UnityEngine;

public class WhaleStateController : MonoBehaviour {

	public Animator animator;

	public void CheckAnimation()
	{
		switch (Random.Range(0,6)) {

		case 0:
			animator.SetTrigger("fastswim");
			break;
		case 1:
			animator.SetTrigger("dive");
			break;


		default:
			break;
		}
	}
}
