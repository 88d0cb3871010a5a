/*
 * Holds a set of string keys and counts as locked while any key is held.
 */
using System.Collections.Generic;
using UnityEngine;

public class NamedLock
{
    private HashSet<string> locks = new HashSet<string>();

    public void Lock(string key)
    {
        // Locking the same key twice stores it once, so a single Unlock releases it.
        locks.Add(key);
    }

    public void Unlock(string key)
    {
        locks.Remove(key);
    }

    public bool IsLocked()
    {
        return locks.Count > 0;
    }

    public void UnlockAll()
    {
        locks.Clear();
    }
}
