/*
 * Overrides the SceneController init, update and unload hooks with empty bodies.
 */
using UnityEngine;

public class FamilyTreeSceneController : SceneController
{
    protected override void OnInit()
    {
    }

    protected override void OnSceneUpdate()
    {
    }

    protected override void OnUnload()
    {
    }
}
