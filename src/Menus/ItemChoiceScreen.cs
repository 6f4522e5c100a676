/*
 * Runs a modal three-step picker over the game: the player picks a consumable offer, then a godly
 * trait, then one of six confirm options, and the three picks are combined into one item given to
 * the local player. Open adds one owed choice and pauses the wave. Update advances the timers and
 * particles, tracks hover and turns a fresh left click into a Select call. Select walks the
 * stages, and after the last one it either starts the next owed choice or closes and unpauses.
 * Draw lays out the cards and stores their rectangles, which Update hit-tests on the following
 * frame, so hovering and clicking only work after at least one Draw.
 */
using System;
using System.Collections.Generic;
using App.Strings;
using Core;
using EvvaBex;
using Effects2;
using Hud;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Particle = Hud.Particle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Menus;

internal class ItemChoiceScreen
{
	/// <summary>
	/// Stages advance in this order, one click each; a click on Confirm grants the item and returns
	/// to Offer.
	/// </summary>
	private enum SelectionStage
	{
		Offer,
		Trait,
		Confirm
	}

	private readonly SpriteFont font;

	private readonly Texture2D pixel;

	private bool isActive;

	/// <summary>
	/// Number of choices still owed; each Open adds one and each finished Confirm removes one.
	/// </summary>
	private int pending;

	/// <summary>
	/// Highest pending count since the screen last closed, used for the "n of total" counter and
	/// the progress dots; for example, two Opens give pending 2 and total 2, and after one grant
	/// the counter reads 2 - 1 + 1 = 2 of 2.
	/// </summary>
	private int total;

	private SelectionStage stage;

	/// <summary>
	/// Index into ItemFactory.ConsumablePool picked at the Offer stage, kept until Confirm builds
	/// the item.
	/// </summary>
	private int selectedOffer;

	private ItemTrait selectedTrait;

	/// <summary>
	/// Runs from 0 to 1 and scales every alpha; at 2.5 per second the screen is fully shown after
	/// 0.4 s.
	/// </summary>
	private float fadeIn;

	private const float FadeSpeed = 2.5f;

	/// <summary>
	/// Seconds since the current stage's cards appeared, driving the staggered slide-in; it stops
	/// growing once it reaches 0.6.
	/// </summary>
	private float cardTimer;

	private const float CardAnimDuration = 0.6f;

	/// <summary>
	/// Seconds during which clicks are ignored: 0.8 on opening and 0.4 on each stage change; the
	/// footer shows the countdown.
	/// </summary>
	private float inputLock;

	private const float BackdropAlpha = 0.8f;

	private float particleTimer;

	private const float ParticleInterval = 0.035f;

	/// <summary>
	/// Title, description and accent of each card in the current stage, rebuilt by BuildCards.
	/// </summary>
	private readonly List<(string Title, string Desc, Color Accent)> cards = new List<(string, string, Color)>();

	private int hovered = -1;

	/// <summary>
	/// Per-card hover amount from 0 to 1, with a fixed eight slots shared with cardRects.
	/// </summary>
	private readonly float[] springs = new float[8];

	/// <summary>
	/// Written by Draw each frame and read by Update for hover tests, so hover always uses the
	/// previous frame's layout.
	/// </summary>
	private readonly Rectangle[] cardRects = new Rectangle[8];

	/// <summary>
	/// Description scale for the current frame, set by Draw before DrawCard reads it.
	/// </summary>
	private float textScale = 0.78f;

	private readonly List<Particle> particles = new List<Particle>();

	private readonly Random random = new Random();

	private readonly Color gold = new Color(255, 226, 150);

	private readonly Color goldDark = new Color(190, 140, 60);

	private readonly Color ink = new Color(24, 18, 10);

	private readonly Color cream = new Color(255, 250, 235);

	private const float TextScale = 0.78f;

	private const float FramedTextScale = 0.62f;

	private const float FrameAspect = 1.2f;

	private const float FrameInsetX = 0.105f;

	private const float FrameInsetY = 0.125f;

	private const float FrameInnerWidth = 0.79f;

	private const float FrameInnerHeight = 0.75f;

	/// <summary>
	/// Wrapped description lines, one list per card, in the same order as cards.
	/// </summary>
	private readonly List<List<string>> wrapCache = new List<List<string>>();

	/// <summary>
	/// The description strings each cache entry was built from, compared by reference to spot a
	/// rebuilt card list.
	/// </summary>
	private readonly List<string> wrapCacheSource = new List<string>();

