/*
 * Moves the family-tree camera each frame while the family menu is open. CheckZoom turns scroll
 * input into a zoom step toward the point under the cursor. PanMovement handles keyboard panning,
 * mouse drag panning with decaying inertia, and screen-edge panning. ZoomAndCheckPosition glides
 * toward a target or along the zoom step and clamps the position into a box that changes with
 * depth. The three run in that order, so CheckZoom's zoomFlag and zoomDir are used in the same
 * frame. The NamedLocks let other code switch off zoom, keyboard panning or mouse panning.
 */
using UnityEngine;

public class familycamera : MonoBehaviour
{
    public NamedLock zoomLock = new NamedLock();
    public NamedLock keyInputLock = new NamedLock();
    public NamedLock mousePanLock = new NamedLock();

    [SerializeField]
    private FamilySceneCameraPosition[] cameraPositions;

    [SerializeField]
    private Transform[] upperLeftBorder;

    [SerializeField]
    private Transform[] lowerRightBorder;

    /// <summary>
    /// Unity mouse button index for dragging; 1 by default, the right button.
    /// </summary>
    [SerializeField]
    private int panButton = 1;
    /// <summary>
    /// Width in pixels of the band along each screen edge that triggers edge panning.
    /// </summary>
    [SerializeField]
    private float panPixelDistance = 0f;
    /// <summary>
    /// The release speed is divided by this to get the coast duration in seconds: 0.5 / 10 gives
    /// 0.05 s.
    /// </summary>
    [SerializeField]
    private float PanLerpDeceleration = 10f;
    /// <summary>
    /// A raw mouse delta of at least this size starts drag panning without the hold delay. It is
    /// compared with &gt;=, so only rightward or upward motion counts.
    /// </summary>
    [SerializeField]
    private float minImmediatePanSpeed = 2.5f;
    [SerializeField]
    private float panSpeedKeyboard = 10f;
    [SerializeField]
    private float panSpeedScreen;
    /// <summary>
    /// Index into cameraPositions of the anchor used by FocusOnPlayerAndParents.
    /// </summary>
    [SerializeField]
    private int startPosIndex = 7;
    /// <summary>
    /// The glide to TargetPos stops once the camera is within this distance.
    /// </summary>
    [SerializeField]
    private float safetyDis = 0.2f;
    private bool isMouseOverUI = false;


    /// <summary>
    /// Counts frames with the drag button held. Drag panning applies only when the count is above
    /// 3.
    /// </summary>
    private int panHoldTimer = 0;
    private float initialPanSpeedX;
    private float initialPanSpeedY;
    private float currentPanSpeedX;
    private float currentPanSpeedY;

    private float panLerpStartTime;
    private float panLerpDurationX;
    private float panLerpDurationY;

    /// <summary>
    /// The z = 0 plane. Rays from the cursor are intersected with it to get the world point under
    /// the cursor.
    /// </summary>
    private Plane mouseClickPlane = new Plane(new Vector3(0, 0, 1), 0);

    [SerializeField]
    private Vector3 TargetPos;
    [SerializeField]
    private float zoomSpeed = 10f;
    /// <summary>
    /// True while gliding to TargetPos. This glide takes priority over scroll zoom.
    /// </summary>
    private bool zoomOnTarget = false;
    private Vector3 zoomDir;
    private bool zoomFlag = false;
    private float zoomStartTime;
    private Vector3 mousePosition;

    /// <summary>
    /// Snaps the camera to the start anchor without a glide.
    /// </summary>
    void Start()
    {
        FocusOnPlayerAndParents(true);
    }

    /// <summary>
    /// The UI-hover result is read once per frame and shared by zoom and pan.
    /// </summary>
    void Update()
    {
        if (!GameController.instance.ui.familyMenuOpen)
            return;

        isMouseOverUI = GameController.instance.ui.IsMouseOverUI();

        CheckZoom();
        PanMovement();
        ZoomAndCheckPosition();
    }

    /// <summary>
    /// In fullscreen this always reports inside. Otherwise the cursor must be within 0..width-1 and
    /// 0..height-1.
    /// </summary>
    bool IsInWindow()
    {
        if (Screen.fullScreen)
            return true;

        bool inWindow = false;
        if (!(Input.mousePosition.x < 0 || Input.mousePosition.y < 0 || Input.mousePosition.x > Screen.width - 1 || Input.mousePosition.y > Screen.height - 1))
            inWindow = true;

        return inWindow;
    }

