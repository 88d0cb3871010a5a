using Steamworks;
using UnityEngine;

public class Achievements : MonoBehaviour {

    
    public static Achievements instance;

    private Callback<UserStatsReceived_t> callbackStatsReceived; // Callback that gets called when Steam returns the stats on start

    // Use this for initialization
    void Start () {

        // Sets up Steam Callbacks
        if (!SteamManager.Initialized) { Debug.Log("Not initialized"); }
        // The callbacks are registered before RequestStats so that the stats reply has a handler
        // when it arrives.
        callbackStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        callbackStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        callbackAchievementsStored = Callback<UserAchievementStored_t>.Create(OnAchievementsStored);

        // Sends request for user stats to Steam
        if (!RequestStats()) { Debug.Log("Stats not requested"); }

        // Set only at the end of Start, so code that runs earlier sees a null instance.
        instance = this;
    }

    // Sends a request to Steam for user stats
    public bool RequestStats()
    {
        if (!SteamManager.Initialized) { Debug.Log("Not initialized"); return false; }
        if (!SteamUser.BLoggedOn()) { Debug.Log("Not logged in"); return false; }

        return SteamUserStats.RequestCurrentStats();
    }

    // Setter for choosing what achievement is awarded to the player
    public bool SetAchievement(string id)
    {
        // This stays false until Steam reports the stats for this app, so achievements set before
        // that are dropped and the call returns false.
        if (initialized)
        {
            SteamUserStats.SetAchievement(id);
            // StoreStats only reports whether the upload request was sent; the outcome arrives
            // later in OnUserStatsStored.
            bool achievement_succesfull = SteamUserStats.StoreStats();
            return achievement_succesfull;
        }

        return false;
    }

    // Callback from Steam upon recieving User Stats
    private bool initialized = false;

    /// <summary>
    /// This is the only place initialized becomes true, and it happens only for a successful result
    /// for this app ID.
    /// </summary>
    private void OnUserStatsReceived(UserStatsReceived_t callback)
    {
        // Ensure it's for us
        if (SteamUtils.GetAppID().m_AppId == callback.m_nGameID && callback.m_eResult == EResult.k_EResultOK)
        {
            initialized = true;
        }
    }

    private Callback<UserStatsStored_t> callbackStatsStored;
    private Callback<UserAchievementStored_t> callbackAchievementsStored;

    private void OnUserStatsStored(UserStatsStored_t callback)
    {
        Debug.Log("Stats stored");
    }

    private void OnAchievementsStored(UserAchievementStored_t callback)
    {
        Debug.Log("Achievement stored");
    }
}
