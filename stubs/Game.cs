// Plain stand-ins for the game, its Steam client, Unity and BepInEx.
using System;
using System.Globalization;
#pragma warning disable CS9113
using UnityEngine;

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour { }

    public class BepInPlugin(string guid, string name, string version) : Attribute { }

    public class BepInDependency(string guid, BepInDependency.DependencyFlags flags) : Attribute
    {
        public enum DependencyFlags { HardDependency }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Unity's MonoBehaviour derives from Behaviour and is not meant to be created with new, but
    /// this empty stub has no base and can be.
    /// </summary>
    public class MonoBehaviour { }

    /// <summary>
    /// Log writes to standard output here, unlike Unity, whose Debug.Log writes to its console and
    /// player log.
    /// </summary>
    public static class Debug { public static void Log(object message) => Console.WriteLine(message); }
}

namespace Facepunch.Steamworks
{
    public class Client { public int BuildId; }
}

namespace RoR2
{
    public class RoR2Application : MonoBehaviour
    {
        public static bool isModded; // set by R2API
        public static int steamAppBuildId; // as Steam reports it
        public Facepunch.Steamworks.Client steamworksClient;

        public static string GetBuildId() => isModded ? "MOD" : TextSerialization.ToStringInvariant(steamAppBuildId);

        public void OnLoad() => On.RoR2.RoR2Application.hook(self => self.steamworksClient = new() { BuildId = steamAppBuildId }, this);
    }

    public static class TextSerialization
    {
        public static string ToStringInvariant(int value) => value.ToString(CultureInfo.InvariantCulture);
    }

    public class SteamworksLobbyManager
    {
        public static string lobbyBuildId; // the lobby's build_id
        public static bool isInLobby, connectsToServer;

        public static void OnLobbyChanged() => lobbyBuildId = RoR2Application.GetBuildId();

        public static void OnLobbyDataUpdated() => connectsToServer = RoR2Application.GetBuildId() == lobbyBuildId;

        public static void OnLobbyJoined(bool success) => isInLobby = RoR2Application.GetBuildId() != lobbyBuildId ? false : success;
    }
}

namespace RoR2.UI
{
    public class SteamBuildIdLabel : MonoBehaviour
    {
        public string text;

        public void Start() => text = "Steam Build ID " + RoR2Application.GetBuildId();
    }
}

namespace RoR2.Networking
{
    public class SteamLobbyFinder
    {
        public static string buildIdFilter;

        public static void RequestLobbyListRefresh() => buildIdFilter = RoR2Application.GetBuildId();
    }
}
