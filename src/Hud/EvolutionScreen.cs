/*
 * Runs a full-screen chooser over the world's paths. Open resets state and stores a close
 * callback. Update advances timers, the carousel ease, particles and input. Draw renders from the
 * same fields. m_selectedIndex moves in whole steps with no bounds, m_scrub eases after it, and
 * reads into BiomeData.Biomes wrap the value first. Confirming once m_scrub has settled calls
 * Choose, which writes the path into the game session and starts m_exitAt. From then on Update
 * ignores input and plays a timed exit that Draw mirrors, and at its end IsOpen turns false and
 * the callback runs once.
 */
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Hud;

/// <summary>
/// Full-screen path picker: a scrolling starfield behind a carousel of every world path,
/// with the focused path's details on a card below. Choosing a path (ENTER / SPACE, the
/// button or a click) applies it. The screen then plays a sweep → whiteout → fade
/// sequence and closes. Each path has its own ambient particle style.
/// </summary>
internal class EvolutionScreen
{
    /// <summary>
    /// Snapshots keep updating during this delay, so a key or button still held when it ends does
    /// not count as a new press.
    /// </summary>
    private const float InputDelaySeconds = 0.3f;  // input is ignored right after opening
    /// <summary>
    /// Used as a per-second rate. At 60 updates a second, each step closes about 12% of the gap
    /// between m_scrub and its target. Hover glows go from 0 to 1 in about 0.14 s.
    /// </summary>
    private const float EaseRate          = 7f;    // scrub and hover easing
    /// <summary>
    /// Spawning pauses while this many are alive, and culling in UpdateParticles frees room again.
    /// </summary>
    private const int   ParticleCap       = 170;   // live particles at once
    private const float CenterYFraction   = 0.36f; // carousel height on screen
    /// <summary>
    /// The three exit phases run back to back on m_exitAt: sweep 0–1.5 s, hold 1.5–1.8 s, fade
    /// 1.8–2.7 s. After that Update closes the screen.
    /// </summary>
    private const float SweepSeconds      = 1.5f;  // chosen path flies to the centre
    private const float HoldSeconds       = 0.3f;  // whiteout holds
    private const float FadeSeconds       = 0.9f;  // everything fades out

    private static readonly Color BorderColor = new(64, 132, 222);
    private static readonly Color AccentColor = new(120, 205, 255);
    private static readonly Color CueColor    = new(120, 230, 140);
    private static readonly Color HintColor   = new(240, 115, 105);
    private static readonly Color MutedColor  = new(165, 180, 205);

    /// <summary>
    /// Seeded by Choose and sped up by Update. Draw uses it only for the chosen path during the
    /// exit.
    /// </summary>
    private float   m_spinFrame;     // sprite frame of the chosen path while exiting
    private bool    m_cameraKicked;  // camera zoom / shake already triggered
    private Action? m_onClose;
    /// <summary>
    /// Stays unwrapped like m_selectedIndex, so stepping from the last path to the first eases
    /// forward one step instead of running back across the whole list.
    /// </summary>
    private float   m_scrub;         // eased toward m_selectedIndex
    /// <summary>
    /// Never wrapped, so it may go negative or past the path count. WrappedIndex maps it into the
    /// array.
    /// </summary>
    private int     m_selectedIndex;
    private float   m_elapsed;       // seconds since Open()
    private float   m_alpha;         // fade-in of the whole screen
    /// <summary>
    /// Set to 1 on each browse step and decays to 0 in about 0.45 s.
    /// </summary>
    private float   m_selectFlash;   // short glow after browsing

    private MouseState    m_previousMouse;
    private KeyboardState m_previousKeyboard;

    private SpriteFont? m_font;
    private Texture2D?  m_pixel;
    private Texture2D?  m_glow;

    /// <summary>
    /// Hit boxes in viewport units, rebuilt by Layout on every Update and Draw so they follow the
    /// current viewport size.
    /// </summary>
    private Rectangle m_leftArrow;
    private Rectangle m_rightArrow;
    private Rectangle m_confirmButton;
    /// <summary>
    /// Hover levels in 0..1, eased up while the pointer is over the matching box and down
    /// otherwise. Only drawing reads them.
    /// </summary>
    private float     m_leftHot;
    private float     m_rightHot;
    private float     m_confirmHot;

    /// <summary>
    /// Also the exit clock. Choose sets it to 0, Update adds elapsed time, and Draw derives each
    /// exit phase from it.
    /// </summary>
    private float m_exitAt = -1f;    // >= 0 once the exit sequence is playing

    private readonly List<EvolutionParticle> m_particles   = new();
    private readonly Random                  m_particleRng = new();

    public bool IsOpen { get; private set; }

    private bool IsExiting => m_exitAt >= 0f;

    /// <summary>
    /// The double modulo keeps the result in 0..Length-1 even for negative indices, because C# %
    /// keeps the dividend's sign. With 8 paths, -1 gives (-1 % 8 + 8) % 8 = 7. Biomes needs at
    /// least one entry, since a zero length makes the modulo divide by zero.
    /// </summary>
    private int WrappedIndex =>
        (m_selectedIndex % BiomeData.Biomes.Length + BiomeData.Biomes.Length) % BiomeData.Biomes.Length;

    /// <summary>
    /// Follows m_selectedIndex rather than m_scrub, so it names the target path even while the
    /// carousel is still easing toward it.
    /// </summary>
    private Modifiers Selected => BiomeData.Biomes[WrappedIndex];

    /// <summary>
    /// Maps a path's behaviour to how its ambient particles spawn and move. Any kind not listed
    /// falls back to Fall.
    /// </summary>
    private static ParticleStyle StyleFor(BiomeKind behavior)
    {
        switch (behavior)
        {
            case BiomeKind.Toxic:
            case BiomeKind.Tidal:
                return ParticleStyle.Drift;
            case BiomeKind.Inferno:
            case BiomeKind.Cursed:
            case BiomeKind.Volcanic:
                return ParticleStyle.Ember;
            case BiomeKind.Bloom:
            case BiomeKind.Radiant:
                return ParticleStyle.Orbit;
            case BiomeKind.Void:
                return ParticleStyle.Vortex;
            default:
                return ParticleStyle.Fall;
        }
    }

