/*
 * Wires three UI buttons so that clicking one starts this instance as a server, a client or a host
 * through the shared NetworkManager.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class NetworkManagerUI : MonoBehaviour
{
    [SerializeField] private Button serverBtn;
    [SerializeField] private Button clientBtn;
    [SerializeField] private Button hostBtn;
    
   

    // Note: NetworkManager is a Singleton 
    // So you can access it from any script
    void Awake()
    {
        
        
        serverBtn.onClick.AddListener(() => { NetworkManager.Singleton.StartServer(); });
        clientBtn.onClick.AddListener(() => { NetworkManager.Singleton.StartClient(); });
        // A host runs server and client together; only this path logs before starting.
        hostBtn.onClick.AddListener( () =>
        {
            Debug.Log("Hosting");
            NetworkManager.Singleton.StartHost();
        });
        
    }
}
