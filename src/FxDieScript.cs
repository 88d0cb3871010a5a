/*
 * Each time the object is enabled, it is destroyed after delay seconds, or deactivated after delay
 * seconds so it can be enabled again.
 */
using System.Collections;
using UnityEngine;

public class FxDieScript : MonoBehaviour
{
	public bool destroy = true; 
	public int delay = 1;
	
	void OnEnable ()
	{
		if (destroy)
			Destroy(gameObject, delay);       
       else
           StartCoroutine(Deactivate());
	}
    IEnumerator Deactivate()
    {
        yield return new WaitForSeconds(delay);
        gameObject.SetActive(false);
    }
}
