/*
 * Loads localized strings from semicolon-separated files in StreamingAssets and answers key
 * lookups. Each line holds a key in column 0 and one column per language; only the column at
 * currentLanguage is kept. A separate mapping file turns alias keys into target keys, and lookups
 * follow aliases until none applies. Setting CurrentLanguage to a new value reloads the texts.
 * LocalizationData and LocalizationItem are serializable key/value arrays.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

[Serializable]
public class LocalizationData
{
    public LocalizationItem[] items;
}

[Serializable]
public class LocalizationItem
{
    public string key;
    public string value;
}

public class LocalizationManager
{
    // Singleton
    public static LocalizationManager instance;

    private bool isReady = false;
    public const int languageCount = 2;
    public const string filename = "loca.txt";
    public const string additionalLocaFile = "additionalLoca.txt";
    public const string mappingFile = "locaMappings.txt";
    /// <summary>
    /// A column index into each loca line, where column 0 is the key. It starts at 0, which selects
    /// the key column itself until a language is set.
    /// </summary>
    private int currentLanguage; 
    private string missingTextString = "Localized text not found";

    public int CurrentLanguage {
        get {
            return currentLanguage;
        }
        set {
            // Only a change of value triggers a reload; assigning the current value does nothing.
            if (value != currentLanguage)
            {
				currentLanguage = value;
                LoadLocalizedText();
            }
        }
    }

    /// <summary>
    /// Returns a column index: 1 when the system language is German, 2 otherwise.
    /// </summary>
    public int GetDefaultLanguage()
    {
        if (Application.systemLanguage == SystemLanguage.German)
        {
            return 1;
        }
        return 2;
    }
    
    /// <summary>
    /// Maps key to text in the current language; mKeyMappings below maps alias key to target key.
    /// </summary>
    private Dictionary<string, string> mLocaTexts = new Dictionary<string, string>();
    private Dictionary<string, string> mKeyMappings = new Dictionary<string, string>();

    /// <summary>
    /// Use this method to (re)load all loca key values from all loca files.
    /// Only if this method was called at least once, the localization of a key is allowed.
    /// So if this was not called at least once GetLocalizedValue or IsReady will not return the proper values.
    /// </summary>
    public void LoadLocalizedText()
    {
        // Only the texts are cleared. mKeyMappings keeps its entries, so on a reload each mapping
        // line hits the duplicate-key catch and the earlier mapping stays.
        if (mLocaTexts.Count > 0)
        {
            mLocaTexts.Clear();
        }

        // Add keeps the first entry for a repeated key, so the main file wins over the additional
        // file. Mappings load last because their final check reads mLocaTexts.
        LoadLocalizedTextFromFile(filename);
        LoadLocalizedTextFromFile(additionalLocaFile);
        LoadMappingsFromFile(mappingFile);
           
        isReady = true;
    }

    /// <summary>
    /// Returns the localized value in the current language for this key.
    /// If there is no value with this key a missing text string is returned.
    /// </summary>
    public string GetLocalizedValue(string key)
    {
        // Handle mapping
        while (mKeyMappings.ContainsKey(key))
        {
            key = mKeyMappings[key];
        }

        // For example, a missing "id_x" yields "Localized text not found(id_x)".
        string result = missingTextString + "(" + key + ")";
        if (mLocaTexts.ContainsKey(key))
        {
            result = mLocaTexts[key];
        }
        else
        {
            Debug.Log ("LocalizationManager.GetLocalizedValue() key '" + key + "' not found.");
        }
        return result;
    }



    /// <returns>Returns true if the initial load of localization strings was performed. Otherwise false is returned.</returns>
    public bool IsReady()
    {
        return isReady;
    }



    void LoadLocalizedTextFromFile(string fileName)
    {
        string filePath = Path.Combine(Application.streamingAssetsPath, fileName);

        if (File.Exists(filePath))
        {
            string data = File.ReadAllText(filePath);
            // Splits on '\n' only, so on CRLF files the last column of each line keeps its
            // trailing '\r'; only the mapping loader strips it.
            string[] dataArray = data.Split("\n"[0]);

            for (int i = 0; i < dataArray.Length; i++ )
            {
                if (dataArray[i].Length > 0)
                {
                    string[] line = dataArray[i].Split(";"[0]);

                    // Lines with fewer than three fields or an empty key are skipped. Blank lines
                    // are skipped silently and others are logged.
                    if (line.Length < 3 || line[0] == string.Empty)
                    {
                        if (line[0] == string.Empty || line[0] == "\r" || line[0] == "\n")
                        {
                            continue;
                        }
                        else
                        {
                            Debug.Log("Kaputt + " + line[0]);
                            continue;
                        }
                    }
                    
                    // This runs outside the try, so every line with three or more fields must have
                    // a column at currentLanguage, or an index exception escapes. Literal "\n"
                    // sequences in the file become real newlines.
                    line[currentLanguage] = line[currentLanguage].Replace("\\n", "\n");
                    try
                    {
                        // A duplicate key throws here; the catch logs it and keeps the first
                        // value.
                        mLocaTexts.Add(line[0], line[currentLanguage]);

                        
                    }
                    catch (Exception)
                    {
                        Debug.Log("Double entry in loca.csv: " + line[0]);
                    }
                }
            }
        }
        else
        {
            Debug.LogError("Cannot find File");
        }
    }

    void LoadMappingsFromFile(string fileName)
    {
        string filePath = Path.Combine(Application.streamingAssetsPath, fileName);

        if (File.Exists(filePath))
        {
            string data = File.ReadAllText(filePath);
            string[] dataArray = data.Split("\n"[0]);

            for (int i = 0; i < dataArray.Length; i++)
            {
                if (dataArray[i].Length > 0)
                {
                    // Mapping lines must have exactly two fields, source;target. For example,
                    // "id_old ; id_new\r" becomes id_old → id_new after the stripping below.
                    string[] line = dataArray[i].Split(";"[0]);
                    
                    if (line.Length != 2)
                    {
                        continue;
                    }

                    if (line[0] == string.Empty || line[0] == "\r" || line[0] == "\n")
                    {
                        continue;
                    }

                    line[0] = line[0].Replace(" ", string.Empty);
                    line[1] = line[1].Replace("\r", string.Empty);
                    line[1] = line[1].Replace("\n", string.Empty);
                    line[1] = line[1].Replace(" ", string.Empty);
                    try
                    {
                        mKeyMappings.Add(line[0], line[1]);


                    }
                    catch (Exception)
                    {
                        Debug.Log("Double entry in loca.csv: " + line[0]);
                    }
                }
            }
        }
        else
        {
            Debug.LogError("Cannot find File");
        }

        // Diagnostic only: it logs each mapping whose target has no text. "SWAP" is logged when
        // the source key has text, and "NO MAPPING" when neither key has text. This runs even when
        // the mapping file is missing.
        foreach (KeyValuePair<string, string> kvp in mKeyMappings)
        {
            if (!mLocaTexts.ContainsKey(kvp.Value))
            {
                if (mLocaTexts.ContainsKey(kvp.Key))
                {
                    Debug.Log("********************** SWAP: " + kvp.Key + " AND " + kvp.Value);
                }
                else
                {
                    Debug.Log("********************** NO MAPPING FOR " + kvp.Key + "/" + kvp.Value);
                }
            }

        }
    }
}
