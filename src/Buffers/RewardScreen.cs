/*
 * Builds, shows and resolves a card-choice screen for rewards between stages. Builder methods read
 * MainGame.Instance() to put together Offer lists, and the main and shop builders filter those
 * lists and order them by a randomized key. The caller hands one list to Open, which resets
 * timers, deals eligible offers a random side effect and marks the screen active. While it is
 * active, Update advances timers and particles, tracks hover and turns one left click into the
 * chosen offer's delegates. Draw paints the cards as tarot-style cards when IsWorldReady is true,
 * or as framed cards with a banner button otherwise, and stores the hit rectangles that the next
 * Update tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Localization;
using Gameplay;
using Gameplay.Ui;
using Game;
using Game.Ui;
using Boss;

namespace Buffers;

/// <summary>
/// Builders return lists without opening the screen, so the caller must pass one to Open. All state
/// below belongs to the choice set now shown, and Open overwrites it, so one instance shows one set
/// at a time.
/// </summary>
internal class RewardScreen
{
    /// <summary>
    /// Open sets this true. Update clears it once a card or its button is clicked; a reroll click
    /// leaves it set.
    /// </summary>
    public bool IsActive()
    {
        return active;
    }

    /// <summary>
    /// Offers now shown. Update and Draw index hoverAmounts by the same positions, so the list
    /// handed to Open should not exceed that array's ten slots.
    /// </summary>
    private List<Offer> choices;
    /// <summary>
    /// Start values only. The classic layout in Draw recomputes both from the viewport every frame,
    /// and ButtonHeight and BannerOffset read cardWidth, so they follow the most recent layout
    /// pass.
    /// </summary>
    private int cardWidth = 500;
    private int cardHeight = 300;
    private SpriteFont font;

    /// <summary>
    /// Static because PickBonusReward is static. It is kept apart from MainGame.Instance().Rng, so
    /// bonus picks don't advance that generator.
    /// </summary>
    private static readonly Random SharedRandom = new Random();
    /// <summary>
    /// Maps each icon source to the texture GetUpscaled built from it, or to the source itself when
    /// no enlargement applies or building one failed. An entry is rebuilt only when its cached
    /// texture is null or disposed.
    /// </summary>
    private readonly Dictionary<Texture2D, Texture2D> upscaledTextures = new Dictionary<Texture2D, Texture2D>();

    private Texture2D pixel;
    private bool active;
    /// <summary>
    /// Starts at 0 on Open and rises by FadeSpeed per second up to 1, so full opacity arrives after
    /// 1 / 2.5 = 0.4 s. Almost every colour drawn is multiplied by it.
    /// </summary>
    private float fadeAlpha;
    private const float FadeSpeed = 2.5f;
    /// <summary>
    /// Grows until it reaches IntroDuration and then stops; both layouts stagger each card's entry
    /// from it.
    /// </summary>
    private float introTimer;
    private const float IntroDuration = 0.6f;
    /// <summary>
    /// -1 means no card is under the cursor. When card rectangles overlap, the highest index wins
    /// because Update keeps overwriting this value.
    /// </summary>
    private int hoverIndex = -1;
    /// <summary>
    /// Hover amount for each slot, kept in 0..1. It rises at 4 per second while hovered and falls
    /// at 3 per second otherwise, so a card lifts fully in 0.25 s and settles in about 0.33 s.
    /// </summary>
    private float[] hoverAmounts;
    private float particleTimer;
    private List<K> particles = new List<K>();
    /// <summary>
    /// One particle is made per 0.03 s of accumulated time, about 33 a second; a slow frame spawns
    /// several at once.
    /// </summary>
    private float particleInterval = 0.03f;
    private Random random = new Random();
    /// <summary>
    /// Counts down from ReadDelayDuration after Open. Until it reaches zero or below, clicks are
    /// ignored and a countdown is drawn.
    /// </summary>
    private float readDelay;
    private const float ReadDelayDuration = 1.5f;
    private readonly Color accentColor = new Color(64, 132, 222);
    private readonly Color highlightColor = new Color(120, 205, 255);
    private readonly Color deepColor = new Color(30, 60, 120);
    private readonly Color panelColor = new Color(12, 18, 34);
    /// <summary>
    /// Rewritten at the top of each Draw from the viewport; every card helper called later in that
    /// Draw reads it.
    /// </summary>
    private float uiScale = 1f;
    private readonly static Color DarkBackground = new Color(12, 10, 22);
    private readonly static Color Gold = new Color(255, 215, 0);
    private readonly static Color Violet = new Color(180, 100, 255);
    private readonly static Color Crimson = new Color(235, 70, 110);
    /// <summary>
    /// BuildShopChoices sets this from HasTierThree. Open moves it into rerollAvailable and clears
    /// it, so a reroll granted for one shop build does not carry into a later Open.
    /// </summary>
    private bool rerollPending;
    private bool rerollAvailable;
    /// <summary>
    /// Allows one reroll per open screen. Once it is set, the button is hidden and Update ignores
    /// clicks on it.
    /// </summary>
    private bool rerollUsed;
    /// <summary>
    /// Hit box from the latest Draw, or Rectangle.Empty while the button is hidden, so Update's
    /// Contains check fails when it isn't shown.
    /// </summary>
    private Rectangle rerollButton;

    /// <summary>
    /// Width over height of the banner drawn under classic cards, and the share of its height above
    /// the text area. For a 426 px card the banner is 426 / 2.93 ≈ 145 px tall, and its text area
    /// starts about 27 px down.
    /// </summary>
    const float BannerAspect = 2.9298246f;
    const float BannerTopRatio = 0.186f;
    const float BannerContentRatio = 0.961f;
    /// <summary>
    /// uiScale is the smaller of width / 1920 and height / 1080, clamped between _scalingMin and
    /// 1.3. A 1280×720 viewport gives 0.667; 1024×540 gives 0.5, which is raised to 0.55.
    /// </summary>
    const float REFERENCE_SCREEN_WIDTH = 1920f;
    const float REFERENCE_SCREEN_HEIGHT = 1080f;
    const float _scalingMin = 0.55f;

    /// <summary>
    /// Starts inactive with an empty choice list. hoverAmounts gets ten slots, the most cards the
    /// hover logic can track.
    /// </summary>
    public RewardScreen(SpriteFont font, Texture2D pixel)
    {
        this.font = font;
        this.pixel = pixel;
        choices = new List<Offer>();
        active = false;
        hoverAmounts = new float[10];
    }

    /// <summary>
    /// Maps the value to three shades and a localized label: J.a gets a violet set, J.B a gold set,
    /// and every other value the blue set. Main tints card glow, frames and rays; Light and Bright
    /// colour borders, dividers and hover text.
    /// </summary>
    private static (Color Main, Color Light, Color Bright, string Label) GetRarityStyle(J rarity)
    {
        if (rarity == J.a)
        {
            return (new Color(178, 130, 255), new Color(206, 168, 255), new Color(228, 205, 255), LocalizedText.BTp());
        }
        if (rarity == J.B)
        {
            return (new Color(255, 205, 90), new Color(255, 226, 130), new Color(255, 240, 180), LocalizedText.kZ());
        }
        return (new Color(120, 180, 255), new Color(150, 205, 255), new Color(200, 230, 255), LocalizedText.ky());
    }

    /// <summary>
    /// Every amount is computed once here from currentStage, and the delegates capture these
    /// locals, so a card's effect uses the stage at build time even if the stage changes before the
    /// click. At stage 4 the item level is 12, the small amount 4 and the large amount 260.
    /// ownedCount is passed as the target of every ApplyCardEffect call below.
    /// </summary>
    internal List<Offer> BuildMainChoices()
    {
        int itemLevel = MainGame.Instance().currentStage * 3;
        int smallAmount = MainGame.Instance().currentStage;
        int largeAmount = MainGame.Instance().currentStage * 65;
        int ownedCount = MainGame.Instance().Player.A();

        // Each Offer takes a title, a description, an icon, the delegate run on pick, the value
        // GetRarityStyle reads, and can_select. The titles also serve as the keys for the filters
        // below, for Update's special cases and for IconOverrides.
        List<Offer> list = new List<Offer>
        {
            new Offer(LocalizedText.BTQ(), $"{LocalizedText.BTq()}{itemLevel}{LocalizedText.agn()}", MainGame.Instance().pixelTexture2.aP(), delegate
            {
                var item = ItemFactory.A(itemLevel, true, true, -1, default, null, null);
                MainGame.Instance().Player.a(item);
            }, J.A, can_select: true),
            new Offer(LocalizedText.BTR(), $"{LocalizedText.bm()}{smallAmount}{LocalizedText.BTr()}", MainGame.Instance().pixelTexture2.ap(), delegate
            {
                // Em, En, EN, EO, eF and BBn are tested only in ApplyCardEffect's loop over
                // game.Cells, so these calls change only the cells whose mxu equals ownedCount.
                ApplyCardEffect(LocalizedText.Em(), smallAmount, ownedCount);
            }, J.A, can_select: true),
            new Offer(LocalizedText.BTS(), LocalizedText.BTs(), MainGame.Instance().pixelTexture2.ar(), delegate
            {
                MainGame.Instance().Scoreboard.a();
            }, J.B, can_select: true),
            new Offer(LocalizedText.BTT(), LocalizedText.BTt(), MainGame.Instance().pixelTexture2.aq(), delegate
            {
                ApplyCardEffect(LocalizedText.En(), 30, ownedCount);
            }, J.A, can_select: true),
            new Offer(LocalizedText.BTU(), $"{LocalizedText.bm()}{largeAmount}{LocalizedText.BTu()}", MainGame.Instance().pixelTexture2.aQ(), delegate
            {
                ApplyCardEffect(LocalizedText.EN(), largeAmount, ownedCount);
            }, J.A, can_select: true),
            new Offer(LocalizedText.BTV(), LocalizedText.BTv(), MainGame.Instance().pixelTexture2.aQ(), delegate
            {
                ApplyCardEffect(LocalizedText.eF(), 3, ownedCount);
            }, J.a, can_select: true),
            new Offer(LocalizedText.BTW(), LocalizedText.BTw(), MainGame.Instance().pixelTexture2.ar(), delegate
            {
                // Runs directly on MainGame instead of through ApplyCardEffect, so ActiveBattle
                // gets no notice of this pick.
                MainGame.Instance().FrameCount++;
            }, J.a, can_select: true),
            new Offer(LocalizedText.BTX(), LocalizedText.BTx(), MainGame.Instance().pixelTexture2.aq(), delegate
            {
                ApplyCardEffect(LocalizedText.EO(), 10000, ownedCount);
            }, J.A, can_select: true),
            new Offer(LocalizedText.BTY(), LocalizedText.BTy(), MainGame.Instance().pixelTexture2.aq(), delegate
            {
                ApplyCardEffect(LocalizedText.BBn(), 5, ownedCount);
            }, J.a, can_select: false),
            new Offer(LocalizedText.BTZ(), LocalizedText.BTz(), MainGame.Instance().pixelTexture2.aq(), delegate
            {
                // BBD, BBE, BUM, BBh, BBf, yi, BBL, BBK, Uw, BBd and BBI are tested in
                // ApplyCardEffect's first chain, which acts on the game as a whole and uses amount
                // and ownedCount where its branch takes them.
                ApplyCardEffect(LocalizedText.BBD(), 1, ownedCount);
            }, J.a, can_select: true),
            new Offer(LocalizedText.BtA(), LocalizedText.Bta(), MainGame.Instance().pixelTexture2.ar(), delegate
            {
                ApplyCardEffect(LocalizedText.BBE(), 1, ownedCount);
            }, J.B, can_select: false),
            new Offer(LocalizedText.BtB(), LocalizedText.Btb(), MainGame.Instance().pixelTexture2.bT(), delegate
            {
                ApplyCardEffect(LocalizedText.BUM(), 1, ownedCount);
            }, J.a, can_select: true),
            new Offer(LocalizedText.BtC(), LocalizedText.Btc(), MainGame.Instance().pixelTexture2.ap(), delegate
            {
                ApplyCardEffect(LocalizedText.BBh(), 1, ownedCount);
            }, J.A, can_select: false),
            new Offer(LocalizedText.BtD(), LocalizedText.Btd(), MainGame.Instance().pixelTexture2.ar(), delegate
            {
                ApplyCardEffect(LocalizedText.BBf(), 1, ownedCount);
            }, J.a, can_select: false),
            new Offer(LocalizedText.yi(), LocalizedText.BtE(), MainGame.Instance().pixelTexture2.aq(), delegate
            {
                ApplyCardEffect(LocalizedText.yi(), 1, ownedCount);
            }, J.a, can_select: false),
            new Offer(LocalizedText.Bte(), LocalizedText.BtF(), MainGame.Instance().pixelTexture2.aq(), delegate
            {
                ApplyCardEffect(LocalizedText.BBL(), 1, ownedCount);
            }, J.a, can_select: true),
            new Offer(LocalizedText.Btf(), LocalizedText.BtG(), MainGame.Instance().pixelTexture2.aP(), delegate
            {
                ApplyCardEffect(LocalizedText.BBK(), 1, ownedCount);
            }, J.A, can_select: false),
            new Offer(LocalizedText.Btg(), LocalizedText.BtH(), MainGame.Instance().pixelTexture2.aQ(), delegate
            {
                ApplyCardEffect(LocalizedText.BBI(), 1, ownedCount);
            }, J.A, can_select: true),
            new Offer(LocalizedText.Uw(), LocalizedText.Bth(), MainGame.Instance().pixelTexture2.aR(), delegate
            {
                ApplyCardEffect(LocalizedText.Uw(), 1, ownedCount);
            }, J.a, can_select: false),
            new Offer(LocalizedText.BtI(), LocalizedText.Bti(), MainGame.Instance().pixelTexture2.ar(), delegate
            {
                ApplyCardEffect(LocalizedText.BBd(), 1, ownedCount);
            }, J.B, can_select: false)
        };
        // Each Where lets through every offer with a different title and keeps the named one only
        // if its condition holds. BtA needs no god mode and stage 40 or more. BtC, BtD, Btf, Uw
        // and BtI need their ownedCount check to be false, and Btg needs a resist level under 4.
        // Uw, BtI and BTW also need GetScreen() to return a hero. Survivors sort by r^(1/A()),
        // with r from Rng, so a larger A() pushes keys toward 1: r = 0.25 gives 0.25 for A() = 1
        // but 0.71 for A() = 4. Two or three are then taken.
        return list
            .Where(l => l.sup != LocalizedText.BtA() || (!MainGame.Instance().IsGodMode && !(MainGame.Instance().currentStage < 40)))
            .Where(l => l.sup != LocalizedText.BtC() || !MainGame.Instance().IsUnlocked(ownedCount))
            .Where(l => l.sup != LocalizedText.BtD() || !MainGame.Instance().IsIdActive(ownedCount))
            .Where(l => l.sup != LocalizedText.Btf() || !MainGame.Instance().IsFailed(ownedCount))
            .Where(l => l.sup != LocalizedText.Uw() || !MainGame.Instance().IsSeen(ownedCount))
            .Where(l => l.sup != LocalizedText.BtI() || !MainGame.Instance().IsLockedId(ownedCount))
            .Where(l => l.sup != LocalizedText.Btg() || MainGame.Instance().GetResistLevel(ownedCount) < 4)
            .Where(l => (l.sup != LocalizedText.Uw() && l.sup != LocalizedText.BtI() && l.sup != LocalizedText.BTW()) || MainGame.Instance().GetScreen() != null)
            .OrderByDescending(l => Math.Pow(MainGame.Instance().Rng.NextDouble(), 1.0 / l.A()))
            .Take(MainGame.Instance().TakePendingAction() ? 2 : 3)
            .ToList();
    }

    /// <summary>
    /// Three fixed offers, always returned in this order with no filter or shuffle. amount is
    /// currentStage × 1500, captured at build time, so at stage 3 the first offer pays 4500 into
    /// Player.ltd.
    /// </summary>
    internal List<Offer> BuildExtraChoices()
    {
        int amount = MainGame.Instance().currentStage * 1500;
        List<Offer> list = new List<Offer>();
        list.Add(new Offer(LocalizedText.BtJ(), $"{LocalizedText.Btj()}{amount}{LocalizedText.Bm()}", MainGame.Instance().pixelTexture2.aq(), delegate
        {
            MainGame.Instance().Player.ltd += amount;
        }, J.B, can_select: true));
        list.Add(new Offer(LocalizedText.BTS(), LocalizedText.BtK(), MainGame.Instance().pixelTexture2.ar(), delegate
        {
            MainGame.Instance().Scoreboard.a();
        }, J.B, can_select: true));
        list.Add(new Offer(LocalizedText.Btk(), LocalizedText.BtL(), MainGame.Instance().pixelTexture2.aQ(), delegate
        {
            // Only a click on the card body runs this delegate. Update catches a click on the Btk
            // button and sets the zoom to 1.6 itself, and ApplyLuckyRoll sets 1.9 or 1.45 without
            // calling this delegate.
            MainGame.Instance().ScoreChanged = true;
            MainGame.Instance().cameraZoom = 1.45f;
        }, J.B, can_select: true));
        return list;
    }

    /// <summary>
    /// Picks the bonus for AttachBonusReward. J.A draws from the five-entry pool, J.B from the four
    /// multipliers, and any other value flips a coin between the two pools. Two entries of the
    /// first pool run the same SlideCount increment, so that increment has a 2-in-5 chance there.
    /// The multipliers compound: taking the gainH bonus twice leaves it at 1.15 × 1.15 = 1.3225
    /// times its start.
    /// </summary>
    private static (string Name, Action Effect) PickBonusReward(J rarity)
    {
        // The lambdas capture game and change it only when invoked, which happens on the click,
        // not here.
        MainGame game = MainGame.Instance();
        (string, Action)[] array = new (string, Action)[5]
        {
            (LocalizedText.Btl(), () => game.ico += 10),
            (LocalizedText.BtM(), () => game.IsGrounded = true),
            (LocalizedText.Btm(), () => game.SlideCount++),
            (LocalizedText.BtN(), () => game.SlideCount++),
            (LocalizedText.Btn(), () => game.GrantLootDrop())
        };
        (string, Action)[] array2 = new (string, Action)[4]
        {
            (LocalizedText.BtO(), () => game.gainH *= 1.15f),
            (LocalizedText.Bto(), () => game.gainI *= 1.1f),
            (LocalizedText.BtP(), () => game.gainK *= 1.08f),
            (LocalizedText.Btp(), () => game.gainL *= 0.8f)
        };
        (string, Action)[] array3 = (rarity == J.B) ? array2 : ((rarity == J.A) ? array : ((SharedRandom.Next(2) == 0) ? array : array2));
        // Uniform pick from the chosen pool. Each call builds fresh arrays, so every lambda refers
        // to the MainGame instance current at that call.
        return array3[SharedRandom.Next(array3.Length)];
    }

    /// <summary>
    /// Wraps a hero stat change so derived stats follow it, and does nothing when GetScreen returns
    /// null. It records max health, applies change, calls RecalculateStats, and if max health rose
    /// it heals by the increase, capped at the new max. At 60 of 100 health with a new max of 120,
    /// the hero ends at 80; if max falls, health is left alone. SetCharging(true) runs whenever a
    /// hero exists.
    /// </summary>
    private static void ApplyToHero(MainGame game, Action<Hero> change)
    {
        Hero hero = game.GetScreen();
        if (hero == null)
        {
            return;
        }
        long maxBefore = hero.GetMaxHealth();
        change(hero);
        hero.RecalculateStats();
        if (hero.GetMaxHealth() > maxBefore)
        {
            hero.SetHealth(Math.Min(hero.GetMaxHealth(), hero.GetHealth() + (hero.GetMaxHealth() - maxBefore)));
        }
        hero.SetCharging(true);
    }

    /// <summary>
    /// Builds the shop from three groups: an unconditional base pool, hero offers that appear only
    /// while a flag is unset or a count is under its cap, and game-wide upgrades gated on their
    /// current value. That pool is randomly ordered but used only as a fallback when the
    /// UpgradeCatalog pickers return null, so the result has at most four offers. amount is 1000 +
    /// 300 × currentStage, which is 2500 at stage 5.
    /// </summary>
    internal List<Offer> BuildShopChoices()
    {
        MainGame k = MainGame.Instance();
        Atlas get = k.pixelTexture2;
        int amount = 1000 + k.currentStage * 300;
        List<Offer> list = new List<Offer>
        {
            new Offer(LocalizedText.BDk(), LocalizedText.BtQ(), get.ap(), delegate
            {
                // Stat changes go through ApplyToHero so RecalculateStats runs and any rise in max
                // health is healed too.
                ApplyToHero(k, pl => pl.DamageMult += 0.15f);
            }, J.A, can_select: true),
            new Offer(LocalizedText.BDo(), LocalizedText.Btq(), get.aQ(), delegate
            {
                ApplyToHero(k, pl => pl.DamageMultiplier += 0.2f);
            }, J.A, can_select: true),
            new Offer(LocalizedText.UO(), LocalizedText.BtR(), get.ar(), delegate
            {
                ApplyToHero(k, pl => pl.ManaCostMultiplier += 0.1f);
            }, J.A, can_select: true),
            new Offer(LocalizedText.BDN(), LocalizedText.Btr(), get.ap(), delegate
            {
                ApplyToHero(k, pl => pl.AttackSpeedMult += 0.12f);
            }, J.A, can_select: true),
            new Offer(LocalizedText.BDL(), LocalizedText.BtS(), get.aQ(), delegate
            {
                ApplyToHero(k, pl => pl.RegenPct += 0.005f);
            }, J.A, can_select: true),
            new Offer(LocalizedText.WI(), LocalizedText.Bts(), get.ar(), delegate
            {
                ApplyToHero(k, pl => pl.BonusRegen += 0.08f);
            }, J.a, can_select: true),
            new Offer(LocalizedText.BtT(), LocalizedText.Btt(), get.aP(), delegate
            {
                // With no hero, the null-conditional skips the grant, but the pick still closes
                // the screen.
                k.GetScreen()?.GainAbilityPoints(5);
            }, J.A, can_select: true)
        };
        list.Add(new Offer(LocalizedText.BtU(), $"{LocalizedText.Btj()}{amount}{LocalizedText.Bm()}", get.aq(), delegate
        {
            k.Player.ltd += amount;
        }, J.A, can_select: true));
        list.Add(new Offer(LocalizedText.BTW(), $"{LocalizedText.Btu()}{50}{LocalizedText.BtV()}", get.ar(), delegate
        {
            k.FrameCount++;
        }, J.a, can_select: true));
        list.Add(new Offer(LocalizedText.Btv(), LocalizedText.BtW(), get.aP(), delegate
        {
            // A drop spawns only when the registry returns an item and Player.A(item) is false. It
            // lands at the hero's Position, or at Player.lte when there is no hero. StopArena runs
            // in every case, even when nothing drops.
            var item = ItemRegistry.A(k.Rng, null, k.currentStage);
            if (item != null && !k.Player.A(item))
            {
                k.DroppedItems.Add(new DroppedItem(item, k.GetScreen()?.Position ?? k.Player.lte, item.A()));
            }
            k.StopArena();
        }, J.a, can_select: true));
        list.Add(new Offer(LocalizedText.abU(), LocalizedText.Btw(), get.aQ(), delegate
        {
            // Adds one health without passing HealthMax; at full health nothing changes.
            k.HealthCurrent = Math.Min(k.HealthMax, k.HealthCurrent + 1);
        }, J.B, can_select: false));
        list.Add(new Offer(LocalizedText.BTS(), LocalizedText.BTs(), get.ar(), delegate
        {
            k.Scoreboard.a();
        }, J.B, can_select: false));
        list.Add(new Offer(LocalizedText.BDl(), LocalizedText.BtX(), get.ap(), delegate
        {
            ApplyToHero(k, pl => pl.DamageMult += 0.4f);
        }, J.a, can_select: true));
        list.Add(new Offer(LocalizedText.uz(), LocalizedText.Btx(), get.ap(), delegate
        {
            Hero pl = k.GetScreen();
            if (pl != null)
            {
                pl.BerserkerStacks++;
                pl.SetCharging(true);
            }
        }, J.a, can_select: true));
        list.Add(new Offer(LocalizedText.WX(), LocalizedText.BtY(), get.ap(), delegate
        {
            Hero pl = k.GetScreen();
            if (pl != null)
            {
                pl.ChainLevel++;
            }
        }, J.a, can_select: true));
        list.Add(new Offer(LocalizedText.WU(), LocalizedText.Bty(), get.ar(), delegate
        {
            Hero pl = k.GetScreen();
            if (pl == null)
            {
                return;
            }
            // The test runs before ForkCount increases, so only the first fork taken by a melee
            // hero can grant hasRapidSpirit, and its message is logged once.
            bool num = pl.IsMeleeClass() && pl.ForkCount == 0;
            pl.ForkCount++;
            if (num && !pl.hasRapidSpirit)
            {
                pl.hasRapidSpirit = true;
                // Messages and LogTimes are appended in pairs throughout this class, keeping the
                // two lists the same length with a zero start time for each message.
                k.Messages.Add(LocalizedText.BWL());
                k.LogTimes.Add(0f);
            }
        }, J.B, can_select: true));
        list.Add(new Offer(LocalizedText.BDn(), LocalizedText.BtZ(), get.ap(), delegate
        {
            Hero pl = k.GetScreen();
            if (pl != null)
            {
                pl.BrandStacks++;
            }
        }, J.A, can_select: true));
        list.Add(new Offer(LocalizedText.uM(), LocalizedText.Btz(), get.aQ(), delegate
        {
            Hero pl = k.GetScreen();
            if (pl != null)
            {
                pl.RegenPerHit++;
            }
        }, J.a, can_select: true));
        list.Add(new Offer(LocalizedText.Vk(), LocalizedText.BUA(), get.aP(), delegate
        {
            Hero pl = k.GetScreen();
            if (pl != null)
            {
                // One pick adds a StonePactStacks stack and also adds 5 to job through
                // ApplyToHero, so stats are recalculated and SetCharging runs as well.
                pl.StonePactStacks++;
                ApplyToHero(k, p => p.job += 5);
            }
        }, J.A, can_select: true));
        list.Add(new Offer(LocalizedText.vv(), LocalizedText.BUa(), get.aq(), delegate
        {
            Hero pl = k.GetScreen();
            if (pl != null)
            {
                pl.ConduitStacks++;
            }
        }, J.a, can_select: true));
        // ns is the same list object as list; the conditional offers below are appended to it.
        List<Offer> ns = list;
        Hero hero = k.GetScreen();
        // These offers are added only while the hero lacks the flag or is under the count cap, so
        // a perk already owned never comes up again; OrbitCount is offered below 5 and FrostLevel
        // below 3. The check is made now, and each delegate looks the hero up again when run,
        // doing nothing if GetScreen then returns null.
        if (hero != null)
        {
            if (!hero.IsCharged)
            {
                ns.Add(new Offer(LocalizedText.aBO(), LocalizedText.BUB(), get.ar(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.IsCharged = true;
                }, J.a, can_select: false));
            }
            if (!hero.HasChainSpark)
            {
                ns.Add(new Offer(LocalizedText.uv(), LocalizedText.BUb(), get.ap(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.HasChainSpark = true;
                }, J.a, can_select: false));
            }
            if (!hero.GlassDancer)
            {
                ns.Add(new Offer(LocalizedText.Uu(), LocalizedText.BUC(), get.ar(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.GlassDancer = true;
                }, J.a, can_select: false));
            }
            if (!hero.Bulwark)
            {
                ns.Add(new Offer(LocalizedText.Vl(), LocalizedText.BUc(), get.aP(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.Bulwark = true;
                }, J.a, can_select: false));
            }
            if (!hero.Deadeye)
            {
                ns.Add(new Offer(LocalizedText.Wp(), LocalizedText.BUD(), get.ar(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.Deadeye = true;
                }, J.B, can_select: false));
            }
            if (!hero.BloodRitual)
            {
                ns.Add(new Offer(LocalizedText.Wg(), LocalizedText.BUd(), get.aQ(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.BloodRitual = true;
                }, J.B, can_select: false));
            }
            if (!hero.IsCharging3)
            {
                ns.Add(new Offer(LocalizedText.BDM(), LocalizedText.BUE(), get.ap(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.IsCharging3 = true;
                }, J.a, can_select: false));
            }
            if (hero.OrbitCount < 5)
            {
                ns.Add(new Offer(LocalizedText.BDO(), LocalizedText.BUe(), get.ap(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.OrbitCount++;
                }, J.B, can_select: false));
            }
            if (hero.FrostLevel < 3)
            {
                ns.Add(new Offer(LocalizedText.WE(), LocalizedText.BUF(), get.aq(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.FrostLevel++;
                }, J.a, can_select: false));
            }
            if (!hero.GravityWell)
            {
                ns.Add(new Offer(LocalizedText.BDP(), LocalizedText.BUf(), get.aq(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.GravityWell = true;
                }, J.B, can_select: false));
            }
            if (!hero.HasVenomAura)
            {
                ns.Add(new Offer(LocalizedText.VR(), LocalizedText.BUG(), get.aP(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.HasVenomAura = true;
                }, J.A, can_select: false));
            }
            if (!hero.HasMarkAura)
            {
                ns.Add(new Offer(LocalizedText.VD(), LocalizedText.BUg(), get.aR(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.HasMarkAura = true;
                }, J.a, can_select: false));
            }
            // The only hero offer with no flag or cap; it appears in every shop build that has a
            // hero.
            ns.Add(new Offer(LocalizedText.akU(), LocalizedText.BUH(), get.aP(), delegate
            {
                Hero pl = k.GetScreen();
                if (pl != null) pl.EngineerStacks++;
            }, J.a, can_select: false));
            if (!hero.LastLaugh)
            {
                ns.Add(new Offer(LocalizedText.BDm(), LocalizedText.BUh(), get.aQ(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.LastLaugh = true;
                }, J.B, can_select: false));
            }
            if (!hero.EchoCast)
            {
                ns.Add(new Offer(LocalizedText.akR(), LocalizedText.BUI(), get.aq(), delegate
                {
                    Hero pl = k.GetScreen();
                    if (pl != null) pl.EchoCast = true;
                }, J.B, can_select: false));
            }
        }
        if (hero != null && !hero.GuardianAngel)
        {
            ns.Add(new Offer(LocalizedText.Vo(), LocalizedText.BUi(), get.aQ(), delegate
            {
                Hero pl = k.GetScreen();
                if (pl != null) pl.GuardianAngel = true;
            }, J.B, can_select: false));
        }
        // Doubling is offered while gainM is below 4 and is clamped at 4. A value of 1 becomes 2
        // and then 4, and 3 becomes min(4, 6) = 4, after which the offer stops appearing.
        if (k.gainM < 4f)
        {
            ns.Add(new Offer(LocalizedText.BUJ(), LocalizedText.BUj(), get.aP(), delegate
            {
                k.gainM = Math.Min(4f, k.gainM * 2f);
            }, J.A, can_select: true));
        }
        // Offered while FrameIndex is below 2; each pick raises it by one, never past 2.
        if (k.FrameIndex < 2)
        {
            ns.Add(new Offer(LocalizedText.BUK(), LocalizedText.BUk(), get.aq(), delegate
            {
                k.FrameIndex = Math.Min(2, k.FrameIndex + 1);
            }, J.a, can_select: false));
        }
        // Offered only while HealthMax is exactly 3. Taking it raises the cap to 4 and heals one,
        // so it cannot come up again unless HealthMax returns to 3.
        if (k.HealthMax == 3)
        {
            ns.Add(new Offer(LocalizedText.BCL(), LocalizedText.BUL(), get.aQ(), delegate
            {
                k.HealthMax++;
                k.HealthCurrent = Math.Min(k.HealthMax, k.HealthCurrent + 1);
            }, J.B, can_select: false));
        }
        Random rng = MainGame.Instance().Rng;
        // OrderByDescending computes each key once per element, so calling NextDouble inside the
        // key gives every offer one stable random key. The r^(1/A()) form is the same as in
        // BuildMainChoices and favours offers with larger A().
        List<Offer> sorted = ns.OrderByDescending(l => Math.Pow(rng.NextDouble(), 1.0 / l.A())).ToList();

        int idx = 0;
        // Hands out the sorted pool in order and returns null once it runs out, so fallback slots
        // never repeat an offer. Each pick goes through AttachLevelHandler with the tier index
        // looked up from its title.
        Offer NextUpgrade()
        {
            if (idx >= sorted.Count) return null;
            var chosen = sorted[idx++];
            return UpgradeCatalog.AttachLevelHandler(chosen, UpgradeCatalog.GetTierIndex(chosen.sup));
        }

        Offer a1 = null;
        // One roll picks the first slot's source: below 0.22 an upgrade (22 %), below 0.36 a
        // blessing (14 %), below 0.52 a stat range (16 %), and otherwise no catalog pick (48 %). A
        // null from the chosen picker also falls back to NextUpgrade.
        var rngChance = rng.NextDouble();
        if (rngChance < 0.22) a1 = UpgradeCatalog.PickUpgradeOffer(rng);
        else if (rngChance < 0.36) a1 = UpgradeCatalog.PickBlessingOffer(rng);
        else if (rngChance < 0.52) a1 = UpgradeCatalog.PickStatRangeOffer(rng);
        if (a1 == null) a1 = NextUpgrade();

        // Each later slot tries its catalog picker first. A fallback draw also advances idx, so
        // which pool offers fill the later slots depends on how many earlier slots fell back.
        Offer a2 = UpgradeCatalog.PickHeroClassOffer(rng) ?? NextUpgrade();
        // A quarter of the time the either-talent picker is tried first, otherwise the
        // random-talent picker. Each falls back to the other before NextUpgrade is used.
        Offer a3 = rng.NextDouble() < 0.25
            ? (UpgradeCatalog.PickEitherTalentOffer(rng) ?? UpgradeCatalog.PickRandomTalentOffer(rng, null))
            : (UpgradeCatalog.PickRandomTalentOffer(rng, null) ?? UpgradeCatalog.PickEitherTalentOffer(rng));
        if (a3 == null) a3 = NextUpgrade();
        Offer curse = UpgradeCatalog.PickMonsterOffer();
        // Cleared right after PickMonsterOffer is called, whether or not it returned an offer.
        TrialManager.TrophyPending = false;
        if (curse == null) curse = NextUpgrade();

        List<Offer> list2 = new List<Offer>();
        // When TakePendingAction returns true, the first slot is dropped even though it was
        // already drawn, leaving at most three offers. Null slots are skipped, so the list can be
        // shorter still.
        if (!MainGame.Instance().TakePendingAction() && a1 != null) list2.Add(a1);
        if (a2 != null) list2.Add(a2);
        if (a3 != null) list2.Add(a3);
        if (curse != null) list2.Add(curse);

        foreach (Offer a in list2)
        {
            // Variants Option0, Option5 and Option3 get a bonus reward. Both branches leave suy
            // false, so AssignEffects deals no side effect to any offer from this builder.
            if (a.sva == Variant.Option0 || a.sva == Variant.Option5 || a.sva == Variant.Option3)
            {
                AttachBonusReward(a);
            }
            else
            {
                a.suy = false;
            }
        }
        // Read by the next Open. Only this builder sets it, and Open moves it into
        // rerollAvailable.
        rerollPending = MainGame.Instance().HasTierThree();
        return list2;
    }

    /// <summary>
    /// Adds or replaces the bonus on an offer. The first call saves the base text in b and the base
    /// effect in suz, and every call rebuilds suq and sus from those saved values, so a reroll
    /// replaces the bonus instead of stacking it. With base text X and rewards R1 then R2, suq goes
    /// from X + BUl() + R1 to X + BUl() + R2, and sus runs the base effect and then only R2.
    /// </summary>
    private static void AttachBonusReward(Offer l)
    {
        if (l.b == null) l.b = l.suq;
        if (l.suz == null) l.suz = l.sus;

        // The pool is chosen by the offer's suw, the same value that picks its colours.
        var (rewardName, reward) = PickBonusReward(l.suw);
        l.suq = l.b + LocalizedText.BUl() + rewardName;
        l.B = rewardName;

        var effect1 = l.suz;
        var effect2 = reward;
        // Copies into locals so the delegate holds the base effect and this reward rather than the
        // fields, which a later reroll overwrites.
        l.sus = delegate
        {
            effect1?.Invoke();
            effect2();
        };

        // Keeps AssignEffects from also dealing this offer a side effect.
        l.suy = false;
    }

    /// <summary>
    /// Routes an effect by name in two stages. Names in the first chain act on the game as a whole
    /// and set handled. Any other name, or null, falls through to a loop over game.Cells.Values
    /// that touches only entries whose mxu equals target, and a null name skips all of them.
    /// ActiveBattle, when present, is then told about every call, handled or not.
    /// </summary>
    private void ApplyCardEffect(string name, int amount, int target)
    {
        MainGame game = MainGame.Instance();
        bool handled = false;
        // The chain compares with string ==, so the first branch whose LocalizedText value equals
        // name wins.
        if (name != null)
        {
            handled = true;
            if (name == LocalizedText.BBD())
            {
                game.Lives += amount;
            }
            else if (name == LocalizedText.BBE())
            {
                game.IsGodMode = true;
            }
            else if (name == LocalizedText.BUM())
            {
                game.Player.lsq += 5;
            }
            else if (name == LocalizedText.BBF())
            {
                // BBF halves a target through HalveTarget instead of calling MainGame directly.
                HalveTarget(target);
            }
            else if (name == LocalizedText.BBe())
            {
                game.BoostRange(target);
            }
            else if (name == LocalizedText.BBG())
            {
                game.BoostDamage(target);
            }
            else if (name == LocalizedText.BBg())
            {
                game.BoostCooldown(target);
            }
            else if (name == LocalizedText.BBH())
            {
                game.ApplyDecayDebuff(target);
            }
            else if (name == LocalizedText.BBi())
            {
                game.BoostArmor(target);
            }
            else if (name == LocalizedText.BBJ())
            {
                game.ApplyFreezeDebuff(target);
            }
            else if (name == LocalizedText.BBj())
            {
                game.BoostShield(target, amount);
            }
            else if (name == LocalizedText.BBh())
            {
                game.BlockRange(target);
            }
            else if (name == LocalizedText.BBf())
            {
                game.BlockSpeed(target);
            }
            else if (name == LocalizedText.yi())
            {
                game.BlockDamage(target);
            }
            else if (name == LocalizedText.BBK())
            {
                game.BlockCooldown(target);
            }
            else if (name == LocalizedText.Uw())
            {
                game.BlockArmor(target);
            }
            else if (name == LocalizedText.BBd())
            {
                game.BlockShield(target);
            }
            else if (name == LocalizedText.BBL())
            {
                game.AddCooldownBonus(target, amount);
            }
            else if (name == LocalizedText.BBI())
            {
                game.AddDamageBonus(target, amount);
            }
            else if (name == LocalizedText.BBk())
            {
                game.BoostTargeting(target);
            }
            else if (name == LocalizedText.BBl())
            {
                game.DrainPlayerGold(target);
            }
            else if (name == LocalizedText.BBm())
            {
                game.MarkPrimaryTarget(target);
            }
            else if (name == LocalizedText.BBM())
            {
                game.BeginRitual(target);
            }
            else
            {
                handled = false;
            }
        }
        if (!handled)
        {
            foreach (GameContext coroutine in game.Cells.Values)
            {
                // Because of the null test here, a null name passes through the loop without
                // changing anything.
                if (coroutine.mxu != target || name == null)
                {
                    continue;
                }
                if (name == LocalizedText.EM())
                {
                    coroutine.C(coroutine.I() + amount);
                }
                else if (name == LocalizedText.Em())
                {
                    coroutine.b(coroutine.h() + amount);
                }
                else if (name == LocalizedText.EN())
                {
                    // EN raises two separate values on the cell by the same amount.
                    coroutine.a(coroutine.C() + amount);
                    coroutine.B(coroutine.c() + amount);
                }
                else if (name == LocalizedText.En())
                {
                    coroutine.b(coroutine.f() + amount);
                }
                else if (name == LocalizedText.Eo())
                {
                    coroutine.C(coroutine.l() + amount);
                }
                else if (name == LocalizedText.EO())
                {
                    // EO applies only to cells whose myh equals ER; other matching cells ignore
                    // it.
                    if (coroutine.myh == LocalizedText.ER())
                    {
                        coroutine.nck += amount;
                    }
                }
                else if (name == LocalizedText.eF())
                {
                    // eF repeats C(false, true) amount times; the main offer passes 3.
                    for (int k = 0; k < amount; k++)
                    {
                        coroutine.C(isPreview: false, playerTriggered: true);
                    }
                }
                else if (name == LocalizedText.BBn())
                {
                    // Loops from the cell's nce up to 4 inclusive, reading nce only once at the
                    // start. An nce of 2 gives three calls and 5 or more gives none, whatever the
                    // calls change.
                    for (int i = coroutine.nce; i < 5; i++)
                    {
                        coroutine.C(isPreview: false, playerTriggered: true);
                    }
                }
            }
        }
        // Runs for every name, including null and names already handled above.
        game.ActiveBattle?.A(name, amount, target);
    }

    /// <summary>
    /// Must be called with a builder's result. choices is set first because AssignEffects reads it.
    /// The reroll flag then moves from pending to available, timers, hover state and particles
    /// reset, readDelay restarts at 1.5 s, and IsEnemyAlive is set true until Update clears it on a
    /// pick.
    /// </summary>
    public void Open(List<Offer> list)
    {
        choices = list;
        // Player.A() supplies the target that AssignEffects binds into each dealt effect.
        AssignEffects(MainGame.Instance().Player.A());
        rerollAvailable = rerollPending;
        rerollPending = false;
        rerollUsed = false;
        rerollButton = Rectangle.Empty;
        active = true;
        fadeAlpha = 0f;
        introTimer = 0f;
        readDelay = ReadDelayDuration;
        hoverIndex = -1;
        particles.Clear();
        for (int i = 0; i < hoverAmounts.Length; i++)
        {
            hoverAmounts[i] = 0f;
        }
        MainGame.Instance().IsEnemyAlive = true;
    }

    /// <summary>
    /// Does nothing while inactive. Each frame it advances the intro, the read delay, the particles
    /// and the fade, and recomputes hover from the rectangles the last Draw stored. It handles at
    /// most one click: the reroll button first, then the first choice whose button or card holds
    /// the cursor.
    /// </summary>
    public void Update(MouseState state, GameTime time)
    {
        if (!active)
        {
            return;
        }
        float num = (float)time.ElapsedGameTime.TotalSeconds;
        // Stops adding once the intro is done. It can pass IntroDuration by one frame, which the
        // clamps in Draw absorb.
        if (introTimer < IntroDuration)
        {
            introTimer += num;
        }

        // Read timer
        if (readDelay > 0f) readDelay -= num;

        // Decorative bg - particles emission
        particleTimer += num;
        // Spends whole intervals so the spawn rate holds at any frame rate: a 0.1 s frame spawns
        // three particles and carries 0.01 s over. Each particle starts 10 px below the viewport
        // at a random x and moves up at 40–120 px per second, with up to 30 px per second of
        // sideways drift.
        while (particleTimer >= particleInterval)
        {
            particleTimer -= particleInterval;
            Vector2 pos = new Vector2(random.Next(0, MainGame.GetViewport().Width), MainGame.GetViewport().Height + 10);
            float size = random.Next(4, 12);
            float lifetime = RandomRange.A(random, 2.5f, 4.5f);
            Vector2 vel = new Vector2(RandomRange.A(random, -30f, 30f), -RandomRange.A(random, 40f, 120f));
            // A NextDouble above 0.7 gives highlightColor about 30 % of the time.
            Color color = (random.NextDouble() > 0.7f) ? highlightColor : accentColor;
            particles.Add(new K(pos, size, lifetime, vel, color));
        }
        // Runs backwards so RemoveAt doesn't shift entries that haven't been visited yet.
        for (int i = particles.Count - 1; i >= 0; i--)
        {
            particles[i].A(num);
            if (particles[i].a())
            {
                particles.RemoveAt(i);
            }
        }

        // Background fade
        fadeAlpha = MathHelper.Clamp(fadeAlpha + FadeSpeed * num, 0f, 1f);

        // Buttons hover state check
        hoverIndex = -1;
        for (int j = 0; j < choices.Count; j++)
        {
            // The cursor counts as hovering when it is over either the card or its button. In the
            // tarot layout suv is Rectangle.Empty, so only the card counts.
            if (choices[j].suu.Contains(state.Position) || choices[j].suv.Contains(state.Position))
            {
                hoverIndex = j;
                hoverAmounts[j] = MathHelper.Clamp(hoverAmounts[j] + num * 4f, 0f, 1f);
            }
            else
            {
                hoverAmounts[j] = MathHelper.Clamp(hoverAmounts[j] - num * 3f, 0f, 1f);
            }
        }

        // Fires only on the frame the left button goes from released, in MainGame's PreviousMouse,
        // to pressed, so a held button triggers once. It never fires while readDelay is still
        // positive.
        if (readDelay <= 0f && state.LeftButton == ButtonState.Pressed && MainGame.Instance().PreviousMouse.LeftButton == ButtonState.Released)
        {
            // A reroll swaps the bonus on each offer that has one and keeps the screen open. The
            // early return stops the same click from also picking a card under the button.
            if (rerollAvailable && !rerollUsed && rerollButton.Contains(state.Position))
            {
                rerollUsed = true;
                foreach (Offer choice in choices)
                {
                    // b is set by AssignBonusReward's first call and survives AssignEffects, so it
                    // marks bonus-carrying offers even after B has been cleared.
                    if (choice.b != null || choice.B != null)
                    {
                        AttachBonusReward(choice);
                    }
                }
                MainGame.Instance().Messages.Add(LocalizedText.BUm());
                MainGame.Instance().LogTimes.Add(0f);
                return;
            }
            foreach (Offer choice in choices)
            {
                // The button is tested before the card body of the same offer, so a click inside
                // both counts as a button press. A button press runs the lucky roll, the Btk zoom
                // or sus, and then sut, the side effect dealt by AssignEffects.
                if (choice.suv.Contains(state.Position))
                {
                    if (choice.sux)
                    {
                        ApplyLuckyRoll(choice);
                    }
                    else if (choice.sup == LocalizedText.Btk())
                    {
                        MainGame.Instance().ScoreChanged = true;
                        MainGame.Instance().cameraZoom = 1.6f;
                    }
                    else
                    {
                        choice.sus?.Invoke();
                    }
                    // sut is null for lucky-roll offers, so they get only ApplyLuckyRoll.
                    choice.sut?.Invoke();
                    active = false;
                    // When Scoreboard.A() returns true, the loop only breaks and IsEnemyAlive
                    // stays true. Otherwise IsEnemyAlive is cleared and Update returns.
                    if (MainGame.Instance().Scoreboard?.A() == true)
                    {
                        break;
                    }
                    MainGame.Instance().IsEnemyAlive = false;
                    return;
                }
                // A click on the card body runs only sus, so the dealt side effect in sut is
                // skipped on this path.
                if (choice.suu.Contains(state.Position))
                {
                    choice.sus?.Invoke();
                    active = false;
                    if (MainGame.Instance().Scoreboard?.A() == true)
                    {
                        break;
                    }
                    MainGame.Instance().IsEnemyAlive = false;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Makes a fifty-fifty roll on MainGame's Rng. On success a Btk offer zooms to 1.9 and any
    /// other offer runs its sus three times. On failure Btk zooms to 1.45 and other offers run sus
    /// once. Either way a message naming the offer is logged.
    /// </summary>
    private void ApplyLuckyRoll(Offer choice)
    {
        bool num = MainGame.Instance().Rng.NextDouble() < 0.5;
        if (choice.sup == LocalizedText.Btk())
        {
            MainGame.Instance().ScoreChanged = true;
            MainGame.Instance().cameraZoom = (num ? 1.9f : 1.45f);
        }
        else
        {
            int times = num ? 3 : 1;
            for (int i = 0; i < times; i++)
            {
                choice.sus?.Invoke();
            }
        }
        MainGame.Instance().Messages.Add((num ? (LocalizedText.BUO() + choice.sup + LocalizedText.BUo()) : (LocalizedText.BUN() + choice.sup + LocalizedText.BUn())));
        MainGame.Instance().LogTimes.Add(0f);
    }

    /// <summary>
    /// Deals each offer whose suy is true a distinct, randomly chosen side effect bound to target
    /// num. The pool holds twelve base kinds, plus Shield when the hero is alive. Poison and Chill
    /// join only when a cell passes W() with myh equal to eV and mxu equal to num, and each also
    /// needs its own game check. The pool is shuffled and offers take kinds in order; once it runs
    /// out, the rest get none. Offers skipped here have B, sux and sut cleared.
    /// </summary>
    private void AssignEffects(int num)
    {
        if (choices == null || choices.Count == 0) return;

        List<EffectKind> list = new()
        {
            EffectKind.Heal, EffectKind.Haste, EffectKind.Weaken, EffectKind.Stun, EffectKind.Bleed, EffectKind.Fear,
            EffectKind.Curse, EffectKind.Rage, EffectKind.Luck, EffectKind.Guard, EffectKind.Confuse, EffectKind.Skip
        };
        // Shield leads to DrainPlayerGold through ApplyCardEffect and is offered only while
        // MainGame's Hero exists and is not dead.
        bool flag = MainGame.Instance().Hero != null && !MainGame.Instance().Hero.IsDead();
        if (flag)
        {
            list.Add(EffectKind.Shield);
        }
        // Poison leads to BeginRitual and is left out while a ritual is active. Chill leads to
        // HalveTarget, which marks num selected, so it is left out once IsSelected(num) is true.
        if (MainGame.Instance().Cells.Values.Any(co => co.W() && co.myh == LocalizedText.eV() && co.mxu == num))
        {
            if (!MainGame.Instance().IsRitualActive())
            {
                list.Add(EffectKind.Poison);
            }
            if (!MainGame.Instance().IsSelected(num))
            {
                list.Add(EffectKind.Chill);
            }
        }

        if (list.Count == 0)
        {
            return;
        }

        // Sorting by random.Next() keys, each computed once, shuffles the pool, so no kind is
        // dealt twice in one Open.
        List<EffectKind> list2 = list.OrderBy(a => random.Next()).ToList();
        int num2 = 0;
        foreach (Offer choice in choices)
        {
            if (!choice.suy || num2 >= list2.Count)
            {
                choice.B = null;
                choice.sux = false;
                choice.sut = null;
            }
            else
            {
                EffectKind kind = list2[num2++];
                // DrawCard swaps the BUP prefix added here for t() when it renders the banner
                // text.
                choice.B = LocalizedText.BUP() + GetEffectLabel(kind);
                // Skip builds no delegate. Instead sux turns the button into a lucky roll in
                // Update and changes its label in DrawCard.
                choice.sux = kind == EffectKind.Skip;
                // kind is declared inside the loop body, so each delegate keeps its own value
                // rather than the last one dealt.
                choice.sut = (choice.sux ? null : new Action(delegate
                {
                    ApplyEffectKind(kind, num);
                }));
            }
        }
    }

    /// <summary>
    /// Returns a localized label for each kind; any value outside the enum falls to BUX.
    /// </summary>
    private string GetEffectLabel(EffectKind plus)
    {
        string text;
        switch (plus)
        {
            case EffectKind.Heal:
                text = LocalizedText.BUp();
                break;
            case EffectKind.Haste:
                text = LocalizedText.BUQ();
                break;
            case EffectKind.Poison:
                text = LocalizedText.BUq();
                break;
            case EffectKind.Chill:
                text = LocalizedText.BUR();
                break;
            case EffectKind.Weaken:
                text = LocalizedText.BUr();
                break;
            case EffectKind.Stun:
                text = LocalizedText.BUS();
                break;
            case EffectKind.Bleed:
                text = LocalizedText.BUs();
                break;
            case EffectKind.Fear:
                text = LocalizedText.BUT();
                break;
            case EffectKind.Curse:
                text = LocalizedText.BUt();
                break;
            case EffectKind.Rage:
                text = LocalizedText.BUU();
                break;
            case EffectKind.Luck:
                text = LocalizedText.BUu();
                break;
            case EffectKind.Guard:
                text = LocalizedText.BUV();
                break;
            case EffectKind.Shield:
                text = LocalizedText.BUv();
                break;
            case EffectKind.Confuse:
                text = LocalizedText.BUW();
                break;
            case EffectKind.Skip:
                text = LocalizedText.BUw();
                break;
            default:
                text = LocalizedText.BUX();
                break;
        }
        return text;
    }

    /// <summary>
    /// Runs a dealt side effect against target num. Heal calls BoostSpeed, and Haste adds 3 to
    /// Level and logs a message. The rest go through ApplyCardEffect with amount 1, except Luck,
    /// which passes a random amount from 1 to int.MaxValue − 1. Skip has no case because
    /// AssignEffects never builds a delegate for it.
    /// </summary>
    private void ApplyEffectKind(EffectKind plus, int num)
    {
        switch (plus)
        {
            case EffectKind.Heal:
                MainGame.Instance().BoostSpeed(num);
                break;
            case EffectKind.Haste:
                MainGame.Instance().Level += 3;
                MainGame.Instance().Messages.Add(LocalizedText.BUx());
                MainGame.Instance().LogTimes.Add(0f);
                break;
            case EffectKind.Poison:
                ApplyCardEffect(LocalizedText.BBM(), 1, num);
                break;
            case EffectKind.Chill:
                ApplyCardEffect(LocalizedText.BBF(), 1, num);
                break;
            case EffectKind.Weaken:
                ApplyCardEffect(LocalizedText.BBe(), 1, num);
                break;
            case EffectKind.Stun:
                ApplyCardEffect(LocalizedText.BBG(), 1, num);
                break;
            case EffectKind.Bleed:
                ApplyCardEffect(LocalizedText.BBg(), 1, num);
                break;
            case EffectKind.Fear:
                ApplyCardEffect(LocalizedText.BBH(), 1, num);
                break;
            case EffectKind.Curse:
                ApplyCardEffect(LocalizedText.BBi(), 1, num);
                break;
            case EffectKind.Rage:
                ApplyCardEffect(LocalizedText.BBJ(), 1, num);
                break;
            case EffectKind.Luck:
                ApplyCardEffect(LocalizedText.BBj(), random.Next(1, int.MaxValue), num);
                break;
            case EffectKind.Guard:
                ApplyCardEffect(LocalizedText.BBk(), 1, num);
                break;
            case EffectKind.Shield:
                ApplyCardEffect(LocalizedText.BBl(), 1, num);
                break;
            case EffectKind.Confuse:
                ApplyCardEffect(LocalizedText.BBm(), 1, num);
                break;
        }
    }

    /// <summary>
    /// Halves the nce of one cell for target num. It marks num selected first, even if no cell
    /// matches, then takes the matching cell with the lowest mxv. The new value is nce / 2 but at
    /// least 1, and nothing changes unless it is smaller: 5 becomes 2, 2 becomes 1, and 1 stays 1.
    /// nbs and the myj texture follow the new value, and a message reports the old and new values.
    /// </summary>
    private void HalveTarget(int num)
    {
        MainGame game = MainGame.Instance();
        game.MarkSelected(num);
        List<GameContext> list = (from co in game.Cells.Values
                                  where co.W() && co.myh == LocalizedText.eV() && co.mxu == num
                                  orderby co.mxv
                                  select co).ToList();
        if (list.Count == 0)
        {
            return;
        }
        GameContext coroutine = list[0];
        int num2 = coroutine.nce;
        int num3 = Math.Max(1, num2 / 2);
        if (num3 >= num2)
        {
            return;
        }
        coroutine.nce = num3;
        coroutine.nbs = GetTargetValue(num3);
        coroutine.myj = ((num3 > 1) ? game.pixelTexture2.T() : game.pixelTexture2.s());
        game.Messages.Add($"{LocalizedText.BUY()}{num2}{LocalizedText.BgL()}{num3}{LocalizedText.BUy()}");
        game.LogTimes.Add(0f);
    }

    /// <summary>
    /// Linear in num on one of two scales. With an active battle and no loading screen it is 100 +
    /// 25(num − 1), which gives 125 for 2; otherwise it is 7 + 9(num − 1), which gives 16.
    /// </summary>
    private int GetTargetValue(int num)
    {
        if (MainGame.Instance().ActiveBattle != null && !MainGame.Instance().IsLoadingScreen())
        {
            return 100 + 25 * (num - 1);
        }
        return 7 + 9 * (num - 1);
    }

    /// <summary>
    /// m and n are the viewport width and height. uiScale is recomputed first because both layouts
    /// and every card helper read it; at 2560×1440 the raw 1.333 is clamped to 1.3. When
    /// IsWorldReady is true, the tarot layout draws everything and the classic layout below is
    /// skipped.
    /// </summary>
    public void Draw(SpriteBatch l, int m, int n)
    {
        if (!active) return;

        // Passed on as the time value for the sine-based pulses, bobbing and rays.
        float dt = (float)MainGame.Instance().Elapsed().TotalSeconds;
        uiScale = MathHelper.Clamp(Math.Min(m / REFERENCE_SCREEN_WIDTH, n / REFERENCE_SCREEN_HEIGHT), _scalingMin, 1.3f);

        if (MainGame.Instance().IsWorldReady())
        {
            DrawTarotLayout(l, m, n, dt);
            return;
        }

        // Starting size before the fit below; 1920×1080 gives 426×450.
        cardWidth = (int)(m / 4.5f);
        cardHeight = (int)(n / 2.4f);
        // The backdrop darkens toward 75 % as fadeAlpha reaches 1.
        l.Draw(pixel, new Rectangle(0, 0, m, n), Color.Black * (0.75f * fadeAlpha));

        // Each particle is drawn twice: a halo 4 px wider at 30 % strength, then the core, both
        // faded by fadeAlpha.
        foreach (K particle in particles)
        {
            float num = particle.A() * fadeAlpha * 0.6f;
            Color color = particle.svj * num;
            Rectangle destinationRectangle1 = new Rectangle((int)particle.svf.X - 2, (int)particle.svf.Y - 2, (int)particle.svg + 4, (int)particle.svg + 4);
            l.Draw(pixel, destinationRectangle1, color * 0.3f);
            Rectangle destinationRectangle2 = new Rectangle((int)particle.svf.X, (int)particle.svf.Y, (int)particle.svg, (int)particle.svg);
            l.Draw(pixel, destinationRectangle2, color);
        }
        float num1 = m * 0.6f;
        Rectangle destinationRectangle3 = new Rectangle((int)((m - num1) / 2f), 40, (int)num1, 3);
        l.Draw(pixel, destinationRectangle3, highlightColor * (0.6f * fadeAlpha));
        string text = LocalizedText.BUZ();
        float num2 = 2f * uiScale;
        Vector2 vector2_1 = font.MeasureString(text) * num2;
        Vector2 vector2_2 = new Vector2((m - vector2_1.X) / 2f, 55f);
        // Three offsets in each diagonal direction build a soft glow at 15 % before the shadow and
        // main text are drawn.
        for (int index = 3; index >= 1; --index)
        {
            Vector2 position = new Vector2(index, index);
            l.DrawString(font, text, vector2_2 - position, accentColor * (0.15f * fadeAlpha), 0.0f, Vector2.Zero, num2, SpriteEffects.None, 0.0f);
            l.DrawString(font, text, vector2_2 + position, accentColor * (0.15f * fadeAlpha), 0.0f, Vector2.Zero, num2, SpriteEffects.None, 0.0f);
        }
        l.DrawString(font, text, vector2_2 + new Vector2(3f, 3f), Color.Black * fadeAlpha, 0.0f, Vector2.Zero, num2, SpriteEffects.None, 0.0f);
        l.DrawString(font, text, vector2_2, highlightColor * fadeAlpha, 0.0f, Vector2.Zero, num2, SpriteEffects.None, 0.0f);
        Rectangle destinationRectangle4 = new Rectangle((int)((m - num1 * 0.4f) / 2f), (int)(vector2_2.Y + vector2_1.Y + 10f), (int)(num1 * 0.4f), 2);
        l.Draw(pixel, destinationRectangle4, highlightColor * (0.4f * fadeAlpha));

        // Card sizing
        int gap = (int)(60f * uiScale);
        // The row starts 24 × uiScale below the title and leaves 70 × uiScale free at the bottom.
        int rowTop = (int)(vector2_2.Y + vector2_1.Y + 24f * uiScale);
        int rowAvailableHeight = n - rowTop - (int)(70f * uiScale);
        int detailBand;

        // Card shape follows the a(0) texture. Width is capped so all cards and gaps fit within 80
        // × uiScale of side margin, and height follows the aspect. Up to three passes then shrink
        // the card until it and its detail band fit the row, recomputing DetailBandHeight each
        // time because it depends on cardWidth. A 426 px card has a band of 30 + 27 + 112 + 12 =
        // 181 with a banner; if the fit forces a height of 500 at aspect 0.75, the width drops to
        // 375 and the band to 164.
        Texture2D backForAspect = MainGame.Instance().pixelTexture2?.a(0);
        if (backForAspect != null && backForAspect.Height > 0)
        {
            float aspect = (float)backForAspect.Width / backForAspect.Height;
            int available = m - (int)(80f * uiScale) - (choices.Count - 1) * gap;
            cardWidth = Math.Min(cardWidth, Math.Max(1, available / Math.Max(1, choices.Count)));
            cardHeight = (int)(cardWidth / aspect);
            detailBand = DetailBandHeight();

            // Shrink until the card and its detail band fit the row
            for (int pass = 0; pass < 3; pass++)
            {
                int fit = rowAvailableHeight - detailBand;
                if (cardHeight <= fit || fit <= 0)
                {
                    break;
                }
                cardHeight = fit;
                cardWidth = (int)(cardHeight * aspect);
                detailBand = DetailBandHeight();
            }
        }
        else
        {
            // With no card texture, the height is capped by the room left after the band but never
            // goes below 200 × uiScale.
            detailBand = DetailBandHeight();
            cardHeight = Math.Min(cardHeight, Math.Max((int)(200f * uiScale), rowAvailableHeight - detailBand));
        }

        int totalWidth = choices.Count * cardWidth + (choices.Count - 1) * gap;
        int startX = (m - totalWidth) / 2;
        int footprint = cardHeight + detailBand;
        // The card-plus-band footprint is centred vertically in the row, or pinned to its top when
        // it doesn't fit.
        int startY = rowTop + Math.Max(0, (rowAvailableHeight - footprint) / 2);
        for (int index = 0; index < choices.Count; ++index)
        {
            Offer choice = choices[index];
            // Card index waits index × 0.12 s and then progresses over the rest of IntroDuration;
            // card 2 starts at 0.24 s and finishes at 0.6 s. EaseOutBack overshoots past 1, so the
            // 100 px drop briefly goes negative and the card rises above its rest position. Hover
            // then lifts it by up to 15 px.
            float num5 = index * 0.12f;
            float num6 = MathHelper.Clamp((introTimer - num5) / (IntroDuration - num5), 0.0f, 1f);
            float num7 = EaseOutBack(num6);
            int num8 = (int)((1f - num7) * 100f);
            float num9 = num7 * fadeAlpha;
            // Cards are spaced cardWidth + gap apart from a left edge that centres the whole row.
            int x = startX + index * (cardWidth + gap);
            int y = startY + num8;
            float num10 = hoverAmounts[index] * 15f;
            y -= (int)num10;
            Rectangle rectangle = new Rectangle(x, y, cardWidth, cardHeight);
            // Stores the card rectangle for Update's next hit test.
            choice.suu = rectangle;
            bool flag = index == hoverIndex;
            float num12 = hoverAmounts[index];
            DrawCard(l, rectangle, choice, flag, num12, num9, dt, index);
        }

        // The classic reroll button is a fixed 300×46 px, placed 14 px below the card footprint.
        // Its hover is compared with MouseInput.A().Position at draw time.
        if (rerollAvailable && !rerollUsed)
        {
            Texture2D texture2D = MainGame.Instance().pixelTexture2.A();
            int width = 300;
            int height1 = 46;
            rerollButton = new Rectangle((m - width) / 2, startY + footprint + 14, width, height1);
            bool flag = rerollButton.Contains(MouseInput.A().Position);
            Color color1 = new Color(185, 110, 255);
            l.Draw(texture2D, new Rectangle(rerollButton.X - 2, rerollButton.Y - 2, width + 4, height1 + 4), (flag ? Color.White : color1 * 0.8f) * (0.75f * fadeAlpha));
            l.Draw(texture2D, rerollButton, new Color(12, 10, 22) * (0.95f * fadeAlpha));
            string text1 = LocalizedText.BUz();
            Vector2 vector2_4 = font.MeasureString(text1) * 0.9f;
            l.DrawString(font, text1, new Vector2(rerollButton.X + (width - vector2_4.X) / 2f, rerollButton.Y + (height1 - vector2_4.Y) / 2f), (flag ? Color.White : color1) * fadeAlpha, 0.0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0.0f);
        }
        else
        {
            // An empty rectangle makes Update's Contains test fail once the button is gone.
            rerollButton = Rectangle.Empty;
        }

        // The countdown joins readDelay, formatted with DZ(), between two localized pieces.
        if (readDelay > 0f)
        {
            string text1 = LocalizedText.Bbc() + readDelay.ToString(LocalizedText.DZ()) + LocalizedText.IZ();
            Vector2 vector2_3 = font.MeasureString(text1);
            Vector2 position = new Vector2((m - vector2_3.X) / 2f, n - 80);
            l.DrawString(font, text1, position + new Vector2(2f, 2f), Color.Black * fadeAlpha, 0.0f, Vector2.Zero, 1f, SpriteEffects.None, 0.0f);
            l.DrawString(font, text1, position, Color.White * (0.7f * fadeAlpha), 0.0f, Vector2.Zero, 1f, SpriteEffects.None, 0.0f);
        }
    }

    /// <summary>
    /// Returns a larger copy of small icons so they stay blocky when drawn big. Sources up to 48 px
    /// wide are enlarged 6 times, those up to 96 px 3 times, and wider ones are used as they are.
    /// Each destination pixel copies source pixel (i / num, j / num): with num 3, destination row
    /// 4, column 7 reads source row 1, column 2. A 32 px icon becomes 192 px.
    /// </summary>
    private Texture2D GetUpscaled(Texture2D source)
    {
        if (source == null || source.IsDisposed)
        {
            return null;
        }
        // A cached texture is reused only while it exists and isn't disposed; otherwise a new copy
        // is built and replaces it.
        if (upscaledTextures.TryGetValue(source, out var value) && value != null && !value.IsDisposed)
        {
            return value;
        }
        Texture2D texture2D = source;
        int num = ((source.Width <= 48) ? 6 : ((source.Width <= 96) ? 3 : 1));
        if (num > 1)
        {
            try
            {
                int width = source.Width;
                int height = source.Height;
                Color[] array = new Color[width * height];
                source.GetData(array);
                Color[] array2 = new Color[width * num * height * num];
                for (int i = 0; i < height * num; i++)
                {
                    for (int j = 0; j < width * num; j++)
                    {
                        array2[i * width * num + j] = array[i / num * width + j / num];
                    }
                }
                texture2D = new Texture2D(source.GraphicsDevice, width * num, height * num);
                texture2D.SetData(array2);
            }
            catch
            {
                // If reading or creating the texture data throws, the source itself is cached, so
                // the enlargement is not tried again for it.
                texture2D = source;
            }
        }
        upscaledTextures[source] = texture2D;
        return texture2D;
    }

    /// <summary>
    /// Icon priority is a texture named by choice.C, then the IconOverrides entry for the title,
    /// then the offer's own sur texture. A lookup that returns null also falls back to sur, and the
    /// result is enlarged by GetUpscaled.
    /// </summary>
    private Texture2D GetCardIcon(Offer choice)
    {
        Texture2D texture = null;
        if (choice.C != null)
        {
            texture = MainGame.Instance().pixelTexture2?.B(choice.C);
        }
        else if (choice.sup != null && IconOverrides.TryGetValue(choice.sup, out string value))
        {
            texture = MainGame.Instance().pixelTexture2?.B(value);
        }
        return GetUpscaled(texture ?? choice.sur);
    }

    /// <summary>
    /// Returns 2 for J.B, 1 for J.a and 0 for everything else. The tarot card uses it to thicken
    /// its edge effects and to add hover sparks.
    /// </summary>
    private static int GetRarityRank(J rarity)
    {
        if (rarity == J.B)
        {
            return 2;
        }
        if (rarity == J.a)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Full-screen layout used when IsWorldReady is true. It draws a darker backdrop, then
    /// particles coloured gold for every fourth one and violet otherwise, then a header and a
    /// subtitle scaled to fit 80 px inside the width. All cards get one size and sit in a centred
    /// row. The bottom reserve is 112 × scale when the reroll button shows and 62 × scale when it
    /// doesn't.
    /// </summary>
    private void DrawTarotLayout(SpriteBatch batch, int m, int n, float time)
    {
        float num2 = uiScale;
        batch.Draw(pixel, new Rectangle(0, 0, m, n), Color.Black * (0.86f * fadeAlpha));
        for (int i = 0; i < particles.Count; i++)
        {
            K particle = particles[i];
            Color color = ((i % 4 == 0) ? Gold : Violet) * (particle.A() * fadeAlpha * 0.45f);
            batch.Draw(pixel, new Rectangle((int)particle.svf.X, (int)particle.svf.Y, (int)particle.svg, (int)particle.svg), color);
        }

        // Header
        float scale = 1.7f * num2;
        // The header is drawn three times, as a black shadow, a violet offset and a gold top
        // layer.
        Vector2 vector = font.MeasureString(LocalizedText.BuA()) * scale;
        Vector2 position = new Vector2((m - vector.X) / 2f, 30f * num2);
        batch.DrawString(font, LocalizedText.BuA(), position + new Vector2(3f, 3f), Color.Black * (0.7f * fadeAlpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        batch.DrawString(font, LocalizedText.BuA(), position + Vector2.One, Violet * (0.5f * fadeAlpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        batch.DrawString(font, LocalizedText.BuA(), position, Gold * fadeAlpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        float num4 = Math.Min(0.95f * num2, (m - 80f) / Math.Max(1f, font.MeasureString(LocalizedText.Bua()).X));
        Vector2 vector2 = font.MeasureString(LocalizedText.Bua()) * num4;
        float num5 = position.Y + vector.Y + 8f * num2;
        batch.DrawString(font, LocalizedText.Bua(), new Vector2((m - vector2.X) / 2f, num5), new Color(200, 190, 230) * (0.85f * fadeAlpha), 0f, Vector2.Zero, num4, SpriteEffects.None, 0f);

        int num6 = Math.Max(1, choices.Count);
        bool companionBurn = rerollAvailable && !rerollUsed;
        // Gaps shrink from 40 to 26 × scale when more than three cards are shown; side margins are
        // 70 × scale.
        int num7 = (int)((num6 > 3 ? 26 : 40) * num2);
        int num8 = (int)(70f * num2);
        int num9 = (int)(num5 + vector2.Y + 28f * num2);
        int num11 = (int)((companionBurn ? 112 : 62) * num2);

        // Card footprint with aspect-correct width
        Texture2D art = MainGame.Instance().pixelTexture2?.an() ?? MainGame.Instance().pixelTexture2?.A(0);
        // The aspect comes from the art texture, or 0.72 if there is none. Width is the smaller of
        // 480 × scale and an even share of the row. If the height then exceeds the room left,
        // which is at least 120 px, height is clamped and width recomputed. At 1920×1080 with four
        // cards, (1920 − 140 − 78) / 4 gives 425 wide and 590 tall at 0.72.
        float aspect = (art != null && art.Height > 0) ? (float)art.Width / art.Height : 0.72f;
        int cardSize = Math.Min((int)(480f * num2), (m - num8 * 2 - num7 * (num6 - 1)) / num6);
        int num13 = Math.Max(120, n - num9 - num11);
        int cardH = (int)(cardSize / aspect);
        if (cardH > num13)
        {
            cardH = num13;
            cardSize = (int)(cardH * aspect);
        }

        int num14 = num6 * cardSize + (num6 - 1) * num7;
        int num15 = (m - num14) / 2;
        int num16 = num9 + Math.Max(0, (num13 - cardH) / 2);

        for (int j = 0; j < choices.Count; j++)
        {
            Offer choice = choices[j];
            float num17 = j * 0.12f;
            float num18 = MathHelper.Clamp((introTimer - num17) / (IntroDuration - num17), 0f, 1f);
            num18 = EaseOutBack(num18);
            float num19 = hoverAmounts[j];
            // The intro adds up to 110 px of drop, and hover lifts the card by up to 14 × scale.
            int footprintY = num16 + (int)((1f - num18) * 110f) - (int)(num19 * 14f * num2);
            Rectangle region = new Rectangle(num15 + j * (cardSize + num7), footprintY, cardSize, cardH);
            // The hit area is the union of the lifted card and its rest position, so the cursor
            // stays inside while a hovered card rises. suv is cleared because this layout has no
            // separate button, and clicks go through the card-body path in Update.
            choice.suu = Rectangle.Union(region, new Rectangle(region.X, num16, cardSize, cardH));
            choice.suv = Rectangle.Empty;
            // EaseOutBack can exceed 1, so the progress is clamped before it becomes an alpha.
            DrawTarotCard(batch, region, choice, num19, MathHelper.Clamp(num18, 0f, 1f) * fadeAlpha, time, j);
        }

        // Reroll button
        if (companionBurn)
        {
            // Unlike the classic layout, this button scales with uiScale and its label is fitted
            // to the button width less padding.
            int burnW = (int)(320f * num2);
            int burnH = (int)(46f * num2);
            rerollButton = new Rectangle((m - burnW) / 2, num16 + cardH + (int)(26f * num2), burnW, burnH);
            bool burnHot = rerollButton.Contains(MouseInput.A().Position);
            Rectangle g = rerollButton;
            g.Inflate(2, 2);
            batch.Draw(pixel, g, (burnHot ? Color.White : Violet * 0.8f) * (0.75f * fadeAlpha));
            batch.Draw(pixel, rerollButton, DarkBackground * (0.95f * fadeAlpha));
            float burnScale = FitScale(LocalizedText.BuB(), 0.9f * num2, burnW - (int)(24f * num2));
            Vector2 burnLabel = font.MeasureString(LocalizedText.BuB()) * burnScale;
            batch.DrawString(font, LocalizedText.BuB(), new Vector2(rerollButton.X + (burnW - burnLabel.X) / 2f, rerollButton.Y + (burnH - burnLabel.Y) / 2f), (burnHot ? Color.White : Violet) * fadeAlpha, 0f, Vector2.Zero, burnScale, SpriteEffects.None, 0f);
        }
        else
        {
            rerollButton = Rectangle.Empty;
        }

        // Shows the same readDelay countdown as the classic layout, but with the Bub prefix and at
        // a scaled size near the bottom edge.
        if (readDelay > 0f)
        {
            string text = LocalizedText.Bub() + readDelay.ToString(LocalizedText.DZ()) + LocalizedText.IZ();
            float readScale = 0.9f * num2;
            Vector2 tVec = font.MeasureString(text) * readScale;
            Vector2 position1 = new Vector2((m - tVec.X) / 2f, n - tVec.Y - 14f * num2);
            batch.DrawString(font, text, position1 + new Vector2(2f, 2f), Color.Black * fadeAlpha, 0.0f, Vector2.Zero, readScale, SpriteEffects.None, 0.0f);
            batch.DrawString(font, text, position1, Color.White * (0.7f * fadeAlpha), 0.0f, Vector2.Zero, readScale, SpriteEffects.None, 0.0f);
        }
    }

    /// <summary>
    /// Draws one tarot card. The colour is svb when set, otherwise the style's Main, and its light
    /// and dark variants are 55 % blends toward white and black. A pulse between 0 and 1 drives
    /// glow layers inflated by 16, 10, 6 and 4 px that brighten with hover. The art, frame, tag,
    /// icon, title, body, optional panel and hover button are drawn on top in that order.
    /// </summary>
    private void DrawTarotCard(SpriteBatch batch, Rectangle bounds, Offer choice, float hover, float alpha, float time, int index)
    {
        // Skips cards that are still nearly invisible early in the intro or fade.
        if (alpha <= 0.01f)
        {
            return;
        }

        float num3 = uiScale;

        var style = GetRarityStyle(choice.suw);
        int num4 = GetRarityRank(choice.suw);
        Color cColor = choice.svb ?? style.Main;
        Color cColorHighlightened = Color.Lerp(cColor, Color.White, 0.55f);
        Color cColorLowered = Color.Lerp(cColor, Color.Black, 0.55f);
        float num7 = 0.5f + 0.5f * MathF.Sin(time * 2.5f + index);
        Texture2D texture2D = pixel;

        Rectangle destinationRectangle6 = bounds;
        destinationRectangle6.Inflate(16, 16);
        batch.Draw(texture2D, destinationRectangle6, cColor * ((0.03f + 0.05f * hover + 0.015f * num7) * alpha));
        Rectangle destinationRectangle7 = bounds;
        destinationRectangle7.Inflate(10, 10);
        batch.Draw(texture2D, destinationRectangle7, cColor * ((0.07f + 0.1f * hover + 0.03f * num7) * alpha));
        Rectangle destinationRectangle8 = bounds;
        destinationRectangle8.Inflate(6, 6);
        batch.Draw(texture2D, destinationRectangle8, cColor * ((0.17f + 0.3f * hover + 0.06f * num7) * alpha));
        Rectangle destinationRectangle9 = bounds;
        destinationRectangle9.Inflate(4, 4);
        batch.Draw(texture2D, destinationRectangle9, Color.Lerp(cColor * 0.8f, Color.White, 0.2f * hover) * (0.95f * alpha));
        batch.Draw(texture2D, new Rectangle(destinationRectangle9.X, destinationRectangle9.Y, destinationRectangle9.Width, 1), cColorHighlightened * (0.9f * alpha));
        batch.Draw(texture2D, new Rectangle(destinationRectangle9.X, destinationRectangle9.Y, 1, destinationRectangle9.Height), cColorHighlightened * (0.9f * alpha));
        batch.Draw(texture2D, new Rectangle(destinationRectangle9.X, destinationRectangle9.Bottom - 1, destinationRectangle9.Width, 1), cColorLowered * (0.9f * alpha));
        batch.Draw(texture2D, new Rectangle(destinationRectangle9.Right - 1, destinationRectangle9.Y, 1, destinationRectangle9.Height), cColorLowered * (0.9f * alpha));

        // Card art
        Texture2D artOverride = MainGame.Instance().pixelTexture2?.an();
        // Without an override, cards cycle through three backs by index. The art is cropped to the
        // card's aspect: wider art keeps a centred strip, and taller art keeps its bottom part.
        // For 600×800 art on a 0.72 card, the art's 0.75 ratio is wider, so a 576 px strip
        // starting at x 12 is used.
        Texture2D art = artOverride ?? MainGame.Instance().pixelTexture2?.A(index % 3);
        if (art != null)
        {
            float num8 = (float)bounds.Width / bounds.Height;
            Rectangle rectangle;
            if ((float)art.Width / art.Height > num8)
            {
                int num9 = Math.Max(1, (int)(art.Height * num8));
                rectangle = new Rectangle((art.Width - num9) / 2, 0, num9, art.Height);
            }
            else
            {
                int num10 = Math.Max(1, (int)(art.Width / num8));
                rectangle = new Rectangle(0, art.Height - num10, art.Width, num10);
            }
            batch.Draw(art, bounds, rectangle, Color.White * (0.95f * alpha));
            // Art without an override is darkened more (0.46 against 0.3) and tinted less (0.07
            // against 0.13).
            batch.Draw(texture2D, bounds, Color.Black * (((artOverride != null) ? 0.3f : 0.46f) * alpha));
            batch.Draw(texture2D, bounds, cColor * (((artOverride != null) ? 0.13f : 0.07f) * alpha));
            int fadeTop = bounds.Y + (int)(bounds.Height * 0.34f);
            CardPainter.A(batch, texture2D, new Rectangle(bounds.X, fadeTop, bounds.Width, bounds.Bottom - fadeTop), Color.Transparent, Color.Black * 0.66f, alpha);
        }
        else
        {
            CardPainter.A(batch, texture2D, bounds, Color.Lerp(DarkBackground, cColor, 0.3f), DarkBackground, alpha * 0.98f);
            CardPainter.A(batch, texture2D, bounds, Color.White * (0.025f * alpha), 18);
        }

        // Plating and corner screws
        CardPainter.A(batch, texture2D, bounds, alpha);
        Rectangle destinationRectangle10 = bounds;
        destinationRectangle10.Inflate(-5, -5);
        CardPainter.A(batch, texture2D, destinationRectangle10, 1, cColorHighlightened * (0.3f * alpha));
        // The inner rectangle is inset 5 px, and the count passed here grows with rank: 8, 11 or
        // 14.
        CardPainter.a(batch, texture2D, destinationRectangle10, cColor * (0.55f * alpha), 8 + num4 * 3);
        CardPainter.A(batch, texture2D, bounds, 18, 2, cColorHighlightened * alpha);
        CardPainter.A(batch, texture2D, new Point(bounds.X, bounds.Y), 6, cColor * alpha, Color.White * (0.8f * alpha));
        CardPainter.A(batch, texture2D, new Point(bounds.Right, bounds.Y), 6, cColor * alpha, Color.White * (0.8f * alpha));
        CardPainter.A(batch, texture2D, new Point(bounds.X, bounds.Bottom), 6, cColor * alpha, Color.White * (0.8f * alpha));
        CardPainter.A(batch, texture2D, new Point(bounds.Right, bounds.Bottom), 6, cColor * alpha, Color.White * (0.8f * alpha));
        batch.Draw(texture2D, new Rectangle(bounds.X + 1, bounds.Y + 1, bounds.Width - 2, 3), cColor * (0.7f * alpha));
        batch.Draw(texture2D, new Rectangle(bounds.X + bounds.Width / 4, bounds.Y + 2, bounds.Width / 2, 1), Color.White * (0.5f * alpha));

        // Padding is 7.5 % of the card width but at least 8 px; text must fit the width less twice
        // that.
        int padding = Math.Max(8, (int)(bounds.Width * 0.075f));
        int textWidth = bounds.Width - padding * 2;

        // Type tag at the top
        string tag = choice.c ?? style.Label + LocalizedText.BuC();
        // choice.c, when set, replaces the default tag built from the style label and BuC. The
        // tag's scale is fitted to 72 % of the card width.
        float num11 = FitScale(tag, 0.74f * num3, (int)(bounds.Width * 0.72f));
        Vector2 vector2 = font.MeasureString(tag) * num11;
        Rectangle destinationRectangle12 = new Rectangle(bounds.Center.X - (int)(vector2.X / 2f) - (int)(22f * num3), bounds.Y + (int)(bounds.Height * 0.038f), (int)vector2.X + (int)(44f * num3), (int)vector2.Y + (int)(10f * num3));
        CardPainter.A(batch, texture2D, destinationRectangle12, Color.Lerp(DarkBackground, cColor, 0.34f) * (0.96f * alpha), cColorHighlightened * alpha);
        Vector2 vector3 = new Vector2(MathF.Round(destinationRectangle12.Center.X - vector2.X / 2f), MathF.Round(destinationRectangle12.Center.Y - vector2.Y / 2f));
        batch.DrawString(font, tag, vector3 + Vector2.One, Color.Black * alpha, 0f, Vector2.Zero, num11, SpriteEffects.None, 0f);
        batch.DrawString(font, tag, vector3, cColorHighlightened * alpha, 0f, Vector2.Zero, num11, SpriteEffects.None, 0f);

        // Icon on a centered pedestal
        int iconSize = (int)MathF.Min(bounds.Width * 0.38f, bounds.Height * 0.225f);
        // The icon is the smaller of 38 % of the width and 22.5 % of the height. It sits on a
        // pedestal whose radius is 0.86 times that size, placed below the tag, and it bobs by up
        // to 3 × scale px.
        int pedestalRadius = (int)(iconSize * 0.86f);
        Point spriteCenter = new Point(bounds.Center.X, destinationRectangle12.Bottom + pedestalRadius + (int)(16f * num3));
        CardPainter.A(batch, texture2D, spriteCenter.ToVector2(), destinationRectangle10, cColor, alpha, time, index, hover);
        CardPainter.A(batch, texture2D, spriteCenter, pedestalRadius + (int)(12f * num3), cColor * ((0.16f + 0.2f * hover + 0.06f * num7) * alpha), Color.Transparent);
        CardPainter.A(batch, texture2D, spriteCenter, pedestalRadius + 3, cColorHighlightened * (0.95f * alpha), cColorHighlightened * (0.95f * alpha));
        CardPainter.A(batch, texture2D, spriteCenter, pedestalRadius, Color.Lerp(DarkBackground, cColor, 0.16f) * alpha, Color.Lerp(DarkBackground, cColor, 0.16f) * alpha);
        Texture2D icon = GetCardIcon(choice);
        if (icon != null)
        {
            int bob = (int)(MathF.Sin(time * 1.6f + index * 1.3f) * 3f * num3);
            Rectangle rectangle2 = new Rectangle(spriteCenter.X - iconSize / 2, spriteCenter.Y - iconSize / 2 + bob, iconSize, iconSize);
            Rectangle destinationRectangle13 = rectangle2;
            destinationRectangle13.Inflate(4, 4);
            batch.Draw(texture2D, new Rectangle(destinationRectangle13.X + 4, destinationRectangle13.Y + 6, destinationRectangle13.Width, destinationRectangle13.Height), Color.Black * (0.5f * alpha));
            batch.Draw(texture2D, destinationRectangle13, cColorHighlightened * alpha);
            Rectangle destinationRectangle14 = rectangle2;
            destinationRectangle14.Inflate(2, 2);
            batch.Draw(texture2D, destinationRectangle14, DarkBackground * alpha);
            batch.Draw(icon, rectangle2, Color.White * alpha);
            batch.Draw(texture2D, new Rectangle(rectangle2.X, rectangle2.Y, rectangle2.Width, Math.Max(1, rectangle2.Height / 3)), Color.White * (0.05f * alpha));
        }

        // Title
        string title = choice.sup ?? string.Empty;
        // The title starts at 1.45 × uiScale and shrinks only as far as needed to fit textWidth.
        float num12 = FitScale(title, 1.45f * num3, textWidth);
        Vector2 vector4 = font.MeasureString(title) * num12;
        Vector2 vector5 = new Vector2(MathF.Round(bounds.Center.X - vector4.X / 2f), spriteCenter.Y + pedestalRadius + (int)(18f * num3));
        CardPainter.A(batch, font, title, vector5, num12, Color.Lerp(Color.White, cColorHighlightened, hover) * alpha, Color.Black * (0.85f * alpha));

        // Divider
        int dividerY = (int)(vector5.Y + vector4.Y + 8f * num3);
        int dividerWidth = (int)(textWidth * 0.72f);
        batch.Draw(texture2D, new Rectangle(bounds.Center.X - dividerWidth / 2, dividerY, dividerWidth, Math.Max(1, (int)(2f * num3))), cColor * (0.55f * alpha));
        CardPainter.A(batch, texture2D, new Point(bounds.Center.X, dividerY), Math.Max(3, (int)(5f * num3)), cColorHighlightened * alpha, Color.White * alpha);

        // Card body
        string fullText = choice.suq ?? string.Empty;
        // Body text comes from suq unless b holds a saved base. When suq contains the BUl
        // separator, the part before it is the body (unless b is set) and the part after it fills
        // a panel headed BkZ, unless D already supplies a header. If q() appears after the first
        // character of that tail, the text before it becomes the panel title and the panel text
        // starts two characters after the match.
        string text = choice.b ?? fullText;
        string text2 = choice.D;
        string text3 = choice.d;
        string text4 = choice.E;
        // The panel is coloured svc when D is set and Crimson otherwise.
        Color color = ((choice.D != null) ? choice.svc : Crimson);
        int num13 = fullText.IndexOf(LocalizedText.BUl(), StringComparison.Ordinal);
        if (num13 >= 0)
        {
            if (choice.b == null)
            {
                text = fullText[..num13];
            }
            if (text2 == null)
            {
                string text5 = fullText[(num13 + LocalizedText.BUl().Length)..].Trim();
                text2 = LocalizedText.BkZ();
                text4 = text5;
                int num14 = text5.IndexOf(LocalizedText.q(), StringComparison.Ordinal);
                if (num14 > 0)
                {
                    text3 = text5[..num14];
                    text4 = text5[(num14 + 2)..];
                }
            }
        }
        text = text.Replace('\n', ' ');
        int num15 = 0;
        // When svd is zero or more, tier progress and an optional tier bonus line are drawn under
        // the divider in that tier's colour. num15 records their height so the body starts below
        // them.
        string text6 = ((choice.svd >= 0) ? UpgradeCatalog.DescribeTierProgress(choice.svd) : null);
        if (text6 != null)
        {
            Color color2 = UpgradeCatalog.TierColors[choice.svd];
            float num16 = FitScale(text6, 0.7f * num3, textWidth);
            Vector2 vector6 = font.MeasureString(text6) * num16;
            Vector2 vector7 = new Vector2(MathF.Round(bounds.Center.X - vector6.X / 2f), dividerY + (int)(10f * num3));
            batch.DrawString(font, text6, vector7 + Vector2.One, Color.Black * alpha, 0f, Vector2.Zero, num16, SpriteEffects.None, 0f);
            batch.DrawString(font, text6, vector7, Color.Lerp(color2, Color.White, 0.25f) * alpha, 0f, Vector2.Zero, num16, SpriteEffects.None, 0f);
            num15 = (int)(vector6.Y + 6f * num3);
            string tierBonus = UpgradeCatalog.DescribeTierBonus(choice.svd);
            if (tierBonus != null)
            {
                float num17 = FitScale(tierBonus, 0.72f * num3, textWidth);
                Vector2 vector8 = font.MeasureString(tierBonus) * num17;
                Vector2 vector9 = new Vector2(MathF.Round(bounds.Center.X - vector8.X / 2f), vector7.Y + vector6.Y + 2f * num3);
                batch.DrawString(font, tierBonus, vector9 + Vector2.One, Color.Black * alpha, 0f, Vector2.Zero, num17, SpriteEffects.None, 0f);
                batch.DrawString(font, tierBonus, vector9, Color.Lerp(color2, Color.White, 0.6f) * alpha, 0f, Vector2.Zero, num17, SpriteEffects.None, 0f);
                num15 += (int)(vector8.Y + 2f * num3);
            }
        }
        // The body ends 5.5 % of the height above the card's bottom. A panel moves that limit up
        // to 8 × scale above its header badge.
        int bodyBottom = bounds.Bottom - (int)(bounds.Height * 0.055f);
        if (text2 != null)
        {
            if (text4 == null)
            {
                text4 = string.Empty;
            }
            if (text4.Length > 0)
            {
                // Only the first character of the panel text is upper-cased.
                char first = char.ToUpperInvariant(text4[0]);
                text4 = first + text4.Substring(1);
            }
            Color panelBase = new Color(14, 6, 14);
            int panelTextWidth = textWidth - (int)(16f * num3);
            float num18 = ((text3 != null) ? FitScale(text3, 1.02f * num3, panelTextWidth) : 0f);
            float num19 = ((text3 != null) ? (font.LineSpacing * num18) : 0f);
            float num20 = 0.9f * num3;
            List<string> list = WrapText(text4, num20, panelTextWidth);
            // Shrinks the panel text by 0.04 at a time until it fits in three lines or the scale
            // reaches half of uiScale.
            while (num20 > 0.5f * num3 && list.Count > 3)
            {
                num20 -= 0.04f;
                list = WrapText(text4, num20, panelTextWidth);
            }
            float num21 = font.LineSpacing * num20;
            // Panel height is the top padding, the title line and its gap when a title exists, the
            // wrapped lines, and the bottom padding. The panel sits on bodyBottom and grows
            // upward.
            int num22 = (int)(16f * num3 + num19 + ((text3 != null) ? (3f * num3) : 0f) + list.Count * num21 + 10f * num3);
            Rectangle destinationRectangle17 = new Rectangle(bounds.X + padding / 2, bodyBottom - num22, bounds.Width - padding, num22);
            CardPainter.A(batch, texture2D, destinationRectangle17, Color.Lerp(panelBase, color, 0.3f), Color.Lerp(panelBase, color, 0.08f), alpha * 0.94f);
            CardPainter.A(batch, texture2D, destinationRectangle17, 1, color * (0.65f * alpha));
            batch.Draw(texture2D, new Rectangle(destinationRectangle17.X, destinationRectangle17.Y, destinationRectangle17.Width, Math.Max(1, (int)(2f * num3))), color * (0.9f * alpha));
            float num23 = 0.68f * num3;
            Vector2 vector10 = font.MeasureString(text2) * num23;
            Rectangle destinationRectangle18 = new Rectangle(destinationRectangle17.Center.X - (int)(vector10.X / 2f) - (int)(14f * num3), destinationRectangle17.Y - (int)(vector10.Y / 2f) - (int)(3f * num3), (int)vector10.X + (int)(28f * num3), (int)vector10.Y + (int)(6f * num3));
            CardPainter.A(batch, texture2D, destinationRectangle18, Color.Lerp(panelBase, color, 0.16f) * alpha, color * alpha);
            batch.DrawString(font, text2, new Vector2(MathF.Round(destinationRectangle18.Center.X - vector10.X / 2f), MathF.Round(destinationRectangle18.Center.Y - vector10.Y / 2f)), Color.Lerp(color, Color.White, 0.45f) * alpha, 0f, Vector2.Zero, num23, SpriteEffects.None, 0f);
            float num24 = destinationRectangle17.Y + 14f * num3;
            if (text3 != null)
            {
                Vector2 vector11 = font.MeasureString(text3) * num18;
                Vector2 vector12 = new Vector2(MathF.Round(destinationRectangle17.Center.X - vector11.X / 2f), MathF.Round(num24));
                batch.DrawString(font, text3, vector12 + Vector2.One, Color.Black * alpha, 0f, Vector2.Zero, num18, SpriteEffects.None, 0f);
                batch.DrawString(font, text3, vector12, Color.Lerp(color, Color.White, 0.25f) * alpha, 0f, Vector2.Zero, num18, SpriteEffects.None, 0f);
                num24 += num19 + 3f * num3;
            }
            foreach (string text7 in list)
            {
                Vector2 vector13 = font.MeasureString(text7) * num20;
                Vector2 vector14 = new Vector2(MathF.Round(destinationRectangle17.Center.X - vector13.X / 2f), MathF.Round(num24));
                batch.DrawString(font, text7, vector14 + Vector2.One, Color.Black * alpha, 0f, Vector2.Zero, num20, SpriteEffects.None, 0f);
                batch.DrawString(font, text7, vector14, new Color(246, 236, 240) * alpha, 0f, Vector2.Zero, num20, SpriteEffects.None, 0f);
                num24 += num21;
            }
            bodyBottom = destinationRectangle18.Y - (int)(8f * num3);
        }
        // The body fills the space from below the divider and tier lines down to bodyBottom. Its
        // scale starts at 1.18 × uiScale and drops by 0.04 while the lines, at 1.08 spacing, are
        // taller than that space, stopping at half of uiScale; the block is then centred
        // vertically. With a 20 px line at scale 1.18, six lines need 6 × 20 × 1.18 × 1.08 ≈ 153
        // px.
        int num25 = dividerY + (int)(14f * num3) + num15;
        int num26 = Math.Max(0, bodyBottom - num25);
        float num27 = 1.18f * num3;
        List<string> list2 = WrapText(text, num27, textWidth);
        while (num27 > 0.5f * num3 && list2.Count * font.LineSpacing * num27 * 1.08f > num26)
        {
            num27 -= 0.04f;
            list2 = WrapText(text, num27, textWidth);
        }
        float num29 = font.LineSpacing * num27 * 1.08f;
        float num30 = num25 + Math.Max(0f, (num26 - list2.Count * num29) / 2f);
        foreach (string text8 in list2)
        {
            Vector2 vector15 = font.MeasureString(text8) * num27;
            Vector2 vector16 = new Vector2(MathF.Round(bounds.Center.X - vector15.X / 2f), MathF.Round(num30));
            batch.DrawString(font, text8, vector16 + new Vector2(1f, 2f), Color.Black * (0.9f * alpha), 0f, Vector2.Zero, num27, SpriteEffects.None, 0f);
            batch.DrawString(font, text8, vector16, new Color(234, 230, 248) * alpha, 0f, Vector2.Zero, num27, SpriteEffects.None, 0f);
            num30 += num29;
        }

        // Edge effects and action button
        CardPainter.A(batch, texture2D, bounds, cColor, time, index, 8 + num4 * 4, alpha);
        CardPainter.A(batch, texture2D, bounds, time + index * 0.9f, alpha * (0.5f + 0.5f * hover));
        // Sparks appear only above half hover. Integer division makes 1 + rank / 2 equal 1 for
        // ranks 0 and 1 and 2 for rank 2.
        int num31 = ((hover > 0.5f) ? (1 + num4 / 2) : 0);
        if (num31 > 0)
        {
            CardPainter.a(batch, texture2D, bounds, Color.Lerp(cColor, Color.White, 0.45f), time, index, num31, alpha);
        }
        // The action label appears on hover only after readDelay has run out, and is chosen by
        // sva; variants without a case use BuF.
        if (hover > 0.5f && readDelay <= 0f)
        {
            string text9;
            switch (choice.sva)
            {
                case Variant.Option1:
                    text9 = LocalizedText.Buc();
                    break;
                case Variant.Option2:
                    text9 = LocalizedText.BuD();
                    break;
                case Variant.Option4:
                    text9 = LocalizedText.Bud();
                    break;
                case Variant.Option6:
                    text9 = LocalizedText.BuE();
                    break;
                case Variant.Option7:
                    text9 = LocalizedText.Bue();
                    break;
                default:
                    text9 = LocalizedText.BuF();
                    break;
            }
            string text10 = text9;
            float num32 = FitScale(text10, 0.82f * num3, textWidth);
            Vector2 vector17 = font.MeasureString(text10) * num32;
            Rectangle destinationRectangle19 = new Rectangle(bounds.Center.X - (int)(vector17.X / 2f) - (int)(14f * num3), bounds.Bottom - (int)(vector17.Y / 2f) - (int)(5f * num3), (int)vector17.X + (int)(28f * num3), (int)vector17.Y + (int)(10f * num3));
            batch.Draw(texture2D, destinationRectangle19, cColor * (0.95f * alpha * hover));
            CardPainter.A(batch, texture2D, destinationRectangle19, 1, Color.White * (0.85f * alpha * hover));
            batch.DrawString(font, text10, new Vector2(MathF.Round(destinationRectangle19.Center.X - vector17.X / 2f), MathF.Round(destinationRectangle19.Center.Y - vector17.Y / 2f)), Color.Black * (0.92f * alpha * hover), 0f, Vector2.Zero, num32, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// Gap between a classic card and its banner or button.
    /// </summary>
    private int ButtonGap()
    {
        return (int)(30f * uiScale);
    }

    /// <summary>
    /// With a banner texture, the button height is the banner's 77.5 % inner band, at least 56 ×
    /// uiScale; otherwise it is a flat 84 × uiScale. It reads cardWidth, so the card size must
    /// already be set.
    /// </summary>
    private int ButtonHeight()
    {
        if (MainGame.Instance().pixelTexture2?.aL() != null)
        {
            return Math.Max((int)(56f * uiScale), (int)(cardWidth / BannerAspect * 0.77500004f));
        }
        return (int)(84f * uiScale);
    }

    private int BannerOffset()
    {
        if (MainGame.Instance().pixelTexture2?.aL() != null)
        {
            return (int)(cardWidth / BannerAspect * BannerTopRatio);
        }
        return 0;
    }

    /// <summary>
    /// Total space reserved under each classic card: the gap, the banner top, the button and a 12 ×
    /// uiScale margin. Draw recomputes it after each change to cardWidth.
    /// </summary>
    private int DetailBandHeight()
    {
        return ButtonGap() + BannerOffset() + ButtonHeight() + (int)(12f * uiScale);
    }

    /// <summary>
    /// Draws one classic card. If a frame texture exists for the offer's value, it is drawn and the
    /// content area is inset to its window; otherwise a pulsing border and a plain panel are drawn.
    /// The label, optional portrait, title, divider and wrapped description are laid out and
    /// centred vertically. A banner or button appears below the card only when B holds text, and
    /// drawing it sets suv for Update.
    /// </summary>
    private void DrawCard(SpriteBatch batch, Rectangle bounds, Offer choice, bool hovered, float hover, float alpha, float time, int index)
    {
        var style = GetRarityStyle(choice.suw);
        Texture2D frame = MainGame.Instance().pixelTexture2?.a((int)choice.suw);

        // Renders background
        if (frame != null)
        {
            float num5 = 0.86f + 0.14f * hover;
            batch.Draw(frame, bounds, Color.White * (num5 * alpha));
        }
        else
        {
            int num6 = Math.Max(2, (int)(3f * uiScale));
            // The pulse swings between 1 − 2 × swing and 1, so between 0.1 and 1 for J.B and
            // between 0.4 and 1 otherwise.
            float swing = ((choice.suw == J.B) ? 0.45f : 0.3f);
            float wave = 1f - swing + swing * (float)Math.Sin(time * 3f + index);
            Color borderColor = (hovered ? style.Bright : Color.Lerp(style.Main * 0.55f, style.Light, wave));
            Rectangle outer = new Rectangle(bounds.X - num6, bounds.Y - num6, bounds.Width + num6 * 2, bounds.Height + num6 * 2);
            batch.Draw(pixel, outer, borderColor * (0.85f * alpha));
            batch.Draw(pixel, bounds, panelColor * alpha);
            Rectangle topThird = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / 3);
            batch.Draw(pixel, topThird, Color.White * (0.03f * alpha));
        }
        // Framed cards inset their content by 10.5 % across and 12.5 % down, keeping 79 % × 75 %
        // of the card.
        Rectangle content = ((frame != null) ? new Rectangle(bounds.X + (int)(bounds.Width * 0.105f), bounds.Y + (int)(bounds.Height * 0.125f), (int)(bounds.Width * 0.79f), (int)(bounds.Height * 0.75f)) : bounds);
        int margin = (int)(10f * uiScale);
        int textWidth = content.Width - margin * 2;
        float num7 = 0.72f * uiScale;
        // With a frame, the label scale is capped so the widest of the three labels fits 32 % of
        // the card, which keeps every card's label the same size.
        if (frame != null)
        {
            float num9 = 0f;
            foreach (J rarity in new[] { J.A, J.a, J.B })
            {
                num9 = Math.Max(num9, font.MeasureString(GetRarityStyle(rarity).Label).X);
            }
            if (num9 > 0f)
            {
                num7 = Math.Min(num7, bounds.Width * 0.32f / num9);
            }
        }
        Vector2 vector3 = font.MeasureString(style.Label) * num7;
        float labelY = ((frame != null) ? (bounds.Y + bounds.Height * 0.085f - vector3.Y / 2f) : (bounds.Y + 8f * uiScale));
        Vector2 vector4 = new Vector2(bounds.Center.X - vector3.X / 2f, labelY);
        Vector2 vector5 = new Vector2((float)Math.Round(vector4.X), (float)Math.Round(vector4.Y));
        batch.DrawString(font, style.Label, vector5 + new Vector2(1f, 1f), Color.Black * alpha, 0f, Vector2.Zero, num7, SpriteEffects.None, 0f);
        DrawBoldString(batch, style.Label, vector5, style.Bright * alpha, num7, 1);

        int portraitSize = ((choice.sur != null) ? ((int)(64f * uiScale)) : 0);
        int portraitMargin = ((choice.sur != null) ? ((int)(10f * uiScale)) : 0);
        float num12 = FitScale(choice.sup, 1.1f * uiScale, textWidth);
        Vector2 nameSize = font.MeasureString(choice.sup) * num12;
        int gapAfterName = (int)(8f * uiScale);
        int dividerHeight = Math.Max(1, (int)(2f * uiScale));
        int bodyGap = (int)(14f * uiScale);
        int num16 = (int)(28f * uiScale);
        int num17 = content.Height - num16;
        float num18 = 0.9f * uiScale;
        List<string> list = WrapText(choice.suq, num18, textWidth);
        // Shrinks the description by 0.05 at a time until the header and body fit the content
        // height less 28 × uiScale, stopping at 0.45.
        while (num18 > 0.45f && HeaderHeight() + BodyHeight(num18, list.Count) > num17)
        {
            num18 -= 0.05f;
            list = WrapText(choice.suq, num18, textWidth);
        }
        int num19 = HeaderHeight() + BodyHeight(num18, list.Count);
        // The block is centred in the content area. Rays start from the portrait's centre when
        // there is a portrait, and from the block's top otherwise.
        int num20 = content.Y + Math.Max(0, (num17 - num19) / 2);
        Vector2 vector8 = new Vector2(bounds.Center.X, (choice.sur != null) ? (num20 + portraitSize / 2f) : num20);
        DrawRays(batch, vector8, content, style.Main, alpha, time, index, hover);
        int num21 = num20;
        if (choice.sur != null)
        {
            Rectangle destinationRectangle = new Rectangle(bounds.Center.X - portraitSize / 2, num20, portraitSize, portraitSize);
            int border = Math.Max(1, (int)(3f * uiScale));
            Rectangle borderRect = new Rectangle(destinationRectangle.X - border, destinationRectangle.Y - border, destinationRectangle.Width + border * 2, destinationRectangle.Height + border * 2);
            batch.Draw(pixel, borderRect, style.Light * (0.6f * alpha));
            batch.Draw(pixel, destinationRectangle, panelColor * alpha);
            batch.Draw(choice.sur, destinationRectangle, Color.White * alpha);
            num21 = destinationRectangle.Bottom + portraitMargin;
        }
        Vector2 vector9 = new Vector2(bounds.Center.X - nameSize.X / 2f, num21);
        batch.DrawString(font, choice.sup, vector9 + new Vector2(2f, 2f), Color.Black * alpha, 0f, Vector2.Zero, num12, SpriteEffects.None, 0f);
        batch.DrawString(font, choice.sup, vector9, (hovered ? style.Bright : Color.White) * alpha, 0f, Vector2.Zero, num12, SpriteEffects.None, 0f);
        int num27 = (int)(vector9.Y + nameSize.Y + gapAfterName);
        int num28 = Math.Min((int)(nameSize.X * 0.8f), textWidth);
        Rectangle divider = new Rectangle(bounds.Center.X - num28 / 2, num27, num28, dividerHeight);
        batch.Draw(pixel, divider, style.Light * (0.5f * alpha));
        int num29 = num27 + bodyGap;
        foreach (string item in list)
        {
            Vector2 vector10 = font.MeasureString(item) * num18;
            Vector2 vector11 = new Vector2(bounds.Center.X - vector10.X / 2f, num29);
            batch.DrawString(font, item, vector11 + new Vector2(1f, 1f), Color.Black * alpha, 0f, Vector2.Zero, num18, SpriteEffects.None, 0f);
            batch.DrawString(font, item, vector11, Color.LightGray * alpha, 0f, Vector2.Zero, num18, SpriteEffects.None, 0f);
            num29 += (int)(font.LineSpacing * num18 * 1.1f);
        }
        // With a banner, its height is the card width divided by BannerAspect. The click area is
        // its inner band, which starts 18.6 % down, is 77.5 % tall and is inset 3.5 % on each
        // side; text starts 22 % into that band. Without a banner, a plain button ButtonHeight
        // tall is drawn instead.
        if (!string.IsNullOrWhiteSpace(choice.B))
        {
            Texture2D banner = MainGame.Instance().pixelTexture2?.aL();
            Rectangle destinationRectangle3;
            int num20_;
            int num24_;
            if (banner != null)
            {
                int num3_ = (int)(bounds.Width / BannerAspect);
                Rectangle destinationRectangle2 = new Rectangle(bounds.X, bounds.Bottom + ButtonGap(), bounds.Width, num3_);
                int innerTop = destinationRectangle2.Y + (int)(num3_ * BannerTopRatio);
                int num16_ = (int)(num3_ * 0.77500004f);
                int num17_ = (int)(bounds.Width * 0.035f);
                destinationRectangle3 = new Rectangle(bounds.X + num17_, innerTop, bounds.Width - num17_ * 2, num16_);
                batch.Draw(banner, destinationRectangle2, Color.White * alpha);
                num20_ = innerTop + (int)(num16_ * 0.22f);
                num24_ = destinationRectangle3.Width - (int)(24f * uiScale);
            }
            else
            {
                int num21_ = ButtonHeight();
                destinationRectangle3 = new Rectangle(bounds.X + margin, bounds.Bottom + ButtonGap(), bounds.Width - margin * 2, num21_);
                bool flag = destinationRectangle3.Contains(MouseInput.A().Position);
                Rectangle destinationRectangle = destinationRectangle3;
                destinationRectangle.Inflate(2, 2);
                batch.Draw(pixel, destinationRectangle, style.Light * (flag ? 0.9f * alpha : 0.5f * alpha));
                batch.Draw(pixel, destinationRectangle3, (flag ? new Color(50, 24, 76) : new Color(28, 14, 46)) * alpha);
                num20_ = destinationRectangle3.Y + (int)(6f * uiScale);
                num24_ = destinationRectangle3.Width - (int)(18f * uiScale);
            }
            // This is the button rectangle that Update tests before the card body.
            choice.suv = destinationRectangle3;
            bool flag2 = destinationRectangle3.Contains(MouseInput.A().Position);
            // Lucky-roll offers and the Btk offer get their own button labels.
            string text = (choice.sux ? LocalizedText.Bug() : ((choice.sup == LocalizedText.Btk()) ? LocalizedText.BuG() : LocalizedText.Buf()));
            float num = FitScale(text, 0.88f * uiScale, num24_);
            Vector2 labelSize = font.MeasureString(text) * num;
            // The BUP prefix from AssignEffects is replaced with t() before display. The lines
            // then shrink by 0.05 at a time until there are at most two, stopping at 0.4.
            string str = (choice.sux ? LocalizedText.BuH() : LocalizedText.Bhm()) + choice.B.Replace(LocalizedText.BUP(), LocalizedText.t());
            float num5 = 0.7f * uiScale;
            List<string> lines = WrapText(str, num5, num24_);
            while (num5 > 0.4f && lines.Count > 2)
            {
                num5 -= 0.05f;
                lines = WrapText(str, num5, num24_);
            }
            float num6 = 4f * uiScale;
            float blockHeight = labelSize.Y + num6 + lines.Count * font.LineSpacing * num5;
            // The label and lines are centred vertically in the space below the band's text start,
            // or pinned there if they don't fit.
            int num8 = num20_ + Math.Max(0, (int)((destinationRectangle3.Bottom - num20_ - blockHeight) / 2f));
            Vector2 position = new Vector2(destinationRectangle3.Center.X - labelSize.X / 2f, num8);
            Color color = flag2 ? Color.White : new Color(255, 232, 170);
            batch.DrawString(font, text, position + new Vector2(1f, 1f), Color.Black * alpha, 0.0f, Vector2.Zero, num, SpriteEffects.None, 0.0f);
            batch.DrawString(font, text, position, color * alpha, 0.0f, Vector2.Zero, num, SpriteEffects.None, 0.0f);
            float num9 = position.Y + labelSize.Y + num6;
            Color btnColorMod = choice.sux ? new Color(255, 220, 150) : new Color(232, 214, 255);
            foreach (string text2 in lines)
            {
                Vector2 vector9b = font.MeasureString(text2) * num5;
                Vector2 position2 = new Vector2(destinationRectangle3.Center.X - vector9b.X / 2f, num9);
                batch.DrawString(font, text2, position2 + new Vector2(1f, 1f), Color.Black * alpha, 0.0f, Vector2.Zero, num5, SpriteEffects.None, 0.0f);
                batch.DrawString(font, text2, position2, btnColorMod * alpha, 0.0f, Vector2.Zero, num5, SpriteEffects.None, 0.0f);
                num9 += font.LineSpacing * num5;
            }
        }
        else
        {
            choice.suv = Rectangle.Empty;
        }

        // The click hint shows only when the card, not its button, is hovered and readDelay has
        // run out. Its blink runs between 0.2 and 1.0.
        bool hoveringButton = choice.suv != Rectangle.Empty && choice.suv.Contains(MouseInput.A().Position);
        if (hovered && !hoveringButton && readDelay <= 0f)
        {
            string text = LocalizedText.Buh();
            float hintScale = FitScale(text, 0.9f * uiScale, textWidth);
            Vector2 vector = font.MeasureString(text) * hintScale;
            Vector2 vector2 = new Vector2(bounds.Center.X - vector.X / 2f, content.Bottom - (int)(22f * uiScale));
            float blink = 0.6f + 0.4f * (float)Math.Sin(time * 5f);
            batch.DrawString(font, text, vector2 + new Vector2(1f, 1f), Color.Black * (blink * alpha), 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
            batch.DrawString(font, text, vector2, style.Bright * (blink * alpha), 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
        }

        // These local functions capture the layout sizes above. The shrink loop calls them with
        // each trial scale, and body lines use 1.1 line spacing.
        int HeaderHeight()
        {
            return portraitSize + portraitMargin + (int)nameSize.Y + gapAfterName + dividerHeight + bodyGap;
        }

        int BodyHeight(float lineScale, int lineCount)
        {
            return (int)(lineCount * font.LineSpacing * lineScale * 1.1f);
        }
    }

    /// <summary>
    /// Does nothing for empty text. It rounds the position to whole pixels and draws copies spread
    /// px to the left and right before the centre one, so a spread of 1 thickens strokes by 2 px.
    /// </summary>
    private void DrawBoldString(SpriteBatch batch, string text, Vector2 position, Color color, float scale, int spread)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        Vector2 rounded = new Vector2((float)Math.Round(position.X), (float)Math.Round(position.Y));
        if (spread > 0)
        {
            batch.DrawString(font, text, rounded + new Vector2(-spread, 0f), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            batch.DrawString(font, text, rounded + new Vector2(spread, 0f), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
        batch.DrawString(font, text, rounded, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Background rays behind a classic card's content. If ShaderOverlay draws them, nothing else
    /// runs. Otherwise 14 rays spaced 2π/14 apart turn at 0.16 rad per second, each reaching toward
    /// the content edge found by DistanceToEdge. Even rays are 95 % long and 9 × uiScale thick, odd
    /// ones 60 % and 5 × uiScale, and each is drawn as three overlapping segments of 100 %, 68 %
    /// and 36 % of its length.
    /// </summary>
    private void DrawRays(SpriteBatch batch, Vector2 center, Rectangle area, Color color, float alpha, float time, int index, float hover)
    {
        if (alpha <= 0.01f)
        {
            return;
        }

        if (ShaderOverlay.TryDrawShaderOverlay(batch, center, area, color, alpha, time, index, hover))
        {
            return;
        }
        float num4 = 0.055f + 0.035f * hover;
        float num5 = time * 0.16f + index * 0.7f;
        for (int i = 0; i < 14; i++)
        {
            float num6 = num5 + 6.2831855f * i / 14f;
            Vector2 direction = new Vector2((float)Math.Cos(num6), (float)Math.Sin(num6));
            float num7 = DistanceToEdge(center, direction, area);
            if (num7 <= 2f)
            {
                continue;
            }
            bool flag = i % 2 == 0;
            float num8 = 0.82f + 0.18f * (float)Math.Sin(time * 1.4f + i * 1.3f);
            float num9 = num7 * (flag ? 0.95f : 0.6f) * num8;
            float num10 = Math.Max(1.5f, (flag ? 9f : 5f) * uiScale);
            for (int j = 0; j < 3; j++)
            {
                float num11 = num9 * (1f - j * 0.32f);
                if (!(num11 <= 1f))
                {
                    // The pixel texture is scaled to the segment's length and thickness, and the
                    // origin (0, 0.5) makes it extend from center along the ray's angle.
                    batch.Draw(pixel, center, null, color * (num4 * alpha), num6, new Vector2(0f, 0.5f), new Vector2(num11, num10), SpriteEffects.None, 0f);
                }
            }
        }
    }

    /// <summary>
    /// Returns the distance from origin along direction to the first rectangle edge ahead.
    /// Components under 0.0001 are ignored and only positive hits count; with none, it returns 0.
    /// From (50, 50) in a 0..100 box, direction (1, 0) gives 50 and (0.707, 0.707) gives about
    /// 70.7.
    /// </summary>
    private static float DistanceToEdge(Vector2 origin, Vector2 direction, Rectangle area)
    {
        float num = float.MaxValue;
        if (Math.Abs(direction.X) > 0.0001f)
        {
            float num2 = ((direction.X > 0f) ? (area.Right - origin.X) / direction.X : (area.Left - origin.X) / direction.X);
            if (num2 > 0f)
            {
                num = Math.Min(num, num2);
            }
        }
        if (Math.Abs(direction.Y) > 0.0001f)
        {
            float num2 = ((direction.Y > 0f) ? (area.Bottom - origin.Y) / direction.Y : (area.Top - origin.Y) / direction.Y);
            if (num2 > 0f)
            {
                num = Math.Min(num, num2);
            }
        }
        if (num != float.MaxValue)
        {
            return num;
        }
        return 0f;
    }

    /// <summary>
    /// Returns the smaller of the wanted scale and the scale at which the text is exactly m px
    /// wide. Empty text, a zero measured width or an m of 0 or less return the wanted scale. A 200
    /// px string fitted to 150 px at scale 1 gets 0.75.
    /// </summary>
    private float FitScale(string text, float num, int m)
    {
        if (string.IsNullOrEmpty(text) || m <= 0)
        {
            return num;
        }
        float num2 = font.MeasureString(text).X;
        if (num2 <= 0f)
        {
            return num;
        }
        float num3 = m / num2;
        return Math.Min(num, num3);
    }

    /// <summary>
    /// Wraps text to num px at scale m and returns an empty list for null or empty text. Newlines
    /// split paragraphs, and an empty paragraph becomes an empty line. Words split on single
    /// spaces, empty pieces from repeated spaces are dropped, and words are joined with DK(). A
    /// word that starts a line is always accepted even if it is wider than num, so an overlong word
    /// overflows instead of looping.
    /// </summary>
    private List<string> WrapText(string text, float m, int num)
    {
        List<string> list = new List<string>();
        if (string.IsNullOrEmpty(text))
        {
            return list;
        }
        string[] array = text.Split('\n');
        foreach (string line in array)
        {
            if (line.Length == 0)
            {
                list.Add(string.Empty);
                continue;
            }
            string text2 = string.Empty;
            string[] array2 = line.Split(' ');
            foreach (string text3 in array2)
            {
                if (text3.Length == 0)
                {
                    continue;
                }
                string text4 = ((text2.Length == 0) ? text3 : (text2 + LocalizedText.DK() + text3));
                if (font.MeasureString(text4).X * m <= num || text2.Length == 0)
                {
                    text2 = text4;
                    continue;
                }
                list.Add(text2);
                text2 = text3;
            }
            if (text2.Length > 0)
            {
                list.Add(text2);
            }
        }
        return list;
    }

    /// <summary>
    /// Eases 0..1 with an overshoot. 0 maps to 0 and 1 maps to 1, while 0.8 gives about 1.046
    /// because the squared term outweighs the cubed one near the end.
    /// </summary>
    private float EaseOutBack(float num)
    {
        float num2 = 1.70158f;
        float num3 = num2 + 1f;
        return 1f + num3 * (float)Math.Pow(num - 1f, 3.0) + num2 * (float)Math.Pow(num - 1f, 2.0);
    }

    /// <summary>
    /// Built once when the type initialises, mapping offer titles to the icon names GetCardIcon
    /// looks up. Indexer initialisers assign rather than add, so a repeated key keeps the later
    /// value instead of throwing.
    /// </summary>
    private static readonly Dictionary<string, string> IconOverrides = new Dictionary<string, string>
    {
        [LocalizedText.BDk()] = LocalizedText.UH(),
        [LocalizedText.BDo()] = LocalizedText.Vm(),
        [LocalizedText.UO()] = LocalizedText.UP(),
        [LocalizedText.BDN()] = LocalizedText.cb(),
        [LocalizedText.BDL()] = LocalizedText.vE(),
        [LocalizedText.WI()] = LocalizedText.Wh(),
        [LocalizedText.BtT()] = LocalizedText.BLq(),
        [LocalizedText.BtU()] = LocalizedText.BCB(),
        [LocalizedText.BTW()] = LocalizedText.WN(),
        [LocalizedText.Btv()] = LocalizedText.BCZ(),
        [LocalizedText.abU()] = LocalizedText.BlK(),
        [LocalizedText.BTS()] = LocalizedText.cc(),
        [LocalizedText.BDl()] = LocalizedText.wb(),
        [LocalizedText.uz()] = LocalizedText.uZ(),
        [LocalizedText.WX()] = LocalizedText.Ww(),
        [LocalizedText.WU()] = LocalizedText.Wt(),
        [LocalizedText.BDn()] = LocalizedText.vr(),
        [LocalizedText.uM()] = LocalizedText.uN(),
        [LocalizedText.Vk()] = LocalizedText.VK(),
        [LocalizedText.vv()] = LocalizedText.uB(),
        [LocalizedText.aBO()] = LocalizedText.we(),
        [LocalizedText.uv()] = LocalizedText.uV(),
        [LocalizedText.Uu()] = LocalizedText.Uv(),
        [LocalizedText.Vl()] = LocalizedText.cB(),
        [LocalizedText.Wp()] = LocalizedText.WP(),
        [LocalizedText.Wg()] = LocalizedText.CY(),
        [LocalizedText.BDM()] = LocalizedText.UL(),
        [LocalizedText.BDO()] = LocalizedText.Ve(),
        [LocalizedText.WE()] = LocalizedText.Wd(),
        [LocalizedText.BDP()] = LocalizedText.ut(),
        [LocalizedText.VR()] = LocalizedText.cA(),
        [LocalizedText.VD()] = LocalizedText.Vc(),
        [LocalizedText.akU()] = LocalizedText.BCx(),
        [LocalizedText.BDm()] = LocalizedText.CX(),
        [LocalizedText.akR()] = LocalizedText.uk(),
        [LocalizedText.Vo()] = LocalizedText.VO(),
        [LocalizedText.BUJ()] = LocalizedText.azT(),
        [LocalizedText.BUK()] = LocalizedText.up(),
        [LocalizedText.BCL()] = LocalizedText.BcC(),
    };

    /// <summary>
    /// The kinds AssignEffects deals. Their labels come from GetEffectLabel and their effects from
    /// ApplyEffectKind, except Skip, which turns the button into a lucky roll.
    /// </summary>
    private enum EffectKind
    {
        Heal,
        Haste,
        Poison,
        Chill,
        Weaken,
        Stun,
        Bleed,
        Fear,
        Curse,
        Rage,
        Luck,
        Guard,
        Shield,
        Confuse,
        Skip
    }
}
