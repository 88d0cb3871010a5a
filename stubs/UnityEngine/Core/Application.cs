// Stand-in of the Unity engine for headless runs: Application.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // The StreamingAssets folder beside the program.
        public static string streamingAssetsPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");

        public static string persistentDataPath => EngineHost.PersistentDataPath;

        public static bool runInBackground { get; set; }

        public static SystemLanguage systemLanguage
            => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? SystemLanguage.German : SystemLanguage.English;

        // The host sees the request and stops running frames.
        public static void Quit() => EngineHost.QuitRequested = true;
    }
}
