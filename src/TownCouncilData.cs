/*
 * Saved town council state, keyed by TownId; the constructor creates empty action and
 * session-history lists.
 */
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class TownCouncilData : BaseCouncilData
{
	public string TownId;

	public TownCouncilData()
	{
		AllActions = new List<CCouncilAction>(); 
	   SessionHistory = new List<CouncilSessionHistory>();
   }
}
