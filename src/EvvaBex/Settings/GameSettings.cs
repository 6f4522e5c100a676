/*
 * Holds every user preference as a public property with a default, so a settings file that lacks a
 * field keeps that default when it is deserialized. Validate pulls numeric values back into range
 * after loading or editing. CopyFrom overwrites one instance with another's values, one property
 * at a time.
 */
using System;

namespace EvvaBex.Settings
{
    [Serializable]
    public class GameSettings
    {
        /// <summary>
        /// Volumes are fractions on the 0 to 1 scale that Validate enforces.
        /// </summary>
        public float MasterVolume { get; set; } = 0.25f;

        public float MusicVolume { get; set; } = 0.08f;

        public float SfxVolume { get; set; } = 0.06f;

        public bool IsMusicMuted { get; set; } = false;

        public bool IsSfxMuted { get; set; } = false;

        public bool IsFullscreen { get; set; } = true;

        public bool ShowFps { get; set; } = false;

        public bool VSync { get; set; } = true;

        /// <summary>
        /// Validate allows 0 to 300. SettingsManager treats 0 as having no fixed frame step.
        /// </summary>
        public int TargetFrameRate { get; set; } = 60;

        /// <summary>
        /// These pixel values, like the chat and monster-menu panel fields below, default to -1 and
        /// pass through Validate untouched, so -1 reaches whatever code reads them.
        /// </summary>
        public int MinimapPanelX { get; set; } = -1;
        public int MinimapPanelY { get; set; } = -1;
        public int MinimapPanelWidth { get; set; } = -1;

        /// <summary>
        /// These are fractions, unlike the integer panel fields around them, and they also default
        /// to -1.
        /// </summary>
        public float ChatPanelFracX { get; set; } = -1f;
        public float ChatPanelFracY { get; set; } = -1f;
        public float ChatPanelFracW { get; set; } = -1f;
        public float ChatPanelFracH { get; set; } = -1f;

        public int MonsterMenuPanelX { get; set; } = -1;
        public int MonsterMenuPanelY { get; set; } = -1;
        public int MonsterMenuPanelWidth { get; set; } = -1;
        public int MonsterMenuPanelHeight { get; set; } = -1;

        /// <summary>
        /// StartingZoom is clamped to its own range of 0.25 to 3, not to MinZoom and MaxZoom. A
        /// starting zoom of 0.3 with MinZoom 0.5 therefore survives Validate.
        /// </summary>
        public float StartingZoom { get; set; } = 1.0f;

        public float MinZoom { get; set; } = 0.5f;

        public float MaxZoom { get; set; } = 2.0f;

        public float ZoomSpeed { get; set; } = 0.1f;

        public bool ShowDamageNumbers { get; set; } = true;

        public bool ShowHealthBars { get; set; } = true;

        public bool ShowMinimap { get; set; } = true;

        public float MinimapScale { get; set; } = 2.0f;

        public bool AutoPauseOnFocusLoss { get; set; } = true;

        public bool AutoStartWaves { get; set; } = false;

        public float UiScale { get; set; } = 1.0f;

        public bool ShowTooltips { get; set; } = true;

        public float TooltipDelay { get; set; } = 0.3f;

        public bool TowerInfoPopup { get; set; } = true;

        public bool BloomEnabled { get; set; } = true;

        public bool DynamicLighting { get; set; } = true;

        public bool ColorGradingEnabled { get; set; } = true;

        public bool TerrainReliefEnabled { get; set; } = true;

        public bool Render3D { get; set; } = false;

        public bool ReducedMotion { get; set; } = false;

        public bool HighContrastMode { get; set; } = false;

        public float ScreenShakeIntensity { get; set; } = 1.0f;

        /// <summary>
        /// Returns a new instance carrying the property defaults. SettingsManager uses it at
        /// startup, after a failed load and on reset.
        /// </summary>
        public static GameSettings CreateDefault()
        {
            return new GameSettings();
        }

