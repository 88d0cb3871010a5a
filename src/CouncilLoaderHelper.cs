/*
 * Loads council data from one text file holding three JSON documents separated by '|'. The
 * sections are, in order, the faction council list, the town council list and the council config,
 * each written into the matching ref argument.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class FactionCouncilHelper : SerializableNoMonoBehaviour {

    public factions Faction;    
    public BaseCouncil Council;

}


public class CouncilLoaderHelper {

    public void LoadCouncilData(string filePath, ref List<FactionCouncilData> factionCouncilsList_, ref List<TownCouncilData> townCouncilsList_, ref CouncilConfig councilConfig) {
        // Null lists become empty ones first, so a missing file still hands back empty lists;
        // councilConfig stays as passed in that case.
        if (factionCouncilsList_ == null) { factionCouncilsList_ = new List<FactionCouncilData>(); }
        if (townCouncilsList_ == null) { townCouncilsList_ = new List<TownCouncilData>(); }
        if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
        {
            var json = File.ReadAllText(filePath);
            // Parts 0, 1 and 2 are read by position. A '|' inside any JSON text shifts the
            // sections, and fewer than three parts throws an index exception.
            string[] factionTownlist= json.Split('|');
            factionCouncilsList_ = JsonConvert.DeserializeObject<List<FactionCouncilData>>(factionTownlist[0]);
            townCouncilsList_ = JsonConvert.DeserializeObject<List<TownCouncilData>>(factionTownlist[1]);

            councilConfig = JsonConvert.DeserializeObject<CouncilConfig>(factionTownlist[2]);

        }
        else
        {
            Debug.LogError("Filepath nicht gefunden");
        }
    }
}
