/// <summary>
/// Topic of a council session, saved in the session history.
/// </summary>
public enum ECouncilSessionTopic
{
    CST_LEADER_ELECTION
}
