/*
 * Points the Solana Web3 instance at a custom devnet RPC and handles a Twitter sign-in through
 * Web3Auth. On a successful login it shows the user's name, saves it under the "Username"
 * PlayerPrefs key, and logs account details and the confirmed balance.
 */
using UnityEngine;
using UnityEngine.UI;
using Solana.Unity.SDK;
using Solana.Unity.Wallet;
using Solana.Unity.Rpc.Types;
using TMPro;

public class Login : MonoBehaviour
{
    public Button loginBtn;
    public TextMeshProUGUI publicKeyText;
    public TextMeshProUGUI privateKeyText;
    public TextMeshProUGUI balanceText;
    public TextMeshProUGUI usernameText;
    public Image profileImage;
    /// <summary>
    /// SetupWeb3 uses this endpoint for RPC and derives the WebSocket address from it.
    /// </summary>
    private const string EclipseEndpoint = "https://staging-rpc.dev2.eclipsenetwork.xyz";

    void Start()
    {
        // SetupWeb3 runs before the listener is added, so a login uses the custom endpoint; if
        // Web3.Instance is null at Start, the settings are skipped.
        SetupWeb3();
        
        loginBtn.onClick.AddListener(LoginWithTwitter);
    }

    private void SetupWeb3()
    {
        if (Web3.Instance != null)
        {
            Web3.Instance.rpcCluster = RpcCluster.DevNet;
            Web3.Instance.customRpc = EclipseEndpoint;
            Web3.Instance.webSocketsRpc = EclipseEndpoint.Replace("https", "wss");
        }
    }

    private async void LoginWithTwitter()
    {
        var account = await Web3.Instance.LoginWeb3Auth(Provider.TWITTER);
        
        // A null account means the login produced no wallet, and nothing else runs.
        if (account != null)
        {
            // Get user info from the wallet
            var wallet = Web3.Instance.WalletBase as Web3AuthWallet;
            if (wallet != null)
            {
                var userInfo = wallet.userInfo;
                Debug.Log($"Email: {userInfo.email}");
                
                Debug.Log($"Name: {userInfo.name}");
                usernameText.text = userInfo.name;
                PlayerPrefs.SetString("Username", userInfo.name);
                Debug.Log($"Profile Image: {userInfo.profileImage}");
                Debug.Log($"Type of Login: {userInfo.typeOfLogin}");
                Debug.Log($"Verified: {userInfo.verifier}");
            }
            
            // Display account details
            Debug.Log($"Public Key: {account.PublicKey}");
            Debug.Log($"Network: {Web3.Instance.WalletBase.RpcCluster}");
            Debug.Log($"Endpoint: {Web3.Instance.customRpc}");
            Debug.Log(account);
            
            // The balance is read at Confirmed commitment and only logged; balanceText is not
            // updated.
            var balance = await Web3.Instance.WalletBase.GetBalance(Commitment.Confirmed);
            Debug.Log($"Balance: {balance} SOL");
        }
    }
}
