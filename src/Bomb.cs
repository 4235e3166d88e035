using System.Collections;
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// Server-authoritative bomb: only the server runs the fuse, raycasts and despawn, while clients
/// receive the visuals through ClientRpcs.
/// </summary>
public class Bomb : NetworkBehaviour
{
    public GameObject explosionPrefab;
    public LayerMask levelMask;
    public NetPlayer ownerPlayer;

    [SerializeField] int explosionPower = 2; // How many blocks the explosion will reach

    private NetworkVariable<bool> exploded = new NetworkVariable<bool>(false);
    private bool hasExploded = false;
    private ulong ownerId;

    public void SetOwner(ulong id)
    {
        ownerId = id;
    }

    void Start()
    {
        if (IsServer)
        {
            // Three-second fuse; OnTriggerEnter cancels this Invoke when a blast reaches the bomb
            // first, so chained bombs go off early.
            Invoke(nameof(Explode), 3f);
        }
    }

    void Update()
    {
    }

    void Explode()
    {
        if (!IsServer) return;

        // Explode can be reached from both the fuse and a blast trigger in the same window, and
        // this flag makes the second call a no-op.
        if (!hasExploded)
        {
            hasExploded = true; // Prevent multiple explosions
            // Replicated so clients see the bomb as spent; OnTriggerEnter also checks it so an
            // already exploded bomb ignores further blasts.
            exploded.Value = true;

            if (ownerPlayer != null)
            {
                ownerPlayer.OnBombExploded();
            }

            ExplodeClientRpc();

            // One coroutine per axis so the four arms grow in parallel, each stepping one block
            // every 0.05 seconds.
            StartCoroutine(CreateExplosions(Vector3.forward));
            StartCoroutine(CreateExplosions(Vector3.right));
            StartCoroutine(CreateExplosions(Vector3.back));
            StartCoroutine(CreateExplosions(Vector3.left));

            // 0.3 seconds outlasts the longest arm at the default power of 2 (two steps of 0.05
            // seconds), so every arm finishes before the object despawns.
            StartCoroutine(DespawnAfterDelay(0.3f));
        }
    }

    [ClientRpc]
    private void ExplodeClientRpc()
    {
        // Explosion Visual Effect
        Instantiate(explosionPrefab, transform.position, Quaternion.identity);

        // Remove the bomb from the scene, but keep the effect
        GetComponent<MeshRenderer>().enabled = false;
        // Hiding the collider stops the spent bomb from blocking movement or catching blasts
        // during the despawn delay.
        transform.Find("Collider").gameObject.SetActive(false);
    }

    // Explosion follows the raycast from the bombs current position
    private IEnumerator CreateExplosions(Vector3 direction)
    {
        Debug.DrawRay(transform.position + new Vector3(0, 0.5f, 0), direction * 3, Color.red, 2f);

        // Step 1 - Instantiate an explosion at each point in the distance of explosionPower units away
        for (int i = 1; i <= explosionPower; i++)
        {
            // Step 2 - Use one raycast to detect a breakable block
            RaycastHit hit;
            // The ray length grows with i, so at i = 2 it reaches two units. Any hit within that
            // range, whether near or far, ends this arm.
            Physics.Raycast(transform.position + new Vector3(0, 0.5f, 0), direction, out hit, i, levelMask);

            // Open cell at distance i: show fire there and keep extending.
            if (!hit.collider)
            {
                // Spawn explosions on all connected clients
                Vector3 explosionPos = transform.position + (i * direction);

                // Send explosion spawn request to all clients
                SpawnExplosionClientRpc(explosionPos);

                Debug.Log($"No collision at distance {i} in direction {direction}");
            }
            else
            {
                Debug.Log($"Hit object: {hit.collider.gameObject.name} with tag: {hit.collider.tag}");

                // Check if the object has a BreakableBlock component directly
                BreakableBlock breakable = hit.collider.GetComponent<BreakableBlock>();
                if (breakable != null)
                {
                    // Spawn explosion on all clients
                    SpawnExplosionClientRpc(hit.collider.transform.position);

                    // Destroy the block on the server
                    if (IsServer)
                    {
                        breakable.DestroyBlock();
                    }
                }
                // A hit stops the arm whether or not the block could break, so blast never passes
                // through walls or broken blocks.
                break;
            }
            yield return new WaitForSeconds(0.05f);
        }
    }

    [ClientRpc]
    private void SpawnExplosionClientRpc(Vector3 position)
    {
        // Spawn the explosion effect on all clients
        GameObject explosion = Instantiate(explosionPrefab, position, explosionPrefab.transform.rotation);
        // Client-local effect, not networked, so each client cleans up its own copy after two
        // seconds.
        Destroy(explosion, 2f);
    }

    private void OnTriggerEnter(Collider other)
    {
        // A blast reaching the bomb sets it off at once instead of waiting for the fuse.
        if (!exploded.Value && other.CompareTag("Explosion"))
        {
            if (IsServer) // Only trigger on the server to keep logic centralized
            {
                CancelInvoke(nameof(Explode));
                Explode();
            }
        }
    }

    private IEnumerator DespawnAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (IsServer)
        {
            NetworkObject.Despawn();
        }
    }
}
