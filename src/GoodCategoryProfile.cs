using System;

/// <summary>
/// Consumption of one good category at one market level, per quality, per populated hex and
/// month.
/// </summary>
[Serializable]
public class GoodCategoryProfile
{
    public goodCategory category;

    public float basicConsumption;
    public float plainConsumption;
    public float nobleConsumption;
    public float luxuryConsumption;
}
