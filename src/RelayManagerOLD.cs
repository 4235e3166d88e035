/*
 * Sets up hosting and joining through the Unity Relay service for Netcode's Unity Transport. Start
 * initializes Unity Services and signs in anonymously, and this must finish before the relay calls
 * below. Hosting creates an allocation, points the transport at it, fetches a join code and starts
 * the host. Joining reads a code from the input field, joins that allocation and starts the
 * client.
 */
using System.Threading.Tasks;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using UnityEngine.UI;

public class RelayManagerOLD : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI joinCodeText;
    [SerializeField]
    private InputField joinCodeInput;

    public async void Start()
    {
        await UnityServices.InitializeAsync();

        await AuthenticationService.Instance.SignInAnonymouslyAsync();
    }

    public async void StartRelay()
    {
        // The host's join code is copied into the input field; it is null when hosting failed.
        string joinCode = await StartHostWithRelay();
        joinCodeInput.text = joinCode;
    }

    public async void JoinRelay()
    {
        string joinCode = joinCodeInput.text;
        await StartClientWithRelay(joinCode);
    }

    public async Task<string> StartHostWithRelay(int maxConnections = 4)
    {
        try
        {
            Allocation allocation = await RelayService.Instance.CreateAllocationAsync(maxConnections);

            var transport = NetworkManager.Singleton.GetComponent<UnityTransport>();
            // The transport gets the relay data over a DTLS connection before StartHost is called.
            transport.SetRelayServerData(AllocationUtils.ToRelayServerData(allocation, "dtls"));

            string joinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);

            joinCodeText.text = joinCode;

            return NetworkManager.Singleton.StartHost() ? joinCode : null;
        }
        catch (RelayServiceException e)
        {
            Debug.Log(e);
            return null;
        }
    }

    public async Task<bool> StartClientWithRelay(string joinCode)
    {
        try
        {
            JoinAllocation joinAllocation = await RelayService.Instance.JoinAllocationAsync(joinCode);
            var transport = NetworkManager.Singleton.GetComponent<UnityTransport>();

            transport.SetRelayServerData(AllocationUtils.ToRelayServerData(joinAllocation, "dtls"));

            // Returns false for an empty code or when the client fails to start; relay errors are
            // logged and also return false.
            return !string.IsNullOrEmpty(joinCode) && NetworkManager.Singleton.StartClient();
        }
        catch(RelayServiceException e)
        {
            Debug.Log(e);
            return false;
        }    
    }
}
