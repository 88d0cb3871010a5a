/*
 * Moves a projectile in a straight line from a start point to a target while it spins, and reports
 * when it has landed. Shoot places it at the start, stores both endpoints, the start time and the
 * target ship, and sets the flying flag. Update then moves it each frame until the path is
 * complete, snaps it onto the target and clears the flag, which callers read through IsFlying.
 */
using UnityEngine;

public class Ammo : MonoBehaviour 
{
    private float lerpSpeed = 0.5f;
    private Vector3 rotation = Vector3.zero;
    private Vector3 startPos;
    private Vector3 targetPos;

    private bool isFlying;
    private float lerpStartTime;

    private BoardShip targetShip;

    // Use this for initialization
    void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (isFlying)
        {
            // Uses unscaled time, so the shot keeps moving even when Time.timeScale is 0 or
            // changed. Multiplying by lerpSpeed gives the distance covered so far, at 0.5 units
            // per second.
            float timeElapsed = (Time.unscaledTime - lerpStartTime) * lerpSpeed;
            // Dividing by the path length turns distance into a 0..1 fraction, so every shot moves
            // at the same speed whatever its length: on a 10-unit path, after 4 seconds 4*0.5=2,
            // and 2/10=0.2.
            float lerpValue = timeElapsed / Vector3.Distance(startPos, targetPos);

            gameObject.transform.position = Vector3.Lerp(startPos, targetPos, lerpValue);

            // Adds 10 degrees per axis each frame, so the spin rate depends on the frame rate.
            rotation.x += 10.0f;
            rotation.y += 10.0f;
            rotation.z += 10.0f;

            gameObject.transform.localRotation = Quaternion.Euler(rotation);

            if (lerpValue >= 1.0f)
            {
                isFlying = false;
                gameObject.transform.position = targetPos;
            }
        }
    }

    public void Shoot(Vector3 from, Vector3 to,BoardShip targetShip)
    {
        gameObject.transform.position = from;
        isFlying = true;
        startPos = from;
        targetPos = to;

        lerpStartTime = Time.unscaledTime;
        this.targetShip = targetShip;
    }

    public bool IsFlying
    {
        get { return isFlying; }
    }

    public BoardShip TargetShip
    {
        get { return targetShip; }
    }
}
