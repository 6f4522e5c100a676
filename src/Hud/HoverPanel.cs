/*
 * Draws a popup for the building held in target: a darkening backdrop that fades with Progress,
 * then the panel layers, with colours mixed from the building's elements. UpdatePopup ages a fixed
 * pool of sparks and spawns new ones that fly from a hovered menu item or HUD grid cell toward
 * text entries whose text matches an ability name; DrawSparks and DrawGlows render them. A
 * separate reveal goes BeginBlur, then BuildFog, then DrawFog or DrawBlur, and ends with
 * ResetBlur. BuildFog needs the BlurRegion stored by BeginBlur, and only its BlurReady flag turns
 * on the fog, blur and IsBlurring paths. Show and Hide fill and clear a second range preview built
 * by merging the session's pending building with a given one.
 */
namespace Hud {
   using App.Rendering;
   using App.Strings;
   using Core;
   using EvvaBex;
   using EvvaBex.Settings;
   using Menus;
   using Microsoft.Xna.Framework;
   using Microsoft.Xna.Framework.Graphics;
   using Microsoft.Xna.Framework.Input;
   using System;
   using System.Collections.Generic;
   using System.Text;

   public partial class HoverPanel {
      private const int InitialWidth = 20;
      private const int PopupWidth = 120;
      private const int PopupMaxHeight = 300;
      private const int LineSpacing = 45;
      private const int ShadowOffset = 8;
      private const int SpeedPadding = 15;

      private string CurrentTextCache;
      /// <summary>
      /// Fractional count of sparks owed; UpdatePopup adds 26 per second and spawns one spark per
      /// whole unit, keeping the remainder.
      /// </summary>
      private float TextSpawnAccumulator;
      /// <summary>
      /// Ability name whose entries are in ActiveEntries, or null when nothing matched on the last
      /// UpdatePopup call.
      /// </summary>
      private string highlightPrefix;
      private Building PreviousTower;
      private long LastFrameTicks;
      private long LastSpawnTicks;
      private float DisplayAlpha;
      private float AppearProgress;
      private List<MenuItem> items;
      private Building target;
      /// <summary>
      /// Raw animation value; callers read it through EaseProgress, and DrawFog uses 1 - Progress
      /// directly.
      /// </summary>
      private float Progress;
      private float PreviousProgress;
      private SpriteFont font;
      private Texture2D pixel;
      private Rectangle PopupBounds;
      private bool IsInitialized;
      private const float FullAlpha = 1f;
      private const int PanelWidth = 520;
      private const int PanelTopOffset = 90;
      private Rectangle contentBounds;
      private Rectangle AnchorBounds;
      private const float FadeThreshold = 0.25f;
      internal bool BlurRequested;
      /// <summary>
      /// When set, Draw draws nothing and IsFinished reports true.
      /// </summary>
      internal bool Suppressed;
      private RenderTarget2D BlurTarget;
      private Rectangle BlurRegion;
      /// <summary>
      /// Set only by BuildFog and cleared by ResetBlur; DrawBlur, DrawFog and IsBlurring all
      /// require it.
      /// </summary>
      private bool BlurReady;
      private int NoiseSeed;
      private const int GridCellSize = 10;
      private const float EdgeFeather = 0.3f;
      /// <summary>
      /// One entry per 10-pixel cell of BlurRegion, stored row-major as row * FogColumns + column.
      /// </summary>
      private Bounds4[] FogCells;
      private int FogColumns;
      private int FogRows;
      private string HeaderText;
      private object PendingData;
      private string CurrentLabel;
      private TooltipPanel Catalog;
      private const int NormalLimit = 8000;
      private bool ShowElementIcons;
      private ElementType ElementKind;
      private Rectangle ElementBounds;
      private Rectangle IconBounds;
      private Rectangle LabelBounds;
      private bool UseAltElements;
      private const int MaxLimit = 15000;
      private bool HasPendingRefresh;
      private Rectangle SlotBounds;
      private Rectangle StatBounds;
      private Rectangle CostBounds;
      private const int SlotCount = 2;
      private bool IsEnabledFlag;
      private Rectangle TitleBounds;
      private Rectangle BodyBounds;
      private Rectangle FooterBounds;
      private Rectangle ButtonBounds;
      private bool IsShowingRange;
      private Building RangeTower;
      private Building RangeTarget;
      private TooltipRenderer RangeRenderer;
      private Rectangle RangeBounds;
      private Rectangle RangeClip;
      private Rectangle RangeAnchor;
      private Rectangle HighlightBounds;
      private Rectangle HoverBounds;
      private Rectangle SelectBounds;
      private Rectangle FocusBounds;
      private Rectangle PressedBounds;
      private ListDirection ViewState;
      private Rectangle IconFrame;
      private Rectangle TextFrame;
      private Rectangle ButtonFrame;
      private Rectangle BorderFrame;
      private Rectangle ShadowFrame;
      private const int HeaderHeight = 22;
      internal const int RowHeight = 10;
      internal const int ColumnCount = 4;
      private bool IsKeyHeld;
      private KeyboardState PreviousKeyboard;
      private Rectangle ContentBounds;
      private Rectangle ClipBounds;
      private Rectangle OuterBounds;
      private const int TextInset = 24;
      private bool IsHovered;
      private Rectangle HitBounds;
      private const float SlideSpeed = 0.4f;
      private const float RiseThreshold = 0.12f;
      private MenuItem CurrentUnit;
      private float UnitProgress;
      private MenuItem PreviousUnit;
      private const float BaseOpacity = 0.72f;
      private const int SparkCount = 8;
      private const string ViewAbilityLabel = "View Minion Ability";
      private Texture2D SparkTexture;
      private Effect GlowEffect;
      private bool HasGlow;