    /// <summary>
    /// Picks the anchor whose world position is nearest the individual's portrait and glides to
    /// that anchor's local position. It needs at least one anchor in cameraPositions.
    /// </summary>
    public void FocusOnIndividual(Individual _toFocus)
    {
        zoomOnTarget = true;

        Portrait _portrait = GameController.instance.ui.familyTree.GetPortraitFor(_toFocus);
        if (_portrait != null)
        {
            zoomStartTime = Time.unscaledTime;

            float _minDistance = float.MaxValue;
            FamilySceneCameraPosition _nearestPosition = null;

            foreach (var position in cameraPositions)
            {
                float _distance = Vector3.Distance(_portrait.transform.position, position.transform.position);

                if (_distance < _minDistance)
                {
                    _nearestPosition = position;
                    _minDistance = _distance;
                }
            }

            TargetPos = _nearestPosition.transform.localPosition;
        }
    }

    /// <summary>
    /// With immediately set, the camera jumps to the start anchor. Otherwise it glides there
    /// through ZoomAndCheckPosition.
    /// </summary>
    public void FocusOnPlayerAndParents(bool immediately)
    {
        if (immediately)
            transform.localPosition = cameraPositions[startPosIndex].transform.localPosition;
        else
        {
            zoomOnTarget = true;
            TargetPos = cameraPositions[startPosIndex].transform.localPosition;
        }
    }


    /// <summary>
    /// zoomFlag is cleared every frame, so zoom applies only in frames with scroll input.
    /// </summary>
    void CheckZoom()
    {
        zoomFlag = false;
        if (zoomLock.IsLocked())
        {
            return;
        }

        if (!IsInWindow() || isMouseOverUI)
            return;

        zoomDir = Vector3.zero;
        float _scroll = Input.GetAxis("Mouse ScrollWheel");
        if (_scroll != 0)
        {
            zoomFlag = true;
            zoomStartTime = Time.unscaledTime;
            if (_scroll < 0)
                MissionManager.instance.OnMissionEvent(new MissionCameraEvent(MissionCameraEvent.CameraMoveType.CameraZoomOut));
            if (_scroll > 0)
                MissionManager.instance.OnMissionEvent(new MissionCameraEvent(MissionCameraEvent.CameraMoveType.CameraZoomIn));
            // The step points from the camera toward the cursor's point on the z = 0 plane, scaled
            // by scroll * zoomSpeed. For example, scroll 0.1 with zoomSpeed 10 gives a step of
            // length 1. A negative scroll points it away. If the ray misses the plane, the point
            // stays at the origin.
            Ray _mouseClickRay = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
            Vector3 _mousePositionInCamera = Vector3.zero;
            float _rayDistance;
            if (mouseClickPlane.Raycast(_mouseClickRay, out _rayDistance))
            {
                _mousePositionInCamera = _mouseClickRay.GetPoint(_rayDistance);
            }
            zoomDir += (_mousePositionInCamera - transform.position).normalized * _scroll * zoomSpeed;
        }
        else
            zoomFlag = false;
    }

