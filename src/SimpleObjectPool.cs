using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances instead of destroying them. Each instance remembers its pool through
/// PooledObject, so it can only go back to the pool that made it.
/// </summary>
public class SimpleObjectPool : MonoBehaviour {
    public GameObject prefab;

    private Stack<GameObject> inactiveInstances = new Stack<GameObject>();

    public GameObject GetObject()
    {
        GameObject spawnedGameObject;

        // If there are inactive instances, take one from the stack and mark it as active
        if (inactiveInstances.Count > 0)
        {
            spawnedGameObject = inactiveInstances.Pop();
        }
        else
        {
            // Create a new instance of the prefab
            spawnedGameObject = Instantiate(prefab);

            // Attach a component that will remember where we spawned from
            PooledObject pooledObj = spawnedGameObject.AddComponent<PooledObject>();
            pooledObj.pool = this;

        }

        // Sets are tive if it isn't already
        spawnedGameObject.transform.SetParent(null);
        spawnedGameObject.SetActive(true);

        return spawnedGameObject;
    }

    public void ReturnObject(GameObject toReturn)
    {
        // Check whether the object being returned was spawned from a pool
        PooledObject pooledObject = toReturn.GetComponent<PooledObject>();

        // If so, mark it as inactive and put it on the stack.
        // If not, destroy the object normally (This is just some error handling)

        if (pooledObject != null && pooledObject.pool == this)
        {
            toReturn.transform.SetParent(this.transform);
            toReturn.SetActive(false);
            inactiveInstances.Push(toReturn);
        }
        else
        {
            Debug.LogWarning(toReturn.name + " was returned to a pool it wasn't spawned from! Destroying.");
            Destroy(toReturn);
        }
    }

}