    /// <summary>
    /// Resets the per-visit state so each visit starts on the first path with no exit running.
    /// Hover levels and the glow texture carry over from earlier visits.
    /// </summary>
    public void Open(Action onClose)
    {
        IsOpen            = true;
        // Held until the exit finishes. Update clears it before calling it.
        m_onClose         = onClose;
        m_elapsed         = 0f;
        m_alpha           = 0f;
        m_selectedIndex   = 0;
        m_scrub           = 0f;
        m_selectFlash     = 0f;
        m_exitAt          = -1f;
        m_cameraKicked    = false;
        m_particles.Clear();

        // Seed the input snapshots so the opening click doesn't count as a fresh press.
        m_previousMouse    = ScaledMouse.GetScaledState();
        m_previousKeyboard = Keyboard.GetState();
    }

    /// <summary>
    /// Places the two arrows at carousel height and the confirm button at the bottom centre. The
    /// side margin is at least 30 px: a 1280-wide viewport gives 1280 / 14 = 91 px.
    /// </summary>
    private void Layout()
    {
        var viewport = GameSession.GetScreenViewport();
        var centerY  = (int)(viewport.Height * CenterYFraction);
        int arrowW   = 72;
        int arrowH   = 110;
        var margin   = Math.Max(30, viewport.Width / 14);

        m_leftArrow     = new Rectangle(margin, centerY - arrowH / 2, arrowW, arrowH);
        m_rightArrow    = new Rectangle(viewport.Width - margin - arrowW, centerY - arrowH / 2, arrowW, arrowH);
        // The button is 300 × 54, and its bottom edge sits 36 px above the bottom of the viewport.
        m_confirmButton = new Rectangle((viewport.Width - 300) / 2, viewport.Height - 54 - 36, 300, 54);
    }

    /// <summary>
    /// Each call advances the timers and fade, eases the carousel and moves particles, then either
    /// drives the exit or reads input. Input is acted on only when no exit is running and
    /// InputDelaySeconds have passed since Open.
    /// </summary>
    public void Update(GameTime gameTime)
    {
        if (!IsOpen) return;

        var deltaSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
        m_elapsed        = m_elapsed + deltaSeconds;
        // Fades the screen in over 0.25 s.
        m_alpha          = Math.Min(1f, m_alpha + 4f * deltaSeconds);
        m_selectFlash    = Math.Max(0f, m_selectFlash - deltaSeconds * 2.2f);

        Layout();
        // Exponential ease. The step factor is capped at 1, so a long frame lands on the target
        // instead of overshooting.
        m_scrub = m_scrub + (m_selectedIndex - m_scrub) * Math.Min(1f, EaseRate * deltaSeconds);
        // The snap is needed because Update only calls Choose when m_scrub equals m_selectedIndex
        // exactly, and the ease alone approaches that value only gradually.
        if (Math.Abs(m_selectedIndex - m_scrub) < 0.002f)
        {
            m_scrub = m_selectedIndex;
        }

        // Particles keep moving during the exit. Draw stops showing them once the sweep ends.
        UpdateParticles(deltaSeconds);

        if (IsExiting)
        {
            m_exitAt += deltaSeconds;
            var sweep = Microsoft.Xna.Framework.MathHelper.Clamp(m_exitAt / SweepSeconds, 0f, 1f);
            // The chosen sprite's frame rate rises from 20 to 120 frames a second as the sweep
            // goes from 0 to 1.
            m_spinFrame += deltaSeconds * 20f * (1f + sweep * 5f);

            // Fires the camera zoom and shake once, at the end of the hold (1.8 s). m_cameraKicked
            // blocks repeats on later frames.
            if (!m_cameraKicked && m_exitAt >= SweepSeconds + HoldSeconds)
            {
                m_cameraKicked = true;
                var camera = GameSession.GetInstance().Camera2;
                camera?.BeginZoomTransition(2.6f, 0.18f);
                camera?.StartShake(10f, 0.6f);
            }

            // Closes at 2.7 s. The callback is taken and cleared before it runs, so it fires once,
            // and an Open called from inside it keeps its new callback.
            if (m_exitAt >= SweepSeconds + HoldSeconds + FadeSeconds)
            {
                IsOpen = false;
                var onClose = m_onClose;
                m_onClose = null;
                onClose?.Invoke();
            }
            // Exiting frames return here, so the input snapshots are not refreshed during the
            // exit.
            return;
        }

        KeyboardState keyboard = Keyboard.GetState();
        // A press counts only on the frame a key goes from up to down, compared with the snapshot
        // from the previous input frame.
        bool JustPressed(Keys key) => keyboard.IsKeyDown(key) && !m_previousKeyboard.IsKeyDown(key);

        var mouse = ScaledMouse.GetScaledState();
        var mp    = mouse.Position;

        // Hover levels update even during the input delay, so the arrows can light up before they
        // accept clicks.
        m_leftHot    = Microsoft.Xna.Framework.MathHelper.Clamp(m_leftHot + (m_leftArrow.Contains(mp) ? deltaSeconds * EaseRate : -deltaSeconds * EaseRate), 0f, 1f);
        m_rightHot   = Microsoft.Xna.Framework.MathHelper.Clamp(m_rightHot + (m_rightArrow.Contains(mp) ? deltaSeconds * EaseRate : -deltaSeconds * EaseRate), 0f, 1f);
        m_confirmHot = Microsoft.Xna.Framework.MathHelper.Clamp(m_confirmHot + (m_confirmButton.Contains(mp) ? deltaSeconds * EaseRate : -deltaSeconds * EaseRate), 0f, 1f);

        var left    = JustPressed(Keys.Left) || JustPressed(Keys.A);
        var right   = JustPressed(Keys.Right) || JustPressed(Keys.D);
        var confirm = JustPressed(Keys.Enter) || JustPressed(Keys.Space);

        // Snapshots are stored before the delay check below, so a key held through the delay never
        // yields a press when the delay ends.
        m_previousKeyboard = keyboard;

        // A click is the frame the left button changes from released to pressed.
        var clicked = mouse.LeftButton == ButtonState.Pressed && m_previousMouse.LeftButton == ButtonState.Released;
        m_previousMouse = mouse;

        if (m_elapsed < InputDelaySeconds)
        {
            return;
        }

        // A click maps to the first box containing the pointer, checked in the order left arrow,
        // right arrow, button. A click anywhere else is ignored.
        if (clicked)
        {
            if (m_leftArrow.Contains(mp)) left = true;
            else if (m_rightArrow.Contains(mp)) right = true;
            else if (m_confirmButton.Contains(mp)) confirm = true;
        }

        // Left and right in the same frame cancel out but still restart the flash.
        if (left)  { m_selectedIndex--; m_selectFlash = 1f; }
        if (right) { m_selectedIndex++; m_selectFlash = 1f; }
        // A confirm is dropped, not queued, while the carousel is moving. Because a browse step
        // above moves the target first, a confirm pressed together with a single arrow is dropped
        // too.
        if (confirm && m_scrub == m_selectedIndex)
        {
            Choose();
        }
    }