	/// <summary>
	/// int.MinValue and NaN never match a real layout, so the first BuildWrapCache call always
	/// rebuilds.
	/// </summary>
	private int wrapCacheWidth = int.MinValue;

	private float wrapCacheScale = float.NaN;

	// Card accent palette (cycles per card)
	private static readonly Color[] Accents = new Color[5]
	{
		new Color(255, 200, 80),
		new Color(220, 60, 90),
		new Color(170, 120, 255),
		new Color(90, 220, 255),
		new Color(255, 130, 60)
	};

	/// <summary>
	/// Label and description pairs for the Confirm stage; the chosen index is also used to pick an
	/// entry from ItemFactory.BaseNames. Being static, the strings are read once when the type is
	/// first used.
	/// </summary>
	private static readonly (string, string)[] ConfirmOptions = new (string, string)[6]
	{
		(StringTable.ConsumableEquivalentLabel(), StringTable.TryItAgainLabel()),
		(StringTable.CashMonetaryLoyalty(), StringTable.LordChoiceGoldFixed()),
		(StringTable.EthanolMoneyLabel(), StringTable.LordChoiceGoldScaled()),
		(StringTable.MajordomoFamilyLabel(), StringTable.DamageTakenMultiplierExtraLabel()),
		(StringTable.FlensingGuardianLabel(), StringTable.DrainHpPerSecondLabel()),
		(StringTable.PariahLabel(), StringTable.LoseTalentEquivalentLabel())
	};

	public bool IsActive => this.isActive;

	public ItemChoiceScreen(SpriteFont font, Texture2D pixel)
	{
		this.font = font;
		this.pixel = pixel;
	}

	/// <summary>
	/// Can be called while already open: then it only raises pending and total, so the choice in
	/// progress keeps going.
	/// </summary>
	public void Open()
	{
		this.pending++;
		this.total = Math.Max(this.total, this.pending);
		if (!this.isActive)
		{
			this.isActive = true;
			this.fadeIn = 0f;
			this.cardTimer = 0f;
			this.inputLock = 0.8f;
			this.hovered = -1;
			this.particles.Clear();
			for (int i = 0; i < this.springs.Length; i++)
			{
				this.springs[i] = 0f;
			}
			this.stage = SelectionStage.Offer;
			this.selectedTrait = ItemTrait.None;
			this.BuildCards();
		}
		// The wave is paused on every call, and only unpaused when Select closes the screen.
		GameSession.GetInstance().IsWavePaused = true;
	}

	/// <summary>
	/// Fills cards from the source for the current stage. Accents cycle through the five colors by
	/// index, so a sixth card reuses the first color.
	/// </summary>
	private void BuildCards()
	{
		this.cards.Clear();
		List<(Func<Callback>, string, string)> pool;
		switch (this.stage)
		{
		case SelectionStage.Offer:
		{
			pool = ItemFactory.ConsumablePool;
			for (int k = 0; k < pool.Count; k++)
			{
				this.cards.Add((pool[k].Item2, pool[k].Item3, ItemChoiceScreen.Accents[k % ItemChoiceScreen.Accents.Length]));
			}
			break;
		}
		case SelectionStage.Trait:
		{
			for (int j = 0; j < TraitUtility.GetGodlyTraits().Count; j++)
			{
				ItemTrait itemTrait = TraitUtility.GetGodlyTraits()[j];
				string text = TraitUtility.GetTraitDescription(itemTrait);
				// Trait descriptions that begin with this prefix are shown without it.
				if (text.StartsWith(StringTable.PariahOptOutPrefix()))
				{
					text = text.Substring(StringTable.PariahOptOutPrefix().Length);
				}
				this.cards.Add((TraitUtility.GetTraitName(itemTrait), text, ItemChoiceScreen.Accents[j % ItemChoiceScreen.Accents.Length]));
			}
			break;
		}
		case SelectionStage.Confirm:
		{
			for (int i = 0; i < ItemChoiceScreen.ConfirmOptions.Length; i++)
			{
				this.cards.Add((ItemChoiceScreen.ConfirmOptions[i].Item1, ItemChoiceScreen.ConfirmOptions[i].Item2, ItemChoiceScreen.Accents[i % ItemChoiceScreen.Accents.Length]));
			}
			break;
		}
		}
	}

