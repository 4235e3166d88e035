/*
 * Drives the arena scene end to end through Play's scripted input. It checks the grid map, network
 * start-up, spawn point bookkeeping, movement, bombs, explosions, deaths and round restarts. Each
 * test loads the scene afresh, usually through Host. It then reads state from the network players
 * looked up by client id, or from object names under the scene roots and under Map. Cells rounds
 * world positions to integer (x, z) cells, so that map, bomb and block positions can be compared
 * as sets.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class ArenaTests
{
    /// <summary>
    /// Returns the player the network spawn manager holds for a client id. The host is client 0 and
    /// each joining client takes a new id, so a client that rejoins after leaving comes back as id
    /// 2 in the spawn test.
    /// </summary>
    static NetPlayer Player(ulong clientId) =>
        NetworkManager.Singleton.SpawnManager.GetPlayerNetworkObject(clientId).GetComponent<NetPlayer>();

    /// <summary>
    /// Play.Load runs first, so any network state left by an earlier click in the same test is
    /// replaced. With withClient, the Client button adds client 1.
    /// </summary>
    static void Host(bool withClient = false)
    {
        Play.Load("GameScene");
        Play.Do("click Canvas/Host");
        if (withClient)
        {
            Play.Do("click Canvas/Client");
        }
    }

    /// <summary>
    /// Both axes are rounded and y is ignored, so a position of (1.4, 0, 2.6) falls in cell (1, 3).
    /// </summary>
    static (int, int) Cell(Transform t) => (Mathf.RoundToInt(t.position.x), Mathf.RoundToInt(t.position.z));

    /// <summary>
    /// Only direct children of Map are searched, and objects on the same cell collapse into one set
    /// entry, so the counts below are distinct cells.
    /// </summary>
    static HashSet<(int, int)> Cells(string name) =>
        GameObject.Find("Map").transform.Cast<Transform>().Where(t => t.name == name).Select(Cell).ToHashSet();

    [Fact]
    public void MapHasGroundWallsPillarsAndBlocksWithTheCornersFree()
    {
        Play.Load("GameScene");
        Assert.Equal(143, Cells("Ground(Clone)").Count);
        HashSet<(int, int)> walls = Cells("Wall(Clone)");
        HashSet<(int, int)> blocks = Cells("BreakableBlock(Clone)");
        Assert.Equal(72, walls.Count);
        Assert.Equal(59, blocks.Count);
        // Players spawn at (1, 1) and (11, 1) in later tests, so each corner cell and its two
        // neighbours must hold neither a wall nor a block.
        foreach ((int x, int z) in new[] { (1, 1), (1, 2), (2, 1) })
        {
            // The cells are mirrored into all four corners, so (1, 2) also checks (11, 2), (1, 8)
            // and (11, 8).
            foreach ((int, int) cell in new[] { (x, z), (12 - x, z), (x, 10 - z), (12 - x, 10 - z) })
            {
                Assert.DoesNotContain(cell, walls);
                Assert.DoesNotContain(cell, blocks);
            }
        }
        // The bottom-left L: the pillar and its two arms pointing away from the corner.
        Assert.Subset(walls, new HashSet<(int, int)> { (2, 2), (3, 2), (2, 3), (10, 2), (9, 2), (10, 3) });
    }

    [Fact]
    public void ServerHostAndClientButtonsStartTheNetwork()
    {
        Play.Load("GameScene");
        // A dedicated server has no local player, so no player root exists until Host is called.
        Play.Do("click Canvas/Server");
        Assert.True(NetworkManager.Singleton.IsServer);
        Assert.False(NetworkManager.Singleton.IsHost);
        Assert.Empty(Play.Roots("Player(Clone)"));

        Host();
        Assert.True(NetworkManager.Singleton.IsHost);
        // The host's player lands on the spawn point at (1, 0, 1).
        Assert.Equal(new Vector3(1, 0, 1), Player(0).transform.position);
    }

    [Fact]
    public void EachClientGetsAFreeSpawnPointWhichIsFreedWhenItLeaves()
    {
        Host(withClient: true);
        Assert.Equal(new Vector3(11, 0, 1), Player(1).transform.position);

        // Client 1 leaves, and the wait lets its player despawn. The freed point at (11, 0, 1) is
        // then given to the rejoining client, now id 2.
        Play.Do("leave 1", "wait 0.1");
        Assert.Single(Play.Roots("Player(Clone)"));
        Play.Do("click Canvas/Client");
        Assert.Equal(new Vector3(11, 0, 1), Player(2).transform.position);

        var spawner = GameObject.Find("PlayerSpawnManager").GetComponent<PlayerSpawnManager>();
        // Id 7 is not connected and id 2 already has a player, so both calls are refused with log
        // lines rather than exceptions. LogSpawnPointStatus then writes the per-point and total
        // lines asserted below.
        spawner.RequestSpawnServerRpc(7);
        spawner.RequestSpawnServerRpc(2);
        spawner.LogSpawnPointStatus();
        Assert.Contains("Spawn requested for unknown client 7", Play.Log);
        Assert.Contains("Player 2 already spawned", Play.Log);
        Assert.Contains("Spawn Point 1: OCCUPIED", Play.Log);
        Assert.Contains("Spawn Point 2: FREE", Play.Log);
        Assert.Contains("Total assignments: 2", Play.Log);
    }

    [Fact]
    public void KeysMoveAndTurnThePlayerUntilABlockOrWallStopsIt()
    {
        Host();
        Transform player = Player(0).transform;
        // Holding W for 0.2 s moves exactly one cell, from z 1 to z 2, and turns the player to
        // face +z.
        Play.Do("hold W 0.2");
        Assert.Equal(2f, player.position.z, 2);
        Assert.Equal(Vector3.forward, player.forward);

        // The block at (1, 3) and the pillar at (2, 2) stop both moves, so the player stays within
        // a tenth of cell (1, 2). Pressing D still turns it to face +x.
        Play.Do("hold W 0.5", "hold D 0.5");
        Assert.InRange(player.position.z, 2f, 2.1f);
        Assert.InRange(player.position.x, 1f, 1.1f);
        Assert.Equal(Vector3.right, player.forward);
    }

    [Fact]
    public void ClientNetworkAnimatorLetsTheOwnerDriveItsAnimator()
    {
        Host(withClient: true);
        Assert.NotNull(Player(0).GetComponent<ClientNetworkAnimator>());
        // Only the host's own player walks. Client 1's Walk flag stays false and it stays on its
        // spawn, so input drives the owner alone.
        Play.Do("hold W 0.2");
        Assert.True(Player(0).transform.Find("Base").GetComponent<Animator>().GetBool("Walk"));
        Assert.False(Player(1).transform.Find("Base").GetComponent<Animator>().GetBool("Walk"));
        Assert.Equal(new Vector3(11, 0, 1), Player(1).transform.position);
    }

    [Fact]
    public void SpaceDropsABombOnTheRoundedCell()
    {
        Host();
        // After 0.15 s of W the player is about three quarters of the way from z 1 to z 2, so the
        // bomb snaps to the rounded cell (1, 0, 2).
        Play.Do("hold W 0.15", "press Space");
        Assert.Equal(new Vector3(1, 0, 2), Assert.Single(Play.Roots("Bomb(Clone)")).transform.position);
        Assert.Equal(1, Player(0).GetActiveBombs());
    }

    [Fact]
    public void AnOccupiedCellAndTheBombLimitRefuseABomb()
    {
        Host();
        // The second press targets the cell that already holds a bomb and is refused. After moving
        // one cell, the next press drops a second bomb and the one after it hits the limit, so two
        // bombs remain.
        Play.Do("press Space", "press Space");
        Assert.Contains("Position occupied!", Play.Log);
        Play.Do("hold W 0.2", "press Space", "press Space");
        Assert.Contains("Maximum bombs reached!", Play.Log);
        Assert.Equal(2, Play.Roots("Bomb(Clone)").Length);
    }

    [Fact]
    public void BombTurnsSolidOnceItsPlayerWalksOff()
    {
        Host();
        Play.Do("press Space");
        // The collider starts as a trigger while its owner stands on the bomb. Once the player
        // walks off it turns solid, so holding S afterwards stops the player just short of the
        // bomb at (1, 1).
        var collider = Play.Roots("Bomb(Clone)")[0].transform.Find("Collider").GetComponent<Collider>();
        Assert.True(collider.isTrigger);
        Play.Do("hold W 0.2");
        Assert.False(collider.isTrigger);
        Play.Do("hold S 0.5");
        Assert.InRange(Player(0).transform.position.z, 1.9f, 2f);
    }

    [Fact]
    public void ExplosionBreaksTheFirstBlockHandsTheBombBackAndCleansUp()
    {
        Host();
        // Drop at (1,2), then take cover at (2,1), which the blast can't reach past the pillar.
        Play.Do("hold W 0.2", "press Space", "hold S 0.2", "hold D 0.2", "wait 3");
        // Three seconds after the drop the bomb has gone off. Its fire stops at the first block
        // north, (1, 3), and spares (1, 4) behind it. The pillar at (2, 2) survives and shields
        // the player at (2, 1).
        Assert.NotEmpty(Play.Roots("Explosion(Clone)"));
        Assert.Empty(Play.Roots("Bomb(Clone)"));
        Assert.Contains("Block destroyed", Play.Log);
        Assert.DoesNotContain((1, 3), Cells("BreakableBlock(Clone)"));
        Assert.Contains((1, 4), Cells("BreakableBlock(Clone)"));
        Assert.Contains((2, 2), Cells("Wall(Clone)"));
        Assert.True(Player(0).IsAlive());
        // Detonation returns the bomb to the owner's active count.
        Assert.Equal(0, Player(0).GetActiveBombs());

        // A further 2.8 s removes the explosion objects, and a new bomb can be dropped.
        Play.Do("wait 2.8", "press Space");
        Assert.Empty(Play.Roots("Explosion(Clone)"));
        Assert.Single(Play.Roots("Bomb(Clone)"));
    }

    [Fact]
    public void FireReachingAnotherBombSetsItOffAtOnce()
    {
        Host();
        // The second bomb drops at (1, 2) about 0.2 s after the first one at (1, 1). At 2.85 s it
        // has waited roughly 2.65 s, less than the other tests wait for a fuse, so its hidden
        // renderer means the first blast set it off.
        Play.Do("press Space", "hold W 0.2", "press Space");
        GameObject second = Play.Roots("Bomb(Clone)").Single(b => b.transform.position.z > 1.5f);
        Play.Do("wait 2.85");
        Assert.False(second.GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void FireKillsAPlayerTheOtherWinsAndTheRoundRestarts()
    {
        Host(withClient: true);
        NetPlayer host = Player(0);
        // The host bombs its own spawn cell and stays on it. The blast kills it while client 1
        // survives, so the state text names player 1.
        Play.Do("press Space", "wait 3.2");
        Assert.False(host.IsAlive());
        Assert.False(host.transform.Find("PlayerModel").gameObject.activeSelf);
        // On death the player model is hidden and the Base rigidbody is left moving as a ragdoll.
        Assert.NotEqual(Vector3.zero, host.transform.Find("Base").GetComponent<Rigidbody>().linearVelocity);
        Assert.Equal("Player 1 Wins!", Play.Get<TMPro.TMP_Text>("Canvas/StateText").text);
        Vector3 deadAt = host.transform.position;
        // A dead player ignores both movement and bomb input.
        Play.Do("hold W 0.2", "press Space");
        Assert.Equal(deadAt, host.transform.position);
        Assert.Empty(Play.Roots("Bomb(Clone)"));

        // Five seconds later the round restarts with both players alive, and the host again moves
        // one cell in 0.2 s.
        Play.Do("wait 5");
        Assert.Equal("Players Alive: 2", Play.Get<TMPro.TMP_Text>("Canvas/StateText").text);
        Assert.True(host.IsAlive());
        Vector3 respawned = host.transform.position;
        Play.Do("hold D 0.2");
        Assert.Equal(respawned.x + 1, host.transform.position.x, 2);
    }

    [Fact]
    public void FireKillingAnotherClientsPlayerStopsItsAnimatorForTheRagdoll()
    {
        Host(withClient: true);
        // The host drops at (1,2) and takes cover at (2,1); the client's player stands at (1,1).
        Play.Do("hold W 0.2", "press Space", "hold S 0.2", "hold D 0.2");
        NetPlayer client = Player(1);
        // Moving client 1 to (1, 1) puts it directly south of the bomb at (1, 2), inside the
        // blast.
        client.transform.position = new Vector3(1, 0, 1);
        Play.Do("wait 3");
        Assert.False(client.IsAlive());
        Assert.False(client.transform.Find("Base").GetComponent<Animator>().enabled);
        Assert.Equal("Player 0 Wins!", Play.Get<TMPro.TMP_Text>("Canvas/StateText").text);
    }

    [Fact]
    public void ALoneHostWhoDiesRespawnsThoughAFloorTouchesEveryRespawnPoint()
    {
        Host();
        // A floor with its top at y 0 under the arena and the respawn points around it.
        var floor = new GameObject("Floor", typeof(BoxCollider)).GetComponent<BoxCollider>();
        floor.center = new Vector3(0, -0.5f, 0);
        floor.size = new Vector3(40, 1, 40);
        Play.Do("press Space", "wait 3.2");
        Assert.False(Player(0).IsAlive());
        Assert.Equal("Players Alive: 0", Play.Get<TMPro.TMP_Text>("Canvas/StateText").text);

        Play.Do("wait 5");
        Assert.True(Player(0).IsAlive());
        Assert.Equal("Players Alive: 1", Play.Get<TMPro.TMP_Text>("Canvas/StateText").text);
    }
}
