/*
 * Serializable layout data for towns: each TownData holds the town's placement, hex fields,
 * docking positions, resource building placements for three fertility sets and crest position.
 * HexModel stores a named object's local position, uniform scale and rotation about Y.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class TownData {
    public HexModel townData;

    public HexModel graphicTotal;

    public List<HexData> hexFields;
    public List<HexModel> dockingPositions;

    public List<HexModel> resourceBuildings1;
    public List<HexModel> resourceBuildings2;
    public List<HexModel> resourceBuildings3;

    public HexModel crestPosition;
}

[Serializable]
public class HexData {
    public int hexID;
    public HexModel hexModel;
    public List<HexModel> graphicsClose;

    public bool hasProduction;
    public HexModel productionSlot;
}

[Serializable]
public class HexModel {
    public string name;
    public float xPos;
    public float yPos;
    public float zPos;
    public float scale;
    public float rotation;

    public HexModel() {

    }

    /// <summary>
    /// Only localScale.x and the Y euler angle are kept, so non-uniform scale and tilt on other
    /// axes are lost.
    /// </summary>
    public HexModel(Transform transform) {
        this.name = transform.name;
        this.xPos = transform.localPosition.x;
        this.yPos = transform.localPosition.y;
        this.zPos = transform.localPosition.z;
        this.scale = transform.localScale.x;
        this.rotation = transform.localEulerAngles.y;
    }

    /// <summary>
    /// Name is empty and scale 0, so only the position carries data.
    /// </summary>
    public HexModel(Vector3 position) {
        this.name = string.Empty;
        this.xPos = position.x;
        this.yPos = position.y;
        this.zPos = position.z;
        this.scale = 0;
        this.rotation = 0;
        
    }
}

[Serializable]
public class TownDataList : SerializableNoMonoBehaviour {
    public List<TownData> items;
}
