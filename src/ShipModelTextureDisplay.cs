// NEW ICON SYSTEM
using UnityEngine;

public class ShipModelTextureDisplay : MonoBehaviour {

    /// <summary>
    /// Both arrays are indexed by the ship type's enum value, so they need one entry per type in
    /// enum order, each with a MenuShip component.
    /// </summary>
    public GameObject[] normalShips;
    public GameObject[] boardShips;

    /// <summary>
    /// Every model is hidden, then the one for the ship's type is shown. A null ship leaves all
    /// models hidden.
    /// </summary>
    public void DisplayShipTexture (Ship ship, bool showBattleShipModel = false) {

        

        foreach (GameObject g in normalShips)
        {
            g.SetActive(false);
        }
        foreach (GameObject g in boardShips)
        {
            g.SetActive(false);
        }

        
        
        if (ship != null)
        {
            if (showBattleShipModel == true)
            {
                int shipTypeIndex = (int)ship.shipData.type;
                boardShips[shipTypeIndex].SetActive(true);
                // The sail offset is 1 − sails/maxSails: full sails give 0, half sails give 0.5,
                // and no sails give 1.
                float fxTexOffset = 1.0f - (1.0f / ship.shipData.maxSails) * ship.shipData.sails;
                boardShips[shipTypeIndex].GetComponent<MenuShip>().UpdateSailTexture(fxTexOffset);
                boardShips[shipTypeIndex].GetComponent<MenuShip>().ArmCannons(ship.shipData.cannons);
            } else
            {
                int shipTypeIndex = (int)ship.shipData.type;
                
                normalShips[shipTypeIndex].SetActive(true);
                float fxTexOffset = 1.0f - (1.0f / ship.shipData.maxSails) * ship.shipData.sails;
                normalShips[shipTypeIndex].GetComponent<MenuShip>().UpdateSailTexture(fxTexOffset);
                // The normal model is armed with a third of the cannon count, while the battle
                // model gets all of them.
                normalShips[shipTypeIndex].GetComponent<MenuShip>().ArmCannons(ship.shipData.cannons/3);
            }
            
        }
        
    }
}