	/// <summary>
	/// Resets slide-in, hover and click lock for a new stage but keeps fadeIn and particles, so the
	/// backdrop does not flash between stages.
	/// </summary>
	private void RestartStage()
	{
		this.cardTimer = 0f;
		this.inputLock = 0.4f;
		this.hovered = -1;
		for (int i = 0; i < this.springs.Length; i++)
		{
			this.springs[i] = 0f;
		}
		this.BuildCards();
	}

	/// <summary>
	/// Closes at once and clears all progress; unlike the close path in Select, it leaves
	/// GameSession's IsWavePaused as it is.
	/// </summary>
	public void Reset()
	{
		this.isActive = false;
		this.pending = 0;
		this.total = 0;
		this.stage = SelectionStage.Offer;
		this.selectedTrait = ItemTrait.None;
		this.cards.Clear();
		this.particles.Clear();
	}

	public void Update(MouseState mouse, GameTime gameTime)
	{
		if (!this.isActive)
		{
			return;
		}
		float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
		if (this.cardTimer < 0.6f)
		{
			this.cardTimer += dt;
		}
		if (this.inputLock > 0f)
		{
			this.inputLock -= dt;
		}
		this.fadeIn = MathHelper.Clamp(this.fadeIn + 2.5f * dt, 0f, 1f);
		this.particleTimer += dt;
		// Spawns particles at a fixed rate independent of frame rate; a 0.1 s frame adds two and
		// carries the remaining 0.03 s to the next frame.
		while (this.particleTimer >= 0.035f)
		{
			this.particleTimer -= 0.035f;
			// Particles start 10 px below the bottom edge at a random x and rise at 50 to 140 px
			// per second.
			Vector2 position = new Vector2(this.random.Next(0, GameSession.GetScreenViewport().Width), GameSession.GetScreenViewport().Height + 10);
			Vector2 velocity = new Vector2(RandomExtensions.NextFloat(this.random, -20f, 20f), 0f - RandomExtensions.NextFloat(this.random, 50f, 140f));
			// About three in four particles are gold, the rest cream.
			Color color = ((!(this.random.NextDouble() > 0.75)) ? this.gold : this.cream);
			this.particles.Add(new Particle(position, this.random.Next(3, 10), RandomExtensions.NextFloat(this.random, 2.5f, 4.5f), velocity, color));
		}
		// Walks backwards so RemoveAt does not shift particles that have not been visited yet.
		for (int p = this.particles.Count - 1; p >= 0; p--)
		{
			this.particles[p].Advance(dt);
			if (this.particles[p].IsExpired)
			{
				this.particles.RemoveAt(p);
			}
		}
		int count = this.cards.Count;
		this.hovered = -1;
		// Springs rise at 4 per second and fall at 3, so a card lifts fully in 0.25 s and drops
		// back in about 0.33 s.
		for (int i = 0; i < count && i < this.cardRects.Length; i++)
		{
			if (this.cardRects[i].Contains(mouse.Position))
			{
				this.hovered = i;
				this.springs[i] = MathHelper.Clamp(this.springs[i] + dt * 4f, 0f, 1f);
			}
			else
			{
				this.springs[i] = MathHelper.Clamp(this.springs[i] - dt * 3f, 0f, 1f);
			}
		}
		// Only the press edge counts (pressed now, released last frame), so holding the button
		// does not select again.
		if (this.inputLock <= 0f && mouse.LeftButton == ButtonState.Pressed && GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released && this.hovered >= 0)
		{
			this.Select(this.hovered);
		}
	}

	private void Select(int index)
	{
		switch (this.stage)
		{
		case SelectionStage.Offer:
			this.selectedOffer = index;
			this.stage = SelectionStage.Trait;
			this.RestartStage();
			break;
		case SelectionStage.Trait:
		{
			// Card order matches GetGodlyTraits because BuildCards filled the Trait cards from the
			// same list in the same order.
			this.selectedTrait = TraitUtility.GetGodlyTraits()[index];
			this.stage = SelectionStage.Confirm;
			this.RestartStage();
			break;
		}
		case SelectionStage.Confirm:
		{
			(Func<Callback>, string, string) offer = ItemFactory.ConsumablePool[this.selectedOffer];
			// Combines all three picks: the stored offer index, the stored trait and the base name
			// for the confirm card clicked.
			ItemDefinition item = (ItemDefinition)ItemFactory.CreateItem(0, false, false, this.selectedOffer, this.selectedTrait, ItemFactory.BaseNames[index], null);
			GameSession.GetInstance().LocalPlayer.AddItem(item);
			GameSession.GetInstance().Messages.Add($"{StringTable.GrantedItemPrefix()}{item.Name}{StringTable.GrantedFromLabel()}{offer.Item2}{StringTable.GrantedTraitLabel()}{TraitUtility.GetTraitName(this.selectedTrait)}{StringTable.GrantedItemSuffix()}");
			// MessageTimes runs alongside Messages, so each new message gets a timer starting at
			// 0.
			GameSession.GetInstance().MessageTimes.Add(0f);
			this.pending--;
			this.stage = SelectionStage.Offer;
			this.selectedTrait = ItemTrait.None;
			// More choices are owed, so the Offer stage restarts without closing or fading out.
			if (this.pending > 0)
			{
				this.RestartStage();
				break;
			}
			this.isActive = false;
			this.total = 0;
			GameSession.GetInstance().IsWavePaused = false;
			break;
		}
		}
	}

