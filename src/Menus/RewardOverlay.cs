/*
 * Runs a full-screen pick menu in two modes. The starter offer builds three cards, one per
 * RollTier. The level offer rolls up to five items through loot tables and item factories, then
 * orders them by rarity. Open or OpenStarterOffer fills offers and calls Show, which pauses waves.
 * Each Update lays the cards out, moves the particles, reads the mouse and, after a pick, plays
 * the Revealing phase for RevealDuration before Finish re-rolls for an extra pass or closes and
 * invokes onClosed. Draw reads the cardBounds that Update last computed, so both must run every
 * frame for positions to stay current.
 */
using System.Collections.Generic;
using System.Text;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using EvvaBex.Interfaces;
using Effects2;
using Hud;
using Items;
using ItemDefinition = Items.ItemDefinition;

namespace Menus
{
    // Full-screen pick menu: a handful of item cards laid out side by side. Clicking a card
    // takes that item; on level offers a reroll button can replace the whole offer once.
    internal class RewardOverlay
    {
        /// <summary>
        /// OpenStarterOffer casts the loop counter 0..2 to this enum, so the declared order decides
        /// which card position gets which pool set: position 0 Early, 1 Mid, 2 Late.
        /// CreateStarterItem sends any value other than Early or Mid to the Late pools.
        /// </summary>
        private enum RollTier
        {
            Early = 0,
            Mid = 1,
            Late = 2
        }

        /// <summary>
        /// Selecting accepts hover, clicks and the reroll button. Revealing ignores input and runs
        /// the pick animation until revealTime reaches RevealDuration, then Finish runs.
        /// </summary>
        private enum SelectionPhase
        {
            Selecting = 0,
            Revealing = 1
        }

        /// <summary>
        /// One particle of the burst that Pick emits around the chosen card. Life counts down from
        /// MaxLife, and their ratio drives both alpha and size in Draw.
        /// </summary>
        private struct Spark
        {
            public Microsoft.Xna.Framework.Vector2 Position;

            public Microsoft.Xna.Framework.Vector2 Velocity;

            public float Life;

            public float MaxLife;

            public float Size;

            public Microsoft.Xna.Framework.Color Tint;
        }

        /// <summary>
        /// One background particle rising from below the screen while the menu is in Selecting. It
        /// fades by Life / MaxLife, and unlike a Spark it has no drag or gravity.
        /// </summary>
        private struct Mote
        {
            public Microsoft.Xna.Framework.Vector2 Position;

            public Microsoft.Xna.Framework.Vector2 Velocity;

            public float Life;

            public float MaxLife;

            public float Size;

            public Microsoft.Xna.Framework.Color Tint;
        }

        /// <summary>
        /// Card count for starter offers and for level offers that spend a StreakCount charge.
        /// Close and OpenStarterOffer also reset visibleCount to it.
        /// </summary>
        private const int BaseChoiceCount = 3;

        /// <summary>
        /// Card count for an ordinary level offer. It must not exceed the literal size 5 of
        /// cardBounds, hoverAmounts and the offers capacity, because card indices address those
        /// arrays directly.
        /// </summary>
        private const int MaxChoiceCount = 5;

        /// <summary>
        /// Base chance per slot of rolling from LootTable. Open scales it by ChestScale and biome
        /// frequency and caps the result at 0.9.
        /// </summary>
        private const float BaseTreasureChance = 0.25f;

        /// <summary>
        /// Seconds after opening, or after each ResetSelection, before a click counts. The entry
        /// slide of the fifth card ends at 0.58 + 0.35 = 0.93 s, just after this.
        /// </summary>
        private const float InputDelay = 0.9f;

        /// <summary>
        /// Length in seconds of the Revealing phase. Update calls Finish once revealTime reaches
        /// it.
        /// </summary>
        private const float RevealDuration = 1.55f;

        /// <summary>
        /// Point in the reveal where the whole screen begins fading. Draw fades over 1.55 - 1.1 =
        /// 0.45 s, which is the 0.44999993f divisor.
        /// </summary>
        private const float FadeOutStart = 1.1f;

        /// <summary>
        /// After RollOffers it holds at most rollCount items, three or five. The starter offer
        /// holds exactly three. Either way every index stays inside the five-slot cardBounds and
        /// hoverAmounts arrays.
        /// </summary>
        private readonly System.Collections.Generic.List<ItemDefinition> offers = new System.Collections.Generic.List<ItemDefinition>(5);

        /// <summary>
        /// Screen rectangles by card position, rewritten by LayoutCards every Update. Hit testing,
        /// sparks, rings and drawing all read them.
        /// </summary>
        private readonly Microsoft.Xna.Framework.Rectangle[] cardBounds = new Microsoft.Xna.Framework.Rectangle[5];

        private readonly float[] hoverAmounts = new float[5];

        // Number of visible choices.
        private int visibleCount = 3;

        /// <summary>
        /// Item level passed to the factories and loot table; Open clamps it to at least 1.
        /// OpenStarterOffer leaves it unchanged, and there it only matters to the subtitle, which
        /// that offer does not use.
        /// </summary>
        private int level = 1;

        /// <summary>
        /// Number of times the level offer will be shown. Finish decrements it and re-rolls while
        /// it is above 1; Close and Finish reset it to 1.
        /// </summary>
        private int passesLeft = 1;

        private bool isLevelOffer;

        /// <summary>
        /// Slot count that RollOffers fills: 5, or 3 when a StreakCount charge was spent. It also
        /// caps how many MerchantsLuck extras can be appended.
        /// </summary>
        private int rollCount;

        /// <summary>
        /// Per-slot probability from 0 to 0.9 that a slot tries LootTable.RollItem first.
        /// </summary>
        private float treasureChance;

        /// <summary>
        /// Per-slot chance, 0.08 or 0, of a cursed item when the loot roll produced nothing.
        /// </summary>
        private float cursedChance;

        /// <summary>
        /// Set by a reroll click and cleared by Open. ResetSelection does not clear it, so extra
        /// passes inherit the used state.
        /// </summary>
        private bool rerollUsed;

        /// <summary>
        /// Rectangle.Empty whenever CanReroll is false. LayoutCards recomputes it every frame, and
        /// Draw compares against Empty before drawing the button.
        /// </summary>
        private Microsoft.Xna.Framework.Rectangle rerollButton;

        /// <summary>
        /// Callback run once when the menu finishes or when Open produces no offers. It is cleared
        /// before invoking, and Close drops it without calling it.
        /// </summary>
        private System.Action onClosed;

        private bool isOpen;

        private SelectionPhase phase;

        // Seconds since the screen opened.
        private float time;

        /// <summary>
        /// Seconds since the current selection started. Unlike time, ResetSelection zeroes it, so
        /// the entry slide and InputDelay replay after a reroll or an extra pass.
        /// </summary>
        private float openTime;

        // Seconds into the pick animation.
        private float revealTime;

        // -1 = none. The pick that just landed; the others are fading out.
        private int pickedIndex = -1;

        /// <summary>
        /// Card under the cursor last frame, or -1. Update compares against it to play the hover
        /// tick once per change of card.
        /// </summary>
        private int hoveredIndex = -1;

        // The mouse button has to have been released once since the screen opened, otherwise
        // the click that opened it would also register as a pick.
        private bool waitForRelease = true;

        /// <summary>
        /// Mouse state from the previous Update, kept so a click is detected on the
        /// released-to-pressed edge instead of on every held frame.
        /// </summary>
        private Microsoft.Xna.Framework.Input.MouseState previousMouse;

        /// <summary>
        /// Accumulator for the mote spawner, which subtracts 0.05 s per spawned mote.
        /// </summary>
        private float moteTimer;

        private readonly System.Collections.Generic.List<Spark> sparks = new System.Collections.Generic.List<Spark>(160);

        private readonly System.Collections.Generic.List<Mote> motes = new System.Collections.Generic.List<Mote>(90);

        /// <summary>
        /// Indexed by card position in DrawStarterDetails, so it needs exactly one entry per
        /// starter card (three), in RollTier order. StarterLabelColors below follows the same
        /// indexing.
        /// </summary>
        private static readonly string[] StarterLabels = new string[] { StringTable.axQ(), StringTable.axq(), StringTable.axR() };

        private static readonly Microsoft.Xna.Framework.Color[] StarterLabelColors = new Microsoft.Xna.Framework.Color[]
        {
            new Microsoft.Xna.Framework.Color(150, 195, 235),
            new Microsoft.Xna.Framework.Color(255, 130, 90),
            new Microsoft.Xna.Framework.Color(135, 225, 150)
        };

        /// <summary>
        /// Tag pools per RollTier. CreateStarterItem picks one entry uniformly from the pool of the
        /// card's tier.
        /// </summary>
        private static readonly string[] EarlyTags = new string[] { StringTable.EM(), StringTable.Fh() };

        private static readonly string[] MidTags = new string[] { StringTable.Em(), StringTable.aFC(), StringTable.aFb(), StringTable.aeu() };

        private static readonly string[] LateTags = new string[] { StringTable.Fh(), StringTable.aFb() };

        /// <summary>
        /// Trait pools used by starter cards whose grade is below GODLY.
        /// </summary>
        private static readonly ItemTrait[] EarlyTraits = new ItemTrait[] { ItemTrait.LastStand, ItemTrait.TitansResolve, ItemTrait.VampiricEdge };

        private static readonly ItemTrait[] MidTraits = new ItemTrait[]
        {
            ItemTrait.FirstStrike, ItemTrait.RhythmCrit, ItemTrait.HeavyBlow, ItemTrait.WarmUp, ItemTrait.Execute, ItemTrait.OverkillSplash,
            ItemTrait.GlassCannon, ItemTrait.Bully, ItemTrait.Ricochet, ItemTrait.CullTheWeak, ItemTrait.PyromancersBand
        };

        private static readonly ItemTrait[] LateTraits = new ItemTrait[] { ItemTrait.Banner, ItemTrait.Beacon, ItemTrait.Quartermaster, ItemTrait.Drillmaster };

        /// <summary>
        /// Trait pools used when the starter grade compares at or above GODLY in the rarity enum.
        /// </summary>
        private static readonly ItemTrait[] EarlyTopTraits = new ItemTrait[] { ItemTrait.DynamicPower };

        private static readonly ItemTrait[] MidTopTraits = new ItemTrait[] { ItemTrait.PrismHousing };

        private static readonly ItemTrait[] LateTopTraits = new ItemTrait[] { ItemTrait.FoundationStone, ItemTrait.CloningVat, ItemTrait.WarlordsStandard };

