/// <summary>
/// One row of FamilyConfig.probabilitiesToGetPregant: from this number of children on, the chance
/// in percent to get pregnant. The rows must be sorted by ascending childNumber.
/// </summary>
[System.Serializable]
public class ProbabilityToGetPregant
{
    public int childNumber;
    public float probabilityToGetPregant;
}
