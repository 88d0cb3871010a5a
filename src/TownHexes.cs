/*
 * Keeps a town's visible hex field in step with its market population by moving each HexData
 * between possibleHexdata (not shown) and instantiatedHexdata (shown, keyed to its HexZoom). A
 * grow pass builds every waiting hex whose threshold, hexID times PopulationPerHex, is met, with
 * its close-up graphics, buildings and pointer forwarding. A shrink pass removes a hex only once
 * population falls SHRINK_OFFSET below that threshold. After a change the market's lastGrowth and
 * nextGrowth are rewritten and the townspeople controller rebuilds nav data and inhabitants.
 * Initialize, reached through Init or on loading, must run before CheckForHexField, since only it
 * sets the private townspeople controller reference.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class TownHexes : SerializableMonoBehaviour {
    public Town town;
    public TownSimulation townSimulation;
    public GameObject selectablePrefab;

    private TownspeopleController townsPeopleController;
    /// <summary>
    /// Hexes waiting to be shown; grow passes move met ones out, while shrink passes and loading
    /// move hexes back in.
    /// </summary>
    public List<HexData> possibleHexdata = new List<HexData>();
    /// <summary>
    /// Shown hexes mapped to the HexZoom on their instantiated object; its count is what the
    /// townspeople controller is refreshed with.
    /// </summary>
    public Dictionary<HexData, HexZoom> instantiatedHexdata = new Dictionary<HexData, HexZoom>();

    /// <summary>
    /// Resource building placements indexed by resource slot 0 to 2; SetProductionBuildingState
    /// picks list 1, 2 or 3 by the mapped fertility 0, 1 or 2.
    /// </summary>
    public List<HexModel> resourceBuildings1 = new List<HexModel>();
    public List<HexModel> resourceBuildings2 = new List<HexModel>();
    public List<HexModel> resourceBuildings3 = new List<HexModel>();

    private const int GROW_OFFSET = 0;
    /// <summary>
    /// Removal margin: with 1000 per hex, hex 3 appears at 3000 population but is removed only
    /// below 2500, so small dips do not flip a hex on and off.
    /// </summary>
    private const int SHRINK_OFFSET = 500;

    /// <summary>
    /// Silent setup: the first grow pass sends no growth message.
    /// </summary>
    public void Init() {
        Initialize(false);
    }

    /// <summary>
    /// Fills any missing references from this GameObject, hands this object to the townspeople
    /// controller, then runs a grow pass so every hex the population already covers is built.
    /// </summary>
    private void Initialize(bool showGrowMessages) {
        if (town == null) {
            town = GetComponent<Town>();
        }

        if (townSimulation == null) {
            townSimulation = GetComponent<TownSimulation>();
        }

        if (townsPeopleController == null) {
            townsPeopleController = GetComponent<TownspeopleController>();
        }

        townsPeopleController.Init(this);

        CheckForHexField(true, showGrowMessages);
    }

    /// <summary>
    /// Grow (true) or shrink (false) pass that also messages the player when the town changes.
    /// </summary>
    public void CheckForHexField(bool grow) {
        CheckForHexField(grow, true);
    }

    private void CheckForHexField(bool grow, bool showGrowMessage) {
        if (grow) {
            // Largest threshold met in this pass only; hexes built in earlier passes are not
            // counted.
            int lastGrowth = 0;
            // Stays -1 if every remaining hex gets built, and is then written to the market as -1.
            int nextGrowth = -1;
            bool grown = false;
            // Walks backwards so RemoveAt on a met hex does not shift entries still to be visited.
            for (int counter = possibleHexdata.Count; counter > 0; counter--) {
                // Example: hexID 4 with 1000 per hex needs 4000; hex 0 needs 0.
                int popNeeded = possibleHexdata[counter - 1].hexID * GameController.instance.PopulationPerHex;
                if (town.market.population >= popNeeded) {
                    if (popNeeded > lastGrowth) {
                        lastGrowth = popNeeded;
                    }

                    // instantiate field and activate
                    Transform addedHex = Instantiate(selectablePrefab).transform;
                    addedHex.SetParent(transform);

                    TownManager.instance.SetTransformFromHexModel(addedHex, possibleHexdata[counter - 1].hexModel, true, true);

                    HexZoom hexZoom = addedHex.gameObject.AddComponent<HexZoom>();
                    // An empty child at the hex origin with unit scale and no rotation, so
                    // close-up graphics under it share the hex's local coordinates.
                    hexZoom.closeZoom = new GameObject().transform;
                    hexZoom.closeZoom.SetParent(addedHex);
                    hexZoom.closeZoom.localPosition = Vector3.zero;
                    hexZoom.closeZoom.localScale = Vector3.one;
                    hexZoom.closeZoom.localRotation = Quaternion.identity;

                    foreach (HexModel hm in possibleHexdata[counter - 1].graphicsClose) {
                        // Close-up graphics are resolved by HexModel name; names with no matching
                        // prefab are skipped.
                        GameObject prefab = TownManager.instance.getPrefabPerName(hm.name);
                        if (prefab != null) {
                            GameObject g = Instantiate(prefab);
                            g.transform.SetParent(hexZoom.closeZoom);
                            TownManager.instance.SetTransformFromHexModel(g.transform, hm, true, true);
                        }
                    }

                    // The production graphic is parented to the new hex; the resource building is
                    // parented to the town.
                    if (possibleHexdata[counter - 1].hasProduction) {
                        SetProductionBuildingState(true, possibleHexdata[counter - 1], addedHex);
                    }

                    // Dictionary.Add throws on a duplicate key, so the HexData must not already be
                    // shown; it leaves possibleHexdata right after.
                    instantiatedHexdata.Add(possibleHexdata[counter - 1], hexZoom);
                    possibleHexdata.RemoveAt(counter - 1);

                    // add event trigger to new piece
                    EventTrigger hexTrigger = addedHex.gameObject.GetComponent<EventTrigger>();

                    // The prefab must carry an EventTrigger; click and hover on any hex are
                    // forwarded to the town's selectable, so the whole field acts as the town.
                    EventTrigger.Entry entryClick = new EventTrigger.Entry();
                    entryClick.eventID = EventTriggerType.PointerClick;
                    entryClick.callback.AddListener((data) => { town.selectable.OnClick((PointerEventData)data);});
                    hexTrigger.triggers.Add(entryClick);

                    EventTrigger.Entry entryPointerEnter = new EventTrigger.Entry();
                    entryPointerEnter.eventID = EventTriggerType.PointerEnter;
                    entryPointerEnter.callback.AddListener((data) => { town.selectable.OnPointerEnter((PointerEventData)data);});
                    hexTrigger.triggers.Add(entryPointerEnter);

                    EventTrigger.Entry entryPointerExit = new EventTrigger.Entry();
                    entryPointerExit.eventID = EventTriggerType.PointerExit;
                    entryPointerExit.callback.AddListener((data) => { town.selectable.OnPointerExit((PointerEventData)data);});
                    hexTrigger.triggers.Add(entryPointerExit);

                    town.selectable.highlightedObjects.Add(addedHex.gameObject);
                    grown = true;
                }
                else {
                    // Smallest unmet threshold becomes the population needed for the next growth.
                    if (nextGrowth < 0 || popNeeded < nextGrowth) {
                        nextGrowth = popNeeded;
                    }
                }
            }

            // Market values and townspeople are touched only when at least one hex was added.
            if (grown) {
                if (showGrowMessage) {
                    SendTownGrowMessage();
                }
                town.market.lastGrowth = lastGrowth;
                town.market.nextGrowth = nextGrowth;
                // Nav data is rebuilt before townspeople are refreshed with the new hex count.
                townsPeopleController.RefreshNavMeshData();
                townsPeopleController.RefreshTownspeople(instantiatedHexdata.Count);
            }
        }
        else {
            int lastShrinkage = 0;
            int nextShrinkage = -1;
            // Hexes to drop are collected first, because removing Dictionary keys while
            // enumerating them throws InvalidOperationException.
            List<HexData> removeHexdata = new List<HexData>();
            bool shrinked = false;

            foreach (HexData hexData in instantiatedHexdata.Keys) {
                int popNeeded = hexData.hexID * GameController.instance.PopulationPerHex;
                // pop keeps the unshifted threshold; the offset only decides removal, while market
                // values keep normal growth thresholds.
                int pop = popNeeded;
                popNeeded -= SHRINK_OFFSET;
                if (town.market.population < popNeeded) {
                    removeHexdata.Add(hexData);
                    shrinked = true;
                    // Lowest threshold among removed hexes is the population needed to regrow
                    // them.
                    if (nextShrinkage < 0 || pop < nextShrinkage) {
                        nextShrinkage = pop;
                    }
                }
                else {
                    // Highest threshold among kept hexes becomes lastGrowth, 0 if none remain.
                    if (pop > lastShrinkage) {
                        lastShrinkage = pop;
                    }
                }
            }

            foreach (HexData hd in removeHexdata) {
                town.selectable.highlightedObjects.Remove(instantiatedHexdata[hd].gameObject);
                Destroy(instantiatedHexdata[hd].gameObject);
                // Removed hexes return to possibleHexdata so a later grow pass can rebuild them.
                possibleHexdata.Add(hd);
                instantiatedHexdata.Remove(hd);
            }
            removeHexdata.Clear();

            // Runs on every shrink pass, even when no hex was removed; backwards iteration keeps
            // RemoveAt from skipping entries.
            for (int counter = townSimulation.productionBuildings.Count - 1; counter >= 0; counter--) {
                int popNeeded = townSimulation.productionBuildings[counter].hexID * GameController.instance.PopulationPerHex;
                // Uses the raw threshold without SHRINK_OFFSET and skips buildings with no
                // graphic; a match has its slot cleared in fertility1 and fertility2 so
                // SetProductionBuildingState can fill it again.
                if (popNeeded > town.market.population && townSimulation.productionBuildings[counter].graphic != null) {
                    // remove from available fields
                    for (int i = 0; i < town.townSimulation.fertility1.Length; i++) {
                        ProductionBuilding pb = town.townSimulation.fertility1[i];
                        if (pb == townSimulation.productionBuildings[counter]) {
                            town.townSimulation.fertility1[i] = null;
                            break;
                        }
                    }

                    for (int i = 0; i < town.townSimulation.fertility2.Length; i++) {
                        ProductionBuilding pb = town.townSimulation.fertility2[i];
                        if (pb == townSimulation.productionBuildings[counter]) {
                            town.townSimulation.fertility2[i] = null;
                            break;
                        }
                    }

                    Destroy(townSimulation.productionBuildings[counter].graphic);
                    townSimulation.productionBuildings.RemoveAt(counter);
                }
            }

            if (shrinked) {
                if (showGrowMessage) {
                    SendTownShrinkMessage();
                }
                town.market.lastGrowth = lastShrinkage;
                if (nextShrinkage >= 0) {
                    town.market.nextGrowth = nextShrinkage;
                }
                townsPeopleController.RefreshNavMeshData();
                townsPeopleController.RefreshTownspeople(instantiatedHexdata.Count);
            }
            
        }

    }

    public Vector3 GetHexPosition(int _id) {
        // If several shown hexes share the ID, the first in dictionary order wins; with none, hex
        // 0's position is returned after a warning.
        KeyValuePair<HexData, HexZoom>[] values = instantiatedHexdata.Where(kvp => kvp.Key.hexID == _id).ToArray();
        if (values.Count() > 0) {
            return values[0].Value.gameObject.transform.position;
        }

        Debug.LogWarning("GetHexPosition - HexID not found: " + _id);
        return GetHexPosition(0);
    }

    /// <summary>
    /// On loading, every shown hex goes back to possibleHexdata and the dictionary is cleared, so
    /// Initialize rebuilds the field by a silent grow pass; the town is then reparented under
    /// allTowns. Writing changes nothing here.
    /// </summary>
    public override void FinalizeSerializationFromSerializer(Serializer serializer) {
        base.FinalizeSerializationFromSerializer(serializer);
        if (!serializer.IsWriting()) {
            foreach (HexData hexdata in instantiatedHexdata.Keys) {
                possibleHexdata.Add(hexdata);
            }
            instantiatedHexdata.Clear();

            Initialize(false);

            transform.SetParent(TownManager.instance.allTowns);
        }
    }

    /// <summary>
    /// Only the player whose faction matches the mayor's gets the message, titled with the
    /// localized town name.
    /// </summary>
    private void SendTownGrowMessage() {
        if (town.mayor.faction == GameController.instance.ControlledPlayer.Data.Faction) {
            MessageData message = new MessageData();
            message.titleKey = "id_glossary_towngrowth";
            message.locationName = LocalizationManager.instance.GetLocalizedValue(town.name);
            message.descriptionKey = "id_message_description_towngrow";
            message.location = new MessageLocation(town);
            message.messageType = MessageDataType.townGrowth;
            MessageSystem.instance.AddMessage(message);
        }
    }

    /// <summary>
    /// Same as the grow message with shrink keys; it keeps the townGrowth message type.
    /// </summary>
    private void SendTownShrinkMessage() {
        if (town.mayor.faction == GameController.instance.ControlledPlayer.Data.Faction) {
            MessageData message = new MessageData();
            message.titleKey = "id_glossary_townshrinkage";
            message.locationName = LocalizationManager.instance.GetLocalizedValue(town.name);
            message.descriptionKey = "id_message_description_townshrink";
            message.location = new MessageLocation(town);
            message.messageType = MessageDataType.townGrowth;
            MessageSystem.instance.AddMessage(message);
        }
    }

    /// <summary>
    /// Returns false with a null object when no prefab exists for the building type's name;
    /// otherwise the instance sits under hexfieldClose, placed by hm.
    /// </summary>
    public bool AddProductionBuildingGraphic(productionBuilding type, HexModel hm, Transform hexfieldClose, out GameObject productionGO) {
        string prefabPBString = GameController.instance.GetPrefabNameProductionBuilding(type);
        GameObject prefabPB = TownManager.instance.getPrefabPerName(prefabPBString);
        if (prefabPB != null) {
            Transform productionTransform = Instantiate(prefabPB, hexfieldClose).transform;
            TownManager.instance.SetTransformFromHexModel(productionTransform, hm, true, true);
            productionGO = productionTransform.gameObject;
            return true;
        }

        productionGO = null;
        return false;
    }

    /// <summary>
    /// Only active true does anything; false leaves the hex's buildings in place.
    /// </summary>
    public void SetProductionBuildingState(bool active, HexData hd, Transform parent) {
        if (active) {
            productionBuilding pboutput = productionBuilding.none;
            int fertility = -1;
            int resourceID = -1;
            // IDs 0 to 4 use the first fertility, 5 to 9 the second. Positions 0, 1 and 3 take
            // building1, building2 and building4 plus resource slot 0, 1 or 2; position 2 takes
            // building3 without resource; position 4 is random. Other IDs build nothing.
            switch (hd.hexID) {
                case 0:
                    pboutput = GameController.instance.fertilityData[town.GetFertilityFromNr(0)].building1;
                    fertility = 0;
                    resourceID = 0;
                    break;
                case 1:
                    pboutput = GameController.instance.fertilityData[town.GetFertilityFromNr(0)].building2;
                    fertility = 0;
                    resourceID = 1;
                    break;
                case 2:
                    pboutput = GameController.instance.fertilityData[town.GetFertilityFromNr(0)].building3;
                    fertility = 0;
                    break;
                case 3:
                    pboutput = GameController.instance.fertilityData[town.GetFertilityFromNr(0)].building4;
                    fertility = 0;
                    resourceID = 2;
                    break;
                case 4:
                    fertility = 0;
                    // Integer Random.Range excludes the upper bound, so the enum value is 9 to 17.
                    pboutput = (productionBuilding)Random.Range(9, 18);
                    break;
                case 5:
                    pboutput = GameController.instance.fertilityData[town.GetFertilityFromNr(1)].building1;
                    fertility = 1;
                    resourceID = 0;
                    break;
                case 6:
                    pboutput = GameController.instance.fertilityData[town.GetFertilityFromNr(1)].building2;
                    fertility = 1;
                    resourceID = 1;
                    break;
                case 7:
                    pboutput = GameController.instance.fertilityData[town.GetFertilityFromNr(1)].building3;
                    fertility = 1;
                    break;
                case 8:
                    pboutput = GameController.instance.fertilityData[town.GetFertilityFromNr(1)].building4;
                    fertility = 1;
                    resourceID = 2;
                    break;
                case 9:
                    fertility = 1;
                    pboutput = (productionBuilding)Random.Range(9, 18);
                    break;
            }

            if (pboutput != productionBuilding.none) {
                if (fertility == 0) {
                    // Production slots follow the three resource slots: hexID 7 gives 7 % 5 + 3 =
                    // 5 in fertility2. An occupied slot is kept, so a hex never builds twice.
                    if (townSimulation.fertility1[hd.hexID % 5 + 3] == null) {      // offset of 3 for production building positions
                        ProductionBuilding pb = townSimulation.BuildProduction(pboutput, hd.productionSlot
                            , parent, hd.hexID, true);
                        townSimulation.fertility1[hd.hexID % 5 + 3] = pb;
                    }
                }
                else {
                    if (townSimulation.fertility2[hd.hexID % 5 + 3] == null) {      // offset of 3 for production building positions
                        ProductionBuilding pb = townSimulation.BuildProduction(pboutput, hd.productionSlot
                            , parent, hd.hexID, true);
                        townSimulation.fertility2[hd.hexID % 5 + 3] = pb;
                    }
                }
            }

            // Placement comes from the list for the town's mapped fertility; a mapped value other
            // than 0, 1 or 2 leaves an empty HexModel.
            if (resourceID != -1) {
                HexModel hexmod = new HexModel();

                switch (town.MapFertility(fertility)) {
                    case 0:
                        hexmod = resourceBuildings1[resourceID];
                        break;
                    case 1:
                        hexmod = resourceBuildings2[resourceID];
                        break;
                    case 2:
                        hexmod = resourceBuildings3[resourceID];
                        break;
                }

                if (fertility == 0) {
                    // Resource slots are indexes 0 to 2 matching resourceID; an occupied slot is
                    // kept.
                    if (townSimulation.fertility1[resourceID] == null) {
                        ProductionBuilding rb = townSimulation.BuildProduction(town.GetResourceBuildingFromNr(fertility),
                            hexmod, transform, hd.hexID, false);
                        townSimulation.fertility1[resourceID] = rb;
                    }
                }
                else {
                    if (townSimulation.fertility2[resourceID] == null) {
                        ProductionBuilding rb = townSimulation.BuildProduction(town.GetResourceBuildingFromNr(fertility),
                            hexmod, transform, hd.hexID, false);
                        townSimulation.fertility2[resourceID] = rb;
                    }
                }
            }
        }
    }
}