      /// <summary>
      /// Returns the raw 32-bit IEEE pattern of the float, widened to long, so equal bit patterns
      /// compare equal.
      /// </summary>
      private static long FloatBits(float value) {
         return BitConverter.SingleToInt32Bits(value);
      }

      private static long DoubleBits(double value) {
         return BitConverter.DoubleToInt64Bits(value);
      }

      /// <summary>
      /// Compares lengths first, then character by character, without calling ToString on the
      /// builder; a null text never matches.
      /// </summary>
      private static bool BuilderMatches(StringBuilder builder, string text) {
         if (text == null || text.Length != builder.Length) {
            return false;
         }

         for (int i = 0; i < text.Length; i++) {
            if (builder[i] != text[i]) {
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// Picks one of three format strings from the value's size: 100 and over, 10 to under 100,
      /// and everything smaller (negatives included). All three get the same prefix.
      /// </summary>
      private static string FormatNumber(double value) {
         if (value >= 100.0) {
            return $"{StringTable.bm()}{value.ToString(StringTable.DO())}";
         }
         else if (value >= 10.0) {
            return $"{StringTable.bm()}{value.ToString(StringTable.DQ())}";
         }
         else {
            return $"{StringTable.bm()}{value.ToString(StringTable.ais())}";
         }
      }

      /// <summary>
      /// The stored text has one table string replaced by another and is trimmed. UpdatePopup
      /// compares ability names against this stored form exactly.
      /// </summary>
      private void AddText(string text, Vector2 offset, Color accent) {
         this.TextEntries.Add((text.Replace(StringTable.ey(), StringTable.t()).Trim(), offset, accent));
      }

      /// <summary>
      /// Draw order sets the layering: one faint outline copy per OutlineOffsets entry at 0.38 *
      /// strength alpha, then a black shadow at +1,+1, then the main text pulled toward white by
      /// 0.3 * strength. With strength 0 the outline copies are fully transparent and the text
      /// keeps its own colour.
      /// </summary>
      private void DrawOutlinedText(SpriteBatch spriteBatch, string text, Vector2 position, Color color, Color outline, float scale, float strength) {
         Color glow = outline * (0.38f * strength);
         for (int i = 0; i < OutlineOffsets.Length; i++) {
            spriteBatch.DrawString(this.font, text, position + OutlineOffsets[i], glow, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
         }

         spriteBatch.DrawString(this.font, text, position + Vector2.One, Color.Black * 0.75f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
         spriteBatch.DrawString(this.font, text, position, Color.Lerp(color, Color.White, 0.3f * strength), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
      }

      /// <summary>
      /// Runs once per frame. It ages the sparks, rebuilds ActiveEntries from the current hover and
      /// spawns new sparks, in that order. ActiveEntries is cleared every call, so DrawGlows only
      /// shows what this call found.
      /// </summary>
      private void UpdatePopup(float delta, MenuItem item) {
         for (int i = 0; i < this.Sparks.Length; i++) {
            if (this.Sparks[i].isAlive) {
               // age moves toward 1 at a rate of lifetime per second, so lifetime acts as a speed.
               // A spark with lifetime 1.45 dies after about 0.69 s.
               this.Sparks[i].age += this.Sparks[i].lifetime * delta;
               if (this.Sparks[i].age >= 1f) {
                  this.Sparks[i].isAlive = false;
               }
            }
         }

         this.ActiveEntries.Clear();
         Rectangle bounds = Rectangle.Empty;
         string[] names = null;
         if (item != null) {
            string label = item.Label;
            // Only the first substring that matches picks the list, so the order of these checks
            // decides a label that contains several of them.
            if (label.Contains(StringTable.ayx())) {
               names = DamageAbilityNames;
            } else if (label.Contains(StringTable.Do())) {
               names = SpeedAbilityNames;
            } else if (label.Contains(StringTable.aFC())) {
               names = RangeAbilityNames;
            } else if (label.Contains(StringTable.BiP())) {
               names = SplashAbilityNames;
            } else if (label.Contains(StringTable.Bip())) {
               names = ChainAbilityNames;
            }

            if (names != null) {
               bounds = item.Bounds;
            }
         } else {
            // With no menu item, the hovered HUD item picks the list by its first positive stat in
            // the order tested. An item with both MaxDamage and Range positive uses
            // SpeedAbilityNames.
            ItemGridPanel hud = GameSession.GetInstance()?.Hud;
            IItem hovered = hud?.HoveredItem();
            if (hovered != null) {
               if (hovered.MaxDamage > 0f) {
                  names = SpeedAbilityNames;
               } else if (hovered.Range > 0f) {
                  names = DamageAbilityNames;
               } else if (hovered.MaxStack > 0) {
                  names = CostAbilityNames;
               } else if (hovered.MinDamage > 0f) {
                  names = SlowAbilityNames;
               } else if (hovered.Value > 0f) {
                  names = RangeAbilityNames;
               } else if (hovered.Speed > 0f) {
                  names = ArmorAbilityNames;
               }

               if (names != null) {
                  bounds = hud.HoveredBounds();
               }
            }
         }

         this.highlightPrefix = null;
         if (names != null && bounds != Rectangle.Empty) {
            // Names are tried in list order. The first name with at least one exactly equal text
            // entry wins, and every entry with that text is collected.
            foreach (string name in names) {
               for (int i = 0; i < this.TextEntries.Count; i++) {
                  if (this.TextEntries[i].Item1 == name) {
                     this.ActiveEntries.Add((this.TextEntries[i].Item2, this.TextEntries[i].Item3));
                  }
               }

               if (this.ActiveEntries.Count > 0) {
                  this.highlightPrefix = name;
                  break;
               }
            }
         }

         // An empty bounds or no match resets the accumulator, so no burst of queued sparks fires
         // when a match comes back.
         if (this.ActiveEntries.Count == 0 || bounds == Rectangle.Empty) {
            this.TextSpawnAccumulator = 0f;
            return;
         }

         const float spawnRate = 26f;
         // Example: delta 0.1 adds 2.6, so the loop spawns two sparks and leaves 0.6 for the next
         // frame.
         this.TextSpawnAccumulator += delta * spawnRate;
         while (this.TextSpawnAccumulator >= 1f) {
            this.TextSpawnAccumulator -= 1f;
            (Vector2, Color) entry = this.ActiveEntries[this.Rng.Next(this.ActiveEntries.Count)];
            Vector2 offset = entry.Item1;
            Color accent = entry.Item2;
            this.SpawnSpark(bounds, offset, accent);
         }
      }

      /// <summary>
      /// Reuses the first dead slot in the pool. When every slot is alive the spark is dropped and
      /// nothing grows.
      /// </summary>
      private void SpawnSpark(Rectangle area, Vector2 destination, Color tint) {
         for (int i = 0; i < this.Sparks.Length; i++) {
            if (!this.Sparks[i].isAlive) {
               const float baseLifetime = 0.75f;
               const float lifetimeJitter = 0.7f;
               const float arcReach = 36f;
               const float baseSize = 1.8f;
               const float sizeJitter = 2.2f;
               // The fields are used as DrawSparks reads them. position is a random start inside
               // area. velocity is the end point: destination plus jitter of [-4, 10) in x and
               // [-2, 8) in y. size is a signed sideways arc of up to 36 px. drift is the drawn
               // size, 1.8 to 4.0. rotation is the pulse phase. lifetime runs 0.75 to 1.45.
               this.Sparks[i] = new Particle {
                  isAlive = true,
                  age = 0f,
                  position = new Vector2(area.X + (float)this.Rng.NextDouble() * area.Width, area.Y + (float)this.Rng.NextDouble() * area.Height),
                  velocity = destination + new Vector2((float)this.Rng.NextDouble() * 14f - 4f, (float)this.Rng.NextDouble() * 10f - 2f),
                  lifetime = baseLifetime + (float)this.Rng.NextDouble() * lifetimeJitter,
                  size = ((float)this.Rng.NextDouble() * 2f - 1f) * arcReach,
                  drift = baseSize + (float)this.Rng.NextDouble() * sizeJitter,
                  rotation = (float)this.Rng.NextDouble() * MathHelper.TwoPi,
                  particleTint = tint
               };
               return;
            }
         }
      }

      private void DrawGlows(SpriteBatch spriteBatch, float time) {
         for (int i = 0; i < this.ActiveEntries.Count; i++) {
            (Vector2, Color) entry = this.ActiveEntries[i];
            Vector2 position = entry.Item1;
            Color accent = entry.Item2;
            // pulse swings between 0.5 and 1.0 at 5 radians per second of time.
            float pulse = 0.75f + 0.25f * (float)Math.Sin((double)(time * 5f));
            // A pixel scaled 26 and then 44 times, rotated a quarter turn about its centre, draws
            // two diamond glows around each target text position.
            spriteBatch.Draw(this.pixel, position, null, accent * (0.16f * pulse), MathHelper.PiOver4, new Vector2(0.5f), new Vector2(26f), SpriteEffects.None, 0f);
            spriteBatch.Draw(this.pixel, position, null, accent * (0.1f * pulse), MathHelper.PiOver4, new Vector2(0.5f), new Vector2(44f), SpriteEffects.None, 0f);
         }
      }

      public void Draw(SpriteBatch spriteBatch) {
         if (this.target == null || !this.IsPopupEnabled()) {
            return;
         }

         if (this.IsBlurring() || this.Suppressed) {
            return;
         }

         // Example of the backdrop alpha: eased progress 0.125 gives 0.85 * 0.5 = 0.425 and
         // nothing else is drawn. At 0.25 the second formula also gives 0.85, so the fade is
         // continuous, and it falls to 0 at 1.
         float progress = this.EaseProgress();
         Rectangle backdrop = this.PopupBounds;
         backdrop.Inflate(10, 10);
         if (progress < FadeThreshold) {
            spriteBatch.Draw(this.pixel, backdrop, Color.Black * (0.85f * (progress / FadeThreshold)));
            return;
         }

         if (progress < 1f) {
            spriteBatch.Draw(this.pixel, backdrop, Color.Black * (0.85f * (1f - progress) / 0.75f));
         }

         this.DrawPanel(spriteBatch);
         this.DrawOptions(spriteBatch);
         this.DrawPanel2(spriteBatch);
         this.DrawDetailsPanel(spriteBatch);
      }

      /// <summary>
      /// Averages the two element colours when both exist, darkens the result to 42% per channel,
      /// then goes halfway back toward DefaultColor. Example: a pure red element gives (107,0,0)
      /// before that final blend.
      /// </summary>
      private Color ElementTint() {
         Building building = this.target;
         if (building == null) {
            return DefaultColor;
         }

         bool hasPrimary = building.PrimaryElement() != ElementType.None;
         bool hasSecondary = building.SecondaryElement() != ElementType.None;
         if (!hasPrimary && !hasSecondary) {
            return DefaultColor;
         }

         Color elementColor;
         if (hasPrimary && hasSecondary) {
            elementColor = Color.Lerp(ElementSpread.ElementColor(building.PrimaryElement()), ElementSpread.ElementColor(building.SecondaryElement()), 0.5f);
         } else {
            elementColor = ElementSpread.ElementColor(hasPrimary ? building.PrimaryElement() : building.SecondaryElement());
         }

         const float darken = 0.42f;
         Color darkened = new Color((int)(elementColor.R * darken), (int)(elementColor.G * darken), (int)(elementColor.B * darken));
         return Color.Lerp(DefaultColor, darkened, 0.5f);
      }

      /// <summary>
      /// Same element mixing as ElementTint but without darkening. It falls back to highlightColor
      /// rather than DefaultColor.
      /// </summary>
      private Color GetElementColor() {
         Building building = this.target;
         if (building == null) {
            return this.highlightColor;
         }

         bool hasPrimary = building.PrimaryElement() != ElementType.None;
         bool hasSecondary = building.SecondaryElement() != ElementType.None;
         if (!hasPrimary && !hasSecondary) {
            return this.highlightColor;
         }

         return hasPrimary && hasSecondary ? Color.Lerp(ElementSpread.ElementColor(building.PrimaryElement()), ElementSpread.ElementColor(building.SecondaryElement()), 0.5f) : ElementSpread.ElementColor(hasPrimary ? building.PrimaryElement() : building.SecondaryElement());
      }

      private void DrawElementIcons(SpriteBatch spriteBatch, Rectangle area) {
         const float singleIntensity = 0.55f;
         const float dualIntensity = 0.34f;
         Building building = this.target;
         GameSession session = GameSession.GetInstance();
         TooltipRenderer renderer = session?.SelectionController;
         if (building == null || renderer == null || area.Width <= 0 || area.Height <= 0) {
            return;
         }

         bool hasPrimary = building.PrimaryElement() != ElementType.None;
         // A secondary element equal to the primary is ignored here, so such a building draws one
         // layer at the single intensity.
         bool hasSecondary = building.SecondaryElement() != ElementType.None && building.SecondaryElement() != building.PrimaryElement();
         if (!hasPrimary && !hasSecondary) {
            return;
         }

         // Two layers each drawn at 0.34 instead of one at 0.55 keep the combined overlay from
         // being much stronger.
         float intensity = hasPrimary && hasSecondary ? dualIntensity : singleIntensity;
         if (hasPrimary) {
            renderer.Draw(spriteBatch, area, building.PrimaryElement(), 0, intensity);
         }

         if (hasSecondary) {
            renderer.Draw(spriteBatch, area, building.SecondaryElement(), 1013, intensity);
         }
      }

      private bool IsPopupEnabled() {
         return SettingsManager.Current.TowerInfoPopup && this.target != null && this.target.Kind != StringTable.fc();
      }

      /// <summary>
      /// Quadratic ease-out: Progress 0.5 gives 0.75, and 0 and 1 map to themselves.
      /// </summary>
      private float EaseProgress() {
         return 1f - (1f - this.Progress) * (1f - this.Progress);
      }

      public void DrawAnimated(SpriteBatch spriteBatch) {
         if (this.target == null) {
            return;
         }

         // Elapsed session time is only the pulse phase for sparks. Their movement comes from the
         // age set in UpdatePopup.
         float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
         this.DrawSparks(spriteBatch, time);
      }

      public void DrawFront(SpriteBatch spriteBatch) {
         if (this.target == null) {
            return;
         }

         this.DrawTooltip(spriteBatch);
      }

      private void DrawSparks(SpriteBatch spriteBatch, float time) {
         Vector2 origin = new Vector2(0.5f);
         for (int i = 0; i < this.Sparks.Length; i++) {
            ref Particle spark = ref this.Sparks[i];
            if (!spark.isAlive) {
               continue;
            }

            // The smoothstep of age moves the spark from position to its end point (velocity). The
            // sideways offset sin(pi * eased) * size is zero at both ends and largest halfway.
            float age = MathHelper.Clamp(spark.age, 0f, 1f);
            float eased = age * age * (3f - 2f * age);
            Vector2 travel = spark.velocity - spark.position;
            Vector2 position = spark.position + travel * eased;
            // A zero travel vector would make Normalize return NaN, so the arc is skipped when
            // start and end coincide.
            if (travel != Vector2.Zero) {
               Vector2 normal = Vector2.Normalize(new Vector2(-travel.Y, travel.X));
               position += normal * spark.size * (float)Math.Sin(Math.PI * eased);
            }

            const float fadeIn = 0.12f;
            const float fadeOut = 0.16f;
            const float pulseAmount = 0.35f;
            // Fades in over the first 12% of age and out over the last 16%. Example: age 0.06
            // gives alpha 0.5, and any age from 0.12 to 0.84 gives 1.
            float alpha = MathHelper.Clamp(age / fadeIn, 0f, 1f) * MathHelper.Clamp((1f - age) / fadeOut, 0f, 1f);
            float pulse = 1f + pulseAmount * (float)Math.Sin((double)(time * 14f + spark.rotation));
            // The size pulses by up to ±35% and shrinks toward 65% as the spark nears its end.
            float size = spark.drift * pulse * (1f - pulseAmount * eased);
            Color tint = spark.particleTint;
            Color core = Color.Lerp(spark.particleTint, Color.White, 0.7f);
            // Three layers from back to front: a wide faint halo (3.4x), a mid layer (1.8x) and a
            // core pulled 70% toward white at full size.
            spriteBatch.Draw(this.pixel, position, null, tint * (0.16f * alpha), MathHelper.Pi * 0.25f, origin, new Vector2(size * 3.4f), SpriteEffects.None, 0f);
            spriteBatch.Draw(this.pixel, position, null, tint * (0.55f * alpha), MathHelper.Pi * 0.25f, origin, new Vector2(size * 1.8f), SpriteEffects.None, 0f);
            spriteBatch.Draw(this.pixel, position, null, core * alpha, MathHelper.Pi * 0.25f, origin, new Vector2(size), SpriteEffects.None, 0f);
         }
      }

      /// <summary>
      /// With blur ready the popup counts as done only at full eased progress. Without blur it is
      /// done once the backdrop fade threshold of 0.25 is passed.
      /// </summary>
      internal bool IsFinished() {
         if (this.Suppressed) {
            return true;
         }

         if (this.target == null || !this.IsPopupEnabled()) {
            return true;
         }

         if (this.BlurReady) {
            return this.EaseProgress() >= 1f;
         }

         return this.EaseProgress() >= FadeThreshold;
      }

      internal bool CanShow() {
         return this.IsPopupEnabled();
      }

      internal RenderTarget2D GetBlurTarget() {
         return this.BlurTarget;
      }

      /// <summary>
      /// While this is true, Draw returns early and the fog and blur draws show the popup area
      /// instead.
      /// </summary>
      internal bool IsBlurring() {
         return this.IsPopupEnabled() && this.BlurReady && this.EaseProgress() < 1f;
      }

      internal void DrawBlur(SpriteBatch spriteBatch) {
         if (!this.BlurReady || this.BlurTarget == null || this.BlurTarget.IsDisposed) {
            return;
         }

         float progress = this.EaseProgress();
         float alpha = MathHelper.Clamp(progress, 0f, 1f);
         Rectangle region = this.BlurRegion;
         float scale = this.BlurScale;
         // region is in screen pixels and the target is sampled at region * scale, clamped to the
         // target's size. Example: X 100 at scale 2 reads from 200 and draws back at 200 / 2 = 100
         // with a 0.5 draw scale.
         int sourceX = Math.Max(0, (int)(region.X * scale));
         int sourceY = Math.Max(0, (int)(region.Y * scale));
         Rectangle source = new Rectangle(sourceX, sourceY, Math.Min((int)Math.Ceiling(region.Width * scale), this.BlurTarget.Width - sourceX), Math.Min((int)Math.Ceiling(region.Height * scale), this.BlurTarget.Height - sourceY));
         if (source.Width <= 0 || source.Height <= 0) {
            return;
         }

         spriteBatch.Draw(this.BlurTarget, new Vector2(source.X / scale, source.Y / scale), source, Color.White * alpha, 0f, Vector2.Zero, 1f / scale, SpriteEffects.None, 0f);
      }

      /// <summary>
      /// Replaces the render target only when it is missing, disposed or a different size from the
      /// viewport, disposing the old one first. Otherwise the existing target is reused.
      /// </summary>
      internal void BeginBlur(GraphicsDevice device, Rectangle region, float scale) {
         int width = Math.Max(1, device.Viewport.Width);
         int height = Math.Max(1, device.Viewport.Height);
         if (this.BlurTarget == null || this.BlurTarget.IsDisposed || this.BlurTarget.Width != width || this.BlurTarget.Height != height) {
            this.BlurTarget?.Dispose();
            this.BlurTarget = new RenderTarget2D(device, width, height);
         }

         this.BlurRegion = region;
         this.BlurScale = scale;
      }

      internal void BuildFog() {
         // Cell counts round up and are at least 1. Example: width 95 gives (95+9)/10 = 10
         // columns, and height 0 still gives 1 row.
         this.FogColumns = Math.Max(1, (BlurRegion.Width + 9) / 10);
         this.FogRows = Math.Max(1, (BlurRegion.Height + 9) / 10);
         int cellCount = this.FogColumns * this.FogRows;
         // The array is reallocated only when too small, so a larger old array keeps trailing
         // entries that the row and column loops never touch.
         if (this.FogCells == null || this.FogCells.Length < cellCount) {
            this.FogCells = new Bounds4[cellCount];
         }
         for (int row = 0; row < this.FogRows; row++) {
            // Top rows get a larger rowWeight and so a higher threshold. Since a cell settles once
            // 1 - Progress falls to its threshold, top rows settle first, and columns further
            // right settle slightly sooner.
            float rowWeight = 1f - (float)row / this.FogRows;
            for (int column = 0; column < this.FogColumns; column++) {
               float noise = Hash01((column * 73856093) ^ (row * 19349663) ^ this.NoiseSeed);
               float drift = Hash01((column * 19973 + row * 7919) ^ this.NoiseSeed);
               float threshold = rowWeight * 0.62f + (float)column / this.FogColumns * 0.13f;
               // Threshold is at most 0.7, so every cell settles by Progress 0.3. OffsetX spans
               // ±22 px, OffsetY 36 to 94 px, and Spin ±0.55 rad, all scaled by the landing ease
               // in DrawFog.
               this.FogCells[row * this.FogColumns + column] = new Bounds4 {
                  Threshold = MathHelper.Clamp(threshold + noise * 0.25f, 0f, 1f) * 0.7f,
                  OffsetX = (drift - 0.5f) * 44f,
                  OffsetY = 36f + noise * 58f,
                  Spin = (noise - 0.5f) * 1.1f,
               };
            }
         }
         this.BlurReady = true;
      }

      /// <summary>
      /// Clears both flags but keeps the render target for the next BeginBlur to reuse.
      /// </summary>
      internal void ResetBlur() {
         this.BlurReady = false;
         this.BlurRequested = false;
      }

      internal void DrawFog(SpriteBatch spriteBatch) {
         if (!this.BlurReady || this.BlurTarget == null || this.BlurTarget.IsDisposed) {
            return;
         }

         Bounds4[] cells = this.FogCells;
         if (cells == null) {
            return;
         }

         // corruption falls from 1 to 0 as Progress rises. A cell counts as settled once
         // corruption is at or below its Threshold.
         float corruption = 1f - this.Progress;
         Rectangle region = this.BlurRegion;
         float scale = this.BlurScale;
         const int cellSize = 10;
         int columns = this.FogColumns;
         int rows = this.FogRows;
         for (int row = 0; row < rows; row++) {
            // Source rows are the cell's screen rows multiplied by scale. A row that rounds to
            // zero height, or falls past the target's bottom edge, is skipped.
            int sourceTop = (int)Math.Round(row * 10 * scale);
            int sourceBottom = Math.Min((int)Math.Round((row + 1) * 10 * scale), this.BlurTarget.Height);
            if (sourceBottom <= sourceTop) {
               continue;
            }

            int destY = region.Y + row * cellSize;
            int destHeight = Math.Min(cellSize, region.Height - row * cellSize);
            int rowStart = row * columns;
            int runStart = -1;
            // Adjacent settled cells are merged into one draw per run. The extra pass at column ==
            // columns is never settled, so it flushes a run that reaches the right edge.
            for (int column = 0; column <= columns; column++) {
               bool settled = column < columns && corruption <= cells[rowStart + column].Threshold;
               if (settled) {
                  if (runStart < 0) {
                     runStart = column;
                  }
               } else if (runStart >= 0) {
                  int sourceLeft = (int)Math.Round(runStart * 10 * scale);
                  int sourceRight = Math.Min((int)Math.Round(column * 10 * scale), this.BlurTarget.Width);
                  if (sourceRight > sourceLeft) {
                     // The width is clipped to region.Width, so the last run does not spill past a
                     // region whose width is not a multiple of 10.
                     Rectangle destination = new Rectangle(region.X + runStart * 10, destY, Math.Min(column * 10, region.Width) - runStart * 10, destHeight);
                     spriteBatch.Draw(this.BlurTarget, destination, new Rectangle(sourceLeft, sourceTop, sourceRight - sourceLeft, sourceBottom - sourceTop), Color.White);
                  }
                  runStart = -1;
               }
            }
         }

         Color accent = Color.Lerp(this.BlurTint, Color.White, 0.45f);
         for (int row = 0; row < rows; row++) {
            int sourceTop = (int)Math.Round(row * 10 * scale);
            int sourceBottom = Math.Min((int)Math.Round((row + 1) * 10 * scale), this.BlurTarget.Height);
            if (sourceBottom <= sourceTop) {
               continue;
            }
            int rowStart = row * columns;
            for (int column = 0; column < columns; column++) {
               Bounds4 cell = cells[rowStart + column];
               // landing drops from 1 to 0 while corruption goes from Threshold + 0.3 down to
               // Threshold. The piece flies in from its offset, grows from nothing to 10 px and
               // becomes opaque, and then the first pass draws it as settled. Example: Threshold
               // 0.4 at Progress 0.45 gives landing 0.5.
               float landing = (corruption - cell.Threshold) / 0.3f;
               if (landing <= 0f || landing >= 1f) {
                  continue;
               }
               int sourceLeft = (int)Math.Round(column * 10 * scale);
               int sourceRight = Math.Min((int)Math.Round((column + 1) * 10 * scale), this.BlurTarget.Width);
               if (sourceRight <= sourceLeft) {
                  continue;
               }
               Rectangle source = new Rectangle(sourceLeft, sourceTop, sourceRight - sourceLeft, sourceBottom - sourceTop);
               float eased = landing * landing * (3f - 2f * landing);
               Vector2 center = new Vector2(region.X + column * 10 + 5f, region.Y + row * 10 + 5f);
               Vector2 offset = new Vector2(cell.OffsetX * eased, cell.OffsetY * eased * eased);
               float fade = 1f - eased;
               // The tint peaks at landing 0.5, where 4 * 0.25 * 0.55 gives a 55% mix toward the
               // accent, and is zero at both ends.
               float tintAmount = 4f * landing * (1f - landing) * 0.55f;
               Color color = Color.Lerp(Color.White, accent, tintAmount) * fade;
               // Divides by the source size so the piece is drawn 10 * fade screen pixels wide,
               // whatever the blur scale.
               Vector2 drawScale = new Vector2(10f * fade / source.Width, 10f * fade / source.Height);
               spriteBatch.Draw(this.BlurTarget, center + offset, new Rectangle?(source), color, cell.Spin * eased, new Vector2(source.Width * 0.5f, source.Height * 0.5f), drawScale, SpriteEffects.None, 0f);
            }
         }
      }

      /// <summary>
      /// Rounds the view scale to a whole number, at least 1. Example: 1.6 gives 2, and 0.4 gives
      /// 1.
      /// </summary>
      private static float GetScale() {
         float viewScale = GameSession.GetInstance() != null ? GameSession.GetInstance().GetViewScale() : 1f;
         return Math.Max(1, (int)Math.Round(viewScale * 1f));
      }

      private ElementType[] GetElementsForMode() {
         if (!this.UseAltElements) {
            return BaseElements;
         }

         return AltElements;
      }

      /// <summary>
      /// Returns 8000 in the base element mode and 0 in the alternate mode.
      /// </summary>
      private int GetLimit() {
         if (!this.UseAltElements) {
            return 8000;
         }

         return 0;
      }

      /// <summary>
      /// Linear search by exact name, with a null key compared as the table string t(). A key with
      /// no entry gets 15000.
      /// </summary>
      private static int GetElementLimit(string key) {
         ItemEntry[] entries = ElementLimits;
         for (int i = 0; i < entries.Length; i++) {
            ItemEntry entry = entries[i];
            if (entry.name == (key ?? StringTable.t())) {
               return entry.cost;
            }
         }

         return 15000;
      }

      public bool IsActive() {
         return this.IsEnabledFlag;
      }

      /// <summary>
      /// Does nothing unless the session has a pending building. The preview target is that pending
      /// building merged with the given one. The renderer is created and its textures refreshed
      /// only once, but SetProgress runs on every call.
      /// </summary>
      internal void Show(Building building) {
         Building pending = GameSession.GetInstance()?.PendingTarget;
         if (pending == null || building == null) {
            return;
         }

         this.RangeTower = building;
         this.RangeTarget = pending.MergeWith(building);
         if (this.RangeRenderer == null) {
            this.RangeRenderer = new TooltipRenderer(this.font, this.pixel);
            this.RangeRenderer.RefreshTextures();
         }

         this.RangeRenderer.SetProgress(this.RangeTarget);
         this.IsShowingRange = true;
      }

      /// <summary>
      /// Resets the renderer if one exists and clears every piece of range state, so a later Show
      /// starts from empty bounds.
      /// </summary>
      private void Hide() {
         this.RangeRenderer?.Reset();
         this.IsShowingRange = false;
         this.RangeTower = null;
         this.RangeTarget = null;
         this.RangeBounds = this.RangeClip = this.RangeAnchor = Rectangle.Empty;
      }
   }
}
