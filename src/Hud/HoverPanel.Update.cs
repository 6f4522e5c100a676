/*
 * Lays out, animates, hit-tests and draws a hover panel for a target building and its menu items.
 * LayoutPanels turns screen size, view scale, slot capacity and visible item count into the
 * rectangles that the hit tests in HandleMouse and the drawing in Draw2 and DrawHighlight read
 * back. Update runs each frame. It moves Progress toward PreviousProgress, dismisses the panel
 * when its target is gone, tracks how long the hovered item has been hovered (read by DrawTooltip)
 * and turns damage increases into floating text. HandleMouse sends a click through the open
 * overlays in a fixed order, so the topmost open state takes the click first.
 */
using Core;
using App.Rendering;
using App.Strings;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvvaBex.Settings;

namespace Hud;

public partial class HoverPanel
{
	private void LayoutPanels()
	{
		// The session may be null; the layout then falls back to scale 1 and a 1920x1080 screen.
		GameSession session = GameSession.GetInstance();
		float scale = session?.GetViewScale() ?? 1f;
		int screenWidth = session?.ScreenWidth ?? 1920;
		int screenHeight = session?.ScreenHeight ?? 1080;
		// The gap follows the scale but never drops below 10 px: at scale 1 it is 14, and at scale
		// 0.5 it is clamped from 7 to 10.
		int gap = Math.Max(10, (int)(14f * scale));
		string title = target.IsDefaultType() ? target.DescribeElement() : target.Kind;
		SpriteFont titleFont = session?.SmallFont ?? font;
		// When no SmallFont exists the title is measured with the main font at a factor of 1.55,
		// so the header height matches the larger drawn title.
		float fontScale = ((titleFont == font) ? 1.55f : 1f);
		int headerHeight = (int)(titleFont.MeasureString(title).Y * fontScale) + 18;
		int capacity = target.GetCapacity();
		// Slots sit three to a row: capacity 7 gives ceil(7/3) = 3 rows, and capacity 0 still
		// reserves 1 row.
		int slotRows = Math.Max(1, (int)Math.Ceiling((float)capacity / 3f));
		int statsWidth = 218;
		// With 3 rows this is 48 + 198 - 10 + 15 = 251 px.
		int slotsHeight = 48 + slotRows * 66 - 10 + 15;
		int iconWidth = Math.Max(72, (int)(104f * scale));
		Point heldSize = ItemGridPanel.MeasureHeldPanelSize(scale);
		int heldWidth = ItemGridPanel.MeasureHeldPanelWidth(scale);
		int leftWidth = Math.Max(290, (int)(330f * scale));
		int middleWidth = Math.Max(320, (int)(370f * scale));
		int rightWidth = iconWidth + gap + statsWidth;
		// The top row is at least tall enough for every slot row: at scale 1 it is max(280, 251) =
		// 280.
		int topHeight = Math.Max((int)(280f * scale), slotsHeight);
		int buttonWidth = Math.Max(150, (int)(200f * scale));
		int buttonHeight = Math.Max(30, (int)(40f * scale));
		int buttonGap = Math.Max(5, (int)(7f * scale));
		int visibleCount = 0;
		foreach (MenuItem item in items)
		{
			if (item.IsVisible)
			{
				visibleCount++;
			}
		}
		// Buttons use at most 3 columns. With 5 visible items that gives 3 columns and 2 rows.
		// With none, the height below becomes 0, so no button space is reserved.
		int columns = Math.Min(3, Math.Max(1, visibleCount));
		int rows = Math.Max(1, (int)Math.Ceiling((float)visibleCount / (float)columns));
		// Two rows of 40 px buttons with a 7 px gap take 2 * 47 - 7 = 87 px, because the last row
		// has no trailing gap.
		int buttonsHeight = ((visibleCount > 0) ? (rows * (buttonHeight + buttonGap) - buttonGap) : 0);
		// The held-item panels share the button row only while the target is not moving; otherwise
		// their width and height are left out of the layout.
		bool showHeld = !target.IsMoving;
		int heldAreaWidth = (showHeld ? (heldWidth + gap + heldSize.X) : 0);
		int bottomHeight = Math.Max(buttonsHeight, showHeld ? heldSize.Y : 0);
		// At scale 1, three columns take 3 * 207 - 7 = 614 px, plus the held area and two gaps
		// when it is shown.
		int buttonsWidth = columns * (buttonWidth + buttonGap) - buttonGap + (showHeld ? (gap * 2 + heldAreaWidth) : 0);
		// At scale 1 the top row needs 330 + 14 + 370 + 14 + (104 + 14 + 218) = 1064 px, so the
		// button row only widens the panel beyond that. The width never drops below 560.
		int innerWidth = Math.Max(leftWidth + gap + middleWidth + gap + rightWidth, Math.Max(buttonsWidth, 560));
		// fadeSpeed is set here from GetScale and read again by Draw2 as its drawing scale, so a
		// layout pass must run before drawing.
		fadeSpeed = GetScale();
		int inset = PanelRenderer.ComputeFrameInset(fadeSpeed);
		int radius = PanelRenderer.ComputeCornerRadius(fadeSpeed);
		int sidePadding = inset + radius;
		int topPadding = inset + (int)(10f * fadeSpeed);
		int bottomPadding = inset + (int)(10f * fadeSpeed);
		int innerHeight = headerHeight + topHeight + gap + bottomHeight + gap;
		int outerWidth = innerWidth + sidePadding * 2 + gap * 2;
		int outerHeight = innerHeight + topPadding + bottomPadding;
		int maxHeight = screenHeight - Math.Max(24, (int)(40f * scale));
		// Only the top row shrinks to fit the height, and never below max(slotsHeight, 180).
		// Example: an overflow of 60 with topHeight 280 and slotsHeight 251 removes only 29 px. If
		// topHeight is already at that floor, excess is not positive and nothing changes.
		if (outerHeight > maxHeight)
		{
			int excess = Math.Min(outerHeight - maxHeight, topHeight - Math.Max(slotsHeight, 180));
			if (excess > 0)
			{
				topHeight -= excess;
				innerHeight -= excess;
				outerHeight -= excess;
			}
		}
		int maxWidth = screenWidth - 24;
		// Space is taken first from the middle column, down to 240, then from the left column,
		// down to 220. Example: an overflow of 200 with middleWidth 370 removes 130 from the
		// middle and 70 from the left, which leaves 260.
		if (outerWidth > maxWidth)
		{
			int overflow = outerWidth - maxWidth;
			int shrink = Math.Clamp(middleWidth - 240, 0, overflow);
			middleWidth -= shrink;
			overflow -= shrink;
			if (overflow > 0)
			{
				leftWidth = Math.Max(220, leftWidth - overflow);
			}
			// This is the width left for each button column after padding, gaps, the held area and
			// the gaps between columns. Buttons narrow to it but not below 90, and the widths are
			// then recomputed from the new sizes.
			int fitWidth = (maxWidth - sidePadding * 2 - gap * 2 - (showHeld ? (gap * 2 + heldAreaWidth) : 0) - (columns - 1) * buttonGap) / Math.Max(1, columns);
			if (fitWidth < buttonWidth)
			{
				buttonWidth = Math.Max(90, fitWidth);
			}
			buttonsWidth = columns * (buttonWidth + buttonGap) - buttonGap + (showHeld ? (gap * 2 + heldAreaWidth) : 0);
			innerWidth = Math.Max(leftWidth + gap + middleWidth + gap + rightWidth, Math.Max(buttonsWidth, 560));
			outerWidth = innerWidth + sidePadding * 2 + gap * 2;
		}
		int margin = Math.Max(20, (int)(28f * scale));
		// With isCentered set, the panel sits against the right edge less the margin, and at least
		// 12 px from the left. Otherwise it starts at the left margin.
		int left = (isCentered ? Math.Max(12, screenWidth - outerWidth - margin) : margin);
		// A panel that would not fit between both margins is centered horizontally instead,
		// clamped so it starts at or after x = 0.
		if (outerWidth >= screenWidth - margin * 2)
		{
			left = Math.Max(0, (screenWidth - outerWidth) / 2);
		}
		// The panel is centered vertically; top turns negative when the panel is taller than the
		// screen.
		int top = (screenHeight - outerHeight) / 2;
		PopupBounds = new Rectangle(left, top, outerWidth, outerHeight);
		contentBounds = new Rectangle(left + sidePadding + gap, top + topPadding, innerWidth, innerHeight);
		int rowY = contentBounds.Y + headerHeight;
		int leftX = contentBounds.X;
		int middleX = leftX + leftWidth + gap;
		// The right column is pinned to the content's right edge, but it is pushed further right
		// rather than overlap the middle column.
		int rightX = Math.Max(middleX + middleWidth + gap, contentBounds.Right - rightWidth);
		Slot5Bounds = new Rectangle(leftX, rowY, leftWidth, topHeight);
		AnchorBounds = new Rectangle(middleX, rowY, middleWidth, topHeight);
		// The two right-hand boxes stop at slotsHeight, so they do not stretch when the top row is
		// taller than the slots need.
		Slot2Bounds = new Rectangle(rightX, rowY, iconWidth, Math.Min(topHeight, slotsHeight));
		Slot1Bounds = new Rectangle(rightX + iconWidth + gap, rowY, statsWidth, Math.Min(topHeight, slotsHeight));
		int buttonsY = rowY + topHeight + gap;
		int buttonsX = contentBounds.X;
		int index = 0;
		foreach (MenuItem item in items)
		{
			if (item.IsVisible)
			{
				// Buttons fill rows left to right. The fifth visible item (index 4) with 3 columns
				// lands in column 1 of row 1.
				int column = index % columns;
				int row = index / columns;
				item.Bounds = new Rectangle(buttonsX + column * (buttonWidth + buttonGap), buttonsY + row * (buttonHeight + buttonGap), buttonWidth, buttonHeight);
				index++;
			}
		}
		if (showHeld)
		{
			// The held panels are right-aligned in the content area on the button row, with Slot4
			// first and Slot3 beside it.
			int heldX = contentBounds.Right - heldAreaWidth;
			Slot4Bounds = new Rectangle(heldX, buttonsY, heldWidth, heldSize.Y);
			Slot3Bounds = new Rectangle(heldX + heldWidth + gap, buttonsY, heldSize.X, heldSize.Y);
		}
		else
		{
			// Empty rectangles make any hit test against these slots fail while the target is
			// moving.
			Slot4Bounds = Rectangle.Empty;
			Slot3Bounds = Rectangle.Empty;
		}
	}

