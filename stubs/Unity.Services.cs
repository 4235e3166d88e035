// Stand-in for the engine maker's online services (Core, Authentication, Lobby, Relay): plain
// in-memory services in this process, for every player the process plays.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Networking.Transport.Relay;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay.Models;

namespace Unity.Services.Core
{
    /// <summary>Starts the services; nothing needs starting in memory.</summary>
    public static class UnityServices
    {
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Authentication
{
    /// <summary>Anonymous sign-in: a new player id, kept when signing in again.</summary>
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; private set; } = new AuthenticationService();

        public string PlayerId { get; private set; }

        public Task SignInAnonymouslyAsync()
        {
            PlayerId ??= Guid.NewGuid().ToString("N");
            return Task.CompletedTask;
        }

        internal static void Reset() => Instance = new AuthenticationService();
    }
}

namespace Unity.Services.Lobbies
{
    /// <summary>The lobby service failed: an unknown or full lobby, or an unknown player.</summary>
    public class LobbyServiceException : Exception
    {
        public LobbyServiceException(string message) : base(message)
        {
        }
    }

    /// <summary>What a new lobby starts with: its host and its data.</summary>
    public class CreateLobbyOptions
    {
        public bool? IsPrivate { get; set; }
        public Player Player { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    /// <summary>Who joins.</summary>
    public class JoinLobbyByIdOptions
    {
        public Player Player { get; set; }
    }

    /// <summary>Player data to merge.</summary>
    public class UpdatePlayerOptions
    {
        public Dictionary<string, PlayerDataObject> Data { get; set; }
    }

    /// <summary>Lobby data to merge.</summary>
    public class UpdateLobbyOptions
    {
        public Dictionary<string, DataObject> Data { get; set; }
    }

    /// <summary>Lobbies kept in memory: created, listed, joined and updated by their players.</summary>
    public class LobbyService
    {
        public static LobbyService Instance { get; private set; } = new LobbyService();

        readonly Dictionary<string, Lobby> lobbies = new Dictionary<string, Lobby>();

        internal static void Reset() => Instance = new LobbyService();

        Lobby Find(string lobbyId) =>
            lobbyId != null && lobbies.TryGetValue(lobbyId, out Lobby lobby) ? lobby : throw new LobbyServiceException($"Lobby {lobbyId} not found");

        /// <summary>The given player is the host and first member.</summary>
        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options)
        {
            var lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = lobbyName,
                MaxPlayers = maxPlayers,
                IsPrivate = options.IsPrivate ?? false,
                HostId = options.Player.Id,
                Players = new List<Player> { options.Player.Copy() },
                Data = new Dictionary<string, DataObject>(options.Data ?? new Dictionary<string, DataObject>()),
            };
            lobbies[lobby.Id] = lobby;
            return Task.FromResult(lobby);
        }

        /// <summary>The public lobbies.</summary>
        public Task<QueryResponse> QueryLobbiesAsync() =>
            Task.FromResult(new QueryResponse { Results = lobbies.Values.Where(l => !l.IsPrivate).ToList() });

        public Task<Lobby> GetLobbyAsync(string lobbyId) => Task.FromResult(Find(lobbyId));

        public Task<Lobby> JoinLobbyByIdAsync(string lobbyId, JoinLobbyByIdOptions options)
        {
            Lobby lobby = Find(lobbyId);
            if (lobby.Players.Count >= lobby.MaxPlayers)
            {
                throw new LobbyServiceException($"Lobby {lobby.Name} is full");
            }
            lobby.Players.Add(options.Player.Copy());
            return Task.FromResult(lobby);
        }

        /// <summary>Merges the given data into the player's.</summary>
        public Task<Lobby> UpdatePlayerAsync(string lobbyId, string playerId, UpdatePlayerOptions options)
        {
            Lobby lobby = Find(lobbyId);
            Player player = lobby.Players.FirstOrDefault(p => p.Id == playerId) ?? throw new LobbyServiceException($"Player {playerId} is not in the lobby");
            foreach (var entry in options.Data)
            {
                player.Data[entry.Key] = entry.Value;
            }
            return Task.FromResult(lobby);
        }

        /// <summary>Merges the given data into the lobby's.</summary>
        public Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options)
        {
            Lobby lobby = Find(lobbyId);
            foreach (var entry in options.Data)
            {
                lobby.Data[entry.Key] = entry.Value;
            }
            return Task.FromResult(lobby);
        }

