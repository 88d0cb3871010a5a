/*
 * Holds one chain a building can run, with costs, revenue and profit priced by ProductionBuilding
 * from a town market.
 */
using UnityEngine;

[System.Serializable]
public class ProductionData : SerializableNoMonoBehaviour
{
    public ProductionChain chain;
    public float[] costs; 
    public float[] costsForSingleItem;
    public float completeOutputRevenue;
    public float outputRevenueForSingleItem;
    public float totalProfit;
    public float monthsRemaining;
    public float monthsTotal;
}