    /// <summary>
    /// Keyboard panning uses raw axes scaled by the CameraManager sensitivities and unscaled time,
    /// so it keeps working while the game is paused.
    /// </summary>
    void PanMovement()
    {
        if (!keyInputLock.IsLocked() && GameController.instance.ui.KeyInputAllowed)
        {
            float VerticalInput = (float)Input.GetAxisRaw("Vertical");
            if (VerticalInput != 0)
            {
                Vector3 temp = transform.position;
                temp.y += panSpeedKeyboard * Time.unscaledDeltaTime * (VerticalInput * CameraManager.instance.verticalSensitivity);
                transform.position = temp;

                if (VerticalInput > 0)
                    MissionManager.instance.OnMissionEvent(new MissionCameraEvent(MissionCameraEvent.CameraMoveType.CameraMoveUp));
                else
                    MissionManager.instance.OnMissionEvent(new MissionCameraEvent(MissionCameraEvent.CameraMoveType.CameraMoveDown));
            }

            float HorizontalInput = (float)Input.GetAxisRaw("Horizontal");
            if (HorizontalInput != 0)
            {
                Vector3 temp = transform.position;
                temp.x += panSpeedKeyboard * Time.unscaledDeltaTime * (HorizontalInput * CameraManager.instance.horizontalSensitivity);
                transform.position = temp;

                if (HorizontalInput > 0)
                    MissionManager.instance.OnMissionEvent(new MissionCameraEvent(MissionCameraEvent.CameraMoveType.CameraMoveRight));
                else
                    MissionManager.instance.OnMissionEvent(new MissionCameraEvent(MissionCameraEvent.CameraMoveType.CameraMoveLeft));
            }
        }

        if (!mousePanLock.IsLocked())
        {
            if (!isMouseOverUI)
            {
                // The press position becomes the anchor for the first drag delta.
                if (Input.GetMouseButtonDown(panButton))
                {
                    mousePosition = Input.mousePosition;
                }

                if (Input.GetMouseButton(panButton))
                {
                    panHoldTimer++;

                    float deltaX = Input.GetAxisRaw("Mouse X");
                    float deltaY = Input.GetAxisRaw("Mouse Y");
                    if ((deltaX >= minImmediatePanSpeed) || (deltaY >= minImmediatePanSpeed))
                        panHoldTimer = 4;

                    if (panHoldTimer > 3)
                    {
                        //http://answers.unity3d.com/questions/14443/pan-camera-with-mouse-drag.html
                        Ray _mouseClickRay = GetComponent<Camera>().ScreenPointToRay(mousePosition);
                        Vector3 _mouseClickPosition = new Vector3();
                        Vector3 _mousePositionInCamera = new Vector3();
                        float _rayDistance;
                        if (mouseClickPlane.Raycast(_mouseClickRay, out _rayDistance))
                        {
                            _mouseClickPosition = _mouseClickRay.GetPoint(_rayDistance);
                        }
                        _mouseClickRay = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
                        if (mouseClickPlane.Raycast(_mouseClickRay, out _rayDistance))
                        {
                            _mousePositionInCamera = _mouseClickRay.GetPoint(_rayDistance);
                        }
                        Vector3 pos = _mouseClickPosition - _mousePositionInCamera;
                        
                        mousePosition = Input.mousePosition;

                        initialPanSpeedX = -pos.x;
                        initialPanSpeedY = -pos.y;

                        currentPanSpeedX = initialPanSpeedX;
                        currentPanSpeedY = initialPanSpeedY;

                        panLerpStartTime = Time.unscaledTime;
                        panLerpDurationX = Mathf.Abs(currentPanSpeedX / PanLerpDeceleration);
                        panLerpDurationY = Mathf.Abs(currentPanSpeedY / PanLerpDeceleration);

                        // A mission pan event is reported only for moves of at least 0.015 world
                        // units in a frame.
                        if (Mathf.Abs(initialPanSpeedX) >= 0.015f || Mathf.Abs(initialPanSpeedY) >= 0.015f)
                            MissionManager.instance.OnMissionEvent(new MissionCameraEvent(MissionCameraEvent.CameraMoveType.CameraPan));
                    }
                }
                else
                {
                    // After release, each axis slows linearly from its last drag speed to zero
                    // over its own duration. Mathf.Lerp clamps t, and reaching 1 forces the speed
                    // to exactly 0.
                    float _timer = (Time.unscaledTime - panLerpStartTime) / panLerpDurationX;
                    float _timerY = (Time.unscaledTime - panLerpStartTime) / panLerpDurationY;

                    currentPanSpeedX = Mathf.Lerp(initialPanSpeedX, 0, _timer);
                    currentPanSpeedY = Mathf.Lerp(initialPanSpeedY, 0, _timerY);

                    if (_timer >= 1)
                        currentPanSpeedX = 0;
                    if (_timerY >= 1)
                        currentPanSpeedY = 0;
                }

                // A zero duration makes the timers above infinite or NaN. Zeroing the speed here
                // stops that from reaching the position.
                if (panLerpDurationX == 0)
                {
                    initialPanSpeedX = 0;
                    currentPanSpeedX = 0;
                }

                if (panLerpDurationY == 0)
                {
                    initialPanSpeedY = 0;
                    currentPanSpeedY = 0;
                }

                // Applies both during a drag and while coasting. panHoldTimer is reset only after
                // the motion has stopped and the button is up.
                if (currentPanSpeedX != 0 || currentPanSpeedY != 0)
                {
                    transform.position += new Vector3(-currentPanSpeedX, -currentPanSpeedY, 0);
                }
                else
                {
                    //This is important because of a strange magic. Do not remove this.
                    if (!(Input.GetMouseButton(panButton)))
                        panHoldTimer = 0;
                }
            }
            else
            {
                // Hovering over UI stops coasting and resets the hold count.
                currentPanSpeedX = 0f;
                currentPanSpeedY = 0f;
                panLerpDurationX = 0;
                panLerpDurationY = 0;
                panHoldTimer = 0;
            }
        }
        else
        {
            // A locked mouse pan stops coasting and resets the hold count, the same as UI hover.
            currentPanSpeedX = 0f;
            currentPanSpeedY = 0f;
            panLerpDurationX = 0;
            panLerpDurationY = 0;
            panHoldTimer = 0;
        }

        //pan screen movement
        if (IsInWindow() && !Input.GetMouseButton(panButton) && !mousePanLock.IsLocked())
        {
            // Edge panning runs only while the drag button is up and the cursor is inside the
            // window, and UI hover doesn't block it. Each edge band adds panSpeedScreen per second
            // on its axis, so a corner moves the camera diagonally.
            Vector3 _panScreen = new Vector3(0, 0, 0);

            if (Input.mousePosition.x > Screen.width - panPixelDistance)
                _panScreen.x += panSpeedScreen * Time.unscaledDeltaTime;

            if (Input.mousePosition.x < panPixelDistance)
                _panScreen.x -= panSpeedScreen * Time.unscaledDeltaTime;

            if (Input.mousePosition.y > Screen.height - panPixelDistance)
                _panScreen.y += panSpeedScreen * Time.unscaledDeltaTime;

            if (Input.mousePosition.y < panPixelDistance)
                _panScreen.y -= panSpeedScreen * Time.unscaledDeltaTime;

            transform.position += _panScreen;
        }
    }

