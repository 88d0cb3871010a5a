/*
 * Drives a camera rig from mouse-wheel zoom, drag, keyboard and screen-edge panning, turning,
 * object following and a trade-route view. This object's transform carries the ground position and
 * heading, while the cameraZoom transform carries the height. Zoom is a level from 0 to 99 that is
 * mapped to a height through a 100-entry table built in Start. Wheel input becomes queued
 * ZoomAction segments, which are played back over unscaled time toward the ground point under the
 * cursor. Each Update runs zoom, pan, turn and follow, then derives the ZoomState and tilt range,
 * and finally clamps the result against a border texture and per-position zoom limits. Init relies
 * on the table built in Start, and Update relies on the pivots, camera and zoom-object list that
 * Init fetches.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FenleVio;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// The texture is read as a bounds map: a world x/z is mapped across the sprite's scaled bounds
    /// to a pixel, and the current scenario turns that pixel's colour into a value where 0 means
    /// the camera may not stand there.
    /// </summary>
    public SpriteRenderer borderSprite;

    /// <summary>
    /// Tilt ranges per zoom state. The two 2D states use their pair as it stands, while the 3D
    /// pairs are blended with their neighbours by GetMinMaxTiltFor.
    /// </summary>
    public float minTiltTotal2DMap;
    public float maxTiltTotal2DMap;
    public float minTiltSection2DMap;
    public float maxTiltSection2DMap;
    public float minTiltNormal3DMap;
    public float maxTiltNormal3DMap = -5;
    public float minTiltClose3DMap = -15;
    public float maxTiltClose3DMap = -45;

    /// <summary>
    /// These are inclusive upper zoom levels of the Total2DMap, Section2DMap and Normal3DMap
    /// ranges; any level above closeZoomPercent is Close3DMap. UpdateZoomState and GetMinMaxTilt
    /// expect fullMapZoomPercent &lt;= sectionZoomPercent &lt;= closeZoomPercent.
    /// </summary>
    public float fullMapZoomPercent;
    public float sectionZoomPercent;
    public float closeZoomPercent;

    public GameObject tutorialCamPos;

    /// <summary>
    /// One entry per band of zoom levels. Each entry is the share of the height span from yAtZoom0
    /// to yAtZoom1 that its band covers when Start fills zoomYValues. The array needs at least one
    /// entry, because Start divides by its length.
    /// </summary>
    public float[] zoomSummands;

    public static CameraController instance;

    private ZoomState _zoomState;
    /// <summary>
    /// A different value is first passed, together with the old one, to RecalculateZoomObjects, and
    /// then to ZoomSelectable.UpdateColliders, and only then stored. Those calls therefore still
    /// see the old state in _zoomState. Assigning the current state does nothing.
    /// </summary>
    public ZoomState zoomState
    {
        get { return _zoomState; }
        set
        {
            if (value != _zoomState)
            {
                RecalculateZoomObjects(_zoomState, value);
                ZoomSelectable.UpdateColliders(value);
                _zoomState = value;
            }
        }
    }

    public float scrollSpeed;
    public float zoomMouseSpeed;
    private float scrollStartPos;
    private float scrollEndPos;

    public float zoomSpeed;
    /// <summary>
    /// Zoom level bounds. With the default yAtZoom0 and yAtZoom1, level 0 is the highest camera and
    /// 99 the lowest.
    /// </summary>
    private const int minZoom = 0;
    private const int maxZoom = 99;
    private float _targetZoom;
    private float _currentZoom;
    /// <summary>
    /// Unlike TargetZoom, this setter does not clamp, so GetZoomForY can put 100 here.
    /// </summary>
    [HideInInspector]
    public float currentZoom
    {
        get
        {
            return _currentZoom;
        }

        set
        {
            _currentZoom = value;
        }
    }

    /// <summary>
    /// The zoom level that queued actions end at. Every write is clamped to 0..99, so the sums in
    /// QueueZoomAction and the per-position clamps in Update always stay in that range.
    /// </summary>
    public float TargetZoom
    {
        get
        {
            return _targetZoom;
        }
        set
        {
            _targetZoom = Mathf.Clamp(value, minZoom, maxZoom);
        }
    }

    /// <summary>
    /// Objects told about zoom state changes. Init fills the list from the scene, and AddZoomObject
    /// skips objects already present.
    /// </summary>
    private List<ZoomObject> zoomObjects;

    [SerializeField]
    public BezierCurve curve;
    [SerializeField]
    private Transform cameraZoom;

    [SerializeField]
    float zoomDuration;
    float realZoomDuration;

    [SerializeField]
    Transform maxZoomOutPoint;
    [SerializeField]
    Transform endOfSpline;

    /// <summary>
    /// Fetched in Init. Update forces the vertical pivot on, and both pivots are input-locked by
    /// name, as "Zoom" while a zoom runs and as "Map" in the 2D states.
    /// </summary>
    VerticalPivot verticalPivot;
    FenleVio.HorizontalPivot horizontalPivot;

    Vector3 mousePosition;
    public float panSpeed;
    public float panSpeedKeyboard;
    public float panSpeedScreen;
    /// <summary>
    /// These gate keyboard and edge panning along the camera's flattened right (panX) and forward
    /// (panZ) axes. Only the lerpState setter changes them.
    /// </summary>
    bool panX;
    bool panZ;
    public int panPixelDistance;

    /// <summary>
    /// _wasTurning and _wasMoving are set while a turn or pan is under way and stay true for the
    /// frame on which it stops. The next idle frame clears them.
    /// </summary>
    bool _wasTurning;
    bool isMoving;
    bool _wasMoving;
    bool isTurning;
    /// <summary>
    /// A turn is held as an absolute angle around turnCenter, the ground point at screen centre.
    /// That angle is applied to the pose captured in turnStartCameraPos and turnStartCameraForward
    /// when the turn began, not added frame by frame.
    /// </summary>
    Vector3 turnCenter;
    float turnAngle;
    float turnStartDistance;
    Vector3 turnStartMousePos;
    Vector3 turnStartCameraPos;
    Vector3 turnStartCameraForward;
    public float keyboardTurnSpeed;
    /// <summary>
    /// Unity mouse button indices: 1 is the right button and 2 the middle one.
    /// </summary>
    public int panButton = 1;
    public int turnButton = 2;

    public float minCameraY = 15;

    Camera cam;

    new AudioSource audio;

    /// <summary>
    /// CheckIfInMap and GetFreePositionNearFor2DMap write ground hits of three screen points into
    /// DL, UL and UR. The four limit transforms then bound those hits in world x and z.
    /// </summary>
    [Header("Map Movement")]
    public Transform DL;
    public Transform UL;
    public Transform UR;
    public Transform lowerLimit;
    public Transform leftLimit;
    public Transform upperLimit;
    public Transform rightLimit;
    /// <summary>
    /// Takes the place of rightLimit in GetFreePositionNearFor2DMap while the trade-route view is
    /// on.
    /// </summary>
    public Transform rightLimitTradingRoute;
    public int sideOffset;
    public int topOffset;
    /// <summary>
    /// The y = 0 plane built in Init. Every screen-to-world pick in this class raycasts against it.
    /// </summary>
    public Plane groundPlane;

    public Transform posTriggerEuropeanMusic;

    public Transform posTriggerAmericanMusic;

    /// <summary>
    /// Records which background source was last faded to, so Update fades only once per crossing of
    /// a trigger.
    /// </summary>
    bool isPlayingEuropeanMusic = true;

    /// <summary>
    /// A set toFollow with isFollowing false means the camera is still approaching the target. Once
    /// isFollowing is set, the camera is pinned at followOffset from the target.
    /// </summary>
    bool isFollowing;
    Transform toFollow;

    [Header("Follow")]
    Vector3 followOffset;
    [SerializeField]
    float followDistance = 50;
    [SerializeField]
    float desiredFollowZoomLevel = 85;
    [SerializeField]
    float followSpeed = 20;

    /// <summary>
    /// Zooming out of 3D into the 2D range runs in three steps. isAligningForTransitionToMap is set
    /// while the view turns north, isMovingForTransitionToMap while it slides inside the 2D limits,
    /// and isReadyForTransitionToMap once the paused zoom may go on.
    /// </summary>
    bool isAligning;
    bool isAligningForTransitionToMap;
    bool isMovingForTransitionToMap;
    bool isReadyForTransitionToMap;
    Vector3 targetPositionForMapTransition;
    Vector3 startPositionForMapTransition;

    float startTimeMoveForMapTransition;
    float endTimeMoveForMapTransition;
    [SerializeField]
    float transitionMoveSpeed = 200;

    /// <summary>
    /// Seconds the pan button must be held before slow drags move the map. Faster mouse motion
    /// skips this wait.
    /// </summary>
    [SerializeField]
    float panTimeDelay = 0.2f;

    /// <summary>
    /// Degrees still left to turn for AlignNorth, kept in -180..180.
    /// </summary>
    float toAlign;
    public float alignSpeed;

    RectTransform compassNeedle;

    /// <summary>
    /// State of the running ZoomAction. Between zoomStartTime and zoomEndTime, in unscaled time,
    /// the camera moves from currentStartPos to currentTargetPos and the level goes from
    /// zoomLevelStart to zoomLevelEnd.
    /// </summary>
    Vector3 currentTargetPos;
    Vector3 currentStartPos;
    Vector3 mousePosOnZoomStart;
    /// <summary>
    /// The ground point under mousePosOnZoomStart when the action was set up. AdjustZoomFocus keeps
    /// it under that screen point, and UpdatePan shifts it along with any pan.
    /// </summary>
    Vector3 rayHitOnZoomStart;
    bool isZooming = false;
    bool hasFinishedZoom;
    float zoomStartTime;
    float zoomEndTime;
    float zoomLevelStart;
    float zoomLevelEnd;
    bool ignoreOpposingZoom = false;
    bool isZoomingIn = true;
    bool hasZoomStateChangePending;
    ZoomState zoomStateOld;
    ZoomState zoomStateNew;
    /// <summary>
    /// Cleared when the last interpolation step already placed the camera, so that FinalizeZoom
    /// leaves the position alone.
    /// </summary>
    bool mustSetPositionWhenFinalize;

    /// <summary>
    /// Drag speed in world units per frame, and its linear decay once the button is released. Each
    /// axis loses PanLerpDeceleration units of speed per second.
    /// </summary>
    float panStartTimer;
    float initialPanSpeedX;
    float initialPanSpeedY;
    float currentPanSpeedX;
    float currentPanSpeedY;
    float panLerpStartTime;
    float panLerpDurationX;
    float panLerpDurationY;
    float PanLerpDeceleration = 10;
    /// <summary>
    /// Raw mouse-axis magnitude at or above which a drag starts at once, without waiting for
    /// panTimeDelay.
    /// </summary>
    float minImmediatePanSpeed = 2.5f;

    /// <summary>
    /// First-in, first-out queue of wheel segments. Each segment starts from the previous segment's
    /// target level.
    /// </summary>
    List<ZoomAction> pendingZoomActions = new List<ZoomAction>();

    Quaternion rotationBeforeTradeRoute;
    Vector3 positionBeforeTradeRoute;
    float zoomLevelBeforeTradeRoute;

    bool tradingRouteViewOn = false;

    bool isOverUIElement;

    /// <summary>
    /// Camera height for each integer zoom level, filled by Start. GetYForZoom interpolates between
    /// entries, and GetZoomForY searches the table expecting heights to fall as the index rises.
    /// </summary>
    float[] zoomYValues = new float[100];
    public float yAtZoom0 = 304;
    public float yAtZoom1 = 5.5f;

    /// <summary>
    /// While any name holds these locks, they block wheel zoom, keyboard pan and Q/E turning, and
    /// drag and edge panning respectively. EnableTradeRouteView holds zoomLock under "TradeRoute".
    /// </summary>
    public NamedLock zoomLock = new NamedLock();
    public NamedLock keyInputLock = new NamedLock();
    public NamedLock mousePanLock = new NamedLock();

    /// <summary>
    /// Builds zoomYValues by walking from yAtZoom0 toward yAtZoom1. Each slot's step is span *
    /// summand / slotsPerBand, so each full band moves the height by its summand's share of the
    /// span.
    /// </summary>
    void Start()
    {
        // Slots per band. With 3 summands this is 100 / 3 + 1 = 34, so the bands cover slots 0–33,
        // 34–67 and 68–99, and j stays within the array.
        int zoomElementsPerZoomLevel = (100 / zoomSummands.Length) + 1;

        int j = 0;

        float currentZoomValue = yAtZoom0;
        float zoomMaxMinSpan = yAtZoom1 - yAtZoom0;

        for (int i = 0; i < 100; i++)
        {
            // Each slot stores the height before its own step is added. Slot 0 is therefore
            // exactly yAtZoom0, and the step taken after slot 99 is never stored.
            zoomYValues[i] = currentZoomValue;

            float baseVal = (float)zoomSummands[j] / (float)zoomElementsPerZoomLevel;

            currentZoomValue += zoomMaxMinSpan * baseVal;

            if ((i + 1) % zoomElementsPerZoomLevel == 0)
            {
                j++;
            }
        }
    }

    /// <summary>
    /// The order matters. The pivots, the zoomObjects list and cam must exist before the zoomState
    /// and lerpState assignments below, because their setters lock the pivots, walk zoomObjects and
    /// read cam.aspect.
    /// </summary>
    public void Init()
    {
        verticalPivot = cameraZoom.GetComponent<VerticalPivot>();
        horizontalPivot = GetComponent<HorizontalPivot>();

        zoomObjects = new List<ZoomObject>();
        FindObjectsOfType<ZoomObject>().ToList().ForEach(x => AddZoomObject(x));

        currentZoom = 0;
        cam = cameraZoom.GetComponent<Camera>();
        audio = cam.GetComponent<AudioSource>();

        groundPlane = new Plane(new Vector3(0,1,0), new Vector3(0, 0, 0));

        // Each assignment that differs from the stored state runs the setter. Zoom objects and
        // colliders are thus stepped through these states in turn, ending in Section2DMap.
        zoomState = ZoomState.Close3DMap;
        zoomState = ZoomState.Normal3DMap;
        zoomState = ZoomState.Section2DMap;

        // On a change to In, the setter applies BlockPanConsideringAspectRatio, which decides panX
        // and panZ from cam.aspect.
        lerpState = LerpZoomState.In;

        // The horizontal position comes from the curve at the current zoom fraction, and the
        // height comes from the zoom table. The camera then looks at a curve point 0.01 further
        // along.
        Vector3 pos = curve.GetPointAt(currentZoom / 100f);
        pos.y = GetYForZoom(currentZoom / 100f);

        cameraZoom.position = pos;
        cameraZoom.LookAt(curve.GetPointAt(currentZoom / 100f + .01f));

        compassNeedle = GameController.instance.ui.compassNeedle;
        // The compass reset button turns the view north through the parameterless AlignNorth.
        GameController.instance.ui.compassResetButton.leftClick.AddListener(AlignNorth);

        // With currentZoom at 0, this moves to Total2DMap whenever fullMapZoomPercent is at least
        // 0, and it sets the tilt range for that level.
        UpdateZoomState();
    }

    public void ClearZoomObjects()
    {
        zoomObjects.Clear();
    }

    /// <summary>
    /// Only an actual change alters panning. In applies the aspect-ratio rule, the two zooming
    /// states block both axes, and any other state allows both.
    /// </summary>
    LerpZoomState lerpState
    {
        get { return _lerpState; }
        set
        {
            if (value != _lerpState)
            {
                if (value == LerpZoomState.In)
                {
                    BlockPanConsideringAspectRatio();
                }
                else if (value == LerpZoomState.ZoomingIn || value == LerpZoomState.ZoomingOut)
                {
                    panX = false;
                    panZ = false;
                }
                else
                {
                    panX = true;
                    panZ = true;
                }
            }

            _lerpState = value;
        }
    }

    public bool WasTurning
    {
        get
        {
            return _wasTurning;
        }
    }

    public bool WasMoving
    {
        get
        {
            return _wasMoving;
        }
    }

    LerpZoomState _lerpState;

    Vector2 startPosXZ, targetPosXZ;
    float startPosY, targetPosY;
    Quaternion startRot, targetRot;
    float stoppedTime;

    /// <summary>
    /// Runs once per frame after GameController reports the game ready. Input subsystems move the
    /// rig first, then zoom state and focus are updated, and only then is the combined result
    /// clamped to the map and the per-position zoom range.
    /// </summary>
    public void Update()
    {
        if (GameController.instance == null)
        {
            return;
        }

        if (!GameController.instance.GameIsReady)
        {
            return;
        }

        // Cached once per frame, so zoom, pan and turn all make the same decision about clicks
        // that land on the UI.
        isOverUIElement = GameController.instance.ui.IsMouseOverUI();

        // The pivot is forced on every frame, but tilt input is processed only when the pivot was
        // already enabled as the frame began.
        bool wasPivotEnabled = verticalPivot.enabled;

        if (!verticalPivot.enabled)
        {
            verticalPivot.enabled = true;
        }

        // Kept so that GetAllowedPositionBetween can fall back to this frame's starting x/z if the
        // moves below end on a forbidden pixel.
        Vector3 posBeforeUpdate = cameraZoom.transform.position;

        // While the family menu is open, no camera input is processed, but the clamping below
        // still runs.
        if (!GameController.instance.ui.familyMenuOpen && Camera.main != null) {
            UpdateZoom();
            UpdatePan();
            UpdateTurn();
            UpdateFollow();
        }
        UpdateZoomState();

        if (wasPivotEnabled) {
            verticalPivot.UpdateTilt(isOverUIElement);
        }

        AdjustZoomFocus();

        // The border check first rejects a forbidden move by keeping the old x/z.
        // GetFreePositionNear then snaps the result onto allowed ground, using screen-corner
        // limits in 2D states and a pixel search in 3D.
        Vector3 pos = GetAllowedPositionBetween(posBeforeUpdate, cameraZoom.transform.position);
        pos = GetFreePositionNear(pos);

        // The allowed zoom range depends on the final position. Clamping currentZoom, TargetZoom
        // and the running action's end level keeps an ongoing zoom from driving past it.
        float maxZoomAtPos = GetMaxZoomLevelAtPosition(pos);
        float minZoomAtPos = GetMinZoomLevelAtPosition(pos);

        if (currentZoom > maxZoomAtPos)
        {
            currentZoom = maxZoomAtPos;
        }
        else if (currentZoom < minZoomAtPos)
        {
            currentZoom = minZoomAtPos;
        }

        if (TargetZoom > maxZoomAtPos)
        {
            TargetZoom = maxZoomAtPos;
        }
        else if (TargetZoom < minZoomAtPos)
        {
            TargetZoom = minZoomAtPos;
        }

        if (zoomLevelEnd > maxZoomAtPos)
        {
            zoomLevelEnd = maxZoomAtPos;
        }
        else if (zoomLevelEnd < minZoomAtPos)
        {
            zoomLevelEnd = minZoomAtPos;
        }

        // Higher zoom levels give lower heights, so y is held between the heights of maxZoomAtPos
        // (floor) and minZoomAtPos (ceiling).
        pos.y = Mathf.Max(pos.y, GetYForZoom(maxZoomAtPos / 100f));
        pos.y = Mathf.Min(pos.y, GetYForZoom(minZoomAtPos / 100f));

        // The rig transform takes the new x/z but keeps its own y, while cameraZoom takes the full
        // position.
        Vector3 posEqualY = pos;
        posEqualY.y = transform.position.y;
        transform.position = posEqualY;
        cameraZoom.position = pos;

        // At or left of the American trigger, source 1 is faded in; at or right of the European
        // trigger, source 0 is. Between the two triggers nothing changes, and the flag ensures a
        // fade is started once per crossing.
        if (pos.x <= posTriggerAmericanMusic.position.x)
        {
            if (isPlayingEuropeanMusic)
            {
                isPlayingEuropeanMusic = false;
                BackgroundMusic.instance.FadeToSource(1, 5f);
            }
        } else if (pos.x >= posTriggerEuropeanMusic.position.x)
        {
            if (!isPlayingEuropeanMusic)
            {
                isPlayingEuropeanMusic = true;
                BackgroundMusic.instance.FadeToSource(0, 5f);
            }
        }
    }

    /// <summary>
    /// Places the camera at tutorialCamPos and clamps the current and target zoom into that spot's
    /// allowed range, then recomputes the zoom state. Unlike Update, it does not clamp the height.
    /// </summary>
    public void InitCameraForTutorial()
    {
        Vector3 pos = tutorialCamPos.transform.position;

        float maxZoomAtPos = GetMaxZoomLevelAtPosition(pos);
        float minZoomAtPos = GetMinZoomLevelAtPosition(pos);

        if (currentZoom > maxZoomAtPos)
        {
            currentZoom = maxZoomAtPos;
        }
        else if (currentZoom < minZoomAtPos)
        {
            currentZoom = minZoomAtPos;
        }

        if (TargetZoom > maxZoomAtPos)
        {
            TargetZoom = maxZoomAtPos;
        }
        else if (TargetZoom < minZoomAtPos)
        {
            TargetZoom = minZoomAtPos;
        }

        UpdateZoomState();

        cameraZoom.transform.position = pos;
        Vector3 posEqualY = pos;
        posEqualY.y = transform.position.y;
        transform.position = posEqualY;
        cameraZoom.position = pos;
    }

    /// <summary>
    /// Maps _currentZoom to a state through the three inclusive thresholds. For example, with
    /// thresholds 10/30/70, level 30 is Section2DMap and 70.5 is Close3DMap. Entering either 2D
    /// state clears isReadyForTransitionToMap, so the next zoom-out from 3D goes through the
    /// align-and-move transition again.
    /// </summary>
    void UpdateZoomState()
    {
        if (_currentZoom <= fullMapZoomPercent)
        {
            if (zoomState != ZoomState.Total2DMap)
            {
                zoomState = ZoomState.Total2DMap;
                isReadyForTransitionToMap = false;
            }
        }
        else if (_currentZoom <= sectionZoomPercent)
        {
            if (zoomState != ZoomState.Section2DMap)
            {
                zoomState = ZoomState.Section2DMap;
                isReadyForTransitionToMap = false;
            }
        }
        else if (_currentZoom <= closeZoomPercent)
        {
            if (zoomState != ZoomState.Normal3DMap)
            {
                zoomState = ZoomState.Normal3DMap;
            }
        }
        else
        {
            if (zoomState != ZoomState.Close3DMap)
            {
                zoomState = ZoomState.Close3DMap;
            }
        }

        // The tilt range is refreshed every call, because in the 3D states it varies continuously
        // with the zoom level.
        SetMinMaxTilt();

        // A state change that RecalculateZoomObjects deferred is replayed once no zoom is running;
        // the deferral rule is applied again at that point.
        if (!isZooming && hasZoomStateChangePending)
        {
            RecalculateZoomObjects(zoomStateOld, zoomStateNew);
        }
    }

    /// <summary>
    /// In the approach phase, the camera moves toward a point behind the target along its own
    /// forward axis. Once within 1 unit, either in total or in x/z, it switches to the locked phase
    /// and keeps the offset it had at that moment. In the locked phase, a destroyed or cleared
    /// target ends following.
    /// </summary>
    void UpdateFollow()
    {
        if (isFollowing)
        {
            if (toFollow == null)
            {
                isFollowing = false;
            } else
            {
                Vector3 posToFollow = toFollow.position + followOffset;
                cameraZoom.transform.position = posToFollow;
            }
        } else if (toFollow != null)
        {
            // The approach never goes lower than the height of desiredFollowZoomLevel. For
            // example, at level 85 any aim point below that height is raised to it.
            float minY = GetYForZoom(desiredFollowZoomLevel / 100f);

            Vector3 followHitPos = toFollow.transform.position - followDistance * cameraZoom.forward.normalized;

            if (followHitPos.y < minY)
            {
                followHitPos.y = minY;
            }

            Vector3 dif = (followHitPos - cameraZoom.transform.position);

            Vector3 difXZ = dif;
            difXZ.y = 0;     

            float distance = dif.magnitude;

            if (distance <= 1)
            {
                isFollowing = true;
                followOffset = cameraZoom.transform.position - toFollow.transform.position;
            } else
            {
                dif.Normalize();

                Vector3 newPos = cameraZoom.transform.position;
                // The step is min(followSpeed, distance) per frame and is not scaled by frame
                // time. The last step therefore lands exactly on the aim point.
                newPos += dif * Mathf.Min(followSpeed, distance);

                // The lock can also engage when only the height still differs, so a height clamped
                // by minY cannot keep the approach running forever.
                if (difXZ.magnitude <= 1)
                {
                    isFollowing = true;
                    followOffset = newPos - toFollow.transform.position;
                }

                cameraZoom.transform.position = newPos;
                // Zoom is derived back from height, so the zoom state and tilt follow the
                // approach.
                currentZoom = GetZoomForY(newPos.y);
            }
        }
    }

    /// <summary>
    /// Returns the integer level i whose table interval [zoomYValues[i+1], zoomYValues[i]] contains
    /// y. A height above slot 0 gives 0; anything not matched, including heights below slot 99,
    /// gives 100.
    /// </summary>
    float GetZoomForY(float y)
    {
        for (int i = 0; i < maxZoom; i++)
        {
            if (zoomYValues[i] >= y && y >= zoomYValues[i + 1])
            {
                return i;
            }
        }

        if (zoomYValues[0] < y)
        {
            return 0;
        }

        return 100;
    }

    public void AlignNorth()
    {
        AlignNorth(false);
    }

    /// <summary>
    /// Starts a turn around the ground point at screen centre by -yaw, normalised into -180..180.
    /// For example, yaw 270 gives (-270 + 540) % 360 - 180 = 90, so the view turns +90 degrees to
    /// yaw 0. If the centre ray misses the ground, no turn starts. With isMapTransition set, the
    /// end of the alignment triggers MoveToPositionForTransitionToMap.
    /// </summary>
    public void AlignNorth(bool isMapTransition)
    {
        Vector3 screenCenter = new Vector3((Screen.width / 2), (Screen.height / 2), 0);
        isAligningForTransitionToMap = isMapTransition;
        Ray rayCenter = Camera.main.ScreenPointToRay(screenCenter);
        if (groundPlane.Raycast(rayCenter, out turnStartDistance))
        {
            turnCenter = rayCenter.GetPoint(turnStartDistance);
            isTurning = true;
            isAligning = true;
            toAlign = -transform.rotation.eulerAngles.y;
            toAlign = (toAlign + 540) % 360 - 180;
        }

        turnStartCameraPos = transform.position;
        turnStartCameraForward = transform.forward;
        turnAngle = 0;
    }

    void UpdateTurn()
    {
        if (isAligning)
        {
            if (toAlign < 0)
            {
                float dif = -alignSpeed * Time.unscaledDeltaTime;
                if (toAlign + dif > 0)
                {
                    dif = toAlign;
                    isAligning = false;

                    if (isAligningForTransitionToMap)
                    {
                        isAligningForTransitionToMap = false;
                        MoveToPositionForTransitionToMap();
                    }
                }
                toAlign -= dif;
                turnAngle += dif;
            } else
            {
                // The step is alignSpeed degrees per unscaled second. When less than one step
                // remains, the step is cut to exactly toAlign, so the turn ends on zero, aligning
                // stops and a pending map transition moves on.
                float dif = alignSpeed * Time.unscaledDeltaTime;
                if (toAlign - dif < 0)
                {
                    dif = toAlign;
                    isAligning = false;

                    if (isAligningForTransitionToMap)
                    {
                        isAligningForTransitionToMap = false;
                        MoveToPositionForTransitionToMap();
                    }
                }
                toAlign -= dif;
                turnAngle += dif;
            }
        }
        else if (zoomState == ZoomState.Total2DMap || zoomState == ZoomState.Section2DMap)
        {
            // In the 2D states, the rig is held facing world +Z and any turn is dropped.
            transform.LookAt(transform.position + new Vector3(0, 0, 1));
            isTurning = false;
        }
        else if (Input.GetMouseButtonDown(turnButton) && !isOverUIElement)
        {
            // A drag starts by capturing the ground point at screen centre and the current pose.
            // The hint is shown only when that point exists.
            Vector3 screenCenter = new Vector3((Screen.width / 2), (Screen.height / 2), 0);
            Ray rayCenter = Camera.main.ScreenPointToRay(screenCenter);
            turnStartMousePos = Input.mousePosition;
            turnStartCameraPos = transform.position;
            turnStartCameraForward = transform.forward;
            if (groundPlane.Raycast(rayCenter, out turnStartDistance))
            {
                HintManager.instance.TriggerHint(HintManager.HintTrigger.HintCompass, HintWindow.HintWindowPosition.left);
                turnCenter = rayCenter.GetPoint(turnStartDistance);
                isTurning = true;
            }
            turnAngle = 0;
        }
        else if (Input.GetMouseButton(turnButton) && isTurning && !isOverUIElement)
        {
            if (Input.mousePosition.x - turnStartMousePos.x != 0)
            {
                _wasTurning = true;
            }

            // A drag across a quarter of the monitor width turns 360 degrees. At 1920 px that is
            // 480 px per turn, so 120 px of drag gives 90 degrees. The monitor resolution is used,
            // not the window size.
            turnAngle = (360 * ((Input.mousePosition.x - turnStartMousePos.x) / ((float)Screen.currentResolution.width / 4)));
        }
        else if (!keyInputLock.IsLocked() && GameController.instance.ui.KeyInputAllowed)
        {
            // Pressing Q or E re-captures the pivot and pose. Holding the key then changes the
            // absolute angle by keyboardTurnSpeed degrees per unscaled second, Q turning positive
            // and E negative.
            if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.E))
            {
                Vector3 screenCenter = new Vector3((Screen.width / 2), (Screen.height / 2), 0);
                Ray rayCenter = Camera.main.ScreenPointToRay(screenCenter);
                if (groundPlane.Raycast(rayCenter, out turnStartDistance))
                {
                    turnCenter = rayCenter.GetPoint(turnStartDistance);
                    isTurning = true;
                }
                turnStartCameraPos = transform.position;
                turnStartCameraForward = transform.forward;
                turnAngle = 0;
            }
            else if (Input.GetKey(KeyCode.Q))
            {
                turnAngle += keyboardTurnSpeed * Time.unscaledDeltaTime;
            }
            else if (Input.GetKey(KeyCode.E))
            {
                turnAngle -= keyboardTurnSpeed * Time.unscaledDeltaTime;
            }
            else if (isTurning)
            {
                // Releasing the keys ends the turn and leaves _wasTurning set for this frame; the
                // next idle frame clears it.
                isTurning = false;
                _wasTurning = true;
            }
            else
            {
                _wasTurning = false;
            }
        }
        else if (isTurning)
        {
            // When keyboard input is locked during a turn, the pivot and pose are re-captured and
            // the angle is reset, so no further turning builds up.
            Vector3 screenCenter = new Vector3((Screen.width / 2), (Screen.height / 2), 0);
            Ray rayCenter = Camera.main.ScreenPointToRay(screenCenter);
            if (groundPlane.Raycast(rayCenter, out turnStartDistance))
            {
                turnCenter = rayCenter.GetPoint(turnStartDistance);
                isTurning = true;
            }
            turnStartCameraPos = transform.position;
            turnStartCameraForward = transform.forward;
            turnAngle = 0;
        }
        else if (Input.GetKey(KeyCode.Q) && !keyInputLock.IsLocked() && GameController.instance.ui.KeyInputAllowed)
        {
            turnAngle += keyboardTurnSpeed * Time.unscaledDeltaTime;
        }
        else if (Input.GetKey(KeyCode.E) && !keyInputLock.IsLocked() && GameController.instance.ui.KeyInputAllowed)
        {
            turnAngle -= keyboardTurnSpeed * Time.unscaledDeltaTime;
        }
        else if (isTurning)
        {
            isTurning = false;
            _wasTurning = true;
        }
        else
        {
            _wasTurning = false;
        }

        // Rotates the captured offset from turnCenter, and the captured forward vector, about
        // world Y by turnAngle. Flattening the look target to the rig's own height keeps the rig
        // level.
        if (isTurning)
        {
            Quaternion rotation = Quaternion.AngleAxis(turnAngle, new Vector3(0, 1, 0));
            Matrix4x4 m = Matrix4x4.TRS(new Vector3(0, 0, 0), rotation, new Vector3(1, 1, 1));
            Vector3 difPos = m.MultiplyPoint3x4(turnStartCameraPos - turnCenter);
            transform.position = turnCenter + difPos;

            Vector3 difForward = m.MultiplyPoint3x4(turnStartCameraForward);
            Vector3 newForward = transform.position + difForward;
            newForward.y = transform.position.y;
            transform.LookAt(newForward);
        }

        // The compass needle is rotated in screen Z by the rig's yaw every frame, whether or not a
        // turn is running.
        compassNeedle.rotation = Quaternion.Euler(0, 0, transform.rotation.eulerAngles.y);
    }

    /// <summary>
    /// Dequeues the oldest action and sets it up. Returns true only when it has a positive
    /// duration, so an empty queue or an instant action reports false.
    /// </summary>
    bool TryToSetupNextZoomAction(float startTime)
    {
        if (pendingZoomActions.Count == 0)
        {
            return false;
        }

        ZoomAction action = pendingZoomActions[0];
        pendingZoomActions.RemoveAt(0);
        SetupZoomAction(action, startTime);

        return zoomStartTime < zoomEndTime;
    }

    /// <summary>
    /// Turns a queued action into the running interpolation. The camera moves along the line toward
    /// the ground point under the action's mouse position, scaled so that it ends exactly at the
    /// target level's height. The duration is that distance divided by the effective speed.
    /// </summary>
    void SetupZoomAction(ZoomAction action, float startTime)
    {
        mustSetPositionWhenFinalize = true;

        isZooming = true;
        zoomStartTime = startTime;
        currentStartPos = cameraZoom.position;

        Ray ray = Camera.main.ScreenPointToRay(action.mousePosition);

        float distanceToPlane;

        if (groundPlane.Raycast(ray, out distanceToPlane))
        {
            rayHitOnZoomStart = ray.GetPoint(distanceToPlane);
            Vector3 pos = rayHitOnZoomStart - cameraZoom.position;
            pos.Normalize();
            // A negative wheel delta points the vector away from the cursor's ground point. The
            // y-ratio scaling below still yields the correct signed height change.
            pos *= action.mouseWheelDelta * zoomMouseSpeed;

            if (pos.magnitude > 0)
            {
                float yTargetZoom = GetYForZoom(action.targetZoom / 100);
                float yDif = yTargetZoom - cameraZoom.position.y;
                // This makes pos.y equal yDif. For example, camera at y 100, target height 60, and
                // direction (0.6, -0.8, 0) scaled by k: the factor -40 / (-0.8k) gives pos = (30,
                // -40, 0).
                pos *= yDif / pos.y;
            }

            currentTargetPos = cameraZoom.position + pos;

            mousePosOnZoomStart = action.mousePosition;

            // zoomLevelEnd still holds the previous action's end level here, because it is
            // reassigned below. From level 70 up, the speed falls to 35 / level: 70 gives 0.5 and
            // 87.5 gives 0.4, so low zooms take longer.
            float zoomMultiplier = 1f;

            if (zoomLevelEnd >= 70)
            {
                zoomMultiplier = 35 / zoomLevelEnd;
            }

            // Zoom sensitivity only ever speeds zooming up; values of 1 or less leave the speed
            // unchanged.
            float zoomSpeedLocal = zoomSpeed;

            if (CameraManager.instance.zoomSensitivity > 1)
            {
                zoomSpeedLocal *= CameraManager.instance.zoomSensitivity;
            }

            zoomEndTime = zoomStartTime + (pos.magnitude / (zoomSpeedLocal * zoomMultiplier * action.speedMultiplier));

            zoomLevelStart = action.startZoom;
            zoomLevelEnd = action.targetZoom;

            ignoreOpposingZoom = action.ignoreOpposingZoom;
        } else
        {
            // If the cursor's ray misses the ground plane, the zoom is ended at once.
            FinalizeZoom();
        }
    }

    /// <summary>
    /// Ends the running zoom. The level is snapped to the action's end value, and the camera moves
    /// to the target position, capped at the height of level 0. The move happens only if the last
    /// interpolation step has not already placed the camera.
    /// </summary>
    void FinalizeZoom()
    {
        isZooming = false;
        ignoreOpposingZoom = false;

        Vector3 newPos = currentStartPos + (currentTargetPos - currentStartPos);

        float minY = GetYForZoom(0);

        if (newPos.y > minY)
        {
            newPos.y = minY;
        }

        currentZoom = zoomLevelEnd;
        TargetZoom = zoomLevelEnd;

        if (mustSetPositionWhenFinalize)
        {
            cameraZoom.position = newPos;
        }
    }

    /// <summary>
    /// Advances the interpolation to the current unscaled time and writes the height and level. It
    /// pauses, returning false, while a map transition aligns or moves; UpdateZoom shifts the
    /// timing so that the interpolation resumes where it stopped. Returns whether this step reached
    /// the end.
    /// </summary>
    bool ApplyNextZoomStep()
    {
        if (isAligningForTransitionToMap || isMovingForTransitionToMap)
        {
            return false;
        }

        // For example, 0.3 s into a 1.2 s action gives step 0.25, so the camera sits a quarter of
        // the way along the line and the level a quarter of the way between its start and end.
        float currentZoomStep = (Time.unscaledTime - zoomStartTime) / (zoomEndTime - zoomStartTime);

        bool zoomStepIsMax = false;

        if (currentZoomStep > 1)
        {
            currentZoomStep = 1;
            mustSetPositionWhenFinalize = false;
            zoomStepIsMax = true;
        }

        Vector3 newPos = currentStartPos + (currentTargetPos - currentStartPos) * currentZoomStep;
        float newZoomLevel = zoomLevelStart + (zoomLevelEnd - zoomLevelStart) * currentZoomStep;

        float maxZoomLevelCamera = 99;
        float minZoomLevelCamera = 0;

        // Overshooting the 0..99 range in the action's direction pins the height and level to the
        // bound and ends the action now. If currentZoom has not yet reached the bound, the method
        // returns before moving the camera.
        if (newZoomLevel > maxZoomLevelCamera && zoomLevelStart < zoomLevelEnd)
        {
            newPos.y = GetYForZoom(maxZoomLevelCamera / 100);
            newZoomLevel = maxZoomLevelCamera;
            zoomStepIsMax = true;
            zoomEndTime = Time.unscaledTime;

            if (newZoomLevel > currentZoom)
            {
                mustSetPositionWhenFinalize = false;
                return true;
            }
        } else if (newZoomLevel < minZoomLevelCamera && zoomLevelStart > zoomLevelEnd)
        {
            newPos.y = GetYForZoom(minZoomLevelCamera / 100);
            newZoomLevel = minZoomLevelCamera;
            zoomStepIsMax = true;
            zoomEndTime = Time.unscaledTime;

            if (newZoomLevel < currentZoom)
            {
                mustSetPositionWhenFinalize = false;
                return true;
            }
        }

        // The first step that would carry a 3D view to a 2D-range target starts the transition
        // instead. The view turns north and then slides inside the 2D limits, and only once
        // isReadyForTransitionToMap is set does zooming continue.
        if (_currentZoom > sectionZoomPercent && zoomLevelEnd <= sectionZoomPercent && !isReadyForTransitionToMap)
        {
            AlignNorth(true);
            return false;
        }

        currentZoom = newZoomLevel;

        // The height is kept between the heights of levels 99 and 0.
        float minY = GetYForZoom(0.99f);

        if (newPos.y < minY)
        {
            newPos.y = minY;
        }

        float maxY = GetYForZoom(0);

        if (newPos.y > maxY)
        {
            newPos.y = maxY;
        }

        cameraZoom.position = newPos;

        return zoomStepIsMax;
    }

    /// <summary>
    /// While zooming, and on the frame after a zoom ends, the camera is shifted in x/z so that the
    /// ground point first hit under the zoom's mouse position stays under that screen point.
    /// Zooming therefore centres on the cursor.
    /// </summary>
    public void AdjustZoomFocus()
    {
        if (isZooming || hasFinishedZoom)
        {
            hasFinishedZoom = false;

            Ray ray = Camera.main.ScreenPointToRay(mousePosOnZoomStart);
            float distanceToPlane;

            if (groundPlane.Raycast(ray, out distanceToPlane))
            {
                Vector3 mousePos = ray.GetPoint(distanceToPlane);
                Vector3 dif = rayHitOnZoomStart - mousePos;
                dif.y = 0;

                cameraZoom.position += dif;
            }
        }
    }

    /// <summary>
    /// Turns one wheel step into a queued action. A step in the same direction as the running zoom
    /// is appended, and its start level is the last queued target. A step in the opposite direction
    /// either cancels everything and starts at once, or is dropped when the running action ignores
    /// opposing input.
    /// </summary>
    void QueueZoomAction(bool zoomIn, float mouseWheelDelta, bool ignoreOpposingZoom, float speedMultiplier, Vector3 mousePos)
    {
        // Any zoom input ends following and also stops the running zoom.
        if (toFollow != null)
        {
            TargetZoom = currentZoom;
            isFollowing = false;
            toFollow = null;
            isZooming = false;
        }

        ZoomAction action = new ZoomAction();

        bool mustSetupZoomAction = false;

        if (isZooming)
        {
            // True when the new input goes in the same direction as the running zoom.
            bool zoomStepIsMax = zoomIn == isZoomingIn;

            if (!zoomStepIsMax)
            {
                // A cancel also clears all map-transition flags, so a reversed zoom-out does not
                // keep turning or sliding toward the 2D view.
                if (!this.ignoreOpposingZoom)
                {
                    Debug.Log("CANCEL ZOOM");
                    isReadyForTransitionToMap = false;
                    isMovingForTransitionToMap = false;
                    isAligningForTransitionToMap = false;

                    TargetZoom = currentZoom;
                    pendingZoomActions.Clear();
                    isZooming = false;
                    mustSetupZoomAction = true;
                } else
                {
                    return;
                }
            }
        }

        // The level changes by the truncated product of delta and speed. For example, TargetZoom
        // 40, delta 1.5 and zoomMouseSpeed 3 give 40 + (int)4.5 = 44; the setter then clamps this
        // to 0..99.
        float zoomTargetLevel = TargetZoom + (int)(mouseWheelDelta * zoomMouseSpeed);
        isZoomingIn = zoomIn;

        action.mousePosition = mousePos;
        action.mouseWheelDelta = mouseWheelDelta;
        action.startZoom = TargetZoom;
        action.ignoreOpposingZoom = ignoreOpposingZoom;
        action.speedMultiplier = speedMultiplier;

        TargetZoom = zoomTargetLevel;
        action.targetZoom = TargetZoom;

        // An action that cannot change the level, such as scrolling in at 99, is not queued.
        if (action.startZoom != action.targetZoom)
        {
            pendingZoomActions.Add(action);
        }

        // After a cancel, the reversed action starts this frame; otherwise UpdateZoom picks queued
        // actions up.
        if (mustSetupZoomAction)
        {
            TryToSetupNextZoomAction(Time.unscaledTime);
        }
    }

    /// <summary>
    /// Wheel overload: normal speed, centred on the current cursor.
    /// </summary>
    void QueueZoomAction(bool zoomIn, float mouseWheelDelta, bool ignoreOpposingZoom)
    {
        QueueZoomAction(zoomIn, mouseWheelDelta, ignoreOpposingZoom, 1f, Input.mousePosition); ;
    }

    /// <summary>
    /// Wheel input counts only when the cursor is in the window, zoomLock is free and the cursor is
    /// not over the UI. A positive scroll zooms in, and the delta is scaled by zoom sensitivity.
    /// </summary>
    void CheckForZoomInput()
    {
        if (!IsInWindow())
        {
            return;
        }

        if (zoomLock.IsLocked())
        {
            return;
        }

        if (isOverUIElement)
        {
            return;
        }

        if (Input.mouseScrollDelta.y != 0)
        {
            QueueZoomAction(Input.mouseScrollDelta.y > 0, Input.mouseScrollDelta.y * CameraManager.instance.zoomSensitivity, false);
        }
    }

    /// <summary>
    /// With borders on, a target on a pixel whose value is above 0 is accepted. Otherwise the start
    /// x/z is kept with the target's height, so a height change still applies while a move onto
    /// forbidden ground does not.
    /// </summary>
    Vector3 GetAllowedPositionBetween(Vector3 startPos, Vector3 targetPos)
    {
        if (!DeveloperUI.instance.CameraBordersOn)
        {
            return targetPos;
        }


        if (GetBoundingTexturePixelColorForPosition(targetPos) > 0)
        {
            return targetPos;
        }        
        
        Vector3 posToUse = startPos;

        posToUse.y = targetPos.y;

        return posToUse;
    }

    /// <summary>
    /// When idle, the next queued action starts and takes its first step in the same frame. While
    /// an action runs, reaching its end chains the next one from the exact end time, so successive
    /// wheel steps play as one continuous motion. Pivot input is locked for the whole zoom.
    /// </summary>
    void UpdateZoom()
    {
        CheckForZoomInput();

        bool wasZooming = isZooming;

        if (!isZooming)
        {
            if (TryToSetupNextZoomAction(Time.unscaledTime))
            {
                ApplyNextZoomStep();
            }
        }
        else
        {
            // During a map transition, the whole time window slides forward with the frame, so the
            // paused interpolation keeps its progress.
            if (isMovingForTransitionToMap || isAligningForTransitionToMap)
            {
                zoomStartTime += Time.unscaledDeltaTime;
                zoomEndTime += Time.unscaledDeltaTime;
            }

            // The finished action's endpoints are restored before FinalizeZoom, so the camera
            // snaps to that action's target even if a dequeued zero-length action has overwritten
            // them.
            if (zoomEndTime <= Time.unscaledTime)
            {
                Vector3 savedStartPos = currentStartPos;
                Vector3 savedTargetPos = currentTargetPos;

                if (!TryToSetupNextZoomAction(zoomEndTime))
                {
                    currentStartPos = savedStartPos;
                    currentTargetPos = savedTargetPos;
                    FinalizeZoom();
                }
            }

            if (isZooming)
            {
                ApplyNextZoomStep();
            }
        }

        // On the frame a zoom ends, hasFinishedZoom grants AdjustZoomFocus one last correction.
        if (wasZooming != isZooming)
        {
            if (isZooming)
            {
                verticalPivot.inputLock.Lock("Zoom");
                horizontalPivot.inputLock.Lock("Zoom");
            } else
            {
                hasFinishedZoom = true;
                verticalPivot.inputLock.Unlock("Zoom");
                horizontalPivot.inputLock.Unlock("Zoom");
            }
        }
    }

    /// <summary>
    /// Moves the rig's x/z from a drag with glide, the keyboard axes, or the screen edges. During a
    /// map transition it instead slides the rig toward the transition target. The x/z change is
    /// then also applied to the zoom interpolation and the focus point, so a zoom in progress
    /// travels along with the pan.
    /// </summary>
    void UpdatePan()
    {
        bool mustCheckForKeyboardPan = false;
        bool mustCheckForScreenPan = false;

        Vector2 panAmount = Vector2.zero;

        Vector3 posBeforePan = transform.position;

        if (!isMovingForTransitionToMap)
        {
            if (!mousePanLock.IsLocked())
            {
                // On press, the drag anchor is recorded and the drag is held back by panTimeDelay.
                if (Input.GetMouseButtonDown(panButton) && !isOverUIElement)
                {
                    mousePosition = Input.mousePosition;

                    panStartTimer = Time.unscaledTime + panTimeDelay;
                }

                if (Input.GetMouseButton(panButton) && !isOverUIElement)
                {
                    float rawX = Input.GetAxisRaw("Mouse X"); 
                    float rawY = Input.GetAxisRaw("Mouse Y");

                    // Fast mouse motion starts the drag at once.
                    if (Mathf.Abs(rawX) >= minImmediatePanSpeed || Mathf.Abs(rawY) >= minImmediatePanSpeed)
                    {
                        panStartTimer = Time.unscaledTime;
                    }

                    if (panStartTimer <= Time.unscaledTime)
                    {
                        isFollowing = false;
                        toFollow = null;

                        // The ground points under the previous and current cursor positions are
                        // compared. Moving the rig by their x/z difference keeps the grabbed
                        // ground point under the cursor; a missed ray leaves its point at the
                        // origin.
                        Ray ray = Camera.main.ScreenPointToRay(mousePosition);

                        Vector3 oldPos = new Vector3();
                        Vector3 newPos = new Vector3();

                        float distanceToPlane;
                        if (groundPlane.Raycast(ray, out distanceToPlane))
                        {
                            oldPos = ray.GetPoint(distanceToPlane);
                        }

                        ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        if (groundPlane.Raycast(ray, out distanceToPlane))
                        {
                            newPos = ray.GetPoint(distanceToPlane);
                        }

                        Vector3 difPos = oldPos - newPos;

                        mousePosition = Input.mousePosition;

                        initialPanSpeedX = -difPos.x;
                        initialPanSpeedY = -difPos.z;
                        currentPanSpeedX = initialPanSpeedX;
                        currentPanSpeedY = initialPanSpeedY;
                        panLerpStartTime = Time.unscaledTime;
                        // Glide time per axis is |speed| / 10 seconds. For example, a last drag
                        // step of 5 units glides for 0.5 s, falling linearly to zero.
                        panLerpDurationX = Mathf.Abs(currentPanSpeedX / PanLerpDeceleration);
                        panLerpDurationY = Mathf.Abs(currentPanSpeedY / PanLerpDeceleration);
                    }
                }
                else
                {
                    // After release, each axis decays linearly from its last drag speed, and
                    // reaching the end of its duration sets that axis to zero.
                    float panLerpLocationX = (Time.unscaledTime - panLerpStartTime) / panLerpDurationX;
                    float panLerpLocationY = (Time.unscaledTime - panLerpStartTime) / panLerpDurationY;
                    currentPanSpeedX = Mathf.Lerp(initialPanSpeedX, 0, panLerpLocationX);
                    currentPanSpeedY = Mathf.Lerp(initialPanSpeedY, 0, panLerpLocationY);

                    if (panLerpLocationX >= 1)
                    {
                        currentPanSpeedX = 0;
                    }

                    if (panLerpLocationY >= 1)
                    {
                        currentPanSpeedY = 0;
                    }
                }

                // A zero duration means no speed on that axis, so stale values cannot keep the rig
                // moving.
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

                // Ongoing motion marks moving. Once motion stops and the button is up, one frame
                // reports _wasMoving and the next clears it.
                if (currentPanSpeedX != 0 || currentPanSpeedY != 0)
                {
                    isMoving = true;
                    _wasMoving = true;
                    Vector3 right = transform.right;
                    right.y = 0;
                    right.Normalize();
                    Vector3 forward = transform.forward;
                    forward.y = 0;
                    forward.Normalize();
                    transform.position += new Vector3(-currentPanSpeedX, 0, -currentPanSpeedY);
                }
                else if (!(Input.GetMouseButton(panButton)) || isOverUIElement)
                {
                    if (isMoving)
                    {
                        isMoving = false;
                        _wasMoving = true;
                    }
                    else
                    {
                        _wasMoving = false;
                    }
                }
            } else
            {
                // With mouse panning locked, moving flags and the glide are cleared.
                isMoving = false;
                _wasMoving = false;
                initialPanSpeedY = 0;
                currentPanSpeedY = 0;
                panLerpDurationX = 0;
                panLerpDurationY = 0;
            }

            // Keyboard axes are scaled by speed, unscaled frame time and the axis sensitivity from
            // CameraManager.
            if (!keyInputLock.IsLocked() && GameController.instance.ui.KeyInputAllowed)
            {
                if (Input.GetAxisRaw("Horizontal") != 0)
                {
                    panAmount.x += panSpeedKeyboard * Input.GetAxisRaw("Horizontal") * Time.unscaledDeltaTime * CameraManager.instance.horizontalSensitivity;
                    mustCheckForKeyboardPan = true;
                }

                if (Input.GetAxisRaw("Vertical") != 0)
                {
                    panAmount.y += panSpeedKeyboard * Input.GetAxisRaw("Vertical") * Time.unscaledDeltaTime * CameraManager.instance.verticalSensitivity;
                    mustCheckForScreenPan = true;
                }
            }

            // Edge panning applies when the cursor is within panPixelDistance of a window edge,
            // the pan button is up and mouse panning is not locked.
            if (IsInWindow() && !Input.GetMouseButton(panButton) && !mousePanLock.IsLocked())
            {
                if (Input.mousePosition.x > Screen.width - (panPixelDistance))
                {
                    panAmount.x += panSpeedScreen * Time.unscaledDeltaTime;
                    mustCheckForKeyboardPan = true;
                }

                if (Input.mousePosition.x < panPixelDistance)
                {
                    panAmount.x -= panSpeedScreen * Time.unscaledDeltaTime;
                    mustCheckForKeyboardPan = true;
                }

                if (Input.mousePosition.y > Screen.height - (panPixelDistance))
                {
                    panAmount.y += panSpeedScreen * Time.unscaledDeltaTime;
                    mustCheckForScreenPan = true;
                }

                if (Input.mousePosition.y < panPixelDistance)
                {
                    panAmount.y -= panSpeedScreen * Time.unscaledDeltaTime;
                    mustCheckForScreenPan = true;
                }
            }

            if (panX && mustCheckForKeyboardPan)
            {
                Vector3 right = transform.right;
                right.y = 0;
                right.Normalize();
                // The amount is divided by currentZoom + 1. At level 0 the full amount moves the
                // rig, and at level 99 one hundredth of it does. The axis is also gated by panX or
                // panZ.
                transform.position += right * (panAmount.x / (currentZoom + 1));
            }

            if (panZ && mustCheckForScreenPan)
            {
                Vector3 forward = transform.forward;
                forward.y = 0;
                forward.Normalize();
                transform.position += forward * (panAmount.y / (currentZoom + 1));
            }
        } else
        {
            // The slide runs at constant speed over the window set in
            // MoveToPositionForTransitionToMap. At its end, isReadyForTransitionToMap lets the
            // paused zoom go on.
            float zoomStep = (Time.unscaledTime - startTimeMoveForMapTransition) / (endTimeMoveForMapTransition - startTimeMoveForMapTransition);

            if (zoomStep >= 1)
            {
                zoomStep = 1;
                isMovingForTransitionToMap = false;
                isReadyForTransitionToMap = true;
            }

            // Only x/z slide; the rig and the cameraZoom transform each keep their own height.
            float savedY = cameraZoom.transform.position.y;

            float baseY = transform.position.y;

            Vector3 newPos = startPositionForMapTransition + (targetPositionForMapTransition - startPositionForMapTransition) * zoomStep;
            newPos.y = baseY;
            transform.position = newPos;

            newPos.y = savedY;
            cameraZoom.transform.position = newPos;
        }

        Vector3 posDif = transform.position - posBeforePan;
        posDif.y = 0;

        currentStartPos += posDif;
        currentTargetPos += posDif;
        rayHitOnZoomStart += posDif;
    }

    /// <summary>
    /// In fullscreen the cursor always counts as inside. Otherwise it must lie within the pixel
    /// rectangle 0..width-1 by 0..height-1.
    /// </summary>
    bool IsInWindow()
    {
        if (Screen.fullScreen)
        {
            return true;
        }

        bool res = false;

        if (Input.mousePosition.x >= 0 && Input.mousePosition.y >= 0 && Input.mousePosition.x <= Screen.width - 1 &&
            Input.mousePosition.y <= Screen.height - 1)
        {
            res = true;
        }

        return res;
    }

    /// <summary>
    /// Exactly 16:9 blocks both pan axes, a narrower aspect allows only panX, and a wider one
    /// allows only panZ.
    /// </summary>
    void BlockPanConsideringAspectRatio()
    {
        if (Mathf.Approximately(cam.aspect, 16.0f / 9.0f))
        {
            panX = false;
            panZ = false;
        }
        else if (cam.aspect < 16.0f / 9.0f)
        {
            panX = true;
            panZ = false;
        }
        else
        {
            panX = false;
            panZ = true;
        }
    }

    /// <summary>
    /// Raycasts three screen points to the ground: (0,0), and the two top corners inset by
    /// sideOffset and topOffset. It returns the x/z shift that brings those hits back inside the
    /// four limits, or zero while borders are off.
    /// </summary>
    Vector3 CheckIfInMap()
    {
        Vector3 res = Vector2.zero;

        Ray ray = cam.ScreenPointToRay(Vector3.zero);
        float dis;
        groundPlane.Raycast(ray, out dis);
        DL.position = ray.GetPoint(dis);

        ray = cam.ScreenPointToRay(new Vector3(sideOffset, cam.pixelHeight - 1 - topOffset, 0));
        groundPlane.Raycast(ray, out dis);
        UL.position = ray.GetPoint(dis);

        ray = cam.ScreenPointToRay(new Vector3(cam.pixelWidth - 1 - sideOffset, cam.pixelHeight - 1 - topOffset, 0));
        groundPlane.Raycast(ray, out dis);
        UR.position = ray.GetPoint(dis);

        if (DL.position.z <= lowerLimit.position.z)
        {
            if (DeveloperUI.instance.CameraBordersOn)
            {
                res.z = lowerLimit.position.z - DL.position.z;
            }
        } else if (UL.position.z >= upperLimit.position.z)
        {
            if (DeveloperUI.instance.CameraBordersOn)
            {
                res.z = upperLimit.position.z - UL.position.z;
            }
        }

        if (UL.position.x <= leftLimit.position.x)
        {
            if (DeveloperUI.instance.CameraBordersOn)
            {
                res.x = leftLimit.position.x - UL.position.x;
            }
        } else if (UR.position.x >= rightLimit.position.x)
        {
            if (DeveloperUI.instance.CameraBordersOn)
            {
                res.x = rightLimit.position.x - UR.position.x;
            }
        }

        return res;
    }

    bool Is2DMapZoomState(ZoomState state)
    {
        return (state == ZoomState.Section2DMap || state == ZoomState.Total2DMap);
    }

    /// <summary>
    /// Crossing between 2D and 3D stops any pan glide and locks pivot input under "Map" on entering
    /// 2D, and unlocks it on leaving. Entering a 3D state while lerpState is ZoomingIn only records
    /// the change for UpdateZoomState to replay; any other change is passed to every zoom object.
    /// </summary>
    public void RecalculateZoomObjects(ZoomState oldState, ZoomState newState)
    {
        bool wasOldZoomState2DMap = Is2DMapZoomState(oldState);
        bool isNewZoomState2DMap = Is2DMapZoomState(newState);

        if (isNewZoomState2DMap != wasOldZoomState2DMap)
        {
            if (isNewZoomState2DMap)
            {
                currentPanSpeedX = 0;
                currentPanSpeedY = 0;
                verticalPivot.inputLock.Lock("Map");
                horizontalPivot.inputLock.Lock("Map");
            }
            else
            {
                verticalPivot.inputLock.Unlock("Map");
                horizontalPivot.inputLock.Unlock("Map");
            }
        }

        if (lerpState == LerpZoomState.ZoomingIn && (newState == ZoomState.Normal3DMap || newState == ZoomState.Close3DMap))
        {
            hasZoomStateChangePending = true;
            zoomStateOld = oldState;
            zoomStateNew = newState;
        }
        else
        {
            hasZoomStateChangePending = false;

            foreach (ZoomObject zoomObject in zoomObjects)
            {
                zoomObject.SetZoomState(oldState, newState);
            }
        }
    }

    /// <summary>
    /// Ignores objects already registered, so one object is never notified twice.
    /// </summary>
    public void AddZoomObject(ZoomObject zoomObject)
    {
        if (zoomObjects.Contains(zoomObject))
        {
            return;
        }

        zoomObjects.Add(zoomObject);
    }

    public void RemoveZoomObject(ZoomObject zoomObject)
    {
        zoomObjects.Remove(zoomObject);
    }

    /// <summary>
    /// Places the point at the height from which the map's extent fills the vertical field of view:
    /// half-extent / tan(fov/2). For example, a z span of 1000 at fov 60 gives 500 / 0.577 ≈ 866.
    /// Aspects wider than 16:9 use the x span divided by the aspect.
    /// </summary>
    void CalculateMaxZoomOutPoint()
    {
        if (cam.aspect > 16.0f / 9.0f)
        {
            maxZoomOutPoint.transform.position = new Vector3(0, (rightLimit.position.x - leftLimit.position.x) / cam.aspect / 2 / Mathf.Tan(cam.fieldOfView / 2 * Mathf.Deg2Rad), 0);
        }
        else
        {
            maxZoomOutPoint.transform.position = new Vector3(0, (upperLimit.position.z - lowerLimit.position.z) / 2 / Mathf.Tan(cam.fieldOfView / 2 * Mathf.Deg2Rad), 0);
        }
    }

    /// <summary>
    /// Enabling drops all zooming, records the centre ground point, zoom and rotation, and locks
    /// wheel zoom. It can also queue a fast zoom-out to level 0 centred on that point; disabling
    /// can queue the zoom back to the saved level, and then releases the lock.
    /// </summary>
    public void EnableTradeRouteView(bool enable, bool zoom)
    {
        tradingRouteViewOn = enable;

        if (enable)
        {
            pendingZoomActions.Clear();
            isZooming = false;

            Vector3 screenCenter = new Vector3((Screen.width / 2), (Screen.height / 2), 0);
            Ray centerRay = Camera.main.ScreenPointToRay(screenCenter);
            if (groundPlane.Raycast(centerRay, out turnStartDistance))
            {
                positionBeforeTradeRoute = centerRay.GetPoint(turnStartDistance);
            }

            zoomLevelBeforeTradeRoute = currentZoom;
            rotationBeforeTradeRoute = transform.rotation;

            zoomLock.Lock("TradeRoute");

            if (zoom)
            {
                // The wheel delta is chosen so that delta * zoomMouseSpeed reaches the target
                // level. For example, TargetZoom 60 with speed 3 gives -20, and QueueZoomAction
                // computes 60 + (int)(-60) = 0.
                float difInQueue = Mathf.Ceil((0 - TargetZoom) / zoomMouseSpeed);
                QueueZoomAction(false, difInQueue, false, 10, Camera.main.WorldToScreenPoint(positionBeforeTradeRoute));
            }
        }
        else
        {
            if (zoom)
            {
                float difInQueue = Mathf.Ceil((zoomLevelBeforeTradeRoute - TargetZoom) / zoomMouseSpeed);
                QueueZoomAction(true, difInQueue, false, 10, Camera.main.WorldToScreenPoint(positionBeforeTradeRoute));
            }

            zoomLock.Unlock("TradeRoute");
        }        
    }

    /// <summary>
    /// Centres the camera on the town's x/z at its current height, then snaps to allowed ground.
    /// </summary>
    public void FocusTradeRouteTown(Town town)
    {
        Vector3 pos = cameraZoom.position;
        pos.x = town.transform.position.x;
        pos.z = town.transform.position.z;
        pos = GetFreePositionNear(pos);
        cameraZoom.position = pos;
    }

    /// <summary>
    /// Drops all zooming and sets the target to level 90. If lerpState is In or Scrolling, it
    /// enters Scrolling at once, which enables both pan axes; otherwise it waits in real time for
    /// the rest of the running duration. The duration is |99 - start| / zoomSpeed, so 39 at speed
    /// 20 gives 3.
    /// </summary>
    public void FollowObject(Transform objectToFollow)
    {
        isZooming = false;
        pendingZoomActions.Clear();
        TargetZoom = 90;
        toFollow = objectToFollow;
        if (lerpState == LerpZoomState.In || lerpState == LerpZoomState.Scrolling)
        {
            stoppedTime = 0;
            lerpState = LerpZoomState.Scrolling;
            scrollStartPos = currentZoom;
            scrollEndPos = 99;
            realZoomDuration = Mathf.Abs(scrollEndPos - scrollStartPos) / zoomSpeed;
        } else
        {
            currentZoom = 2;
            StartCoroutine(WaitForFollow(realZoomDuration - stoppedTime));
        }
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, so this wait matches the unscaled clock used
    /// elsewhere in the class.
    /// </summary>
    IEnumerator WaitForFollow(float waitTime)
    {
        yield return new WaitForSecondsRealtime(waitTime);
        stoppedTime = 0;
        lerpState = LerpZoomState.Scrolling;
        scrollStartPos = currentZoom;
        scrollEndPos = 99;
        realZoomDuration = Mathf.Abs(scrollEndPos - scrollStartPos) / zoomSpeed;
    }

    /// <summary>
    /// Takes a zoom fraction from 0 to 1 and linearly interpolates the table. For example, 0.255
    /// uses entries 25 and 26 at the halfway point. Fractions of 0.99 or more return entry 99.
    /// </summary>
    float GetYForZoom(float zoom)
    {
        int index = Mathf.FloorToInt(zoom * (100));

        if (index >= maxZoom)
        {
            return zoomYValues[maxZoom];
        }

        return zoomYValues[index] + (zoomYValues[index + 1] - zoomYValues[index]) * ((zoom * (100)) - index);
    }

    /// <summary>
    /// The pivot takes whole degrees, so the blended limits are rounded.
    /// </summary>
    void SetMinMaxTilt()
    {
        float minTilt;
        float maxTilt;
        GetMinMaxTilt(out minTilt, out maxTilt);
        verticalPivot.SetValues(Mathf.RoundToInt(minTilt), Mathf.RoundToInt(maxTilt));
    }

    /// <summary>
    /// The 2D states use fixed tilt ranges. Normal3DMap blends toward Section2DMap below the middle
    /// of its range and toward Close3DMap above it. Close3DMap blends from Normal3DMap up to its
    /// own middle and keeps its own values above.
    /// </summary>
    void GetMinMaxTilt(out float minTilt, out float maxTilt)
    {
        float zoomStateCorridor2DMap = fullMapZoomPercent;
        float zoomStateCorridorSection = sectionZoomPercent - fullMapZoomPercent;
        float zoomStateCorridorNormal = closeZoomPercent - sectionZoomPercent;
        float zoomStateCorridorClose = 100 - closeZoomPercent;

        if (_currentZoom <= fullMapZoomPercent)
        {
            minTilt = minTiltTotal2DMap;
            maxTilt = maxTiltTotal2DMap;
        }
        else if (_currentZoom <= sectionZoomPercent)
        {
            minTilt = minTiltSection2DMap;
            maxTilt = maxTiltSection2DMap;
        }
        else if (_currentZoom <= closeZoomPercent)
        {
            GetMinMaxTiltFor(_currentZoom, sectionZoomPercent, closeZoomPercent, zoomStateCorridorSection, zoomStateCorridorClose,
                minTiltNormal3DMap, maxTiltNormal3DMap, minTiltSection2DMap, maxTiltSection2DMap, minTiltClose3DMap, maxTiltClose3DMap,
                out minTilt, out maxTilt);
        } else
        {
            GetMinMaxTiltFor(_currentZoom, closeZoomPercent, 100, zoomStateCorridorNormal, 0,
                minTiltClose3DMap, maxTiltClose3DMap, minTiltNormal3DMap, maxTiltNormal3DMap, minTiltClose3DMap, maxTiltClose3DMap,
                out minTilt, out maxTilt);
        }
    }

    /// <summary>
    /// Lerps the tilt limits between neighbouring states across corridor midpoints. For example,
    /// with thresholds 10/30/70 in Normal3DMap, the middle is 50. Level 40 runs from 20 to 50,
    /// giving 0.67 of the way from Section2DMap to Normal3DMap values; level 60 runs from 50 to 85,
    /// giving 0.29 of the way from Normal3DMap toward Close3DMap.
    /// </summary>
    void GetMinMaxTiltFor(float zoomState, float zoomBorderToPreviousState, float zoomBorderToNextState,
        float previousStateZoomSize, float nextStateZoomSize,
        float minTiltCurrentState, float maxTiltCurrentState,
        float minTiltPreviousState, float maxTiltPreviousState,
        float minTiltNextState, float maxTiltNextState, out float minTilt, out float maxTilt)
    {
        float zoomDif = zoomBorderToNextState - zoomBorderToPreviousState;
        float zoomStateCorridorMiddle = zoomBorderToPreviousState + (zoomDif / 2);

        float minTiltStateToUse;
        float maxTiltStateToUse;
        float minTiltOtherState;
        float maxTiltOtherState;
        float corridorPercent;

        if (zoomState >= zoomStateCorridorMiddle)
        {
            float zoomBorderToNextInrease = zoomBorderToNextState + (nextStateZoomSize / 2);
            minTiltStateToUse = minTiltCurrentState;
            maxTiltStateToUse = maxTiltCurrentState;
            minTiltOtherState = minTiltNextState;
            maxTiltOtherState = maxTiltNextState;
            corridorPercent = (zoomState - zoomStateCorridorMiddle) / (zoomBorderToNextInrease - zoomStateCorridorMiddle);
        } else
        {
            float zoomBorderToPreviousDecrease = zoomBorderToPreviousState - (previousStateZoomSize / 2);
            minTiltStateToUse = minTiltPreviousState;
            maxTiltStateToUse = maxTiltPreviousState;
            minTiltOtherState = minTiltCurrentState;
            maxTiltOtherState = maxTiltCurrentState;
            corridorPercent = (zoomState - zoomBorderToPreviousDecrease) / (zoomStateCorridorMiddle - zoomBorderToPreviousDecrease);
        }

        minTilt = Mathf.Lerp(minTiltStateToUse, minTiltOtherState, corridorPercent);
        maxTilt = Mathf.Lerp(maxTiltStateToUse, maxTiltOtherState, corridorPercent);
    }

    /// <summary>
    /// Forbidden ground (value 0) takes the scenario's forbidden-position limit, or 0 without a
    /// scenario. Otherwise the limit is 99 * (1 + value) / 2, so 1 gives 99, 0.5 gives 74.25, and
    /// values near 0 give about 49.5.
    /// </summary>
    float GetMaxZoomLevelAtPosition(Vector3 pos)
    {
        float mapDensity = GetBoundingTexturePixelColorForPosition(pos);

        if (mapDensity == 0)
        {
            if (ScenarioManager.instance.currentScenario == null)
            {
                return 0;
            }

            return ScenarioManager.instance.currentScenario.GetMaxZoomLevelForForbiddenPos();
        }

        return (maxZoom * ((1 + mapDensity) / 2));
    }

    /// <summary>
    /// Without a current scenario, every position allows zoom level 0.
    /// </summary>
    float GetMinZoomLevelAtPosition(Vector3 pos)
    {
        if (ScenarioManager.instance.currentScenario == null)
        {
            return 0;
        }

        return ScenarioManager.instance.currentScenario.GetMinZoomLevelCamera(pos);
    }

    /// <summary>
    /// Briefly moves the main camera to the candidate position and raycasts the three screen
    /// points, then restores it. It returns the candidate shifted by whatever keeps those ground
    /// hits inside the limits; the right limit switches while the trade-route view is on.
    /// </summary>
    Vector3 GetFreePositionNearFor2DMap(Vector3 pos)
    {
        if (!DeveloperUI.instance.CameraBordersOn)
        {
            return pos;
        }

        Vector3 res = Vector2.zero;

        var savedPos = Camera.main.transform.position;
        Camera.main.transform.position = pos;
        var ray = Camera.main.ScreenPointToRay(Vector3.zero);
        float dis;
        groundPlane.Raycast(ray, out dis);
        DL.position = ray.GetPoint(dis);
        ray = Camera.main.ScreenPointToRay(new Vector3(sideOffset, Camera.main.pixelHeight - 1 - topOffset, 0));
        groundPlane.Raycast(ray, out dis);
        UL.position = ray.GetPoint(dis);
        ray = Camera.main.ScreenPointToRay(new Vector3(Camera.main.pixelWidth - 1 - sideOffset, Camera.main.pixelHeight - 1 - topOffset, 0));
        groundPlane.Raycast(ray, out dis);
        UR.position = ray.GetPoint(dis);
        Camera.main.transform.position = savedPos;

        if (DL.position.z <= lowerLimit.position.z)
        {
            if (DeveloperUI.instance.CameraBordersOn)
            {
                res.z = lowerLimit.position.z - DL.position.z;
            }
        } else if (UL.position.z >= upperLimit.position.z)
        {
            if (DeveloperUI.instance.CameraBordersOn)
            {
                res.z = upperLimit.position.z - UL.position.z;
            }
        }

        Transform rightLimitToUse = tradingRouteViewOn ? rightLimitTradingRoute : rightLimit;

        if (UL.position.x <= leftLimit.position.x)
        {
            if (DeveloperUI.instance.CameraBordersOn)
            {
                res.x = leftLimit.position.x - UL.position.x;
            }
        } else if (UR.position.x >= rightLimitToUse.position.x)
        {
            if (DeveloperUI.instance.CameraBordersOn)
            {
                res.x = rightLimitToUse.position.x - UR.position.x;
            }
        }

        // Scene-view debug lines from the restored camera to the three ground hits.
        Debug.DrawLine(Camera.main.transform.position, DL.position);
        Debug.DrawLine(Camera.main.transform.position, UL.position);
        Debug.DrawLine(Camera.main.transform.position, UR.position);

        return pos + res;
    }

    /// <summary>
    /// Keeps allowed positions as they are. Otherwise it searches the border texture around the
    /// position's pixel in growing squares of radius 1 up to maxBorderHits * 1000, and returns the
    /// world point of the first pixel whose raw scenario value is above 0, at the same height. If
    /// no pixel is found, the input comes back unchanged.
    /// </summary>
    Vector3 GetFreePositionNearFor3DMap(Vector3 pos)
    {
        if (!DeveloperUI.instance.CameraBordersOn)
        {
            return pos;
        }

        if (GetBoundingTexturePixelColorForPosition(pos) > 0)
        {
            return pos;
        }

        GetBoundingTextureLookupForPosition(pos, out int startingLookupX, out int startingLookupY);

        // The raw colour value is tested here, without the minimum-zoom check that
        // GetBoundingTexturePixelColorForPosition applies.
        int maxBorderHits = 2;

        int borderHitCount = 1;

        do
        {
            // The order for each radius is x offsets 0..r, each scanning y upward then downward,
            // followed by x offsets 0..-r in the same way. Pixels left or right of the texture are
            // skipped.
            for (int d1 = 0; d1 <= borderHitCount; d1++)
            {
                int lookupX1 = startingLookupX + d1;

                if (lookupX1 < 0)
                {
                    continue;
                }

                if (lookupX1 >= borderSprite.sprite.rect.width)
                {
                    continue;
                }

                for (int d2 = 0; d2 <= borderHitCount; d2++)
                {
                    int lookupY1 = startingLookupY + d2;

                    if (lookupY1 < 0)
                    {
                        continue;
                    }

                    // A row above the texture ends that column's upward scan, since every further
                    // row is higher too.
                    if (lookupY1 >= borderSprite.sprite.rect.height)
                    {
                        break;
                    }

                    Color findCol1 = borderSprite.sprite.texture.GetPixel(lookupX1, lookupY1);
                    if (ScenarioManager.instance.currentScenario.GetBorderMapColorValue(findCol1) > 0)
                    {
                        return GetPositionForBoundingTextureLookup(lookupX1, lookupY1, pos.y);
                    }
                }

                for (int d2 = 0; d2 >= -borderHitCount; d2--)
                {
                    int lookupY1 = startingLookupY + d2;

                    if (lookupY1 < 0)
                    {
                        continue;
                    }

                    if (lookupY1 >= borderSprite.sprite.rect.height)
                    {
                        break;
                    }

                    Color findCol1 = borderSprite.sprite.texture.GetPixel(lookupX1, lookupY1);
                    if (ScenarioManager.instance.currentScenario.GetBorderMapColorValue(findCol1) > 0)
                    {
                        return GetPositionForBoundingTextureLookup(lookupX1, lookupY1, pos.y);
                    }
                }
            }

            for (int d1 = 0; d1 >= -borderHitCount; d1--)
            {
                int lookupX1 = startingLookupX + d1;

                if (lookupX1 < 0)
                {
                    continue;
                }

                if (lookupX1 >= borderSprite.sprite.rect.width)
                {
                    continue;
                }

                for (int d2 = 0; d2 <= borderHitCount; d2++)
                {
                    int lookupY1 = startingLookupY + d2;

                    if (lookupY1 < 0)
                    {
                        continue;
                    }

                    if (lookupY1 >= borderSprite.sprite.rect.height)
                    {
                        break;
                    }

                    Color findCol1 = borderSprite.sprite.texture.GetPixel(lookupX1, lookupY1);
                    if (ScenarioManager.instance.currentScenario.GetBorderMapColorValue(findCol1) > 0)
                    {
                        return GetPositionForBoundingTextureLookup(lookupX1, lookupY1, pos.y);
                    }
                }

                for (int d2 = 0; d2 >= -borderHitCount; d2--)
                {
                    int lookupY1 = startingLookupY + d2;

                    if (lookupY1 < 0)
                    {
                        continue;
                    }

                    if (lookupY1 >= borderSprite.sprite.rect.height)
                    {
                        break;
                    }

                    Color findCol1 = borderSprite.sprite.texture.GetPixel(lookupX1, lookupY1);
                    if (ScenarioManager.instance.currentScenario.GetBorderMapColorValue(findCol1) > 0)
                    {
                        return GetPositionForBoundingTextureLookup(lookupX1, lookupY1, pos.y);
                    }
                }
            }

            // Each ring re-scans the inner pixels as well, so an allowed pixel still found at a
            // smaller radius is returned first.
            borderHitCount += 1;
        } while (borderHitCount <= maxBorderHits * 1000);
        
        return pos;
    }

    /// <summary>
    /// The 2D corner clamp is used in the 2D states and also once the map transition is ready,
    /// while the state is still 3D. This keeps the slid-in position from being pulled back onto the
    /// pixel search.
    /// </summary>
    Vector3 GetFreePositionNear(Vector3 pos)
    {
        if (zoomState == ZoomState.Total2DMap || zoomState == ZoomState.Section2DMap || isReadyForTransitionToMap)
        {
            return GetFreePositionNearFor2DMap(pos);
        } else
        {
            return GetFreePositionNearFor3DMap(pos);
        }
    }

    /// <summary>
    /// The inverse of GetBoundingTextureLookupForPosition. For example, pixel x 511 of a 512-wide
    /// sprite gives 1.0 and so the right edge. The sprite's local y maps to world z, because the
    /// bounds are offset by the transform's z.
    /// </summary>
    Vector3 GetPositionForBoundingTextureLookup(int lookupX, int lookupY, float y)
    {
        float relL1 = (float)(lookupX) / (borderSprite.sprite.rect.width - 1);
        float relL2 = (float)(lookupY) / (borderSprite.sprite.rect.height - 1);

        var bounds = borderSprite.sprite.bounds;

        float minX = bounds.min.x * borderSprite.transform.lossyScale.x + borderSprite.transform.position.x;
        float maxX = bounds.max.x * borderSprite.transform.lossyScale.x + borderSprite.transform.position.x;

        float minY = bounds.min.y * borderSprite.transform.lossyScale.y + borderSprite.transform.position.z;
        float maxY = bounds.max.y * borderSprite.transform.lossyScale.y + borderSprite.transform.position.z;

        var posVec = new Vector3()
        {
            y = y,
            x = minX + (maxX - minX) * relL1,
            z = minY + (maxY - minY) * relL2
        };

        return posVec;
    }

    /// <summary>
    /// Reads the pixel under the position and asks the scenario for its value. A value whose zoom
    /// limit, 99 * (1 + value) / 2, falls below the position's minimum zoom counts as 0. For
    /// example, 0.2 gives 59.4, which is forbidden where the minimum is 65.
    /// </summary>
    float GetBoundingTexturePixelColorForPosition(Vector3 pos)
    {
        int lookupX;
        int lookupY;

        GetBoundingTextureLookupForPosition(pos, out lookupX, out lookupY);

        var col = borderSprite.sprite.texture.GetPixel(lookupX, lookupY);

        if (ScenarioManager.instance.currentScenario == null)
        {
            return 0;
        }

        float res = ScenarioManager.instance.currentScenario.GetBorderMapColorValue(col);

        if (maxZoom * ((1 + res) / 2) < GetMinZoomLevelAtPosition(pos))
        {
            return 0;
        }

        return res;
    }

    /// <summary>
    /// Positions outside the sprite are clamped onto its edge pixels. For example, bounds -50..50
    /// with x = 0 give 0.5, and a width of 512 then gives floor(0.5 * 511) = 255.
    /// </summary>
    void GetBoundingTextureLookupForPosition(Vector3 pos, out int x, out int y)
    {
        var bounds = borderSprite.sprite.bounds;

        float minX = bounds.min.x * borderSprite.transform.lossyScale.x + borderSprite.transform.position.x;
        float maxX = bounds.max.x * borderSprite.transform.lossyScale.x + borderSprite.transform.position.x;

        float minY = bounds.min.y * borderSprite.transform.lossyScale.y + borderSprite.transform.position.z;
        float maxY = bounds.max.y * borderSprite.transform.lossyScale.y + borderSprite.transform.position.z;

        float relX = Mathf.Clamp((pos.x - minX) / (maxX - minX), 0, 1);
        float relY = Mathf.Clamp((pos.z - minY) / (maxY - minY), 0, 1);

        x = Mathf.FloorToInt(relX * (borderSprite.sprite.rect.width - 1));
        y = Mathf.FloorToInt(relY * (borderSprite.sprite.rect.height - 1));
    }

    /// <summary>
    /// Sets up the constant-speed slide that UpdatePan plays, from the current x/z to the
    /// 2D-clamped x/z. For example, 400 units at a speed of 200 take 2 s.
    /// </summary>
    void MoveToPositionForTransitionToMap()
    {
        isMovingForTransitionToMap = true;
        startPositionForMapTransition = cameraZoom.position;
        startPositionForMapTransition.y = 0;
        targetPositionForMapTransition = GetFreePositionNearFor2DMap(cameraZoom.position);
        targetPositionForMapTransition.y = 0;
        startTimeMoveForMapTransition = Time.unscaledTime;

        Vector3 dif = targetPositionForMapTransition - startPositionForMapTransition;

        endTimeMoveForMapTransition = startTimeMoveForMapTransition + dif.magnitude / transitionMoveSpeed;
    }

    /// <summary>
    /// Plays the clip on the camera's own audio source, and only if Init found one.
    /// </summary>
    public void PlayShipDochingSound()
    {
        if (audio != null) {
            SoundManager.instance.PlaySound("ambient_ship_docking", audio, false);
        }
    }
}
