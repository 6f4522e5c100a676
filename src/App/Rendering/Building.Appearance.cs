/*
 * Spreads incoming damage for two particular building kinds, assigns building ids and capacity,
 * draws a tooltip box, and builds an element-specific description string that is cached. Most
 * members read shared state through the GameSession singleton, such as the building map, the grid
 * tile size, the font, the textures and the id counter. SpreadDamage scans every building in
 * BuildingsByCell, keeps those passing IsHostileInRange, and divides part of the amount among
 * them. GetDescription returns BuildDescription's text and rebuilds it only when one of its cached
 * inputs changes. The remaining members are static lookup tables, small helper types and
 * predicates over grid entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Core;
using EvvaBex;
using Effects2;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ItemDefinition = Items.ItemDefinition;

namespace App.Rendering
{
    public partial class Building
    {
        /// <summary>
        /// True only for a different, non-null building that has the Spirit element and health and
        /// whose Position is within 320 units of this one's Position, measured between positions
        /// rather than centres.
        /// </summary>
        private bool IsSpiritNearby(Building other) => other != null && other != this && other.HasElement(EvvaBex.ElementType.Spirit) && other.HasHealth() && Vector2.Distance(other.Position, this.Position) <= 320f;

        /// <summary>
        /// Acts only when Kind equals one of the two StringTable kinds; any other building returns
        /// without change. When Level2 is zero or below, the whole amount comes off this building.
        /// Otherwise Level2 percent is shared among qualifying neighbours. For example, amount 1000
        /// with Level2 25 gives a share of 0.25, so 250 is shared and this building loses 750. With
        /// three neighbours, each loses 250 / 3 = 83, and the leftover 1 is not applied to any
        /// building.
        /// </summary>
        public void SpreadDamage(long amount)
        {
            if (this.Kind != StringTable.Ek() && this.Kind != StringTable.EL())
            {
                return;
            }

            if (this.Level2 <= 0)
            {
                this.MaxHealth(MaxHealth() - amount);
                FloatingTextManager.Show(
                    $"{this.CurrentIndex}{StringTable.aJx()}",
                    $"{amount}",
                    this.Position + new Vector2(this.Sprite.Width / 2, -20),
                    Color.MonoGameOrange,
                    false, false, null, false, false, 1f, false, 0f);
            }
            else
            {
                // Level2 is read as a percentage, and the clamp makes 100 or more share the whole
                // amount and caps it there.
                float share = Math.Clamp(this.Level2 / 100f, 0f, 1f);

                int expGiven = (int)(amount * share);
                long alreadyGiven = amount - expGiven;

                // Every building in the session map is scanned. IsHostileInRange keeps only living
                // buildings of the same two kinds that lie within this building's AttackRange.
                List<Building> connectedSpirits = GameSession.GetInstance().BuildingsByCell.Values
                                               .Where(IsHostileInRange)
                                               .ToList();

                // With no qualifying neighbours, nothing is shared and the full amount falls on
                // this building, shown with a different label suffix.
                if (connectedSpirits.Count == 0)
                {
                    this.MaxHealth(MaxHealth() - amount);
                    FloatingTextManager.Show(
                         $"{this.CurrentIndex}{StringTable.aJY()}",
                         $"{amount}",
                         this.Position + new Vector2(this.Sprite.Width / 2, -20),
                         Color.MonoGameOrange,
                         false, false, null, false, false, 1f, false, 0f);
                    return;
                }

                // Integer division, so each neighbour takes an equal whole-number part of the
                // shared amount.
                int individualGrantedExp = expGiven / connectedSpirits.Count;
                foreach (Building spirit in connectedSpirits)
                {
                    spirit.MaxHealth(spirit.MaxHealth() - individualGrantedExp);
                    // The label is anchored at the neighbour's position, but its horizontal offset
                    // comes from this building's sprite width.
                    FloatingTextManager.Show(
                        $"{this.CurrentIndex}{StringTable.aJy()}",
                        $"{individualGrantedExp}",
                        spirit.Position + new Vector2(this.Sprite.Width / 2, -20),
                        Color.MonoGameOrange,
                        false, false, null, false, false, 1f, false, 0f);
                }

                // This building always keeps the part that was not shared, even when the shared
                // part was split among the neighbours.
                this.MaxHealth(MaxHealth() - alreadyGiven);
                FloatingTextManager.Show(
                        $"{this.CurrentIndex}{StringTable.aJy()}",
                        $"{alreadyGiven}",
                        this.Position + new Vector2(this.Sprite.Width / 2, -20),
                        Color.MonoGameOrange,
                        false, false, null, false, false, 1f, false, 0f);
            }
        }

        /// <summary>
        /// Matches a grid entry whose building is this same instance, whatever cell it is keyed by.
        /// </summary>
        private bool IsSelf(KeyValuePair<Point, Building> entry) => entry.Value == this;
        /// <summary>
        /// Adds half the grid tile size on each axis, so with 64-pixel tiles the result is Position
        /// + (32, 32).
        /// </summary>
        public Vector2 GetCenter2() =>
            new(Position.X + GameSession.GetInstance().Grid.GetTileSize() / 2f, Position.Y + GameSession.GetInstance().Grid.GetTileSize() / 2f);

        /// <summary>
        /// A texture's width takes priority. Without one, the animation's frame width is used, and
        /// 64 is used when both are null.
        /// </summary>
        private int GetWidth(Texture2D? texture, FrameAnimation? animation) =>
            texture == null ? animation?.FrameWidth ?? 64 : texture.Width;

        private int GetHeight(Texture2D? texture, FrameAnimation? animation) =>
            texture == null ? animation?.FrameHeight ?? 64 : texture.Height;

        /// <summary>
        /// A building whose Kind equals the fc string has a fixed capacity of 100. For others,
        /// capacity is BasePower + 6, reduced by the session boost tier unless the group is an auto
        /// team, and never less than 1. For example, BasePower 2 with boost tier 10 gives 8 - 10 =
        /// -2, which becomes 1.
        /// </summary>
        public int GetCapacity()
        {
            if (this.Kind == StringTable.fc())
                return 100;
            int capacity = this.BasePower + 6;
            if (!AutoBuilder.IsAutoTeam(Group))
                capacity -= GameSession.GetInstance().GetBoostTier();
            return Math.Max(1, capacity);
        }

        /// <summary>
        /// Zero or negative amounts do nothing. TryTriggerSpirit runs on every positive hit, before
        /// the sign check, because it is the left operand. Health is clamped at 0 only when it
        /// returns false, so a true result leaves a negative value in place. AccumulatedDamage and
        /// the 0.2 hit flash are updated in every case.
        /// </summary>
        internal void TakeDamage(long amount)
        {
            if (amount <= 0L)
                return;
            MaxHealth(this.MaxHealth() - amount);
            if (!TryTriggerSpirit() && this.MaxHealth() < 0)
                MaxHealth(0L);

            AccumulatedDamage += amount;
            hitFlash = 0.2f;
        }

        /// <summary>
        /// Matches the grid entry that holds the building referenced by Link.
        /// </summary>
        private bool IsLinkedEntry(KeyValuePair<Point, Building> entry) => entry.Value == Link;

        public void AssignId()
        {
            string vorld = GameSession.GetInstance().LocalPlayer.Level.ToString();

            // The counter lives on the session singleton, so each call advances one sequence
            // shared by every building.
            GameSession.GetInstance().BuildingIdCounter++;
            // The id is the local player's Level digits followed by the incremented counter, so
            // player 3 with counter 41 gives 341. int.Parse throws OverflowException once the
            // joined digits exceed int range, and BuildingIdCounter has already been incremented by then.
            this.CurrentIndex = int.Parse(vorld + GameSession.GetInstance().BuildingIdCounter.ToString());
        }
        /// <summary>
        /// Distance is measured from this Position to a point 150 units left of and above the other
        /// building's Position, then compared with AttackRange.
        /// </summary>
        private bool IsWithinReach(Building other) => other != this && other.HasHealth() && Vector2.Distance(this.Position, new Vector2(other.Position.X - 150f, other.Position.Y - 150f)) <= this.AttackRange();

        /// <summary>
        /// Centres the text horizontally on the anchor and places it 10 pixels above it, with the
        /// title centred 4 pixels above the text. For example, with 64-pixel tiles, offsetY 100,
        /// Position (0,0), text 40x20 and title 60x20, the anchor is (32,100), the text starts at
        /// (12,70), the title at (2,46), and the box is (-4,44,72,54).
        /// </summary>
        public void DrawTooltip(SpriteBatch spriteBatch, string title, string text, Color titleColor, Color textColor, float scale = 1.5f, float offsetY = 100f)
        {
            Vector2 titleSize = GameSession.GetInstance().Font.MeasureString(title) * scale;
            Vector2 textSize = GameSession.GetInstance().Font.MeasureString(text) * scale;
            float halfCell = GameSession.GetInstance().Grid.GetTileSize() / 2f;
            Vector2 anchor = this.Position + new Vector2(halfCell, offsetY);
            Vector2 textPosition = anchor - new Vector2(textSize.X / 2f, textSize.Y + 10f);
            Vector2 titlePosition = textPosition - new Vector2((titleSize.X - textSize.X) / 2f, titleSize.Y + 4f);
            // The 10 pixels cover the gap below the text and between the two lines. The box then
            // adds 6 pixels of padding on each side and 2 above.
            float height = titleSize.Y + textSize.Y + 10f;
            float width = Math.Max(titleSize.X, textSize.X);
            Rectangle background = new(
                (int)(anchor.X - width / 2f - 6f),
                (int)(titlePosition.Y - 2f),
                (int)(width + 12f),
                (int)(height + 4f));

            // The background is drawn first so that both strings appear on top of it. Its texture
            // is tinted to black at 60 percent alpha.
            spriteBatch.Draw(GameSession.GetInstance().textures.GetTexture01(), background, Color.Black * 0.6f);
            spriteBatch.DrawString(GameSession.GetInstance().Font, title, titlePosition, titleColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(GameSession.GetInstance().Font, text, textPosition, textColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// The cache key is PrimaryElement, Stacks, Level2, Damage and Regen. Despite their names,
        /// cachedAge holds Damage and cachedScore holds Regen. Damage is read once and reused for
        /// both the comparison and the store.
        /// </summary>
        public string GetDescription()
        {
            long cacheDamage = this.Damage();
            if (this.cachedDescription != null && this.cachedType == this.PrimaryElement() && this.cachedLevel == this.Stacks() && this.cachedIntensity == this.Level2 &&
                this.cachedAge == cacheDamage && this.cachedScore == this.Regen())
                return this.cachedDescription;

            // The text is built before the key fields are updated, so an exception thrown from
            // BuildDescription leaves the previous cache intact.
            string text = this.BuildDescription();
            this.cachedType = this.PrimaryElement();
            this.cachedLevel = this.Stacks();
            this.cachedIntensity = this.Level2;
            this.cachedAge = cacheDamage;
            this.cachedScore = this.Regen();
            this.cachedDescription = text;
            return text;
        }

        /// <summary>
        /// Only the current element's values are computed; all others stay at zero, and the switch
        /// at the end picks the template. The multiplier grows by 1 percent per stack, so 20 stacks
        /// give 1.2.
        /// </summary>
        private string BuildDescription()
        {
            int level = this.Stacks();
            float multiplier = 1f + level * 0.01f;
            float slowPercent = 0f;
            float poisonPercent = 0f;
            float chainMultiplier = 0f;
            long energyDamage = 0L;
            int etherealBonus = 0;
            long spiritDamage = 0L;
            float earthPercent = 0f;
            float slowCap = 0f;
            long bloodDamage = 0L;
            long holyHeal = 0L;
            if (this.PrimaryElement() == ElementType.Ice)
            {
                // Slow is 0.5 per stack up to 55, so 40 stacks give 20. The cap is 5 per Level2
                // point up to 80, so Level2 10 gives 50.
                slowPercent = Math.Min(55f, level * 0.5f);
                slowCap = Math.Min(5f * this.Level2, 80f);
            }

            if (this.PrimaryElement() == ElementType.Poison)
                poisonPercent = MathHelper.Clamp(0.1f + level * 0.01f, 0.0f, 0.3f) * 100f;
            if (this.PrimaryElement() == ElementType.Lightning)
                chainMultiplier = 1f + level * 0.05f;
            if (this.PrimaryElement() == ElementType.Energy)
                energyDamage = (long)(this.Damage() / 2L * multiplier);
            if (this.PrimaryElement() == ElementType.Ethereal)
                etherealBonus = 5 + level;
            if (this.PrimaryElement() == ElementType.Spirit)
                spiritDamage = (long)(this.Damage() * 0.01f + level * 0.01);
            if (this.PrimaryElement() == ElementType.Earth)
                earthPercent = Math.Min(level * 0.01f, 0.1f) * 100f;
            float bloodPercent = 0f;
            if (this.PrimaryElement() == ElementType.Blood)
            {
                bloodDamage = (long)(this.Damage() * multiplier / 2f);
                // Unlike the poison percentage, this one has no upper clamp.
                bloodPercent = (0.1f + level * 0.01f) * 100f;
            }

            if (this.PrimaryElement() == ElementType.Holy)
                holyHeal = Math.Max(1L, (long)(this.Regen() * (level * 0.01f)));

            // Fire shows 15 percent of Damage times the multiplier, Poison shows a flat 10 percent
            // of Damage, and Nature shows Level2 divided by ten. Any element not listed gets the
            // default string.
            return this.PrimaryElement() switch
            {
                ElementType.None => StringTable.aJZ(),
                ElementType.Fire => $"{StringTable.aJz()}{(long)(this.Damage() * 0.15f * multiplier)}{StringTable.ajA()}",
                ElementType.Ice =>
                    $"{StringTable.aja()}{slowPercent.ToString(StringTable.DS())}{StringTable.ajB()}{slowCap.ToString(StringTable.DS())}{StringTable.ajb()}",
                ElementType.Poison =>
                    $"{StringTable.ajC()}{(long)(this.Damage() * 0.1f)}{StringTable.ajc()}{poisonPercent.ToString(StringTable.Jv())}{StringTable.ajD()}",
                ElementType.Lightning => $"{StringTable.ajd()}{chainMultiplier.ToString(StringTable.Jv())}{StringTable.Is()}",
                ElementType.Radiation => StringTable.ajE(),
                ElementType.Energy => $"{StringTable.aje()}{energyDamage}{StringTable.ajF()}",
                ElementType.Ethereal => $"{StringTable.ajf()}{etherealBonus}{StringTable.ajG()}",
                ElementType.Spirit => $"{StringTable.ajg()}{spiritDamage}{StringTable.ajH()}",
                ElementType.Earth => $"{StringTable.ajh()}{earthPercent.ToString(StringTable.Jv())}{StringTable.ajI()}",
                ElementType.Blood => $"{StringTable.aji()}{bloodDamage}{StringTable.ajJ()}{bloodPercent.ToString(StringTable.Jv())}{StringTable.ajD()}",
                ElementType.Holy =>
                    $"{StringTable.ajj()}{holyHeal}{StringTable.ajK()}{this.Stacks().ToString(StringTable.DS())}{StringTable.ajk()}",
                ElementType.Nature =>
                    $"{StringTable.ajL()}{(this.Level2 * 0.1).ToString(StringTable.Jv())}{StringTable.ajl()}{((long)this.NatureSmoothed).ToString(StringTable.DO())}{StringTable.ajM()}{this.NatureRegen.ToString(StringTable.DO())}{StringTable.ajF()}",
                _ => StringTable.ajm()
            };
        }

        /// <summary>
        /// Several elements share a texture: Fire with Earth, Energy with Holy, and Poison with
        /// Nature. None and any unlisted element get the default texture.
        /// </summary>
        public void AssignSprite()
        {
            this.Sprite = this.PrimaryElement() switch
            {
                ElementType.Fire => GameSession.GetInstance().textures.GetTexture32(),
                ElementType.Ice => GameSession.GetInstance().textures.GetTexture332(),
                ElementType.Earth => GameSession.GetInstance().textures.GetTexture32(),
                ElementType.Poison => GameSession.GetInstance().textures.GetTexture372(),
                ElementType.Lightning => GameSession.GetInstance().textures.GetTexture36(),
                ElementType.Radiation => GameSession.GetInstance().textures.GetTexture38(),
                ElementType.Blood => GameSession.GetInstance().textures.GetTexture40(),
                ElementType.Ethereal => GameSession.GetInstance().textures.GetTexture352(),
                ElementType.Spirit => GameSession.GetInstance().textures.GetTexture392(),
                ElementType.Energy => GameSession.GetInstance().textures.GetTexture34(),
                ElementType.Holy => GameSession.GetInstance().textures.GetTexture34(),
                ElementType.Nature => GameSession.GetInstance().textures.GetTexture372(),
                _ => GameSession.GetInstance().textures.GetTexture312()
            };
        }

        /// <summary>
        /// These collections are static, so every Building instance shares them rather than each
        /// building holding its own.
        /// </summary>
        private static readonly HashSet<int> occupiedIds = new();
        private static readonly HashSet<int> activeIds = new();
        private static readonly List<int> recycledIds = new();

        internal sealed class StatusSnapshot
        {
            internal int Depth;
            internal int Tier;
            internal List<ItemDefinition> Targets;
            internal int Slot;
            internal long Elapsed;
            internal long Duration;
            internal long Cooldown;
            internal float RangeBonus;
            internal float Offset;
        }

        [Serializable]
        private sealed class TargetFilter
        {
            /// <summary>
            /// Instance is a single shared object. Predicate is a static delegate field that starts
            /// out null in this code.
            /// </summary>
            public static readonly TargetFilter Instance = new();
            public static Func<ItemDefinition, bool> Predicate;

            /// <summary>
            /// Accepts only a non-null item whose Tooltip exactly equals the H string.
            /// </summary>
            internal bool Matches(ItemDefinition item)
            {
                return item != null && item.Tooltip == StringTable.H();
            }
        }

        /// <summary>
        /// Origin must be set before Compare is used. Enemies sort nearest first, and squared
        /// distance gives the same order as true distance without taking a square root.
        /// </summary>
        private sealed class DistanceComparer
        {
            public Vector2 Origin;

            internal int Compare(Enemy first, Enemy second)
            {
                return Vector2.DistanceSquared(Origin, first.Position).CompareTo(Vector2.DistanceSquared(Origin, second.Position));
            }
        }

        /// <summary>
        /// There are ten colours in this table.
        /// </summary>
        private static readonly Color[] ChainColors = new Color[]
        {
            Color.Magenta,
            Color.Cyan,
            Color.Gold,
            Color.Lime,
            Color.OrangeRed,
            Color.DeepPink,
            Color.Aqua,
            Color.Yellow,
            Color.MediumPurple,
            Color.SpringGreen,
        };
        private static readonly TextRenderer.TextSegment[] TierLabels = new TextRenderer.TextSegment[]
        {
            new(StringTable.ajN(), Color.Orange),
            new(StringTable.bS(), Color.Red),
        };

        private static readonly TextRenderer.TextSegment[] ExtraTierLabels = new TextRenderer.TextSegment[]
        {
            new(StringTable.ajn(), new Color(255, 210, 90)),
        };

        internal static readonly Color GlowColor = new(140, 210, 255);
        /// <summary>
        /// These static lists are shared by all buildings instead of being allocated per instance.
        /// </summary>
        private static readonly List<Enemy> Candidates = new();
        private static readonly List<TextEntry> ParsedTags = new();
        private struct DamageLabel
        {
            public bool Active;
            public int Amount;
            public long Ticks;
            public string Text;
            public Vector2 Anchor;
            public SpriteFont Font;
        }
        private struct TextEntry
        {
            public string Label;
            public int Width;
            public bool Bold;
            public string Tooltip;
            public int Order;
            public bool Visible;
        }
        /// <summary>
        /// The ordinal comparer matches keys by exact character codes, so matching is
        /// case-sensitive and does not depend on culture.
        /// </summary>
        private static readonly Dictionary<string, string[]> ChoicesByKey = new(StringComparer.Ordinal);
        /// <summary>
        /// There are twenty colours in this list.
        /// </summary>
        private static readonly List<Color> RankColors = new()
        {
            Color.LightSkyBlue,
            Color.DeepSkyBlue,
            Color.DodgerBlue,
            Color.MidnightBlue,
            Color.LightPink,
            Color.HotPink,
            Color.Firebrick,
            Color.Maroon,
            Color.LightGreen,
            Color.LimeGreen,
            Color.ForestGreen,
            Color.DarkGreen,
            Color.MediumPurple,
            Color.BlueViolet,
            Color.Indigo,
            Color.DarkMagenta,
            Color.LightGoldenrodYellow,
            Color.Gold,
            Color.OrangeRed,
            Color.Cyan
        };


        /// <summary>
        /// Performs the same reference test as IsSelf.
        /// </summary>
        private bool IsOwnedBy(KeyValuePair<Point, Building> entry) => entry.Value == this;

        /// <summary>
        /// Owner and AllowedCells must both be set before Accepts is called, because it
        /// dereferences both fields.
        /// </summary>
        private sealed class NeighborFilter
        {
            public System.Collections.Generic.HashSet<Point> AllowedCells;
            public Building Owner;

            /// <summary>
            /// Accepts another living building in the owner's Group that has a special attack,
            /// whose Kind is neither of the two excluded strings, and whose cell is in
            /// AllowedCells.
            /// </summary>
            internal bool Accepts(KeyValuePair<Point, Building> entry)
            {
                return entry.Value != Owner && entry.Value.HasHealth() && entry.Value.Group == Owner.Group && entry.Value.HasSpecialAttack &&
                       entry.Value.Kind != StringTable.eT() && entry.Value.Kind != StringTable.ee() && AllowedCells.Contains(entry.Key);
            }
        }

        /// <summary>
        /// Performs the same offset-point range test as IsWithinReach.
        /// </summary>
        private bool IsNearbyTarget(Building other) =>
            other != this && other.HasHealth() &&
            Vector2.Distance(Position, new Vector2(other.Position.X - 150f, other.Position.Y - 150f)) <= AttackRange();

        private bool IsOwnEntry(KeyValuePair<Point, Building> entry) => entry.Value == this;

        private bool IsSameElement(KeyValuePair<Point, Building> entry) => entry.Value == this;
        /// <summary>
        /// Used by SpreadDamage. Unlike IsWithinReach, it measures straight to the other building's
        /// Position, and it requires the other building to be one of the same two kinds that
        /// SpreadDamage itself requires.
        /// </summary>
        private bool IsHostileInRange(Building other) =>
            other != this && other.HasHealth() &&
            (other.Kind == StringTable.Ek() || other.Kind == StringTable.EL()) &&
            Vector2.Distance(Position, other.Position) <= AttackRange();

        /// <summary>
        /// MatchesSelf and the three predicates below it each test only whether the entry's
        /// building is this instance, just as IsSelf, IsOwnedBy, IsOwnEntry and IsSameElement do.
        /// </summary>
        private bool MatchesSelf(KeyValuePair<Point, Building> entry) => entry.Value == this;

        private bool HasSelfValue(KeyValuePair<Point, Building> entry) => entry.Value == this;

        private bool ReferencesSelf(KeyValuePair<Point, Building> entry) => entry.Value == this;

        private bool IsThisElement(KeyValuePair<Point, Building> entry) => entry.Value == this;
    }
}