    /// <summary>
    /// Applies the focused path to the session and starts the exit. The grid takes the path's biome
    /// before it is regenerated with a fresh seed from the session's random source, and Decorate
    /// then runs on the new layout.
    /// </summary>
    private void Choose()
    {
        BiomeData.CurrentKind = Selected.Behavior;

        var session = GameSession.GetInstance();
        if (session.Grid != null)
        {
            session.Grid.Biome = Selected.Biome;
        }
        session.Grid?.Regenerate(session.random.Next());
        session.Grid?.Decorate();

        // MaxStacks only ever raises the found building's Level2. A higher value already there is
        // kept, and nothing changes when no building is found.
        if (Selected.MaxStacks > 0)
        {
            Building? building = session.FindTowerByType(StringTable.eT());
            if (building != null && building.Level2 < Selected.MaxStacks)
            {
                building.Level2 = Selected.MaxStacks;
            }
        }

        // Messages and MessageTimes each gain one entry here, with the new time starting at 0.
        session.Messages.Add($"{StringTable.BaD()}{Selected.DisplayName}{StringTable.agQ()}{Selected.Summary}{StringTable.BL()}");
        session.MessageTimes.Add(0f);

        m_exitAt       = 0f;
        // Starts from the same frame Draw was showing for this path (t × 20 + index × 25), so the
        // sprite keeps its pose as the spin speeds up.
        m_spinFrame    = (float)session.GetElapsedTime().TotalSeconds * 20f + WrappedIndex * 25f;
        m_cameraKicked = false;
    }

    /// <summary>
    /// Spawns new particles around the carousel centre in the focused path's style, then ages,
    /// moves and culls every live one. Particles from earlier paths keep their own Kind, so styles
    /// mix for a while after browsing.
    /// </summary>
    private void UpdateParticles(float deltaSeconds)
    {
        var viewport = GameSession.GetScreenViewport();
        var center   = new Vector2(viewport.Width / 2f, viewport.Height * CenterYFraction);
        var radius   = CoreSize();
        var path     = Selected;
        var style    = StyleFor(path.Behavior);
        // light is the path colour 60% of the way to white, used for the occasional brighter
        // spark.
        var light    = Color.Lerp(path.PrimaryColor, Color.White, 0.6f);

        // The count is per call, not per second. Embers spawn three at a time for a denser plume.
        var spawnCount = style == ParticleStyle.Ember ? 3 : 2;
        for (var i = 0; i < spawnCount && m_particles.Count < ParticleCap; i++)
        {
            var angle    = (float)(m_particleRng.NextDouble() * Math.PI * 2d);
            // The spawn ring spans 1.05 to 1.95 core radii, just outside the focused sprite.
            var distance = radius * (1.05f + (float)m_particleRng.NextDouble() * 0.9f);
            var onRing   = center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * distance;

            var particle = new EvolutionParticle
            {
                Kind  = style,
                Seed  = (float)m_particleRng.NextDouble() * 1000f,
                Life  = 2.2f + (float)m_particleRng.NextDouble() * 2.5f,
                Color = path.PrimaryColor,
            };

            switch (style)
            {
                case ParticleStyle.Drift:
                    particle.Position = onRing;
                    // Drift rises at 12–32 px/s. The loop below adds its sideways sway each step.
                    particle.Velocity = new Vector2(0f, -(12f + (float)m_particleRng.NextDouble() * 20f));
                    particle.Size     = 2.5f + (float)m_particleRng.NextDouble() * 2.5f;
                    if (m_particleRng.Next(4) == 0)
                    {
                        particle.Color = light;
                    }
                    break;
                case ParticleStyle.Ember:
                    // embers rise from the lower half of the ring
                    particle.Position = center + new Vector2(MathF.Cos(angle), Math.Abs(MathF.Sin(angle))) * distance;
                    particle.Velocity = new Vector2(((float)m_particleRng.NextDouble() - 0.5f) * 30f, -(45f + (float)m_particleRng.NextDouble() * 70f));
                    particle.Size     = 2f + (float)m_particleRng.NextDouble() * 3f;
                    particle.Color    = m_particleRng.Next(3) == 0 ? light : path.PrimaryColor;
                    // Embers live 1.32–2.82 s instead of 2.2–4.7 s.
                    particle.Life    *= 0.6f;
                    break;
                case ParticleStyle.Orbit:
                    particle.Position = onRing;
                    // The velocity is perpendicular to the spawn angle, so the spark starts along
                    // the ring's tangent at 10–24 px/s. The update loop never changes an Orbit
                    // spark's velocity, so it keeps that straight heading.
                    particle.Velocity = new Vector2(-MathF.Sin(angle), MathF.Cos(angle)) * (10f + (float)m_particleRng.NextDouble() * 14f);
                    particle.Size     = 2f + (float)m_particleRng.NextDouble() * 3.5f;
                    if (m_particleRng.Next(3) == 0)
                    {
                        particle.Color = Color.White;
                    }
                    break;
                case ParticleStyle.Vortex:
                    // Vortex sparks start farther out, at 1.6–3.2 radii, moving tangentially at
                    // 50–105 px/s. The loop below pulls them inward, so they curve toward the
                    // centre.
                    particle.Position = center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * (radius * (1.6f + (float)m_particleRng.NextDouble() * 1.6f));
                    particle.Velocity = new Vector2(-MathF.Sin(angle), MathF.Cos(angle)) * (50f + (float)m_particleRng.NextDouble() * 55f);
                    particle.Size     = 1.8f + (float)m_particleRng.NextDouble() * 2.6f;
                    // A fixed 5 s life, though the centre check below can remove a spark sooner.
                    particle.Life     = 5f;
                    if (m_particleRng.Next(3) == 0)
                    {
                        particle.Color = Color.White;
                    }
                    else if (m_particleRng.Next(3) == 0)
                    {
                        particle.Color = light;
                    }
                    break;
                default:
                    // falls from above the carousel
                    particle.Position = new Vector2(center.X + ((float)m_particleRng.NextDouble() - 0.5f) * radius * 3.4f,
                        center.Y - radius * (1.1f + (float)m_particleRng.NextDouble() * 0.8f));
                    // Spread ±1.7 radii sideways, starting 1.1–1.9 radii above the centre and
                    // falling at 22–48 px/s.
                    particle.Velocity = new Vector2(0f, 22f + (float)m_particleRng.NextDouble() * 26f);
                    particle.Size     = 1.8f + (float)m_particleRng.NextDouble() * 2.2f;
                    particle.Color    = m_particleRng.Next(3) == 0 ? light : path.PrimaryColor;
                    break;
            }

            m_particles.Add(particle);
        }

        // Walks backward so that RemoveAt never shifts an unvisited particle into the current
        // slot.
        for (var i = m_particles.Count - 1; i >= 0; i--)
        {
            var particle = m_particles[i];
            particle.Age += deltaSeconds;
            // velocity is a local copy. The sine sway below changes only this step's motion, so
            // the sideways offset oscillates instead of building up.
            var velocity = particle.Velocity;

            if (particle.Kind == ParticleStyle.Drift || particle.Kind == ParticleStyle.Fall)
            {
                velocity.X += MathF.Sin(particle.Age * 2.2f + particle.Seed) * 14f;
            }
            else if (particle.Kind == ParticleStyle.Ember)
            {
                velocity.X += MathF.Sin(particle.Age * 9f + particle.Seed) * 8f;
            }
            else if (particle.Kind == ParticleStyle.Vortex)
            {
                // pulled toward the centre; swallowed once it gets close
                var toCenter = center - particle.Position;
                // Clamped to at least 1 so the division below never uses a zero length at the
                // exact centre.
                var dist     = Math.Max(1f, toCenter.Length());
                // Inside 0.45 radii the spark is removed at once, before its life runs out.
                if (dist < radius * 0.45f)
                {
                    m_particles.RemoveAt(i);
                    continue;
                }
                // The pull is stronger closer in. At 1.6 radii the ratio is 1 (260 px/s²), at 0.5
                // radii it caps at 3.2 (832 px/s²), and from 3.2 radii outward it floors at 0.5
                // (130 px/s²). Unlike the sway, this change is stored in Velocity, so it
                // accumulates.
                var pull = 260f * Microsoft.Xna.Framework.MathHelper.Clamp(radius * 1.6f / dist, 0.5f, 3.2f);
                particle.Velocity += toCenter / dist * pull * deltaSeconds;
                velocity = particle.Velocity;
            }

            particle.Position += velocity * deltaSeconds;
            if (particle.Age >= particle.Life)
            {
                m_particles.RemoveAt(i);
            }
            else
            {
                // The list holds struct copies, so the changed particle has to be stored back.
                m_particles[i] = particle;
            }
        }
    }

