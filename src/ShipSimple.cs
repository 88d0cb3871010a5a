/*
 * Animates a ship from its sails nav agent and holds no cargo, crew or convoy state. Each frame, a
 * positive desired velocity pushes the sail and flag cloth, shows the driving water effect and
 * sets the Drive and sail animations; a zero velocity reverses all of that. The sail animator is
 * cached in Start, so sail setting and striking in Update begin only after Start. Unlike Ship, it
 * writes the animator flags every frame instead of only on change, and it has a single flag cloth.
 */
using UnityEngine;
using UnityEngine.AI;

public class ShipSimple : MonoBehaviour {

    public Cloth sailsForward;
    public Cloth flaggs;
    /// <summary>
    /// Scales the nav agent velocity pushed into the sails, while the backward factor scales the
    /// opposite push on the flag. Left at zero, both leave only the random acceleration moving the
    /// cloth.
    /// </summary>
    public int sailsWindFactorForward;
    public int sailsWindFactorBackward;
    public GameObject WaterEffectStand;
    public GameObject WaterEffectDrive;
    public Material sailBaseMatFaction;
    public NavMeshAgent sailsNavAgent;
    public SkinnedMeshRenderer[] factionSailsMat;

    public Animator anim;
    private Animator animSails;

    // Use this for initialization
    void Start () {
        animSails = sailsForward.GetComponentInParent<Animator>();
    }
	
	// Update is called once per frame
	public void Update () {
        if (sailsNavAgent)
        {
            if (sailsNavAgent.desiredVelocity.magnitude > 0.0f)
            {
                if (sailsForward != null)
                {
                    sailsForward.externalAcceleration = sailsNavAgent.velocity * sailsWindFactorForward;
                    sailsForward.randomAcceleration = sailsNavAgent.velocity;                 
                }

                // The flag is pushed against the direction of movement, so it trails behind the
                // ship.
                if(flaggs != null)
                {
                    flaggs.externalAcceleration = -sailsNavAgent.velocity * sailsWindFactorBackward;
                    flaggs.randomAcceleration = -sailsNavAgent.velocity;
                }

                if (WaterEffectDrive != null)
                {
                    if (!WaterEffectDrive.activeSelf)
                    {
                        WaterEffectStand.SetActive(false);
                        WaterEffectDrive.SetActive(true);
                    }
                }

                if(anim != null)
                {
                    anim.SetBool("Drive", true);
                }

                if(animSails != null)
                {
                    SetSails();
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


                // The sails are zeroed only while a force is still set, but the flag is zeroed on
                // every stopped frame.
                if (sailsForward)
                {
                    if (sailsForward.externalAcceleration.magnitude > 0.0f)
                    {
                        sailsForward.externalAcceleration = Vector3.zero;
                        sailsForward.randomAcceleration = Vector3.zero;
                    }
                }

                if(flaggs != null)
                {
                    flaggs.externalAcceleration = Vector3.zero;
                    flaggs.randomAcceleration = Vector3.zero;
                }

                if(anim != null)
                {
                    anim.SetBool("Drive", false);
                }

                if (animSails != null)
                {
                    StrikeSails();
                }
            }
        }
	}

    /// <summary>
    /// Uses the same rule as Ship's version: materials that match the base faction material by name
    /// show the emblem in front and the normal texture behind, and all others show the normal
    /// texture on both sides. It does nothing without an emblem, sails or base material.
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

    public void SetSails()
    {
        // Looks up the sails' parent animator on every call and writes Strike only if one exists.
        if(sailsForward.GetComponentInParent<Animator>() != null)
        {
            sailsForward.GetComponentInParent<Animator>().SetBool("Strike", false);
        }     
    }

    public void StrikeSails()
    {
        if(sailsForward.GetComponentInParent<Animator>() != null)
        {
            sailsForward.GetComponentInParent<Animator>().SetBool("Strike", true);
        }
    }
}
