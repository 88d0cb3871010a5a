/*
 * Moves a cart along a Bezier curve once InitCart starts it, running from either end, and
 * deactivates the object at the far end so a spawner can reuse it.
 */
using UnityEngine;

public class HorseCart : MonoBehaviour
{
	public GameObject horseModel;
	public float speed = 0.5f;

	private BezierCurve path;
	private float currentPos;
	private float walkingTime;
	private float walkingInterval = 0.025f;
	private float lastPos;
	private float step;
	private bool forward = true;
	private bool stopped = true;

	void Start ()
	{
		walkingTime = walkingInterval;
	}
	
	void Update ()
	{
		if (stopped)
		{
			return;
		}
		walkingTime += Time.deltaTime;
		if (walkingTime > walkingInterval)
		{
			float lastPosition = currentPos;
			// Progress grows by elapsed time times speed over curve length; with speed 0.5, length
			// 100 and 0.03 s elapsed, currentPos grows by 0.00015.
			float stepSize = (speed / path.length) * walkingTime;
			currentPos += stepSize;
			currentPos = Mathf.Clamp(currentPos, 0, 1);
			if (currentPos >= 1)
			{
				gameObject.SetActive(false);
			}
			// Backward carts map progress p to 1 - p, so they run from the curve's end to its
			// start.
			Vector3 point = path.GetPointAt(forward ? currentPos : 1 - currentPos);
			transform.LookAt(point);
			transform.position = point;
			walkingTime = 0;
		}
	}

	public void InitCart(int startPos, BezierCurve path)
	{
		this.path = path;
		Quaternion rotation = Quaternion.FromToRotation(path.GetPointAt(0), path.GetPointAt(0.01f));
		transform.position = path.GetPointAt(startPos);
		transform.rotation = rotation;

		// Only a start of 0 runs forward; any other value runs backward.
		forward = startPos == 0 ? true : false;
		currentPos = 0;
		stopped = false;
		horseModel.SetActive(true);
	}
}