        /// <summary>
        /// Each pair is (fixedSlot, index). With fixedSlot true, index goes to
        /// ItemFactory.CreateItem as the slot argument. With false, CreateItem receives -1 and
        /// index selects an ItemFactory.FallbackPool entry instead.
        /// </summary>
        private static readonly System.ValueTuple<bool, int>[] EarlyForms = new System.ValueTuple<bool, int>[] { (true, 0), (false, 4) };

        private static readonly System.ValueTuple<bool, int>[] MidForms = new System.ValueTuple<bool, int>[] { (false, 0), (false, 3), (true, 1), (true, 3), (true, 4) };

        private static readonly System.ValueTuple<bool, int>[] LateForms = new System.ValueTuple<bool, int>[] { (false, 2), (false, 1), (true, 2) };

        private static readonly Microsoft.Xna.Framework.Color PanelDark = new Microsoft.Xna.Framework.Color(12, 10, 22);

        private static readonly Microsoft.Xna.Framework.Color Gold = new Microsoft.Xna.Framework.Color(255, 215, 0);

        private static readonly Microsoft.Xna.Framework.Color Violet = new Microsoft.Xna.Framework.Color(180, 100, 255);

        private static readonly Microsoft.Xna.Framework.Color StatBlue = new Microsoft.Xna.Framework.Color(180, 220, 255);

        private static readonly Microsoft.Xna.Framework.Color TraitPurple = new Microsoft.Xna.Framework.Color(200, 150, 255);

        private static readonly Microsoft.Xna.Framework.Color BodyText = new Microsoft.Xna.Framework.Color(190, 185, 212);

        /// <summary>
        /// Shared buffer returned by WrapText. The list a caller gets back is overwritten by the
        /// next WrapText call, so it must be consumed before wrapping again.
        /// </summary>
        private static readonly System.Collections.Generic.List<string> WrapBuffer = new System.Collections.Generic.List<string>(6);

        /// <summary>
        /// The reroll needs three things: a level offer, no reroll used since Open, and the session
        /// check. The starter offer therefore never shows the button.
        /// </summary>
        private bool CanReroll => this.isLevelOffer && !this.rerollUsed && GameSession.GetInstance().HasBossLevelTwo();

        public bool IsShowing => this.isOpen;

        /// <summary>
        /// Builds the three starter cards, one per tier, from the session random and shows them. It
        /// leaves level and rerollUsed untouched; with isLevelOffer false, picks go straight to the
        /// player and Finish never re-rolls.
        /// </summary>
        public void OpenStarterOffer()
        {
            System.Random random = GameSession.GetInstance().random;
            this.isLevelOffer = false;
            this.visibleCount = BaseChoiceCount;
            this.passesLeft = 1;
            this.onClosed = null;
            this.offers.Clear();
            // The order Early, Mid, Late matches StarterLabels, StarterLabelColors and the tile
            // index that DrawCard uses for starter cards.
            for (int tier = 0; tier < 3; tier++)
            {
                this.offers.Add(CreateStarterItem(random, (RollTier)tier));
            }
            Show();
        }

        /// <summary>
        /// Sets up a level offer and either shows it or, when RollOffers yields nothing, runs
        /// onClosed at once without opening. In that case waves are not paused and no screen
        /// appears.
        /// </summary>
        public void Open(int level, int passes = 1, System.Action onClosed = null, bool allowCursed = false)
        {
            GameSession session = GameSession.GetInstance();
            this.isLevelOffer = true;
            // Levels below 1 become 1; for example Open(0) rolls level-1 items.
            this.level = System.Math.Max(1, level);
            this.onClosed = onClosed;
            this.rerollUsed = false;
            // allowCursed only opens the cursed fallback in RollOffers; 0 skips that branch
            // entirely.
            this.cursedChance = (allowCursed ? 0.08f : 0f);
            int count = MaxChoiceCount;
            // A pending StreakCount charge is spent here: this offer shrinks from five choices to three
            // and a message is queued.
            if (session.StreakCount > 0)
            {
                session.StreakCount--;
                count = BaseChoiceCount;
                session.Messages.Add(StringTable.axE());
                session.MessageTimes.Add(0f);
            }
            this.rollCount = count;
            // Example: ChestScale 2 and Frequency 1.5 give 0.25 * 2 * 1.5 = 0.75. A ChestScale
            // below 1 counts as 1, and 0.25 * 4 * 1 = 1.0 is capped to 0.9, so some slots always
            // fall through to the factories.
            this.treasureChance = System.Math.Min(0.9f, BaseTreasureChance * System.Math.Max(1f, session.ChestScale) * BiomeData.Frequency);
            this.passesLeft = System.Math.Max(1, passes);
            // A KitBag adds one pass however many copies the player holds, so passes = 2 with a
            // KitBag shows the offer three times.
            if ((session.player?.CountTrait(ItemTrait.KitBag) ?? 0) > 0)
            {
                this.passesLeft++;
            }
            RollOffers();
            // RollOffers can come back empty when every factory call returns null. The callback is
            // detached before it runs, so if it opens the menu again the new onClosed is not
            // wiped.
            if (this.offers.Count == 0)
            {
                System.Action callback = this.onClosed;
                this.onClosed = null;
                callback?.Invoke();
            }
            else
            {
                Show();
            }
        }

        /// <summary>
        /// Fills offers for a level offer. Each of rollCount slots tries the loot table with
        /// treasureChance, then a cursed item with cursedChance, then a plain item for the level.
        /// MerchantsLuck then adds high-rarity extras, and the list is sorted by rarity. Slots
        /// whose factories return null are skipped, so the list can be shorter than rollCount.
        /// </summary>
        private void RollOffers()
        {
            GameSession session = GameSession.GetInstance();
            System.Random random = session.random;
            this.offers.Clear();
            System.Collections.Generic.HashSet<string> usedTags = new System.Collections.Generic.HashSet<string>();
            for (int i = 0; i < this.rollCount; i++)
            {
                ItemDefinition item = null;
                // Passing usedTags lets the loot table see which tags this offer already holds.
                if (random.NextDouble() < this.treasureChance)
                {
                    item = LootTable.RollItem(random, usedTags, this.level);
                }
                // Only loot items can carry tags here; factory items added later are not recorded.
                if (item != null && item.HasTags)
                {
                    usedTags.Add(item.Tags);
                }
                // Reached only when the loot roll was skipped or returned null, so at most one of
                // loot, cursed or plain fills a slot.
                if (item == null && this.cursedChance > 0f && random.NextDouble() < (double)this.cursedChance)
                {
                    item = ItemFactory.CreateCursedItem(this.level) as ItemDefinition;
                }
                // Last fallback. A null from the factory or the cast leaves the slot out of
                // offers.
                if (item == null)
                {
                    item = ItemFactory.CreateItemForLevel(this.level) as ItemDefinition;
                }
                if (item != null)
                {
                    this.offers.Add(item);
                }
            }
            // Each MerchantsLuck copy adds one extra item of the same level: GODLY with chance
            // 0.25, otherwise LEGENDARY. A message reports the count.
            int bonus = session.player?.CountTrait(ItemTrait.MerchantsLuck) ?? 0;
            for (int n = 0; n < bonus; n++)
            {
                rarity bonusRarity = random.NextDouble() < 0.25
                    ? rarity.GODLY
                    : rarity.LEGENDARY;
                var extra = ItemFactory.CreateItemOfRarity(this.level, bonusRarity, false) as ItemDefinition;
                if (extra != null)
                {
                    // A full offer keeps its size: the extra overwrites the last item. With a full
                    // five-card offer and bonus 2, the second extra overwrites the first, so one
                    // extra is shown. A short offer gets the extra appended instead, never past
                    // rollCount.
                    if (this.offers.Count >= this.rollCount && this.offers.Count > 0) this.offers[this.offers.Count - 1] = extra;
                    else this.offers.Add(extra);
                }
            }
            if (bonus > 0)
            {
                session.Messages.Add($"{StringTable.axe()}{bonus}{StringTable.axF()}{(bonus > 1 ? StringTable.Is() : StringTable.t())}{StringTable.axf()}");
                session.MessageTimes.Add(0f);
            }
            // Insertion sort putting higher rarity enum values first. The strict < keeps equal
            // rarities in roll order. Example: rarities [1,3,2] become [3,2,1].
            for (int i = 1; i < this.offers.Count; i++)
            {
                var key = this.offers[i];
                int j = i - 1;
                while (j >= 0 && this.offers[j].Rarity < key.Rarity)
                {
                    this.offers[j + 1] = this.offers[j];
                    j--;
                }
                this.offers[j + 1] = key;
            }
            // The card count follows the rolled list, so a short roll lays out fewer, wider cards.
            this.visibleCount = this.offers.Count;
        }

        /// <summary>
        /// Shared by both offer kinds: it resets time and the particles, starts a fresh selection,
        /// and pauses waves until Finish lowers the flag.
        /// </summary>
        private void Show()
        {
            this.isOpen = true;
            this.time = 0f;
            this.sparks.Clear();
            this.motes.Clear();
            ResetSelection();
            GameSession.GetInstance().IsWavePaused = true;
        }

        /// <summary>
        /// Starts a new selection without closing. Show, a reroll and an extra pass in Finish all
        /// call it. It clears sparks but keeps motes, and it re-arms waitForRelease so the click
        /// that triggered the reset cannot pick.
        /// </summary>
        private void ResetSelection()
        {
            this.phase = SelectionPhase.Selecting;
            this.openTime = 0f;
            this.revealTime = 0f;
            this.pickedIndex = -1;
            this.hoveredIndex = -1;
            this.waitForRelease = true;
            this.sparks.Clear();
            for (int i = 0; i < this.hoverAmounts.Length; i++)
            {
                this.hoverAmounts[i] = 0f;
            }
        }