        /// <summary>
        /// Clamps in place and returns nothing, and the boolean flags need no check. Because
        /// MinZoom is capped at 1 and MaxZoom is floored at 1, MinZoom never ends above MaxZoom.
        /// For example, MinZoom 1.5 and MaxZoom 0.8 both become 1.
        /// </summary>
        public void Validate()
        {
            MasterVolume = Math.Clamp(MasterVolume, 0f, 1f);
            MusicVolume = Math.Clamp(MusicVolume, 0f, 1f);
            SfxVolume = Math.Clamp(SfxVolume, 0f, 1f);
            TargetFrameRate = Math.Clamp(TargetFrameRate, 0, 300);
            StartingZoom = Math.Clamp(StartingZoom, 0.25f, 3.0f);
            MinZoom = Math.Clamp(MinZoom, 0.25f, 1.0f);
            MaxZoom = Math.Clamp(MaxZoom, 1.0f, 3.0f);
            ZoomSpeed = Math.Clamp(ZoomSpeed, 0.01f, 0.5f);
            MinimapScale = Math.Clamp(MinimapScale, 0.5f, 2.0f);
            UiScale = Math.Clamp(UiScale, 0.5f, 2.0f);
            TooltipDelay = Math.Clamp(TooltipDelay, 0f, 2.0f);
            ScreenShakeIntensity = Math.Clamp(ScreenShakeIntensity, 0f, 2.0f);
        }

        /// <summary>
        /// A null source leaves this instance unchanged. Every property is listed by hand, so a new
        /// property must also be added here, or it keeps its old value after a copy. Validate is
        /// not called, so out-of-range values are copied as they are.
        /// </summary>
        public void CopyFrom(GameSettings other)
        {
            if (other == null) return;

            MasterVolume = other.MasterVolume;
            MusicVolume = other.MusicVolume;
            SfxVolume = other.SfxVolume;
            IsMusicMuted = other.IsMusicMuted;
            IsSfxMuted = other.IsSfxMuted;

            IsFullscreen = other.IsFullscreen;
            ShowFps = other.ShowFps;
            VSync = other.VSync;
            TargetFrameRate = other.TargetFrameRate;
            MinimapPanelX = other.MinimapPanelX;
            MinimapPanelY = other.MinimapPanelY;
            MinimapPanelWidth = other.MinimapPanelWidth;
            ChatPanelFracX = other.ChatPanelFracX;
            ChatPanelFracY = other.ChatPanelFracY;
            ChatPanelFracW = other.ChatPanelFracW;
            ChatPanelFracH = other.ChatPanelFracH;
            MonsterMenuPanelX = other.MonsterMenuPanelX;
            MonsterMenuPanelY = other.MonsterMenuPanelY;
            MonsterMenuPanelWidth = other.MonsterMenuPanelWidth;
            MonsterMenuPanelHeight = other.MonsterMenuPanelHeight;

            StartingZoom = other.StartingZoom;
            MinZoom = other.MinZoom;
            MaxZoom = other.MaxZoom;
            ZoomSpeed = other.ZoomSpeed;

            ShowDamageNumbers = other.ShowDamageNumbers;
            ShowHealthBars = other.ShowHealthBars;
            ShowMinimap = other.ShowMinimap;
            MinimapScale = other.MinimapScale;
            AutoPauseOnFocusLoss = other.AutoPauseOnFocusLoss;
            AutoStartWaves = other.AutoStartWaves;

            UiScale = other.UiScale;
            ShowTooltips = other.ShowTooltips;
            TooltipDelay = other.TooltipDelay;
            TowerInfoPopup = other.TowerInfoPopup;

            BloomEnabled = other.BloomEnabled;
            DynamicLighting = other.DynamicLighting;
            ColorGradingEnabled = other.ColorGradingEnabled;
            TerrainReliefEnabled = other.TerrainReliefEnabled;

            Render3D = other.Render3D;
            ReducedMotion = other.ReducedMotion;
            HighContrastMode = other.HighContrastMode;
            ScreenShakeIntensity = other.ScreenShakeIntensity;
        }
    }
}
