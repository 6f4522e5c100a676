/*
 * Draws an animated overlay panel, shown only in endless mode, that lists every known player's
 * hero grouped into two teams, with a hero card, a three-number counter, six item slots and seven
 * stat cells per row, plus a tooltip for the item under the cursor. UpdateHover runs the open and
 * close animation, and DrawPanel draws nothing until openAmount has risen above 0.01. Each
 * DrawPanel call sets font and fontScale before any measuring helper runs, rebuilds the rows from
 * game state, lays out the panel and hands each row to DrawRow. DrawRow records the rectangle of
 * each filled slot in itemZones, and once all rows are drawn DrawPanel hit-tests those zones and
 * calls DrawItemTooltip for the first one under the mouse.
 */
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex;
using f;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using LocalizedText = global::Localization.LocalizedText;

#nullable disable
namespace Game.Ui;

internal class HeroPanel {
	/// <summary>
	/// Multiplies every text scale passed to the helpers. DrawPanel sets it to 2 when it falls back
	/// to game.Font and to 1 for AltFont.
	/// </summary>
	private float fontScale = 1f;
	/// <summary>
	/// One list per side, indexed 0 and 1 as returned by MainGame.GetOwnerSlot. Both are cleared
	/// and refilled on every DrawPanel call.
	/// </summary>
	private readonly List<RowEntry>[] rows = new[] {new List<RowEntry>(), new List<RowEntry>()};
	/// <summary>
	/// Filled by DrawRow while rows are drawn and read afterwards by DrawPanel for the tooltip hit
	/// test, so it only describes the current frame. It is cleared at the start of each draw.
	/// </summary>
	private readonly List<(Rectangle zone, Item item)> itemZones = new();
	/// <summary>
	/// Reused buffer that DrawItemTooltip clears and refills. The buffer is filled first so the box
	/// height can be computed before anything is drawn.
	/// </summary>
	private readonly List<LineEntry> tooltipLines = new();
	/// <summary>
	/// Items past the sixth are not shown. DrawPanel's slotsWidth also assumes six slots with five
	/// gaps between them.
	/// </summary>
	private const int SlotCount = 6;
	private SpriteFont font;
	/// <summary>
	/// Animation progress clamped to 0..1. DrawPanel eases it and uses the result as the alpha and
	/// slide offset of everything it draws.
	/// </summary>
	private float openAmount;
	private bool isOpen;
	/// <summary>
	/// Seconds accumulated by UpdateHover. They drive the hue cycling of tier 4 items in
	/// GetItemColor.
	/// </summary>
	private float elapsed;
	/// <summary>
	/// Written by DrawPanel. IsHoverActive therefore tests against the panel as it was last drawn.
	/// </summary>
	private Rectangle panelBounds;
	/// <summary>
	/// True only while the panel is requested open, more than half animated in, and the point lies
	/// inside the last drawn bounds.
	/// </summary>
	public bool IsHoverActive(Point point) => isOpen && openAmount > .5f && panelBounds.Contains(point);

	public void UpdateHover(GameTime gameTime, bool open) {
		float delta = (float) gameTime.ElapsedGameTime.TotalSeconds;
		elapsed += delta;
		isOpen = open;
		// The panel opens over 0.12 s and closes over 0.09 s. At 60 fps (delta about 0.0167) each
		// opening frame adds about 0.139, so it reaches 1 after eight frames.
		openAmount = MathHelper.Clamp(openAmount + (open ? delta / .12f : -delta / .09f), 0, 1);
	}

