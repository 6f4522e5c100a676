/*
 * Draws a modal confirmation dialog for combining two buildings, builds the hover menu for the
 * selected building, and runs an element-change picker. SetTarget and Dismiss reset the shared
 * flags and hide any open dialog before the target changes, and SetTarget ends by calling
 * RebuildMenu, which picks one menu builder from the building's Kind. The picker runs in a fixed
 * order: OpenPanel raises ShowElementIcons and resets animationProgress, LayoutPanel turns that
 * state into the rectangles in elementBounds, IconBounds and LabelBounds, and TryPick hit-tests
 * those rectangles and calls Purchase or ClosePanel. Draw3 also writes the three button rectangles
 * for the confirmation dialog on every frame it draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hud {
public partial class HoverPanel {
    /// <summary>
    /// Draws the confirmation dialog only while IsShowingRange is set, and hides it when the
    /// session's pending building, the source, the target or the renderer is missing. It recomputes
    /// the button rectangles on every frame it draws, so hit-testing RangeBounds, RangeClip and
    /// RangeAnchor depends on this method having run. The back-to-front order matters: scrim,
    /// plate, title, card, legend, then buttons.
    /// </summary>
    internal void Draw3(SpriteBatch spriteBatch)
    {
        {
            if (IsShowingRange)
            {
                GameSession session = GameSession.GetInstance();
                Building pending = session?.PendingTarget;
                Building source = this.RangeTower;
                Building target = this.RangeTarget;
                if (pending == null || source == null || target == null || this.RangeRenderer == null)
                {
                    this.Hide();
                }
                else
                {
                    float time = (float)session.GetElapsedTime().TotalSeconds;
                    Viewport viewport = GameSession.GetScreenViewport();
                    Point mousePosition = ScaledMouse.GetScaledState().Position;
                    int centerX = viewport.Width / 2;

                    // ── Sizes / geometry ───────────────────────────────────────────
                    Rectangle card = this.RangeRenderer.layoutBounds;
                    // An empty layout rectangle gets a fixed 440x430 card instead. On a 1280x720
                    // viewport that gives X = 640-215 = 425 and Y = 360-240 = 120.
                    if (card.Width <= 0)
                        card = new Rectangle(centerX - 215, viewport.Height / 2 - 240, 440, 430);
                    SpriteFont typeFont = session.SmallFont ?? this.font;
                    // The 1.5x scale applies only when SmallFont is null and the title falls back
                    // to the main font.
                    float typeScale = typeFont == this.font ? 1.5f : 1f;
                    string typeText = StringTable.CombineTitle();
                    string modText = pending.Kind + StringTable.CombineJoiner() + source.Kind;
                    Vector2 typeSize = typeFont.MeasureString(typeText) * typeScale;
                    Vector2 modSize = this.font.MeasureString(modText) * 0.85f;
                    string legendText = StringTable.CombineHint();
                    Vector2 legendSize = this.font.MeasureString(legendText) * 0.68f;
                    // Height reserved above the card: the title line, the kinds line, and 18 px of
                    // spacing.
                    int typeStripe = (int)(typeSize.Y + modSize.Y + 18f);

                    // legend and buttons stack in the strip below the card
                    int titleY = card.Bottom + 12;
                    int legendY = titleY + (int)legendSize.Y + 10;
                    // 46 is the button height used below, and 22 is the bottom margin under the
                    // buttons.
                    int stripBottom = legendY + 46 + 22;
                    const int innerWidth = 534;
                    // The three buttons plus two 12 px gaps fill exactly 534 px
                    // (130+12+130+12+250). The strip is that width, or the title width plus 40 if
                    // wider, plus 72 px of padding. A 300 px title gives max(534, 340) + 72 = 606.
                    int stripW = System.Math.Max(innerWidth,
                        (int)typeSize.X + 40) + 72;

                    // panel = card + top type strip + bottom button strip
                    Rectangle panel = Rectangle.Union(
                        new Rectangle(card.X - 22, card.Y - typeStripe - 22, card.Width + 44, card.Height + typeStripe + 22),
                        new Rectangle(centerX - stripW / 2, card.Y,
                            stripW,
                            stripBottom - card.Y));

                    // buttons, three across under the card
                    int innerX = centerX - innerWidth / 2;
                    // The buttons sit side by side at offsets 0, 142 and 284 from innerX. The last
                    // one ends at 284 + 250 = 534, which is innerWidth.
                    this.RangeBounds = new Rectangle(innerX, legendY, 130, 46);
                    this.RangeClip = new Rectangle(innerX + 130 + 12, legendY, 130, 46);
                    this.RangeAnchor = new Rectangle(innerX + 130 + 130 + 24, legendY, 250, 46);

                    // ── Fullscreen dark scrim behind the panel ──
                    spriteBatch.Draw(this.pixel, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.Black * 0.62f);
                    // ── Dialog plate behind card, title, legend and buttons ──
                    this.DrawHeaderBanner(spriteBatch, panel, StringTable.Blank(), time);

                    // ── Title with glow, then the combined kinds line ──
                    Color typeColor = ElementSpread.ElementColor(target.PrimaryElement() != ElementType.None ? target.PrimaryElement() : target.SecondaryElement());
                    // Title colour comes from the target's primary element, or from its secondary
                    // element when the primary is None.
                    Vector2 typePos = new Vector2((float)centerX - typeSize.X / 2f, (float)(panel.Y + 14));
                    // The eight offsets around the centre (0,0 is skipped) draw a soft tinted halo
                    // at 4 px and a dark outline at 2 px. They are drawn before the main title so
                    // it lands on top.
                    for (int k = -1; k <= 1; k++)
                    {
                        for (int l = -1; l <= 1; l++)
                        {
                            if (k != 0 || l != 0)
                            {
                                spriteBatch.DrawString(typeFont, typeText, typePos + new Vector2(k, l) * 4f, typeColor * 0.25f, 0f, Vector2.Zero, typeScale, SpriteEffects.None, 0f);
                                spriteBatch.DrawString(typeFont, typeText, typePos + new Vector2(k, l) * 2f, Color.Black * 0.85f, 0f, Vector2.Zero, typeScale, SpriteEffects.None, 0f);
                            }
                        }
                    }
                    spriteBatch.DrawString(typeFont, typeText, typePos, new Color(235, 246, 255), 0f, Vector2.Zero, typeScale, SpriteEffects.None, 0f);

                    // The kinds line is centred under the title with a 6 px gap, and drawn twice:
                    // a 1 px black shadow, then the text.
                    Vector2 modPos = new Vector2((float)centerX - modSize.X / 2f, typePos.Y + typeSize.Y + 6f);
                    spriteBatch.DrawString(this.font, modText, modPos + Vector2.One, Color.Black * 0.7f, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(this.font, modText, modPos, Color.Lerp(typeColor, Color.White, 0.45f), 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);

                    // ── Card ──
                    target.Stats().CopyFrom(pending.Stats());
                    // The card is placed at a fixed offset from the screen centre (centerX-230,
                    // height/2-270), not at card.X and card.Y. The CopyFrom call just above
                    // repeats on every frame the dialog is drawn, overwriting the target's stats
                    // with the pending building's.
                    this.RangeRenderer.Draw(spriteBatch, new Vector2((float)(centerX - 230), viewport.Height / 2f - 270f));

                    // ── Legend strip ──
                    Vector2 legendPos = new Vector2((float)centerX - legendSize.X / 2f, (float)titleY);
                    spriteBatch.DrawString(this.font, legendText, legendPos + Vector2.One, Color.Black * 0.7f, 0f, Vector2.Zero, 0.68f, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(this.font, legendText, legendPos, new Color(170, 185, 210), 0f, Vector2.Zero, 0.68f, SpriteEffects.None, 0f);

                    // ── Buttons: confirm, decline, cancel ──
                    this.DrawButton(spriteBatch, this.RangeBounds, StringTable.ConfirmLabel(), new Color(18, 60, 26), Color.LimeGreen, mousePosition);
                    // The order on screen is confirm (RangeBounds), decline (RangeClip), then
                    // cancel (RangeAnchor). Each button gets the scaled mouse position.
                    this.DrawButton(spriteBatch, this.RangeClip, StringTable.DeclineLabel(), new Color(30, 38, 54), Color.LightGray, mousePosition);
                    this.DrawButton(spriteBatch, this.RangeAnchor, StringTable.CancelLabel(), new Color(66, 22, 18), Color.OrangeRed, mousePosition);
                }
            }
        }
    }

        public bool HasTarget
        {
            get { return this.target != null; }
        }

        public Rectangle Bounds
        {
            get { return this.PopupBounds; }
        }

        /// <summary>
        /// The Slot properties expose the internal highlight, hover, select, focus and pressed
        /// rectangles under ordinal names. Their setters are private, so only this class assigns
        /// them.
        /// </summary>
        public Rectangle Slot1Bounds
        {
            get { return this.HighlightBounds; }
            private set { this.HighlightBounds = value; }
        }

        public Rectangle Slot2Bounds
        {
            get { return this.HoverBounds; }
            private set { this.HoverBounds = value; }
        }

        public Rectangle Slot3Bounds
        {
            get { return this.SelectBounds; }
            private set { this.SelectBounds = value; }
        }

        public Rectangle Slot4Bounds
        {
            get { return this.FocusBounds; }
            private set { this.FocusBounds = value; }
        }

        public Rectangle Slot5Bounds
        {
            get { return this.PressedBounds; }
            private set { this.PressedBounds = value; }
        }

        public Building Target
        {
            get { return this.target; }
        }

        private readonly Color glowColor = new Color(64, 132, 222);

        private readonly Color highlightColor = new Color(120, 205, 255);

        private readonly Color borderColor = new Color(30, 60, 120);

        private readonly Color fillColor = new Color(12, 18, 34);

        private readonly List<(Texture2D, string, string, Color, string)> rows = new List<(Texture2D, string, string, Color, string)>();

        private readonly ChangeDetector goldTextBuffer = new ChangeDetector();

        private readonly ChangeDetector healthLabel = new ChangeDetector();

        private readonly ChangeDetector critLabel = new ChangeDetector();

        private readonly ChangeDetector descriptionBuffer = new ChangeDetector();

        private readonly ChangeDetector armorLabel = new ChangeDetector();

        private readonly ChangeDetector bonusLabel = new ChangeDetector();

        private readonly ChangeDetector bonusBuffer = new ChangeDetector();

        private readonly ChangeDetector costLabel = new ChangeDetector();

        private readonly ChangeDetector hintBuffer = new ChangeDetector();

        private readonly ChangeDetector rangeLabel = new ChangeDetector();

        private readonly ChangeDetector buttonBuffer = new ChangeDetector();

        private readonly ChangeDetector labelBuffer = new ChangeDetector();

        private readonly ChangeDetector reachLabel = new ChangeDetector();

        private readonly ChangeDetector detailBuffer = new ChangeDetector();

        private readonly ChangeDetector auraLabel = new ChangeDetector();

        private readonly List<(Texture2D, string, string, Color, string)> iconRows = new List<(Texture2D, string, string, Color, string)>();

        private readonly List<(string, Color)> plainLines = new List<(string, Color)>();

        private readonly List<(string, Color)> colorLines = new List<(string, Color)>();

        private readonly ChangeDetector primaryValueText = new ChangeDetector();

        private readonly ChangeDetector flashBuffer = new ChangeDetector();

        private readonly ChangeDetector distanceText = new ChangeDetector();

        private readonly ChangeDetector errorBuffer = new ChangeDetector();

        private readonly ChangeDetector countText = new ChangeDetector();

        private readonly ChangeDetector chanceText = new ChangeDetector();

        private readonly ChangeDetector bonusCountText = new ChangeDetector();

        private readonly ChangeDetector armorText = new ChangeDetector();

        private readonly ChangeDetector dodgeText = new ChangeDetector();

        private readonly ChangeDetector counterBuffer = new ChangeDetector();

        private readonly ChangeDetector legendBuffer = new ChangeDetector();

        private readonly System.Text.StringBuilder tagBuilder = new System.Text.StringBuilder(96);

        private readonly ChangeDetector hoverValue1Text = new ChangeDetector();

        private readonly ChangeDetector captionBuffer = new ChangeDetector();

        private readonly ChangeDetector hoverValue3Text = new ChangeDetector();

        private readonly ChangeDetector levelText = new ChangeDetector();

        private readonly ChangeDetector glowBuffer = new ChangeDetector();

        private readonly ChangeDetector chargeLabel = new ChangeDetector();

        /// <summary>
        /// Fixed pool of 96 particles, allocated once with the panel.
        /// </summary>
        private readonly Particle[] Sparks = new Particle[96];

        private readonly Random Rng = new Random();

        private readonly List<(string, Vector2, Color)> TextEntries = new List<(string, Vector2, Color)>();

        private readonly List<(Vector2, Color)> ActiveEntries = new List<(Vector2, Color)>();

        private readonly List<MenuItem> secondaryItems = new List<MenuItem>();

        private float animationProgress = 1f;

        private Rectangle buttonBounds = Rectangle.Empty;

        private Rectangle panelBounds = Rectangle.Empty;

        private float fadeSpeed = 1f;

        private bool isCentered = true;

        private float BlurScale = 1f;

        private Color BlurTint = Color.White;

        private float cachedWidth = -1f;

        private readonly List<string> descriptionLines = new List<string>();

        private readonly List<List<(string, bool)>> descriptionSegments = new List<List<(string, bool)>>();

        private readonly List<List<(string, bool)>> noteSegments = new List<List<(string, bool)>>();

        private readonly List<(string, Color)> legendEntries = new List<(string, Color)>();

        private readonly ChangeDetector elementLabel = new ChangeDetector();

        private readonly ChangeDetector iceLabel = new ChangeDetector();

        private float cachedNoteWidth = -1f;

        private readonly List<string> messageLog = new List<string>();

        private readonly Dictionary<ElementType, Rectangle> elementBounds = new Dictionary<ElementType, Rectangle>();

        private string pendingElementKey = StringTable.Blank();

        private readonly Dictionary<int, Rectangle> indexSlots = new Dictionary<int, Rectangle>();

        /// <summary>
        /// slotWidgets and slotAreas are parallel arrays of two entries each.
        /// </summary>
        private readonly IItem[] slotWidgets = new IItem[2];

        private readonly Rectangle[] slotAreas = new Rectangle[2];

        private int storageSlotSize = 32;

        private string lastLabel = StringTable.Blank();

        private readonly List<Rectangle> dropdownItemBounds = new List<Rectangle>();

        private readonly List<string> labelList = new List<string>();

        private readonly List<MenuItem> items2 = new List<MenuItem>();

        /// <summary>
        /// The font and pixel texture are stored for drawing and also handed to the TooltipPanel
        /// kept in Catalog. The menu item list starts empty.
        /// </summary>
        public HoverPanel(SpriteFont spriteFont, Texture2D texture)
		{
			this.font = spriteFont;
			this.pixel = texture;
			this.items = new List<MenuItem>();
			this.Catalog = new TooltipPanel(spriteFont, texture);
		}

        /// <summary>
        /// Switches the hover menu to a new building, or clears it when building is null. Any open
        /// panel is closed and the confirmation dialog hidden first, so neither outlives the
        /// previous target.
        /// </summary>
        public void SetTarget(Building building)
		{
            if (this.IsEnabledFlag)
            {
                this.Close();
            }
            // Captured before the assignment, so the steps below can tell a fresh open (no
            // previous target) from a switch between buildings.
            bool wasEmpty = this.target == null;
			this.target = building;
			this.ShowElementIcons = false;
			this.HasPendingRefresh = false;
			this.IsInitialized = false;
            if (this.IsShowingRange)
            {
                this.Hide();
            }
            if (building != null && wasEmpty)
			{
				// Progress restarts at 0 only on a fresh open. Moving straight from one building
				// to another keeps the current Progress.
				this.Progress = 0f;
			}
			if (building != null)
			{
				this.PreviousProgress = 1f;
			}
			if (building != null)
			{
				this.ResetBlur();

				// A blur request is raised only on a fresh open and only when IsPopupEnabled
				// returns true. ResetBlur above runs for every non-null building.
				if (wasEmpty && this.IsPopupEnabled())
				{
					BlurRequested = true;
				}
			}
			if (building != null)
			{
				// isCentered stays true unless the building's screen X can be computed and lands
				// on the right half. The tile centre is Position plus half a tile: with 64 px
				// tiles, (100,200) becomes (132,232). That point is projected isometrically if
				// enabled, passed through the camera, and divided by the UI scale before it is
				// compared with half ScreenWidth.
				this.isCentered = true;
				GameSession session = GameSession.GetInstance();
				if (!IsoGrid.ExternalProjectorEnabled)
				{
					if (session?.Camera2 != null && session.Grid != null)
					{
						Vector2 center = building.Position + new Vector2(session.Grid.GetTileSize() / 2f, session.Grid.GetTileSize() / 2f);
						Vector2 projected = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(center.X, center.Y) : center;
						float screenX = session.Camera2.WorldToScreen(projected).X / GameSession.GetUiScale();
						this.isCentered = (screenX < session.ScreenWidth / 2f);
					}
				}
				// A non-null building rebuilds the menu and returns early. A null building only
				// clears items.
				this.RebuildMenu();
				return;
			}
			this.items.Clear();
		}

		/// <summary>
		/// Hides the menu without clearing target, and resets the same flags SetTarget does plus
		/// the key-held and hover flags. The session's pending entity is cleared only when it is
		/// this target, so a pending entity set for another building survives.
		/// </summary>
		public void Dismiss()
		{
            if (this.IsEnabledFlag)
            {
                this.Close();
            }
            this.ShowElementIcons = false;
			this.HasPendingRefresh = false;
			this.IsKeyHeld = false;
			this.IsHovered = false;
            if (this.IsShowingRange)
            {
                this.Hide();
            }
            this.Catalog?.Hide();
            GameSession session = GameSession.GetInstance();
			if (session != null && this.target != null && session.GetPendingEntity() == this.target)
			{
				session.SetPendingEntity(null);
			}
			// A blur request is raised only when the menu was showing (PreviousProgress above 0).
			// PreviousProgress is then zeroed, so a second Dismiss in a row requests nothing.
			if (this.target != null && this.PreviousProgress > 0f && this.IsPopupEnabled())
			{
				this.BlurRequested = true;
			}
			this.PreviousProgress = 0f;
		}

		/// <summary>
		/// Rebuilds items for the current target. A moving building gets only a layout pass over
		/// the emptied lists: no kind-specific items, no sell or cancel entries, no sidebar
		/// refresh.
		/// </summary>
		private void RebuildMenu()
		{
			this.items.Clear();
			this.secondaryItems.Clear();
			if (this.target == null)
			{
				return;
			}
			if (this.target.IsMoving)
			{
				this.LayoutMenu();
				return;
			}
			// cost scales linearly with Level2, so level 3 gives 75. level also starts at Level2,
			// but the scaled kind replaces it with the session stage, floored at 1.
			int cost = 25 * this.target.Level2;
			int level = this.target.Level2;
			if (this.target.Kind == StringTable.ScaledKind())
			{
				level = Math.Max(1, GameSession.GetInstance().stage);
			}
			string kind = this.target.Kind;
			// Exactly one builder runs, chosen by comparing Kind with the string-table kinds in
			// order. Any kind that matches none falls through to BuildUpgradeMenu.
			if (kind == StringTable.OptionsKind())
			{
				this.BuildOptions(cost);
			}
			else if (kind == StringTable.IdleKind())
			{
				this.BuildIdleMenu();
			}
			else if (kind == StringTable.AltOptionsKind())
			{
				this.BuildOptionsAlt();
			}
			else if (kind == StringTable.MainKind())
			{
				this.BuildMainMenu();
			}
			else if (kind == StringTable.ReturnKind())
			{
				this.BuildReturnMenu();
			}
			else if (kind == StringTable.CommanderKind())
			{
				this.BuildCommanderMenu();
			}
			else if (kind == StringTable.TargetKind())
			{
				this.BuildTargetMenu(cost, level);
			}
			else
			{
				this.BuildUpgradeMenu(cost, level);
			}
			// The sell entry is appended after the kind-specific items. It appears only when the
			// target can act and no board is present, and its count is read from CanSell through
			// getCount.
			if (this.target.CanAct() && !GameSession.GetInstance().HasBoard())
			{
				ItemCommand command = new ItemCommand();
				command.target = this.target;
				this.items.Add(new MenuItem(StringTable.SellLabel(), 0, this.highlightColor, new Action(command.Sell), false)
				{
					getCount = new Func<int>(command.CanSell)
				});
			}
			// While a move is pending, a cancel entry bound to Refresh is added last.
			if (GameSession.GetInstance().IsMovePending)
			{
				this.items.Add(new MenuItem(StringTable.CancelLabel(), 0, Color.Orange, new Action(this.Refresh), false));
			}
			// The sidebar refresh and layout run after every item has been added, so the layout
			// sees the final list.
			this.RefreshSidebar();
			this.LayoutMenu();
		}

		/// <summary>
		/// Acts only while a move is pending: it grants 30000 gold, clears the pending move and its
		/// target, and posts a message. The rebuild then runs with IsMovePending false, so the
		/// cancel entry is not added again.
		/// </summary>
		private void ClaimReward()
		{
			if (GameSession.GetInstance().IsMovePending)
			{
				GameSession.GetInstance().LocalPlayer.Gold += 30000;
				GameSession.GetInstance().IsMovePending = false;
				GameSession.GetInstance().PendingTarget = null;
				GameSession.GetInstance().Messages.Add(StringTable.RewardClaimedMessage());
				this.RebuildMenu();
			}
		}

		/// <summary>
		/// Starts the picker with the target's current primary element selected and
		/// animationProgress at 0, which LayoutPanel turns into a slide-up from the bottom edge.
		/// useAltElements is stored for GetElementsForMode and for the message wording in Purchase.
		/// </summary>
		private void OpenPanel(bool useAltElements = false)
		{
			if (this.target == null)
			{
				return;
			}
			this.UseAltElements = useAltElements;
			this.ShowElementIcons = true;
			this.animationProgress = 0f;
			this.ElementKind = this.target.PrimaryElement();
		}

		private void ClosePanel()
		{
			this.ShowElementIcons = false;
		}

		/// <summary>
		/// Applies the element chosen in the picker. Picking the current element posts a message
		/// and closes the picker. Too little gold posts a message but leaves the picker open so
		/// another choice can be made. Each message is paired with a 0 entry in MessageTimes,
		/// keeping the two lists the same length.
		/// </summary>
		private void Purchase()
		{
			if (this.target == null)
			{
				this.ClosePanel();
				return;
			}
			if (this.ElementKind == this.target.PrimaryElement())
			{
				GameSession.GetInstance().Messages.Add(StringTable.SameElementMessage());
				GameSession.GetInstance().MessageTimes.Add(0f);
				this.ClosePanel();
				return;
			}
			// A GetLimit of 0 or less skips the gold check entirely. The same value is subtracted
			// below, so a limit of 0 makes the change free.
			if (this.GetLimit() > 0 && GameSession.GetInstance().LocalPlayer.Gold < this.GetLimit())
			{
				GameSession.GetInstance().Messages.Add($"{StringTable.InsufficientGoldPrefix()}{this.GetLimit()}{StringTable.InsufficientGoldSuffix()}");
				GameSession.GetInstance().MessageTimes.Add(0f);
				return;
			}
			GameSession.GetInstance().LocalPlayer.Gold -= this.GetLimit();
			// The old element is saved before the setter call so the non-alt message can show the
			// change from old to new.
			ElementType previous = this.target.PrimaryElement();
			this.target.PrimaryElement(this.ElementKind);
			if (this.UseAltElements)
			{
				GameSession.GetInstance().Messages.Add($"{StringTable.ElementSetPrefix()}{this.target.PrimaryElement()}{StringTable.ElementSetJoiner()}{Building.ElementName(this.target.PrimaryElement())}{StringTable.ElementSetMiddle()}{this.target.PrimaryElement()}{StringTable.ElementSetSuffix()}");
			}
			else
			{
				GameSession.GetInstance().Messages.Add($"{StringTable.ElementChangePrefix()}{previous}{StringTable.ElementChangeArrow()}{this.target.PrimaryElement()}{StringTable.ElementChangeSuffix()}");
			}
			GameSession.GetInstance().MessageTimes.Add(0f);
			// With an active dialog, the building's grid cell is looked up by scanning
			// BuildingsByCell for the first entry MatchesTarget accepts. That cell, the building's
			// CurrentIndex and the new element are then sent through the dialog.
			if (GameSession.GetInstance().ActiveDialog != null)
			{
				Point key = GameSession.GetInstance().BuildingsByCell.FirstOrDefault((KeyValuePair<Point, Building> entry) => this.MatchesTarget(entry)).Key;
				GameSession.GetInstance().ActiveDialog.SendObjectElement(key, this.target.CurrentIndex, this.target.PrimaryElement());
			}
			MouseState state = ScaledMouse.GetScaledState();
			Vector2 mousePosition = new Vector2((float)state.X, (float)state.Y);
			// The popup text appears at the scaled mouse position, tinted with the new element's
			// colour, before the picker closes and the menu is rebuilt.
			FloatingTextManager.Show(StringTable.ElementChangedPopupText(), StringTable.ElementChangedPopupTag(), mousePosition, GetElementColor(this.target.PrimaryElement()), false, false, null, false, true, 1f, false, 0f);
			this.ClosePanel();
			this.RebuildMenu();
		}

		/// <summary>
		/// Computes the picker's outer rectangle, one 72x72 cell per element in a 4-column grid,
		/// and the two buttons. Six elements give ceil(6/4) = 2 rows, so the grid is 2*72 + 28 =
		/// 172 px high, the panel 30+172+22+40+32 = 296 px high, and 318 + 32 = 350 px wide.
		/// </summary>
		private void LayoutPanel()
		{
			ElementType[] elements = this.GetElementsForMode();
			int rowCount = (int)Math.Ceiling((double)((float)elements.Length / 4f));
			int padding = 16;
			int gridWidth = 318;
			int gridHeight = rowCount * 72 + (rowCount - 1) * 28;
			int titleHeight = 30;
			int buttonHeight = 40;
			int buttonGap = 10;
			int contentWidth = Math.Max(gridWidth, 260);
			int panelWidth = contentWidth + padding * 2;
			int spacing = 22;
			int panelHeight = titleHeight + gridHeight + spacing + buttonHeight + padding * 2;
			Viewport viewport = GameSession.GetScreenViewport();
			int panelX = (viewport.Width - panelWidth) / 2;
			int panelY = (viewport.Height - panelHeight) / 2;
			// The panel is kept at least 4 px inside the viewport on each edge where it fits. If
			// it is larger than the viewport, the left and top edges stay pinned at 4.
			if (panelX < 4)
			{
				panelX = 4;
			}
			if (panelY < 4)
			{
				panelY = 4;
			}
			if (panelX + panelWidth > viewport.Width)
			{
				panelX = Math.Max(4, viewport.Width - panelWidth - 4);
			}
			if (panelY + panelHeight > viewport.Height)
			{
				panelY = Math.Max(4, viewport.Height - panelHeight - 4);
			}
			// The open animation eases out as 1-(1-p)^2 and pushes the panel down by the
			// unfinished share of the distance to the bottom edge. At p = 0 the top sits at the
			// viewport bottom. At p = 0.5, eased is 0.75, so the offset is a quarter of that
			// distance.
			if (this.animationProgress < 1f)
			{
				float eased = 1f - (1f - this.animationProgress) * (1f - this.animationProgress);
				panelY += (int)((1f - eased) * ((float)viewport.Height - (float)panelY));
			}
			this.ElementBounds = new Rectangle(panelX, panelY, panelWidth, panelHeight);
			this.elementBounds.Clear();
			int gridX = panelX + (panelWidth - gridWidth) / 2;
			int gridY = panelY + padding + titleHeight;
			for (int i = 0; i < elements.Length; i++)
			{
				int column = i % 4;
				int row = i / 4;
				// Columns step 82 px (72 cell + 10 gap) and rows step 100 px (72 + 28). Four
				// columns span 3*82 + 72 = 318, matching gridWidth. A repeated element overwrites
				// its earlier cell in the dictionary.
				int cellX = gridX + column * 82;
				int cellY = gridY + row * 100;
				Rectangle cell = new Rectangle(cellX, cellY, 72, 72);
				this.elementBounds[elements[i]] = cell;
			}
			// The two buttons split the content width around the gap: (318 - 10) / 2 = 154 px
			// each. TryPick treats IconBounds as confirm (Purchase) and LabelBounds as close.
			int buttonWidth = (contentWidth - buttonGap) / 2;
			int buttonY = panelY + panelHeight - padding - buttonHeight;
			this.IconBounds = new Rectangle(panelX + padding, buttonY, buttonWidth, buttonHeight);
			this.LabelBounds = new Rectangle(panelX + padding + buttonWidth + buttonGap, buttonY, buttonWidth, buttonHeight);
		}

		/// <summary>
		/// Returns false only when the picker is hidden or the point is outside it. Any click
		/// inside the panel is consumed, even on empty space. Clicking a cell only changes the
		/// selection, and the purchase happens through the confirm button. Cells are checked before
		/// the buttons, against the rectangles from the last LayoutPanel call.
		/// </summary>
		private bool TryPick(Point point)
		{
			if (!this.ShowElementIcons)
			{
				return false;
			}
			if (!this.ElementBounds.Contains(point))
			{
				return false;
			}
			foreach (KeyValuePair<ElementType, Rectangle> entry in this.elementBounds)
			{
				if (entry.Value.Contains(point))
				{
					this.ElementKind = entry.Key;
					return true;
				}
			}
			if (this.IconBounds.Contains(point))
			{
				this.Purchase();
				return true;
			}
			if (this.LabelBounds.Contains(point))
			{
				this.ClosePanel();
				return true;
			}
			return true;
		}
    }
}
