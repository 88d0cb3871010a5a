/*
 * Serialisable standing value with a fractional part and shared thresholds 20 and 80.
 */
using System;

using UnityEngine;

[System.Serializable]
public class StandingData
{
    public static int LOWER_THRESHOLD = 20;
    public static int UPPER_THRESHOLD = 80;

    public int Standing;
    public float SubStanding;

    public StandingData()
	{
	}

}