	/// <summary>
	/// Picks a sprite by testing the key for marker substrings in a fixed order, so the first
	/// branch that matches wins when a key contains several markers. Returns null when there is no
	/// texture catalog, the key is empty, or nothing matches.
	/// </summary>
	private Texture2D GetIconTexture(string key)
	{
		ArtCatalog catalog = GameSession.GetInstance()?.textures;
		if (catalog == null || string.IsNullOrEmpty(key))
		{
			return null;
		}
		if (key.Contains(StringTable.ayx()) || key.Contains(StringTable.be()) || key.Contains(StringTable.Fh()))
		{
			return catalog.GetSprite11();
		}
		if (key.Contains(StringTable.Do()) || key.Contains(StringTable.Em()))
		{
			return catalog.GetSprite10();
		}
		if (key.Contains(StringTable.aFC()))
		{
			return catalog.GetSprite14();
		}
		if (key.Contains(StringTable.BjA()) || key.Contains(StringTable.Bja()))
		{
			return catalog.GetSprite13();
		}
		if (key.Contains(StringTable.aIg()))
		{
			return catalog.GetSprite09();
		}
		if (key.Contains(StringTable.BjB()))
		{
			return catalog.GetSprite06();
		}
		if (key.Contains(StringTable.eF()) || key.Contains(StringTable.BJP()))
		{
			return catalog.GetTexture132();
		}
		if (key.Contains(StringTable.FA()) || key.Contains(StringTable.Bjb()) || key.Contains(StringTable.BjC()) || key.Contains(StringTable.Bjc()))
		{
			return catalog.GetTile62();
		}
		return null;
	}


