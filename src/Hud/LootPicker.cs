/*
 * Runs a modal loot overlay. Open works out how many cards to deal and how likely each is to come
 * from the loot table, and RollItems fills and sorts the item list. Each frame, Update lays the
 * cards out, tracks hover, and turns a fresh click into a skip, a reroll or taking a card.
 * ConsumePick then either deals the next round or closes the overlay and unpauses the wave. Draw
 * renders the dim backdrop, title, cards, buttons and focused tooltip from the cardRects, hover,
 * elapsed and sinceDeal fields that Update writes; card rectangles are only ever set by
 * LayoutCards inside Update. The static helpers stretch one texture into rectangles, and an
 * integer hash gives each card effects that stay stable from frame to frame.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using EvvaBex.Interfaces;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hud;

// The item picker: several rolled gear items are dealt as cards and the player takes
// one per pick, skips, or rerolls once. Visuals are all code-drawn — no assets needed
// beyond the optional figure sprites.
internal class LootPicker
{
	/// <summary>
	/// Starting card count before the combo and spawn bonuses are added in Open; the sum is then
	/// capped by MaxPicks.
	/// </summary>
	private const int BasePicks = 6;              // cards dealt per opening
	/// <summary>
	/// Sizes cardRects and hover, so the item list must never grow past it; RollItems overwrites
	/// the last card rather than exceed it.
	/// </summary>
	private const int MaxPicks = 8;               // hard cap on cards
	/// <summary>
	/// Each card starts its drop 0.06 s after the one before, so with eight cards the last one
	/// lands at 0.42 + 0.25 = 0.67 s.
	/// </summary>
	private const float StaggerSeconds = 0.25f;   // duration of each card's drop-in
	/// <summary>
	/// Measured against sinceDeal, so the lockout restarts with every deal and reroll, not only on
	/// Open.
	/// </summary>
	private const float InputLockout = 0.45f;     // brief input lockout once the cards are dealt

	private static readonly Color DeepField = new Color(12, 10, 22);   // deep indigo field
	private static readonly Color Gilt = new Color(255, 215, 0);       // gilt: title, hover highlight
	private static readonly Color Violet = new Color(180, 100, 255);   // dusk violet: accents

	// Where each figure sprite sits inside the card, and whether it is mirrored.
	private static readonly (float X, float Y, bool FlipX)[] FigurePlacements =
	[
		(0.70f,  0.50f,  false),
		(0.50f,  0.97f,  false),
		(0.50f,  0.80f,  false),
		(0.08f,  0.08f,  false),
		(0.15f,  0.50f,  true),
		(0.88f,  0.88f,  false),
		(0.76f,  0.78f,  false),
		(0.92f,  0.08f,  false),
	];
	/// <summary>
	/// The only overlay indices DrawFigure may choose; each one also indexes FigurePlacements.
	/// </summary>
	private static readonly int[] AllowedFigures = [1, 3, 4, 5, 7];

	/// <summary>
	/// Index i of this list pairs with cardRects[i] and hover[i].
	/// </summary>
	private readonly List<ItemDefinition> items = new(MaxPicks);
	private readonly Rectangle[] cardRects = new Rectangle[MaxPicks];
	/// <summary>
	/// Per-card hover weight from 0 to 1. Update moves it 6 per second, so a card reaches full
	/// hover in about 0.17 s.
	/// </summary>
	private readonly float[] hover = new float[MaxPicks];

	private Rectangle skipButton;
	private Rectangle rerollButton;
	private bool isOpen;
	private float elapsed;                  // total seconds open (idle pulse)
	private float sinceDeal;                // seconds since the current cards were dealt
	private bool swallowClick;              // eats the held click so the opening press can't pick
	private MouseState previousMouse;
	/// <summary>
	/// Cleared only in Open, so the single reroll covers every pick round of one opening.
	/// </summary>
	private bool rerolled;
	/// <summary>
	/// One-shot flag: when the overlay closes, ConsumePick reopens the Hud and then clears it.
	/// </summary>
	private bool resumeAfter;
	private int dealCount;
	private float rollChance;
	/// <summary>
	/// Rounds left including the one on screen; ConsumePick deals again while this is above 1.
	/// </summary>
	private int picksRemaining = 1;
	private int level = 1;

	// A reroll is offered once per opening.
	private bool CanReroll => !rerolled && GameSession.GetInstance().HasBossLevelTwo();

	public bool IsOpen => isOpen;

	/// <summary>
	/// Rarities without a case, such as the common tier, fall through to white.
	/// </summary>
	internal static Color GetRarityColor(rarity tier)
	{
		return tier switch
		{
			rarity.RARE => Color.DeepSkyBlue,
			rarity.MYTHIC => Color.MediumPurple,
			rarity.LEGENDARY => Color.Orange,
			rarity.GODLY => Color.Crimson,
			rarity.CURSED => Color.DarkOrchid,
			_ => Color.White
		};
	}

	/// <summary>
	/// Card count example: ComboCount 3 and SpawnCount 0 give 6 + 3 + 0 = 9, capped to 8. A
	/// negative ComboCount counts as 0.
	/// </summary>
	public void Open(int level, int picks = 1, bool resumeAfter = false)
	{
		GameSession session = GameSession.GetInstance();
		this.resumeAfter = resumeAfter;
		int count = Math.Min(MaxPicks, BasePicks + Math.Max(0, session.ComboCount) + BiomeData.SpawnCount);
		// A pending streak overrides the count with exactly 3 and uses up one streak. As
		// everywhere in this class, the message and its 0 timestamp are appended together so the
		// two lists stay in step.
		if (session.StreakCount > 0)
		{
			session.StreakCount--;
			count = 3;
			session.Messages.Add(StringTable.ContractNotice());
			session.MessageTimes.Add(0f);
		}

		// Example: ChestScale 2 and Frequency 1 give 0.25 × 2 × 1 = 0.5. A ChestScale below 1
		// counts as 1, and the result never exceeds 0.9.
		float chance = Math.Min(0.9f, 0.25f * Math.Max(1f, session.ChestScale) * BiomeData.Frequency);
		this.level = level;
		this.dealCount = count;
		this.rollChance = chance;
		// A picks value of 0 or less still gives one round; the KitBag trait adds one more.
		this.picksRemaining = Math.Max(1, picks);
		if ((GameSession.GetInstance().player?.CountTrait(ItemTrait.KitBag) ?? 0) > 0)
		{
			picksRemaining++;
		}

		// Cleared before rolling, so CanReroll is already true for the new opening when the first
		// layout runs.
		rerolled = false;
		this.RollItems();

		// Nothing was rolled — nothing to pick.
		if (items.Count == 0)
		{
			// Leaves isOpen and the wave pause as they were, so an empty roll shows nothing.
			return;
		}

		isOpen = true;
		elapsed = 0f;
		this.ResetCardAnimation();
		// The pause set here is lifted only by ConsumePick when the overlay closes.
		GameSession.GetInstance().IsWavePaused = true;
	}

	// Roll the cards (with distinct tags where the loot table supplies them), add any
	// bonus rolls, then sort rarest-first.
	private void RollItems()
	{
		// Draws from the session's shared Random, so every roll advances the game's common
		// sequence.
		GameSession session = GameSession.GetInstance();
		Random random = session.random;
		items.Clear();
		// Collects the tags of tagged items dealt so far in this deal and is passed to each later
		// LootTable.RollItem call.
		HashSet<string> seenTags = new HashSet<string>();
		for (int i = 0; i < this.dealCount; i++)
		{
			ItemDefinition item = null;
			// Each card gets a loot-table roll with probability rollChance. A miss or a null
			// result falls back to the factory item for the level, and if that cast also yields
			// null the card is skipped, so fewer than dealCount cards may be dealt.
			if (random.NextDouble() < this.rollChance)
			{
				item = LootTable.RollItem(random, seenTags, this.level);
			}

			if (item != null && item.HasTags)
			{
				seenTags.Add(item.Tags);
			}

			if (item == null)
			{
				item = ItemFactory.CreateItemForLevel(this.level) as ItemDefinition;
			}

			if (item != null)
			{
				items.Add(item);
			}
		}

		// Bonus rolls: extra Legendary or Godly cards, over the cap replacing the last card.
		int bonusRolls = session.player?.CountTrait(ItemTrait.MerchantsLuck) ?? 0;
		for (int i = 0; i < bonusRolls; i++)
		{
			rarity bonusRarity = ((random.NextDouble() < 0.25) ? rarity.GODLY : rarity.LEGENDARY);
			ItemDefinition bonus = ItemFactory.CreateItemOfRarity(this.level, bonusRarity, false) as ItemDefinition;
			if (bonus != null)
			{
				// At the cap, each further bonus overwrites the last slot; sorting happens
				// afterwards, so that slot is whatever was last in roll order.
				if (items.Count >= MaxPicks)
				{
					items[items.Count - 1] = bonus;
				}
				else
				{
					items.Add(bonus);
				}
			}
		}

		if (bonusRolls > 0)
		{
			// The plural or singular suffix is chosen from the bonus count, e.g. 1 gives the
			// singular form.
			session.Messages.Add($"{StringTable.BonusRollPrefix()}{bonusRolls}{StringTable.BonusRollMiddle()}{((bonusRolls > 1) ? StringTable.PluralSuffix() : StringTable.SingularSuffix())}{StringTable.BonusRollSuffix()}");
			session.MessageTimes.Add(0f);
		}

		// Stable insertion sort by descending rarity value. The strict < leaves equal rarities in
		// roll order, so cast values 1, 3, 2 become 3, 2, 1.
		for (int i = 1; i < items.Count; i++)
		{
			ItemDefinition current = this.items[i];
			int j = i - 1;
			while (j >= 0 && (int)items[j].Rarity < (int)current.Rarity)
			{
				items[j + 1] = this.items[j];
				j--;
			}

			this.items[j + 1] = current;
		}
	}

	// Restart the deal animation and the click guard.
	private void ResetCardAnimation()
	{
		// Zeroing sinceDeal restarts the drop-in, the fade in Draw and the input lockout together.
		sinceDeal = 0f;
		// Forces a release before any click counts, so the press that caused a deal or reroll
		// cannot also pick a card.
		swallowClick = true;
		// Clears all MaxPicks slots, not only the dealt ones, so no lift or focus carries over
		// into the new deal.
		for (int i = 0; i < hover.Length; i++)
		{
			hover[i] = 0f;
		}
	}

	// Use up one pick: deal again while picks remain, otherwise close.
	private void ConsumePick()
	{
		// Example with picks = 2: the first pick drops picksRemaining to 1 and deals again; the
		// second pick closes the overlay. An empty re-deal falls through and closes the overlay at
		// once.
		if (this.picksRemaining > 1)
		{
			this.picksRemaining--;
			this.RollItems();
			if (this.items.Count > 0)
			{
				this.ResetCardAnimation();
				return;
			}
		}

		// Nothing left to pick (or nothing was rolled) — close out.
		isOpen = false;
		// Reset to one round so the next opening starts from the Open argument alone.
		this.items.Clear();
		this.picksRemaining = 1;
		// Reopens the Hud only if it is not already open, and clears the flag so this happens
		// once.
		if (this.resumeAfter)
		{
			this.resumeAfter = false;
			if (!(GameSession.GetInstance().Hud?.IsOpen() ?? false))
			{
				GameSession.GetInstance().Hud?.Open();
			}
		}

		// Runs after the Hud reopen above, so a resumed Hud keeps the wave paused; the wave
		// resumes only with no pending dialog and no open Hud.
		if (!GameSession.GetInstance().HasPendingDialog())
		{
			if (!(GameSession.GetInstance().Hud?.IsOpen() ?? false))
			{
				GameSession.GetInstance().IsWavePaused = false;   // give the mouse back to the player
			}
		}
	}

	/// <summary>
	/// Claims every point while open, so the overlay blocks input to everything beneath it.
	/// </summary>
	public bool HitTest(Point point)
	{
		return isOpen;
	}

	public void Update(GameTime gameTime)
	{
		if (!isOpen)
		{
			return;
		}
		float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
		elapsed += dt;
		sinceDeal += dt;
		// Layout runs before hit testing so clicks land on the rectangles as they are drawn this
		// frame, including drop and lift.
		this.LayoutCards();

		MouseState mouse = ScaledMouse.GetScaledState();
		Point point = mouse.Position;
		for (int i = 0; i < items.Count; i++)
		{
			bool hovered = cardRects[i].Contains(point);
			// Ramps toward 1 while the pointer is over the card and toward 0 otherwise, clamped at
			// both ends.
			hover[i] = MathHelper.Clamp(hover[i] + (hovered ? dt * 6f : -dt * 6f), 0f, 1f);
		}

		if (swallowClick)
		{
			// Wait for the held button to be released before accepting clicks.
			if (mouse.LeftButton == ButtonState.Released)
			{
				swallowClick = false;
			}

			// Tracking the mouse here lets the first press after the release be seen as a fresh
			// press.
			previousMouse = mouse;
			return;
		}

		// Only the frame where the button changes from released to pressed counts, so holding it
		// does not repeat.
		bool clicked = mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
		previousMouse = mouse;
		// previousMouse is already updated, so a press made during the lockout cannot count after
		// it ends.
		if (!clicked || sinceDeal < InputLockout)
		{
			return;
		}

		// Buttons are tested before cards; both sit below the card row, so normally at most one
		// target matches. A skip takes nothing and still uses up the round.
		if (skipButton.Contains(point))
		{
			GameSession.GetInstance().Messages.Add(StringTable.SkipNotice());
			GameSession.GetInstance().MessageTimes.Add(0f);
			this.ConsumePick();
			return;
		}

		// rerolled is set before the new roll, so the button disappears at the next layout. If the
		// reroll yields no cards, the round is used up as if skipped.
		if (this.CanReroll && rerollButton.Contains(point))
		{
			rerolled = true;
			this.RollItems();
			if (items.Count == 0)
			{
				this.ConsumePick();
				return;
			}

			this.ResetCardAnimation();
			GameSession.GetInstance().Messages.Add(StringTable.RerollNotice());
			GameSession.GetInstance().MessageTimes.Add(0f);
			return;
		}

		// TakeItem must come before ConsumePick, which may re-roll and replace the list the chosen
		// item came from.
		for (int i = 0; i < items.Count; i++)
		{
			if (cardRects[i].Contains(point))
			{
				TakeItem(this.items[i]);
				this.ConsumePick();
				return;
			}
		}
	}

	// Equips the picked item when the player can take it; otherwise it goes to the
	// stash, or is dropped into the world as a beacon when the stash is full.
	internal static void TakeItem(ItemDefinition item)
	{
		// Equips only when the item's HasTag is false, the player exists, is alive, has space and
		// TryAddItem accepts the item; the message shows Abilities.Count against the capacity.
		// Otherwise the item goes to LocalPlayer, and failing that it drops as a LootBeacon. Every
		// path ends by calling CloseOverlay.
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		if (!item.HasTag && player != null && !player.IsDead2() && player.HasInventorySpace() && player.TryAddItem(item))
		{
			session.Messages.Add($"{StringTable.ItemLabelPrefix()}{item.Name}{StringTable.EquippedMiddle()}{player.Abilities.Count}{StringTable.SlotSeparator()}{player.GetInventoryCapacity()}{StringTable.SlotSuffix()}");
			session.MessageTimes.Add(0f);
			session.CloseOverlay();
			return;
		}

		if (session.LocalPlayer.TryAddItem(item))
		{
			session.Messages.Add(StringTable.ItemLabelPrefix() + item.Name + StringTable.StoredSuffix());
		}
		else
		{
			// Falls back to LocalPlayer's position when there is no player.
			Vector2 dropAt = session.player?.Position ?? session.LocalPlayer.Position;
			session.Rewards.Add(new LootBeacon(item, dropAt, item.Icon));
			session.Messages.Add(StringTable.DroppedNotice());
		}

		session.MessageTimes.Add(0f);
		session.CloseOverlay();
	}

	// Card layout: up to 8 cards side by side, shrinking so the whole row fits on
	// screen, with the buttons below it.
	private void LayoutCards()
	{
		// Example: width 1280 with six cards gives (1280 − 120 − 120) / 6 = 173 wide and 341 high,
		// a row of 1158 px and left = 61.
		int screenWidth = GameSession.GetInstance().ScreenWidth;
		int screenHeight = GameSession.GetInstance().ScreenHeight;
		// At least 1, so an empty list never divides by zero.
		int count = Math.Max(1, items.Count);
		int gap = 24;
		int cardWidth = Math.Min(200, (screenWidth - 120 - gap * (count - 1)) / count);
		// The extra 168 px below the square art holds the name panel, summary and stats.
		int cardHeight = cardWidth + 168;
		int rowWidth = count * cardWidth + (count - 1) * gap;
		int left = (screenWidth - rowWidth) / 2;
		int top = (screenHeight - cardHeight) / 2;

		for (int i = 0; i < count; i++)
		{
			// Staggered, decelerating drop-in from above.
			float delay = i * 0.06f;
			// Example: card 2 has a 0.12 s delay. At sinceDeal 0.245, t = 0.5 and eased = 0.75, so
			// the card still sits 15 px above its final place.
			float t = MathHelper.Clamp((sinceDeal - delay) / StaggerSeconds, 0f, 1f);
			float eased = 1f - (1f - t) * (1f - t);
			int drop = (int)((1f - eased) * 60f);
			// Full hover raises the card by 10 px; the hit rectangle moves with it.
			int lift = (int)(hover[i] * 10f);  // gentle hover lift
			cardRects[i] = new Rectangle(left + i * (cardWidth + gap), top + drop - lift, cardWidth, cardHeight);
		}

		// Below the card row: skip alone, or skip and reroll side by side.
		int buttonWidth = 180;
		int buttonHeight = 46;
		if (this.CanReroll)
		{
			int buttonGap = 24;
			int pairWidth = buttonWidth * 2 + buttonGap;
			int pairLeft = (screenWidth - pairWidth) / 2;
			skipButton = new Rectangle(pairLeft, top + cardHeight + 46, buttonWidth, buttonHeight);
			rerollButton = new Rectangle(pairLeft + buttonWidth + buttonGap, top + cardHeight + 46, buttonWidth, buttonHeight);
		}
		else
		{
			skipButton = new Rectangle((screenWidth - buttonWidth) / 2, top + cardHeight + 46, buttonWidth, buttonHeight);
			rerollButton = Rectangle.Empty;
		}
	}

	public void Draw(SpriteBatch spriteBatch)
	{
		if (!isOpen)
		{
			return;
		}
		// Draws nothing until both the fill texture and the font are available.
		Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
		SpriteFont font = GameSession.GetInstance().Font;
		if (pixel == null || font == null)
		{
			return;
		}

		int screenWidth = GameSession.GetInstance().ScreenWidth;
		int screenHeight = GameSession.GetInstance().ScreenHeight;
		// Rises from 0 to 1 over the first 0.25 s after each deal, so every reroll and new round
		// fades in again.
		float fade = MathHelper.Clamp(sinceDeal * 4f, 0f, 1f);

		// Dim the whole world.
		spriteBatch.Draw(pixel, new Rectangle(0, 0, screenWidth, screenHeight), Color.Black * (0.82f * fade));

		// Title with a drop shadow and a violet glow, then the subtitle.
		string title = StringTable.PickTitle();
		float titleScale = 1.6f;
		Vector2 titleSize = font.MeasureString(title) * titleScale;
		// Anchored to the first card's current top, so the title rides along with its drop-in.
		Vector2 titlePos = new Vector2((screenWidth - titleSize.X) / 2f, cardRects[0].Y - titleSize.Y - 60f);
		// Sine from 0 to 1 at 2.5 rad/s, one cycle about every 2.5 s, shared by every card's aura.
		float pulse = (float)(Math.Sin(elapsed * 2.5) * 0.5 + 0.5);
		spriteBatch.DrawString(font, title, titlePos + new Vector2(3f, 3f), Color.Black * (0.7f * fade), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
		spriteBatch.DrawString(font, title, titlePos + Vector2.One, Violet * (0.5f * fade), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
		spriteBatch.DrawString(font, title, titlePos, Gilt * fade, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
		string subtitle = StringTable.PickSubtitle();
		Vector2 subtitleSize = font.MeasureString(subtitle);
		spriteBatch.DrawString(font, subtitle, new Vector2((screenWidth - subtitleSize.X) / 2f, titlePos.Y + titleSize.Y + 8f), new Color(200, 190, 230) * (0.85f * fade));

		// If more than one card is past 0.5 hover, the last one wins. Its tooltip is drawn after
		// everything else so it sits on top.
		int focused = -1;
		for (int i = 0; i < items.Count; ++i)
		{
			DrawCard(spriteBatch, i, fade, pulse);
			if (hover[i] > 0.5f)
			{
				focused = i;
			}
		}

		// Skip button: dark glass with an edge that turns gilt when hovered.
		bool skipHovered = skipButton.Contains(ScaledMouse.GetScaledState().Position);
		spriteBatch.Draw(pixel, new Rectangle(skipButton.X - 2, skipButton.Y - 2, skipButton.Width + 4, skipButton.Height + 4), (skipHovered ? Gilt : Violet * 0.6f) * (0.7f * fade));
		spriteBatch.Draw(pixel, skipButton, DeepField * (0.95f * fade));
		string skipLabel = StringTable.SkipLabel();
		Vector2 skipSize = font.MeasureString(skipLabel);
		spriteBatch.DrawString(font, skipLabel, new Vector2(skipButton.X + (skipButton.Width - skipSize.X) / 2f, skipButton.Y + (skipButton.Height - skipSize.Y) / 2f), (skipHovered ? Gilt : new Color(200, 190, 230)) * fade);

		// Reroll button (only while a reroll is available) — same dark glass, framed gold.
		if (this.CanReroll && rerollButton != Rectangle.Empty)
		{
			bool rerollHovered = rerollButton.Contains(ScaledMouse.GetScaledState().Position);
			Color gold = new Color(255, 200, 80);
			spriteBatch.Draw(pixel, new Rectangle(rerollButton.X - 2, rerollButton.Y - 2, rerollButton.Width + 4, rerollButton.Height + 4), (rerollHovered ? Color.White : gold * 0.8f) * (0.75f * fade));
			spriteBatch.Draw(pixel, rerollButton, DeepField * (0.95f * fade));
			string rerollLabel = StringTable.RerollLabel();
			// Measured at the same 0.9 scale the label is drawn at, so the centring matches.
			Vector2 rerollSize = font.MeasureString(rerollLabel) * 0.9f;
			spriteBatch.DrawString(font, rerollLabel, new Vector2(rerollButton.X + (rerollButton.Width - rerollSize.X) / 2f, rerollButton.Y + (rerollButton.Height - rerollSize.Y) / 2f), (rerollHovered ? Color.White : gold) * fade, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
		}

		if (focused >= 0)
		{
			GameSession.GetInstance().SelectionController?.DrawInBounds(spriteBatch, cardRects[focused], items[focused], fade);
		}
	}

	// One card: rarity aura outside, dark glass card framed in the rarity colour, the
	// item art over a ray burst, a name badge, the item summary, the stats block.
	private void DrawCard(SpriteBatch spriteBatch, int index, float alpha, float pulse)
	{
		Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
		SpriteFont font = GameSession.GetInstance().Font;
		ItemDefinition item = items[index];
		Rectangle card = cardRects[index];
		float hot = hover[index];
		Color rarityColor = GetRarityColor(item.Rarity);
		// Tier drives the tick divisions, ember count and aura strength. Legendary is tier 3: 15
		// divisions and 17 embers.
		int tier = item.Rarity switch
		{
			rarity.RARE => 1,
			rarity.MYTHIC => 2,
			rarity.LEGENDARY => 3,
			rarity.GODLY => 4,
			rarity.CURSED => 4,
			_ => 0
		};
		// Godly cards go round the whole hue wheel every 4 s, each card offset by 0.13 of a turn.
		Color accent = ((item.Rarity == rarity.GODLY) ? HsvToColor((elapsed * 0.25f + index * 0.13f) % 1f, 0.75f, 1f) : rarityColor);  // cycling hue for godly items
		Color highlight = Color.Lerp(accent, Color.White, 0.55f);   // highlight edge
		Color shadow = Color.Lerp(accent, Color.Black, 0.55f);      // shadow edge

		// Rarity aura: three growing tinted washes behind the card, pulsing with hover.
		Rectangle outerWash = card;
		// Washes are drawn largest first; their alphas stack toward the card, and each rises with
		// hover and pulse.
		outerWash.Inflate(22, 22);
		spriteBatch.Draw(pixel, outerWash, accent * ((0.035f + 0.06f * hot + 0.02f * pulse) * alpha));
		Rectangle middleWash = card;
		middleWash.Inflate(13, 13);
		spriteBatch.Draw(pixel, middleWash, accent * ((0.07f + 0.12f * hot + 0.03f * pulse) * alpha));
		Rectangle innerWash = card;
		innerWash.Inflate(6, 6);
		spriteBatch.Draw(pixel, innerWash, accent * ((0.16f + 0.28f * hot + 0.06f * pulse) * alpha));

		// The card: dark glass, framed in the rarity colour.
		Rectangle frame = card;
		// The frame fill sits 4 px outside the card. The light top/left and dark bottom/right
		// lines give it a bevel.
		frame.Inflate(4, 4);
		spriteBatch.Draw(pixel, frame, Color.Lerp(accent * 0.8f, Color.White, 0.2f * hot) * (0.95f * alpha));   // glowing frame
		spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Y, frame.Width, 1), highlight * (0.9f * alpha));     // top highlight
		spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Y, 1, frame.Height), highlight * (0.9f * alpha));    // left highlight
		spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Bottom - 1, frame.Width, 1), shadow * (0.9f * alpha));    // bottom shadow
		spriteBatch.Draw(pixel, new Rectangle(frame.Right - 1, frame.Y, 1, frame.Height), shadow * (0.9f * alpha));    // right shadow
		DrawVerticalGradient(spriteBatch, pixel, card, Color.Lerp(DeepField, accent, 0.3f), DeepField, alpha * 0.98f);
		DrawDotPattern(spriteBatch, pixel, card, Color.White * (0.025f * alpha), 18);
		DrawShadow(spriteBatch, pixel, card, alpha);
		Rectangle inset = card;
		inset.Inflate(-5, -5);
		DrawBorder(spriteBatch, pixel, inset, 1, highlight * (0.3f * alpha));   // inner inset line
		DrawGridLines(spriteBatch, pixel, inset, accent * (0.55f * alpha), 6 + tier * 3);
		DrawCornerBrackets(spriteBatch, pixel, card, 16, 2, highlight * alpha);

		// Beads at the card's corners.
		Point[] corners = [new Point(card.X, card.Y), new Point(card.Right, card.Y), new Point(card.X, card.Bottom), new Point(card.Right, card.Bottom)];
		for (int i = 0; i < corners.Length; i++)
		{
			Point corner = corners[i];
			DrawDisc(spriteBatch, pixel, corner, 6, accent * alpha, Color.White * (0.8f * alpha));
		}

		// Edge ticks at the frame midpoints.
		DrawDisc(spriteBatch, pixel, new Point(card.Center.X, card.Y), 4, accent * (0.9f * alpha), highlight * alpha);
		DrawDisc(spriteBatch, pixel, new Point(card.Center.X, card.Bottom), 4, accent * (0.9f * alpha), highlight * alpha);

		// Sliver across the top of the frame.
		spriteBatch.Draw(pixel, new Rectangle(card.X + 1, card.Y + 1, card.Width - 2, 3), accent * (0.7f * alpha));
		spriteBatch.Draw(pixel, new Rectangle(card.X + card.Width / 4, card.Y + 2, card.Width / 2, 1), Color.White * (0.5f * alpha));

		// The item art on its own square, with the ray burst behind it.
		int artInset = 10;
		// Both sides use card.Width, so the art area is a square 20 px narrower than the card.
		Rectangle art = new Rectangle(card.X + artInset, card.Y + artInset, card.Width - artInset * 2, card.Width - artInset * 2);
		spriteBatch.Draw(pixel, art, new Color(25, 20, 40) * alpha);
		DrawRadialRays(spriteBatch, pixel, art.Center.ToVector2(), art, rarityColor, alpha, elapsed, index, hot);
		spriteBatch.Draw(pixel, new Rectangle(art.X, art.Y, art.Width, 2), rarityColor * (0.5f * alpha));

		// Tagged items show the icon filling the square with a NEW-style tag; others show a small
		// icon, at most 52 px or half the square.
		if (item.HasTags)
		{
			// New item: the icon fills the square and a gilt tag marks it.
			if (item.Icon != null)
			{
				Rectangle iconRect = art;
				iconRect.Inflate(-6, -6);
				spriteBatch.Draw(item.Icon, iconRect, Color.White * alpha);
			}

			string tag = StringTable.NewTag();
			float tagScale = 0.75f;
			Vector2 tagSize = font.MeasureString(tag) * tagScale;
			Rectangle tagRect = new Rectangle(art.X + 4, art.Bottom - (int)tagSize.Y - 8, (int)tagSize.X + 10, (int)tagSize.Y + 4);
			spriteBatch.Draw(pixel, tagRect, Color.Black * (0.75f * alpha));
			spriteBatch.DrawString(font, tag, new Vector2(tagRect.X + 5, tagRect.Y + 2), Gilt * alpha, 0f, Vector2.Zero, tagScale, SpriteEffects.None, 0f);
		}
		else if (item.Icon != null)
		{
			// Otherwise a small centred icon on a tinted plate.
			int iconSize = Math.Min(52, art.Width / 2);
			Rectangle iconRect = new Rectangle(art.X + (art.Width - iconSize) / 2, art.Y + (art.Height - iconSize) / 2, iconSize, iconSize);
			Rectangle plate = iconRect;
			plate.Inflate(4, 4);
			spriteBatch.Draw(pixel, plate, rarityColor * (0.25f * alpha));
			spriteBatch.Draw(item.Icon, iconRect, Color.White * alpha);
		}

		spriteBatch.Draw(pixel, new Rectangle(art.X, art.Bottom - 1, art.Width, 1), shadow * (0.8f * alpha));   // bottom shadow
		spriteBatch.Draw(pixel, new Rectangle(art.Right - 1, art.Y, 1, art.Height), shadow * (0.8f * alpha));    // right shadow
		spriteBatch.Draw(pixel, new Rectangle(art.X, art.Y, 1, art.Height), highlight * (0.5f * alpha));    // left highlight
		Point[] artCorners = [new Point(art.X, art.Bottom), new Point(art.Right, art.Bottom)];
		for (int i = 0; i < artCorners.Length; i++)
		{
			Point corner = artCorners[i];
			DrawDisc(spriteBatch, pixel, corner, 4, accent * (0.9f * alpha), highlight * alpha);
		}

		// Name on a dark panel below the art.
		string name = item.Name ?? StringTable.UnknownName();
		float nameScale = 0.85f;
		Vector2 nameSize = font.MeasureString(name) * nameScale;
		// Example: a 173 px card allows 145 px. A name measuring 200 px at scale 0.85 is redrawn
		// at 0.85 × 145 / 200 ≈ 0.62.
		if (nameSize.X > card.Width - 28)
		{
			nameScale *= (card.Width - 28) / nameSize.X;
			nameSize = font.MeasureString(name) * nameScale;
		}

		Rectangle namePanel = new Rectangle(card.X + 8, art.Bottom + 4, card.Width - 16, (int)nameSize.Y + 8);
		DrawRoundedFill(spriteBatch, pixel, namePanel, Color.Lerp(DeepField, accent, 0.45f) * (0.95f * alpha), highlight * (0.7f * alpha));
		Vector2 namePos = new Vector2(card.X + (card.Width - nameSize.X) / 2f, namePanel.Y + 4);
		DrawOutlinedText(spriteBatch, font, name, namePos, nameScale, Color.White * alpha, Color.Black * (0.85f * alpha));

		string summary = item.Summarize();
		float summaryScale = 0.72f;
		Vector2 summarySize = font.MeasureString(summary) * summaryScale;
		Vector2 summaryPos = new Vector2(card.X + (card.Width - summarySize.X) / 2f, namePanel.Bottom + 3);
		DrawOutlinedText(spriteBatch, font, summary, summaryPos, summaryScale, highlight * alpha, Color.Black * (0.7f * alpha));

		// Wing lines flanking the summary, each ending in a bead.
		int wingY = (int)(summaryPos.Y + summarySize.Y / 2f);
		spriteBatch.Draw(pixel, new Rectangle(card.X + 14, wingY, (int)(summaryPos.X - card.X - 24f), 1), accent * (0.45f * alpha));
		spriteBatch.Draw(pixel, new Rectangle((int)(summaryPos.X + summarySize.X + 10f), wingY, (int)(card.Right - 14 - (summaryPos.X + summarySize.X + 10f)), 1), accent * (0.45f * alpha));
		DrawDisc(spriteBatch, pixel, new Point((int)summaryPos.X - 8, wingY), 3, accent * alpha, highlight * alpha);
		DrawDisc(spriteBatch, pixel, new Point((int)(summaryPos.X + summarySize.X) + 8, wingY), 3, accent * alpha, highlight * alpha);

		// Rising embers, more on rarer cards.
		DrawEmbers(spriteBatch, pixel, card, accent, elapsed, index, 8 + tier * 3, alpha);

		// Pickup hint at the bottom of the hovered card.
		if (hot > 0.5f)
		{
			string hint = StringTable.PickHint();
			float hintScale = 0.7f;
			Vector2 hintSize = font.MeasureString(hint) * hintScale;
			Rectangle hintRect = new Rectangle(card.Center.X - (int)hintSize.X / 2 - 10, card.Bottom - (int)hintSize.Y - 14, (int)hintSize.X + 20, (int)hintSize.Y + 6);
			spriteBatch.Draw(pixel, hintRect, accent * (0.85f * alpha * hot));
			DrawBorder(spriteBatch, pixel, hintRect, 1, Color.White * (0.8f * alpha * hot));
			spriteBatch.DrawString(font, hint, new Vector2(hintRect.X + 10, hintRect.Y + 3), Color.Black * (0.9f * alpha * hot), 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
		}

		// A glint sweeping across the card.
		DrawSweepGlint(spriteBatch, pixel, card, elapsed + index * 0.9f, alpha * (0.55f + 0.45f * hot));

		// Figures and glyph trails, on rarer or hovered cards only.
		int auraStrength = tier + (hot > 0.5f ? 1 : 0);
		if (auraStrength > 0)
		{
			DrawAura(spriteBatch, pixel, card, Color.Lerp(rarityColor, Color.White, 0.45f), elapsed, index, auraStrength, alpha);
		}

		// Stats block below the summary; lines wider than the card shrink to fit.
		float lineY = summaryPos.Y + summarySize.Y + 10f;
		float statScale = 0.68f;
		// Line spacing comes from a sample string at the stat scale plus 2 px, so every row gets
		// the same height whatever its content.
		float lineHeight = font.MeasureString(StringTable.LineSample()).Y * statScale + 2f;
		// The well's height is at least 10 px even when the summary pushes lineY near the bottom.
		Rectangle well = new Rectangle(card.X + 8, (int)lineY - 5, card.Width - 16, Math.Max(10, card.Bottom - 8 - ((int)lineY - 5)));
		spriteBatch.Draw(pixel, well, Color.Black * (0.35f * alpha));
		DrawBorder(spriteBatch, pixel, well, 1, accent * (0.25f * alpha));
		foreach ((string text, Color color) in BuildTooltipLines(item))
		{
			// Lines that would reach within 6 px of the bottom are dropped. Returning is safe
			// because the stats are the last thing DrawCard draws, and the later tooltip lines are
			// the first to go.
			if (lineY + lineHeight > card.Bottom - 6)
			{
				return;
			}

			Vector2 size = font.MeasureString(text) * statScale;
			float scale = statScale;
			// Lines are shrunk to fit 12 px inside the card, then re-measured for centring.
			if (size.X > card.Width - 12)
			{
				scale *= (card.Width - 12) / size.X;
				size = font.MeasureString(text) * scale;
			}

			spriteBatch.DrawString(font, text, new Vector2(card.X + (card.Width - size.X) / 2f, lineY), color * alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			lineY += lineHeight;
		}
	}

	// Fourteen rays from the centre out to the square's edges, alternating long and
	// short, each drawn in three tapering layers.
	internal static void DrawRadialRays(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, Rectangle bounds, Color color, float alpha, float time, int seed = 0, float hot = 1f)
	{
		// Skips the work entirely while the card is nearly invisible.
		if (alpha <= 0.01f)
		{
			return;
		}
		// Intensity runs from 0.07 unhovered to 0.12 at full hover.
		float intensity = 0.07f + 0.05f * hot;
		float spin = time * 0.16f + seed * 0.7f;   // each card starts at a different angle
		for (int i = 0; i < 14; i++)
		{
			float angle = spin + (MathF.PI * 2f) * i / 14f;
			Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
			// Rays stop at the art square's border. A reach of 2 px or less is skipped, which
			// covers a centre on or past an edge.
			float reach = RayToEdge(center, direction, bounds);
			if (reach <= 2f)
			{
				continue;
			}

			bool isLong = i % 2 == 0;
			float flicker = 0.82f + 0.18f * MathF.Sin(time * 1.4f + i * 1.3f);
			// Long rays take 98 % of the reach and short ones 62 %, times a flicker between 0.64
			// and 1.
			float length = reach * (isLong ? 0.98f : 0.62f) * flicker;
			float thickness = (isLong ? 9f : 5f);
			for (int j = 0; j < 3; j++)
			{
				// Three layers at 100 %, 68 % and 36 % of the length overlap, so each ray is
				// brightest near the centre.
				float layerLength = length * (1f - j * 0.32f);
				if (layerLength > 1f)
				{
					// Origin (0, 0.5) puts the middle of the texture's left edge on the centre, so
					// the stretched quad runs out along the angle, centred on the ray.
					spriteBatch.Draw(pixel, center, null, color * (intensity * alpha), angle, new Vector2(0f, 0.5f), new Vector2(layerLength, thickness), SpriteEffects.None, 0f);
				}
			}
		}

		spriteBatch.Draw(pixel, new Rectangle((int)center.X - 6, (int)center.Y - 6, 12, 12), Color.White * (0.1f * alpha));   // hot core
	}

	// Ray travel from the anchor to the rectangle's border.
	private static float RayToEdge(Vector2 origin, Vector2 direction, Rectangle bounds)
	{
		// Takes the smaller positive distance to the vertical and horizontal sides. Example:
		// bounds (0,0,100,100), origin (50,50), direction (0.6,0.8) gives 50/0.6 = 83.3 and 50/0.8
		// = 62.5, so 62.5.
		float distance = float.MaxValue;
		if (Math.Abs(direction.X) > 0.0001f)
		{
			float toSide = ((direction.X > 0f) ? (bounds.Right - origin.X) : (bounds.Left - origin.X)) / direction.X;
			if (toSide > 0f)
			{
				distance = Math.Min(distance, toSide);
			}
		}

		if (Math.Abs(direction.Y) > 0.0001f)
		{
			float toEdge = ((direction.Y > 0f) ? (bounds.Bottom - origin.Y) : (bounds.Top - origin.Y)) / direction.Y;
			if (toEdge > 0f)
			{
				distance = Math.Min(distance, toEdge);
			}
		}

		// Returns 0 when no side lies ahead, for example when the origin is outside the bounds.
		return (distance == float.MaxValue) ? 0f : distance;
	}

	// Top-to-bottom gradient in 24 bands.
	internal static void DrawVerticalGradient(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, Color top, Color bottom, float alpha = 1f)
	{
		// Example: height 100 gives 4 px bands. The first 23 cover 92 px and the last takes the
		// remaining 8.
		int band = Math.Max(1, bounds.Height / 24);
		for (int i = 0; i < 24; i++)
		{
			int y = bounds.Y + i * band;
			int height = ((i == 23) ? (bounds.Bottom - y) : band);
			// For heights under 24 the bands are 1 px tall, and the loop stops once they pass the
			// bottom.
			if (height <= 0)
			{
				break;
			}

			spriteBatch.Draw(pixel, new Rectangle(bounds.X, y, bounds.Width, height), Color.Lerp(top, bottom, (float)i / 23f) * alpha);
		}
	}

	internal static Color HsvToColor(float hue, float saturation, float value)
	{
		// Wraps any hue into [0, 1), negatives included: −0.25 becomes 0.75.
		hue = (hue % 1f + 1f) % 1f;
		// Standard sector conversion: chroma is the strongest channel, second the middle one, and
		// match lifts all three to the requested value. Hue 0, saturation 1, value 1 gives pure
		// red.
		float chroma = value * saturation;
		float second = chroma * (1f - Math.Abs(hue * 6f % 2f - 1f));
		float match = value - chroma;
		float r;
		float g;
		float b;
		// The % 6 sends a hue that rounds up to exactly 6 back to the first sector.
		switch ((int)(hue * 6f) % 6)
		{
			case 0:
				r = chroma;
				g = second;
				b = 0f;
				break;
			case 1:
				r = second;
				g = chroma;
				b = 0f;
				break;
			case 2:
				r = 0f;
				g = chroma;
				b = second;
				break;
			case 3:
				r = 0f;
				g = second;
				b = chroma;
				break;
			case 4:
				r = second;
				g = 0f;
				b = chroma;
				break;
			default:
				r = chroma;
				g = 0f;
				b = second;
				break;
		}

		return new Color(r + match, g + match, b + match);
	}

	// Text with a one-pixel ring in the outline colour, so it stays readable over the art.
	internal static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, float scale, Color color, Color outline)
	{
		// Eight copies are offset one pixel in every direction around the text, then the text
		// itself is drawn on top.
		for (int i = -1; i <= 1; i++)
		{
			for (int j = -1; j <= 1; j++)
			{
				if (i != 0 || j != 0)
				{
					spriteBatch.DrawString(font, text, position + new Vector2(i, j), outline, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
				}
			}
		}

		spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
	}

	// Diamond bead with a glowing core.
	internal static void DrawDisc(SpriteBatch spriteBatch, Texture2D pixel, Point center, int radius, Color color, Color core)
	{
		// Rows narrow by one pixel per step from the middle, so radius 6 gives a diamond 13 rows
		// tall and 13 px wide.
		for (int i = -radius; i <= radius; i++)
		{
			int halfWidth = radius - Math.Abs(i);
			if (halfWidth >= 0)
			{
				spriteBatch.Draw(pixel, new Rectangle(center.X - halfWidth, center.Y + i, halfWidth * 2 + 1, 1), color);
			}
		}

		spriteBatch.Draw(pixel, new Rectangle(center.X - 1, center.Y - 1, 2, 2), core);
	}

	// Panel with bevelled ends and lines along its top and bottom.
	internal static void DrawRoundedFill(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, Color fill, Color edge)
	{
		// Each row is indented in proportion to its distance from the middle row. Example: height
		// 30 gives bevel 10 and a top-row indent of 9, with middle rows nearly full width.
		int bevel = Math.Min(bounds.Height / 2, 10);
		for (int i = 0; i < bounds.Height; i++)
		{
			float fromMiddle = Math.Abs((i + 0.5f) / bounds.Height - 0.5f) * 2f;
			int indent = (int)((float)bevel * fromMiddle);
			spriteBatch.Draw(pixel, new Rectangle(bounds.X + indent, bounds.Y + i, bounds.Width - indent * 2, 1), fill);
		}

		spriteBatch.Draw(pixel, new Rectangle(bounds.X + bevel, bounds.Y, bounds.Width - bevel * 2, 1), edge);
		spriteBatch.Draw(pixel, new Rectangle(bounds.X + bevel, bounds.Bottom - 1, bounds.Width - bevel * 2, 1), edge);
	}

	// Diagonal dot pattern.
	internal static void DrawDotPattern(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, Color color, int spacing)
	{
		// Dot rows are 2 px apart and each row's start shifts by 2 px, so the dots line up along
		// diagonals that repeat every spacing.
		for (int y = 0; y < bounds.Height; y += 2)
		{
			for (int x = y % spacing; x < bounds.Width; x += spacing)
			{
				spriteBatch.Draw(pixel, new Rectangle(bounds.X + x, bounds.Y + y, 1, 2), color);
			}
		}
	}

	// Inset edge shadow.
	internal static void DrawShadow(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, float alpha)
	{
		// Four rings, each 3 px further in, with alpha falling 0.14, 0.11, 0.08, 0.05 toward the
		// centre.
		for (int i = 0; i < 4; i++)
		{
			Rectangle ring = bounds;
			ring.Inflate(-i * 3, -i * 3);
			Color color = Color.Black * ((0.14f - i * 0.03f) * alpha);
			spriteBatch.Draw(pixel, new Rectangle(ring.X, ring.Y, ring.Width, 3), color);
			spriteBatch.Draw(pixel, new Rectangle(ring.X, ring.Bottom - 3, ring.Width, 3), color);
			spriteBatch.Draw(pixel, new Rectangle(ring.X, ring.Y, 3, ring.Height), color);
			spriteBatch.Draw(pixel, new Rectangle(ring.Right - 3, ring.Y, 3, ring.Height), color);
		}
	}

	// Short tick marks along all four edges.
	internal static void DrawGridLines(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, Color color, int divisions)
	{
		// Draws divisions − 1 ticks on each edge at equal fractions; 1 division or fewer draws
		// nothing.
		for (int i = 1; i < divisions; i++)
		{
			int x = bounds.X + bounds.Width * i / divisions;
			int y = bounds.Y + bounds.Height * i / divisions;
			spriteBatch.Draw(pixel, new Rectangle(x, bounds.Y, 1, 4), color);
			spriteBatch.Draw(pixel, new Rectangle(x, bounds.Bottom - 4, 1, 4), color);
			spriteBatch.Draw(pixel, new Rectangle(bounds.X, y, 4, 1), color);
			spriteBatch.Draw(pixel, new Rectangle(bounds.Right - 4, y, 4, 1), color);
		}
	}

	// Particles rising through the card and fading out at the top.
	internal static void DrawEmbers(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, Color color, float time, int seed, int count, float alpha)
	{
		for (int i = 0; i < count; i++)
		{
			// Hash bits set each ember's speed (18–49 px/s), start phase and column, so an ember
			// keeps its path from frame to frame.
			int hash = Hash(seed, i, 991);
			float speed = 18f + (hash & 0x1F);
			float phase = ((hash >> 5) & 0xFF) / 255f;
			float column = ((hash >> 13) & 0xFF) / 255f;
			// Progress wraps at 1, so embers loop from bottom to top. At 30 px/s on a 341 px card,
			// one trip takes about 11 s.
			float progress = (time * speed / bounds.Height + phase) % 1f;
			float y = (float)bounds.Bottom - 10f - progress * (float)(bounds.Height - 20);
			float x = (float)bounds.X + 12f + column * (float)(bounds.Width - 24) + MathF.Sin(time * 1.7f + i) * 6f;
			// Fades in over the first 10 % of the climb, then fades linearly to nothing at the
			// top.
			float fade = (1f - progress) * ((progress < 0.1f) ? (progress / 0.1f) : 1f);
			int size = (((hash & 1) == 0) ? 2 : 3);
			spriteBatch.Draw(pixel, new Rectangle((int)x, (int)y, size, size), color * (0.55f * fade * alpha));
			spriteBatch.Draw(pixel, new Rectangle((int)x, (int)y, 1, 1), Color.White * (0.6f * fade * alpha));
		}
	}

	internal static void DrawBorder(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, int thickness, Color color)
	{
		// All four strips lie inside the bounds, so the border never widens the rectangle.
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, thickness), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, bounds.Width, thickness), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, bounds.Height), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, bounds.Height), color);
	}

	internal static void DrawCornerBrackets(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, int length, int thickness, Color color)
	{
		// Two strips per corner form an L pointing into the rectangle.
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, length, thickness), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, length), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.Right - length, bounds.Y, length, thickness), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, length), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, length, thickness), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - length, thickness, length), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.Right - length, bounds.Bottom - thickness, length, thickness), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Bottom - length, thickness, length), color);
	}

	// A slanted glint crossing the card, once every 3.2 seconds.
	internal static void DrawSweepGlint(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, float time, float alpha)
	{
		// The glint shows only in the first 0.9 s of each 3.2 s cycle, crossing the card once in
		// that time.
		float progress = time % 3.2f / 0.9f;
		if (progress > 1f)
		{
			return;
		}
		float slant = (float)bounds.Height * 0.55f;
		// The centre travels from one slant-width left of the card to one past its right edge, so
		// the band enters and leaves fully.
		float center = (float)bounds.X - slant + ((float)bounds.Width + slant * 2f) * progress;
		for (int y = bounds.Y; y < bounds.Bottom; y += 4)
		{
			int height = Math.Min(4, bounds.Bottom - y);
			float row = (float)(y - bounds.Y) / (float)bounds.Height;
			// Shifting each 4 px row by its height fraction gives the band its slope.
			float x = center + (row - 0.5f) * slant;
			// A 52 px wash at 0.1 alpha and an 18 px core at 0.22, both clipped to the card.
			int left = (int)Math.Max((float)bounds.X, x - 26f);
			int right = (int)Math.Min((float)bounds.Right, x + 26f);
			if (right > left)
			{
				spriteBatch.Draw(pixel, new Rectangle(left, y, right - left, height), Color.White * (0.1f * alpha));
				int coreLeft = (int)Math.Max((float)bounds.X, x - 9.099999f);
				int coreRight = (int)Math.Min((float)bounds.Right, x + 9.099999f);
				if (coreRight > coreLeft)
				{
					spriteBatch.Draw(pixel, new Rectangle(coreLeft, y, coreRight - coreLeft, height), Color.White * (0.22f * alpha));
				}
			}
		}
	}

	// Figure sprites flashing over the card when figure art is loaded, glyph trails
	// otherwise; the strongest cards get a second layer.
	internal static void DrawAura(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, Color color, float time, int seed, int strength, float alpha)
	{
		if (alpha <= 0.01f || strength <= 0 || bounds.Width < 8 || bounds.Height < 8)
		{
			return;
		}
		// Strength 1 gives 1.4 s between flashes; strength 4 would give 0.5 s, but the clamp
		// raises it to 0.55 s.
		float period = MathHelper.Clamp(1.7f - 0.3f * strength, 0.55f, 1.7f);   // stronger cards flash more often
		Texture2D[] figures = GameSession.GetInstance().textures?.GetOverlays();
		bool hasFigures = false;
		// Figures are used if any overlay texture is loaded; otherwise the glyph trails stand in.
		if (figures != null)
		{
			for (int i = 0; i < figures.Length; i++)
			{
				if (figures[i] != null)
				{
					hasFigures = true;
					break;
				}
			}
		}

		if (!hasFigures)
		{
			DrawGlyphTrail(spriteBatch, pixel, bounds, color, time, seed, period, 0, alpha);
			if (strength >= 4)
			{
				// The second layer runs half a period behind, with a different salt so its hashes
				// and choices differ.
				DrawGlyphTrail(spriteBatch, pixel, bounds, color, time + period * 0.5f, seed, period, 7919, alpha * 0.85f);
			}

			return;
		}

		DrawFigure(spriteBatch, figures, bounds, color, time, seed, period, 0, alpha);
		if (strength >= 4)
		{
			DrawFigure(spriteBatch, figures, bounds, color, time + period * 0.5f, seed, period, 7919, alpha * 0.9f);
		}
	}

	// One figure sprite per period, at a hashed moment within it, faded in and out with
	// a slight flicker.
	private static void DrawFigure(SpriteBatch spriteBatch, Texture2D[] figures, Rectangle bounds, Color color, float time, int seed, float period, int salt, float alpha)
	{
		// Example: period 1.4 leaves 1.13 s of slack. A hash byte of 128 delays the 0.27 s flash
		// to about 0.57–0.84 s into the cycle.
		int cycle = (int)(time / period);
		float local = time - cycle * period;
		float slack = Math.Max(0f, period - 0.26999998f);
		local -= slack * ((float)(Hash(seed, cycle, 331 + salt) & 0xFF) / 255f);
		if (local < 0f || local > 0.26999998f)
		{
			return;
		}

		// Fade in, hold, fade out, with a flicker on top.
		float fade = ((local < 0.03f) ? (local / 0.03f) : ((local < 0.13f) ? 1f : (1f - (local - 0.03f - 0.1f) / 0.14f)));
		// Flicker changes 30 times a second, scaling the fade between 0.84 and 1.
		fade *= 0.84f + 0.16f * ((float)(Hash(seed, (int)(time * 30f), salt) & 0xFF) / 255f);
		fade *= alpha;
		if (fade <= 0.01f)
		{
			return;
		}

		// Step through the allowed figures, skipping any that are not loaded.
		int allowedCount = AllowedFigures.Length;
		// Start and stride are fixed per card and salt. The stride is 1 to 4 of the five allowed
		// figures, so each cycle steps to another figure.
		int start = Hash(seed, salt, 51) & 0x7FFF;
		int stride = 1 + (Hash(seed, salt, 77) & 0x7FFF) % (allowedCount > 1 ? allowedCount - 1 : 1);
		int offset = (int)((uint)(start + cycle * stride) % (uint)allowedCount);
		int figureIndex = AllowedFigures[offset];
		// Walks forward through the allowed list at most once, looking for a figure that is
		// loaded.
		for (int t = 0; t < allowedCount && (figureIndex >= figures.Length || figures[figureIndex] == null); ++t)
		{
			offset = (offset + 1) % allowedCount;
			figureIndex = AllowedFigures[offset];
		}
		if (figureIndex >= figures.Length) return;
		Texture2D texture = figures[figureIndex];
		if (texture == null) return;
		var placement = figureIndex < FigurePlacements.Length ? FigurePlacements[figureIndex] : (X: 0.5f, Y: 0.5f, FlipX: false);
		Vector2 position = new Vector2(bounds.X + placement.X * bounds.Width, bounds.Y + placement.Y * bounds.Height);
		// The figure is sized to 1.22 × the card's smaller side, clamped to 58–576 px, then
		// divided by the texture width. A 173 px card gives about 211 px.
		float scale = MathHelper.Clamp(Math.Min(bounds.Width, bounds.Height) * 1.22f, 58f, 576f) / texture.Width;
		SpriteEffects effects = placement.FlipX ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
		Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
		spriteBatch.Draw(texture, position, null, Color.White * fade, 0f, origin, scale, effects, 0f);
	}

	// A jagged trail of beams from a hashed start point along a hashed direction, with
	// side branches at the third and seventh steps.
	private static void DrawGlyphTrail(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, Color color, float time, int seed, float period, int salt, float alpha)
	{
		int cycle = (int)(time / period);
		float local = time - cycle * period;
		// Each trail is visible for the first 0.56 s of its cycle: 0.06 s fade-in, hold until 0.2
		// s, then fade-out.
		if (local > 0.56f)
		{
			return;
		}

		float fade = ((local < 0.06f) ? (local / 0.06f) : ((local < 0.2f) ? 1f : (1f - (local - 0.06f - 0.14f) / 0.36f)));
		fade *= 0.82f + 0.18f * ((float)(Hash(seed, (int)(time * 30f), salt) & 0xFF) / 255f);
		fade *= alpha;
		if (fade <= 0.01f)
		{
			return;
		}

		// One hash per cycle fixes the trail. Different bit ranges give the start x, start y,
		// angle, and a length of 55–100 % of the card's smaller side.
		int hash = Hash(seed, cycle, 4241 + salt);
		float startX = bounds.X + ((hash >> 3) & 0xFF) / 255f * bounds.Width;
		float startY = bounds.Y + ((hash >> 11) & 0xFF) / 255f * bounds.Height;
		float angle = ((hash >> 19) & 0xFF) / 255f * (MathF.PI * 2f);
		float extent = Math.Min(bounds.Width, bounds.Height);
		float length = (0.55f + ((hash >> 27) & 0x1F) / 31f * 0.45f) * extent;
		Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
		Vector2 normal = new Vector2(0f - direction.Y, direction.X);
		float width = Math.Clamp(extent * 0.012f, 1.5f, 3.5f);
		Vector2 previous = ClampInside(new Vector2(startX, startY), bounds);
		int stepHash = hash;
		// Ten steps each advance a tenth of the length with up to ±7 % sideways jitter. Every
		// third step adds a ±10 % kink, and all points stay clamped inside the card.
		for (int step = 1; step <= 10; ++step)
		{
			stepHash = Hash(stepHash, step, 7);
			float jitter = ((stepHash & 0xFF) / 255f - 0.5f) * extent * 0.14f;
			if (step % 3 == 0)
			{
				jitter += ((((stepHash >> 8) & 1) == 0) ? 1f : -1f) * extent * 0.1f;
			}

			Vector2 point = ClampInside(new Vector2(startX, startY) + direction * (length * step / 10f) + normal * jitter, bounds);
			DrawBeamSegment(spriteBatch, pixel, previous, point, width, color, fade);
			// Branches at steps 3 and 7 turn 0.55–1.05 rad to either side, run 30 % of the length
			// in four steps, and are drawn thinner and fainter.
			if (step == 3 || step == 7)
			{
				int branchHash = Hash(stepHash, 31, salt);
				float branchAngle = angle + ((((branchHash >> 4) & 1) == 0) ? 1f : -1f) * (0.55f + (branchHash & 0xFF) / 255f * 0.5f);
				Vector2 branchDirection = new Vector2(MathF.Cos(branchAngle), MathF.Sin(branchAngle));
				Vector2 branchNormal = new Vector2(0f - branchDirection.Y, branchDirection.X);
				float branchLength = length * 0.3f;
				Vector2 branchPrevious = point;
				for (int m = 1; m <= 4; m++)
				{
					branchHash = Hash(branchHash, m, 13);
					float branchJitter = ((branchHash & 0xFF) / 255f - 0.5f) * extent * 0.08f;
					Vector2 branchPoint = ClampInside(point + branchDirection * (branchLength * m / 4f) + branchNormal * branchJitter, bounds);
					DrawBeamSegment(spriteBatch, pixel, branchPrevious, branchPoint, width * 0.6f, color, fade * 0.8f);
					branchPrevious = branchPoint;
				}
			}

			previous = point;
		}
	}

	// Dim wide beam, a brighter narrower one and a white core over the same segment.
	private static void DrawBeamSegment(SpriteBatch spriteBatch, Texture2D pixel, Vector2 from, Vector2 to, float width, Color color, float alpha)
	{
		Vector2 delta = to - from;
		float length = delta.Length();
		// Segments shorter than half a pixel are skipped; they would give no visible length.
		if (length < 0.5f)
		{
			return;
		}

		float angle = MathF.Atan2(delta.Y, delta.X);
		Vector2 origin = new Vector2(0f, 0.5f);
		// Widths of 3.6×, 1.8× and 1× the base width stack into a glow with a white core.
		spriteBatch.Draw(pixel, from, null, color * (0.3f * alpha), angle, origin, new Vector2(length, width * 3.6f), SpriteEffects.None, 0f);
		spriteBatch.Draw(pixel, from, null, Color.Lerp(color, Color.White, 0.45f) * (0.65f * alpha), angle, origin, new Vector2(length, width * 1.8f), SpriteEffects.None, 0f);
		spriteBatch.Draw(pixel, from, null, Color.White * alpha, angle, origin, new Vector2(length, width), SpriteEffects.None, 0f);
	}

	// Clamp a point to two pixels inside the rectangle.
	private static Vector2 ClampInside(Vector2 point, Rectangle bounds)
	{
		return new Vector2(MathHelper.Clamp(point.X, bounds.X + 2, bounds.Right - 2), MathHelper.Clamp(point.Y, bounds.Y + 2, bounds.Bottom - 2));
	}

	// Integer hash that keeps each card's effects stable across frames.
	private static int Hash(int a, int b, int c)
	{
		// Each input is multiplied by its own constant and the results are combined by XOR; a
		// shift-XOR, a multiply and a final shift-XOR then spread the bits. Overflow wraps, and
		// the final mask keeps the result non-negative.
		int mixed = (a * 73856093) ^ (b * 19349663) ^ (c * 83492791);
		int scrambled = (mixed ^ (mixed >> 13)) * 1274126177;
		return (scrambled ^ (scrambled >> 16)) & int.MaxValue;
	}

	internal static List<(string, Color)> BuildTooltipLines(ItemDefinition item)
	{
		List<(string, Color)> lines = new List<(string, Color)>(5);
		Color statColor = new Color(180, 220, 255);
		Color giltColor = new Color(255, 220, 130);
		// Tagged items get three fixed lines and no stats.
		if (item.HasTags)
		{
			lines.Add((StringTable.NewItemPrefix() + item.Tags, giltColor));
			lines.Add((StringTable.NewItemLine(), new Color(200, 190, 230)));
			lines.Add((StringTable.NewItemFooter(), new Color(160, 150, 180)));
			return lines;
		}

		// Positive stats get a plus sign; fractional ones are shown ×100 with the percent format,
		// so Value 0.15 becomes 15.
		if (item.Weight > 0d)
		{
			lines.Add(($"{StringTable.PlusSign()}{item.Weight.ToString(StringTable.WeightFormat())}{StringTable.WeightSuffix()}", statColor));
		}

		if (item.Durability > 0)
		{
			lines.Add(($"{StringTable.PlusSign()}{item.Durability.ToString(StringTable.IntegerFormat())}{StringTable.DurabilitySuffix()}", statColor));
		}

		if (item.MaxStack > 0)
		{
			lines.Add(($"{StringTable.PlusSign()}{item.MaxStack.ToString(StringTable.IntegerFormat())}{StringTable.StackSuffix()}", statColor));
		}

		if (item.Value > 0f)
		{
			lines.Add(($"{StringTable.PlusSign()}{(item.Value * 100f).ToString(StringTable.PercentFormat())}{StringTable.ValueSuffix()}", statColor));
		}

		if (item.MinDamage > 0f)
		{
			// MinDamage is written through TimeFormatter and gets no plus sign.
			lines.Add((TimeFormatter.FormatRemainder(item.MinDamage) + StringTable.MinDamageSuffix(), statColor));
		}

		if (item.MaxDamage > 0f)
		{
			lines.Add(($"{StringTable.PlusSign()}{(item.MaxDamage * 100f).ToString(StringTable.PercentFormat())}{StringTable.MaxDamageSuffix()}", statColor));
		}

		if (item.Range > 0f)
		{
			lines.Add(($"{StringTable.PlusSign()}{(item.Range * 100f).ToString(StringTable.PercentFormat())}{StringTable.RangeSuffix()}", statColor));
		}

		if (item.Speed > 0f)
		{
			lines.Add(($"{StringTable.PlusSign()}{(item.Speed * 100f).ToString(StringTable.PercentFormat())}{StringTable.SpeedSuffix()}", statColor));
		}

		if (item is ItemDefinition sharpened)
		{
			if (sharpened.Sharpness > 0f)
			{
				lines.Add(($"{StringTable.PlusSign()}{(sharpened.Sharpness * 100f).ToString(StringTable.PercentFormat())}{StringTable.SharpnessSuffix()}", statColor));
			}
		}

		// Negative values are drawn in red without a plus sign, since the formatted number already
		// carries its minus.
		Color penaltyColor = new Color(255, 90, 90);
		if (item.MaxDamage < 0f)
		{
			lines.Add(($"{(item.MaxDamage * 100f).ToString(StringTable.PercentFormat())}{StringTable.MaxDamageSuffix()}", penaltyColor));
		}

		if (item.Value < 0f)
		{
			lines.Add(($"{(item.Value * 100f).ToString(StringTable.PercentFormat())}{StringTable.ValueSuffix()}", penaltyColor));
		}

		if (item.Range < 0f)
		{
			lines.Add(($"{(item.Range * 100f).ToString(StringTable.PercentFormat())}{StringTable.RangeSuffix()}", penaltyColor));
		}

		if (item.MaxStack < 0)
		{
			lines.Add(($"{item.MaxStack.ToString(StringTable.IntegerFormat())}{StringTable.StackSuffix()}", penaltyColor));
		}

		if (item.Rarity == rarity.CURSED)
		{
			lines.Add((ItemDefinition.GetGradeDescription(item.Effect), Color.DarkOrchid));
		}

		if (item is ItemDefinition elemental && elemental.HasElement)
		{
			lines.Add((ElementalEffects.DescribeElement(elemental), ElementalEffects.GetElementColor(elemental.Element)));
		}

		if (item.Traits != 0)
		{
			lines.Add((StringTable.TraitPrefix() + TraitUtility.GetTraitName(item.Traits), new Color(200, 150, 255)));
		}

		if (!string.IsNullOrEmpty(item.Tooltip))
		{
			lines.Add((StringTable.TooltipPrefix() + item.Tooltip, giltColor));
		}

		// An item with nothing to show still gets one line, so the stats well is never empty.
		if (lines.Count == 0)
		{
			lines.Add((StringTable.NoStatsLine(), new Color(160, 150, 180)));
		}

		return lines;
	}
}