	private static readonly Color PanelDark = new(8, 9, 20), PanelLight = new(22, 20, 44);
	private static readonly Color Gold = new(255, 215, 0), PaleGold = new(255, 240, 170), TextSoft = new(214, 206, 240), TextBright = new(240, 236, 252), TextMuted = new(150, 142, 182), RowDark = new(18, 22, 44), Positive = new(120, 235, 150), Negative = new(255, 120, 108);
	/// <summary>
	/// Seven header columns whose order matches the Cells indexes 0..6 filled in RebuildRows. Each
	/// tint colours both the header label and the cell values.
	/// </summary>
	private static readonly (string Label, Color Tint)[] StatColumns = {(LocalizedText.agR(), new Color(173, 255, 47)), (LocalizedText.BHK(), new Color(255, 120, 60)), (LocalizedText.agr(), new Color(222, 184, 135)), (LocalizedText.aot(), new Color(255, 125, 190)), (LocalizedText.DP(), new Color(255, 95, 115)), (LocalizedText.ags(), new Color(175, 145, 255)), (LocalizedText.aoU(), new Color(135, 206, 250))};
	/// <summary>
	/// Builds one RowEntry per player id and sorts each into its side's list. The local hero is
	/// read from game.GetScreen(), and other heroes come from the active battle's hero table.
	/// </summary>
	private void RebuildRows(MainGame game) {
		rows[0].Clear();
		rows[1].Clear();
		// With no local player, localId is -1, so no row is marked current.
		int localId = game.Player?.GetId() ?? -1;
		List<int> ids = new(game.keyMap.Keys);
		// The local id is added even when keyMap lacks it, so the local player always gets a row
		// when it has an id in range.
		if (localId >= 0 && !ids.Contains(localId)) {
			ids.Add(localId);
		}
		// Sorting by id keeps each side's row order stable from frame to frame.
		ids.Sort();
		foreach (int id in ids) {
			int side = MainGame.GetOwnerSlot(id);
			// Ids whose owner slot is not 0 or 1 are skipped entirely.
			if (side is < 0 or > 1) {
				continue;
			}
			RowEntry entry = new() {Index = id, Column = side, IsCurrent = id == localId, Stats = game.GetOrCreateCounter(id), Label = id == localId ? LocalizedText.Gm() + id + LocalizedText.BHa() : LocalizedText.Gm() + id};
			// The local hero sets both HasData and IsAvailable, so all seven cells show values.
			if (entry.IsCurrent) {
				Hero hero = game.GetScreen();
				if (hero != null) {
					entry.HasData = entry.IsAvailable = true;
					entry.Hero = hero.Class();
					entry.Level = hero.TierLevel();
					entry.IsLocked = hero.IsDead();
					entry.Power = hero.GetMaxHealth();
					entry.Defense = hero.GetExperienceTotal();
					entry.Speed = hero.GetGoldTotal();
					entry.Critical = hero.GetArmor();
					entry.Accuracy = hero.GetAttackRate();
					entry.Cost = hero.GetLuck();
					entry.Evasion = hero.CooldownTimer2();
					foreach (Item item in hero.Allies) {
						if (item != null) {
							entry.Items.Add(item);
						}
					}
				}
			} else if (game.ActiveBattle != null && game.ActiveBattle.GetHeroes().TryGetValue(id, out Hero2 remote) && remote != null) {
				entry.HasData = true;
				entry.IsAvailable = remote.isInvisible;
				entry.Hero = remote.GetHeroClass();
				entry.Level = Math.Max(1, remote.level);
				entry.IsLocked = remote.isDead;
				entry.Power = remote.dashDurationMs;
				entry.Defense = remote.silenceEndTime;
				entry.Speed = remote.tauntEndTime;
				entry.Critical = remote.moveSpeed;
				entry.Accuracy = remote.attackSpeed;
				entry.Cost = remote.armor;
				entry.Evasion = remote.magicResist;
				foreach (Item item in remote.itemList) {
					if (item != null) {
						entry.Items.Add(item);
					}
				}
			}
			// Cell 0 needs only HasData, while cells 1..6 need IsAvailable. The bZ() text is the
			// empty-cell marker that DrawRow compares against to choose the muted colour.
			entry.Cells[0] = entry.HasData ? FormatLarge(entry.Power) : LocalizedText.bZ();
			bool available = entry.IsAvailable;
			entry.Cells[1] = available ? FormatLarge(entry.Defense) : LocalizedText.bZ();
			entry.Cells[2] = available ? FormatLarge(entry.Speed) : LocalizedText.bZ();
			entry.Cells[3] = available ? StatFormatter.Format(entry.Critical) : LocalizedText.bZ();
			// Fractions are multiplied by 100 before formatting, so 0.25 is formatted as 25
			// followed by DQ(). Cell 5 also gets the bm() prefix.
			entry.Cells[4] = available ? (entry.Accuracy * 100).ToString(LocalizedText.Dr()) + LocalizedText.DQ() : LocalizedText.bZ();
			entry.Cells[5] = available ? LocalizedText.bm() + (entry.Evasion * 100).ToString(LocalizedText.Dr()) + LocalizedText.DQ() : LocalizedText.bZ();
			// Cost is truncated toward zero. For example, 7.9 shows as 7.
			entry.Cells[6] = available ? ((int) entry.Cost).ToString() : LocalizedText.bZ();
			rows[side].Add(entry);
		}
	}

	/// <summary>
	/// Values below 10000, including negatives, are returned as plain integers. Larger values are
	/// divided by 1000 and then again by 1000 while they would round to 1000 or more. For example,
	/// 12345 becomes 12.345 with the first suffix, and 999600 becomes 0.9996 with the second suffix
	/// rather than 999.6 with the first.
	/// </summary>
	private static string FormatLarge(long value) {
		if (value < 10000) {
			return value.ToString();
		}
		string[] suffixes = {LocalizedText.azr(), LocalizedText.azs(), LocalizedText.azQ(), LocalizedText.BEr(), LocalizedText.BFo()};
		double scaled = value / 1000.0;
		int suffix = 0;
		// The loop stops at the last suffix, so values beyond its range keep a growing number in
		// front of it.
		for (; scaled >= 999.5 && suffix < suffixes.Length - 1; scaled /= 1000, suffix++) {
		}
		// Three format strings are chosen by magnitude. The thresholds sit just below 100 and 10
		// so that a value that would round up to the next magnitude uses that magnitude's format.
		return (scaled >= 99.95 ? scaled.ToString(LocalizedText.Dr()) : scaled >= 9.995 ? scaled.ToString(LocalizedText.jX()) : scaled.ToString(LocalizedText.agL())) + suffixes[suffix];
	}

