/*
 * Keeps one ship's game state and its look: a four-slot cargo summary for the HUD, the captain,
 * the cargo hold, plague state and faction sail textures. Init must run before the ship is used,
 * because it creates the fallback captain, the name and the StorageRoomShip. It also caches the
 * sail animator, without which Update skips setting and striking sails. Each frame Update reads
 * the desired speed of the sails nav agent. From that speed it drives the Drive animation, the
 * Strike sail state, the cloth wind forces and the switch between standing and driving water
 * effects, while the hull copies the navigator object's pose. OnEnable arms one cannon model per
 * three cannons in shipData.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using UnityEngine.AI;

public class Ship : SerializableMonoBehaviour {

    private int updatesSinceCheck = 0;

    //DataContainer for HUD
    public string itemName1;
    /// <summary>
    /// UpdateInventoryStrings fills slots 1 to 4 in order; an unfilled slot holds an empty name and
    /// a count of zero.
    /// </summary>
    public int itemCount1;

    public string itemName2;
    public int itemCount2;

    public string itemName3;
    public int itemCount3;

    public string itemName4;
    public int itemCount4;

    public string mName;
    public int mMarines;

    private Individual captain;

    /// <summary>
    /// Multiplier on the nav agent velocity that is pushed into the sail cloth each frame while
    /// moving; the backward factor scales the opposite push on the flags.
    /// </summary>
    public int sailsWindFactorForward = 100;
    public int sailsWindFactorBackward = 10;
    public Individual defaultCaptain;

    private ZoomSelectable selectable;

    public BattleShip battleShip;
    public ShipData shipData;

    public GameObject[] cannonObjects;

    private SimpleZoomObject zoomObject;

    public StorageRoomShip storage;

    public string currentMarket;

    public economicAera area;

    public int daysToWait;

    public GameObject navigator;

    public NavMeshAgent navAgent;
    public NavMeshAgent sailsNavAgent;
    public Rigidbody rb;

    private Town nextTown;

    public bool hasPlague;
    public GameObject plagueParticles;

    public Cloth sailsForward;
    public Cloth[] flaggs;
    public GameObject WaterEffectDrive;
    public GameObject WaterEffectStand;
    public Material sailBaseMatFaction;
    public float moralIncreaseRemainder;

    public Animator anim;
    private Animator animSails;
    /// <summary>
    /// Last desired speed read from sailsNavAgent; it keeps its old value on frames where that
    /// agent is missing.
    /// </summary>
    private float navSpeed;

    public Town townToDock;

    public float shareOfSupplies;
    public int initialMoralWhenSuppliesStartedToRunOut;

    public Convoy realConvoy;
    public int numMonthsUntilPlagueIsHealed;

    public Individual Captain {
        get {
            return captain;
        }
        // Assigning null restores defaultCaptain, so after Init, Captain returns the fallback
        // captain instead of null.
        set {
            if (value == null)
            {
                captain = defaultCaptain;
            }
            else
            {
                captain = value;
            }
        }
    }

    /// <summary>
    /// Walks the player's known goods in list order and fills the HUD slots with those the hold
    /// contains, skipping known goods that are not aboard; a fifth match ends the loop. With two
    /// known goods aboard, slots 1 and 2 get their names and counts and slots 3 and 4 are cleared
    /// below.
    /// </summary>
    public void UpdateInventoryStrings()
    {
        bool first = false;
        bool second = false;
        bool third = false;
        bool fourth = false;

        foreach (goodId id in GameController.instance.ControlledPlayer.KnownGoods)
        {
            if (storage.storageRoom.ContainsKey(id))
            {
                if (!first)
                {                   
                    itemName1 = GameController.instance.mBaseGoods[id].mGoodNameID;
                    itemCount1 = storage.storageRoom[id].count;
                    first = true;
                }
                else if(!second)
                {
                    itemName2 = GameController.instance.mBaseGoods[id].mGoodNameID;
                    itemCount2 = storage.storageRoom[id].count;
                    second = true;                    
                }
                else if(!third)
                {
                    itemName3 = GameController.instance.mBaseGoods[id].mGoodNameID;
                    itemCount3 = storage.storageRoom[id].count;
                    third = true;                   
                }
                else if(!fourth)
                {
                    itemName4 = GameController.instance.mBaseGoods[id].mGoodNameID;
                    itemCount4 = storage.storageRoom[id].count;
                    fourth = true;
                }
                else
                {
                    break;
                }
            }

        }

        //clear unset values
        if (!fourth)
        {
            itemName4 = string.Empty;
            itemCount4 = 0;
        }

        if (!third)
        {
            itemName3 = string.Empty;
            itemCount3 = 0;
        }

        if (!second)
        {
            itemName2 = string.Empty;
            itemCount2 = 0;
        }

        if (!first)
        {
            itemName1 = string.Empty;
            itemCount1 = 0;
        }
    }

    public override void FinalizeSerializationFromSerializer(Serializer serializer) {
        base.FinalizeSerializationFromSerializer(serializer);
    }


    /// <summary>
    /// Infecting spawns the plague particle prefab as a child only when none exists, so repeated
    /// calls do not stack effects, and healing also resets the months-until-healed counter. Either
    /// way, the convoy's plague icon follows the flag.
    /// </summary>
    public void SetPlagueInfected(bool infected)
    {
        if (infected)
        {
            hasPlague = true;

            if (plagueParticles == null)
            {
                plagueParticles = Instantiate(TownManager.instance.getPrefabPerName(TownManager.instance.plaguePrefabName), this.transform);               
            }
        }
        else
        {           
            numMonthsUntilPlagueIsHealed = 0;
            hasPlague = false;
            if (plagueParticles != null)
            {
                // Unity treats a destroyed object as equal to null, so a later infection spawns a
                // fresh particle instance.
                Destroy(plagueParticles);
            }
        }

        realConvoy.ShowPlagueIcon(infected);
    }

    /// <summary>
    /// Needs realConvoy, its owner and shipData to be set, because the captain's faction, the ship
    /// name and the hold's weight and volume limits come from them. The ship's supply share starts
    /// at the full supply space.
    /// </summary>
    public void Init()
    {
        defaultCaptain = new Individual(true, new Location(this), null, null, true, factions._num);
        // just create some random captain individual
        defaultCaptain.age = 300;
        defaultCaptain.portraitID = 10;
        defaultCaptain.faction = realConvoy.owner.Data.Faction;
        defaultCaptain.jobMode = Jobmode.captain;

        Captain = defaultCaptain;
        if (realConvoy != null && realConvoy.owner != null)
        {
            mName = GameController.instance.GetShipNameFaction(realConvoy.owner.Data.Faction);
        }
        storage = new StorageRoomShip(this, shipData.maxStorageWeight, shipData.maxStorageVolume, realConvoy.owner);
        shareOfSupplies = shipData.supplySpace;

        // Until this runs, animSails is null and Update skips setting and striking the sails.
        animSails = sailsForward.GetComponentInParent<Animator>();
    }

    private void OnEnable() {
        ArmCannons();
    }

	// Use this for initialization
	void Start () {
        if(WaterEffectDrive)
        {
            WaterEffectDrive.SetActive(false);
        }

        if(WaterEffectStand)
        {
            WaterEffectStand.SetActive(true);
        }
    }

    private void ArmCannons()
    {
        // One armed cannon per three cannons, rounded down: 7 cannons arm the first 2 entries of
        // cannonObjects, which must hold at least that many.
        int warshipcannons = shipData.cannons / 3;
        if (warshipcannons > 0 && cannonObjects.Length > 0)
        {
            for (int i = 0; i < warshipcannons; ++i)
            {
                cannonObjects[i].GetComponent<Animator>().SetBool("armed", true);
            }
        }
    }

    public bool IsFlagShip()
    {
        return (realConvoy.FlagShip == this);
    }
	
	// Update is called once per frame
	public void Update () {
        if(sailsNavAgent != null)
        {
            navSpeed = sailsNavAgent.desiredVelocity.magnitude;
        }

        // Any positive desired speed counts as driving; the same test below chooses between
        // setting and striking the sails.
        if (anim != null)
        {
            if (navSpeed > 0.0f)
            {
                anim.SetBool("Drive", true);
            }
            else
            {
                anim.SetBool("Drive", false);
            }
        }

        if(animSails != null)
        {
            if (navSpeed > 0.0f)
            {
                SetSails();
            }else
            {
                StrikeSails();
            }
        }

        //more exact _SHIP_ movement
        if (navigator != null)
        {
            // The hull copies the navigator's position and rotation, so at the end of this Update
            // it sits exactly where the navigator is.
            this.transform.position = navigator.transform.position;
            this.transform.rotation = navigator.transform.rotation;
        }

        if(sailsNavAgent)
        {
            if (sailsNavAgent.desiredVelocity.magnitude > 0.0f)
            {
                if (sailsForward)
                {
                    // Sails are pushed along the agent velocity times the forward factor, and
                    // flags in the opposite direction times the backward factor. With the defaults
                    // of 100 and 10, the sails get ten times the flags' acceleration magnitude.
                    sailsForward.externalAcceleration = sailsNavAgent.velocity * sailsWindFactorForward;
                    sailsForward.randomAcceleration = sailsNavAgent.velocity;

                    if (flaggs.Length > 0)
                    {
                        foreach (Cloth flagg in flaggs)
                        {
                            flagg.externalAcceleration = -sailsNavAgent.velocity * sailsWindFactorBackward;
                            flagg.randomAcceleration = -sailsNavAgent.velocity;
                        }
                    }

                }
                if (WaterEffectDrive != null)
                {
                    // Effects switch only when the wanted one is inactive, so SetActive is not
                    // called on every frame of steady movement.
                    if (!WaterEffectDrive.activeSelf)
                    {
                        WaterEffectStand.SetActive(false);
                        WaterEffectDrive.SetActive(true);
                    }
                }

            }
            else
            {
                if (WaterEffectStand != null)
                {
                    if (!WaterEffectStand.activeSelf)
                    {
                        WaterEffectStand.SetActive(true);
                        WaterEffectDrive.SetActive(false);
                    }

                }

                if (sailsForward)
                {
                    // Zeroing only while a force is still set makes this a one-time reset after
                    // the ship stops.
                    if (sailsForward.externalAcceleration.magnitude > 0.0f)
                    {
                        sailsForward.externalAcceleration = Vector3.zero;
                        
                        if(flaggs.Length > 0)
                        {
                            foreach (Cloth flagg in flaggs)
                            {
                                flagg.externalAcceleration = Vector3.zero;
                            }
                        }

                    }
                }
            }
        }
	}

    /// <summary>
    /// Does nothing without an emblem, sails or base faction material. Materials whose name
    /// contains the base material's name show the emblem on the front and the normal texture on the
    /// back; all other materials show the normal texture on both sides. The contains test still
    /// matches after Unity appends its instance suffix to per-renderer material copies.
    /// </summary>
    public void SetFactioEmblems(Texture emblem, Texture normal)
    {
        if (emblem == null || sailsForward == null
            || sailBaseMatFaction == null)
        {
            return;
        }

        SkinnedMeshRenderer sailsMesh = sailsForward.GetComponent<SkinnedMeshRenderer>();

        for(int i = 0; i < sailsMesh.materials.Length; ++i)
        {
            if(sailsMesh.materials[i].name.Contains(sailBaseMatFaction.name))
            {
                sailsMesh.materials[i].SetTexture("_FrontAlbedo", emblem);
                sailsMesh.materials[i].SetTexture("_BackAlbedo", normal);
            }
            else
            {
                sailsMesh.materials[i].SetTexture("_FrontAlbedo", normal);
                sailsMesh.materials[i].SetTexture("_BackAlbedo", normal);
            }
        }
    }

    public void UpdateSailTexture()
    {
        // The clip value is the share of sails missing: with 3 of 4 sails it is 1 - 0.25 * 3 =
        // 0.25, and with no sails it is 1.
        float recumbency = 1f - 1f / shipData.maxSails * shipData.sails;

        SkinnedMeshRenderer mesh = sailsForward.GetComponent<SkinnedMeshRenderer>();
        mesh.material.SetFloat("_MaskClipValue", recumbency);
    }

    public void SetSails()
    {
        // Strike is written only when it differs, because Update calls this every frame while
        // moving.
        if (sailsForward.GetComponentInParent<Animator>().GetBool("Strike"))
        {
            sailsForward.GetComponentInParent<Animator>().SetBool("Strike", false);
        }
    }

    public void StrikeSails()
    {
        if(!sailsForward.GetComponentInParent<Animator>().GetBool("Strike"))
        {
            sailsForward.GetComponentInParent<Animator>().SetBool("Strike", true);
        }
    }
}
