/*
 * Handles pause-menu input and drawing. It covers a music volume slider and mute toggle, a
 * left-click grid action, right-click item transfers between the player's inventory and a targeted
 * container, a one-time save with an overlay, and a progress panel. The input handlers detect a
 * press by comparing the current mouse against PreviousMouse, so they depend on PreviousMouse
 * being updated after them each frame. UpdateSettingsSlider writes sliderValue and buttonBounds,
 * and DrawSettings reads them to draw the slider. The draw methods call SpriteBatch.Draw, so they
 * must run between spriteBatch Begin and End.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using EvvaBex.Settings;
using EvvaBex.SaveLoad;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Boss;
using Game.Ui;
using Game;
using Gameplay.Ui;
using f;
using LocalizedText = Localization.LocalizedText;
namespace Gameplay;

public partial class MainGame : Microsoft.Xna.Framework.Game
{
	/// <summary>
	/// Win32 binding that fills the WorkAreaRect passed by reference.
	/// </summary>
	[DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
	private static extern bool SystemParametersInfo(int uiAction, int uiParam, ref WorkAreaRect pvParam, int fWinIni);

	public void HandleLeftClick(MouseState mouse)
	{
		// Acts only on the frame the left button goes down, and only while the cursor is inside
		// GridBounds.
		if (mouse.LeftButton == ButtonState.Pressed && PreviousMouse.LeftButton == ButtonState.Released && mouse.LeftButton == ButtonState.Pressed && GridBounds.Contains(mouse.Position))
		{
			// Takes the first cell whose htn() is true; null cells count as false.
			GameContext target = Cells.Values.FirstOrDefault((GameContext cell) => cell?.htn() ?? false);
			if (target == null)
			{
				return;
			}
			if (ActiveBattle != null)
			{
				// Finds the target's grid key by scanning Cells for the same reference, so the
				// cost grows with the number of cells.
				Point key = Cells.FirstOrDefault((KeyValuePair<Point, GameContext> entry) => entry.Value == target).Key;
				// If ltd is below GoldMineCost (for example 40 against 50), this returns before
				// target.C runs, so the click has no effect.
				if (Player.ltd < Instance().GoldMineCost)
				{
					return;
				}
				Instance().ActiveBattle.A(key, LocalizedText.eF(), target.mxv);
			}
			target.C(false, false);
		}
	}

	public void UpdateSettingsSlider()
	{
		MouseState mouseState = MouseInput.A();
		if (isSuspended)
		{
			if (mouseState.LeftButton == ButtonState.Pressed && muteButton.Contains(mouseState.Position) && PreviousMouse.LeftButton == ButtonState.Released)
			{
				SettingsManager.UpdateSetting((GameSettings s) => s.IsMusicMuted = !s.IsMusicMuted, false);
			}
			if (mouseState.LeftButton == ButtonState.Pressed && buttonBounds.Contains(mouseState.X, mouseState.Y))
			{
				isDraggingSlider = true;
			}
			else if (mouseState.LeftButton == ButtonState.Released)
			{
				isDraggingSlider = false;
			}
			if (isDraggingSlider)
			{
				int width = buttonBounds.Width;
				int x = menuBounds.X;
				int width2 = menuBounds.Width;
				// Maps cursor X to 0..1 with the knob centred under the cursor. With menu X 100,
				// width 300 and knob 20, a cursor at 250 gives (250-100-10)/280 = 0.5.
				float num = ((float)mouseState.X - (float)x - (float)width / 2f) / (float)(width2 - width);
				sliderValue = MathHelper.Clamp(num, 0f, 1f);
				SoundPlayer.A(sliderValue);
			}
			// Inverse of the mapping above, applied every frame: 100 + 0.5*280 = 240 puts the knob
			// back at the cursor.
			buttonBounds.X = (int)((float)menuBounds.X + sliderValue * (float)(menuBounds.Width - buttonBounds.Width));
		}
	}

	public void HandleRightClick2()
	{
		if (MouseInput.A().RightButton == ButtonState.Pressed && PreviousMouse.RightButton == ButtonState.Released)
		{
			if (Board.M() && Board.P() == BoardPhase.D)
			{
				MouseState mouseState = MouseInput.A();
				for (int i = 0; i < Board.o().Count; i++)
				{
					MenuButton button = Board.o()[i];
					Rectangle value = new Rectangle((int)button.a().X, (int)button.a().Y, button.ptl, button.ptm);
					// Placement needs a matching inventory index and a target whose ncv count is
					// below bP().
					if (value.Contains(mouseState.Position) && i < Player.g().Count && Target() != null && Target().ncv.Count < Target().bP())
					{
						f.Item item = (f.Item)(object)Player.g()[i];
						Target().ncv.Add(item);
						// This branch divides by 300 to get the cell, while the removal branch
						// below divides by tileMap.B().
						Point point = new Point((int)(Target().myf.X / 300f), (int)(Target().myf.Y / 300f));
						ActiveBattle?.a(point, item.K(), item);
						// Removing at i shifts later indices, which is why the loop breaks at
						// once.
						Player.g().RemoveAt(i);
						Board.n();
						break;
					}
				}
			}
			// Any right-click press clears the drag state, whether or not an item moved.
			DraggedItem = null;
			dragIndex = -1;
		}
		if (MouseInput.A().RightButton == ButtonState.Pressed && PreviousMouse.RightButton == ButtonState.Released && Target() != null && !Target().nem)
		{
			MouseState mouseState2 = MouseInput.A();
			for (int j = 0; j < Target().ncv.Count; j++)
			{
				if (GetSlotRect(j).Contains(mouseState2.Position))
				{
					// With 50 or more inventory items, a message is queued and the container item
					// stays in place.
					if (Player.g().Count >= 50)
					{
						Messages.Add(LocalizedText.ef());
						// Every message gets a LogTimes entry at 0, which keeps the two lists
						// index-aligned.
						LogTimes.Add(0f);
						break;
					}
					f.Item item2 = Target().ncv[j];
					Target().ncv.RemoveAt(j);
					Player.g().Add(item2);
					Point position = new Point((int)(Target().myf.X / tileMap.B()), (int)(Target().myf.Y / tileMap.B()));
					ActiveBattle?.A(position, item2.K());
					Synchronizer?.J();
					Messages.Add(LocalizedText.eG() + item2.b() + LocalizedText.eg() + Target().myh);
					LogTimes.Add(0f);
					break;
				}
			}
		}
	}

	internal void DrawSettings()
	{
		if (isSuspended)
		{
			spriteBatch.Draw(PixelTexture, menuBounds, Color.DarkSlateGray);
			spriteBatch.Draw(PixelTexture, buttonBounds, Color.Gold);
			// The percentage is truncated, so a value of 0.756 shows as 75.
			string text = LocalizedText.eH() + ((int)(sliderValue * 100f)).ToString() + LocalizedText.DQ();
			Vector2 vector = Font.MeasureString(text);
			Vector2 position = new Vector2((float)menuBounds.X + ((float)menuBounds.Width - vector.X) / 2f, (float)menuBounds.Y - vector.Y - 10f);
			spriteBatch.DrawString(Font, text, position, Color.White);
			spriteBatch.Draw(PixelTexture, muteButton, Color.DarkRed * 0.7f);
			// The label follows the current mute setting each frame.
			text = ((!SettingsManager.Current.IsMusicMuted) ? LocalizedText.eh() : LocalizedText.eI());
			vector = Font.MeasureString(text);
			position = new Vector2((float)muteButton.X + ((float)muteButton.Width - vector.X) / 2f, (float)muteButton.Y + ((float)muteButton.Height - vector.Y) / 2f);
			spriteBatch.DrawString(Font, text, position, Color.White);
		}
	}

	public void DrawSavingOverlay()
	{
		if (Mode == GameState.Gameplay2)
		{
			// The hidden flag is set right after saving, so later frames in this mode only draw
			// the overlay and do not save again.
			if (!IsHidden())
			{
				SaveGame.Save(currentStage, Player);
				SetHidden(true);
			}
			spriteBatch.Draw(pixelTexture2.A(), new Rectangle(0, 0, ScreenWidth, ScreenHeight), Color.Black * 0.7f);
			string text = LocalizedText.ei();
			Vector2 vector = Font.MeasureString(text);
			Vector2 vector2 = new Vector2(ScreenWidth, ScreenHeight) / 2f;
			spriteBatch.DrawString(Font, text, vector2 - vector / 2f, Color.Red);
		}
	}

	private void DrawNameEntryPanel()
	{
		// Dim overlay
		spriteBatch.Draw(PixelTexture, new Rectangle(0, 0, ScreenWidth, ScreenHeight), Color.Black * 0.93f);

		// Panel geometry
		const int panelW = 520;
		const int panelH = 180;
		var panel = new Rectangle((ScreenWidth - panelW) / 2, (ScreenHeight - panelH) / 2, panelW, panelH);

		// Outer glow + border + fill
		var rust  = new Color(205, 95, 35);
		spriteBatch.Draw(PixelTexture, new Rectangle(panel.X - 6, panel.Y - 6, panel.Width + 12, panel.Height + 12), rust * 0.18f);
		spriteBatch.Draw(PixelTexture, new Rectangle(panel.X - 2, panel.Y - 2, panel.Width + 4, panel.Height + 4), rust * 0.85f);
		spriteBatch.Draw(PixelTexture, panel, new Color(16, 11, 13));

		// Title
		string title = LocalizedText.dy();
		MeasureLabels();
		// Uses acceleration after MeasureLabels() rather than measuring the title string here.
		Vector2 titleSize = acceleration;
		Vector2 titlePos = new Vector2(panel.X + (panel.Width - titleSize.X) / 2f, panel.Y + 24);
		spriteBatch.DrawString(Font, title, titlePos, new Color(255, 200, 100));

		// Subtitle
		string sub = string.IsNullOrWhiteSpace(footerText) ? LocalizedText.EW() : footerText;
		// The subtitle falls back to the localized default when footerText is null, empty or
		// whitespace.
		Vector2 subSize = Font.MeasureString(sub);
		Vector2 subPos = new Vector2(panel.X + (panel.Width - subSize.X) / 2f, panel.Y + 64);
		spriteBatch.DrawString(Font, sub, subPos, Color.White);

		// Bar background
		var bar = new Rectangle(panel.X + 45, panel.Bottom - 58, panel.Width - 90, 26);
		spriteBatch.Draw(PixelTexture, new Rectangle(bar.X - 1, bar.Y - 1, bar.Width + 2, bar.Height + 2), rust * 0.7f);
		spriteBatch.Draw(PixelTexture, bar, new Color(30, 20, 24));

		// Fill
		float ratio = mapIndex <= 0 ? 0f : MathHelper.Clamp(completedSteps / (float)mapIndex, 0f, 1f);
		// ratio is completedSteps/mapIndex, clamped to 0..1, and is 0 when mapIndex is 0 or less.
		// For 3 of 12 steps, the 430-wide bar has 426 inner pixels, so fill is 106.
		int fill = (int)((bar.Width - 4) * ratio);
		// A ratio of 0 gives a width of 0, so no fill is drawn.
		if (fill > 0)
		{
			var fillRect = new Rectangle(bar.X + 2, bar.Y + 2, fill, bar.Height - 4);
			spriteBatch.Draw(PixelTexture, fillRect, new Color(255, 215, 0));
		}

		// Percentage text
		string pct = ((int)(ratio * 100f)) + LocalizedText.DQ();
		Vector2 pctSize = Font.MeasureString(pct);
		Vector2 pctPos = new Vector2(panel.X + (panel.Width - pctSize.X) / 2f, bar.Bottom + 6);
		spriteBatch.DrawString(Font, pct, pctPos, Color.White);

		// Detail line
		if (mapScale > 0f)
		{
			string detail = LocalizedText.dZ();
			// Drawn only when mapScale is positive, sized by hintSize, and placed 20 pixels below
			// the panel, outside its border.
			Vector2 detailSize = hintSize;
			Vector2 detailPos = new Vector2(panel.X + (panel.Width - detailSize.X) / 2f, panel.Bottom + 20);
			spriteBatch.DrawString(Font, detail, detailPos, Color.LightGray);
		}
	}
}
