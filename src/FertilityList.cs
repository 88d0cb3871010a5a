/*
 * Serializable wrapper that holds an array of FertilityContainer records.
 */
using System;

[Serializable]
public class FertilityList
{
    public FertilityContainer[] items;
}