        /// <summary>
        /// Builds one starter item. It rolls a grade, picks a tag, trait and form from the tier's
        /// pools, creates the item, and applies a fallback preset when the form is not a fixed
        /// slot.
        /// </summary>
        private static ItemDefinition CreateStarterItem(System.Random random, RollTier tier)
        {
            int roll = random.Next(100);
            // The roll over 0..99 maps to: 0-44 RARE (45%), 45-74 MYTHIC (30%), 75-91 LEGENDARY
            // (17%), 92-96 GODLY (5%), 97-99 CURSED (3%). For example, roll 80 gives LEGENDARY.
            rarity grade = ((roll < 45) ? rarity.RARE
                : ((roll < 75) ? rarity.MYTHIC
                : ((roll < 92) ? rarity.LEGENDARY
                : ((roll < 97) ? rarity.GODLY
                : rarity.CURSED))));

            var pools = tier switch
            {
                RollTier.Early => (EarlyTags, EarlyTraits, EarlyTopTraits, EarlyForms),
                RollTier.Mid => (MidTags, MidTraits, MidTopTraits, MidForms),
                _ => (LateTags, LateTraits, LateTopTraits, LateForms),
            };
            string[] tags = pools.Item1;
            var traits = pools.Item2;
            var topTraits = pools.Item3;
            var forms = pools.Item4;

            string tag = tags[random.Next(tags.Length)];
            // Grades at or above GODLY in the enum draw from the small top-trait pool. Everything
            // else draws from the regular pool of the tier.
            ItemTrait trait = grade >= rarity.GODLY ? topTraits[random.Next(topTraits.Length)] : traits[random.Next(traits.Length)];
            // With fixedSlot true, index becomes the CreateItem slot argument; otherwise -1 is
            // passed and index is used below.
            var (fixedSlot, index) = forms[random.Next(forms.Length)];

            ItemDefinition item = (ItemDefinition)ItemFactory.CreateItem(
                0,
                tier == RollTier.Early,
                false,
                fixedSlot ? index : -1,
                trait,
                tag,
                grade);

            // A cursed grade also gets a random tier from the factory before any preset is
            // applied.
            if (grade == rarity.CURSED)
            {
                ItemFactory.AssignRandomTier(item);
            }

            // A form with fixedSlot false uses index as a preset in ItemFactory.FallbackPool instead of a
            // slot, so both meanings of index must stay in range of their tables.
            if (!fixedSlot)
            {
                var preset = ItemFactory.FallbackPool[index];
                item.Configure(preset.Item1(), preset.Item2, preset.Item3);
                item.MaxCharges = index;
                item.IsEnabled = false;
                item.Quantity = 20;
                item.Radius = 10f;
            }

            return item;
        }

        /// <summary>
        /// Hides the menu and resets the offer state without invoking onClosed or touching
        /// IsWavePaused, unlike Finish.
        /// </summary>
        public void Close()
        {
            this.isOpen = false;
            this.offers.Clear();
            this.sparks.Clear();
            this.motes.Clear();
            this.passesLeft = 1;
            this.onClosed = null;
            this.isLevelOffer = false;
            this.visibleCount = BaseChoiceCount;
        }

        /// <summary>
        /// Ends a reveal. A level offer with passes left re-rolls and restarts selection in place.
        /// Otherwise, and also when the re-roll comes back empty, it closes, lowers the wave pause
        /// if nothing else holds it, and runs onClosed.
        /// </summary>
        private void Finish()
        {
            // Extra passes replay the whole offer before it can close.
            if (this.isLevelOffer && this.passesLeft > 1)
            {
                this.passesLeft--;
                RollOffers();
                if (this.offers.Count > 0)
                {
                    ResetSelection();
                    return;
                }
            }
            this.isOpen = false;
            this.offers.Clear();
            this.sparks.Clear();
            this.motes.Clear();
            this.passesLeft = 1;
            // The IsWavePaused flag is only lowered when HasPendingDialog() is false, so another screen that still needs
            // it keeps it raised.
            if (!GameSession.GetInstance().HasPendingDialog())
            {
                GameSession.GetInstance().IsWavePaused = false;
            }
            // The callback is detached before it runs, so it can call Open again and have its own
            // onClosed kept.
            System.Action callback = this.onClosed;
            this.onClosed = null;
            callback?.Invoke();
        }

