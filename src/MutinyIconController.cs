/*
 * Holds Inspector references to five icon GameObjects and has no behaviour of its own.
 */
using UnityEngine;

public class MutinyIconController : MonoBehaviour
{
    public GameObject mutinyImage;
    public GameObject hasAnchoredImage;
    public GameObject hasPlagueImage;
    public GameObject isOnRoute;
    public GameObject highlight;
}
