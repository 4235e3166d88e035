// Stand-in for the Solana wallet SDK: its social sign-in (a plain stand-in that signs in this machine's
// user) and the chain's balances (a ledger in memory, where a new account holds nothing).
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Solana.Unity.Rpc.Types;
using Solana.Unity.Wallet;
using UnityEngine;

namespace Solana.Unity.SDK
{
    public enum RpcCluster
    {
        MainNet,
        DevNet,
        TestNet,
        LocalNet,
    }

    /// <summary>The social sign-in providers.</summary>
    public enum Provider
    {
        GOOGLE,
        TWITTER,
    }

    /// <summary>What the sign-in tells of the user.</summary>
    public class UserInfo
    {
        public string email;
        public string name;
        public string profileImage;
        public string typeOfLogin;
        public string verifier;
    }

    /// <summary>A signed-in wallet: its account and the cluster it asks for balances.</summary>
    public class WalletBase
    {
        static readonly Dictionary<string, double> ledger = new Dictionary<string, double>();

        public Account Account { get; internal set; }
        public RpcCluster RpcCluster { get; internal set; }

        /// <summary>The account's balance in the ledger; a new account holds 0.</summary>
        public Task<double> GetBalance(Commitment commitment) =>
            Task.FromResult(ledger.TryGetValue(Account.PublicKey.ToString(), out double balance) ? balance : 0);

        internal static void Reset() => ledger.Clear();
    }

    /// <summary>A wallet made by a social sign-in.</summary>
    public class Web3AuthWallet : WalletBase
    {
        public UserInfo userInfo { get; internal set; }
    }

    /// <summary>The wallet component of a scene: where it connects and who is signed in.</summary>
    public class Web3 : MonoBehaviour
    {
        public static Web3 Instance { get; private set; }

        public RpcCluster rpcCluster = RpcCluster.DevNet;
        public string customRpc;
        public string webSocketsRpc;

        public WalletBase WalletBase { get; private set; }

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>Signs in this machine's user with a new account key.</summary>
        public Task<Account> LoginWeb3Auth(Provider provider)
        {
            var wallet = new Web3AuthWallet
            {
                Account = new Account(),
                RpcCluster = rpcCluster,
                userInfo = new UserInfo { name = Environment.UserName, typeOfLogin = provider.ToString().ToLowerInvariant() },
            };
            WalletBase = wallet;
            return Task.FromResult(wallet.Account);
        }
    }
}

namespace Solana.Unity.Wallet
{
    /// <summary>A key pair; only its public key is used here.</summary>
    public class Account
    {
        public PublicKey PublicKey { get; } = new PublicKey(RandomNumberGenerator.GetBytes(32));

        public override string ToString() => PublicKey.ToString();
    }

    /// <summary>A 32-byte public key, written in base58.</summary>
    public class PublicKey
    {
        const string Alphabet = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";
        readonly byte[] key;

        public PublicKey(byte[] key)
        {
            this.key = key;
        }

        public override string ToString()
        {
            var number = new BigInteger(key, isUnsigned: true, isBigEndian: true);
            string text = "";
            while (number > 0)
            {
                text = Alphabet[(int)(number % 58)] + text;
                number /= 58;
            }
            // Each leading zero byte is written as the alphabet's first character.
            for (int i = 0; i < key.Length && key[i] == 0; i++)
            {
                text = Alphabet[0] + text;
            }
            return text;
        }
    }
}

namespace Solana.Unity.Rpc.Types
{
    public enum Commitment
    {
        Finalized,
        Confirmed,
        Processed,
    }
}
