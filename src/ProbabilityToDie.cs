/// <summary>
/// One row of FamilyConfig.probabilitiesToDie: from this age on, the chance in percent to die.
/// The rows must be sorted by ascending age.
/// </summary>
[System.Serializable]
public class ProbabilityToDie
{
    public int age;
    public float probabilityToDie;
}
