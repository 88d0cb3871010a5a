/*
 * Builds a runtime NavMesh for a town and manages the townspeople walking on it. Init or the
 * serialization hook must create the NavMeshData before RefreshNavMeshData builds it from the
 * meshes of this object and the world's terrain. RefreshTownspeople only adds people. Update hides
 * them all while a fire or plague event runs in the town and restarts them when it ends.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public class TownspeopleController : SerializableMonoBehaviour {
	public LayerMask mask;

	[HideInInspector]
	public const int defaultAreaMask = 1 << 2;

	public GameObject townPersonPrefab;
	public List<Townsperson> allTownspeople = new List<Townsperson>();
	public Vector3 m_Size = new Vector3(20.0f, 5.0f, 20.0f);

	NavMeshData navData;
	NavMeshDataInstance navDataInstance;
	TownHexes hexes;
	private bool fireOrPlague = false;

	public void Init(TownHexes _hexes)
	{
		navData = new NavMeshData();
		hexes = _hexes;
	}

	public override void OnAfterCreatedDuringSerialization()
	{
		navData = new NavMeshData();
	}

	public void RefreshNavMeshData()
	{
		// Removes the previous build from the NavMesh system before adding the rebuilt data, so
		// only one instance is registered.
		if (navDataInstance.valid)
			navDataInstance.Remove();
		List<NavMeshBuildSource> allSources = new List<NavMeshBuildSource>();
		List<NavMeshBuildSource> sources = new List<NavMeshBuildSource>();
		NavMeshBuilder.CollectSources(transform, mask, NavMeshCollectGeometry.RenderMeshes, defaultAreaMask
			, new List<NavMeshBuildMarkup>(), sources);
		allSources.AddRange(sources);
		// The sources list is reused for each terrain object and copied into allSources each time.
		foreach (Transform child in GameObject.FindObjectOfType<WorldController>().terrainObjects)
		{
			sources.Clear();
			NavMeshBuilder.CollectSources(child, mask, NavMeshCollectGeometry.RenderMeshes, defaultAreaMask
				, new List<NavMeshBuildMarkup>(), sources);
			allSources.AddRange(sources);
		}
		// Settings start from agent type index 2 and are shrunk to a small agent with 0.05 voxels;
		// only geometry within m_Size around this object is built.
		NavMeshBuildSettings buildSettings = NavMesh.GetSettingsByIndex(2);
		buildSettings.overrideVoxelSize = true;
		buildSettings.voxelSize = 0.05f;
		buildSettings.agentRadius = 0.015f;
		buildSettings.agentHeight = 0.2f;
		buildSettings.agentClimb = 0.01f;
		buildSettings.agentSlope = 20;
		NavMeshBuilder.UpdateNavMeshData(navData, buildSettings, allSources, new Bounds(transform.position, m_Size));
		navDataInstance = NavMesh.AddNavMeshData(navData);
	}

	public void RefreshTownspeople(int number)
	{
		// People are never removed: a smaller number leaves the list as it is.
		if (allTownspeople.Count > number)
		{
			return;
		}
		else if (number > allTownspeople.Count)
		{
			while (number > allTownspeople.Count)
			{
				Townsperson person = Instantiate(townPersonPrefab, transform).GetComponent<Townsperson>();
				allTownspeople.Add(person);
				person.Init(hexes.GetHexPosition(0));
				person.peopleController = this;
				// New people match the current fire or plague state, so they stay hidden during an
				// event.
				person.gameObject.SetActive(!fireOrPlague);
            }
        }
	}

	private void UpdateTownspeople()
	{
		bool isOnFire = EventController.instance.IsEventRunning(hexes.town, EventController.EventType.ET_FIRE);
		bool plague = EventController.instance.IsEventRunning(hexes.town, EventController.EventType.ET_PLAGUE);
		//fire
		if ((isOnFire || plague) != fireOrPlague)
		{
			// Only reached when the combined fire-or-plague state changes, not every frame.
			fireOrPlague = isOnFire || plague;
			foreach (Townsperson person in allTownspeople)
			{
				person.gameObject.SetActive(!fireOrPlague);
				if (!fireOrPlague)
				{
					// Deactivating a GameObject stops its coroutines, so people shown again need
					// their state machine restarted.
					person.RestartStateMachine();
				}
			}
		}
	}

	private void Update()
	{
		if (hexes != null && EventController.instance != null)
		{
			UpdateTownspeople();
		}
	}

	public Vector3 GetNewPosition()
	{
		// instantiatedHexdata must not be empty; the index is drawn from 0 to Count-1.
		int hexIndex = UnityEngine.Random.Range(0, hexes.instantiatedHexdata.Count);
		return hexes.GetHexPosition(hexIndex);
	}
}
