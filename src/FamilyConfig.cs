/*
 * Holds the tuning values for the family simulation, grouped under inspector headers. Individual
 * reads majorityAge to decide adulthood. When a person is created or widowed, Individual draws
 * marriage, pregnancy and mourning values from the minMaxInt fields through GetRandom. Men draw
 * their marriage-search delay from a range, while women all start from the same fixed minimum.
 */
using UnityEngine;

[System.Serializable]
public class FamilyConfig
{
    [Header("General")]
    public int majorityAge;
    public float familyStandingChangePerTradedItemInHanseTown;
    public float familyStandingChangePerSoldMostNeededItemInHanseTown;
    [Header("Marriage")]
    public minMaxInt maleMarriageStartAge;
    public int femaleMinimumMarriageStartAge;
    public float probabilityToMarry;
    /// <summary>
    /// A value is drawn when a spouse dies and is stored as the survivor's mourningDuration.
    /// </summary>
    public minMaxInt mourningDuration;

    [Header("Pregnancy")]
    public float positivePregnancyProbabilityMultiplier;
    public float negativePregnancyProbabilityMultiplier;
    public minMaxInt pregnancyPauseCheck;
    /// <summary>
    /// Each woman draws a value once, at creation, and keeps it as Individual.infertilityAge.
    /// </summary>
    public minMaxInt maximumPregnancyAge;
    public ProbabilityToGetPregant[] probabilitiesToGetPregant;
    public int probabilityForTwins;

    [Header("Death")]
    public minMaxInt naturalDeath;
    public minMaxInt illnessDuration;
    public minMaxInt illnessProtectionTime;
    public ProbabilityToDie[] probabilitiesToDie;

    [Header("Traits")]
    public float inventiveMultiplier;
    public float simpleMindedMultiplier;

    public float efficientMultiplier;
    public float sluggishMultiplier;
    public int additionalNeatSlots;
    public int lessMessySlots;

    public float boldMultiplier;
    public float hesitantMultiplier;
    public int attentivePercentage;
    public int absentmindedPercentage;
    public int persistentPercentage;
    public int compliantPercentage;

    public float buoyantMultiplier;
    public float ailingMultiplier;

    public float charitableCostMultiplier;
    public float stingyCostMultiplier;
    public float righteousStandingMultiplier;
    public float mendaciousStandingMultiplier;

    [Header("PlayerFamily")]
    public int[] unmarriedMessage;
}
