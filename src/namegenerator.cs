/*
 * Builds numbered localization keys for random first names by sex and for random family names.
 * Integer Random.Range excludes its upper bound, so the numbers run from 1 to 351, 1 to 250 and 1
 * to 615.
 */
using UnityEngine;

public class namegenerator {


	void Start () {
		
	}
	
	void Update () {
		
	}

    private string generatemalename()
    {
        int number = Random.Range(1, 352);
        string numberString;
        
        // Only male keys are zero-padded to two digits, so 7 gives id_firstname_male07.
        if(number < 10)
        {
            numberString = "0" + number;
        }
        else
        {
            numberString = "" + number;
        }

        return LocalizationManager.instance.GetLocalizedValue("id_firstname_male" + numberString);
    }

    private string generatefemalename()
    {
        int number = Random.Range(1, 251);

        return LocalizationManager.instance.GetLocalizedValue("id_firstname_female" + number);
    }

    public string generatename(bool male)
    {
        if (male)
        {
            return generatemalename();
        }
        else
        {
            return generatefemalename();
        }
    }

    public string generatefamilyname()
    {
        int number = Random.Range(1, 616);

        return LocalizationManager.instance.GetLocalizedValue("id_familyname" + number);
    }
}
