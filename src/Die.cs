/*
 * Wraps the Rigidbody of a physics die: it applies a throw as impulses, reports when the die has
 * stopped, and toggles gravity.
 */
using UnityEngine;

public class Die : MonoBehaviour
{
    private Rigidbody rig;

    void Start()
    {
        rig = GetComponent<Rigidbody>();
    }

    void Update()
    {
    }

    public void ApplyThrow(Vector3 impulse, Vector3 torque)
    {
        rig.AddForce(impulse, ForceMode.Impulse);
        rig.AddTorque(torque, ForceMode.Impulse);
    }

    public bool IsFinished()
    {
        // True only when the speed is exactly zero.
        return rig.velocity.magnitude == 0;
    }

    public void ToggleGravity(bool value)
    {
        rig.useGravity = value;
    }
}
