// Stands in for R2API, Steam, BepInEx, Unity and the game.
#:project ../src/SteamBuildID.csproj
#:property PublishAot=false
using RoR2;
using RoR2.UI;
using static RoR2.Networking.SteamLobbyFinder;
using static RoR2.SteamworksLobbyManager;

RoR2Application.isModded = true;
// args[0] is parsed as the Steam build number, so a missing or non-numeric argument throws before
// anything is hooked.
RoR2Application.steamAppBuildId = int.Parse(args[0]);
// Awake comes before OnLoad because the stubbed OnLoad runs whichever detour is registered at the
// moment it is called.
new SteamBuildID.SteamBuildId().Awake();
new RoR2Application().OnLoad();
var label = new SteamBuildIdLabel();
label.Start();
RequestLobbyListRefresh();
OnLobbyChanged();
Console.WriteLine($"{label.text}\nlobby search {buildIdFilter}\nown lobby {lobbyBuildId}");
// args[1] becomes the lobby's build_id, which OnLobbyJoined and OnLobbyDataUpdated compare with
// the game's own build id.
lobbyBuildId = args[1];
OnLobbyJoined(true);
OnLobbyDataUpdated();
Console.WriteLine($"lobby {args[1]}: stays {isInLobby}, connects {connectsToServer}");
