using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldZoom : ZoomObject
{
    // what's on the entire earth, except for buildings
    public Renderer[] map2D;
    public Terrain[] terrain;
    public Renderer[] water;
    public SpriteRenderer[] transitionsMaps2D;
    public GameObject landmarks;

    public Material noz;

    // how long it takes to transition from 2d map to 3d map
    public float fadeDuration;

    void Start()
    {
        // auto-add current zoom object
        if (GameController.instance.GameIsReady)
        {
            CameraController.instance.AddZoomObject(this);
            SetZoomState(ZoomState.Total2DMap, CameraController.instance.zoomState);
        }
    }
    
    /// <summary>
    /// Fades only when crossing between the 2D group (Total, Section) and the 3D group (Normal,
    /// Close); moving within a group changes nothing. Any running fade is stopped first so two
    /// fades never fight over alpha.
    /// </summary>
    public override void SetZoomState(ZoomState oldState, ZoomState newState)
    {
        // if it's previously 2d and now is 3d, fade to 3d map
        if (oldState == ZoomState.Total2DMap || oldState == ZoomState.Section2DMap)
        {
            if (newState != ZoomState.Total2DMap && newState != ZoomState.Section2DMap)
            {
                StopAllCoroutines();
                StartCoroutine(FadeTo3D(false));
            }
        }
        // otherwise, if it's now 2d map and previously 3d map, fade to 2d map 
        else if (newState != ZoomState.Normal3DMap && newState != ZoomState.Close3DMap)
        {
            StopAllCoroutines();
            StartCoroutine(FadeTo2D(false));
        }
    }

    /// <summary>
    /// Lerp coroutine that fades the 2d map into nothing
    /// </summary>
    private IEnumerator FadeTo3D(bool immediately)
    {
        if (!immediately)
        {
            float currentTime = 0;

            // Uses unscaled time so the fade still finishes while the game is paused. E.g.
            // fadeDuration 0.5 at 0.25 s gives alpha 0.5. The final pass sets alpha to exactly 0
            // in case the last step stopped short.
            while (currentTime < fadeDuration)
            {
                currentTime += Time.unscaledDeltaTime;
                foreach (Renderer renderer in map2D)
                {
                    Color color = renderer.material.color;
                    color.a = Mathf.Clamp(1 - (1 / fadeDuration) * currentTime, 0, 1);
                    renderer.material.color = color;
                }
                
                yield return null;
            }
        }
        foreach (Renderer renderer in map2D)
        {
            Color color = renderer.material.color;
            color.a = 0;
            renderer.material.color = color;
        }
        foreach (Renderer renderer in map2D)
        {
            // Renderers are disabled only after alpha reaches 0, so the 2D map disappears without
            // a visible pop.
            renderer.enabled = false;
        }

        yield break;
    }

    /// <summary>
    /// Lerp coroutine that fades the 2d map into existence
    /// </summary>
    private IEnumerator FadeTo2D(bool immediately)
    {
        // re-enable it in case we haven't done that, yet        
        foreach (Renderer renderer in map2D)
        {
            renderer.enabled = true;
        }

        if (!immediately)
        {
            float currentTime = 0;

            while (currentTime < fadeDuration)
            {
                currentTime += Time.unscaledDeltaTime;
                foreach (Renderer renderer in map2D)
                {
                    Color color = renderer.material.color;
                    color.a = Mathf.Clamp((1 / fadeDuration) * currentTime, 0, 1);
                    renderer.material.color = color;
                }
                yield return null;
            }
        }
        foreach (Renderer renderer in map2D)
        {
            Color color = renderer.material.color;
            color.a = 1;
            renderer.material.color = color;
        }

        yield break;
    }
}
