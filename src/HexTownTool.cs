/*
 * Scene component storing a hex id and a production-slot transform.
 */
using UnityEngine;

public class HexTownTool : MonoBehaviour
{
	public int hexID;

	public Transform productionSlot;
}
