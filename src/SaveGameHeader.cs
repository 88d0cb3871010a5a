using System;
using UnityEngine;

/// <summary>
/// Written whole at the start of every save file. The screenshot is not part of it: it follows
/// separately through SerializeTexture.
/// </summary>
[Serializable]
public class SaveGameHeader
{
    public int version;
    public string name;
    public string playerName;
    public DateTime ingameDate;
    public int portraitID;
    public bool male;
    public int age;
    [NonSerialized]
    public Texture2D texture;
}
