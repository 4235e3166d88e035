/*
 * Drives the menu scene through Play commands (click, wait, type) and checks the result in three
 * places: the lobby and relay services, NetworkManager.Singleton, and the UI objects found by
 * path. Every test starts with SignInAndPlay, which opens the play panel. Assertions read lobby
 * state through Mine, player rows through Items, and log lines through Play.Log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// Slash-separated paths for GameObject.Find, which starts from an active object with the first
    /// name. It returns null when any object on the path is inactive, so Assert.Null here means the
    /// panel is hidden or gone.
    /// </summary>
    const string PlayUI = "Canvas/LobbyUI/PlayUI";
    const string Joined = PlayUI + "/JoinedLobby";

    static string Text(string path) => Play.Get<TMP_Text>(path).text;

    static void SignInAndPlay()
    {
        Play.Load("Menu");
        Play.Do("click Canvas/LoginUI/LoginButton", "wait 1", "click Canvas/LobbyUI/MenuUI/Play", "wait 1");
    }

    /// <summary>
    /// Single throws when no lobby, or more than one lobby, carries the user's name. The test then
    /// fails if the create step made no lobby or made two.
    /// </summary>
    static Lobby Mine() => LobbyService.Instance.QueryLobbiesAsync().Result.Results.Single(l => l.Name == Environment.UserName);

    /// <summary>
    /// Reads one text field from each child of PlayerList, in child order, so each array entry is
    /// one player row. A row that lacks the field makes Find return null, and the GetComponent call
    /// on it throws.
    /// </summary>
    static string[] Items(string field) =>
        GameObject.Find(Joined + "/PlayerList").transform.Cast<Transform>().Select(t => t.Find(field).GetComponent<TMP_Text>().text).ToArray();

    [Fact]
    public void CreatingALobbyHostsThroughTheRelayAndListsThePlayer()
    {
        SignInAndPlay();
        Play.Do($"click {PlayUI}/HostUI/CreateButton", "wait 3");
        Lobby lobby = Mine();
        Assert.True(NetworkManager.Singleton.IsHost);
        // The relay join code must be six capital letters or digits, and the lobby must hold the
        // same code that the Relay panel shows.
        Assert.Matches("^[A-Z0-9]{6}$", lobby.Data["JoinCode"].Value);
        Assert.Equal(Text($"{PlayUI}/Relay/JoinCode"), lobby.Data["JoinCode"].Value);
        Assert.Null(GameObject.Find($"{PlayUI}/HostUI"));
        Assert.Null(GameObject.Find($"{PlayUI}/JoinUI"));
        Assert.Equal(lobby.Name, Text($"{Joined}/LobbyName"));
        Assert.NotNull(GameObject.Find($"{Joined}/StartButton"));
        Assert.Equal(new[] { Environment.UserName }, Items("PlayerName"));
        Assert.Equal(new[] { "NotReady" }, Items("ReadyState"));
    }

    [Fact]
    public void ReadyButtonTogglesTheStateOnlyInsideALobby()
    {
        SignInAndPlay();
        Play.Do($"click {Joined}/ReadyButton");
        // Before any lobby exists, clicking the button only writes this line to the log.
        Assert.Contains("Cannot update ready state: Not in a lobby", Play.Log);

        Play.Do($"click {PlayUI}/HostUI/CreateButton", "wait 2", $"click {Joined}/ReadyButton", "wait 4");
        // The host is the only member, so Players[0] is this user.
        Assert.Equal("Ready", Mine().Players[0].Data["ReadyState"].Value);
        Assert.Equal(new[] { "Ready" }, Items("ReadyState"));
        Assert.Equal("Ready", Text($"{Joined}/ReadyButton/Text"));

        Play.Do($"click {Joined}/ReadyButton", "wait 4");
        Assert.Equal("NotReady", Mine().Players[0].Data["ReadyState"].Value);
        Assert.Equal(new[] { "NotReady" }, Items("ReadyState"));
        Assert.Equal("NotReady", Text($"{Joined}/ReadyButton/Text"));
    }

    [Fact]
    public void TheHostStartsTheGameForEveryone()
    {
        SignInAndPlay();
        Play.Do($"click {PlayUI}/HostUI/CreateButton", "wait 2", $"click {Joined}/StartButton", "wait 0.5");
        Lobby lobby = Mine();
        Assert.Equal("Starting", lobby.Data["GameState"].Value);
        // Once the game starts, the lobby's JoinCode is cleared to an empty string.
        Assert.Equal("", lobby.Data["JoinCode"].Value);
        Assert.NotNull(GameObject.Find("Map"));
        // Exactly one root named Player(Clone) may exist, so starting the game spawns one player.
        Assert.Single(Play.Roots("Player(Clone)"));
    }

    [Fact]
    public void JoiningAListedLobbyStartsAClientThatMayNotStartTheGame()
    {
        SignInAndPlay();
        // Another player's lobby, with the join code of its relay allocation.
        Allocation allocation = RelayService.Instance.CreateAllocationAsync(4).Result;
        string code = RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId).Result;
        var other = new Player(id: "other", data: new Dictionary<string, PlayerDataObject>
        {
            ["Name"] = new PlayerDataObject(PlayerDataObject.VisibilityOptions.Public, "Other"),
        });
        // The lobby is made directly through the service, so Refresh lists it. " 1/4" means its
        // one player out of a maximum of 4.
        LobbyService.Instance.CreateLobbyAsync("Other", 4, new CreateLobbyOptions
        {
            Player = other,
            Data = new Dictionary<string, DataObject> { ["JoinCode"] = new DataObject(DataObject.VisibilityOptions.Public, code) },
        }).Wait();

        Play.Do($"click {PlayUI}/JoinUI/RefreshButton", "wait 0.5");
        Assert.Equal("Other", Text($"{PlayUI}/JoinUI/LobbyList/LobbyItem(Clone)/LobbyName"));
        Assert.Equal(" 1/4", Text($"{PlayUI}/JoinUI/LobbyList/LobbyItem(Clone)/Players"));

        Play.Do($"click {PlayUI}/JoinUI/LobbyList/LobbyItem(Clone)", "wait 0.5");
        // Joining adds this user after the lobby's existing member.
        Assert.Equal(new[] { "Other", Environment.UserName }, Items("PlayerName"));
        Assert.Contains($"Connecting to relay with join code: {code}", Play.Log);
        Assert.True(NetworkManager.Singleton.IsClient);
        Assert.False(NetworkManager.Singleton.IsHost);
        Assert.Null(GameObject.Find($"{Joined}/StartButton"));

        // A client has no StartButton, so the test calls StartGame directly to check the host-only
        // rule.
        GameObject.Find(PlayUI).GetComponent<LobbyManagerOLD>().StartGame();
        Play.Do("wait 0.5");
        Assert.Contains("Only the host can start the game!", Play.Log);
        Assert.Null(GameObject.Find("Map"));
    }

    [Fact]
    public void RelayHostsWithAJoinCodeAndJoinsOnlyAKnownOne()
    {
        SignInAndPlay();
        Play.Do($"click {PlayUI}/Relay/StartRelay");
        string code = Text($"{PlayUI}/Relay/JoinCode");
        Assert.Matches("^[A-Z0-9]{6}$", code);
        Assert.Equal(code, Play.Get<InputField>($"{PlayUI}/Relay/JoinCodeInput").text);
        Assert.True(NetworkManager.Singleton.IsHost);

        Play.Do($"type {PlayUI}/Relay/JoinCodeInput NOPE12", $"click {PlayUI}/Relay/JoinRelay");
        // An unknown code fails and is logged, leaving only the host's own id among the connected
        // clients; the real code then adds a second.
        Assert.Contains("RelayServiceException: Join code NOPE12 not found", Play.Log);
        Assert.Single(NetworkManager.Singleton.ConnectedClientsIds);

        Play.Do($"type {PlayUI}/Relay/JoinCodeInput {code}", $"click {PlayUI}/Relay/JoinRelay");
        Assert.Equal(2, NetworkManager.Singleton.ConnectedClientsIds.Count);
    }
}
