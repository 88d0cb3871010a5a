using UnityEngine;

/// <summary>
/// Access to text files shipped as assets.
/// </summary>
public static class FileManager
{
    /// <summary>
    /// The text of the TextAsset under this Resources path, or an empty string when there is none.
    /// </summary>
    public static string GetTextAssetContent(string name)
    {
        TextAsset asset = Resources.Load(name, typeof(TextAsset)) as TextAsset;
        if (asset == null)
        {
            return string.Empty;
        }
        return asset.text;
    }
}
