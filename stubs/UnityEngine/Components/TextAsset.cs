// Stand-in of the Unity engine for headless runs: TextAsset (a text file shipped as an asset).
namespace UnityEngine
{
    public class TextAsset : Object
    {
        /// <summary>An empty text (what a placeholder asset is).</summary>
        public TextAsset() : this("") { }

        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }
}
