/*
 * Builds a runnable world for the game's scripts on the engine host and drives it with text
 * commands. Start resets the host, opens the prefs file, starts the in-process game server,
 * registers the level and camera prefabs under Addressables keys, prepares the player prefab, then
 * registers the Menu and Multiplayer scene builders and loads the first scene. Each builder
 * creates its scene's objects and fills their fields by name before any of them wakes. Command
 * turns one line into a click, typed text, a wait, or a client joining or leaving, then runs
 * frames so the scripts can react. Start must come first, because the builders read the address
 * and the prefab it stores.
 */
using System;
using System.Globalization;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Unity's part: the scenes and prefabs as the editor holds them, the game server stand-in, and the
/// player's commands handed on to the widgets.
/// </summary>
public static class Game
{
    /// <summary>Game time run after each command, so that Start and requests settle.</summary>
    const float SettleTime = 0.5f;
    /// <summary>
    /// Kept for BuildMenu, which runs only when the Menu scene loads, to give GameDataManager's
    /// ApiLink its base address.
    /// </summary>
    static string serverAddress;
    /// <summary>
    /// Kept for BuildMultiplayer, which hands it to that scene's NetworkManager.
    /// </summary>
    static GameObject playerPrefab;

    /// <summary>
    /// Returns the running server so that the caller can dispose it and stop its listener.
    /// </summary>
    public static GameServer.Server Start(string server, string prefs)
    {
        // Clears objects, coroutines, scenes, registered assets and time, so nothing from an
        // earlier Start carries into this world.
        Host.Reset();
        // Loaded before any scene, since GameDataManager.Awake in the Menu scene reads the stored
        // token.
        PlayerPrefs.Open(prefs);
        serverAddress = server;
        GameServer.Server gameServer = new GameServer.Server(server);
        GameObject level = Host.Prefab("Level");
        // The key "Level" is what the AssetReference given to StartMultiplayer in BuildMultiplayer
        // loads. The NetworkObject is added to the prefab so that every copy has one.
        Addressables.Register("Level", level.AddComponent<NetworkObject>().gameObject);
        Addressables.Register("CityCamera", CameraPrefab("CityCamera"));
        Addressables.Register("DesertCamera", CameraPrefab("DesertCamera"));
        playerPrefab = Host.Prefab("Player");
        playerPrefab.AddComponent<NetworkObject>();
        // Prefabs are made outside the scene, so these components do not wake here; each copy
        // wakes when it is instantiated. The two references name the camera keys registered just
        // above.
        PlayerCameraSetup cameraSetup = playerPrefab.AddComponent<PlayerCameraSetup>();
        cameraSetup.cityCameraPrefab = new AssetReferenceGameObject("CityCamera");
        cameraSetup.desertCameraPrefab = new AssetReferenceGameObject("DesertCamera");
        // Build indices follow the order of registration, so Menu is 0 and Multiplayer is 1.
        Host.AddScene("Menu", BuildMenu);
        Host.AddScene("Multiplayer", BuildMultiplayer);
        SceneManager.LoadScene(0);
        // Runs 5 frames (0.5 s at 0.1 s a frame), so the loaded scene's scripts get Start, Update
        // and their first requests before the first screen is printed.
        Host.Run(SettleTime);
        return gameServer;
    }

