using UnityEngine;

/// <summary>
/// Knows the camera the player looks through and holds the camera sensitivities of the options.
/// The locks are named, like NamedLock: a window locks under its id and unlocks under the same id.
/// </summary>
public class CameraManager : MonoBehaviour
{
    public static CameraManager instance;

    private static Camera currentCamera;

    /// <summary>
    /// Set to null when a scene camera (family tree, council, battle) is left; the main camera is
    /// then the current one again.
    /// </summary>
    public static Camera CurrentCamera
    {
        get
        {
            if (currentCamera == null && instance != null)
            {
                return instance.mainCam;
            }
            return currentCamera;
        }
        set
        {
            currentCamera = value;
        }
    }

    /// <summary>
    /// The world map camera, set by the world map scene.
    /// </summary>
    public Camera mainCam;

    [Header("Sensitivity")]
    public float zoomSensitivity = 1f;
    public float horizontalSensitivity = 1f;
    public float verticalSensitivity = 1f;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Every camera with a CameraLocker is locked, so a lock still holds after the current camera
    /// changed while a window was open.
    /// </summary>
    public void LockKeyInput(string id)
    {
        foreach (CameraLocker locker in FindObjectsOfType<CameraLocker>())
        {
            locker.keyInputLock.Lock(id);
        }
    }

    public void UnlockKeyInput(string id)
    {
        foreach (CameraLocker locker in FindObjectsOfType<CameraLocker>())
        {
            locker.keyInputLock.Unlock(id);
        }
    }

    public void LockZoom(string id)
    {
        foreach (CameraLocker locker in FindObjectsOfType<CameraLocker>())
        {
            locker.zoomLock.Lock(id);
        }
    }

    public void UnlockZoom(string id)
    {
        foreach (CameraLocker locker in FindObjectsOfType<CameraLocker>())
        {
            locker.zoomLock.Unlock(id);
        }
    }

    public void LockMousePan(string id)
    {
        foreach (CameraLocker locker in FindObjectsOfType<CameraLocker>())
        {
            locker.mousePanLock.Lock(id);
        }
    }

    public void UnlockMousePan(string id)
    {
        foreach (CameraLocker locker in FindObjectsOfType<CameraLocker>())
        {
            locker.mousePanLock.Unlock(id);
        }
    }
}
