using App.Rendering;
using App.Strings;
using Core;
using EvvaBex.SaveLoad;
using EvvaBex.Settings;
using Microsoft.Xna.Framework;
using Xunit;

namespace Game.Tests;

public class SaveLoadTests
{
    private static readonly string SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvvaBex", "settings.json");

    /// <summary>Save clamps what it writes, and the file loads back as saved.</summary>
    [Fact]
    public void SettingsSaveClampsAndLoadBack()
    {
        GameSettings settings = GameSettings.CreateDefault();
        settings.MasterVolume = 5f;
        settings.TargetFrameRate = 1000;
        settings.IsFullscreen = false;
        Assert.True(SettingsManager.Save(settings));
        SettingsManager.Load();
        Assert.Equal((1f, 300, false), (SettingsManager.Current.MasterVolume, SettingsManager.Current.TargetFrameRate, SettingsManager.Current.IsFullscreen));
    }

    /// <summary>A hand-edited file is read whatever its names' case and clamped on load.</summary>
    [Fact]
    public void EditedSettingsFileIsClampedOnLoad()
    {
        SettingsManager.Save(GameSettings.CreateDefault());
        File.WriteAllText(SettingsPath, "{ \"musicvolume\": -3, \"MAXZOOM\": 9, \"showFps\": true }");
        GameSettings loaded = SettingsManager.Load();
        Assert.Equal((0f, 3f, true), (loaded.MusicVolume, loaded.MaxZoom, loaded.ShowFps));
    }

    /// <summary>A missing, broken or null file falls back to the defaults.</summary>
    [Fact]
    public void UnreadableSettingsFallBackToDefaults()
    {
        GameSettings defaults = GameSettings.CreateDefault();
        foreach (string text in new[] { null, "{ not json", "null" })
        {
            GameSettings changed = GameSettings.CreateDefault();
            changed.ShowFps = !defaults.ShowFps;
            SettingsManager.Save(changed);
            if (text == null)
            {
                File.Delete(SettingsPath);
            }
            else
            {
                File.WriteAllText(SettingsPath, text);
            }
            Assert.Equal(defaults.ShowFps, SettingsManager.Load().ShowFps);
        }
    }

    /// <summary>A save that cannot be written reports false and keeps the current settings.</summary>
    [Fact]
    public void UnwritableSettingsFileKeepsTheCurrentSettings()
    {
        SettingsManager.Save(GameSettings.CreateDefault());
        GameSettings current = SettingsManager.Current;
        File.Delete(SettingsPath);
        Directory.CreateDirectory(SettingsPath);
        try
        {
            GameSettings changed = GameSettings.CreateDefault();
            Assert.False(SettingsManager.Save(changed));
            Assert.Same(current, SettingsManager.Current);
        }
        finally
        {
            Directory.Delete(SettingsPath);
        }
    }

    /// <summary>No autosave yet, or one that does not decrypt, loads as nothing.</summary>
    [Fact]
    public void MissingOrCorruptAutosaveLoadsAsNothing()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SaveGame.getSavePath()));
        File.Delete(SaveGame.getSavePath());
        Assert.Null(SaveGame.LoadData());
        File.WriteAllBytes(SaveGame.getSavePath(), new byte[] { 1, 2, 3 });
        Assert.Null(SaveGame.LoadData());
    }

    /// <summary>Job 23: losing the HQ ends the run, which is saved to autosave.dat and loads back.</summary>
    [Fact]
    public void GameOverSavesTheRunAndItLoadsBack()
    {
        GameThread.Run(() =>
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SaveGame.getSavePath()));
            File.Delete(SaveGame.getSavePath());
            using var game = new GameSession();
            Level.StartMaze(game);
            // What a killing blow does to a building.
            Hidden.Get<Dictionary<Point, Building>>(game, "BuildingsByCell").Values.Single(b => b.Kind == StringTable.fH()).MaxHealth(0);
            game.RunOneFrame();
            game.RunOneFrame();
            Assert.Equal(Alignment.Ended, game.Mode);
            SaveData saved = SaveGame.LoadData();
            Assert.Equal((game.stage, game.LocalPlayer.Gold, game.LocalPlayer.Score, game.LocalPlayer.SkillPoints), (saved.WaveReached, saved.Gold, saved.playerLevel, saved.skillTreePoints));
            Assert.InRange(DateTime.UtcNow - saved.Timestamp, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        });
    }
}
