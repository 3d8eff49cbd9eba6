/*
 * Runs xUnit checks against a modded game at build 4892, with the plugin installed once in the
 * static constructor before any test runs. The tests share the stubbed static fields, so each test
 * first sets or refreshes the value it asserts.
 */
#:package xunit.v3@3.2.2
#:project ../src/SteamBuildID.csproj
#:property PublishAot=false
using HarmonyLib;
using RoR2;
using RoR2.UI;
using Xunit;
using static RoR2.Networking.SteamLobbyFinder;
using static RoR2.SteamworksLobbyManager;

public class SteamBuildIdTests
{
    static SteamBuildIdTests()
    {
        RoR2Application.isModded = true;
        RoR2Application.steamAppBuildId = 4892;
        new SteamBuildID.SteamBuildId().Awake();
        new RoR2Application().OnLoad();
    }

    [Fact]
    public void SecondLoadHooksNothingAgain()
    {
        new RoR2Application().OnLoad();
        // A second OnLoad must still leave exactly one transpiler on OnLobbyChanged, so loading
        // twice does not hook the game again.
        Assert.Single(Harmony.GetPatchInfo(typeof(SteamworksLobbyManager).GetMethod("OnLobbyChanged")).Transpilers);
    }

    [Fact]
    public void OwnLobbyGetsBuildNumber()
    {
        OnLobbyChanged();
        Assert.Equal("4892", lobbyBuildId);
    }

    [Theory]
    [InlineData("MOD", true, false)]
    [InlineData("4892", true, true)]
    [InlineData("4000", false, false)]
    public void JoinsLobbiesOfEitherKind(string lobby, bool stays, bool connects)
    {
        lobbyBuildId = lobby;
        OnLobbyJoined(true);
        OnLobbyDataUpdated();
        Assert.Equal((stays, connects), (isInLobby, connectsToServer));
    }

    [Fact]
    public void LabelShowsBuildNumber()
    {
        var label = new SteamBuildIdLabel();
        label.Start();
        Assert.Equal("Steam Build ID 4892 / MOD", label.text);
    }

    [Fact]
    public void LobbySearchUsesBuildNumber()
    {
        RequestLobbyListRefresh();
        Assert.Equal("4892", buildIdFilter);
    }
}
