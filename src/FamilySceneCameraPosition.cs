/*
 * Marks a camera anchor in the family scene; familycamera glides to the nearest anchor.
 */
using UnityEngine;

public class FamilySceneCameraPosition : MonoBehaviour
{
    public FamilySceneCameraPosition moveLeft, moveRight, moveUp, moveDown, zoomIn, zoomOut;
}
