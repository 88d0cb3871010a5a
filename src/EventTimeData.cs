/*
 * Serializable record of six integer timing settings with no logic, so nothing here keeps the
 * minimum, current and maximum values in order.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class EventTimeData
{
	public int MinDuration
	{
		get; set;
	}

	public int MaxDuration
	{
		get; set;
	}

	public int CurrentDuration
	{
		get; set;
	}

	public int MinDurationUntilOccuring
	{
		get; set;
	}

	public int MaxDurationUntilOccuring
	{
		get; set;
	}

	public int SecondsToSpreadOneUnit
	{
		get; set;
	}
}
