using System;

/// <summary>
/// One entry per topic: the game month of the last session on it. A struct with these two fields
/// only, so an entry can be filled without new, and the default means "never" (month 0).
/// </summary>
[Serializable]
public struct CouncilSessionHistory
{
    public ECouncilSessionTopic sessionTopic;
    public int sessionMonth;
}
