/*
 * Runs a full-screen level-up picker. The builder methods assemble candidate MenuItem2 offers from
 * GameSession state and keep two or three of them, ranked in a weighted random order. Open
 * installs the offers and pauses waves, Update animates the panel and handles mouse picks, and
 * Draw lays out and renders the cards. Open attaches a secondary choice to each offer that is
 * still active; it appears as a banner panel under the card, and clicking that panel runs the
 * offer plus its secondary effect or a coin-flip gamble, while clicking the card itself runs only
 * the offer. Draw writes each card's Bounds and HoverBounds, and Update's hit tests use the
 * rectangles from the most recent Draw. Most effects go through ApplyUpgrade, which dispatches on
 * upgrade-name strings either to GameSession or to the owner's buildings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hud
{
    /// <summary>
    /// Used by calling Open once with a list of offers, then Update and Draw every frame; IsOpen()
    /// turns false after a pick, and both Update and Draw return at once while it is false.
    /// </summary>
    internal class LevelUpPanel
    {
        /// <summary>
        /// The cards currently shown, in left-to-right order. Update and Draw both index
        /// hoverAmounts by a card's position in this list.
        /// </summary>
        private List<MenuItem2> offers;
        private SpriteFont font;
        private Texture2D pixel;
        private bool isOpen = false;
        /// <summary>
        /// The starting 500 and 300 are replaced on every Draw. PanelHeight and BannerTopHeight
        /// read cardWidth, so outside Draw they see the value from the last frame.
        /// </summary>
        private int cardWidth = 500;
        private int cardHeight = 300;
        /// <summary>
        /// Ranges from 0 to 1 and multiplies every alpha in Draw. Update raises it by 2.5 per
        /// second, so a freshly opened panel is fully visible after 0.4 s.
        /// </summary>
        private float fadeIn = 0f;
        private const float FadeInSpeed = 2.5f;
        /// <summary>
        /// Drives the staggered slide-in of the cards. Update stops adding to it once it reaches
        /// 0.6 s, so it settles just past that value.
        /// </summary>
        private float revealTimer = 0f;
        private const float RevealDuration = 0.6f;
        /// <summary>
        /// Index of the card under the mouse in the last Update, or -1 when no card is hovered.
        /// </summary>
        private int hoveredIndex = -1;
        /// <summary>
        /// Holds an eased hover amount from 0 to 1 for each card slot. The constructor sizes it to
        /// ten slots, and Open zeroes them.
        /// </summary>
        private float[] hoverAmounts;
        /// <summary>
        /// Background embers. Update spawns one every particleInterval seconds, about 33 per
        /// second, and removes each one once it expires.
        /// </summary>
        private List<Particle> particles = new List<Particle>();
        private float particleTimer = 0f;
        private float particleInterval = 0.03f;
        /// <summary>
        /// Instance RNG used for particles, for shuffling secondary choices and for the Fortune
        /// amount. Offer ranking and gambles use GameSession's random instead, and the static
        /// RollBonus uses sharedRandom.
        /// </summary>
        private Random random = new Random();
        /// <summary>
        /// Counts down from 1.5 s, the ClickDelay value, which Open sets. Clicks are ignored until
        /// it reaches zero, and Draw shows a countdown while it is positive.
        /// </summary>
        private float clickDelay;
        private const float ClickDelay = 1.5f;
        private readonly Color primaryGlow = new Color(64, 132, 222);
        private readonly Color accentGlow = new Color(120, 205, 255);
        private readonly Color deepGlow = new Color(30, 60, 120);
        private readonly Color cardBackground = new Color(12, 18, 34);
        /// <summary>
        /// Reroll-all state moves in three steps. BuildShopOffers sets pendingRerollAll, Open moves
        /// it into rerollAllAvailable and clears it, and one press of the button sets rerollAllUsed
        /// for the rest of that open.
        /// </summary>
        private bool pendingRerollAll = false;
        private bool rerollAllAvailable = false;
        private bool rerollAllUsed = false;
        /// <summary>
        /// Set by Draw while the button is showing and reset to Rectangle.Empty otherwise. Update
        /// hit-tests against this rectangle.
        /// </summary>
        private Rectangle rerollAllButton;
        /// <summary>
        /// Banner geometry: the banner is width / BannerAspect tall, and its inner panel runs from
        /// 18.6% to 96.1% of that height. Example: a width of 426 gives a banner about 145 tall, a
        /// panel offset of 27 and a panel height of about 112.
        /// </summary>
        private const float BannerTopRatio = 0.186f;
        private const float BannerBottomRatio = 0.961f;
        private const float BannerAspect = 2.9298246f;
        /// <summary>
        /// Recomputed at the start of each Draw from the screen size. The footer and card helpers
        /// read it.
        /// </summary>
        private float uiScale = 1f;
        /// <summary>
        /// Static because RollBonus is static and has no instance RNG to use.
        /// </summary>
        private static readonly Random sharedRandom = new Random();

        /// <summary>
        /// Returns the base, glow and highlight colours and the tier label for a card. Any tier
        /// other than Second and Third, First included, gets the default entry.
        /// </summary>
        private static (Color Base, Color Glow, Color Highlight, string Label) GetTierStyle(Hud.Choice tier)
        {
            switch (tier)
            {
                case Hud.Choice.Second: return (new Color(178, 130, 255), new Color(206, 168, 255), new Color(228, 205, 255), StringTable.Bkh());
                case Hud.Choice.Third: return (new Color(255, 205, 90), new Color(255, 226, 130), new Color(255, 240, 180), StringTable.js());
                default: return (new Color(120, 180, 255), new Color(150, 205, 255), new Color(200, 230, 255), StringTable.jS());
            }
        }

        public bool IsOpen() => isOpen;

        /// <summary>
        /// Starts closed with an empty offer list. hoverAmounts is allocated once here with ten
        /// slots and is reused on every open.
        /// </summary>
        public LevelUpPanel(SpriteFont font, Texture2D pixel)
        {
            this.font = font;
            this.pixel = pixel;
            offers = new List<MenuItem2>();
            isOpen = false;
            hoverAmounts = new float[10];
        }

        /// <summary>
        /// Builds the fixed pool of primary candidates, drops the ones whose conditions fail, ranks
        /// the rest by weighted random order and keeps the top two or three. Each lambda captures
        /// the numbers below at build time, so the amounts shown and applied stay tied to the stage
        /// at which the list was built.
        /// </summary>
        internal List<MenuItem2> BuildPrimaryOffers()
        {
            // Stage-scaled amounts. Example: at stage 4, count is 12, ammo is 4 and gold is 260;
            // each one appears in its offer's text and in its effect.
            int count = GameSession.GetInstance().stage * 3;
            int ammo = GameSession.GetInstance().stage;
            int gold = GameSession.GetInstance().stage * 65;
            // The player's Level is read once here. It is then passed as the ownerId argument to
            // ApplyUpgrade and to every GameSession query in the filters below.
            int level = GameSession.GetInstance().LocalPlayer.Level;
            List<MenuItem2> candidates = new List<MenuItem2>
            {
                new MenuItem2(StringTable.BkI(), $"{StringTable.Bki()}{count}{StringTable.BkJ()}", GameSession.GetInstance().textures.GetSprite09(), () =>
                {
                    // Creates an item from count and hands it to LocalPlayer.AddItem through a
                    // cast to ItemDefinition.
                    IItem item = ItemFactory.CreateItem(count, true, true, -1, EvvaBex.ItemTrait.None, null, null);
                    GameSession.GetInstance().LocalPlayer.AddItem((ItemDefinition)item);
                }, Hud.Choice.First, true),
                new MenuItem2(StringTable.Bkj(), $"{StringTable.bm()}{ammo}{StringTable.BkK()}", GameSession.GetInstance().textures.GetSprite10(), () => ApplyUpgrade(StringTable.Em(), ammo, level), Hud.Choice.First, true),
                new MenuItem2(StringTable.Bkk(), StringTable.BkL(), GameSession.GetInstance().textures.GetSprite14(), () => GameSession.GetInstance().quests.Open(), Hud.Choice.Third, true),
                new MenuItem2(StringTable.Bkl(), StringTable.BkM(), GameSession.GetInstance().textures.GetSprite12(), () => ApplyUpgrade(StringTable.En(), 30, level), Hud.Choice.First, true),
                new MenuItem2(StringTable.Bkm(), $"{StringTable.bm()}{gold}{StringTable.BkN()}", GameSession.GetInstance().textures.GetSprite11(), () => ApplyUpgrade(StringTable.EN(), gold, level), Hud.Choice.First, true),
                new MenuItem2(StringTable.Bkn(), StringTable.BkO(), GameSession.GetInstance().textures.GetSprite11(), () => ApplyUpgrade(StringTable.eF(), 3, level), Hud.Choice.Second, true),
                new MenuItem2(StringTable.Bko(), StringTable.BkP(), GameSession.GetInstance().textures.GetSprite14(), () => GameSession.GetInstance().SelectedIndex++, Hud.Choice.Second, true),
                new MenuItem2(StringTable.Bkp(), StringTable.BkQ(), GameSession.GetInstance().textures.GetSprite12(), () => ApplyUpgrade(StringTable.EO(), 10000, level), Hud.Choice.First, true),
                new MenuItem2(StringTable.Bkq(), StringTable.BkR(), GameSession.GetInstance().textures.GetSprite12(), () => ApplyUpgrade(StringTable.avx(), 5, level), Hud.Choice.Second, false),
                new MenuItem2(StringTable.Bkr(), StringTable.BkS(), GameSession.GetInstance().textures.GetSprite12(), () => ApplyUpgrade(StringTable.avm(), 1, level), Hud.Choice.Second, true),
                new MenuItem2(StringTable.Bks(), StringTable.BkT(), GameSession.GetInstance().textures.GetSprite14(), () => ApplyUpgrade(StringTable.avn(), 1, level), Hud.Choice.Third, false),
                new MenuItem2(StringTable.Bkt(), StringTable.BkU(), GameSession.GetInstance().textures.GetTexture512(), () => ApplyUpgrade(StringTable.Blj(), 1, level), Hud.Choice.Second, true),
                new MenuItem2(StringTable.Bku(), StringTable.BkV(), GameSession.GetInstance().textures.GetSprite10(), () => ApplyUpgrade(StringTable.avr(), 1, level), Hud.Choice.First, false),
                new MenuItem2(StringTable.Bkv(), StringTable.BkW(), GameSession.GetInstance().textures.GetSprite14(), () => ApplyUpgrade(StringTable.avP(), 1, level), Hud.Choice.Second, false),
                new MenuItem2(StringTable.Wu(), StringTable.Bkw(), GameSession.GetInstance().textures.GetSprite12(), () => ApplyUpgrade(StringTable.Wu(), 1, level), Hud.Choice.Second, false),
                new MenuItem2(StringTable.BkX(), StringTable.Bkx(), GameSession.GetInstance().textures.GetSprite12(), () => ApplyUpgrade(StringTable.avV(), 1, level), Hud.Choice.Second, true),
                new MenuItem2(StringTable.BkY(), StringTable.Bky(), GameSession.GetInstance().textures.GetSprite09(), () => ApplyUpgrade(StringTable.avU(), 1, level), Hud.Choice.First, false),
                new MenuItem2(StringTable.BkZ(), StringTable.Bkz(), GameSession.GetInstance().textures.GetSprite11(), () => ApplyUpgrade(StringTable.avS(), 1, level), Hud.Choice.First, true),
                new MenuItem2(StringTable.avp(), StringTable.BLA(), GameSession.GetInstance().textures.GetSprite13(), () => ApplyUpgrade(StringTable.avp(), 1, level), Hud.Choice.Second, false),
                new MenuItem2(StringTable.BLa(), StringTable.BLB(), GameSession.GetInstance().textures.GetSprite14(), () => ApplyUpgrade(StringTable.avN(), 1, level), Hud.Choice.Third, false)
            };
            // Each where clause has the form heading != X || condition. It only ever removes the
            // offer with heading X, and only when the condition is false; every other offer passes
            // that clause.
            return (from offer in candidates
                    where offer.Heading != StringTable.Bks() || (!GameSession.GetInstance().HintShown && !(GameSession.GetInstance().stage < 40))
                    where offer.Heading != StringTable.Bku() || !GameSession.GetInstance().IsSeen(level)
                    where offer.Heading != StringTable.Bkv() || !GameSession.GetInstance().IsBlockedId(level)
                    where offer.Heading != StringTable.BkY() || !GameSession.GetInstance().HasMarkedId(level)
                    where offer.Heading != StringTable.avp() || !GameSession.GetInstance().IsHidden(level)
                    where offer.Heading != StringTable.BLa() || !GameSession.GetInstance().IsLocked(level)
                    where offer.Heading != StringTable.BkZ() || GameSession.GetInstance().GetCellLevel(level) < 4
                    where offer.Heading != StringTable.avp() && offer.Heading != StringTable.BLa() && offer.Heading != StringTable.Bko() || GameSession.GetInstance().GetCurrentScreen() != null
                    orderby Math.Pow(GameSession.GetInstance().random.NextDouble(), 1.0 / (double)offer.Duration) descending
                    select offer).Take(GameSession.GetInstance().ConsumePendingFlag() ? 2 : 3).ToList();
        }

        /// <summary>
        /// Returns all three fixed offers in order, with no random ranking and no limit on the
        /// count. Example: at stage 3, the gold offer grants 4500.
        /// </summary>
        internal List<MenuItem2> BuildSecondaryOffers()
        {
            int goldAmount = GameSession.GetInstance().stage * 1500;
            List<MenuItem2> choices = new List<MenuItem2>
            {
                new MenuItem2(StringTable.BLb(), $"{StringTable.BLC()}{goldAmount}{StringTable.Bm()}", GameSession.GetInstance().textures.GetSprite12(), () => { GameSession.GetInstance().LocalPlayer.Gold += goldAmount; }, Hud.Choice.Third, true),
                new MenuItem2(StringTable.Bkk(), StringTable.BLc(), GameSession.GetInstance().textures.GetSprite14(), () => GameSession.GetInstance().quests.Open(), Hud.Choice.Third, true),
                new MenuItem2(StringTable.BLD(), StringTable.BLd(), GameSession.GetInstance().textures.GetSprite11(), () =>
                {
                    // Sets the amplify factor to 1.45. Update's panel branch uses 1.6 for this
                    // heading, and ActivateGamble uses 1.9 or 1.45.
                    GameSession.GetInstance().AmplifyUnlocked = true;
                    GameSession.GetInstance().AmplifyFactor = 1.45f;
                }, Hud.Choice.Third, true)
            };
            return choices;
        }

        /// <summary>
        /// Picks one bonus line and its effect for a tier. The effect runs only when the wrapped
        /// OnClick built by ApplyBonus is invoked.
        /// </summary>
        private static (string, Action) RollBonus(Hud.Choice tier)
        {
            // The lambdas below capture this instance and change it when they run, not when the
            // bonus is rolled.
            GameSession game = GameSession.GetInstance();
            (string, Action)[] economyBonuses = new (string, Action)[5]
            {
                (StringTable.BLE(), () => { game.StreakBonus += 10; }),
                (StringTable.BLe(), () => { game.LootPending = true; }),
                (StringTable.BLF(), () => { game.PendingSpawns++; }),
                (StringTable.BLf(), () => { game.PendingSpawns++; }),
                (StringTable.BLG(), () => { game.SpawnBonusItem(); })
            };
            (string, Action)[] combatBonuses = new (string, Action)[4]
            {
                (StringTable.BLg(), () => { game.HpMultiplier *= 1.15f; }),
                (StringTable.BLH(), () => { game.AttackMultiplier2 *= 1.1f; }),
                (StringTable.BLh(), () => { game.CoinScale *= 1.08f; }),
                (StringTable.BLI(), () => { game.GemScale *= 0.8f; })
            };
            (string, Action)[] pool = tier == Hud.Choice.Third ? combatBonuses : ((tier == Hud.Choice.First) ? economyBonuses : ((sharedRandom.Next(2) != 0) ? combatBonuses : economyBonuses));
            // Third tier always draws from the combat list and First from the economy list; any
            // other tier picks one of the two lists with a coin flip. The entry is then chosen
            // uniformly. Two economy entries both add one to PendingSpawns, so that effect comes
            // up 2 times in 5 within that list.
            return pool[sharedRandom.Next(pool.Length)];
        }

        /// <summary>
        /// Builds the shop candidates: a fixed set, then caster-dependent one-time or capped
        /// offers, then global capped offers. It ranks them like BuildPrimaryOffers, attaches a
        /// rolled bonus to each survivor and stages the reroll-all flag for the next Open. Call it
        /// before Open so that pendingRerollAll is in place.
        /// </summary>
        internal List<MenuItem2> BuildShopOffers()
        {
            GameSession game = GameSession.GetInstance();
            ArtCatalog art = game.textures;
            // Example: at stage 5, the gold offer grants 1000 + 1500 = 2500.
            int goldAmount = 1000 + game.stage * 300;
            List<MenuItem2> list = new List<MenuItem2>
            {
                new MenuItem2(StringTable.BLi(), StringTable.BLJ(), art.GetSprite10(), () => ApplyToPlayer(c => c.BonusHealing += 0.15f), Hud.Choice.First, true),
                new MenuItem2(StringTable.BLj(), StringTable.BLK(), art.GetSprite11(), () => ApplyToPlayer(c => c.MaxHealthMultiplier += 0.2f), Hud.Choice.First, true),
                new MenuItem2(StringTable.UJ(), StringTable.BLk(), art.GetSprite14(), () => ApplyToPlayer(c => c.SpeedMultiplier += 0.1f), Hud.Choice.First, true),
                new MenuItem2(StringTable.BLL(), StringTable.BLl(), art.GetSprite10(), () => ApplyToPlayer(c => c.AttackSpeedMultiplier += 0.12f), Hud.Choice.First, true),
                new MenuItem2(StringTable.Bao(), StringTable.BLM(), art.GetSprite11(), () => ApplyToPlayer(c => c.HealthScale += 0.005f), Hud.Choice.First, true),
                new MenuItem2(StringTable.tw(), StringTable.BLm(), art.GetSprite14(), () => ApplyToPlayer(c => c.BonusFlatArmor += 0.08f), Hud.Choice.Second, true),
                new MenuItem2(StringTable.BLN(), StringTable.BLn(), art.GetSprite09(), () => game.GetCurrentScreen()?.AddSkillPoints(5), Hud.Choice.First, true)
            };
            list.Add(new MenuItem2(StringTable.BLO(), $"{StringTable.BLC()}{goldAmount}{StringTable.Bm()}", art.GetSprite12(), () => { game.LocalPlayer.Gold += goldAmount; }, Hud.Choice.First, true));
            // Same heading, text and effect as the Bko entry in BuildPrimaryOffers: it adds one to
            // SelectedIndex.
            list.Add(new MenuItem2(StringTable.Bko(), StringTable.BkP(), art.GetSprite14(), () => { game.SelectedIndex++; }, Hud.Choice.Second, true));
            list.Add(new MenuItem2(StringTable.BLo(), StringTable.BLP(), art.GetSprite09(), () =>
            {
                // Rolls an item with the session RNG, with stage as the last argument. A null
                // result skips AddItem and the beacon entirely.
                ItemDefinition item = LootTable.RollItem(game.random, null, game.stage);
                // An item is dropped as a beacon only when one was rolled and LocalPlayer.AddItem does not
                // report it. CloseOverlay() runs in both cases.
                if (item != null && !game.LocalPlayer.AddItem(item))
                {
                    // The beacon appears at the caster's Position when a caster exists, otherwise at
                    // LocalPlayer.Position.
                    game.Rewards.Add(new LootBeacon(item, game.GetCurrentScreen()?.Position ?? game.LocalPlayer.Position, item.Icon));
                }
                // Runs whether or not an item was rolled or added.
                game.CloseOverlay();
            }, Hud.Choice.Second, true));
            // MaxLives is raised by one but held at or below MaxRerolls.
            list.Add(new MenuItem2(StringTable.Zv(), StringTable.BLp(), art.GetSprite11(), () => { game.MaxLives = Math.Min(game.MaxRerolls, game.MaxLives + 1); }, Hud.Choice.Third, false));
            // Same quest-opening effect as the Bkk entries in the other builders.
            list.Add(new MenuItem2(StringTable.Bkk(), StringTable.BkL(), art.GetSprite14(), () => { game.quests.Open(); }, Hud.Choice.Third, false));
            list.Add(new MenuItem2(StringTable.BLQ(), StringTable.BLq(), art.GetSprite10(), () => ApplyToPlayer(c => c.BonusHealing += 0.4f), Hud.Choice.Second, true));
            // Besides adding a stack, this calls SetIsActive(true) on the caster. When no caster
            // exists, the pick does nothing.
            list.Add(new MenuItem2(StringTable.sb(), StringTable.BLR(), art.GetSprite10(), () =>
            {
                Caster current = game.GetCurrentScreen();
                if (current != null)
                {
                    current.BerserkerStacks++;
                    current.SetIsActive(true);
                }
            }, Hud.Choice.Second, true));
            list.Add(new MenuItem2(StringTable.US(), StringTable.BLr(), art.GetSprite10(), () =>
            {
                Caster current = game.GetCurrentScreen();
                if (current != null)
                {
                    current.ChainLevel++;
                }
            }, Hud.Choice.Second, true));
            list.Add(new MenuItem2(StringTable.UM(), StringTable.BLS(), art.GetSprite14(), () =>
            {
                Caster current = game.GetCurrentScreen();
                if (current == null)
                {
                    return;
                }
                // Only the first stack taken while IsNotSupportClass() is true raises the one-time HasRecallFlag flag and
                // its message. Later stacks, or stacks gained while IsNotSupportClass() was false, just count up.
                bool firstStack = current.IsNotSupportClass() && current.ExtraStrikes == 0;
                // firstStack is computed before this increment, so it reflects whether
                // ExtraStrikes was still 0 before this pick.
                current.ExtraStrikes++;
                if (firstStack && !current.HasRecallFlag)
                {
                    current.HasRecallFlag = true;
                    // Messages go to Messages with a matching 0 in MessageTimes; both lists are added to
                    // together so they stay the same length.
                    game.Messages.Add(StringTable.GetString6805());
                    game.MessageTimes.Add(0f);
                }
            }, Hud.Choice.Third, true));
            list.Add(new MenuItem2(StringTable.BLs(), StringTable.BLT(), art.GetSprite10(), () =>
            {
                Caster current = game.GetCurrentScreen();
                if (current != null)
                {
                    current.BrandStacks++;
                }
            }, Hud.Choice.First, true));
            list.Add(new MenuItem2(StringTable.sw(), StringTable.BLt(), art.GetSprite11(), () =>
            {
                Caster current = game.GetCurrentScreen();
                if (current != null)
                {
                    current.PulseCount++;
                }
            }, Hud.Choice.Second, true));
            list.Add(new MenuItem2(StringTable.sp(), StringTable.BLU(), art.GetSprite09(), () =>
            {
                Caster current = game.GetCurrentScreen();
                if (current != null)
                {
                    current.MarkCount++;
                    ApplyToPlayer(c => c.BonusArmor += 5);
                }
            }, Hud.Choice.First, true));
            list.Add(new MenuItem2(StringTable.tg(), StringTable.BLu(), art.GetSprite12(), () =>
            {
                Caster current = game.GetCurrentScreen();
                if (current != null)
                {
                    current.ChainCount++;
                }
            }, Hud.Choice.Second, true));
            // list2 refers to the same list, not a copy; additions through either name land in one
            // list.
            List<MenuItem2> list2 = list;
            // This snapshot decides which offers appear. Each effect looks the caster up again
            // with GetCurrentScreen() when clicked and does nothing if it is gone by then.
            Caster player = game.GetCurrentScreen();
            if (player != null)
            {
                // Each Has flag check below offers its upgrade only while the flag is unset, and
                // picking it sets the flag, so the offer stops appearing in later builds.
                if (!player.HasPaladinFlag)
                {
                    list2.Add(new MenuItem2(StringTable.yP(), StringTable.BLV(), art.GetSprite14(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.HasPaladinFlag = true;
                        }
                    }, Hud.Choice.Second, false));
                }
                if (!player.HasBleedFlag)
                {
                    list2.Add(new MenuItem2(StringTable.SX(), StringTable.BLv(), art.GetSprite10(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.HasBleedFlag = true;
                        }
                    }, Hud.Choice.Second, false));
                }
                if (!player.HasGlassDancer)
                {
                    list2.Add(new MenuItem2(StringTable.Un(), StringTable.BLW(), art.GetSprite14(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.HasGlassDancer = true;
                        }
                    }, Hud.Choice.Second, false));
                }
                if (!player.HasBulwark)
                {
                    list2.Add(new MenuItem2(StringTable.sq(), StringTable.BLw(), art.GetSprite09(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.HasBulwark = true;
                        }
                    }, Hud.Choice.Second, false));
                }
                if (!player.HasCurseFlag)
                {
                    list2.Add(new MenuItem2(StringTable.UF(), StringTable.BLX(), art.GetSprite14(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.HasCurseFlag = true;
                        }
                    }, Hud.Choice.Third, false));
                }
                if (!player.HasBloodRitual)
                {
                    list2.Add(new MenuItem2(StringTable.tV(), StringTable.BLx(), art.GetSprite11(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.HasBloodRitual = true;
                        }
                    }, Hud.Choice.Third, false));
                }
                if (!player.HasRampage)
                {
                    list2.Add(new MenuItem2(StringTable.BLY(), StringTable.BLy(), art.GetSprite10(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.HasRampage = true;
                        }
                    }, Hud.Choice.Second, false));
                }
                // Offered while ExplosionTally is below 5. Each pick adds one, so picks stop
                // appearing once the tally reaches 5.
                if (player.ExplosionTally < 5)
                {
                    list2.Add(new MenuItem2(StringTable.BLZ(), StringTable.BLz(), art.GetSprite10(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.ExplosionTally++;
                        }
                    }, Hud.Choice.Third, false));
                }
                // Same pattern as above with a cap of 3 on ArrowTally.
                if (player.ArrowTally < 3)
                {
                    list2.Add(new MenuItem2(StringTable.ts(), StringTable.BlA(), art.GetSprite12(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.ArrowTally++;
                        }
                    }, Hud.Choice.Second, false));
                }
                if (!player.HasGravityWell)
                {
                    list2.Add(new MenuItem2(StringTable.Bla(), StringTable.BlB(), art.GetSprite12(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.HasGravityWell = true;
                        }
                    }, Hud.Choice.Third, false));
                }
                if (!player.HasFreezeFlag)
                {
                    list2.Add(new MenuItem2(StringTable.sY(), StringTable.Blb(), art.GetSprite09(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.HasFreezeFlag = true;
                        }
                    }, Hud.Choice.First, false));
                }
                if (!player.HasShieldFlag)
                {
                    list2.Add(new MenuItem2(StringTable.sH(), StringTable.BlC(), art.GetSprite13(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.HasShieldFlag = true;
                        }
                    }, Hud.Choice.Second, false));
                }
                // EngineerStacks has no cap and no flag, so this offer is always in the pool
                // whenever a caster exists.
                list2.Add(new MenuItem2(StringTable.Blc(), StringTable.BlD(), art.GetSprite09(), () =>
                {
                    Caster current = game.GetCurrentScreen();
                    if (current != null)
                    {
                        current.EngineerStacks++;
                    }
                }, Hud.Choice.Second, false));
                if (!player.HasLastLaugh)
                {
                    list2.Add(new MenuItem2(StringTable.Bld(), StringTable.BlE(), art.GetSprite11(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.HasLastLaugh = true;
                        }
                    }, Hud.Choice.Third, false));
                }
                if (!player.HasEchoCast)
                {
                    list2.Add(new MenuItem2(StringTable.Ble(), StringTable.BlF(), art.GetSprite12(), () =>
                    {
                        Caster current = game.GetCurrentScreen();
                        if (current != null)
                        {
                            current.HasEchoCast = true;
                        }
                    }, Hud.Choice.Third, false));
                }
            }
            // Checked separately from the block above, but with the same non-null caster
            // requirement.
            if (player != null && !player.HasGuardianAngel)
            {
                list2.Add(new MenuItem2(StringTable.st(), StringTable.Blf(), art.GetSprite11(), () =>
                {
                    Caster current = game.GetCurrentScreen();
                    if (current != null)
                    {
                        current.HasGuardianAngel = true;
                    }
                }, Hud.Choice.Third, false));
            }
            // Doubling runs until the cap: for example 1 → 2 → 4, after which this offer is no
            // longer built.
            if (game.ChestScale < 4f)
            {
                list2.Add(new MenuItem2(StringTable.BlG(), StringTable.Blg(), art.GetSprite09(), () =>
                {
                    // Doubles ChestScale but never past 4, so 3 becomes 4, not 6; the offer disappears
                    // once 4 is reached.
                    game.ChestScale = Math.Min(4f, game.ChestScale * 2f);
                }, Hud.Choice.First, true));
            }
            // Offered while ComboCount is below 2, and each pick adds one, clamped to 2.
            if (game.ComboCount < 2)
            {
                list2.Add(new MenuItem2(StringTable.BlH(), StringTable.Blh(), art.GetSprite12(), () =>
                {
                    game.ComboCount = Math.Min(2, game.ComboCount + 1);
                }, Hud.Choice.Second, false));
            }
            // Offered only while MaxRerolls is exactly 3, so it can raise MaxRerolls once to 4. The same pick
            // also raises MaxLives by one, clamped to the new MaxRerolls.
            if (game.MaxRerolls == 3)
            {
                list2.Add(new MenuItem2(StringTable.BlI(), StringTable.Bli(), art.GetSprite11(), () =>
                {
                    game.MaxRerolls++;
                    game.MaxLives = Math.Min(game.MaxRerolls, game.MaxLives + 1);
                }, Hud.Choice.Third, false));
            }
            // Same weighted ranking and two-or-three cut as BuildPrimaryOffers, with one
            // ConsumePendingFlag() call per build.
            List<MenuItem2> list3 = (from offer in list2
                                     orderby Math.Pow(GameSession.GetInstance().random.NextDouble(), 1.0 / (double)offer.Duration) descending
                                     select offer).Take(GameSession.GetInstance().ConsumePendingFlag() ? 2 : 3).ToList();
            foreach (MenuItem2 offer in list3)
            {
                // The bonus is rolled now for every surviving offer, so its text is fixed before
                // the panel opens. Only the reroll-all button rolls it again.
                ApplyBonus(offer);
            }
            // Open copies this into rerollAllAvailable and then clears it.
            pendingRerollAll = GameSession.GetInstance().HasBossLevelThree();
            return list3;

            // Applies a stat change to the current caster and recalculates its stats. When
            // GetSpawnTicks() grew, the same increase is added to the elapsed ticks, capped at the
            // new spawn ticks. The caster is then set active. With no caster it does nothing.
            void ApplyToPlayer(Action<Caster> apply)
            {
                Caster target = game.GetCurrentScreen();
                if (target == null)
                {
                    return;
                }
                // Example: spawn ticks go from 100 to 120 and elapsed ticks are 90, so elapsed
                // becomes min(120, 110) = 110. If elapsed had been 115, it would become min(120,
                // 135) = 120.
                long before = target.GetSpawnTicks();
                apply(target);
                target.RecalculateStats();
                if (target.GetSpawnTicks() > before)
                {
                    target.SetElapsedTicks(Math.Min(target.GetSpawnTicks(), target.GetElapsedTicks() + (target.GetSpawnTicks() - before)));
                }
                target.SetIsActive(true);
            }
        }

        /// <summary>
        /// Attaches a freshly rolled tier bonus to an offer. It is also called again on the same
        /// offer by reroll-all.
        /// </summary>
        private static void ApplyBonus(MenuItem2 offer)
        {
            // The first call stores the original Body in Footer and later calls keep that value.
            // Body is therefore always the base text plus the latest bonus, never the text of
            // several rolls added together.
            offer.Footer = offer.Footer ?? offer.Body;
            // In the same way, OnRelease keeps the original action, so the new OnClick wraps the
            // base action once and never wraps an earlier wrapper.
            offer.OnRelease = offer.OnRelease ?? offer.OnClick;
            var (text, onClose) = RollBonus(offer.Style);
            offer.Body = offer.Footer + StringTable.BlJ() + text;
            offer.Subtitle = text;
            Action onCloseOptional = offer.OnRelease;
            // The new OnClick runs the base action and then the bonus. When a gamble is won,
            // OnClick runs three times, so the bonus is applied three times as well.
            offer.OnClick = () =>
            {
                onCloseOptional?.Invoke();
                onClose();
            };
            // Because IsActive is now false, AssignSecondaryChoices in the next Open clears this
            // offer's Subtitle, IsEnabled and OnSecondary.
            offer.IsActive = false;
        }

        /// <summary>
        /// Dispatches an upgrade by name. Session-wide names call one GameSession method. Any other
        /// non-null name is applied to every building whose Group equals ownerId. Every call,
        /// handled or not, is then passed to ActiveDialog.
        /// </summary>
        private void ApplyUpgrade(string upgrade, int amount, int ownerId)
        {
            bool handled = false;
            // A null name skips the session-wide dispatch; handled stays false.
            if (upgrade != null)
            {
                handled = true;
                // Names are compared by string value against StringTable entries, so each branch
                // fires only on an exact match.
                if (upgrade == StringTable.avm())
                {
                    GameSession.GetInstance().HintIndex += amount;
                }
                else if (upgrade == StringTable.avN())
                {
                    GameSession.GetInstance().RegisterBeacon(ownerId);
                }
                else if (upgrade == StringTable.avn())
                {
                    GameSession.GetInstance().HintShown = true;
                }
                else if (upgrade == StringTable.avO())
                {
                    GameSession.GetInstance().UpgradeSkillOne(ownerId);
                }
                else if (upgrade == StringTable.Blj())
                {
                    GameSession.GetInstance().LocalPlayer.SkillPoints += 5;
                }
                else if (upgrade == StringTable.avq())
                {
                    GameSession.GetInstance().UpgradeSkillFour(ownerId);
                }
                else if (upgrade == StringTable.avp())
                {
                    GameSession.GetInstance().RegisterRune(ownerId);
                }
                else if (upgrade == StringTable.avP())
                {
                    GameSession.GetInstance().RegisterSpike(ownerId);
                }
                else if (upgrade == StringTable.avo())
                {
                    HalveUnitLevel(ownerId);
                }
                else if (upgrade == StringTable.Wu())
                {
                    GameSession.GetInstance().RegisterPortal(ownerId);
                }
                else if (upgrade == StringTable.avR())
                {
                    GameSession.GetInstance().ApplyErosion(ownerId);
                }
                else if (upgrade == StringTable.avr())
                {
                    GameSession.GetInstance().RegisterMoat(ownerId);
                }
                else if (upgrade == StringTable.avS())
                {
                    GameSession.GetInstance().AddTier(ownerId, amount);
                }
                else if (upgrade == StringTable.avs())
                {
                    GameSession.GetInstance().UpgradeSkillFive(ownerId);
                }
                else if (upgrade == StringTable.avT())
                {
                    GameSession.GetInstance().ApplyDecay(ownerId);
                }
                else if (upgrade == StringTable.avU())
                {
                    GameSession.GetInstance().RegisterMine(ownerId);
                }
                else if (upgrade == StringTable.avu())
                {
                    GameSession.GetInstance().ApplyCooldown(ownerId);
                }
                else if (upgrade == StringTable.avQ())
                {
                    GameSession.GetInstance().UpgradeSkillThree(ownerId);
                }
                else if (upgrade == StringTable.avt())
                {
                    GameSession.GetInstance().UpgradeSkillSix(ownerId, amount);
                }
                else if (upgrade == StringTable.avv())
                {
                    GameSession.GetInstance().DrainUnit(ownerId);
                }
                else if (upgrade == StringTable.avW())
                {
                    GameSession.GetInstance().StartTimedEffect(ownerId);
                }
                else if (upgrade == StringTable.avV())
                {
                    GameSession.GetInstance().AddStacks(ownerId, amount);
                }
                else if (upgrade == StringTable.avw())
                {
                    GameSession.GetInstance().TriggerGameOver(ownerId);
                }
                else
                {
                    // Unmatched names fall through to the building loop below.
                    handled = false;
                }
            }
            if (!handled)
            {
                // Buildings are changed in place. The building collection itself is not modified
                // while it is being enumerated.
                foreach (Building building in GameSession.GetInstance().BuildingsByCell.Values)
                {
                    // Only buildings of this owner are changed; a null upgrade name touches
                    // nothing here but is still passed on to ActiveDialog below.
                    if (building.Group != ownerId || upgrade == null)
                    {
                        continue;
                    }
                    if (upgrade == StringTable.EM())
                    {
                        building.Experience(building.Experience() + amount);
                    }
                    else if (upgrade == StringTable.Em())
                    {
                        building.Regen(building.Regen() + amount);
                    }
                    else if (upgrade == StringTable.EN())
                    {
                        building.MaxHealth(building.MaxHealth() + amount);
                        // MaxHealth and Health rise by the same amount, so the missing health
                        // stays the same. Example: 80/100 with 260 added becomes 340/360.
                        building.Health(building.Health() + amount);
                    }
                    else if (upgrade == StringTable.En())
                    {
                        // The new BaseDamage is computed from Damage2() plus the amount.
                        building.BaseDamage(building.Damage2() + amount);
                    }
                    else if (upgrade == StringTable.Eo())
                    {
                        building.Stacks(building.Stacks() + amount);
                    }
                    else if (upgrade == StringTable.EO())
                    {
                        // Only buildings whose Kind matches this type gain Growth; others owned by the
                        // same player ignore it.
                        if (building.Kind == StringTable.ER())
                        {
                            building.Growth += amount;
                        }
                    }
                    else if (upgrade == StringTable.eF())
                    {
                        // Repeats TryRunAction(false, true) amount times on each matching
                        // building; the primary offer passes 3.
                        for (int i = 0; i < amount; i++)
                        {
                            building.TryRunAction(false, true);
                        }
                    }
                    else if (upgrade == StringTable.avx())
                    {
                        // Calls TryRunAction(false, true) until Level2 would reach 5. A building at level 2 gets
                        // 3 calls; one at 5 or more gets none. Level2 is read once, so the count is
                        // fixed before the calls run.
                        if (building.Level2 < 5)
                        {
                            for (int i = building.Level2; i < 5; i++)
                            {
                                building.TryRunAction(false, true);
                            }
                        }
                    }
                }
            }
            // ActiveDialog, when set, is told about every upgrade, handled or not, including null names.
            GameSession.GetInstance().ActiveDialog?.SendMapEvent(upgrade, amount, ownerId);
        }

        /// <summary>
        /// Installs a new set of offers and resets all per-open animation and input state. Callers
        /// build the list first with one of the Build methods.
        /// </summary>
        public void Open(List<MenuItem2> choices)
        {
            offers = choices;
            // Uses LocalPlayer.Level as the ownerId, the same value BuildPrimaryOffers passes to
            // its upgrades.
            AssignSecondaryChoices(GameSession.GetInstance().LocalPlayer.Level);
            rerollAllAvailable = pendingRerollAll;
            // Clearing the pending flag means a reroll-all staged by one BuildShopOffers call is
            // exposed at most once.
            pendingRerollAll = false;
            rerollAllUsed = false;
            // Cleared so that a rectangle left from a previous open cannot be hit before Draw runs
            // again.
            rerollAllButton = Rectangle.Empty;
            isOpen = true;
            fadeIn = 0f;
            revealTimer = 0f;
            // Same value as ClickDelay: at 60 frames per second, clicks start counting after about
            // 90 frames.
            clickDelay = 1.5f;
            hoveredIndex = -1;
            particles.Clear();
            for (int i = 0; i < hoverAmounts.Length; i++)
            {
                hoverAmounts[i] = 0f;
            }
            // IsWavePaused flags the panel as open to the session; it is cleared on pick unless quests reports
            // it still needs it.
            GameSession.GetInstance().IsWavePaused = true;
        }

        /// <summary>
        /// Runs each frame while the panel is open. It advances the timers and particles, eases the
        /// hover amounts, and handles at most one click per call, either on the reroll-all button
        /// or on an offer.
        /// </summary>
        public void Update(MouseState mouse, GameTime gameTime)
        {
            if (!isOpen)
            {
                return;
            }
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Stops at the reveal duration so the timer does not keep growing while the panel
            // stays open.
            if (revealTimer < 0.6f)
            {
                revealTimer += elapsed;
            }
            if (clickDelay > 0f)
            {
                clickDelay -= elapsed;
            }
            particleTimer += elapsed;
            // Catches up when a frame is long: a 0.1 s frame spawns three particles and carries
            // 0.01 s over to the next frame.
            while (particleTimer >= particleInterval)
            {
                particleTimer -= particleInterval;
                // Spawns at a random x across the viewport width, 10 pixels below its bottom edge.
                Vector2 position = new Vector2(random.Next(0, GameSession.GetScreenViewport().Width), (float)(GameSession.GetScreenViewport().Height + 10));
                // Next(4, 12) excludes the upper bound, so sizes run from 4 to 11.
                float size = random.Next(4, 12);
                float lifetime = RandomExtensions.NextFloat(random, 2.5f, 4.5f);
                // Particles drift up at 40 to 120 pixels per second, with a sideways drift of up
                // to 30.
                Vector2 velocity = new Vector2(RandomExtensions.NextFloat(random, -30f, 30f), 0f - RandomExtensions.NextFloat(random, 40f, 120f));
                // Roughly 30% of particles take accentGlow and the rest take primaryGlow.
                Color color = ((random.NextDouble() > 0.699999988079071) ? accentGlow : primaryGlow);
                particles.Add(new Particle(position, size, lifetime, velocity, color));
            }
            // Walks backwards so that RemoveAt does not shift an unvisited particle into an index
            // the loop has already passed.
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                particles[i].Advance(elapsed);
                if (particles[i].IsExpired)
                {
                    particles.RemoveAt(i);
                }
            }
            fadeIn = MathHelper.Clamp(fadeIn + 2.5f * elapsed, 0f, 1f);
            hoveredIndex = -1;
            // Hover grows at 4 per second and fades at 3 per second, so a card lifts fully in 0.25
            // s and settles in about 0.33 s. If rectangles overlap, hoveredIndex ends as the last
            // card hit.
            for (int i = 0; i < offers.Count; i++)
            {
                if (offers[i].Bounds.Contains(mouse.Position) || offers[i].HoverBounds.Contains(mouse.Position))
                {
                    hoveredIndex = i;
                    hoverAmounts[i] = MathHelper.Clamp(hoverAmounts[i] + elapsed * 4f, 0f, 1f);
                }
                else
                {
                    hoverAmounts[i] = MathHelper.Clamp(hoverAmounts[i] - elapsed * 3f, 0f, 1f);
                }
            }
            // A click counts only on the frame the left button goes down: pressed now while the
            // stored previous state PreviousMouse was released. It also needs the click delay to have
            // elapsed.
            if (!(clickDelay <= 0f) || mouse.LeftButton != ButtonState.Pressed || GameSession.GetInstance().PreviousMouse.LeftButton != ButtonState.Released)
            {
                return;
            }
            // The reroll-all press uses up the click and returns. The panel stays open so the
            // player can still pick.
            if (rerollAllAvailable && !rerollAllUsed && rerollAllButton.Contains(mouse.Position))
            {
                rerollAllUsed = true;
                foreach (MenuItem2 item in offers)
                {
                    // Offers that went through ApplyBonus qualify through Footer. Offers with a
                    // secondary Subtitle from AssignSecondaryChoices qualify too; they gain a
                    // bonus, their Subtitle becomes the bonus text, and their IsEnabled and
                    // OnSecondary stay as assigned.
                    if (item.Footer != null || item.Subtitle != null)
                    {
                        ApplyBonus(item);
                    }
                }
                GameSession.GetInstance().Messages.Add(StringTable.BlK());
                GameSession.GetInstance().MessageTimes.Add(0f);
                return;
            }
            // For each offer, the panel under the card is tested before the card. The loop stops
            // at the first hit, so one click picks at most one offer.
            foreach (MenuItem2 item in offers)
            {
                if (item.HoverBounds.Contains(mouse.Position))
                {
                    // IsEnabled is set only for the Reroll secondary choice, which turns the panel
                    // into a gamble.
                    if (item.IsEnabled)
                    {
                        ActivateGamble(item);
                    }
                    else if (item.Heading == StringTable.BLD())
                    {
                        GameSession.GetInstance().AmplifyUnlocked = true;
                        GameSession.GetInstance().AmplifyFactor = 1.6f;
                    }
                    else
                    {
                        item.OnClick?.Invoke();
                    }
                    // The secondary choice, if one is assigned, runs after the main effect.
                    item.OnSecondary?.Invoke();
                    isOpen = false;
                    // A null quests counts as not active, so waves resume in that case too.
                    if (GameSession.GetInstance().quests?.IsActive != true)
                    {
                        GameSession.GetInstance().IsWavePaused = false;
                    }
                    break;
                }
                // A click on the card body runs only OnClick. OnSecondary and the gamble are
                // reached only through the panel.
                if (item.Bounds.Contains(mouse.Position))
                {
                    item.OnClick?.Invoke();
                    isOpen = false;
                    if (GameSession.GetInstance().quests?.IsActive != true)
                    {
                        GameSession.GetInstance().IsWavePaused = false;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Flips a fair coin on the session RNG, applies the outcome and queues a win or loss
        /// message naming the offer's heading.
        /// </summary>
        private void ActivateGamble(MenuItem2 offer)
        {
            // Uses the session RNG. A win runs the action three times, a loss once; the BLD
            // heading instead sets AmplifyFactor to 1.9 on a win and 1.45 on a loss.
            bool won = GameSession.GetInstance().random.NextDouble() < 0.5;
            if (offer.Heading == StringTable.BLD())
            {
                GameSession.GetInstance().AmplifyUnlocked = true;
                GameSession.GetInstance().AmplifyFactor = (won ? 1.9f : 1.45f);
            }
            else
            {
                int repeats = (won ? 3 : 1);
                for (int i = 0; i < repeats; i++)
                {
                    offer.OnClick?.Invoke();
                }
            }
            // The heading is placed between a prefix and a suffix chosen by the outcome.
            // MessageTimes gets a matching entry so the two lists keep the same length.
            GameSession.GetInstance().Messages.Add(won ? (StringTable.Bll() + offer.Heading + StringTable.BlM()) : (StringTable.Blk() + offer.Heading + StringTable.BlL()));
            GameSession.GetInstance().MessageTimes.Add(0f);
        }

        /// <summary>
        /// Gives each active offer a distinct secondary choice drawn from a shuffled pool. ownerId
        /// decides which building-based choices can join the pool.
        /// </summary>
        private void AssignSecondaryChoices(int ownerId)
        {
            if (offers == null || offers.Count == 0)
            {
                return;
            }
            // Twelve choices are always in the pool; up to three more are added by the checks
            // below.
            List<Choice> pool = new List<Choice>
            {
                Choice.Heal,
                Choice.Shield,
                Choice.Swift,
                Choice.Fortify,
                Choice.Rally,
                Choice.Surge,
                Choice.Bless,
                Choice.Ward,
                Choice.Fortune,
                Choice.Insight,
                Choice.Rush,
                Choice.Reroll
            };
            // Bulwark joins the pool only when player exists and its IsDead2() is false.
            if (GameSession.GetInstance().player != null && !GameSession.GetInstance().player.IsDead2())
            {
                pool.Add(Choice.Bulwark);
            }
            // Sharpen and Focus need at least one building of Kind eT with health and with Group
            // equal to ownerId. Each also has its own session check.
            if (GameSession.GetInstance().BuildingsByCell.Values.Any((Building building) => building.HasHealth() && building.Kind == StringTable.eT() && building.Group == ownerId))
            {
                if (!GameSession.GetInstance().HintDismissed)
                {
                    pool.Add(Choice.Sharpen);
                }
                if (!GameSession.GetInstance().IsTracked(ownerId))
                {
                    pool.Add(Choice.Focus);
                }
            }
            if (pool.Count == 0)
            {
                return;
            }
            // Sorting by random keys shuffles the pool, and taking choices in order means no
            // choice repeats within one open.
            List<Choice> shuffled = (from _ in pool
                                     orderby random.Next()
                                     select _).ToList();
            int index = 0;
            foreach (MenuItem2 item in offers)
            {
                // Inactive offers, and any offers left once the shuffled pool runs out, have their
                // secondary fields cleared.
                if (!item.IsActive || index >= shuffled.Count)
                {
                    item.Subtitle = null;
                    item.IsEnabled = false;
                    item.OnSecondary = null;
                    continue;
                }
                Choice choice = shuffled[index++];
                item.Subtitle = StringTable.Blm() + GetChoiceLabel(choice);
                // Only Reroll sets IsEnabled, which makes the panel a gamble in Update. For Reroll
                // no OnSecondary is stored.
                item.IsEnabled = choice == Choice.Reroll;
                // choice is declared inside the loop, so each delegate captures its own value;
                // ownerId is captured too.
                item.OnSecondary = (item.IsEnabled ? null : (Action)delegate
                {
                    ApplyChoice(choice, ownerId);
                });
            }
        }

        /// <summary>
        /// Maps every Choice member to its label. The default branch is reached only by values
        /// outside the enum.
        /// </summary>
        private string GetChoiceLabel(Choice choice)
        {
            string result;
            switch (choice)
            {
            case Choice.Heal:
                result = StringTable.BlN();
                break;
            case Choice.Shield:
                result = StringTable.Bln();
                break;
            case Choice.Sharpen:
                result = StringTable.BlO();
                break;
            case Choice.Focus:
                result = StringTable.Blo();
                break;
            case Choice.Swift:
                result = StringTable.BlP();
                break;
            case Choice.Fortify:
                result = StringTable.Blp();
                break;
            case Choice.Rally:
                result = StringTable.BlQ();
                break;
            case Choice.Surge:
                result = StringTable.Blq();
                break;
            case Choice.Bless:
                result = StringTable.BlR();
                break;
            case Choice.Ward:
                result = StringTable.Blr();
                break;
            case Choice.Fortune:
                result = StringTable.BlS();
                break;
            case Choice.Insight:
                result = StringTable.Bls();
                break;
            case Choice.Bulwark:
                result = StringTable.BlT();
                break;
            case Choice.Rush:
                result = StringTable.Blt();
                break;
            case Choice.Reroll:
                result = StringTable.BlU();
                break;
            default:
                result = StringTable.Blu();
                break;
            }
            return result;
        }

        /// <summary>
        /// Applies a secondary choice. Most choices forward to ApplyUpgrade with a fixed name and
        /// an amount of 1, so they follow its dispatch and ActiveDialog notification.
        /// </summary>
        private void ApplyChoice(Choice choice, int ownerId)
        {
            switch (choice)
            {
                case Choice.Heal:
                    GameSession.GetInstance().UpgradeSkillTwo(ownerId);
                    break;
                case Choice.Shield:
                    // Shield adds 3 ChainCharges directly and queues a message with a matching
                    // time entry.
                    GameSession.GetInstance().ChainCharges += 3;
                    GameSession.GetInstance().Messages.Add(StringTable.BlV());
                    GameSession.GetInstance().MessageTimes.Add(0f);
                    break;
                case Choice.Sharpen:
                    ApplyUpgrade(StringTable.avW(), 1, ownerId);
                    break;
                case Choice.Focus:
                    ApplyUpgrade(StringTable.avo(), 1, ownerId);
                    break;
                case Choice.Swift:
                    ApplyUpgrade(StringTable.avO(), 1, ownerId);
                    break;
                case Choice.Fortify:
                    ApplyUpgrade(StringTable.avQ(), 1, ownerId);
                    break;
                case Choice.Rally:
                    ApplyUpgrade(StringTable.avq(), 1, ownerId);
                    break;
                case Choice.Surge:
                    ApplyUpgrade(StringTable.avR(), 1, ownerId);
                    break;
                case Choice.Bless:
                    ApplyUpgrade(StringTable.avs(), 1, ownerId);
                    break;
                case Choice.Ward:
                    ApplyUpgrade(StringTable.avT(), 1, ownerId);
                    break;
                case Choice.Fortune:
                    // Fortune passes a random amount from 1 to int.MaxValue - 1, because the upper
                    // bound of Next is exclusive.
                    ApplyUpgrade(StringTable.avt(), random.Next(1, int.MaxValue), ownerId);
                    break;
                case Choice.Insight:
                    ApplyUpgrade(StringTable.avu(), 1, ownerId);
                    break;
                case Choice.Bulwark:
                    ApplyUpgrade(StringTable.avv(), 1, ownerId);
                    break;
                case Choice.Rush:
                    ApplyUpgrade(StringTable.avw(), 1, ownerId);
                    break;
                // Reroll has no effect here; it is handled as a gamble in Update.
                case Choice.Reroll:
                    break;
            }
        }

        /// <summary>
        /// Halves the level of this owner's eT unit with the smallest CurrentIndex, never below 1. Example:
        /// 7 -&gt; 3, 1 stays 1 and returns without a message. TrackId(ownerId) runs first, even when no
        /// unit is found.
        /// </summary>
        private void HalveUnitLevel(int ownerId)
        {
            GameSession.GetInstance().TrackId(ownerId);
            List<Building> list = GameSession.GetInstance().BuildingsByCell.Values.Where((Building building) => building.HasHealth() && building.Kind == StringTable.eT() && building.Group == ownerId).OrderBy((Building building) => building.CurrentIndex).ToList();
            if (list.Count == 0)
            {
                return;
            }
            Building unit = list[0];
            int oldLevel = unit.Level2;
            int newLevel = Math.Max(1, oldLevel / 2);
            // Returns early when halving cannot lower the level. This covers level 1 and also 0 or
            // below, where Math.Max lifts the result to 1.
            if (newLevel >= oldLevel)
            {
                return;
            }
            unit.Level2 = newLevel;
            // The unit's GoldPerTick is reset to the cost for its new level.
            unit.GoldPerTick = GetUpgradeCost(newLevel);
            // Level 1 takes a different texture from levels above 1.
            unit.Sprite = ((newLevel > 1) ? GameSession.GetInstance().textures.GetTexture39() : GameSession.GetInstance().textures.GetTexture382());
            GameSession.GetInstance().Messages.Add($"{StringTable.Blv()}{oldLevel}{StringTable.aZA()}{newLevel}{StringTable.BlW()}");
            GameSession.GetInstance().MessageTimes.Add(0f);
        }

        /// <summary>
        /// Example: level 3 costs 150 when ActiveDialog is set and IsTransitionActive() is false, otherwise 25.
        /// </summary>
        private int GetUpgradeCost(int level)
        {
            if (GameSession.GetInstance().ActiveDialog != null && !GameSession.GetInstance().IsTransitionActive())
            {
                // Example: level 1 costs 100 and each further level adds 25.
                return 100 + 25 * (level - 1);
            }
            // Example: level 1 costs 7 and level 4 costs 7 + 27 = 34.
            return 7 + 9 * (level - 1);
        }

        /// <summary>
        /// Draws in back-to-front order: dim overlay, particles, title, cards, reroll-all button,
        /// countdown. It also stores each card's Bounds and the button rectangle that Update uses
        /// on the next frame.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, int screenWidth, int screenHeight)
        {
            if (!isOpen)
            {
                return;
            }
            float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            // Scale relative to 1920x1080, clamped to 0.55–1.3. Example: 1280x720 gives 0.667,
            // 800x600 gives min(0.417, 0.556) raised to 0.55, and 3840x2160 is capped at 1.3.
            uiScale = MathHelper.Clamp(Math.Min((float)screenWidth / 1920f, (float)screenHeight / 1080f), 0.55f, 1.3f);
            // Starting size before fitting. Example: 1920x1080 gives 426 x 450.
            cardWidth = (int)((float)screenWidth / 4.5f);
            cardHeight = (int)((float)screenHeight / 2.4f);
            // Dims the whole screen with black at up to 75% opacity, scaled by fadeIn.
            spriteBatch.Draw(pixel, new Rectangle(0, 0, screenWidth, screenHeight), Color.Black * (0.75f * fadeIn));
            foreach (Particle particle in particles)
            {
                // Particles fade as they age, never above 60% opacity.
                float particleAlpha = particle.RemainingFraction * fadeIn * 0.6f;
                Color color = particle.Tint * particleAlpha;
                // A faint square 2 pixels larger on each side is drawn under each particle core as
                // a glow.
                Rectangle glowRect = new Rectangle((int)particle.Position.X - 2, (int)particle.Position.Y - 2, (int)particle.Size + 4, (int)particle.Size + 4);
                spriteBatch.Draw(pixel, glowRect, color * 0.3f);
                Rectangle coreRect = new Rectangle((int)particle.Position.X, (int)particle.Position.Y, (int)particle.Size, (int)particle.Size);
                spriteBatch.Draw(pixel, coreRect, color);
            }
            float lineWidth = (float)screenWidth * 0.6f;
            Rectangle topLine = new Rectangle((int)(((float)screenWidth - lineWidth) / 2f), 40, (int)lineWidth, 3);
            spriteBatch.Draw(pixel, topLine, accentGlow * (0.6f * fadeIn));
            string title = StringTable.Blw();
            float titleScale = 2f * uiScale;
            Vector2 titleSize = font.MeasureString(title) * titleScale;
            Vector2 titlePosition = new Vector2(((float)screenWidth - titleSize.X) / 2f, 55f);
            // Glow passes at offsets 3, 2 and 1 in both diagonal directions, each at 15% opacity,
            // are drawn under a black shadow and the main title.
            for (int i = 3; i >= 1; i--)
            {
                Vector2 offset = new Vector2(i, i);
                spriteBatch.DrawString(font, title, titlePosition - offset, primaryGlow * (0.15f * fadeIn), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, title, titlePosition + offset, primaryGlow * (0.15f * fadeIn), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            }
            spriteBatch.DrawString(font, title, titlePosition + new Vector2(3f, 3f), Color.Black * fadeIn, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, titlePosition, accentGlow * fadeIn, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            // The underline is 40% of the top line's width and sits 10 pixels below the title.
            Rectangle underline = new Rectangle((int)(((float)screenWidth - lineWidth * 0.4f) / 2f), (int)(titlePosition.Y + titleSize.Y + 10f), (int)(lineWidth * 0.4f), 2);
            spriteBatch.Draw(pixel, underline, accentGlow * (0.4f * fadeIn));
            int spacing = (int)(60f * uiScale);
            int areaTop = (int)(titlePosition.Y + titleSize.Y + 24f * uiScale);
            // The card area starts below the title and leaves 70 pixels, scaled by uiScale, free
            // at the bottom of the screen.
            int areaHeight = screenHeight - areaTop - (int)(70f * uiScale);
            int footerHeight;
            // Frame 0 is used here only for its aspect ratio. DrawCard picks a frame per tier.
            Texture2D frame = GameSession.GetInstance().textures?.GetFallbackFrame(0);
            if (frame != null && frame.Height > 0)
            {
                float aspect = (float)frame.Width / (float)frame.Height;
                // Example at 1920 wide with three offers: 1920 - 80 - 120 = 1720, or 573 per card,
                // so the starting 426 is kept.
                int availableWidth = screenWidth - (int)(80f * uiScale) - (offers.Count - 1) * spacing;
                cardWidth = Math.Min(cardWidth, Math.Max(1, availableWidth / Math.Max(1, offers.Count)));
                cardHeight = (int)((float)cardWidth / aspect);
                footerHeight = FooterHeight();
                // Up to three passes, because the footer height depends on cardWidth: shrinking
                // the height narrows the card and the footer, which may leave room for a taller
                // card on the next pass.
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    int maxHeight = areaHeight - footerHeight;
                    // Stops when the card fits or when the footer alone already fills the
                    // available area.
                    if (cardHeight <= maxHeight || maxHeight <= 0)
                    {
                        break;
                    }
                    cardHeight = maxHeight;
                    cardWidth = (int)((float)cardHeight * aspect);
                    footerHeight = FooterHeight();
                }
            }
            else
            {
                footerHeight = FooterHeight();
                // Without a frame, the height is capped by the available area but kept at no less
                // than 200 scaled pixels, unless the starting height is already smaller.
                cardHeight = Math.Min(cardHeight, Math.Max((int)(200f * uiScale), areaHeight - footerHeight));
            }
            // Example: three cards of 426 with a spacing of 60 take 1398 pixels, so on a 1920
            // screen startX is 261.
            int totalWidth = offers.Count * cardWidth + (offers.Count - 1) * spacing;
            int startX = (screenWidth - totalWidth) / 2;
            int blockHeight = cardHeight + footerHeight;
            // Centres the block of cards plus footers vertically, never placing it above areaTop.
            int startY = areaTop + Math.Max(0, (areaHeight - blockHeight) / 2);
            for (int i = 0; i < offers.Count; i++)
            {
                MenuItem2 offer = offers[i];
                float delay = (float)i * 0.12f;
                // Cards start 0.12 s apart and all finish at 0.6 s. Example: card 1 has progress
                // (t - 0.12) / 0.48, so at t = 0.36 it is halfway.
                float progress = MathHelper.Clamp((revealTimer - delay) / (0.6f - delay), 0f, 1f);
                // EaseOutBack goes past 1. At t = 0.5 it gives about 1.088, so slide is -8 and the
                // card briefly rises above its resting place.
                progress = EaseOutBack(progress);
                int slide = (int)((1f - progress) * 100f);
                float alpha = progress * fadeIn;
                int x = startX + i * (cardWidth + spacing);
                int y = startY + slide;
                // A fully hovered card is raised by 15 pixels.
                float lift = hoverAmounts[i] * 15f;
                y -= (int)lift;
                Rectangle bounds = new Rectangle(x, y, cardWidth, cardHeight);
                // Stored so that Update's next hit test matches the position drawn this frame,
                // including the slide and the lift.
                offer.Bounds = bounds;
                bool hovered = i == hoveredIndex;
                float hover = hoverAmounts[i];
                DrawCard(spriteBatch, bounds, offer, hovered, hover, alpha, time, i);
            }
            if (rerollAllAvailable && !rerollAllUsed)
            {
                Texture2D buttonTexture = GameSession.GetInstance().textures.GetTexture01();
                int buttonWidth = 300;
                int buttonHeight = 46;
                rerollAllButton = new Rectangle((screenWidth - buttonWidth) / 2, startY + blockHeight + 14, buttonWidth, buttonHeight);
                // Hover here uses ScaledMouse, while Update tests the mouse state passed to it.
                bool buttonHovered = rerollAllButton.Contains(ScaledMouse.GetScaledState().Position);
                Color buttonColor = new Color(185, 110, 255);
                spriteBatch.Draw(buttonTexture, new Rectangle(rerollAllButton.X - 2, rerollAllButton.Y - 2, buttonWidth + 4, buttonHeight + 4), (buttonHovered ? Color.White : (buttonColor * 0.8f)) * (0.75f * fadeIn));
                spriteBatch.Draw(buttonTexture, rerollAllButton, new Color(12, 10, 22) * (0.95f * fadeIn));
                string buttonText = StringTable.BlX();
                Vector2 buttonTextSize = font.MeasureString(buttonText) * 0.9f;
                spriteBatch.DrawString(font, buttonText, new Vector2((float)rerollAllButton.X + ((float)buttonWidth - buttonTextSize.X) / 2f, (float)rerollAllButton.Y + ((float)buttonHeight - buttonTextSize.Y) / 2f), (buttonHovered ? Color.White : buttonColor) * fadeIn, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
            }
            else
            {
                // Hidden once used or when unavailable, so the stored rectangle from the last
                // frame it showed does not linger.
                rerollAllButton = Rectangle.Empty;
            }
            if (clickDelay > 0f)
            {
                // The remaining delay is formatted with the Dz format string and placed between a
                // prefix and a suffix.
                string countdown = $"{StringTable.aWN()}{clickDelay.ToString(StringTable.Dz())}{StringTable.Is()}";
                Vector2 countdownSize = font.MeasureString(countdown);
                Vector2 countdownPosition = new Vector2(((float)screenWidth - countdownSize.X) / 2f, screenHeight - 80);
                spriteBatch.DrawString(font, countdown, countdownPosition + new Vector2(2f, 2f), Color.Black * fadeIn, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, countdown, countdownPosition, Color.White * (0.7f * fadeIn), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Gap between the bottom of a card and its panel: 30 pixels at a uiScale of 1.
        /// </summary>
        private int BannerGap() => (int)(30f * uiScale);

        private int PanelHeight()
        {
            if (GameSession.GetInstance().textures?.GetSprite03() != null)
            {
                // Height of the inner banner panel, at least 56 scaled pixels. Example: a width of
                // 426 gives 426 / 2.93 × 0.775, about 112.
                return Math.Max((int)(56f * uiScale), (int)((float)cardWidth / BannerAspect * (BannerBottomRatio - BannerTopRatio)));
            }
            return (int)(84f * uiScale);
        }

        private int BannerTopHeight()
        {
            if (GameSession.GetInstance().textures?.GetSprite03() != null)
            {
                // Height of the banner area above the panel, which the panel text is placed below.
                // It is zero when there is no banner sprite.
                return (int)((float)cardWidth / BannerAspect * 0.186f);
            }
            return 0;
        }

        private int FooterHeight()
        {
            // Vertical space reserved under each card. Example at a uiScale of 1 and a width of
            // 426 with a banner: 30 + 27 + 112 + 12 = 181. Without a banner it is 30 + 0 + 84 + 12
            // = 126.
            return BannerGap() + BannerTopHeight() + PanelHeight() + (int)(12f * uiScale);
        }

        /// <summary>
        /// Draws one card: the frame or fallback box, the tier label, rays, portrait, heading, body
        /// text, the secondary panel and the hover hint. It sets offer.HoverBounds to the panel
        /// rectangle, or to Empty when there is no panel.
        /// </summary>
        private void DrawCard(SpriteBatch spriteBatch, Rectangle bounds, MenuItem2 offer, bool hovered, float hover, float alpha, float time, int index)
        {
            var (baseColor, glowColor, highlightColor, label) = GetTierStyle(offer.Style);
            // The frame is chosen by casting the tier to an int.
            Texture2D frame = GameSession.GetInstance().textures?.GetFallbackFrame((int)offer.Style);
            if (frame != null)
            {
                // A frame's brightness rises from 0.86 to 1.0 as hover goes from 0 to 1.
                float brightness = 0.86f + 0.14f * hover;
                spriteBatch.Draw(frame, bounds, Color.White * (brightness * alpha));
            }
            else
            {
                int border = Math.Max(2, (int)(3f * uiScale));
                float pulseDepth = ((offer.Style == Hud.Choice.Third) ? 0.45f : 0.3f);
                // The pulse swings between 1 - 2·depth and 1, so 0.4–1.0 normally and 0.1–1.0 for
                // Third. The card index offsets the phase so the cards do not pulse together.
                float pulse = 1f - pulseDepth + pulseDepth * (float)Math.Sin((double)(time * 3f + (float)index));
                Color borderColor = (hovered ? highlightColor : Color.Lerp(baseColor * 0.55f, glowColor, pulse));
                Rectangle borderRect = new Rectangle(bounds.X - border, bounds.Y - border, bounds.Width + border * 2, bounds.Height + border * 2);
                spriteBatch.Draw(pixel, borderRect, borderColor * (0.85f * alpha));
                spriteBatch.Draw(pixel, bounds, cardBackground * alpha);
                Rectangle sheen = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / 3);
                // A faint white tint over the top third of the card.
                spriteBatch.Draw(pixel, sheen, Color.White * (0.03f * alpha));
            }
            // With a frame, content is kept inside the frame's inner window: 10.5% in from the
            // left, 12.5% down from the top, and 79% by 75% of the card's size.
            Rectangle viewport = ((frame != null) ? new Rectangle(bounds.X + (int)((float)bounds.Width * 0.105f), bounds.Y + (int)((float)bounds.Height * 0.125f), (int)((float)bounds.Width * 0.79f), (int)((float)bounds.Height * 0.75f)) : bounds);
            int padding = (int)(10f * uiScale);
            int wrapWidth = viewport.Width - padding * 2;
            float labelScale = 0.72f * uiScale;
            if (frame != null)
            {
                float widest = 0f;
                // Measures the labels for the values 0, 1 and 2 so that every card uses the same
                // label scale, however long its own label is.
                for (int i = 0; i < 3; i++)
                {
                    widest = Math.Max(widest, font.MeasureString(GetTierStyle((Hud.Choice)i).Label).X);
                }
                if (widest > 0f)
                {
                    // The widest label is capped at 32% of the card width.
                    labelScale = Math.Min(labelScale, (float)bounds.Width * 0.32f / widest);
                }
            }
            Vector2 labelSize = font.MeasureString(label) * labelScale;
            float labelY = ((frame != null) ? ((float)bounds.Y + (float)bounds.Height * 0.085f - labelSize.Y / 2f) : ((float)bounds.Y + 8f * uiScale));
            Vector2 labelPosition = new Vector2((float)bounds.Center.X - labelSize.X / 2f, labelY);
            // Rounded to whole pixels so the shadow and the bold copies line up.
            Vector2 labelCursor = new Vector2((float)Math.Round(labelPosition.X), (float)Math.Round(labelPosition.Y));
            spriteBatch.DrawString(font, label, labelCursor + new Vector2(1f, 1f), Color.Black * alpha, 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
            DrawBoldText(spriteBatch, label, labelCursor, highlightColor * alpha, labelScale, 1);
            // The portrait and its gap take no space when the offer has no Icon.
            int portraitSize = ((offer.Icon != null) ? ((int)(64f * uiScale)) : 0);
            int portraitGap = ((offer.Icon != null) ? ((int)(10f * uiScale)) : 0);
            float headingScale = FitScale(offer.Heading, 1.1f * uiScale, wrapWidth);
            Vector2 titleSize = font.MeasureString(offer.Heading) * headingScale;
            int descriptionGap = (int)(8f * uiScale);
            int barThickness = Math.Max(1, (int)(2f * uiScale));
            int bottomGap = (int)(14f * uiScale);
            int hintSpace = (int)(28f * uiScale);
            int contentHeight = viewport.Height - hintSpace;
            float bodyScale = 0.9f * uiScale;
            List<string> lines = WrapText(offer.Body, bodyScale, wrapWidth);
            // Shrinks the body text in steps of 0.05, rewrapping each time, until the header plus
            // body fit above the hint space or the scale reaches about 0.45. Past that point the
            // text may overflow.
            while (bodyScale > 0.45f && HeaderHeight() + BodyHeight(bodyScale, lines.Count) > contentHeight)
            {
                bodyScale -= 0.05f;
                lines = WrapText(offer.Body, bodyScale, wrapWidth);
            }
            int totalHeight = HeaderHeight() + BodyHeight(bodyScale, lines.Count);
            // Centres the content within the space above the hint, never starting above the
            // viewport.
            int contentTop = viewport.Y + Math.Max(0, (contentHeight - totalHeight) / 2);
            // Rays come from the portrait's centre when there is one, otherwise from the top of
            // the content.
            Vector2 rayCenter = new Vector2(bounds.Center.X, (offer.Icon != null) ? ((float)contentTop + (float)portraitSize / 2f) : contentTop);
            DrawRays(spriteBatch, rayCenter, viewport, baseColor, alpha, time, index, hover);
            int headingTop = contentTop;
            if (offer.Icon != null)
            {
                Rectangle portrait = new Rectangle(bounds.Center.X - portraitSize / 2, contentTop, portraitSize, portraitSize);
                int portraitBorder = Math.Max(1, (int)(3f * uiScale));
                Rectangle portraitFrame = new Rectangle(portrait.X - portraitBorder, portrait.Y - portraitBorder, portrait.Width + portraitBorder * 2, portrait.Height + portraitBorder * 2);
                spriteBatch.Draw(pixel, portraitFrame, glowColor * (0.6f * alpha));
                spriteBatch.Draw(pixel, portrait, cardBackground * alpha);
                spriteBatch.Draw(offer.Icon, portrait, Color.White * alpha);
                headingTop = portrait.Bottom + portraitGap;
            }
            Vector2 headingPosition = new Vector2((float)bounds.Center.X - titleSize.X / 2f, headingTop);
            spriteBatch.DrawString(font, offer.Heading, headingPosition + new Vector2(2f, 2f), Color.Black * alpha, 0f, Vector2.Zero, headingScale, SpriteEffects.None, 0f);
            Color headingColor = (hovered ? highlightColor : Color.White);
            spriteBatch.DrawString(font, offer.Heading, headingPosition, headingColor * alpha, 0f, Vector2.Zero, headingScale, SpriteEffects.None, 0f);
            int barY = (int)(headingPosition.Y + titleSize.Y + (float)descriptionGap);
            // The accent bar is 80% of the heading's width, and no wider than the wrap width.
            int barWidth = Math.Min((int)(titleSize.X * 0.8f), wrapWidth);
            Rectangle bar = new Rectangle(bounds.Center.X - barWidth / 2, barY, barWidth, barThickness);
            spriteBatch.Draw(pixel, bar, glowColor * (0.5f * alpha));
            int lineY = barY + bottomGap;
            foreach (string line in lines)
            {
                Vector2 lineSize = font.MeasureString(line) * bodyScale;
                Vector2 linePosition = new Vector2((float)bounds.Center.X - lineSize.X / 2f, lineY);
                spriteBatch.DrawString(font, line, linePosition + new Vector2(1f, 1f), Color.Black * alpha, 0f, Vector2.Zero, bodyScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, line, linePosition, Color.LightGray * alpha, 0f, Vector2.Zero, bodyScale, SpriteEffects.None, 0f);
                // Steps 1.1 line spacings, the same step BodyHeight used for fitting.
                lineY += (int)((float)font.LineSpacing * bodyScale * 1.1f);
            }
            // Only offers with a non-blank Subtitle get a panel. Otherwise HoverBounds is cleared
            // so that Update cannot register a panel click.
            if (!string.IsNullOrWhiteSpace(offer.Subtitle))
            {
                Texture2D banner = GameSession.GetInstance().textures?.GetSprite03();
                int textTop;
                int textWidth;
                Rectangle panel;
                if (banner != null)
                {
                    int bannerHeight = (int)((float)bounds.Width / BannerAspect);
                    Rectangle bannerRect = new Rectangle(bounds.X, bounds.Bottom + BannerGap(), bounds.Width, bannerHeight);
                    int panelTop = bannerRect.Y + (int)((float)bannerHeight * 0.186f);
                    // 0.775 is the bottom ratio minus the top ratio, so the panel ends at 96.1% of
                    // the banner's height.
                    int panelHeight = (int)((float)bannerHeight * 0.77500004f);
                    // Example: a width of 426 gives an inset of 14 on each side.
                    int inset = (int)((float)bounds.Width * 0.035f);
                    panel = new Rectangle(bounds.X + inset, panelTop, bounds.Width - inset * 2, panelHeight);
                    spriteBatch.Draw(banner, bannerRect, Color.White * alpha);
                    textTop = panelTop + (int)((float)panelHeight * 0.22f);
                    textWidth = panel.Width - (int)(24f * uiScale);
                }
                else
                {
                    int panelHeight = PanelHeight();
                    panel = new Rectangle(bounds.X + padding, bounds.Bottom + BannerGap(), bounds.Width - padding * 2, panelHeight);
                    bool panelHovered = panel.Contains(ScaledMouse.GetScaledState().Position);
                    Rectangle outline = panel;
                    outline.Inflate(2, 2);
                    spriteBatch.Draw(pixel, outline, glowColor * ((panelHovered ? 0.9f : 0.5f) * alpha));
                    spriteBatch.Draw(pixel, panel, (panelHovered ? new Color(50, 24, 76) : new Color(28, 14, 46)) * alpha);
                    textTop = panel.Y + (int)(6f * uiScale);
                    textWidth = panel.Width - (int)(18f * uiScale);
                }
                // Update tests this rectangle to run the secondary choice or the gamble.
                offer.HoverBounds = panel;
                bool hoverPanel = panel.Contains(ScaledMouse.GetScaledState().Position);
                // One caption for a gamble, one for the BLD heading, and a third for every other
                // offer.
                string caption = (offer.IsEnabled ? StringTable.Bly() : ((offer.Heading == StringTable.BLD()) ? StringTable.BlY() : StringTable.Blx()));
                float captionScale = FitScale(caption, 0.88f * uiScale, textWidth);
                Vector2 captionSize = font.MeasureString(caption) * captionScale;
                // The Blm prefix added by AssignSecondaryChoices is replaced with t(), and the
                // result follows a prefix that depends on IsEnabled.
                string detail = ((offer.IsEnabled ? StringTable.BlZ() : StringTable.aZx()) + offer.Subtitle.Replace(StringTable.Blm(), StringTable.t()));
                float detailScale = 0.7f * uiScale;
                List<string> detailLines = WrapText(detail, detailScale, textWidth);
                // Shrinks the detail text in steps of 0.05 until it fits in two lines or the scale
                // reaches about 0.4.
                while (detailScale > 0.4f && detailLines.Count > 2)
                {
                    detailScale -= 0.05f;
                    detailLines = WrapText(detail, detailScale, textWidth);
                }
                float captionGap = 4f * uiScale;
                float blockHeight = captionSize.Y + captionGap + (float)detailLines.Count * (float)font.LineSpacing * detailScale;
                // Centres the caption and detail block within the panel below textTop, never
                // starting above textTop.
                int captionY = textTop + Math.Max(0, (int)(((float)panel.Bottom - (float)textTop - blockHeight) / 2f));
                Vector2 captionPosition = new Vector2((float)panel.Center.X - captionSize.X / 2f, captionY);
                Color captionColor = (hoverPanel ? Color.White : new Color(255, 232, 170));
                spriteBatch.DrawString(font, caption, captionPosition + new Vector2(1f, 1f), Color.Black * alpha, 0f, Vector2.Zero, captionScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, caption, captionPosition, captionColor * alpha, 0f, Vector2.Zero, captionScale, SpriteEffects.None, 0f);
                float detailY = captionPosition.Y + captionSize.Y + captionGap;
                Color detailColor = (offer.IsEnabled ? new Color(255, 220, 150) : new Color(232, 214, 255));
                foreach (string detailLine in detailLines)
                {
                    Vector2 detailSize = font.MeasureString(detailLine) * detailScale;
                    Vector2 detailPosition = new Vector2((float)panel.Center.X - detailSize.X / 2f, detailY);
                    spriteBatch.DrawString(font, detailLine, detailPosition + new Vector2(1f, 1f), Color.Black * alpha, 0f, Vector2.Zero, detailScale, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(font, detailLine, detailPosition, detailColor * alpha, 0f, Vector2.Zero, detailScale, SpriteEffects.None, 0f);
                    detailY += (float)font.LineSpacing * detailScale;
                }
            }
            else
            {
                offer.HoverBounds = Rectangle.Empty;
            }
            bool overPanel = offer.HoverBounds != Rectangle.Empty && offer.HoverBounds.Contains(ScaledMouse.GetScaledState().Position);
            // The "click" hint shows only on a hovered card, while the mouse is not over its panel
            // and after the click delay has run out.
            if (hovered && !overPanel && clickDelay <= 0f)
            {
                string hint = StringTable.Blz();
                float hintScale = FitScale(hint, 0.9f * uiScale, wrapWidth);
                Vector2 hintSize = font.MeasureString(hint) * hintScale;
                Vector2 hintPosition = new Vector2((float)bounds.Center.X - hintSize.X / 2f, (float)(viewport.Bottom - (int)(22f * uiScale)));
                // Blinks between 0.2 and 1.0 alpha.
                float blink = 0.6f + 0.4f * (float)Math.Sin((double)(time * 5f));
                spriteBatch.DrawString(font, hint, hintPosition + new Vector2(1f, 1f), Color.Black * (blink * alpha), 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, hint, hintPosition, highlightColor * (blink * alpha), 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
            }

            // The local functions read the captured portrait, heading and gap sizes, so they
            // reflect the values fixed above, while bodyScale varies through its parameter.
            int HeaderHeight() => portraitSize + portraitGap + (int)titleSize.Y + descriptionGap + barThickness + bottomGap;

            int BodyHeight(float scale, int lineCount) => (int)(lineCount * font.LineSpacing * scale * 1.1f);
        }

        /// <summary>
        /// Fakes bold text by drawing the string one spread to the left, one to the right and once
        /// in place, all at a whole-pixel position. Empty or null text draws nothing.
        /// </summary>
        private void DrawBoldText(SpriteBatch spriteBatch, string text, Vector2 position, Color color, float scale, int spread)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            Vector2 rounded = new Vector2((float)Math.Round(position.X), (float)Math.Round(position.Y));
            if (spread > 0)
            {
                spriteBatch.DrawString(font, text, rounded + new Vector2((float)(-spread), 0f), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, text, rounded + new Vector2((float)spread, 0f), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
            spriteBatch.DrawString(font, text, rounded, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws 14 slowly turning rays from center, clipped to area. Even rays reach 95% of the
        /// way to the edge and odd rays 60%. Each ray is three overlapping segments, so it is
        /// brightest near the centre.
        /// </summary>
        private void DrawRays(SpriteBatch spriteBatch, Vector2 center, Rectangle area, Color color, float alpha, float time, int index, float hover)
        {
            // Skips the work while the card is almost invisible.
            if (alpha <= 0.01f)
            {
                return;
            }
            // Ray opacity rises from 0.055 to 0.09 with hover.
            float intensity = 0.055f + 0.035f * hover;
            // Turns at 0.16 radians per second; each card is offset by 0.7 radians so the cards'
            // rays do not line up.
            float rotation = time * 0.16f + (float)index * 0.7f;
            for (int i = 0; i < 14; i++)
            {
                float angle = rotation + 6.2831855f * (float)i / 14f;
                Vector2 direction = new Vector2((float)Math.Cos((double)angle), (float)Math.Sin((double)angle));
                float reach = DistanceToEdge(center, direction, area);
                // Rays whose edge is 2 pixels away or less are skipped.
                if (!(reach <= 2f))
                {
                    bool longRay = i % 2 == 0;
                    // Flicker scales the length between 0.82 and 1.0, at a different phase for
                    // each ray.
                    float flicker = 0.82f + 0.18f * (float)Math.Sin((double)(time * 1.4f + (float)i * 1.3f));
                    float length = reach * (longRay ? 0.95f : 0.6f) * flicker;
                    float thickness = Math.Max(1.5f, (longRay ? 9f : 5f) * uiScale);
                    for (int j = 0; j < 3; j++)
                    {
                        // Segments are 100%, 68% and 36% of the length. Those 1 pixel or shorter
                        // are skipped.
                        float segmentLength = length * (1f - (float)j * 0.32f);
                        if (!(segmentLength <= 1f))
                        {
                            // The origin (0, 0.5) anchors the segment at its left end, centred
                            // vertically, so it turns about center.
                            spriteBatch.Draw(pixel, center, null, color * (intensity * alpha), angle, new Vector2(0f, 0.5f), new Vector2(segmentLength, thickness), SpriteEffects.None, 0f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Distance along direction from origin to the rectangle's edge, taking the nearer positive
        /// crossing on x and on y. Example: from the centre of a 200×100 rectangle heading (1, 0),
        /// the answer is 100.
        /// </summary>
        private static float DistanceToEdge(Vector2 origin, Vector2 direction, Rectangle area)
        {
            float distance = float.MaxValue;
            // Near-zero components are skipped so that a nearly parallel direction does not
            // produce a huge or infinite distance.
            if (Math.Abs(direction.X) > 0.0001f)
            {
                float alongX = ((direction.X > 0f) ? ((float)area.Right - origin.X) : ((float)area.Left - origin.X)) / direction.X;
                if (alongX > 0f)
                {
                    distance = Math.Min(distance, alongX);
                }
            }
            if (Math.Abs(direction.Y) > 0.0001f)
            {
                float alongY = ((direction.Y > 0f) ? ((float)area.Bottom - origin.Y) : ((float)area.Top - origin.Y)) / direction.Y;
                if (alongY > 0f)
                {
                    distance = Math.Min(distance, alongY);
                }
            }
            // If no positive crossing was found, for example from outside the rectangle heading
            // away, the result is 0, which DrawRays skips.
            if (!(distance == float.MaxValue))
            {
                return distance;
            }
            return 0f;
        }

        /// <summary>
        /// Returns the smaller of scale and the scale that makes text fit maxWidth. Example: text
        /// 400 wide at scale 1 with maxWidth 300 gives 0.75. Empty text or a non-positive width
        /// returns scale unchanged.
        /// </summary>
        private float FitScale(string text, float scale, int maxWidth)
        {
            if (string.IsNullOrEmpty(text) || maxWidth <= 0)
            {
                return scale;
            }
            float width = font.MeasureString(text).X;
            if (width <= 0f)
            {
                return scale;
            }
            float fitted = (float)maxWidth / width;
            return Math.Min(scale, fitted);
        }

        /// <summary>
        /// Greedy word wrap at the given scale. A newline starts a new paragraph, an empty
        /// paragraph becomes an empty line, and runs of spaces collapse because empty words are
        /// skipped. Words are joined back with StringTable.DL().
        /// </summary>
        private List<string> WrapText(string text, float scale, int maxWidth)
        {
            List<string> list = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return list;
            }
            string[] paragraphs = text.Split('\n');
            foreach (string paragraph in paragraphs)
            {
                if (paragraph.Length == 0)
                {
                    list.Add(string.Empty);
                    continue;
                }
                string current = string.Empty;
                foreach (string word in paragraph.Split(' '))
                {
                    if (word.Length == 0)
                    {
                        continue;
                    }
                    string candidate = ((current.Length == 0) ? word : (current + StringTable.DL() + word));
                    // The unscaled width is multiplied by scale before comparing. A word that
                    // alone is wider than maxWidth is still placed on its own line rather than
                    // dropped.
                    if (font.MeasureString(candidate).X * scale <= (float)maxWidth || current.Length == 0)
                    {
                        current = candidate;
                        continue;
                    }
                    list.Add(current);
                    current = word;
                }
                if (current.Length > 0)
                {
                    list.Add(current);
                }
            }
            return list;
        }

        /// <summary>
        /// Ease curve that passes 1 before settling at 1. Example: t = 0 gives 0, t = 0.5 about
        /// 1.088, and t = 1 gives exactly 1.
        /// </summary>
        private float EaseOutBack(float t)
        {
            float overshoot = 1.70158f;
            float factor = overshoot + 1f;
            return 1f + factor * (float)Math.Pow(t - 1f, 3.0) + overshoot * (float)Math.Pow(t - 1f, 2.0);
        }

        /// <summary>
        /// Secondary choices that AssignSecondaryChoices shuffles onto offers. GetChoiceLabel and
        /// ApplyChoice give every member its own case, and only Reroll turns the panel into a
        /// gamble.
        /// </summary>
        private enum Choice
        {
            Heal,
            Shield,
            Sharpen,
            Focus,
            Swift,
            Fortify,
            Rally,
            Surge,
            Bless,
            Ward,
            Fortune,
            Insight,
            Bulwark,
            Rush,
            Reroll
        }
    }
}
