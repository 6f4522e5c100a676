/*
 * Draws one animated notification panel above an anchor point, stacked upward by stackOffset. The
 * panel holds an icon, a title and, with showTimer, a value string and a countdown bar. The age
 * value drives the fade-in, slide, flash and shine sweep, remaining drives the fade-out and bar
 * fill, and time drives the pulsing effects. It only issues draws, so the caller must already have
 * begun the SpriteBatch. It draws nothing when pixel or font is missing, remaining is not
 * positive, or the title is empty.
 */
namespace Game
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;

	internal static class HudPanel
	{
		public const float PanelSize = 54f;
		public const float Spacing = 8f;
		private const float TextPadding = 12f;
		private const float MaxTitleWidth = 330f;
		private const float MinContentWidth = 150f;
		public static void DrawPanel(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, bool compact, Texture2D icon, string title, string valueText, Color accent, Vector2 anchor, float stackOffset, float age, float remaining, float duration, bool showTimer, float time)
		{
			if (pixel == null || font == null || remaining <= 0f || string.IsNullOrEmpty(title))
			{
				return;
			}
			float titleScale = (compact ? 0.72f : 1.45f);
			float valueScale = (compact ? 0.6f : 1.2f);
			// The fade-in completes after 0.16 s with a cubic ease-out. For example, at age 0.08,
			// appear is 0.5 and eased is 0.875.
			float appear = MathHelper.Clamp(age / 0.16f, 0f, 1f);
			float eased = 1f - (1f - appear) * (1f - appear) * (1f - appear);
			// The panel fades out over its last 0.25 s of remaining time.
			float alpha = eased * MathHelper.Clamp(remaining / 0.25f, 0f, 1f);
			// The panel slides up from 22 px lower as it eases in.
			float slideOffset = (1f - eased) * 22f;
			Color highlight = Color.Lerp(accent, Color.White, 0.6f);
			Vector2 titleSize = font.MeasureString(title) * titleScale;
			// Long titles are scaled down to fit MaxTitleWidth. For example, a width of 440 at
			// scale 1.45 becomes 1.45 × 330/440 ≈ 1.09, giving a width of 330.
			if (titleSize.X > MaxTitleWidth)
			{
				titleScale *= MaxTitleWidth / titleSize.X;
				titleSize = font.MeasureString(title) * titleScale;
			}
			// Space for the value is measured from a fixed string rather than valueText, plus a 14
			// px gap, so the panel width stays steady as the value text changes.
			float valueWidth = (showTimer ? (font.MeasureString(Localization.LocalizedText.aIP()).X * valueScale + 14f) : 0f);
			float contentWidth = System.Math.Max(titleSize.X + valueWidth, MinContentWidth);
			// 66 is the 54 px icon area plus the left text padding. TextPadding is added again on
			// the right.
			float panelWidth = 66f + contentWidth + TextPadding;
			float left = anchor.X - panelWidth / 2f;
			// Each stack step moves the panel up 62 px, which is the panel height plus Spacing.
			float top = anchor.Y - 54f - stackOffset * 62f + slideOffset;
			int x = (int)left;
			int y = (int)top;
			int width = (int)panelWidth;
			int height = 54;
			// The outer shadow, border, body, accent upper half and edge lines are layered in this
			// order, so later draws sit on top.
			spriteBatch.Draw(pixel, new Rectangle(x - 4, y - 4, width + 8, height + 8), Color.Black * (0.35f * alpha));
			spriteBatch.Draw(pixel, new Rectangle(x - 2, y - 2, width + 4, height + 4), Color.Black * (0.85f * alpha));
			spriteBatch.Draw(pixel, new Rectangle(x, y, width, height), new Color(16, 18, 30) * (0.92f * alpha));
			spriteBatch.Draw(pixel, new Rectangle(x, y, width, height / 2), accent * (0.1f * alpha));
			spriteBatch.Draw(pixel, new Rectangle(x, y, width, 2), highlight * (0.9f * alpha));
			spriteBatch.Draw(pixel, new Rectangle(x, y + height - 2, width, 2), accent * (0.75f * alpha));
			spriteBatch.Draw(pixel, new Rectangle(x, y, 2, height), accent * (0.75f * alpha));
			spriteBatch.Draw(pixel, new Rectangle(x + width - 2, y, 2, height), accent * (0.75f * alpha));
			// The icon square is inset 5 px, which is 44x44 for a 54 px panel.
			Rectangle iconRect = new Rectangle(x + 5, y + 5, height - 10, height - 10);
			// stackOffset shifts the phase, so stacked panels pulse out of step with each other.
			float pulse = 0.5f + 0.5f * System.MathF.Sin(time * 5f + stackOffset);
			spriteBatch.Draw(pixel, iconRect, accent * ((0.22f + 0.16f * pulse) * alpha));
			if (icon != null && !icon.IsDisposed)
			{
				spriteBatch.Draw(icon, iconRect, Color.White * alpha);
			}
			spriteBatch.Draw(pixel, new Rectangle(x + height, y + 6, 1, height - 12), accent * (0.5f * alpha));
			float textX = left + 54f + TextPadding;
			// With a timer, the title sits in the top 30 px to leave room for the bar. Otherwise
			// it is centered vertically.
			float textY = (showTimer ? (y + 4f + System.Math.Max(0f, (30f - titleSize.Y) / 2f)) : (y + (54f - titleSize.Y) / 2f));
			Vector2 titlePosition = new Vector2(textX, textY);
			spriteBatch.DrawString(font, title, titlePosition + new Vector2(2f, 2f), Color.Black * (0.85f * alpha), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
			spriteBatch.DrawString(font, title, titlePosition, highlight * alpha, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
			if (showTimer)
			{
				if (!string.IsNullOrEmpty(valueText))
				{
					Vector2 valueSize = font.MeasureString(valueText) * valueScale;
					// The value is right-aligned at the padding and vertically centered on the
					// title line.
					Vector2 valuePosition = new Vector2(left + panelWidth - TextPadding - valueSize.X, textY + (titleSize.Y - valueSize.Y) * 0.5f);
					spriteBatch.DrawString(font, valueText, valuePosition + new Vector2(2f, 2f), Color.Black * (0.85f * alpha), 0f, Vector2.Zero, valueScale, SpriteEffects.None, 0f);
					spriteBatch.DrawString(font, valueText, valuePosition, Color.White * alpha, 0f, Vector2.Zero, valueScale, SpriteEffects.None, 0f);
				}
				// The duration floor of 0.01 avoids dividing by zero. For example, remaining 3
				// with duration 10 gives 0.3, so a 200 px bar fills 60 px.
				float fill = MathHelper.Clamp(remaining / System.Math.Max(0.01f, duration), 0f, 1f);
				int barX = (int)textX;
				int barY = y + height - 14;
				int barWidth = (int)contentWidth;
				int barHeight = 7;
				spriteBatch.Draw(pixel, new Rectangle(barX - 1, barY - 1, barWidth + 2, barHeight + 2), Color.Black * (0.8f * alpha));
				spriteBatch.Draw(pixel, new Rectangle(barX, barY, barWidth, barHeight), new Color(40, 44, 62) * alpha);
				int fillWidth = System.Math.Max(0, (int)(barWidth * fill));
				if (fillWidth > 0)
				{
					// The fill blinks only during the final second.
					float blink = ((remaining < 1f) ? (0.5f + 0.5f * System.MathF.Sin(time * 18f)) : 0f);
					Color fillColor = Color.Lerp(accent, Color.White, 0.15f + 0.45f * blink);
					spriteBatch.Draw(pixel, new Rectangle(barX, barY, fillWidth, barHeight), fillColor * alpha);
					spriteBatch.Draw(pixel, new Rectangle(barX, barY, fillWidth, 2), Color.White * (0.35f * alpha));
					// A 3 px bright marker sits at the leading edge of the fill.
					spriteBatch.Draw(pixel, new Rectangle(barX + System.Math.Max(0, fillWidth - 3), barY - 1, 3, barHeight + 2), Color.White * alpha);
				}
			}
			// The entry flash fades from 150 to 0 over the first 0.22 s.
			if (age < 0.22f)
			{
				int flash = (int)(150f * (1f - age / 0.22f));
				spriteBatch.Draw(pixel, new Rectangle(x, y, width, height), new Color(flash, flash, flash, 0));
			}
			// The shine starts at age 0.08 and lasts 0.42 s. A 40 px band travels from 40 px left
			// of the panel to its right edge and is clipped to the panel.
			float sweep = (age - 0.08f) / 0.42f;
			if (sweep > 0f && sweep < 1f)
			{
				int sweepX = x + (int)(sweep * (width + 40)) - 40;
				int sweepStart = System.Math.Max(x, sweepX);
				int sweepEnd = System.Math.Min(x + width, sweepX + 40);
				if (sweepEnd > sweepStart)
				{
					// Shine brightness follows a sine curve, peaking halfway through the sweep and
					// scaled by the panel's fade.
					int shine = (int)(70f * System.MathF.Sin(sweep * System.MathF.PI) * alpha);
					spriteBatch.Draw(pixel, new Rectangle(sweepStart, y, sweepEnd - sweepStart, height), new Color(shine, shine, shine, 0));
				}
			}
		}
	}
}