    /// <summary>
    /// The core sprite's radius is 17% of the shorter viewport side, for example 0.17 × 720 = 122.4
    /// px on a 1280 × 720 viewport.
    /// </summary>
    private float CoreSize()
    {
        var viewport = GameSession.GetScreenViewport();
        return Math.Min(viewport.Width, viewport.Height) * 0.17f;
    }

    // -- Drawing --

    public void Draw(SpriteBatch sb)
    {
        // Draws nothing while the screen is closed or until the session provides both a font and
        // the pixel texture. The later m_font! uses rely on this check.
        if (!IsOpen)
        {
            return;
        }

        if (m_font is null)
        {
            m_font = GameSession.GetInstance().Font;
        }

        if (m_pixel is null)
        {
            m_pixel = GameSession.GetInstance().textures.GetTexture01();
        }

        if (m_font is null || m_pixel is null)
        {
            return;
        }

        if (m_glow is null)
        {
            // The glow texture is built once, on the first draw that gets this far, using the
            // batch's device.
            m_glow = CreateGlowTexture(sb.GraphicsDevice);
        }

        Layout();

        var viewport = GameSession.GetScreenViewport();
        var t        = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
        var textures = GameSession.GetInstance().textures.IconFrames;
        var paths    = BiomeData.Biomes;
        var count    = paths.Length;
        var coreSize = CoreSize();
        var center   = new Vector2(viewport.Width / 2f, viewport.Height * CenterYFraction);

        // Restarts the caller's batch with alpha blending, point sampling and the UI scale matrix,
        // so the caller must already have begun it. The end of Draw hands back a batch begun with
        // only the UI matrix.
        sb.End();
        sb.Begin(blendState: BlendState.AlphaBlend, samplerState: SamplerState.PointClamp,
            transformMatrix: GameSession.GetUiScaleMatrix());

        // -- Exit timeline: sweep, whiteout hold, fade --
        var sweep        = IsExiting ? Microsoft.Xna.Framework.MathHelper.Clamp(m_exitAt / SweepSeconds, 0f, 1f) : 0f;
        // fade runs from 0 to 1 over the 0.9 s after the hold. drain is its inverse and scales the
        // alpha of most layers.
        var fade         = IsExiting ? Microsoft.Xna.Framework.MathHelper.Clamp((m_exitAt - SweepSeconds - HoldSeconds) / FadeSeconds, 0f, 1f) : 0f;
        var drain        = 1f - fade;
        // settle drops to 0 once the sweep finishes, hiding the stars, carousel and particles
        // behind the whiteout.
        var settle       = IsExiting && m_exitAt >= SweepSeconds ? 0f : 1f;
        var screenCenter = new Vector2(viewport.Width / 2f, viewport.Height / 2f);

        // background tint blends between the two paths the carousel sits between
        var scroll = (m_scrub % count + count) % count;
        // scroll is m_scrub wrapped into [0, count). With 8 paths, -0.25 gives 7.75, so the tint
        // blends path 7 toward path 0 by 0.75.
        var from   = (int)scroll % count;
        var to     = (from + 1) % count;
        var tint   = Color.Lerp(paths[from].SecondaryColor, paths[to].SecondaryColor, scroll - (float)Math.Floor(scroll));
        var full   = new Rectangle(0, 0, viewport.Width, viewport.Height);
        // Both layers fade in with m_alpha and out with drain.
        sb.Draw(m_pixel, full, Color.Black * (m_alpha * drain));
        sb.Draw(m_pixel, full, tint * (0.55f * m_alpha * drain));

        // -- Two parallax star layers --
        for (var layer = 0; layer < 2; layer++)
        {
            // The nearer layer has half as many stars, bigger and brighter, and shifts 2.5 times
            // as far per scroll step for parallax.
            int starCount = layer == 0 ? 110 : 55;
            var shift     = (layer == 0 ? 30f : 75f) * scroll;
            var size      = layer == 0 ? 2f : 3f;
            for (var s = 0; s < starCount; s++)
            {
                // Seeded per star and layer, so each star lands in the same spot every frame
                // without any stored state.
                var rx      = RandomFromSeed(s * 7 + layer * 311);
                var ry      = RandomFromSeed(s * 13 + layer * 517 + 1);
                // The scroll shift is wrapped into [0, width), so a star leaving one edge
                // reappears at the other.
                var x       = ((rx * viewport.Width - shift) % viewport.Width + viewport.Width) % viewport.Width;
                var y       = ry * viewport.Height;
                var twinkle =
                    (0.35f + 0.65f * (0.5f + 0.5f * MathF.Sin(t * (1f + rx * 2.5f) + s))) *
                    (layer == 0 ? 0.35f : 0.6f) * m_alpha * settle;
                // Once settle is 0, every star is skipped here.
                if (twinkle <= 0f)
                    continue;

                if (sweep > 0f)
                {
                    // stars streak outward from the screen centre during the sweep
                    var position  = new Vector2(x, y);
                    var direction = position - screenCenter;
                    var distance  = direction.Length();
                    // A star at the exact centre gets a fixed direction, which avoids dividing by
                    // a zero length.
                    if (distance < 1f)
                    {
                        direction = Vector2.UnitX;
                        distance  = 1f;
                    }
                    else
                    {
                        direction /= distance;
                    }
                    // Squaring the sweep makes the streaks start slowly and then accelerate.
                    var stretch = sweep * sweep;
                    position += direction * distance * stretch * 1.3f;
                    var length = size + distance * stretch * 0.35f;
                    sb.Draw(m_pixel, position, null, Color.White * twinkle, MathF.Atan2(direction.Y, direction.X),
                        new Vector2(1f, 0.5f), new Vector2(length, size), SpriteEffects.None, 0f);
                }
                else
                {
                    sb.Draw(m_pixel, new Rectangle((int)x, (int)y, (int)size, (int)size), Color.White * twinkle);
                }
            }
        }

        // -- Carousel, farthest first so the focused path draws on top --
        var order = new List<int>();
        for (var i = 0; i < count; i++)
        {
            order.Add(i);
        }

        // Sorts by distance from scroll, largest first, so nearer items are drawn later and
        // overlap farther ones.
        order.Sort((a, b) => Math.Abs(WrappedOffset(b, scroll, count)).CompareTo(Math.Abs(WrappedOffset(a, scroll, count))));

        // Items sit 3.2 core radii apart, or 30% of the viewport width if that is smaller.
        var spacing = Math.Min(viewport.Width * 0.3f, coreSize * 3.2f);
        foreach (var i in order)
        {
            var offset    = WrappedOffset(i, scroll, count);
            var absOffset = Math.Abs(offset);
            // Only items within 1.9 steps are drawn. Given enough paths, that is three when scroll
            // is a whole number and four when it sits halfway between two.
            if (absOffset > 1.9f)
                continue;
            if (settle <= 0f)
                continue;

            // At offset 0 an item is full size and full brightness. At offset 1 or more it is 42%
            // size, 30% brightness and lifted by 0.45 core radii.
            var focus = Microsoft.Xna.Framework.MathHelper.Clamp(1f - absOffset, 0f, 1f);
            var depth = 0.42f + 0.58f * focus;
            var dim   = 0.3f + 0.7f * focus;
            var pos   = new Vector2(center.X + offset * spacing, center.Y - (1f - focus) * coreSize * 0.45f);
            var size  = coreSize * depth;
            var halo  = 1f;

            if (IsExiting)
            {
                if (i != WrappedIndex)
                {
                    // the others are pushed off to the sides
                    var push = Math.Min(1f, sweep * 2.5f);
                    // push reaches 1 at 40% of the sweep (0.6 s). By then the item has slid six
                    // spacings outward and faded out completely.
                    pos.X += (offset < 0f ? -1f : 1f) * spacing * push * push * 6f;
                    dim *= 1f - push;
                    if (dim <= 0.02f) continue;
                }
                else
                {
                    // the chosen one grows to fill the screen while moving to its centre
                    var diagonal = MathF.Sqrt(viewport.Width * viewport.Width + viewport.Height * viewport.Height) * 0.72f;
                    // Size grows geometrically, from coreSize at sweep 0 to diagonal at sweep 1.
                    // Squaring the sweep keeps the early growth slow.
                    size = coreSize * MathF.Pow(diagonal / coreSize, sweep * sweep);
                    // The sprite reaches the screen centre at 62.5% of the sweep.
                    pos  = Vector2.Lerp(pos, screenCenter, Microsoft.Xna.Framework.MathHelper.Clamp(sweep * 1.6f, 0f, 1f));
                    // halo fades the glow rings out as the sprite takes over the screen.
                    halo = 1f - sweep;
                    dim  = 1f;
                }
            }

            var color = paths[i].PrimaryColor;
            if (halo > 0.05f)
            {
                // Rings are skipped once halo is 0.05 or less. The inner pulsing ring shows only
                // for items more than halfway into focus.
                DrawGlow(sb, pos, size * 3.4f, color * (0.3f * dim * m_alpha * drain * halo));
                if (focus > 0.5f)
                {
                    DrawGlow(sb, pos, size * (2.1f + 0.15f * MathF.Sin(t * 1.6f)),
                        color * (0.35f * focus * m_alpha * drain * halo));
                }
            }

            // Frame strip i is used for path i. A path with no matching strip is drawn as a plain
            // glow instead.
            var texture = textures != null && i < textures.Length ? textures[i] : null;
            if (texture != null)
            {
                // Frames are square cells laid out ten per row, so frame 23 reads column 3, row 2.
                var (cell, frames) = ArtCatalog.GetStripLayout(texture);
                // Each item's idle animation is offset by 25 frames per index, which keeps
                // neighbours out of step. The chosen item uses m_spinFrame during the exit.
                var frame  = (int)(IsExiting && i == WrappedIndex ? m_spinFrame : t * 20f + i * 25) % frames;
                var source = new Rectangle(frame % 10 * cell, frame / 10 * cell, cell, cell);
                // The scale makes the cell 2 × size wide, so size acts as the sprite's radius.
                var scale  = size * 2f / cell;
                sb.Draw(texture, pos, source, Color.White * (dim * m_alpha * drain), 0f, new Vector2(cell / 2f), scale,
                    SpriteEffects.None, 0f);
            }
            else
            {
                DrawGlow(sb, pos, size * 1.6f, paths[i].PrimaryColor * (0.8f * dim * m_alpha * drain));
            }
        }

        // -- Short glow after browsing --
        if (m_selectFlash > 0f)
        {
            // The browse glow's diameter grows from 2.4 to 4.0 times coreSize as the flash decays.
            var grow = 1f - m_selectFlash;
            DrawGlow(sb, center, coreSize * (2.4f + grow * 1.6f),
                Selected.PrimaryColor * (m_selectFlash * 0.35f * m_alpha));
        }

        // -- Particles --
        var particleAlpha = m_alpha * settle;
        foreach (var particle in m_particles)
        {
            var progress = particle.Age / particle.Life;
            // Alpha follows half a sine over the particle's life, fading in and then out. Orbit
            // sparks also flicker on top of that.
            var factor   = MathF.Sin(progress * MathF.PI);
            if (particle.Kind == ParticleStyle.Orbit)
            {
                factor *= 0.5f + 0.5f * MathF.Sin(particle.Age * 10f + particle.Seed);
            }
            // Embers shrink to 40% of their size by the end of their life.
            var size = particle.Size * (particle.Kind == ParticleStyle.Ember ? 1f - progress * 0.6f : 1f);
            // The 45° rotation about the centre turns the square into a diamond.
            sb.Draw(m_pixel, particle.Position, null, particle.Color * (factor * 0.9f * particleAlpha),
                0.7853982f, new Vector2(0.5f), new Vector2(size), SpriteEffects.None, 0f);

            if (particle.Kind == ParticleStyle.Orbit && size > 2.5f)
            {
                // a small cross over the larger orbiting sparks
                sb.Draw(m_pixel, particle.Position, null, Color.White * (factor * 0.6f * particleAlpha),
                    0f, new Vector2(0.5f), new Vector2(size * 2.2f, 1f), SpriteEffects.None, 0f);
                sb.Draw(m_pixel, particle.Position, null, Color.White * (factor * 0.6f * particleAlpha),
                    0f, new Vector2(0.5f), new Vector2(1f, size * 2.2f), SpriteEffects.None, 0f);
            }
            else if (particle.Kind == ParticleStyle.Vortex)
            {
                // vortex sparks streak along their heading
                var heading = particle.Velocity;
                // A streak needs a heading, so near-stationary sparks skip it.
                if (heading.LengthSquared() > 1f)
                {
                    var angle = MathF.Atan2(particle.Velocity.Y, particle.Velocity.X);
                    sb.Draw(m_pixel, particle.Position, null, particle.Color * (factor * 0.55f * particleAlpha),
                        angle, new Vector2(1f, 0.5f), new Vector2(size * 4.5f, MathF.Max(1f, size * 0.5f)),
                        SpriteEffects.None, 0f);
                }
            }
        }

        // -- Whiteout --
        if (IsExiting && m_exitAt >= 1.2f)
        {
            // The whiteout ramps in from 1.2 s to 1.5 s, over the last part of the sweep, and
            // during the fade it follows drain to the 0.65 power. At 2.25 s drain is 0.5 and the
            // whiteout is about 0.64.
            var whiteout = Microsoft.Xna.Framework.MathHelper.Clamp((m_exitAt - 1.2f) / 0.3f, 0f, 1f) * MathF.Pow(drain, 0.65f) * m_alpha;
            if (whiteout > 0.01f)
            {
                sb.Draw(m_pixel, full, Color.Lerp(Color.White, Selected.PrimaryColor, 0.22f) * whiteout);
            }
        }

        // -- Details and controls, faded out quickly once the exit starts --
        var uiAlpha = IsExiting ? Math.Max(0f, 1f - m_exitAt / 0.25f) : 1f;
        // Details fade out over the first 0.25 s of the exit. m_alpha is scaled only for this
        // call, because every helper below multiplies by it, text shadows included. It is restored
        // afterwards so the screen's own fade level is kept.
        if (uiAlpha > 0.01f)
        {
            var alpha = m_alpha;
            m_alpha *= uiAlpha;
            DrawDetails(sb, viewport, t, center, coreSize);
            m_alpha = alpha;
        }

        sb.End();
        sb.Begin(transformMatrix: GameSession.GetUiScaleMatrix());
    }