        /// <summary>Tells the service the host is still there; lobbies here never expire.</summary>
        public Task SendHeartbeatPingAsync(string lobbyId)
        {
            Find(lobbyId);
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Lobbies.Models
{
    /// <summary>A lobby: its host, players and data.</summary>
    public class Lobby
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public bool IsPrivate { get; internal set; }
        public string HostId { get; internal set; }
        public List<Player> Players { get; internal set; }
        public Dictionary<string, DataObject> Data { get; internal set; }
    }

    /// <summary>A lobby member and its data.</summary>
    public class Player
    {
        public string Id { get; }
        public Dictionary<string, PlayerDataObject> Data { get; }

        public Player(string id = null, string connectionInfo = null, Dictionary<string, PlayerDataObject> data = null, string allocationId = null)
        {
            Id = id;
            Data = data;
        }

        /// <summary>The service keeps its own copy of what a player sends.</summary>
        internal Player Copy() => new Player(Id, data: new Dictionary<string, PlayerDataObject>(Data ?? new Dictionary<string, PlayerDataObject>()));
    }

    /// <summary>One value of a player's data.</summary>
    public class PlayerDataObject
    {
        public enum VisibilityOptions
        {
            Public,
            Member,
            Private,
        }

        public string Value { get; }

        /// <summary>Every player here sees all data, whatever its visibility.</summary>
        public PlayerDataObject(VisibilityOptions visibility, string value = null)
        {
            Value = value;
        }
    }

    /// <summary>One value of a lobby's data.</summary>
    public class DataObject
    {
        public enum VisibilityOptions
        {
            Public,
            Member,
            Private,
        }

        public string Value { get; }

        /// <summary>Every player here sees all data, whatever its visibility.</summary>
        public DataObject(VisibilityOptions visibility, string value = null)
        {
            Value = value;
        }
    }

    /// <summary>The lobbies a query found.</summary>
    public class QueryResponse
    {
        public List<Lobby> Results { get; internal set; }
    }
}

namespace Unity.Services.Relay
{
    /// <summary>The relay service failed: an unknown allocation or join code.</summary>
    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message)
        {
        }
    }

    /// <summary>Relay allocations kept in memory, each reached through a random join code.</summary>
    public class RelayService
    {
        const string CodeCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        static readonly Random random = new Random();

        public static RelayService Instance { get; private set; } = new RelayService();

        readonly HashSet<Guid> allocations = new HashSet<Guid>();
        readonly Dictionary<string, Guid> joinCodes = new Dictionary<string, Guid>();

        internal static void Reset() => Instance = new RelayService();

        public Task<Allocation> CreateAllocationAsync(int maxConnections)
        {
            var allocation = new Allocation { AllocationId = Guid.NewGuid() };
            allocations.Add(allocation.AllocationId);
            return Task.FromResult(allocation);
        }

        /// <summary>A new random code that leads to the allocation.</summary>
        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            if (!allocations.Contains(allocationId))
            {
                throw new RelayServiceException($"Allocation {allocationId} not found");
            }
            string code = new string(Enumerable.Range(0, 6).Select(_ => CodeCharacters[random.Next(CodeCharacters.Length)]).ToArray());
            joinCodes[code] = allocationId;
            return Task.FromResult(code);
        }

        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            if (joinCode == null || !joinCodes.ContainsKey(joinCode))
            {
                throw new RelayServiceException($"Join code {joinCode} not found");
            }
            return Task.FromResult(new JoinAllocation());
        }
    }
}

namespace Unity.Services.Relay.Models
{
    /// <summary>A host's place on the relay.</summary>
    public class Allocation
    {
        public Guid AllocationId { get; internal set; }
    }

    /// <summary>A client's place on the relay, reached through a join code.</summary>
    public class JoinAllocation
    {
    }

    /// <summary>Turns an allocation into the data the transport connects with; one process needs none.</summary>
    public static class AllocationUtils
    {
        public static RelayServerData ToRelayServerData(Allocation allocation, string connectionType) => new RelayServerData();

        public static RelayServerData ToRelayServerData(JoinAllocation allocation, string connectionType) => new RelayServerData();
    }
}
