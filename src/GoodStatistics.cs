/*
 * Holds one statistics entry per cycle for a good, in a list ordered by insertion, and reads the
 * newest entries back. The last element is taken as the current cycle and the one before it as the
 * previous cycle, so entries must be appended in cycle order. Lookups by position walk backwards
 * from the end, and CleanupOldStatistics trims from the front.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class GoodStatistics
{
    private List<GoodStatisticData> monthlyStatistics; 

    public GoodStatistics()
    {
        this.monthlyStatistics = new List<GoodStatisticData>();
    }
    /// <summary>
    /// A newly created entry is appended with its month set to the cycle, so a later lookup for the same
    /// cycle finds it.
    /// </summary>
    public GoodStatisticData GetOrCreateDataForCycle(int cycle_)
    {
        GoodStatisticData data = monthlyStatistics.Find(f => f.month == cycle_);
        if (data != null)
        {
            return data;
        }
        else
        {
            GoodStatisticData tempData = new GoodStatisticData();
            tempData.month = cycle_;
            monthlyStatistics.Add(tempData);
            return tempData;
        }
    }
    /// <summary>
    /// Returns the last element, or null when no cycle has been recorded yet.
    /// </summary>
    public GoodStatisticData GetDataForCurrentCyle()
    {
        if (monthlyStatistics.Count == 0)
        {
            return null;
        }
        else
        {
            return monthlyStatistics[monthlyStatistics.Count - 1];
        }
    }
    public GoodStatisticData GetDataForPreviousCyle()
    {
        if (monthlyStatistics.Count <= 1)
        {
            return null;
        }
        else
        {
            return monthlyStatistics[monthlyStatistics.Count - 2];
        }
    }

    /// <summary>
    /// Sums up to numCycles_ entries, newest first, with GoodStatisticData's + operator;
    /// excludeCurrentCycle_ starts one before the last. Example: 5 entries, 3 cycles, excluding the
    /// current one, sums indices 3, 2 and 1. Shorter lists stop at index 0, and an empty list
    /// yields a fresh entry.
    /// </summary>
    public GoodStatisticData GetCumulatedDataForLastTimePeriod(int numCycles_, bool excludeCurrentCycle_ = false)
    {
        GoodStatisticData result = new GoodStatisticData();

        int testindex = excludeCurrentCycle_ ? (monthlyStatistics.Count - 2) : (monthlyStatistics.Count - 1);
        for (int i = testindex, j = 0; i >= 0 && j < numCycles_; i--, j++)
        {
            result += monthlyStatistics[i];
        }

        return result;
    }


    /// <summary>
    /// Same walk as above, but it returns the stored entries themselves, newest first, so index 0
    /// is the most recent cycle included. Changing them changes the history.
    /// </summary>
    public List<GoodStatisticData> GetDataForLastTimePeriod(int numCycles_, bool excludeCurrentCycle_)
    {
        List<GoodStatisticData> result = new List<GoodStatisticData>();

        int testindex = excludeCurrentCycle_ ? (monthlyStatistics.Count - 2) : (monthlyStatistics.Count - 1);
        for (int i = testindex, j = 0; i >= 0 && j < numCycles_; i--, j++)
        {
            result.Add(monthlyStatistics[i]);
        }

        return result;
    }


    public int GetCount()
    {
        return this.monthlyStatistics.Count;
    }


    /// <summary>
    /// Drops the oldest entries so that at most numPreserveCycles remain; for example, 14 entries
    /// with 12 preserved removes indices 0 and 1.
    /// </summary>
    public void CleanupOldStatistics(int numPreserveCycles)
    {
        int overhead = monthlyStatistics.Count - numPreserveCycles;
        if (overhead > 0)
        {
            monthlyStatistics.RemoveRange(0, overhead);
        }
    } 
}
