/*
 * Each frame, after movement, turns the label to the main camera's pitch and yaw while keeping its
 * own roll.
 */
using UnityEngine;

public class BillboardTownName : MonoBehaviour {

  void LateUpdate() {
    Quaternion rot = transform.rotation;
    Vector3 v = transform.rotation.eulerAngles;
    v.y = Camera.main.transform.rotation.eulerAngles.y;
    v.x = Camera.main.transform.rotation.eulerAngles.x;
    rot.eulerAngles = v;
    this.transform.rotation = rot;
  }

}
