/*
 * Drives the game through GameRun scripts to check network play: joining a server from the hangar,
 * driving, firing, the scoreboard, death and respawn, leaving and rejoining, and a batch-mode
 * dedicated server. Each test writes its own temporary prefs file so the saved server address
 * points the client at 127.0.0.1. Helpers find live scene objects, so each assertion reads the
 * scene as the last script step left it.
 */
using System;
using System.IO;
using System.Linq;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class NetTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own prefs path, and Dispose
    /// removes it afterwards.
    /// </summary>
    readonly string prefs = Path.Combine(Path.GetTempPath(), "tanks-net-" + Guid.NewGuid().ToString("N") + ".prefs");

    public void Dispose() => File.Delete(prefs);

    // Boots with the server address (and any other saved lines) and joins through the hangar's "Сеть" button.
    GameRun Join(string saved = "")
    {
        // Each prefs line is key, type and value separated by tabs, so any extra saved lines must
        // end in a newline.
        File.WriteAllText(prefs, "net_server\tstring\t127.0.0.1\n" + saved);
        var run = new GameRun(prefsFile: prefs);
        return run.Do("frames 2\nclick Бой\nclick Сеть\nframes 5");
    }

    static NetTankController Me => Object.FindFirstObjectByType<NetTankController>();
    static int Count<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None).Length;
    static bool Exists(string name) => Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Any(t => t.name == name);
    /// <summary>
    /// Reduces each root-level barrel to one sortable number, x times 1000 plus z, so a barrel at
    /// (3, 0, 5) gives 3005; sorting makes two layouts comparable whatever order they were found
    /// in.
    /// </summary>
    static float[] Barrels() => Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
        .Where(t => t.name == "Barrel" && t.parent == null).Select(t => t.position.x * 1000f + t.position.z).OrderBy(v => v).ToArray();

    [Fact]
    public void NetworkButtonJoinsTheArenaWithOwnTankThatDrivesFiresAndIsOnTheScoreboard()
    {
        // The saved clan tag is what puts the "[ABC]" prefix on the scoreboard row checked below.
        using var run = Join("clan_has\tint\t1\nclan_tag\tstring\tABC\n");
        NetTankController me = Me;
        Assert.True(Exists("Terrain"));
        Assert.Null(Object.FindFirstObjectByType<HangarSpin>());
        Assert.Equal("127.0.0.1", NetworkManager.Singleton.GetComponent<UnityTransport>().ConnectionData.Address);
        Assert.True(me.IsOwner && me.TeamA);
        Assert.Equal(1, Count<NetTankController>());
        Vector3 start = me.Tank.transform.position;
        Assert.True(start.z < 0f, "team A spawns south: " + start);

        run.Do("hold W\nseconds 2\nrelease W");
        Assert.True(me.Tank.transform.position.z - start.z > 1.5f, "W drives it north: " + me.Tank.transform.position);
        // Zero projectiles beforehand means the count after Space can only come from this shot.
        Assert.Equal(0, Count<Projectile>());
        run.Do("press Space");
        Assert.True(Count<Projectile>() > 0);

        Assert.DoesNotContain("ФРАГИ", run.Drawn);
        run.Do("hold Tab\nframes 2");
        // The " +" parts accept any run of spaces between the name, kills and deaths columns.
        Assert.Matches("label .* \"\\[ABC\\] Игрок +0 +0\"", run.Drawn);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void OwnTankDestroyedCountsADeathAndRespawnsOnItsSide()
    {
        using var run = Join();
        NetTankController me = Me;
        GameObject first = me.Tank;
        // Damage far above any maximum health destroys the tank in one hit.
        first.GetComponent<Health>().TakeDamage(999999);
        run.Do("hold Tab\nframes 2");
        // A death with no attacking player adds a death but no kill.
        Assert.Equal((0, 1), (me.Kills, me.Deaths));
        Assert.Null(me.Tank);
        Assert.Matches("\"Игрок +0 +1\"", run.Drawn);

        // Three seconds is longer than the respawn delay, so a new tank must exist by now.
        run.Do("seconds 3\nframes 2");
        Assert.NotNull(me.Tank);
        Assert.NotSame(first, me.Tank);
        Assert.True(me.Tank.transform.position.z < 0f);
        Health h = me.Tank.GetComponent<Health>();
        Assert.Equal(h.maxHealth, h.current);
        // Respawning keeps the death count instead of resetting it.
        Assert.Equal(1, me.Deaths);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void EscapeLeavesToTheHangarFromWhereABattleStillStarts()
    {
        using var run = Join();
        run.Do("press Escape\nframes 3");
        Assert.Equal(GameManager.Mode.Hangar, GameRun.Gm.CurrentMode);
        Assert.Contains("button [10,46,150,32] \"Гараж\"", run.Drawn);
        Assert.DoesNotContain("Tab — таблица счёта", run.Drawn);
        // Uses Unity's overloaded equality, under which a destroyed NetworkManager compares equal
        // to null.
        Assert.True(NetworkManager.Singleton == null);
        Assert.Equal(0, Count<NetTankController>());
        Assert.False(NetGame.Active || TouchControls.NetMode);

        // An offline team battle must still start once network play has been torn down.
        run.Do("click Бой\nclick Командный бой\nframes 3");
        Assert.Equal(GameManager.Mode.Battle, GameRun.Gm.CurrentMode);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void JoiningAgainAfterLeavingGivesOneFreshPlayerOnTeamA()
    {
        using var run = Join();
        run.Do("press Escape\nframes 3\nclick Бой\nclick Сеть\nframes 5");
        Assert.Equal(1, Count<NetTankController>());
        Assert.True(Me.TeamA && Me.Tank.transform.position.z < 0f);
        // A single camera follow shows the first session's camera was not left behind.
        Assert.Equal(1, Count<TankCameraFollow>());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void BatchModeServerBuildsTheClientsMapAndListens()
    {
        float[] server;
        using (var run = new GameRun(batchMode: true))
        {
            Assert.Contains("NetGame: СЕРВЕР слушает :7777", run.Log.ToString());
            Assert.True(Exists("Terrain"));
            Assert.True(NetworkManager.Singleton.IsServer);
            server = Barrels();
            Assert.NotEmpty(server);
        }
        // The server has been disposed here; the client builds its own map, and it must match the
        // server's barrel layout exactly.
        using (Join())
            Assert.Equal(server, Barrels());
    }
}
