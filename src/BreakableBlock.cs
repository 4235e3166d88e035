/*
 * Lets the server despawn this block's network object; calls on clients do nothing.
 */
using Unity.Netcode;
using UnityEngine;

public class BreakableBlock : NetworkBehaviour
{
    public void DestroyBlock()
    {
        if (IsServer)
        {
            GetComponent<NetworkObject>().Despawn();
            Debug.Log("Block destroyed");
        }
    }
}
