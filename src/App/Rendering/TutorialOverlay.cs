/*
 * Runs a 25-step in-game tutorial as a state machine and draws it as a centred text panel, plus an
 * animated frame and arrow around a target rectangle. Update runs once per frame. It clears the
 * highlight and hint, reads edge-triggered Space or Enter presses as confirmation, then lets the
 * current step set the title, body, hint and highlight and decide whether to advance. Advancing
 * normally goes through SetStep, which grants a one-time reward and records the baselines that
 * later steps compare against. Draw renders whatever Update left in those fields, and wraps the
 * body through a cache keyed on text and width.
 */
using System;
using System.Collections.Generic;
using App.Strings;
using Core;
using EvvaBex;
using Hud;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace App.Rendering
{
	internal class TutorialOverlay
	{
		/// <summary>
		/// Starts at Intro, the first enum member. A few fallback transitions assign this field
		/// directly instead of calling SetStep, so none of SetStep's entry actions run for them.
		/// </summary>
		private TutorialStep step;

		/// <summary>
		/// Once cleared by confirming the Complete step, both Update and Draw return without doing
		/// anything, and nothing in this class sets it back to true.
		/// </summary>
		private bool enabled = true;

		private string title = StringTable.t();

		/// <summary>
		/// Unlike highlight, hint and pulseHint, title and body are not reset each frame, so a
		/// branch that leaves them alone keeps showing the text from an earlier frame.
		/// </summary>
		private string body = StringTable.t();

		private string hint = StringTable.t();

		/// <summary>
		/// Rectangle.Empty means nothing is framed and no arrow is drawn.
		/// </summary>
		private Rectangle highlight = Rectangle.Empty;

		/// <summary>
		/// This and the next two are snapshots taken by SetStep on entering LightTarget, LinkCheck
		/// and LinkTarget; each of those steps advances once its live total rises above the
		/// snapshot, and -1 means no snapshot has been taken yet.
		/// </summary>
		private int lightBaseline = -1;

		private int itemBaseline = -1;

		private int linkBaseline = -1;

		/// <summary>
		/// Together with wrappedText and wrappedWidth, this caches the wrapped body, which is
		/// rebuilt only when the body text or the available width changes.
		/// </summary>
		private readonly List<string> wrappedLines = new List<string>();

		private readonly SpriteFont font;

		private readonly Texture2D pixel;

		/// <summary>
		/// Seconds accumulated only while the tutorial is enabled and a local player exists; every
		/// sine pulse in the drawing code is driven by it.
		/// </summary>
		private float elapsed;

		/// <summary>
		/// Holds the keyboard state from the previous Update, so a key counts only on the frame it
		/// goes down and not while it is held.
		/// </summary>
		private KeyboardState previousKeyboard;

		/// <summary>
		/// When true, the hint's alpha pulses instead of staying at 0.8.
		/// </summary>
		private bool pulseHint;

		private bool rewardGranted;

		private string wrappedText;

		private int wrappedWidth = -1;

		private const float BodyScale = 0.95f;

		private const float TitleScale = 1.25f;

		private const float HintScale = 0.72f;

		/// <summary>
		/// Kind values that HasAdjacentElement accepts as neighbours. The centre's own kind is in
		/// this set, so a second building of that kind next to it also counts, while the centre
		/// itself is excluded by reference.
		/// </summary>
		private static readonly HashSet<string> AdjacentTypes = new HashSet<string>
		{
			StringTable.je(), StringTable.jj(), StringTable.jD(), StringTable.jF(), StringTable.jf(), StringTable.jJ(), StringTable.jg(), StringTable.jA(), StringTable.ja(), StringTable.jG(),
			StringTable.fB()
		};

		private static readonly Color Gold = new Color(255, 215, 0);

		private static readonly Color Violet = new Color(180, 100, 255);

		public bool IsEnabled
		{
			get
			{
				return enabled;
			}
			private set
			{
				enabled = value;
			}
		}

		/// <summary>
		/// Reads the font and texture from the GameSession singleton, so the session must already
		/// exist. Seeding previousKeyboard with the current state stops a key that is already held
		/// from counting as a press on the first frame.
		/// </summary>
		public TutorialOverlay()
		{
			font = GameSession.GetInstance().Font;
			pixel = GameSession.GetInstance().textures.GetTexture01();
			previousKeyboard = Keyboard.GetState();
		}

		public void Update(GameTime gameTime)
		{
			// While disabled, or while there is no session or local player, elapsed does not
			// advance and no step can change.
			if (!this.IsEnabled)
			{
				return;
			}
			GameSession session = GameSession.GetInstance();
			if (session == null || session.LocalPlayer == null)
			{
				return;
			}
			elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
			// These three are reset every frame, so only the current step's branch decides whether
			// anything is highlighted, pulsing or hinted.
			highlight = Rectangle.Empty;
			pulseHint = false;
			hint = StringTable.t();
			bool confirm = false;
			// Confirmation is read only while the session is not paused, but previousKeyboard is
			// updated either way. A key pressed during a pause therefore does not register after
			// play resumes unless it is released and pressed again.
			KeyboardState keyboard = Keyboard.GetState();
			if (!session.IsPaused())
			{
				if (keyboard.IsKeyDown(Keys.Space) && !previousKeyboard.IsKeyDown(Keys.Space))
				{
					confirm = true;
				}
				if (keyboard.IsKeyDown(Keys.Enter) && !previousKeyboard.IsKeyDown(Keys.Enter))
				{
					confirm = true;
				}
			}
			previousKeyboard = keyboard;
			// Message steps advance on confirm. Build steps advance once FindOwnedBuilding sees
			// the wanted kind, and the later steps watch the session, the panel or the running
			// totals.
			switch (step)
			{
			case TutorialStep.Intro:
				ShowMessage(StringTable.aLX(), StringTable.aLx());
				if (confirm)
				{
					SetStep(TutorialStep.IntroAwait);
				}
				break;
			case TutorialStep.IntroAwait:
				title = StringTable.aLY();
				GuideBuild(StringTable.aLy(), StringTable.aDx(), StringTable.fH(), StringTable.aLZ(), StringTable.aLz());
				if (FindOwnedBuilding(StringTable.fH()) != null)
				{
					SetStep(TutorialStep.SelectFirst);
				}
				break;
			case TutorialStep.SelectFirst:
				ShowMessage(StringTable.alA(), StringTable.ala());
				if (confirm)
				{
					SetStep(TutorialStep.SelectFirstAwait);
				}
				break;
			case TutorialStep.SelectFirstAwait:
				ShowMessage(StringTable.alB(), StringTable.alb());
				if (confirm)
				{
					SetStep(TutorialStep.SelectSecond);
				}
				break;
			case TutorialStep.SelectSecond:
				title = StringTable.alC();
				GuideBuild(StringTable.aLy(), StringTable.eT(), StringTable.eT(), StringTable.alc(), StringTable.alD());
				if (FindOwnedBuilding(StringTable.eT()) != null)
				{
					SetStep(TutorialStep.SelectSecondAwait);
				}
				break;
			case TutorialStep.SelectSecondAwait:
				ShowMessage(StringTable.ald(), StringTable.alE());
				if (confirm)
				{
					SetStep(TutorialStep.ConnectFirst);
				}
				break;
			case TutorialStep.ConnectFirst:
				title = StringTable.ale();
				GuideBuild(StringTable.alF(), StringTable.hq(), StringTable.El(), StringTable.alf(), StringTable.alG());
				if (FindOwnedBuilding(StringTable.El()) != null)
				{
					SetStep(TutorialStep.ConnectFirstAwait);
				}
				break;
			case TutorialStep.ConnectFirstAwait:
				ShowMessage(StringTable.alg(), StringTable.alH());
				if (confirm)
				{
					SetStep(TutorialStep.ConnectSecond);
				}
				break;
			case TutorialStep.ConnectSecond:
				title = StringTable.alh();
				GuideBuild(StringTable.alI(), StringTable.jD(), StringTable.jD(), StringTable.ali(), StringTable.alJ());
				if (FindOwnedBuilding(StringTable.jD()) != null)
				{
					SetStep(TutorialStep.ConnectSecondAwait);
				}
				break;
			case TutorialStep.ConnectSecondAwait:
				ShowMessage(StringTable.alj(), StringTable.alK());
				if (confirm)
				{
					SetStep(TutorialStep.CollectItem);
				}
				break;
			case TutorialStep.CollectItem:
				title = StringTable.alk();
				// Passing null as placingKey makes GuideBuild treat any enabled board as placement
				// mode.
				GuideBuild(StringTable.alI(), StringTable.jF(), null, StringTable.alL(), StringTable.all());
				if (HasAdjacentElement())
				{
					SetStep(TutorialStep.CollectItemAwait);
				}
				break;
			case TutorialStep.CollectItemAwait:
				ShowMessage(StringTable.alM(), StringTable.alm());
				if (confirm)
				{
					SetStep(TutorialStep.RewardStage);
				}
				break;
			case TutorialStep.RewardStage:
				ShowMessage(StringTable.alN(), StringTable.aln());
				if (confirm)
				{
					SetStep(TutorialStep.Finish);
				}
				break;
			case TutorialStep.Finish:
				title = StringTable.alO();
				body = StringTable.alo();
				hint = StringTable.alP();
				// Stays on this step until the action bar reports a target.
				if (session.Actions != null && session.Actions.HasTarget)
				{
					SetStep(TutorialStep.WaitForTarget);
				}
				break;
			case TutorialStep.WaitForTarget:
				title = StringTable.alp();
				if (session.IsMovePending)
				{
					SetStep(TutorialStep.ShowTarget);
				}
				else if (session.Actions == null || !session.Actions.HasTarget)
				{
					// Falls back directly when the target is lost, so no SetStep entry action
					// runs.
					step = TutorialStep.Finish;
				}
				else
				{
					highlight = session.Actions.GetItemBounds(StringTable.alQ());
					// An empty bounds result selects the alternative text and leaves nothing
					// framed.
					if (highlight == Rectangle.Empty)
					{
						body = StringTable.alq();
						hint = StringTable.alR();
					}
					else
					{
						body = StringTable.alr();
						hint = StringTable.alS();
					}
				}
				break;
			case TutorialStep.ShowTarget:
				title = StringTable.als();
				body = StringTable.alT();
				hint = StringTable.alt();
				if (AnyBuildingActive())
				{
					SetStep(TutorialStep.CheckLight);
				}
				else if (!session.IsMovePending)
				{
					// Returns to Finish when no owned building has become invulnerable and no move
					// is pending any more.
					step = TutorialStep.Finish;
				}
				break;
			case TutorialStep.CheckLight:
				title = StringTable.alU();
				body = StringTable.alu();
				hint = StringTable.alV();
				// The slot 5 width must be positive because LightTarget highlights that slot.
				if (session.Actions != null && session.Actions.HasTarget && session.Actions.Slot5Bounds.Width > 0)
				{
					SetStep(TutorialStep.LightTarget);
				}
				break;
			case TutorialStep.LightTarget:
				title = StringTable.alv();
				if (session.Actions == null || !session.Actions.HasTarget)
				{
					// Dropping back without SetStep keeps the old baseline, but entering
					// LightTarget again through SetStep takes a fresh one.
					step = TutorialStep.CheckLight;
					break;
				}
				body = StringTable.alW();
				hint = StringTable.alw();
				highlight = session.Actions.Slot5Bounds;
				// Example: if the baseline taken on entry is 3, the step advances once the summed
				// DamageLevel reaches 4. The >= 0 check keeps the -1 start value from counting as
				// a baseline.
				if (lightBaseline >= 0 && TotalLight() > lightBaseline)
				{
					SetStep(TutorialStep.ActivateLight);
				}
				break;
			case TutorialStep.ActivateLight:
				ShowMessage(StringTable.alX(), StringTable.alx());
				if (confirm)
				{
					SetStep(TutorialStep.ActivateLightAwait);
				}
				break;
			case TutorialStep.ActivateLightAwait:
				title = StringTable.alY();
				GuideBuild(StringTable.aLy(), StringTable.aly(), StringTable.ee(), StringTable.alZ(), StringTable.alz());
				if (FindOwnedBuilding(StringTable.ee()) != null)
				{
					SetStep(TutorialStep.LinkCheck);
				}
				break;
			case TutorialStep.LinkCheck:
				title = StringTable.aMA();
				// itemBaseline was recorded on entering LinkCheck, so a single item gained since
				// then is enough to advance.
				if (InventoryCount() > itemBaseline)
				{
					SetStep(TutorialStep.LinkTarget);
					break;
				}
				// Once the Rewards collection has entries, only the text changes and nothing is
				// highlighted.
				if (session.Rewards.Count > 0)
				{
					body = StringTable.aMa();
					hint = StringTable.aMB();
					break;
				}
				// The item is highlighted only when the selected target's Kind matches the kind
				// built in ActivateLightAwait.
				if (session.Actions != null && session.Actions.HasTarget && session.Actions.Target != null && session.Actions.Target.Kind == StringTable.ee())
				{
					body = StringTable.aMb();
					hint = StringTable.aMC();
					highlight = session.Actions.GetItemBounds(StringTable.aMc());
				}
				else
				{
					body = StringTable.aMD();
					hint = StringTable.aMd();
				}
				break;
			case TutorialStep.LinkTarget:
				title = StringTable.aME();
				// linkBaseline is the Effects2 total counted on entering this step.
				if (TotalLinks() > linkBaseline)
				{
					SetStep(TutorialStep.ElementCheck);
					break;
				}
				if (session.Actions != null && session.Actions.HasTarget && session.Actions.Slot3Bounds.Width > 0)
				{
					body = StringTable.aMe();
					hint = StringTable.aMF();
					highlight = session.Actions.Slot3Bounds;
				}
				else
				{
					body = StringTable.aMf();
					hint = StringTable.aMG();
				}
				break;
			case TutorialStep.ElementCheck:
				title = StringTable.aMg();
				body = StringTable.aMH();
				hint = StringTable.aMh();
				highlight = GetMenuButtonRect();
				if (IsBuildPanelOpen())
				{
					SetStep(TutorialStep.ElementTarget);
				}
				break;
			// The braces scope the locals declared in this case.
			case TutorialStep.ElementTarget:
			{
				// Closing the panel goes back to ElementCheck, which points at the menu button
				// again.
				if (!IsBuildPanelOpen())
				{
					step = TutorialStep.ElementCheck;
					break;
				}
				title = StringTable.aMI();
				BuildingCodex player = GameSession.GetInstance().GetPanel();
				if (player.ActiveCategoryTitle != StringTable.alI())
				{
					body = StringTable.aMi();
					hint = StringTable.aMJ();
					highlight = player.GetCategoryBounds(StringTable.alI());
					break;
				}
				body = StringTable.aMj();
				hint = StringTable.aMK();
				pulseHint = true;
				Rectangle selected = player.DetailHeaderBounds;
				// Prefers the detail header and falls back to the whole detail area when the
				// header bounds are empty.
				highlight = ((selected != Rectangle.Empty) ? selected : player.DetailBounds);
				if (confirm)
				{
					SetStep(TutorialStep.Complete);
				}
				break;
			}
			case TutorialStep.Complete:
				ShowMessage(StringTable.aMk(), StringTable.aML());
				hint = StringTable.aMl();
				if (confirm)
				{
					// This ends the tutorial, because a disabled overlay neither updates nor
					// draws.
					IsEnabled = false;
				}
				break;
			}
		}

		/// <summary>
		/// Assigns the step and then runs the entry action for specific targets: the reward, the
		/// baseline snapshots, or unpausing waves. The baselines are taken at entry, so only
		/// progress made after entering a step counts toward leaving it.
		/// </summary>
		private void SetStep(TutorialStep next)
		{
			step = next;
			GameSession session = GameSession.GetInstance();
			// The rewardGranted flag keeps the currency bonus, and the matching Messages/MessageTimes entries,
			// to a single grant even if RewardStage is entered again.
			if (next == TutorialStep.RewardStage && !rewardGranted)
			{
				rewardGranted = true;
				session.LocalPlayer.Gold += 1000000;
				session.Messages.Add(StringTable.aMM());
				session.MessageTimes.Add(0f);
			}
			if (next == TutorialStep.LightTarget)
			{
				lightBaseline = TotalLight();
			}
			if (next == TutorialStep.LinkCheck)
			{
				itemBaseline = InventoryCount();
			}
			if (next == TutorialStep.LinkTarget)
			{
				linkBaseline = TotalLinks();
			}
			if (next == TutorialStep.Complete)
			{
				// Waves resume as soon as Complete is entered, before the player confirms the
				// final message.
				session.IsWavePaused = false;
			}
		}

		/// <summary>
		/// Used by steps that only need a confirmation. The hint pulses, and the highlight stays
		/// empty because Update has already cleared it.
		/// </summary>
		private void ShowMessage(string newTitle, string newBody)
		{
			title = newTitle;
			body = newBody;
			hint = StringTable.aMm();
			pulseHint = true;
		}

		/// <summary>
		/// Picks the text and highlight for one stage of building an item, checked in this order:
		/// placement mode, closed panel, wrong category, right category. Example: if the panel is
		/// open on another category, the body names the category in upper case and its tab is
		/// framed.
		/// </summary>
		private void GuideBuild(string category, string item, string placingKey, string selectText, string placingText)
		{
			GameSession session = GameSession.GetInstance();
			BuildingCodex player = session.GetPanel();
			// A null placingKey accepts any caption, so any enabled board counts as placing.
			if (session.Board != null && session.Board.IsEnabled && (placingKey == null || session.Board.Caption == placingKey))
			{
				body = placingText;
				hint = StringTable.aMN();
				return;
			}
			if (player == null || !player.IsOpen)
			{
				body = selectText;
				hint = StringTable.aMh();
				highlight = GetMenuButtonRect();
				return;
			}
			if (player.ActiveCategoryTitle != category)
			{
				body = StringTable.aMn() + category.ToUpperInvariant() + StringTable.aMO();
				hint = StringTable.aMo() + category + StringTable.aMP();
				highlight = player.GetCategoryBounds(category);
			}
			else
			{
				body = selectText;
				hint = StringTable.aMo() + item + StringTable.aMp();
				highlight = player.GetEntryBounds(item);
			}
		}

		private static bool IsBuildPanelOpen()
		{
			BuildingCodex player = GameSession.GetInstance().GetPanel();
			if (player != null)
			{
				return player.IsOpen;
			}
			return false;
		}

		private static Rectangle GetMenuButtonRect()
		{
			InventoryPanel menu = GameSession.GetInstance().Board;
			if (menu == null)
			{
				return Rectangle.Empty;
			}
			return menu.FindButtonBounds(StringTable.aMQ());
		}

		/// <summary>
		/// Returns the first building with health whose Group equals the local player's Level and
		/// whose Kind equals key, or null if none matches. Matches are found in the dictionary's
		/// enumeration order.
		/// </summary>
		private static Building FindOwnedBuilding(string key)
		{
			GameSession session = GameSession.GetInstance();
			foreach (Building building in session.BuildingsByCell.Values)
			{
				if (building != null && building.HasHealth() && building.Group == session.LocalPlayer.Level && building.Kind == key)
				{
					return building;
				}
			}
			return null;
		}

		/// <summary>
		/// Adjacency includes the eight surrounding tiles. Example: with the centre at (5,5), a
		/// matching building at (6,4) qualifies but one at (7,5) does not.
		/// </summary>
		private static bool HasAdjacentElement()
		{
			GameSession session = GameSession.GetInstance();
			Building center = FindOwnedBuilding(StringTable.jD());
			if (center == null)
			{
				return false;
			}
			foreach (Building building in session.BuildingsByCell.Values)
			{
				if (building != null && building.HasHealth() && building.Group == session.LocalPlayer.Level && building != center && AdjacentTypes.Contains(building.Kind) && Math.Abs(building.TilePoint().X - center.TilePoint().X) <= 1 && Math.Abs(building.TilePoint().Y - center.TilePoint().Y) <= 1)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Counts a building only if it has health, belongs to the local player's Level and has
		/// IsInvulnerable set; ShowTarget advances on this.
		/// </summary>
		private static bool AnyBuildingActive()
		{
			GameSession session = GameSession.GetInstance();
			foreach (Building building in session.BuildingsByCell.Values)
			{
				if (building != null && building.HasHealth() && building.Group == session.LocalPlayer.Level && building.IsInvulnerable)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sums DamageLevel over the local player's buildings that have health; the result is
		/// compared against lightBaseline.
		/// </summary>
		private static int TotalLight()
		{
			GameSession session = GameSession.GetInstance();
			int total = 0;
			foreach (Building building in session.BuildingsByCell.Values)
			{
				if (building != null && building.HasHealth() && building.Group == session.LocalPlayer.Level)
				{
					total += building.DamageLevel;
				}
			}
			return total;
		}

		private static int InventoryCount()
		{
			// A missing LocalPlayer counts as an empty inventory, not as an error.
			List<IItem> items = GameSession.GetInstance().LocalPlayer?.Items;
			if (items == null)
			{
				return 0;
			}
			return items.Count;
		}

		/// <summary>
		/// Sums the Effects2 counts of owned buildings that have health, and skips any building
		/// whose Effects2 is null.
		/// </summary>
		private static int TotalLinks()
		{
			GameSession session = GameSession.GetInstance();
			int total = 0;
			foreach (Building building in session.BuildingsByCell.Values)
			{
				if (building != null && building.HasHealth() && building.Group == session.LocalPlayer.Level && building.Effects2 != null)
				{
					total += building.Effects2.Count;
				}
			}
			return total;
		}

		/// <summary>
		/// Only draws while enabled; the frame and arrow appear only when Update left a non-empty
		/// highlight. The SpriteBatch must already be between Begin and End.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch)
		{
			if (this.IsEnabled)
			{
				DrawPanel(spriteBatch);
				if (highlight != Rectangle.Empty)
				{
					DrawHighlight(spriteBatch, highlight);
					DrawPointer(spriteBatch, highlight);
				}
			}
		}

		private void DrawPanel(SpriteBatch spriteBatch)
		{
			Viewport viewport = GameSession.GetInstance().GraphicsDevice.Viewport;
			int screenWidth = viewport.Width;
			// Example: a 1280-wide screen gives a width of min(860, 1220) = 860, a text width of
			// 812 and an x of 210, while an 800-wide screen gives 740 and 692.
			int panelWidth = Math.Min(860, screenWidth - 60);
			int textWidth = panelWidth - 48;
			WrapBody(textWidth);
			float titleHeight = (float)font.LineSpacing * 1.25f;
			float lineHeight = (float)font.LineSpacing * 0.95f + 2f;
			float hintHeight = (float)font.LineSpacing * 0.72f;
			// Example: with LineSpacing 20 and three lines, 42 + 25 + 8 + 63 + 10 + 14.4 + 14 =
			// 176.4, which truncates to a height of 176.
			int panelHeight = (int)(42f + titleHeight + 8f + (float)wrappedLines.Count * lineHeight + 10f + hintHeight + 14f);
			int panelX = (screenWidth - panelWidth) / 2;
			int panelY = 60;
			Rectangle panel = new Rectangle(panelX, panelY, panelWidth, panelHeight);
			// Runs from 0 to 1, with a period of about 2.5 seconds.
			float pulse = 0.5f + 0.5f * (float)Math.Sin(elapsed * 2.5f);
			Rectangle glow = panel;
			glow.Inflate(8, 8);
			spriteBatch.Draw(pixel, glow, Violet * (0.15f + pulse * 0.08f));
			Rectangle border = panel;
			border.Inflate(2, 2);
			spriteBatch.Draw(pixel, border, Gold * 0.75f);
			spriteBatch.Draw(pixel, panel, new Color(10, 8, 20) * 0.92f);
			spriteBatch.Draw(pixel, new Rectangle(panel.X + 1, panel.Y + 1, panel.Width - 2, 3), Gold * 0.35f);
			// Shows the enum index plus one over 25, the number of TutorialStep members, so Intro
			// shows 1 and Complete shows 25.
			string text = StringTable.aMq() + ((int)step + 1) + StringTable.cp() + 25;
			spriteBatch.DrawString(font, text, new Vector2(panel.X + 16, panel.Y + 10), Violet, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
			float y = (float)(panel.Y + 14) + 22f;
			Vector2 titleSize = font.MeasureString(title) * 1.25f;
			Vector2 titlePosition = new Vector2((float)panel.X + ((float)panel.Width - titleSize.X) / 2f, y);
			// The shadow is drawn first, offset by 2 pixels, so the gold title lands on top of it.
			spriteBatch.DrawString(font, title, titlePosition + new Vector2(2f, 2f), Color.Black * 0.7f, 0f, Vector2.Zero, 1.25f, SpriteEffects.None, 0f);
			spriteBatch.DrawString(font, title, titlePosition, Gold, 0f, Vector2.Zero, 1.25f, SpriteEffects.None, 0f);
			y += titleHeight + 8f;
			foreach (string line in wrappedLines)
			{
				Vector2 lineSize = font.MeasureString(line) * 0.95f;
				Vector2 linePosition = new Vector2((float)panel.X + ((float)panel.Width - lineSize.X) / 2f, y);
				spriteBatch.DrawString(font, line, linePosition + Vector2.One, Color.Black * 0.6f, 0f, Vector2.Zero, 0.95f, SpriteEffects.None, 0f);
				spriteBatch.DrawString(font, line, linePosition, Color.White, 0f, Vector2.Zero, 0.95f, SpriteEffects.None, 0f);
				y += lineHeight;
			}
			y += 10f;
			if (!string.IsNullOrEmpty(hint))
			{
				// A pulsing hint fades between 0.65 and 1.0 alpha.
				float alpha = ((!pulseHint) ? 0.8f : (0.65f + pulse * 0.35f));
				Vector2 hintSize = font.MeasureString(hint) * 0.72f;
				Vector2 hintPosition = new Vector2((float)panel.X + ((float)panel.Width - hintSize.X) / 2f, y);
				spriteBatch.DrawString(font, hint, hintPosition, Color.LightSkyBlue * alpha, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
			}
		}

		private void DrawHighlight(SpriteBatch spriteBatch, Rectangle target)
		{
			// This pulse runs twice as fast as the panel glow, and it grows the frame by 4 to 8
			// pixels on each side.
			float pulse = 0.5f + 0.5f * (float)Math.Sin(elapsed * 5f);
			int inflate = 4 + (int)(pulse * 4f);
			Rectangle frame = target;
			frame.Inflate(inflate, inflate);
			Color color = Gold * (0.55f + pulse * 0.4f);
			int thickness = 3;
			// Four 3-pixel bars along the inside edges of the inflated frame draw an outline
			// without a fill.
			spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Y, frame.Width, thickness), color);
			spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Bottom - thickness, frame.Width, thickness), color);
			spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Y, thickness, frame.Height), color);
			spriteBatch.Draw(pixel, new Rectangle(frame.Right - thickness, frame.Y, thickness, frame.Height), color);
		}

		/// <summary>
		/// Points the arrow in from whichever screen side has the most room. Ties resolve in the
		/// order above, below, left, right. Width comes from the viewport, but height comes from
		/// the session's ScreenHeight.
		/// </summary>
		private void DrawPointer(SpriteBatch spriteBatch, Rectangle target)
		{
			Viewport viewport = GameSession.GetInstance().GraphicsDevice.Viewport;
			int width = viewport.Width;
			int height = GameSession.GetInstance().ScreenHeight;
			Vector2 center = new Vector2(target.Center.X, target.Center.Y);
			float spaceAbove = target.Top;
			float spaceBelow = height - target.Bottom;
			float spaceLeft = target.Left;
			float spaceRight = width - target.Right;
			float largest = Math.Max(Math.Max(spaceAbove, spaceBelow), Math.Max(spaceLeft, spaceRight));
			Vector2 direction;
			Vector2 anchor;
			if (largest == spaceAbove)
			{
				direction = new Vector2(0f, 1f);
				anchor = new Vector2(center.X, target.Top);
			}
			else if (largest == spaceBelow)
			{
				direction = new Vector2(0f, -1f);
				anchor = new Vector2(center.X, target.Bottom);
			}
			else if (largest == spaceLeft)
			{
				direction = new Vector2(1f, 0f);
				anchor = new Vector2(target.Left, center.Y);
			}
			else
			{
				direction = new Vector2(-1f, 0f);
				anchor = new Vector2(target.Right, center.Y);
			}
			float bob = (0.5f + 0.5f * (float)Math.Sin(elapsed * 5f)) * 22f;
			// The tip bobs between 16 and 38 pixels outside the anchor.
			Vector2 tip = anchor - direction * (16f + bob);
			DrawArrow(spriteBatch, tip, direction, 86f, Gold);
		}

		private void DrawArrow(SpriteBatch spriteBatch, Vector2 tip, Vector2 direction, float length, Color color)
		{
			Vector2 tail = tip - direction * length;
			// The wings sit at plus and minus 0.5 radians from the shaft, each 0.45 of the length
			// long, which is about 38.7 pixels for the 86-pixel arrow.
			Vector2 wingLeft = tip - Rotate(direction, 0.5f) * (length * 0.45f);
			Vector2 wingRight = tip - Rotate(direction, -0.5f) * (length * 0.45f);
			Vector2 shadowTip = tip + direction * 4f;
			// The 22-pixel black lines are drawn first and extended 4 pixels past the ends, so the
			// 12-pixel coloured lines sit inside an outline.
			DrawLine(spriteBatch, tail - direction * 4f, shadowTip, 22f, Color.Black * 0.75f);
			DrawLine(spriteBatch, wingLeft, shadowTip, 22f, Color.Black * 0.75f);
			DrawLine(spriteBatch, wingRight, shadowTip, 22f, Color.Black * 0.75f);
			DrawLine(spriteBatch, tail, tip, 12f, color);
			DrawLine(spriteBatch, wingLeft, tip, 12f, color);
			DrawLine(spriteBatch, wingRight, tip, 12f, color);
		}

		private void DrawLine(SpriteBatch spriteBatch, Vector2 start, Vector2 end, float thickness, Color color)
		{
			Vector2 delta = end - start;
			float length = delta.Length();
			// Segments shorter than one pixel are skipped.
			if (!(length < 1f))
			{
				float rotation = (float)Math.Atan2(delta.Y, delta.X);
				// Rotation and scale stretch the texture along the segment. The y origin of 0.5 is
				// in texture pixels, so it centres the stroke on the segment only when the texture
				// is one pixel high.
				spriteBatch.Draw(pixel, start, null, color, rotation, new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
			}
		}

		/// <summary>
		/// Rotates by angle radians using the standard 2D rotation matrix.
		/// </summary>
		private static Vector2 Rotate(Vector2 vector, float angle)
		{
			float cos = (float)Math.Cos(angle);
			float sin = (float)Math.Sin(angle);
			return new Vector2(vector.X * cos - vector.Y * sin, vector.X * sin + vector.Y * cos);
		}

		/// <summary>
		/// Greedy word wrap. Example: if w1 and w2 fit together but adding w3 would exceed
		/// maxWidth, the line with w1 and w2 is stored and w3 starts a new line. Spaces in a row
		/// produce empty words.
		/// </summary>
		private void WrapBody(int maxWidth)
		{
			if (!(wrappedText == body && wrappedWidth == maxWidth))
			{
				wrappedText = body;
				wrappedWidth = maxWidth;
				wrappedLines.Clear();
				if (!string.IsNullOrEmpty(body))
				{
					string line = StringTable.t();
					string[] words = body.Split(' ');
					foreach (string word in words)
					{
						string candidate = ((line.Length != 0) ? (line + StringTable.DL() + word) : word);
						// The line.Length check places the first word of each line even when that
						// word alone is wider than maxWidth.
						if (line.Length > 0 && font.MeasureString(candidate).X * 0.95f > (float)maxWidth)
						{
							wrappedLines.Add(line);
							line = word;
						}
						else
						{
							line = candidate;
						}
					}
					if (line.Length > 0)
					{
						wrappedLines.Add(line);
					}
				}
			}
		}

		/// <summary>
		/// The order of these members matters because DrawPanel shows each index plus one as the
		/// step number.
		/// </summary>
		private enum TutorialStep
		{
			Intro,
			IntroAwait,
			SelectFirst,
			SelectFirstAwait,
			SelectSecond,
			SelectSecondAwait,
			ConnectFirst,
			ConnectFirstAwait,
			ConnectSecond,
			ConnectSecondAwait,
			CollectItem,
			CollectItemAwait,
			RewardStage,
			Finish,
			WaitForTarget,
			ShowTarget,
			CheckLight,
			LightTarget,
			ActivateLight,
			ActivateLightAwait,
			LinkCheck,
			LinkTarget,
			ElementCheck,
			ElementTarget,
			Complete
		}
	}
}
