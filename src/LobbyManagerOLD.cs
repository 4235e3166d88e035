/*
 * Runs a lobby screen on Unity Lobby and Relay. After an anonymous sign-in, the player can create
 * a public lobby or pick one from a queried list, then sees the joined lobby's members and ready
 * flags, and the host can start the match. Creating a lobby makes this instance the Netcode host
 * through RelayManagerOLD and publishes the relay join code in the lobby's "JoinCode" entry;
 * joining reads that entry back and connects as a client. Once in a lobby, UpdateLobbyInfo polls
 * the service and redraws the player list, LobbyHeartbeat keeps a created lobby alive, and
 * UpdatePlayerReadyState writes this player's "ReadyState". StartGame marks the lobby as starting
 * and loads "GameScene" through Netcode's scene manager so connected clients follow.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using TMPro;
using System.Threading.Tasks;
using Solana.Unity.SDK;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;

using UnityEngine.SceneManagement;

public class LobbyManagerOLD : MonoBehaviour
{
    /// <summary>
    /// Capacity passed to CreateLobbyAsync; StartNetworkAsHost asks the relay for its own literal 4
    /// rather than reading this field, so changing one does not change the other.
    /// </summary>
    private int MAX_PLAYERS = 4;

    /// <summary>
    /// CreatePlayer rebuilds this before every create or join, so it carries the current username
    /// and a "NotReady" state; UpdatePlayerReadyState edits its ReadyState entry in place.
    /// </summary>
    public Player player;
    /// <summary>
    /// Set only when this instance creates a lobby; LobbyHeartbeat pings this id and stops once it
    /// changes. Joining another lobby leaves it untouched.
    /// </summary>
    public string lobbyId;
    private string username;

    /// <summary>
    /// Local mirror of this player's ready flag, reset to false on create and join and flipped by
    /// UpdatePlayerReadyState; it decides the ready button's text and sprite.
    /// </summary>
    private bool isReady = false;
    private bool isJoined = false;

    // GameObject, Prefab And Transfrom Variables
    [Space(10)]
    [Header ("Lobby List")]
    [SerializeField] private GameObject lobbyListContent;
    [SerializeField] private GameObject lobbyItemPrefab;

    [Space(10)]
    [Header("Joined Lobby")]
    [SerializeField] private GameObject joinedLobbyParent;
    [SerializeField] private GameObject playerItemPrefab;
    [SerializeField] private Transform playerListParent;
    [SerializeField] private TextMeshProUGUI lobbyNameText;
    [SerializeField] private Button startButton;

    [Space(10)]
    // Button Variables
    [SerializeField] private Button readyButton;
    [SerializeField] private Sprite readySprite;
    [SerializeField] private Sprite notReadySprite;

    [Space(10)]
    [Header("Relay Manager")]
    [SerializeField] private RelayManagerOLD relayManager;
    /// <summary>
    /// Lobby this instance is in, whether created or joined; polling, ready updates, host checks
    /// and relay setup all read it, and they do nothing useful while it is empty.
    /// </summary>
    private string joinedLobbyId;

    // Start is called before the first frame update
    async void Start()
    {
        // Get username from Web3AuthWallet
        var account = Web3.Instance.WalletBase as Web3AuthWallet;
        // The username is read only when the active wallet is a Web3AuthWallet; with any other
        // wallet, or none, it stays null.
        if (account != null)
        {
            username = account.userInfo.name;
            Debug.Log("Username: " + username);
        }
        
        // InitTialize Unity Services.
        await UnityServices.InitializeAsync();

        // Autehnticate Player.
        await AuthenticationService.Instance.SignInAnonymouslyAsync();
        // CreatePlayer reads AuthenticationService.Instance.PlayerId, so it must run after the
        // sign-in await above. Because Start is async void, an exception from initialization or
        // sign-in is not caught here, and the rest of the setup is skipped.
        Debug.Log("Signed in to Unity Services");

        // Create Player.
        CreatePlayer();

        //Initialize ready button
        InitializeReadyButton();

        // Button Listener
        if (readyButton != null)
        {
            // Clicks made before a lobby is joined are ignored by the empty joinedLobbyId check in
            // UpdatePlayerReadyState.
            Debug.Log("Ready button found, adding listener");
            readyButton.onClick.AddListener(UpdatePlayerReadyState);
        }
        else
        {
            Debug.LogError("Ready button is null! Check if it's assigned in the inspector.");
        }

        if (startButton != null)
        {
            // StartGame checks host status itself, so a click from a non-host only logs a warning.
            startButton.onClick.AddListener(StartGame);
        }
        else
        {
            Debug.LogError("Start button is null! Check if it's assigned in the inspector.");
        }
    }

    // Create Lobby
    public async void CreateLobby()
    {
        // Create Lobby.
        var options = new CreateLobbyOptions { 
            IsPrivate = false,
            Player = player, 
            Data = new Dictionary<string, DataObject>
            {
                {"JoinCode", new DataObject(
                    visibility: DataObject.VisibilityOptions.Public,
                    value: string.Empty
                )}
            }
        };

        try
        {   
            // Refresh player data and update options
            CreatePlayer();
            // The options above already hold a Player, but it is rebuilt here so the lobby is
            // created with the current username and a fresh "NotReady" state.
            options.Player = player;
            
            Debug.Log($"Creating lobby with player data: Name={player.Data["Name"]?.Value}, ReadyState={player.Data["ReadyState"]?.Value}");
            
            // The username doubles as the lobby name; the "JoinCode" entry starts empty and
            // StartNetworkAsHost fills it once the relay is up.
            Lobby createdLobby = await LobbyService.Instance.CreateLobbyAsync(username, MAX_PLAYERS, options);
            Debug.Log($"Lobby created: {createdLobby.Id}");
            lobbyId = createdLobby.Id;
            // Both ids must be set before StartNetworkAsHost, which writes the join code to
            // joinedLobbyId, and before LobbyHeartbeat, which captures lobbyId when it starts.
            joinedLobbyId = createdLobby.Id;
            
            // Start NetworkManager as Host immediately after creating lobby
            await StartNetworkAsHost();
            
            // StartNetworkAsHost catches its own exceptions, so the joined-lobby panel opens even
            // when the relay could not be started.
            joinedLobbyParent.SetActive(true);

            // Find looks only at direct children named "HostUI" and "JoinUI"; if a child is
            // missing, Find returns null and the call throws a NullReferenceException, which the
            // LobbyServiceException catch below does not handle.
            transform.Find("HostUI").gameObject.SetActive(false);
            transform.Find("JoinUI").gameObject.SetActive(false);
            // The local flag is reset to match the "NotReady" value CreatePlayer sent with the
            // lobby.
            isReady = false;
            InitializeReadyButton();

            lobbyNameText.text = createdLobby.Name;
            
            // Add a delay before updating lobby info to allow data to sync
            await Task.Delay(1000);
            // UpdateLobbyInfo is not awaited; it keeps polling in the background while CreateLobby
            // continues.
            UpdateLobbyInfo();

            // The heartbeat also runs unawaited, so CreateLobby returns right after starting it.
            LobbyHeartbeat();
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError($"Failed to create lobby: {e.Message}");
        }
    }

    // Show Lobbies
    public async void ShowLobbies()
    {
        // Nothing happens while the list container is hidden, so a refresh queries the service
        // only when the list is on screen.
        if (Application.isPlaying && lobbyListContent.activeInHierarchy)
        {
            try
            {
                // A default query with no filters; its results replace the whole current list.
                QueryResponse queryResponse = await LobbyService.Instance.QueryLobbiesAsync();
                
                // Clear existing lobbies
                foreach (Transform child in lobbyListContent.transform)
                {
                    // Destroy takes effect at the end of the frame, so old items are still
                    // children while new ones are added, but they are gone once the frame ends.
                    Destroy(child.gameObject);
                }
                
                // Create lobby items for each lobby
                foreach (Lobby lobby in queryResponse.Results)
                {
                    // The prefab needs "LobbyName" and "Players" children with TMP_Text and a
                    // Button on its root. Each iteration's lobby is a fresh variable, so every
                    // item's click joins its own lobby. A lobby with 2 of 4 players reads " 2/4".
                    GameObject lobbyItem = Instantiate(lobbyItemPrefab, lobbyListContent.transform);
                    
                    // Set lobby name
                    lobbyItem.transform.Find("LobbyName").GetComponent<TMP_Text>().text = lobby.Name;
                    
                    // Set player count
                    lobbyItem.transform.Find("Players").GetComponent<TMP_Text>().text = $" {lobby.Players.Count}/{lobby.MaxPlayers}";
                    
                    // Add join button functionality
                    lobbyItem.GetComponent<Button>().onClick.AddListener(() => JoinLobby(lobby.Id));
                }
            }
            catch (LobbyServiceException e)
            {
                // A rate limit is detected by finding "429" in the inner exception's message. On
                // any failure the old list stays, because clearing happens only after a successful
                // query.
                if (e.InnerException != null && e.InnerException.Message.Contains("429"))
                {
                    Debug.LogWarning("Rate limit hit while querying lobbies. Please wait before refreshing.");
                }
                else
                {
                    Debug.LogError($"Failed to query lobbies: {e.Message}");
                }
            }
            // The one-second wait runs after every query, whether it succeeded or failed.
            await Task.Delay(1000);
        }
    }

    // Lobby Heartbeat
    async void LobbyHeartbeat()
    {
        // Sends a ping every 15 seconds for the lobby it was started for, until this manager is
        // destroyed (the game scene has loaded) or a newly created lobby takes its place. A failed
        // ping is logged and the next one is still sent.
        string heartbeatLobbyId = lobbyId;
        while (this != null && lobbyId == heartbeatLobbyId)
        {
            try
            {
                await LobbyService.Instance.SendHeartbeatPingAsync(lobbyId);
            }
            catch (LobbyServiceException e)
            {
                Debug.LogWarning($"Heartbeat failed: {e.Message}");
            }
            // The loop condition is re-checked after each wait, so destroying the manager or
            // creating a new lobby stops the pings within about 15 seconds.
            await Task.Delay(15000);
        }
    }

    // Join Lobby
    public async void JoinLobby(string lobbyId)
    {
        // The lobbyId parameter hides the field of the same name, so joining sets only
        // joinedLobbyId, and this instance sends no heartbeat for a joined lobby.
        try
        {
            // Refresh player data
            CreatePlayer();
            
            Debug.Log($"Attempting to join lobby with player data: Name={player.Data["Name"]?.Value}, ReadyState={player.Data["ReadyState"]?.Value}");
            
            // The freshly built player is sent with the join, so other members see this player's
            // name and "NotReady" straight away.
            await LobbyService.Instance.JoinLobbyByIdAsync(lobbyId, new JoinLobbyByIdOptions{Player = player});
            Debug.Log($"Joined lobby: {lobbyId}");
            // This must be set before StartNetworkAsClient, which looks up the join code under
            // joinedLobbyId.
            joinedLobbyId = lobbyId;
            
            // Start NetworkManager as Client after joining lobby
            await StartNetworkAsClient();
            
            // StartNetworkAsClient swallows its own failures, including a missing join code, so
            // the lobby UI is shown even when no relay connection was made.
            joinedLobbyParent.SetActive(true);

            transform.Find("JoinUI").gameObject.SetActive(false);
            transform.Find("HostUI").gameObject.SetActive(false);
            isReady = false;
            InitializeReadyButton();
            // Starts the polling loop without waiting; unlike CreateLobby, there is no one-second
            // delay first.
            UpdateLobbyInfo();
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError($"Failed to join lobby: {e.Message}");
        }
    }

    // Create Player
    public void CreatePlayer()
    {
        // Each call builds a new Player instead of editing the old one, so every call resets
        // ReadyState to "NotReady" and drops any local change made by UpdatePlayerReadyState.
        Debug.Log($"Creating player with username: {username}");
        
        var username_data = new PlayerDataObject(
            visibility: PlayerDataObject.VisibilityOptions.Public,
            value: username
        );

        var readyState = new PlayerDataObject(
            visibility: PlayerDataObject.VisibilityOptions.Public,
            value: "NotReady"
        );

        // Both entries are public so every lobby member can read them; UpdateLobbyInfo and
        // AreAllPlayersReady read them back under the same "Name" and "ReadyState" keys. The id is
        // the signed-in player's, so this only works after sign-in.
        player = new Player(
            id: AuthenticationService.Instance.PlayerId,
            allocationId: null,
            connectionInfo: null,
            data: new Dictionary<string, PlayerDataObject>
            {
                {"Name", username_data},
                {"ReadyState", readyState}
            }
        );
        
        Debug.Log($"Player created with ID: {player.Id}");
        // Data was just assigned above, so this logging only echoes what was built.
        Debug.Log($"Player data null: {player.Data == null}");
        if (player.Data != null)
        {
            Debug.Log($"Player data keys: {string.Join(", ", player.Data.Keys)}");
            Debug.Log($"Name value: {player.Data["Name"]?.Value}");
            Debug.Log($"ReadyState value: {player.Data["ReadyState"]?.Value}");
        }
    }

    // Update Lobby Info
    public async void UpdateLobbyInfo()
    {
        Debug.Log("Updating Lobby Info");
        // Milliseconds between polls. Each rate-limit error doubles it up to 30000, and any
        // successful poll drops it back to 3000, giving waits of 3000, 6000, 12000, 24000, then
        // 30000.
        int retryDelay = 3000;

        while (Application.isPlaying)
        {
            // Checked on every pass, so clearing joinedLobbyId ends the loop; otherwise it runs
            // until play stops.
            if (string.IsNullOrEmpty(joinedLobbyId)) return;
            
            try
            {
                Lobby lobby = await LobbyService.Instance.GetLobbyAsync(joinedLobbyId);

                // Update Start button visibility based on host status
                if (AuthenticationService.Instance.PlayerId == lobby.HostId)
                {
                    // Only the lobby host sees the start button. The child is found by the name
                    // "StartButton" under the joined-lobby panel, separately from the startButton
                    // field.
                    joinedLobbyParent.transform.Find("StartButton").gameObject.SetActive(true);
                }
                else
                {
                    joinedLobbyParent.transform.Find("StartButton").gameObject.SetActive(false);
                }
                // Counts only entries whose value is exactly "Ready"; the count is used only in
                // the log line below.
                int readyCount = lobby.Players.Count(p => 
                    p.Data != null && 
                    p.Data.ContainsKey("ReadyState") && 
                    p.Data["ReadyState"] != null && 
                    p.Data["ReadyState"].Value == "Ready");
                Debug.Log($"Lobby Info Updated: {lobby.Name} - {lobby.Players.Count} players - {readyCount} ready");

                // Update lobby name
                lobbyNameText.text = lobby.Name;

                // Clear existing player items
                foreach (Transform child in playerListParent)
                {
                    // The whole player list is rebuilt on every poll rather than updated in place.
                    Destroy(child.gameObject);
                }

                // Create player items for each player in the lobby
                foreach (Player player in lobby.Players)
                {
                    GameObject playerItem = Instantiate(playerItemPrefab, playerListParent);
                    
                    // Debug player data
                    Debug.Log($"Player ID: {player.Id}");
                    Debug.Log($"Player Data is null: {player.Data == null}");
                    if (player.Data != null)
                    {
                        Debug.Log($"Player Data Keys: {string.Join(", ", player.Data.Keys)}");
                        foreach (var kvp in player.Data)
                        {
                            Debug.Log($"Key: {kvp.Key}, Value: {kvp.Value?.Value ?? "null"}");
                        }
                    }
                    
                    // Safely get player name and ready state
                    string playerName = "Unknown";
                    // Missing data, a missing key or an empty value all fall back to "Unknown";
                    // extra logging runs only when Data itself exists.
                    if (player.Data != null && 
                        player.Data.ContainsKey("Name") && 
                        player.Data["Name"] != null && 
                        !string.IsNullOrEmpty(player.Data["Name"]?.Value))
                    {
                        playerName = player.Data["Name"].Value;
                    }
                    else if (player.Data != null)
                    {
                        // Log more debugging info
                        bool containsNameKey = player.Data.ContainsKey("Name");
                        string nameValue = containsNameKey ? (player.Data["Name"]?.Value ?? "null") : "Key not found";
                        Debug.Log($"Name data issue - ContainsKey: {containsNameKey}, Value: {nameValue}");
                    }
                    
                    // Same fallback for the ready state: anything unreadable shows as "NotReady",
                    // while any non-empty value is shown as it is.
                    string readyState = "NotReady";
                    if (player.Data != null && 
                        player.Data.ContainsKey("ReadyState") && 
                        player.Data["ReadyState"] != null && 
                        !string.IsNullOrEmpty(player.Data["ReadyState"]?.Value))
                    {
                        readyState = player.Data["ReadyState"].Value;
                    }
                    
                    // The player item prefab needs "PlayerName" and "ReadyState" children with
                    // TMP_Text, and an Image on its root.
                    playerItem.transform.Find("PlayerName").GetComponent<TMP_Text>().text = playerName;
                    playerItem.transform.Find("ReadyState").GetComponent<TMP_Text>().text = readyState;
                    
                    // Change UI element based on ready state
                    if (readyState == "Ready")
                    {
                        // Only the exact string "Ready" gets the ready sprite; every other value,
                        // including unexpected ones, gets the not-ready sprite.
                        playerItem.GetComponent<Image>().sprite = readySprite;
                    }
                    else
                    {
                        playerItem.GetComponent<Image>().sprite = notReadySprite;
                    }
                }
                
                // A successful poll clears any backoff built up by earlier rate-limit errors.
                retryDelay = 3000;
            }
            catch (LobbyServiceException e)
            {
                if (e.InnerException != null && e.InnerException.Message.Contains("429"))
                {
                    // The logged delay is the value before doubling: a first 429 logs 3000, while
                    // the next wait is 6000.
                    Debug.LogWarning($"Rate limit hit, increasing delay to {retryDelay}ms");
                    retryDelay = Mathf.Min(retryDelay * 2, 30000);
                }
                else
                {
                    // Other errors keep the current delay, and the loop tries again after it.
                    Debug.LogError($"Failed to update lobby info: {e.Message}");
                }
            }
            
            await Task.Delay(retryDelay);
        }
    }

    /// <summary>
    /// Resets only the button's text and sprite to the not-ready look; it sends nothing to the
    /// lobby service and relies on the player having just been created as "NotReady". The button
    /// needs a TextMeshProUGUI child and an Image.
    /// </summary>
    private void InitializeReadyButton()
    {
        // Set initial tex of ready button
        readyButton.GetComponentInChildren<TextMeshProUGUI>().text = "NotReady";
        // Set initial image to not ready
        readyButton.GetComponent<Image>().sprite = notReadySprite;
    }

    // Update Player Ready State
    public async void UpdatePlayerReadyState()
    {
        // Log a message when the button is clicked
        Debug.Log("UpdatePlayerReadyState called!");
        
        // Clicks before creating or joining a lobby return here and leave isReady unchanged.
        if (string.IsNullOrEmpty(joinedLobbyId))
        {
            Debug.LogWarning("Cannot update ready state: Not in a lobby");
            return;
        }
    
        // Log the current state before toggling
        Debug.Log($"Current ready state: {isReady}, will toggle to: {!isReady}");
    
        // Toggle ready state
        isReady = !isReady;
        // These two strings must match what UpdateLobbyInfo and AreAllPlayersReady compare
        // against.
        string newReadyState = isReady ? "Ready" : "NotReady";

        try
        {
            // Update local player object
            player.Data["ReadyState"] = new PlayerDataObject(
                visibility: PlayerDataObject.VisibilityOptions.Public,
                value: newReadyState
            );
    
            // Only the ReadyState key is sent, so the player's Name entry on the service is left
            // as it is.
            await LobbyService.Instance.UpdatePlayerAsync(
                joinedLobbyId, 
                AuthenticationService.Instance.PlayerId,
                new UpdatePlayerOptions
                {
                    Data = new Dictionary<string, PlayerDataObject>
                    {
                        {"ReadyState", new PlayerDataObject(
                            visibility: PlayerDataObject.VisibilityOptions.Public,
                            value: newReadyState
                        )}
                    }
                }
            );
            
            // Update UI
            readyButton.GetComponentInChildren<TextMeshProUGUI>().text = newReadyState;
            // The button changes only after the service call succeeds, so a failed update leaves
            // the old text and sprite.
            readyButton.GetComponent<Image>().sprite = isReady ? readySprite : notReadySprite;
            
            Debug.Log($"Ready state successfully updated to: {newReadyState}");
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError($"Failed to update ready state: {e.Message}");
            // Revert the change in our local state if update failed
            isReady = !isReady;
            // Flipping isReady back makes the next click attempt the same change again.
            Debug.Log($"Reverted ready state back to: {isReady}");
        }
    }

    // Start the game
    public async void StartGame()
{
    // Host status and readiness each come from a separate lobby query before the update, so one
    // start costs three service calls.
    Debug.Log("Starting Game");

    // Check if current player is host
    if (AuthenticationService.Instance.PlayerId != await GetCurrentLobbyHostId())
    {
        // GetCurrentLobbyHostId returns an empty string when no lobby is joined or its query
        // fails, so in those cases a signed-in caller is treated as not the host.
        Debug.LogWarning("Only the host can start the game!");
        return; // Exit the method if not host
    }

    // Check if all players are ready
    bool allReady = await AreAllPlayersReady();
    // When not every player is ready, only a warning is logged and the start continues.
    if (!allReady)
    {
        Debug.LogWarning("Not all players are ready!");
    }
    
    try
    {
        // Sets "GameState" to "Starting" and clears "JoinCode" in one update, so a later
        // StartNetworkAsClient finds no code and does not connect.
        await LobbyService.Instance.UpdateLobbyAsync(
            joinedLobbyId, 
            new UpdateLobbyOptions
            {
                Data = new Dictionary<string, DataObject>
                {
                    {"GameState", new DataObject(
                        visibility: DataObject.VisibilityOptions.Public,
                        value: "Starting"
                    )},
                    // Reset join code to empty
                    {"JoinCode", new DataObject(
                        visibility: DataObject.VisibilityOptions.Public,
                        value: ""
                    )}
                }
            }
        );
        
        // Load game scene for all clients in the lobby
        LoadGameSceneForAllClients();
    }
    catch (LobbyServiceException e)
    {
        // The scene is not loaded in this case, because LoadGameSceneForAllClients is reached only
        // after the update succeeds.
        Debug.LogError($"Failed to start game: {e.Message}");
    }
}

    // Helper method to get the host ID
    private async Task<string> GetCurrentLobbyHostId()
    {
        // Runs its own lobby query on each call rather than reusing the latest poll.
        try
        {
            if (!string.IsNullOrEmpty(joinedLobbyId))
            {
                Lobby lobby = await LobbyService.Instance.GetLobbyAsync(joinedLobbyId);
                return lobby.HostId;
            }
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError($"Failed to get lobby host: {e.Message}");
        }
        // Reached when no lobby is joined or the query failed.
        return string.Empty;
    }

    // Helper method to check if all players are ready
    private async Task<bool> AreAllPlayersReady()
    {
        try
        {
            if (!string.IsNullOrEmpty(joinedLobbyId))
            {
                Lobby lobby = await LobbyService.Instance.GetLobbyAsync(joinedLobbyId);
                
                // Stops at the first player whose data, key or value is missing or not exactly
                // "Ready"; a lobby with no players would return true.
                foreach (Player player in lobby.Players)
                {
                    // Check if the player is not ready
                    if (player.Data == null || 
                        !player.Data.ContainsKey("ReadyState") || 
                        player.Data["ReadyState"]?.Value != "Ready")
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError($"Failed to check player ready states: {e.Message}");
        }
        
        // Being outside a lobby and a failed query both count as not ready.
        return false;
    }

    /// <summary>
    /// Start a new network connection as a lobby host
    /// </summary>
    private async Task StartNetworkAsHost()
    {
        Debug.Log("Starting NetworkManager as Host...");

        // Any exception, from the relay or from the lobby update, is caught and only logged, so
        // CreateLobby carries on as if hosting had started.
        try
        {
            // Start the host and get the join code
            string joinCode = await relayManager.StartHostWithRelay(4);
            Debug.Log($"Relay started with join code: {joinCode}");

            // Update the lobby with the relay join code
            await LobbyService.Instance.UpdateLobbyAsync(
                joinedLobbyId, 
                new UpdateLobbyOptions
                {
                    Data = new Dictionary<string, DataObject>
                    {
                        {"JoinCode", new DataObject(
                            visibility: DataObject.VisibilityOptions.Public,
                            value: joinCode
                        )}
                    }
                }
            );

            // Reached only after the join code is stored in the lobby, which is where joining
            // clients read it.
            Debug.Log("NetworkManager started as Host successfully");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Failed to start NetworkManager as Host: {e.Message}");
        }
    }

    /// <summary>
    /// Start a new network connection as a client joining an existing lobby
    /// </summary>
    private async Task StartNetworkAsClient()
    {
        Debug.Log("Starting NetworkManager as Client...");

        try
        {
            // Get the lobby to find the relay code
            Lobby lobby = await LobbyService.Instance.GetLobbyAsync(joinedLobbyId);
            
            // An empty JoinCode means the host has not stored its relay code yet, or StartGame has
            // cleared it; in either case no connection is attempted.
            if (lobby.Data.ContainsKey("JoinCode") && !string.IsNullOrEmpty(lobby.Data["JoinCode"].Value))
            {
                string joinCode = lobby.Data["JoinCode"].Value;
                Debug.Log($"Connecting to relay with join code: {joinCode}");
                
                // Join the relay using the join code
                await relayManager.StartClientWithRelay(joinCode);
                
                Debug.Log("NetworkManager started as Client successfully");
            }
            else
            {
                // Only logged; the lobby join has already succeeded, and JoinLobby goes on to show
                // the lobby.
                Debug.LogError("No join code found in lobby data!");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Failed to start NetworkManager as Client: {e.Message}");
        }
    }

    /// <summary>
    /// Loads the game scene for all clients in the lobby using network approach
    /// </summary>
    private void LoadGameSceneForAllClients()
    {
        Debug.Log("Loading GameScene for all clients...");
        
        // Get the NetworkManager singleton
        var networkManager = Unity.Netcode.NetworkManager.Singleton;
        
        // If we're the host, use network scene management
        if (networkManager != null && networkManager.IsHost && networkManager.SceneManager != null)
        {
            // networkManager.SceneManager is Netcode's scene manager, used only when this instance
            // is the host; the plain SceneManager calls below are Unity's own and load the scene
            // on this instance only.
            Debug.Log("Using NetworkManager to load scene for all clients");
            
            // Use NetworkManager's scene management for multiplayer
            // This ensures all clients transition together
            try
            {
                networkManager.SceneManager.LoadScene("GameScene", LoadSceneMode.Single);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Failed to load scene via NetworkManager: {e.Message}");
                
                // Fallback to regular scene loading if network scene loading fails
                Debug.Log("Falling back to regular SceneManager...");
                // The fallback loads GameScene only locally, so clients are not moved with it.
                SceneManager.LoadScene("GameScene");
            }
        }
        else
        {
            // Fallback to regular scene loading if network manager isn't available
            Debug.LogWarning("NetworkManager not available or not host, using fallback SceneManager");
            // Reached when there is no NetworkManager, this instance is not the host, or it has no
            // scene manager; the scene still loads locally.
            SceneManager.LoadScene("GameScene");
        }
    }
}
