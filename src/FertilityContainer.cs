/*
 * Serializable record pairing a fertility value with one resource building and four more
 * production buildings.
 */
using System;

[Serializable]
public class FertilityContainer
{
    public fertility fertility;
    public productionBuilding resourceBuilding;
    public productionBuilding building1;
    public productionBuilding building2;
    public productionBuilding building3;
    public productionBuilding building4;
}
