/*
 * Drives the whole game end to end under xUnit: each test calls Start to write a PlayerPrefs file
 * and launch the game with its own server, then issues text commands through Do and reads widgets
 * back by object name. Helpers read TMP text, image fill and button state, and ServerName reads
 * the username the server holds, so a test can check both the screen and what was sent. Tests run
 * one at a time because the host, scenes and singletons are shared statics.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One fresh world a test: example/'s scenes, the game server on a port of its own, PlayerPrefs in a temporary file.</summary>
public sealed class JobTests : IDisposable
{
    const string Token = "Token=seed-token-5b81c2";
    /// <summary>
    /// Static so every Start across all tests takes a new port, 5181 then 5182 and so on, and no
    /// server binds a port an earlier one used.
    /// </summary>
    static int port = 5181;
    readonly string prefs = Path.GetTempFileName();
    GameServer.Server server;

    /// <summary>
    /// Can be called twice in one test: it stops the previous server and rewrites the prefs before
    /// starting, giving a fresh world, as the lobby and camera tests do.
    /// </summary>
    void Start(string prefsText = Token + "\nSelectedMap=Desert")
    {
        server?.Dispose();
        File.WriteAllText(prefs, prefsText);
        server = Game.Start($"http://127.0.0.1:{port++}/", prefs);
    }

    public void Dispose()
    {
        server.Dispose();
        File.Delete(prefs);
    }

    static void Do(params string[] commands)
    {
        // Game.Command gives null when a command succeeds, so any other reply fails the test and
        // Assert.Null shows it.
        foreach (string command in commands) Assert.Null(Game.Command(command));
    }

    static string Text(string name) => Host.Find(name).GetComponent<TMP_Text>().text;
    /// <summary>
    /// Rounded to three decimals so fills compare equal to literals such as 0.8f.
    /// </summary>
    static float Fill(string name) => MathF.Round(Host.Find(name).GetComponent<Image>().fillAmount, 3);
    static bool Interactable(string name) => Host.Find(name).GetComponent<Button>().interactable;
    static bool ButtonsOn => Interactable("SaveButton") && Interactable("ExitButton");
    /// <summary>
    /// Relies on Host.Find giving null for the panel that is not shown.
    /// </summary>
    static bool OnProfileTab => Host.Find("Inbox") == null && Host.Find("Profile") != null;
    string ServerName => (string)server.Player["data"]["username"];

    [Fact]
    public void ShopTabsLeaveExactlyTheirPanelActive()
    {
        Start();
        foreach (string shop in new[] { "Gem", "Fuel", "Coin" })
        {
            Do($"click {shop}Button");
            // Where keeps the fixed order of the three names, so a second panel left open makes
            // the sequences differ.
            Assert.Equal(new[] { shop + "Shop" }, new[] { "CoinShop", "GemShop", "FuelShop" }.Where(p => Host.Find(p) != null));
        }
    }

    [Fact]
    public void PlayLoadsMultiplayerHostedWithTheLevelSpawned()
    {
        Start();
        Do("click PlayButton");
        Assert.Equal("Multiplayer", Host.SceneName);
        Assert.True(NetworkManager.Singleton.IsServer);
        Assert.True(Host.Find("Level(Clone)").GetComponent<NetworkObject>().IsSpawned);
    }

    [Fact]
    public void LobbyCountsDownAtFourStopsOnALeaveAndLoadsTheRace()
    {
        Start();
        // The host's own client 0 plus clients 1 to 3 make four players, which starts the
        // ten-second countdown.
        Do("click PlayButton", "join 1", "join 2", "join 3");
        Assert.Equal("Players Ready 4/4", Text("PlayersReadyText"));
        Assert.Equal("Starting in: 10", Text("CountdownText"));
        LobbySystem lobby = LobbySystem.Instance;
        GameObject level = Host.Find("Level(Clone)");
        // With one player gone, eleven seconds outlast the countdown, so the same lobby still
        // existing shows the count stopped instead of loading.
        Do("leave 3", "wait 11");
        Assert.Equal("Players Ready 3/4", Text("PlayersReadyText"));
        Assert.True(lobby != null && LobbySystem.Instance == lobby);

        // Rejoining starts the count again from 10, so nine seconds leave 1.
        Do("join 3", "wait 9");
        Assert.Equal("Starting in: 1", Text("CountdownText"));
        Do("wait 1");
        // Destroyed objects compare equal to null, so this shows the race scene replaced both the
        // old lobby and the old level.
        Assert.True(lobby == null && level == null);
        lobby = LobbySystem.Instance;
        Assert.True(lobby.GetComponent<NetworkObject>().IsSpawned);
        Assert.True(Host.Find("Level(Clone)").GetComponent<NetworkObject>().IsSpawned);
        // In the race scene, a lobby refilled for longer than the countdown loads nothing more.
        Do("leave 3", "join 3", "wait 11");
        Assert.True(lobby == LobbySystem.Instance);
    }

    [Fact]
    public void LobbyListKeepsOneEntryAPlayerAndRemovesItselfWhereNoServerRuns()
    {
        Start();
        Do("click PlayButton");
        // The same client id added twice still leaves one entry.
        LobbyManager.Instance.AddPlayerToLobby(7);
        LobbyManager.Instance.AddPlayerToLobby(7);
        Assert.Equal(new ulong[] { 7 }, LobbyManager.Instance.GetActivePlayers());
        LobbyManager.Instance.ClearLobby();
        Assert.Empty(LobbyManager.Instance.GetActivePlayers());

        Start();
        // This NetworkManager never starts a host, so IsServer stays false; the LobbyManager added
        // next must be gone once the host runs.
        new GameObject("NetworkManager").AddComponent<NetworkManager>();
        GameObject client = new GameObject("LobbyManager");
        client.AddComponent<LobbyManager>();
        Host.Run(0);
        Assert.Null(client.GetComponent<LobbyManager>());
    }

    [Fact]
    public void OnlyTheOwnedPlayerGetsTheSelectedMapsCamera()
    {
        Start();
        Do("click PlayButton", "join 1");
        // Client 0, the host, owns the player holding the selected map's camera; the next line
        // checks that the player of client 1 gets none.
        Assert.Contains("owner 0]\n  DesertCamera(Clone) [camera on at (0, 5, -10)]\n", Host.Screen());
        Assert.Single(Host.Screen().Split("Camera(Clone)").Skip(1));

        // With Moon selected the expected camera is CityCamera, not one named after the map.
        Start(Token + "\nSelectedMap=Moon");
        Do("click PlayButton");
        Assert.Contains("owner 0]\n  CityCamera(Clone) [camera on at (0, 5, -10)]\n", Host.Screen());
    }

    [Fact]
    public void GarageShowsTheFirstOwnedCarAtItsLevelOrDashesWhenEmpty()
    {
        Start();
        // Falcon at level 1: 22.5 top speed, 4.5 acceleration, 35 handling, 72 health.
        Assert.Equal(new[] { "162", "65", "35", "72" }, new[] { "SpeedText", "AccelerationText", "HandlingText", "DurabilityText" }.Select(Text));
        Assert.Equal(new[] { 0.8f, 0.9f, 0.7f, 0.8f }, new[] { "TopSpeedBar", "AccelerationBar", "HandlingBar", "DurabilityBar" }.Select(Fill));

        // Emptying the cars on the server and reloading scene 0 makes the garage read them again;
        // Host.Load acts at the next frame, hence one frame is run.
        server.Player["cars"] = new JsonArray();
        SceneManager.LoadScene(0);
        Host.Run(1);
        Assert.Equal("--", Text("SpeedText"));
        Assert.Equal(0, Fill("TopSpeedBar"));
        Assert.Equal(Color.black, Host.Find("CarImage").GetComponent<Image>().color);
    }

    [Fact]
    public void ProfileShowsThePlayerAndReopensOnTheProfileTab()
    {
        Start();
        Do("click ProfileButton");
        Assert.Equal(new[] { "Racer", "RC-1001", "100", "200" }, new[] { "UsernameText", "UserIDText", "LowerXPText", "UpperXPText" }.Select(Text));
        Assert.Equal(0.5f, Fill("XPBar"));
        Do("click InboxTabButton");
        Assert.False(OnProfileTab);
        Do("click ProfileTabButton");
        Assert.True(OnProfileTab);
        // Leaving while on the inbox tab and reopening the profile still shows the profile tab.
        Do("click InboxTabButton", "click ExitButton", "click ProfileButton");
        Assert.True(OnProfileTab);
    }

    [Fact]
    public void UsernameChangeIsSavedSentAndShownOrRefused()
    {
        Start();
        // Submitting the typed name writes it to prefs and sends it to the server at once, while
        // both buttons stay locked until the three-second wait ends.
        Do("click ProfileButton", "click EditButton", "type UsernameInput NewRacer");
        Assert.Contains("UserName=NewRacer", File.ReadAllLines(prefs));
        Assert.Equal("NewRacer", ServerName);
        Assert.False(Interactable("SaveButton") || Interactable("ExitButton"));
        Do("wait 3");
        Assert.Equal("NewRacer", GameDataManager.instance.DataHolder.data.username);
        Assert.True(ButtonsOn);
        Assert.Null(Host.Find("GearLoadingScreen"));

        // With a wrong token the server refuses the change, and the buttons must still come back
        // on.
        GameDataManager.instance.DataHolder.access_token = "wrong";
        Do("click EditButton", "type UsernameInput Impostor");
        Assert.Equal("NewRacer", ServerName);
        Assert.True(ButtonsOn);

        // Submitting an empty name leaves the buttons on.
        Do("click EditButton", "type UsernameInput");
        Assert.True(ButtonsOn);
    }

    [Fact]
    public void LogoutDeletesTheKeysHidesThePanelAndLoadsTheMenu()
    {
        string[] keys = { "Token", "UserName", "UserId", "UserProgressId", "WalletAddress" };
        // Writes the Token line and the value x for each of the other four keys, one per line.
        Start(string.Join("\n", keys.Select(k => k == "Token" ? Token : k + "=x")));
        GameObject garage = Host.Find("Garage");
        Do("click ProfileButton", "click LogoutButton");
        // Logout deletes every key, so the prefs file is left with no lines.
        Assert.Empty(File.ReadAllLines(prefs));
        Assert.False(PlayerProfile.instance.gameObject.activeSelf);
        // The garage captured before is destroyed and a new one is found, showing the menu scene
        // loaded again.
        Assert.True(garage == null && Host.Find("Garage") != null);
    }
}
