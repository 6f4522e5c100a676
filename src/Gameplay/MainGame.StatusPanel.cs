/*
 * Draws the top-left status panel of the game screen each frame, or hands off to DrawInfoPanel
 * while units can be placed. DrawHud2 sizes the panel from a fixed stats block plus an optional
 * boss block, draws either a textured frame or a hand-built glowing border, then stacks a title,
 * icon rows, a notice and boss details downward with a single running cursorY. Most text is cached
 * in PositionedText labels alongside a remembered source value, so strings are rebuilt and
 * measured only when that value changes. The fields below hold that cache state between frames and
 * are only meaningful when DrawHud2 runs inside an open spriteBatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using EvvaBex.Bosses;
using Game;
using Game.Ui;
using Gameplay.Ui;
using Localization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay;

public partial class MainGame : Microsoft.Xna.Framework.Game
{
	private SpriteBatch spriteBatch;

	internal Texture2D PixelTexture;

	public SpriteFont Font;

	internal Atlas pixelTexture2;

	internal PlayerState Player;

	internal EnemySpawner Enemies;

	internal int currentStage;

	private float fadeTimer;

	public int ComboCount;

	internal int MinCombo;

	internal DifficultyProfile CurrentProfile;

	/// <summary>
	/// Rows for the current frame as icon, caption, value text, value colour and measured value
	/// size; cleared and refilled on every DrawHud2 pass, so it never carries rows over from a
	/// previous frame.
	/// </summary>
	private readonly List<(Texture2D iconTexture, string name, string value, Color valueColor, Vector2 valueSize)> Sprites;

	private PositionedText headerLabel;

	/// <summary>
	/// Despite its name, remembers the currentStage the header label was last built for.
	/// </summary>
	private int bestScore;

	private PositionedText coinLabel;

	/// <summary>
	/// Remembers Player.ltd for coinLabel; the other best* fields pair the same way with the label
	/// that follows their comparison in DrawHud2.
	/// </summary>
	private int bestLevel;

	private PositionedText hudLabel;

	private int bestWave;

	private int bestStreak;

	private PositionedText scoreLabel;

	private long bestTime;

	private PositionedText bestLabel;

	private long bestTicks;

	private PositionedText progressLabel;

	private float bestRatio;

	private PositionedText dateLabel;

	private int bestKills;

	private PositionedText footerLabel;

	private long bestSeed;

	private PositionedText messageLabel;

	/// <summary>
	/// Last profile string shown, compared by value so messageColor and messageLabel are recomputed
	/// only when the text changes.
	/// </summary>
	private string infoText;

	private Color messageColor;

	private int lastScore;

	private string notice;

	/// <summary>
	/// Holds the measured size of notice, not a screen position.
	/// </summary>
	private Vector2 noticePosition;

	/// <summary>
	/// Set once the boss heading has been measured into bannerPosition, which afterwards holds that
	/// size.
	/// </summary>
	private bool footerMeasured;

	private Vector2 bannerPosition;

	/// <summary>
	/// Starts at 0, so the bossTitle null check is what forces the first build of the boss title.
	/// </summary>
	private int lastBossType;

	private string bossTitle;

	private Vector2 bossTitleSize;

	private Color bossTitleColor;

	private readonly List<string> footerLines;

	private readonly List<int> footerHeights;

	/// <summary>
	/// Holds the last Health object whose caption and wrapped description were built, compared by
	/// reference.
	/// </summary>
	private object syncLock;

	private string footerText2;

	private int lastBossHealth;

	private int lastBossMax;

	private PositionedText bannerLabel;

	internal bool IsCharging;

	internal bool IsRetreating;

	/// <summary>
	/// Screen rectangle of the panel as last drawn; refreshed on every full pass of DrawHud2.
	/// </summary>
	private Rectangle hudBounds;

	/// <summary>
	/// Runs once per frame; everything is drawn top to bottom by advancing cursorY, so moving or
	/// resizing a block shifts everything under it.
	/// </summary>
	private void DrawHud2()
	{
		// When units can be placed, the info panel replaces this one entirely and none of the
		// caches below are touched.
		if (CanPlaceUnits())
		{
			DrawInfoPanel();
			return;
		}
		// Both are dereferenced throughout, so nothing is drawn until they exist.
		if (Enemies == null || Player == null)
		{
			return;
		}
		Color color = new Color(10, 16, 34);
		Color bgGlowIntense = new Color(64, 132, 222);
		Color borderColor = new Color(120, 205, 255);
		Color accentColor = new Color(90, 150, 220);
		int panelWidth = 300;
		int padding = 18;
		// Picks the first entry that is stunned and still has health; if none qualifies, the boss
		// section and its reserved height are dropped.
		Creature activeBuff = (from b in Enemies.J().Values
						  where b.IsStunned() && b.GetHealth() > 0
						  select b).FirstOrDefault();
		int statsHeight = 320;
		// Space is reserved up front because the panel is drawn before its content. Example: with
		// a boss, 320 + 180 + 18 * 2 = 536 pixels; without one, 356.
		int buffHeight = ((activeBuff != null) ? 180 : 0);
		int contentHeight = statsHeight + buffHeight + padding * 2;
		int panelHeight = contentHeight;
		int panelX = 20;
		int panelY = 20;
		Texture2D frameTexture = pixelTexture2?.ao();
		if (frameTexture != null)
		{
			// Grows the outer height so the inner rectangle, which removes 9.5% top and 9.5%
			// bottom, comes back to contentHeight. Example: 356 / 0.81 ≈ 439, and 439 - 0.19 * 439
			// ≈ 356.
			panelHeight = (int)((float)contentHeight / 0.80999994f);
			float aspectRatio = (float)frameTexture.Width / (float)frameTexture.Height;
			// Width follows the texture's aspect ratio, then is clamped to 300..400 so very tall
			// or wide frames cannot push the panel off its layout.
			panelWidth = Math.Clamp((int)((float)panelHeight * aspectRatio * 0.72f), 300, 400);
		}
		Rectangle panelRect = new Rectangle(panelX, panelY, panelWidth, panelHeight);
		hudBounds = panelRect;
		// With a frame, content is inset 13.5% from each side and 9.5% from the top; without one,
		// the whole panel is used and padding is applied later.
		Rectangle innerRect = ((frameTexture != null) ? new Rectangle((int)((float)panelRect.X + (float)panelWidth * 0.135f), (int)((float)panelRect.Y + (float)panelHeight * 0.095f), Math.Max(0, panelWidth - (int)((float)panelWidth * 0.135f * 2f)), Math.Max(0, panelHeight - (int)((float)panelHeight * 0.19f))) : panelRect);
		SetViewArea(panelRect);
		if (frameTexture != null)
		{
			// The frame is stretched to the panel, so its art scales with the computed size.
			spriteBatch.Draw(frameTexture, panelRect, Color.White);
		}
		else
		{
			// Sine over elapsed time mapped to 0..1, giving glowAlpha between 0.12 and 0.20.
			float pulse = (float)(Math.Sin(Elapsed().TotalSeconds * 2.0) * 0.5 + 0.5);
			float glowAlpha = 0.12f + pulse * 0.08f;
			Rectangle glowOuter = panelRect;
			glowOuter.Inflate(12, 12);
			// Four outward layers from 12 px to 2 px, each more opaque as it nears the edge.
			// Example at full pulse: 0.06, 0.10, 0.20, then a fixed 0.7 edge.
			spriteBatch.Draw(PixelTexture, glowOuter, bgGlowIntense * (glowAlpha * 0.3f));
			Rectangle glowMiddle = panelRect;
			glowMiddle.Inflate(8, 8);
			spriteBatch.Draw(PixelTexture, glowMiddle, bgGlowIntense * (glowAlpha * 0.5f));
			Rectangle glowInner = panelRect;
			glowInner.Inflate(4, 4);
			spriteBatch.Draw(PixelTexture, glowInner, bgGlowIntense * glowAlpha);
			Rectangle glowEdge = panelRect;
			glowEdge.Inflate(2, 2);
			spriteBatch.Draw(PixelTexture, glowEdge, bgGlowIntense * 0.7f);
			spriteBatch.Draw(PixelTexture, panelRect, color * 0.97f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.X + 2, panelRect.Y + 2, panelRect.Width - 4, 2), Color.White * 0.08f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.X + 2, panelRect.Y + 2, 2, panelRect.Height - 4), Color.White * 0.05f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.X + 1, panelRect.Y + 1, panelRect.Width - 2, 4), borderColor * 0.25f);
			int cornerLength = 16;
			int cornerThickness = 2;
			// Top corners only here; the bottom corners are drawn again after the content so they
			// sit above any row backgrounds.
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.X, panelRect.Y, cornerLength, cornerThickness), borderColor * 0.9f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.X, panelRect.Y, cornerThickness, cornerLength), borderColor * 0.9f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.X + cornerLength - 4, panelRect.Y + cornerThickness, 4, cornerThickness), borderColor * 0.6f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.X + cornerThickness, panelRect.Y + cornerLength - 4, cornerThickness, 4), borderColor * 0.6f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.Right - cornerLength, panelRect.Y, cornerLength, cornerThickness), borderColor * 0.9f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.Right - cornerThickness, panelRect.Y, cornerThickness, cornerLength), borderColor * 0.9f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.X, panelRect.Bottom - cornerThickness, cornerLength, cornerThickness), borderColor * 0.9f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.X, panelRect.Bottom - cornerLength, cornerThickness, cornerLength), borderColor * 0.9f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.Right - cornerLength, panelRect.Bottom - cornerThickness, cornerLength, cornerThickness), borderColor * 0.9f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.Right - cornerThickness, panelRect.Bottom - cornerLength, cornerThickness, cornerLength), borderColor * 0.9f);
		}
		// Frame mode takes the inset rectangle; fallback mode pads by 18 on every side.
		int left = ((frameTexture != null) ? innerRect.X : (panelX + padding));
		int cursorY = ((frameTexture != null) ? innerRect.Y : (panelY + padding));
		int width = ((frameTexture != null) ? innerRect.Width : (panelWidth - padding - padding));
		// Stats background extends 8 px left and right and 6 px above the text origin to give the
		// rows a margin.
		Rectangle statsRect = new Rectangle(left - 8, cursorY - 6, width + 16, statsHeight);
		spriteBatch.Draw(PixelTexture, statsRect, new Color(16, 24, 42) * 0.7f);
		Rectangle bounds = statsRect;
		bounds.Inflate(-1, -1);
		spriteBatch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Y, bounds.Width, 1), bgGlowIntense * 0.3f);
		spriteBatch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Bottom - 1, bounds.Width, 1), bgGlowIntense * 0.2f);
		// Rebuilds the header only when the stage changes or on the first pass while the label is
		// still empty.
		if (bestScore != currentStage || headerLabel.Text == null)
		{
			bestScore = currentStage;
			string titleText = LocalizedText.FH() + currentStage + LocalizedText.Fh();
			SetLabelText(ref headerLabel, titleText);
		}
		string title = headerLabel.Text;
		// The label's Offset is used as the measured title size for centring.
		Vector2 titleSize = headerLabel.Offset;
		float titleScale = 1f;
		float titleWidth = titleSize.X * titleScale;
		float centerX = (float)left + (float)width / 2f;
		Vector2 titlePosition = new Vector2(centerX - titleWidth / 2f, cursorY);
		// Each side rule fills half the free width minus 16 px of gap. Example: width 264 and
		// title 100 gives lineLength 66.
		int lineLength = (int)(((float)width - titleWidth) / 2f - 16f);
		int lineY = cursorY + (int)(titleSize.Y * titleScale / 2f);
		spriteBatch.Draw(PixelTexture, new Rectangle(left, lineY, lineLength, 2), borderColor * 0.4f);
		spriteBatch.Draw(PixelTexture, new Rectangle(left, lineY + 4, lineLength / 2, 1), borderColor * 0.2f);
		spriteBatch.Draw(PixelTexture, new Rectangle((int)(titlePosition.X + titleWidth + 8f), lineY, lineLength, 2), borderColor * 0.4f);
		spriteBatch.Draw(PixelTexture, new Rectangle((int)(titlePosition.X + titleWidth + 8f + (float)(lineLength / 2)), lineY + 4, lineLength / 2, 1), borderColor * 0.2f);
		// Three passes: offset dark shadow, a faint accent offset, then the main text on top.
		spriteBatch.DrawString(Font, title, titlePosition + new Vector2(2f, 2f), Color.Black * 0.6f, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
		spriteBatch.DrawString(Font, title, titlePosition + Vector2.One, accentColor * 0.5f, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
		spriteBatch.DrawString(Font, title, titlePosition, borderColor, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
		cursorY += (int)(titleSize.Y * titleScale) + 16;
		Vector2 iconSize = new Vector2(24f, 24f);
		float rowHeight = 30f;
		float scale = 0.9f;
		if (bestLevel != Player.ltd || coinLabel.Text == null)
		{
			bestLevel = Player.ltd;
			string goldText = Player.ltd.ToString(LocalizedText.DN()) ?? "";
			SetLabelText(ref coinLabel, goldText);
		}
		// -1 marks the state where only the count is shown, without the target, while charging in
		// a ready world and not retreating.
		int comboTarget = (IsWorldReady() && IsCharging && !IsRetreating) ? (-1) : MinCombo;
		// Both the count and the target mode are cached, so switching mode alone still rebuilds
		// the text.
		if (bestWave != ComboCount || bestStreak != comboTarget || hudLabel.Text == null)
		{
			bestWave = ComboCount;
			bestStreak = comboTarget;
			// The target part prints MinCombo, so a negative MinCombo also falls into the
			// count-only form.
			string comboText = ((comboTarget >= 0) ? (ComboCount + LocalizedText.cp() + MinCombo) : $"{ComboCount}");
			SetLabelText(ref hudLabel, comboText);
		}
		if (bestTime != Enemies.baseDamage || scoreLabel.Text == null)
		{
			bestTime = Enemies.baseDamage;
			string damageText = Enemies.baseDamage.ToString(LocalizedText.DN()) ?? "";
			SetLabelText(ref scoreLabel, damageText);
		}
		if (bestTicks != Enemies.baseSpeed || bestLabel.Text == null)
		{
			bestTicks = Enemies.baseSpeed;
			SetLabelText(ref bestLabel, $"{Enemies.baseSpeed}");
		}
		// Compared as floats, so any change in fadeTimer rebuilds the text, even if the formatted
		// string stays the same.
		if (bestRatio != fadeTimer || progressLabel.Text == null)
		{
			bestRatio = fadeTimer;
			string fadeText = fadeTimer.ToString(LocalizedText.FI()) + LocalizedText.Fi();
			SetLabelText(ref progressLabel, fadeText);
		}
		// faction is cached as its integer value; the rank text and the row colour both derive
		// from it.
		if (bestKills != (int)Enemies.faction || dateLabel.Text == null)
		{
			bestKills = (int)Enemies.faction;
			SetLabelText(ref dateLabel, RankLabel(Enemies.faction));
		}
		// Row order below is the on-screen order; the optional rows are appended after the fixed
		// ones.
		Sprites.Clear();
		Sprites.Add((pixelTexture2.Be(), LocalizedText.FC(), coinLabel.Text, new Color(255, 215, 0), coinLabel.Offset));
		Sprites.Add((pixelTexture2.aS(), LocalizedText.FJ(), hudLabel.Text, Color.White, hudLabel.Offset));
		Sprites.Add((pixelTexture2.bh(), LocalizedText.Fj(), scoreLabel.Text, new Color(100, 255, 100), scoreLabel.Offset));
		Sprites.Add((pixelTexture2.bH(), LocalizedText.Em(), bestLabel.Text, new Color(255, 120, 120), bestLabel.Offset));
		Sprites.Add((pixelTexture2.bI(), LocalizedText.FK(), progressLabel.Text, new Color(135, 206, 250), progressLabel.Offset));
		Sprites.Add((pixelTexture2.bg(), LocalizedText.Fk(), dateLabel.Text, Enemies.A(Enemies.faction), dateLabel.Offset));
		// The extra row appears only for a positive bonusHealth.
		if (Enemies.bonusHealth > 0)
		{
			if (bestSeed != Enemies.bonusHealth || footerLabel.Text == null)
			{
				bestSeed = Enemies.bonusHealth;
				// Diminishing percentage b / (b + 100). Example: 50 gives 50 / 150 * 100 ≈ 33.3,
				// 100 gives 50.
				float reductionPercent = (float)Enemies.bonusHealth / (float)(Enemies.bonusHealth + 100) * 100f;
				string healthText = Enemies.bonusHealth + LocalizedText.FL() + reductionPercent.ToString(LocalizedText.Dw()) + LocalizedText.Fl();
				SetLabelText(ref footerLabel, healthText);
			}
			Sprites.Add((pixelTexture2.aP(), LocalizedText.EM(), footerLabel.Text, Color.SandyBrown, footerLabel.Offset));
		}
		// The profile row appears only when there is no screen or the loading screen is showing,
		// and only with a profile set.
		if (HasNoScreen() || IsLoadingScreen())
		{
			if (CurrentProfile != null)
			{
				string profileText = CurrentProfile.A();
				if (infoText != profileText || messageLabel.Text == null)
				{
					infoText = profileText;
					// Colour comes from the first prefix that matches, checked in this order; text
					// matching none stays white.
					messageColor = (profileText.StartsWith(LocalizedText.FM()) ? Color.Gold : (profileText.StartsWith(LocalizedText.Fm()) ? Color.Crimson : (profileText.StartsWith(LocalizedText.FN()) ? Color.MediumPurple : (profileText.StartsWith(LocalizedText.Fn()) ? Color.Red : (profileText.StartsWith(LocalizedText.FO()) ? Color.Orange : (profileText.StartsWith(LocalizedText.Fo()) ? Color.LimeGreen : Color.White))))));
					SetLabelText(ref messageLabel, profileText);
				}
				Sprites.Add((pixelTexture2.bI(), LocalizedText.FP(), messageLabel.Text, messageColor, messageLabel.Offset));
			}
		}
		int rowIndex = 0;
		// Each row is rowHeight (30) tall; even rows get a faint stripe so alternate rows are easy
		// to follow.
		foreach (var (iconTexture, name, value, valueColor, valueSize) in Sprites)
		{
			Rectangle rowRect = new Rectangle(left - 4, cursorY - 2, width + 8, (int)rowHeight - 2);
			if (rowIndex % 2 == 0)
			{
				spriteBatch.Draw(PixelTexture, rowRect, Color.White * 0.03f);
			}
			// A row without an icon keeps its caption indent, so captions stay aligned.
			if (iconTexture != null)
			{
				Rectangle iconRect = new Rectangle(left - 2, cursorY - 2, (int)iconSize.X + 4, (int)iconSize.Y + 4);
				spriteBatch.Draw(PixelTexture, iconRect, valueColor * 0.15f);
				spriteBatch.Draw(iconTexture, new Rectangle(left, cursorY, (int)iconSize.X, (int)iconSize.Y), Color.White);
			}
			string label = name;
			Vector2 labelPosition = new Vector2((float)left + iconSize.X + 10f, cursorY + 2);
			spriteBatch.DrawString(Font, label, labelPosition, new Color(180, 180, 200), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			Vector2 scaledValueSize = valueSize * scale;
			// Values are right-aligned using the cached size scaled by 0.9. Example: width 264 and
			// a 40 px value place it at left + 264 - 36 - 8 = left + 220.
			Vector2 valuePosition = new Vector2((float)left + (float)width - scaledValueSize.X - 8f, cursorY + 2);
			spriteBatch.DrawString(Font, value, valuePosition + Vector2.One, Color.Black * 0.5f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			spriteBatch.DrawString(Font, value, valuePosition, valueColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			cursorY += (int)rowHeight;
			rowIndex++;
		}
		// The notice text and its measurement are refreshed only when faction changes.
		if (lastScore != (int)Enemies.faction)
		{
			lastScore = (int)Enemies.faction;
			notice = Enemies.a(Enemies.faction);
			noticePosition = ((!string.IsNullOrEmpty(notice)) ? Font.MeasureString(notice) : Vector2.Zero);
		}
		string noticeText = notice;
		// Skipped when empty or equal to the string from Fp(); otherwise drawn at 0.75 scale in a
		// tinted box with a left accent bar.
		if (!string.IsNullOrEmpty(noticeText) && noticeText != LocalizedText.Fp())
		{
			cursorY += 6;
			float noticeScale = 0.75f;
			Vector2 noticeSize = noticePosition * noticeScale;
			Rectangle noticeRect = new Rectangle(left - 4, cursorY - 4, width + 8, (int)noticeSize.Y + 10);
			spriteBatch.Draw(PixelTexture, noticeRect, accentColor * 0.1f);
			spriteBatch.Draw(PixelTexture, new Rectangle(noticeRect.X, noticeRect.Y, 3, noticeRect.Height), borderColor * 0.5f);
			spriteBatch.DrawString(Font, noticeText, new Vector2(left + 6, cursorY), Color.Goldenrod, 0f, Vector2.Zero, noticeScale, SpriteEffects.None, 0f);
			cursorY += (int)noticeSize.Y + 16;
		}
		// The boss block needs both a qualifying creature and a non-null Aura().
		if (activeBuff != null && activeBuff.Aura() != null)
		{
			cursorY += 10;

			Rectangle buffLineRect = new Rectangle(left, cursorY, width, 2);
			spriteBatch.Draw(PixelTexture, buffLineRect, borderColor * 0.3f);
			cursorY += 12;

			string buffName = LocalizedText.FQ();
			float buffNameScale = 0.9f;
			if (!footerMeasured)
			{
				bannerPosition = Font.MeasureString(buffName);
				footerMeasured = true;
			}

			Vector2 buffNameSize = bannerPosition * buffNameScale;
			float buffNameX = left + (width - buffNameSize.X) / 2f;
			spriteBatch.DrawString(Font, buffName, new Vector2(buffNameX + 1f, cursorY + 1), Color.Black * 0.5f, 0f, Vector2.Zero, buffNameScale, SpriteEffects.None, 0f);
			spriteBatch.DrawString(Font, buffName, new Vector2(buffNameX, cursorY), Color.OrangeRed, 0f, Vector2.Zero, buffNameScale, SpriteEffects.None, 0f);
			cursorY += (int)buffNameSize.Y + 8;

			string bossName;
			// Resolved every frame but only stored into bossTitle when the kind changes below.
			switch (activeBuff.BossKind())
			{
				case BossType.Golem:
					bossName = LocalizedText.Fq();
					break;
				case BossType.Crystal:
					bossName = LocalizedText.FR();
					break;
				case BossType.Stone:
					bossName = LocalizedText.Fr();
					break;
				case BossType.Tree:
					bossName = LocalizedText.FS();
					break;
				default:
					bossName = LocalizedText.Fs();
					break;
			}

			// Name, colour and measured size are cached together, so they stay consistent with one
			// another.
			if (lastBossType != (int)activeBuff.BossKind() || bossTitle == null)
			{
				lastBossType = (int)activeBuff.BossKind();
				bossTitle = bossName;

				switch (activeBuff.BossKind())
				{
					case BossType.Golem:
						bossTitleColor = new Color(255, 180, 80);
						break;
					case BossType.Crystal:
						bossTitleColor = new Color(180, 100, 255);
						break;
					case BossType.Stone:
						bossTitleColor = new Color(160, 160, 160);
						break;
					case BossType.Tree:
						bossTitleColor = new Color(34, 180, 34);
						break;
					default:
						bossTitleColor = Color.White;
						break;
				}

				bossTitleSize = Font.MeasureString(bossTitle);
			}

			string bossText = bossTitle;
			Color bossColor = bossTitleColor;
			float bossScale = 0.85f;

			Vector2 bossNameSize = bossTitleSize * bossScale;

			spriteBatch.DrawString(Font, bossText, new Vector2(left, cursorY), bossColor, 0f, Vector2.Zero, bossScale, SpriteEffects.None, 0f);
			cursorY += (int)bossNameSize.Y + 4;

			Health buff = activeBuff.Aura().C();
			if (buff != null)
			{
				Rectangle buffBackgroundRect = new Rectangle(left - 4, cursorY - 2, width + 8, 24);
				spriteBatch.Draw(PixelTexture, buffBackgroundRect, buff.C() * 0.15f);
				spriteBatch.Draw(PixelTexture, new Rectangle(buffBackgroundRect.X, buffBackgroundRect.Y, 3, buffBackgroundRect.Height), buff.C() * 0.6f);

				// Reference comparison: a different Health object rebuilds the caption and rewraps
				// the description at width - 8 and scale 0.6.
				if (syncLock != buff)
				{
					syncLock = buff;
					footerText2 = LocalizedText.FT() + buff.A();

					WrapText(buff.a(), width - 8, 0.6f);
				}

				string buffNameText = footerText2;
				float buffNameTextScale = 0.75f;
				spriteBatch.DrawString(Font, buffNameText, new Vector2(left + 6, cursorY + 2), buff.C(), 0f, Vector2.Zero, buffNameTextScale, SpriteEffects.None, 0f);

				cursorY += 28;

				int barWidth = width - 8;
				int barHeight = 12;
				Rectangle barBackground = new Rectangle(left, cursorY, barWidth, barHeight);
				spriteBatch.Draw(PixelTexture, barBackground, Color.Black * 0.6f);

				// Ratio drives both the bar width and its colour. Example: 30 of 60 gives 0.5, a
				// 128 px bar on a 256 px track, coloured halfway from blue to purple.
				float progressPercent = activeBuff.Aura().A() / activeBuff.Aura().pkk();
				int progressWidth = (int)(barWidth * progressPercent);
				Rectangle progressBar = new Rectangle(left, cursorY, progressWidth, barHeight);

				Color progressColor = Color.Lerp(new Color(50, 100, 200), new Color(150, 50, 255), progressPercent);
				spriteBatch.Draw(PixelTexture, progressBar, progressColor);

				// Truncated to whole numbers, so the label text changes at most once per whole
				// unit.
				int currentSeconds = (int)activeBuff.Aura().A();
				int totalSeconds = (int)activeBuff.Aura().pkk();

				if (lastBossHealth != currentSeconds || lastBossMax != totalSeconds || bannerLabel.Text == null)
				{
					lastBossHealth = currentSeconds;
					lastBossMax = totalSeconds;
					SetLabelText(ref bannerLabel, $"{currentSeconds}{LocalizedText.cp()}{totalSeconds}");
				}

				string timeText = bannerLabel.Text;
				float timeScale = 0.6f;
				Vector2 timeSize = bannerLabel.Offset * timeScale;
				// Centres the text inside the bar using the cached size at 0.6 scale.
				Vector2 timePosition = new Vector2(left + (barWidth - timeSize.X) / 2f, cursorY + (barHeight - timeSize.Y) / 2f);

				spriteBatch.DrawString(Font, timeText, timePosition, Color.White, 0f, Vector2.Zero, timeScale, SpriteEffects.None, 0f);
				cursorY += barHeight + 8;

				if (!string.IsNullOrEmpty(buff.a()))
				{
					float descScale = 0.6f;
					// footerLines and footerHeights are walked in step, so they must hold the same
					// number of entries.
					for (int i = 0; i < footerLines.Count; i++)
					{
						spriteBatch.DrawString(Font, footerLines[i], new Vector2(left, cursorY), Color.LightGray * 0.9f, 0f, Vector2.Zero, descScale, SpriteEffects.None, 0f);
						cursorY += footerHeights[i];
					}
				}
			}
		}
		// Bottom corner accents of the fallback border, drawn last so they stay on top of the
		// content.
		if (frameTexture == null)
		{
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.X, panelRect.Bottom - 2, 16, 2), borderColor * 0.8f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.X, panelRect.Bottom - 16, 2, 16), borderColor * 0.8f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.Right - 16, panelRect.Bottom - 2, 16, 2), borderColor * 0.8f);
			spriteBatch.Draw(PixelTexture, new Rectangle(panelRect.Right - 2, panelRect.Bottom - 16, 2, 16), borderColor * 0.8f);
		}
	}

	[DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
	private static extern bool SystemParametersInfo(int p0, int p1, ref WorkAreaRect p2, int p3);

	private void Unload()
	{
	}

	private void Activate()
	{
	}
}