    /// <summary>Hands on one command, then runs frames; answers what was wrong, or null.</summary>
    public static string Command(string line)
    {
        // The split gives at most three parts, so typed text keeps its spaces: "type UsernameInput
        // Big Al" gives the field "Big Al". An empty line leaves one empty word and ends as an
        // unknown command.
        string[] words = line.Trim().Split(' ', 3);
        string answer = null;
        switch (words[0])
        {
            // Host.Find matches only objects that are active in the hierarchy, so a button on a
            // hidden panel is reported as missing. A button that is not interactable is reported
            // rather than clicked.
            case "click" when words.Length == 2:
                Button button = Host.Find(words[1])?.GetComponent<Button>();
                if (button == null) answer = "No active button " + words[1];
                else if (button.interactable) button.onClick.Invoke();
                else answer = words[1] + " is not interactable";
                break;
            case "type" when words.Length >= 2:
                TMP_InputField field = Host.Find(words[1])?.GetComponent<TMP_InputField>();
                if (field == null) answer = "No active input field " + words[1];
                else
                {
                    // With no text after the name, the field is cleared. The onSubmit call then
                    // acts as pressing Enter on the field.
                    field.text = words.Length == 3 ? words[2] : "";
                    field.onSubmit.Invoke(field.text);
                }
                break;
            // The invariant culture makes "1.5" parse the same under any locale. "wait 2" runs 20
            // frames, and anything under 0.05 still runs one frame. The early return skips the
            // settle time, so only the requested time passes.
            case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                Host.Run(seconds);
                return null;
            // The when clause covers both words, so "join abc" or a missing id falls through to
            // the default answer.
            case "join" or "leave" when words.Length == 2 && ulong.TryParse(words[1], out ulong clientId):
                // The client id comes straight from the command. Without a running server session,
                // nothing is changed.
                if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer) answer = "No network session is running";
                else if (words[0] == "join") NetworkManager.Singleton.ConnectClient(clientId);
                else NetworkManager.Singleton.DisconnectClient(clientId);
                break;
            default:
                answer = "Unknown command: " + line;
                break;
        }
        // Runs after every handled command, failed ones included, so the printed screen shows the
        // settled result.
        Host.Run(SettleTime);
        return answer;
    }

    /// <summary>
    /// The host calls this while it builds the scene. Objects made here wake only after the builder
    /// returns, so every field set through Serialize is in place before Awake and Start read it.
    /// </summary>
    static void BuildMenu()
    {
        Serialize(NewObject("GameDataManager").AddComponent<GameDataManager>().Link, "baseUrl", serverAddress);
        // The gear screen starts hidden and is also the only entry of loadingScreens, so
        // DisableAllLoadingScreens hides exactly that screen.
        GameObject loading = NewObject("LoadingCanvas"), gear = NewObject("GearLoadingScreen", loading, false);
        Serialize(loading.AddComponent<LoadingCanvas>(), "gearLoadingScreen", gear, "loadingScreens", new[] { gear });
        // The car names are the ids that SpawnManager.GetPlayerCars matches against the owned cars
        // from the server. Each car gets one CarStats per level, in the order given.
        Serialize(NewObject("SpawnManager").AddComponent<SpawnManager>(), "cars", new[]
        {
            NewCar("Falcon", Stats(20, 4, 30, 60), Stats(22.5f, 4.5f, 35, 72)),
            NewCar("Viper", Stats(25, 3.5f, 25, 50), Stats(27, 4, 28, 55)),
            NewCar("Titan", Stats(18, 3, 40, 80), Stats(19, 3.2f, 42, 90)),
        });
        GameObject garage = NewObject("Garage");
        // The field names must match MultiplayerGarage's own spelling, "G_handeling" included,
        // because Serialize looks them up by exact name.
        Serialize(garage.AddComponent<MultiplayerGarage>(), "G_CarImage", New<Image>("CarImage", garage),
            "G_topSpeed", New<Image>("TopSpeedBar", garage), "G_acceleration", New<Image>("AccelerationBar", garage),
            "G_handeling", New<Image>("HandlingBar", garage), "G_durability", New<Image>("DurabilityBar", garage),
            "t_Speed", New<TextMeshProUGUI>("SpeedText", garage), "t_Acceleration", New<TextMeshProUGUI>("AccelerationText", garage),
            "t_Handeling", New<TextMeshProUGUI>("HandlingText", garage), "t_Durability", New<TextMeshProUGUI>("DurabilityText", garage));

        // The panel starts inactive, so PlayerProfile and everything under the panel wake only
        // when ProfileButton shows it.
        GameObject panel = NewObject("ProfilePanel", null, false);
        PlayerProfile profile = panel.AddComponent<PlayerProfile>();
        NewButton("ProfileButton", null, () => panel.SetActive(true));
        GameObject tab = NewObject("Profile", panel), inbox = NewObject("Inbox", panel);
        UsernameEdit edit = New<UsernameEdit>("UsernameText", tab);
        // One text component serves both PlayerProfile and UsernameEdit, so a name set through
        // either one shows in the same place.
        profile.usernameText = edit.usernameText = edit.gameObject.AddComponent<TextMeshProUGUI>();
        edit.usernameInput = New<TMP_InputField>("UsernameInput", tab);
        edit.editButton = NewButton("EditButton", tab, null);
        edit.playerProfile = profile;
        profile.XPBar = New<Image>("XPBar", tab);
        // Sets PlayerProfile's private fields by name. The Save and Exit buttons are created
        // inside this call and wired to their handlers at once.
        Serialize(profile, "Profile", tab, "Inbox", inbox, "userIDText", New<TextMeshProUGUI>("UserIDText", tab),
            "lowerXPText", New<TextMeshProUGUI>("LowerXPText", tab), "upperXPText", New<TextMeshProUGUI>("UpperXPText", tab),
            "SaveButton", NewButton("SaveButton", tab, profile.SendUserName),
            "ExitButton", NewButton("ExitButton", panel, () => panel.SetActive(false)));
        NewButton("ProfileTabButton", panel, profile.Clicked_Profile);
        NewButton("InboxTabButton", panel, profile.Clicked_Inbox);
        NewButton("LogoutButton", panel, profile.Logout);

        GameObject shop = NewObject("Shop");
        ShopManager shopManager = shop.AddComponent<ShopManager>();
        // Only the coin shop canvas starts active; the gem and fuel canvases start hidden.
        Serialize(shopManager, "coinShopCanvas", NewObject("CoinShop", shop), "gemShopCanvas", NewObject("GemShop", shop, false),
            "fuelShopCanvas", NewObject("FuelShop", shop, false), "coinButton", NewButton("CoinButton", shop, shopManager.OnCoinButtonClicked));
        NewButton("GemButton", shop, shopManager.OnGemButtonClicked);
        NewButton("FuelButton", shop, shopManager.OnFuelButtonClicked);
        GameObject play = NewObject("PlayButton");
        // A click calls LoadNextScene on the StartMPScene component of the same object.
        play.AddComponent<Button>().onClick.AddListener(play.AddComponent<StartMPScene>().LoadNextScene);
    }

    /// <summary>
    /// Runs when the Multiplayer scene loads. By then the host has destroyed the Menu's root
    /// objects, except those marked to survive, such as the kept GameDataManager.
    /// </summary>
    static void BuildMultiplayer()
    {
        // Gives the NetworkManager the player prefab prepared in Start, with its NetworkObject and
        // camera setup.
        NewObject("NetworkManager").AddComponent<NetworkManager>().PlayerPrefab = playerPrefab;
        GameObject lobbyUI = NewObject("LobbyUI");
        Serialize(lobbyUI.AddComponent<LobbyUI>(), "playersReadyText", New<TextMeshProUGUI>("PlayersReadyText", lobbyUI),
            "countdownText", New<TextMeshProUGUI>("CountdownText", lobbyUI));
        // LobbySystem goes on an object that already carries a NetworkObject, since that component
        // is added first.
        New<NetworkObject>("LobbySystem", null).gameObject.AddComponent<LobbySystem>();
        // Its key matches the "Level" prefab registered in Start.
        Serialize(New<StartMultiplayer>("StartMultiplayer", null), "multiplayerLevelPrefab", new AssetReference("Level"));
        New<LobbyManager>("LobbyManager", null);
    }

    static GameObject CameraPrefab(string name)
    {
        GameObject prefab = Host.Prefab(name);
        // Copies of this prefab start with both the camera and the listener switched off.
        prefab.AddComponent<Camera>().enabled = false;
        prefab.AddComponent<AudioListener>().enabled = false;
        return prefab;
    }

    static Car NewCar(string name, params CarStats[] levels) =>
        new Car { name = name, carIcon = new Sprite { name = name }, carstatsHolder = new CarStatsHolder { level = levels } };

    static CarStats Stats(float topSpeed, float accleration, float handling, float maxHealth) =>
        new CarStats { topSpeed = topSpeed, accleration = accleration, handling = handling, maxHealth = maxHealth };

    /// <summary>
    /// With a null parent the object sits at the root, where the next scene load destroys it unless
    /// it is kept.
    /// </summary>
    static GameObject NewObject(string name, GameObject parent = null, bool active = true)
    {
        GameObject created = new(name);
        if (parent != null) created.transform.SetParent(parent.transform);
        created.SetActive(active);
        return created;
    }

    /// <summary>
    /// Adds the component to a fresh, active object; a null parent makes that object a root.
    /// </summary>
    static T New<T>(string name, GameObject parent) where T : Component, new() => NewObject(name, parent).AddComponent<T>();

    static Button NewButton(string name, GameObject parent, Action onClick)
    {
        Button created = New<Button>(name, parent);
        created.onClick.AddListener(onClick);
        return created;
    }

    /// <summary>Sets fields by name, private or public, as Unity's serializer does.</summary>
    static void Serialize(object target, params object[] fields)
    {
        // Fields come in name and value pairs, so ("baseUrl", address) sets baseUrl. A name that
        // the runtime type does not declare gives a null field and the call throws. A value of the
        // wrong type also throws.
        for (int i = 0; i < fields.Length; i += 2)
            target.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, fields[i + 1]);
    }
}
