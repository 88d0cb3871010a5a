/*
 * Tilts the camera about its local X axis from middle mouse drags, with momentum that decays after
 * release. A caller invokes UpdateTilt each frame and passes whether the pointer is over UI. The
 * angle accumulates from the drag speed, is clamped to the tilt range and is combined with the
 * rotation captured in Start.
 */
using UnityEngine;

public class VerticalPivot : MonoBehaviour {
    //speed of rotation
    [Tooltip("Variable to define the camera rotation speed. Adjust this variable to increase or decrease the orbiting speed")]
    public float RotationSpeed = 5.0f;
    //speed of lerping(deceleration)
    [Tooltip("Variable mainly affects the duration of deceleration. Lesser the value will lengthen the duration of deceleration")]
    public float LerpSpeed = 2.0f;
    [Tooltip("Variable determines the furthest maximum tilt, that the orbit will do relative to the value 0, so the more extreme this variable is, the higher (or lower) the tilt")]
    public float MaximumTilt = -55;
    [Tooltip("Variable determines the furthest minimum tilt, that the orbit will do relative to the value 0, so the more extreme this variable is, the higher (or lower) the tilt")]
    public float MinimumTilt = 5;

    public NamedLock inputLock = new NamedLock();

    float holdTimer;

    float yAxis;
    float verticalSpeed;

    private float rotationY;
    private float lerpRotationY;
    private bool needsLerping;
    private float lerpStartTime;

    private Quaternion originalRotation;

    // Use this for initialization
    void Start () {
        originalRotation = transform.localRotation;
    }
	
    /// <summary>
    /// holdTimer counts calls with the middle button held, so a drag applies only from the fourth
    /// call on and a short click does not tilt. Releasing the button or moving over UI resets the
    /// count.
    /// </summary>
    public void UpdateTilt (bool isOverUI)
    {
        if (!inputLock.IsLocked())
        {
            if (Input.GetMouseButton(2) && !isOverUI)
            { 
                //HOLD TIMER
                holdTimer++;
            }
            if (Input.GetMouseButton(2) && holdTimer > 3 && !isOverUI)
            {
                yAxis = -(Input.GetAxisRaw("Mouse Y"));
                verticalSpeed = yAxis;

            }
            else
            {
                // Without a drag, speed decays toward zero by deltaTime times LerpSpeed per call.
                // At 60 frames per second and LerpSpeed 2, it loses about 3.3 percent each frame.
                float deltaTime = Time.unscaledDeltaTime;
                float lerpRate = deltaTime * LerpSpeed;

                //LERP VELOCITY
                verticalSpeed = Mathf.Lerp(verticalSpeed, 0, lerpRate);
            }

            if ((Input.GetMouseButtonUp(2) || isOverUI))
            {
                //RESET TIMER
                holdTimer = 0;
            }
        }
        else
        {
            // While locked, the momentum stops at once instead of decaying.
            verticalSpeed = 0;
        }

        if (needsLerping)
        {
            float progress = (Time.unscaledTime - lerpStartTime) / LerpSpeed;
            
            if (progress > 1f)
            {
                rotationY = lerpRotationY;
                needsLerping = false;
            }
            else
            {
                rotationY = Mathf.Lerp(rotationY, lerpRotationY, progress);
            }
        }
        else
        {
            // With the default RotationSpeed of 5, a speed of 1 moves the angle by -4 degrees per
            // call. The clamp range is the negated tilts, -5 to 55 with the defaults.
            rotationY += verticalSpeed * -RotationSpeed * 0.8f;
            //ROTATION
            rotationY = ClampAngle(rotationY, -MinimumTilt, -MaximumTilt);
        }

        // Quaternion of rotation around the local X axis.
        Quaternion yRotation = Quaternion.AngleAxis(rotationY, Vector3.left);

        // Assigns the combined rotation to the transform
        transform.localRotation = originalRotation * yRotation;


        
    }

    //CLAMP ANGLE SO THAT VALUES DONT SURPASS 360/-360
    static float ClampAngle(float _angle, float _min, float _max)
    {
        while (_angle < -360f)
            _angle += 360f;
        while (_angle > 360f)
            _angle -= 360f;
        return Mathf.Clamp(_angle, _min, _max);
    }

    /// <summary>
    /// Both values are negated when clamping, so the range becomes -_min to -_max.
    /// </summary>
    public void SetValues(int _min, int _max)
    {
        MinimumTilt = _min;
        MaximumTilt = _max;
    }

}