    /// <summary>
    /// Lays out the title block, the card for the focused path with its cue and hint lines, the
    /// page dots, the arrows and the confirm button. Sizes come from the font and a height-based
    /// scale, so the card widens to fit its longest line.
    /// </summary>
    private void DrawDetails(SpriteBatch sb, Viewport viewport, float t, Vector2 center, float coreSize)
    {
        var path      = Selected;
        // Card text dims to 25% while m_scrub is more than 0.15 steps from the target, because the
        // card already shows the target path.
        var textAlpha = (Math.Abs(m_selectedIndex - m_scrub) < 0.15f ? 1f : 0.25f) * m_alpha;

        var title = StringTable.Bad();
        // Multiplying the width by half the draw scale (1.4 / 2) centres the scaled title. The
        // subtitle below does the same with 0.68 / 2.
        DrawText(sb, title, new Vector2(viewport.Width / 2f - m_font!.MeasureString(title).X * 0.7f, 30f), AccentColor * m_alpha, 1.4f);
        var subtitle = StringTable.BaE();
        DrawText(sb, subtitle, new Vector2(viewport.Width / 2f - m_font.MeasureString(subtitle).X * 0.34f, 78f), MutedColor * m_alpha, 0.68f);

        // Follows viewport height within limits: 720 px gives 0.72, 1000 px gives 1.0, and
        // anything from 1100 px up stays at 1.1.
        var uiScale      = Microsoft.Xna.Framework.MathHelper.Clamp(viewport.Height / 1000f, 0.72f, 1.1f);
        var nameScale    = 1.55f * uiScale;
        var summaryScale = 0.95f * uiScale;
        var tagScale     = 0.72f * uiScale;
        var lineScale    = 0.84f * uiScale;

        var lines = new List<(string Text, float Scale, Color Color)>
        {
            (path.DisplayName, nameScale, Color.Lerp(path.PrimaryColor, Color.White, 0.25f)),
            (path.Summary, summaryScale, AccentColor),
            (path.Tag, tagScale, MutedColor),
        };
        // Marks where the divider goes, just before the first cue or hint line. With no cues or
        // hints this index is never reached, so no divider is drawn.
        var headerCount = lines.Count;
        foreach (string cue in path.Cues)
        {
            lines.Add((StringTable.aUk() + cue, lineScale, CueColor));
        }
        foreach (string hint in path.Hints)
        {
            lines.Add((StringTable.BAO() + hint, lineScale, HintColor));
        }

        var padX   = (int)(28f * uiScale);
        var padY   = (int)(16f * uiScale);
        var widest = 0f;
        // The 12 px starting height equals the 12 px the divider adds when the lines are drawn
        // below.
        var height = 12f;
        foreach (var (text, scale, _) in lines)
        {
            widest = Math.Max(widest, m_font.MeasureString(text).X * scale);
            height += m_font.LineSpacing * scale + 2f;
        }

        // The card is never narrower than 430 × uiScale.
        var cardW = Math.Max((int)(430f * uiScale), (int)widest + padX * 2);
        var cardH = (int)height + padY * 2;
        // The card's top sits 18 px below the bottom of the focused sprite's radius.
        var card  = new Rectangle(viewport.Width / 2 - cardW / 2, (int)(center.Y + coreSize + 18f), cardW, cardH);
        DrawCard(sb, card, path, t, textAlpha);

        var y = (float)(card.Y + padY);
        for (var i = 0; i < lines.Count; i++)
        {
            if (i == headerCount)
            {
                DrawDivider(sb, card, (int)(y + 4.2f), path.PrimaryColor, textAlpha);
                y += 12f;
            }
            var (text, scale, color) = lines[i];
            DrawText(sb, text, new Vector2(viewport.Width / 2f - m_font.MeasureString(text).X * scale / 2f, y), color * textAlpha, scale);
            y += m_font.LineSpacing * scale + 2f;
        }

        // page dots above the button
        var dotCount = BiomeData.Biomes.Length;
        var dotSize  = 10;
        var dotGap   = 16;
        // For example, 8 paths give 8 × 10 + 7 × 16 = 192 px, centred above the button.
        var rowWidth = dotCount * dotSize + (dotCount - 1) * dotGap;
        var rowX     = (viewport.Width - rowWidth) / 2;
        var rowY     = m_confirmButton.Y - 26;
        for (var i = 0; i < dotCount; i++)
        {
            var selected = i == WrappedIndex;
            var dot      = new Rectangle(rowX + i * (dotSize + dotGap), rowY, dotSize, dotSize);
            if (selected)
            {
                // The focused dot grows from 10 to 14 px.
                dot.Inflate(2, 2);
            }
            sb.Draw(m_pixel, dot, (selected ? BiomeData.Biomes[i].PrimaryColor : new Color(90, 105, 135)) * ((selected ? 1f : 0.55f) * m_alpha));
        }

        DrawArrow(sb, m_leftArrow, true, m_leftHot);
        DrawArrow(sb, m_rightArrow, false, m_rightHot);

        // The fill moves toward the dimmed path colour, from 25% to 70% of the way, as hover
        // rises.
        var buttonFill = Color.Lerp(new Color(14, 22, 44), path.PrimaryColor * 0.55f, 0.25f + 0.45f * m_confirmHot);
        var buttonGlow = m_confirmButton;
        buttonGlow.Inflate(6, 6);
        sb.Draw(m_pixel, buttonGlow, path.PrimaryColor * ((0.18f + 0.25f * m_confirmHot) * m_alpha));
        sb.Draw(m_pixel, m_confirmButton, buttonFill * m_alpha);
        DrawBorder(sb, m_confirmButton, 2, Color.Lerp(BorderColor, path.PrimaryColor, 0.5f + 0.5f * m_confirmHot) * m_alpha);

        var label      = StringTable.Bae();
        var labelScale = 0.95f + 0.05f * m_confirmHot;
        var labelSize  = m_font.MeasureString(label) * labelScale;
        DrawText(sb, label, new Vector2(m_confirmButton.Center.X - labelSize.X / 2f, m_confirmButton.Center.Y - labelSize.Y / 2f),
            Color.Lerp(Color.White, path.PrimaryColor, 0.3f) * m_alpha, labelScale);

        var help = StringTable.BaF();
        DrawText(sb, help, new Vector2(viewport.Width / 2f - m_font.MeasureString(help).X * 0.62f / 2f, m_confirmButton.Bottom + 6),
            MutedColor * (0.8f * m_alpha), 0.62f);
    }

