using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TownManager : MonoBehaviour {
	public static TownManager instance;
	public Transform allTowns;

	//As serialized objects so you can change upvalues via the editor and save prefab in editor for visual feedback
	[Header("Prefabs")]
	public Material seeLineMat;
	public GameObject townPrefab;

	//Runtime loaded data
	public Dictionary<string, GameObject> assets;

	//Own serialization helper
	private TownDataList townDataList;
	public TownSerializationHelper serializationHelper = new TownSerializationHelper();
	public Dictionary<string, Town> townIDs
	{
		get
		{
			return serializationHelper.townIDs;
		}
		set
		{
			serializationHelper.townIDs = value;
		}
	}

	//Prefabs
	public string plaguePrefabName = "Plague";
	public string firePrefabName = "Conflagration";


	public void LoadAssets()
	{
		// Rebuilt on every call, so assets from an earlier load are dropped.
		assets = new Dictionary<string, GameObject>();
		GameObject[] tmpAssets;
		tmpAssets = Resources.LoadAll<GameObject>("IconAssets");
		foreach(GameObject go in tmpAssets)
		{
			// Add throws on a duplicate key, so two prefabs with the same name across IconAssets,
			// TownAssets and Effects stop loading with an exception.
			assets.Add(go.name, go);
		}
		tmpAssets = Resources.LoadAll<GameObject>("TownAssets");
		foreach(GameObject go in tmpAssets)
		{
			assets.Add(go.name, go);
		}
		tmpAssets = Resources.LoadAll<GameObject>("Effects");
		foreach(GameObject go in tmpAssets)
		{
			assets.Add(go.name, go);
		}
	}


	//Towns
	public void CreateTowns(TownDataList _townDataList)
	{
		this.townDataList = _townDataList;

		LoadAssets();
		townIDs = new Dictionary<string, Town>();

		PlaceTowns(false);
	}

	public void PlaceTowns(bool america)
	{
		//Go through every item of the array and place the prefabs
		foreach(TownData t in townDataList.items)
		{
			// Places only the towns of one side: overseas towns when america is true, all others
			// when false. A town name missing from mBaseMarkets throws.
			if(GameController.instance.mBaseMarkets[t.townData.name].aerea == economicAera.oversea && america ||
			    GameController.instance.mBaseMarkets[t.townData.name].aerea != economicAera.oversea && !america) {
				//Instantiate prefab with the transform of the hexes as root object and connect it as child to all towns
				Transform townTransform = Instantiate(townPrefab).transform;
				townTransform.SetParent(allTowns);
				SetTransformFromHexModel(townTransform, t.townData);

				//Assign all data to the main object
				TownHexes townHexes = townTransform.GetComponent<TownHexes>();
				townHexes.possibleHexdata.AddRange(t.hexFields);
				townHexes.resourceBuildings1.AddRange(t.resourceBuildings1);
				townHexes.resourceBuildings2.AddRange(t.resourceBuildings2);

				Town town = townTransform.GetComponent<Town>();
				//crest position
				Vector3 crestPosition = new Vector3(t.crestPosition.xPos, t.crestPosition.yPos, t.crestPosition.zPos);
				town.crestPosition = crestPosition;

				//town id
				town.townID = t.townData.name;

				//available boat stops
				town.freePositions = new List<Vector3>();
				foreach(HexModel h in t.dockingPositions)
				{
					// Docking positions are stored local to the town, so they are turned into
					// world space after the town transform has been set.
					town.freePositions.Add(townTransform.TransformPoint(new Vector3(h.xPos, h.yPos, h.zPos)));
				}

				//Town data
				town.townData = t;

				//Add town to dictionary
				townIDs.Add(town.townID , town);

				//Setup zoom town object
				SetupZoomObject(town);

				LocalizedText[] LocalizedTexts = townTransform.GetComponentsInChildren<LocalizedText>();
				foreach(LocalizedText loc in LocalizedTexts)
				{
					// Every localized label in the town uses the town name as its key.
					loc.key = t.townData.name;
				}

				CouncilManager.instance.CreateTownCouncil(town);

				if(america)
					CouncilManager.instance.AssignMayorToTown(town);
			}
		}
		// Runs after all towns of this pass have councils, so it sees the full set.
		CouncilManager.instance.Init();

		//Initialize town stock for trading
		if(america)
		{
			// Stock is initialised and simulated for every registered town, home towns included,
			// not only the ones just placed.
			Init();
			SimulateForOversea();
		}
	}

	public void SetupZoomObject(Town town)
	{
		TownZoomObject tso = town.GetComponent<TownZoomObject>();
		HexModel smallTown = town.townData.graphicTotal;
		GameObject graphicTotal = getPrefabPerName(smallTown.name);
		if(graphicTotal != null)
		{
			GameObject go = Instantiate(graphicTotal);
			go.transform.SetParent(town.transform);
			SetTransformFromHexModel(go.transform, smallTown, false, false);
			// Lies flat on the map: rotation is not taken from the model, only tilted 90 degrees
			// on X.
			go.transform.localEulerAngles = new Vector3(90, 0, 0);

			tso.totalZoom = go;
			tso.totalZoom.SetActive(false);
			go.GetComponent<TownTotal>().selectable = town.GetComponent<Selectable>();
			// The zoom graphic joins the town's highlight list so hover and selection outline it
			// too.
			town.GetComponent<Selectable>().highlightedObjects.Add(go);
		}
	}

	public void SetTransformFromHexModel(Transform refTransform, HexModel hexModell, bool setScale = true, bool setRotation = true)
	{
		refTransform.localPosition = new Vector3(hexModell.xPos, hexModell.yPos, hexModell.zPos);
		if(setRotation)
		{
			refTransform.localRotation = Quaternion.Euler(0, hexModell.rotation, 0);
		}
		if(setScale)
		{
			refTransform.localScale = new Vector3(hexModell.scale, hexModell.scale, hexModell.scale);
		}
		refTransform.name = hexModell.name;
	}

	//Runtime init
	public GameObject getPrefabPerName(string name)
	{
		GameObject result;
		// Returns null when the name is unknown, so callers must check.
		assets.TryGetValue(name, out result);
		return result;
	}

	public void Init()
	{
		foreach(Town t in townIDs.Values)
			t.Init();
	}

	public void SimulateForOversea()
	{
		foreach(Town t in townIDs.Values)
			t.SimulateForOversea();
		//Be fair, remove all but-limit
		GameController gc = GameController.instance;
		// Clearing this after the simulation stops requests made during it from counting against
		// later ones.
		gc.nextTimeAmericanGoodRequested = new Dictionary<uint, int>();
	}

	public Town GetTownPerID(string id)
	{
		Town result = null;
		// Null when no town has this ID.
		townIDs.TryGetValue(id, out result);
		return result;
	}

	//Use agent as variable and then transform back
	public Town FindClosestTown(UnityEngine.AI.NavMeshAgent agent, out UnityEngine.AI.NavMeshPath shortestPath)
	{
		float shortestDis = Mathf.Infinity;
		shortestPath = null;
		UnityEngine.AI.NavMeshPath path = new UnityEngine.AI.NavMeshPath();
		Town closestTown = null;

		//Only check towns that aren't too far to avoid unnecessary calcs
		foreach(Town t in townIDs.Values)
		{
			// Straight-line distance never exceeds path length, so a town farther in a straight
			// line than the best path so far cannot win and is skipped.
			if(Vector3.Distance(agent.transform.position, t.pierPosition) < shortestDis) {
				if(!agent.CalculatePath(t.pierPosition, path) || path.corners.Length == 0)
					continue;
				float distDistance = 0;
				// With a single corner the length stays 0
				// and that town becomes the closest.
				for(int i = 0; i < (path.corners.Length - 1); i++) {
					distDistance += Vector3.Distance(path.corners[i], path.corners[i+1]);
				}
				if(distDistance < shortestDis) {
					shortestDis = distDistance;
					shortestPath = path;
					closestTown = t;
					// The kept path now belongs to shortestPath, so a fresh object is needed or
					// the next CalculatePath would overwrite it.
					path = new UnityEngine.AI.NavMeshPath();
				}
			}
		}
		return closestTown;
	}
}
