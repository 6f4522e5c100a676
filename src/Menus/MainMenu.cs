/*
 * Renders a full-screen side-picking menu with two columns and a smaller seat panel with one check
 * box per id, and turns fresh left clicks into session calls. DrawMenu and DrawSlotSelection
 * rebuild their layout every frame and store the clickable rectangles in fields, which Update then
 * hit-tests with the scaled mouse position. Before the first draw those rectangles are empty, so
 * no click can land on them. Both screens list the ids from GetRosterIds and split them between
 * the sides with GameSession.ToTileIndex. The only input state kept between frames is
 * previousMouse, which is used to detect the moment the button goes down.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace Menus;
/// <summary>
/// Draws and handles clicks for two screens: the side-picking menu and the seat panel. Click
/// targets are cached by the draw methods, so Update always tests against the rectangles from
/// the last frame drawn.
/// </summary>
internal class MainMenu
{
	/// <summary>
	/// A click counts only on the frame the left button changes from released to pressed, so
	/// holding the button down fires once.
	/// </summary>
	private MouseState previousMouse;

	/// <summary>
	/// These hold the header rectangles returned by DrawColumn, so only the header strip of a
	/// column is clickable, not its rows.
	/// </summary>
	private Rectangle leftColumnBounds;
	private Rectangle rightColumnBounds;
	/// <summary>
	/// Set to Rectangle.Empty whenever the countdown button is not drawn, so a rectangle left over
	/// from an earlier frame cannot be clicked.
	/// </summary>
	private Rectangle countdownButtonBounds;
	/// <summary>
	/// Contains reads this rectangle to decide whether a point falls on the seat panel.
	/// </summary>
	private Rectangle seatPanelBounds;
	private Rectangle seatConfirmBounds;

	private const int SeatPanelWidth = 580;
	private const int SeatRowHeight = 46;

	private static readonly Color Background = new Color(12, 10, 20);
	private static readonly Color LeftAccent = new Color(80, 150, 255);
	private static readonly Color RightAccent = new Color(255, 120, 80);
	private static readonly Color CheckedColor = new Color(90, 210, 90);
	private static readonly Color ConfirmColor = new Color(45, 130, 60);
	private static readonly Color CancelColor = new Color(150, 55, 45);
	private static readonly Color Gold = new Color(255, 215, 0);
	private static readonly Color Subtle = new Color(185, 182, 205);

	private static GameSession Current()
	{
		return GameSession.GetInstance();
	}

	private static bool IsMenuOpen()
	{
		return Current().IsBoardReady();
	}

	/// <summary>
	/// The seat panel shows only while all of these hold. Grid is null-checked before IsReady is
	/// read.
	/// </summary>
	private static bool IsSeatPromptOpen()
	{
		return Current().CanSpawnEnemies() && Current().isAutoPlay && !Current().HasStartTime && Current().Grid != null && Current().Grid.IsReady
			   && !Current().Economy.IsOpen();
	}

	/// <summary>
	/// Team maps that run without end use the endless footer and a lower seat panel.
	/// </summary>
	private static bool IsEndlessMode()
	{
		return Current().CanSpawnEnemies() && Current().Grid.IsCollapsed();
	}

	private static bool IsCountdownAvailable()
	{
		// With no active dialog, or when the dialog's IsHost is true, the countdown button is
		// shown; otherwise DrawMenu shows a pulsing waiting message in its place.
		return Current().ActiveDialog == null || Current().ActiveDialog.IsHost;
	}

	/// <summary>
	/// While the side menu is open it fills the screen, so every point counts as inside. Otherwise
	/// a point counts only while the seat panel is open and inside its last drawn rectangle.
	/// </summary>
	public bool Contains(Point point)
	{
		if (IsMenuOpen())
			return true;
		return IsSeatPromptOpen() && seatPanelBounds.Contains(point);
	}

	/// <summary>
	/// Copies the StockById keys, adds the local player's Level when it is non-negative and not
	/// already present, then sorts ascending. For example, keys {3, 1} with local level 2 give [1,
	/// 2, 3], and with no local player (-1) they give [1, 3].
	/// </summary>
	private static List<int> GetRosterIds()
	{
		List<int> list = new List<int>(Current().StockById.Keys);
		int currentId = Current().LocalPlayer?.Level ?? (-1);
		if (currentId >= 0 && !list.Contains(currentId))
		{
			list.Add(currentId);
		}
		list.Sort();
		return list;
	}

	public void Update()
	{
		// previousMouse keeps updating even while neither screen is open, so a button already held
		// when a screen opens is not taken as a new click.
		if (!IsMenuOpen() && !IsSeatPromptOpen())
		{
			previousMouse = ScaledMouse.GetScaledState();
			return;
		}
		MouseState mouseState = ScaledMouse.GetScaledState();
		// Pressed now and released last frame gives true. On the following frames of the same hold
		// both states read pressed, so it gives false.
		bool justClicked = mouseState.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
		previousMouse = mouseState;
		if (!justClicked)
			return;

		// The side menu is tested before the seat panel, so when both are open a click never
		// reaches the seat confirm button.
		if (IsMenuOpen())
		{
			// While IsSpecialActive is true, every menu click is ignored, including the countdown
			// button.
			if (Current().IsSpecialActive())
			{
				return;
			}
			// A non-negative ProgressRatio means the countdown is running. DrawMenu uses the same
			// test, so the button's label always matches what this click will do.
			bool countdownRunning = Current().ProgressRatio >= 0f;
			// Clicking the header of the side the player already holds does nothing, so the sound
			// plays only when the side actually changes.
			int ownerSlot = GameSession.ToTileIndex(Current().LocalPlayer?.Level ?? (-1));
			if (leftColumnBounds.Contains(mouseState.Position) && ownerSlot != 0)
			{
				// The left header passes 0 and the right header passes 1. This matches DrawMenu,
				// where ids whose tile index is 0 are listed on the left.
				Current().SetCellValue(0);
				AudioManager.PlaySoundAt(Current().EffectHost.Effect24(), 1f, null, null, 5000f);
				return;
			}
			if (rightColumnBounds.Contains(mouseState.Position) && ownerSlot != 1)
			{
				Current().SetCellValue(1);
				AudioManager.PlaySoundAt(Current().EffectHost.Effect24(), 1f, null, null, 5000f);
				return;
			}
			// Each handled click returns early, so one click triggers at most one action.
			if (IsCountdownAvailable() && countdownButtonBounds.Contains(mouseState.Position))
			{
				if (countdownRunning)
				{
					Current().StopTimer();
				}
				else
				{
					Current().StartTimer();
				}
				AudioManager.PlaySoundAt(Current().EffectHost.Effect24(), 1f, null, null, 5000f);
			}
			return;
		}
		// In the seat panel only the confirm button reacts to clicks; the per-row check boxes are
		// display only.
		if (seatConfirmBounds.Contains(mouseState.Position))
		{
			Current().ToggleFlag();
			AudioManager.PlaySoundAt(Current().EffectHost.Effect24(), 1f, null, null, 5000f);
		}
	}

	public bool DrawMenu(SpriteBatch spriteBatch)
	{
		// Returns false without drawing when the menu is closed or the pixel texture or font is
		// missing. In that case the click rectangles keep their previous values.
		if (!IsMenuOpen())
		{
			return false;
		}
		Texture2D pixel = Current().textures.GetTexture01();
		SpriteFont font = Current().Font;
		if (pixel == null || font == null)
		{
			return false;
		}
		float time = (float)Current().GetElapsedTime().TotalSeconds;
		int width = Current().ScreenWidth;
		int height = Current().ScreenHeight;
		Texture2D backdrop = Current().textures.GetSprite07();
		if (backdrop != null)
		{
			// The backdrop is scaled to cover the screen and centred. For a 1920x1080 screen and a
			// 1280x1024 image, the scale is max(1.5, 1.055) = 1.5, giving a 1920x1536 image drawn
			// at y -228 and cropped top and bottom. A 45% black layer then dims it.
			float coverScale = Math.Max((float)width / (float)backdrop.Width, (float)height / (float)backdrop.Height);
			int drawWidth = (int)((float)backdrop.Width * coverScale);
			int drawHeight = (int)((float)backdrop.Height * coverScale);
			spriteBatch.Draw(backdrop, new Rectangle((width - drawWidth) / 2, (height - drawHeight) / 2, drawWidth, drawHeight), Color.White);
			spriteBatch.Draw(pixel, new Rectangle(0, 0, width, height), Color.Black * 0.45f);
		}
		else
		{
			Color topColor = new Color(10, 12, 26);
			Color bottomColor = new Color(4, 5, 12);
			// Adding 1 makes the 12 bands cover the screen despite integer division. For a height
			// of 1080, bands are 91 px each, and 12 x 91 = 1092 ≥ 1080.
			int bandHeight = height / 12 + 1;
			for (int band = 0; band < 12; band++)
			{
				spriteBatch.Draw(pixel, new Rectangle(0, band * bandHeight, width, bandHeight), Color.Lerp(topColor, bottomColor, (float)band / 11f));
			}
		}
		// Six strips per edge shrink from 18% to 3% of the width, each at 2.5% alpha, so the tint
		// builds up where more strips overlap near the edges.
		for (int glow = 0; glow < 6; glow++)
		{
			int glowWidth = (int)((float)width * 0.03f * (float)(6 - glow));
			spriteBatch.Draw(pixel, new Rectangle(0, 0, glowWidth, height), LeftAccent * 0.025f);
			spriteBatch.Draw(pixel, new Rectangle(width - glowWidth, 0, glowWidth, height), RightAccent * 0.025f);
		}
		// Each of the 26 particles takes its x, speed, size and phase from Noise with fixed seeds,
		// so it keeps them from frame to frame. Its y wraps modulo height+80 from a start of
		// height+40, so it stays in (-40, height+40] and enters below the screen and leaves above
		// it. The pi/4 rotation about the pixel centre draws it as a diamond.
		for (int particle = 0; particle < 26; particle++)
		{
			float particleX = Noise(particle * 17 + 3) * (float)width;
			float particleSpeed = 12f + Noise(particle * 29 + 5) * 26f;
			float particleY = (float)(height + 40) - (time * particleSpeed + Noise(particle * 7 + 1) * (float)(height + 80)) % (float)(height + 80);
			float particleSize = 2f + Noise(particle * 11 + 9) * 3.5f;
			Color particleColor = ((particle % 2 == 0) ? LeftAccent : RightAccent) * (0.12f + 0.12f * Noise(particle * 13));
			spriteBatch.Draw(pixel, new Vector2(particleX, particleY), null, particleColor, MathF.PI / 4f, new Vector2(0.5f), new Vector2(particleSize), SpriteEffects.None, 0f);
		}
		string title = StringTable.SideSelectTitle();
		float titleScale = 2.1f;
		Vector2 titleSize = font.MeasureString(title) * titleScale;
		Vector2 titlePosition = new Vector2((float)width / 2f - titleSize.X / 2f, (float)height * 0.07f);
		// The dark band reaches 14 px above the title and 14 px below it, with 2 px gold lines at
		// its top and bottom.
		spriteBatch.Draw(pixel, new Rectangle(0, (int)(titlePosition.Y - 14f), width, (int)(titleSize.Y + 28f)), Color.Black * 0.35f);
		spriteBatch.Draw(pixel, new Rectangle(0, (int)(titlePosition.Y - 14f), width, 2), Gold * 0.5f);
		spriteBatch.Draw(pixel, new Rectangle(0, (int)(titlePosition.Y + titleSize.Y + 12f), width, 2), Gold * 0.5f);
		// The copy offset by 3 px in black acts as a drop shadow. DrawText adds its own 1 px
		// shadow to both copies.
		DrawText(spriteBatch, font, title, titlePosition + new Vector2(3f, 3f), Color.Black * 0.7f, titleScale);
		DrawText(spriteBatch, font, title, titlePosition, Gold, titleScale);
		string subtitle = StringTable.SideSelectSubtitle();
		Vector2 subtitleSize = font.MeasureString(subtitle) * 0.75f;
		DrawText(spriteBatch, font, subtitle, new Vector2((float)width / 2f - subtitleSize.X / 2f, titlePosition.Y + titleSize.Y + 20f), Subtle, 0.75f);

		List<int> rosterIds = GetRosterIds();
		int currentId = Current().LocalPlayer?.Level ?? (-1);
		List<int> leftIds = new List<int>();
		List<int> rightIds = new List<int>();
		foreach (int rosterId in rosterIds)
			(GameSession.ToTileIndex(rosterId) == 0 ? leftIds : rightIds).Add(rosterId);

		// For a width of 1920, each column is 652 px wide and the gap is 192 px, so the left
		// column starts at x 212 and the right one at x 1056.
		int columnWidth = (int)((float)width * 0.34f);
		int columnHeight = (int)((float)height * 0.46f);
		int columnTop = (int)((float)height * 0.24f);
		int columnGap = (int)((float)width * 0.1f);
		Rectangle leftColumn = new Rectangle(width / 2 - columnGap / 2 - columnWidth, columnTop, columnWidth, columnHeight);
		Rectangle rightColumn = new Rectangle(width / 2 + columnGap / 2, columnTop, columnWidth, columnHeight);
		int ownerSlot = GameSession.ToTileIndex(currentId);
		leftColumnBounds = DrawColumn(spriteBatch, pixel, font, leftColumn, StringTable.LeftSideName(), LeftAccent, leftIds, currentId, ownerSlot == 0, time);
		rightColumnBounds = DrawColumn(spriteBatch, pixel, font, rightColumn, StringTable.RightSideName(), RightAccent, rightIds, currentId, ownerSlot == 1, time);

		string centerText = StringTable.SideVersusMark();
		// The centre mark's scale swings between 2.28 and 2.52, and its colour moves back and
		// forth between the two accent colours.
		float centerScale = 2.4f + 0.12f * (float)Math.Sin(time * 2.2);
		Vector2 centerSize = font.MeasureString(centerText) * centerScale;
		Vector2 centerPosition = new Vector2((float)width / 2f - centerSize.X / 2f, (float)columnTop + (float)columnHeight / 2f - centerSize.Y / 2f);
		DrawText(spriteBatch, font, centerText, centerPosition + new Vector2(3f, 3f), Color.Black * 0.8f, centerScale);
		DrawText(spriteBatch, font, centerText, centerPosition, Color.Lerp(LeftAccent, RightAccent, 0.5f + 0.5f * (float)Math.Sin(time * 1.3)), centerScale);

		bool countdownRunning = Current().ProgressRatio >= 0f;
		int belowColumns = columnTop + columnHeight + (int)((float)height * 0.04f);
		if (countdownRunning)
		{
			// The shown number is ProgressRatio rounded up, so 2.3 shows 3. The fractional part
			// drives the pulse: 0.3 gives a scale of 3.2 x 1.105 ≈ 3.54. Each new second therefore
			// starts large and shrinks. The go text appears only when ProgressRatio is exactly 0.
			int seconds = Math.Max(0, (int)Math.Ceiling((double)Current().ProgressRatio));
			string countdownText = ((seconds > 0) ? seconds.ToString() : StringTable.CountdownGo());
			float fraction = Current().ProgressRatio - (float)Math.Floor((double)Current().ProgressRatio);
			float pulse = 1f + 0.35f * fraction;
			float countdownScale = 3.2f * pulse;
			Vector2 countdownSize = font.MeasureString(countdownText) * countdownScale;
			Vector2 countdownPosition = new Vector2((float)width / 2f - countdownSize.X / 2f, (float)(belowColumns - 10));
			DrawText(spriteBatch, font, countdownText, countdownPosition + new Vector2(4f, 4f), Color.Black * 0.8f, countdownScale);
			DrawText(spriteBatch, font, countdownText, countdownPosition, Gold, countdownScale);
			string countdownCaption = StringTable.CountdownCaption();
			Vector2 captionSize = font.MeasureString(countdownCaption) * 0.8f;
			DrawText(spriteBatch, font, countdownCaption, new Vector2((float)width / 2f - captionSize.X / 2f, countdownPosition.Y + countdownSize.Y + 6f), Color.White * 0.85f, 0.8f);
			if (IsCountdownAvailable())
			{
				countdownButtonBounds = new Rectangle(width / 2 - 110, (int)(countdownPosition.Y + countdownSize.Y + 40f), 220, 46);
				DrawButton(spriteBatch, pixel, font, countdownButtonBounds, StringTable.CancelCountdownButton(), CancelColor, time);
			}
			else
			{
				countdownButtonBounds = Rectangle.Empty;
			}
		}
		else if (IsCountdownAvailable())
		{
			countdownButtonBounds = new Rectangle(width / 2 - 150, belowColumns, 300, 56);
			DrawButton(spriteBatch, pixel, font, countdownButtonBounds, StringTable.StartCountdownButton(), ConfirmColor, time);
			// The warning appears under the start button when either side has no ids. It is only a
			// notice; Update starts the countdown either way.
			if (leftIds.Count == 0 || rightIds.Count == 0)
			{
				string warning = StringTable.EmptySideWarning();
				Vector2 warningSize = font.MeasureString(warning) * 0.6f;
				DrawText(spriteBatch, font, warning, new Vector2(width / 2f - warningSize.X / 2f, countdownButtonBounds.Bottom + 8), new Color(230, 180, 90), 0.6f);
			}
		}
		else
		{
			countdownButtonBounds = Rectangle.Empty;
			float waitAlpha = 0.55f + 0.35f * (float)Math.Sin(time * 2.5);
			string waitText = StringTable.WaitingForHost();
			Vector2 waitSize = font.MeasureString(waitText) * 0.8f;
			DrawText(spriteBatch, font, waitText, new Vector2(width / 2f - waitSize.X / 2f, belowColumns + 14), Color.White * waitAlpha, 0.8f);
		}

		string footer = (IsEndlessMode() ? StringTable.EndlessSideFooter() : StringTable.SideFooter());
		Vector2 footerSize = font.MeasureString(footer) * 0.55f;
		DrawText(spriteBatch, font, footer, new Vector2(width / 2f - footerSize.X / 2f, height - 34), Subtle * 0.8f, 0.55f);
		return true;
	}

	/// <summary>
	/// Draws one side's panel: accent-to-background bands, a border, a header with a title and an
	/// action tag, then one row per id until space runs out. Returns the header rectangle, which
	/// callers store as the click target.
	/// </summary>
	private Rectangle DrawColumn(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Rectangle bounds, string title, Color accent, List<int> ids, int currentId, bool selected, float time)
	{
		// The +1 can push the last band past the bottom, so Math.Min clips it. For a height of
		// 496, bands are 63 px each, and the eighth band starts at 441 and is cut to 55 px.
		int bandHeight = bounds.Height / 8 + 1;
		for (int i = 0; i < 8; i++)
		{
			Color bandColor = Color.Lerp(Color.Lerp(Background, accent, 0.16f), Background, (float)i / 7f);
			spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y + i * bandHeight, bounds.Width, Math.Min(bandHeight, bounds.Bottom - (bounds.Y + i * bandHeight))), bandColor * 0.96f);
		}
		// The selected column gets an alpha pulsing between 0.5 and 1.0, a 3 px border and a 5 px
		// faint glow outside. An unselected column gets a steady 0.35 alpha and a 2 px border.
		float borderAlpha = ((!selected) ? 0.35f : (0.75f + 0.25f * (float)Math.Sin(time * 3d)));
		if (selected)
		{
			Rectangle glowBounds = bounds;
			glowBounds.Inflate(5, 5);
			DrawBorder(spriteBatch, pixel, glowBounds, accent * 0.25f, 5);
		}
		DrawBorder(spriteBatch, pixel, bounds, accent * borderAlpha, selected ? 3 : 2);
		int headerHeight = 56;
		Rectangle header = new Rectangle(bounds.X, bounds.Y, bounds.Width, headerHeight);
		// Hover highlighting applies only to an unselected header, since clicking the side already
		// held does nothing.
		bool headerHovered = !selected && header.Contains(ScaledMouse.GetScaledState().Position);
		spriteBatch.Draw(pixel, header, accent * (selected ? 0.42f : (headerHovered ? 0.34f : 0.2f)));
		spriteBatch.Draw(pixel, new Rectangle(header.X, header.Bottom - 2, header.Width, 2), accent * 0.85f);
		float titleScale = 1.05f;
		Vector2 titleSize = font.MeasureString(title) * titleScale;
		DrawText(spriteBatch, font, title, new Vector2(header.X + 16, (float)header.Center.Y - titleSize.Y / 2f), Color.White, titleScale);
		string actionText = (selected ? StringTable.SideJoinedTag() : StringTable.SideJoinPrompt());
		float actionScale = 0.62f;
		Vector2 actionSize = font.MeasureString(actionText) * actionScale;
		float actionAlpha = ((!selected) ? (0.6f + 0.4f * (float)Math.Sin(time * 4d)) : 1f);
		DrawText(spriteBatch, font, actionText, new Vector2((float)header.Right - 16f - actionSize.X, (float)header.Center.Y - actionSize.Y / 2f), (selected ? accent : Color.White) * actionAlpha, actionScale);
		int rowHeight = 42;
		int rowTop = header.Bottom + 10;
		foreach (int item in ids)
		{
			// Rows that would come within 6 px of the bottom are dropped without notice. For a
			// column height of 496, rows start 66 px down at 42 px steps, so 10 rows fit.
			if (rowTop + rowHeight > bounds.Bottom - 6)
			{
				break;
			}
			Rectangle row = new Rectangle(bounds.X + 10, rowTop, bounds.Width - 20, rowHeight - 6);
			bool isCurrent = item == currentId;
			spriteBatch.Draw(pixel, row, isCurrent ? (accent * 0.22f) : (Color.Black * 0.25f));
			if (isCurrent)
			{
				DrawBorder(spriteBatch, pixel, row, accent * 0.7f, 1);
			}
			spriteBatch.Draw(pixel, new Rectangle(row.X + 10, row.Center.Y - 8, 16, 16), accent);
			// Id 1 gets the host suffix, the local id gets the you suffix, and an id that is both
			// gets the combined suffix. Any other id gets StringTable.t().
			bool isFirstId = item == 1;
			string label = $"{StringTable.GM()}{item}" + ((isCurrent & isFirstId) ? StringTable.SeatYouHostSuffix() : (isCurrent ? StringTable.SeatYouSuffix() : (isFirstId ? StringTable.SeatHostSuffix() : StringTable.t())));
			DrawText(spriteBatch, font, label, new Vector2(row.X + 38, (float)row.Center.Y - (float)font.LineSpacing * 0.8f / 2f), isCurrent ? Color.White : (Color.White * 0.85f), 0.8f);
			rowTop += rowHeight;
		}
		// With no rows drawn, rowTop is still header.Bottom + 10, so the empty-side text sits just
		// under the header.
		if (ids.Count == 0)
		{
			DrawText(spriteBatch, font, StringTable.SideEmptyText(), new Vector2(bounds.X + 20, rowTop + 4), Color.White * 0.3f, 0.7f);
		}
		return header;
	}

	/// <summary>
	/// When hovered, the button fill brightens to 1.35 times its colour and the border turns white.
	/// Otherwise the fill pulses between 0.7 and 1.0 of its colour.
	/// </summary>
	private void DrawButton(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Rectangle bounds, string text, Color color, float time)
	{
		bool hovered = bounds.Contains(ScaledMouse.GetScaledState().Position);
		float pulse = 0.85f + 0.15f * (float)Math.Sin(time * 3d);
		spriteBatch.Draw(pixel, bounds, hovered ? (color * 1.35f) : (color * pulse));
		DrawBorder(spriteBatch, pixel, bounds, hovered ? (Color.White * 0.85f) : (Color.Lerp(color, Color.White, 0.45f) * 0.7f), 2);
		float textScale = 0.95f;
		Vector2 textSize = font.MeasureString(text) * textScale;
		DrawText(spriteBatch, font, text, new Vector2((float)bounds.Center.X - textSize.X / 2f, (float)bounds.Center.Y - textSize.Y / 2f), Color.White, textScale);
	}

	public void DrawSlotSelection(SpriteBatch spriteBatch)
	{
		if (!IsSeatPromptOpen())
		{
			return;
		}
		Texture2D pixel = Current().textures.GetTexture01();
		SpriteFont font = Current().SmallFont ?? Current().Font;
		if (pixel == null || font == null)
		{
			return;
		}
		// When SmallFont is missing and the main font is used instead, every text scale in the
		// panel is doubled.
		float fontScale = ((font == Current().Font) ? 2f : 1f);
		List<int> rosterIds = GetRosterIds();
		Vector2 headingSize = font.MeasureString(StringTable.eX()) * (0.8f * fontScale);
		int subheadingHeight = (int)((float)font.LineSpacing * 0.46f * fontScale);
		// The header is 12 px of padding, then the heading, a 2 px gap, one subheading line, and
		// 14 px before the first row.
		int headerHeight = 12 + (int)headingSize.Y + 2 + subheadingHeight + 14;
		// The height grows by 46 px per id, plus 12 px before the button, 50 px for the button and
		// a 16 px bottom margin. The rows and button placed below follow these same numbers.
		int panelHeight = headerHeight + rosterIds.Count * 46 + 12 + 50 + 16;
		int panelTop = (IsEndlessMode() ? 112 : 84);
		seatPanelBounds = new Rectangle((Current().ScreenWidth - 580) / 2, panelTop, 580, panelHeight);
		spriteBatch.Draw(pixel, seatPanelBounds, Background * 0.94f);
		DrawBorder(spriteBatch, pixel, seatPanelBounds, new Color(90, 80, 130), 2);
		spriteBatch.Draw(pixel, new Rectangle(seatPanelBounds.X, seatPanelBounds.Y, seatPanelBounds.Width, 3), Gold * 0.85f);
		string heading = StringTable.eX();
		DrawText(spriteBatch, font, heading, new Vector2((float)seatPanelBounds.Center.X - headingSize.X / 2f, seatPanelBounds.Y + 12), Gold, 0.8f * fontScale);
		string subheading = IsEndlessMode() ? StringTable.EndlessSeatHint() : StringTable.SeatHint();
		float subheadingScale = 0.46f * fontScale;
		float subheadingWidth = font.MeasureString(subheading).X * subheadingScale;
		// 552 is the 580 px panel width minus 14 px on each side. A subheading measuring 690 px is
		// scaled by 0.8 to fit.
		if (subheadingWidth > 552f)
		{
			subheadingScale *= 552f / subheadingWidth;
			subheadingWidth = 552f;
		}
		DrawText(spriteBatch, font, subheading, new Vector2((float)seatPanelBounds.Center.X - subheadingWidth / 2f, seatPanelBounds.Y + 12 + headingSize.Y + 2f), new Color(214, 208, 236), subheadingScale);
		int rowTop = seatPanelBounds.Y + headerHeight;
		int currentId = Current().LocalPlayer?.Level ?? (-1);
		int labelHeight = (int)((float)font.LineSpacing * 0.56f * fontScale);
		int statusHeight = (int)((float)font.LineSpacing * 0.5f * fontScale);
		foreach (int item in rosterIds)
		{
			// An id missing from FlagsById reads as unchecked, because TryGetValue leaves
			// flagValue false.
			bool isChecked = Current().FlagsById.TryGetValue(item, out bool flagValue) & flagValue;
			int ownerSlot = GameSession.ToTileIndex(item);
			Rectangle row = new Rectangle(seatPanelBounds.X + 12, rowTop + 2, seatPanelBounds.Width - 24, 42);
			spriteBatch.Draw(pixel, row, ((item == currentId) ? Color.White : Color.Black) * ((item == currentId) ? 0.06f : 0.18f));
			spriteBatch.Draw(pixel, new Rectangle(row.X, row.Y, 6, row.Height), (ownerSlot == 0) ? LeftAccent : RightAccent);
			string label = (item != currentId)
				? $"{StringTable.GM()}{item}"
				: $"{StringTable.GM()}{item}{StringTable.SeatYouSuffix()}";
			DrawText(spriteBatch, font, label, new Vector2((float)(row.X + 20), (float)row.Center.Y - (float)labelHeight / 2f), Color.White, 0.56f * fontScale);
			// The check box sits 170 px in from the panel's right edge, and the status text starts
			// 12 px to its right.
			Rectangle checkBox = new Rectangle(seatPanelBounds.Right - 170, row.Center.Y - 13, 26, 26);
			spriteBatch.Draw(pixel, checkBox, isChecked ? CheckedColor : new Color(40, 37, 58));
			DrawBorder(spriteBatch, pixel, checkBox, isChecked ? (Color.White * 0.8f) : new Color(80, 75, 100), 2);
			DrawText(spriteBatch, font, isChecked ? StringTable.aYi() : StringTable.SeatNotReady(), new Vector2(checkBox.Right + 12, row.Center.Y - statusHeight / 2f), isChecked ? CheckedColor : new Color(160, 155, 182), 0.5f * fontScale);
			rowTop += 46;
		}
		// The -1 check skips the lookup when there is no local player. The result decides the
		// confirm button's colour and label; Update only calls ToggleFlag.
		bool currentChecked = ((currentId >= 0 && Current().FlagsById.TryGetValue(currentId, out var currentValue)) && currentValue);
		seatConfirmBounds = new Rectangle(seatPanelBounds.Center.X - 130, rowTop + 12, 260, 50);
		bool confirmHovered = seatConfirmBounds.Contains(ScaledMouse.GetScaledState().Position);
		Color confirmColor = (currentChecked ? new Color(120, 60, 50) : ConfirmColor);
		spriteBatch.Draw(pixel, seatConfirmBounds, confirmHovered ? (confirmColor * 1.25f) : confirmColor);
		DrawBorder(spriteBatch, pixel, seatConfirmBounds, confirmHovered ? (Color.White * 0.7f) : new Color(90, 80, 130), 2);
		string confirmText = (currentChecked ? StringTable.SeatUnreadyButton() : StringTable.SeatReadyButton());
		Vector2 confirmSize = font.MeasureString(confirmText) * (0.62f * fontScale);
		DrawText(spriteBatch, font, confirmText, new Vector2((float)seatConfirmBounds.Center.X - confirmSize.X / 2f, (float)seatConfirmBounds.Center.Y - confirmSize.Y / 2f), Color.White, 0.62f * fontScale);
	}

	/// <summary>
	/// Deterministic pseudo-random value in [0, 1): the fractional part of a scaled sine of n. This
	/// is the same formula as Hash01, so fixed seeds give stable values every frame.
	/// </summary>
	private static float Noise(int n)
	{
		double value = Math.Sin(n * 12.9898) * 43758.5453;
		return (float)(value - Math.Floor(value));
	}

	/// <summary>
	/// Every string is drawn twice: a 60% black copy 1 px down and right, then the text itself.
	/// Callers that add their own offset shadow therefore get two shadows.
	/// </summary>
	private static void DrawText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color, float scale)
	{
		spriteBatch.DrawString(font, text, position + Vector2.One, Color.Black * 0.6f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
		spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
	}

	/// <summary>
	/// The four strips lie inside bounds, so a border never enlarges the rectangle. That is why the
	/// selection glow inflates the bounds by 5 px before drawing its 5 px border.
	/// </summary>
	private static void DrawBorder(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, Color color, int thickness)
	{
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, thickness), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, bounds.Width, thickness), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, bounds.Height), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, bounds.Height), color);
	}
}