    /// <summary>
    /// Draws the card panel: three soft rings whose brightness pulses with t, a dark fill tinted by
    /// the path, a double border, top and bottom accent bars, and diamond gems at the top centre
    /// and the corners.
    /// </summary>
    private void DrawCard(SpriteBatch sb, Rectangle rect, Modifiers path, float t, float alpha)
    {
        var pulse = 0.85f + 0.15f * MathF.Sin(t * 1.8f);
        // Rings are drawn largest first, and the smaller ones overlap it, so brightness builds up
        // toward the card edge.
        for (var i = 3; i >= 1; i--)
        {
            var glow = rect;
            glow.Inflate(i * 4, i * 4);
            sb.Draw(m_pixel, glow, path.PrimaryColor * (0.05f * i * pulse * alpha));
        }

        sb.Draw(m_pixel, rect, Color.Lerp(new Color(8, 12, 22), path.SecondaryColor, 0.6f) * (0.92f * alpha));
        DrawBorder(sb, rect, 2, Color.Lerp(path.PrimaryColor, Color.White, 0.12f) * (0.85f * pulse * alpha));
        var inner = rect;
        inner.Inflate(-5, -5);
        DrawBorder(sb, inner, 1, path.PrimaryColor * (0.28f * alpha));

        sb.Draw(m_pixel, new Rectangle(rect.X + 2, rect.Y + 2, rect.Width - 4, 3), path.PrimaryColor * (0.9f * alpha));
        sb.Draw(m_pixel, new Rectangle(rect.X + 2, rect.Bottom - 4, rect.Width - 4, 2), path.PrimaryColor * (0.45f * alpha));

        DrawGem(sb, new Vector2(rect.Center.X, rect.Y + 2), 8f, path.PrimaryColor * alpha, Color.White * (0.85f * alpha));
        DrawGem(sb, new Vector2(rect.X, rect.Y), 5.5f, path.PrimaryColor * alpha, Color.White * (0.55f * alpha));
        DrawGem(sb, new Vector2(rect.Right, rect.Y), 5.5f, path.PrimaryColor * alpha, Color.White * (0.55f * alpha));
        DrawGem(sb, new Vector2(rect.X, rect.Bottom), 5.5f, path.PrimaryColor * (0.8f * alpha), Color.White * (0.4f * alpha));
        DrawGem(sb, new Vector2(rect.Right, rect.Bottom), 5.5f, path.PrimaryColor * (0.8f * alpha), Color.White * (0.4f * alpha));
    }