    /// <summary>
    /// Lerp with t = zoomSpeed * deltaTime covers a fixed share of the remaining distance each
    /// frame: 10 * 0.016 gives 16%, an easing glide. For scroll zoom, Lerp(p, p + zoomDir, t) adds
    /// zoomDir * t.
    /// </summary>
    void ZoomAndCheckPosition()
    {
        Vector3 _smoothCamPos = transform.localPosition;

        if (zoomFlag || zoomOnTarget)
        {
            if (zoomOnTarget)
            {
                if (Vector3.Distance(_smoothCamPos, TargetPos) > safetyDis)
                    _smoothCamPos = Vector3.Lerp(_smoothCamPos, TargetPos, zoomSpeed * Time.unscaledDeltaTime);
                else
                    zoomOnTarget = false;
            }
            else
                _smoothCamPos = Vector3.Lerp(_smoothCamPos, _smoothCamPos + zoomDir, zoomSpeed * Time.unscaledDeltaTime);
        }

        // Each border is a line through two transforms. Intersecting it with the camera's current
        // depth gives that border's corner there. For example, points at z 0 and z 10 with x 0 and
        // x 5 give x = 2 at z = 4. Each pair of border points must differ in z.
        Vector3 dir = upperLeftBorder[1].localPosition - upperLeftBorder[0].localPosition;
        float lenX = (transform.localPosition.z - upperLeftBorder[0].localPosition.z) / dir.z;
        Vector3 upperLeft = upperLeftBorder[0].localPosition + dir * lenX;
        dir = lowerRightBorder[1].localPosition - lowerRightBorder[0].localPosition;
        lenX = (transform.localPosition.z - lowerRightBorder[0].localPosition.z) / dir.z;
        Vector3 lowerRight = lowerRightBorder[0].localPosition + dir * lenX;
        // x is kept between the two corners. For y, upperLeft is the maximum and lowerRight the
        // minimum.
        if (_smoothCamPos.x < upperLeft.x)
            _smoothCamPos.x = upperLeft.x;
        else if (_smoothCamPos.x > lowerRight.x)
            _smoothCamPos.x = lowerRight.x;

        if (_smoothCamPos.y > upperLeft.y)
            _smoothCamPos.y = upperLeft.y;
        else if (_smoothCamPos.y < lowerRight.y)
            _smoothCamPos.y = lowerRight.y;

        //Zoom
        if (_smoothCamPos.z < lowerRightBorder[0].position.z)
            _smoothCamPos.z = lowerRightBorder[0].position.z;
        else if (_smoothCamPos.z > upperLeftBorder[1].position.z)
            _smoothCamPos.z = upperLeftBorder[1].position.z;

        // The position is written once, after all limits. The z range uses the world positions of
        // lowerRightBorder[0] and upperLeftBorder[1].
        transform.localPosition = _smoothCamPos;
    }
}
