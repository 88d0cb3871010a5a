/*
 * Drives a menu ship model: a damage value feeds the sail material's clip value, and ArmCannons
 * sets the "armed" animator flag on the leading cannons.
 */
using UnityEngine;

public class MenuShip : MonoBehaviour {
    public GameObject sails;
    public GameObject[] cannonObjects;

   public void UpdateSailTexture(float damage) {
        if (sails != null)
        {
            sails.GetComponent<SkinnedMeshRenderer>().material.SetFloat("_MaskClipValue", damage);
        }
    }

	public void ArmCannons(int amount) {
		// The amount is clamped to Length - 1. With 4 cannons, 4 or more arms 3. An amount of 0 or
		// less leaves every animator as it was.
		if (amount >= cannonObjects.Length) {
			amount = cannonObjects.Length - 1;
		}

		if (amount > 0 && cannonObjects.Length > 0) {
			for (int n = 0; n < cannonObjects.Length; n++) {
				cannonObjects[n].GetComponent<Animator>().SetBool("armed", false);
			}
			for (int n = 0; n < amount; n++) {
				cannonObjects[n].GetComponent<Animator>().SetBool("armed", true);
			}
		}
	}
}
