// Stand-in of the Unity engine for headless runs: ScreenCapture, WWW (local files only) and Gizmos. Nothing is drawn.
using System;
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        // Nothing is rendered headless, so the captured screen is a blank image of the screen's size.
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(filename, CaptureScreenshotAsTexture().EncodeToPNG());
        }

        public static Texture2D CaptureScreenshotAsTexture()
        {
            return new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        }
    }

    // Reads the file at a file:// URL (or a plain path) at once; other URLs give no data.
    public class WWW
    {
        private readonly byte[] data;

        public WWW(string url)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile && File.Exists(uri.LocalPath)) data = File.ReadAllBytes(uri.LocalPath);
            }
            catch (UriFormatException)
            {
            }
        }

        public bool isDone => true;

        public void LoadImageIntoTexture(Texture2D texture)
        {
            if (data != null) ImageConversion.LoadImage(texture, data);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
