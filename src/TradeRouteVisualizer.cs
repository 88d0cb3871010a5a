/*
 * Draws trading routes on the map as line renderers, one per route, held in a dictionary, and
 * marks the selected route's towns with their stop numbers. Each new route takes the next color
 * from a cycling palette at 70% alpha. Selecting a route raises its line to full alpha and dims
 * the others. Town crests are reset by walking every town in TownManager before new highlights or
 * numbers are set. The static instance is taken by the first object to run Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class TradeRouteVisualizer : MonoBehaviour {

    [SerializeField]
    GameObject lineRendererPrefab;

    [SerializeField]
    Color[] colors;
    int currentColorIndex = 0;

    Dictionary<TradingRoute, LineRenderer> lineRenderers = new Dictionary<TradingRoute, LineRenderer>();
    TradingRoute selectedTradeRoute = null;

    public static TradeRouteVisualizer instance;
    void Start ()
    {
        if (instance == null)
            instance = this;
	}

    public void VisualizeTradeRoute(TradingRoute route)
    {
        UnhighlightAllTowns();
        CreateLineRendererIfNeeded(route);
        // The previous call has just made sure the route has a renderer, so this lookup cannot
        // miss.
        VisualizeTradeRoute(route, lineRenderers[route]);
    }

    public void DeleteTradeRoute(TradingRoute route)
    {
        // The route must already have a renderer; an unknown route makes the lookup throw.
        Destroy(lineRenderers[route].gameObject);
        lineRenderers.Remove(route);
    }

    public void NotifyRouteChange(TradingRoute routeOld, TradingRoute routeNew)
    {
        // Routes are the dictionary keys, so a replacing route object needs the existing line
        // moved to its own key.
        lineRenderers[routeNew] = lineRenderers[routeOld];
        lineRenderers.Remove(routeOld);
    }

    public void HighlightTown(Town town)
    {
        CameraController.instance.FocusTradeRouteTown(town);
        UnhighlightAllTowns();
        town.townCrest.SetHighlight(true);
    }

    public void MarkTradeRouteAsSelected(TradingRoute route)
    {
        // Town highlights are kept only when the same route is selected again.
        if (route != selectedTradeRoute)
        {
            UnhighlightAllTowns();
        }
        foreach (KeyValuePair<TradingRoute,LineRenderer> lineRenderer in lineRenderers)
        {
            // Only the alpha changes, so each line keeps its palette color; the end color copies
            // the start color.
            Color c = lineRenderer.Value.startColor;
            c.a = 0.7f;
            lineRenderer.Value.startColor = c;
            lineRenderer.Value.endColor = c;
        }
        HideAllWaypointNumbers();

        selectedTradeRoute = route;

        if (route != null)
        {
            CreateLineRendererIfNeeded(route);
            Color c = lineRenderers[route].startColor;
            c.a = 1f;

            lineRenderers[route].startColor = c;
            lineRenderers[route].endColor = c;
            VisualizeWaypointNumbers(route);
        }
    }

    public void ShowVisualizedTradeRoutes(bool show, bool zoom)
    {
        CameraController.instance.EnableTradeRouteView(show, zoom);
        // Deactivating this object hides every route line, because the renderers are spawned as
        // its children.
        gameObject.SetActive(show);

        UnhighlightAllTowns();
        HideAllWaypointNumbers();

        selectedTradeRoute = null;
    }

    private void HideAllWaypointNumbers()
    {
        foreach (Transform waypoint in TownManager.instance.allTowns)
        {
            GameObject townObject = waypoint.gameObject;
            Town town = townObject.GetComponent<Town>();
            town.townCrest.ShowTradeRouteWaypointNumber(false);
        }
    }

    void UnhighlightAllTowns()
    {
        foreach (Transform waypoint in TownManager.instance.allTowns)
        {
            GameObject townObject = waypoint.gameObject;
            Town town = townObject.GetComponent<Town>();
            town.townCrest.SetHighlight(false);
        }
    }

    private void CreateLineRendererIfNeeded(TradingRoute route)
    {
        if (!lineRenderers.ContainsKey(route))
        {
            GameObject lineRendererObj = Instantiate(lineRendererPrefab, transform);
            LineRenderer lineRenderer = lineRendererObj.GetComponent<LineRenderer>();
            Color c = colors[currentColorIndex];
            c.a = 0.7f;
            lineRenderer.startColor = c;
            lineRenderer.endColor = c;
            currentColorIndex++;
            // The index wraps, so with four colors the fifth route reuses the first color.
            currentColorIndex %= colors.Length;
            lineRenderers[route] = lineRenderer;
        }
    }

    private void VisualizeTradeRoute(TradingRoute route, LineRenderer renderer)
    {
        // With zero or one waypoint the count is still set, but no positions are placed.
        renderer.positionCount = route.Waypoints.Count;
        if (route.Waypoints.Count > 1)
        {
            Vector3 pos = route.Waypoints[0].Destination.transform.position;
            // Points are flattened to this object's height so the whole line lies on one plane.
            pos.y = transform.position.y;
            renderer.gameObject.transform.position = pos;

            int i = 0;
            foreach (TradeWaypoint wp in route.Waypoints)
            {
                Vector3 pos2 = wp.Destination.transform.position;
                pos2.y = transform.position.y;
                renderer.SetPosition(i, pos2);
                i++;
            }
        }

        // only visualize town waypoints if this is the selected route
        if (route == selectedTradeRoute)
        {
            VisualizeWaypointNumbers(route);
        }
    }

    private void VisualizeWaypointNumbers(TradingRoute route)
    {
        HideAllWaypointNumbers();

        // A town visited more than once collects all its stop numbers; a route A, B, A labels A
        // "1, 3" and B "2".
        Dictionary<Town, string> waypointStrings = new Dictionary<Town, string>();
        for (int i = 0; i < route.Waypoints.Count; i++)
        {
            Town town = route.Waypoints[i].Destination;
            if (waypointStrings.ContainsKey(town))
            {
                waypointStrings[town] += ", " + (i + 1);
            }
            else
            {
                waypointStrings[town] = "" + (i + 1);
            }
            town.townCrest.ShowTradeRouteWaypointNumber(true);
        }
        foreach (KeyValuePair<Town,string> waypointString in waypointStrings)
        {
            waypointString.Key.townCrest.SetTradeRouteWaypointNumberText(waypointString.Value);
        }

    }
}
