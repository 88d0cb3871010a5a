/*
 * Hands out the zoom, key input and mouse pan locks of whichever camera is assigned.
 * cameraController wins over familyCamera.
 */
using UnityEngine;

public class CameraLocker : MonoBehaviour {

	public CameraController cameraController;
	public familycamera familyCamera;


	/// <summary>
	/// These local locks are returned when neither camera is set, so callers always get a lock
	/// object to use.
	/// </summary>
	NamedLock zoomLockDummy = new NamedLock ();
	NamedLock keyInputLockDummy = new NamedLock ();
	NamedLock mousePanLockDummy = new NamedLock ();

	public NamedLock zoomLock {
		get {
			if (cameraController != null) {
				return cameraController.zoomLock;
			}

			if (familyCamera != null) {
				return familyCamera.zoomLock;
			}

			return zoomLockDummy;
		}
	}

	public NamedLock keyInputLock {
		get {
			if (cameraController != null) {
				return cameraController.keyInputLock;
			}

			if (familyCamera != null) {
				return familyCamera.keyInputLock;
			}

			return keyInputLockDummy;
		}
	}

	public NamedLock mousePanLock {
		get {
			if (cameraController != null) {
				return cameraController.mousePanLock;
			}

			if (familyCamera != null) {
				return familyCamera.mousePanLock;
			}

			return mousePanLockDummy;
		}
	}

}
