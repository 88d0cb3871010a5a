// Stand-in of an outside asset component (an outline post-effect) for headless runs.
using UnityEngine;

/// <summary>
/// Draws outlines around the objects on a layer. The game only holds references to it
/// (UiMain.selectionOutline, UiMain.hoverOutline); nothing is drawn headless.
/// </summary>
public class OutlineSystem : MonoBehaviour
{
}
