/*
 * Owns the single live GameSettings in Current and moves it between memory, settings.json under
 * the application-data folder, and the running game. Load and Save only read or write the file.
 * ApplySettings pushes Current into audio and graphics and raises OnSettingsChanged. UpdateSetting
 * is the usual edit path: change Current, validate, optionally save, then apply.
 */
using System;
using System.IO;
using System.Text.Json;
using Core;
using Effects2;
using Microsoft.Xna.Framework;

namespace EvvaBex.Settings
{
    public static class SettingsManager
    {
        public static GameSettings Current { get; private set; } = GameSettings.CreateDefault();

        private static readonly string SettingsFileName = "settings.json";

        private static readonly string SettingsDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "EvvaBex");

        private static string SettingsFilePath => Path.Combine(SettingsDirectory, SettingsFileName);

        public static event Action OnSettingsChanged;

        /// <summary>
        /// A missing file, a null result or any exception falls back to new defaults, which replace
        /// Current. Nothing is applied here, so callers run ApplySettings after loading.
        /// </summary>
        public static GameSettings Load()
        {
            try
            {
                if (File.Exists(SettingsFilePath))
                {
                    var json = File.ReadAllText(SettingsFilePath);
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, WriteIndented = true };
                    var loaded = JsonSerializer.Deserialize<GameSettings>(json, options);

                    if (loaded != null)
                    {
                        loaded.Validate();
                        Current = loaded;
                        return Current;
                    }
                }
            }
            catch (Exception)
            {
            }

            Current = GameSettings.CreateDefault();
            return Current;
        }

        public static bool Save()
        {
            return Save(Current);
        }

        /// <summary>
        /// Validates the given object in place before writing. It becomes Current only after the
        /// write succeeds. On failure the method returns false and Current is unchanged.
        /// </summary>
        public static bool Save(GameSettings settings)
        {
            try
            {
                if (!Directory.Exists(SettingsDirectory))
                    Directory.CreateDirectory(SettingsDirectory);

                settings.Validate();

                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, WriteIndented = true };
                var json = JsonSerializer.Serialize(settings, options);
                File.WriteAllText(SettingsFilePath, json);
                Current = settings;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// OnSettingsChanged fires inside ApplySettings and then once more here, so listeners run
        /// twice for each reset.
        /// </summary>
        public static void ResetToDefaults()
        {
            Current = GameSettings.CreateDefault();
            Save();
            ApplySettings();
            OnSettingsChanged?.Invoke();
        }

        public static void ApplySettings()
        {
            // The master volume goes to SetSfxVolume, and the music and effect levels go to the
            // other two setters. A mute flag sends 0 in place of the stored level, which is kept
            // for unmuting.
            AudioManager.SetSfxVolume(Current.MasterVolume);

            AudioManager.SetMusicVolume(Current.IsMusicMuted ? 0f : Current.MusicVolume);
            AudioManager.SetSoundEffectGain(Current.IsSfxMuted ? 0f : Current.SfxVolume);

            if (GameSession.GetInstance() != null)
            {
                ApplyGraphicsSettings();
            }

            OnSettingsChanged?.Invoke();
        }

        public static void ApplyGraphicsSettings()
        {
            var game = GameSession.GetInstance();
            if (game == null) return;

            var graphics = game.Graphics;
            if (graphics == null) return;

            bool needsApply = false;

            if (graphics.SynchronizeWithVerticalRetrace != Current.VSync)
            {
                graphics.SynchronizeWithVerticalRetrace = Current.VSync;
                needsApply = true;
            }

            // A positive rate fixes the step length; for example, 60 gives 1/60 s, about 16.7 ms.
            // A rate of 0 lets the game update at a variable rate.
            if (Current.TargetFrameRate > 0)
            {
                game.IsFixedTimeStep = true;
                game.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / Current.TargetFrameRate);
            }
            else
            {
                game.IsFixedTimeStep = false;
            }

            // Exclusive full screen is always switched off. The IsFullscreen setting is applied
            // instead through the borderless window mode below.
            if (graphics.IsFullScreen)
            {
                graphics.IsFullScreen = false;
                needsApply = true;
            }

            // ApplyChanges runs only when VSync or the full-screen flag changed. The frame-rate
            // fields take effect without it.
            if (needsApply)
                graphics.ApplyChanges();

            if (game.Window.IsBorderless != Current.IsFullscreen)
                game.ApplyWindowMode();
        }

        /// <summary>
        /// A null updateAction still validates and reapplies Current. Without saveImmediately, the
        /// change lives only in memory until a later Save.
        /// </summary>
        public static void UpdateSetting(Action<GameSettings> updateAction, bool saveImmediately = false)
        {
            updateAction?.Invoke(Current);
            Current.Validate();

            if (saveImmediately)
                Save();

            ApplySettings();
        }
    }
}
