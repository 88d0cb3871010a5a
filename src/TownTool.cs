/*
 * Scene component holding a zoom transform and three lists of resource-building transforms.
 */
using System.Collections.Generic;
using UnityEngine;

public class TownTool : MonoBehaviour
{
	public Transform totalZoom;

	public List<Transform> resourceBuildings1;

	public List<Transform> resourceBuildings2;

	public List<Transform> resourceBuildings3;
}