        /// <summary>
        /// Per-frame driver: advance the clocks, lay out the cards, move the particles, then either
        /// run the reveal timer or handle hover and clicks. Input is gated by the released-button
        /// wait and InputDelay.
        /// </summary>
        public void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (!this.isOpen)
            {
                return;
            }
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            this.time += dt;
            this.openTime += dt;
            // Layout runs before hit testing so hover uses this frame's card positions, including
            // the slide-in and hover lift.
            LayoutCards();
            UpdateMotes(dt);
            UpdateSparks(dt);
            // The pick is still playing its animation - ride it out before the screen closes.
            if (this.phase == SelectionPhase.Revealing)
            {
                this.revealTime += dt;
                if (this.revealTime >= RevealDuration)
                {
                    Finish();
                }
                return;
            }
            Microsoft.Xna.Framework.Input.MouseState mouseState = ScaledMouse.GetScaledState();
            Microsoft.Xna.Framework.Point position = mouseState.Position;
            int hovered = -1;
            // When cards overlap the cursor, the later index wins. The loop also eases every
            // card's hover amount, not just the hovered one.
            for (int i = 0; i < this.visibleCount; i++)
            {
                bool inside = this.cardBounds[i].Contains(position);
                if (inside)
                {
                    hovered = i;
                }
                // Hover rises at 5 per second and falls at 4 per second, clamped to 0..1. A full
                // light-up takes 0.2 s and a full fade 0.25 s.
                this.hoverAmounts[i] = Microsoft.Xna.Framework.MathHelper.Clamp(this.hoverAmounts[i] + (inside ? dt * 5f : (-dt * 4f)), 0f, 1f);
            }
            if (hovered != this.hoveredIndex && hovered >= 0)
            {
                // A new card came under the cursor - play a tick so the player knows it's pickable.
                AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost?.Effect23(), 0.5f, default(Microsoft.Xna.Framework.Vector2?), default(Microsoft.Xna.Framework.Vector2?), 5000f);
            }
            this.hoveredIndex = hovered;
            if (this.waitForRelease)
            {
                // Ignore the click that opened this screen until the button has been let go.
                if (mouseState.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Released)
                {
                    this.waitForRelease = false;
                }
                this.previousMouse = mouseState;
                return;
            }
            // A click is the frame where the left button goes from released to pressed, so holding
            // the button picks at most once.
            bool clicked = mouseState.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed && this.previousMouse.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Released;
            this.previousMouse = mouseState;
            // Early clicks are used up as well: previousMouse is already updated, so a press made
            // before InputDelay does not fire later while it is held.
            if (!clicked || this.openTime < InputDelay)
            {
                return;
            }
            // The reroll button is tested before the cards, so a click inside it never picks a
            // card. A reroll that rolls nothing ends the menu through Finish.
            if (this.CanReroll && this.rerollButton.Contains(position))
            {
                this.rerollUsed = true;
                RollOffers();
                if (this.offers.Count == 0)
                {
                    Finish();
                    return;
                }
                ResetSelection();
                GameSession.GetInstance().Messages.Add(StringTable.axG());
                GameSession.GetInstance().MessageTimes.Add(0f);
                return;
            }
            // A click on empty space does nothing and the selection stays open.
            if (hovered < 0)
            {
                return;
            }
            this.Pick(hovered);
        }

        /// <summary>
        /// Commits a pick. It enters Revealing, hands the item on, plays two sounds and spawns 150
        /// sparks from the card's current edges. The menu stays open so Update can run the reveal
        /// before Finish.
        /// </summary>
        private void Pick(int index)
        {
            pickedIndex = index;
            phase = SelectionPhase.Revealing;
            revealTime = 0f;
            GameSession session = GameSession.GetInstance();
            ItemDefinition item = offers[index];
            // Level offers hand the item to LootPicker; starter picks place it directly, and when
            // AddItem rejects it a LootBeacon is dropped instead so the item is not lost.
            if (isLevelOffer)
            {
                LootPicker.TakeItem(item);
            }
            else
            {
                if (!session.LocalPlayer.AddItem(item))
                {
                    session.Rewards.Add(new LootBeacon(item, session.LocalPlayer.Position, item.Icon));
                }
                session.Messages.Add(StringTable.axg() + item.Name + StringTable.BL());
                session.MessageTimes.Add(0f);
                session.CloseOverlay();
            }
            AudioManager.PlaySoundAt(session.EffectHost?.Effect17(), 1f, default(Microsoft.Xna.Framework.Vector2?), default(Microsoft.Xna.Framework.Vector2?), 5000f);
            AudioManager.PlaySoundAt(session.EffectHost?.Effect22(), 0.8f, default(Microsoft.Xna.Framework.Vector2?), default(Microsoft.Xna.Framework.Vector2?), 5000f);
            System.Random random = session.random;
            Microsoft.Xna.Framework.Rectangle rectangle = cardBounds[index];
            // A burst off all four edges of the card, with the odd white, gold or violet spark.
            for (int i = 0; i < 150; i++)
            {
                // The offset in -1..1 places the spark along the chosen edge and also tilts its
                // direction sideways by up to 0.6.
                float offset = (float)random.NextDouble() * 2f - 1f;
                Microsoft.Xna.Framework.Vector2 pos;
                Microsoft.Xna.Framework.Vector2 dir;
                switch (random.Next(4))
                {
                    case 0:
                        pos = new Microsoft.Xna.Framework.Vector2(rectangle.Center.X + offset * (float)rectangle.Width / 2f, rectangle.Y);
                        dir = new Microsoft.Xna.Framework.Vector2(offset * 0.6f, -1f);
                        break;
                    case 1:
                        pos = new Microsoft.Xna.Framework.Vector2(rectangle.Center.X + offset * (float)rectangle.Width / 2f, rectangle.Bottom);
                        dir = new Microsoft.Xna.Framework.Vector2(offset * 0.6f, 1f);
                        break;
                    case 2:
                        pos = new Microsoft.Xna.Framework.Vector2(rectangle.X, rectangle.Center.Y + offset * (float)rectangle.Height / 2f);
                        dir = new Microsoft.Xna.Framework.Vector2(-1f, offset * 0.6f);
                        break;
                    default:
                        pos = new Microsoft.Xna.Framework.Vector2(rectangle.Right, rectangle.Center.Y + offset * (float)rectangle.Height / 2f);
                        dir = new Microsoft.Xna.Framework.Vector2(1f, offset * 0.6f);
                        break;
                }
                // After normalizing, the direction has length 1, so speed alone sets the launch
                // velocity.
                dir.Normalize();
                // Speed runs 140 to 560 px/s and life 0.6 to 1.4 s.
                float speed = 140f + (float)random.NextDouble() * 420f;
                float life = 0.6f + (float)random.NextDouble() * 0.8f;
                // A third of the sparks are white; the rest split evenly between gold and violet,
                // about a third each.
                Microsoft.Xna.Framework.Color tint = ((random.Next(3) == 0) ? Microsoft.Xna.Framework.Color.White : ((random.Next(2) == 0) ? Gold : Violet));
                sparks.Add(new Spark
                {
                    Position = pos,
                    Velocity = dir * speed,
                    Life = life,
                    MaxLife = life,
                    Size = 2f + (float)random.NextDouble() * 4f,
                    Tint = tint
                });
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not skip the next element.
        /// </summary>
        private void UpdateSparks(float dt)
        {
            for (int i = sparks.Count - 1; i >= 0; i--)
            {
                // Spark is a struct and the list indexer returns a copy, so the changed copy has
                // to be written back below.
                Spark spark = sparks[i];
                spark.Life -= dt;
                if (spark.Life <= 0f)
                {
                    sparks.RemoveAt(i);
                    continue;
                }
                // Drag of 0.96 is applied once per call, not per second. Gravity adds 60 px/s each
                // second.
                spark.Velocity *= 0.96f;
                spark.Velocity.Y += 60f * dt;
                spark.Position += spark.Velocity * dt;
                sparks[i] = spark;
            }
        }

        /// <summary>
        /// Spawns one mote per 0.05 s, up to 20 a second, at a random x just below the bottom edge,
        /// then moves and ages every mote. Spawning waits while Revealing, but the timer keeps
        /// accumulating.
        /// </summary>
        private void UpdateMotes(float dt)
        {
            int screenWidth = GameSession.GetInstance().ScreenWidth;
            int screenHeight = GameSession.GetInstance().ScreenHeight;
            System.Random random = GameSession.GetInstance().random;
            moteTimer += dt;
            while (moteTimer >= 0.05f && phase == SelectionPhase.Selecting)
            {
                moteTimer -= 0.05f;
                // Life 2.5 to 4.5 s and upward speed 40 to 130 px/s, with sideways drift up to 20
                // px/s either way. One mote in four is gold.
                float life = 2.5f + (float)random.NextDouble() * 2f;
                motes.Add(new Mote
                {
                    Position = new Microsoft.Xna.Framework.Vector2(random.Next(0, screenWidth), screenHeight + 8),
                    Velocity = new Microsoft.Xna.Framework.Vector2(((float)random.NextDouble() - 0.5f) * 40f, -(40f + (float)random.NextDouble() * 90f)),
                    Life = life,
                    MaxLife = life,
                    Size = 2f + (float)random.NextDouble() * 6f,
                    Tint = ((random.Next(4) == 0) ? Gold : new Microsoft.Xna.Framework.Color(64, 132, 222))
                });
            }
            for (int i = motes.Count - 1; i >= 0; i--)
            {
                Mote mote = motes[i];
                mote.Life -= dt;
                if (mote.Life <= 0f)
                {
                    motes.RemoveAt(i);
                    continue;
                }
                mote.Position += mote.Velocity * dt;
                motes[i] = mote;
            }
        }

        // Lays the cards out in a row. Where they stop is remembered in cardBounds so the
        // pick animation lines up exactly.
        private void LayoutCards()
        {
            int screenWidth = GameSession.GetInstance().ScreenWidth;
            int screenHeight = GameSession.GetInstance().ScreenHeight;
            // The count is at least 1, which keeps the width division defined when there are no
            // cards. Offers of more than three cards get tighter gaps and margins.
            int count = System.Math.Max(1, visibleCount);
            int gap = count > 3 ? 24 : 34;
            int margin = count > 3 ? 60 : 80;
            // Work out how tall a card is allowed to be before scaling.
            Microsoft.Xna.Framework.Graphics.Texture2D art = GameSession.GetInstance().textures.GetTile(0);
            float aspect = ((art != null) ? ((float)art.Width / (float)art.Height) : 0.72f);
            // Example: 1920x1080 with five cards and no art gives aspect 0.72. The width is
            // min(540, (1920 - 120 - 96) / 5) = 340, the height 340 / 0.72 = 472, and maxHeight
            // 830.
            int cardWidth = System.Math.Min(540, (screenWidth - margin * 2 - gap * (count - 1)) / count);
            int maxHeight = screenHeight - 250;
            int cardHeight = (int)((float)cardWidth / aspect);
            if (cardHeight > maxHeight)
            {
                // Too tall in this window - scale down to fit rather than run off the bottom.
                cardHeight = maxHeight;
                cardWidth = (int)((float)cardHeight * aspect);
            }
            // Continuing the example: top = 150 + max(0, (830 - 472) / 2 - 20) = 309. The extra
            // 150 leaves room for the title and subtitle.
            int top = 150 + System.Math.Max(0, (maxHeight - cardHeight) / 2 - 20);
            int rowWidth = count * cardWidth + (count - 1) * gap;
            // The row is centred: rowWidth = 5 * 340 + 4 * 24 = 1796, so left = (1920 - 1796) / 2
            // = 62.
            int left = (screenWidth - rowWidth) / 2;
            rerollButton = Microsoft.Xna.Framework.Rectangle.Empty;
            if (this.CanReroll)
            {
                int width = 220;
                int height = 46;
                // The button is centred 16 px below the cards but is held at least 10 px above the
                // screen bottom.
                rerollButton = new Microsoft.Xna.Framework.Rectangle((screenWidth - width) / 2, System.Math.Min(screenHeight - height - 10, top + cardHeight + 16), width, height);
            }
            for (int i = 0; i < count; i++)
            {
                // Cards enter one after another, 0.12 s apart. Each slides up 90 px over 0.35 s
                // with a quadratic ease-out, so the motion starts fast and settles.
                float delay = 0.1f + (float)i * 0.12f;
                float progress = Microsoft.Xna.Framework.MathHelper.Clamp((openTime - delay) / 0.35f, 0f, 1f);
                // Example: halfway through, progress 0.5 gives eased 0.75 and slide (int)(0.25 *
                // 90) = 22 px.
                float eased = 1f - (1f - progress) * (1f - progress);
                int slide = (int)((1f - eased) * 90f);
                int lift = (int)(hoverAmounts[i] * 12f);
                int x = left + i * (cardWidth + gap);
                int y = top + slide - lift;
                if (phase == SelectionPhase.Revealing)
                {
                    float t = revealTime;
                    if (i == pickedIndex)
                    {
                        // The picked card swells by up to 5% at t = 0.175 s and is back to its
                        // normal size at 0.35 s, growing around its centre.
                        float pop = System.MathF.Sin(Microsoft.Xna.Framework.MathHelper.Clamp(t / 0.35f, 0f, 1f) * System.MathF.PI) * 0.05f;
                        int growX = (int)(cardWidth * pop);
                        int growY = (int)(cardHeight * pop);
                        cardBounds[i] = new Microsoft.Xna.Framework.Rectangle(x - growX / 2, y - growY / 2, cardWidth + growX, cardHeight + growY);
                        continue;
                    }
                    // The other cards fall with a quadratic ease over 0.6 s, ending at
                    // screenHeight + 60, off the bottom of the screen.
                    float drop = Microsoft.Xna.Framework.MathHelper.Clamp(t / 0.6f, 0f, 1f);
                    y += (int)(drop * drop * (float)(screenHeight - y + 60));
                }
                cardBounds[i] = new Microsoft.Xna.Framework.Rectangle(x, y, cardWidth, cardHeight);
            }
        }

        /// <summary>
        /// Draws the whole menu from the current state: backdrop, motes, title and subtitle, cards
        /// with the picked card last, the reroll button, the reveal effects and the sparks. It
        /// draws nothing while closed or when the pixel texture or font is missing.
        /// </summary>
        public void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            if (!this.isOpen)
            {
                return;
            }
            Microsoft.Xna.Framework.Graphics.Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
            Microsoft.Xna.Framework.Graphics.SpriteFont font = GameSession.GetInstance().Font;
            if (pixel is null || font is null)
            {
                return;
            }
            int screenWidth = GameSession.GetInstance().ScreenWidth;
            int screenHeight = GameSession.GetInstance().ScreenHeight;
            // The fade-in takes 1/3 s from openTime, so it replays after a reroll or an extra
            // pass.
            float fade = Microsoft.Xna.Framework.MathHelper.Clamp(this.openTime * 3f, 0f, 1f);
            if (this.phase == SelectionPhase.Revealing && this.revealTime > FadeOutStart)
            {
                // Example: at revealTime 1.325 the factor is 1 - 0.225 / 0.45 = 0.5, and it
                // reaches 0 at RevealDuration.
                fade *= Microsoft.Xna.Framework.MathHelper.Clamp(1f - (this.revealTime - FadeOutStart) / 0.44999993f, 0f, 1f);
            }
            // The pulse runs between 0 and 1 with a period of 2π / 2.5 ≈ 2.5 s. It brightens the
            // card glow layers.
            float pulse = (float)(System.Math.Sin((double)this.time * 2.5) * 0.5 + 0.5);
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(0, 0, screenWidth, screenHeight), Microsoft.Xna.Framework.Color.Black * (0.84f * fade));
            foreach (Mote mote in this.motes)
            {
                float moteAlpha = mote.Life / mote.MaxLife * 0.5f * fade;
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)mote.Position.X, (int)mote.Position.Y, (int)mote.Size, (int)mote.Size), mote.Tint * moteAlpha);
            }
            string title = (this.isLevelOffer ? StringTable.axh() : StringTable.axH());
            float titleScale = 1.6f;
            Microsoft.Xna.Framework.Vector2 titleSize = font.MeasureString(title) * titleScale;
            Microsoft.Xna.Framework.Vector2 titlePosition = new Microsoft.Xna.Framework.Vector2(((float)screenWidth - titleSize.X) / 2f, 34f);
            spriteBatch.DrawString(font, title, titlePosition + new Microsoft.Xna.Framework.Vector2(3f, 3f), Microsoft.Xna.Framework.Color.Black * (0.7f * fade), 0f, Microsoft.Xna.Framework.Vector2.Zero, titleScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, titlePosition + Microsoft.Xna.Framework.Vector2.One, Violet * (0.5f * fade), 0f, Microsoft.Xna.Framework.Vector2.Zero, titleScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, titlePosition, Gold * fade, 0f, Microsoft.Xna.Framework.Vector2.Zero, titleScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            // The starter offer has a fixed subtitle. The level offer shows the level with one of
            // two suffixes depending on whether more passes follow.
            string subtitle = ((!this.isLevelOffer) ? StringTable.axI() : ((this.passesLeft > 1) ? $"{StringTable.axi()}{this.level}{StringTable.axj()}" : $"{StringTable.axi()}{this.level}{StringTable.axJ()}"));
            float subtitleScale = 0.95f;
            Microsoft.Xna.Framework.Vector2 subtitleSize = font.MeasureString(subtitle) * subtitleScale;
            Microsoft.Xna.Framework.Vector2 subtitlePosition = new Microsoft.Xna.Framework.Vector2(((float)screenWidth - subtitleSize.X) / 2f, titlePosition.Y + titleSize.Y + 10f);
            spriteBatch.DrawString(font, subtitle, subtitlePosition, new Microsoft.Xna.Framework.Color(200, 190, 230) * (0.85f * fade), 0f, Microsoft.Xna.Framework.Vector2.Zero, subtitleScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            // The picked card is drawn last so it sits on top of the others.
            for (int i = 0; i < this.offers.Count; i++)
            {
                if (i != this.pickedIndex)
                {
                    this.DrawCard(spriteBatch, i, fade, pulse);
                }
            }
            if (this.pickedIndex >= 0 && this.pickedIndex < this.offers.Count)
            {
                this.DrawCard(spriteBatch, this.pickedIndex, fade, pulse);
            }
            // Drawn only while Selecting, so the button disappears during the reveal even though
            // CanReroll is unchanged.
            if (this.phase == SelectionPhase.Selecting && this.CanReroll && this.rerollButton != Microsoft.Xna.Framework.Rectangle.Empty)
            {
                bool hot = this.rerollButton.Contains(ScaledMouse.GetScaledState().Position);
                Microsoft.Xna.Framework.Color color = new Microsoft.Xna.Framework.Color(255, 200, 80);
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(this.rerollButton.X - 2, this.rerollButton.Y - 2, this.rerollButton.Width + 4, this.rerollButton.Height + 4), (hot ? Microsoft.Xna.Framework.Color.White : color * 0.8f) * (0.75f * fade));
                spriteBatch.Draw(pixel, this.rerollButton, PanelDark * (0.95f * fade));
                string label = StringTable.axK();
                Microsoft.Xna.Framework.Vector2 labelSize = font.MeasureString(label) * 0.9f;
                spriteBatch.DrawString(font, label, new Microsoft.Xna.Framework.Vector2((float)this.rerollButton.X + ((float)this.rerollButton.Width - labelSize.X) / 2f, (float)this.rerollButton.Y + ((float)this.rerollButton.Height - labelSize.Y) / 2f), (hot ? Microsoft.Xna.Framework.Color.White : color) * fade, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.9f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            }
            if (this.phase == SelectionPhase.Revealing && this.pickedIndex >= 0)
            {
                Microsoft.Xna.Framework.Rectangle rectangle = this.cardBounds[this.pickedIndex];
                // Shockwave rings + a brief flash over the card, fading out with the landing.
                for (int j = 0; j < 3; j++)
                {
                    // Three rings start 0.12 s apart. Each expands over 0.75 s to 0.9 of the card
                    // width while fading. The first is white, the later two gold.
                    float ring = (this.revealTime - (float)j * 0.12f) / 0.75f;
                    if (!(ring <= 0f) && !(ring >= 1f))
                    {
                        float radius = ring * ((float)rectangle.Width * 0.9f);
                        float alpha = (1f - ring) * 0.55f * fade;
                        DrawRing(spriteBatch, pixel, rectangle.Center.ToVector2(), radius, (j == 0) ? Microsoft.Xna.Framework.Color.White : Gold, alpha);
                    }
                }
                // A white flash over the inflated card fades from 0.5 to nothing in the first 0.28
                // s.
                float flash = Microsoft.Xna.Framework.MathHelper.Clamp(1f - this.revealTime / 0.28f, 0f, 1f);
                if (flash > 0f)
                {
                    Microsoft.Xna.Framework.Rectangle destinationRectangle = rectangle;
                    destinationRectangle.Inflate(18, 18);
                    spriteBatch.Draw(pixel, destinationRectangle, Microsoft.Xna.Framework.Color.White * (flash * 0.5f * fade));
                }
                string pickedLabel = (this.isLevelOffer ? StringTable.axL() : StringTable.axk());
                float pickedScale = 1.1f;
                Microsoft.Xna.Framework.Vector2 pickedSize = font.MeasureString(pickedLabel) * pickedScale;
                // The label above the picked card rises 8 px along a quarter sine over 0.4 s.
                float rise = System.MathF.Sin(Microsoft.Xna.Framework.MathHelper.Clamp(this.revealTime / 0.4f, 0f, 1f) * System.MathF.PI * 0.5f);
                Microsoft.Xna.Framework.Vector2 pickedPosition = new Microsoft.Xna.Framework.Vector2((float)rectangle.Center.X - pickedSize.X / 2f, (float)rectangle.Y - pickedSize.Y - 14f - rise * 8f);
                LootPicker.DrawOutlinedText(spriteBatch, font, pickedLabel, pickedPosition, pickedScale, Gold * fade, Microsoft.Xna.Framework.Color.Black * (0.85f * fade));
            }
            // Sparks are drawn after everything else so they stay on top of the picked card.
            foreach (Spark spark in this.sparks)
            {
                float life = spark.Life / spark.MaxLife * fade;
                // The square shrinks from full size to half as life runs out, and a 1-pixel white
                // core sits at its corner.
                int size = System.Math.Max(1, (int)(spark.Size * (0.5f + 0.5f * life)));
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)spark.Position.X, (int)spark.Position.Y, size, size), spark.Tint * life);
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)spark.Position.X, (int)spark.Position.Y, 1, 1), Microsoft.Xna.Framework.Color.White * life);
            }
        }

        // A ring of tiny squares.
        private static void DrawRing(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.Texture2D pixel, Microsoft.Xna.Framework.Vector2 center, float radius, Microsoft.Xna.Framework.Color color, float alpha)
        {
            // Segment count grows with radius and is held between 24 and 72. For example, radius
            // 100 gives 50 points and radius 300 gives 72.
            int segments = System.Math.Clamp((int)(radius * 0.5f), 24, 72);
            for (int i = 0; i < segments; i++)
            {
                float angle = (float)System.Math.PI * 2f * (float)i / (float)segments;
                Microsoft.Xna.Framework.Vector2 point = center + new Microsoft.Xna.Framework.Vector2(System.MathF.Cos(angle), System.MathF.Sin(angle)) * radius;
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)point.X - 2, (int)point.Y - 2, 4, 4), color * alpha);
            }
        }

        /// <summary>
        /// Draws one card, given by its index into offers and cardBounds. It stacks glow layers and
        /// a bevelled frame, then the cropped art or a gradient face, decoration, the details text
        /// for the offer kind, and effects scaled by rarity. The hover pill is added while
        /// selecting.
        /// </summary>
        private void DrawCard(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, int index, float fade, float pulse)
        {
            Microsoft.Xna.Framework.Graphics.Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
            Microsoft.Xna.Framework.Graphics.SpriteFont font = GameSession.GetInstance().Font;
            ItemDefinition item = offers[index];
            Microsoft.Xna.Framework.Rectangle rectangle = cardBounds[index];
            float hover = hoverAmounts[index];
            float alpha = fade;
            // During the reveal, cards that were not picked fade out over 0.55 s and stop being
            // drawn once alpha falls to 0.01 or below.
            if (this.phase == SelectionPhase.Revealing && index != this.pickedIndex)
            {
                alpha *= Microsoft.Xna.Framework.MathHelper.Clamp(1f - revealTime / 0.55f, 0f, 1f);
            }
            if (alpha <= 0.01f)
            {
                return;
            }
            Microsoft.Xna.Framework.Color rarityColor = LootPicker.GetRarityColor(item.Rarity);
            // This rarity step, 1 to 4, scales the grid-line count, the ember count and the aura
            // count below.
            int tier = item.Rarity switch
            {
                rarity.MYTHIC => 2,
                rarity.LEGENDARY => 3,
                rarity.GODLY => 4,
                rarity.CURSED => 4,
                _ => 1,
            };
            // GODLY accents cycle hue at a quarter turn per second, offset 0.13 per card, so
            // neighbouring GODLY cards differ in colour.
            Microsoft.Xna.Framework.Color accent = item.Rarity == rarity.GODLY ? LootPicker.HsvToColor(((time * 0.25f) + (index * 0.13f)) % 1f, 0.75f, 1f) : rarityColor;
            Microsoft.Xna.Framework.Color light = Microsoft.Xna.Framework.Color.Lerp(accent, Microsoft.Xna.Framework.Color.White, 0.55f);
            Microsoft.Xna.Framework.Color dark = Microsoft.Xna.Framework.Color.Lerp(accent, Microsoft.Xna.Framework.Color.Black, 0.55f);
            // The picked card glows at full strength during the reveal; otherwise the glow follows
            // hover.
            float glow = ((this.phase == SelectionPhase.Revealing && index == this.pickedIndex) ? 1f : hover);
            Microsoft.Xna.Framework.Rectangle outerGlow = rectangle;
            outerGlow.Inflate(26, 26);
            // Three nested translucent layers, inflated 26, 15 and 7 px, build a soft halo. Each
            // layer's opacity rises with glow and pulse.
            spriteBatch.Draw(pixel, outerGlow, accent * ((0.04f + 0.07f * glow + 0.02f * pulse) * alpha));
            Microsoft.Xna.Framework.Rectangle midGlow = rectangle;
            midGlow.Inflate(15, 15);
            spriteBatch.Draw(pixel, midGlow, accent * ((0.08f + 0.13f * glow + 0.03f * pulse) * alpha));
            Microsoft.Xna.Framework.Rectangle innerGlow = rectangle;
            innerGlow.Inflate(7, 7);
            spriteBatch.Draw(pixel, innerGlow, accent * ((0.17f + 0.3f * glow + 0.06f * pulse) * alpha));
            Microsoft.Xna.Framework.Rectangle frame = rectangle;
            frame.Inflate(4, 4);
            // The frame has a light top and left edge and a dark bottom and right edge, which
            // gives it a raised look.
            spriteBatch.Draw(pixel, frame, Microsoft.Xna.Framework.Color.Lerp(accent * 0.8f, Microsoft.Xna.Framework.Color.White, 0.2f * glow) * (0.95f * alpha));
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(frame.X, frame.Y, frame.Width, 1), light * (0.9f * alpha));
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(frame.X, frame.Y, 1, frame.Height), light * (0.9f * alpha));
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(frame.X, frame.Bottom - 1, frame.Width, 1), dark * (0.9f * alpha));
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(frame.Right - 1, frame.Y, 1, frame.Height), dark * (0.9f * alpha));
            // Level offers reuse three tiles by position, so cards 0..4 use tiles 0, 1, 2, 0, 1.
            // Starter cards use tiles 0..2 directly.
            Microsoft.Xna.Framework.Graphics.Texture2D art = GameSession.GetInstance().textures.GetTile(isLevelOffer ? index % 3 : index);
            if (art is not null)
            {
                // Crop the art to the card's shape.
                float cardAspect = (float)rectangle.Width / (float)rectangle.Height;
                Microsoft.Xna.Framework.Rectangle source;
                // Wider art is cropped from the centre. Taller art keeps its bottom part. Example:
                // 400x800 art on a card with aspect 0.72 gives cropHeight 555 taken from y = 245.
                if ((float)art.Width / (float)art.Height > cardAspect)
                {
                    int cropWidth = System.Math.Max(1, (int)((float)art.Height * cardAspect));
                    source = new Microsoft.Xna.Framework.Rectangle((art.Width - cropWidth) / 2, 0, cropWidth, art.Height);
                }
                else
                {
                    int cropHeight = System.Math.Max(1, (int)((float)art.Width / cardAspect));
                    source = new Microsoft.Xna.Framework.Rectangle(0, art.Height - cropHeight, art.Width, cropHeight);
                }
                spriteBatch.Draw(art, rectangle, new Microsoft.Xna.Framework.Rectangle?(source), Microsoft.Xna.Framework.Color.White * (0.95f * alpha));
                // Darkening the whole card, then adding a gradient over its lower 70%, keeps the
                // text readable on the art.
                spriteBatch.Draw(pixel, rectangle, Microsoft.Xna.Framework.Color.Black * (0.22f * alpha));
                int shadeTop = rectangle.Y + (int)((float)rectangle.Height * 0.3f);
                LootPicker.DrawVerticalGradient(spriteBatch, pixel, new Microsoft.Xna.Framework.Rectangle(rectangle.X, shadeTop, rectangle.Width, rectangle.Bottom - shadeTop), Microsoft.Xna.Framework.Color.Transparent, Microsoft.Xna.Framework.Color.Black * 0.62f, alpha);
            }
            else
            {
                // No art: a coloured gradient face.
                LootPicker.DrawVerticalGradient(spriteBatch, pixel, rectangle, Microsoft.Xna.Framework.Color.Lerp(PanelDark, accent, 0.28f), PanelDark, alpha * 0.98f);
                LootPicker.DrawDotPattern(spriteBatch, pixel, rectangle, Microsoft.Xna.Framework.Color.White * (0.025f * alpha), 18);
            }
            LootPicker.DrawShadow(spriteBatch, pixel, rectangle, alpha);
            Microsoft.Xna.Framework.Rectangle inner = rectangle;
            inner.Inflate(-5, -5);
            LootPicker.DrawBorder(spriteBatch, pixel, inner, 1, light * (0.3f * alpha));
            // Grid lines run from 9 for tier 1 up to 18 for tier 4.
            LootPicker.DrawGridLines(spriteBatch, pixel, inner, accent * (0.55f * alpha), 6 + tier * 3);
            LootPicker.DrawCornerBrackets(spriteBatch, pixel, rectangle, 18, 2, light * alpha);
            Microsoft.Xna.Framework.Point[] corners = { new Microsoft.Xna.Framework.Point(rectangle.X, rectangle.Y), new Microsoft.Xna.Framework.Point(rectangle.Right, rectangle.Y), new Microsoft.Xna.Framework.Point(rectangle.X, rectangle.Bottom), new Microsoft.Xna.Framework.Point(rectangle.Right, rectangle.Bottom) };
            for (int i = 0; i < corners.Length; i++)
            {
                LootPicker.DrawDisc(spriteBatch, pixel, corners[i], 6, accent * alpha, Microsoft.Xna.Framework.Color.White * (0.8f * alpha));
            }
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(rectangle.X + 1, rectangle.Y + 1, rectangle.Width - 2, 3), accent * (0.7f * alpha));
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(rectangle.X + rectangle.Width / 4, rectangle.Y + 2, rectangle.Width / 2, 1), Microsoft.Xna.Framework.Color.White * (0.5f * alpha));
            if (isLevelOffer)
            {
                DrawOfferDetails(spriteBatch, pixel, font, item, index, rectangle, rarityColor, accent, light, alpha);
            }
            else
            {
                DrawStarterDetails(spriteBatch, pixel, font, item, index, rectangle, rarityColor, accent, light, alpha);
            }
            LootPicker.DrawEmbers(spriteBatch, pixel, rectangle, accent, time, index, 8 + tier * 3, alpha);
            LootPicker.DrawSweepGlint(spriteBatch, pixel, rectangle, time + (float)index * 0.9f, alpha * (0.5f + 0.5f * glow));
            // Aura count is the rarity tier plus 2 while the glow is above 0.5. That ranges from 1
            // to 6.
            int auraCount = tier + ((glow > 0.5f) ? 2 : 0);
            if (auraCount > 0)
            {
                LootPicker.DrawAura(spriteBatch, pixel, rectangle, Microsoft.Xna.Framework.Color.Lerp(rarityColor, Microsoft.Xna.Framework.Color.White, 0.45f), time, index, auraCount, alpha);
            }
            // Hover pill on the card.
            if (this.phase == SelectionPhase.Selecting && hover > 0.5f)
            {
                string text = (isLevelOffer ? StringTable.axM() : StringTable.axl());
                float textScale = 0.9f;
                Microsoft.Xna.Framework.Vector2 textSize = font.MeasureString(text) * textScale;
                Microsoft.Xna.Framework.Rectangle pill = new Microsoft.Xna.Framework.Rectangle(rectangle.Center.X - (int)textSize.X / 2 - 14, rectangle.Bottom - (int)textSize.Y - 18, (int)textSize.X + 28, (int)textSize.Y + 10);
                spriteBatch.Draw(pixel, pill, accent * (0.9f * alpha * hover));
                LootPicker.DrawBorder(spriteBatch, pixel, pill, 1, Microsoft.Xna.Framework.Color.White * (0.85f * alpha * hover));
                spriteBatch.DrawString(font, text, new Microsoft.Xna.Framework.Vector2(pill.X + 14, pill.Y + 5), Microsoft.Xna.Framework.Color.Black * (0.9f * alpha * hover), 0f, Microsoft.Xna.Framework.Vector2.Zero, textScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Lays out a starter card from top to bottom: a labelled plate by position, the framed
        /// icon, the name, the summary flanked by rules, the main stat, a curse line if cursed,
        /// then trait and tooltip sections. A running y carries each element's bottom to the next.
        /// </summary>
        private void DrawStarterDetails(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.Texture2D pixel, Microsoft.Xna.Framework.Graphics.SpriteFont font, ItemDefinition item, int index, Microsoft.Xna.Framework.Rectangle bounds, Microsoft.Xna.Framework.Color rarityColor, Microsoft.Xna.Framework.Color accent, Microsoft.Xna.Framework.Color light, float alpha)
        {
            int padding = 22;
            int left = bounds.X + padding;
            int width = bounds.Width - padding * 2;
            float y = bounds.Y + 14;
            // Index comes straight from the card position, so it assumes the three starter
            // positions 0..2.
            string label = StarterLabels[index];
            Microsoft.Xna.Framework.Color labelColor = StarterLabelColors[index];
            float labelScale = 0.9f;
            Microsoft.Xna.Framework.Vector2 labelSize = font.MeasureString(label) * labelScale;
            Microsoft.Xna.Framework.Rectangle plate = new Microsoft.Xna.Framework.Rectangle(left, (int)y, width, (int)labelSize.Y + 10);
            LootPicker.DrawRoundedFill(spriteBatch, pixel, plate, Microsoft.Xna.Framework.Color.Lerp(PanelDark, labelColor, 0.35f) * (0.95f * alpha), Microsoft.Xna.Framework.Color.Lerp(labelColor, Microsoft.Xna.Framework.Color.White, 0.5f) * (0.7f * alpha));
            LootPicker.DrawOutlinedText(spriteBatch, font, label, new Microsoft.Xna.Framework.Vector2((float)bounds.Center.X - labelSize.X / 2f, y + 5f), labelScale, labelColor * alpha, Microsoft.Xna.Framework.Color.Black * (0.85f * alpha));
            y = plate.Bottom + 12;
            int iconSize = 88;
            Microsoft.Xna.Framework.Rectangle icon = new Microsoft.Xna.Framework.Rectangle(bounds.Center.X - (iconSize + 16) / 2, (int)y, iconSize + 16, iconSize + 16);
            spriteBatch.Draw(pixel, icon, new Microsoft.Xna.Framework.Color(25, 20, 40) * (0.8f * alpha));
            LootPicker.DrawRadialRays(spriteBatch, pixel, icon.Center.ToVector2(), icon, rarityColor, alpha, time, index, hoverAmounts[index]);
            LootPicker.DrawBorder(spriteBatch, pixel, icon, 2, rarityColor * (0.7f * alpha));
            foreach (Microsoft.Xna.Framework.Point point in new Microsoft.Xna.Framework.Point[]
            {
                new Microsoft.Xna.Framework.Point(icon.X, icon.Y),
                new Microsoft.Xna.Framework.Point(icon.Right, icon.Y),
                new Microsoft.Xna.Framework.Point(icon.X, icon.Bottom),
                new Microsoft.Xna.Framework.Point(icon.Right, icon.Bottom)
            })
            {
                LootPicker.DrawDisc(spriteBatch, pixel, point, 4, accent * (0.9f * alpha), light * alpha);
            }
            if (item.Icon is not null)
            {
                spriteBatch.Draw(item.Icon, new Microsoft.Xna.Framework.Rectangle(icon.X + 8, icon.Y + 8, iconSize, iconSize), Microsoft.Xna.Framework.Color.White * alpha);
            }
            y = icon.Bottom + 12;
            string name = item.Name ?? StringTable.aqR();
            float nameScale = 1.05f;
            Microsoft.Xna.Framework.Vector2 nameSize = font.MeasureString(name) * nameScale;
            // Text wider than the inner width is scaled down to fit exactly. Example: width 296
            // and name width 370 at 1.05 give scale 1.05 * 296 / 370 = 0.84.
            if (nameSize.X > (float)width)
            {
                nameScale *= width / nameSize.X;
                nameSize = font.MeasureString(name) * nameScale;
            }
            LootPicker.DrawOutlinedText(spriteBatch, font, name, new Microsoft.Xna.Framework.Vector2((float)bounds.Center.X - nameSize.X / 2f, y), nameScale, rarityColor * alpha, Microsoft.Xna.Framework.Color.Black * (0.85f * alpha));
            y += nameSize.Y + 4f;
            string summary = item.Summarize();
            float summaryScale = 0.85f;
            Microsoft.Xna.Framework.Vector2 summarySize = font.MeasureString(summary) * summaryScale;
            Microsoft.Xna.Framework.Vector2 position = new Microsoft.Xna.Framework.Vector2((float)bounds.Center.X - summarySize.X / 2f, y);
            LootPicker.DrawOutlinedText(spriteBatch, font, summary, position, summaryScale, Microsoft.Xna.Framework.Color.Lerp(rarityColor, Microsoft.Xna.Framework.Color.White, 0.35f) * alpha, Microsoft.Xna.Framework.Color.Black * (0.7f * alpha));
            int lineY = (int)(position.Y + summarySize.Y / 2f);
            // Rules run from the inner left edge to 12 px before the summary, and from 12 px after
            // it to the right padding. Small discs sit 10 px out on each side.
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(left, lineY, (int)(position.X - left - 12f), 1), accent * (0.45f * alpha));
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)(position.X + summarySize.X + 12f), lineY, (int)(bounds.Right - padding - (position.X + summarySize.X + 12f)), 1), accent * (0.45f * alpha));
            LootPicker.DrawDisc(spriteBatch, pixel, new Microsoft.Xna.Framework.Point((int)position.X - 10, lineY), 3, accent * alpha, light * alpha);
            LootPicker.DrawDisc(spriteBatch, pixel, new Microsoft.Xna.Framework.Point((int)(position.X + summarySize.X) + 10, lineY), 3, accent * alpha, light * alpha);
            y += summarySize.Y + 12f;
            string stat = DescribeMainStat(item);
            float statScale = 1f;
            Microsoft.Xna.Framework.Vector2 statSize = font.MeasureString(stat) * statScale;
            if (statSize.X > (float)width)
            {
                statScale *= width / statSize.X;
                statSize = font.MeasureString(stat) * statScale;
            }
            LootPicker.DrawOutlinedText(spriteBatch, font, stat, new Microsoft.Xna.Framework.Vector2((float)bounds.Center.X - statSize.X / 2f, y), statScale, StatBlue * alpha, Microsoft.Xna.Framework.Color.Black * (0.8f * alpha));
            y += statSize.Y + 14f;
            // The curse line is drawn from GetGradeDescription and pushes the sections below it
            // down.
            if (item.IsCursed)
            {
                string curse = ItemDefinition.GetGradeDescription(item.Effect);
                float curseScale = 0.85f;
                Microsoft.Xna.Framework.Vector2 curseSize = font.MeasureString(curse) * curseScale;
                if (curseSize.X > (float)width)
                {
                    curseScale *= width / curseSize.X;
                    curseSize = font.MeasureString(curse) * curseScale;
                }
                LootPicker.DrawOutlinedText(spriteBatch, font, curse, new Microsoft.Xna.Framework.Vector2((float)bounds.Center.X - curseSize.X / 2f, y), curseScale, Microsoft.Xna.Framework.Color.DarkOrchid * alpha, Microsoft.Xna.Framework.Color.Black * (0.8f * alpha));
                y += curseSize.Y + 12f;
            }
            // Starter cards always draw both sections, even when the trait or tooltip text is
            // empty.
            y = DrawSection(spriteBatch, pixel, font, bounds, left, y, width, alpha, StringTable.axm(), TraitPurple, TraitUtility.GetTraitName(item.Traits), TraitUtility.GetTraitDescription(item.Traits), accent, 4);
            y = DrawSection(spriteBatch, pixel, font, bounds, left, y, width, alpha, StringTable.axN(), Gold, item.Tooltip ?? StringTable.t(), item.Subtitle ?? StringTable.t(), accent, 4);
        }

        /// <summary>
        /// Lays out a level-offer card. Tagged items get a short layout: summary plus a tags
        /// section of up to 8 lines. Other items list the main stat, the drawback or curse, the
        /// element, then trait and tooltip sections, each shown only when it applies.
        /// </summary>
        private void DrawOfferDetails(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.Texture2D pixel, Microsoft.Xna.Framework.Graphics.SpriteFont font, ItemDefinition item, int index, Microsoft.Xna.Framework.Rectangle bounds, Microsoft.Xna.Framework.Color rarityColor, Microsoft.Xna.Framework.Color accent, Microsoft.Xna.Framework.Color light, float alpha)
        {
            int padding = 22;
            int left = bounds.X + padding;
            int width = bounds.Width - padding * 2;
            float y = bounds.Y + 14;
            // A tagged item shows a fixed gold header and moves its summary further down. Others
            // show their summary in the header, coloured by rarity.
            string header = (item.HasTags ? StringTable.axn() : item.Summarize());
            Microsoft.Xna.Framework.Color headerColor = (item.HasTags ? Gold : rarityColor);
            float headerScale = 0.9f;
            Microsoft.Xna.Framework.Vector2 headerSize = font.MeasureString(header) * headerScale;
            if (headerSize.X > (float)width)
            {
                headerScale *= width / headerSize.X;
                headerSize = font.MeasureString(header) * headerScale;
            }
            Microsoft.Xna.Framework.Rectangle plate = new Microsoft.Xna.Framework.Rectangle(left, (int)y, width, (int)headerSize.Y + 10);
            LootPicker.DrawRoundedFill(spriteBatch, pixel, plate, Microsoft.Xna.Framework.Color.Lerp(PanelDark, headerColor, 0.35f) * (0.95f * alpha), Microsoft.Xna.Framework.Color.Lerp(headerColor, Microsoft.Xna.Framework.Color.White, 0.5f) * (0.7f * alpha));
            LootPicker.DrawOutlinedText(spriteBatch, font, header, new Microsoft.Xna.Framework.Vector2((float)bounds.Center.X - headerSize.X / 2f, y + 5f), headerScale, headerColor * alpha, Microsoft.Xna.Framework.Color.Black * (0.85f * alpha));
            y = plate.Bottom + 12;
            int iconSize = 88;
            Microsoft.Xna.Framework.Rectangle icon = new Microsoft.Xna.Framework.Rectangle(bounds.Center.X - (iconSize + 16) / 2, (int)y, iconSize + 16, iconSize + 16);
            spriteBatch.Draw(pixel, icon, new Microsoft.Xna.Framework.Color(25, 20, 40) * (0.8f * alpha));
            LootPicker.DrawRadialRays(spriteBatch, pixel, icon.Center.ToVector2(), icon, rarityColor, alpha, time, index, hoverAmounts[index]);
            LootPicker.DrawBorder(spriteBatch, pixel, icon, 2, rarityColor * (0.7f * alpha));
            foreach (Microsoft.Xna.Framework.Point point in new Microsoft.Xna.Framework.Point[]
            {
                new Microsoft.Xna.Framework.Point(icon.X, icon.Y),
                new Microsoft.Xna.Framework.Point(icon.Right, icon.Y),
                new Microsoft.Xna.Framework.Point(icon.X, icon.Bottom),
                new Microsoft.Xna.Framework.Point(icon.Right, icon.Bottom)
            })
            {
                LootPicker.DrawDisc(spriteBatch, pixel, point, 4, accent * (0.9f * alpha), light * alpha);
            }
            if (item.Icon is not null)
            {
                spriteBatch.Draw(item.Icon, new Microsoft.Xna.Framework.Rectangle(icon.X + 8, icon.Y + 8, iconSize, iconSize), Microsoft.Xna.Framework.Color.White * alpha);
            }

            y = icon.Bottom + 12;
            string name = item.Name ?? StringTable.aqR();
            float nameScale = 1.05f;
            Microsoft.Xna.Framework.Vector2 nameSize = font.MeasureString(name) * nameScale;
            if (nameSize.X > (float)width)
            {
                nameScale *= width / nameSize.X;
                nameSize = font.MeasureString(name) * nameScale;
            }
            LootPicker.DrawOutlinedText(spriteBatch, font, name, new Microsoft.Xna.Framework.Vector2((float)bounds.Center.X - nameSize.X / 2f, y), nameScale, rarityColor * alpha, Microsoft.Xna.Framework.Color.Black * (0.85f * alpha));
            y += nameSize.Y + 12f;

            // The tagged branch returns here, so stats, drawbacks, element and trait text are not
            // drawn for tagged items.
            if (item.HasTags)
            {
                string summary = item.Summarize();
                float summaryScale = 0.85f;
                Microsoft.Xna.Framework.Vector2 summarySize = font.MeasureString(summary) * summaryScale;
                LootPicker.DrawOutlinedText(spriteBatch, font, summary, new Microsoft.Xna.Framework.Vector2((float)bounds.Center.X - summarySize.X / 2f, y), summaryScale, Microsoft.Xna.Framework.Color.Lerp(rarityColor, Microsoft.Xna.Framework.Color.White, 0.35f) * alpha, Microsoft.Xna.Framework.Color.Black * (0.7f * alpha));
                y += summarySize.Y + 12f;
                DrawSection(spriteBatch, pixel, font, bounds, left, y, width, alpha, StringTable.axO(), Gold, item.Tags ?? StringTable.t(), item.Subtitle ?? StringTable.t(), accent, 8);
                return;
            }
            string stat = DescribeMainStat(item);
            float statScale = 1f;
            Microsoft.Xna.Framework.Vector2 statSize = font.MeasureString(stat) * statScale;
            if (statSize.X > (float)width)
            {
                statScale *= width / statSize.X;
                statSize = font.MeasureString(stat) * statScale;
            }
            LootPicker.DrawOutlinedText(spriteBatch, font, stat, new Microsoft.Xna.Framework.Vector2((float)bounds.Center.X - statSize.X / 2f, y), statScale, StatBlue * alpha, Microsoft.Xna.Framework.Color.Black * (0.8f * alpha));
            y += statSize.Y + 14f;

            // For a cursed item the grade description replaces the stat drawback and is drawn in
            // DarkOrchid. Otherwise a non-null drawback is drawn in red.
            string drawback = DescribeDrawback(item);
            if (item.Rarity == rarity.CURSED)
            {
                drawback = ItemDefinition.GetGradeDescription(item.Effect);
            }
            if (drawback is not null)
            {
                float drawbackScale = 0.85f;
                Microsoft.Xna.Framework.Vector2 drawbackSize = font.MeasureString(drawback) * drawbackScale;
                if (drawbackSize.X > (float)width)
                {
                    drawbackScale *= width / drawbackSize.X;
                    drawbackSize = font.MeasureString(drawback) * drawbackScale;
                }
                Microsoft.Xna.Framework.Color drawbackColor = (item.Rarity == rarity.CURSED ? Microsoft.Xna.Framework.Color.DarkOrchid : new Microsoft.Xna.Framework.Color(255, 90, 90));
                LootPicker.DrawOutlinedText(spriteBatch, font, drawback, new Microsoft.Xna.Framework.Vector2((float)bounds.Center.X - drawbackSize.X / 2f, y), drawbackScale, drawbackColor * alpha, Microsoft.Xna.Framework.Color.Black * (0.8f * alpha));
                y += drawbackSize.Y + 12f;
            }
            // The element line is tinted a quarter of the way toward white so it stays legible
            // over the dark shading.
            if (item.HasElement)
            {
                string element = ElementalEffects.DescribeElement(item);
                Microsoft.Xna.Framework.Color elementColor = ElementalEffects.GetElementColor(item.Element);
                float elementScale = 0.85f;
                Microsoft.Xna.Framework.Vector2 elementSize = font.MeasureString(element) * elementScale;
                if (elementSize.X > (float)width)
                {
                    elementScale *= width / elementSize.X;
                    elementSize = font.MeasureString(element) * elementScale;
                }
                LootPicker.DrawOutlinedText(spriteBatch, font, element, new Microsoft.Xna.Framework.Vector2((float)bounds.Center.X - elementSize.X / 2f, y), elementScale, Microsoft.Xna.Framework.Color.Lerp(elementColor, Microsoft.Xna.Framework.Color.White, 0.25f) * alpha, Microsoft.Xna.Framework.Color.Black * (0.8f * alpha));
                y += elementSize.Y + 12f;
            }
            // A Traits value of 0 skips the section, unlike starter cards, which always draw it.
            if (item.Traits != 0)
            {
                y = DrawSection(spriteBatch, pixel, font, bounds, left, y, width, alpha, StringTable.axm(), TraitPurple, TraitUtility.GetTraitName(item.Traits), TraitUtility.GetTraitDescription(item.Traits), accent, 4);
            }
            // The tooltip section is last, so its returned y is not needed.
            if (!string.IsNullOrEmpty(item.Tooltip))
            {
                DrawSection(spriteBatch, pixel, font, bounds, left, y, width, alpha, StringTable.axN(), Gold, item.Tooltip, item.Subtitle ?? StringTable.t(), accent, 4);
            }
        }

        // One labelled, wrapped block (a divider line into its label, then the body text) -
        // returns the y it ended at plus some breathing room for the next block.
        private static float DrawSection(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.Texture2D pixel, Microsoft.Xna.Framework.Graphics.SpriteFont font, Microsoft.Xna.Framework.Rectangle bounds, int left, float y, int width, float alpha, string label, Microsoft.Xna.Framework.Color labelColor, string heading, string body, Microsoft.Xna.Framework.Color lineColor, int maxLines = 4)
        {
            // Layout: the label between two divider lines, then the heading scaled to fit, then
            // the body wrapped to maxLines. Body lines stop once the next one would come within 10
            // px of the card bottom.
            float labelScale = 0.68f;
            float headingScale = 0.92f;
            float bodyScale = 0.8f;
            // Body line pitch is 80% of the font line spacing plus 3 px. Example: LineSpacing 24
            // gives 22.2 px.
            float lineHeight = (float)font.LineSpacing * bodyScale + 3f;
            Microsoft.Xna.Framework.Vector2 labelSize = font.MeasureString(label) * labelScale;
            int lineY = (int)(y + labelSize.Y / 2f);
            float labelX = (float)bounds.Center.X - labelSize.X / 2f;
            // The left rule ends 10 px before the label and the right rule starts 10 px after it,
            // both within left..left+width.
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(left, lineY, (int)(labelX - (float)left - 10f), 1), lineColor * (0.4f * alpha));
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)(labelX + labelSize.X + 10f), lineY, (int)((float)left + (float)width - (labelX + labelSize.X + 10f)), 1), lineColor * (0.4f * alpha));
            spriteBatch.DrawString(font, label, new Microsoft.Xna.Framework.Vector2(labelX, y), labelColor * (0.85f * alpha), 0f, Microsoft.Xna.Framework.Vector2.Zero, labelScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            y += labelSize.Y + 6f;
            Microsoft.Xna.Framework.Vector2 headingSize = font.MeasureString(heading) * headingScale;
            if (headingSize.X > (float)width)
            {
                headingScale *= (float)width / headingSize.X;
                headingSize = font.MeasureString(heading) * headingScale;
            }
            LootPicker.DrawOutlinedText(spriteBatch, font, heading, new Microsoft.Xna.Framework.Vector2((float)bounds.Center.X - headingSize.X / 2f, y), headingScale, labelColor * alpha, Microsoft.Xna.Framework.Color.Black * (0.8f * alpha));
            y += headingSize.Y + 4f;
            // The returned list is the shared WrapBuffer, so it is read completely before any
            // other wrap.
            List<string> lines = WrapText(body, font, bodyScale, width, maxLines);
            foreach (string line in lines)
            {
                // The bottom check can cut the body shorter than maxLines on short cards. Lines
                // that do not fit are simply not drawn.
                if (y + lineHeight > (float)bounds.Bottom - 10f)
                {
                    break;
                }
                Microsoft.Xna.Framework.Vector2 lineSize = font.MeasureString(line) * bodyScale;
                spriteBatch.DrawString(font, line, new Microsoft.Xna.Framework.Vector2((float)bounds.Center.X - lineSize.X / 2f, y), BodyText * alpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, bodyScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                y += lineHeight;
            }
            return y + 12f;
        }

        // The first positive stat of the item, formatted for the card.
        private static string DescribeMainStat(ItemDefinition item)
        {
            // Checks run in a fixed priority order and the first positive field wins. Example: an
            // item with both Weight and Speed shows Weight. Fractional fields are scaled by 100
            // before formatting.
            if (item.Weight > 0d) return $"{StringTable.bm()}{item.Weight.ToString(StringTable.DS())}{StringTable.auS()}";
            if (item.Durability > 0) return $"{StringTable.bm()}{item.Durability.ToString(StringTable.DO())}{StringTable.aur()}";
            if (item.MaxDamage > 0f) return $"{StringTable.bm()}{(item.MaxDamage * 100f).ToString(StringTable.DQ())}{StringTable.aLg()}";
            if (item.Value > 0f) return $"{StringTable.bm()}{(item.Value * 100f).ToString(StringTable.DQ())}{StringTable.aVM()}";
            if (item.MaxStack > 0) return $"{StringTable.bm()}{item.MaxStack.ToString(StringTable.DO())}{StringTable.aLG()}";
            if (item.Range > 0f) return $"{StringTable.bm()}{(item.Range * 100f).ToString(StringTable.DQ())}{StringTable.aVm()}";
            // MinDamage is formatted by TimeFormatter instead of the shared prefix and format
            // string.
            if (item.MinDamage > 0f) return $"{TimeFormatter.FormatRemainder(item.MinDamage)}{StringTable.aVN()}";
            if (item.Speed > 0f) return $"{StringTable.bm()}{(item.Speed * 100f).ToString(StringTable.DQ())}{StringTable.axo()}";
            if (item.Sharpness > 0f) return $"{StringTable.bm()}{(item.Sharpness * 100f).ToString(StringTable.DQ())}{StringTable.aVO()}";
            return StringTable.axP();
        }

        // The first negative stat of the item, or null when it has none.
        private static string DescribeDrawback(ItemDefinition item)
        {
            // Only MaxDamage, Value, Range and MaxStack are checked, in that order. The caller
            // skips drawing on null.
            if (item.MaxDamage < 0f)
            {
                return $"{(item.MaxDamage * 100f).ToString(StringTable.DQ())}{StringTable.aLg()}";
            }
            if (item.Value < 0f)
            {
                return $"{(item.Value * 100f).ToString(StringTable.DQ())}{StringTable.aVM()}";
            }
            if (item.Range < 0f)
            {
                return $"{(item.Range * 100f).ToString(StringTable.DQ())}{StringTable.aVm()}";
            }
            if (item.MaxStack < 0)
            {
                return $"{item.MaxStack.ToString(StringTable.DO())}{StringTable.aLG()}";
            }
            return null;
        }

        // Greedy word-wrap, capped at a given number of lines.
        private static System.Collections.Generic.List<string> WrapText(string text, Microsoft.Xna.Framework.Graphics.SpriteFont font, float scale, float maxWidth, int maxLines)
        {
            // The shared static buffer is cleared on entry, so an empty or null text returns an
            // empty list.
            WrapBuffer.Clear();
            if (string.IsNullOrEmpty(text))
            {
                return WrapBuffer;
            }
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            // The text is split on single spaces after one substitution. Runs of spaces leave
            // empty words, which the loop skips.
            string[] words = text.Replace(StringTable.ch(), StringTable.DL()).Split(' ');
            foreach (string word in words)
            {
                if (word.Length == 0)
                {
                    continue;
                }
                int length = stringBuilder.Length;
                if (length > 0)
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append(word);
                // On overflow the line is cut back to its length before this word. The cut text is
                // emitted and the word starts the next line. A single word too wide for an empty
                // line is kept whole instead, because length is 0.
                if (font.MeasureString(stringBuilder).X * scale > maxWidth && length > 0)
                {
                    stringBuilder.Length = length;
                    WrapBuffer.Add(stringBuilder.ToString());
                    // On reaching maxLines the last line gets a suffix and the remaining words are
                    // dropped. Example: maxLines 4 and ten lines' worth of text give four lines.
                    if (WrapBuffer.Count == maxLines)
                    {
                        string last = WrapBuffer[maxLines - 1];
                        WrapBuffer[maxLines - 1] = last + StringTable.axp();
                        return WrapBuffer;
                    }
                    stringBuilder.Clear();
                    stringBuilder.Append(word);
                }
            }
            // The unfinished last line is emitted only if the line cap was not reached.
            if (stringBuilder.Length > 0 && WrapBuffer.Count < maxLines)
            {
                WrapBuffer.Add(stringBuilder.ToString());
            }
            return WrapBuffer;
        }
    }
}
