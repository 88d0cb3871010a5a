using UnityEngine;

public class SimpleTurnTable : MonoBehaviour
{
    public float speed = 0f;

    // Update is called once per frame
    void Update ()
    {
        // Unscaled time keeps it turning while timeScale is 0; speed is in degrees per second
        // about local Y.
        transform.Rotate(new Vector3(0.0f, speed * Time.unscaledDeltaTime, 0.0f));
    }
}
