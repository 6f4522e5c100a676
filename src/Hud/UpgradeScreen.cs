/*
 * Runs a full-screen overlay where the player spends the session's PendingAmount gold to raise
 * per-item counters. The items are laid out in three lanes of up to five rows, and an item can
 * require another to be owned first. Open pauses the session, and Close unpauses it only when no
 * dialog is active. While the overlay is visible, Update recomputes the layout, eases the hover
 * highlights, detects fresh left clicks and passes them to TrySpawn. Draw recomputes the same
 * layout and reads the hover state Update left behind, so Update should run first each frame. Both
 * methods do nothing until Open has been called.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Rendering;
using Core;
using Effects2;

namespace Hud
{
   internal class UpgradeScreen
   {
      /// <summary>
      /// These colours are always multiplied by openness when drawn, so the whole overlay fades in
      /// together during the first quarter second.
      /// </summary>
      private static readonly Color chamberBg = new Color(10, 8, 20);
      private static readonly Color chamberGold = new Color(255, 215, 0);
      private static readonly Color chamberViolet = new Color(180, 100, 255);
      private static readonly Color chamberText = new Color(210, 200, 240);
      private static readonly Color chamberMuted = new Color(155, 145, 185);

      /// <summary>
      /// isVisible gates Update and Draw. phaseTimer drives the looping sine animations. openTimer
      /// drives the fade-in and the click lockout. Open resets all three.
      /// </summary>
      private bool isVisible = false;
      private float phaseTimer = 0f;
      private float openTimer = 0f;
      private MouseState previousMouseState;
      /// <summary>
      /// Open sets this flag so that a mouse button still held from the click that opened the
      /// screen is ignored until it is released.
      /// </summary>
      private bool openedWithMouseHeld = false;
      /// <summary>
      /// cardRect and cardHoverAmount are parallel to ItemCatalog.Items by index and are sized
      /// once, so the catalog length must not change after construction.
      /// </summary>
      private readonly Rectangle[] cardRect = new Rectangle[ItemCatalog.Items.Length];
      private readonly float[] cardHoverAmount = new float[ItemCatalog.Items.Length];
      /// <summary>
      /// Each burst is drawn as an expanding fading disc, and Update removes it once its Age passes
      /// 0.7 seconds.
      /// </summary>
      private readonly List<Burst> cloneBursts = new List<Burst>();
      /// <summary>
      /// A value of -1 means the cursor is over no card. Otherwise it is an index into
      /// ItemCatalog.Items and cardRect.
      /// </summary>
      private int hoveredCard = -1;
      private Rectangle closeRect;
      /// <summary>
      /// New clicks arriving less than this many seconds after Open are ignored.
      /// </summary>
      private const float minimumOpenTime = 0.35f;
      /// <summary>
      /// CostRowY uses this to place the lane labels below five rows of cards.
      /// </summary>
      private const int rowCount = 5;
      private sealed class Burst { public Vector2 Origin; public Color Tint; public float Age; }

      public bool IsOpen => isVisible;

      /// <summary>
      /// Resets all per-visit state, including hover easing and leftover bursts. It captures the
      /// current mouse state so the first Update compares against a real previous state.
      /// </summary>
      public void Open()
      {
         isVisible = true;
         phaseTimer = 0f;
         openTimer = 0f;
         hoveredCard = -1;
         openedWithMouseHeld = true;
         previousMouseState = ScaledMouse.GetScaledState();
         cloneBursts.Clear();
         for (int lane = 0; lane < cardHoverAmount.Length; lane++) cardHoverAmount[lane] = 0f;
         // The session stays paused for as long as the screen is open.
         GameSession.GetInstance().IsPaused2 = true;
      }

      public void Close()
      {
         // Closing twice is harmless, because the early return keeps a second call from touching
         // the pause flag.
         if (!isVisible) return;
         isVisible = false;
         var game = GameSession.GetInstance();
         // The pause is left in place when a dialog is active.
         if (game.ActiveDialog == null) game.IsPaused2 = false;
      }

      public void Toggle()
      {
         if (isVisible) Close();
         else Open();
      }

      /// <summary>
      /// The position is not consulted. The whole screen counts as covered while the overlay is
      /// open.
      /// </summary>
      public bool IsOpenAt(Point mousePosition) { return isVisible; }

      private static int OrbCenterY => 150;

      /// <summary>
      /// Splits the height below the orb into five rows. For example, at height 1080 the formula
      /// gives (1080-150-350)/5 = 116, which is clamped to 112. At height 720 it gives 44, which is
      /// raised to 72.
      /// </summary>
      private int GetRowSpacing(int height)
      {
         return MathHelper.Clamp((height - OrbCenterY - 350) / 5, 72, 112);
      }

      /// <summary>
      /// Returns half the side length of a card square: 40% of the row spacing, capped at 46. At
      /// 112 spacing this is 44, and at 72 spacing it is 28.
      /// </summary>
      private int GetCardSize(int height)
      {
         return Math.Min(46, (int)(GetRowSpacing(height) * 0.40f));
      }

      /// <summary>
      /// Row 0 sits 150 pixels below the orb, at y = 300.
      /// </summary>
      private int GetFirstRowY()
      {
         return OrbCenterY + 150;
      }

      /// <summary>
      /// Lanes 0 and 2 sit one offset left and right of centre, and any other lane value sits at
      /// the centre. At width 1920 the offset is clamp(384, 230, 360) = 360, which puts the lanes
      /// at x = 600, 960 and 1320.
      /// </summary>
      private int GetLaneCenterX(int lane, int width)
      {
         int center = width / 2;
         int offset = MathHelper.Clamp(width / 5, 230, 360);

         return lane switch
         {
            0 => center - offset,
            2 => center + offset,
            _ => center
         };
      }

      /// <summary>
      /// Sets the y position of the lane labels, just below the fifth row and its cost pips. At
      /// height 1080 this is 300 + 5*112 + 44 + 30 = 934.
      /// </summary>
      private int CostRowY(int height)
      {
         return GetFirstRowY() + rowCount * GetRowSpacing(height) + GetCardSize(height) + 30;
      }

      /// <summary>
      /// Card.Losses is used as the row index and card.Wins as the lane index.
      /// </summary>
      private Point GetCardPosition(ItemCatalog.PlayerProfile card, int width, int height)
      {
         int y = GetFirstRowY() + card.Losses * GetRowSpacing(height);
         int x = GetLaneCenterX(card.Wins, width);

         return new Point(x, y);
      }

      private Point GetOrbPosition(int width)
      {
         return new Point(width / 2, OrbCenterY);
      }

      /// <summary>
      /// Both Update and Draw call this, so hit-testing and drawing use the same rectangles even
      /// after the screen size changes.
      /// </summary>
      private void GetLayout(int width, int height)
      {
         int cardSize = GetCardSize(height);

         for (int i = 0; i < ItemCatalog.Items.Length; i++)
         {
            Point p = GetCardPosition(ItemCatalog.Items[i], width, height);
            // Each rectangle is a square centred on the card point, with a side of twice cardSize.
            cardRect[i] = new Rectangle(p.X - cardSize, p.Y - cardSize, cardSize * 2, cardSize * 2);
         }

         // The close button is a 50-pixel square near the top-right corner.
         closeRect = new Rectangle(width - 72, 20, 50, 50);
      }

      public void Update(GameTime gameTime)
      {
         if (!isVisible)
         {
            return;
         }

         float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
         phaseTimer += elapsed;
         openTimer += elapsed;

         // The loop walks backwards so that RemoveAt does not shift an entry it has not yet
         // visited.
         for (int i = cloneBursts.Count - 1; i >= 0; i--)
         {
            cloneBursts[i].Age += elapsed;
            if (cloneBursts[i].Age > 0.7f) cloneBursts.RemoveAt(i);
         }

         var world = GameSession.GetInstance();
         GetLayout(world.ScreenWidth, world.ScreenHeight);

         var currentMouseState = ScaledMouse.GetScaledState();
         var mouse = currentMouseState.Position;
         // hoveredCard is rebuilt from scratch each frame. If rectangles overlapped, the highest
         // index under the cursor would win.
         hoveredCard = -1;

         for (int i = 0; i < cardRect.Length; i++)
         {
            bool isHovered = cardRect[i].Contains(mouse);

            if (isHovered) hoveredCard = i;

            // Hover eases at 7 units per second, so a card goes from 0 to fully highlighted in
            // about 0.14 seconds and fades back at the same rate.
            cardHoverAmount[i] = MathHelper.Clamp(
               cardHoverAmount[i] + (isHovered ? elapsed * 7f : -elapsed * 7f), 0f, 1f);
         }

         // Layout and hover keep updating while the opening click is still held, but no click is
         // processed. previousMouseState is still refreshed so the release is seen as the prior
         // state.
         if (openedWithMouseHeld)
         {
            if (currentMouseState.LeftButton == ButtonState.Released) openedWithMouseHeld = false;
            previousMouseState = currentMouseState;
            return;
         }

         // Only the frame where the button goes from released to pressed counts. Holding the
         // button down therefore buys at most once.
         bool isNewClick = currentMouseState.LeftButton == ButtonState.Pressed
                        && previousMouseState.LeftButton == ButtonState.Released;

         previousMouseState = currentMouseState;

         // The close button is checked before the cards, so a click on it never reaches TrySpawn.
         if (!isNewClick || openTimer < minimumOpenTime) return;

         if (closeRect.Contains(mouse))
         {
            Close();
            return;
         }

         if (hoveredCard >= 0)
         {
            // The burst is centred on the clicked card's rectangle.
            TrySpawn(ItemCatalog.Items[hoveredCard], cardRect[hoveredCard].Center.ToVector2());
         }
      }

      /// <summary>
      /// The checks run in order: the counter already at card.Rank, then a required item not owned,
      /// then too little gold. Only the last two post a message, and gold is deducted only when all
      /// three pass.
      /// </summary>
      private void TrySpawn(ItemCatalog.PlayerProfile card, Vector2 burstCenter)
      {
         var world = GameSession.GetInstance();

         // A capped item returns silently, with no message and no cost.
         if (world.GetCounter(card.Name) >= card.Rank)
         {
            return;
         }

         var requiredOption = ItemCatalog.FindPrerequisite(card);

         // The prerequisite counts as met once its counter is above zero. One copy is enough.
         if (requiredOption != null && world.GetCounter(requiredOption.Name) <= 0)
         {
            world.Messages.Add($"{card.Notes}: spawn {requiredOption.Notes} first!");
            // Messages and MessageTimes are appended together so the two lists stay the same
            // length.
            world.MessageTimes.Add(0);
            return;
         }

         if (world.PendingAmount < card.Priority)
         {
            world.Messages.Add($"Not enough gold: have {world.PendingAmount} / need {card.Priority}");
            world.MessageTimes.Add(0);
            return;
         }

         // Gold is removed before RecordEvent. The message below reads the counter after
         // RecordEvent, so it shows whatever RecordEvent changed.
         world.PendingAmount -= card.Priority;
         world.RecordEvent(card.Name);

         // The burst takes the colour of the card's lane.
         cloneBursts.Add(new Burst { Origin = burstCenter, Tint = ItemCatalog.GroupColors[card.Wins], Age = 0f });

         AudioManager.PlaySoundAt(world.EffectHost.Effect15(), 0.9f, null, null, 5000f);

         world.Messages.Add($"{card.Notes} Cloned! {world.GetCounter(card.Name)}/{card.Rank}");
         world.MessageTimes.Add(0);
      }

      /// <summary>
      /// Draws back to front: backdrop and gradients, starfield and embers, lane glows, heading,
      /// gold lines, orb, connecting dots, lane labels, cards, bursts, close button and hint. The
      /// tooltip comes last so it sits on top of everything.
      /// </summary>
      public void Draw(SpriteBatch spriteBatch)
      {
         if (!isVisible)
         {
            return;
         }

         var world = GameSession.GetInstance();
         var pixel = world.textures.GetTexture01();
         var font = world.Font;

         // Nothing is drawn without the one-pixel texture and the font. Every shape here is a
         // scaled draw of that pixel.
         if (pixel == null || font == null) return;

         int width = world.ScreenWidth;
         int height = world.ScreenHeight;
         // The layout is recomputed so drawing matches the current screen size, even if Update has
         // not run since a resize.
         GetLayout(width, height);

         // Openness ramps linearly from 0 to 1 over the first 0.25 seconds after Open.
         float openness = MathHelper.Clamp(openTimer * 4f, 0f, 1f);
         // Pulse swings between 0 and 1 with a period of about 2.5 seconds (2π / 2.5).
         float pulse = (float)(Math.Sin(phaseTimer * 2.5f) * 0.5f + 0.5f);

         var fullScreen = new Rectangle(0, 0, width, height);
         spriteBatch.Draw(pixel, fullScreen, Color.Black * (0.93f * openness));

         // Warm gradient across the top 42% of the screen, and a violet gradient across the bottom
         // quarter.
         LootPicker.DrawVerticalGradient(spriteBatch, pixel, new Rectangle(0, 0, width, (int)(height * 0.42f)),
            new Color(46, 34, 10), new Color(10, 8, 20), 0.6f * openness);
         LootPicker.DrawVerticalGradient(spriteBatch, pixel, new Rectangle(0, height - height / 4, width, height / 4),
            new Color(10, 8, 20), new Color(26, 14, 40), 0.7f * openness);

         DrawStarfield(spriteBatch, pixel, width, height, openness);

         LootPicker.DrawEmbers(spriteBatch, pixel, fullScreen, chamberGold, phaseTimer, 1, 26, 0.45f * openness);

         // Places a faint wide disc 30 pixels below the last card of each lane that has items.
         for (int lane = 0; lane < 3; lane++)
         {
            ItemCatalog.PlayerProfile laneCard = null;

            foreach (var card in ItemCatalog.ItemsInGroup(lane))
            {
               laneCard = card;   // laneCard ends up being the last (bottom-most) card of this lane
            }

            if (laneCard != null)
            {
               var laneBase = GetCardPosition(laneCard, width, height);

               LootPicker.DrawDisc(spriteBatch, pixel, new Point(laneBase.X, laneBase.Y + 30), 130,
                  ItemCatalog.GroupColors[lane] * (0.05f * openness), Color.Transparent);
            }
         }

         string heading = "CLONE CHAMBER";
         float headingScale = 2.3f;
         Vector2 headingSize = font.MeasureString(heading) * headingScale;
         Vector2 headingPos = new Vector2((width - headingSize.X) / 2f, 16f);

         // The heading is drawn three times: a black shadow offset by 4, a violet layer offset by
         // 2, and gold on top that brightens slightly with pulse.
         spriteBatch.DrawString(font, heading, headingPos + new Vector2(4f, 4f), Color.Black * (0.75f * openness), 0f, Vector2.Zero, headingScale, SpriteEffects.None, 0f);
         spriteBatch.DrawString(font, heading, headingPos + new Vector2(2f, 2f), chamberViolet * (0.55f * openness), 0f, Vector2.Zero, headingScale, SpriteEffects.None, 0f);
         spriteBatch.DrawString(font, heading, headingPos, Color.Lerp(chamberGold, Color.White, 0.2f * pulse) * openness, 0f, Vector2.Zero, headingScale, SpriteEffects.None, 0f);

         int rulerY = (int)(headingPos.Y + headingSize.Y / 2f);
         int rulerPad = 170;

         // Both ends use the same colour, so each gradient call draws a solid 3-pixel gold line,
         // 170 wide. The lines sit 26 pixels to either side of the heading text.
         LootPicker.DrawVerticalGradient(spriteBatch, pixel, new Rectangle((int)headingPos.X - rulerPad - 26, rulerY - 1, rulerPad, 3), chamberGold, chamberGold, 0.55f * openness);
         LootPicker.DrawVerticalGradient(spriteBatch, pixel, new Rectangle((int)(headingPos.X + headingSize.X) + 26, rulerY - 1, rulerPad, 3), chamberGold, chamberGold, 0.55f * openness);
         LootPicker.DrawSweepGlint(spriteBatch, pixel, new Rectangle((int)headingPos.X, (int)headingPos.Y, (int)headingSize.X, (int)headingSize.Y), phaseTimer, 0.35f * openness);

         // Which line appears depends on Menus.PlayerProfile.HasToken. "N0" formats the total with
         // group separators and no decimals.
         string balance = Menus.PlayerProfile.HasToken
            ? "Host Gold: " + Menus.PlayerProfile.RoguelikeLabel + "   •   Total Gold: " + Menus.PlayerProfile.RoguelikePoints.ToString("N0")
            : "Offline run — gold earned here won't count.";

         Vector2 balanceSize = font.MeasureString(balance) * 0.9f;

         spriteBatch.DrawString(font, balance, new Vector2((width - balanceSize.X) / 2f, headingPos.Y + headingSize.Y + 6f), chamberText * (0.9f * openness), 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);

         string wallet = $"Current Gold  {world.PendingAmount}";
         float walletScale = 1.4f;
         Vector2 walletSize = font.MeasureString(wallet) * walletScale;
         // The chip pads the text by 18 pixels horizontally and 9 vertically on each side.
         var walletChip = new Rectangle(28, 24, (int)walletSize.X + 36, (int)walletSize.Y + 18);

         // A border 3 pixels wider on each side is drawn first. Its alpha pulses between 0.55 and
         // 0.85, and the gradient chip covers its middle.
         spriteBatch.Draw(pixel,
            new Rectangle(walletChip.X - 3, walletChip.Y - 3, walletChip.Width + 6, walletChip.Height + 6),
            chamberGold * ((0.55f + 0.3f * pulse) * openness));

         LootPicker.DrawVerticalGradient(spriteBatch, pixel, walletChip, new Color(38, 28, 8), chamberBg,
            0.97f * openness);

         spriteBatch.DrawString(font, wallet, new Vector2(walletChip.X + 18 + 2, walletChip.Y + 9 + 2), Color.Black * (0.7f * openness), 0f, Vector2.Zero, walletScale, SpriteEffects.None, 0f);
         spriteBatch.DrawString(font, wallet, new Vector2(walletChip.X + 18, walletChip.Y + 9), chamberGold * openness, 0f, Vector2.Zero, walletScale, SpriteEffects.None, 0f);

         var player = GetOrbPosition(width);

         // Rings are drawn from the largest radius (216) down to the smallest (86). Their
         // translucent layers stack, so the glow is brightest at the orb's centre.
         for (int ring = 6; ring >= 1; ring--)
         {
            LootPicker.DrawDisc(spriteBatch, pixel, player, 60 + ring * 26, chamberGold * (0.035f * openness * (0.6f + 0.4f * pulse)), Color.Transparent);
         }

         for (int star = 0; star < 8; star++)
         {
            // Eight sparkles are spaced 45 degrees apart and orbit at 0.8 radians per second. The
            // radius wobbles between 68 and 80.
            float angle = phaseTimer * 0.8f + star * MathHelper.TwoPi / 8f;
            float distance = 74f + 6f * (float)Math.Sin(phaseTimer * 3f + star);
            // The vertical offset is scaled by 0.55, which flattens the orbit into an ellipse.
            var starPos = new Vector2(player.X + (float)Math.Cos(angle) * distance, player.Y + (float)Math.Sin(angle) * distance * 0.55f);
            // Even-numbered sparkles are 3 pixels wide and odd-numbered ones are 5.
            int twinkle = 3 + (star % 2) * 2;

            spriteBatch.Draw(pixel, new Rectangle((int)starPos.X - twinkle / 2, (int)starPos.Y - twinkle / 2, twinkle, twinkle), chamberGold * ((0.45f + 0.45f * (float)Math.Sin(phaseTimer * 4f + star)) * openness));
         }

         var orbIcon = world.GetParticleTexture();

         if (orbIcon != null)
         {
            int iconSize = 104;
            // Menus.PlayerProfile.RoguelikeLevel is clamped to 0..5 before being passed to
            // DrawFrame.
            GameSession.DrawFrame(spriteBatch, orbIcon, Math.Clamp(Menus.PlayerProfile.RoguelikeLevel, 0, 5), new Rectangle(player.X - iconSize / 2, player.Y - iconSize / 2, iconSize, iconSize),
               openness);
         }
         else
         {
            // If no particle texture is available, a plain gold disc stands in for the orb.
            LootPicker.DrawDisc(spriteBatch, pixel, player, 36, chamberGold * (0.85f * openness), Color.White * openness);
         }

         for (int lane = 0; lane < 3; lane++)
         {
            Color laneTint = ItemCatalog.GroupColors[lane];
            ItemCatalog.PlayerProfile earlierCard = null;
            ItemCatalog.PlayerProfile earlierLaneCard = null;

            foreach (var card in ItemCatalog.ItemsInGroup(lane))
            {
               Point pos = GetCardPosition(card, width, height);
               // The first card in a lane connects back to the orb. Each later card connects to
               // the card before it.
               Point from = earlierLaneCard == null ? player : GetCardPosition(earlierLaneCard, width, height);
               // For the first card, the line lights up once that card itself is owned. For later
               // cards, it lights up once the previous card is owned.
               bool prereqMet = earlierLaneCard == null
                  ? world.GetCounter(card.Name) > 0
                  : world.GetCounter(earlierLaneCard.Name) > 0;

               DrawSynapse(spriteBatch, pixel, from, pos, laneTint, openness, prereqMet);

               earlierLaneCard = card;
               earlierCard = card;
            }

            if (earlierCard != null)
            {
               int col = GetLaneCenterX(lane, width);
               Point tip = GetCardPosition(earlierCard, width, height);
               // After the loop, earlierCard holds the lane's last card. A dashed line runs from
               // just below that card down to the label row.
               int ribbonTop = tip.Y + GetCardSize(height) + 8;
               int ribbonBottom = CostRowY(height);

               // The dashes are 5 pixels tall and repeat every 12 pixels. They stop 6 pixels short
               // of the label.
               for (int y = ribbonTop; y < ribbonBottom - 6; y += 12)
               {
                  spriteBatch.Draw(pixel, new Rectangle(col - 1, y, 3, 5), laneTint * (0.28f * openness));
               }

               string lanePinned = ItemCatalog.GroupNames[lane];
               float lanePinnedScale = 1.15f;
               Vector2 lanePinnedSize = font.MeasureString(lanePinned) * lanePinnedScale;
               Vector2 lanePinnedPos = new Vector2(col - lanePinnedSize.X / 2f,
                  ribbonBottom);

               spriteBatch.DrawString(font, lanePinned, lanePinnedPos + new Vector2(2f, 2f), Color.Black * (0.75f * openness), 0f, Vector2.Zero, lanePinnedScale, SpriteEffects.None, 0f);
               spriteBatch.DrawString(font, lanePinned, lanePinnedPos, laneTint * openness, 0f, Vector2.Zero, lanePinnedScale, SpriteEffects.None, 0f);
               // The label is underlined with a 2-pixel bar that extends 6 pixels past the text on
               // each side. ItemCatalog.GroupLabels text goes below it at 0.75 scale.
               spriteBatch.Draw(pixel, new Rectangle((int)lanePinnedPos.X - 6, (int)(lanePinnedPos.Y + lanePinnedSize.Y + 1f), (int)lanePinnedSize.X + 12, 2), laneTint * (0.6f * openness));

               string growsPinned = ItemCatalog.GroupLabels[lane];
               Vector2 growsSize = font.MeasureString(growsPinned) * 0.75f;

               spriteBatch.DrawString(font, growsPinned, new Vector2(col - growsSize.X / 2f, lanePinnedPos.Y + lanePinnedSize.Y + 8f), chamberMuted * openness, 0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0f);
            }
         }

         for (int i = 0; i < ItemCatalog.Items.Length; i++)
         {
            DrawCard(spriteBatch, pixel, font, i, openness, pulse);
         }

         foreach (var burst in cloneBursts)
         {
            // burstT runs from 0 to 1 over the 0.7-second life that Update enforces. At Age 0.35,
            // for example, burstT is 0.5, the radius is 75 and the outer alpha is 0.175 times
            // openness.
            float burstT = burst.Age / 0.7f;
            int burstRadius = (int)(30f + burstT * 90f);

            LootPicker.DrawDisc(spriteBatch, pixel,
               new Point((int)burst.Origin.X, (int)burst.Origin.Y), burstRadius,
               burst.Tint * ((1f - burstT) * 0.35f * openness), Color.Transparent);
            LootPicker.DrawDisc(spriteBatch, pixel,
               new Point((int)burst.Origin.X, (int)burst.Origin.Y), (int)(burstRadius * 0.6f),
               Color.White * ((1f - burstT) * 0.3f * openness), Color.Transparent);
         }

         // The close button's hover state is read from a fresh mouse sample, not from hoveredCard.
         bool backHovered = closeRect.Contains(ScaledMouse.GetScaledState().Position);

         spriteBatch.Draw(pixel, new Rectangle(closeRect.X - 2, closeRect.Y - 2, closeRect.Width + 4, closeRect.Height + 4), (backHovered ? chamberGold : chamberMuted) * (0.7f * openness));
         spriteBatch.Draw(pixel, closeRect, chamberBg * (0.95f * openness));

         Vector2 closeLabelSize = font.MeasureString("X");

         spriteBatch.DrawString(font, "X", new Vector2(closeRect.Center.X - closeLabelSize.X / 2f, closeRect.Center.Y - closeLabelSize.Y / 2f), (backHovered ? chamberGold : chamberText) * openness);

         string hint = "C or Back to return";
         float hintScale = 0.85f;
         Vector2 hintSize = font.MeasureString(hint) * hintScale;

         spriteBatch.DrawString(font, hint, new Vector2((width - hintSize.X) / 2f, height - 44), chamberMuted * openness, 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);

         if (hoveredCard >= 0)
         {
            DrawTooltip(spriteBatch, pixel, font, ItemCatalog.Items[hoveredCard], cardRect[hoveredCard], width, height, openness);
         }
      }

      private void DrawStarfield(SpriteBatch spriteBatch, Texture2D pixel, int width, int height, float openness)
      {
         int starCount = 70;

         for (int star = 0; star < starCount; star++)
         {
            // Each star's position comes from its index alone, so the field is identical every
            // frame. The multiply is done in long and truncated to int. The mask then clears the
            // sign bit so the modulo below is never negative.
            int sx = (int)(star * 2654435761L) & 0x7fffffff;
            int sy = (int)(star * 40503 + 977) & 0x7fffffff;

            int x = sx % width;
            int y = sy % height;

            // Brightness stays between 0.25 and 1. The five distinct speeds (star % 5) and the
            // per-star phase keep the stars from twinkling in step.
            float twinkle = 0.25f + 0.75f * (float)(Math.Sin(phaseTimer * (0.8f + (star % 5) * 0.33f) + star) * 0.5 + 0.5);
            // Every third star is 2 pixels wide, and the rest are 1.
            int size = 1 + (star % 3 == 0 ? 1 : 0);

            spriteBatch.Draw(pixel, new Rectangle(x, y, size, size), Color.White * (0.28f * twinkle * openness));
         }
      }

      /// <summary>
      /// Draws a dotted connection from one point to another: glowing with travelling pulses when
      /// unlocked, or small dim dots otherwise.
      /// </summary>
      private void DrawSynapse(SpriteBatch spriteBatch, Texture2D pixel, Point from, Point to, Color tint, float openness, bool unlocked)
      {
         var a = from.ToVector2();
         var b = to.ToVector2();
         Vector2 delta = b - a;
         float distance = delta.Length();

         // Points less than a pixel apart are skipped. This also keeps the normalisation below
         // from dividing by zero.
         if (distance < 1f) return;

         delta /= distance;

         // Dots fall about every 13 pixels, with at least 6 steps. For example, 112 pixels gives 8
         // steps, and the inclusive loop then draws 9 dots including both ends.
         int steps = Math.Max(6, (int)(distance / 13f));
         var dim = new Color(58, 52, 82);

         for (int step = 0; step <= steps; step++)
         {
            Vector2 node = a + delta * (distance * step / steps);

            if (unlocked)
            {
               // Each lit dot is a 10-pixel tinted halo with a 6-pixel core whose brightness
               // ripples along the line.
               spriteBatch.Draw(pixel, new Rectangle((int)node.X - 5, (int)node.Y - 5, 10, 10), tint * (0.18f * openness));

               float glow = 0.8f + 0.2f * (float)Math.Sin(phaseTimer * 4f + step * 0.7f);

               spriteBatch.Draw(pixel, new Rectangle((int)node.X - 3, (int)node.Y - 3, 6, 6), Color.Lerp(tint, Color.White, 0.25f) * (glow * openness));
            }
            else
            {
               spriteBatch.Draw(pixel, new Rectangle((int)node.X - 2, (int)node.Y - 2, 4, 4), dim * (0.6f * openness));
            }
         }

         if (unlocked)
         {
            for (int pulse = 0; pulse < 2; pulse++)
            {
               // Two pulses half a length apart travel from the start point to the end point. Each
               // crossing takes about 1.8 seconds (1/0.55), and then the pulse wraps back to the
               // start.
               float travel = (phaseTimer * 0.55f + pulse * 0.5f) % 1f;
               Vector2 pulseNode = a + delta * (distance * travel);

               spriteBatch.Draw(pixel, new Rectangle((int)pulseNode.X - 4, (int)pulseNode.Y - 4, 8, 8), tint * (0.5f * openness));
               spriteBatch.Draw(pixel, new Rectangle((int)pulseNode.X - 2, (int)pulseNode.Y - 2, 4, 4), Color.White * (0.9f * openness));
            }
         }
      }

      private void DrawCard(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, int index, float openness, float pulse)
      {
         var world = GameSession.GetInstance();
         ItemCatalog.PlayerProfile card = ItemCatalog.Items[index];
         Rectangle rect = cardRect[index];
         Point center = rect.Center;
         Color tint = ItemCatalog.GroupColors[card.Wins];

         int have = world.GetCounter(card.Name);
         ItemCatalog.PlayerProfile requiredPrevious = ItemCatalog.FindPrerequisite(card);
         // A card with no prerequisite is always treated as unlocked.
         bool prereqMet = requiredPrevious == null || world.GetCounter(requiredPrevious.Name) > 0;
         bool atCap = have >= card.Rank;
         // The gold glow appears only when a click would actually succeed, so it uses the same
         // three conditions as TrySpawn.
         bool affordable = prereqMet && !atCap && world.PendingAmount >= card.Priority;

         float hover = cardHoverAmount[index];
         // Hover grows the drawn disc by up to 6 pixels in radius. The hit rectangle in cardRect
         // stays the same size.
         int halfSize = rect.Width / 2 + (int)(hover * 6f);

         if (affordable)
         {
            LootPicker.DrawDisc(spriteBatch, pixel, center, halfSize + 14, chamberGold * ((0.1f + 0.1f * pulse) * openness), Color.Transparent);
            LootPicker.DrawDisc(spriteBatch, pixel, center, halfSize + 8, chamberGold * ((0.18f + 0.16f * pulse) * openness), Color.Transparent);
         }
         else if (have > 0)
         {
            LootPicker.DrawDisc(spriteBatch, pixel, center, halfSize + 9, tint * (0.22f * openness), Color.Transparent);
         }

         // The ring colour is chosen in priority order: gold at the cap, the lane tint when owned,
         // a muted tint when unlocked, and dark grey when locked.
         Color ringColor = atCap ? chamberGold : (have > 0 ? tint : (prereqMet ? Color.Lerp(tint, chamberMuted, 0.4f) : new Color(58, 52, 78)));

         LootPicker.DrawDisc(spriteBatch, pixel, center, halfSize, ringColor * openness, Color.Transparent);

         if (have > 0)
         {
            LootPicker.DrawDisc(spriteBatch, pixel, center, halfSize - 3, Color.Lerp(ringColor, Color.White, 0.45f) * (0.8f * openness), Color.Transparent);
         }

         // Owned cards inset the fill by 6 instead of 4. This leaves a 3-pixel bright band from
         // the disc drawn just above.
         LootPicker.DrawDisc(spriteBatch, pixel, center, halfSize - (have > 0 ? 6 : 4), Color.Lerp(chamberBg, tint, have > 0 ? 0.26f : 0.08f) * (0.98f * openness), Color.Transparent);

         // card.Summary is used as the texture key for the icon. If no texture is returned, the
         // icon is skipped.
         Texture2D icon = world.textures.LoadTexture(card.Summary);

         if (icon != null)
         {
            int iconSize = (int)(halfSize * 1.05f);
            float iconAlpha = have > 0 ? 1f : (prereqMet ? 0.8f : 0.35f);

            spriteBatch.Draw(icon,
               new Rectangle(center.X - iconSize / 2, center.Y - iconSize / 2, iconSize,
                  iconSize), Color.White * (iconAlpha * openness));
         }

         int pipSize = 10;
         int pipGap = 5;
         // Card.Rank pips are centred under the card, each 10 pixels wide with 5-pixel gaps. Rank
         // 3, for example, spans 40 pixels, starting 20 pixels left of centre.
         int pipsWidth = card.Rank * pipSize + (card.Rank - 1) * pipGap;
         int pipLeft = center.X - pipsWidth / 2;
         int pipY = rect.Bottom + 10;

         for (int pip = 0; pip < card.Rank; pip++)
         {
            var pipRect = new Rectangle(pipLeft + pip * (pipSize + pipGap), pipY, pipSize, pipSize);

            spriteBatch.Draw(pixel, new Rectangle(pipRect.X - 1, pipRect.Y - 1, pipSize + 2, pipSize + 2), Color.Black * (0.5f * openness));

            // Pips with an index below the owned count are filled with the lane tint and a white
            // core.
            spriteBatch.Draw(pixel, pipRect,
               (pip < have ? tint : new Color(50, 45, 70)) * openness);

            if (pip < have)
            {
               spriteBatch.Draw(pixel, new Rectangle(pipRect.X + 2, pipRect.Y + 2, pipSize - 4,
                  pipSize - 4), Color.White * (0.55f * openness));
            }
         }

         // The cost appears above the card once hover passes 0.4. It is gold when the card is
         // affordable and red otherwise, and it is hidden at the cap.
         if (hover > 0.4f && !atCap)
         {
            string costLabel = $"{card.Priority}";
            float costScale = 0.9f;
            Vector2 costSize = font.MeasureString(costLabel) * costScale;
            Vector2 costPos = new Vector2(center.X - costSize.X / 2f, rect.Y - 30);

            spriteBatch.DrawString(font, costLabel, costPos + Vector2.One, Color.Black * (0.7f * hover * openness), 0f, Vector2.Zero, costScale, SpriteEffects.None, 0f);

            spriteBatch.DrawString(font, costLabel, costPos, (affordable ? chamberGold : new Color(255, 110, 110)) * (hover * openness), 0f, Vector2.Zero, costScale, SpriteEffects.None, 0f);
         }

         // Capped cards get two crossing gold bars above them instead of a cost.
         if (atCap)
         {
            float checkPulse = 0.7f + 0.3f * pulse;

            spriteBatch.Draw(pixel, new Rectangle(center.X - 2, rect.Y - 18, 4, 12), chamberGold * (checkPulse * openness));

            spriteBatch.Draw(pixel, new Rectangle(center.X - 6, rect.Y - 14, 12, 4), chamberGold * (checkPulse * openness));
         }
      }

      /// <summary>
      /// Sizes a panel to its four text lines. It places the panel beside the card and keeps it on
      /// screen, then draws a tinted border, an accent stripe on the left, and the lines from top
      /// to bottom.
      /// </summary>
      private void DrawTooltip(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, ItemCatalog.PlayerProfile card, Rectangle rect, int width, int height, float openness)
      {
         var world = GameSession.GetInstance();
         int have = world.GetCounter(card.Name);
         ItemCatalog.PlayerProfile requiredPrevious = ItemCatalog.FindPrerequisite(card);
         bool prereqMet = requiredPrevious == null || world.GetCounter(requiredPrevious.Name) > 0;
         bool atCap = have >= card.Rank;

         Color tint = ItemCatalog.GroupColors[card.Wins];
         string name = card.Notes;
         string progress = $"Clones  {have} / {card.Rank}   •   {ItemCatalog.GroupNames[card.Wins]}";
         string description = card.Title;
         string action;

         // When prereqMet is false, requiredPrevious must be non-null. A null prerequisite makes
         // prereqMet true, so the last branch can safely read its Notes.
         if (atCap)
         {
            action = "Fully upgraded";
         }
         else if (prereqMet)
         {
            // The plural "coins" is used only when the cost is above 1.
            action = $"Clone for {card.Priority} gold coin{(card.Priority > 1 ? "s" : "")}";
         }
         else
         {
            action = "Requires " + requiredPrevious.Notes;
         }

         float nameScale = 1.15f;
         float lineScale = 0.8f;
         float smallScale = 0.9f;
         float actionScale = 0.9f;

         Vector2 nameSize = font.MeasureString(name) * nameScale;
         Vector2 progressSize = font.MeasureString(progress) * lineScale;
         Vector2 descSize = font.MeasureString(description) * smallScale;
         Vector2 actionSize = font.MeasureString(action) * actionScale;

         // The width is the widest line plus 20 pixels of padding on each side. The height is the
         // sum of the line heights plus 54 for the gaps and margins.
         int tipWidth = (int)Math.Max(Math.Max(nameSize.X, progressSize.X), Math.Max(descSize.X, actionSize.X)) + 40;
         int tipHeight = (int)(nameSize.Y + progressSize.Y + descSize.Y + actionSize.Y) + 54;

         int tipX = rect.Right + 18;

         // The panel sits 18 pixels to the right of the card. If that would pass 8 pixels from the
         // right edge, it flips to the left side, but never past x = 8.
         if (tipX + tipWidth > width - 8)
         {
            tipX = Math.Max(8, rect.X - tipWidth - 18);
         }

         // The top is aligned 10 pixels above the card, then clamped so the panel keeps an 8-pixel
         // margin at the top and bottom.
         int tipY = Math.Clamp(rect.Y - 10, 8, height - tipHeight - 8);

         var tipRect = new Rectangle(tipX, tipY, tipWidth, tipHeight);

         spriteBatch.Draw(pixel, new Rectangle(tipRect.X - 3, tipRect.Y - 3, tipWidth + 6, tipHeight + 6), tint * (0.85f * openness));

         LootPicker.DrawVerticalGradient(spriteBatch, pixel, tipRect, new Color(26, 20, 44), chamberBg,
            0.97f * openness);

         spriteBatch.Draw(pixel, new Rectangle(tipRect.X, tipRect.Y, 4, tipHeight), tint * (0.8f * openness));

         float lineY = tipY + 14;

         spriteBatch.DrawString(font, name, new Vector2(tipX + 20 + 1, lineY + 1), Color.Black * (0.7f * openness), 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
         spriteBatch.DrawString(font, name, new Vector2(tipX + 20, lineY), tint * openness, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
         lineY += nameSize.Y + 3;

         spriteBatch.DrawString(font, progress, new Vector2(tipX + 20, lineY), chamberMuted * openness, 0f, Vector2.Zero, lineScale, SpriteEffects.None, 0f);
         lineY += progressSize.Y + 10;

         spriteBatch.DrawString(font, description, new Vector2(tipX + 20, lineY), chamberText * openness, 0f, Vector2.Zero, smallScale, SpriteEffects.None, 0f);
         lineY += descSize.Y + 10;

         // The action line is gold unless a required item is missing, in which case it is red.
         Color actionColor = atCap ? chamberGold : (!prereqMet ? new Color(255, 110, 110) : chamberGold);

         spriteBatch.DrawString(font, action, new Vector2(tipX + 20, lineY), actionColor * openness, 0f, Vector2.Zero, actionScale, SpriteEffects.None, 0f);
      }
   }
}
