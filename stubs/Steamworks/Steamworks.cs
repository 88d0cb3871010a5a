// Stand-in of the Steamworks.NET sign-in/platform service for headless runs: always initialised and logged on; stats requests and stores answer at once through the registered callbacks.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
    }

    public struct UserAchievementStored_t
    {
    }

    /// <summary>A handler for one kind of service answer; it stays registered once created.</summary>
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private static readonly List<Callback<T>> s_Registered = new List<Callback<T>>();

        private readonly DispatchDelegate m_Func;

        private Callback(DispatchDelegate func)
        {
            m_Func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            s_Registered.Add(callback);
            return callback;
        }

        internal static void Dispatch(T param)
        {
            foreach (Callback<T> callback in s_Registered.ToArray())
                callback.m_Func(param);
        }
    }

    public static class SteamUtils
    {
        // Valve's public test app id; the stand-in runs as that app.
        private const uint AppId = 480;

        public static AppId_t GetAppID()
        {
            return new AppId_t(AppId);
        }
    }

    public static class SteamUser
    {
        public static bool BLoggedOn()
        {
            return true;
        }
    }

    public static class SteamUserStats
    {
        private static bool s_StatsReceived;

        private static readonly List<string> s_Achieved = new List<string>();

        // Unlocked since the last store; each is confirmed through Callback<UserAchievementStored_t> when stored.
        private static readonly List<string> s_Unstored = new List<string>();

        /// <summary>The achievements set so far, in the order they were first set.</summary>
        public static ReadOnlyCollection<string> Achieved { get; } = s_Achieved.AsReadOnly();

        /// <summary>Loads this user's stats; the answer arrives through Callback&lt;UserStatsReceived_t&gt;.</summary>
        public static bool RequestCurrentStats()
        {
            s_StatsReceived = true;
            Callback<UserStatsReceived_t>.Dispatch(new UserStatsReceived_t
            {
                m_nGameID = SteamUtils.GetAppID().m_AppId,
                m_eResult = EResult.k_EResultOK
            });
            return true;
        }

        /// <summary>Unlocks an achievement; false until the stats have been received.</summary>
        public static bool SetAchievement(string pchName)
        {
            if (!s_StatsReceived)
                return false;
            if (!s_Achieved.Contains(pchName))
            {
                s_Achieved.Add(pchName);
                s_Unstored.Add(pchName);
            }
            return true;
        }

        /// <summary>Uploads the stats; the answer arrives through Callback&lt;UserStatsStored_t&gt;.</summary>
        public static bool StoreStats()
        {
            if (!s_StatsReceived)
                return false;
            string[] stored = s_Unstored.ToArray();
            s_Unstored.Clear();
            Callback<UserStatsStored_t>.Dispatch(new UserStatsStored_t());
            foreach (string name in stored)
                Callback<UserAchievementStored_t>.Dispatch(new UserAchievementStored_t());
            return true;
        }
    }
}
