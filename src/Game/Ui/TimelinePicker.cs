/*
 * Draws a route map of a 30-level page over the running game and lets the player pick and confirm
 * one of the current level's slots, or start the shown level. Show or Activate opens it and resets
 * its clocks. Update runs each frame: it scrolls with the wheel and turns a fresh left press into
 * a select, confirm or start action. Draw paints the pane and rebuilds the hit list and button
 * rectangle that the next Update tests against. A confirmed slot goes to ForgeFusion with the
 * current level; without ForgeFusion the button calls MainGame.HandleTileSelect instead. Foliage,
 * pebbles and flames are placed by a seeded hash, so they hold still between frames while
 * clock-driven effects animate.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Boss;
using Gameplay;
using Localization;
using EvvaBex.Interfaces;

namespace Game.Ui;

/// <summary>
/// Route map overlay: a page of levels with their branching slots. The player picks a
/// slot on the current level and confirms it, or starts the shown level.
/// </summary>
internal class TimelinePicker
{
    // ---- layout constants ----
    private static readonly Color BG = new Color(12, 10, 22);
    private static readonly Color TxtC = new Color(200, 190, 230);
    private static readonly Color DimC = new Color(140, 130, 170);
    private static readonly Color GoldC = new Color(255, 215, 0);
    private static readonly Color RedC = new Color(255, 70, 45);
    /// <summary>
    /// The three Rune colors from here up give the flame cores. The rest are the earthen path
    /// layers, which DrawConnection stacks from the darkest base to the lightest stripe.
    /// </summary>
    private static readonly Color RuneRed = new Color(255, 55, 35);
    private static readonly Color RuneOrange = new Color(255, 150, 30);
    private static readonly Color RunePurple = new Color(180, 80, 255);
    private static readonly Color RuneGold = new Color(118, 88, 54);
    private static readonly Color RuneCurse = new Color(54, 40, 26);
    private static readonly Color RuneBlank = new Color(156, 122, 80);
    private static readonly Color RuneBlankGlow = new Color(184, 146, 86);
    private const float ClickDelay = 0.35f; // seconds after opening before a click counts
    /// <summary>
    /// This is also the unit of the scroll limit: Update clamps _aimOffset to ±30 levels, which is
    /// ±5400 px.
    /// </summary>
    private const int LevelSpacing = 180;   // vertical distance between two levels (px)

    private bool _open;
    /// <summary>
    /// The level the map is centered on. It picks the page, the row that can be interacted with,
    /// and the level passed on confirm.
    /// </summary>
    private int _echoLevel;
    private float _time;    // total animation clock
    private float _openTime; // time since opening, gates the first click
    private float _aimOffset; // vertical scroll shift of the levels (px)
    /// <summary>
    /// True from Show until the left button is seen released, so the press that opened the picker
    /// can't also act on it.
    /// </summary>
    private bool _waitForRelease;
    private MouseState _prevMouse;
    private Rectangle _attackBtn;
    /// <summary>
    /// Holds the A value of the selected slot, not a level number. int.MinValue means nothing is
    /// selected, which blocks the confirm button while interactive.
    /// </summary>
    private int _selLevel = int.MinValue;
    /// <summary>
    /// Rebuilt on every Draw from the current level's highlighted slots and read by the following
    /// Update. Click areas therefore follow what was last painted, including scroll.
    /// </summary>
    private readonly List<(Rectangle rect, Bounds.Slot marker)> _runeHits = new();
    /// <summary>
    /// Scratch list of path segments for one level gap. It is filled just before DrawFoliage so
    /// foliage can keep off the paths, and cleared for each gap.
    /// </summary>
    private readonly List<(Vector2 a, Vector2 b)> _drawnConns = new();

    internal Bounds Source;
    /// <summary>
    /// Called with the current level and the chosen slot when a slot is confirmed. While it is null
    /// the picker is not interactive, and the button starts the level instead.
    /// </summary>
    internal Action<int, Bounds.Slot> ForgeFusion;
    /// <summary>
    /// The slot object paired with _selLevel; this, not _selLevel, is what ForgeFusion receives.
    /// </summary>
    private Bounds.Slot _ringStart;
    /// <summary>
    /// Set by Activate. Once true, slots can't be picked and the button only closes the picker.
    /// </summary>
    private bool _gestureConsumed;
    /// <summary>
    /// Static, so all pickers share one set. It is built on the first Draw and rebuilt only when
    /// the disc texture is gone or disposed.
    /// </summary>
    private static Texture2D _disc, _ring, _soft; // cached circle textures (built lazily)

    /// <summary>
    /// Without a Source the picker reads its data from MainGame.Instance.camera.
    /// </summary>
    private Bounds ActiveFusion => Source ?? MainGame.Instance.camera;
    private bool Interactive => ForgeFusion != null && !_gestureConsumed;
    public bool IsConfirmed => _open && _gestureConsumed;

    /// <summary>
    /// Opens the picker in its confirmed state. Show runs first, and only if it actually opened are
    /// slots locked and the selection cleared. The row is then shown without picks, and the button
    /// acts as a close action.
    /// </summary>
    public void Activate(int i)
    {
        Show(i);
        // Show returns early when the world is not ready and there is no Source; in that case
        // nothing here may change.
        if (!_open) return;
        _gestureConsumed = true;
        _selLevel = int.MinValue;
    }

    public bool IsActive => _open;
    public bool IsOpenAt(Point point) => _open;

    /// <summary>
    /// Opens on level i and resets every clock, the scroll and the selection, so each opening
    /// starts fresh. It refuses to open while the world is not ready unless a Source supplies the
    /// data.
    /// </summary>
    public void Show(int i)
    {
        MainGame a = MainGame.Instance;
        if (!a.IsWorldReady() && Source == null) return;
        _echoLevel = i;
        _open = true;
        // Cleared before Interactive is read below, so a picker left confirmed by an earlier
        // Activate becomes selectable again.
        _gestureConsumed = false;
        _time = 0f;
        _openTime = 0f;
        _aimOffset = 0f;
        _waitForRelease = true;
        // Seeding the previous state with the current mouse keeps the first Update from seeing a
        // wheel jump or a new press.
        _prevMouse = MouseInput.A();

        // Preselect the slot when the level offers exactly one.
        _selLevel = int.MinValue;
        // A slot is preselected only when the array from ActiveFusion.c(i) has exactly one entry.
        // With zero or several entries the player must click, and the button stays blocked until
        // then.
        if (Interactive)
        {
            var aimed = ActiveFusion.c(i);
            if (aimed.Length == 1)
            {
                _selLevel = aimed[0].A;
                _ringStart = aimed[0];
            }
        }
        a.Synchronizer?.d();
        SoundPlayer.A(a.Hud.k(), 0.7f);
    }

    public void Hide() => _open = false;

    /// <summary>
    /// Runs once per frame while open. The wheel is handled before the release gate, so scrolling
    /// works at once. A click needs three things: the button released since opening, a fresh press
    /// this frame, and at least ClickDelay seconds open. A hit on a highlighted slot wins over the
    /// button, and only the first matching hit is used.
    /// </summary>
    public void Update(GameTime gt)
    {
        if (!_open) return;
        float dt = (float)gt.ElapsedGameTime.TotalSeconds;
        _time += dt;
        _openTime += dt;

        MouseState m = MouseInput.A();

        // --- wheel scrolls the levels ---
        int wheelDelta = m.ScrollWheelValue - _prevMouse.ScrollWheelValue;
        // Each wheel unit moves the levels 0.6 px, so a delta of 120 shifts them 72 px. Positive
        // deltas push them down and bring higher levels into view.
        if (wheelDelta != 0) _aimOffset += wheelDelta * 0.6f;
        int maxSteps = 30;
        // The limit is ±30 level spacings, here ±5400 px, whatever page is shown.
        _aimOffset = MathHelper.Clamp(_aimOffset, -maxSteps * LevelSpacing, maxSteps * LevelSpacing);

        // the press that opened the picker must be released first
        if (_waitForRelease)
        {
            if (m.LeftButton == ButtonState.Released) _waitForRelease = false;
            // The mouse state is stored even while waiting, so after the release the next press is
            // seen as fresh.
            _prevMouse = m;
            return;
        }

        // Edge test: true only on the frame the button goes down, so holding the button acts once.
        bool clicked = m.LeftButton == ButtonState.Pressed && _prevMouse.LeftButton == ButtonState.Released;
        _prevMouse = m;
        // Early clicks are dropped rather than queued, because _prevMouse has already been
        // updated.
        if (!clicked || _openTime < ClickDelay) return;

        if (Interactive)
        {
            foreach (var (rect, marker) in _runeHits)
            {
                if (!rect.Contains(m.Position)) continue;
                // Clicking the already selected slot is the confirm gesture. Hide runs before
                // ForgeFusion, so the callback sees the picker closed.
                if (marker.A == _selLevel)
                {
                    // second click on the selected slot confirms it
                    SoundPlayer.A(MainGame.Instance.Hud.O(), 1f);
                    Hide();
                    ForgeFusion(_echoLevel, _ringStart);
                    return;
                }
                // A click on a different highlighted slot only moves the selection and returns, so
                // the same click never also reaches the button.
                _selLevel = marker.A;
                _ringStart = marker;
                SoundPlayer.A(MainGame.Instance.Hud.O(), 0.8f);
                return;
            }
        }

        // The button area comes from the last Draw. Before the first Draw it is an empty rectangle
        // and can't be hit.
        if (_attackBtn.Contains(m.Position))
        {
            MainGame a = MainGame.Instance;
            // After Activate the button only closes the picker.
            if (_gestureConsumed)
            {
                SoundPlayer.A(a.Hud.O(), 1f);
                Hide();
                return;
            }
            if (Interactive)
            {
                // Interactive with nothing selected: the click is ignored, matching the dimmed
                // button that Draw shows.
                if (_selLevel == int.MinValue) return;
                SoundPlayer.A(a.Hud.O(), 1f);
                Hide();
                ForgeFusion(_echoLevel, _ringStart);
                return;
            }
            // Not interactive because ForgeFusion is null: the button starts the shown level
            // through MainGame.
            SoundPlayer.A(a.Hud.O(), 1f);
            Hide();
            a.HandleTileSelect(_echoLevel);
        }
    }

    /// <summary>
    /// Paints in a fixed back-to-front order: dimmer, pane and backdrop, frame, titles, paths with
    /// foliage, level rows with their slots, footer, button, and last the tooltip. It also records
    /// _runeHits and _attackBtn for Update. Nothing is drawn while closed or when the pixel texture
    /// or font is missing.
    /// </summary>
    public void Draw(SpriteBatch sb)
    {
        if (!_open) return;

        MainGame a = MainGame.Instance;
        Texture2D px = a.pixelTexture2?.A();
        SpriteFont f = a.Font;
        if (px == null || f == null) return;

        int viewWidth = a.ScreenWidth;
        int H = a.ScreenHeight;
        // Fades the whole overlay in over the first 0.25 s after opening; at _time 0.1 alpha is
        // 0.4.
        float alpha = Math.Min(1f, _time * 4f);

        MouseState m = MouseInput.A();
        Point mouse = m.Position;

        // --- dim the running game ---
        sb.Draw(px, new Rectangle(0, 0, viewWidth, H), Color.Black * (0.82f * alpha));

        // --- the framed pane with its backdrop ---
        int focusW = MathHelper.Clamp(viewWidth - 40, 760, 1240);
        // Pane width is the screen width minus 40 px, kept between 760 and 1240. A 1920 px screen
        // gives 1240; an 800 px screen gives 760, placed at x 20.
        Rectangle focus = new Rectangle((viewWidth - focusW) / 2, 24, focusW, H - 48);
        const int cols = 3;
        // Spacing between slot columns. A 1240 pane gives (620 - 84 - 36) / 3 ≈ 166.7, which
        // clamps to 150; a 760 pane gives about 86.7, which rises to 92.
        float columnSpacing = MathHelper.Clamp((focusW / 2f - 84f - 36f) / cols, 92f, 150f);
        CardPainter.A(sb, px, focus, new Color(20, 16, 36), BG, 0.96f * alpha);
        var stonesPixel = a.pixelTexture2?.B(LocalizedText.Bmo());
        if (stonesPixel != null)
        {
            // cover-fit the backdrop into the frame (center crop, no stretch)
            float sizes = Math.Max((float)focus.Width / stonesPixel.Width, (float)focus.Height / stonesPixel.Height);
            int cropW = (int)(focus.Width / sizes);
            int cropH = (int)(focus.Height / sizes);
            var src = new Rectangle((stonesPixel.Width - cropW) / 2, (stonesPixel.Height - cropH) / 2, cropW, cropH);
            sb.Draw(stonesPixel, focus, src, Color.White * (0.95f * alpha));
            sb.Draw(px, focus, Color.Black * (0.28f * alpha)); // veil so the map reads on top
        }
        else
        {
            // fallback stars
            for (int i = 0; i < 90; i++)
            {
                // Star positions are fixed multiples of the index taken modulo the inner size, so
                // the field is the same every frame without random numbers. Every 11th star is 2
                // px.
                int sx = i * 733 % (focus.Width - 12) + focus.X + 6;
                int sy = i * 389 % (focus.Height - 12) + focus.Y + 6;
                // Each star twinkles at one of five speeds, from 1.1 to 3.5, with its index as
                // phase. Its brightness swings between 0.05 and 0.45.
                float tw = 0.25f + 0.2f * MathF.Sin(_time * (1.1f + i % 5 * 0.6f) + i);
                int s = i % 11 == 0 ? 2 : 1;
                sb.Draw(px, new Rectangle(sx, sy, s, s), TxtC * (tw * alpha));
            }
            // soft centered columns
            for (int i = 0; i < 8; i++)
            {
                // Eight nested, very faint bands from 80 to 556 px wide, centered on the screen.
                // Where they overlap the tint adds up, so the middle is brightest.
                int cx = 40 + i * 34;
                sb.Draw(px, new Rectangle(viewWidth / 2 - cx, focus.Y + 4, cx * 2, focus.Height - 8),
                    new Color(60, 45, 110) * (0.035f * alpha));
            }
        }

        // gold frame edges
        sb.Draw(px, new Rectangle(focus.X, focus.Y, focus.Width, 2), GoldC * (0.8f * alpha));
        sb.Draw(px, new Rectangle(focus.X, focus.Bottom - 2, focus.Width, 2), GoldC * (0.8f * alpha));
        sb.Draw(px, new Rectangle(focus.X, focus.Y, 2, focus.Height), GoldC * (0.3f * alpha));
        sb.Draw(px, new Rectangle(focus.Right - 2, focus.Y, 2, focus.Height), GoldC * (0.3f * alpha));

        // Must run before any TexRect call below, since those calls use _disc, _ring or _soft.
        EnsureTextures(px.GraphicsDevice);

        var active = ActiveFusion;
        // Cleared every frame so only slots drawn this frame stay clickable.
        _runeHits.Clear();
        int firstLevel = Bounds.a(_echoLevel);
        int lastLevel = firstLevel + 30 - 1;
        // Pages are 30 levels long. A first level of 31 gives last level 60 and page 2, which
        // picks the tier name.
        int page = (firstLevel - 1) / 30 + 1;
        string echoLabel = LocalizedText.BmP();
        string rulerMeta = $"{LocalizedText.Bmp()}{GetTierName(page)}{LocalizedText.BmQ()}{firstLevel}{LocalizedText.BgL()}{lastLevel}";
        Vector2 nameTs = f.MeasureString(echoLabel) * 1.5f;
        DrawShadowText(sb, f, echoLabel, new Vector2(viewWidth / 2f - nameTs.X / 2f, focus.Y + 16), 1.5f, GoldC * alpha);
        Vector2 coordTs = f.MeasureString(rulerMeta) * 0.8f;
        DrawShadowText(sb, f, rulerMeta, new Vector2(viewWidth / 2f - coordTs.X / 2f, focus.Y + 20 + nameTs.Y), 0.8f, DimC * alpha);

        int topEdge = focus.Y + 86;
        int bottomEdge = focus.Bottom - 96;
        // The current level sits 62% of the way down the map band, and higher levels stack above
        // it.
        float baseY = topEdge + (bottomEdge - topEdge) * 0.62f;
        Bounds.Slot[] bitsAtColumn = active.c(_echoLevel);
        // Compared below with the slots of the level just under the current one, to mark the links
        // that feed into it.
        int pickedSlot = active.C(_echoLevel);

        // --- connections between each level and the next, with scenery around them ---
        for (int n = firstLevel; n < lastLevel; n++)
        {
            // Each pass draws the gap between level n and n+1. Level n+1 sits LevelSpacing px
            // higher, so drawBY is 180 px above drawAY.
            float drawAY = ColumnY(n);
            float drawBY = ColumnY(n + 1);
            // Skips gaps that lie wholly beyond a 180 px margin outside the band.
            if (drawAY < topEdge - 180 || drawBY > bottomEdge + 180) continue;
            // A path takes the fainter of its two ends' fades, so it dims as soon as either end
            // nears an edge.
            float na = Math.Min(FadeFor(drawAY), FadeFor(drawBY));
            if (na <= 0.01f) continue;

            // These nullable values are compared with slot A values below. A path is on the taken
            // route when its start matches the value for n and its end matches the value for n+1.
            int? firstNext = active.b(n);
            int? lastNext = active.b(n + 1);
            bool touchesLastTier = n + 1 == _echoLevel;
            _drawnConns.Clear();
            // Every path of this gap is collected first so DrawFoliage, called next, can avoid all
            // of them. Foliage is painted before the paths, so the paths lie on top.
            foreach (var mb in active.B(n))
            {
                var nRefs = active.a(n, mb.A);
                for (int k = 0; k < nRefs.Count; k++)
                    _drawnConns.Add((new Vector2(ColumnX(mb.A, n), drawAY), new Vector2(ColumnX(nRefs[k], n + 1), drawBY)));
            }
            DrawFoliage(sb, px, focus, n, drawAY, drawBY, FadeFor);
            foreach (var mb in active.B(n))
            {
                var refs = active.a(n, mb.A);
                for (int k = 0; k < refs.Count; k++)
                {
                    int r0 = refs[k];
                    Vector2 aPt = new Vector2(ColumnX(mb.A, n), drawAY);
                    Vector2 bPt = new Vector2(ColumnX(r0, n + 1), drawBY);
                    // When b(n) has no value on the page's first level, column 3, the centered
                    // one, is taken as the start.
                    int? chosenHere = firstNext ?? (n == firstLevel ? 3 : (int?)null);
                    bool linkThis = chosenHere == mb.A && lastNext == r0;
                    // Marks the links leaving the slot numbered pickedSlot on the level just under
                    // the current one.
                    bool linkLastTier = touchesLastTier && mb.A == pickedSlot;
                    DrawConnection(sb, px, aPt, bPt, na, linkThis, linkLastTier);
                    if (linkLastTier)
                    {
                        // beads running toward the current level
                        Selection kind = Selection.Choice0;
                        // Finds the target slot's kind by its A value; Choice0 stays if no slot
                        // matches.
                        foreach (var next in active.B(n + 1))
                        {
                            if (next.A == r0)
                            {
                                kind = next.mmw;
                                break;
                            }
                        }
                        // Red when the target level passes the same Bounds.A test that marks boss
                        // rows.
                        Color col = Bounds.A(n + 1) ? RedC : Ambience.A(kind);
                        for (int p = 0; p < 3; p++)
                        {
                            // Three beads a third of a cycle apart, with each link offset by a
                            // further 0.17. They move at 0.35 cycles per second, so one pass takes
                            // about 2.9 s.
                            float t = (_time * 0.35f + p / 3f + k * 0.17f) % 1f;
                            var pos = Vector2.Lerp(aPt, bPt, t);
                            // Bead opacity peaks at 0.9 midway and falls to 0.4 at both ends; at t
                            // = 0.25 it is 0.65.
                            sb.Draw(px, new Rectangle((int)pos.X - 4, (int)pos.Y - 4, 8, 8),
                                Color.Lerp(col, Color.White, 0.4f) * (na * (0.9f - 0.5f * MathF.Abs(t - 0.5f) * 2f)));
                        }
                    }
                }
            }
        }

        // --- level rows and their slots ---
        float pulse = 0.7f + 0.3f * MathF.Sin(_time * 3.4f);
        // The pulse above, from 0.4 to 1.0, drives the size and glow of highlighted slots.
        // hoveredLevel stays -1 unless the mouse is over a slot inside the band, and the tooltip
        // needs a level above 0.
        int hoveredLevel = -1;
        Bounds.Slot hovered = default;
        for (int n = firstLevel; n <= lastLevel; n++)
        {
            float drawAY = ColumnY(n);
            // A row is drawn only if its center is within 90 px of the band; the fade then hides
            // it smoothly.
            if (drawAY < topEdge - 90f || drawAY > bottomEdge + 90f) continue;
            float na = FadeFor(drawAY);
            if (na <= 0.01f) continue;

            List<Bounds.Slot> marbles = active.B(n);
            int? chosen = active.b(n);
            bool bossLevel = Bounds.A(n);
            // Levels below the current one count as past.
            bool past = n < _echoLevel;
            bool centered = n == _echoLevel;
            if (bossLevel)
            {
                sb.Draw(px, new Rectangle(focus.X + 6, (int)drawAY - 56, focus.Width - 12, 112), RedC * (0.07f * na));
                sb.Draw(px, new Rectangle(focus.X + 6, (int)drawAY - 56, focus.Width - 12, 1), RedC * (0.25f * na));
                sb.Draw(px, new Rectangle(focus.X + 6, (int)drawAY + 55, focus.Width - 12, 1), RedC * (0.25f * na));
            }
            string levelLabel = $"{LocalizedText.BKm()}{n}";
            DrawShadowText(sb, f, levelLabel, new Vector2(focus.X + 14, drawAY - 10f), 0.75f, (centered ? GoldC : DimC) * na);

            foreach (var marble in marbles)
            {
                int a2 = marble.A;
                float x = ColumnX(a2, n);
                var c = new Point((int)x, (int)drawAY);
                Color cc = bossLevel ? RedC : Ambience.A(marble.mmw);
                // On a past level, the taken slot is the one whose A equals the value from b(n).
                bool taken = past && chosen.HasValue && chosen.Value == a2;
                bool top = ContainsBit(n, a2);
                float ci2 = na;
                // On past levels that have a value, the other slots drop to 30% so the route taken
                // stands out. On the current level, slots that are not highlighted drop to 40%.
                if (past && chosen.HasValue && !taken) ci2 *= 0.3f;
                if (centered && !top) ci2 *= 0.4f;
                // Boss slots are larger, and highlighted slots grow with the pulse by 2 to 7 px.
                int r = bossLevel ? 68 : 44;
                if (top) r += (int)(7f * pulse);
                Vector2 fpos = new Vector2(c.X, c.Y);
                // Halo strength for highlighted slots moves between 0.46 and 0.55 with the pulse;
                // other slots use 0.18. The taken branch below draws its own gold halo instead.
                float haloA = top ? 0.4f + 0.15f * pulse : taken ? 0.3f : 0.18f;
                if (taken)
                {
                    float beat = 0.5f + 0.5f * MathF.Sin(_time * 2.6f + n * 0.5f);
                    TexRect(sb, _soft, fpos, r + 34, r + 34, GoldC * ((0.3f + 0.2f * beat) * ci2));
                }
                else
                {
                    TexRect(sb, _soft, fpos, r + 30, r + 30, cc * (haloA * ci2));
                }

                // Which slot kinds get a flame core: boss rows and Choice17 get red, Choice1 or
                // Choice6 orange, Choice7 purple. Any other kind gets none.
                bool shardM = !bossLevel && marble.mmw == Selection.Choice7;
                bool echoM = !bossLevel && (marble.mmw == Selection.Choice1 || marble.mmw == Selection.Choice6);
                bool goldM = !bossLevel && marble.mmw == Selection.Choice17;
                Color? coreC = bossLevel || goldM ? RuneRed
                    : echoM ? RuneOrange
                    : shardM ? RunePurple : (Color?)null;

                // Fixed per level and slot, so each slot's flames keep their own pattern frame
                // after frame.
                int seed = n * 31 + a2 * 7;
                // Back pass, drawn before the disc so the flames rise from behind it.
                if (coreC != null) DrawCoreFlames(sb, px, c, r, coreC.Value, ci2, seed, false);

                // Drop shadow offset by (3, 4), then a dark body tinted 16% toward the slot color,
                // then its rim.
                TexRect(sb, _disc, fpos + new Vector2(3, 4), r, r, Color.Black * (0.45f * ci2));
                TexRect(sb, _disc, fpos, r, r, Color.Lerp(new Color(16, 14, 26), cc, 0.16f) * (0.96f * ci2));
                TexRect(sb, _ring, fpos, r, r,
                    (taken ? GoldC : Color.Lerp(cc, Color.White, 0.2f)) * (0.95f * ci2));
                if (top)
                {
                    float tr = r + 9 + 4f * pulse;
                    TexRect(sb, _ring, fpos, tr, tr, GoldC * (0.85f * ci2 * pulse));
                }

                // Only highlighted slots on the current level become clickable, and only while
                // interactive. The hit square reaches 10 px past the disc, so r = 44 gives a 108
                // px square.
                if (top && Interactive)
                {
                    var hit = new Rectangle(c.X - r - 10, c.Y - r - 10, (r + 10) * 2, (r + 10) * 2);
                    _runeHits.Add((hit, marble));
                    // Compared by A value, the same key Update stores in _selLevel.
                    if (a2 == _selLevel)
                    {
                        TexRect(sb, _ring, fpos, r + 18, r + 18, Color.Lerp(GoldC, Color.White, 0.6f) * ci2);
                        string tag = LocalizedText.Bmq();
                        Vector2 ts = f.MeasureString(tag) * 0.7f;
                        DrawShadowText(sb, f, tag, new Vector2(x - ts.X / 2f, drawAY - r - 30f), 0.7f, Color.White * ci2);
                    }
                }

                // mmx, when present, overrides the per-level quality from BossAttacks.A(n).
                BossAttacks.Quality quality = marble.mmx ?? BossAttacks.A(n);
                string iconName = bossLevel ? BossAttacks.a(quality) : Ambience.B(marble.mmw);
                Texture2D icon = a.pixelTexture2?.B(iconName);
                Color iconTint = Color.White;
                // Choice7 slots show the hero's class texture, tinted lilac, when a hero exists
                // and the texture is found; otherwise they keep the normal icon.
                if (shardM && a.Hero != null)
                {
                    var marb = HeroSelectScreen.GetClassTexture(a.Hero.r());
                    if (marb != null) { icon = marb; iconTint = new Color(225, 190, 255); }
                }
                if (icon != null)
                {
                    // isz is 74% of r, so r = 44 gives a 64 px icon.
                    int isz = (int)(r * 0.74f);
                    sb.Draw(icon, new Rectangle(c.X - isz, c.Y - isz, isz * 2, isz * 2), iconTint * ci2);
                }

                // Front pass after the icon, so the sparks cross over it.
                if (coreC != null) DrawCoreFlames(sb, px, c, r, coreC.Value, ci2, seed, true);

                if (top || bossLevel)
                {
                    string logic = bossLevel ? BossAttacks.A(quality) : Ambience.a(marble.mmw);
                    float scale = bossLevel ? 0.95f : 0.9f;
                    Vector2 ls = f.MeasureString(logic) * scale;
                    DrawShadowText(sb, f, logic, new Vector2(x - ls.X / 2f, drawAY + r + 8f), scale, (bossLevel ? RedC : TxtC) * ci2);
                }

                var rect = new Rectangle(c.X - r - 6, c.Y - r - 6, (r + 6) * 2, (r + 6) * 2);
                // Hover also needs the mouse inside the band, so slots fading at the edges give no
                // tooltip. When rectangles overlap, the last slot drawn wins.
                if (rect.Contains(mouse) && mouse.Y > topEdge && mouse.Y < bottomEdge)
                {
                    hoveredLevel = n;
                    hovered = marble;
                }
            }
        }

        // --- footer ---
        string foot = _gestureConsumed ? LocalizedText.BmS() : Interactive ? LocalizedText.Bmr() : LocalizedText.BmR();
        Vector2 fs = f.MeasureString(foot) * 0.62f;
        DrawShadowText(sb, f, foot, new Vector2(viewWidth / 2f - fs.X / 2f, bottomEdge + 8), 0.62f, DimC * alpha);

        // --- the confirm button ---
        _attackBtn = new Rectangle(viewWidth / 2 - 130, focus.Bottom - 62, 260, 46);
        bool over = _attackBtn.Contains(mouse);
        // The same condition that makes Update ignore button clicks, so the dimmed look matches
        // the behavior.
        bool blockedClick = Interactive && _selLevel == int.MinValue;
        CardPainter.A(sb, px, _attackBtn,
            (blockedClick ? new Color(26, 24, 20) : over ? new Color(60, 48, 14) : new Color(38, 32, 12)) * alpha,
            (blockedClick ? DimC : GoldC) * ((over && !blockedClick ? 1f : 0.7f) * alpha));
        string action = _gestureConsumed ? LocalizedText.BEq() : blockedClick ? LocalizedText.BmT() : LocalizedText.Bms();
        Vector2 as2 = f.MeasureString(action) * 0.95f;
        DrawShadowText(sb, f, action,
            new Vector2(_attackBtn.Center.X - as2.X / 2f, _attackBtn.Center.Y - as2.Y / 2f), 0.95f,
            (blockedClick ? DimC : over ? Color.White : GoldC) * alpha);

        // --- tooltip, drawn last so it floats above everything ---
        if (hoveredLevel > 0)
            DrawTooltip(sb, px, f, viewWidth, H, mouse, hoveredLevel, hovered);

        // These local functions capture this frame's baseY, spacing, edges and alpha. Each level
        // above the current one is 180 px higher, so two levels up sits 360 px above baseY before
        // scroll.
        float ColumnY(int level) => baseY + (_echoLevel - level) * LevelSpacing + _aimOffset;

        // Column 3 is centered 36 px right of the screen middle. The modulo adds a fixed jitter of
        // -14 to 14 px per level and column for non-negative inputs; level 5, column 3 gives (265
        // + 291) % 29 - 14 = -9.
        float ColumnX(int column, int level) =>
            viewWidth / 2f + 36f + (column - 3) * columnSpacing + ((level * 53 + column * 97) % 29 - 14);

        // Linear fade across the 40 px inside each band edge, zero outside. y = topEdge + 10 gives
        // 0.25, which is then multiplied by the overlay alpha.
        float FadeFor(float y)
        {
            float edge = 1f;
            if (y < topEdge + 40)
                edge = MathHelper.Clamp((y - topEdge) / 40f, 0f, 1f);
            else if (y > bottomEdge - 40)
                edge = MathHelper.Clamp((bottomEdge - y) / 40f, 0f, 1f);
            return edge * alpha;
        }

        // True only on the current level, for columns that appear in bitsAtColumn; this is what
        // marks a slot highlighted.
        bool ContainsBit(int level, int column)
        {
            if (level != _echoLevel) return false;
            foreach (var bit in bitsAtColumn)
            {
                if (bit.A == column) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Builds a box of title, instruction, bonus lines, a colored reward line and an optional score
    /// line. It sizes the box from the measured text and places it beside the cursor. Boss levels
    /// take their text from BossAttacks and fixed LocalizedText lines; other levels take it from
    /// Ambience by slot kind.
    /// </summary>
    private static void DrawTooltip(SpriteBatch sb, Texture2D px, SpriteFont f, int w, int H, Point anchor, int level, Bounds.Slot marb)
    {
        bool shard = Bounds.A(level);
        string logic;
        Color labelC;
        string instr;
        string[] goodLines;
        string good;

        if (shard)
        {
            BossAttacks.Quality tier = marb.mmx ?? BossAttacks.A(level);
            // HighAlt swaps the instruction and three of the four bonus lines for an alternate
            // set.
            bool zeni = tier == BossAttacks.Quality.HighAlt;
            logic = BossAttacks.A(tier);
            labelC = RedC;
            instr = zeni ? LocalizedText.BmU() : LocalizedText.Bmt();
            goodLines = zeni
                ? new[] { LocalizedText.Bmu(), LocalizedText.Bmw(), LocalizedText.BmX(), LocalizedText.Bmx() }
                : new[] { LocalizedText.Bmu(), LocalizedText.BmV(), LocalizedText.Bmv(), LocalizedText.BmW() };
            good = LocalizedText.BmY();
        }
        else
        {
            logic = Ambience.a(marb.mmw);
            labelC = Ambience.A(marb.mmw);
            instr = Ambience.b(marb.mmw);
            goodLines = Ambience.C(marb.mmw);
            good = Ambience.c(marb.mmw);
        }

        string mining = null;
        var miningColor = DimC;
        var a = MainGame.Instance;
        // The score line appears only when the world is ready and no board is active. Choice5
        // shows a fixed 5; other slots show the score from GetModeScore, in purple when positive.
        if (a.IsWorldReady() && !a.HasActiveBoard())
        {
            int y = MainGame.GetModeScore(marb.mmw, shard);

            if (shard)
            {
                mining = LocalizedText.Bmy();
            }
            else if (marb.mmw == Selection.Choice5)
            {
                mining = $"{LocalizedText.BmZ()}{5}{LocalizedText.Bmz()}";
                miningColor = new Color(120, 220, 255);
            }
            else if (y > 0)
            {
                mining = $"{LocalizedText.BNA()}{y}{LocalizedText.aHP()}";
                miningColor = new Color(215, 70, 230);
            }
            else
            {
                mining = $"{LocalizedText.BNa()}{y}{LocalizedText.aHP()}";
                miningColor = new Color(120, 220, 255);
            }
        }

        // Box width is the widest line at its draw scale. The title is measured with the same
        // separator and scale it is drawn with.
        float textW = f.MeasureString($"{LocalizedText.BKm()}{level}{LocalizedText.alt()}{logic}").X * 1.23f;
        textW = System.Math.Max(textW, f.MeasureString(instr).X * 0.99f);
        foreach (string s in goodLines) textW = System.Math.Max(textW, f.MeasureString(s).X * 0.99f);
        textW = System.Math.Max(textW, f.MeasureString(good).X * 0.99f);
        if (mining != null) textW = System.Math.Max(textW, f.MeasureString(mining).X * 0.99f);

        float lineH = f.LineSpacing * 0.99f + 2;
        int boxW = (int)textW + 28;
        // Height counts the title plus one line each for the instruction, every bonus line, the
        // reward line, and the score line if any. Four bonus lines and a score make 7 lineH rows,
        // plus the title and 26 px padding.
        int boxH = (int)(f.LineSpacing * 1.23f + lineH * (goodLines.Length + 2 + (mining == null ? 0 : 1))) + 26;
        int bx = anchor.X + 22;
        int by = anchor.Y - boxH / 2;
        // The box opens 22 px to the right of the cursor and flips to the left when it would come
        // within 8 px of the right edge. Vertically it centers on the cursor and is kept 8 px
        // inside the screen.
        if (bx + boxW > w - 8) bx = anchor.X - boxW - 22;
        by = System.Math.Clamp(by, 8, H - boxH - 8);
        var box = new Rectangle(bx, by, boxW, boxH);

        CardPainter.A(sb, px, box, new Color(26, 22, 44), new Color(12, 10, 22), 0.97f);
        sb.Draw(px, new Rectangle(box.X, box.Y, box.Width, 2), labelC * 0.9f);
        sb.Draw(px, new Rectangle(box.X, box.Bottom - 2, box.Width, 2), labelC * 0.5f);
        sb.Draw(px, new Rectangle(box.X, box.Y, 2, box.Height), labelC * 0.35f);
        sb.Draw(px, new Rectangle(box.Right - 2, box.Y, 2, box.Height), labelC * 0.35f);

        // yy advances after each row drawn. The reward line goes at the position after the bonus
        // lines, and the score line one lineH below it.
        float yy = box.Y + 10;
        sb.DrawString(f, $"{LocalizedText.BKm()}{level}{LocalizedText.alt()}{logic}", new Vector2(box.X + 14, yy), labelC, 0, Vector2.Zero, 1.23f, SpriteEffects.None, 0);
        yy += f.LineSpacing * 1.23f + 4;
        sb.DrawString(f, instr, new Vector2(box.X + 14, yy), DimC, 0, Vector2.Zero, 0.99f, SpriteEffects.None, 0);
        yy += lineH;
        foreach (string s in goodLines)
        {
            sb.DrawString(f, s, new Vector2(box.X + 14, yy), TxtC, 0, Vector2.Zero, 0.99f, SpriteEffects.None, 0);
            yy += lineH;
        }
        float buffX = box.X + 14;
        float gapW = f.MeasureString(LocalizedText.DK()).X * 0.99f;
        // Words are drawn one by one so rarity words can be colored. Trailing '+', ',', '.' and
        // '!' are trimmed only for the comparison; each word is drawn as written and advanced by
        // its measured width plus the width of LocalizedText.DK().
        foreach (string raw in good.Split(' '))
        {
            // Green unless the trimmed word matches one of the five rarity names.
            Color c = new Color(130, 235, 150);
            string wordBase = raw.TrimEnd('+', ',', '.', '!');
            if (wordBase == LocalizedText.kZ()) c = CardPainter.A(rarity.RARE);
            else if (wordBase == LocalizedText.kz()) c = CardPainter.A(rarity.MYTHIC);
            else if (wordBase == LocalizedText.LA()) c = CardPainter.A(rarity.LEGENDARY);
            else if (wordBase == LocalizedText.BHI()) c = CardPainter.A(rarity.GODLY);
            else if (wordBase == LocalizedText.Bkx()) c = CardPainter.A(rarity.CURSED);
            sb.DrawString(f, raw, new Vector2(buffX + 1, yy + 1), Color.Black * 0.7f, 0, Vector2.Zero, 0.99f, SpriteEffects.None, 0);
            sb.DrawString(f, raw, new Vector2(buffX, yy), c, 0, Vector2.Zero, 0.99f, SpriteEffects.None, 0);
            buffX += f.MeasureString(raw).X * 0.99f + gapW;
        }
        if (mining != null)
        {
            yy += lineH;
            sb.DrawString(f, mining, new Vector2(box.X + 15, yy + 1), Color.Black * 0.7f, 0, Vector2.Zero, 0.99f, SpriteEffects.None, 0);
            sb.DrawString(f, mining, new Vector2(box.X + 14, yy), miningColor, 0, Vector2.Zero, 0.99f, SpriteEffects.None, 0);
        }
    }

    // ---- seeded deterministic noise (no per-frame random) ----
    private static float Noise(int seed)
    {
        // Integer hash of the seed: in unchecked arithmetic the products wrap, and >>> shifts in
        // zeros. The low 16 bits divided by 65535 give a value from 0 to 1, the same for the same
        // seed on every call.
        int h = (seed * 374761393 ^ (seed * 374761393 >>> 13)) * 1274126177;
        return (uint)((h ^ (h >>> 16)) & 0xFFFF) / 65535f;
    }

    /// <summary>Flames and embers around a slot's core; the front pass adds sparks over the icon.</summary>
    private void DrawCoreFlames(SpriteBatch sb, Texture2D px, Point c, int r, Color col, float a, int seed, bool front)
    {
        // Nearly invisible slots skip all of this work.
        if (a <= 0.02f) return;
        // The hot, warm and dark shades made from the slot color drive the gradients of flames,
        // sparks and embers.
        Color hot = Color.Lerp(col, Color.White, 0.78f);
        Color warm = Color.Lerp(col, hot, 0.35f);
        Color dark = Color.Lerp(col, Color.Black, 0.6f);
        Vector2 center = new Vector2(c.X, c.Y);
        float t = _time;

        if (front)
        {
            // Front pass: a flickering inner ring at 0.2 to 1.0 strength, then nine sparks rising
            // from 0.7 r below the center to 1.4 r above it.
            float flicker = 0.6f + 0.4f * MathF.Sin(t * 9f + seed);
            TexRect(sb, _ring, center, r - 3, r - 3, hot * (0.28f * flicker * a));
            for (int i = 0; i < 9; i++)
            {
                int s = seed * 131 + i * 977 + 5003;
                float ph = t * (0.5f + Noise(s) * 0.7f) + Noise(s + 1);
                // ph grows with time. Its whole part counts finished cycles and picks a fresh seed
                // for the next rise, so each particle restarts at a new x while ph stays between 0
                // and 1 within a cycle.
                int cyc = (int)ph;
                ph -= cyc;
                int s2 = s + cyc * 7919;
                float sx = c.X + (Noise(s2 + 2) - 0.5f) * r * 1.7f + MathF.Sin(t * 4f + i) * 4f * ph;
                float sy = c.Y + r * 0.7f - ph * r * 2.1f;
                // Fades in over the first 15% of a rise and out linearly after; ph 0.1 gives 0.67
                // and ph 0.5 gives 0.5.
                float sa = (ph < 0.15f ? ph / 0.15f : 1f - ph) * a;
                TexRect(sb, _soft, new Vector2(sx, sy), 5f, 5f, col * (0.7f * sa));
                sb.Draw(px, new Rectangle((int)sx - 1, (int)sy - 1, 2, 2), hot * sa);
            }
            return;
        }

        // Back pass: three stacked soft glows shifted upward, then the tongues, then the embers.
        float glow = 0.8f + 0.2f * MathF.Sin(t * 3.1f + seed);
        TexRect(sb, _soft, center + new Vector2(0f, -r * 0.2f), r + 40, r + 48, col * (0.3f * glow * a));
        TexRect(sb, _soft, center + new Vector2(0f, -r * 0.45f), r * 1.25f, r * 1.6f, col * (0.5f * glow * a));
        TexRect(sb, _soft, center + new Vector2(0f, -r * 0.55f), r * 0.85f, r * 1.25f, warm * (0.35f * glow * a));

        // flame tongues rising from the upper rim
        int tongues = 16 + r / 8;
        // Tongue count grows with radius: 21 for r = 44, 24 for r = 68. Roots spread over 1.22 π
        // around straight up, so the outer ones start below the sides; there up is 0 and they stay
        // short at 0.35 r.
        for (int i = 0; i < tongues; i++)
        {
            int s = seed * 53 + i * 389;
            float u = (float)i / (tongues - 1);
            float ang = -MathHelper.PiOver2 + (u - 0.5f) * MathHelper.Pi * 1.22f + (Noise(s) - 0.5f) * 0.12f;
            Vector2 dir = new Vector2(MathF.Cos(ang), MathF.Sin(ang));
            Vector2 root = center + dir * (r * 0.88f);
            float up = Math.Max(0f, -dir.Y);
            // Each tongue leans upward and slightly back toward the vertical center line.
            Vector2 lean = Vector2.Normalize(new Vector2(-dir.X * 0.38f, -1f));
            float flick = 0.5f + 0.5f * MathF.Sin(t * (5.5f + Noise(s + 1) * 4f) + Noise(s + 2) * 6.28f);
            float sway = 0.5f + 0.5f * MathF.Sin(t * (2.1f + Noise(s + 3) * 1.5f) + i);
            // Length mixes the root's height on the rim with two sine wobbles, which scale it
            // between 0.55 and 1.0 of its base.
            float len = r * (0.35f + 0.95f * up) * (0.55f + 0.45f * flick * (0.5f + 0.5f * sway));
            float width = r * (0.3f + 0.1f * Noise(s + 4));
            // Nine blobs per tongue taper to 14% width at the tip. Color goes from warm to the
            // base color over the first 45% and from base to dark after, with a hot core on the
            // lowest 35%.
            for (int j = 0; j < 9; j++)
            {
                float v = j / 8f;
                Vector2 p = root + lean * (len * v) + new Vector2(MathF.Sin(t * 6f + i * 1.9f + v * 3.2f) * 4f * v, 0f);
                float rad = width * (1f - MathF.Pow(v, 1.3f) * 0.86f);
                Color pc = v < 0.45f ? Color.Lerp(warm, col, v / 0.45f) : Color.Lerp(col, dark, (v - 0.45f) / 0.55f);
                float pa = (1f - v * 0.6f) * a;
                TexRect(sb, _soft, p, rad * 1.7f, rad * 2.1f, pc * (0.55f * pa));
                if (v < 0.35f)
                    TexRect(sb, _soft, p, rad * 0.8f, rad * 1f, hot * (0.55f * pa));
            }
        }

        // embers drifting upward
        int embers = 12 + r / 6;
        // 19 embers for r = 44 and 23 for r = 68. They start on a circle of 1.15 r within ±0.4 π
        // of straight up and recycle like the sparks, fading in over the first 12% of a rise.
        for (int i = 0; i < embers; i++)
        {
            int s = seed * 131 + i * 977;
            float ph = t * (0.45f + Noise(s) * 0.55f) + Noise(s + 1);
            int cyc = (int)ph;
            ph -= cyc;
            int s2 = s + cyc * 7919;
            float ang = -MathHelper.PiOver2 + (Noise(s2 + 2) - 0.5f) * MathHelper.Pi * 0.8f;
            Vector2 start = center + new Vector2(MathF.Cos(ang), MathF.Sin(ang)) * (r * 1.15f);
            float rise = (r * 0.6f + Noise(s2 + 3) * r * 1.1f) * ph;
            float drift = MathF.Sin(t * 5f + i * 1.7f) * 7f * ph;
            Vector2 p = new Vector2(start.X + drift, start.Y - rise);
            float size = (5f + Noise(s2 + 4) * 7f) * (1f - ph * 0.75f);
            Color ec = ph < 0.3f ? Color.Lerp(hot, col, ph / 0.3f) : Color.Lerp(col, dark, (ph - 0.3f) / 0.7f);
            float ea = (ph < 0.12f ? ph / 0.12f : 1f - ph) * a;
            TexRect(sb, _soft, p, size * 1.8f, size * 2.6f, ec * (0.6f * ea));
            // Every third ember carries a 2 px hot spark above it.
            if (i % 3 == 0)
                sb.Draw(px, new Rectangle((int)p.X, (int)(p.Y - size * 2.2f), 2, 2), hot * ea);
        }
    }

    /// <summary>
    /// Builds three 128x128 white masks: an antialiased disc, a 6 px rim just inside it, and a soft
    /// smoothstep falloff. Only _disc is checked, so all three are recreated together.
    /// </summary>
    private static void EnsureTextures(GraphicsDevice gd)
    {
        if (_disc != null && !_disc.IsDisposed) return;
        var disc = new Color[128 * 128];
        var ring = new Color[128 * 128];
        var soft = new Color[128 * 128];
        const float center = 63.5f;
        const float radius = 63f;
        for (int y = 0; y < 128; y++)
        {
            for (int x = 0; x < 128; x++)
            {
                float d = MathF.Sqrt((x - center) * (x - center) + (y - center) * (y - center));
                float inside = MathHelper.Clamp(radius - d, 0f, 1f);
                // Rim coverage is zero up to 57 px from the center and full from 58, then fades
                // out with the disc edge at 63.
                float edge = inside * MathHelper.Clamp(d - (radius - 6f), 0f, 1f);
                float g = MathHelper.Clamp(1f - d / radius, 0f, 1f);
                // Smoothstep of the linear falloff: g 0.5 stays 0.5, while g 0.75, a quarter of
                // the radius out, gives 0.84.
                float smooth = g * g * (3f - 2f * g);
                disc[y * 128 + x] = Color.White * inside;
                ring[y * 128 + x] = Color.White * edge;
                soft[y * 128 + x] = Color.White * smooth;
            }
        }
        _disc = new Texture2D(gd, 128, 128);
        _disc.SetData(disc);
        _ring = new Texture2D(gd, 128, 128);
        _ring.SetData(ring);
        _soft = new Texture2D(gd, 128, 128);
        _soft.SetData(soft);
    }

    // Draws a texture centered at pos, stretched to the given radii.
    private static void TexRect(SpriteBatch sb, Texture2D tex, Vector2 pos, float rx, float ry, Color color)
    {
        // rx and ry are half sizes. With the 128 px masks a radius of 44 scales by 0.6875 to an 88
        // px sprite, centered by the texture-center origin.
        sb.Draw(tex, pos, null, color, 0f, new Vector2(tex.Width / 2f, tex.Height / 2f),
            new Vector2(rx * 2f / tex.Width, ry * 2f / tex.Height), SpriteEffects.None, 0f);
    }

    /// <summary>A path between two slots: shadow, earthen band, edges and scattered pebbles.</summary>
    private void DrawConnection(SpriteBatch sb, Texture2D px, Vector2 from, Vector2 to, float alpha, bool onPath, bool highlight)
    {
        // Segments shorter than 1 px are skipped, which also keeps the divide by len below away
        // from zero.
        Vector2 delta = to - from;
        float len = delta.Length();
        if (len < 1f) return;
        Vector2 dir = delta / len;
        Vector2 normal = new Vector2(-dir.Y, dir.X);
        // Highlighted paths draw the band at full strength, since min(1, 1.104) is 1; other paths
        // use 0.92.
        float boost = highlight ? 1.2f : 1f;

        if (onPath)
        {
            // The glow's pulse phase depends on position, so paths on the route don't pulse in
            // step.
            float beat = 0.5f + 0.5f * MathF.Sin(_time * 2.6f + (from.Y + from.X) * 0.012f);
            DrawLine(sb, px, from, to, GoldC * ((0.14f + 0.1f * beat) * alpha), 46);
        }
        // Layers from the bottom up: a shadow offset by (3, 5), a 30 px dark base, a 24 px band, a
        // 9 px center stripe, then 2 px edges 7 px to either side.
        DrawLine(sb, px, from + new Vector2(3f, 5f), to + new Vector2(3f, 5f), Color.Black * (0.35f * alpha), 30);
        DrawLine(sb, px, from, to, RuneCurse * (0.9f * alpha), 30);
        DrawLine(sb, px, from, to, (onPath ? RuneBlankGlow : RuneGold) * (Math.Min(1f, 0.92f * boost) * alpha), 24);
        DrawLine(sb, px, from, to, (onPath ? Color.Lerp(RuneBlankGlow, Color.White, 0.25f) : RuneBlank) * (0.45f * alpha), 9);
        Color edge = Color.Lerp(RuneCurse, RuneGold, 0.25f) * (0.6f * alpha);
        DrawLine(sb, px, from + normal * 7f, to + normal * 7f, edge, 2);
        DrawLine(sb, px, from - normal * 7f, to - normal * 7f, edge, 2);

        // Seeded from the endpoints, so each path keeps the same pebbles every frame and changes
        // only when it moves.
        int seed = (int)from.X * 73 + (int)to.X * 151 + (int)(from.Y - to.Y) * 7 + (int)len;
        // One pebble per 16 px, at least 4, so a 200 px path gets 12. Each sits in its own 1/count
        // stretch of the path, 12 to 17 px to one side, just outside the 24 px band.
        int pebbles = Math.Max(4, (int)(len / 16f));
        for (int i = 0; i < pebbles; i++)
        {
            float u = (i + Noise(seed + i * 13)) / pebbles;
            float side = Noise(seed + i * 29 + 1) < 0.5f ? -1f : 1f;
            Vector2 p = Vector2.Lerp(from, to, u) + normal * side * (12f + Noise(seed + i * 31 + 2) * 5f);
            int sz = 3 + (int)(Noise(seed + i * 37 + 3) * 4f);
            sb.Draw(px, new Rectangle((int)p.X - sz / 2, (int)p.Y - sz / 2, sz, sz), RuneCurse * (0.85f * alpha));
        }
        // One speck per 22 px, at least 3, within 9 px of the center line; about 60% are wider and
        // lighter.
        int specks = Math.Max(3, (int)(len / 22f));
        for (int i = 0; i < specks; i++)
        {
            float u = (i + Noise(seed + i * 17 + 5)) / specks;
            Vector2 p = Vector2.Lerp(from, to, u) + normal * ((Noise(seed + i * 19 + 6) - 0.5f) * 18f);
            bool wide = Noise(seed + i * 23 + 7) < 0.6f;
            sb.Draw(px, new Rectangle((int)p.X, (int)p.Y, wide ? 3 : 2, 2),
                (wide ? new Color(196, 180, 150) : RuneCurse) * (0.7f * alpha));
        }
    }

    /// <summary>
    /// Distance from p to the nearest point on segment ab. A segment shorter than about 0.03 px is
    /// treated as the point a.
    /// </summary>
    private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
    {
        Vector2 ab = b - a;
        float lenSq = ab.LengthSquared();
        float t = lenSq < 0.001f ? 0f : MathHelper.Clamp(Vector2.Dot(p - a, ab) / lenSq, 0f, 1f);
        return Vector2.Distance(p, a + ab * t);
    }

    /// <summary>Trees, pines, bushes and grass between two levels, kept clear of the paths.</summary>
    private void DrawFoliage(SpriteBatch sb, Texture2D px, Rectangle area, int level, float yFrom, float yTo, Func<float, float> fade)
    {
        // Candidates span the pane from 76 px in from the left to 30 px from the right, between
        // the two level rows.
        float left = area.X + 76f;
        float right = area.Right - 30f;
        for (int i = 0; i < 34; i++)
        {
            // The seed depends only on level and index, so each gap's scenery is fixed and scrolls
            // with it.
            int s = level * 9176 + i * 613;
            Vector2 p = new Vector2(MathHelper.Lerp(left, right, Noise(s)), MathHelper.Lerp(yTo, yFrom, Noise(s + 1)));
            // Each plant is faded by its own height through the FadeFor passed in.
            float a = fade(p.Y);
            if (a <= 0.02f) continue;

            bool blocked = false;
            // A candidate is dropped if it is within 40 px of any path of this gap or 96 px of any
            // path end, which keeps plants off the bands and the slot discs.
            for (int j = 0; j < _drawnConns.Count && !blocked; j++)
            {
                var (ca, cb) = _drawnConns[j];
                if (DistanceToSegment(p, ca, cb) < 40f) blocked = true;
                if (Vector2.Distance(p, ca) < 96f || Vector2.Distance(p, cb) < 96f) blocked = true;
            }
            if (blocked) continue;

            float kind = Noise(s + 2);
            float size = 0.75f + Noise(s + 3) * 0.6f;
            Color leaf = Color.Lerp(new Color(34, 74, 50), new Color(52, 86, 44), Noise(s + 4));
            Color light = Color.Lerp(leaf, new Color(96, 150, 84), 0.45f);
            Color tip = Color.Lerp(leaf, new Color(150, 196, 110), 0.6f);

            // kind splits candidates: below 0.45 a round tree, up to 0.62 a pine, up to 0.84 a
            // bush, and the rest grass tufts. size scales each from 0.75 to 1.35.
            if (kind < 0.45f)
            {
                // round tree
                float crown = 11f * size;
                TexRect(sb, _disc, p + new Vector2(2f, 3f), crown * 1.1f, crown * 0.4f, Color.Black * (0.35f * a));
                sb.Draw(px, new Rectangle((int)(p.X - 2f * size), (int)(p.Y - 9f * size), (int)(4f * size) + 1, (int)(10f * size)), new Color(74, 52, 34) * a);
                TexRect(sb, _disc, p + new Vector2(0f, -15f * size), crown, crown, leaf * a);
                TexRect(sb, _disc, p + new Vector2(-3f * size, -18f * size), crown * 0.72f, crown * 0.72f, light * a);
                TexRect(sb, _disc, p + new Vector2(-4f * size, -21f * size), crown * 0.36f, crown * 0.36f, tip * (0.9f * a));
            }
            else if (kind < 0.62f)
            {
                // pine
                TexRect(sb, _disc, p + new Vector2(2f, 3f), 9f * size, 3.5f * size, Color.Black * (0.35f * a));
                sb.Draw(px, new Rectangle((int)(p.X - 1.5f * size), (int)(p.Y - 5f * size), (int)(3f * size) + 1, (int)(6f * size)), new Color(66, 46, 30) * a);
                // Three stacked tiers, 16, 11 and 6 px wide times size, the top one lighter, each
                // with a lit left 35%.
                for (int tier = 0; tier < 3; tier++)
                {
                    float tw = (16f - tier * 5f) * size;
                    float th = 8f * size;
                    float ty = p.Y - (5f + tier * 6.5f) * size - th;
                    sb.Draw(px, new Rectangle((int)(p.X - tw / 2f), (int)ty, (int)tw, (int)th), (tier == 2 ? light : leaf) * a);
                    sb.Draw(px, new Rectangle((int)(p.X - tw / 2f), (int)ty, (int)(tw * 0.35f), (int)th), light * (0.6f * a));
                }
            }
            else if (kind < 0.84f)
            {
                // bush
                float b = 6.5f * size;
                TexRect(sb, _disc, p + new Vector2(1f, 3f), b * 1.7f, b * 0.45f, Color.Black * (0.3f * a));
                TexRect(sb, _disc, p + new Vector2(-b * 0.8f, -b * 0.5f), b, b * 0.9f, leaf * a);
                TexRect(sb, _disc, p + new Vector2(b * 0.8f, -b * 0.55f), b * 0.95f, b * 0.85f, leaf * a);
                TexRect(sb, _disc, p + new Vector2(0f, -b * 0.95f), b * 1.05f, b, light * a);
                TexRect(sb, _disc, p + new Vector2(-b * 0.3f, -b * 1.3f), b * 0.4f, b * 0.35f, tip * (0.85f * a));
            }
            else
            {
                // grass tuft
                for (int g = 0; g < 4; g++)
                {
                    float gx = p.X + (g - 1.5f) * 3f * size;
                    float gh = (5f + Noise(s + 10 + g) * 6f) * size;
                    sb.Draw(px, new Rectangle((int)gx, (int)(p.Y - gh), 2, (int)gh), (g % 2 == 0 ? light : tip) * (0.9f * a));
                }
            }
        }
    }

    private static void DrawShadowText(SpriteBatch sb, SpriteFont f, string text, Vector2 pos, float scale, Color color)
    {
        // A black copy 1 px down and right sits under the text.
        sb.DrawString(f, text, pos + Vector2.One, Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        sb.DrawString(f, text, pos, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }

    private static void DrawLine(SpriteBatch sb, Texture2D px, Vector2 from, Vector2 to, Color color, int thickness)
    {
        Vector2 delta = to - from;
        float len = delta.Length();
        if (len < 1f) return;
        float angle = MathF.Atan2(delta.Y, delta.X);
        // Origin (0, 0.5) centers the bar on the line across its thickness, and the scale (len,
        // thickness) stretches px. The result is len by thickness pixels when px is a single
        // texel.
        sb.Draw(px, from, null, color, angle, new Vector2(0f, 0.5f), new Vector2(len, thickness), SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Pages 1 to 10 have localized names; any other page shows its number.
    /// </summary>
    private static string GetTierName(int page)
    {
        switch (page)
        {
            case 1: return LocalizedText.aKU();
            case 2: return LocalizedText.aKu();
            case 3: return LocalizedText.aKV();
            case 4: return LocalizedText.aKv();
            case 5: return LocalizedText.aKW();
            case 6: return LocalizedText.aZa();
            case 7: return LocalizedText.aZB();
            case 8: return LocalizedText.BNB();
            case 9: return LocalizedText.BNb();
            case 10: return LocalizedText.Bdl();
            default: return page.ToString();
        }
    }
}
