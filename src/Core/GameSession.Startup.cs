/*
 * Sets up and drives a MonoGame session. Initialize first lets base.Initialize run LoadContent,
 * which loads textures, fonts, audio and renderers. It then lays out a centered column of seven
 * menu buttons, wires their click handlers and restores a stored account. ResetLevel rebuilds the
 * per-level player, panels and animations and switches the music. The per-frame key handlers act
 * only on the frame a key goes down, by comparing the current keyboard with previousKeyboard.
 * ApplyStatChange applies stat deltas to a team's buildings and tallies and forwards them through
 * ActiveDialog. UpdateFrame animates the menu backdrop, and StartSequence and UpdateSequence run a
 * queue of labeled steps, one step per update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using EvvaBex;
using EvvaBex.SaveLoad;
using EvvaBex.Settings;
using Effects2;
using Hud;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Myra;
using Myra.Graphics2D.UI;

namespace Core;

public partial class GameSession : Microsoft.Xna.Framework.Game
{
    protected override void Initialize()
    {
        // base.Initialize runs LoadContent, so blankTexture and Font are loaded by the time the
        // menu buttons below are built from them. Keep this call first.
        base.Initialize();
        Window.AllowUserResizing = true;
        // The button positions below are computed once, from ScreenWidth and ScreenHeight as they
        // stand after this call.
        FitToWorkArea();
        Window.ClientSizeChanged += OnWindowResized;
        int buttonWidth = 320;
        int buttonHeight = 60;
        int buttonGap = 12;
        MyraEnvironment.Game = this;
        Desktop = new Desktop();
        // Centers a button horizontally; with ScreenWidth 1280 this gives (1280 - 320) / 2 = 480.
        int left = (ScreenWidth - buttonWidth) / 2;
        // Seven buttons with six gaps between them: (60 + 12) * 7 - 12 = 492 pixels.
        int totalHeight = (buttonHeight + buttonGap) * 7 - buttonGap;
        // Centers the column vertically and then shifts it 60 pixels down; with ScreenHeight 720
        // this gives (720 - 492) / 2 + 60 = 174.
        int top = (ScreenHeight - totalHeight) / 2 + 60;
        // Button i sits at top + i * (buttonHeight + buttonGap). The handlers below are attached
        // by index, so reordering this list changes which action each label triggers.
        Embers = new List<HoverButton>
        {
            new HoverButton(blankTexture, Font, StringTable.MenuButton1(), new Vector2(left, top), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.MenuButton2(), new Vector2(left, top + (buttonHeight + buttonGap)), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.MenuButton3(), new Vector2(left, top + (buttonHeight + buttonGap) * 2), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.MenuButton4(), new Vector2(left, top + (buttonHeight + buttonGap) * 3), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.MenuButton5(), new Vector2(left, top + (buttonHeight + buttonGap) * 4), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.MenuButton6(), new Vector2(left, top + (buttonHeight + buttonGap) * 5), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.MenuButton7(), new Vector2(left, top + (buttonHeight + buttonGap) * 6), buttonWidth, buttonHeight, false)
        };
        // Each index pairs the label from StringTable.MenuButtonN at that position with its
        // action. The last button leaves to the menu.
        Embers[0].AddClicked(ShowInventory);
        Embers[1].AddClicked(ShowMainMenu);
        Embers[2].AddClicked(ShowBuildMenu);
        Embers[3].AddClicked(ShowStatusBar);
        Embers[4].AddClicked(ShowTechTree);
        Embers[5].AddClicked(ShowMinimap);
        Embers[6].AddClicked(ExitToMenu);
        // The event-log button starts at the origin with its own 170 by 48 size, apart from the
        // centered column.
        selectedSlot = new HoverButton(blankTexture, Font, StringTable.EventLogButton(), Vector2.Zero, 170, 48, false);
        selectedSlot.AddClicked(ShowEventLog);
        // The stored account is only applied when a record exists and no token is held yet. The
        // labels are filled in from the record before CheckAccountAsync starts, and that call is
        // not awaited.
        AccountData account = AccountStore.Load();
        if (account != null && !PlayerProfile.HasToken)
        {
            PlayerProfile.SetLabels(account.Username, account.Email, account.Token);
            CheckAccountAsync();
        }
    }

    protected override void LoadContent()
    {
        // The SpriteBatch is created before any content so that it exists even if a load below
        // throws.
        spriteBatch = new SpriteBatch(GraphicsDevice);
        // The button texture, logo, main font and HUD font are loaded without a fallback, so a
        // missing one ends LoadContent with a ContentLoadException. The particle texture, glow
        // effect and small font each catch any exception and fall back instead.
        try
        {
            blankTexture = Content.Load<Texture2D>(StringTable.ButtonTextureAsset());
            logoTexture = Content.Load<Texture2D>(StringTable.LogoTextureAsset());
            try
            {
                ParticleTexture = Content.Load<Texture2D>(StringTable.ParticleTextureAsset());
            }
            catch
            {
                ParticleTexture = null;
            }
            try
            {
                glowEffect = Content.Load<Effect>(StringTable.GlowEffectAsset());
            }
            catch
            {
                glowEffect = null;
            }
            Font = Content.Load<SpriteFont>(StringTable.FontAsset());
            HudFont = Content.Load<SpriteFont>(StringTable.HudFontAsset());
            try
            {
                SmallFont = Content.Load<SpriteFont>(StringTable.SmallFontAsset());
            }
            catch
            {
                // Falling back to Font keeps SmallFont non-null for the code that draws with it.
                SmallFont = Font;
            }
            // A 1x1 white texture, shared by the tooltip renderer and the particle system.
            pixelTexture = new Texture2D(GraphicsDevice, 1, 1);
            pixelTexture.SetData(new[] { Color.White });
            SelectionController = new TooltipRenderer(Font, pixelTexture);
            SetParticleSystem(new ParticleSystem(pixelTexture));
            UpdateChecker.CheckForUpdates();
            textures = new ArtCatalog(Content, GraphicsDevice);
            EffectHost = new SoundBank(Content);
            Renderer3D = new WorldRenderer();
            // Any exception from loading the 3D renderer's content is caught and ignored, so
            // startup continues past this point.
            try
            {
                Renderer3D.LoadContent(Content, GraphicsDevice);
            }
            catch (Exception)
            {
            }
            Trees = new TreeRenderer(GraphicsDevice);
            Trees.TryLoadModel(Content, StringTable.TreeModelAsset());
            // Five fixed tree positions, the first at the world origin.
            Trees.Positions.Add(new Vector2(0f, 0f));
            Trees.Positions.Add(new Vector2(200f, -80f));
            Trees.Positions.Add(new Vector2(-180f, 60f));
            Trees.Positions.Add(new Vector2(100f, 180f));
            Trees.Positions.Add(new Vector2(-260f, -200f));
            Cache = new RenderCache(GraphicsDevice);
            // Loads the start map by name, with a null second argument, and passes the result
            // straight to WriteReport.
            global::Menus.MapLoader.WriteReport(global::Menus.MapLoader.LoadMap(StringTable.StartMapName(), null));
        }
        catch (ContentLoadException)
        {
            // Content load failures propagate to the caller unchanged, so the settings and audio
            // steps below do not run.
            throw;
        }
        // Seeds the countdown that UpdateFrame uses to spawn bottom-edge particles: the first
        // spawn comes after 0.02 s and later ones every 0.015 s.
        smoothedValue = 0.02f;
        // Settings must be loaded and applied before ApplyAudioSettings reads
        // SettingsManager.Current.
        SettingsManager.Load();
        SettingsManager.ApplySettings();
        ApplyAudioSettings();
    }

    /// <summary>
    /// Maps settings onto the audio manager: MasterVolume drives SetSfxVolume, and a muted music or
    /// effects flag forces that channel's value to 0. It then starts Song02 from EffectHost, so it
    /// depends on the SoundBank created in LoadContent.
    /// </summary>
    private void ApplyAudioSettings()
    {
        GameSettings settings = SettingsManager.Current;
        global::Effects2.AudioManager.SetSfxVolume(settings.MasterVolume);
        global::Effects2.AudioManager.SetMusicVolume(settings.IsMusicMuted ? 0f : settings.MusicVolume);
        global::Effects2.AudioManager.SetSoundEffectGain(settings.IsSfxMuted ? 0f : settings.SfxVolume);
        global::Effects2.AudioManager.PlaySong(EffectHost.Song02(), true, 1f);
    }

    protected void ResetLevel()
    {
        // With IsTyping set, UpdateFrame skips the menu backdrop.
        IsTyping = true;
        // Clears the per-level flags, counters, encounter, cell ownership and popups before
        // anything new is built.
        IsGameOver2 = false;
        saveQueued = false;
        saveAttempts = 0;
        IsRanked = false;
        ClearUnlockedFlags();
        Encounter = null;
        CellOwners.Clear();
        PopupEffect.Clear();
        EntryTable.Populate(textures);
        // The art catalog and sound bank are only recreated when missing, so existing instances
        // are kept across resets.
        if (textures == null)
        {
            textures = new ArtCatalog(Content, GraphicsDevice);
        }
        if (EffectHost == null)
        {
            EffectHost = new SoundBank(Content);
        }
        // Stops the current song and reapplies the same volume mapping as ApplyAudioSettings, then
        // starts Song04 with a gain argument of 0.56 instead of 1.
        global::Effects2.AudioManager.StopSong();
        GameSettings settings = SettingsManager.Current;
        global::Effects2.AudioManager.SetSfxVolume(settings.MasterVolume);
        global::Effects2.AudioManager.SetMusicVolume(settings.IsMusicMuted ? 0f : settings.MusicVolume);
        global::Effects2.AudioManager.SetSoundEffectGain(settings.IsSfxMuted ? 0f : settings.SfxVolume);
        global::Effects2.AudioManager.PlaySong(EffectHost.Song04(), true, 0.56f);
        player = null;
        FallbackScreen = null;
        Agents.Clear();
        retryCount = 0;
        // The old quest screen is reset before it is replaced with a new instance a few lines
        // below.
        quests?.Reset();
        // The new hero spawns at (300, 300) and takes the shared art catalog. The panels below are
        // built with Font and the catalog's texture 01.
        LocalPlayer = new global::Effects2.Hero(textures.GetTexture042(), new Vector2(300f, 300f), textures);
        ActionPanel = new LevelUpPanel(Font, textures.GetTexture01());
        Lobby = new RewardOverlay();
        quests = new ItemChoiceScreen(Font, textures.GetTexture01());
        InfoPanel = new global::Hud.BuildingCodex(Font, textures.GetTexture01(), Board);
        Actions = new HoverPanel(Font, textures.GetTexture01());
        Tutorial = null;
        hudPanel = new UnitInfoPanel(Font, textures.GetTexture01());
        Hud = new ItemGridPanel(Font, textures.GetTexture01());
        // Both animations use 128 by 128 frames, 8 frames at 0.1 s each, so one cycle lasts 0.8 s.
        sparks = new FrameAnimation(textures.GetTexture19(), 128, 128, 8, 0.1f);
        smoke = new FrameAnimation(textures.GetTexture242(), 128, 128, 8, 0.1f);
        // Built around the LocalPlayer created above, so it has to come after that line. Its
        // viewport is taken from the current screen size.
        Leaderboard = new ElementBrowser(LocalPlayer);
        Leaderboard.SetViewport(ScreenWidth, ScreenHeight);
        Encounter2 = new ModifierRoller();
        Hud2 = new StatusPanel(Font, textures.GetTexture01());
        ReplayRecorder = new WavePanel(Font, textures.GetTexture01());
        NameInputDialog = new MenuScreen(Font, textures.GetTexture01());
        // The dialog's slider starts at the current sfx volume, and its events are then wired to
        // session actions.
        NameInputDialog.SliderValue(global::Effects2.AudioManager.GetSfxVolume());
        NameInputDialog.AddPlayRequested(ResetSession);
        NameInputDialog.AddCreditsRequested(ShowIntroScreen);
        NameInputDialog.AddShopRequested(ToggleFullscreen);
        NameInputDialog.AddExitRequested(ResetGame);
        NameInputDialog.AddProfileRequested(SubmitScore);
        // The ??= stores each delegate in a DelegateCache field the first time, so later resets
        // reuse the same delegate instance.
        NameInputDialog.AddSliderChanged(DelegateCache.onVolumeChanged ??= DelegateCache.Instance.SetSfxVolume);
        NameInputDialog.AddToggleChanged(DelegateCache.onPlain ??= DelegateCache.Instance.ToggleMusicMute);
        FloatingTextManager.Initialize(HudFont);
    }

    /// <summary>
    /// Toggles the building codex on the frame B goes down.
    /// </summary>
    internal void HandleOpenPanelKey(KeyboardState keyboard)
    {
        // Every key handler here bails out while isDialogPending and altPanelVisible are both set.
        if (isDialogPending && altPanelVisible)
        {
            return;
        }
        if (keyboard.IsKeyDown(Keys.B) && !previousKeyboard.IsKeyDown(Keys.B))
        {
            // While a layout is active, B does nothing.
            if (HasActiveLayout())
            {
                return;
            }
            // Opening the codex first clears the pending entity and dismisses Actions, then passes
            // ApplySelection as the callback for the chosen tower kind.
            if (InfoPanel != null && !InfoPanel.IsOpen)
            {
                SetPendingEntity(null);
                Actions?.Dismiss();
                InfoPanel.Open(ApplySelection);
                return;
            }
            if (InfoPanel != null && InfoPanel.IsOpen)
            {
                InfoPanel.Close();
            }
        }
    }

    private void ApplySelection(TowerKind option)
    {
        Board.ShowStat(option);
    }

    /// <summary>
    /// Same open/close toggle as the B key, but it does not clear the pending entity or dismiss
    /// Actions.
    /// </summary>
    public void TogglePanel()
    {
        if (InfoPanel != null && !InfoPanel.IsOpen)
        {
            InfoPanel.Open(ApplySelection);
            return;
        }
        if (InfoPanel != null && InfoPanel.IsOpen)
        {
            InfoPanel.Close();
        }
    }

    internal global::Hud.BuildingCodex GetPanel()
    {
        return InfoPanel;
    }

    public void ShowOverlay()
    {
        // EnsureOpen is called unconditionally, whereas ResumeOverlay only calls Open when the Hud
        // reports closed.
        if (Hud != null)
        {
            Hud.EnsureOpen();
        }
    }

    public void ResumeOverlay()
    {
        if (Hud != null && !Hud.IsOpen())
        {
            Hud.Open();
        }
    }

    public void CloseOverlay()
    {
        Hud?.RebuildSlots();
    }

    /// <summary>
    /// H is handled in priority order: close an open animation queue; otherwise post a message in
    /// team mode; otherwise open the queue under an active layout; otherwise register the first HQ
    /// building.
    /// </summary>
    internal void HandleHealKey(KeyboardState keyboard)
    {
        if (isDialogPending && altPanelVisible)
        {
            return;
        }
        if (keyboard.IsKeyDown(Keys.H) && !previousKeyboard.IsKeyDown(Keys.H))
        {
            if (AnimationQueue.IsOpen)
            {
                AnimationQueue.Close();
                return;
            }
            if (CanSpawnEnemies())
            {
                // The message and its start time of 0 are added together, so Messages and
                // MessageTimes grow in step.
                Messages.Add(StringTable.HealUnavailableMessage());
                MessageTimes.Add(0f);
                return;
            }
            if (HasActiveLayout())
            {
                AnimationQueue.Open(null);
                return;
            }
            // Takes the first matching building in the dictionary's enumeration order. Nothing
            // happens when there is none.
            Building target = BuildingsByCell.Values.FirstOrDefault(IsHqEntity);
            if (target != null)
            {
                RegisterTower(target);
            }
        }
    }

    internal void HandleInventoryKey(KeyboardState keyboard)
    {
        if (isDialogPending && altPanelVisible)
        {
            return;
        }
        bool inventoryPressed = keyboard.IsKeyDown(Keys.I) && !previousKeyboard.IsKeyDown(Keys.I);
        bool tabPressed = keyboard.IsKeyDown(Keys.Tab) && !previousKeyboard.IsKeyDown(Keys.Tab);
        if (inventoryPressed | tabPressed)
        {
            if (IsPaused())
            {
                return;
            }
            if (Hud != null)
            {
                if (HasActiveLayout())
                {
                    // Under an active layout, the inventory only toggles its expanded state when
                    // none of the five overlays is open. An overlay that is null counts as closed.
                    if (!(BannerOverlay?.IsOpen() ?? false)
                        && !(CommandBar?.IsOpen ?? false)
                        && !(MusicPlayer?.IsOpen ?? false)
                        && !(HintPanel?.IsOpen ?? false)
                        && !(EventBanner?.IsOpen ?? false))
                    {
                        Hud.ToggleExpanded();
                        return;
                    }
                }
                else
                {
                    // Without a layout, a press only ensures the inventory is open and never
                    // closes it.
                    Hud.EnsureOpen();
                }
            }
        }
    }

    /// <summary>
    /// Routes K, J and Escape to the economy, overlay menu and leaderboard. It does nothing while
    /// editing, or while a dialog is shown and the session is not ready.
    /// </summary>
    internal void HandleMenuKeys(KeyboardState keyboard)
    {
        if (isDialogPending && altPanelVisible)
        {
            return;
        }
        if (isEditing)
        {
            return;
        }
        if (!IsNoDialog() && !GetIsReady())
        {
            return;
        }
        bool togglePressed = keyboard.IsKeyDown(Keys.K) && !previousKeyboard.IsKeyDown(Keys.K);
        bool escapePressed = keyboard.IsKeyDown(Keys.Escape) && !previousKeyboard.IsKeyDown(Keys.Escape);
        if (Leaderboard == null)
        {
            return;
        }
        if (HasActiveLayout())
        {
            // J is read only in the layout branch, so outside a layout it has no effect here.
            bool overlayPressed = keyboard.IsKeyDown(Keys.J) && !previousKeyboard.IsKeyDown(Keys.J);
            // K toggles the economy and J toggles the overlay menu. Opening either one closes the
            // other, so at most one of them stays open. Neither key acts while paused.
            if (togglePressed && !IsPaused())
            {
                Economy.Toggle();
                if (Economy.IsOpen())
                {
                    OverlayMenu?.Close();
                }
            }
            else if (overlayPressed && !IsPaused())
            {
                OverlayMenu?.Toggle();
                if (OverlayMenu?.IsOpen ?? false)
                {
                    Economy.Close();
                }
            }
            else if (escapePressed && Economy.IsOpen())
            {
                Economy.Close();
            }
            else if (escapePressed)
            {
                if (OverlayMenu?.IsOpen ?? false)
                {
                    OverlayMenu.Close();
                }
            }
            // The leaderboard is forced closed on every call while a layout is active.
            if (Leaderboard.IsOpen)
            {
                Leaderboard.Close();
            }
            return;
        }
        // Outside a layout, K toggles the leaderboard and Escape only closes it.
        if (togglePressed)
        {
            Leaderboard.Toggle();
            return;
        }
        if (escapePressed && Leaderboard.IsOpen)
        {
            Leaderboard.Close();
        }
    }

    /// <summary>
    /// Applies a stat delta to the given team. Unlock stats add a tag to the team's tag set; all
    /// other stats update the local tallies and the matching buildings. Unless the change came from
    /// the network, it is sent on through ActiveDialog.
    /// </summary>
    public void ApplyStatChange(string stat, int amount, int team, ElementType element, bool onlySpecial, bool fromNetwork)
    {
        if (!string.IsNullOrEmpty(stat) && stat.StartsWith(StringTable.UnlockPrefix()))
        {
            // The tag is whatever follows the unlock prefix. A stat equal to the prefix alone
            // yields an empty tag, which is not stored but is still forwarded.
            string tag = stat.Substring(StringTable.UnlockPrefix().Length);
            if (!string.IsNullOrEmpty(tag))
            {
                // A team's tag set is created on first use, and the HashSet ignores duplicate
                // tags.
                if (!GetTagsByCategory().TryGetValue(team, out HashSet<string> tags))
                {
                    tags = new HashSet<string>();
                    GetTagsByCategory()[team] = tags;
                }
                tags.Add(tag);
            }
            if (!fromNetwork && GetIsReady() && ActiveDialog != null)
            {
                // The message is the command prefix, the stat, the element as an integer and 1 or
                // 0 for onlySpecial, joined by the separator. The amount and team are passed as
                // separate arguments.
                string message = $"{StringTable.StatChangeCommandPrefix()}{stat}{StringTable.StatKeySeparator()}{(int)element}{StringTable.StatKeySeparator()}{(onlySpecial ? 1 : 0)}";
                ActiveDialog.SendMapEvent(message, amount, team);
            }
            return;
        }
        // Tallies are only kept for the team equal to LocalPlayer.Level and for the nine tracked
        // stats. A missing key starts at 0 before the amount is added.
        if (LocalPlayer != null && team == LocalPlayer.Level && IsKnownKey(stat))
        {
            string key = BuildStatKey(stat, element, onlySpecial);
            if (!LocalPlayer.Tallies.ContainsKey(key))
            {
                LocalPlayer.Tallies[key] = 0;
            }
            LocalPlayer.Tallies[key] += amount;
        }
        // A building is affected only if its Group matches the team. ElementType.None matches
        // every element. With onlySpecial set, only the three excluded kinds get through.
        foreach (Building building in BuildingsByCell.Values)
        {
            if (building.Group != team)
            {
                continue;
            }
            if (element != ElementType.None && building.PrimaryElement() != element)
            {
                continue;
            }
            if (onlySpecial
                && building.Kind != StringTable.ExcludedKind1()
                && building.Kind != StringTable.ExcludedKind2()
                && building.Kind != StringTable.ExcludedKind3())
            {
                continue;
            }
            // Each stat name matches at most one branch. A stat name that matches none leaves the
            // buildings unchanged, but it is still forwarded below.
            if (stat == StringTable.StatName1())
            {
                building.Experience(building.Experience() + amount);
            }
            else if (stat == StringTable.StatName2())
            {
                building.Regen(building.Regen() + amount);
            }
            else if (stat == StringTable.StatName3())
            {
                // Health rises by the same amount as MaxHealth, so the current fraction of health
                // is not kept.
                building.MaxHealth(building.MaxHealth() + amount);
                building.Health(building.Health() + amount);
            }
            else if (stat == StringTable.StatName4())
            {
                building.BaseDamage(building.Damage2() + amount);
            }
            else if (stat == StringTable.StatName5())
            {
                // This stat only affects the healer kind. Other buildings that pass the filters
                // are skipped.
                if (building.Kind == StringTable.HealerKind())
                {
                    building.HealAmount += amount;
                }
            }
            else if (stat == StringTable.StatName6())
            {
                building.Stacks(building.Stacks() + amount);
            }
            else if (stat == StringTable.StatName7())
            {
                // These stats scale with the number of entries in Effects2; with amount 2 and
                // three entries, regen rises by 6.
                building.Regen(building.Regen() + amount * building.Effects2.Count);
            }
            else if (stat == StringTable.StatName8())
            {
                building.Experience(building.Experience() + amount * building.Effects2.Count);
            }
            else if (stat == StringTable.StatName9())
            {
                int bonus = amount * building.Effects2.Count;
                building.MaxHealth(building.MaxHealth() + bonus);
                building.Health(building.Health() + bonus);
            }
            else if (stat == StringTable.StatName10())
            {
                int count = building.Effects2.Count;
                // Each entry shrinks the scale by 1% of amount, floored at 0.1. Scale 1.0 with
                // amount 5 and four entries becomes 0.8, and any larger drop stops at 0.1.
                building.Scale = Math.Max(0.1f, building.Scale - amount * 0.01f * count);
            }
        }
        // Non-unlock stats are forwarded in the same message format as unlocks, after the local
        // changes have been applied.
        if (!fromNetwork && GetIsReady() && ActiveDialog != null)
        {
            string message = $"{StringTable.StatChangeCommandPrefix()}{stat}{StringTable.StatKeySeparator()}{(int)element}{StringTable.StatKeySeparator()}{(onlySpecial ? 1 : 0)}";
            ActiveDialog.SendMapEvent(message, amount, team);
        }
    }

    /// <summary>
    /// Only these nine stat names are tallied on the local player. All other names still reach the
    /// buildings.
    /// </summary>
    private static bool IsKnownKey(string key)
    {
        return key == StringTable.TrackedStat1()
            || key == StringTable.TrackedStat2()
            || key == StringTable.TrackedStat3()
            || key == StringTable.TrackedStat4()
            || key == StringTable.TrackedStat5()
            || key == StringTable.TrackedStat6()
            || key == StringTable.TrackedStat7()
            || key == StringTable.TrackedStat8()
            || key == StringTable.TrackedStat9();
    }

    /// <summary>
    /// Example: stat S, element value 3 and onlySpecial true give S, 3 and 1 joined by the
    /// separator, the same layout as the forwarded message without its command prefix.
    /// </summary>
    private static string BuildStatKey(string stat, ElementType element, bool onlySpecial)
    {
        return $"{stat}{StringTable.StatKeySeparator()}{(int)element}{StringTable.StatKeySeparator()}{(onlySpecial ? 1 : 0)}";
    }

    /// <summary>
    /// Animates the menu backdrop. It returns immediately while IsTyping is set, which ResetLevel
    /// sets.
    /// </summary>
    internal void UpdateFrame(GameTime gameTime)
    {
        if (IsTyping)
        {
            return;
        }
        float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
        Time += dt;
        // Two independent accumulators, advancing at 2 and 15 units per second.
        panelScroll += dt * 2f;
        panelScrollTarget += dt * 15f;
        // Assigning a new button list restarts the reveal and sets wasRightDown until the
        // left button is seen released.
        if (!ReferenceEquals(stateLock, Embers))
        {
            stateLock = Embers;
            revealTime = 0f;
            wasRightDown = true;
        }
        revealTime += dt;
        // The flag is cleared on the first frame the scaled left button is seen released.
        if (wasRightDown)
        {
            if (ScaledMouse.GetScaledState().LeftButton == ButtonState.Released)
            {
                wasRightDown = false;
            }
        }
        LayoutItems();
        // panelDragging acts as a one-time flag here: the particles are created on the first frame
        // and then left alone.
        if (!panelDragging)
        {
            InitializeParticles();
            panelDragging = true;
        }
        foreach (Particle orb in Orbs)
        {
            // Each orb circles its Origin with a horizontal radius of velocityX and half that
            // vertically, with the vertical motion at 0.7 times the frequency. scaleX is used as a
            // phase, and scaleY pulses between 0 and 1.
            float angle = Time * orb.velocityY + orb.scaleX;
            orb.Position = orb.Origin + new Vector2((float)Math.Cos(angle) * orb.velocityX, (float)Math.Sin(angle * 0.7f) * orb.velocityX * 0.5f);
            orb.scaleY = 0.5f + 0.5f * (float)Math.Sin(Time * orb.depth + orb.scaleX);
        }
        foreach (Spark spark in PendingHeals)
        {
            // ((sin + 1) / 2) squared lies in 0..1, so height lies in 0.3..1.0, and squaring keeps
            // it near the dim end for longer.
            spark.height = 0.3f + 0.7f * (float)Math.Pow((Math.Sin(Time * spark.offsetX + spark.offsetY) + 1d) * 0.5, 2d);
        }
        // Motes rise at 20 px/s and fade by speed per second. One that fades out or passes 100 px
        // above the top is respawned 50 px below the bottom with thickness 0.8, so the count never
        // changes.
        for (int i = Motes.Count - 1; i >= 0; i--)
        {
            Ember ember = Motes[i];
            ember.radius += ember.startAngle * dt;
            ember.Center.Y -= 20f * dt;
            ember.thickness -= ember.speed * dt;
            if (ember.thickness <= 0f || ember.Center.Y < -100f)
            {
                ember.Center = new Vector2(random.Next(0, ScreenWidth), ScreenHeight + 50);
                ember.thickness = 0.8f;
                ember.segments = random.Next(0, 6);
            }
        }
        // The timer is reset rather than carried over, so at 60 fps, where dt is about 0.0167, at
        // most one burst spawns per frame.
        smoothedValue -= dt;
        if (smoothedValue <= 0f)
        {
            smoothedValue = 0.015f;
            float x = RandomExtensions.NextFloat(random, 0f, ScreenWidth);
            // Spawns in the bottom 2% of the screen; with ScreenHeight 720, y falls between 705.6
            // and 720.
            float y = ScreenHeight - RandomExtensions.NextFloat(random, 0f, ScreenHeight * 0.02f);
            Vector2 origin = new Vector2(x, y);
            Color color = Color.Lerp(Color.DarkOrange, Color.DarkRed, RandomExtensions.NextFloat(random, 0f, 1f));
            GetParticleSystem().SpawnUpwardParticles(origin, 3, color, 20f, 2.2f);
            // About 12% of bursts also add one glint at a random spot, warm 75% of the time and
            // purple otherwise, at half strength.
            if (RandomExtensions.NextFloat(random, 0f, 1f) < 0.12f)
            {
                Vector2 position = new Vector2(random.Next(0, ScreenWidth), random.Next(0, ScreenHeight));
                Color glint = RandomExtensions.NextFloat(random, 0f, 1f) < 0.75f ? new Color(255, 200, 110) : Color.MediumPurple;
                GetParticleSystem().SpawnUpwardParticles(position, 1, glint * 0.5f, 5f, 2.2f);
            }
        }
        // Iterating backwards lets RemoveAt drop expired effects without skipping the next one.
        for (int i = Effects.Count - 1; i >= 0; i--)
        {
            Effects[i].Update(gameTime);
            if (Effects[i].Life <= 0f)
            {
                Effects.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Rebuilds the backdrop lists: 8 orbs, 150 sparks and 12 motes. The glow texture is created
    /// only once and kept across calls.
    /// </summary>
    private void InitializeParticles()
    {
        Orbs.Clear();
        PendingHeals.Clear();
        Motes.Clear();
        if (glowTexture == null)
        {
            // A 64 by 64 radial falloff. Distance is normalized so the edge midpoints are 1, and
            // intensity is (1 - d) squared clamped to 0, so the corners are 0.
            Color[] pixels = new Color[4096];
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    // The 0.5 samples pixel centers, keeping the falloff symmetric. Pixel (48, 32)
                    // gives d of about 0.516 and an intensity of about 0.234.
                    float dx = (x - 32f + 0.5f) / 32f;
                    float dy = (y - 32f + 0.5f) / 32f;
                    float distance = (float)Math.Sqrt(dx * dx + dy * dy);
                    float intensity = MathHelper.Clamp(1f - distance, 0f, 1f);
                    intensity *= intensity;
                    // Multiplying Color.White scales all four channels, alpha included.
                    pixels[y * 64 + x] = Color.White * intensity;
                }
            }
            glowTexture = new Texture2D(GraphicsDevice, 64, 64);
            glowTexture.SetData(pixels);
        }
        // The six colors are cycled with i % 6, so orbs 6 and 7 reuse the first two colors.
        Color[] palette =
        {
            new Color(255, 110, 40),
            new Color(255, 200, 90),
            new Color(150, 70, 200),
            new Color(220, 60, 30),
            new Color(255, 160, 60),
            new Color(120, 60, 160)
        };
        for (int i = 0; i < 8; i++)
        {
            Orbs.Add(new Particle
            {
                Origin = new Vector2(random.Next(100, ScreenWidth - 100), random.Next(150, ScreenHeight - 200)),
                Position = Vector2.Zero,
                rotation = random.Next(20, 50),
                tint = palette[i % palette.Length],
                depth = RandomExtensions.NextFloat(random, 1f, 3f),
                scaleX = RandomExtensions.NextFloat(random, 0f, 6.2831855f),
                scaleY = 1f,
                velocityX = random.Next(30, 80),
                velocityY = RandomExtensions.NextFloat(random, 0.3f, 0.8f)
            });
        }
        for (int i = 0; i < 150; i++)
        {
            Color color;
            // Spark colors: 50% white, 20% light cyan, 15% light goldenrod and 15% lavender.
            float roll = RandomExtensions.NextFloat(random, 0f, 1f);
            if (roll < 0.5f)
            {
                color = Color.White;
            }
            else if (roll < 0.7f)
            {
                color = Color.LightCyan;
            }
            else if (roll < 0.85f)
            {
                color = Color.LightGoldenrodYellow;
            }
            else
            {
                color = Color.Lavender;
            }
            PendingHeals.Add(new Spark
            {
                Anchor = new Vector2(random.Next(0, ScreenWidth), random.Next(0, ScreenHeight)),
                width = RandomExtensions.NextFloat(random, 1f, 3f),
                height = RandomExtensions.NextFloat(random, 0.3f, 1f),
                offsetX = RandomExtensions.NextFloat(random, 1f, 4f),
                offsetY = RandomExtensions.NextFloat(random, 0f, 6.2831855f),
                textColor = color
            });
        }
        for (int i = 0; i < 12; i++)
        {
            Motes.Add(new Ember
            {
                Center = new Vector2(random.Next(0, ScreenWidth), random.Next(0, ScreenHeight)),
                radius = RandomExtensions.NextFloat(random, 0f, 6.2831855f),
                startAngle = RandomExtensions.NextFloat(random, -0.5f, 0.5f),
                sweep = RandomExtensions.NextFloat(random, 20f, 40f),
                thickness = RandomExtensions.NextFloat(random, 0.2f, 0.8f),
                speed = RandomExtensions.NextFloat(random, 0.05f, 0.15f),
                segments = random.Next(0, 6)
            });
        }
    }

    /// <summary>
    /// Rebuilds the lists passed to Grid.UpdateLighting. Nothing is cleared unless Grid.Cells and
    /// LocalPlayer both exist.
    /// </summary>
    private void RefreshSelectionTargets()
    {
        if (Grid?.Cells == null || LocalPlayer == null)
        {
            return;
        }
        Selection.Clear();
        bool teamMode = CanSpawnEnemies();
        foreach (Building building in BuildingsByCell.Values)
        {
            if (building != null)
            {
                // In team mode, buildings on the player's team are kept; otherwise every building
                // with a non-negative Group is kept.
                if (teamMode ? ToTileIndex(building.Group) == GetPlayerTeam() : building.Group >= 0)
                {
                    Selection.Add(building);
                }
            }
        }
        // The destination is only passed while the player is still moving.
        Vector2? destination = player == null || player.HasArrived() ? null : player.Destination;
        Positions.Clear();
        if (ActiveLevel != null)
        {
            foreach (var enemy in ActiveLevel.GetEnemies().Values)
            {
                if (enemy != null && enemy.IsAlive())
                {
                    // Living enemies and seekers are kept when they are on the player's team in
                    // team mode, or on LocalPlayer.Level otherwise.
                    if (teamMode ? ToTileIndex(enemy.Lane) == GetPlayerTeam() : enemy.Lane == LocalPlayer.Level)
                    {
                        Positions.Add(enemy.Position);
                    }
                }
            }
        }
        foreach (Seeker seeker in HitTester.Entries)
        {
            if (seeker != null && seeker.IsAlive)
            {
                if (teamMode ? ToTileIndex(seeker.Team) == GetPlayerTeam() : seeker.Team == LocalPlayer.Level)
                {
                    Positions.Add(seeker.Position);
                }
            }
        }
        Grid?.UpdateLighting(LocalPlayer.Position, Selection, destination, Positions);
    }

    /// <summary>
    /// Queues labeled steps for UpdateSequence. With null steps nothing changes and onComplete is
    /// not called.
    /// </summary>
    private void StartSequence(IEnumerable<(string, Action)> steps, Action onComplete)
    {
        if (steps == null)
        {
            return;
        }
        Actions2.Clear();
        ProgressValue = 0;
        Footer = StringTable.SequenceStartStatus();
        isProgressVisible = false;
        MessageTimer = 0.2f;
        foreach ((string label, Action action) in steps)
        {
            SequenceStep step = new SequenceStep();
            step.owner = this;
            step.onComplete = action;
            // Steps with a null action are skipped and not counted. Blank labels are replaced by
            // the default label.
            if (step.onComplete != null)
            {
                step.statusValue = string.IsNullOrWhiteSpace(label) ? StringTable.DefaultStepLabel() : label;
                Actions2.Enqueue(step.Run);
            }
        }
        // ProgressMax counts only the queued steps. With none queued, onComplete runs here at
        // once.
        ProgressMax = Actions2.Count;
        pendingAction = onComplete;
        confirmAccepted = ProgressMax > 0;
        if (!confirmAccepted)
        {
            pendingAction?.Invoke();
            pendingAction = null;
        }
    }

    /// <summary>
    /// Runs at most one step per call, and only once isProgressVisible is true. MessageTimer first
    /// counts down by DefaultScale per call, starting from 0.2.
    /// </summary>
    private void UpdateSequence()
    {
        if (!confirmAccepted)
        {
            return;
        }
        if (!isProgressVisible)
        {
            return;
        }
        if (MessageTimer > 0f)
        {
            MessageTimer -= DefaultScale;
            return;
        }
        if (Actions2.Count > 0)
        {
            // With three steps queued, three calls run them and the next call finishes the
            // sequence.
            Actions2.Dequeue()?.Invoke();
            ProgressValue++;
            return;
        }
        confirmAccepted = false;
        Footer = StringTable.SequenceDoneStatus();
        // pendingAction is cleared before the callback runs, so a callback that starts a new
        // sequence keeps its own pendingAction.
        Action callback = pendingAction;
        pendingAction = null;
        if (callback == null)
        {
            return;
        }
        callback();
    }
}
