/*
 * Every frame, after other updates, turns the object to face the main camera, rotating only around
 * the vertical axis.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {

  void LateUpdate() {
    // Zeroing the height difference keeps the object upright instead of tilting it.
    Vector3 targetPostition = new Vector3(Camera.main.transform.position.x - this.transform.position.x,
                                           0,
                                           Camera.main.transform.position.z - this.transform.position.z);
    this.transform.rotation = Quaternion.LookRotation(targetPostition.normalized, Vector3.up);
  }
}
