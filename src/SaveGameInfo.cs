using System;

/// <summary>
/// One save file found on disk: its header, full path and last write time.
/// </summary>
public class SaveGameInfo
{
    public SaveGameHeader header;
    public DateTime lastWriteTime;
    public string fileName;
}