	private float Scale(float scale) => scale * fontScale;
	/// <summary>
	/// Rounded up so stacked lines never overlap.
	/// </summary>
	private int LineHeight(float scale) => (int) MathF.Ceiling(font.LineSpacing * Scale(scale));
	private Vector2 Measure(string text, float scale) => font.MeasureString(text) * Scale(scale);

	private void DrawText(SpriteBatch batch, string text, Vector2 position, float scale, Color color) {
		// Positions are snapped to whole pixels before drawing.
		position = new((int) position.X, (int) position.Y);
		// The shadow is drawn first, offset by 1 and 2 pixels, at 75% of the text colour's alpha,
		// so it fades together with the text.
		batch.DrawString(font, text, position + new Vector2(1, 2), Color.Black * (.75f * (color.A / 255f)), 0, Vector2.Zero, Scale(scale), SpriteEffects.None, 0);
		batch.DrawString(font, text, position, color, 0, Vector2.Zero, Scale(scale), SpriteEffects.None, 0);
	}

	/// <summary>
	/// Only shrinks text, never enlarges it. A 200 px wide string with maxWidth 150 is drawn at
	/// 0.75 of the requested scale, left-aligned at position. Empty text or a non-positive width
	/// draws nothing.
	/// </summary>
	private void DrawTextFit(SpriteBatch batch, string text, Vector2 position, int maxWidth, float scale, Color color) {
		if (string.IsNullOrEmpty(text) || maxWidth <= 0) {
			return;
		}
		float width = Measure(text, scale).X;
		if (width > maxWidth) {
			scale *= maxWidth / width;
		}
		DrawText(batch, text, position, scale, color);
	}

	private void DrawTextCentered(SpriteBatch batch, string text, Rectangle area, float scale, Color color) {
		if (string.IsNullOrEmpty(text)) {
			return;
		}
		Vector2 size = Measure(text, scale);
		// Keeps a 3 px margin on each side of the area. The size is measured again after shrinking
		// so the centering uses the final size, and the size.X > 0 check avoids dividing by zero.
		if (size.X > area.Width - 6 && size.X > 0) {
			scale *= (area.Width - 6) / size.X;
			size = Measure(text, scale);
		}
		DrawText(batch, text, new Vector2(area.Center.X - size.X / 2, area.Center.Y - size.Y / 2), scale, color);
	}

	/// <summary>
	/// Greedy word wrap on single spaces, rejoining words with DK(). A new line starts only when
	/// the current one is non-empty, so a word wider than maxWidth stays whole on its own line.
	/// </summary>
	private List<string> WrapText(string text, int maxWidth, float scale) {
		List<string> lines = new();
		if (string.IsNullOrEmpty(text)) {
			return lines;
		}
		string current = LocalizedText.t();
		foreach (string word in text.Split(' ')) {
			string candidate = current.Length == 0 ? word : current + LocalizedText.DK() + word;
			if (current.Length > 0 && Measure(candidate, scale).X > maxWidth) {
				lines.Add(current);
				current = word;
			} else {
				current = candidate;
			}
		}
		if (current.Length > 0) {
			lines.Add(current);
		}
		return lines;
	}

