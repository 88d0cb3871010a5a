/*
 * Refers either to a town or to a ship: the constructor used sets inTown, and every accessor
 * branches on it. GetTown returns null for a ship location, and GetShip returns null for a town.
 * The parameterless constructor leaves inTown false and ship null. LocationName localizes the town
 * name but returns the ship's mName as it is.
 */
using UnityEngine;

public class Location : SerializableNoMonoBehaviourWithLocation
{
    private bool inTown;
    private Town town;
    private Ship ship;

    public Location()
    {

    }

    public Location(Town _town)
    {
        inTown = true;
        town = _town;
    }

    public Location(Ship _ship)
    {
        inTown = false;
        ship = _ship;
    }

    public Transform LocationTransform
    {
        get
        {
            if(inTown)
                return town.transform;
            else
                return ship.transform;
        }
    }
    
    public override Transform GetLocationTransform()
    {
        return LocationTransform;
    }

    public string LocationName
    {
        get
        {
            if (inTown)
                return LocalizationManager.instance.GetLocalizedValue(town.name);
            else
                return ship.mName;
        }
    }

    public Town GetTown()
    {
        return inTown ? town : null;
    }

    public Ship GetShip()
    {
        return inTown ? null : ship;
    }
}
