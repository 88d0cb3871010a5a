/// <summary>
/// The job a family member holds. Exactly five values from 0 to 4: they index the job cooldowns,
/// the job sprites and generalConfig.numMonthsBetweenSameJobAfterRecall. none is 0, so an unset
/// field means no job.
/// </summary>
public enum Jobmode
{
    none = 0,
    captain = 1,
    commercialAgent = 2,
    mayorCandidate = 3,
    mayor = 4
}