	public void DrawPanel(SpriteBatch batch) {
		if (openAmount <= .01f) {
			return;
		}
		MainGame game = MainGame.Instance();
		// Outside endless mode the animation is reset to zero, so the panel eases in again when it
		// next opens in that mode.
		if (!game.IsEndlessMode()) {
			openAmount = 0;
			return;
		}
		Texture2D pixel = game.pixelTexture2.GetTexture();
		font = game.AltFont ?? game.Font;
		if (pixel == null || font == null) {
			return;
		}
		// game.Font is rendered at twice the scale of AltFont.
		fontScale = ReferenceEquals(font, game.Font) ? 2 : 1;
		// Smoothstep easing, 3t² − 2t³. For example, t = 0.25 gives 0.156 and t = 0.5 gives 0.5.
		float ease = openAmount * openAmount * (3 - 2 * openAmount);
		int screenWidth = game.ScreenWidth, screenHeight = game.ScreenHeight;
		MouseState mouse = MouseInput.GetState();
		Point mousePos = mouse.Position;
		// Rows are rebuilt on every draw, so the panel always shows current hero state.
		RebuildRows(game);
		itemZones.Clear();
		// The panel width is capped at 1520 with a 24 px margin on each side. Below 1240 it
		// switches to compact sizes.
		int panelWidth = Math.Min(screenWidth - 48, 1520);
		bool compact = panelWidth < 1240;
		int nameWidth = compact ? 205 : 255, statsWidth = compact ? 124 : 152, slotSize = compact ? 40 : 46, slotGap = compact ? 5 : 6, slotsWidth = 6 * slotSize + 5 * slotGap;
		// The width left after the name, counter and slot areas and their paddings is split into
		// seven columns, with a floor of 280 px (40 px per column). At 1520 px wide and not
		// compact: 1520 − 44 − 255 − 152 − 306 − 54 = 709, and 709 / 7 = 101.
		int columnWidth = Math.Max(280, panelWidth - 44 - nameWidth - statsWidth - slotsWidth - 54) / 7;
		// An empty side still counts as one row, because it draws a single placeholder line.
		int rowCount = Math.Max(1, rows[0].Count) + Math.Max(1, rows[1].Count);
		// chromeHeight 218 is the 70 px title, the 26 px header, two 38 px team bands, the 12 px
		// gap between sides and the 34 px footer. The row height is the leftover height per row
		// clamped to slotSize + 8 .. 68. With a 1080 px screen and four rows: (1080 − 112 − 16 −
		// 218) / 4 = 183, clamped to 68.
		int minTop = 112, chromeHeight = 218, rowHeight = Math.Clamp((screenHeight - minTop - 16 - chromeHeight) / rowCount, slotSize + 8, 68);
		int panelHeight = chromeHeight + rowCount * rowHeight;
		// Centered vertically but never above y = 112. While easing in, the panel also slides down
		// from 16 px higher.
		int panelX = (screenWidth - panelWidth) / 2, panelY = Math.Max(minTop, (screenHeight - panelHeight) / 2) - (int) ((1 - ease) * 16);
		panelBounds = new(panelX, panelY, panelWidth, panelHeight);
		// The four areas are laid out left to right with 18 px gaps.
		int nameX = panelX + 22, statsX = nameX + nameWidth + 18, slotsX = statsX + statsWidth + 18, columnsX = slotsX + slotsWidth + 18;

		batch.Draw(pixel, new Rectangle(0, 0, screenWidth, screenHeight), Color.Black * (.42f * ease)); // dim the world
		// Four stacked translucent rectangles, each inflated by a further 4 px, build a soft halo
		// that is darkest near the panel.
		for (int glow = 4; glow >= 1; glow--) {
			Rectangle glowRect = panelBounds;
			glowRect.Inflate(glow * 4, glow * 4);
			batch.Draw(pixel, glowRect, new Color(120, 100, 220) * (.035f * ease));
		}
		batch.Draw(pixel, panelBounds, PanelDark * (.97f * ease));
		// The gradient covers only the top half of the panel.
		CardPainter.DrawGradient(batch, pixel, new Rectangle(panelX, panelY, panelWidth, panelHeight / 2), PanelLight, PanelDark, .95f * ease);
		Color leftColor = MainGame.GetTeamColor(0), rightColor = MainGame.GetTeamColor(1);
		batch.Draw(pixel, new Rectangle(panelX, panelY, panelWidth / 2, 4), leftColor * ease);
		// The right half takes panelWidth − panelWidth / 2, so odd widths leave no gap.
		batch.Draw(pixel, new Rectangle(panelX + panelWidth / 2, panelY, panelWidth - panelWidth / 2, 4), rightColor * ease);
		CardPainter.DrawBorder(batch, pixel, panelBounds, 2, new Color(96, 86, 150) * ease);
		CardPainter.DrawCorners(batch, pixel, panelBounds, 16, 2, PaleGold * (.85f * ease));

		// title
		Rectangle titleBand = new(panelX, panelY + 4, panelWidth, 66);
		DrawText(batch, LocalizedText.BHB(), new Vector2(panelX + 22, titleBand.Y + 10), .66f, Gold * ease);
		DrawText(batch, LocalizedText.BHb() + game.GetCurrentWave(), new Vector2(panelX + 22, titleBand.Y + 12 + LineHeight(.66f)), .36f, TextMuted * ease);
		int seconds = (int) game.GetElapsedTime();
		// Shows minutes and FB()-formatted seconds while the game is active, and km() otherwise.
		string timeText = game.Active ? seconds / 60 + LocalizedText.Fa() + (seconds % 60).ToString(LocalizedText.FB()) : LocalizedText.km(), leftScore = game.SideAttacks[0].ToString(), rightScore = game.SideAttacks[1].ToString();
		Vector2 timeSize = Measure(timeText, .5f), leftSize = Measure(leftScore, .92f), rightSize = Measure(rightScore, .92f);
		int titleY = titleBand.Center.Y;
		DrawText(batch, timeText, new Vector2(titleBand.Center.X - timeSize.X / 2, titleY - timeSize.Y / 2), .5f, TextBright * ease);
		// Both team scores sit 34 px from the timer on either side, tinted toward white.
		DrawText(batch, leftScore, new Vector2(titleBand.Center.X - timeSize.X / 2 - 34 - leftSize.X, titleY - leftSize.Y / 2), .92f, Color.Lerp(leftColor, Color.White, .25f) * ease);
		DrawText(batch, rightScore, new Vector2(titleBand.Center.X + timeSize.X / 2 + 34, titleY - rightSize.Y / 2), .92f, Color.Lerp(rightColor, Color.White, .25f) * ease);
		string hint = LocalizedText.BHC();
		Vector2 hintSize = Measure(hint, .36f);
		DrawText(batch, hint, new Vector2(panelX + panelWidth - 22 - hintSize.X, titleY - hintSize.Y / 2), .36f, TextMuted * ease);
		batch.Draw(pixel, new Rectangle(panelX + 22, panelY + 70 - 1, panelWidth - 44, 1), Color.White * (.14f * ease));

		// column header
		int headerY = panelY + 70 + (26 - LineHeight(.32f)) / 2;
		DrawText(batch, LocalizedText.BHc(), new Vector2(nameX, headerY), .32f, TextMuted * ease);
		DrawTextCentered(batch, LocalizedText.BHD(), new Rectangle(statsX, panelY + 70, statsWidth, 26), .32f, TextMuted * ease);
		DrawText(batch, LocalizedText.BHd(), new Vector2(slotsX, headerY), .32f, TextMuted * ease);
		for (int column = 0; column < 7; column++) {
			DrawTextCentered(batch, StatColumns[column].Label, new Rectangle(columnsX + column * columnWidth, panelY + 70, columnWidth, 26), .32f, Color.Lerp(StatColumns[column].Tint, TextMuted, .35f) * ease);
		}

		// team blocks
		int y = panelY + 70 + 26;
		for (int side = 0; side < 2; side++) {
			Color sideColor = MainGame.GetTeamColor(side);
			Rectangle band = new(panelX + 2, y, panelWidth - 4, 38);

			// subtle team-coloured wash over the header band
			for (int step = 0; step < 24; step++) {
				int x0 = band.X + band.Width * step / 24, x1 = band.X + band.Width * (step + 1) / 24;
				float wash = .42f * (1 - step / 24f);
				batch.Draw(pixel, new Rectangle(x0, band.Y, x1 - x0, band.Height), sideColor * (wash * wash * 2.2f * ease));
			}
			batch.Draw(pixel, new Rectangle(band.X, band.Y, 5, band.Height), sideColor * ease);
			batch.Draw(pixel, new Rectangle(band.X, band.Bottom - 1, band.Width, 1), sideColor * (.45f * ease));
			string sideName = MainGame.GetOwnerTag(side).ToUpperInvariant() + LocalizedText.ey();
			int sideNameY = band.Center.Y - LineHeight(.5f) / 2;
			DrawText(batch, sideName, new Vector2(nameX, sideNameY), .5f, Color.Lerp(sideColor, Color.White, .55f) * ease);
			// A tag is drawn after the side name of the game's current owner slot.
			if (side == game.CurrentOwnerSlot()) {
				DrawText(batch, LocalizedText.BHE(), new Vector2(nameX + Measure(sideName, .5f).X + 14, band.Center.Y - LineHeight(.32f) / 2), .32f, PaleGold * (.9f * ease));
			}
			string sideStats = LocalizedText.BHe() + game.SideAttacks[side] + LocalizedText.BHF() + game.SideBreaches[side];
			Vector2 sideStatsSize = Measure(sideStats, .38f);
			DrawText(batch, sideStats, new Vector2(panelX + panelWidth - 22 - sideStatsSize.X, band.Center.Y - sideStatsSize.Y / 2), .38f, Color.Lerp(sideColor, Color.White, .6f) * ease);
			y += 38;
			List<RowEntry> sideRows = rows[side];
			// An empty side gets one placeholder row of rowHeight, matching how rowCount counted
			// it.
			if (sideRows.Count == 0) {
				DrawTextCentered(batch, LocalizedText.BHf(), new Rectangle(panelX, y, panelWidth, rowHeight), .4f, TextMuted * (.7f * ease));
				y += rowHeight;
			}
			for (int index = 0; index < sideRows.Count; index++) {
				Rectangle rowRect = new(panelX + 2, y, panelWidth - 4, rowHeight);
				DrawRow(batch, pixel, game, sideRows[index], rowRect, index, sideColor, mousePos, ease, nameX, nameWidth, statsX, statsWidth, slotsX, slotSize, slotGap, columnsX, columnWidth);
				y += rowHeight;
			}
			// The 12 px gap between sides is part of the 218 px chromeHeight.
			if (side == 0) {
				y += 12;
			}
		}
		string footer = LocalizedText.BHG();
		Vector2 footerSize = Measure(footer, .34f);
		// Centered in the bottom 34 px reserved by chromeHeight.
		DrawText(batch, footer, new Vector2(panelX + (panelWidth - footerSize.X) / 2, panelY + panelHeight - 34 + (34f - footerSize.Y) / 2), .34f, TextMuted * ease);

		// preview on top
		if (isOpen) {
			foreach ((Rectangle zone, Item item) in itemZones) {
				if (zone.Contains(mousePos)) {
					DrawItemTooltip(batch, pixel, game, item, zone, mousePos, ease);
					break;
				}
			}
		}
	}

