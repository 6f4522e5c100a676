/*
 * Runs a modal shrine between floors. It deals passive cards, applies the picked passive to the
 * shared GameSession, and for three passives moves on to a second screen of treasure chests, pacts
 * or gold wagers. Open deals the cards and shows the panel. Each frame, Update lays out the cards,
 * tracks hover and edge-detected clicks, and acts on the current PanelMode; Draw lays them out
 * again and renders the mode's cards, so hit areas match what is shown. A choice goes through
 * Apply, which either closes the panel or fills the follow-up offers and restarts the timers and
 * click guards for the new mode.
 */
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex.Interfaces;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Hud
{
    /// <summary>
    /// Shrine panel shown between floors: pick one passive, and some passives lead on to a
    /// treasure choice, a pact or a gold wager. Drawn on top of the game while open.
    /// </summary>
    internal class ShrinePanel
    {
        private const float InputDelay = 0.4f;     // seconds before clicks are accepted
        /// <summary>
        /// Number of cards dealt normally and in every follow-up mode; the treasure, pact and wager
        /// arrays each hold exactly this many offers.
        /// </summary>
        private const int NormalCardCount = 3;
        /// <summary>
        /// Size of the per-card arrays; Open deals this many only when session.HasBossLevelOne() is
        /// true.
        /// </summary>
        private const int MaxCardCount = 4;
        private const float TreasureTimeout = 10f; // seconds the opened treasure stays on screen

        /// <summary>
        /// Panel palette shared by all card drawers; each colour is multiplied by the fade value
        /// when drawn.
        /// </summary>
        private static readonly Color Dim = new Color(12, 10, 22);
        private static readonly Color Gold = new Color(255, 215, 0);
        private static readonly Color Purple = new Color(180, 100, 255);
        private static readonly Color Text = new Color(200, 190, 230);
        private static readonly Color Muted = new Color(140, 130, 170);
        private static readonly Color BadTx = new Color(255, 110, 110);
        private static readonly Color GoodTx = new Color(130, 235, 150);
        private static readonly Color CardBackdrop = new Color(30, 24, 46);

        /// <summary>
        /// Display and tint data for each passive, looked up by Setting. Open deals only A, a, B,
        /// b, C, c and D, but Apply and the static getters accept any key here; a key with no entry
        /// makes the dictionary indexer throw KeyNotFoundException. Backdrop becomes the world tint
        /// in Apply. Accent colours the card, and for b, C and c it also colours the follow-up
        /// screen.
        /// </summary>
        private static readonly Dictionary<Setting, PassiveCard> Catalog = new Dictionary<Setting, PassiveCard>
        {
            [Setting.A] = new PassiveCard { Passive = Setting.A, Name = StringTable.BcP(), Subtitle = StringTable.Bcp(), IconKey = StringTable.BcQ(), Effects = new[] { StringTable.Bcq(), StringTable.BcR() }, Quip = StringTable.Bcr(), Accent = new Color(255, 150, 60), Backdrop = CardBackdrop },
            [Setting.a] = new PassiveCard { Passive = Setting.a, Name = StringTable.BcS(), Subtitle = StringTable.Bcs(), IconKey = StringTable.BcT(), Effects = new[] { StringTable.Bct(), StringTable.BcU() }, Quip = StringTable.Bcu(), Accent = new Color(255, 80, 80), Backdrop = new Color(48, 18, 30) },
            [Setting.B] = new PassiveCard { Passive = Setting.B, Name = StringTable.BcV(), Subtitle = StringTable.Bcv(), IconKey = StringTable.BcW(), Effects = new[] { StringTable.Bcw(), StringTable.BcX(), StringTable.Bcx() }, Quip = StringTable.BcY(), Accent = new Color(120, 220, 120), Backdrop = new Color(20, 42, 30) },
            [Setting.b] = new PassiveCard { Passive = Setting.b, Name = StringTable.Bcy(), Subtitle = StringTable.BcZ(), IconKey = StringTable.Bcz(), Effects = new[] { StringTable.BDA(), StringTable.BDa(), StringTable.BDB(), StringTable.BDb() }, Quip = StringTable.BDC(), Accent = new Color(255, 215, 0), Backdrop = new Color(44, 38, 18) },
            [Setting.C] = new PassiveCard { Passive = Setting.C, Name = StringTable.BDc(), Subtitle = StringTable.BDD(), IconKey = StringTable.BDd(), Effects = new[] { StringTable.BDE(), StringTable.BDe(), StringTable.BDF() }, Quip = StringTable.BDf(), Accent = new Color(185, 110, 255), Backdrop = new Color(40, 20, 58) },
            [Setting.c] = new PassiveCard { Passive = Setting.c, Name = StringTable.BDG(), Subtitle = StringTable.BDg(), IconKey = StringTable.BDH(), Effects = new[] { StringTable.BDh(), StringTable.BDI(), StringTable.BDi() }, Quip = StringTable.BDJ(), Accent = new Color(110, 220, 255), Backdrop = new Color(18, 36, 52) },
            [Setting.D] = new PassiveCard { Passive = Setting.D, Name = StringTable.aUx(), Subtitle = StringTable.BDj(), IconKey = StringTable.BDK(), Effects = new[] { StringTable.BDk(), StringTable.BDL(), StringTable.BDl() }, Quip = StringTable.BDM(), Accent = new Color(185, 110, 255), Backdrop = new Color(34, 16, 52) },
            [Setting.d] = new PassiveCard { Passive = Setting.d, Name = StringTable.BDm(), Subtitle = StringTable.BDN(), IconKey = StringTable.BDn(), Effects = new[] { StringTable.BDO(), StringTable.BDo(), StringTable.BDP(), StringTable.BDp() }, Quip = StringTable.Bcu(), Accent = new Color(200, 120, 255), Backdrop = new Color(36, 20, 52) },
            [Setting.E] = new PassiveCard { Passive = Setting.E, Name = StringTable.BDQ(), Subtitle = StringTable.BDq(), IconKey = StringTable.BDR(), Effects = new[] { StringTable.BDr(), StringTable.BDS(), StringTable.BDs(), StringTable.BDT() }, Quip = StringTable.Bcu(), Accent = new Color(255, 150, 60), Backdrop = new Color(46, 26, 14) },
            [Setting.e] = new PassiveCard { Passive = Setting.e, Name = StringTable.BDt(), Subtitle = StringTable.BDU(), IconKey = StringTable.BDu(), Effects = new[] { StringTable.BDV(), StringTable.BDv(), StringTable.BDW(), StringTable.BDw() }, Quip = StringTable.BDX(), Accent = new Color(255, 90, 70), Backdrop = new Color(44, 14, 20) },
            [Setting.F] = new PassiveCard { Passive = Setting.F, Name = StringTable.BDx(), Subtitle = StringTable.BDY(), IconKey = StringTable.BDy(), Effects = new[] { StringTable.BDZ(), StringTable.BDz(), StringTable.BdA(), StringTable.Bda() }, Quip = StringTable.Bcr(), Accent = new Color(150, 130, 255), Backdrop = new Color(7, 6, 14) },
            [Setting.f] = new PassiveCard { Passive = Setting.f, Name = StringTable.BdB(), Subtitle = StringTable.Bdb(), IconKey = StringTable.BdC(), Effects = new[] { StringTable.Bdc(), StringTable.BdD(), StringTable.Bdd(), StringTable.BdE() }, Quip = StringTable.Bcr(), Accent = new Color(120, 230, 200), Backdrop = new Color(18, 34, 40) },
            [Setting.G] = new PassiveCard { Passive = Setting.G, Name = StringTable.Bde(), Subtitle = StringTable.BdF(), IconKey = StringTable.Bdf(), Effects = new[] { StringTable.BdG(), StringTable.Bdg(), StringTable.BdH(), StringTable.Bdh() }, Quip = StringTable.Bcu(), Accent = new Color(120, 220, 120), Backdrop = new Color(22, 40, 24) },
            [Setting.g] = new PassiveCard { Passive = Setting.g, Name = StringTable.BdI(), Subtitle = StringTable.Bdi(), IconKey = StringTable.BdJ(), Effects = new[] { StringTable.Bdj(), StringTable.BdK(), StringTable.Bdk(), StringTable.BdL() }, Quip = StringTable.Bdl(), Accent = new Color(255, 225, 120), Backdrop = new Color(40, 34, 16) },
            [Setting.H] = new PassiveCard { Passive = Setting.H, Name = StringTable.BdM(), Subtitle = StringTable.Bdm(), IconKey = StringTable.BdN(), Effects = new[] { StringTable.Bdn(), StringTable.BdO(), StringTable.Bdo(), StringTable.BdP() }, Quip = StringTable.Bcr(), Accent = new Color(210, 120, 90), Backdrop = new Color(38, 22, 18) },
            [Setting.h] = new PassiveCard { Passive = Setting.h, Name = StringTable.Bdp(), Subtitle = StringTable.BdQ(), IconKey = StringTable.Bdq(), Effects = new[] { StringTable.BdR(), StringTable.Bdr(), StringTable.BdS(), StringTable.Bds() }, Quip = StringTable.BdT(), Accent = new Color(150, 140, 150), Backdrop = new Color(24, 22, 26) },
            [Setting.I] = new PassiveCard { Passive = Setting.I, Name = StringTable.Bdt(), Subtitle = StringTable.BdU(), IconKey = StringTable.Bdu(), Effects = new[] { StringTable.BdV(), StringTable.Bdv(), StringTable.BdW(), StringTable.Bdw() }, Quip = StringTable.BdX(), Accent = new Color(130, 235, 180), Backdrop = new Color(20, 34, 30) },
        };
        /// <summary>
        /// Stakes for the three wager cards, indexed by card position. The first entry also gates
        /// Open: with less gold than it, c is not dealt. DrawWagerCard and PlaceWager quote three
        /// times each stake, so 3000 shows 9000.
        /// </summary>
        private static readonly int[] WagerCosts = { 1000, 3000, 6000 };

        /// <summary>
        /// Gates Update and Draw; both return at once while it is false.
        /// </summary>
        private bool isOpen;
        /// <summary>
        /// Decides which offer array a hovered index refers to, how many cards CardCount reports
        /// and which layout LayoutCards uses.
        /// </summary>
        private PanelMode mode;
        /// <summary>
        /// Floor the panel was opened or applied for. It feeds item tier, pact gold cost and the
        /// hint text.
        /// </summary>
        private int level;
        private float elapsed;              // seconds since the panel was first opened
        private float sinceOpened;          // seconds since the current mode started
        private bool waitForRelease;        // ignore the button until it has been let go once
        /// <summary>
        /// Mouse state from the previous frame, so a click counts only on a released-to-pressed
        /// change between two frames.
        /// </summary>
        private MouseState previousMouse;
        /// <summary>
        /// Passive taken most recently; Open removes it from the pool so it isn't dealt again on
        /// the next visit.
        /// </summary>
        private Setting lastPassive;
        /// <summary>
        /// Counts down from TreasureTimeout once a chest is opened; the panel closes by itself when
        /// it reaches zero.
        /// </summary>
        private float treasureTimer;
        private float shake;                // shake strength for a card that can't be afforded
        /// <summary>
        /// Decline or close button area, recomputed below the card row by LayoutCards every frame.
        /// </summary>
        private Rectangle buttonRect;

        /// <summary>
        /// Cards dealt by Open; only the first passiveCount entries are read.
        /// </summary>
        private readonly PassiveCard[] cards = new PassiveCard[MaxCardCount];
        private readonly Rectangle[] cardRects = new Rectangle[MaxCardCount];
        /// <summary>
        /// Per-card hover blend in [0, 1]. Update eases it toward the pointer, and the draw methods
        /// use it for lift, glow, door opening and button visibility.
        /// </summary>
        private readonly float[] hoverAmounts = new float[MaxCardCount];
        /// <summary>
        /// Either 3 or 4, as chosen by Open; CardCount uses it only in Passives mode.
        /// </summary>
        private int passiveCount = NormalCardCount;
        /// <summary>
        /// Card under the pointer last frame, -1 for none. It is compared with the new index so the
        /// hover sound plays once per entry.
        /// </summary>
        private int hoveredIndex = -1;
        /// <summary>
        /// The three chest offers in shuffled order, filled by FillTreasures when b is applied.
        /// </summary>
        private readonly TreasureOffer[] treasures = new TreasureOffer[3];
        /// <summary>
        /// Index of the opened chest, -1 before any. Once it is set, the treasure screen takes no
        /// more card clicks and only counts down or closes.
        /// </summary>
        private int openedTreasure = -1;
        /// <summary>
        /// The three pact offers built by FillPacts when C is applied.
        /// </summary>
        private readonly PactOffer[] pacts = new PactOffer[3];

        /// <summary>
        /// Let other code show a passive's catalog data; each getter indexes Catalog directly and
        /// so throws for a key that has no entry.
        /// </summary>
        internal static Color GetAccent(Setting passive) { return Catalog[passive].Accent; }
        internal static string GetName(Setting passive) { return Catalog[passive].Name; }
        internal static string GetIconKey(Setting passive) { return Catalog[passive].IconKey; }
        internal static string GetSubtitle(Setting passive) { return Catalog[passive].Subtitle; }
        internal static string[] GetEffects(Setting passive) { return Catalog[passive].Effects; }
        internal static string GetQuip(Setting passive) { return Catalog[passive].Quip; }

        /// <summary>Floor at which a passive was last taken (-1 = none).</summary>
        public int ChosenLevel { get; private set; } = -1;

        /// <summary>
        /// Clears only ChosenLevel, so WasChosenAt is false for every floor except -1, while
        /// lastPassive still keeps the previous pick out of the next deal. Reset clears both.
        /// </summary>
        public void ResetChosenLevel()
        {
            ChosenLevel = -1;
        }

        public bool IsOpen
        {
            get { return isOpen; }
        }

        /// <summary>
        /// True when Apply last ran for this floor. ChosenLevel starts at -1, so before any pick
        /// WasChosenAt(-1) is the only call that returns true.
        /// </summary>
        public bool WasChosenAt(int floor)
        {
            return ChosenLevel == floor;
        }

        /// <summary>
        /// Number of cards laid out, hit-tested and drawn. Follow-up modes always show three, which
        /// keeps any hovered index inside the three-entry treasures, pacts and WagerCosts arrays.
        /// </summary>
        private int CardCount
        {
            get
            {
                if (mode != PanelMode.Passives)
                {
                    return NormalCardCount;
                }
                return passiveCount;
            }
        }

        /// <summary>
        /// Does nothing if session.HasActiveLayout() is false. Otherwise it deals a fresh set of passive cards
        /// for the floor and shows the panel.
        /// </summary>
        public void Open(int floor)
        {
            GameSession session = GameSession.GetInstance();
            if (!session.HasActiveLayout())
            {
                return;
            }
            level = floor;
            // Seeding from the floor makes the deal repeatable. With the same pool and card count,
            // reopening on floor 0 (seed 1013) gives the same cards in the same slots.
            Random random = new Random(floor * 7919 + 1013);
            passiveCount = session.HasBossLevelOne() ? MaxCardCount : NormalCardCount;
            // Candidate pool for the slots other than the fixed one. A is never in it; it is
            // placed separately below.
            List<Setting> pool = new List<Setting> { Setting.a, Setting.B, Setting.b, Setting.C, Setting.c };
            if (session.HasBossLevelFive())
            {
                pool.Add(Setting.D);
            }
            // Removing the last pick avoids dealing it twice in a row. After Reset, lastPassive is
            // A, which isn't in the pool, so this removes nothing.
            pool.Remove(lastPassive);
            // C is withheld below floor 3 and whenever flag 2 is unlocked. Removing it twice is
            // harmless, because List.Remove returns false when the item is absent.
            if (floor < 3)
            {
                pool.Remove(Setting.C);
            }
            if (session.IsFlagUnlocked(2))
            {
                pool.Remove(Setting.C);
            }
            // c leads to the wager screen, so it is dealt only when the cheapest stake of 1000
            // gold is affordable.
            if (session.LocalPlayer.Gold < WagerCosts[0])
            {
                pool.Remove(Setting.c);
            }
            // One random slot always holds A. Example: floor 2, 500 gold, no boss-five flag and
            // last pick B leave a pool of a and b. Three cards are then A, a and b, in slots set
            // by the seed. With four cards the pool runs out, and the extra slot also falls back
            // to A.
            int fixedSlot = random.Next(passiveCount);
            for (int i = 0; i < passiveCount; i++)
            {
                if (i == fixedSlot || pool.Count == 0)
                {
                    cards[i] = Catalog[Setting.A];
                }
                else
                {
                    // Drawing without replacement keeps the cards other than A distinct.
                    int pick = random.Next(pool.Count);
                    cards[i] = Catalog[pool[pick]];
                    pool.RemoveAt(pick);
                }
            }
            // Fresh open state. The timers restart, waitForRelease requires the pointer to be seen
            // released before any click counts, and previousMouse is primed so a button held
            // during opening isn't read as a new press.
            mode = PanelMode.Passives;
            isOpen = true;
            elapsed = 0f;
            sinceOpened = 0f;
            waitForRelease = true;
            previousMouse = ScaledMouse.GetScaledState();
            hoveredIndex = -1;
            treasureTimer = 0f;
            openedTreasure = -1;
            shake = 0f;
            for (int i = 0; i < hoverAmounts.Length; i++)
            {
                hoverAmounts[i] = 0f;
            }
            // The null-conditional makes this call a no-op when session.Hud isn't set.
            session.Hud?.Collapse();
            AudioManager.PlaySoundAt(session.EffectHost.Effect22(), 0.7f, null, null, 5000f);
        }

        /// <summary>
        /// Only hides the panel; mode, offers, lastPassive and ChosenLevel keep their values until
        /// the next Open, Apply or Reset.
        /// </summary>
        public void Close()
        {
            isOpen = false;
        }

        /// <summary>
        /// Full reset: hides the panel, forgets the chosen floor and sets lastPassive to A. A is
        /// never in Open's pool, so the next deal excludes nothing.
        /// </summary>
        public void Reset()
        {
            Close();
            ChosenLevel = -1;
            lastPassive = Setting.A;
        }

        // The panel swallows every click while it is open.
        public bool BlocksInput(Point point)
        {
            return isOpen;
        }

        /// <summary>
        /// Advances the timers, then handles input in one of two ways. An opened chest only counts
        /// down and watches the close button; every other state tracks hover and acts on a click
        /// according to mode. Both paths call LayoutCards first, so hit tests use this frame's card
        /// positions, including the entrance drop and hover lift.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!isOpen)
            {
                return;
            }
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            elapsed += dt;
            sinceOpened += dt;
            if (shake > 0f)
            {
                // Shake decays at 2.5 per second, so a full shake of 1 lasts 0.4 seconds.
                shake = Math.Max(0f, shake - dt * 2.5f);
            }
            // After a chest is opened, the cards no longer react. Reaching zero closes the panel
            // with no further payout or message.
            if (mode == PanelMode.Treasure && openedTreasure >= 0)
            {
                treasureTimer -= dt;
                if (treasureTimer <= 0f)
                {
                    Close();
                    return;
                }
                LayoutCards();
                MouseState current = ScaledMouse.GetScaledState();
                // Only the frame where the button goes from released to pressed counts, so holding
                // it down doesn't trigger again.
                bool pressed = current.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
                previousMouse = current;
                // OpenTreasure reset sinceOpened, so the same 0.4 s delay keeps the click that
                // opened the chest from also closing the panel.
                if (pressed && sinceOpened > InputDelay && buttonRect.Contains(current.Position))
                {
                    AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
                    Close();
                }
                return;
            }
            LayoutCards();
            MouseState mouse = ScaledMouse.GetScaledState();
            Point position = mouse.Position;
            int hovered = -1;
            // Every card's blend is updated, not just the hovered one. If two rectangles ever
            // overlapped, the later index would win.
            for (int i = 0; i < CardCount; i++)
            {
                bool over = cardRects[i].Contains(position);
                if (over)
                {
                    hovered = i;
                }
                // Blends move 6 per second toward 1 or 0. At 60 frames per second that is 0.1 per
                // frame, so a full fade takes about a sixth of a second.
                hoverAmounts[i] = MathHelper.Clamp(hoverAmounts[i] + (over ? dt * 6f : -dt * 6f), 0f, 1f);
            }
            // The hover sound plays only when the pointer enters a different card, not when it
            // leaves for empty space.
            if (hovered != hoveredIndex && hovered >= 0)
            {
                AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect23(), 0.6f, null, null, 5000f);
            }
            hoveredIndex = hovered;
            // While waiting for release, hover still updates but no click is read. previousMouse
            // is refreshed anyway, so the first press after the release is a clean edge.
            if (waitForRelease)
            {
                if (mouse.LeftButton == ButtonState.Released)
                {
                    waitForRelease = false;
                }
                previousMouse = mouse;
                return;
            }
            bool clicked = mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
            previousMouse = mouse;
            // Clicks in the first InputDelay seconds of a mode are dropped, which stops a click
            // from the previous screen carrying over.
            if (!clicked || sinceOpened < InputDelay)
            {
                return;
            }
            // In Pact and Wager modes the decline button is tested before the cards. Treasure mode
            // has no decline here and accepts only a chest click.
            switch (mode)
            {
                case PanelMode.Passives:
                    if (hovered >= 0)
                    {
                        // Choose may switch to a follow-up mode and keep the panel open instead of
                        // closing it, depending on the passive.
                        Choose(cards[hovered]);
                    }
                    break;
                case PanelMode.Treasure:
                    if (hovered >= 0)
                    {
                        OpenTreasure(hovered);
                    }
                    break;
                case PanelMode.Pact:
                    if (buttonRect.Contains(position))
                    {
                        // Declining a pact or wager only closes the panel; the passive set up by
                        // Apply stays in effect.
                        Decline(StringTable.BCM());
                        return;
                    }
                    if (hovered >= 0)
                    {
                        TakePact(pacts[hovered]);
                    }
                    break;
                case PanelMode.Wager:
                    if (buttonRect.Contains(position))
                    {
                        Decline(StringTable.BCm());
                        return;
                    }
                    if (hovered >= 0)
                    {
                        PlaceWager(WagerCosts[hovered]);
                    }
                    break;
            }
        }

        /// <summary>
        /// Posts the decline message with the reason appended, plays a sound and closes. Nothing
        /// Apply already changed is undone.
        /// </summary>
        private void Decline(string reason)
        {
            GameSession session = GameSession.GetInstance();
            // session.Messages and session.MessageTimes are appended in pairs throughout this class. Each
            // message line gets a 0f entry at the same index.
            session.Messages.Add(StringTable.HW() + reason);
            session.MessageTimes.Add(0f);
            AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 0.8f, null, null, 5000f);
            Close();
        }

        /// <summary>
        /// A card is applied for the floor the panel was opened on.
        /// </summary>
        private void Choose(PassiveCard card)
        {
            Apply(card.Passive, level);
        }

        /// <summary>
        /// Takes a passive for a floor; it is internal, so it can be called without the card
        /// screen. It records the pick, resets and sets the session modifiers, posts a message,
        /// then either closes or fills and shows the matching follow-up screen. Example:
        /// Apply(Setting.C, 5) sets ChosenLevel to 5 and opens Pact mode, where the gold cost reads
        /// 2000 + 400 × 5 = 4000.
        /// </summary>
        internal void Apply(Setting passive, int floor)
        {
            GameSession session = GameSession.GetInstance();
            PassiveCard card = Catalog[passive];
            level = floor;
            AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 1f, null, null, 5000f);
            // These are the values the next Open and WasChosenAt read.
            lastPassive = card.Passive;
            ChosenLevel = level;
            // ResetEffects runs before the per-passive switch, so the assignments below come after
            // it and are not overwritten by it.
            session.ResetEffects();
            session.CurrentRoomKind = card.Passive;
            // A leaves the world untinted; every other passive tints it with its card's Backdrop.
            session.OverrideTint = card.Passive != Setting.A ? card.Backdrop : (Color?)null;
            // Only a, B, D, d, E, e, G, g and h change session modifiers in this switch; the other
            // passives change nothing further here.
            switch (card.Passive)
            {
                case Setting.a:
                    session.HudScale = 0.5f;
                    session.MapScale = 3f;
                    session.ForceElite = true;
                    break;
                case Setting.B:
                    session.HudScale = 2f;
                    session.DamageMultiplier = 0.6f;
                    session.EnemyScale = 2f;
                    session.BossScale = 3f;
                    break;
                case Setting.D:
                    session.MapScale = 2f;
                    session.ForceSpecial = true;
                    session.ForceTreasure = true;
                    break;
                case Setting.d:
                    session.ForceElite = true;
                    break;
                case Setting.E:
                    session.ForceElite = true;
                    break;
                case Setting.e:
                    session.ForceRest = true;
                    break;
                case Setting.G:
                    session.ForceElite = true;
                    break;
                case Setting.g:
                    session.ImplodeQueued = true;
                    break;
                case Setting.h:
                    session.HudScale = 0.5f;
                    session.BossScale = 0f;
                    session.ImplodeArmed = true;
                    break;
            }
            session.Messages.Add(StringTable.BCN() + card.Name + StringTable.BL());
            session.MessageTimes.Add(0f);
            // b, C and c keep the panel up in a follow-up mode. Every other passive closes it and
            // returns before the open-state reset below.
            switch (card.Passive)
            {
                case Setting.b:
                    FillTreasures();
                    mode = PanelMode.Treasure;
                    break;
                case Setting.C:
                    FillPacts();
                    mode = PanelMode.Pact;
                    break;
                case Setting.c:
                    mode = PanelMode.Wager;
                    break;
                default:
                    Close();
                    return;
            }
            // isOpen is set again because Apply may be called while the panel is closed. The
            // timers, click guard and hover blends restart as in Open, so the new cards animate in
            // and ignore the click that chose the passive.
            isOpen = true;
            sinceOpened = 0f;
            waitForRelease = true;
            previousMouse = ScaledMouse.GetScaledState();
            treasureTimer = 0f;
            shake = 0f;
            for (int i = 0; i < hoverAmounts.Length; i++)
            {
                hoverAmounts[i] = 0f;
            }
        }

        /// <summary>
        /// Builds one cursed legendary item, one item that is mythic with 35% probability and
        /// otherwise rare, and one gold purse, then shuffles them into treasures. It uses the
        /// session's shared Random, so unlike the passive deal the result doesn't repeat per floor.
        /// </summary>
        private void FillTreasures()
        {
            Random random = GameSession.GetInstance().random;
            // Floor 0 is raised to tier 1. On floor 4 the purse holds 2500 + 250 × 4 = 3500 gold.
            int tier = Math.Max(1, level);
            List<TreasureOffer> list = new List<TreasureOffer>();
            // The as-cast gives null if the factory returns another type. Such an offer has
            // neither item nor gold, and OpenTreasure then grants nothing for it beyond the curse.
            list.Add(new TreasureOffer
            {
                Cursed = true,
                Item = ItemFactory.CreateItemOfRarity(tier, rarity.LEGENDARY, false) as ItemDefinition
            });
            list.Add(new TreasureOffer { Item = ItemFactory.CreateItemOfRarity(tier, random.NextDouble() < 0.35 ? rarity.MYTHIC : rarity.RARE, false) as ItemDefinition });
            list.Add(new TreasureOffer { Gold = 2500 + 250 * tier });
            // Shuffles by drawing without replacement, so each of the three offers lands in
            // exactly one slot.
            for (int n = 0; n < 3; n++)
            {
                int index = random.Next(list.Count);
                treasures[n] = list[index];
                list.RemoveAt(index);
            }
            // Setting -1 turns chest clicks back on for the new set.
            openedTreasure = -1;
        }

        /// <summary>
        /// Pays out the clicked chest and starts the 10 second reveal countdown. Resetting
        /// sinceOpened gives the close button its own input delay.
        /// </summary>
        private void OpenTreasure(int index)
        {
            GameSession session = GameSession.GetInstance();
            TreasureOffer offer = treasures[index];
            offer.Opened = true;
            openedTreasure = index;
            treasureTimer = TreasureTimeout;
            sinceOpened = 0f;
            // FillTreasures gives each offer either gold or an item, so gold is checked first and
            // the item is the other branch.
            if (offer.Gold > 0)
            {
                session.LocalPlayer.Gold += offer.Gold;
                session.Messages.Add(StringTable.BCn() + offer.Gold + StringTable.BCO());
                AudioManager.PlaySoundAt(session.EffectHost.Effect15(), 1f, null, null, 5000f);
            }
            else if (offer.Item != null)
            {
                GrantItem(offer.Item, StringTable.BCo());
                AudioManager.PlaySoundAt(session.EffectHost.Effect08(), 0.9f, null, null, 5000f);
            }
            // The curse doesn't replace the payout: the cursed chest still grants its item, then
            // sets session.ForceSpecial and shakes Camera2 when it exists.
            if (offer.Cursed)
            {
                session.ForceSpecial = true;
                session.Messages.Add(StringTable.BCP());
                session.MessageTimes.Add(0f);
                session.Camera2?.StartShake(6f, 0.4f);
            }
            // This entry pairs with the message added by the gold branch or by GrantItem, which
            // adds no time entry of its own.
            session.MessageTimes.Add(0f);
        }

        /// <summary>
        /// Tries to add the item straight to the inventory. If that fails, it drops a loot beacon
        /// at the caster's position, or at session.LocalPlayer.Position when there is no caster, so the item is
        /// never lost.
        /// </summary>
        private static void GrantItem(ItemDefinition item, string prefix)
        {
            // GrantItem adds a message but no MessageTimes entry, so each caller appends the
            // matching 0f itself, as OpenTreasure and the Relic boon do. CloseOverlay runs whether
            // the item went into the inventory or onto the ground.
            GameSession session = GameSession.GetInstance();
            if (session.LocalPlayer.AddItem(item))
            {
                session.Messages.Add(prefix + StringTable.DL() + item.Name + StringTable.FJ() + item.Summarize() + StringTable.BCp());
            }
            else
            {
                session.Rewards.Add(new LootBeacon(item, session.player?.Position ?? session.LocalPlayer.Position, item.Icon));
                session.Messages.Add(prefix + StringTable.BCQ() + item.Name + StringTable.id());
            }
            session.CloseOverlay();
        }

        /// <summary>
        /// Draws three costs and three boons independently, each without replacement from six. No
        /// two offers share a cost or a boon, while the pairing of cost to boon is random.
        /// </summary>
        private void FillPacts()
        {
            Random random = GameSession.GetInstance().random;
            List<PactCost> costs = new List<PactCost> { PactCost.Gold, PactCost.Life, PactCost.Weakness, PactCost.Slowness, PactCost.Blindness, PactCost.Frailty };
            List<PactBoon> boons = new List<PactBoon> { PactBoon.Might, PactBoon.ExtraLife, PactBoon.Relic, PactBoon.Swiftness, PactBoon.Vitality, PactBoon.Fortune };
            for (int n = 0; n < 3; n++)
            {
                int costIndex = random.Next(costs.Count);
                int boonIndex = random.Next(boons.Count);
                pacts[n] = new PactOffer
                {
                    Cost = costs[costIndex],
                    Boon = boons[boonIndex]
                };
                costs.RemoveAt(costIndex);
                boons.RemoveAt(boonIndex);
            }
        }

        /// <summary>
        /// Gold price of the gold pact; floor 3 gives 2000 + 1200 = 3200. DescribeCost, CanAfford
        /// and TakePact all use it, so the shown, checked and charged amounts agree.
        /// </summary>
        private static int GetGoldCost(int floor) { return 2000 + 400 * floor; }

        /// <summary>
        /// Card and message text for a cost. Only the gold cost includes a number, computed for the
        /// given floor.
        /// </summary>
        private static string DescribeCost(PactCost cost, int floor)
        {
            switch (cost)
            {
                case PactCost.Gold: return StringTable.BCq() + GetGoldCost(floor) + StringTable.iV();
                case PactCost.Life: return StringTable.BCR();
                case PactCost.Weakness: return StringTable.BCr();
                case PactCost.Slowness: return StringTable.BCS();
                case PactCost.Blindness: return StringTable.BCs();
                case PactCost.Frailty: return StringTable.BCT();
                default: return StringTable.t();
            }
        }

        /// <summary>
        /// Card and message text for a boon; a value not listed falls back to StringTable.t().
        /// </summary>
        private static string DescribeBoon(PactBoon boon)
        {
            switch (boon)
            {
                case PactBoon.Might: return StringTable.BCt();
                case PactBoon.ExtraLife: return StringTable.BCU();
                case PactBoon.Relic: return StringTable.BCu();
                case PactBoon.Swiftness: return StringTable.BCV();
                case PactBoon.Vitality: return StringTable.BCv();
                case PactBoon.Fortune: return StringTable.BCW();
                default: return StringTable.t();
            }
        }

        /// <summary>
        /// Checked every frame by DrawPactCard and again in TakePact. Life needs more than one max
        /// life, so paying it leaves at least one. The four stat penalties need only a caster.
        /// </summary>
        private static bool CanAfford(PactCost cost, int floor)
        {
            GameSession session = GameSession.GetInstance();
            Caster caster = session.player;
            switch (cost)
            {
                case PactCost.Gold: return session.LocalPlayer.Gold >= GetGoldCost(floor);
                case PactCost.Life: return session.MaxLives > 1;
                case PactCost.Weakness:
                case PactCost.Slowness:
                case PactCost.Blindness:
                case PactCost.Frailty: return caster != null;
                default: return false;
            }
        }

        /// <summary>
        /// An unaffordable pact shakes its card and posts a message, leaving the panel open for
        /// another choice. Otherwise the method pays the cost, grants the boon once or twice,
        /// recalculates the caster's stats, posts the summary, plays effects and closes.
        /// </summary>
        private void TakePact(PactOffer pact)
        {
            GameSession session = GameSession.GetInstance();
            Caster caster = session.player;
            if (caster == null || !CanAfford(pact.Cost, level))
            {
                shake = 1f;
                session.Messages.Add(StringTable.BCw());
                session.MessageTimes.Add(0f);
                return;
            }
            // Each penalty raises its session counter to at least the given value with Math.Max,
            // so a pact never lowers a higher value already set.
            switch (pact.Cost)
            {
                case PactCost.Gold: session.LocalPlayer.Gold -= GetGoldCost(level); break;
                case PactCost.Life: session.MaxLives--; break;
                case PactCost.Weakness: session.SpawnedCount = Math.Max(session.SpawnedCount, 2); break;
                case PactCost.Slowness: session.SpawnLimit = Math.Max(session.SpawnLimit, 2); break;
                case PactCost.Blindness: session.ImplosionPending = true; break;
                case PactCost.Frailty: session.SpawnWave = Math.Max(session.SpawnWave, 1); break;
            }
            // A caster with the Haggler trait gets the boon twice. Vitality then adds 0.30 to
            // MaxHealthMultiplier, and Relic grants two legendary items.
            int repeats = (caster.CountTrait(EvvaBex.ItemTrait.Haggler) > 0) ? 2 : 1;
            for (int i = 0; i < repeats; i++)
            {
                switch (pact.Boon)
                {
                    case PactBoon.Might:
                        caster.BonusHealing += 0.2f;
                        break;
                    case PactBoon.ExtraLife:
                        session.MaxSlots++;
                        break;
                    case PactBoon.Relic:
                        {
                            // A null cast result skips both the grant and its time entry, so
                            // Messages and MessageTimes stay paired.
                            ItemDefinition item = ItemFactory.CreateItemOfRarity(Math.Max(1, level), rarity.LEGENDARY, false) as ItemDefinition;
                            if (item != null)
                            {
                                GrantItem(item, StringTable.BCX());
                                session.MessageTimes.Add(0f);
                            }
                            break;
                        }
                    case PactBoon.Swiftness:
                        caster.BonusFlatArmor += 0.1f;
                        caster.AttackSpeedMultiplier += 0.1f;
                        break;
                    case PactBoon.Vitality:
                        caster.MaxHealthMultiplier += 0.15f;
                        break;
                    case PactBoon.Fortune:
                        caster.SpeedMultiplier += 0.1f;
                        break;
                }
            }
            if (repeats > 1)
            {
                session.Messages.Add(StringTable.BCx());
                session.MessageTimes.Add(0f);
            }
            // Stats are recalculated once, after all boon changes including a doubled boon.
            caster.RecalculateStats();
            // Only Vitality sets the elapsed ticks to the spawn ticks, and it does so after
            // RecalculateStats.
            if (pact.Boon == PactBoon.Vitality) caster.SetElapsedTicks(caster.GetSpawnTicks());
            session.Messages.Add(StringTable.BCY() + DescribeCost(pact.Cost, level) + StringTable.BCy() + DescribeBoon(pact.Boon) + StringTable.BL());
            session.MessageTimes.Add(0f);
            ParticleSystem particles = session.GetParticleSystem();
            if (caster != null && particles != null)
            {
                particles.SpawnImplosion(caster.Position, 260f, 30, new Color(70, 25, 120));
                particles.SpawnDivinePillar(caster.Position, 30, Color.White, Purple, 560f, 56f);
                particles.SpawnGlowingSpiralParticles(caster.Position, 18, Purple, 1.3f);
            }
            AudioManager.PlaySoundAt(session.EffectHost.Effect22(), 1f, null, null, 5000f);
            Close();
        }

        /// <summary>
        /// Takes the stake when it is affordable and closes; an unaffordable stake shakes the card
        /// and keeps the panel open. Example: with 5000 gold the 6000 stake is refused, while the
        /// 3000 stake leaves 2000 and the message quotes 9000.
        /// </summary>
        private void PlaceWager(int cost)
        {
            GameSession session = GameSession.GetInstance();
            if (session.LocalPlayer.Gold < cost)
            {
                shake = 1f;
                session.Messages.Add(StringTable.BCZ());
                session.MessageTimes.Add(0f);
                return;
            }
            session.LocalPlayer.Gold -= cost;
            // Records the stake in session.ImplodeCount. Nothing here resolves the bet; this method only
            // takes the gold.
            session.ImplodeCount = cost;
            session.Messages.Add(StringTable.BCz() + cost + StringTable.BcA() + cost * 3 + StringTable.BL());
            session.MessageTimes.Add(0f);
            AudioManager.PlaySoundAt(session.EffectHost.Effect15(), 1f, null, null, 5000f);
            Close();
        }

        /// <summary>
        /// Computes card and button rectangles from the screen size and animation state; Update and
        /// Draw both call it, so clicks land on what is drawn. Example at 1920×1080 with three
        /// passive cards: width min(310, 1720 / 3) = 310, height 500, row width 3 × 310 + 2 × 40 =
        /// 1010, left 455, top 300, and the button at y 840.
        /// </summary>
        private void LayoutCards()
        {
            int screenWidth = GameSession.GetInstance().ScreenWidth;
            int screenHeight = GameSession.GetInstance().ScreenHeight;
            bool tall = mode == PanelMode.Passives;
            int count = CardCount;
            // Follow-up cards are wider and shorter. At 1920×1080 they are 340 by 340, with top
            // (1080 − 340) / 2 − 10 = 360.
            int width = tall ? Math.Min(310, (screenWidth - 200) / count) : Math.Min(340, (screenWidth - 200) / count);
            int height = tall ? Math.Min(500, screenHeight - 240) : Math.Min(340, screenHeight - 300);
            int gap = 40;
            int totalWidth = count * width + (count - 1) * gap;
            int left = (screenWidth - totalWidth) / 2;
            int top = (screenHeight - height) / 2 + (tall ? 10 : -10);
            for (int i = 0; i < count; i++)
            {
                // Staggered entrance: each card starts 0.07 s after the one before, eases out over
                // 0.3 s and rises into place from 70 px lower. At sinceOpened 0.15, card 0 has
                // progress 0.5, eased value 0.75 and a drop of 17 px.
                float delay = i * 0.07f;
                float progress = MathHelper.Clamp((sinceOpened - delay) / 0.3f, 0f, 1f);
                float eased = 1f - (1f - progress) * (1f - progress);
                int drop = (int)((1f - eased) * 70f);
                // Hovering lifts a card by up to 12 px.
                int lift = (int)(hoverAmounts[i] * 12f);
                cardRects[i] = new Rectangle(left + i * (width + gap), top + drop - lift, width, height);
            }
            int buttonWidth = 200;
            int buttonHeight = 46;
            buttonRect = new Rectangle((screenWidth - buttonWidth) / 2, top + height + 40, buttonWidth, buttonHeight);
        }

        /// <summary>
        /// Renders the dimmed backdrop, the mode's header and hint, every card and, when needed,
        /// the bottom button. Nothing is drawn until the pixel texture and the font are both
        /// available.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!isOpen)
            {
                return;
            }
            GameSession session = GameSession.GetInstance();
            Texture2D pixel = session.textures.GetTexture01();
            SpriteFont font = session.Font;
            if (pixel == null || font == null)
            {
                return;
            }
            LayoutCards();
            int screenWidth = session.ScreenWidth;
            int screenHeight = session.ScreenHeight;
            // fade reaches full strength 0.25 s after each mode starts. pulse swings between 0 and
            // 1 about every 2.5 s, driven by the panel-wide elapsed time.
            float fade = MathHelper.Clamp(sinceOpened * 4f, 0f, 1f);
            float pulse = (float)(Math.Sin(elapsed * 2.5) * 0.5 + 0.5);
            spriteBatch.Draw(pixel, new Rectangle(0, 0, screenWidth, screenHeight), Color.Black * (0.84f * fade));
            string header;
            string hint;
            Color accent;
            switch (mode)
            {
                case PanelMode.Treasure:
                    header = StringTable.Bca();
                    hint = (openedTreasure >= 0) ? StringTable.Bcb() : StringTable.BcB();
                    accent = Catalog[Setting.b].Accent;
                    break;
                case PanelMode.Pact:
                    header = StringTable.BcC();
                    hint = StringTable.Bcc();
                    accent = Catalog[Setting.C].Accent;
                    break;
                case PanelMode.Wager:
                    header = StringTable.Bf();
                    hint = StringTable.BcD();
                    accent = Catalog[Setting.c].Accent;
                    break;
                default:
                    header = StringTable.Bcd();
                    // The hint includes the floor number and picks one of two strings depending on
                    // whether four cards were dealt.
                    hint = StringTable.Bby() + level + StringTable.BcE() + ((passiveCount >= MaxCardCount) ? StringTable.BcF() : StringTable.Bce()) + StringTable.Bcf();
                    accent = Gold;
                    break;
            }
            float headerScale = 1.7f;
            Vector2 headerSize = font.MeasureString(header) * headerScale;
            // The header sits above card 0 and follows its entrance drop. Adding hoverAmounts[0] ×
            // 12 cancels card 0's hover lift, so hovering that card doesn't move the title.
            Vector2 headerPosition = new Vector2((screenWidth - headerSize.X) / 2f, cardRects[0].Y - headerSize.Y - 62f + hoverAmounts[0] * 12f);
            // Three passes: a dark drop shadow, a purple offset copy, then the accent-coloured
            // text on top.
            spriteBatch.DrawString(font, header, headerPosition + new Vector2(3f, 3f), Color.Black * (0.7f * fade), 0f, Vector2.Zero, headerScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, header, headerPosition + Vector2.One, Purple * (0.5f * fade), 0f, Vector2.Zero, headerScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, header, headerPosition, accent * fade, 0f, Vector2.Zero, headerScale, SpriteEffects.None, 0f);
            Vector2 hintSize = font.MeasureString(hint);
            spriteBatch.DrawString(font, hint, new Vector2((screenWidth - hintSize.X) / 2f, headerPosition.Y + headerSize.Y + 8f), Text * (0.85f * fade));
            for (int i = 0; i < CardCount; i++)
            {
                switch (mode)
                {
                    case PanelMode.Passives:
                        DrawPassiveCard(spriteBatch, pixel, font, i, fade, pulse);
                        break;
                    case PanelMode.Treasure:
                        DrawTreasureCard(spriteBatch, pixel, font, i, fade, pulse);
                        break;
                    case PanelMode.Pact:
                        DrawPactCard(spriteBatch, pixel, font, i, fade, pulse);
                        break;
                    case PanelMode.Wager:
                        DrawWagerCard(spriteBatch, pixel, font, i, fade, pulse);
                        break;
                }
            }
            // The bottom button exists in Pact and Wager, where it declines, and after a chest
            // opens, where it closes early. Before a chest is opened there is none.
            bool treasureOpened = mode == PanelMode.Treasure && openedTreasure >= 0;
            if (mode == PanelMode.Pact || mode == PanelMode.Wager || treasureOpened)
            {
                bool hovered = buttonRect.Contains(ScaledMouse.GetScaledState().Position);
                Color frame = treasureOpened ? Gold : Purple * 0.6f;
                spriteBatch.Draw(pixel, new Rectangle(buttonRect.X - 2, buttonRect.Y - 2, buttonRect.Width + 4, buttonRect.Height + 4), (hovered ? Gold : frame) * ((treasureOpened ? (0.55f + 0.35f * pulse) : 0.7f) * fade));
                spriteBatch.Draw(pixel, buttonRect, Dim * (0.95f * fade));
                if (treasureOpened)
                {
                    // The gold bar shrinks with the countdown; at 5 s of 10 left it fills half the
                    // button.
                    float remaining = MathHelper.Clamp(treasureTimer / TreasureTimeout, 0f, 1f);
                    spriteBatch.Draw(pixel, new Rectangle(buttonRect.X, buttonRect.Y, (int)(buttonRect.Width * remaining), buttonRect.Height), Gold * (0.18f * fade));
                }
                string label;
                if (!treasureOpened)
                {
                    label = StringTable.BcG();
                }
                else
                {
                    // Seconds are rounded up, so 3.2 s left shows 4 and the label reads 1 until
                    // the panel closes.
                    label = StringTable.Bcg() + (int)Math.Ceiling((double)treasureTimer) + StringTable.aiC();
                }
                Vector2 labelSize = font.MeasureString(label);
                spriteBatch.DrawString(font, label, new Vector2(buttonRect.X + (buttonRect.Width - labelSize.X) / 2f, buttonRect.Y + (buttonRect.Height - labelSize.Y) / 2f), (hovered ? Color.White : treasureOpened ? Gold : Text) * fade);
            }
        }

        // Half-width of a circle of the given radius, the given number of rows below its top.
        private static int ArcWidth(int row, int radius)
        {
            // Below the semicircle the sides are straight. Example: radius 10 and row 4 give
            // distance 6 and sqrt(100 − 36) = 8; row 0 gives 0.
            if (row >= radius) return radius;
            float distance = radius - row;
            return (int)Math.Sqrt(Math.Max(0f, radius * radius - distance * distance));
        }

        private static void DrawGlow(SpriteBatch spriteBatch, Vector2 center, float radius, Color color, float alpha)
        {
            Texture2D glow = GameSession.GetInstance().textures.GetTexture282();
            if (glow == null || alpha <= 0f)
            {
                return;
            }
            // Scaled so the texture's width spans 2 × radius pixels, centred on the given point.
            float scale = radius * 2f / glow.Width;
            spriteBatch.Draw(glow, center, null, color * alpha, 0f, new Vector2(glow.Width / 2f, glow.Height / 2f), scale, SpriteEffects.None, 0f);
        }

        private static void DrawLine(SpriteBatch spriteBatch, Texture2D pixel, Vector2 from, Vector2 to, int thickness, Color color)
        {
            Vector2 delta = to - from;
            float length = delta.Length();
            // Very short segments are skipped, since their angle is not meaningful.
            if (length < 0.5f)
            {
                return;
            }
            float angle = MathF.Atan2(delta.Y, delta.X);
            // The pixel is rotated about its left-middle point and stretched by length and
            // thickness, so the drawn strip is centred on the segment.
            spriteBatch.Draw(pixel, from, null, color, angle, new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
        }

        // Stable pseudo-random value in [0, 1] for a pair of integers.
        private static float Hash(int a, int b)
        {
            // Integer multiplication wraps in C#'s default unchecked context. The shift, mask and
            // division map the mixed bits onto 65536 steps across [0, 1]. Callers pass fixed
            // indices, so decorative positions and shades stay put from frame to frame.
            int h = (a * 73856093) ^ (b * 19349663);
            return ((((h ^ (h >> 13)) * 1274126177) >> 8) & 65535) / 65535f;
        }

        private void DrawTorch(SpriteBatch spriteBatch, Texture2D pixel, Vector2 position, int seed, float alpha)
        {
            // The seed offsets the flicker phase, so the two torches on a card, and torches on
            // neighbouring cards, flicker out of step.
            float phase = elapsed * 9f + seed * 1.7f;
            DrawGlow(spriteBatch, position + new Vector2(0f, -10f), 34f + 4f * MathF.Sin(phase), new Color(255, 150, 60), 0.35f * alpha);
            spriteBatch.Draw(pixel, new Rectangle((int)position.X - 3, (int)position.Y, 6, 14), new Color(70, 55, 45) * alpha);
            spriteBatch.Draw(pixel, new Rectangle((int)position.X - 5, (int)position.Y - 2, 10, 4), new Color(120, 95, 40) * alpha);
            // Four flame layers, each drawn over the last: every layer is 3 px taller, 1 px
            // narrower, more orange and more transparent than the one before, and sways further.
            for (int i = 0; i < 4; i++)
            {
                float sway = MathF.Sin(phase + i * 1.9f) * (2f + i * 0.6f);
                int height = 6 + i * 3 + (int)(2f * MathF.Sin(phase * 1.3f + i));
                int width = 6 - i;
                Color flame;
                switch (i)
                {
                    case 0:
                        flame = new Color(255, 240, 170);
                        break;
                    case 1:
                        flame = new Color(255, 200, 80);
                        break;
                    case 2:
                        flame = new Color(255, 130, 40);
                        break;
                    default:
                        flame = new Color(220, 70, 30);
                        break;
                }
                spriteBatch.Draw(pixel, new Rectangle((int)(position.X + sway) - width / 2, (int)position.Y - 2 - height, width, height), flame * ((0.9f - i * 0.15f) * alpha));
            }
        }

        /// <summary>
        /// Draws the passive's texture with idle bob, tilt and breathing, a glow, orbiting motes, a
        /// drop shadow and a hover tint. Without a texture it hands off to DrawFallbackIcon with
        /// the accent darkened by 80%.
        /// </summary>
        private void DrawPassiveIcon(SpriteBatch spriteBatch, Texture2D pixel, PassiveCard card, Vector2 center, int size, Color accent, Color light, float reveal, float hover, float alpha)
        {
            Texture2D icon = GameSession.GetInstance().textures.LoadTexture(card.IconKey);
            if (icon == null)
            {
                DrawFallbackIcon(spriteBatch, pixel, card.Passive, center, size, Color.Lerp(accent, Color.Black, 0.8f), light, alpha);
                return;
            }
            float t = elapsed;
            // The phases depend on the passive, so neighbouring icons don't move in sync.
            float bob = MathF.Sin(t * 1.8f + card.Passive.GetHashCode() * 0.7f) * size * 0.06f;
            float tilt = MathF.Sin(t * 1.1f + (int)card.Passive) * 0.08f;
            float breathe = 1f + 0.05f * MathF.Sin(t * 2.6f + (int)card.Passive * 1.3f);
            // The icon spans about 1.15 × size pixels and shrinks to 85% of that when not hovered.
            float scale = size * 1.15f / icon.Width * breathe * (0.85f + 0.15f * hover);
            Vector2 position = center + new Vector2(0f, bob);
            Vector2 origin = new Vector2(icon.Width / 2f, icon.Height / 2f);
            DrawGlow(spriteBatch, position, size * 0.9f, light, (0.35f + 0.4f * hover) * reveal * alpha);
            // Six motes, evenly spaced around an ellipse whose height is 55% of its width, turning
            // at 0.9 radians per second.
            for (int i = 0; i < 6; i++)
            {
                float angle = t * 0.9f + i * 6.2831855f / 6f;
                float orbit = size * (0.62f + 0.05f * MathF.Sin(t * 3f + i));
                Vector2 mote = position + new Vector2(MathF.Cos(angle) * orbit, MathF.Sin(angle) * orbit * 0.55f);
                int moteSize = 2 + i % 2;
                spriteBatch.Draw(pixel, new Rectangle((int)mote.X - moteSize / 2, (int)mote.Y - moteSize / 2, moteSize, moteSize), light * ((0.5f + 0.5f * MathF.Sin(t * 4f + i)) * reveal * alpha));
            }
            spriteBatch.Draw(icon, position + new Vector2(3f, 5f), null, Color.Black * (0.45f * alpha), tilt, origin, scale, SpriteEffects.None, 0f);
            float brightness = 0.6f + 0.4f * hover;
            spriteBatch.Draw(icon, position, null, Color.White * (brightness * alpha), tilt, origin, scale, SpriteEffects.None, 0f);
            if (hover > 0.05f)
            {
                spriteBatch.Draw(icon, position, null, accent * (0.25f * hover * alpha), tilt, origin, scale * 1.04f, SpriteEffects.None, 0f);
            }
        }

        // Vector drawing used when a passive has no icon texture.
        private void DrawFallbackIcon(SpriteBatch spriteBatch, Texture2D pixel, Setting passive, Vector2 center, int size, Color color, Color highlight, float alpha)
        {
            float t = elapsed;
            // Only A, a, B, b, C, c and D have vector drawings; any other passive without a
            // texture shows no icon.
            switch (passive)
            {
                default:
                    return;
                case Setting.A:
                    // A: two lines from hilt to tip, mirrored about the vertical. Each is drawn
                    // twice, thick and then thin and lighter, with a short perpendicular guard
                    // line.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        Vector2 direction = new Vector2(side * 0.7f, -0.7f);
                        Vector2 tip = center + direction * (float)size * 0.55f;
                        Vector2 hilt = center - direction * (float)size * 0.45f;
                        DrawLine(spriteBatch, pixel, hilt, tip, 4, color * alpha);
                        DrawLine(spriteBatch, pixel, hilt, tip, 2, Color.Lerp(color, Color.White, 0.35f) * alpha);
                        Vector2 normal = new Vector2(-direction.Y, direction.X);
                        Vector2 guard = center - direction * (float)size * 0.18f;
                        DrawLine(spriteBatch, pixel, guard - normal * (float)size * 0.16f, guard + normal * (float)size * 0.16f, 4, color * alpha);
                    }
                    return;
                case Setting.a:
                    {
                        int width = (int)(size * 0.6f);
                        int height = (int)(size * 0.55f);
                        // a: a block with a narrower part beneath it, three light strips, and two
                        // eye squares that pulse at 6 radians per second.
                        Rectangle skull = new Rectangle((int)center.X - width / 2, (int)center.Y - height / 2 - 6, width, height);
                        spriteBatch.Draw(pixel, new Rectangle(skull.X + 4, skull.Y - 4, skull.Width - 8, 4), color * alpha);
                        spriteBatch.Draw(pixel, skull, color * alpha);
                        spriteBatch.Draw(pixel, new Rectangle(skull.X + width / 4, skull.Bottom, width / 2, height / 3), color * alpha);
                        for (int i = 0; i < 3; i++)
                        {
                            spriteBatch.Draw(pixel, new Rectangle(skull.X + width / 4 + 2 + i * (width / 6), skull.Bottom + 2, 3, height / 3 - 4), Color.Lerp(color, Color.White, 0.3f) * alpha);
                        }
                        float glow = 0.7f + 0.3f * MathF.Sin(t * 6f);
                        int eye = Math.Max(4, width / 6);
                        spriteBatch.Draw(pixel, new Rectangle(skull.X + width / 5, skull.Y + height / 3, eye, eye), highlight * (glow * alpha));
                        spriteBatch.Draw(pixel, new Rectangle(skull.Right - width / 5 - eye, skull.Y + height / 3, eye, eye), highlight * (glow * alpha));
                        return;
                    }
                case Setting.B:
                    // B: 22 specks on elliptical orbits. Hash fixes each speck's start angle,
                    // speed, radius and size, and even and odd specks turn in opposite directions.
                    for (int i = 0; i < 22; i++)
                    {
                        float angle = Hash(i, 3) * 6.2831855f + t * (0.3f + Hash(i, 5) * 0.5f) * (i % 2 == 0 ? 1f : -1f);
                        float orbit = size * (0.15f + 0.45f * Hash(i, 7));
                        Vector2 speck = center + new Vector2(MathF.Cos(angle) * orbit, MathF.Sin(angle) * orbit * 0.6f);
                        int speckSize = 3 + (int)(Hash(i, 11) * 4f);
                        spriteBatch.Draw(pixel, new Rectangle((int)speck.X - speckSize / 2, (int)speck.Y - speckSize / 2, speckSize, speckSize), color * alpha);
                        if (i % 3 == 0)
                        {
                            spriteBatch.Draw(pixel, new Rectangle((int)speck.X - 1, (int)speck.Y - 1, 2, 1), highlight * alpha);
                        }
                    }
                    return;
                case Setting.b:
                    {
                        int width = (int)(size * 0.7f);
                        int height = (int)(size * 0.4f);
                        Rectangle body = new Rectangle((int)center.X - width / 2, (int)center.Y - height / 2 + 4, width, height);
                        spriteBatch.Draw(pixel, body, color * alpha);
                        // The rows above the body use ArcWidth to round the top; each row is as
                        // wide as a circle through the body's half-width.
                        for (int row = 0; row < height / 2; row++)
                        {
                            int half = ArcWidth(row, width / 2);
                            spriteBatch.Draw(pixel, new Rectangle(body.Center.X - half, body.Y - height / 2 + row, half * 2, 1), color * alpha);
                        }
                        spriteBatch.Draw(pixel, new Rectangle(body.Center.X - 3, body.Y - 2, 6, 8), highlight * alpha);
                        spriteBatch.Draw(pixel, new Rectangle(body.X, body.Y, body.Width, 2), highlight * (0.6f * alpha));
                        return;
                    }
                case Setting.C:
                    {
                        // C: a base, a stem and a disc that bobs above them.
                        float bob = MathF.Sin(t * 2.2f) * 4f;
                        spriteBatch.Draw(pixel, new Rectangle((int)center.X - size / 3, (int)center.Y + size / 4, size * 2 / 3, 6), color * alpha);
                        spriteBatch.Draw(pixel, new Rectangle((int)center.X - size / 5, (int)center.Y + 6, size * 2 / 5, size / 4), color * alpha);
                        LootPicker.DrawDisc(spriteBatch, pixel, new Point((int)center.X, (int)(center.Y - size * 0.2f + bob)), size / 4, color * alpha, highlight * ((0.7f + 0.3f * MathF.Sin(t * 5f)) * alpha));
                        return;
                    }
                case Setting.c:
                    for (int column = -1; column <= 1; column++)
                    {
                        // Stack heights come from (column + 4) % 3, so columns −1, 0 and 1 get 3,
                        // 4 and 5 coins.
                        int stack = 3 + (column + 4) % 3;
                        for (int i = 0; i < stack; i++)
                        {
                            Rectangle coin = new Rectangle((int)center.X + column * (size / 3) - size / 8, (int)center.Y + size / 4 - i * 6, size / 4, 6);
                            spriteBatch.Draw(pixel, coin, color * alpha);
                            spriteBatch.Draw(pixel, new Rectangle(coin.X + 2, coin.Y, coin.Width - 4, 1), highlight * (0.6f * alpha));
                        }
                    }
                    return;
                case Setting.D:
                    {
                        int half = (int)(size * 0.5f);
                        // D: 4 px rows whose width falls linearly from 0.55 × size at the centre
                        // to zero at ±size/2, which forms a diamond; rows narrower than 2 px are
                        // skipped.
                        for (int dy = -half; dy <= half; dy += 4)
                        {
                            int width = (int)((1f - (float)Math.Abs(dy) / (float)half) * size * 0.55f);
                            if (width >= 2)
                            {
                                spriteBatch.Draw(pixel, new Rectangle((int)center.X - width / 2, (int)center.Y + dy, width, 4), color * alpha);
                            }
                        }
                        float glow = 0.6f + 0.4f * MathF.Sin(t * 5f);
                        int core = Math.Max(6, size / 6);
                        spriteBatch.Draw(pixel, new Rectangle((int)center.X - core / 2, (int)center.Y - core / 2, core, core), highlight * (glow * alpha));
                        return;
                    }
            }
        }

        /// <summary>
        /// Paints one passive card in layers. First come the halo and frame, then a stone archway
        /// with a receding interior and floor, and the icon. A two-leaf door opens as hover rises,
        /// followed by steps and torches. Last come the name plate, effect lines, quip and, past
        /// half hover, the action strip. All geometry derives from the card rectangle, so it
        /// follows the sizes LayoutCards picks.
        /// </summary>
        private void DrawPassiveCard(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, int index, float fade, float pulse)
        {
            PassiveCard card = cards[index];
            Rectangle rect = cardRects[index];
            float hover = hoverAmounts[index];
            Color accent = card.Accent;
            Color light = Color.Lerp(accent, Color.White, 0.55f);
            Color dark = Color.Lerp(accent, Color.Black, 0.6f);
            Rectangle halo = rect;
            halo.Inflate(12 + (int)(hover * 12f), 12 + (int)(hover * 12f));
            spriteBatch.Draw(pixel, halo, accent * ((0.1f + 0.22f * hover + 0.04f * pulse) * fade));
            if (hover > 0.01f)
            {
                LootPicker.DrawRadialRays(spriteBatch, pixel, new Vector2(rect.Center.X, rect.Y + rect.Width * 0.45f), halo, accent, 0.4f * hover * fade, elapsed, index, hover);
            }
            LootPicker.DrawVerticalGradient(spriteBatch, pixel, rect, new Color(34, 28, 46), Dim, fade);
            LootPicker.DrawDotPattern(spriteBatch, pixel, rect, accent * (0.05f * fade), 14);
            LootPicker.DrawBorder(spriteBatch, pixel, rect, 2, Color.Lerp(accent, Color.White, 0.2f) * ((0.5f + 0.5f * hover) * fade));
            LootPicker.DrawGridLines(spriteBatch, pixel, rect, accent * ((0.35f + 0.4f * hover) * fade), 7);
            LootPicker.DrawCornerBrackets(spriteBatch, pixel, rect, 18, 2, accent * ((0.7f + 0.3f * hover) * fade));

            // Stone archway with a door that swings open as the card is hovered.
            int wall = 16;
            // For a 310 × 500 card: archWidth 310 − 100 = 210, radius 105, archHeight 200.
            int archWidth = rect.Width - 2 * (34 + wall);
            int radius = archWidth / 2;
            int archHeight = (int)(rect.Height * 0.4f);
            int archLeft = rect.X + 34 + wall;
            int archTop = rect.Y + 34 + wall;
            int archBottom = archTop + archHeight;
            int centerX = archLeft + radius;
            Vector2 archCenter = new Vector2(centerX, archTop + archHeight * 0.5f);
            float reveal = 0.55f + 0.45f * hover;
            DrawGlow(spriteBatch, archCenter, archWidth * 0.9f, accent, (0.25f + 0.35f * hover + 0.05f * pulse) * fade);
            // The stone ring runs from wall rows above the opening down to its base. Outer and
            // inner arc widths bound each side's masonry. Rows form 13-row courses with a darker
            // mortar row at the start of each, and Hash gives each course on each side a fixed
            // shade.
            for (int row = -wall; row < archHeight; row++)
            {
                int y = archTop + row;
                int inner = ArcWidth(Math.Max(0, row), radius);
                int outer = ArcWidth(Math.Max(0, row + wall), radius + wall);
                int course = (row + wall) / 13;
                bool mortar = (row + wall) % 13 == 0;
                for (int side = -1; side <= 1; side += 2)
                {
                    int x0 = side < 0 ? centerX - outer : centerX + inner;
                    int x1 = side < 0 ? centerX - inner : centerX + outer;
                    if (x1 > x0)
                    {
                        float shade = 0.75f + 0.25f * Hash(course, side + 2);
                        Color stone = Color.Lerp(new Color(70, 62, 84), new Color(105, 95, 122), shade);
                        stone = Color.Lerp(stone, accent, 0.12f + 0.12f * hover);
                        if (mortar)
                        {
                            stone = Color.Lerp(stone, Color.Black, 0.45f);
                        }
                        spriteBatch.Draw(pixel, new Rectangle(x0, y, x1 - x0, 1), stone * fade);
                        // Every other course gets a dark dot at its midpoint as a joint.
                        if (!mortar && course % 2 == 0)
                        {
                            int middle = (x0 + x1) / 2;
                            spriteBatch.Draw(pixel, new Rectangle(middle, y, 1, 1), Color.Lerp(stone, Color.Black, 0.4f) * fade);
                        }
                    }
                }
            }
            // A 24 px keystone straddles the top of the ring; a small slot on it pulses with the
            // shared pulse.
            Rectangle keystone = new Rectangle(centerX - 12, archTop - wall - 6, 24, wall + 8);
            spriteBatch.Draw(pixel, keystone, Color.Lerp(new Color(120, 110, 140), accent, 0.25f) * fade);
            LootPicker.DrawBorder(spriteBatch, pixel, keystone, 1, Color.Lerp(accent, Color.Black, 0.3f) * fade);
            spriteBatch.Draw(pixel, new Rectangle(keystone.X + 8, keystone.Y + 5, 8, 3), accent * ((0.5f + 0.5f * pulse) * fade));
            // Six nested arches step back into the opening. The deepest is inset by 55% of the
            // radius, 62% shorter and 22% lower. Colours run from dark toward light, and lower
            // reveal keeps the deeper layers darker, so hover brightens them.
            for (int layer = 0; layer < 6; layer++)
            {
                float depth = layer / 5f;
                int inset = (int)(radius * 0.55f * depth);
                int layerRadius = radius - inset;
                int layerHeight = archHeight - (int)(archHeight * 0.62f * depth);
                int layerTop = archTop + (int)(archHeight * 0.22f * depth);
                Color layerColor = Color.Lerp(dark, light, MathF.Pow(depth, 1.6f) * reveal) * fade;
                for (int row = 0; row < layerHeight; row++)
                {
                    int half = ArcWidth(row, layerRadius);
                    if (half > 0)
                    {
                        spriteBatch.Draw(pixel, new Rectangle(centerX - half, layerTop + row, half * 2, 1), layerColor);
                    }
                }
            }
            // backBottom is the base of the deepest layer; with archHeight 200 it is archTop + 44
            // + 76 = archTop + 120.
            int backBottom = archTop + (int)(archHeight * 0.22f) + (archHeight - (int)(archHeight * 0.62f));
            int floorTop = backBottom - 2;
            for (int step = 0; step < 6; step++)
            {
                float f = step / 5f;
                // pow(f, 1.8) bunches the six floor lines near the front edge and spreads them
                // toward the back, while their width narrows from the full radius to 45%.
                int y = (int)MathHelper.Lerp(archBottom - 1, floorTop, MathF.Pow(f, 1.8f));
                int half = (int)MathHelper.Lerp(radius, radius * 0.45f, f);
                spriteBatch.Draw(pixel, new Rectangle(centerX - half, y, half * 2, 1), Color.Lerp(accent, Color.Black, 0.55f) * ((0.6f - 0.4f * f) * fade));
            }
            DrawLine(spriteBatch, pixel, new Vector2(centerX - radius, archBottom), new Vector2(centerX - radius * 0.45f, floorTop), 1, dark * (0.7f * fade));
            DrawLine(spriteBatch, pixel, new Vector2(centerX + radius, archBottom), new Vector2(centerX + radius * 0.45f, floorTop), 1, dark * (0.7f * fade));
            Vector2 iconCenter = new Vector2(centerX, backBottom - archHeight * 0.06f);
            DrawGlow(spriteBatch, iconCenter, radius * 0.75f, light, (0.5f + 0.5f * hover + 0.1f * pulse) * fade);
            DrawPassiveIcon(spriteBatch, pixel, card, iconCenter + new Vector2(0f, radius * 0.05f), (int)(radius * 0.9f), accent, light, reveal, hover, fade);
            for (int i = 0; i < 7; i++)
            {
                // rise cycles through [0, 1) with a per-mote speed and offset, so each mote
                // climbs, fades and starts again, drifting toward the centre as it rises.
                float rise = (elapsed * (0.15f + 0.1f * Hash(i, 21)) + Hash(i, 22)) % 1f;
                float moteX = centerX + (Hash(i, 23) - 0.5f) * radius * 1.4f * (1f - rise * 0.5f);
                float moteY = archBottom - rise * archHeight * 0.9f;
                spriteBatch.Draw(pixel, new Rectangle((int)moteX, (int)moteY, 2, 2), light * ((1f - rise) * 0.6f * reveal * fade));
            }
            // The door leaves shrink to 8% of the radius at full hover: radius 105 gives 105 at
            // rest and (int)8.4 = 8 fully hovered. At 1 px or less no door is drawn.
            float closed = 1f - hover * 0.92f;
            int doorWidth = (int)(radius * closed);
            if (doorWidth > 1)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    for (int row = 0; row < archHeight; row++)
                    {
                        int half = ArcWidth(row, radius);
                        // Clipping each row to the arch's half-width makes the leaves follow the
                        // curved top.
                        int width = Math.Min(doorWidth, half);
                        int x = side < 0 ? centerX - half : centerX + half - width;
                        if (width > 0)
                        {
                            spriteBatch.Draw(pixel, new Rectangle(x, archTop + row, width, 1), new Color(52, 36, 30) * fade);
                        }
                    }
                    int edge = side < 0 ? centerX - radius : centerX + radius;
                    for (int plank = 1; plank < 4; plank++)
                    {
                        // Three plank lines at quarter steps across the leaf, measured from the
                        // arch's outer edge.
                        int plankX = side < 0 ? edge + doorWidth * plank / 4 : edge - doorWidth * plank / 4;
                        spriteBatch.Draw(pixel, new Rectangle(plankX, archTop + radius / 3, 1, archHeight - radius / 3), new Color(30, 20, 16) * fade);
                    }
                    for (int band = 0; band < 2; band++)
                    {
                        int bandY = archTop + archHeight * (band == 0 ? 2 : 4) / 6;
                        int bandX = side < 0 ? centerX - radius : centerX + radius - doorWidth;
                        spriteBatch.Draw(pixel, new Rectangle(bandX, bandY, doorWidth, 4), new Color(80, 74, 90) * fade);
                        spriteBatch.Draw(pixel, new Rectangle(bandX, bandY, doorWidth, 1), new Color(130, 122, 140) * fade);
                    }
                    int handleX = side < 0 ? centerX - 8 : centerX + 4;
                    // The handle appears only while a leaf is wider than 14 px.
                    if (doorWidth > 14)
                    {
                        spriteBatch.Draw(pixel, new Rectangle(handleX, archTop + archHeight / 2, 4, 6), Color.Lerp(accent, new Color(200, 180, 90), 0.5f) * fade);
                    }
                }
                // A light seam down the middle fades out as hover rises and is never thinner than
                // 2 px.
                int seam = Math.Max(2, (int)(4f * (1f - hover)));
                for (int row = radius / 2; row < archHeight; row++)
                {
                    spriteBatch.Draw(pixel, new Rectangle(centerX - seam / 2, archTop + row, seam, 1), light * ((0.5f + 0.5f * pulse) * (1f - hover) * fade));
                }
            }
            Rectangle upperStep = new Rectangle(archLeft - wall - 6, archBottom, archWidth + 2 * wall + 12, 7);
            Rectangle lowerStep = new Rectangle(upperStep.X - 8, upperStep.Bottom, upperStep.Width + 16, 7);
            spriteBatch.Draw(pixel, upperStep, new Color(88, 80, 104) * fade);
            spriteBatch.Draw(pixel, new Rectangle(upperStep.X, upperStep.Y, upperStep.Width, 1), new Color(140, 132, 158) * fade);
            spriteBatch.Draw(pixel, lowerStep, new Color(70, 63, 84) * fade);
            spriteBatch.Draw(pixel, new Rectangle(lowerStep.X, lowerStep.Y, lowerStep.Width, 1), new Color(120, 112, 138) * fade);
            LootPicker.DrawVerticalGradient(spriteBatch, pixel, new Rectangle(archLeft + 6, archBottom, archWidth - 12, 26), accent * (0.45f * reveal), accent * 0f, fade);
            // Seeds index × 2 and index × 2 + 1 give every torch in the row its own flicker.
            DrawTorch(spriteBatch, pixel, new Vector2(archLeft - wall - 14, archTop + archHeight * 0.45f), index * 2, fade);
            DrawTorch(spriteBatch, pixel, new Vector2(archLeft + archWidth + wall + 14, archTop + archHeight * 0.45f), index * 2 + 1, fade);
            Rectangle opening = new Rectangle(archLeft, archTop, archWidth, archHeight);
            // The ember count grows from 8 to 20 with hover.
            LootPicker.DrawEmbers(spriteBatch, pixel, opening, light, elapsed, index, 8 + (int)(hover * 12f), (0.5f + 0.5f * hover) * fade);
            if (hover > 0.3f)
            {
                LootPicker.DrawSweepGlint(spriteBatch, pixel, opening, elapsed, 0.3f * hover * fade);
            }

            Rectangle plate = new Rectangle(rect.X + 18, lowerStep.Bottom + 14, rect.Width - 36, 34);
            LootPicker.DrawRoundedFill(spriteBatch, pixel, plate, Color.Lerp(accent, Color.Black, 0.6f) * fade, accent * (0.85f * fade));
            float nameScale = 1.05f;
            Vector2 nameSize = font.MeasureString(card.Name) * nameScale;
            LootPicker.DrawOutlinedText(spriteBatch, font, card.Name, new Vector2(rect.Center.X - nameSize.X / 2f, plate.Y + (plate.Height - nameSize.Y) / 2f), nameScale, Color.Lerp(accent, Color.White, 0.35f) * fade, Color.Black * fade);
            Vector2 subtitleSize = font.MeasureString(card.Subtitle) * 0.8f;
            spriteBatch.DrawString(font, card.Subtitle, new Vector2(rect.Center.X - subtitleSize.X / 2f, plate.Bottom + 6), Muted * fade, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            // textY starts 12 px below the subtitle; each effect line then moves it down by its
            // scaled height plus 1 px.
            float textY = plate.Bottom + 6 + subtitleSize.Y + 12f;
            spriteBatch.Draw(pixel, new Rectangle(rect.X + 30, (int)textY - 5, rect.Width - 60, 1), accent * (0.4f * fade));
            LootPicker.DrawDisc(spriteBatch, pixel, new Point(rect.Center.X, (int)textY - 5), 3, accent * (0.8f * fade), Color.White * (0.6f * fade));
            foreach (string line in card.Effects)
            {
                Vector2 lineSize = font.MeasureString(line) * 0.82f;
                spriteBatch.DrawString(font, line, new Vector2(rect.Center.X - lineSize.X / 2f, textY), Text * fade, 0f, Vector2.Zero, 0.82f, SpriteEffects.None, 0f);
                textY += lineSize.Y + 1f;
            }
            string quipLabel = StringTable.BcH();
            Vector2 quipLabelSize = font.MeasureString(quipLabel) * 0.7f;
            // The quip block starts below the effect lines but never lower than 78 px above the
            // card bottom, so a long effect list doesn't push it off the card.
            float quipY = Math.Min(textY + 10f, rect.Bottom - 78);
            // Two gold rules flank the quip label; each is half the remaining width minus an 8 px
            // gap.
            spriteBatch.Draw(pixel, new Rectangle(rect.X + 60, (int)quipY + (int)(quipLabelSize.Y / 2f), (rect.Width - 120 - (int)quipLabelSize.X) / 2 - 8, 1), Gold * (0.4f * fade));
            spriteBatch.Draw(pixel, new Rectangle(rect.Center.X + (int)(quipLabelSize.X / 2f) + 8, (int)quipY + (int)(quipLabelSize.Y / 2f), (rect.Width - 120 - (int)quipLabelSize.X) / 2 - 8, 1), Gold * (0.4f * fade));
            spriteBatch.DrawString(font, quipLabel, new Vector2(rect.Center.X - quipLabelSize.X / 2f, quipY), Gold * (0.85f * fade), 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
            DrawWrapped(spriteBatch, font, card.Quip, rect.X + 16, quipY + quipLabelSize.Y + 2f, rect.Width - 32, 0.8f, Color.Lerp(Gold, Color.White, 0.3f) * fade);
            // The action strip appears once the hover blend passes 0.5; A uses a different label
            // from the other passives.
            if (hover > 0.5f)
            {
                string action = card.Passive == Setting.A ? StringTable.BcI() : StringTable.Bch();
                Vector2 actionSize = font.MeasureString(action) * 0.85f;
                Rectangle button = new Rectangle(rect.X + 20, rect.Bottom - 32, rect.Width - 40, 24);
                spriteBatch.Draw(pixel, button, accent * (0.3f * fade));
                LootPicker.DrawBorder(spriteBatch, pixel, button, 1, accent * (0.9f * fade));
                spriteBatch.DrawString(font, action, new Vector2(rect.Center.X - actionSize.X / 2f, button.Y + (button.Height - actionSize.Y) / 2f), Color.White * fade, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
            }
            LootPicker.DrawShadow(spriteBatch, pixel, rect, 0.25f * fade);
        }

        /// <summary>
        /// Draws a chest card before and after reveal. Before, the card responds to hover and shows
        /// a floating mark. After any chest opens, hover is ignored, unchosen cards dim to 55%, and
        /// every chest shows its prize; rays, sparkles and the closing note appear only on the
        /// chosen one.
        /// </summary>
        private void DrawTreasureCard(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, int index, float fade, float pulse)
        {
            TreasureOffer offer = treasures[index];
            Rectangle rect = cardRects[index];
            float hover = openedTreasure >= 0 ? 0f : hoverAmounts[index];
            bool revealed = openedTreasure >= 0;
            bool chosen = openedTreasure == index;
            Color gold = Catalog[Setting.b].Accent;
            Color goldLight = new Color(255, 240, 170);
            Color goldDark = new Color(120, 90, 10);
            // Revealed glow: red for the cursed chest, the b accent for gold, and otherwise the
            // item's rarity colour, with RARE used when no item is set.
            Color glow = revealed ? (offer.Cursed ? BadTx : offer.Gold > 0 ? gold : LootPicker.GetRarityColor(offer.Item?.Rarity ?? rarity.RARE)) : gold;
            float dim = revealed && !chosen ? 0.55f : 1f;
            Rectangle halo = rect;
            halo.Inflate(10 + (int)(hover * 10f), 10 + (int)(hover * 10f));
            spriteBatch.Draw(pixel, halo, glow * ((0.1f + 0.2f * hover + (chosen ? 0.28f : 0f)) * fade));
            if (chosen)
            {
                LootPicker.DrawRadialRays(spriteBatch, pixel, new Vector2(rect.Center.X, rect.Y + 130), halo, glow, 0.45f * fade, elapsed, index, 1f);
            }
            LootPicker.DrawVerticalGradient(spriteBatch, pixel, rect, new Color(38, 30, 22), Dim, dim * fade);
            LootPicker.DrawDotPattern(spriteBatch, pixel, rect, gold * (0.05f * dim * fade), 14);
            LootPicker.DrawBorder(spriteBatch, pixel, rect, 2, glow * ((0.5f + 0.5f * hover + (chosen ? 0.5f : 0f)) * dim * fade));
            LootPicker.DrawGridLines(spriteBatch, pixel, rect, glow * (0.35f * dim * fade), 7);
            LootPicker.DrawCornerBrackets(spriteBatch, pixel, rect, 16, 2, glow * (dim * fade));

            // Chest on a plinth; its lid lifts on hover and flies open once revealed.
            int chestWidth = Math.Min(150, rect.Width - 110);
            // The chest is at most 150 px wide, narrower on small cards, 62 px tall and 126 px
            // below the card top. The prize, glow and ember areas are all placed relative to it.
            int chestHeight = 62;
            int chestX = rect.Center.X - chestWidth / 2;
            int chestY = rect.Y + 126;
            Rectangle chest = new Rectangle(chestX, chestY, chestWidth, chestHeight);
            int lidHeight = 30;
            Rectangle plinth = new Rectangle(chest.X - 26, chest.Bottom, chest.Width + 52, 8);
            Rectangle plinthBase = new Rectangle(plinth.X - 10, plinth.Bottom, plinth.Width + 20, 12);
            spriteBatch.Draw(pixel, plinthBase, new Color(62, 56, 74) * (dim * fade));
            spriteBatch.Draw(pixel, plinth, new Color(92, 84, 108) * (dim * fade));
            spriteBatch.Draw(pixel, new Rectangle(plinth.X, plinth.Y, plinth.Width, 1), new Color(150, 140, 168) * (dim * fade));
            spriteBatch.Draw(pixel, new Rectangle(plinthBase.X + 4, plinthBase.Y + 4, plinthBase.Width - 8, 1), gold * (0.35f * dim * fade));
            spriteBatch.Draw(pixel, new Rectangle(chest.X - 4, chest.Bottom - 2, chest.Width + 8, 3), Color.Black * (0.45f * fade));
            if (revealed)
            {
                DrawGlow(spriteBatch, new Vector2(chest.Center.X, chest.Y - 10), 90f + 8f * pulse, glow, 0.55f * fade);
                LootPicker.DrawVerticalGradient(spriteBatch, pixel, new Rectangle(chest.X + 8, chest.Y - 96, chest.Width - 16, 96), glow * 0f, glow * 0.75f, fade);
            }
            else
            {
                DrawGlow(spriteBatch, new Vector2(chest.Center.X, chest.Y + 10), 70f, gold, (0.12f + 0.15f * hover + 0.04f * pulse) * fade);
            }
            LootPicker.DrawVerticalGradient(spriteBatch, pixel, chest, new Color(128, 84, 40), new Color(72, 46, 22), dim * fade);
            for (int plank = 1; plank < 4; plank++)
            {
                int plankY = chest.Y + chest.Height * plank / 4;
                spriteBatch.Draw(pixel, new Rectangle(chest.X, plankY, chest.Width, 1), new Color(50, 32, 16) * (dim * fade));
                spriteBatch.Draw(pixel, new Rectangle(chest.X, plankY + 1, chest.Width, 1), new Color(150, 102, 52) * (0.5f * dim * fade));
            }
            // Fourteen grain marks placed by Hash and seeded with the card index, so each chest's
            // grain differs but stays still.
            for (int knot = 0; knot < 14; knot++)
            {
                int knotX = chest.X + 6 + (int)(Hash(knot, index + 31) * (chest.Width - 12));
                int knotY = chest.Y + 3 + (int)(Hash(knot, index + 47) * (chest.Height - 6));
                spriteBatch.Draw(pixel, new Rectangle(knotX, knotY, 3 + (int)(Hash(knot, 5) * 5f), 1), new Color(56, 36, 18) * (0.7f * dim * fade));
            }
            foreach (int bandX in new int[] { chest.X + 12, chest.Right - 12 - 8 })
            {
                Rectangle band = new Rectangle(bandX, chest.Y - 2, 8, chest.Height + 2);
                spriteBatch.Draw(pixel, band, goldDark * (dim * fade));
                spriteBatch.Draw(pixel, new Rectangle(band.X + 2, band.Y, 3, band.Height), gold * (dim * fade));
                for (int rivet = 0; rivet < 3; rivet++)
                {
                    int rivetY = chest.Y + 6 + rivet * (chest.Height - 12) / 2;
                    spriteBatch.Draw(pixel, new Rectangle(band.X + 2, rivetY, 3, 3), goldLight * (dim * fade));
                }
            }
            spriteBatch.Draw(pixel, new Rectangle(chest.X - 2, chest.Bottom - 3, chest.Width + 4, 3), goldDark * (dim * fade));
            spriteBatch.Draw(pixel, new Rectangle(chest.X - 2, chest.Y, chest.Width + 4, 2), gold * (0.8f * dim * fade));
            Rectangle lockPlate = new Rectangle(chest.Center.X - 9, chest.Y + 6, 18, 22);
            spriteBatch.Draw(pixel, lockPlate, goldDark * (dim * fade));
            spriteBatch.Draw(pixel, new Rectangle(lockPlate.X + 2, lockPlate.Y + 2, lockPlate.Width - 4, lockPlate.Height - 4), gold * (dim * fade));
            spriteBatch.Draw(pixel, new Rectangle(lockPlate.X + 3, lockPlate.Y + 3, lockPlate.Width - 6, 2), goldLight * (dim * fade));
            spriteBatch.Draw(pixel, new Rectangle(lockPlate.Center.X - 2, lockPlate.Y + 7, 4, 4), new Color(40, 26, 8) * (dim * fade));
            spriteBatch.Draw(pixel, new Rectangle(lockPlate.Center.X - 1, lockPlate.Y + 10, 2, 6), new Color(40, 26, 8) * (dim * fade));
            // Closed, the lid rises up to 5 px with hover, and a gold glow shows in the gap.
            // Revealed, it lifts 22 px plus another 14 and is drawn at half height.
            int lift = revealed ? 22 : (int)(hover * 5f);
            int lidRows = revealed ? lidHeight / 2 : lidHeight;
            int lidRadius = chest.Width / 2 + 4;
            int lidBase = chest.Y - lift - (revealed ? 14 : 0);
            if (!revealed && lift > 0)
            {
                spriteBatch.Draw(pixel, new Rectangle(chest.X + 2, chest.Y - lift, chest.Width - 4, lift), gold * ((0.5f + 0.3f * pulse) * fade));
            }
            if (revealed)
            {
                // A dark dome for the open interior is drawn first, so the lid rows that follow
                // paint over it where they overlap.
                for (int row = 0; row < lidHeight / 2; row++)
                {
                    int half = ArcWidth(row * 2, lidRadius);
                    spriteBatch.Draw(pixel, new Rectangle(chest.Center.X - half, lidBase - lidHeight / 2 - 6 + row, half * 2, 1), new Color(40, 26, 14) * (dim * fade));
                }
            }
            for (int row = 0; row < lidRows; row++)
            {
                // The ArcWidth row argument grows faster than row, which curves the lid. With
                // lidRows 30 and lidRadius 79 for a 150 px chest, row 10 gives 10 × 79 / 30 / 2 +
                // 10 = 23 and a half-width of 55; row 0 gives 0 and is skipped.
                int half = ArcWidth(row * lidRadius / Math.Max(1, lidRows) / 2 + row, lidRadius);
                if (half > 0)
                {
                    float shade = (float)row / (float)lidRows;
                    Color wood = Color.Lerp(new Color(160, 108, 54), new Color(110, 72, 34), shade);
                    spriteBatch.Draw(pixel, new Rectangle(chest.Center.X - half, lidBase - lidRows + row, half * 2, 1), wood * (dim * fade));
                }
            }
            Rectangle lidRim = new Rectangle(chest.X - 4, lidBase - 3, chest.Width + 8, 3);
            spriteBatch.Draw(pixel, lidRim, goldDark * (dim * fade));
            spriteBatch.Draw(pixel, new Rectangle(lidRim.X, lidRim.Y, lidRim.Width, 1), gold * (dim * fade));
            spriteBatch.Draw(pixel, new Rectangle(chest.Center.X - 4, lidBase - lidRows + 2, 8, lidRows - 4), goldDark * (dim * fade));
            spriteBatch.Draw(pixel, new Rectangle(chest.Center.X - 2, lidBase - lidRows + 2, 3, lidRows - 4), gold * (dim * fade));
            spriteBatch.Draw(pixel, new Rectangle(chest.Center.X - 1, lidBase - lidRows + 4, 2, 2), goldLight * (dim * fade));
            spriteBatch.Draw(pixel, new Rectangle(chest.X + chest.Width / 5, lidBase - lidRows + 3, chest.Width / 4, 1), new Color(210, 160, 90) * (0.6f * dim * fade));
            if (revealed)
            {
                LootPicker.DrawEmbers(spriteBatch, pixel, new Rectangle(chest.X, chest.Y - 110, chest.Width, 100), glow, elapsed, index, 18, fade);
                if (chosen)
                {
                    // Sparkle strength follows the prize: gold counts as tier 1 and items use
                    // RarityTier, so a legendary prize draws 32 sparkles rising up to 174 px.
                    int tier = offer.Gold > 0 ? 1 : RarityTier(offer.Item?.Rarity ?? rarity.RARE);
                    DrawSparkles(spriteBatch, pixel, chest, glow, tier, index, fade);
                }
                float bob = MathF.Sin(elapsed * 2.4f + index) * 4f;
                Vector2 prizePosition = new Vector2(chest.Center.X, chest.Y - 62 + bob);
                DrawGlow(spriteBatch, prizePosition, 40f, glow, 0.5f * fade);
                if (offer.Gold > 0)
                {
                    // Gold prizes use a coin tile, or five alternating bars when that texture is
                    // missing.
                    Texture2D coins = GameSession.GetInstance().textures.GetTile62();
                    if (coins != null)
                    {
                        spriteBatch.Draw(coins, new Rectangle((int)prizePosition.X - 24, (int)prizePosition.Y - 24, 48, 48), Color.White * fade);
                    }
                    else
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            spriteBatch.Draw(pixel, new Rectangle((int)prizePosition.X - 18, (int)prizePosition.Y + 12 - i * 6, 36, 6), Color.Lerp(gold, goldDark, i % 2 * 0.35f) * fade);
                        }
                    }
                }
                else if (offer.Item?.Icon != null)
                {
                    Texture2D icon = offer.Item.Icon;
                    spriteBatch.Draw(icon, new Rectangle((int)prizePosition.X - 26, (int)prizePosition.Y - 26, 52, 52), Color.Black * (0.5f * fade));
                    spriteBatch.Draw(icon, new Rectangle((int)prizePosition.X - 24, (int)prizePosition.Y - 24, 48, 48), Color.White * fade);
                }
                if (offer.Cursed)
                {
                    // Ten wisps rise 80 px from below the cursed prize, shifting toward red and
                    // fading as they climb.
                    for (int i = 0; i < 10; i++)
                    {
                        float rise = (elapsed * 0.6f + Hash(i, 61)) % 1f;
                        float wispX = prizePosition.X + (Hash(i, 62) - 0.5f) * 70f;
                        float wispY = prizePosition.Y + 30f - rise * 80f;
                        int wispSize = 3 + (int)(Hash(i, 63) * 4f);
                        spriteBatch.Draw(pixel, new Rectangle((int)wispX, (int)wispY, wispSize, wispSize), Color.Lerp(new Color(120, 30, 90), BadTx, rise) * ((1f - rise) * 0.8f * fade));
                    }
                }
            }
            else
            {
                string mark = StringTable.cl();
                Vector2 markSize = font.MeasureString(mark) * 2f;
                float bob = MathF.Sin(elapsed * 2f + index) * 3f;
                DrawGlow(spriteBatch, new Vector2(rect.Center.X, rect.Y + 62 + bob), 34f, gold, (0.25f + 0.1f * pulse) * fade);
                LootPicker.DrawOutlinedText(spriteBatch, font, mark, new Vector2(rect.Center.X - markSize.X / 2f, rect.Y + 40 + bob), 2f, Color.Lerp(gold, Color.White, 0.3f + 0.3f * pulse) * fade, Color.Black * fade);
            }
            float textY = plinthBase.Bottom + 14;
            if (revealed)
            {
                string title;
                // Title: the gold amount with a suffix, the item name, or a fallback string when
                // there is neither.
                if (offer.Gold <= 0)
                {
                    title = offer.Item != null ? offer.Item.Name : StringTable.Bci();
                }
                else
                {
                    title = offer.Gold + StringTable.iV();
                }
                string subtitle = offer.Gold > 0 ? StringTable.BcJ() : offer.Item != null ? offer.Item.Summarize().ToUpperInvariant() : StringTable.t();
                Vector2 titleSize = font.MeasureString(title) * 0.9f;
                LootPicker.DrawOutlinedText(spriteBatch, font, title, new Vector2(rect.Center.X - titleSize.X / 2f, textY), 0.9f, glow * fade, Color.Black * fade);
                Vector2 subtitleSize = font.MeasureString(subtitle) * 0.75f;
                spriteBatch.DrawString(font, subtitle, new Vector2(rect.Center.X - subtitleSize.X / 2f, textY + titleSize.Y + 2f), Muted * fade, 0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0f);
                if (offer.Cursed)
                {
                    string curse = StringTable.Bcj();
                    Vector2 curseSize = font.MeasureString(curse) * 1.1f;
                    LootPicker.DrawOutlinedText(spriteBatch, font, curse, new Vector2(rect.Center.X - curseSize.X / 2f, textY + titleSize.Y + subtitleSize.Y + 10f), 1.1f, BadTx * ((0.7f + 0.3f * pulse) * fade), Color.Black * fade);
                    if (chosen)
                    {
                        LootPicker.DrawAura(spriteBatch, pixel, rect, BadTx, elapsed, index, 4, fade);
                    }
                }
                if (chosen)
                {
                    string note = StringTable.BcK();
                    Vector2 noteSize = font.MeasureString(note) * 0.8f;
                    spriteBatch.DrawString(font, note, new Vector2(rect.Center.X - noteSize.X / 2f, rect.Bottom - 34), Gold * fade, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                }
            }
            else if (hover > 0.5f)
            {
                string action = StringTable.Bck();
                Vector2 actionSize = font.MeasureString(action) * 0.85f;
                Rectangle button = new Rectangle(rect.X + 20, rect.Bottom - 40, rect.Width - 40, 26);
                spriteBatch.Draw(pixel, button, gold * (0.3f * fade));
                LootPicker.DrawBorder(spriteBatch, pixel, button, 1, gold * (0.9f * fade));
                spriteBatch.DrawString(font, action, new Vector2(rect.Center.X - actionSize.X / 2f, button.Y + (button.Height - actionSize.Y) / 2f), Color.White * fade, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
            }
            LootPicker.DrawShadow(spriteBatch, pixel, rect, 0.2f * fade);
        }

        /// <summary>
        /// Draws one pact with its cost and boon. Affordability is rechecked every frame; a failed
        /// check greys the cost text, dims the card and hides the take button.
        /// </summary>
        private void DrawPactCard(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, int index, float fade, float pulse)
        {
            PactOffer pact = pacts[index];
            Rectangle rect = cardRects[index];
            float hover = hoverAmounts[index];
            bool affordable = CanAfford(pact.Cost, level);
            Color accent = Catalog[Setting.C].Accent;
            // The card wiggles only when it is unaffordable, still shaking from a refused click
            // and hovered, so the refused card is the one that moves, by up to ±5 px at full
            // shake. rect is a struct copy, so the wiggle never reaches the cardRects used for hit
            // tests.
            int jitter = !affordable && shake > 0f && hover > 0.5f ? (int)(Math.Sin((double)(elapsed * 60f)) * 5d * shake) : 0;
            rect.X += jitter;
            Rectangle halo = rect;
            halo.Inflate(8 + (int)(hover * 8f), 8 + (int)(hover * 8f));
            spriteBatch.Draw(pixel, halo, accent * ((0.12f + 0.22f * hover) * fade));
            LootPicker.DrawVerticalGradient(spriteBatch, pixel, rect, new Color(30, 20, 44), Dim, (affordable ? 1f : 0.65f) * fade);
            LootPicker.DrawBorder(spriteBatch, pixel, rect, 2, (affordable ? accent : Muted) * ((0.5f + 0.5f * hover) * fade));
            LootPicker.DrawCornerBrackets(spriteBatch, pixel, rect, 14, 2, accent * (0.8f * fade));
            LootPicker.DrawDisc(spriteBatch, pixel, new Point(rect.Center.X, rect.Y + 44), 22, Color.Lerp(accent, Color.Black, 0.4f) * fade, Color.Lerp(accent, Color.White, 0.5f + 0.3f * pulse) * fade);
            LootPicker.DrawEmbers(spriteBatch, pixel, new Rectangle(rect.X + 20, rect.Y + 20, rect.Width - 40, 60), accent, elapsed, index, 6, 0.6f * fade);
            float textY = rect.Y + 84;
            string costLabel = StringTable.BcL();
            Vector2 costLabelSize = font.MeasureString(costLabel) * 0.7f;
            spriteBatch.DrawString(font, costLabel, new Vector2(rect.Center.X - costLabelSize.X / 2f, textY), BadTx * (0.8f * fade), 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
            textY += costLabelSize.Y + 2f;
            // DrawWrapped returns the y below the wrapped cost text, so the warning and boon
            // sections follow however many lines it took.
            textY = DrawWrapped(spriteBatch, font, DescribeCost(pact.Cost, level), rect.X + 16, textY, rect.Width - 32, 0.9f, (affordable ? Color.Lerp(BadTx, Color.White, 0.3f) : Muted) * fade);
            if (!affordable)
            {
                string warning = StringTable.Bcl();
                Vector2 warningSize = font.MeasureString(warning) * 0.7f;
                spriteBatch.DrawString(font, warning, new Vector2(rect.Center.X - warningSize.X / 2f, textY), Muted * fade, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
                textY += warningSize.Y;
            }
            textY += 14f;
            spriteBatch.Draw(pixel, new Rectangle(rect.X + 30, (int)textY, rect.Width - 60, 1), accent * (0.5f * fade));
            textY += 12f;
            string boonLabel = StringTable.BcM();
            Vector2 boonLabelSize = font.MeasureString(boonLabel) * 0.7f;
            spriteBatch.DrawString(font, boonLabel, new Vector2(rect.Center.X - boonLabelSize.X / 2f, textY), GoodTx * (0.8f * fade), 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
            textY += boonLabelSize.Y + 2f;
            DrawWrapped(spriteBatch, font, DescribeBoon(pact.Boon), rect.X + 16, textY, rect.Width - 32, 0.9f, Color.Lerp(GoodTx, Color.White, 0.3f) * fade);
            if (hover > 0.5f && affordable)
            {
                string action = StringTable.Bcm();
                Vector2 actionSize = font.MeasureString(action) * 0.85f;
                Rectangle button = new Rectangle(rect.X + 20, rect.Bottom - 40, rect.Width - 40, 26);
                spriteBatch.Draw(pixel, button, accent * (0.3f * fade));
                LootPicker.DrawBorder(spriteBatch, pixel, button, 1, accent * (0.9f * fade));
                spriteBatch.DrawString(font, action, new Vector2(rect.Center.X - actionSize.X / 2f, button.Y + (button.Height - actionSize.Y) / 2f), Color.White * fade, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
            }
            LootPicker.DrawShadow(spriteBatch, pixel, rect, 0.2f * fade);
        }

        /// <summary>
        /// Follows the pact card's layout rules, with affordability taken from the local player's
        /// gold against this card's stake.
        /// </summary>
        private void DrawWagerCard(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, int index, float fade, float pulse)
        {
            int cost = WagerCosts[index];
            Rectangle rect = cardRects[index];
            float hover = hoverAmounts[index];
            bool affordable = GameSession.GetInstance().LocalPlayer.Gold >= cost;
            Color accent = Catalog[Setting.c].Accent;
            int jitter = !affordable && shake > 0f && hover > 0.5f ? (int)(Math.Sin((double)(elapsed * 60f)) * 5d * shake) : 0;
            rect.X += jitter;
            Rectangle halo = rect;
            halo.Inflate(8 + (int)(hover * 8f), 8 + (int)(hover * 8f));
            spriteBatch.Draw(pixel, halo, accent * ((0.12f + 0.22f * hover) * fade));
            LootPicker.DrawVerticalGradient(spriteBatch, pixel, rect, new Color(18, 30, 44), Dim, (affordable ? 1f : 0.65f) * fade);
            LootPicker.DrawBorder(spriteBatch, pixel, rect, 2, (affordable ? accent : Muted) * ((0.5f + 0.5f * hover) * fade));
            LootPicker.DrawCornerBrackets(spriteBatch, pixel, rect, 14, 2, accent * (0.8f * fade));
            // Coin stacks of 2, 4 and 6 for the three stakes, each coin 9 px above the last, with
            // a highlight bar on the top coin.
            int coinCount = 2 + index * 2;
            int stackX = rect.Center.X;
            int stackY = rect.Y + 110;
            for (int i = 0; i < coinCount; i++)
            {
                Rectangle coin = new Rectangle(stackX - 30, stackY - i * 9, 60, 10);
                spriteBatch.Draw(pixel, coin, Color.Lerp(Gold, new Color(120, 90, 10), i % 2 * 0.35f) * fade);
                LootPicker.DrawBorder(spriteBatch, pixel, coin, 1, new Color(90, 65, 10) * fade);
            }
            spriteBatch.Draw(pixel, new Rectangle(stackX - 26, stackY - (coinCount - 1) * 9 - 2, 52, 3), Color.Lerp(Gold, Color.White, 0.5f + 0.3f * pulse) * fade);
            float textY = rect.Y + 140;
            string stake = cost + StringTable.iV();
            Vector2 stakeSize = font.MeasureString(stake) * 1.2f;
            LootPicker.DrawOutlinedText(spriteBatch, font, stake, new Vector2(rect.Center.X - stakeSize.X / 2f, textY), 1.2f, (affordable ? Gold : Muted) * fade, Color.Black * fade);
            textY += stakeSize.Y + 10f;
            string payout = StringTable.BcN() + cost * 3 + StringTable.iV();
            Vector2 payoutSize = font.MeasureString(payout) * 0.9f;
            spriteBatch.DrawString(font, payout, new Vector2(rect.Center.X - payoutSize.X / 2f, textY), GoodTx * fade, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
            textY += payoutSize.Y + 4f;
            string odds = StringTable.Bcn();
            Vector2 oddsSize = font.MeasureString(odds) * 0.8f;
            spriteBatch.DrawString(font, odds, new Vector2(rect.Center.X - oddsSize.X / 2f, textY), BadTx * (0.85f * fade), 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            if (!affordable)
            {
                string warning = StringTable.BcO();
                Vector2 warningSize = font.MeasureString(warning) * 0.7f;
                spriteBatch.DrawString(font, warning, new Vector2(rect.Center.X - warningSize.X / 2f, textY + oddsSize.Y + 6f), Muted * fade, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
            }
            if (hover > 0.5f && affordable)
            {
                string action = StringTable.Bco();
                Vector2 actionSize = font.MeasureString(action) * 0.85f;
                Rectangle button = new Rectangle(rect.X + 20, rect.Bottom - 40, rect.Width - 40, 26);
                spriteBatch.Draw(pixel, button, accent * (0.3f * fade));
                LootPicker.DrawBorder(spriteBatch, pixel, button, 1, accent * (0.9f * fade));
                spriteBatch.DrawString(font, action, new Vector2(rect.Center.X - actionSize.X / 2f, button.Y + (button.Height - actionSize.Y) / 2f), Color.White * fade, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
            }
            LootPicker.DrawShadow(spriteBatch, pixel, rect, 0.2f * fade);
        }

        /// <summary>
        /// Maps rarity to sparkle tier; any rarity not listed gives 0, which still draws 8
        /// sparkles.
        /// </summary>
        private static int RarityTier(rarity value)
        {
            switch (value)
            {
                case rarity.RARE: return 1;
                case rarity.MYTHIC: return 2;
                case rarity.LEGENDARY: return 3;
                case rarity.GODLY: return 4;
                default: return 0;
            }
        }

        /// <summary>
        /// Draws animated four-point sparkles rising from the top of area. There are 8 + 8 × tier
        /// of them, rising up to 90 + 28 × tier px. Hash with the seed fixes each sparkle's speed,
        /// start phase and spread.
        /// </summary>
        private void DrawSparkles(SpriteBatch spriteBatch, Texture2D pixel, Rectangle area, Color color, int tier, int seed, float alpha)
        {
            int count = 8 + tier * 8;
            float height = 90f + tier * 28f;
            Color bright = Color.Lerp(color, Color.White, 0.6f);
            for (int i = 0; i < count; i++)
            {
                float speed = 0.35f + 0.3f * Hash(i, seed + 71);
                float rise = (elapsed * speed + Hash(i, seed + 73)) % 1f;
                float spread = (Hash(i, seed + 79) - 0.5f) * area.Width * 0.8f;
                float sway = MathF.Sin(elapsed * 3f + i) * (4f + tier * 2f) * rise;
                float x = area.Center.X + spread * (1f + rise * 0.4f) + sway;
                float y = area.Y + 6 - rise * height;
                float twinkle = 0.5f + 0.5f * MathF.Sin(elapsed * (8f + 4f * Hash(i, seed + 83)) + i * 2.1f);
                // sin(rise × π) brings each sparkle up from zero and back to zero over its climb,
                // so its jump from the top back to the start can't be seen.
                float strength = MathF.Sin(rise * 3.1415927f) * (0.55f + 0.45f * twinkle) * alpha;
                Color sparkle = Color.Lerp(color, bright, twinkle);
                // Every fourth sparkle is larger and has diagonal arms; from tier 3 it also gets a
                // glow.
                bool large = i % 4 == 0;
                int arm = (large ? 3 : 1) + tier + (int)(twinkle * 2f);
                int px = (int)x;
                int py = (int)y;
                spriteBatch.Draw(pixel, new Rectangle(px - arm, py, arm * 2 + 1, 1), sparkle * strength);
                spriteBatch.Draw(pixel, new Rectangle(px, py - arm, 1, arm * 2 + 1), sparkle * strength);
                spriteBatch.Draw(pixel, new Rectangle(px, py, 1, 1), Color.White * strength);
                if (large)
                {
                    int diagonal = Math.Max(1, arm / 2);
                    DrawLine(spriteBatch, pixel, new Vector2(px - diagonal, py - diagonal), new Vector2(px + diagonal + 1, py + diagonal + 1), 1, sparkle * (strength * 0.7f));
                    DrawLine(spriteBatch, pixel, new Vector2(px + diagonal, py - diagonal), new Vector2(px - diagonal - 1, py + diagonal + 1), 1, sparkle * (strength * 0.7f));
                    if (tier >= 3)
                    {
                        DrawGlow(spriteBatch, new Vector2(px, py), 6f + tier * 2f, sparkle, strength * 0.5f);
                    }
                }
            }
        }

        // Draws word-wrapped, centred text and returns the y below the last line.
        private static float DrawWrapped(SpriteBatch spriteBatch, SpriteFont font, string text, int x, float y, int width, float scale, Color color)
        {
            // Splits on spaces and rejoins words with StringTable.DL(). The line height is
            // measured once from StringTable.DT(), so spacing is the same whatever the words.
            string[] words = text.Split(' ');
            string line = StringTable.t();
            float lineHeight = font.MeasureString(StringTable.DT()).Y * scale;

            foreach (string word in words)
            {
                string candidate = line.Length == 0 ? word : line + StringTable.DL() + word;
                // A word that would overflow starts a new line, but a single word wider than width
                // is still placed alone, because a break needs a non-empty line.
                if (font.MeasureString(candidate).X * scale > width && line.Length > 0)
                {
                    Flush();
                    line = word;
                }
                else
                {
                    line = candidate;
                }
            }
            Flush();
            return y;

            // Local function that shares line and y with the enclosing method. Each call draws the
            // line centred, moves y down by a line height plus 2 px and clears line. An empty line
            // draws nothing and leaves y unchanged.
            void Flush()
            {
                if (line.Length == 0)
                {
                    return;
                }
                Vector2 size = font.MeasureString(line) * scale;
                spriteBatch.DrawString(font, line, new Vector2(x + (width - size.X) / 2f, y), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                y += lineHeight + 2f;
                line = StringTable.t();
            }
        }

        /// <summary>
        /// Catalog entry for one passive. Entries are shared, and the dealer, Apply and the card
        /// drawer all read them.
        /// </summary>
        private sealed class PassiveCard
        {
            public Setting Passive;
            public string Name;
            public string Subtitle;
            public string[] Effects;
            public string Quip;
            public Color Accent;             // card accent colour
            public Color Backdrop;           // world tint applied while the passive is active
            public string IconKey;
        }

        /// <summary>
        /// One chest on the treasure screen; each FillTreasures call creates three new ones.
        /// </summary>
        private sealed class TreasureOffer
        {
            public ItemDefinition Item;      // null when the offer is gold
            public int Gold;                 // 0 when the offer is an item
            public bool Cursed;
            public bool Opened;
        }

        /// <summary>
        /// One cost paired with one boon, drawn by FillPacts.
        /// </summary>
        private sealed class PactOffer
        {
            public PactCost Cost;
            public PactBoon Boon;
        }

        /// <summary>
        /// Passives is the dealing screen; Treasure, Pact and Wager follow b, C and c in turn.
        /// </summary>
        private enum PanelMode { Passives, Treasure, Pact, Wager }

        /// <summary>
        /// Six costs. FillPacts offers three distinct ones, and CanAfford, DescribeCost and
        /// TakePact each handle all six.
        /// </summary>
        private enum PactCost { Gold, Life, Weakness, Slowness, Blindness, Frailty }

        /// <summary>
        /// Six boons. TakePact's switch handles each one, and a Haggler trait applies the chosen
        /// boon twice.
        /// </summary>
        private enum PactBoon { Might, ExtraLife, Relic, Swiftness, Vitality, Fortune }
    }
}