	public void Draw(SpriteBatch spriteBatch, int width, int height)
	{
		if (!this.isActive)
		{
			return;
		}
		TimeSpan elapsed = GameSession.GetInstance().GetElapsedTime();
		float time = (float)elapsed.TotalSeconds;
		// Rebuilds an empty card list, which covers a Draw after cards were cleared.
		if (this.cards.Count == 0)
		{
			this.BuildCards();
		}
		int count = this.cards.Count;
		spriteBatch.Draw(this.pixel, new Rectangle(0, 0, width, height), Color.Black * (ItemChoiceScreen.BackdropAlpha * this.fadeIn));
		foreach (Particle particle in this.particles)
		{
			float particleAlpha = particle.RemainingFraction * this.fadeIn * 0.7f;
			// A soft halo 2 px larger on each side is drawn under each particle at 30% of its
			// alpha.
			Rectangle glowRect = new Rectangle((int)particle.Position.X - 2, (int)particle.Position.Y - 2, (int)particle.Size + 4, (int)particle.Size + 4);
			spriteBatch.Draw(this.pixel, glowRect, particle.Tint * (particleAlpha * 0.3f));
			spriteBatch.Draw(this.pixel, new Rectangle((int)particle.Position.X, (int)particle.Position.Y, (int)particle.Size, (int)particle.Size), particle.Tint * particleAlpha);
		}
		int centerX = width / 2;
		int rayHeight = 95;
		// Seven light beams spread around the center at (i - 3) × 5.5% of the width, each swaying
		// up to 30 px and growing wider with i.
		for (int i = 0; i < 7; i++)
		{
			float sway = (float)Math.Sin((double)(time * 0.8f + (float)i * 1.7f)) * 30f;
			float halfWidth = 2f + (float)i * 1.5f;
			float offset = (float)(i - 3) * ((float)width * 0.055f) + sway;
			Rectangle ray = new Rectangle((int)((float)centerX + offset - halfWidth), 0, (int)(halfWidth * 2f), rayHeight + 60);
			float shimmer = 0.5f + 0.5f * (float)Math.Sin(time * 1.5f + (float)i);
			spriteBatch.Draw(this.pixel, ray, this.gold * (0.05f * shimmer * this.fadeIn));
		}
		string label;
		switch (this.stage)
		{
		case SelectionStage.Trait:
			label = StringTable.PariahHeader();
			break;
		case SelectionStage.Confirm:
			label = StringTable.PariahOptOutHeader();
			break;
		default:
			label = StringTable.LordChoiceHeader();
			break;
		}
		string title = label;
		float titleScale = 2f;
		Vector2 titleSize = this.font.MeasureString(title) * titleScale;
		Vector2 titlePos = new Vector2(((float)width - titleSize.X) / 2f, 55f);
		for (int o = 3; o >= 1; o--)
		{
			Vector2 shadowOffset = new Vector2(o, o);
			spriteBatch.DrawString(this.font, title, titlePos - shadowOffset, this.goldDark * (0.18f * this.fadeIn), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
			spriteBatch.DrawString(this.font, title, titlePos + shadowOffset, this.goldDark * (0.18f * this.fadeIn), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
		}
		spriteBatch.DrawString(this.font, title, titlePos + new Vector2(3f, 3f), Color.Black * this.fadeIn, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
		spriteBatch.DrawString(this.font, title, titlePos, this.gold * this.fadeIn, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
		switch (this.stage)
		{
		case SelectionStage.Trait:
			label = StringTable.PariahSub();
			break;
		case SelectionStage.Confirm:
			label = StringTable.PariahOptOutSub();
			break;
		default:
			label = StringTable.ChooseNowSub();
			break;
		}
		string prompt = label;
		string counted;
		// A single choice shows a fixed suffix; several show the position, such as "2 of 3".
		if (this.total <= 1)
		{
			counted = prompt + StringTable.SelectColumnsInOrderSuffix();
		}
		else
		{
			counted = $"{prompt}{StringTable.ColumnSubSeparator()}{this.total - this.pending + 1}{StringTable.OfLabel()}{this.total}";
		}
		string subtitle = counted;
		float subScale = 1f;
		Vector2 subSize = this.font.MeasureString(subtitle) * subScale;
		Vector2 subPos = new Vector2(((float)width - subSize.X) / 2f, titlePos.Y + titleSize.Y + 8f);
		spriteBatch.DrawString(this.font, subtitle, subPos + new Vector2(2f, 2f), Color.Black * this.fadeIn, 0f, Vector2.Zero, subScale, SpriteEffects.None, 0f);
		spriteBatch.DrawString(this.font, subtitle, subPos, this.cream * (0.85f * this.fadeIn), 0f, Vector2.Zero, subScale, SpriteEffects.None, 0f);
		float headerBottom = subPos.Y + subSize.Y;
		// One dot per choice: the finished ones are gold, the current one pulses and the rest are
		// dark. With total 3 and pending 2, done is 1, so dot 0 is gold, dot 1 pulses and dot 2 is
		// dark.
		if (this.total > 1)
		{
			int dotSize = 12;
			int dotGap = 10;
			int dotsWidth = this.total * dotSize + (this.total - 1) * dotGap;
			int dotsX = (width - dotsWidth) / 2;
			int dotsY = (int)(subPos.Y + subSize.Y + 12f);
			int done = this.total - this.pending;
			for (int j = 0; j < this.total; j++)
			{
				Rectangle dot = new Rectangle(dotsX + j * (dotSize + dotGap), dotsY, dotSize, dotSize);
				Rectangle halo = dot;
				halo.Inflate(2, 2);
				spriteBatch.Draw(this.pixel, halo, this.goldDark * (0.7f * this.fadeIn));
				bool isCurrent = j == done;
				float pulse = ((!isCurrent) ? 1f : (0.6f + 0.4f * (float)Math.Sin(time * 5f)));
				spriteBatch.Draw(this.pixel, dot, ((j < done) ? this.gold : (isCurrent ? (this.gold * pulse) : this.ink)) * this.fadeIn);
			}
			headerBottom = dotsY + dotSize;
		}
		float dividerWidth = (float)width * 0.5f;
		spriteBatch.Draw(this.pixel, new Rectangle((int)(((float)width - dividerWidth) / 2f), (int)headerBottom + 14, (int)dividerWidth, 2), this.gold * (0.45f * this.fadeIn));
		int gap = 26;
		int sidePad = (int)((float)width * 0.04f);
		// Cards share the width left after 4% side padding and 26 px gaps; at width 1280 with five
		// cards this gives (1280 - 102 - 104) / 5 = 214 px.
		int cardWidth = (width - sidePad * 2 - gap * (count - 1)) / count;
		int cardHeight = (int)((float)height / 2.1f);
		// The frame texture is optional. Framed cards use a 1.2 width-to-height ratio, capped at
		// height / 2.1, and the frame is dropped when that leaves room for fewer than seven font
		// lines; for example, a 214 px card gives 178 px of height.
		Texture2D frame = GameSession.GetInstance().textures?.GetFallbackFrame(0);
		if (frame != null && frame.Height > 0)
		{
			int framedHeight = (int)((float)cardWidth / 1.2f);
			int maxHeight = (int)((float)height / 2.1f);
			if (framedHeight > maxHeight)
			{
				framedHeight = maxHeight;
			}
			int minHeight = (int)((float)this.font.LineSpacing * 7f);
			if (framedHeight >= minHeight)
			{
				cardHeight = framedHeight;
			}
			else
			{
				frame = null;
			}
		}
		int startX = (width - (cardWidth * count + gap * (count - 1))) / 2;
		int baseY = (height - cardHeight) / 2 + 45;
		// Text width for wrapping is 79% of the card minus 12 px when framed, or the card width
		// minus 28 px when plain.
		int maxInner = ((frame != null) ? ((int)((float)cardWidth * 0.79f) - 12) : (cardWidth - 28));
		this.textScale = ((frame != null) ? 0.62f : 0.78f);
		// Must come after the layout is known, because the wrap width and scale depend on whether
		// the frame is used.
		this.BuildWrapCache(maxInner, this.textScale);
		for (int k = 0; k < count; k++)
		{
			// Each card starts 0.1 s after the previous one and still finishes at 0.6 s; card 2 at
			// cardTimer 0.4 has progress (0.4 - 0.2) / 0.4 = 0.5.
			float stagger = (float)k * 0.1f;
			float progress = MathHelper.Clamp((this.cardTimer - stagger) / (0.6f - stagger), 0f, 1f);
			progress = EaseOutBack(progress);
			// Cards slide up from 110 px below; the ease overshoot briefly lifts them about 11 px
			// above their resting place.
			int yOffset = (int)((1f - progress) * 110f);
			float alpha = progress * this.fadeIn;
			float spring = this.springs[k];
			// A fully hovered card rises 14 px.
			Rectangle cardRect = new Rectangle(startX + k * (cardWidth + gap), baseY + yOffset - (int)(spring * 14f), cardWidth, cardHeight);
			this.cardRects[k] = cardRect;
			this.DrawCard(spriteBatch, cardRect, k, this.cards[k].Title, this.cards[k].Accent, k == this.hovered, spring, alpha, time, frame);
		}
		string footerText;
		if (this.inputLock > 0f)
		{
			footerText = $"{StringTable.InputLockSeconds()}{this.inputLock.ToString(StringTable.CountdownSecondsFormat())}{StringTable.SecSuffix()}";
		}
		else
		{
			footerText = StringTable.LevelUpFooterHint();
		}
		string footer = footerText;
		float footerScale = 0.9f;
		Vector2 footerSize = this.font.MeasureString(footer) * footerScale;
		Vector2 footerPos = new Vector2(((float)width - footerSize.X) / 2f, height - 70);
		spriteBatch.DrawString(this.font, footer, footerPos + new Vector2(2f, 2f), Color.Black * this.fadeIn, 0f, Vector2.Zero, footerScale, SpriteEffects.None, 0f);
		spriteBatch.DrawString(this.font, footer, footerPos, this.cream * (0.65f * this.fadeIn), 0f, Vector2.Zero, footerScale, SpriteEffects.None, 0f);
	}

	// Pre-wrap all card descriptions once so Draw doesn't allocate
	// List<string> every frame. Only rebuilds when inputs change.
	private void BuildWrapCache(int maxWidth, float scale)
	{
		// Rebuilds when the width, scale or card count changed, or when any description is a
		// different string object than the one cached.
		bool dirty = this.wrapCacheWidth != maxWidth || !this.wrapCacheScale.Equals(scale) || !(this.wrapCache.Count == this.cards.Count);
		if (!dirty)
		{
			for (int i = 0; i < this.cards.Count; i++)
			{
				if (!object.ReferenceEquals(this.wrapCacheSource[i], this.cards[i].Desc))
				{
					dirty = true;
					break;
				}
			}
		}
		if (!dirty)
		{
			return;
		}
		this.wrapCache.Clear();
		this.wrapCacheSource.Clear();
		for (int j = 0; j < this.cards.Count; j++)
		{
			string desc = this.cards[j].Desc;
			// Only the first character is upper-cased; the rest of the description is unchanged.
			string capitalized = ((!string.IsNullOrEmpty(desc)) ? (char.ToUpper(desc[0]) + desc.Substring(1)) : desc);
			string rendered = capitalized;
			this.wrapCache.Add(this.WrapText(rendered, scale, maxWidth));
			this.wrapCacheSource.Add(desc);
		}
		this.wrapCacheWidth = maxWidth;
		this.wrapCacheScale = scale;
	}

	private void DrawCard(SpriteBatch spriteBatch, Rectangle bounds, int index, string title, Color accent, bool hovered, float spring, float alpha, float time, Texture2D frame)
	{
		// When framed, the content area is the frame's inner window, inset 10.5% horizontally and
		// 12.5% vertically and covering 79% by 75% of the card.
		Rectangle inner = ((frame != null) ? new Rectangle(bounds.X + (int)((float)bounds.Width * 0.105f), bounds.Y + (int)((float)bounds.Height * 0.125f), (int)((float)bounds.Width * 0.79f), (int)((float)bounds.Height * 0.75f)) : bounds);
		if (frame != null)
		{
			float frameAlpha = 0.86f + 0.14f * spring;
			spriteBatch.Draw(frame, bounds, Color.White * (frameAlpha * alpha));
			spriteBatch.Draw(this.pixel, inner, accent * (0.05f + 0.05f * spring) * alpha);
		}
		else
		{
			// A glow that grows up to 12 px around plain cards appears only once hovering is
			// noticeable.
			if (spring > 0.01f)
			{
				int grow = (int)(12f * spring);
				Rectangle glowRect = bounds;
				glowRect.Inflate(grow, grow);
				spriteBatch.Draw(this.pixel, glowRect, accent * (0.3f * spring * alpha));
			}
			float pulse = 0.7f + 0.3f * (float)Math.Sin(time * 3f + (float)index);
			Color borderColor = (hovered ? accent : Color.Lerp(this.goldDark, this.gold, pulse * 0.5f));
			Rectangle border = bounds;
			border.Inflate(3, 3);
			spriteBatch.Draw(this.pixel, border, borderColor * (0.85f * alpha));
			spriteBatch.Draw(this.pixel, bounds, this.ink * alpha);
			spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / 3), accent * (0.07f * alpha));
			int armLength = 18;
			int thickness = 2;
			Color bracketColor = accent * (0.8f * alpha);
			spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Y, armLength, thickness), bracketColor);
			spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Y, thickness, armLength), bracketColor);
			spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - armLength, bounds.Y, armLength, thickness), bracketColor);
			spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, armLength), bracketColor);
			spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, armLength, thickness), bracketColor);
			spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Bottom - armLength, thickness, armLength), bracketColor);
			spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - armLength, bounds.Bottom - thickness, armLength, thickness), bracketColor);
			spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - thickness, bounds.Bottom - armLength, thickness, armLength), bracketColor);
		}
		// The medal mark is a tinted square behind rotated squares that spin together around the
		// diamond's center, each card offset in phase by its index.
		int markSize = ((frame != null) ? Math.Max(20, (int)((float)inner.Height * 0.16f)) : 46);
		int markY = ((frame != null) ? (inner.Y + 4) : (bounds.Y + 26));
		Rectangle medal = new Rectangle(bounds.Center.X - (markSize + 18) / 2, markY - 9, markSize + 18, markSize + 18);
		spriteBatch.Draw(this.pixel, medal, accent * (0.18f * alpha));
		Rectangle diamond = new Rectangle(bounds.Center.X - markSize / 2, markY, markSize, markSize);
		float rotation = time * 0.9f + (float)index;
		spriteBatch.Draw(this.pixel, new Rectangle(diamond.Center.X, diamond.Center.Y, markSize, markSize), null, accent * alpha, rotation, new Vector2(0.5f, 0.5f), SpriteEffects.None, 0f);
		spriteBatch.Draw(this.pixel, new Rectangle(diamond.Center.X, diamond.Center.Y, markSize - 14, markSize - 14), null, this.ink * alpha, rotation, new Vector2(0.5f, 0.5f), SpriteEffects.None, 0f);
		spriteBatch.Draw(this.pixel, new Rectangle(diamond.Center.X, diamond.Center.Y, 10, 10), null, this.cream * (0.9f * alpha), rotation, new Vector2(0.5f, 0.5f), SpriteEffects.None, 0f);
		int innerWidth = ((frame != null) ? inner.Width : bounds.Width) - 24;
		float titleScale = ((frame != null) ? 0.92f : 1.05f);
		Vector2 measured = this.font.MeasureString(title);
		// Long titles are scaled down to fit; a 300 px title at scale 1.05 in a 200 px area drops
		// to about 0.67.
		if (measured.X * titleScale > (float)innerWidth)
		{
			titleScale = (float)innerWidth / measured.X;
		}
		Vector2 titleSize = measured * titleScale;
		float titleY = ((frame != null) ? ((float)markY + (float)markSize + 4f) : ((float)bounds.Y + 96f));
		Vector2 titlePos = new Vector2((float)bounds.Center.X - titleSize.X / 2f, titleY);
		spriteBatch.DrawString(this.font, title, titlePos + new Vector2(2f, 2f), Color.Black * alpha, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
		spriteBatch.DrawString(this.font, title, titlePos, (hovered ? accent : this.cream) * alpha, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
		int ruleY = (int)(titlePos.Y + titleSize.Y + ((frame != null) ? 5 : 8));
		int ruleWidth = Math.Min((int)(titleSize.X * 0.85f), ((frame != null) ? inner.Width : bounds.Width) - 36);
		spriteBatch.Draw(this.pixel, new Rectangle(bounds.Center.X - ruleWidth / 2, ruleY, ruleWidth, 2), accent * (0.6f * alpha));
		float textTop;
		// Only plain cards in the Offer stage get the extra header line above the description.
		if (frame == null && this.stage == SelectionStage.Offer)
		{
			string offerLabel = StringTable.ChooseItemHeader();
			Vector2 labelSize = this.font.MeasureString(offerLabel) * 0.68f;
			Vector2 labelPos = new Vector2((float)bounds.Center.X - labelSize.X / 2f, ruleY + 10);
			spriteBatch.DrawString(this.font, offerLabel, labelPos, this.gold * (0.7f * alpha), 0f, Vector2.Zero, 0.68f, SpriteEffects.None, 0f);
			textTop = labelPos.Y + labelSize.Y + 12f;
		}
		else
		{
			textTop = ruleY + 6;
		}
		float descScale = this.textScale;
		int lineY = (int)textTop;
		// Null when the cache has fewer entries than cards, in which case no description is drawn.
		List<string> lines = ((index < this.wrapCache.Count) ? this.wrapCache[index] : null);
		int lineHeight = (int)((float)this.font.LineSpacing * descScale * 1.12f);
		int lineLimit = ((frame != null) ? (inner.Bottom - (int)((float)this.font.LineSpacing * 0.9f) - 2) : bounds.Bottom);
		// Stops before a line would cross lineLimit; framed cards reserve almost a line at the
		// bottom for the hover hint.
		for (int l = 0; lines != null && l < lines.Count && lineY + lineHeight <= lineLimit; l++)
		{
			string line = lines[l];
			Vector2 lineSize = this.font.MeasureString(line) * descScale;
			Vector2 linePos = new Vector2((float)bounds.Center.X - lineSize.X / 2f, lineY);
			spriteBatch.DrawString(this.font, line, linePos + new Vector2(1f, 1f), Color.Black * alpha, 0f, Vector2.Zero, descScale, SpriteEffects.None, 0f);
			spriteBatch.DrawString(this.font, line, linePos, Color.LightGray * alpha, 0f, Vector2.Zero, descScale, SpriteEffects.None, 0f);
			lineY += lineHeight;
		}
		// The hint shows only once clicks are accepted, matching the inputLock check in Update.
		if (hovered && this.inputLock <= 0f)
		{
			string hint = StringTable.SelectItemPrompt();
			float hintScale = 0.9f;
			Vector2 hintSize = this.font.MeasureString(hint) * hintScale;
			Vector2 hintPos = new Vector2((float)bounds.Center.X - hintSize.X / 2f, (frame != null) ? (inner.Bottom - (int)hintSize.Y - 2) : (bounds.Bottom - 42));
			float hintPulse = 0.6f + 0.4f * (float)Math.Sin(time * 5f);
			spriteBatch.DrawString(this.font, hint, hintPos, accent * (hintPulse * alpha), 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
		}
	}

	/// <summary>
	/// Greedy word wrap on spaces: words are added while the measured line fits, and a single word
	/// wider than maxWidth still gets its own line and overflows.
	/// </summary>
	private List<string> WrapText(string text, float scale, int maxWidth)
	{
		List<string> lines = new List<string>();
		string current = StringTable.DialogWordEmpty();
		string[] words = text.Split(' ');
		foreach (string word in words)
		{
			string candidate = ((current.Length == 0) ? word : (current + StringTable.DialogWordSeparator() + word));
			if ((float)this.font.MeasureString(candidate).X * scale <= (float)maxWidth)
			{
				current = candidate;
				continue;
			}
			if (current.Length > 0)
			{
				lines.Add(current);
			}
			current = word;
		}
		if (current.Length > 0)
		{
			lines.Add(current);
		}
		return lines;
	}

	/// <summary>
	/// Runs from 0 at t = 0 to 1 at t = 1, peaking at about 1.1 near t = 0.58, which gives the
	/// cards their small bounce.
	/// </summary>
	private static float EaseOutBack(float t)
	{
		float overshoot = 1.70158f;
		float cubic = overshoot + 1f;
		return 1f + cubic * (float)Math.Pow(t - 1f, 3.0) + overshoot * (float)Math.Pow(t - 1f, 2.0);
	}
}
