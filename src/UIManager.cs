/*
 * Switches menu panels and shows wallet details for a Solana wallet connected through the Solana
 * Unity SDK. Every frame it polls Web3.Instance. A change in connection state toggles the login,
 * lobby and player panels, and a change in account address refreshes the address, balance and
 * username text. Button listeners, found by child name, route the menu to the play and
 * customization panels.
 */
using UnityEngine;
using Solana.Unity.SDK;
using Solana.Unity.Rpc.Types;
using TMPro;

public class UiManager : MonoBehaviour
{
    public GameObject LoginUI;
    public GameObject LobbyUI;
    public GameObject MenuUI;
    public GameObject PlayUI;
    [SerializeField]
    private LobbyManagerOLD lobbyManager;
    public GameObject PlayerPrefab;
    public GameObject CharacterCustomizationUI;
    public GameObject HostUI;
    public GameObject JoinUI;
    public GameObject LeaderboardUI;
    public GameObject WalletPopup;
    
    public TextMeshProUGUI walletAddressText; // Wallet address display
    public TextMeshProUGUI balanceText;       // Balance display
    public TextMeshProUGUI usernameText;      // Username display
    public TextMeshProUGUI titleText;         // Title text
    
    private bool isWalletConnected = false;
    private string currentWalletAddress;
    
    private void Start()
    {
        SetInitialUIState();
        
        // Children are found by exact name, so renaming a button in the hierarchy makes Find
        // return null here.
        MenuUI.transform.Find("Play").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnPlayButtonClick);
        MenuUI.transform.Find("CharacterCustomization").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnCharacterCustomizationButtonClick);

        PlayUI.transform.Find("Join").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnJoinButtonClick);
        PlayUI.transform.Find("Host").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnHostButtonClick);
    }

    private void Update()
    {
        CheckWalletConnection();
        UpdateWalletAddress();
    }

    private void SetInitialUIState()
    {
        LoginUI.SetActive(true);
        LobbyUI.SetActive(false);
        PlayUI.SetActive(false);
        PlayerPrefab.SetActive(false);
        CharacterCustomizationUI.SetActive(false);
    }

    private void CheckWalletConnection()
    {
        // Connected means an instance, a wallet and an account all exist; the panels change only
        // when this differs from the last seen state, so they are not reset every frame.
        bool connected = Web3.Instance != null && Web3.Instance.WalletBase != null && Web3.Instance.WalletBase.Account != null;
        
        if (connected != isWalletConnected)
        {
            isWalletConnected = connected;
            LoginUI.SetActive(!isWalletConnected);
            PlayerPrefab.SetActive(isWalletConnected);
            LobbyUI.SetActive(isWalletConnected);
        }
    }
    /// <summary>
    /// The cached address limits balance and username refreshes to once per new account instead of
    /// once per frame.
    /// </summary>
    private void UpdateWalletAddress()
    {
        if (walletAddressText != null && Web3.Instance != null && Web3.Instance.WalletBase != null && Web3.Instance.WalletBase.Account != null)
        {
            string address = Web3.Instance.WalletBase.Account.ToString();
            if (currentWalletAddress != address)
            {
                currentWalletAddress = address;
                walletAddressText.text = currentWalletAddress;
                UpdateBalance();
                UpdateUsername();
            }
        }
    }
    
    /// <summary>
    /// The caller does not await this, so the balance text updates whenever the request completes,
    /// with a SOL suffix added to the amount.
    /// </summary>
    private async void UpdateBalance()
    {
        if (balanceText != null && Web3.Instance != null)
        {
            var balance = await Web3.Instance.WalletBase.GetBalance(Commitment.Confirmed); // Requires async/await
            balanceText.text = balance.ToString() + " SOL";
        }
    }



    private void UpdateUsername()
    {
            // Only a Web3AuthWallet carries user info with a name; any other wallet type gets the
            // fixed fallback text.
            if (Web3.Instance.WalletBase is Solana.Unity.SDK.Web3AuthWallet walletBase)
            {
                usernameText.text = walletBase.userInfo.name;
            }
            else
            {
                usernameText.text = "Reload i guess :/ "; // Default username
            }
        
    }



    /// <summary>
    /// Each menu button hides the menu, shows its own panel and sets the title to match.
    /// </summary>
    private void OnPlayButtonClick()
    {
        PlayUI.SetActive(true);
        MenuUI.SetActive(false);
        titleText.text = "Play";
    }

    private void OnCharacterCustomizationButtonClick()
    {
        CharacterCustomizationUI.SetActive(true);
        MenuUI.SetActive(false);
        titleText.text = "Character Customization";
    }

    private void OnJoinButtonClick()
    {
    
    }
    private void OnHostButtonClick()
    {
    
    }

    
}
