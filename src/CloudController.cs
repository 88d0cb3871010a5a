/*
 * Drifts a particle cloud toward world negative x at a speed drawn from speedRange and reports
 * whether it is near the main camera's view. Init must run first, since it caches the transform
 * and particle system the other methods use.
 */
using UnityEngine;

public class CloudController : MonoBehaviour
{
	[SerializeField]
	private Vector2 speedRange;

	private float speed;
	private Vector3 direction;
	private Transform cloudTransform;
	private ParticleSystem particleSystem;

	// Use this for initialization
	public void Init ()
	{
		direction = Vector3.left;
		speed = Random.Range (speedRange.x, speedRange.y);
		cloudTransform = transform;
		particleSystem = GetComponent<ParticleSystem> ();
	}

	public bool IsOnScreen ()
	{
		if (Camera.main == null)
		{
			return false;
		}
		// Counts as on screen within a pixel margin: x from -100 to width+150, y from -200 to
		// height+150.
		Vector2 pos = Camera.main.WorldToScreenPoint (cloudTransform.position);
		if (pos.x > Screen.width + 150 || pos.x < -100)
		{
			return false;
		}
		if (pos.y > Screen.height + 150 || pos.y < -200)
		{
			return false;
		}
		return true;
	}

	public void Hide()
	{
		particleSystem.Pause();
	}

	public void Show ()
	{
		particleSystem.Play ();
	}

	public void UpdatePosition ()
	{
		cloudTransform.position += direction * speed * Time.deltaTime;
	}
}
