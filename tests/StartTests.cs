/*
 * Checks a plain boot into the hangar screen and that a value saved in one GameRun is read back by
 * the next run sharing the same prefs file.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootsIntoTheHangarWithItsScreen()
    {
        using var run = new GameRun();
        run.Do("frames 2");
        Assert.Equal(GameManager.Mode.Hangar, GameRun.Gm.CurrentMode);
        Assert.Equal("HangarTank", Object.FindFirstObjectByType<HangarSpin>().name);
        Assert.Contains("button [10,46,150,32] \"Гараж\"", run.Drawn);
        Assert.Contains("Монеты: 1500", run.Drawn);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AValueSavedInOneRunIsReadByTheNext()
    {
        // A unique temporary path keeps this test from reading or clobbering another run's saved
        // values.
        string prefs = Path.Combine(Path.GetTempPath(), "tanks-start-" + System.Guid.NewGuid().ToString("N") + ".prefs");
        using (var first = new GameRun(prefsFile: prefs))
            first.Do("type 1 Tankist\nframes 1");
        // The first run must have written the prefs file by the time it is disposed.
        Assert.True(File.Exists(prefs));
        using var second = new GameRun(prefsFile: prefs);
        second.Do("frames 1");
        Assert.Equal("Tankist", GarageData.PlayerName);
        // The name read back from the file also appears in the drawn name field.
        Assert.Contains("field [90,8,180,26] \"Tankist\"", second.Drawn);
        File.Delete(prefs);
    }
}
