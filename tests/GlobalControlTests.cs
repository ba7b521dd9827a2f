/*
 * Tests GlobalControl's save file without the rest of the game. Open resets the engine loop,
 * points the data path at a folder, adds a new GlobalControl and runs one frame so its Start loads
 * or creates the settings. Opening the same folder a second time reads back what the first control
 * wrote.
 */
using System.IO;
using UnityEngine;
using Xunit;

// GlobalControl's save and load through its own Start on a GameObject.
[Collection("game")]
public class GlobalControlTests
{
    static GlobalControl Open(string folder)
    {
        EngineLoop.Reset();
        // The data path is set before the component is added, because the Start run on the next
        // frame reads the file from it.
        Application.persistentDataPath = folder;
        GlobalControl control = new GameObject("GlobalControl").AddComponent<GlobalControl>();
        EngineLoop.Frame();
        return control;
    }

    [Fact]
    public void SaveIsReadBack()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        GlobalControl first = Open(folder);
        first.CoinsAmount = 42;
        first.SlowBonusAmount = 1;
        first.InfiniteLife = true;
        first.SaveGameSettings();

        GlobalControl second = Open(folder);
        Assert.Equal(42, second.CoinsAmount);
        Assert.Equal(1, second.SlowBonusAmount);
        // X2BonusAmount was never set, so it keeps its default of 5, while InfiniteLife being true
        // raises the allowed losses from the default 10 to 100.
        Assert.Equal(5, second.X2BonusAmount);
        Assert.Equal(100, second.MaxCatLooseAllowed);
    }

    /// <summary>
    /// Runs three times: with no file at all and with two byte files that the loader must not
    /// accept, each of which must give the full defaults.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData(new byte[] { 1, 0, 0, 0, 0, 9, 0, 0, 0 })]
    [InlineData(new byte[] { 2, 0, 0, 0, 1, 9, 0 })]
    public void MissingOldOrCutShortFileGivesDefaultsWrittenBack(byte[] file)
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        if (file != null)
        {
            File.WriteAllBytes(folder + "/playerinfo.dat", file);
        }
        GlobalControl control = Open(folder);
        Assert.Equal(new[] { 5, 5, 5, 15 }, new[] { control.X2BonusAmount, control.SlowBonusAmount, control.OneCatBonusAmount, control.CoinsAmount });
        Assert.False(control.InfiniteLife);
        Assert.Equal(10, control.MaxCatLooseAllowed);

        // The coins are changed but not saved, so reopening still gives 15, which shows that the
        // defaults were written to disk on load.
        control.CoinsAmount = 0;
        Assert.Equal(15, Open(folder).CoinsAmount);
    }
}
