/*
 * Shows localized text on the sibling Text component and keeps the key and placeholder pairs, so
 * NotifyLanguageChange can re-apply them after a language switch.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LocalizedText : MonoBehaviour 
{

    public string key;
    public Dictionary<string, string> keyValues;
    private Text text;


    void Awake()
    {
        text = GetComponent<Text>();
    }

    public void SetColor(Color c)
    {
        // Relies on Awake having set text; it is null before then.
        text.color = c;
    }

	// Use this for initialization
	void Start () 
    {
        // Applies the key and pairs set in the inspector or before Start.
        SetNewKey(key, keyValues);
	}

    public void SetNewKey(string newKey)
    {
        SetNewKey(newKey, null);
    }

    public void SetNewKey(string newKey, System.Collections.Generic.Dictionary<string, string> keyValuePairs)
    {
        key = newKey;
        keyValues = keyValuePairs;
        string value = LocalizationManager.instance.GetLocalizedValue(key);
        if (keyValuePairs != null)
        {
            foreach (KeyValuePair<string, string> kvp in keyValuePairs)
            {
                value = value.Replace(kvp.Key, kvp.Value);    
            }
        }
        // SetNewKey can run on an object whose Awake has not run yet, such as an inactive one
        // reached by NotifyLanguageChange, so the Text is fetched here too.
        if (text == null)
        {
            text = GetComponent<Text>();
        }

        if (text != null)
        {
            text.text = value;
        }
    }

}
