using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using TMPro;

/// <summary>
/// Tracks alive players and the winner for the round, and restarts it. Only the server changes the
/// counts, and clients react through the value-changed callbacks.
/// </summary>
public class GlobalStateManager : NetworkBehaviour
{
    private static GlobalStateManager _instance;
    public static GlobalStateManager Instance
    {
        get
        {
            // Lazily finds or creates the instance. A created object only has an effect over the
            // network once it is spawned as a NetworkObject.
            if (_instance == null)
            {
                _instance = FindObjectOfType<GlobalStateManager>();
                if (_instance == null)
                {
                    GameObject go = new GameObject("GlobalStateManager");
                    _instance = go.AddComponent<GlobalStateManager>();
                }
            }
            return _instance;
        }
    }

    // The host's client id is 0, so "no winner" needs its own value
    private const ulong NoWinner = ulong.MaxValue;

    /// <summary>
    /// Set from the connected client count at spawn and at restart. Players joining later are not
    /// added.
    /// </summary>
    private NetworkVariable<int> alivePlayers = new NetworkVariable<int>(0);
    private NetworkVariable<ulong> winningPlayerId = new NetworkVariable<ulong>(NoWinner); // Track winner
    [SerializeField] private TextMeshProUGUI gameStateText;

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            // The first instance survives scene loads, so copies placed in reloaded scenes remove
            // themselves here.
            Destroy(gameObject);  // Ensure no duplicates
            return;
        }

        // Ensure the NetworkObject component exists
        if (!GetComponent<NetworkObject>())
        {
            gameObject.AddComponent<NetworkObject>();
        }
    }

    void Start()
    {
        // Ensure the text field is found
        if (gameStateText == null)
        {
            gameStateText = FindObjectOfType<TextMeshProUGUI>();
            if (gameStateText == null)
            {
                Debug.LogWarning("GameStateText not found in scene!");
            }
        }
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (IsServer)
        {
            // Count the number of joined players
            alivePlayers.Value = NetworkManager.Singleton.ConnectedClientsIds.Count;
        }

        // Subscribe to network variable changes
        alivePlayers.OnValueChanged += OnAlivePlayersChanged;
        winningPlayerId.OnValueChanged += OnWinningPlayerChanged;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        // Unsubscribe to prevent memory leaks
        alivePlayers.OnValueChanged -= OnAlivePlayersChanged;
        winningPlayerId.OnValueChanged -= OnWinningPlayerChanged;
    }

    public void PlayerDied(ulong playerId)
    {
        if (!IsServer) return;

        alivePlayers.Value--;

        // With two players, one death brings the count to 1. The loop then picks the first living
        // player, and if everyone died together it picks none and the round restarts without one.
        if (alivePlayers.Value <= 1)
        {
            // Find the last alive player and set them as winner
            foreach (ulong clientId in NetworkManager.Singleton.ConnectedClientsIds)
            {
                NetworkObject playerObj = NetworkManager.Singleton.SpawnManager.GetPlayerNetworkObject(clientId);
                if (playerObj != null)
                {
                    NetPlayer player = playerObj.GetComponent<NetPlayer>();
                    if (player != null && player.IsAlive())
                    {
                        // Changing this fires OnWinningPlayerChanged on every peer, which shows
                        // the text and starts the restart timer.
                        winningPlayerId.Value = clientId; // Announce winner
                        break;
                    }
                }
            }
            if (winningPlayerId.Value == NoWinner)
            {
                StartCoroutine(RestartGameAfterDelay(5.0f));
            }
        }
    }

    private void OnAlivePlayersChanged(int previous, int current)
    {
        UpdateGameStateText();
    }

    private void OnWinningPlayerChanged(ulong previous, ulong current)
    {
        if (current != NoWinner) // If there's a winner
        {
            if (gameStateText != null)
            {
                gameStateText.text = "Player " + current + " Wins!";
            }
            // Runs on every peer, but only the server's coroutine resets state, and clients merely
            // wait out the same delay.
            StartCoroutine(RestartGameAfterDelay(5.0f)); // Restart game after 5 seconds
        }
    }

    private void UpdateGameStateText()
    {
        if (gameStateText != null)
        {
            gameStateText.text = "Players Alive: " + alivePlayers.Value;
        }
    }

    private IEnumerator RestartGameAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (IsServer)
        {
            // Reset game state
            alivePlayers.Value = NetworkManager.Singleton.ConnectedClientsIds.Count;
            // Cleared before respawning so that the next death can set a winner again. Setting it
            // to NoWinner does not restart anything, because the handler ignores it.
            winningPlayerId.Value = NoWinner;

            // Respawn all players
            foreach (ulong clientId in NetworkManager.Singleton.ConnectedClientsIds)
            {
                NetworkObject playerObj = NetworkManager.Singleton.SpawnManager.GetPlayerNetworkObject(clientId);
                if (playerObj != null)
                {
                    NetPlayer player = playerObj.GetComponent<NetPlayer>();
                    if (player != null)
                    {
                        // Called from the server, so the request runs locally on the server for
                        // each player object.
                        player.RequestRespawnServerRpc();
                    }
                }
            }
        }
    }
    private void OnDestroy()
    {
        // Clears the static only when this instance is the singleton, so a duplicate being
        // destroyed does not drop the live one.
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