	/// <summary>
	/// The layout values come from DrawPanel so that every row lines up with the header columns. As
	/// a side effect, the method appends each filled slot to itemZones.
	/// </summary>
	private void DrawRow(SpriteBatch batch, Texture2D pixel, MainGame game, RowEntry entry, Rectangle bounds, int index, Color sideColor, Point mousePos, float ease, int nameX, int nameWidth, int statsX, int statsWidth, int slotsX, int slotSize, int slotGap, int columnsX, int columnWidth) {
		bool hovered = isOpen && bounds.Contains(mousePos);
		// Rows of dead heroes are drawn at 55% brightness.
		float dim = entry.IsLocked ? .55f : 1;
		// Even and odd rows alternate colours, and the stripe is more opaque under the mouse.
		batch.Draw(pixel, bounds, (index % 2 == 0 ? RowDark : PanelLight) * ((hovered ? .85f : .55f) * ease));
		if (entry.IsCurrent) {
			batch.Draw(pixel, bounds, Gold * (.07f * ease));
			batch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, 4, bounds.Height), Gold * ease);
		}
		batch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - 1, bounds.Width, 1), Color.White * (.05f * ease));

		// avatar medallion, hero-coloured ring, level pip
		int avatarSize = bounds.Height - 12;
		Rectangle avatar = new(nameX, bounds.Y + 6, avatarSize, avatarSize);
		Color heroColor = entry.HasData ? SkillDatabase.GetClassColor(entry.Hero) : TextMuted;
		batch.Draw(pixel, avatar, new Color(6, 6, 14) * (.95f * ease));
		// When there is no data or no class texture, cl() is drawn in the square instead.
		Texture2D portrait = entry.HasData ? HeroSelectScreen.GetClassTexture(entry.Hero) : null;
		if (portrait != null) {
			batch.Draw(portrait, new Rectangle(avatar.X + 2, avatar.Y + 2, avatarSize - 4, avatarSize - 4), (entry.IsLocked ? new Color(120, 110, 120) : Color.White) * ease);
		} else {
			DrawTextCentered(batch, LocalizedText.cl(), avatar, .6f, TextMuted * ease);
		}
		CardPainter.DrawBorder(batch, pixel, avatar, 2, heroColor * (dim * ease));
		if (entry.HasData) {
			string levelText = entry.Level.ToString();
			// The level pip is at least 22 px wide and overhangs the avatar by 4 px right and 3 px
			// down.
			int pipWidth = Math.Max(22, (int) Measure(levelText, .34f).X + 10);
			int pipHeight = LineHeight(.34f) + 2;
			Rectangle pip = new(avatar.Right - pipWidth + 4, avatar.Bottom - pipHeight + 3, pipWidth, pipHeight);
			batch.Draw(pixel, pip, new Color(4, 4, 10) * (.95f * ease));
			CardPainter.DrawBorder(batch, pixel, pip, 1, heroColor * (.9f * ease));
			DrawTextCentered(batch, levelText, pip, .34f, TextBright * ease);
		}

		// name + blurb
		int textX = avatar.Right + 14, textWidth = nameX + nameWidth - textX;
		int nameHeight = LineHeight(.46f), blurbHeight = LineHeight(.34f);
		int textY = bounds.Center.Y - (nameHeight + blurbHeight) / 2;
		DrawTextFit(batch, entry.Label, new Vector2(textX, textY), textWidth, .46f, (entry.IsCurrent ? PaleGold : TextBright) * (dim * ease));
		// With no data the blurb is BHg(). A dead hero gets cP() in the Negative colour, and a
		// live hero gets its class title in its class colour.
		string blurb = entry.HasData ? entry.IsLocked ? LocalizedText.cP() : Hero.GetClassTitle(entry.Hero) : LocalizedText.BHg();
		Color blurbColor = entry.HasData ? entry.IsLocked ? Negative : heroColor : TextMuted;
		DrawTextFit(batch, blurb, new Vector2(textX, textY + nameHeight), textWidth, .34f, blurbColor * ease);

		// The counter's column, row and layer values are drawn in the Positive, Negative and soft
		// colours, separated by BHH().
		string firstStat = entry.Stats.column.ToString(), secondStat = entry.Stats.row.ToString(), thirdStat = entry.Stats.layer.ToString();
		float firstWidth = Measure(firstStat, .5f).X, secondWidth = Measure(secondStat, .5f).X, thirdWidth = Measure(thirdStat, .5f).X, separatorWidth = Measure(LocalizedText.BHH(), .5f).X;
		// The combined width of the three numbers and two separators is centered in the counter
		// area.
		float statX = statsWidth - (firstWidth + secondWidth + thirdWidth + separatorWidth * 2);
		statX = statsX + statX / 2;
		// Rows at least 58 px tall fit a second line, so the block is shifted up to center both
		// lines.
		bool tall = bounds.Height >= 58; // ratio line only on tall rows
		int statY = tall ? bounds.Center.Y - (LineHeight(.5f) + LineHeight(.3f)) / 2 : bounds.Center.Y - LineHeight(.5f) / 2;
		DrawText(batch, firstStat, new Vector2(statX, statY), .5f, Positive * (dim * ease));
		statX += firstWidth;
		DrawText(batch, LocalizedText.BHH(), new Vector2(statX, statY), .5f, TextMuted * (.7f * ease));
		statX += separatorWidth;
		DrawText(batch, secondStat, new Vector2(statX, statY), .5f, Negative * (dim * ease));
		statX += secondWidth;
		DrawText(batch, LocalizedText.BHH(), new Vector2(statX, statY), .5f, TextMuted * (.7f * ease));
		statX += separatorWidth;
		DrawText(batch, thirdStat, new Vector2(statX, statY), .5f, TextSoft * (dim * ease));
		if (tall) {
			// (column + layer) / row, with row floored at 1. For example, 5, 2 and 3 give 4.
			float ratio = (float) (entry.Stats.column + entry.Stats.layer) / Math.Max(1, entry.Stats.row);
			DrawTextCentered(batch, ratio.ToString(LocalizedText.jX()) + LocalizedText.BHh(), new Rectangle(statsX, statY + LineHeight(.5f), statsWidth, LineHeight(.3f)), .3f, TextMuted * ease);
		}

		// item slots
		int slotY = bounds.Center.Y - slotSize / 2;
		// Empty slots get a faint frame and are not added to itemZones, so they never open a
		// tooltip.
		for (int slot = 0; slot < SlotCount; slot++) {
			Rectangle slotRect = new(slotsX + slot * (slotSize + slotGap), slotY, slotSize, slotSize);
			Item item = slot < entry.Items.Count ? entry.Items[slot] : null;
			if (item == null) {
				batch.Draw(pixel, slotRect, new Color(6, 7, 16) * (.8f * ease));
				CardPainter.DrawBorder(batch, pixel, slotRect, 1, Color.White * (.09f * ease));
				continue;
			}
			bool slotHovered = isOpen && slotRect.Contains(mousePos);
			Color itemColor = GetItemColor(item);
			if (slotHovered) {
				Rectangle glow = slotRect;
				glow.Inflate(3, 3);
				batch.Draw(pixel, glow, itemColor * (.35f * ease));
			}
			batch.Draw(pixel, slotRect, RowDark * ease);
			batch.Draw(pixel, slotRect, itemColor * (.14f * ease));
			if (item.GetIcon() != null) {
				// The icon is inset 3 px so the border stays visible.
				batch.Draw(item.GetIcon(), new Rectangle(slotRect.X + 3, slotRect.Y + 3, slotSize - 6, slotSize - 6), Color.White * (dim * ease));
			}
			CardPainter.DrawBorder(batch, pixel, slotRect, slotHovered ? 2 : 1, (slotHovered ? Color.Lerp(itemColor, Color.White, .45f) : itemColor * .9f) * ease);
			itemZones.Add((slotRect, item));
		}

		// progression stats
		for (int column = 1; column <= 7; ++column) {
			Rectangle cell = new(columnsX + (column - 1) * columnWidth, bounds.Y, columnWidth, bounds.Height);
			if (column > 1) {
				batch.Draw(pixel, new Rectangle(cell.X, bounds.Y + 12, 1, bounds.Height - 24), Color.White * (.05f * ease));
			}
			// String equality with the bZ() marker decides whether the cell is drawn in its tinted
			// colour or muted.
			bool hasValue = entry.Cells[column - 1] != LocalizedText.bZ();
			DrawTextCentered(batch, entry.Cells[column - 1], cell, .44f, (hasValue ? Color.Lerp(StatColumns[column - 1].Tint, Color.White, .3f) : TextMuted) * (dim * ease));
		}
	}

	/// <summary>
	/// Tier 4 catalog items cycle through hues once every 4 seconds, each offset by 0.07 per
	/// catalog index so neighbours differ. Any other item, or one missing from the catalog, uses
	/// its rarity colour.
	/// </summary>
	private Color GetItemColor(Item item) {
		ItemCatalog.ItemEntry entry = ItemCatalog.FindEntry((global::Gameplay.Ui.Item) item);
		return entry is {Tier: 4} ? CardPainter.FromHsv((elapsed * .25f + entry.Index * .07f) % 1, .7f, 1) : CardPainter.RarityColor(item.GetRarity());
	}

	private struct LineEntry
	{
		public string Text;
		public float Scale;
		public Color Tint;
		/// <summary>
		/// Extra pixels added above the line, both when measuring and when drawing.
		/// </summary>
		public int Gap;
	}

	private void AddLine(string text, float scale, Color tint, int gap = 0) => tooltipLines.Add(new() {Text = text, Scale = scale, Tint = tint, Gap = gap});

	/// <summary>
	/// Per-player row data rebuilt on every draw. Cells holds the seven preformatted stat strings.
	/// </summary>
	private sealed class RowEntry
	{
		public int Index, Column, Level;
		public bool IsCurrent, HasData, IsLocked, IsAvailable;
		public HeroClass Hero;
		public long Power, Defense, Speed;
		public float Critical, Accuracy, Cost, Evasion;
		public readonly List<Item> Items = new();
		public readonly string[] Cells = new string[7];
		public MainGame.Counter Stats;
		public string Label;
	}

	/// <summary>
	/// Items without a catalog entry are handed to the camera controller's tooltip instead, and
	/// nothing is drawn if that controller is null.
	/// </summary>
	private void DrawItemTooltip(SpriteBatch batch, Texture2D pixel, MainGame game, Item item, Rectangle zone, Point mousePos, float ease) {
		ItemCatalog.ItemEntry entry = ItemCatalog.FindEntry((global::Gameplay.Ui.Item) item);
		if (entry == null) {
			game.CameraController?.DrawItemTooltip(batch, zone, (global::Gameplay.Ui.Item) item, ease);
			return;
		}
		// The box is at most 460 px wide, with 16 px of padding on each side for text.
		int width = Math.Min(460, game.ScreenWidth - 40), innerWidth = width - 32;
		Color accent = GetItemColor(item);
		tooltipLines.Clear();
		foreach (string line in WrapText(entry.DisplayName, innerWidth, .6f)) {
			AddLine(line, .6f, Color.White);
		}
		// Tiers 4 and above, 3, 2, and everything else each map to their own rarity label. A
		// suffix is added depending on whether the item has components.
		string rarityText = entry.Tier >= 4 ? LocalizedText.BHI() : entry.Tier == 3 ? LocalizedText.LA() : entry.Tier == 2 ? LocalizedText.kz() : LocalizedText.kZ();
		AddLine(rarityText + (entry.HasComponents() ? LocalizedText.BHJ() : LocalizedText.BHi()), .4f, accent);
		bool first = true;
		foreach (string stat in ItemCatalog.DescribeStats(entry)) {
			// The first stat line gets 8 px of space above it to separate it from the rarity line.
			AddLine(stat, .48f, Positive, first ? 8 : 0);
			first = false;
		}
		AddLine(Core.TraitName(entry.Trait), .5f, Core.Inventory(entry.Trait), 10);
		foreach (string line in WrapText(Core.LocalizedTraitText(entry.Trait), innerWidth, .44f)) {
			AddLine(line, .44f, TextSoft);
		}
		if (entry.HasComponents()) {
			List<string> names = new();
			foreach (ItemCatalog.ItemEntry component in entry.Components) {
				names.Add(component.DisplayName);
			}
			first = true;
			foreach (string line in WrapText(LocalizedText.BHj() + string.Join(LocalizedText.kK(), names), innerWidth, .42f)) {
				AddLine(line, .42f, PaleGold, first ? 10 : 0);
				first = false;
			}
		}
		// 32 covers the 16 px top and bottom padding. Each line adds its rounded-up height plus
		// its gap.
		int height = 32;
		foreach (LineEntry line in tooltipLines) {
			height += LineHeight(line.Scale) + line.Gap;
		}
		// The box sits below and right of the cursor, flips left when it would cross the right
		// edge, and is then clamped to an 8 px margin. The top clamp runs last, so a box taller
		// than the screen keeps its top visible.
		int x = mousePos.X + 24, y = mousePos.Y + 18;
		if (x + width > game.ScreenWidth - 8) {
			x = mousePos.X - width - 24;
		}
		if (x < 8) {
			x = 8;
		}
		if (y + height > game.ScreenHeight - 8) {
			y = game.ScreenHeight - 8 - height;
		}
		if (y < 8) {
			y = 8;
		}
		Rectangle box = new(x, y, width, height);
		for (int glow = 3; glow >= 1; glow--) {
			Rectangle glowRect = box;
			glowRect.Inflate(glow * 3, glow * 3);
			// The glow alpha is 0.1 divided by the ring index, from 0.033 on the outermost ring to
			// 0.1 on the innermost.
			batch.Draw(pixel, glowRect, accent * (.1f / glow * ease));
		}
		batch.Draw(pixel, box, new Color(5, 5, 12) * (.97f * ease));
		CardPainter.DrawGradient(batch, pixel, box, Color.Lerp(PanelLight, accent, .2f), PanelDark, ease * .97f);
		batch.Draw(pixel, new Rectangle(box.X, box.Y, box.Width, 4), accent * ease);
		CardPainter.DrawBorder(batch, pixel, box, 2, accent * ease);
		CardPainter.DrawCorners(batch, pixel, box, 12, 2, Color.White * (.8f * ease));
		int lineY = box.Y + 16;
		foreach (LineEntry line in tooltipLines) {
			// The gap is applied before drawing, matching the order used when the height was
			// summed.
			lineY += line.Gap;
			DrawTextFit(batch, line.Text, new Vector2(box.X + 16, lineY), innerWidth, line.Scale, line.Tint * ease);
			lineY += LineHeight(line.Scale);
		}
	}
}