    /// <summary>
    /// Draws a 1 px line inset 20 px from each side of the card, with a gem at its centre.
    /// </summary>
    private void DrawDivider(SpriteBatch sb, Rectangle rect, int y, Color color, float alpha)
    {
        int inset = 20;
        sb.Draw(m_pixel, new Rectangle(rect.X + inset, y, rect.Width - inset * 2, 1), color * (0.4f * alpha));
        DrawGem(sb, new Vector2(rect.Center.X, y), 4.5f, color * (0.9f * alpha), Color.White * (0.5f * alpha));
    }

    /// <summary>A diamond with a smaller bright core.</summary>
    private void DrawGem(SpriteBatch sb, Vector2 position, float size, Color outer, Color inner)
    {
        sb.Draw(m_pixel, position, null, outer, 0.7853982f, new Vector2(0.5f), new Vector2(size), SpriteEffects.None, 0f);
        sb.Draw(m_pixel, position, null, inner, 0.7853982f, new Vector2(0.5f), new Vector2(size * 0.45f), SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Builds a chevron from 2 px horizontal bars stepping away from a tip 30 px off the box
    /// centre. The left arrow's arms run rightward from its tip, forming '&lt;'. For the 110 px
    /// box, halfSpan is 43 rows each side and the bars taper from 6 to 4 px.
    /// </summary>
    private void DrawArrow(SpriteBatch sb, Rectangle rect, bool left, float hot)
    {
        var color     = Color.Lerp(new Color(120, 140, 175), Selected.PrimaryColor, hot) * ((0.6f + 0.4f * hot) * m_alpha);
        var tipX      = rect.Center.X + (left ? -30 : 30);
        var centerY   = rect.Center.Y;
        var halfSpan  = rect.Height / 2 - 12;
        int thickness = 6;
        for (var i = 0; i < halfSpan; i++)
        {
            var progress = (float)i / halfSpan;
            var width    = (int)(thickness * (1f - progress * 0.3f));
            var x        = tipX + (left ? 1 : -1) * (int)(progress * (rect.Width - 18));
            sb.Draw(m_pixel, new Rectangle(x, centerY - i, width, 2), color);
            sb.Draw(m_pixel, new Rectangle(x, centerY + i, width, 2), color);
        }
    }

    /// <summary>
    /// Offset of item <paramref name="index"/> from <paramref name="scroll"/> on a carousel of
    /// <paramref name="count"/> items, taking the shorter way around.
    /// </summary>
    private static float WrappedOffset(int index, float scroll, int count)
    {
        // C# float % keeps the dividend's sign, so raw starts in (-count, count) and is then
        // folded into ±count/2. With 8 items, index 0 and scroll 7.5 give -7.5, which becomes 0.5:
        // item 0 sits half a step to the right.
        var raw = (index - scroll) % count;
        if (raw < -count / 2f)
        {
            raw += count;
        }

        if (raw > count / 2f)
        {
            raw -= count;
        }

        return raw;
    }

    private void DrawGlow(SpriteBatch sb, Vector2 position, float diameter, Color color)
    {
        // The scale maps the glow texture's width to the requested diameter, so the disc's edge
        // lies diameter / 2 from position.
        var scale = diameter / m_glow!.Width;
        sb.Draw(m_glow, position, null, color, 0f, new Vector2(m_glow.Width / 2f), scale, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// A soft radial-gradient disc (white → transparent, quadratic falloff), used for
    /// halos and glows.
    /// </summary>
    private static Texture2D CreateGlowTexture(GraphicsDevice device)
    {
        // Distances are measured from pixel centres and normalised to the 64 px radius, so the
        // corners beyond it are fully transparent.
        var texture = new Texture2D(device, 128, 128);
        var pixels  = new Color[128 * 128];
        var center  = 64f;
        for (var y = 0; y < 128; y++)
        {
            for (var x = 0; x < 128; x++)
            {
                var distance = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(center)) / center;
                var falloff  = Microsoft.Xna.Framework.MathHelper.Clamp(1f - distance, 0f, 1f);
                falloff = falloff * falloff;
                // White scaled by falloff gives premultiplied colour, which is what
                // BlendState.AlphaBlend expects.
                pixels[y * 128 + x] = Color.White * falloff;
            }
        }
        texture.SetData(pixels);

        return texture;
    }

    private static float RandomFromSeed(int seed)
    {
        // A sine-based hash that returns the fractional part of a scaled sine. The result lies in
        // [0, 1) and is the same for the same seed.
        var value = Math.Sin(seed * 12.9898) * 43758.5453;

        return (float)(value - Math.Floor(value));
    }

    private void DrawText(SpriteBatch sb, string text, Vector2 position, Color color, float scale)
    {
        // The shadow is offset 2 px down and right. Its alpha tracks m_alpha rather than color, so
        // it fades with the screen.
        sb.DrawString(m_font, text, position + Vector2.One * 2f, Color.Black * (0.65f * m_alpha), 0f,
            Vector2.Zero, scale, SpriteEffects.None, 0f);
        sb.DrawString(m_font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }

    private void DrawBorder(SpriteBatch sb, Rectangle rect, int thickness, Color color)
    {
        // All four strips lie inside rect.
        sb.Draw(m_pixel, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
        sb.Draw(m_pixel, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
        sb.Draw(m_pixel, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
        sb.Draw(m_pixel, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
    }

    /// <summary>
    /// Chosen per path by StyleFor and stored on each particle, so a particle keeps its motion
    /// after the focus changes.
    /// </summary>
    private enum ParticleStyle
    {
        Drift  = 0,
        Ember  = 1,
        Orbit  = 2,
        Fall   = 3,
        Vortex = 4,
    }

    /// <summary>
    /// A value type, so reading one from the list gives a copy, and UpdateParticles writes each
    /// changed particle back.
    /// </summary>
    private struct EvolutionParticle
    {
        public Vector2       Position;
        public Vector2       Velocity;
        public float         Age;
        public float         Life;
        public float         Size;
        public float         Seed;
        public Color         Color;
        public ParticleStyle Kind;
    }
}