	/// <summary>
	/// Maps a key to display text with the same first-match substring chain. The two-marker test
	/// must come before the single-marker test that follows it, or it could never match. One branch
	/// tests a prefix instead of a substring. A null result means the item gets no tooltip.
	/// </summary>
	private static string GetLocalizedKey(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}
		if (key.Contains(StringTable.Bip()) && key.Contains(StringTable.BjD()))
		{
			return StringTable.Bjd();
		}
		if (key.Contains(StringTable.Bip()))
		{
			return StringTable.BjE();
		}
		if (key.Contains(StringTable.Bje()))
		{
			return StringTable.BjF();
		}
		if (key.Contains(StringTable.BJJ()))
		{
			return StringTable.Bjf();
		}
		if (key.Contains(StringTable.BJh()))
		{
			return StringTable.BjG();
		}
		if (key.Contains(StringTable.BiP()))
		{
			return StringTable.Bjg();
		}
		if (key.Contains(StringTable.aFC()))
		{
			return StringTable.BjH();
		}
		if (key.Contains(StringTable.ayx()))
		{
			return StringTable.Bjh();
		}
		if (key.Contains(StringTable.Do()))
		{
			return StringTable.BjI();
		}
		if (key.Contains(StringTable.aMc()))
		{
			return StringTable.Bji();
		}
		if (key.Contains(StringTable.BJi()))
		{
			return StringTable.BjJ();
		}
		if (key.Contains(StringTable.BiS()))
		{
			return StringTable.Bjj();
		}
		if (key.Contains(StringTable.alQ()))
		{
			return StringTable.BjK();
		}
		if (key.Contains(StringTable.BjA()))
		{
			return StringTable.Bjk();
		}
		if (key.Contains(StringTable.BiY()))
		{
			return StringTable.BjL();
		}
		if (key.Contains(StringTable.Bix()))
		{
			return StringTable.Bjl();
		}
		if (key.Contains(StringTable.BfI()))
		{
			return StringTable.BjM();
		}
		if (key.Contains(StringTable.BJI()))
		{
			return StringTable.Bjm();
		}
		if (key.Contains(StringTable.BjN()))
		{
			return StringTable.Bjn();
		}
		if (key.Contains(StringTable.aZR()))
		{
			return StringTable.BjO();
		}
		if (key.Contains(StringTable.aYc()))
		{
			return StringTable.Bjo();
		}
		if (key.StartsWith(StringTable.BjP()))
		{
			return StringTable.Bjp();
		}
		if (key.Contains(StringTable.BJy()))
		{
			return StringTable.BjQ();
		}
		return null;
	}

	/// <summary>
	/// Returns the same string unchanged when no character is above '~'. Otherwise it builds a copy
	/// of the same length in which dashes, curly quotes and the ellipsis become ASCII and every
	/// other such character becomes '?'. Example: "A—B…" becomes "A-B." because the ellipsis maps
	/// to a single dot. Null and empty input are returned as given.
	/// </summary>
	private static string ToAsciiText(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		bool isAscii = true;
		for (int i = 0; i < text.Length; i++)
		{
			if (text[i] > '~')
			{
				isAscii = false;
				break;
			}
		}
		if (isAscii)
		{
			return text;
		}
		StringBuilder builder = new StringBuilder(text.Length);
		for (int j = 0; j < text.Length; j++)
		{
			char c = text[j];
			builder.Append(c switch
			{
				'–' or '—' => '-',
				'‘' or '’' => '\'',
				'“' or '”' => '"',
				'…' => '.',
				_ => (c > '~') ? '?' : c,
			});
		}
		return builder.ToString();
	}

	private void DrawTooltip(SpriteBatch spriteBatch)
	{
		MenuItem unit = CurrentUnit;
		// UnitProgress counts seconds of continuous hover (Update resets it when the hovered item
		// changes), so the tooltip appears after 0.4 s.
		if (unit == null || !unit.IsVisible || UnitProgress < 0.4f)
		{
			return;
		}
		if (!SettingsManager.Current.ShowTooltips)
		{
			return;
		}
		// The text is computed once per item and cached through the highlighted flag. A null
		// result is cached as well, so the lookup is not repeated.
		if (!unit.highlighted)
		{
			unit.tooltip = ToAsciiText(GetLocalizedKey(unit.Label));
			unit.highlighted = true;
		}
		if (string.IsNullOrEmpty(unit.tooltip))
		{
			return;
		}
		// Wrapping runs only when the hovered item changes; labelList holds the wrapped lines for
		// PreviousUnit.
		if (PreviousUnit != unit)
		{
			PreviousUnit = unit;
			labelList.Clear();
			labelList.AddRange(WrapText(unit.tooltip, 300f, 0.78f));
		}
		if (labelList.Count == 0)
		{
			return;
		}
		// Fades in over 0.12 s after the 0.4 s delay: at 0.46 s, fade = 0.06 / 0.12 = 0.5.
		float fade = MathHelper.Clamp((UnitProgress - 0.4f) / 0.12f, 0f, 1f);
		float lineHeight = font.LineSpacing * 0.78f;
		float titleHeight = font.LineSpacing * 0.68f;
		// The box width is the widest of the title at scale 0.68 and each line at scale 0.78, plus
		// 20 px of padding.
		float maxWidth = font.MeasureString(unit.Label).X * 0.68f;
		foreach (string line in labelList)
		{
			maxWidth = Math.Max(maxWidth, font.MeasureString(line).X * 0.78f);
		}
		int width = (int)maxWidth + 20;
		int height = (int)(titleHeight + 4f + (float)labelList.Count * (lineHeight + 2f)) + 20;
		Viewport viewport = GameSession.GetScreenViewport();
		int x = (int)(unit.Bounds.Center.X - width / 2);
		// The box stays 8 px inside the viewport. The Math.Max keeps the upper bound from falling
		// below the lower one when the box is wider than the viewport.
		x = MathHelper.Clamp(x, 8, Math.Max(8, viewport.Width - width - 8));
		// The box sits 10 px above the item and slides up by up to 6 px as it fades in. It flips
		// below the item when it would pass within 8 px of the top.
		int y = unit.Bounds.Y - height - 10 + (int)((1f - fade) * 6f);
		if (y < 8)
		{
			y = unit.Bounds.Bottom + 10;
		}
		Rectangle box = new Rectangle(x, y, width, height);
		Color tint = unit.Tint;
		Rectangle border = box;
		border.Inflate(2, 2);
		// Layers drawn in order: a border tinted toward the item colour, the fill, a faint top
		// highlight, a left accent strip, then the title and lines, each with a 1 px black shadow
		// drawn first.
		spriteBatch.Draw(pixel, border, Color.Lerp(borderColor, tint, 0.55f) * (0.9f * fade));
		spriteBatch.Draw(pixel, box, fillColor * (0.96f * fade));
		spriteBatch.Draw(pixel, new Rectangle(box.X, box.Y, box.Width, 2), Color.White * (0.07f * fade));
		spriteBatch.Draw(pixel, new Rectangle(box.X, box.Y, 3, box.Height), tint * (0.8f * fade));
		Vector2 position = new Vector2(box.X + 10, box.Y + 10);
		spriteBatch.DrawString(font, unit.Label, position + Vector2.One, Color.Black * (0.7f * fade), 0f, Vector2.Zero, 0.68f, SpriteEffects.None, 0f);
		spriteBatch.DrawString(font, unit.Label, position, Color.Lerp(tint, Color.White, 0.35f) * fade, 0f, Vector2.Zero, 0.68f, SpriteEffects.None, 0f);
		position.Y += titleHeight + 4f;
		for (int i = 0; i < labelList.Count; i++)
		{
			spriteBatch.DrawString(font, labelList[i], position + Vector2.One, Color.Black * (0.7f * fade), 0f, Vector2.Zero, 0.78f, SpriteEffects.None, 0f);
			spriteBatch.DrawString(font, labelList[i], position, new Color(210, 225, 245) * fade, 0f, Vector2.Zero, 0.78f, SpriteEffects.None, 0f);
			position.Y += lineHeight + 2f;
		}
	}

	public void Update(GameTime gameTime)
	{
		// The range renderer is advanced before the target check, so it animates even when the
		// panel has no target.
		if (IsShowingRange)
		{
			RangeRenderer?.Update(gameTime);
		}
		if (target == null)
		{
			return;
		}
		HandleNameInput();
		DragState state = default(DragState);
		state.DeltaSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
		// While the panel is meant to be open and IsEnabledFlag is not set, it is dismissed when
		// the target is gone. For a moving target that means no health left. For a stationary one
		// it means no longer being in BuildingsByCell. The panel is also dismissed whenever the
		// session has no pending entity.
		if (PreviousProgress > 0f && !IsEnabledFlag)
		{
			if (target.IsMoving)
			{
				if (!target.HasHealth())
				{
					Dismiss();
				}
			}
			else
			{
				Dictionary<Point, Building> buildings = GameSession.GetInstance()?.BuildingsByCell;
				if (buildings != null && !buildings.ContainsValue(target))
				{
					Dismiss();
				}
			}
			if (PreviousProgress > 0f && GameSession.GetInstance() != null && GameSession.GetInstance().GetPendingEntity() == null)
			{
				Dismiss();
			}
		}
		// This rate applies only while Progress falls. In popup mode, closing slows to 3 per
		// second when blur is ready or requested, or to 1.1 per second while EaseProgress is below
		// 0.25. Opening always uses 5 per second.
		float fadeRate = 3.2f;
		if (PreviousProgress <= 0f && IsPopupEnabled())
		{
			if (BlurReady || BlurRequested)
			{
				fadeRate = 3f;
			}
			else if (EaseProgress() < 0.25f)
			{
				fadeRate = 1.1f;
			}
		}
		float step = ((PreviousProgress > Progress) ? 5f : fadeRate) * state.DeltaSeconds;
		// Steps Progress toward PreviousProgress without overshooting. Example: Progress 0.5,
		// PreviousProgress 1 and dt 0.016 give a step of 0.08, so Progress becomes 0.58.
		Progress = ((Progress < PreviousProgress) ? Math.Min(Progress + step, PreviousProgress) : ((!(Progress > PreviousProgress)) ? Progress : Math.Max(Progress - step, PreviousProgress)));
		// Once fully closed the target and items are dropped. Later calls return at the target
		// null check until the panel is opened again.
		if (PreviousProgress <= 0f && Progress <= 0.001f)
		{
			target = null;
			items.Clear();
			ResetBlur();
			return;
		}
		LayoutMenu();
		// Ramps 0 to 1 in about 0.22 s while either sub-panel is open; it is not reset here.
		if (ShowElementIcons || HasPendingRefresh)
		{
			animationProgress = MathHelper.Clamp(animationProgress + state.DeltaSeconds * 4.5f, 0f, 1f);
		}
		MouseState mouseState = ScaledMouse.GetScaledState();
		state.Mouse = mouseState.Position;
		state.Hovered = null;
		UpdateHover(items, ref state);
		UpdateHover(secondaryItems, ref state);
		// Any open overlay suppresses hover, so no hover animation or tooltip starts underneath
		// it.
		bool blocked = ShowElementIcons || HasPendingRefresh || IsEnabledFlag || IsInitialized || IsKeyHeld || IsShowingRange;
		if (blocked)
		{
			state.Hovered = null;
		}
		// A change of hovered item restarts the hover timer that DrawTooltip checks against 0.4 s.
		if ((object)state.Hovered != CurrentUnit)
		{
			CurrentUnit = state.Hovered;
			UnitProgress = 0f;
		}
		else if (state.Hovered != null)
		{
			UnitProgress += state.DeltaSeconds;
		}
		UpdatePopup(state.DeltaSeconds, state.Hovered);
		bool pressed = mouseState.LeftButton == ButtonState.Pressed || mouseState.RightButton == ButtonState.Pressed;
		// Holding either mouse button sets 0.8, which then decays at 1 per second. This gives a
		// 0.8 s window after release in which damage increases are shown.
		DisplayAlpha = (pressed ? 0.8f : Math.Max(0f, DisplayAlpha - state.DeltaSeconds));
		// The pulse set by ShowGoldDeltas fades out in about 0.71 s.
		AppearProgress = Math.Max(0f, AppearProgress - state.DeltaSeconds * 1.4f);
		bool canAct = target != null && target.CanAct();
		long damage = (canAct ? target.GetBaseDamage() : 0);
		long elementalDamage = (canAct ? target.GetElementalDamage() : 0);
		// Deltas are compared only against the same target as last frame, so switching targets
		// does not show the difference between two targets. LastFrameTicks and LastSpawnTicks hold
		// the previous frame's base and elemental damage.
		if (canAct && PreviousTower == target && DisplayAlpha > 0f)
		{
			long damageDelta = damage - LastFrameTicks;
			long elementalDelta = elementalDamage - LastSpawnTicks;
			if (damageDelta > 0 || elementalDelta > 0)
			{
				ShowGoldDeltas(damageDelta, elementalDelta);
			}
		}
		PreviousTower = target;
		LastFrameTicks = damage;
		LastSpawnTicks = elementalDamage;
	}

	/// <summary>
	/// Sets AppearProgress to 1 so DrawHighlight pulses the text tab, and shows one floating text
	/// per positive delta. TextFrame is filled by LayoutButtons. While it is empty no text appears,
	/// although the pulse is still set.
	/// </summary>
	private void ShowGoldDeltas(long damageDelta, long elementalDelta)
	{
		AppearProgress = 1f;
		if (!(TextFrame == Rectangle.Empty))
		{
			Vector2 anchor = new Vector2(TextFrame.Center.X, TextFrame.Top - 6);
			if (damageDelta > 0)
			{
				FloatingTextManager.Show(StringTable.Bjq(), StringTable.bm() + damageDelta.ToString(StringTable.DO()) + StringTable.BjR(), anchor, Color.LimeGreen, false, false, null, false, true, 1f, false, 0f);
			}
			if (elementalDelta > 0)
			{
				// The elemental text is placed 20 px above the base one so the two do not overlap.
				FloatingTextManager.Show(StringTable.Bjr(), StringTable.bm() + elementalDelta.ToString(StringTable.DO()) + StringTable.BjS(), anchor + new Vector2(0f, -20f), new Color(255, 140, 60), false, false, null, false, true, 1f, false, 0f);
			}
		}
	}

	/// <summary>
	/// Returns true when the click was consumed. The range overlay consumes every click. After it,
	/// the overlays are checked in order: the dropdown, the name dialog, the second panel, the
	/// options, the element panel, the title area, the catalog, the view tabs and finally the
	/// items. Each open overlay returns true even on a miss, and a click outside it closes it.
	/// </summary>
	public bool HandleMouse(MouseState mouse, bool held)
	{
		AutoRepeatQuery query = default(AutoRepeatQuery);
		query.IsRepeat = held;
		query.Owner = this;
		query.Mouse = mouse.Position;
		if (IsShowingRange)
		{
			GameSession session = GameSession.GetInstance();
			// Each message is added together with a time entry, so Messages and MessageTimes stay
			// index-aligned.
			if (RangeBounds.Contains(query.Mouse))
			{
				Building pending = session.PendingTarget;
				Building rangeTower = RangeTower;
				Hide();
				// The action is queued only if the range tower still has health and is still in
				// BuildingsByCell; otherwise a message is posted instead.
				if (pending != null && rangeTower != null && rangeTower.HasHealth() && session.BuildingsByCell.ContainsValue(rangeTower))
				{
					session.QueueAction(pending, rangeTower);
				}
				else
				{
					session.Messages.Add(StringTable.Bjs());
					session.MessageTimes.Add(0f);
				}
			}
			else if (RangeClip.Contains(query.Mouse))
			{
				Hide();
				session.Messages.Add(StringTable.BjT());
				session.MessageTimes.Add(0f);
			}
			else if (RangeAnchor.Contains(query.Mouse))
			{
				Hide();
				ClaimReward();
			}
			return true;
		}
		if (target == null || PreviousProgress <= 0f)
		{
			return false;
		}
		if (HandleDropdownClick(query.Mouse))
		{
			return true;
		}
		if (IsKeyHeld)
		{
			// The dialog bounds are laid out again before the hit test, so the test uses the
			// current layout. A click inside ContentBounds that hits no named area keeps the
			// dialog open.
			LayoutDialog();
			if (ClipBounds.Contains(query.Mouse))
			{
				CommitName();
			}
			else if (OuterBounds.Contains(query.Mouse))
			{
				IsKeyHeld = false;
			}
			else if (!ContentBounds.Contains(query.Mouse))
			{
				IsKeyHeld = false;
			}
			return true;
		}
		if (IsInitialized)
		{
			LayoutPanel2();
			if (!panelBounds.Contains(query.Mouse))
			{
				IsInitialized = false;
			}
			return true;
		}
		// The second panel opens only for target kinds listed in MinionRegistry and only when its
		// button has been laid out.
		if (buttonBounds != Rectangle.Empty && buttonBounds.Contains(query.Mouse) && MinionRegistry.Contains(target.Kind))
		{
			IsInitialized = true;
			return true;
		}
		if (HasPendingRefresh)
		{
			LayoutOptions();
			if (HandleClick(query.Mouse))
			{
				return true;
			}
			if (!SlotBounds.Contains(query.Mouse))
			{
				CloseOptions();
			}
			return true;
		}
		if (ShowElementIcons)
		{
			LayoutPanel();
			if (TryPick(query.Mouse))
			{
				return true;
			}
			if (!ElementBounds.Contains(query.Mouse))
			{
				ClosePanel();
			}
			return true;
		}
		if (IsEnabledFlag)
		{
			LayoutBounds();
			if (TitleBounds.Contains(query.Mouse))
			{
				HandleClick2(query.Mouse);
				return true;
			}
		}
		if (Catalog != null && Catalog.TryClick(query.Mouse))
		{
			return true;
		}
		// This uses the same 160x60 minimum as DrawHighlight, so the tabs can be clicked only when
		// they are drawn.
		if (Slot5Bounds.Width >= 160 && Slot5Bounds.Height >= 60)
		{
			LayoutButtons(Slot5Bounds);
			if (IconFrame.Contains(query.Mouse))
			{
				ViewState = ListDirection.Horizontal;
				return true;
			}
			if (TextFrame.Contains(query.Mouse))
			{
				ViewState = ListDirection.Vertical;
				return true;
			}
			// In the vertical view the option arrows work only when the target has at least one
			// target name. BorderFrame steps back one option; ShadowFrame and ButtonFrame both
			// step forward.
			if (ViewState == ListDirection.Vertical)
			{
				LayoutBar(Slot5Bounds, IconFrame.Bottom + 6);
				if (target.CollectTargetNames().Count > 0)
				{
					if (BorderFrame.Contains(query.Mouse))
					{
						CycleOption(-1);
						return true;
					}
					if (ShadowFrame.Contains(query.Mouse))
					{
						CycleOption(1);
						return true;
					}
					if (ButtonFrame.Contains(query.Mouse))
					{
						CycleOption(1);
						return true;
					}
				}
			}
		}
		if (TryActivateItem(items, ref query))
		{
			return true;
		}
		if (TryActivateItem(secondaryItems, ref query))
		{
			return true;
		}
		return false;
	}

	public Rectangle GetItemBounds(string key)
	{
		// Searches items first, then secondaryItems; an item that is not found yields
		// Rectangle.Empty.
		MenuItem item = FindItem(key);
		return item?.Bounds ?? Rectangle.Empty;
	}

	private MenuItem FindItem(string key)
	{
		LookupState lookup = default(LookupState);
		lookup.Owner = this;
		lookup.Key = key;
		return FindItem(items, ref lookup) ?? FindItem(secondaryItems, ref lookup);
	}

	/// <summary>
	/// Equal strings always match. Otherwise both strings must start with the same prefix, and the
	/// first prefix in the array that both share decides the result. For the bm prefix, both must
	/// also contain the same one of two markers.
	/// </summary>
	private bool IsSameItemKind(string first, string second)
	{
		if (first == second)
		{
			return true;
		}
		string[] prefixes = new string[10]
		{
			StringTable.aIc(),
			StringTable.bm(),
			StringTable.BJh(),
			StringTable.BiP(),
			StringTable.Bjt(),
			StringTable.Bip(),
			StringTable.BJJ(),
			StringTable.BJR(),
			StringTable.alQ(),
			StringTable.aMc()
		};
		foreach (string prefix in prefixes)
		{
			if (!first.StartsWith(prefix) || !second.StartsWith(prefix))
			{
				continue;
			}
			if (prefix == StringTable.bm())
			{
				bool firstHasA = first.Contains(StringTable.ayx());
				bool secondHasA = second.Contains(StringTable.ayx());
				bool firstHasB = first.Contains(StringTable.Do());
				bool secondHasB = second.Contains(StringTable.Do());
				return (firstHasA & secondHasA) || (firstHasB && secondHasB);
			}
			return true;
		}
		return false;
	}

	public void Draw2(SpriteBatch spriteBatch)
	{
		if (target == null)
		{
			return;
		}
		// In popup mode nothing is drawn until IsFinished returns true. In the other mode the
		// panel and options are drawn first, so the frame draws over them.
		float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
		bool popup = IsPopupEnabled();
		if (popup)
		{
			if (!IsFinished())
			{
				return;
			}
		}
		else
		{
			DrawPanel(spriteBatch);
			DrawOptions(spriteBatch);
		}
		float scale = fadeSpeed;
		Color color = GetElementColor();
		Rectangle inner = PanelRenderer.DrawPanelWithGlow(spriteBatch, pixel, PopupBounds, color, time, scale);
		// The inner glow uses 240 and 180 in popup mode and 520 and 90 otherwise, both scaled by
		// the fadeSpeed set during layout.
		PanelRenderer.DrawInnerGlow(spriteBatch, pixel, inner, ElementTint(), (int)((popup ? 240 : 520) * scale), (int)((popup ? 180 : 90) * scale), 1f, true);
		// A target with neither element gets a zero colour for the shader overlay.
		bool hasElement = target.PrimaryElement() != default || target.SecondaryElement() != default;
		DrawShaderOverlay(spriteBatch, inner, time, hasElement ? color.ToVector3() : Vector3.Zero);
		DrawElementIcons(spriteBatch, inner);
		DrawEmbers(spriteBatch, inner, color, time);
		PanelRenderer.DrawBevelFrame(spriteBatch, pixel, PopupBounds, color, time, scale);
		Draw4(spriteBatch);
		foreach (MenuItem item in items)
		{
			if (item.IsVisible)
			{
				DrawItemCard(spriteBatch, item, time);
			}
		}
		DrawHighlight(spriteBatch);
		// Later calls draw on top of earlier ones: the frame first, then the item cards, the
		// highlight, the mode-specific panels and the dialog last.
		if (popup)
		{
			DrawPanel(spriteBatch, time);
		}
		DrawSubPanel(spriteBatch);
		if (!popup)
		{
			DrawPanel2(spriteBatch);
			DrawDetailsPanel(spriteBatch);
		}
		DrawDialog(spriteBatch);
	}

	private void DrawHighlight(SpriteBatch spriteBatch)
	{
		BorderDraw border = default(BorderDraw);
		border.Batch = spriteBatch;
		border.Owner = this;
		if (target != null)
		{
			border.Bounds = Slot5Bounds;
			// A Slot5 area smaller than 160x60 is not drawn, and ClearCardBounds is called so no
			// card bounds remain from an earlier frame.
			if (border.Bounds.Width < 160 || border.Bounds.Height < 60)
			{
				ClearCardBounds();
				return;
			}
			// TextEntries is emptied every frame before DrawGlows runs.
			TextEntries.Clear();
			DrawGlows(border.Batch, (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds);
			Notice notice = GetStatusInfo();
			bool noticeActive = notice.IsActive && ViewState == ListDirection.Horizontal;
			float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
			// The pulse is the larger of the damage pulse and, while a notice is active, a sine
			// between 0.2 and 0.9 at 6 radians per second.
			border.Pulse = Math.Max(AppearProgress, notice.IsActive ? (0.55f + 0.35f * (float)Math.Sin(time * 6f)) : 0f);
			if (border.Pulse > 0.01f)
			{
				// Three nested borders, each narrower and more opaque than the one before, form a
				// soft glow around Slot5.
				DrawBorder(11, 0.1f, ref border);
				DrawBorder(8, 0.18f, ref border);
				DrawBorder(5, 0.3f, ref border);
			}
			Rectangle frame = border.Bounds;
			frame.Inflate(2, 2);
			Color color = borderColor * 0.7f;
			if (border.Pulse > 0.01f)
			{
				color = Color.Lerp(color, Color.Gold, 0.65f * border.Pulse);
			}
			spriteBatch.Draw(pixel, frame, color);
			spriteBatch.Draw(pixel, border.Bounds, fillColor * 0.85f);
			spriteBatch.Draw(pixel, new Rectangle(border.Bounds.X, border.Bounds.Y, border.Bounds.Width, 2), Color.White * 0.05f);
			LayoutButtons(border.Bounds);
			Point mouse = ScaledMouse.GetScaledState().Position;
			DrawButton(spriteBatch, IconFrame, StringTable.jv(), ViewState == ListDirection.Horizontal && !noticeActive, mouse, 0f);
			// An active notice makes the text tab look selected and, below, draws the notice
			// content even when the horizontal view is chosen.
			DrawButton(spriteBatch, TextFrame, StringTable.BjU(), ViewState == ListDirection.Vertical | noticeActive, mouse, border.Pulse);
			int contentTop = IconFrame.Bottom + 6;
			if (ViewState == ListDirection.Horizontal && !noticeActive)
			{
				DrawPanel(spriteBatch, border.Bounds, contentTop);
				return;
			}
			ClearCardBounds();
			DrawTooltip(spriteBatch, border.Bounds, contentTop, in notice);
		}
	}
}
