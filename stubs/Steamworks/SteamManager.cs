// Stand-in of Steamworks.NET's SteamManager component for headless runs: the service counts as initialised.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized
    {
        get { return true; }
    }
}
