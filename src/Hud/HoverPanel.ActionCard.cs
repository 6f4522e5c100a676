/*
 * Draws one hover-menu action card and supplies the panel's hit-testing, click handling, text
 * measurement and small drawing helpers, along with the static tables and carrier types they
 * share. DrawItemCard stacks translucent pixel rectangles and text each frame. Two values drive
 * it: the item's Opacity, a 0–1 hover fade that UpdateHover moves over time, and a queued count
 * the item reports through getCount. TryActivateItem runs a clicked item's callback and then
 * rebuilds the menu. On a repeat click of a disabled item, it looks the item up again by label and
 * invokes it up to ten times while credits allow. Several helpers take one small struct by ref
 * that bundles the mouse, batch, scale or entry list they need, and the static constructor fills
 * the element arrays and ElementLimits table.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using App.Rendering;
using App.Strings;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Hud
{
  public partial class HoverPanel
  {
    // Action card: glow, queued-count badge, icon, label and cost plaque.
    // ---------------------------------------------------------------
    private void DrawItemCard(SpriteBatch spriteBatch, MenuItem item, float time)
    {
      // Every layer below is a solid-color stretch of the pixel texture, and later draws cover
      // earlier ones, so the order of the blocks decides what sits on top.
      Rectangle bounds = item.Bounds;
      // Opacity rises at 5 per second while the mouse is over the item and falls at 4 per second
      // otherwise (see UpdateHover); below 0.01 the card counts as not hovered.
      bool isHighlighted = item.Opacity > 0.01f;
      float hover = item.Opacity;
      // Enabled items get a fixed red accent; disabled items fall back to their own Tint.
      Color accent = item.IsEnabled ? new Color(220, 70, 70) : item.Tint;
      // The position-based phase keeps neighbouring cards from pulsing in lockstep: a card at
      // (100, 200) adds 1.3 + 2.2 = 3.5 radians to its sine argument.
      float phase = bounds.X * 0.013f + bounds.Y * 0.011f;
      // Maps the sine from -1..1 into 0..1; at 2.2 rad/s one full pulse takes about 2.86 seconds.
      float pulse = 0.5f + 0.5f * (float)Math.Sin((double)(time * 2.2f + phase));
      // Idle glow alpha swings between 0.10 and 0.19; full hover adds 0.35, for a peak of 0.54.
      float glowAlpha = 0.1f + pulse * 0.09f + hover * 0.35f;
      // The card grows up to 3 px per side on full hover; the cast truncates, so hover 0.5 gives 1
      // px.
      int grow = (int)(hover * 3f);
      Rectangle card = bounds;
      card.Inflate(grow, grow);

      // Queued count, read by the glow, the wash and the number badge below.
      int queued = item.getCount?.Invoke() ?? 0;
      bool isQueued = queued > 0;
      // The queued pulse runs at 6 rad/s, about 2.7 times faster than the idle pulse, and stays 0
      // when nothing is queued.
      float queuedPulse = isQueued ? 0.5f + 0.5f * (float)Math.Sin((double)(time * 6f + phase)) : 0f;
      Color gold = new Color(255, 210, 90);

      // --- outer glow (tinted by hover) — amplified while queued ----------
      Rectangle glow = card;
      glow.Inflate(5, 5);
      spriteBatch.Draw(pixel, glow, accent * glowAlpha);
      if (isQueued)
      {
        Rectangle queuedGlow = card;
        // The gold glow reaches 12 px past the card, outside the 5 px accent glow, so it reads as
        // a separate halo.
        queuedGlow.Inflate(12, 12);
        spriteBatch.Draw(pixel, queuedGlow, gold * (0.25f + 0.35f * queuedPulse));
      }
      Rectangle frame = card;
      frame.Inflate(2, 2);
      // The frame blends from 40% accent at rest to full accent at full hover, at 90% alpha.
      spriteBatch.Draw(pixel, frame, Color.Lerp(borderColor, accent, 0.4f + hover * 0.6f) * 0.9f);

      // --- panel body ------------------------------------------------------
      Color body = Color.Lerp(fillColor, accent * 0.5f, hover * 0.22f);
      spriteBatch.Draw(pixel, card, body);

      // --- accent strip on the left ----------------------------------------
      spriteBatch.Draw(pixel, new Rectangle(card.X, card.Y, 4, card.Height), accent * (0.7f + hover * 0.3f));

      // --- top highlight ---------------------------------------------------
      spriteBatch.Draw(pixel, new Rectangle(card.X, card.Y, card.Width, 2), Color.White * (0.06f + hover * 0.08f));

      // --- scanline (only while hovered) -----------------------------------
      if (hover > 0.01f)
      {
        // The fractional part of time*0.6+phase gives a 0..1 sweep position that wraps about every
        // 1.67 seconds.
        float sweep = (time * 0.6f + phase) % 1f;
        int sweepX = card.X + (int)(sweep * (float)card.Width);
        // The sweep strip is a twelfth of the card width, but never narrower than 2 px.
        Rectangle sweepRect = new Rectangle(sweepX, card.Y, Math.Max(2, card.Width / 12), card.Height);
        spriteBatch.Draw(pixel, sweepRect, Color.White * (0.06f * hover));
      }


      // --- queued effect: a gold wash + border + count badge ---------------
      if (isQueued)
      {
        // The gold wash sits over the body and strip layers, so queued cards stay gold-tinted even
        // while hovered.
        spriteBatch.Draw(pixel, card, gold * (0.1f + 0.1f * queuedPulse));
        Color borderTint = gold * (0.55f + 0.45f * queuedPulse);
        int thickness = 3;
        // Four 3 px bars are drawn just outside the card edges; the top and bottom bars extend by
        // the thickness on both ends so the corners are filled.
        spriteBatch.Draw(pixel, new Rectangle(card.X - thickness, card.Y - thickness, card.Width + thickness * 2, thickness), borderTint);
        spriteBatch.Draw(pixel, new Rectangle(card.X - thickness, card.Bottom, card.Width + thickness * 2, thickness), borderTint);
        spriteBatch.Draw(pixel, new Rectangle(card.X - thickness, card.Y, thickness, card.Height), borderTint);
        spriteBatch.Draw(pixel, new Rectangle(card.Right, card.Y, thickness, card.Height), borderTint);
        if (font != null)
        {
          // item.sortOrder holds the count last turned into text and item.url holds that text, so
          // ToString runs only when the count changes.
          if (item.sortOrder != queued)
          {
            item.sortOrder = queued;
            item.url = queued.ToString();
          }
          string countText = item.url;
          // The 1.15 factor matches the scale passed to DrawString below, so the measured size
          // fits the drawn glyphs.
          Vector2 textSize = font.MeasureString(countText) * 1.15f;
          // The badge is at least 30×30 and otherwise pads the text by 14 px horizontally and 6 px
          // vertically.
          int badgeWidth = Math.Max(30, (int)textSize.X + 14);
          int badgeHeight = Math.Max(30, (int)textSize.Y + 6);
          // The bob uses the same sine argument as queuedPulse, so the badge moves ±2 px in step
          // with the gold flashing.
          int bob = (int)(2.0 * Math.Sin((double)(time * 6f + phase)));
          // The badge centre sits 6 px left of the card's right edge and on its top edge (plus
          // bob), so the badge straddles the corner.
          Rectangle badge = new Rectangle(card.Right - badgeWidth / 2 - 6, card.Y - badgeHeight / 2 + bob, badgeWidth, badgeHeight);
          Rectangle badgeGlow = badge;
          badgeGlow.Inflate(4, 4);
          spriteBatch.Draw(pixel, badgeGlow, gold * 0.45f);
          spriteBatch.Draw(pixel, badge, gold);
          Vector2 textPos = new Vector2(badge.Center.X - textSize.X / 2f, badge.Center.Y - textSize.Y / 2f);
          Color textColor = new Color(200, 25, 25);
          // Four copies shifted 1 px in each direction, in the same red, thicken the strokes
          // before the centred copy is drawn.
          spriteBatch.DrawString(font, countText, textPos + new Vector2(1f, 0f), textColor, 0f, Vector2.Zero, 1.15f, SpriteEffects.None, 0f);
          spriteBatch.DrawString(font, countText, textPos + new Vector2(-1f, 0f), textColor, 0f, Vector2.Zero, 1.15f, SpriteEffects.None, 0f);
          spriteBatch.DrawString(font, countText, textPos + new Vector2(0f, 1f), textColor, 0f, Vector2.Zero, 1.15f, SpriteEffects.None, 0f);
          spriteBatch.DrawString(font, countText, textPos + new Vector2(0f, -1f), textColor, 0f, Vector2.Zero, 1.15f, SpriteEffects.None, 0f);
          spriteBatch.DrawString(font, countText, textPos, textColor, 0f, Vector2.Zero, 1.15f, SpriteEffects.None, 0f);
        }
      }

      // --- icon, resolved once the textures are loaded ---------------------
      if (!item.selected)
      {
        if (GameSession.GetInstance()?.textures != null)
        {
          item.icon = GetIconTexture(item.Label);
          item.selected = true;
        }
        else
          item.icon = null;
      }
      Texture2D icon = item.icon;
      int textX;
      if (icon != null)
      {
        // The icon is square, with 13 px of margin above and below, and is centred vertically.
        int iconSize = card.Height - 26;
        Rectangle iconRect = new Rectangle(card.X + 12, card.Y + (card.Height - iconSize) / 2, iconSize, iconSize);
        if (hover > 0.01f)
        {
          Rectangle iconGlow = iconRect;
          iconGlow.Inflate(2, 2);
          spriteBatch.Draw(pixel, iconGlow, accent * (0.4f * hover));
        }

        // Drawn flat — white, no dark tile behind it.
        spriteBatch.Draw(icon, iconRect, Color.White);
        // Text starts 8 px after the icon, or at a fixed 30 px when the accent dot stands in for a
        // missing icon.
        textX = iconRect.Right + 8;
      }
      else
      {
        int dotSize = 9;
        spriteBatch.Draw(pixel, new Rectangle(card.X + 14, card.Y + (card.Height - dotSize) / 2, dotSize, dotSize), accent * 0.95f);
        textX = card.X + 30;
      }

      // --- name ------------------------------------------------------------
      float nameScale = 0.82f;
      Vector2 nameSize = font.MeasureString(item.Label) * nameScale;
      Vector2 namePos = new Vector2(textX, card.Y + (card.Height - nameSize.Y) / 2f);
      // Shadow copy offset by (1, 1) at 60% black, drawn before the name.
      spriteBatch.DrawString(font, item.Label, namePos + new Vector2(1f, 1f), Color.Black * 0.6f, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
      // A highlighted name blends halfway from white toward the accent.
      Color nameColor = isHighlighted ? Color.Lerp(Color.White, accent, 0.5f) : Color.White;
      spriteBatch.DrawString(font, item.Label, namePos, nameColor, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);

      // --- cost plaque -----------------------------------------------------
      if (item.Level > 0)
      {
        string caption = item.Caption;
        float captionScale = 0.82f;
        Vector2 captionSize = font.MeasureString(caption) * captionScale;
        // The caption is right-aligned 12 px inside the card and centred vertically.
        Vector2 captionPos = new Vector2(card.Right - captionSize.X - 12f, card.Y + (card.Height - captionSize.Y) / 2f);

        // Dark plaque so the number reads over any panel wash.
        Rectangle plaque = new Rectangle((int)captionPos.X - 6, (int)captionPos.Y - 2, (int)captionSize.X + 12, (int)captionSize.Y + 4);
        // The plaque pads the caption by 6 px on each side and 2 px above and below.
        spriteBatch.Draw(pixel, plaque, new Color(20, 30, 52) * 0.9f);
        spriteBatch.DrawString(font, caption, captionPos, highlightColor, 0f, Vector2.Zero, captionScale, SpriteEffects.None, 0f);
      }
    }

    /// <summary>
    /// Decides whether a point counts as over the panel. IsShowingRange, IsInitialized and
    /// IsKeyHeld make any point count, and the other areas count only when their gating flag is
    /// set.
    /// </summary>
    public bool ContainsPoint(Point point)
    {
      if (IsShowingRange) return true;
      // Without a target, or with PreviousProgress at or below 0, nothing counts except the range
      // case above.
      if (target == null || PreviousProgress <= 0) return false;
      // && binds tighter than ||, so each bounds test applies only when the flag just before it is
      // true.
      if (PopupBounds.Contains(point) || IsInitialized || IsKeyHeld || IsHovered && HitBounds.Contains(point) || ShowElementIcons && ElementBounds.Contains(point) || HasPendingRefresh && SlotBounds.Contains(point) || IsEnabledFlag && TitleBounds.Contains(point) || Catalog != null && Catalog.Contains2(point))
        return true;
      return false;
    }

    private static readonly Color gradientTop = new Color(22, 30, 52);
    private static readonly Color gradientBottom = new Color(9, 13, 24);
    private static readonly Color DefaultColor = new Color(13, 34, 78);
    /// <summary>
    /// Each list holds the StringTable entries accepted as names for one ability group;
    /// SpeedAbilityNames and ArmorAbilityNames share the entry returned by StringTable.Do().
    /// </summary>
    private static readonly string[] DamageAbilityNames = new string[1] { StringTable.ayx() };
    private static readonly string[] SpeedAbilityNames = new string[1] { StringTable.Do() };
    private static readonly string[] RangeAbilityNames = new string[1] { StringTable.aFC() };
    private static readonly string[] SlowAbilityNames = new string[2] { StringTable.Bja(), StringTable.BKU() };
    private static readonly string[] CostAbilityNames = new string[1] { StringTable.EM() };
    private static readonly string[] ArmorAbilityNames = new string[2] { StringTable.aeu(), StringTable.Do() };
    private static readonly string[] SplashAbilityNames = new string[1] { StringTable.aIg() };
    private static readonly string[] ChainAbilityNames = new string[1] { StringTable.eF() };
    /// <summary>
    /// Eight offsets around a point: the axis ones are 2 px long, and the diagonals use 1.4 on each
    /// axis, giving a length of about 1.98, so the outline stays near a circle of radius 2.
    /// </summary>
    private static readonly Vector2[] OutlineOffsets = new Vector2[8] { new Vector2(-2f, 0.0f), new Vector2(2f, 0.0f), new Vector2(0.0f, -2f), new Vector2(0.0f, 2f), new Vector2(-1.4f, -1.4f), new Vector2(1.4f, -1.4f), new Vector2(-1.4f, 1.4f), new Vector2(1.4f, 1.4f) };
    /// <summary>
    /// The one-line members below only forward to other calls; several names lead to the same call,
    /// for example ResetSelection, ResetFocus, ResetLayout, ResetView and ResetOrigin all call
    /// ExecuteFirstTarget.
    /// </summary>
    private void Refresh() => ClaimReward();
    /// <summary>
    /// These predicates pick the map entry whose building is the current target, compared with ==.
    /// </summary>
    private bool MatchesTarget(KeyValuePair<Point, Building> pair) => pair.Value == target;
    private bool MatchesTargetAlt(KeyValuePair<Point, Building> pair) => pair.Value == target;
    private void DisableTarget() => target.UpgradeYield(false);
    private void ResetTargetFlags() => target.UpgradeRange(false, false);
    private void ResetSelection() => ExecuteFirstTarget();
    private void HideActions() => QueueUnitMove();
    private void DeactivateTarget() => target.LaunchMissile(false);
    private void ReloadPanel() => Open();
    private void ResetFocus() => ExecuteFirstTarget();
    private void HideDetails() => QueueUnitMove();
    private void ResetLayout() => ExecuteFirstTarget();
    private void HideOverlay() => QueueUnitMove();
    private void HideHighlight() => QueueUnitMove();
    private void ShowActions() => OpenPanel(true);
    private void ResetView() => ExecuteFirstTarget();
    private void ResetTargetLinks() => target.UpgradeRange(false, false);
    private void ShowOverlay() => OpenPanel(true);
    private void HideTooltip() => QueueUnitMove();
    private void CancelTarget() => target.UpgradeFirepower(false, false);
    private void LockTarget() => target.UpgradeDamage(false, false);
    private void RefreshTarget() => target.UpgradeSpeed(false, false);
    private void ResetTargetState() => target.UpgradeRange(false, false);

    private void ResetOrigin() => ExecuteFirstTarget();

    private void HideItems() => OpenPanel(false);

    private void SwapTarget()
    {
      // target is captured before Dismiss runs, so ShowInBrowser gets the building that was
      // targeted on entry whatever Dismiss does to target.
      Building current = target;
      if (IsPopupEnabled())
      {
        GameSession.GetInstance().SetPendingEntity(null);
        Dismiss();
      }
      GameSession.GetInstance().ShowInBrowser(current);
    }

    private void RebuildOverlay() => OpenOptions();

    private void ConfirmTarget() => target.TryPurchaseBlessing();
    private void HideCursor() => QueueUnitMove();
    private bool MatchesTargetValue(KeyValuePair<Point, Building> pair) => pair.Value == target;
    private bool MatchesTargetPair(KeyValuePair<Point, Building> pair) => pair.Value == target;

    private void BeginDrag()
    {
      // While IsKeyHeld is set, ContainsPoint reports every point as inside the panel.
      IsKeyHeld = true;
      lastLabel = target?.FallbackLabel ?? StringTable.t();
      // The keyboard snapshot taken here is the baseline for later key-state comparisons.
      PreviousKeyboard = Keyboard.GetState();
    }
    private void HideMenu() => QueueUnitMove();

    private sealed class ChangeDetector
    {
      private long lastValue;
      private long lastExtra;
      private bool hasValue;
      public string tag;
      /// <summary>
      /// Returns true on the first call and whenever value or extra differs from the stored pair,
      /// storing the new pair; repeated identical input returns false.
      /// </summary>
      public bool TryUpdate(long value, long extra = 0)
      {
        if (hasValue && lastValue == value && lastExtra == extra)
          return false;
        lastValue = value;
        lastExtra = extra;
        hasValue = true;
        return true;
      }
    }
    private struct Particle
    {
      public Vector2 position;
      public Vector2 velocity;
      public float age;
      public float lifetime;
      public float size;
      public float drift;
      public float rotation;
      public Color particleTint;
      public bool isAlive;
    }
    private struct Bounds4
    {
      public float Left;
      public float Top;
      public float Right;
      public float Bottom;
      // A fog cell lands once the corruption passes Threshold, drifting by OffsetX/OffsetY and
      // turning by Spin on the way.
      public float Threshold;
      public float OffsetX;
      public float OffsetY;
      public float Spin;
    }
    private enum ListDirection
    {
      Horizontal,
      Vertical
    }
    private struct Notice
    {
      public bool IsActive;
      public double HealthRatio;
      public double PowerRatio;
      public float Fill;
      public string Text;
      public Color Tint;
    }
    private struct ItemEntry
    {
      public string name;
      public string hint;
      public Color tint;
      public int cost;
      public ItemEntry(string name, string hint, Color tint, int cost)
      {
        this.name = name;
        this.hint = hint;
        this.tint = tint;
        this.cost = cost;
      }
    }
    /// <summary>
    /// Filled by the static constructor with 14 entries.
    /// </summary>
    private static readonly ItemEntry[] ElementLimits;
    private sealed class ItemCommand
    {
      public Building target;
      internal void Sell() => GameSession.GetInstance().QueueTower(target);
      /// <summary>
      /// Returns 0 when the target cannot upgrade; otherwise returns its free slot count.
      /// </summary>
      internal int CanSell()
      {
        if (!target.CanUpgrade())
          return 0;
        return target.GetFreeSlots();
      }
    }
    /// <summary>
    /// Only visible items change; invisible ones keep their Opacity. At 60 fps (delta 1/60) a full
    /// fade-in takes 0.2 s and a fade-out 0.25 s. When items overlap, the last one in the list
    /// becomes state.Hovered, and Hovered is left unchanged if no item is under the mouse.
    /// </summary>
    private static void UpdateHover(List<MenuItem> items, ref DragState state)
    {
      foreach (MenuItem item in items)
      {
        if (item.IsVisible)
        {
          if (item.Bounds.Contains(state.Mouse))
          {
            item.Opacity = MathHelper.Clamp(item.Opacity + state.DeltaSeconds * 5f, 0.0f, 1f);
            state.Hovered = item;
          }
          else
            item.Opacity = MathHelper.Clamp(item.Opacity - state.DeltaSeconds * 4f, 0.0f, 1f);
        }
      }
    }

    // Executes the first visible button with a callback whose bounds contain the mouse.
    private bool TryActivateItem(List<MenuItem> items, ref AutoRepeatQuery query)
    {
      // Only the first matching item acts, and the method returns true even when the repeat loop
      // stops before any callback runs.
      foreach (MenuItem item in items)
      {
        if (item.IsVisible && item.Callback != null && item.Bounds.Contains(query.Mouse))
        {
          // A repeat click on a disabled item runs a loop of up to ten passes. The loop stops
          // early when the target is gone, credits fall under 500, no item with the label remains,
          // or a priced item costs more than the remaining credits.
          if (query.IsRepeat && !item.IsEnabled)
          {
            string label = item.Label;
            for (int i = 0; i < 10; ++i)
            {
              if (target == null || GameSession.GetInstance().LocalPlayer.Credits < 500)
                break;
              // The item is found again by label on every pass, since RebuildMenu runs between
              // passes.
              MenuItem next = FindItem(label);
              if (next == null || next.Level > 0 && GameSession.GetInstance().LocalPlayer.Credits < next.Level)
                break;
              next.Callback();
              if (target == null)
                break;
              // Rebuilding after each pass lets the next lookup see the refreshed items and
              // prices.
              RebuildMenu();
            }
          }
          else
          {
            item.Callback();
            // The rebuild is skipped when the callback cleared the target.
            if (target != null)
              RebuildMenu();
          }
          return true;
        }
      }
      return false;
    }

    // Returns the first visible item with a callback whose label matches the lookup key.
    private MenuItem FindItem(List<MenuItem> items, ref LookupState state)
    {
      foreach (MenuItem item in items)
      {
        // Matching goes through IsSameItemKind rather than plain string equality.
        if (item.IsVisible && item.Callback != null && IsSameItemKind(item.Label, state.Key))
          return item;
      }
      return null;
    }
    /// <summary>
    /// BaseElements holds 13 entries with None first; AltElements holds the same 12 elements
    /// without None.
    /// </summary>
    private static readonly EvvaBex.ElementType[] BaseElements;
    private static readonly EvvaBex.ElementType[] AltElements;

    // Gold frame around the rectangle; its alpha follows the pulse.
    private void DrawBorder(int inflate, float alpha, ref BorderDraw draw)
    {
      Rectangle rect = draw.Bounds;
      rect.Inflate(inflate, inflate);
      int thickness = 3;
      Color color = Color.Gold * (alpha * draw.Pulse);
      draw.Batch.Draw(pixel, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
      draw.Batch.Draw(pixel, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
      draw.Batch.Draw(pixel, new Rectangle(rect.X, rect.Y + thickness, thickness, rect.Height - thickness * 2), color);
      draw.Batch.Draw(pixel, new Rectangle(rect.Right - thickness, rect.Y + thickness, thickness, rect.Height - thickness * 2), color);
    }

    /// <summary>
    /// The caller must pass an index inside Text. Without allowSuffix, a digit qualifies, and so
    /// does a sign followed by a digit: "-5" at 0 is true, "+x" is false. With allowSuffix, a
    /// digit, '%', or '.' or ',' followed by a digit qualifies, and signs do not.
    /// </summary>
    private static bool IsNumberStart(int index, bool allowSuffix, ref TextSource source)
    {
      char c = source.Text[index];
      if (char.IsDigit(c))
        return true;
      if (!allowSuffix)
      {
        if (c == '+' || c == '-')
        {
          if (index + 1 < source.Text.Length)
            return char.IsDigit(source.Text[index + 1]);
        }
        return false;
      }
      if (c == '%')
        return true;
      return (c == '.' || c == ',') && index + 1 < source.Text.Length && char.IsDigit(source.Text[index + 1]);
    }

    /// <summary>
    /// Adds 34 px for an icon, then the scaled label and value widths. A non-null suffix adds a 5
    /// px gap plus its width, even when the suffix is empty.
    /// </summary>
    private float MeasureEntryWidth(int index, ref TextLayout layout)
    {
      (Texture2D, string, string, Color, string) entry = layout.Entries[index];
      Texture2D icon = entry.Item1;
      string label = entry.Item2;
      string value = entry.Item3;
      string suffix = entry.Item5;
      float width = (icon != null ? 34 : 0) + font.MeasureString(label).X * layout.Scale + font.MeasureString(value).X * layout.Scale;
      if (suffix != null)
        width += 5f + font.MeasureString(suffix).X * layout.Scale;
      return width;
    }
    private float GetEntryPadding(int index, ref TextLayout layout)
    {
      // Padding depends on the slot in items2, not on layout.Entries: an empty slot adds nothing,
      // any other adds Spacing + 8.
      if (items2[index] == null)
        return 0.0f;
      return layout.Spacing + 8f;
    }
    private float MeasureLabelWidth(int index, ref LabelMeasure measure)
    {
      (Texture2D, string, string, Color, string) entry = measure.Entries[index];
      Texture2D icon = entry.Item1;
      string label = entry.Item2;
      string value = entry.Item3;
      string suffix = entry.Item5;
      // Unlike MeasureEntryWidth, this reserves 31 px for an icon and ignores empty suffixes as
      // well as null ones.
      float width = (icon != null ? 31 : 0) + font.MeasureString(label).X * measure.Scale + font.MeasureString(value).X * measure.Scale;
      if (!string.IsNullOrEmpty(suffix))
        width += 5f + font.MeasureString(suffix).X * measure.Scale;
      return width;
    }

    /// <summary>
    /// Tags a non-None element with its enum name in a dark box bordered in the element's color.
    /// Because draw is passed by ref, the X advance at the end lets successive calls lay tags left
    /// to right with an 8 px gap.
    /// </summary>
    private void DrawElementTag(EvvaBex.ElementType element, ref IconDraw draw)
    {
      if (element == EvvaBex.ElementType.None)
        return;
      string text = element.ToString();
      Vector2 textSize = font.MeasureString(text) * draw.Scale;
      // The box width is the scaled text plus Padding on both sides; the height comes from
      // draw.Height.
      Rectangle tag = new Rectangle((int)draw.X, (int)draw.Y, (int)(textSize.X + draw.Padding * 2f), (int)draw.Height);
      Color color = ElementSpread.ElementColor(element);
      draw.Batch.Draw(pixel, tag, new Color(6, 10, 20) * 0.8f);
      draw.Batch.Draw(pixel, new Rectangle(tag.X, tag.Y, tag.Width, 1), color * 0.85f);
      draw.Batch.Draw(pixel, new Rectangle(tag.X, tag.Bottom - 1, tag.Width, 1), color * 0.5f);
      draw.Batch.Draw(pixel, new Rectangle(tag.X, tag.Y, 2, tag.Height), color * 0.9f);
      draw.Batch.Draw(pixel, new Rectangle(tag.Right - 2, tag.Y, 2, tag.Height), color * 0.7f);
      Vector2 textPos = new Vector2(tag.X + draw.Padding, tag.Y + (draw.Height - textSize.Y) / 2f);
      draw.Batch.DrawString(font, text, textPos + new Vector2(1f, 1f), Color.Black * 0.8f, 0f, Vector2.Zero, draw.Scale, SpriteEffects.None, 0f);
      draw.Batch.DrawString(font, text, textPos, color, 0f, Vector2.Zero, draw.Scale, SpriteEffects.None, 0f);
      draw.X = tag.Right + 8f;
    }
    static HoverPanel()
    {
      BaseElements = new EvvaBex.ElementType[13]
      {
        EvvaBex.ElementType.None,
        EvvaBex.ElementType.Fire,
        EvvaBex.ElementType.Ice,
        EvvaBex.ElementType.Poison,
        EvvaBex.ElementType.Lightning,
        EvvaBex.ElementType.Radiation,
        EvvaBex.ElementType.Energy,
        EvvaBex.ElementType.Ethereal,
        EvvaBex.ElementType.Spirit,
        EvvaBex.ElementType.Earth,
        EvvaBex.ElementType.Blood,
        EvvaBex.ElementType.Holy,
        EvvaBex.ElementType.Nature
      };
      AltElements = new EvvaBex.ElementType[12]
      {
        EvvaBex.ElementType.Fire,
        EvvaBex.ElementType.Ice,
        EvvaBex.ElementType.Poison,
        EvvaBex.ElementType.Lightning,
        EvvaBex.ElementType.Radiation,
        EvvaBex.ElementType.Energy,
        EvvaBex.ElementType.Ethereal,
        EvvaBex.ElementType.Spirit,
        EvvaBex.ElementType.Earth,
        EvvaBex.ElementType.Blood,
        EvvaBex.ElementType.Holy,
        EvvaBex.ElementType.Nature
      };
      // ElementLimits is filled in the same static constructor. Its first entry costs 0 and uses
      // LightGray; the other entries cost 15000, 30000 or 100000.
      ElementLimits = new ItemEntry[14]
      {
        new ItemEntry(StringTable.t(), StringTable.asK(), Color.LightGray, 0),
        new ItemEntry(StringTable.ja(), StringTable.BKu(), Color.Yellow, 15000),
        new ItemEntry(StringTable.jb(), StringTable.bP(), Color.SandyBrown, 15000),
        new ItemEntry(StringTable.jB(), StringTable.bi(), Color.Pink, 15000),
        new ItemEntry(StringTable.jG(), StringTable.bO(), Color.OrangeRed, 30000),
        new ItemEntry(StringTable.jA(), StringTable.bK(), Color.Gold, 15000),
        new ItemEntry(StringTable.je(), StringTable.BKV(), Color.Aqua, 15000),
        new ItemEntry(StringTable.jj(), StringTable.bj(), Color.Cyan, 15000),
        new ItemEntry(StringTable.jI(), StringTable.bL(), Color.HotPink, 15000),
        new ItemEntry(StringTable.jk(), StringTable.bQ(), Color.LimeGreen, 15000),
        new ItemEntry(StringTable.jK(), StringTable.bo(), Color.White, 100000),
        new ItemEntry(StringTable.jh(), StringTable.BKv(), Color.Orange, 15000),
        new ItemEntry(StringTable.jg(), StringTable.BKW(), Color.Crimson, 15000),
        new ItemEntry(StringTable.jE(), StringTable.bh(), Color.MediumSlateBlue, 30000)
      };
    }
    private struct ElementState
    {
      public long BaseDamage;
      public long BonusDamage;
      public int Range;
      public long Cost;
      public int Armor;
      public float Speed;
      public float Slow;
      public float Splash;
      public float Chain;
      public bool HasPrimary;
      public bool HasSecondary;
      public EvvaBex.ElementType PrimaryElement;
      public EvvaBex.ElementType SecondaryElement;
    }
    [StructLayout(LayoutKind.Auto)]
    private struct DragState
    {
      /// <summary>
      /// UpdateHover writes Hovered; Mouse and DeltaSeconds are its inputs.
      /// </summary>
      public Point Mouse;
      public float DeltaSeconds;
      public MenuItem Hovered;
    }

    private sealed class ActionContext
    {
      public LinkType upgrade;
      public HoverPanel owner;
      /// <summary>
      /// Forwards the stored upgrade to the owner's SelectMode.
      /// </summary>
      internal void Apply() => owner.SelectMode(upgrade);
    }

    private sealed class MenuContext
    {
      public HoverPanel owner;
      public Caster playerState;
      internal void Demolish() => GameSession.GetInstance().RegisterTower(owner.target);
      internal void ToggleEnabled()
      {
        // After flipping AutoCastEnabled, the menu is rebuilt so its items reflect the new state.
        playerState.AutoCastEnabled = !playerState.AutoCastEnabled;
        owner.RebuildMenu();
      }
      internal void RefreshPanel() => owner.QueueUnitMove();
    }
    [StructLayout(LayoutKind.Auto)]
    private struct LookupState
    {
      public HoverPanel Owner;
      public string Key;
    }
    [StructLayout(LayoutKind.Auto)]
    private struct TextSource
    {
      public string Text;
    }
    [StructLayout(LayoutKind.Auto)]
    private struct LabelMeasure
    {
      /// <summary>
      /// Tuple fields as read by the measure methods: Item1 icon, Item2 label, Item3 value, Item5
      /// suffix; Item4, the color, does not affect width.
      /// </summary>
      public List<(Texture2D, string, string, Color, string)> Entries;
      public HoverPanel Owner;
      public float Scale;
    }
    [StructLayout(LayoutKind.Auto)]
    private struct AutoRepeatQuery
    {
      public Point Mouse;
      /// <summary>
      /// IsRepeat selects the repeat-purchase branch in TryActivateItem for disabled items.
      /// </summary>
      public bool IsRepeat;
      public HoverPanel Owner;
    }
    [StructLayout(LayoutKind.Auto)]
    private struct BorderDraw
    {
      public Rectangle Bounds;
      public float Pulse;
      public SpriteBatch Batch;
      public HoverPanel Owner;
    }
    [StructLayout(LayoutKind.Auto)]
    private struct TextLayout
    {
      public List<(Texture2D, string, string, Color, string)> Entries;
      public HoverPanel Owner;
      public float Scale;
      public float Spacing;
    }
    [StructLayout(LayoutKind.Auto)]
    private struct IconDraw
    {
      public HoverPanel Owner;
      public float Scale;
      public float X;
      public float Y;
      public float Padding;
      public float Height;
      public SpriteBatch Batch;
    }
  }
}
