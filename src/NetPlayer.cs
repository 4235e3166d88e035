/*
 * Drives a networked player. The owning client reads WASD and Space each frame, sets the
 * rigidbody's velocity and facing, and asks the server to spawn a bomb on the nearest grid cell.
 * The server works out that cell again from its own transform, checks the bomb limit and the dead
 * flag, spawns the bomb and counts it in a NetworkVariable that OnBombExploded lowers. On the
 * server, an "Explosion" trigger kills the player, and every client then hides the model, blocks
 * input and ragdolls the child rigidbodies. A respawn RPC reverses this at a random corner.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections.Generic;

public class NetPlayer : NetworkBehaviour
{
    [Header("Movement Settings")]
    public float moveSpeed = 5f;
    public bool canDropBombs = true;
    public bool canMove = true;

    [Header("Prefabs")]
    public GameObject bombPrefab;

    [Header("Bomb Settings")]
    [SerializeField] private int maxBombs = 2;
    /// <summary>
    /// Bombs currently out. Changed only in server code paths: raised in RequestBombSpawnServerRpc
    /// and lowered in OnBombExploded. The owner reads it to pre-check the limit.
    /// </summary>
    private NetworkVariable<int> activeBombs = new NetworkVariable<int>(0);
    /// <summary>
    /// Set by Die and cleared by Respawn on the server. While true, UpdateMovement freezes
    /// horizontal motion and the spawn RPC rejects requests.
    /// </summary>
    private NetworkVariable<bool> isDead = new NetworkVariable<bool>(false);
    public static event System.Action<ulong> OnPlayerDied;
    public static event System.Action<ulong> OnPlayerRespawned;

    [Header("Explosion Settings")]
    [SerializeField] private float explosionForce = 5f;
    [SerializeField] private float explosionRadius = 5f;
    [SerializeField] private float upwardsModifier = 1f;

    private Rigidbody rigidBody;
    private Transform myTransform;
    private Animator animator;
    private Collider playerCollider;
    private Vector3 inputDirection;
    private bool bombInput;
    private List<Rigidbody> ragdollBodies;
    [SerializeField] private LayerMask levelMask;

    private void Start()
    {
        CacheComponents();
        // GetComponentsInChildren also returns the root's own rigidbody, which the next line
        // removes so that only limb bodies are toggled for the ragdoll.
        ragdollBodies = new List<Rigidbody>(GetComponentsInChildren<Rigidbody>());
        ragdollBodies.Remove(rigidBody); // Exclude parent rigidbody from ragdoll
    }

    private void Update()
    {
        // Input and movement run only on the owning client's instance.
        if (!IsOwner) return;

        CacheInput();
        UpdateMovement();
    }

    private void CacheComponents()
    {
        rigidBody = GetComponent<Rigidbody>();
        myTransform = transform;
        playerCollider = GetComponent<Collider>();

        Transform baseTransform = myTransform.Find("Base");
        if (baseTransform != null)
        {
            animator = baseTransform.GetComponent<Animator>();
        }
        else
        {
            Debug.LogWarning($"Base child not found on {gameObject.name}");
        }
    }

    private void CacheInput()
    {
        // Reset every frame so that releasing the keys stops motion. A later key wins on the same
        // axis, so holding W and S gives z = -1.
        inputDirection = Vector3.zero;

        if (Input.GetKey(KeyCode.W)) inputDirection.z = 1f;
        if (Input.GetKey(KeyCode.S)) inputDirection.z = -1f;
        if (Input.GetKey(KeyCode.A)) inputDirection.x = -1f;
        if (Input.GetKey(KeyCode.D)) inputDirection.x = 1f;

        // GetKeyDown is true for a single frame, so one press makes at most one bomb request.
        bombInput = Input.GetKeyDown(KeyCode.Space);
    }

    private void UpdateMovement()
    {
        if (animator != null)
        {
            // Cleared every frame and set again only when HandleMovement sees input, so the walk
            // animation stops as soon as the keys are released or movement is blocked.
            animator.SetBool("Walk", false);
        }
        if (!canMove || isDead.Value)
        {
            // Keeps the vertical velocity so gravity still acts while horizontal motion is
            // cancelled. Bomb input is skipped on this path too.
            rigidBody.linearVelocity = new Vector3(0, rigidBody.linearVelocity.y, 0);
            return;
        }
        HandleMovement();
        HandleBombInput();
    }

    private void HandleMovement()
    {
        // Input is not normalized, so diagonal speed is moveSpeed times the square root of 2, for
        // example about 7.07 at 5.
        Vector3 velocity = new Vector3(
            inputDirection.x * moveSpeed,
            rigidBody.linearVelocity.y,
            inputDirection.z * moveSpeed
        );

        rigidBody.linearVelocity = velocity;

        if (inputDirection != Vector3.zero)
        {
            UpdateRotation();

            // Set animation
            if (animator != null)
            {
                animator.SetBool("Walk", true);
            }
        }
    }

    private void UpdateRotation()
    {
        // Forward and back take priority over sideways, so diagonal input faces along z. The
        // player snaps to one of four headings.
        if (inputDirection.z > 0) myTransform.rotation = Quaternion.Euler(0, 0, 0);
        else if (inputDirection.z < 0) myTransform.rotation = Quaternion.Euler(0, 180, 0);
        else if (inputDirection.x < 0) myTransform.rotation = Quaternion.Euler(0, 270, 0);
        else if (inputDirection.x > 0) myTransform.rotation = Quaternion.Euler(0, 90, 0);
    }

    private void HandleBombInput()
    {
        if (canDropBombs && bombInput)
        {
            DropBomb();
        }
    }

    private void DropBomb()
    {
        if (bombPrefab == null)
        {
            Debug.LogError("Bomb prefab is not assigned!");
            return;
        }
        // Client-side pre-check against the replicated count. The server repeats this check
        // because the count can change before the request arrives.
        if(activeBombs.Value >= maxBombs)
        {
            Debug.Log("Maximum bombs reached!");
            return;
        }

        // Rounds x and z to the nearest integer cell and takes the height from the prefab. For
        // example, (2.6, 0, -1.4) becomes (3, prefab y, -1).
        Vector3 targetPosition = new Vector3(
            Mathf.RoundToInt(myTransform.position.x),
            bombPrefab.transform.position.y,
            Mathf.RoundToInt(myTransform.position.z)
        );

        // A 0.1-radius probe at the cell centre finds anything on levelMask already occupying it.
        if(Physics.CheckSphere(targetPosition, 0.1f, levelMask))
        {
            Debug.Log("Position occupied!");
            return;
        }

        RequestBombSpawnServerRpc(targetPosition);
    }

    [ServerRpc]
    private void RequestBombSpawnServerRpc(Vector3 position)
    {
        if(bombPrefab == null || isDead.Value || activeBombs.Value >= maxBombs) return;

        Vector3 playerPosition = transform.position;
        // Overwrites the client's value with a cell computed from the server's view of the player,
        // using the same rounding as DropBomb.
        position = new Vector3(
            Mathf.RoundToInt(playerPosition.x),
            bombPrefab.transform.position.y,
            Mathf.RoundToInt(playerPosition.z)
        );

        if(Physics.CheckSphere(position, 0.1f, levelMask)) return;

        Quaternion prefabRotation = bombPrefab.transform.rotation;
        GameObject bombInstance = Instantiate(bombPrefab, position, prefabRotation);
        NetworkObject networkObject = bombInstance.GetComponent<NetworkObject>();

        if (networkObject == null)
        {
            Debug.LogError("NetworkObject component missing on bomb prefab!");
            Destroy(bombInstance);
            return;
        }

        Bomb bombScript = bombInstance.GetComponent<Bomb>();

        if (bombScript != null)
        {
            // Owner and back-reference are set before Spawn, and the bomb is counted only when it
            // carries a Bomb component.
            bombScript.SetOwner(OwnerClientId);
            bombScript.ownerPlayer = this;
            activeBombs.Value++;
        }
        else
        {
            Debug.LogError("Bomb component missing on bomb prefab!");
        }

        networkObject.Spawn();
    }

    public void OnTriggerEnter(Collider other)
    {
        // Death is decided only on the server, which writes isDead, so trigger events on clients
        // are ignored.
        if (!IsServer) return;
        
        // The dead check stops further explosion contacts from killing the player again.
        if (other.CompareTag("Explosion") && !isDead.Value)
        {
            Die(other.transform.position);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void RequestRespawnServerRpc()
    {
        if (isDead.Value)
        {
            Respawn();
        }
    }

    private void Respawn()
    {
        isDead.Value = false;
        transform.position = GetRandomSpawnPoint();
        
        // Re-enables input, collider and model on all clients, and makes the limb bodies kinematic
        // again, undoing the ragdoll.
        EnablePlayerClientRpc(true);
        // Static event raised on the server with the owning client's id.
        OnPlayerRespawned?.Invoke(OwnerClientId);
    }

    [ClientRpc]
    private void EnablePlayerClientRpc(bool enabled)
    {
        canMove = enabled;
        canDropBombs = enabled;

        if(playerCollider != null) {
            playerCollider.enabled = enabled;
        }

        // Hides a "PlayerModel" child when one exists, and otherwise falls back to a Renderer on
        // the root.
        Transform playerModel = myTransform.Find("PlayerModel");
        if(playerModel != null)
        {
            playerModel.gameObject.SetActive(enabled);
        }
        else
        {
            Renderer renderer = GetComponent<Renderer>();
            if(renderer != null)
            {
                renderer.enabled = enabled;
            }
        }


        // Only the enable path restores the animator and the kinematic limbs. Disabling leaves
        // that to TriggerRagdollClientRpc.
        if (enabled) {
            
            if (animator != null) animator.enabled = true;
            foreach (var body in ragdollBodies)
            {
                if (body != null) body.isKinematic = true;
            }
        }
    }

    private void Die(Vector3 explosionPos)
    {
        isDead.Value = true;

        // Sent before the ragdoll RPC, so clients hide the model and block input, then receive the
        // death notice, then ragdoll.
        EnablePlayerClientRpc(false);
    
        OnPlayerDied?.Invoke(OwnerClientId);
        
        NotifyPlayerDeathClientRpc(OwnerClientId);
        TriggerRagdollClientRpc(explosionPos);
    }

    [ClientRpc]
    private void TriggerRagdollClientRpc(Vector3 explosionPos)
    {

        // The animator is switched off so it stops posing the bones. The limbs become
        // non-kinematic and get an impulse that falls off with distance within explosionRadius.
        if (animator != null) animator.enabled = false;
        foreach (var body in ragdollBodies)
        {
            if (body != null)
            {
                body.isKinematic = false;
                body.AddExplosionForce(explosionForce, explosionPos, explosionRadius, upwardsModifier, ForceMode.Impulse);
            }
        }
    }

    private Vector3 GetRandomSpawnPoint()
    {
        Vector3[] potentialPositions = {
            new Vector3(-8f, 0f, -8f),
            new Vector3(8f, 0f, -8f),
            new Vector3(-8f, 0f, 8f),
            new Vector3(8f, 0f, 8f)
        };
        
        // The search starts at a random corner and walks forward cyclically. For example, if the
        // start index is 2 and that corner is blocked, it tries 3, then 0.
        int randomIndex = Random.Range(0, potentialPositions.Length);
        
        // Each point is tried once; when all are taken the random one is used anyway
        for(int tries = 0; tries < potentialPositions.Length && Physics.CheckSphere(potentialPositions[randomIndex], 0.5f); tries++)
        {
            randomIndex = (randomIndex + 1) % potentialPositions.Length;
        }
        
        return potentialPositions[randomIndex];
    }

    /// <summary>
    /// Read-only accessors over the replicated state and the serialized limit.
    /// </summary>
    public bool IsAlive() => !isDead.Value;
    public int GetActiveBombs() => activeBombs.Value;
    public int GetMaxBombs() => maxBombs;

   public void OnBombExploded()
   {
        if (IsServer)
        {
            // Clamped at zero so extra calls cannot make the count negative.
            activeBombs.Value = Mathf.Max(0, activeBombs.Value - 1);
        }
   }

   public override void OnNetworkSpawn()
   {
        base.OnNetworkSpawn();
        // Subscribed on spawn and removed on despawn so that the handler does not stay attached to
        // the variable.
        isDead.OnValueChanged += OnDeathStatusChanged;
   }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        isDead.OnValueChanged -= OnDeathStatusChanged;
    }

    private void OnDeathStatusChanged(bool previous, bool current)
    {
        
    }

    [ClientRpc]
    private void NotifyPlayerDeathClientRpc(ulong playerId)
    {
        // Runs on every client, passing the dead player's id to the global state singleton when it
        // exists.
        if(GlobalStateManager.Instance != null)
        {
            GlobalStateManager.Instance.PlayerDied(playerId);
        }
        else
        {
            Debug.LogWarning("GlobalStateManager not found in scene!");
        }
    }
}
