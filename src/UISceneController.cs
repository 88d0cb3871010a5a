/*
 * Scene controller for the UI scene. Its init, update and unload hooks are all empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISceneController : SceneController {
    protected override void OnInit() {

    }

    protected override void OnSceneUpdate() {
		
    }

    protected override void OnUnload() {

    }
}
