/*
 * Server-side spawner that places one player object per connected client at tagged spawn points.
 * When the network object spawns on the server, it collects the tagged transforms, hooks the
 * connect and disconnect callbacks, and spawns players for clients that are already connected,
 * including the host. Three collections hold the state: the point list, a parallel list of
 * occupied flags with the same indices, and a map from each client id to the index it holds.
 * Spawning claims an index and records it, and disconnecting releases it. The gizmos and the
 * status log read the same state for debugging.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections.Generic;
using System.Linq;

public class PlayerSpawnManager : NetworkBehaviour
{
    [Header("Spawn Settings")]
    public GameObject playerPrefab;
    /// <summary>
    /// The tag is looked up with FindGameObjectsWithTag both at initialization and in the editor
    /// gizmos, so every spawn point object must carry it.
    /// </summary>
    public string spawnPointTag = "Spawn";
    
    [Header("Debug")]
    public bool showSpawnGizmos = true;
    
    // Server-only data
    private List<Transform> spawnPoints = new List<Transform>();
    /// <summary>
    /// Kept parallel to spawnPoints: entry i tells whether point i is claimed, so both lists are
    /// cleared and filled together.
    /// </summary>
    private List<bool> spawnPointsOccupied = new List<bool>();
    /// <summary>
    /// Maps a client id to the spawn index it claimed; a key being present is also what marks a
    /// client as already spawned.
    /// </summary>
    private Dictionary<ulong, int> playerSpawnAssignments = new Dictionary<ulong, int>();
    
    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            Debug.Log("PlayerSpawnManager: Initializing spawn system");
            // Points are collected before the spawn loop below, because
            // SpawnPlayerAtAvailablePoint refuses to spawn while the list is empty.
            InitializeSpawnPoints();
            
            // Subscribe to client connection events
            NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
            NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnected;
            
            // Spawn for currently connected clients (including host)
            foreach (var clientId in NetworkManager.Singleton.ConnectedClientsList.Select(c => c.ClientId))
            {
                // Covers clients connected before the callbacks were hooked; a second call for the
                // same client is ignored by the assignment check in SpawnPlayerAtAvailablePoint.
                SpawnPlayerAtAvailablePoint(clientId);
            }
        }
    }
    
    public override void OnNetworkDespawn()
    {
        if (IsServer)
        {
            // Removes the same handlers added on spawn, so a despawned manager stops reacting to
            // connections.
            NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnected;
            NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnected;
        }
    }
    
    private void InitializeSpawnPoints()
    {
        // Find all spawn points with the specified tag
        GameObject[] spawnObjects = GameObject.FindGameObjectsWithTag(spawnPointTag);
        
        // With no tagged objects the lists keep what they held, so on a first call they stay empty
        // and every later spawn attempt logs an error and returns.
        if (spawnObjects.Length == 0)
        {
            Debug.LogError($"No spawn points found with tag '{spawnPointTag}'! Please create GameObjects with this tag.");
            return;
        }
        
        spawnPoints.Clear();
        spawnPointsOccupied.Clear();
        
        foreach (GameObject spawnObj in spawnObjects)
        {
            spawnPoints.Add(spawnObj.transform);
            spawnPointsOccupied.Add(false);
        }
        
        Debug.Log($"Found {spawnPoints.Count} spawn points");
        for (int i = 0; i < spawnPoints.Count; i++)
        {
            Debug.Log($"Spawn Point {i}: {spawnPoints[i].position}");
        }
    }
    
    private void OnClientConnected(ulong clientId)
    {
        if (IsServer)
        {
            Debug.Log($"Client {clientId} connected, spawning player");
            SpawnPlayerAtAvailablePoint(clientId);
        }
    }
    
    private void OnClientDisconnected(ulong clientId)
    {
        if (IsServer)
        {
            Debug.Log($"Client {clientId} disconnected");
            FreeSpawnPoint(clientId);
        }
    }
    
    /// <summary>
    /// Claims a point and spawns the prefab as the client's player object. Example: with three
    /// points and point 0 taken, GetAvailableSpawnPoint returns 1, index 1 is flagged and mapped to
    /// the client, and the prefab is placed at that transform's position and rotation.
    /// </summary>
    private void SpawnPlayerAtAvailablePoint(ulong clientId)
    {
        if (spawnPoints.Count == 0)
        {
            Debug.LogError("No spawn points available!");
            return;
        }
        
        // Check if this player already has a spawn point assigned
        if (playerSpawnAssignments.ContainsKey(clientId))
        {
            Debug.Log($"Player {clientId} already spawned");
            return;
        }
        
        // Find an available spawn point
        int availableSpawnIndex = GetAvailableSpawnPoint();
        
        if (availableSpawnIndex == -1)
        {
            Debug.LogWarning("All spawn points occupied! Using random spawn point.");
            // When every flag is set, a random index from 0 to Count-1 is reused, so two players
            // can share one point.
            availableSpawnIndex = Random.Range(0, spawnPoints.Count);
        }
        
        // Mark spawn point as occupied and assign to player
        spawnPointsOccupied[availableSpawnIndex] = true;
        playerSpawnAssignments[clientId] = availableSpawnIndex;
        
        // Get spawn position
        Vector3 spawnPosition = spawnPoints[availableSpawnIndex].position;
        Quaternion spawnRotation = spawnPoints[availableSpawnIndex].rotation;
        
        Debug.Log($"Spawning player {clientId} at spawn point {availableSpawnIndex} - Position: {spawnPosition}");
        
        // Spawn the player
        GameObject playerObject = Instantiate(playerPrefab, spawnPosition, spawnRotation);
        
        NetworkObject networkObject = playerObject.GetComponent<NetworkObject>();
        if (networkObject != null)
        {
            networkObject.SpawnAsPlayerObject(clientId);
        }
        else
        {
            Debug.LogError("Player prefab doesn't have a NetworkObject component!");
            Destroy(playerObject);
            // Releases the index claimed above, so a failed spawn leaves neither the flag nor the
            // assignment behind.
            FreeSpawnPoint(clientId);
        }
    }
    
    /// <summary>
    /// Linear scan that returns the lowest free index, or -1 when every point is flagged; freed low
    /// indices are handed out again first.
    /// </summary>
    private int GetAvailableSpawnPoint()
    {
        for (int i = 0; i < spawnPointsOccupied.Count; i++)
        {
            if (!spawnPointsOccupied[i])
            {
                return i;
            }
        }
        return -1; // No available spawn points
    }
    
    /// <summary>
    /// Does nothing for a client with no recorded assignment, so repeated frees for the same id
    /// have no effect.
    /// </summary>
    private void FreeSpawnPoint(ulong clientId)
    {
        if (playerSpawnAssignments.ContainsKey(clientId))
        {
            int spawnIndex = playerSpawnAssignments[clientId];
            spawnPointsOccupied[spawnIndex] = false;
            playerSpawnAssignments.Remove(clientId);
            
            Debug.Log($"Freed spawn point {spawnIndex} for disconnected client {clientId}");
        }
    }
    
    // Client can request spawn if needed
    [ServerRpc(RequireOwnership = false)]
    public void RequestSpawnServerRpc(ulong clientId)
    {
        // The client to spawn comes from the argument, and it must appear in ConnectedClients
        // before a spawn is attempted.
        if (!IsServer) return;
        if (!NetworkManager.Singleton.ConnectedClients.ContainsKey(clientId))
        {
            Debug.LogWarning($"Spawn requested for unknown client {clientId}");
            return;
        }
        SpawnPlayerAtAvailablePoint(clientId);
    }
    
    private void OnDrawGizmos()
    {
        if (!showSpawnGizmos) return;
        
        // Before initialization, or in edit mode, the list is empty, so the tagged objects are
        // found directly and drawn as free.
        if (spawnPoints.Count == 0)
        {
            // Show all spawn points before initialization
            GameObject[] spawnObjects = GameObject.FindGameObjectsWithTag(spawnPointTag);
            foreach (GameObject spawnObj in spawnObjects)
            {
                DrawSpawnGizmo(spawnObj.transform, false);
            }
        }
        else
        {
            // Show spawn points with occupied status
            for (int i = 0; i < spawnPoints.Count; i++)
            {
                // The length check keeps the flag lookup inside the parallel list.
                bool isOccupied = i < spawnPointsOccupied.Count && spawnPointsOccupied[i];
                DrawSpawnGizmo(spawnPoints[i], isOccupied);
            }
        }
    }
    
    private void DrawSpawnGizmo(Transform spawnPoint, bool isOccupied)
    {
        if (spawnPoint == null) return;
        
        // Red marks a claimed point and green a free one; the blue line, one unit long, shows the
        // forward direction a spawned player faces.
        Gizmos.color = isOccupied ? Color.red : Color.green;
        Gizmos.DrawWireSphere(spawnPoint.position, 0.5f);
        
        // Draw direction indicator
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(spawnPoint.position, spawnPoint.position + spawnPoint.forward * 1.0f);
    }
    
    // Debug method to log current spawn point status
    public void LogSpawnPointStatus()
    {
        Debug.Log("=== Spawn Point Status ===");
        for (int i = 0; i < spawnPoints.Count; i++)
        {
            string status = i < spawnPointsOccupied.Count && spawnPointsOccupied[i] ? "OCCUPIED" : "FREE";
            Debug.Log($"Spawn Point {i}: {status} at {spawnPoints[i].position}");
        }
        Debug.Log($"Total assignments: {playerSpawnAssignments.Count}");
    }
}
