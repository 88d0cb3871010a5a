/*
 * Saved lists of missions that were triggered and missions that were read.
 */
using System.Collections.Generic;

public class MissionSerializationHelper : SerializableNoMonoBehaviour
{
	public List<Mission> _triggeredMissions = new List<Mission>();

	public List<Mission> _readMissions = new List<Mission>();
}
