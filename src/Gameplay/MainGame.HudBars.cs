/*
 * Draws the bottom HUD: an item hotbar, an animated charge bar with pips, and an ability bar with
 * a hover tooltip. It also answers cursor hit tests and picks cast sounds. DrawHotbar rebuilds
 * slotRects and barBounds on every call, so IsOverHudPanel and GetHotbarItemAt report what the
 * last drawn frame showed. DrawChargeBar keeps last frame's charge count, maximum, clock and
 * animation levels in fields, and compares each frame against them to start flashes. It also uses
 * these fields to time fades. GetCastSound checks spell names first and only then falls back to
 * the element or a random default sound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EvvaBex;
using EvvaBex.Interfaces;
using EvvaBex.Settings;
using Game.Ui;
using Boss;
namespace Gameplay;
public partial class MainGame : Microsoft.Xna.Framework.Game
{
	/// <summary>
	/// Win32 SystemParametersInfo binding. The rectangle goes by reference so the native call can
	/// fill it in, and the Bool marshaling maps the Win32 BOOL result.
	/// </summary>
	[DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
	[return: MarshalAs(UnmanagedType.Bool)]
	private static extern bool SystemParametersInfo(int uAction, int uParam, ref WorkAreaRect lpvParam, int fuWinIni);

	/// <summary>True if a screen-space point is over the hotbar panel or the hero selection screen.</summary>
	internal bool IsOverHudPanel(Point cursor)
	{
		// barBounds is reset to Empty whenever the hotbar is not drawn, so in that case only the
		// selection screen can claim the point.
		if (!(barBounds != Rectangle.Empty && barBounds.Contains(cursor)))
		{
			// A null actionTimer counts as not over the panel.
			HeroSelectScreen? screen = actionTimer;
			return screen != null && screen.ContainsPoint(cursor);
		}
		return true;
	}

	/// <summary>Item under a screen-space point across the hotbar slots and the hero selection screen.</summary>
	internal global::f.Item GetHotbarItemAt(Point cursor)
	{
		// slotRects holds only filled slots (see DrawHotbar), so empty slots never match, and the
		// first slot containing the point wins.
		foreach (var (slot, item) in slotRects)
		{
			if (item != null && slot.Contains(cursor))
			{
				return item;
			}
		}
		HeroSelectScreen? screen = actionTimer;
		return screen?.GetItemAt(cursor);
	}

	/// <summary>
	/// Lays out slotCount squares of slotSize - 12 pixels with 8 pixel gaps, starting at (left,
	/// top). It fills slotRects for later hit tests and draws the tooltip of the hovered item last.
	/// </summary>
	private void DrawHotbar(int left, int top, int slotSize)
	{
		// Clearing happens before the early return so that hit tests report nothing while the bar
		// is hidden.
		slotRects.Clear();
		barBounds = Rectangle.Empty;
		// The bar is drawn only while IsInteractionLocked() returns true and a living Hero exists.
		if (!IsInteractionLocked() || Hero == null || Hero.IsDead())
		{
			return;
		}
		int slotCount = Hero.MaxItemSlots();
		int innerSize = slotSize - 12;
		// The bar adds a 6 pixel margin on each side. Example: slotSize 60 and 4 slots give inner
		// 48 and width 4*48 + 3*8 + 12 = 228 from left - 6, so the last slot ends at left + 216
		// with 6 pixels to spare.
		barBounds = new Rectangle(left - 6, top - 6, slotCount * innerSize + (slotCount - 1) * 8 + 12, innerSize + 12);
		MouseState mouseState = MouseInput.A();
		Texture2D pixel = pixelTexture2.A();
		spriteBatch.Draw(pixel, barBounds, new Color(11, 16, 30) * 0.85f);
		string title = Localization.LocalizedText.Kb();
		Vector2 titleSize = Font.MeasureString(title) * 0.6f;
		// The title sits just above the bar: its top is barBounds.Y minus the scaled text height
		// minus 2.
		spriteBatch.DrawString(Font, title, new Vector2(barBounds.X + 4, (float)barBounds.Y - titleSize.Y - 2f), new Color(200, 190, 230), 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
		GlowHighlighter.ExtendDirty(barBounds);
		// The glow pass runs only when Hero.Allies has entries and DrawBackdrop returns true, and
		// EndBatch closes it. Each slot's glow index is 24 + i.
		if (Hero.Allies.Count > 0 && GlowHighlighter.DrawBackdrop(spriteBatch, (float)Elapsed().TotalSeconds, default(Rectangle)))
		{
			for (int i = 0; i < slotCount && i < Hero.Allies.Count; i++)
			{
				global::f.Item item = Hero.Allies[i];
				if (item != null)
				{
					GlowHighlighter.DrawGlow(spriteBatch, new Rectangle(left + i * (innerSize + 8), top, innerSize, innerSize), GetRarityColor(item.C()), GetRarityGlow(item.C()), 24 + i);
				}
			}
			GlowHighlighter.EndBatch(spriteBatch);
		}
		global::f.Item hoveredItem = null;
		Rectangle hoveredRect = Rectangle.Empty;
		for (int j = 0; j < slotCount; j++)
		{
			Rectangle slotRect = new Rectangle(left + j * (innerSize + 8), top, innerSize, innerSize);
			// MaxItemSlots may exceed Hero.Allies.Count; the extra slots are drawn as empty.
			global::f.Item slotItem = ((j < Hero.Allies.Count) ? Hero.Allies[j] : null);
			bool hovered = slotRect.Contains(mouseState.Position);
			Color borderColor = ((slotItem != null) ? GetRarityColor(slotItem.C()) : new Color(70, 80, 105));
			spriteBatch.Draw(pixel, slotRect, new Color(18, 24, 44) * 0.95f);
			// A hovered slot gets a 2 pixel border instead of 1, drawn as four edge strips inside
			// the slot.
			int border = (hovered ? 2 : 1);
			spriteBatch.Draw(pixel, new Rectangle(slotRect.X, slotRect.Y, slotRect.Width, border), borderColor);
			spriteBatch.Draw(pixel, new Rectangle(slotRect.X, slotRect.Bottom - border, slotRect.Width, border), borderColor);
			spriteBatch.Draw(pixel, new Rectangle(slotRect.X, slotRect.Y, border, slotRect.Height), borderColor);
			spriteBatch.Draw(pixel, new Rectangle(slotRect.Right - border, slotRect.Y, border, slotRect.Height), borderColor);
			if (slotItem != null)
			{
				if (slotItem.A() != null)
				{
					spriteBatch.Draw(slotItem.A(), new Rectangle(slotRect.X + 4, slotRect.Y + 4, slotRect.Width - 8, slotRect.Height - 8), Color.White);
				}
				// A gold marker goes in the top-left corner of any item whose g() is non-empty.
				if (!string.IsNullOrEmpty(slotItem.g()))
				{
					spriteBatch.DrawString(Font, Localization.LocalizedText.Ds(), new Vector2(slotRect.X + 3, slotRect.Y + 1), Color.Gold, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
				}
				slotRects.Add((slotRect, slotItem));
				if (hovered)
				{
					hoveredItem = slotItem;
					hoveredRect = slotRect;
				}
			}
			else if (hovered)
			{
				// An empty hovered slot shows a grey hint centered in the slot.
				string hint = Localization.LocalizedText.KC();
				Vector2 hintSize = Font.MeasureString(hint) * 0.55f;
				spriteBatch.DrawString(Font, hint, new Vector2((float)slotRect.X + ((float)innerSize - hintSize.X) / 2f, (float)slotRect.Y + ((float)innerSize - hintSize.Y) / 2f), Color.Gray, 0f, Vector2.Zero, 0.55f, SpriteEffects.None, 0f);
			}
		}
		// The tooltip is drawn after the loop so it lies over every slot.
		if (hoveredItem != null)
		{
			CameraController?.A(spriteBatch, hoveredRect, (Gameplay.Ui.Item)hoveredItem, 1f);
		}
	}

	/// <summary>
	/// Glow strength rises with rarity; any value not listed gets 0.3.
	/// </summary>
	private static float GetRarityGlow(rarity value)
	{
		return value switch
		{
			rarity.RARE => 0.48f, 
			rarity.MYTHIC => 0.6f, 
			rarity.LEGENDARY => 0.74f, 
			rarity.GODLY => 0.9f, 
			rarity.CURSED => 0.9f, 
			_ => 0.3f, 
		};
	}

	/// <summary>
	/// Border colour per rarity; any value not listed is white. Empty slots use their own grey
	/// instead.
	/// </summary>
	private static Color GetRarityColor(rarity value)
	{
		return value switch
		{
			rarity.RARE => Color.DeepSkyBlue, 
			rarity.MYTHIC => Color.MediumPurple, 
			rarity.LEGENDARY => Color.Orange, 
			rarity.GODLY => Color.Crimson, 
			rarity.CURSED => Color.DarkOrchid, 
			_ => Color.White, 
		};
	}

	/// <summary>
	/// Draws a 300 by 12 pixel bar centred on centerX with layered glows, a fill that tracks the
	/// recharge, and flashes when a charge is spent or the last one returns. It also draws a label
	/// with the Dash key and one pip per charge. context.Scale holds the bar's left x and
	/// context.Rotation its bottom y; the later positions build on both.
	/// </summary>
	private void DrawChargeBar(int centerX, int baseY)
	{
		DrawContext context = default;
		context.Owner = this;
		// Returning here skips updating lastInputTime, so the first frame afterwards is limited by
		// the 0.1 second clamp below.
		if (!IsInteractionLocked())
		{
			return;
		}
		double totalSeconds = Elapsed().TotalSeconds;
		// The frame delta is clamped to [0, 0.1] seconds, so a stall or a hidden period advances
		// the animations by at most 0.1 s.
		float deltaSeconds = (float)Math.Clamp(totalSeconds - lastInputTime, 0.0, 0.1);
		lastInputTime = totalSeconds;
		int maxCharges = Hero.ProjectileCount();
		int charges = Math.Clamp(Hero.SkillCap(), 0, maxCharges);
		// focusIndex and hoverIndex hold last frame's charges and maximum; a negative focusIndex
		// means there is no previous frame to compare. Example with a maximum of 3: going from 3
		// to 2 starts hitFlash, and going from 2 to 3 starts levelUpFlash.
		if (focusIndex >= 0 && maxCharges == hoverIndex)
		{
			if (charges < focusIndex)
			{
				hitFlash = 1f;
				levelUpFlash = 0f;
			}
			else if (charges > focusIndex && charges >= maxCharges)
			{
				levelUpFlash = 1f;
			}
		}
		focusIndex = charges;
		hoverIndex = maxCharges;
		bool recharging = charges < maxCharges;
		bool visible = recharging || levelUpFlash > 0f;
		// The panel fades in at 9 per second (full in about 0.11 s) and out at 3.5 per second
		// (about 0.29 s).
		panelProgress = MathHelper.Clamp(panelProgress + deltaSeconds * (visible ? 9f : (-3.5f)), 0f, 1f);
		// hitFlash dies out in about 0.22 s and levelUpFlash in about 0.67 s.
		hitFlash = Math.Max(0f, hitFlash - deltaSeconds * 4.5f);
		levelUpFlash = Math.Max(0f, levelUpFlash - deltaSeconds * 1.5f);
		if (panelProgress <= 0.01f)
		{
			return;
		}
		float remaining = Hero.ShieldAmount();
		// The fill is the part of the wait already elapsed. Example: remaining 0.5 of 2.0 gives
		// 0.75. The 0.01 floor guards against dividing by zero.
		float fill = (recharging ? MathHelper.Clamp(1f - remaining / Math.Max(0.01f, Hero.CritMultiplier()), 0f, 1f) : 1f);
		context.Texture = pixelTexture2.A();
		bool reducedMotion = SettingsManager.Current.ReducedMotion;
		// Quadratic ease-out: a progress of 0.5 becomes 0.75.
		float ease = 1f - (1f - panelProgress) * (1f - panelProgress);
		float alpha = ease;
		float time = (float)totalSeconds;
		float pulse = 0.5f + 0.5f * MathF.Sin(time * 7f);
		float capWidth = 9f;
		// The shake reaches up to ±3 pixels, scales with hitFlash, and is off under reduced
		// motion.
		float shake = (reducedMotion ? 0f : (MathF.Sin(time * 95f) * 3f * hitFlash));
		// The bar (300) plus its cap (9) is centred, so the left edge sits at centerX - 154.5 plus
		// the shake.
		context.Scale = (float)centerX - (300f + capWidth) / 2f + shake;
		// The bar slides up 10 pixels while it fades in: at ease 0 it sits at baseY - 2, and at
		// ease 1 at baseY - 12.
		float barY = (float)(baseY - 12) + (1f - ease) * 10f;
		context.Rotation = barY + 12f;
		Color deepColor = new Color(92, 54, 214);
		Color mainColor = new Color(176, 112, 255);
		Color glowColor = new Color(130, 235, 255);
		Color fillColor = Color.Lerp(mainColor, glowColor, fill * fill * 0.6f);
		Color outerGlow = ScaleAlpha(mainColor, 0.1f * alpha * (0.6f + 0.4f * pulse));
		// The layers go from the outermost glow inward to the 300 by 12 track; each later draw
		// covers the one before.
		DrawGradientBar(-8f, 316f, barY - 7f, 26, outerGlow, outerGlow, ref context);
		Color innerGlow = ScaleAlpha(mainColor, 0.14f * alpha);
		DrawGradientBar(-4f, 308f, barY - 4f, 20, innerGlow, innerGlow, ref context);
		Color rim = Color.Lerp(mainColor, Color.White, 0.25f * pulse) * (0.95f * alpha);
		DrawGradientBar(-3f, 306f, barY - 3f, 18, rim, rim, ref context);
		DrawGradientBar(-2f, 304f, barY - 2f, 16, new Color(12, 9, 30) * alpha, new Color(6, 5, 16) * alpha, ref context);
		DrawGradientBar(0f, 300f, barY, 12, new Color(30, 22, 62) * alpha, new Color(14, 10, 34) * alpha, ref context);
		float fillWidth = 300f * fill;
		DrawGradientBar(0f, fillWidth, barY, 12, Color.Lerp(fillColor, Color.White, 0.4f) * alpha, Color.Lerp(deepColor, fillColor, 0.3f) * alpha, ref context);
		for (int i = 0; i < 3; i++)
		{
			// Three sheen bands start at 50%, 67% and 84% of the fill and all run to its end, so
			// the right end stacks the most brightness.
			float offset = fillWidth * (0.5f + 0.17f * (float)i);
			Color sheen = ScaleAlpha(glowColor, 0.16f * alpha);
			DrawGradientBar(offset, fillWidth - offset, barY, 12, sheen, sheen, ref context);
		}
		Color highlight = ScaleAlpha(Color.White, 0.25f * alpha);
		DrawGradientBar(0f, fillWidth, barY + 1f, 2, highlight, highlight, ref context);
		if (!reducedMotion && recharging)
		{
			// Stripes 22 pixels wide repeat every 96 pixels and scroll right at 150 px/s. They
			// start 22 pixels left of the scroll phase so each enters from the left edge, and they
			// are clipped to [0, fillWidth]. Example: at time 1 s the first stripe starts at 54 -
			// 22 = 32.
			for (float stripe = time * 150f % 96f - 22f; stripe < fillWidth; stripe += 96f)
			{
				float stripeStart = Math.Max(stripe, 0f);
				float stripeEnd = Math.Min(stripe + 22f, fillWidth);
				DrawGradientBar(stripeStart, stripeEnd - stripeStart, barY, 12, ScaleAlpha(Color.White, 0.22f * alpha), ScaleAlpha(Color.White, 0.04f * alpha), ref context);
			}
		}
		for (int j = 1; j < 6; j++)
		{
			// Five 2 pixel dividers at 50, 100, ..., 250 (each shifted left by 1 to centre it)
			// split the track into six parts.
			DrawGradientBar(300f * (float)j / 6f - 1f, 2f, barY, 12, Color.Black * (0.55f * alpha), Color.Black * (0.55f * alpha), ref context);
		}
		if (recharging && fillWidth > 1f)
		{
			Color tipGlow = ScaleAlpha(mainColor, 0.16f * alpha);
			DrawGradientBar(fillWidth - 20f, 36f, barY - 6f, 24, tipGlow, tipGlow, ref context);
			Color tipCore = ScaleAlpha(glowColor, 0.34f * alpha * (0.7f + 0.3f * pulse));
			DrawGradientBar(fillWidth - 9f, 16f, barY - 4f, 20, tipCore, tipCore, ref context);
			DrawGradientBar(fillWidth - 2f, 3f, barY - 2f, 16, Color.White * alpha, Color.White * alpha, ref context);
			if (!reducedMotion)
			{
				float sparkX = context.Scale + fillWidth + capWidth * 0.5f;
				float sparkY = barY + 6f;
				for (int k = 0; k < 7; k++)
				{
					// Each of the seven sparks loops its phase from 0 to 1 at 1.3 + 0.17k cycles
					// per second, offset by k * 0.371, so they are staggered.
					float phase = (float)((totalSeconds * (1.3 + 0.17 * (double)k) + (double)k * 0.371) % 1.0);
					// A fixed value in [0, 1) per spark, taken from the fractional part of a
					// scaled sine, so each spark keeps the same spread every frame.
					float jitter = MathF.Sin((float)k * 12.9898f) * 43758.547f;
					jitter -= MathF.Floor(jitter);
					// Sparks drift left from the fill tip and fan out vertically as their phase
					// grows; they shrink from 3 to 1 pixel and fade.
					Vector2 sparkPos = new Vector2(sparkX - phase * (26f + 30f * jitter), sparkY + (jitter - 0.5f) * 2f * (4f + phase * 16f));
					spriteBatch.Draw(context.Texture, sparkPos, null, ScaleAlpha(Color.Lerp(Color.White, mainColor, phase), (1f - phase) * 0.9f * alpha), 0f, new Vector2(0.5f), 3f - phase * 2f, SpriteEffects.None, 0f);
				}
			}
		}
		if (hitFlash > 0f)
		{
			Color drainFlash = ScaleAlpha(Color.White, 0.55f * hitFlash * alpha);
			// The drain flash width is 300 * hitFlash², so it shrinks faster than it fades.
			// Example: hitFlash 0.5 gives 75 pixels.
			DrawGradientBar(0f, 300f * hitFlash * hitFlash, barY, 12, drainFlash, drainFlash, ref context);
		}
		if (levelUpFlash > 0f)
		{
			Color fullFlash = ScaleAlpha(Color.White, 0.75f * levelUpFlash * alpha);
			DrawGradientBar(0f, 300f, barY, 12, fullFlash, fullFlash, ref context);
			// As levelUpFlash decays, the two 1 pixel ring lines spread up to 16 pixels outward.
			// The lower line is placed from the bar's bottom edge in context.Rotation.
			float spread = (1f - levelUpFlash) * 16f;
			Color ring = ScaleAlpha(glowColor, 0.8f * levelUpFlash * alpha);
			DrawGradientBar(-3f - spread, 306f + spread * 2f, barY - 3f - spread * 0.6f, 1, ring, ring, ref context);
			DrawGradientBar(-3f - spread, 306f + spread * 2f, context.Rotation + 2f + spread * 0.6f, 1, ring, ring, ref context);
		}
		float labelY = barY - 21f;
		float labelX = context.Scale + capWidth + 2f;
		Color labelColor = Color.Lerp(mainColor, Color.White, 0.55f) * alpha;
		// A black copy offset by one pixel is drawn first as a drop shadow.
		spriteBatch.DrawString(Font, Localization.LocalizedText.Ka(), new Vector2(labelX + 1f, labelY + 1f), Color.Black * (0.8f * alpha), 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
		spriteBatch.DrawString(Font, Localization.LocalizedText.Ka(), new Vector2(labelX, labelY), labelColor, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
		string keyLabel = HeroKeybinds.Label(HeroBindKind.Dash, 0);
		Vector2 keySize = Font.MeasureString(keyLabel) * 0.5f;
		// The key chip starts 8 pixels after the label's width at its 0.62 draw scale.
		float keyX = labelX + Font.MeasureString(Localization.LocalizedText.Ka()).X * 0.62f + 8f;
		Rectangle keyRect = new Rectangle((int)keyX, (int)labelY + 1, (int)keySize.X + 10, (int)keySize.Y + 2);
		spriteBatch.Draw(context.Texture, keyRect, new Color(20, 16, 44) * (0.9f * alpha));
		DrawBorder(keyRect, mainColor * (0.6f * alpha), 1);
		spriteBatch.DrawString(Font, keyLabel, new Vector2(keyRect.X + 5, keyRect.Y + 1), Color.White * (0.85f * alpha), 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
		float rightX = context.Scale + capWidth + 300f;
		if (recharging)
		{
			// helpLabels is indexed by the remaining time in tenths, rounded up and clamped to the
			// array. Example: 1.23 gives index 13.
			string secondsText = helpLabels[Math.Clamp((int)MathF.Ceiling(remaining * 10f), 0, helpLabels.Length - 1)];
			Vector2 secondsSize = Font.MeasureString(secondsText) * 0.62f;
			spriteBatch.DrawString(Font, secondsText, new Vector2(rightX - secondsSize.X + 1f, labelY + 1f), Color.Black * (0.8f * alpha), 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
			spriteBatch.DrawString(Font, secondsText, new Vector2(rightX - secondsSize.X, labelY), Color.White * alpha, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
		}
		else
		{
			// The ready text grows up to 1.3 times while levelUpFlash is active and moves up by
			// (scale - 0.62) * 12. At a full flash that is 0.806 and about 2.2 pixels.
			float readyScale = 0.62f * (1f + 0.3f * levelUpFlash);
			Vector2 readySize = Font.MeasureString(Localization.LocalizedText.KB()) * readyScale;
			Vector2 readyPos = new Vector2(rightX - readySize.X, labelY - (readyScale - 0.62f) * 12f);
			spriteBatch.DrawString(Font, Localization.LocalizedText.KB(), readyPos + Vector2.One, Color.Black * (0.8f * alpha), 0f, Vector2.Zero, readyScale, SpriteEffects.None, 0f);
			spriteBatch.DrawString(Font, Localization.LocalizedText.KB(), readyPos, Color.Lerp(glowColor, Color.White, levelUpFlash) * alpha, 0f, Vector2.Zero, readyScale, SpriteEffects.None, 0f);
		}
		// Pips appear only for more than one charge. They are 16 pixels apart right of the bar,
		// and each is a 1 pixel texture turned 45° and scaled into a diamond. The first charges
		// pips are filled and get an extra pulsing 15 pixel glow.
		if (maxCharges > 1)
		{
			for (int pip = 0; pip < maxCharges; pip++)
			{
				Vector2 pipPos = new Vector2(rightX + 16f + (float)pip * 16f, barY + 6f);
				bool filled = pip < charges;
				spriteBatch.Draw(context.Texture, pipPos, null, (filled ? Color.White : (mainColor * 0.7f)) * alpha, (float)Math.PI / 4f, new Vector2(0.5f), 10f, SpriteEffects.None, 0f);
				spriteBatch.Draw(context.Texture, pipPos, null, (filled ? glowColor : new Color(12, 9, 30)) * alpha, (float)Math.PI / 4f, new Vector2(0.5f), 7f, SpriteEffects.None, 0f);
				if (filled)
				{
					spriteBatch.Draw(context.Texture, pipPos, null, ScaleAlpha(glowColor, 0.3f * alpha * (0.6f + 0.4f * pulse)), (float)Math.PI / 4f, new Vector2(0.5f), 15f, SpriteEffects.None, 0f);
				}
			}
		}
	}

	/// <summary>
	/// Centres 44 pixel ability slots with 8 pixel gaps on centerX, with their bottoms on bottomY.
	/// Example: 3 abilities span 3*44 + 2*8 = 148 pixels, starting at centerX - 74.
	/// </summary>
	private void DrawAbilityBar(int centerX, int bottomY)
	{
		List<HeroAbility> abilities = Hero.AbilityList();
		if (abilities.Count == 0)
		{
			return;
		}
		int totalWidth = abilities.Count * 44 + (abilities.Count - 1) * 8;
		int startX = centerX - totalWidth / 2;
		int top = bottomY - 44;
		MouseState mouseState = MouseInput.A();
		Color accent = new Color(255, 220, 130);
		Texture2D pixel = pixelTexture2.A();
		HeroAbility hoveredAbility = null;
		Rectangle hoveredRect = Rectangle.Empty;
		for (int i = 0; i < abilities.Count; i++)
		{
			Rectangle slotRect = new Rectangle(startX + i * 52, top, 44, 44);
			bool hovered = slotRect.Contains(mouseState.Position);
			if (hovered)
			{
				hoveredAbility = abilities[i];
				hoveredRect = slotRect;
			}
			Rectangle haloRect = slotRect;
			haloRect.Inflate(hovered ? 4 : 2, hovered ? 4 : 2);
			// Each slot queues a glow with index 8 + i, brighter when hovered.
			GlowHighlighter.Queue(slotRect, accent, hovered ? 0.7f : 0.32f, 8 + i);
			spriteBatch.Draw(pixel, haloRect, accent * (hovered ? 0.45f : 0.18f));
			spriteBatch.Draw(pixel, slotRect, new Color(11, 16, 30) * 0.95f);
			int border = (hovered ? 2 : 1);
			Color borderColor = (hovered ? accent : (accent * 0.55f));
			spriteBatch.Draw(pixel, new Rectangle(slotRect.X, slotRect.Y, slotRect.Width, border), borderColor);
			spriteBatch.Draw(pixel, new Rectangle(slotRect.X, slotRect.Bottom - border, slotRect.Width, border), borderColor);
			spriteBatch.Draw(pixel, new Rectangle(slotRect.X, slotRect.Y, border, slotRect.Height), borderColor);
			spriteBatch.Draw(pixel, new Rectangle(slotRect.Right - border, slotRect.Y, border, slotRect.Height), borderColor);
			// The icon is looked up by the ability's jeg key; a missing or null texture leaves the
			// slot empty.
			if (pixelTexture2.bG().TryGetValue(abilities[i].jeg, out Texture2D icon) && icon != null)
			{
				spriteBatch.Draw(icon, new Rectangle(slotRect.X + 3, slotRect.Y + 3, slotRect.Width - 6, slotRect.Height - 6), Color.White);
			}
		}
		if (hoveredAbility == null)
		{
			return;
		}
		string[] lines = hoveredAbility.c();
		float lineScale = 0.85f;
		// The panel width is the widest of the title at 1.05 scale and each line at 0.85, plus 32
		// pixels of padding.
		float textWidth = Font.MeasureString(hoveredAbility.jeh).X * 1.05f;
		foreach (string line in lines)
		{
			textWidth = Math.Max(textWidth, Font.MeasureString(line).X * lineScale);
		}
		int panelWidth = (int)textWidth + 32;
		// Height is a 46 pixel header, the scaled line heights, and 12 pixels of bottom padding,
		// matching the layout from panel.Y + 40 below.
		int panelHeight = 46 + (int)(lines.Length * Font.LineSpacing * lineScale) + 12;
		// The panel is kept 8 pixels from both screen edges. Math.Clamp needs min ≤ max, which
		// holds only while panelWidth ≤ ScreenWidth - 16.
		int panelX = Math.Clamp(hoveredRect.Center.X - panelWidth / 2, 8, ScreenWidth - panelWidth - 8);
		int panelY = hoveredRect.Y - panelHeight - 10;
		Rectangle panel = new Rectangle(panelX, panelY, panelWidth, panelHeight);
		Rectangle panelHalo = panel;
		panelHalo.Inflate(5, 5);
		Color frameColor = new Color(64, 132, 222);
		spriteBatch.Draw(pixel, panelHalo, frameColor * 0.25f);
		spriteBatch.Draw(pixel, panel, new Color(11, 16, 30) * 0.96f);
		spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Y, panel.Width, 2), accent);
		spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Bottom - 1, panel.Width, 1), frameColor * 0.7f);
		spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Y, 1, panel.Height), frameColor * 0.7f);
		spriteBatch.Draw(pixel, new Rectangle(panel.Right - 1, panel.Y, 1, panel.Height), frameColor * 0.7f);
		Vector2 titlePos = new Vector2(panel.X + 16, panel.Y + 10);
		spriteBatch.DrawString(Font, hoveredAbility.jeh, titlePos + Vector2.One, Color.Black * 0.6f, 0f, Vector2.Zero, 1.05f, SpriteEffects.None, 0f);
		spriteBatch.DrawString(Font, hoveredAbility.jeh, titlePos, accent, 0f, Vector2.Zero, 1.05f, SpriteEffects.None, 0f);
		string hint = Localization.LocalizedText.Kc();
		Vector2 hintSize = Font.MeasureString(hint) * 0.65f;
		spriteBatch.DrawString(Font, hint, new Vector2(panel.Right - hintSize.X - 12f, panel.Y + 14), new Color(120, 205, 255) * 0.8f, 0f, Vector2.Zero, 0.65f, SpriteEffects.None, 0f);
		float lineY = panel.Y + 40;
		foreach (string line in lines)
		{
			spriteBatch.DrawString(Font, line, new Vector2(panel.X + 16, lineY), Color.LightGray, 0f, Vector2.Zero, lineScale, SpriteEffects.None, 0f);
			lineY += Font.LineSpacing * lineScale;
		}
	}

	/// <summary>
	/// Picks the cast sound for <paramref name="source"/>: a few named spells have their own sound, otherwise the
	/// element decides, and anything else gets a random sound from the default group.
	/// </summary>
	private SoundEffect GetCastSound(GameContext source)
	{
		SoundBank sounds = Hud;
		// A null source or name falls back to LocalizedText.t() before matching.
		string name = source?.myh;
		if (name == null)
		{
			name = Localization.LocalizedText.t();
		}
		// The checks run in order and the first match wins. A name containing both the bg() and
		// bf() texts therefore gets Effect29.
		if (name == Localization.LocalizedText.fe() || name == Localization.LocalizedText.eV())
		{
			return sounds.Effect15();
		}
		if (name == Localization.LocalizedText.KD())
		{
			return sounds.Effect28();
		}
		if (name.Contains(Localization.LocalizedText.bg()))
		{
			return sounds.Effect29();
		}
		if (name.Contains(Localization.LocalizedText.bf()) || name.Contains(Localization.LocalizedText.bG()))
		{
			return sounds.Effect30();
		}
		if (name.Contains(Localization.LocalizedText.Kd()))
		{
			return sounds.Effect31();
		}
		if (name == Localization.LocalizedText.KE() || name == Localization.LocalizedText.fc() || name == Localization.LocalizedText.Ke())
		{
			return sounds.Effect32();
		}
		if (name.Contains(Localization.LocalizedText.bj()) || name.Contains(Localization.LocalizedText.bo()))
		{
			return sounds.Effect33();
		}
		// The element decides only when no name rule matched; a null source becomes None and goes
		// to the default group.
		switch (source?.K() ?? ElementType.None)
		{
		case ElementType.Fire:
			return sounds.Effect29();
		case ElementType.Ice:
			return sounds.Effect30();
		case ElementType.Lightning:
			return sounds.Effect33();
		case ElementType.Blood:
			return sounds.Effect31();
		case ElementType.Holy:
			return sounds.Effect32();
		case ElementType.Ethereal:
			return sounds.Effect28();
		}
		SoundEffect[] group = sounds.EffectGroup14();
		// Picks one member of the default group uniformly at random.
		return group[Rng.Next(group.Length)];
	}
}
