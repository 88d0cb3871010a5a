// Stand-in of the Unity engine for headless runs: Application.
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // The StreamingAssets folder beside the program (and this stand-in's assembly, also where a test runner loads it).
        public static string streamingAssetsPath => Path.Combine(Path.GetDirectoryName(typeof(Application).Assembly.Location), "StreamingAssets");

        public static string persistentDataPath => EngineHost.PersistentDataPath;

        public static bool runInBackground { get; set; }

        public static SystemLanguage systemLanguage
            => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? SystemLanguage.German : SystemLanguage.English;

        // The host sees the request and stops running frames.
        public static void Quit() => EngineHost.QuitRequested = true;
    }
}
