/*
 * Draws the layers of the main-menu scene with SpriteBatch: an animated backdrop of gradient
 * strips and bands, glowing orbs, motes and sparkles, the logo with its glow or bloom, a
 * gold-count badge and a modal overlay panel. DrawLightPass feeds a light renderer from the same
 * orb, mote, logo and button data the draw methods use, so the lights follow the sprites. Most
 * shapes are a one-pixel texture stretched and tinted over rectangles, animated by sines of Time
 * or the elapsed time. DrawLogoBloom begins and ends its own batch; the other draw methods expect
 * spriteBatch to be already begun, and DrawLogo may end and restart it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using App.Rendering;
using App.Strings;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Myra;
using Myra.Graphics2D.UI;

namespace Core;

public partial class GameSession : Game
{
	private void DrawScoreBadge()
	{
		// The badge shows LocalPlayer.Gold, so nothing is drawn until a local player exists.
		if (LocalPlayer == null)
		{
			return;
		}
		Color color = new Color(12, 10, 22);
		Color color2 = new Color(138, 43, 226);
		Color color3 = new Color(255, 215, 0);
		Color color4 = new Color(180, 100, 255);
		int num = 200;
		int num2 = 70;
		int num3 = 20;
		int num4 = 20;
		int x = ScreenWidth - num - num3;
		int y = num4;
		Rectangle rectangle = new Rectangle(x, y, num, num2);
		// Pulse in 0..1 with a period of about 2.5 s (2π / 2.5); num6 then ranges over 0.15 to
		// 0.25.
		float num5 = (float)(Math.Sin(GetElapsedTime().TotalSeconds * 2.5) * 0.5 + 0.5);
		float num6 = 0.15f + num5 * 0.1f;
		// Layers are drawn from the largest rectangle inward so each smaller one paints over the
		// last: a faint gold halo 8 px out, a stronger one 4 px out, a purple border 2 px out,
		// then the dark body.
		Rectangle rectangle2 = rectangle;
		rectangle2.Inflate(8, 8);
		spriteBatch.Draw(pixelTexture, rectangle2, color3 * (num6 * 0.3f));
		Rectangle rectangle3 = rectangle;
		rectangle3.Inflate(4, 4);
		spriteBatch.Draw(pixelTexture, rectangle3, color3 * (num6 * 0.5f));
		Rectangle rectangle4 = rectangle;
		rectangle4.Inflate(2, 2);
		spriteBatch.Draw(pixelTexture, rectangle4, color2 * 0.7f);
		spriteBatch.Draw(pixelTexture, rectangle, color * 0.95f);
		Rectangle rectangle5 = new Rectangle(rectangle.X + 2, rectangle.Y + 2, rectangle.Width - 4, 2);
		spriteBatch.Draw(pixelTexture, rectangle5, color3 * 0.2f);
		int num7 = 12;
		int num8 = 2;
		// Each of the four corners gets a 12×2 horizontal bar and a 2×12 vertical bar, forming
		// gold brackets.
		spriteBatch.Draw(pixelTexture, new Rectangle(rectangle.X, rectangle.Y, num7, num8), color3 * 0.9f);
		spriteBatch.Draw(pixelTexture, new Rectangle(rectangle.X, rectangle.Y, num8, num7), color3 * 0.9f);
		spriteBatch.Draw(pixelTexture, new Rectangle(rectangle.Right - num7, rectangle.Y, num7, num8), color3 * 0.9f);
		spriteBatch.Draw(pixelTexture, new Rectangle(rectangle.Right - num8, rectangle.Y, num8, num7), color3 * 0.9f);
		spriteBatch.Draw(pixelTexture, new Rectangle(rectangle.X, rectangle.Bottom - num8, num7, num8), color3 * 0.9f);
		spriteBatch.Draw(pixelTexture, new Rectangle(rectangle.X, rectangle.Bottom - num7, num8, num7), color3 * 0.9f);
		spriteBatch.Draw(pixelTexture, new Rectangle(rectangle.Right - num7, rectangle.Bottom - num8, num7, num8), color3 * 0.9f);
		spriteBatch.Draw(pixelTexture, new Rectangle(rectangle.Right - num8, rectangle.Bottom - num7, num8, num7), color3 * 0.9f);
		int num9 = 32;
		int num10 = rectangle.X + 15;
		// Centres the 32 px icon vertically in the 70 px badge: (70 − 32) / 2 = 19 px below the
		// top.
		int num11 = rectangle.Y + (num2 - num9) / 2;
		Rectangle rectangle6 = new Rectangle(num10 - 4, num11 - 4, num9 + 8, num9 + 8);
		spriteBatch.Draw(pixelTexture, rectangle6, color3 * (0.2f + num5 * 0.1f));
		// Without the sprite, a plain gold 24 px square stands in, inset 4 px inside the icon
		// area.
		if (textures.GetSprite40() != null)
		{
			spriteBatch.Draw(textures.GetSprite40(), new Rectangle(num10, num11, num9, num9), Color.White);
		}
		else
		{
			spriteBatch.Draw(pixelTexture, new Rectangle(num10 + 4, num11 + 4, num9 - 8, num9 - 8), color3);
		}
		string text = LocalPlayer.Gold.ToString(StringTable.DO());
		float num12 = 1.2f;
		Vector2 vector = Font.MeasureString(text) * num12;
		// The amount starts 15 px right of the icon, i.e. at badge X + 15 + 32 + 15 = X + 62.
		float num13 = num10 + num9 + 15;
		float num14 = rectangle.Y + (num2 - vector.Y) / 2f;
		// Three passes at the same scale: a black shadow offset 2 px, a purple echo offset 1 px,
		// then the gold text on top.
		spriteBatch.DrawString(Font, text, new Vector2(num13 + 2f, num14 + 2f), Color.Black * 0.6f, 0f, Vector2.Zero, num12, SpriteEffects.None, 0f);
		spriteBatch.DrawString(Font, text, new Vector2(num13 + 1f, num14 + 1f), color4 * 0.4f, 0f, Vector2.Zero, num12, SpriteEffects.None, 0f);
		spriteBatch.DrawString(Font, text, new Vector2(num13, num14), color3, 0f, Vector2.Zero, num12, SpriteEffects.None, 0f);
		string text2 = StringTable.Fr();
		float num15 = 0.6f;
		Vector2 vector2 = Font.MeasureString(text2) * num15;
		// The small label is centred over the amount's measured width and sits 2 px above it.
		float num16 = num13 + (vector.X - vector2.X) / 2f;
		float num17 = num14 - vector2.Y - 2f;
		spriteBatch.DrawString(Font, text2, new Vector2(num16, num17), (Color.Gray * 0.8f), 0f, Vector2.Zero, num15, SpriteEffects.None, 0f);
	}

	private void DrawMenuOverlay()
	{
		if (pixelTexture == null || Font == null)
		{
			return;
		}
		// Dims the whole screen to 55% black before drawing the panel.
		spriteBatch.Draw(pixelTexture, new Rectangle(0, 0, ScreenWidth, ScreenHeight), Color.Black * 0.55f);
		// Centres a fixed 620×250 panel; on a 1280×720 screen it starts at (330, 235).
		int x = (ScreenWidth - 620) / 2;
		int y = (ScreenHeight - 250) / 2;
		Rectangle rectangle = new Rectangle(x, y, 620, 250);
		Rectangle rectangle2 = rectangle;
		rectangle2.Inflate(8, 8);
		spriteBatch.Draw(pixelTexture, rectangle2, Color.Gold * 0.16f);
		Rectangle rectangle3 = rectangle;
		rectangle3.Inflate(2, 2);
		spriteBatch.Draw(pixelTexture, rectangle3, new Color(138, 43, 226) * 0.85f);
		spriteBatch.Draw(pixelTexture, rectangle, new Color(18, 12, 30) * 0.97f);
		string text = StringTable.FS();
		float num = 1.6f;
		Vector2 vector = Font.MeasureString(text) * num;
		Vector2 vector2 = new Vector2(rectangle.X + (rectangle.Width - vector.X) / 2f, rectangle.Y + 30);
		spriteBatch.DrawString(Font, text, vector2 + new Vector2(2f, 2f), Color.Black * 0.65f, 0f, Vector2.Zero, num, SpriteEffects.None, 0f);
		spriteBatch.DrawString(Font, text, vector2, Color.Gold, 0f, Vector2.Zero, num, SpriteEffects.None, 0f);
		// The body line depends on HasBoard(); in the board case the number 300 is joined between
		// two table strings.
		string text2 = ((!HasBoard()) ? StringTable.Fs() : (StringTable.FT() + 300 + StringTable.Ft()));
		string text3 = (HasBoard() ? StringTable.Fu() : StringTable.FU());
		string text4 = StringTable.FV();
		float num2 = 0.85f;
		Vector2 vector3 = Font.MeasureString(text2) * num2;
		Vector2 vector4 = Font.MeasureString(text3) * num2;
		// The footer uses a smaller 0.78 scale and is placed 38 px above the panel's bottom edge.
		Vector2 vector5 = Font.MeasureString(text4) * 0.78f;
		spriteBatch.DrawString(Font, text2, new Vector2(rectangle.X + (rectangle.Width - vector3.X) / 2f, rectangle.Y + 105), Color.White, 0f, Vector2.Zero, num2, SpriteEffects.None, 0f);
		spriteBatch.DrawString(Font, text3, new Vector2(rectangle.X + (rectangle.Width - vector4.X) / 2f, rectangle.Y + 138), Color.LightGoldenrodYellow, 0f, Vector2.Zero, num2, SpriteEffects.None, 0f);
		spriteBatch.DrawString(Font, text4, new Vector2(rectangle.X + (rectangle.Width - vector5.X) / 2f, (float)rectangle.Bottom - 38), Color.Gray, 0f, Vector2.Zero, 0.78f, SpriteEffects.None, 0f);
	}

	private void DrawBackdrop()
	{
		if (textures.GetTexture082() != null)
		{
			// Scale swings over 1.035 to 1.085 while the image sways by at most 1.2% of the width;
			// since each side overhangs by at least 1.75%, the screen edges are never exposed.
			float num = 1.06f + 0.025f * (float)Math.Sin(Time * 0.05f);
			float num2 = (float)Math.Sin(Time * 0.031f) * ScreenWidth * 0.012f;
			int num3 = (int)(ScreenWidth * num);
			int num4 = (int)(ScreenHeight * num);
			Rectangle destinationRectangle = new Rectangle((ScreenWidth - num3) / 2 + (int)num2, (ScreenHeight - num4) / 2, num3, num4);
			spriteBatch.Draw(textures.GetTexture082(), destinationRectangle, new Color(165, 150, 170));
		}
		// Darkens the top 35% of the screen with 24 strips; alpha falls with depth, e.g. 0.8 for
		// the first strip and 0.8 × 0.82 ≈ 0.66 for the second.
		float num5 = ScreenHeight * 0.35f;
		for (int i = 0; i < 24; i++)
		{
			float num6 = (1f - i / 24f) * 0.8f;
			num6 *= num6 * 0.9f + 0.1f;
			// The extra pixel of height covers gaps left by truncating strip positions to
			// integers.
			Rectangle destinationRectangle2 = new Rectangle(0, (int)(i * num5 / 24f), ScreenWidth, (int)(num5 / 24f) + 1);
			spriteBatch.Draw(pixelTexture, destinationRectangle2, new Color(4, 2, 10) * num6);
		}
		float num7 = ScreenHeight * 0.45f;
		// Same pulse formula as DrawLightPass uses for its bottom lights, so the glow and the
		// lights breathe together.
		float num8 = 0.85f + 0.15f * (float)Math.Sin(Time * 1.3f);
		for (int j = 0; j < 32; j++)
		{
			float num9 = j / 32f;
			float num10 = num9 * num9 * 0.75f * num8;
			// Strip j sits at H − 0.45H·(1 − j/32), so the 32 strips climb from 45% above the
			// bottom down to the bottom, with alpha growing as (j/32)² and colour lerping from
			// dark red to orange.
			int y = ScreenHeight - (int)(num7 * (1f - num9));
			Rectangle destinationRectangle3 = new Rectangle(0, y, ScreenWidth, (int)(num7 / 32f) + 2);
			Color color = Color.Lerp(new Color(28, 6, 14), new Color(140, 42, 12), num9);
			spriteBatch.Draw(pixelTexture, destinationRectangle3, color * num10);
		}
		// Side vignette: 14 columns across 14% of the width on each side, alpha (1 − k/14)² ×
		// 0.35, darkest (0.35) at the screen edge.
		int num11 = (int)(ScreenWidth * 0.14f);
		for (int k = 0; k < 14; k++)
		{
			float num12 = 1f - k / 14f;
			num12 = num12 * num12 * 0.35f;
			int num13 = num11 / 14 + 1;
			spriteBatch.Draw(pixelTexture, new Rectangle(k * (num11 / 14), 0, num13, ScreenHeight), Color.Black * num12);
			spriteBatch.Draw(pixelTexture, new Rectangle(ScreenWidth - k * (num11 / 14) - num13, 0, num13, ScreenHeight), Color.Black * num12);
		}
		float num14 = (float)Math.Sin(Time * 0.3f) * 22f;
		for (int l = 0; l < 5; l++)
		{
			// Five 90 px bands start at 62% height, 42 px apart; even and odd bands drift in
			// opposite directions by up to 22 px.
			float y2 = ScreenHeight * 0.62f + l * 42 + num14 * ((l % 2 == 0) ? 1 : (-1));
			Rectangle destinationRectangle4 = new Rectangle(0, (int)y2, ScreenWidth, 90);
			// The first two bands are purple and the rest orange, with alpha dropping from 0.035
			// to 0.015.
			Color color2 = ((l >= 2) ? new Color(220, 90, 30) : new Color(120, 70, 160));
			spriteBatch.Draw(pixelTexture, destinationRectangle4, color2 * (0.035f - l * 0.005f));
		}
		// A 6 px strip along the bottom edge pulses between 0.18 and 0.30 alpha.
		float num15 = 0.5f + 0.5f * (float)Math.Sin(Time * 2.2f);
		Rectangle destinationRectangle5 = new Rectangle(0, ScreenHeight - 6, ScreenWidth, 6);
		spriteBatch.Draw(pixelTexture, destinationRectangle5, new Color(255, 110, 30) * (0.18f + num15 * 0.12f));
	}

	private void DrawSparkles()
	{
		foreach (Spark item in PendingHeals)
		{
			// Size is width × height and height also acts as opacity; a halo four times the size
			// is drawn at 30% of that opacity, then a core of at least 1 px.
			float num = item.width * item.height;
			Vector2 anchor = item.Anchor;
			Rectangle destinationRectangle = new Rectangle((int)(anchor.X - num * 2f), (int)(anchor.Y - num * 2f), (int)(num * 4f), (int)(num * 4f));
			spriteBatch.Draw(pixelTexture, destinationRectangle, item.textColor * (item.height * 0.3f));
			Rectangle destinationRectangle2 = new Rectangle((int)(anchor.X - num / 2f), (int)(anchor.Y - num / 2f), (int)Math.Max(1f, num), (int)Math.Max(1f, num));
			spriteBatch.Draw(pixelTexture, destinationRectangle2, item.textColor * item.height);
			// Bright, large sparks also get a 1 px cross whose arm length is 3 × size × height;
			// for width 3 and height 0.8 that is 2.4 × 3 × 0.8 ≈ 5.8 px, truncated to 5.
			if (item.height > 0.7f && item.width > 2f)
			{
				float num2 = num * 3f * item.height;
				Rectangle destinationRectangle3 = new Rectangle((int)(anchor.X - num2 / 2f), (int)anchor.Y, (int)num2, 1);
				spriteBatch.Draw(pixelTexture, destinationRectangle3, item.textColor * (item.height * 0.5f));
				Rectangle destinationRectangle4 = new Rectangle((int)anchor.X, (int)(anchor.Y - num2 / 2f), 1, (int)num2);
				spriteBatch.Draw(pixelTexture, destinationRectangle4, item.textColor * (item.height * 0.5f));
			}
		}
	}

	private void DrawOrbs()
	{
		if (glowTexture == null)
		{
			return;
		}
		foreach (Particle item in Orbs)
		{
			Vector2 position = item.Position;
			// In this pass rotation is used as the radius and scaleY as the opacity.
			float radius = item.rotation;
			float alpha = item.scaleY;
			// Three concentric glows: 1.8× radius at 0.3 opacity, 1× at 0.45, then a white core at
			// 0.35× radius and 0.6 opacity.
			float num = radius * 1.8f;
			spriteBatch.Draw(glowTexture, new Rectangle((int)(position.X - num), (int)(position.Y - num), (int)(num * 2f), (int)(num * 2f)), item.tint * (alpha * 0.3f));
			spriteBatch.Draw(glowTexture, new Rectangle((int)(position.X - radius), (int)(position.Y - radius), (int)(radius * 2f), (int)(radius * 2f)), item.tint * (alpha * 0.45f));
			float num2 = radius * 0.35f;
			spriteBatch.Draw(glowTexture, new Rectangle((int)(position.X - num2), (int)(position.Y - num2), (int)(num2 * 2f), (int)(num2 * 2f)), Color.White * (alpha * 0.6f));
		}
	}

	private void DrawMotes()
	{
		string[] array = new string[6]
		{
			StringTable.cl(),
			StringTable.cl(),
			StringTable.cl(),
			StringTable.cl(),
			StringTable.cl(),
			StringTable.cl()
		};
		foreach (Ember item in Motes)
		{
			// Motes with zero or negative thickness are skipped; thickness is then used as
			// opacity.
			if (!(item.thickness <= 0f))
			{
				Vector2 center = item.Center;
				Rectangle destinationRectangle = new Rectangle((int)(center.X - item.sweep), (int)(center.Y - item.sweep), (int)(item.sweep * 2f), (int)(item.sweep * 2f));
				// Colour swings between purple and gold; segments shifts each mote's phase.
				// DrawLightPass uses the same formula so a mote's light matches its sprite.
				Color color = Color.Lerp(new Color(138, 43, 226), new Color(255, 215, 0), (float)Math.Sin(Time + item.segments) * 0.5f + 0.5f);
				if (glowTexture != null)
				{
					spriteBatch.Draw(glowTexture, destinationRectangle, color * (item.thickness * 0.35f));
				}
				float num = item.sweep * 0.3f;
				Rectangle destinationRectangle2 = new Rectangle((int)(center.X - num / 2f), (int)(center.Y - num / 2f), (int)num, (int)num);
				spriteBatch.Draw(pixelTexture, destinationRectangle2, color * item.thickness);
				float num2 = item.radius;
				float num3 = item.sweep * 0.4f;
				// Four dots at 90° steps, starting at the angle held in radius, placed 0.4 × sweep
				// from the centre.
				for (int i = 0; i < 4; i++)
				{
					float num4 = num2 + i * ((float)Math.PI / 2f);
					Vector2 vector = center + new Vector2((float)Math.Cos(num4) * num3, (float)Math.Sin(num4) * num3);
					Rectangle destinationRectangle3 = new Rectangle((int)(vector.X - 2f), (int)(vector.Y - 2f), 4, 4);
					spriteBatch.Draw(pixelTexture, destinationRectangle3, color * (item.thickness * 0.7f));
				}
			}
		}
	}

	private Rectangle GetLogoBounds()
	{
		if (logoTexture == null)
		{
			return Rectangle.Empty;
		}
		// Fits the logo inside 40% of the width and 20% of the height without enlarging past 1; a
		// 1000×400 logo on 1280×720 gets min(0.512, 0.36) = 0.36, i.e. 360×144.
		float num = Math.Min(1f, Math.Min(ScreenWidth * 0.4f / logoTexture.Width, ScreenHeight * 0.2f / logoTexture.Height));
		// Vertical bob of ±6 px. DrawLogo repeats this scale and position maths, so the two must
		// be changed together or the logo light and bloom will drift off the logo.
		float num2 = (float)Math.Sin(Time * 1.5f) * 6f;
		return new Rectangle((int)(ScreenWidth * 0.055f), (int)(ScreenHeight * 0.05f + num2), (int)(logoTexture.Width * num), (int)(logoTexture.Height * num));
	}

	private void DrawLightPass()
	{
		LightRenderer q = GetCamera();
		foreach (Particle item in Orbs)
		{
			// Flicker between 0.64 and 1.0, phase-shifted per orb by scaleX; the light radius is
			// nine times the orb's drawn radius.
			float num = 0.82f + 0.18f * (float)Math.Sin(Time * 5.1f + item.scaleX * 3f);
			q.AddLightDirect(item.Position, item.rotation * 9f, item.tint, item.scaleY * num);
		}
		foreach (Ember item2 in Motes)
		{
			if (!(item2.thickness <= 0f))
			{
				Color color = Color.Lerp(new Color(138, 43, 226), new Color(255, 215, 0), (float)Math.Sin(Time + item2.segments) * 0.5f + 0.5f);
				q.AddLightDirect(item2.Center, item2.sweep * 5f, color, item2.thickness * 0.5f);
			}
		}
		float num2 = 0.85f + 0.15f * (float)Math.Sin(Time * 1.3f);
		for (int i = 0; i < 4; i++)
		{
			// Four lights at 12.5%, 37.5%, 62.5% and 87.5% of the width, each swaying ±60 px,
			// placed 40 px below the screen so only their upper part reaches it.
			float num3 = ScreenWidth * (0.125f + 0.25f * i) + (float)Math.Sin(Time * 0.6f + i * 1.7f) * 60f;
			q.AddLightDirect(new Vector2(num3, ScreenHeight + 40), ScreenWidth * 0.33f, new Color(200, 70, 20), 0.5f * num2);
		}
		Rectangle rectangle = GetLogoBounds();
		// Rectangle.Empty from GetLogoBounds means there is no logo texture, so no logo light is
		// added.
		if (rectangle != Rectangle.Empty)
		{
			q.AddLightDirect(new Vector2(rectangle.Center.X, rectangle.Center.Y), rectangle.Width * 0.9f, new Color(255, 140, 50), 0.8f);
		}
		if (Embers != null)
		{
			foreach (HoverButton item3 in Embers)
			{
				// Light sits at the button's centre; at hover progress 0 the radius is 0.85× its
				// width and the intensity 0.28, at progress 1 they become 1.4× and 0.9.
				Vector2 position = new Vector2(item3.GetPosition().X + item3.width / 2f, item3.GetPosition().Y + item3.height / 2f);
				Color color2 = Color.Lerp(new Color(255, 150, 60), new Color(255, 210, 120), item3.GetHoverProgress());
				q.AddLightDirect(position, item3.width * (0.85f + 0.55f * item3.GetHoverProgress()), color2, 0.28f + 0.62f * item3.GetHoverProgress());
			}
		}
		MouseState current = ScaledMouse.GetScaledState();
		// A fixed 260 px purple light follows the scaled mouse position.
		q.AddLightDirect(new Vector2(current.X, current.Y), 260f, new Color(170, 110, 240), 0.5f);
		GetParticleSystem()?.RegisterLights(q);
	}

	private void DrawLogoBloom(SpriteBatch batch)
	{
		if (logoTexture == null)
		{
			return;
		}
		Rectangle rectangle = GetLogoBounds();
		if (!(rectangle == Rectangle.Empty))
		{
			// Every coordinate of the logo bounds is divided by four, mapping the logo into a
			// space a quarter as large on each axis.
			Rectangle rectangle2 = new Rectangle(rectangle.X / 4, rectangle.Y / 4, rectangle.Width / 4, rectangle.Height / 4);
			// Begins and ends its own additive batch, so the batch passed in must not already be
			// begun.
			batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp);
			batch.Draw(logoTexture, rectangle2, new Color(255, 120, 45) * 0.4f);
			batch.End();
		}
	}

	private void DrawLogo()
	{
		if (logoTexture == null)
		{
			return;
		}
		float num = Math.Min(1f, Math.Min(ScreenWidth * 0.4f / logoTexture.Width, ScreenHeight * 0.2f / logoTexture.Height));
		float num2 = (float)Math.Sin(Time * 1.5f) * 6f;
		Vector2 vector = new Vector2(logoTexture.Width, logoTexture.Height) * num;
		float num3 = ScreenWidth * 0.055f;
		float num4 = ScreenHeight * 0.05f;
		Vector2 position = new Vector2(num3, num4 + num2);
		// Without the shader, a fallback glow draws five enlarged copies from largest to smallest,
		// each step 2.8% bigger and shifted to stay centred; step 4 is 1.112× the scale at about
		// 0.046 alpha, step 0 is 1× at 0.11.
		if (glowEffect == null)
		{
			Color[] array = new Color[3]
			{
				new Color(170, 30, 18),
				new Color(255, 110, 40),
				new Color(255, 205, 95)
			};
			for (int num5 = 4; num5 >= 0; num5--)
			{
				float num6 = num * (1f + num5 * 0.028f);
				float num7 = 0.11f - num5 * 0.016f;
				Vector2 vector2 = new Vector2(logoTexture.Width, logoTexture.Height) * num6;
				Vector2 vector3 = new Vector2(num3 - (num6 - num) * logoTexture.Width / 2f, num4 + num2 - (num6 - num) * logoTexture.Height / 2f);
				Color color = array[num5 % array.Length];
				spriteBatch.Draw(logoTexture, new Rectangle((int)vector3.X, (int)vector3.Y, (int)vector2.X, (int)vector2.Y), color * num7);
			}
		}
		Rectangle rectangle = new Rectangle((int)position.X, (int)position.Y, (int)vector.X, (int)vector.Y);
		spriteBatch.Draw(logoTexture, rectangle, Color.White);
		if (glowEffect != null)
		{
			// The parameter is looked up by a table string and skipped if the effect lacks it;
			// Time is wrapped at 600.
			glowEffect.Parameters[StringTable.a()]?.SetValue(Time % 600f);
			// Ends the caller's batch and redraws the logo through the shader in immediate mode;
			// that batch has no transform matrix, so the UI scale is applied to the rectangle by
			// hand.
			spriteBatch.End();
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, glowEffect);
			float num8 = GetUiScale();
			Rectangle destinationRectangle = new Rectangle((int)(rectangle.X * num8), (int)(rectangle.Y * num8), (int)(rectangle.Width * num8), (int)(rectangle.Height * num8));
			spriteBatch.Draw(logoTexture, destinationRectangle, Color.White);
			spriteBatch.End();
			// Restarts deferred with the UI scale matrix, so after this call the caller's batch
			// runs with these settings instead of whatever it began with.
			spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GetUiScaleMatrix());
		}
		// About 12% of calls spawn one upward particle at a random point inside the logo, coloured
		// orange or pale gold with even odds.
		if (RandomExtensions.NextFloat(random, 0f, 1f) < 0.12f)
		{
			Vector2 position2 = position + new Vector2(random.Next(0, Math.Max(1, (int)vector.X)), random.Next(0, Math.Max(1, (int)vector.Y)));
			Color color2 = ((RandomExtensions.NextFloat(random, 0f, 1f) < 0.5f) ? new Color(255, 110, 40) : new Color(255, 205, 95));
			GetParticleSystem().SpawnUpwardParticles(position2, 1, color2 * 0.7f, 10f, 2.2f);
		}
	}
}
