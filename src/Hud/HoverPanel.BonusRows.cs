/*
 * Draws a hover panel of stat rows for the selected target and builds element-adjusted stat
 * snapshots for buildings. DrawPanel sums bonuses from the target's Effects2 list and turns them
 * into percentage texts. Each text is cached in a buffer whose tag is rebuilt only when TryUpdate
 * returns true. It then fills the shared rows list with (icon, label, value, colour, bonus)
 * tuples, pairs each row with a badge from secondaryItems by label prefix, and chooses one or two
 * columns before drawing text and badges. BuildStats starts from the active level's base values,
 * applies building modifiers and up to two element bonuses through ApplyElementBonus, and packs
 * the result into an ElementState.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EvvaBex;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Core;
using App.Rendering;
using App.Strings;

namespace Hud;

public partial class HoverPanel
{
	private void DrawPanel(SpriteBatch spriteBatch, Rectangle bounds, int top)
	{
		TextLayout layout = default(TextLayout);
		layout.Owner = this;
		ArtCatalog catalog = GameSession.GetInstance()?.textures;
		List<ItemDefinition> effects = target.Effects2;
		// These totals sum over every effect item; with an empty Effects2 list they all stay zero
		// and every bonus text below becomes null.
		double maxDamageTotal = 0.0;
		double valueTotal = 0.0;
		double rangeTotal = 0.0;
		double minDamageTotal = 0.0;
		int stackTotal = 0;
		foreach (ItemDefinition item in effects)
		{
			maxDamageTotal += item.MaxDamage;
			valueTotal += item.Value;
			// The checked block makes an overflowing stack sum throw OverflowException instead of
			// wrapping.
			stackTotal = checked(stackTotal + item.MaxStack);
			rangeTotal += item.Range;
			minDamageTotal += item.MinDamage;
		}
		// Effect totals are fractions scaled to percent: a summed MaxDamage of 0.25 gives 25.
		double maxDamagePercent = (float)maxDamageTotal * 100f;
		double valuePercent = (float)valueTotal * 100f;
		double stackBonus = stackTotal;
		double rangePercent = (float)rangeTotal * 100f;
		double minDamageBonus = (float)minDamageTotal;
		float armorRating = target.ArmorRating();
		float armorPercent = armorRating * 100f;
		// Each buffer's tag keeps the last formatted text and is rebuilt only when TryUpdate
		// returns true for the key it is given.
		if (goldTextBuffer.TryUpdate(target.ComputeSurvivability(), 0L))
		{
			goldTextBuffer.tag = target.ComputeSurvivability().ToString(StringTable.DO());
		}
		if (healthLabel.TryUpdate(target.Damage(), 0L))
		{
			healthLabel.tag = target.Damage().ToString(StringTable.DO());
		}
		if (critLabel.TryUpdate(FloatBits(target.AuraPower()), 0L))
		{
			critLabel.tag = $"{(target.AuraPower() * 100f).ToString(StringTable.DO())}{StringTable.Dq()}";
		}
		if (descriptionBuffer.TryUpdate(FloatBits(target.AttackInterval()), 0L))
		{
			descriptionBuffer.tag = TimeFormatter.FormatRate(target.AttackInterval());
		}
		if (armorLabel.TryUpdate(target.Attack(), 0L))
		{
			armorLabel.tag = target.Attack().ToString(StringTable.DO());
		}
		if (rangeLabel.TryUpdate(DoubleBits(rangePercent), 0L))
		{
			// A null tag means "no bonus", and the drawing loop skips the bonus text when it is
			// null.
			rangeLabel.tag = ((rangePercent > 0.0) ? $"{StringTable.BGf()}{rangePercent.ToString(StringTable.DQ())}{StringTable.aDZ()}" : null);
		}
		if (buttonBuffer.TryUpdate(DoubleBits(maxDamagePercent), 0L))
		{
			buttonBuffer.tag = ((maxDamagePercent > 0.0) ? $"{StringTable.BGf()}{maxDamagePercent.ToString(StringTable.DQ())}{StringTable.aDZ()}" : null);
		}
		if (labelBuffer.TryUpdate(DoubleBits(valuePercent), 0L))
		{
			labelBuffer.tag = ((valuePercent > 0.0) ? $"{StringTable.BGf()}{valuePercent.ToString(StringTable.DO())}{StringTable.aDZ()}" : null);
		}
		// The second key includes the attack interval because the shown rate difference depends on
		// both the bonus and the current interval.
		if (reachLabel.TryUpdate(DoubleBits(minDamageBonus), FloatBits(target.AttackInterval())))
		{
			// Shows how much the rate drops between the current interval and the interval
			// lengthened by minDamageBonus.
			reachLabel.tag = ((minDamageBonus > 0.0) ? $"{StringTable.BGf()}{(TimeFormatter.ToRate(target.AttackInterval()) - TimeFormatter.ToRate(target.AttackInterval() + (float)minDamageBonus)).ToString(StringTable.aHF())}{StringTable.BKa()}" : null);
		}
		if (detailBuffer.TryUpdate(DoubleBits(stackBonus), 0L))
		{
			detailBuffer.tag = ((stackBonus > 0.0) ? $"{StringTable.BGf()}{stackBonus.ToString(StringTable.DO())}{StringTable.cd()}" : null);
		}
		// rows is reused from call to call, so it is cleared before being refilled.
		layout.Entries = rows;
		layout.Entries.Clear();
		layout.Entries.Add((catalog?.GetSprite11(), StringTable.aEl(), goldTextBuffer.tag, new Color(80, 200, 120), rangeLabel.tag));
		// Falls back to Sprite10 when the target has no primary element or GetElementTexture
		// returns null.
		Texture2D elementIcon = ((target.PrimaryElement() != 0) ? (GetElementTexture(target.PrimaryElement()) ?? catalog?.GetSprite10()) : catalog?.GetSprite10());
		layout.Entries.Add((elementIcon, StringTable.BKB(), healthLabel.tag, new Color(231, 76, 60), buttonBuffer.tag));
		layout.Entries.Add((catalog?.GetSprite14(), StringTable.aEN(), critLabel.tag, new Color(255, 196, 0), labelBuffer.tag));
		// This row appears only when a badge whose name equals this key exists in secondaryItems.
		if (FindBadgeByKey(StringTable.aIg()) != null)
		{
			if (bonusBuffer.TryUpdate(FloatBits(target.AttackRange()), 0L))
			{
				bonusBuffer.tag = target.AttackRange().ToString(StringTable.DO());
			}
			if (hintBuffer.TryUpdate(target.EnhanceCount, 0L))
			{
				hintBuffer.tag = ((target.EnhanceCount > 0) ? $"{StringTable.gB()}{target.EnhanceCount}{StringTable.BGS()}" : null);
			}
			layout.Entries.Add((catalog?.GetSprite09(), StringTable.BKb(), bonusBuffer.tag, new Color(0, 200, 200), hintBuffer.tag));
		}
		if (costLabel.TryUpdate(target.Level2, 0L))
		{
			costLabel.tag = $"{target.Level2}";
		}
		layout.Entries.Add((catalog?.GetTexture472(), StringTable.BKC(), costLabel.tag, new Color(255, 215, 0), null));
		layout.Entries.Add((catalog?.GetSprite13(), StringTable.BKc(), descriptionBuffer.tag, new Color(120, 190, 255), reachLabel.tag));
		layout.Entries.Add((catalog?.GetSprite09(), StringTable.aEn(), armorLabel.tag, new Color(176, 190, 197), detailBuffer.tag));
		// Only Fire, Poison and Blood get a status row; any other element gives 0, so the row is
		// left out.
		float statusFactor = target.PrimaryElement() switch
		{
			ElementType.Fire => 0.15f, 
			ElementType.Poison => 0.1f, 
			ElementType.Blood => 0.5f, 
			_ => 0f, 
		};
		if (statusFactor > 0f)
		{
			// Fire with armorRating 0.2 and PoisonLevel 0.1 gives 0.15 × 1.3 × 100 = 19.5.
			float statusPercent = statusFactor * (1f + armorRating + target.Stats().PoisonLevel) * 100f;
			if (bonusLabel.TryUpdate(FloatBits(statusPercent), 0L))
			{
				bonusLabel.tag = $"{statusPercent.ToString(StringTable.DQ())}{StringTable.Dq()}";
			}
			if (auraLabel.TryUpdate(FloatBits(armorPercent), 0L))
			{
				auraLabel.tag = ((armorPercent > 0f) ? $"{StringTable.BGf()}{armorPercent.ToString(StringTable.DQ())}{StringTable.aDZ()}" : null);
			}
			layout.Entries.Add((catalog?.GetTexture50(), StringTable.BKD(), bonusLabel.tag, new Color(155, 89, 182), auraLabel.tag));
		}
		layout.Scale = 1f;
		ClearCardBounds();
		items2.Clear();
		bool hasBadges = false;
		// items2 runs parallel to layout.Entries by index, and the drawing loop reads items2[l] for row
		// l.
		for (int i = 0; i < layout.Entries.Count; i++)
		{
			MenuItem badge = FindBadgeByPrefix(layout.Entries[i].Item2);
			items2.Add(badge);
			hasBadges |= badge != null;
		}
		layout.Spacing = 0f;
		// Every badge is drawn with one shared width, the widest measured among all
		// secondaryItems, so badges line up across rows.
		if (hasBadges)
		{
			for (int j = 0; j < secondaryItems.Count; j++)
			{
				layout.Spacing = Math.Max(layout.Spacing, MeasureRowWidth(secondaryItems[j]));
			}
		}
		float widestEntry = 0f;
		for (int k = 0; k < layout.Entries.Count; k++)
		{
			widestEntry = Math.Max(widestEntry, MeasureEntryWidth(k, ref layout) + GetEntryPadding(k, ref layout));
		}
		// The 16 px is two 8 px side margins. With a width of 416, halfWidth is 200, and two
		// columns are used only if the widest entry is at most 192.
		float halfWidth = (bounds.Width - 16) / 2f;
		int columns = ((!(widestEntry <= halfWidth - 8f)) ? 1 : 2);
		// Rows fill the first column top to bottom, then the second. With 7 entries in 2 columns,
		// rowsPerColumn is 4, so entries 0–3 go left and 4–6 go right.
		int rowsPerColumn = (int)Math.Ceiling((float)layout.Entries.Count / (float)columns);
		float columnWidth = ((columns == 2) ? halfWidth : ((float)(bounds.Width - 16)));
		// Row height is capped at 40, and the divisor stays at least 1. With 120 px available and
		// 4 rows, rowHeight is 30.
		float rowHeight = Math.Min(40f, (float)(bounds.Bottom - top - 8) / (float)Math.Max(1, rowsPerColumn));
		// A rowHeight of 30 gives 24 px icons; the clamp keeps icons between 16 and 28 px.
		int iconSize = (int)MathHelper.Clamp(rowHeight - 6f, 16f, 28f);
		float elapsed = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
		for (int l = 0; l < layout.Entries.Count; l++)
		{
			int column = l / rowsPerColumn;
			int row = l % rowsPerColumn;
			float rowX = (float)bounds.X + 8f + (float)column * columnWidth;
			float rowY = top + (float)row * rowHeight;
			float available = columnWidth - 8f - GetEntryPadding(l, ref layout);
			float fit = 1f;
			float needed = MeasureEntryWidth(l, ref layout);
			// Text that is too wide shrinks to fit but never below 60% of its size, so very long
			// text can still overflow the column.
			if (needed > available)
			{
				fit = Math.Max(0.6f, available / needed);
			}
			float scale = layout.Scale * fit;
			var (icon, label, value, color, bonus) = layout.Entries[l];
			float textX = rowX;
			if (icon != null)
			{
				spriteBatch.Draw(icon, new Rectangle((int)rowX, (int)(rowY + (rowHeight - (float)iconSize) / 2f), iconSize, iconSize), Color.White);
				textX += (float)(iconSize + 6);
			}
			AddText(label, new Vector2(textX, rowY + rowHeight / 2f), color);
			float textY = rowY + (rowHeight - (float)font.LineSpacing * scale) / 2f;
			string labelText = label;
			// The pulse swings between 0.4 and 1.0, since the sine term ranges from −1 to 1.
			bool highlighted = highlightPrefix != null && label.StartsWith(highlightPrefix);
			float pulse = (highlighted ? (0.7f + 0.3f * (float)Math.Sin((float)GameSession.GetInstance().GetElapsedTime().TotalSeconds * 6f)) : 0f);
			float valueX = textX + font.MeasureString(labelText).X * scale;
			if (highlighted)
			{
				DrawOutlinedText(spriteBatch, labelText, new Vector2(textX, textY), color, color, scale, pulse);
				DrawOutlinedText(spriteBatch, value, new Vector2(valueX, textY), Color.White, color, scale, pulse);
			}
			else
			{
				// Each string is drawn twice: a 60% black copy offset by 1 px as a shadow, then
				// the coloured text on top.
				spriteBatch.DrawString(font, labelText, new Vector2(textX + 1f, textY + 1f), Color.Black * 0.6f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
				spriteBatch.DrawString(font, labelText, new Vector2(textX, textY), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
				spriteBatch.DrawString(font, value, new Vector2(valueX + 1f, textY + 1f), Color.Black * 0.6f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
				spriteBatch.DrawString(font, value, new Vector2(valueX, textY), Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			}
			if (bonus != null)
			{
				// The bonus starts 5 px after the end of the scaled value text.
				float bonusX = valueX + font.MeasureString(value).X * scale + 5f;
				spriteBatch.DrawString(font, bonus, new Vector2(bonusX + 1f, textY + 1f), Color.Black * 0.6f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
				spriteBatch.DrawString(font, bonus, new Vector2(bonusX, textY), Color.LightGreen, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			}
			MenuItem rowBadge = items2[l];
			if (rowBadge != null)
			{
				int badgeHeight = (int)MathHelper.Clamp(rowHeight - 4f, 18f, 26f);
				// The badge is right-aligned 10 px inside its column and sized by the shared width
				// layout.Spacing.
				Rectangle badgeBounds = new Rectangle((int)(rowX + columnWidth - 10f - layout.Spacing), (int)(rowY + (rowHeight - (float)badgeHeight) / 2f), (int)layout.Spacing, badgeHeight);
				// The badge's Bounds is rewritten each frame, so its position follows the current
				// layout.
				rowBadge.Bounds = badgeBounds;
				DrawBadge(spriteBatch, rowBadge, elapsed);
			}
		}
	}

	/// <summary>
	/// Returns the first item whose name matches the key exactly, or null if none does.
	/// </summary>
	private MenuItem FindBadgeByKey(string key)
	{
		for (int i = 0; i < secondaryItems.Count; i++)
		{
			if (secondaryItems[i].name == key)
			{
				return secondaryItems[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first item whose name is a prefix of text, in list order. Items with a null name
	/// are skipped, and an empty name matches any text.
	/// </summary>
	private MenuItem FindBadgeByPrefix(string text)
	{
		for (int i = 0; i < secondaryItems.Count; i++)
		{
			MenuItem badge = secondaryItems[i];
			if (badge.name != null && text.StartsWith(badge.name))
			{
				return badge;
			}
		}
		return null;
	}

	/// <summary>
	/// Measures at the same 0.72 text scale that DrawBadge uses. The caption width is added only
	/// when Level is positive, which is also the only case in which DrawBadge draws the caption.
	/// </summary>
	private float MeasureRowWidth(MenuItem item)
	{
		string text = item.subtitle ?? item.Label;
		float width = 19f + font.MeasureString(text).X * 0.72f;
		if (item.Level > 0)
		{
			width += 8f + font.MeasureString(item.Caption).X * 0.72f;
		}
		return width;
	}

	private void DrawBadge(SpriteBatch spriteBatch, MenuItem item, float time)
	{
		// Opacity works as a hover amount from 0 to 1. It grows the badge by up to 2 px per side
		// and brightens its frame and fill.
		Rectangle bounds = item.Bounds;
		float hover = item.Opacity;
		// A badge with no Callback is drawn as disabled, with a grey accent and lower alpha.
		bool enabled = item.Callback != null;
		// An item with Level() ≤ 0 always counts as affordable. Otherwise its caption turns red
		// when Gold is below the level.
		bool affordable = item.Level <= 0 || GameSession.GetInstance().LocalPlayer.Gold >= item.Level;
		Color accent = (enabled ? item.Tint : new Color(120, 130, 150));
		int grow = (int)(hover * 2f);
		Rectangle body = bounds;
		body.Inflate(grow, grow);
		Rectangle frame = body;
		frame.Inflate(1, 1);
		spriteBatch.Draw(pixel, frame, Color.Lerp(borderColor, accent, 0.35f + hover * 0.65f) * (enabled ? 0.9f : 0.5f));
		Color fill = Color.Lerp(new Color(20, 30, 52), accent * 0.5f, hover * 0.25f);
		spriteBatch.Draw(pixel, body, fill * (enabled ? 0.95f : 0.7f));
		// The shimmer runs only on enabled badges hovered less than half. Its intensity factor (1
		// − 2·hover) reaches zero at 0.5.
		if (enabled && hover < 0.5f)
		{
			// The phase repeats every 3.6 s and is offset by the badge's Y, so stacked badges
			// shimmer at different times. The shimmer shows during the first 30% of each cycle,
			// about 1.08 s.
			float phase = Fraction(time / 3.6f + (float)body.Y * 0.0037f);
			if (phase < 0.3f)
			{
				float progress = phase / 0.3f;
				float intensity = (float)Math.Sin(progress * Math.PI) * (1f - hover * 2f);
				int bandWidth = Math.Max(5, body.Width / 8);
				int slant = 2;
				int bands = 4;
				// Rounds up so the bands cover the full height. A 22 px body gives bandHeight 6,
				// with bands at offsets 0, 6, 12 and 18; the last one is clipped to 3 px.
				int bandHeight = (body.Height + bands - 1) / bands;
				// travel lets the slanted bands start fully left of the body and finish past its
				// right edge.
				int travel = body.Width + bandWidth + bands * slant + 4;
				int startX = body.X - bandWidth - 2 + (int)(progress * (float)travel);
				for (int i = 0; i < bands; i++)
				{
					int y = body.Y + i * bandHeight;
					int height = Math.Min(bandHeight, body.Bottom - 1 - y);
					if (height <= 0)
					{
						continue;
					}
					int x = startX - i * slant;
					// Bands are clipped to stay 1 px inside the body's left and right edges.
					int left = Math.Max(body.X + 1, x);
					int right = Math.Min(body.Right - 1, x + bandWidth);
					if (right > left)
					{
						spriteBatch.Draw(pixel, new Rectangle(left, y, right - left, height), Color.White * (0.09f * intensity));
						int coreLeft = Math.Max(body.X + 1, x + bandWidth / 2 - 1);
						int coreRight = Math.Min(body.Right - 1, x + bandWidth / 2 + 1);
						if (coreRight > coreLeft)
						{
							spriteBatch.Draw(pixel, new Rectangle(coreLeft, y, coreRight - coreLeft, height), Color.White * (0.1f * intensity));
						}
					}
				}
			}
		}
		spriteBatch.Draw(pixel, new Rectangle(body.X, body.Y, body.Width, body.Height / 2), Color.White * 0.05f);
		spriteBatch.Draw(pixel, new Rectangle(body.X, body.Y, body.Width, 1), Color.White * (0.16f + 0.12f * hover));
		spriteBatch.Draw(pixel, new Rectangle(body.X, body.Bottom - 2, body.Width, 2), Color.Black * 0.3f);
		spriteBatch.Draw(pixel, new Rectangle(body.X, body.Y, 3, body.Height), accent * (0.65f + hover * 0.35f));
		if (hover > 0.01f)
		{
			// The hover sweep crosses the body once every 1/0.6 ≈ 1.67 s, offset by the badge's X.
			float sweep = (time * 0.6f + (float)bounds.X * 0.013f) % 1f;
			int sweepX = body.X + (int)(sweep * (float)body.Width);
			spriteBatch.Draw(pixel, new Rectangle(sweepX, body.Y, Math.Max(2, body.Width / 10), body.Height), Color.White * (0.07f * hover));
		}
		string text = item.subtitle ?? item.Label;
		Vector2 textSize = font.MeasureString(text) * 0.72f;
		Vector2 position = new Vector2(body.X + 8, (float)body.Center.Y - textSize.Y / 2f);
		Color textColor = (enabled ? Color.Lerp(accent, Color.White, 0.55f) : new Color(160, 170, 185));
		spriteBatch.DrawString(font, text, position + Vector2.One, Color.Black * 0.6f, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
		spriteBatch.DrawString(font, text, position, textColor, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
		if (item.Level > 0)
		{
			string caption = item.Caption;
			Vector2 captionSize = font.MeasureString(caption) * 0.72f;
			Vector2 captionPosition = new Vector2((float)body.Right - 8f - captionSize.X, (float)body.Center.Y - captionSize.Y / 2f);
			// The caption turns red when the player can't afford the badge; otherwise it uses
			// highlightColor.
			Color captionColor = ((!affordable) ? new Color(235, 90, 90) : highlightColor);
			spriteBatch.DrawString(font, caption, captionPosition + Vector2.One, Color.Black * 0.6f, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
			spriteBatch.DrawString(font, caption, captionPosition, captionColor, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
		}
	}

	/// <summary>
	/// Returns the fractional part in [0, 1), wrapping negatives upward: −0.25 gives 0.75.
	/// </summary>
	private static float Fraction(float value)
	{
		return value - (float)Math.Floor(value);
	}

	private ElementState BuildStats(Building building)
	{
		EnemySpawner level = GameSession.GetInstance()?.ActiveLevel;
		// With no active level, the defaults are 10 health, 1 damage and a base range of 430.
		long baseHealth = ((level != null) ? Math.Max(10L, level.baseHealth) : 10);
		long baseDamage = ((level != null) ? Math.Max(1L, level.baseDamage) : 1);
		int baseRange = ((level != null) ? level.baseSpeed : 430);
		long health = EnemySpawner.SaturatingAdd(baseHealth, building.GetBaseDamage());
		long damage = EnemySpawner.SaturatingAdd(baseDamage, building.GetElementalDamage());
		// The base range is raised to at least 120, then scaled by the block percent: 430 with 20%
		// gives 516.
		int range = (int)((float)Math.Max(120, baseRange) * (1f + building.GetBlockPercent() / 100f));
		long extra = ((level != null) ? level.extraDamage : 0L) + Math.Max(0L, building.GetHealingPower());
		float statBonus = ((level != null) ? ((float)level.ArmorBonus) : 0f) + building.GetRoundedStatPercent();
		float chance = ((level != null) ? level.ShieldBonus : 0f);
		int defense = building.GetRoundedDefensePercent();
		float interval = 1.5f;
		ApplyElementBonus(building.PrimaryElement(), ref health, ref damage, ref range, ref defense, ref chance, ref statBonus, ref interval);
		// The secondary bonus is applied only when it differs from the primary, so one element
		// never counts twice.
		if (building.SecondaryElement() != building.PrimaryElement())
		{
			ApplyElementBonus(building.SecondaryElement(), ref health, ref damage, ref range, ref defense, ref chance, ref statBonus, ref interval);
		}
		float rangePercent = building.GetRangePercent();
		// A positive range percent shortens the interval, with a floor of 0.4 s: 1.5 s at 50%
		// becomes 1.0 s.
		if (rangePercent > 0f)
		{
			interval = Math.Max(0.4f, interval / (1f + rangePercent / 100f));
		}
		// The local names differ from the fields they fill: health goes to BaseDamage, damage to
		// BonusDamage, extra to Cost, and so on.
		return new ElementState
		{
			BaseDamage = health,
			BonusDamage = damage,
			Range = range,
			Cost = extra,
			Armor = defense,
			Speed = interval,
			Slow = statBonus,
			Splash = chance,
			Chain = building.AuraPower(),
			HasPrimary = level?.ExplodeOnDeath ?? false,
			HasSecondary = level?.ForceElite ?? false,
			PrimaryElement = building.PrimaryElement(),
			SecondaryElement = building.SecondaryElement()
		};
	}

	/// <summary>
	/// Damage and health multipliers truncate toward zero and floor at 1. Fire turns 10 damage into
	/// 11, and Blood leaves 5 at 5 because 5.4 truncates. Elements not listed leave every value
	/// unchanged.
	/// </summary>
	private static void ApplyElementBonus(ElementType element, ref long health, ref long damage, ref int range, ref int defense, ref float chance, ref float statBonus, ref float interval)
	{
		switch (element)
		{
		case ElementType.Fire:
			damage = Math.Max(1L, (long)((double)damage * 1.1));
			break;
		case ElementType.Earth:
			health = Math.Max(1L, (long)((double)health * 1.15));
			break;
		case ElementType.Ice:
			// Ice shortens a 1.5 s interval to about 1.364 s and never goes below 0.4 s.
			interval = Math.Max(0.4f, interval / 1.1f);
			break;
		case ElementType.Lightning:
			range = (int)((float)range * 1.15f);
			break;
		case ElementType.Poison:
			damage = Math.Max(1L, (long)((double)damage * 1.15));
			break;
		case ElementType.Radiation:
			defense += 5;
			break;
		case ElementType.Energy:
			damage = Math.Max(1L, (long)((double)damage * 1.05));
			break;
		case ElementType.Ethereal:
			chance += 0.01f;
			break;
		case ElementType.Spirit:
			statBonus += 5f;
			break;
		case ElementType.Blood:
			damage = Math.Max(1L, (long)((double)damage * 1.08));
			break;
		case ElementType.Holy:
			damage = Math.Max(1L, (long)((double)damage * 1.05));
			health = Math.Max(1L, (long)((double)health * 1.05));
			break;
		case ElementType.Nature:
			health = Math.Max(1L, (long)((double)health * 1.05));
			break;
		}
	}
}
