/*
 * Runs a game menu layer with three parts: a strip of large menu entries placed under the board, a
 * centered popup grid of HoverButtons in one of several PanelMode layouts, and a small overlay for
 * choosing a LinkType. Each frame the caller runs Update with the mouse, which lays out and
 * animates the entries, fires an entry's action on a fresh left press, and updates the popup
 * buttons. The caller then runs Draw, and optionally DrawTooltip, which paints the hovered popup
 * button's info panel. The entries, the popup buttons and the tooltip rows all read and write the
 * GameSession singleton, and they share isPopupOpen, popupButtons and currentMode. Shop buttons
 * call ShowStat, which sets Caption and Icon, enables placement and closes the popup. ApplyLink
 * moves a stat bonus from one building to another and stores the amount on the receiver so that it
 * can be taken off later.
 */
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex.Interfaces;
using Effects2;
using Hud;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Menus;

/// <summary>
/// Almost every member dereferences GameSession.GetInstance() directly, so a live session must
/// exist before the panel is built or used; only LayoutEntries, DrawEntries, DrawEntry and the
/// extra-entry checks guard against null.
/// </summary>
internal class InventoryPanel
{
	private Texture2D backgroundTexture;

	private Color backgroundColor;

	private Rectangle barBounds;

	/// <summary>
	/// True while the popup grid is shown. Every strip action closes it and clears popupButtons
	/// before doing its own work.
	/// </summary>
	private bool isPopupOpen;

	/// <summary>
	/// A centered rectangle 40% of the screen in each dimension. TogglePopup sets it, and Update
	/// recomputes it from the viewport on every frame while the popup is open.
	/// </summary>
	private Rectangle popupBounds;

	/// <summary>
	/// Updated on every frame and hit-tested by IsPointerOver, but Draw does not paint these
	/// buttons.
	/// </summary>
	private List<HoverButton> extraButtons;

	/// <summary>
	/// The rectangle around all entries, written by LayoutEntries and hit-tested by IsPointerOver.
	/// </summary>
	private Rectangle panelBounds;

	public bool Loaded;

	/// <summary>
	/// When true, Draw adds the status preview overlay above the popup; HidePreview turns it off.
	/// </summary>
	private bool previewVisible;

	/// <summary>
	/// Reset on every DrawTooltip call and set only when an inventory item panel is drawn.
	/// </summary>
	private bool tooltipShown;

	/// <summary>
	/// Set on every TogglePopup, including when the popup closes. DrawTooltip chooses its tooltip
	/// style from it, and RefreshMode rebuilds the buttons with it.
	/// </summary>
	internal PanelMode currentMode;

	/// <summary>
	/// Set by OpenLinkPicker and cleared by CancelLinkPick. While it is true, HandleLinkPickerClick
	/// checks clicks against the option buttons.
	/// </summary>
	private bool linkPickerOpen;

	/// <summary>
	/// OpenLinkPicker fixes the width and height. DrawLinkPicker rewrites X and sets Y to 40 on
	/// every draw, and the click test uses whatever position is stored at the moment it runs.
	/// </summary>
	private Rectangle linkPickerBounds;

	/// <summary>
	/// LinkType.None means that no option is picked; the picker draws the picked option in green
	/// and changes its hint text.
	/// </summary>
	internal LinkType selectedLink;

	internal Building selectedCreature;

	/// <summary>
	/// Keyed by the display name that a shop HoverButton carries as its label. Each value lists
	/// (icon, text, optional color) rows for DrawStatsPanel. It is rebuilt each time the shop popup
	/// opens, so the amplification row follows the current session values.
	/// </summary>
	private Dictionary<string, List<(Texture2D, string, Color?)>> shopTooltips;

	/// <summary>
	/// Created once, then added to or removed from entries by RefreshExtraEntry. Because the same
	/// instance is reused, its hover Scale and its IsEnabled delegate carry over between
	/// appearances.
	/// </summary>
	private MenuEntry extraEntry;

	private readonly Color accentColor = new Color(120, 205, 255);

	private readonly Color borderColor = new Color(30, 60, 120);

	/// <summary>
	/// Buttons in grid order. Index i matches labels[i], and in inventory mode it also matches
	/// LocalPlayer.Items[i], which DrawTooltip relies on.
	/// </summary>
	private List<HoverButton> popupButtons = new List<HoverButton>();

	/// <summary>
	/// Reused each frame to hold a copy of popupButtons. If a button's Update runs a handler that
	/// clears or rebuilds popupButtons, such as ShowStat or RefreshMode, the loop still walks a
	/// list that does not change under it.
	/// </summary>
	private readonly List<HoverButton> buttonSnapshot = new List<HoverButton>();

	private bool drawIcons = true;

	/// <summary>
	/// The strip's entries in drawing order. LayoutEntries assigns their Bounds, and DrawEntry
	/// passes each entry's index in to stagger its animation.
	/// </summary>
	private List<MenuEntry> entries = new List<MenuEntry>();

	/// <summary>
	/// The list order is the button order. HandleLinkPickerClick and DrawLinkPicker both derive
	/// button i's rectangle from its index in this list, so the clicked option and the drawn option
	/// line up.
	/// </summary>
	private List<(string, LinkType)> linkOptions = new List<(string, LinkType)>
	{
		(StringTable.aUy(), LinkType.Regen),
		(StringTable.aUZ(), LinkType.Health),
		(StringTable.aUz(), LinkType.Speed)
	};

	public int PanelWidth { get; private set; }

	/// <summary>
	/// Always 15% of the height passed to the constructor or to Update, truncated.
	/// </summary>
	public int titleHeight { get; private set; }

	public Texture2D PanelTexture { get; }

	public Texture2D SlotTexture { get; }

	public SpriteFont Font { get; set; }

	public ArtCatalog Atlas { get; set; }

	public Rectangle PanelBounds => panelBounds;

	public bool IsEnabled { get; set; }

	public string Caption { get; private set; }

	public Texture2D Icon { get; set; }

	public bool ShowPreview()
	{
		return previewVisible;
	}

	public Rectangle PopupBounds => popupBounds;

	public bool HasSelectedLink => selectedLink != LinkType.None;

	/// <summary>
	/// The order matters: Atlas must be set before the texture fetches and BuildMenuEntries, and
	/// BuildMenuEntries also reads GameSession and lays the entries out straight away.
	/// </summary>
	public InventoryPanel(Texture2D background, int width, int height, Color color, ArtCatalog atlas, SpriteFont font)
	{
		backgroundTexture = background;
		backgroundColor = color;
		PanelWidth = width;
		// Example: height 720 gives (int)(720 * 0.15f) = 108, so barBounds spans y 612 to 719
		// across the full width.
		titleHeight = (int)((float)height * 0.15f);
		barBounds = new Rectangle(0, height - titleHeight, PanelWidth, titleHeight);
		Atlas = atlas;
		PanelTexture = Atlas.GetTexture072();
		SlotTexture = Atlas.GetTexture092();
		Font = font;
		extraButtons = new List<HoverButton>();
		// The entries and their Bounds exist as soon as construction ends, so FindButtonBounds
		// works before the first Update.
		BuildMenuEntries(width, height);
		// This first build uses the amplification values at construction; TogglePopup rebuilds it
		// when the shop opens.
		shopTooltips = BuildShopTooltips(atlas);
	}

	/// <summary>
	/// The active-layout check decides the set. With a layout there are two entries, a HUD toggle
	/// and a tower clear; without one there is a single panel toggle. In both cases a final entry
	/// follows, whose title and tint switch on the same check. Since this is called only from the
	/// constructor, the set reflects the state at that time, while OpenScores checks the layout
	/// again when clicked.
	/// </summary>
	private void BuildMenuEntries(int width, int height)
	{
		// Clearing first means a second call replaces the entries rather than appending
		// duplicates.
		entries.Clear();
		if (GameSession.GetInstance().HasActiveLayout())
		{
			entries.Add(new MenuEntry
			{
				Title = StringTable.auA(),
				Description = StringTable.aGJ(),
				Icon = Atlas.GetSprite41(),
				Tint = Color.Orange,
				OnSelect = () => OpenHud()
			});
			entries.Add(new MenuEntry
			{
				Title = StringTable.aua(),
				Description = StringTable.auB(),
				Icon = Atlas.GetTexture212(),
				Tint = new Color(255, 220, 130),
				OnSelect = () => ClearTower()
			});
		}
		else
		{
			entries.Add(new MenuEntry
			{
				Title = StringTable.aMQ(),
				Description = StringTable.aub(),
				Icon = Atlas.GetTexture132(),
				Tint = Color.Orange,
				OnSelect = () => TogglePanelView()
			});
		}
		entries.Add(new MenuEntry
		{
			Title = (GameSession.GetInstance().HasActiveLayout() ? StringTable.auc() : StringTable.auC()),
			Description = StringTable.auD(),
			Icon = Atlas.GetTexture132(),
			Tint = (GameSession.GetInstance().HasActiveLayout() ? new Color(255, 215, 0) : new Color(120, 205, 255)),
			OnSelect = () => OpenScores()
		});
		LayoutEntries(width, height);
	}

	/// <summary>
	/// Returns the Bounds of the first entry whose title equals the argument, or Rectangle.Empty
	/// when none matches. The value is whatever the last LayoutEntries computed.
	/// </summary>
	public Rectangle FindButtonBounds(string title)
	{
		foreach (MenuEntry entry in entries)
		{
			if (entry.Title == title)
			{
				return entry.Bounds;
			}
		}
		return Rectangle.Empty;
	}

	/// <summary>
	/// Like every strip action, this first closes an open popup and drops its buttons, then toggles
	/// the HUD if the session has one.
	/// </summary>
	private void OpenHud()
	{
		if (isPopupOpen)
		{
			isPopupOpen = false;
			popupButtons.Clear();
		}
		GameSession.GetInstance().Hud?.Toggle();
	}

	private void ClearTower()
	{
		if (isPopupOpen)
		{
			isPopupOpen = false;
			popupButtons.Clear();
		}
		// The cast makes the null argument pick the Building overload of RegisterTower.
		GameSession.GetInstance().RegisterTower((Building)null);
	}

	/// <summary>
	/// Checks the layout again at click time: with an active layout it opens Economy, with no null
	/// check; otherwise it toggles Leaderboard only if one exists.
	/// </summary>
	private void OpenScores()
	{
		if (isPopupOpen)
		{
			isPopupOpen = false;
			popupButtons.Clear();
		}
		if (GameSession.GetInstance().HasActiveLayout())
		{
			GameSession.GetInstance().Economy.Open();
		}
		else
		{
			GameSession.GetInstance().Leaderboard?.Toggle();
		}
	}

	/// <summary>
	/// Keeps the extra entry in entries exactly while the session can spawn enemies and has no
	/// active layout. Membership is tested with Contains rather than a null check because the
	/// instance survives removal and is added again later. Appending places it after the fixed
	/// entries, and LayoutEntries gives it its own full-width second row.
	/// </summary>
	private void RefreshExtraEntry()
	{
		GameSession session = GameSession.GetInstance();
		// The ?. together with == true treats a null session as "do not show", and the right side
		// of && runs only once session is known to be non-null.
		bool shouldShow = session?.CanSpawnEnemies() == true && !session.HasActiveLayout();
		bool isShown = extraEntry != null && entries.Contains(extraEntry);
		if (shouldShow && !isShown)
		{
			if (extraEntry == null)
			{
				extraEntry = new MenuEntry
				{
					Title = StringTable.aud(),
					Description = StringTable.auE(),
					Icon = Atlas.GetSprite57(),
					Tint = new Color(220, 70, 70),
					OnSelect = delegate
					{
						GameSession.GetInstance().Hud3.Open();
					},
					IsEnabled = HasAvailableTarget
				};
			}
			entries.Add(extraEntry);
		}
		else if (!shouldShow && isShown)
		{
			entries.Remove(extraEntry);
		}
	}

	/// <summary>
	/// Scans indices 0 to 11 and returns true at the first one that the local player does not yet
	/// have, whose predecessor from GameConfig.PreviousIndex is negative or already owned, and for
	/// which TryEvaluateGoal succeeds. Example: if index 3 has predecessor 2, it counts only when 2
	/// is owned, 3 is not, and the goal check passes.
	/// </summary>
	private static bool HasAvailableTarget()
	{
		GameSession session = GameSession.GetInstance();
		if (session == null || !session.CanSpawnEnemies() || session.LocalPlayer == null)
		{
			return false;
		}
		// The player's Level is the value passed as the first argument of every HasUpgrade call
		// below.
		int playerId = session.LocalPlayer.Level;
		for (int index = 0; index < 12; index++)
		{
			if (!session.HasUpgrade(playerId, index))
			{
				int previous = GameConfig.PreviousIndex(index);
				if ((previous < 0 || session.HasUpgrade(playerId, previous)) && session.TryEvaluateGoal(index, out _, out _))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Runs from the constructor, Resize, Update and DrawEntries, so it runs on every Update and
	/// every Draw. It also calls RefreshExtraEntry first, so entries can gain or lose the extra
	/// entry during layout.
	/// </summary>
	private void LayoutEntries(int width, int height)
	{
		RefreshExtraEntry();
		float scale = ((GameSession.GetInstance() != null) ? GameSession.GetInstance().GetViewScale() : 1f);
		// Each size scales with the view but has a floor. At scale 0.5, 60 * 0.5 = 30 is raised to
		// 52; at scale 2 the button height is 120.
		int buttonHeight = Math.Max(52, (int)(60f * scale));
		int padding = Math.Max(6, (int)(8f * scale));
		int gap = Math.Max(8, (int)(10f * scale));
		int margin = Math.Max(10, (int)(14f * scale));
		Rectangle board = ((GameSession.GetInstance() != null) ? GameSession.GetInstance().Bounds : Rectangle.Empty);
		int top;
		int panelWidth;
		int left;
		// With a non-empty board, the strip matches the board's left edge and width and starts
		// margin pixels below the lower of the board bottom and GetStage(). Without one it falls
		// back to a column 20 * scale from the left, 300 * scale wide, starting halfway down the
		// screen and no higher than y 500.
		if (board.Width > 0 && board.Height > 0)
		{
			left = board.X;
			panelWidth = board.Width;
			top = Math.Max(board.Bottom, GameSession.GetInstance()?.GetStage() ?? 0) + margin;
		}
		else
		{
			left = Math.Max(12, (int)(20f * scale));
			panelWidth = Math.Max(240, (int)(300f * scale));
			top = Math.Max((int)((float)height * 0.5f), 500);
		}
		bool hasExtra = extraEntry != null && entries.Contains(extraEntry);
		// The extra entry sits on its own row, so only the other entries share the first row.
		// Max(1, …) keeps the width division below from dividing by zero when no other entry
		// exists.
		int perRow = Math.Max(1, entries.Count - (hasExtra ? 1 : 0));
		// Example at scale 1: 60 + 8 * 2 = 76 px, or 76 + 60 + 10 = 146 px when the extra row is
		// present.
		int panelHeight = buttonHeight + padding * 2 + (hasExtra ? (buttonHeight + gap) : 0);
		// The first clamp keeps the strip's bottom at least 20 px above the screen bottom. The
		// second pins it at 0 instead of a negative y when the screen is too short for that.
		top = Math.Min(top, height - panelHeight - 20);
		top = Math.Max(0, top);
		panelBounds = new Rectangle(left, top, panelWidth, panelHeight);
		int innerWidth = panelWidth - padding * 2;
		// Example: panelWidth 300 and padding 8 give innerWidth 284; with two entries and gap 10,
		// each entry is (284 - 10) / 2 = 137 wide. The 60 px floor can make the row wider than the
		// panel when many entries share it.
		int entryWidth = Math.Max(60, (innerWidth - gap * (perRow - 1)) / perRow);
		int column = 0;
		for (int i = 0; i < entries.Count; i++)
		{
			// The extra entry spans the whole inner width below the first row and does not advance
			// the column counter.
			if (hasExtra && entries[i] == extraEntry)
			{
				entries[i].Bounds = new Rectangle(left + padding, top + padding + buttonHeight + gap, innerWidth, buttonHeight);
				continue;
			}
			entries[i].Bounds = new Rectangle(left + padding + column * (entryWidth + gap), top + padding, entryWidth, buttonHeight);
			column++;
		}
	}

	/// <summary>
	/// Builds one row list per (display name, details) pair from a Building created with
	/// Building.Create, so the numbers come from the live building definitions and the session
	/// state at build time. Rows follow a fixed order: health, then regen or a marked details line,
	/// rate, experience, speed, a blocking row, the remaining details lines, and finally the
	/// amplification row.
	/// </summary>
	private Dictionary<string, List<(Texture2D, string, Color?)>> BuildShopTooltips(ArtCatalog atlas)
	{
		Dictionary<string, List<(Texture2D, string, Color?)>> tooltips = new Dictionary<string, List<(Texture2D, string, Color?)>>();
		(string, string)[] definitions = new (string, string)[]
		{
			(StringTable.aDx(), StringTable.aue()),
			(StringTable.eT(), StringTable.auF()),
			(StringTable.hp(), StringTable.auf()),
			(StringTable.hQ(), StringTable.auG()),
			(StringTable.hq(), StringTable.aug()),
			(StringTable.aly(), StringTable.auH()),
			(StringTable.ER(), StringTable.auh()),
			(StringTable.je(), StringTable.auI()),
			(StringTable.jj(), StringTable.aui()),
			(StringTable.jD(), StringTable.auJ()),
			(StringTable.jF(), StringTable.auj()),
			(StringTable.jf(), StringTable.auK()),
			(StringTable.jJ(), StringTable.auk()),
			(StringTable.ja(), StringTable.auL()),
			(StringTable.jG(), StringTable.aul()),
			(StringTable.jd(), StringTable.auM()),
			(StringTable.fa(), StringTable.aum()),
			(StringTable.jk(), StringTable.auN()),
			(StringTable.jB(), StringTable.aun()),
			(StringTable.jb(), StringTable.auO()),
			(StringTable.Hu(), StringTable.auo()),
			(StringTable.HV(), StringTable.auP()),
			(StringTable.jE(), StringTable.aup()),
			(StringTable.JZ(), StringTable.auQ()),
			(StringTable.hR(), StringTable.auq()),
			(StringTable.jA(), StringTable.auR())
		};
		for (int i = 0; i < definitions.Length; i++)
		{
			(string, string) definition = definitions[i];
			string name = definition.Item1;
			string details = definition.Item2;
			// Four display names map to a different creation key before Building.Create; every
			// other name is passed as it is. The dictionary is still keyed by the display name,
			// which is what the shop buttons carry.
			string lookupName = ((!(name == StringTable.hp())) ? ((!(name == StringTable.hQ())) ? ((!(name == StringTable.hq())) ? ((!(name == StringTable.hR())) ? name : StringTable.hP()) : StringTable.El()) : StringTable.EL()) : StringTable.Ek());
			Building building = Building.Create(lookupName);
			List<(Texture2D, string, Color?)> lines = new List<(Texture2D, string, Color?)>();
			long health = building.Health();
			// The health row is always the first row.
			lines.Add((atlas.GetSprite11(), $"{health}{StringTable.aur()}", Color.GreenYellow));
			// When Regen is positive, the regen value takes this slot. Details lines containing
			// StringTable.aus() are also excluded in the details loop below, so in that case they
			// do not appear at all.
			if (building.Regen() > 0)
			{
				long regen = building.Regen();
				lines.Add((atlas.GetSprite10(), $"{regen}{StringTable.auS()}", Color.OrangeRed));
			}
			else if (!string.IsNullOrEmpty(details) && details.Contains(StringTable.aus()))
			{
				// Only the first line of details is used here, with no color override.
				lines.Add((atlas.GetSprite10(), details.Split('\n')[0], null));
			}
			// The rate row appears for buildings in the hidden state or with positive regen, with
			// Scale formatted by TimeFormatter.FormatRate.
			if (building.IsHiddenState() || building.Regen() > 0)
			{
				lines.Add((atlas.GetSprite13(), TimeFormatter.FormatRate(building.Scale) + StringTable.auT(), Color.HotPink));
			}
			if (building.Experience() > 0)
			{
				// Experience is truncated to int before display.
				int experience = (int)building.Experience();
				lines.Add((atlas.GetSprite09(), $"{experience}{StringTable.aLG()}", Color.BurlyWood));
			}
			if (building.Speed() > 0f)
			{
				// Speed is shown as a percentage: 0.25 becomes 25 before it is formatted with the
				// StringTable.DO() format string.
				lines.Add((atlas.GetSprite14(), $"{(building.Speed() * 100f).ToString(StringTable.DO())}{StringTable.aut()}", Color.Crimson));
			}
			if (building.IsBlocking)
			{
				lines.Add((atlas.GetSprite14(), StringTable.auU(), Color.LightSkyBlue));
			}
			// Each details line goes into its own row unless it contains the StringTable.aus()
			// marker.
			if (!string.IsNullOrEmpty(details))
			{
				string[] detailLines = details.Split('\n');
				foreach (string detailLine in detailLines)
				{
					if (!detailLine.Contains(StringTable.aus()))
					{
						lines.Add((atlas.GetSprite09(), detailLine, null));
					}
				}
			}
			// When this is unlocked, every building gets the same row, because the value depends
			// only on the session.
			if (GameSession.GetInstance().AmplifyUnlocked)
			{
				// Example: a AmplifyFactor of 1.25 is shown as 25.
				int zoomPercent = (int)Math.Round((double)((GameSession.GetInstance().AmplifyFactor - 1f) * 100f));
				lines.Add((atlas.GetSprite11(), $"{StringTable.bm()}{zoomPercent}{StringTable.auu()}", Color.LimeGreen));
			}
			// The indexer assignment means that if two pairs share a display name, the later one
			// replaces the earlier.
			tooltips[name] = lines;
		}
		return tooltips;
	}

	/// <summary>
	/// Only lays the strip out again; an open popup and its buttons keep their positions until the
	/// next Update or rebuild.
	/// </summary>
	public void Resize(int width, int height)
	{
		LayoutEntries(width, height);
	}

	private void TogglePanelView()
	{
		if (isPopupOpen)
		{
			isPopupOpen = false;
			popupButtons.Clear();
		}
		GameSession.GetInstance().TogglePanel();
	}

	/// <summary>
	/// Flips the open state and records mode even when the popup is closing. On opening, it
	/// rebuilds the shop tooltips (shop only), centers the popup and builds the buttons. Closing
	/// through here leaves popupButtons filled, but Update and Draw ignore them while the popup is
	/// closed.
	/// </summary>
	private void TogglePopup(PanelMode mode)
	{
		isPopupOpen = !isPopupOpen;
		currentMode = mode;
		if (isPopupOpen)
		{
			if (mode == PanelMode.Shop)
			{
				shopTooltips = BuildShopTooltips(Atlas);
			}
			// Example: a 1280x720 screen gives a 512x288 popup at (384, 216).
			int width = (int)((float)GameSession.GetInstance().ScreenWidth * 0.4f);
			int height = (int)((float)GameSession.GetInstance().ScreenHeight * 0.4f);
			int x = (GameSession.GetInstance().ScreenWidth - width) / 2;
			int y = (GameSession.GetInstance().ScreenHeight - height) / 2;
			popupBounds = new Rectangle(x, y, width, height);
			BuildPopupButtons(mode);
		}
	}

	/// <summary>
	/// The per-frame order is: lay out the strip, animate the hover scales, fire at most one entry
	/// on a fresh press, update the extra buttons, then the popup buttons, then the link picker
	/// click.
	/// </summary>
	public void Update(int width, int height, MouseState mouse)
	{
		PanelWidth = width;
		titleHeight = (int)((float)height * 0.15f);
		barBounds = new Rectangle(0, height - titleHeight, PanelWidth, titleHeight);
		LayoutEntries(width, height);
		// A fixed 16 ms step, so the hover speed depends on how often this is called rather than
		// on measured time. A full fade-in takes 1 / (0.016 * 6) ≈ 10.4 calls, and a fade-out
		// takes 1 / (0.016 * 5) = 12.5 calls.
		float deltaTime = 0.016f;
		Point position = mouse.Position;
		foreach (MenuEntry entry in entries)
		{
			if (entry.Bounds.Contains(position))
			{
				entry.Scale = MathHelper.Clamp(entry.Scale + deltaTime * 6f, 0f, 1f);
			}
			else
			{
				entry.Scale = MathHelper.Clamp(entry.Scale - deltaTime * 5f, 0f, 1f);
			}
		}
		// A click means a press this frame while the session's PreviousMouse was released, so
		// holding the button does not fire again. Only the first entry under the pointer fires.
		if (mouse.LeftButton == ButtonState.Pressed && GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released)
		{
			foreach (MenuEntry entry in entries)
			{
				if (entry.Bounds.Contains(position))
				{
					entry.OnSelect?.Invoke();
					break;
				}
			}
		}
		foreach (HoverButton button in extraButtons)
		{
			button.Update(mouse);
		}
		if (isPopupOpen)
		{
			// Recomputed from the viewport each frame while open, but the buttons keep the
			// positions BuildPopupButtons gave them.
			int popupWidth = (int)((float)GameSession.GetScreenViewport().Width * 0.4f);
			int popupHeight = (int)((float)GameSession.GetScreenViewport().Height * 0.4f);
			int x = (GameSession.GetScreenViewport().Width - popupWidth) / 2;
			int y = (GameSession.GetScreenViewport().Height - popupHeight) / 2;
			popupBounds = new Rectangle(x, y, popupWidth, popupHeight);
			// The copy is taken before any button updates, so handlers that change popupButtons
			// affect the next frame, not this loop.
			List<HoverButton> snapshot = buttonSnapshot;
			snapshot.Clear();
			for (int i = 0; i < popupButtons.Count; i++)
			{
				snapshot.Add(popupButtons[i]);
			}
			for (int j = 0; j < snapshot.Count; j++)
			{
				snapshot[j].Update(mouse);
			}
		}
		// Runs every frame and does nothing unless the picker is open and a fresh press happened.
		HandleLinkPickerClick();
	}

	/// <summary>
	/// Later draws cover earlier ones: the strip, then the popup, then the status preview, then the
	/// link picker on top. DrawTooltip paints the popup buttons again before drawing its hover
	/// panel.
	/// </summary>
	public void Draw(SpriteBatch spriteBatch)
	{
		DrawEntries(spriteBatch);
		if (isPopupOpen)
		{
			DrawPopupBackground(spriteBatch);
			foreach (HoverButton button in popupButtons)
			{
				button.Draw(spriteBatch, drawIcons);
			}
		}
		if (previewVisible)
		{
			DrawPreview(spriteBatch);
		}
		if (linkPickerOpen)
		{
			DrawLinkPicker(spriteBatch);
		}
	}

	/// <summary>
	/// Lays out again with the session's screen size, so the drawn bounds are current even if
	/// Update ran with other dimensions.
	/// </summary>
	private void DrawEntries(SpriteBatch spriteBatch)
	{
		if (GameSession.GetInstance() != null)
		{
			LayoutEntries(GameSession.GetInstance().ScreenWidth, GameSession.GetInstance().ScreenHeight);
		}
		for (int i = 0; i < entries.Count; i++)
		{
			DrawEntry(spriteBatch, entries[i], i);
		}
	}

	/// <summary>
	/// Paints twelve horizontal bands. The edges come from Height * i / 12 in integer math, so the
	/// bands tile exactly; bands of zero height, which occur when Height is below 12, are skipped.
	/// The blend factor i / 11 makes the last band exactly the bottom color.
	/// </summary>
	private void DrawGradient(SpriteBatch spriteBatch, Rectangle bounds, Color top, Color bottom)
	{
		if (bounds.Height <= 0 || bounds.Width <= 0)
		{
			return;
		}
		for (int i = 0; i < 12; i++)
		{
			int y = bounds.Y + bounds.Height * i / 12;
			int bandHeight = bounds.Y + bounds.Height * (i + 1) / 12 - y;
			if (bandHeight > 0)
			{
				spriteBatch.Draw(Atlas.GetTexture01(), new Rectangle(bounds.X, y, bounds.Width, bandHeight), Color.Lerp(top, bottom, (float)i / 11f));
			}
		}
	}

	/// <summary>
	/// Paints one entry in layers, from the outer glow inward. entry.Scale (0 to 1) drives hover
	/// brightness, a time-based pulse staggered by index adds shimmer, and an IsEnabled delegate
	/// that returns true adds a faster golden alert and a corner badge.
	/// </summary>
	private void DrawEntry(SpriteBatch spriteBatch, MenuEntry entry, int index)
	{
		Rectangle bounds = entry.Bounds;
		if (bounds.Width <= 0 || bounds.Height <= 0)
		{
			return;
		}
		float hover = MathHelper.Clamp(entry.Scale, 0f, 1f);
		bool isHovered = hover > 0.01f;
		Texture2D pixel = Atlas.GetTexture01();
		float time = (float)(GameSession.GetInstance()?.GetElapsedTime().TotalSeconds ?? 0.0);
		// Pulse goes from 0 to 1 with a period of 2π / 2.2 ≈ 2.86 s, and each entry is offset by
		// 1.35 s so neighbours do not pulse together.
		float pulse = 0.5f + 0.5f * (float)Math.Sin((double)((time + (float)index * 1.35f) * 2.2f));
		// A null IsEnabled delegate counts as not available.
		bool isAvailable = entry.IsEnabled?.Invoke() == true;
		float alert = (isAvailable ? (0.5f + 0.5f * (float)Math.Sin((double)(time * 5f))) : 0f);
		// Three glow rings are drawn from the outermost (6 px larger) inward. Dividing alpha by
		// ring makes the inner rings the most opaque.
		for (int ring = 3; ring >= 1; ring--)
		{
			Rectangle glowBounds = bounds;
			glowBounds.Inflate(ring * 2, ring * 2);
			float alpha = (0.03f * pulse + 0.1f * hover + 0.14f * alert) / (float)ring;
			Color glowColor = ((!isAvailable) ? Color.Lerp(entry.Tint, accentColor, 0.5f) : new Color(255, 210, 90));
			spriteBatch.Draw(pixel, glowBounds, glowColor * alpha);
		}
		Rectangle shadowBounds = bounds;
		shadowBounds.Inflate(2, 2);
		spriteBatch.Draw(pixel, shadowBounds, new Color(6, 10, 20) * 0.92f);
		Rectangle borderBounds = bounds;
		borderBounds.Inflate(1, 1);
		spriteBatch.Draw(pixel, borderBounds, Color.Lerp(borderColor, Color.Lerp(accentColor, entry.Tint, 0.35f), 0.15f + 0.75f * hover));
		Color topColor = Color.Lerp(Color.Lerp(new Color(26, 44, 78), entry.Tint, 0.08f), new Color(46, 78, 130), hover);
		Color bottomColor = Color.Lerp(new Color(11, 18, 34), new Color(20, 34, 62), hover);
		DrawGradient(spriteBatch, bounds, topColor, bottomColor);
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, Math.Max(1, bounds.Height / 3)), Color.White * 0.05f);
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, 1), Color.White * (0.16f + 0.26f * hover));
		int highlightWidth = bounds.Width / 3;
		spriteBatch.Draw(pixel, new Rectangle(bounds.Center.X - highlightWidth / 2, bounds.Y, highlightWidth, 1), Color.Lerp(entry.Tint, Color.White, 0.5f) * (0.25f + 0.35f * hover));
		// The sweep phase repeats every 1 / 0.28 ≈ 3.57 s and is visible for the first 30% of it
		// (about 1.07 s). During that time it moves from 30 px left of the entry to 30 px past its
		// right edge and is clipped to the bounds.
		float sweep = (time * 0.28f + (float)index * 0.5f) % 1f;
		if (sweep < 0.3f)
		{
			float sweepX = (float)bounds.X - 30f + (float)(bounds.Width + 60) * (sweep / 0.3f);
			Rectangle sweepBand = Rectangle.Intersect(new Rectangle((int)sweepX, bounds.Y + 1, 18, bounds.Height - 2), bounds);
			if (sweepBand.Width > 0)
			{
				spriteBatch.Draw(pixel, sweepBand, Color.White * 0.07f);
			}
			Rectangle sweepLine = Rectangle.Intersect(new Rectangle((int)sweepX + 6, bounds.Y + 1, 5, bounds.Height - 2), bounds);
			if (sweepLine.Width > 0)
			{
				spriteBatch.Draw(pixel, sweepLine, Color.Lerp(entry.Tint, Color.White, 0.6f) * 0.1f);
			}
		}
		// The left stripe is 3 px wide at rest and 5 px at full hover.
		int stripeWidth = Math.Max(2, (int)(3f + 2f * hover));
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, stripeWidth, bounds.Height), entry.Tint * (0.55f + 0.45f * hover));
		for (int segment = 0; segment < 6; segment++)
		{
			int segmentX = bounds.X + bounds.Width * segment / 6;
			int segmentWidth = bounds.X + bounds.Width * (segment + 1) / 6 - segmentX;
			// Alpha falls from left to right. At rest, segment 0 is 0.4 * 0.5 = 0.2 and segment 5
			// is 0.1 * 0.5 = 0.05, each plus up to 0.07 from the pulse.
			float segmentAlpha = (0.4f - (float)segment * 0.06f) * (0.5f + 0.5f * hover) + 0.07f * pulse;
			spriteBatch.Draw(pixel, new Rectangle(segmentX, bounds.Bottom - 2, segmentWidth, 2), entry.Tint * segmentAlpha);
		}
		if (isAvailable)
		{
			Color badgeColor = new Color(255, 210, 90);
			// The badge hangs over the top-right corner, starting 11 px left of the right edge and
			// 5 px above the top.
			Rectangle badgeBounds = new Rectangle(bounds.Right - 11, bounds.Y - 5, 16, 16);
			spriteBatch.Draw(pixel, badgeBounds, Color.Black * 0.7f);
			spriteBatch.Draw(pixel, new Rectangle(badgeBounds.X, badgeBounds.Y, badgeBounds.Width, 1), badgeColor * (0.6f + 0.4f * alert));
			spriteBatch.Draw(pixel, new Rectangle(badgeBounds.X, badgeBounds.Bottom - 1, badgeBounds.Width, 1), badgeColor * (0.6f + 0.4f * alert));
			spriteBatch.Draw(pixel, new Rectangle(badgeBounds.X, badgeBounds.Y, 1, badgeBounds.Height), badgeColor * (0.6f + 0.4f * alert));
			spriteBatch.Draw(pixel, new Rectangle(badgeBounds.Right - 1, badgeBounds.Y, 1, badgeBounds.Height), badgeColor * (0.6f + 0.4f * alert));
			Vector2 badgeSize = Font.MeasureString(StringTable.bS()) * 0.62f;
			spriteBatch.DrawString(Font, StringTable.bS(), new Vector2((float)badgeBounds.Center.X - badgeSize.X / 2f, (float)badgeBounds.Center.Y - badgeSize.Y / 2f), badgeColor, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
		}
		Color cornerColor = Color.Lerp(entry.Tint, Color.White, 0.3f) * (0.35f + 0.5f * hover);
		// Draws L-shaped brackets on the top-right and bottom-right corners, each at least 5 px
		// long.
		int cornerSize = Math.Max(5, bounds.Height / 8);
		spriteBatch.Draw(pixel, new Rectangle(bounds.Right - cornerSize, bounds.Y, cornerSize, 1), cornerColor);
		spriteBatch.Draw(pixel, new Rectangle(bounds.Right - 1, bounds.Y, 1, cornerSize), cornerColor);
		spriteBatch.Draw(pixel, new Rectangle(bounds.Right - cornerSize, bounds.Bottom - 1, cornerSize, 1), cornerColor);
		spriteBatch.Draw(pixel, new Rectangle(bounds.Right - 1, bounds.Bottom - cornerSize, 1, cornerSize), cornerColor);
		int padding = Math.Max(6, bounds.Height / 6);
		// Example: an entry 60 px high gives padding max(6, 10) = 10 and iconSize min(60 - 20,
		// max(18, 31)) = 31.
		int iconSize = Math.Min(bounds.Height - padding * 2, Math.Max(18, (int)((float)bounds.Height * 0.52f)));
		int iconX = bounds.X + stripeWidth + padding;
		int textX = iconX;
		if (entry.Icon != null)
		{
			// The icon rises by up to 2 px as hover reaches 1.
			Rectangle iconBounds = new Rectangle(iconX, bounds.Y + (bounds.Height - iconSize) / 2 - (int)(2f * hover), iconSize, iconSize);
			Rectangle iconFrame = iconBounds;
			iconFrame.Inflate(4, 4);
			spriteBatch.Draw(pixel, iconFrame, new Color(5, 9, 18) * 0.85f);
			Color frameColor = entry.Tint * (0.4f + 0.45f * hover + 0.12f * pulse);
			spriteBatch.Draw(pixel, new Rectangle(iconFrame.X, iconFrame.Y, iconFrame.Width, 1), frameColor);
			spriteBatch.Draw(pixel, new Rectangle(iconFrame.X, iconFrame.Bottom - 1, iconFrame.Width, 1), frameColor);
			spriteBatch.Draw(pixel, new Rectangle(iconFrame.X, iconFrame.Y, 1, iconFrame.Height), frameColor);
			spriteBatch.Draw(pixel, new Rectangle(iconFrame.Right - 1, iconFrame.Y, 1, iconFrame.Height), frameColor);
			if (isHovered)
			{
				Rectangle iconGlow = iconBounds;
				iconGlow.Inflate(3, 3);
				spriteBatch.Draw(pixel, iconGlow, entry.Tint * (0.22f * hover));
			}
			spriteBatch.Draw(entry.Icon, iconBounds, Color.White);
			// The title starts after the icon frame, which is 4 px larger than the icon on each
			// side, plus the padding.
			textX = iconFrame.Right + padding;
		}
		string description = entry.Description ?? string.Empty;
		float descriptionScale = 0.62f;
		int textRight = bounds.Right - padding;
		// The description sits in a right-aligned tag; textRight moves to 4 px left of the tag so
		// the title cannot run into it.
		if (description.Length > 0)
		{
			Vector2 descriptionSize = Font.MeasureString(description) * descriptionScale;
			int tagWidth = (int)descriptionSize.X + Math.Max(8, padding);
			int tagHeight = (int)descriptionSize.Y + 4;
			Rectangle tagBounds = new Rectangle(bounds.Right - padding - tagWidth, bounds.Y + (bounds.Height - tagHeight) / 2, tagWidth, tagHeight);
			spriteBatch.Draw(pixel, tagBounds, new Color(8, 14, 28) * 0.85f);
			spriteBatch.Draw(pixel, new Rectangle(tagBounds.X, tagBounds.Y, tagBounds.Width, 1), accentColor * (0.25f + 0.35f * hover));
			spriteBatch.DrawString(Font, description, new Vector2((float)tagBounds.X + ((float)tagBounds.Width - descriptionSize.X) / 2f, (float)tagBounds.Y + ((float)tagBounds.Height - descriptionSize.Y) / 2f), accentColor * (0.75f + 0.25f * hover), 0f, Vector2.Zero, descriptionScale, SpriteEffects.None, 0f);
			textRight = tagBounds.X - 4;
		}
		float titleScale = 0.92f;
		int availableWidth = Math.Max(1, textRight - textX);
		Vector2 titleSize = Font.MeasureString(entry.Title);
		// The title shrinks to fit. Example: a title 200 px wide with 150 px available is drawn at
		// scale 0.75 instead of 0.92.
		if (titleSize.X * titleScale > (float)availableWidth)
		{
			titleScale = (float)availableWidth / Math.Max(1f, titleSize.X);
		}
		Vector2 titlePosition = new Vector2(textX, (float)bounds.Y + ((float)bounds.Height - titleSize.Y * titleScale) / 2f);
		// The position is snapped to whole pixels, and the 1 px down-right black copy is drawn
		// first so the white title lands on top of its shadow.
		titlePosition = new Vector2((float)Math.Round(titlePosition.X), (float)Math.Round(titlePosition.Y));
		spriteBatch.DrawString(Font, entry.Title, titlePosition + new Vector2(1f, 1f), Color.Black * 0.65f, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
		spriteBatch.DrawString(Font, entry.Title, titlePosition, Color.Lerp(new Color(226, 238, 252), Color.White, hover), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
	}

	/// <summary>
	/// Reads ScaledMouse rather than the mouse passed to Update. It rebuilds each option's 200x50
	/// rectangle exactly as DrawLinkPicker does: centered, with the top at the picker top + 20 + i
	/// * 70. Picking an option sets selectedLink but leaves the picker open.
	/// </summary>
	private void HandleLinkPickerClick()
	{
		MouseState mouseState = ScaledMouse.GetScaledState();
		if (linkPickerOpen && mouseState.LeftButton == ButtonState.Pressed && GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released)
		{
			Point position = mouseState.Position;
			for (int i = 0; i < linkOptions.Count; i++)
			{
				int buttonWidth = 200;
				int buttonHeight = 50;
				int x = linkPickerBounds.X + (linkPickerBounds.Width - buttonWidth) / 2;
				int y = linkPickerBounds.Y + 20 + i * (buttonHeight + 20);
				Rectangle buttonBounds = new Rectangle(x, y, buttonWidth, buttonHeight);
				if (buttonBounds.Contains(position))
				{
					selectedLink = linkOptions[i].Item2;
				}
			}
		}
	}

	/// <summary>
	/// Resets the picker, the chosen link and the chosen building together, so HasSelectedLink
	/// turns false.
	/// </summary>
	public void CancelLinkPick()
	{
		linkPickerOpen = false;
		selectedLink = LinkType.None;
		selectedCreature = null;
	}

	/// <summary>
	/// Moves the picker to the horizontal center and to y 40 on every draw, then paints the options
	/// with the current choice in green and a hint whose text depends on whether anything is
	/// chosen.
	/// </summary>
	private void DrawLinkPicker(SpriteBatch spriteBatch)
	{
		int padding = 20;
		int buttonHeight = 50;
		int buttonWidth = 200;
		int width = linkPickerBounds.Width;
		int screenWidth = GameSession.GetScreenViewport().Width;
		linkPickerBounds.X = (screenWidth - width) / 2;
		linkPickerBounds.Y = 40;
		spriteBatch.Draw(Atlas.GetTexture01(), linkPickerBounds, Color.Black * 0.85f);
		for (int i = 0; i < linkOptions.Count; i++)
		{
			var (label, linkType) = linkOptions[i];
			int x = linkPickerBounds.X + (linkPickerBounds.Width - buttonWidth) / 2;
			int y = linkPickerBounds.Y + padding + i * (buttonHeight + padding);
			Rectangle buttonBounds = new Rectangle(x, y, buttonWidth, buttonHeight);
			Color color = ((selectedLink == linkType) ? Color.Green : Color.DarkSlateGray);
			spriteBatch.Draw(Atlas.GetTexture01(), buttonBounds, color);
			Vector2 labelSize = Font.MeasureString(label);
			Vector2 position = new Vector2((float)x + ((float)buttonWidth - labelSize.X) / 2f, (float)y + ((float)buttonHeight - labelSize.Y) / 2f);
			spriteBatch.DrawString(Font, label, position, Color.White);
		}
		string hint = ((selectedLink == LinkType.None) ? StringTable.auv() : StringTable.auV());
		Vector2 hintSize = Font.MeasureString(hint);
		// The hint's baseline sits padding pixels above the picker's bottom edge, inside the
		// footer space that OpenLinkPicker reserves.
		Vector2 hintPosition = new Vector2((float)linkPickerBounds.X + ((float)linkPickerBounds.Width - hintSize.X) / 2f, (float)linkPickerBounds.Bottom - hintSize.Y - (float)padding);
		spriteBatch.DrawString(Font, hint, hintPosition, Color.Yellow);
	}

	/// <summary>
	/// A black shadow 5 px larger on every side, then the panel texture at 25% opacity on top.
	/// </summary>
	private void DrawPopupBackground(SpriteBatch spriteBatch)
	{
		Rectangle shadowBounds = popupBounds;
		shadowBounds.Inflate(5, 5);
		spriteBatch.Draw(Atlas.GetTexture01(), shadowBounds, Color.Black * 0.75f);
		spriteBatch.Draw(PanelTexture, popupBounds, Color.White * 0.25f);
	}

	/// <summary>
	/// Chooses labels and icons for the mode and places the buttons column by column inside
	/// popupBounds, then attaches handlers by index for the shop, options and boosts. Modes outside
	/// the switch keep the two default labels with the first two icons of the default icon list.
	/// </summary>
	private void BuildPopupButtons(PanelMode mode)
	{
		popupButtons.Clear();
		List<Texture2D> icons = new List<Texture2D>
		{
			GameSession.GetInstance().textures.GetSprite48(),
			GameSession.GetInstance().textures.GetSprite40(),
			GameSession.GetInstance().textures.GetSprite47(),
			GameSession.GetInstance().textures.GetTexture42(),
			GameSession.GetInstance().textures.GetSprite41(),
			GameSession.GetInstance().textures.GetSprite57(),
			GameSession.GetInstance().textures.GetSprite43(),
			GameSession.GetInstance().textures.GetSprite33(),
			GameSession.GetInstance().textures.GetSprite36(),
			GameSession.GetInstance().textures.GetSprite37(),
			GameSession.GetInstance().textures.GetSprite52(),
			GameSession.GetInstance().textures.GetSprite34(),
			GameSession.GetInstance().textures.GetSprite45(),
			GameSession.GetInstance().textures.GetSprite39(),
			GameSession.GetInstance().textures.GetSprite38(),
			GameSession.GetInstance().textures.GetSprite46(),
			GameSession.GetInstance().textures.GetSprite42(),
			GameSession.GetInstance().textures.GetSprite44(),
			GameSession.GetInstance().textures.GetSprite35(),
			GameSession.GetInstance().textures.GetSprite50(),
			GameSession.GetInstance().textures.GetSprite54(),
			GameSession.GetInstance().textures.GetSprite56(),
			GameSession.GetInstance().textures.GetSprite60(),
			GameSession.GetInstance().textures.GetSprite64(),
			GameSession.GetInstance().textures.GetSprite66()
		};
		string[] labels = new string[2]
		{
			StringTable.auW(),
			StringTable.auw()
		};
		switch (mode)
		{
		case PanelMode.Shop:
			labels = new string[25]
			{
				StringTable.aDx(),
				StringTable.eT(),
				StringTable.hp(),
				StringTable.hQ(),
				StringTable.aly(),
				StringTable.HO(),
				StringTable.ER(),
				StringTable.je(),
				StringTable.jj(),
				StringTable.jD(),
				StringTable.jF(),
				StringTable.jf(),
				StringTable.jJ(),
				StringTable.Hu(),
				StringTable.HV(),
				StringTable.ja(),
				StringTable.jG(),
				StringTable.jd(),
				StringTable.fa(),
				StringTable.jk(),
				StringTable.jB(),
				StringTable.jb(),
				StringTable.jE(),
				StringTable.JZ(),
				StringTable.hR()
			};
			break;
		case PanelMode.Inventory:
			// Inventory labels and icons come from the player's items, with SlotTexture for items
			// that have no icon.
			labels = GameSession.GetInstance().LocalPlayer.Items.Select((IItem item) => item.Name).ToArray();
			icons = GameSession.GetInstance().LocalPlayer.Items.Select((IItem item) => item.Icon ?? SlotTexture).ToList();
			break;
		case PanelMode.Options:
			labels = new string[6]
			{
				StringTable.Fh(),
				StringTable.Em(),
				StringTable.aIg(),
				StringTable.aEf(),
				StringTable.auX(),
				StringTable.aux()
			};
			icons = new List<Texture2D>
			{
				GameSession.GetInstance().textures.GetSprite11(),
				GameSession.GetInstance().textures.GetSprite10(),
				GameSession.GetInstance().textures.GetSprite13(),
				GameSession.GetInstance().textures.GetSprite13(),
				GameSession.GetInstance().textures.GetSprite14(),
				GameSession.GetInstance().textures.GetSprite09()
			};
			break;
		case PanelMode.Boosts:
			labels = new string[3]
			{
				StringTable.aUy(),
				StringTable.aUZ(),
				StringTable.auY()
			};
			icons = new List<Texture2D>
			{
				GameSession.GetInstance().textures.GetSprite10(),
				GameSession.GetInstance().textures.GetSprite11(),
				GameSession.GetInstance().textures.GetSprite13()
			};
			break;
		}
		int count = labels.Length;
		int spacingX = Math.Max(10, (int)((float)popupBounds.Width * 0.02f));
		int spacingY = spacingX;
		int width = GameSession.GetScreenViewport().Width;
		int height = GameSession.GetScreenViewport().Height;
		int minWidth = Math.Max(60, (int)((float)width * 0.05f));
		int maxWidth = (int)((float)width * 0.12f);
		int minHeight = Math.Max(50, (int)((float)height * 0.05f));
		int maxHeight = (int)((float)height * 0.1f);
		// Example: a 512 px popup on a 1280 px viewport gives spacing max(10, 10) = 10, minWidth
		// max(60, 64) = 64, and fitColumns (512 - 10) / 74 = 6.
		int fitColumns = Math.Max(1, (popupBounds.Width - spacingX) / (minWidth + spacingX));
		// Shop uses as many columns as fit, but no more than there are buttons; Inventory uses
		// count / 5 (at least 1); every other mode uses at most 3 columns.
		int columns = ((mode != PanelMode.Shop) ? ((mode != PanelMode.Inventory) ? Math.Min(3, fitColumns) : Math.Max(1, count / 5)) : Math.Min(fitColumns, count));
		// Example: 25 shop labels in 6 columns need ceil(25 / 6) = 5 rows.
		int rows = Math.Max(1, (int)Math.Ceiling((float)count / (float)columns));
		int freeWidth = popupBounds.Width - (columns + 1) * spacingX;
		int freeHeight = popupBounds.Height - (rows + 1) * spacingY;
		int buttonWidth = freeWidth / columns;
		int buttonHeight = freeHeight / rows;
		buttonWidth = Math.Clamp(buttonWidth, minWidth, maxWidth);
		buttonHeight = Math.Clamp(buttonHeight, minHeight, maxHeight);
		// Inventory ignores the sizes computed above: fixed 60x60 buttons, 8 px spacing and at
		// most 5 buttons per column. With no items it returns after the clear, so the popup is
		// empty.
		if (mode == PanelMode.Inventory)
		{
			int itemCount = GameSession.GetInstance().LocalPlayer.Items.Count;
			int perColumn = 5;
			if (itemCount == 0 || perColumn <= 0)
			{
				return;
			}
			buttonWidth = 60;
			buttonHeight = 60;
			spacingX = 8;
			spacingY = 8;
			columns = (int)Math.Ceiling((float)itemCount / (float)perColumn);
			// Example: 7 items give 2 columns and 5 rows, so items 0 to 4 fill the first column
			// and items 5 and 6 start the second.
			rows = Math.Min(itemCount, perColumn);
		}
		int startX = popupBounds.X + spacingX;
		int startY = popupBounds.Y + spacingY;
		int x = startX;
		int y = startY;
		for (int i = 0; i < count; i++)
		{
			// The layout is column-major: every time i reaches a multiple of rows, x moves one
			// column right and y goes back to the top.
			if (i > 0 && i % rows == 0)
			{
				x += buttonWidth + spacingX;
				y = startY;
			}
			// Labels without a matching icon fall back to SlotTexture.
			Texture2D icon = ((i < icons.Count) ? icons[i] : SlotTexture);
			string label = labels[i];
			HoverButton button = new HoverButton(icon, Font, label, new Vector2(x, y), buttonWidth, buttonHeight, true);
			popupButtons.Add(button);
			y += buttonHeight + spacingY;
			if (mode != PanelMode.Inventory || i >= GameSession.GetInstance().LocalPlayer.Items.Count)
			{
				continue;
			}
			IItem item = GameSession.GetInstance().LocalPlayer.Items[i];
			// The item's name stays as the label but is drawn transparent; only the rarity tint
			// marks the slot.
			button.SetTextColor(Color.Transparent);
			Color color;
			switch (item.Rarity)
			{
			case rarity.COMMON:
				color = Color.White;
				break;
			case rarity.RARE:
				color = Color.DeepSkyBlue;
				break;
			case rarity.MYTHIC:
				color = Color.MediumPurple;
				break;
			case rarity.LEGENDARY:
				color = Color.Orange;
				break;
			case rarity.GODLY:
				color = Color.Maroon;
				break;
			case rarity.CURSED:
				color = Color.DarkOrchid;
				break;
			default:
				color = new Color(30, 30, 30);
				break;
			}
			button.SetTintOverride(color);
		}
		// The wiring below indexes popupButtons from 0 to 24, which the 25-label shop array
		// guarantees. Each button gets a ShowStat kind, a subtitle and an index value that
		// DrawTooltip passes to the stats panel.
		if (mode == PanelMode.Shop)
		{
			popupButtons[0].AddClicked(() => ShowStat(TowerKind.Kind04));
			popupButtons[0].SetSubtitle(StringTable.auy());
			popupButtons[0].SetIndex(0);
			popupButtons[1].AddClicked(() => ShowStat(TowerKind.Kind08));
			popupButtons[1].SetSubtitle(StringTable.auZ());
			popupButtons[1].SetIndex(1000);
			popupButtons[2].AddClicked(() => ShowStat(TowerKind.Kind00));
			popupButtons[2].SetSubtitle(StringTable.auz());
			popupButtons[2].SetIndex(150);
			popupButtons[3].AddClicked(() => ShowStat(TowerKind.Kind01));
			popupButtons[3].SetSubtitle(StringTable.aVA());
			popupButtons[3].SetIndex(600);
			popupButtons[4].AddClicked(() => ShowStat(TowerKind.Kind12));
			popupButtons[4].SetSubtitle(StringTable.aVa());
			popupButtons[4].SetIndex(800);
			popupButtons[5].AddClicked(() => ShowStat(TowerKind.Kind21));
			popupButtons[5].SetSubtitle(StringTable.aVB());
			popupButtons[5].SetIndex(2000);
			popupButtons[6].AddClicked(() => ShowStat(TowerKind.Kind09));
			popupButtons[6].SetSubtitle(StringTable.aVb());
			// This button's index value is read from the session's SpawnInterval at build time,
			// not when the tooltip is drawn.
			popupButtons[6].SetIndex(GameSession.GetInstance().SpawnInterval);
			popupButtons[7].AddClicked(() => ShowStat(TowerKind.Kind03));
			popupButtons[7].SetSubtitle(StringTable.aVC());
			popupButtons[7].SetIndex(500);
			popupButtons[8].AddClicked(() => ShowStat(TowerKind.Kind05));
			popupButtons[8].SetSubtitle(StringTable.aVc());
			popupButtons[8].SetIndex(500);
			popupButtons[9].AddClicked(() => ShowStat(TowerKind.Kind07));
			popupButtons[9].SetSubtitle(StringTable.aVD());
			popupButtons[9].SetIndex(500);
			popupButtons[10].AddClicked(() => ShowStat(TowerKind.Kind18));
			popupButtons[10].SetSubtitle(StringTable.aVd());
			popupButtons[10].SetIndex(500);
			popupButtons[11].AddClicked(() => ShowStat(TowerKind.Kind25));
			popupButtons[11].SetSubtitle(StringTable.aVE());
			popupButtons[11].SetIndex(500);
			popupButtons[12].AddClicked(() => ShowStat(TowerKind.Kind06));
			popupButtons[12].SetSubtitle(StringTable.aVe());
			popupButtons[12].SetIndex(500);
			popupButtons[13].AddClicked(() => ShowStat(TowerKind.Kind10));
			popupButtons[13].SetSubtitle(StringTable.aVF());
			popupButtons[13].SetIndex(800);
			popupButtons[14].AddClicked(() => ShowStat(TowerKind.Kind11));
			popupButtons[14].SetSubtitle(StringTable.aVf());
			popupButtons[14].SetIndex(800);
			popupButtons[15].AddClicked(() => ShowStat(TowerKind.Kind13));
			popupButtons[15].SetSubtitle(StringTable.aVG());
			popupButtons[15].SetIndex(5000);
			popupButtons[16].AddClicked(() => ShowStat(TowerKind.Kind14));
			popupButtons[16].SetSubtitle(StringTable.aVg());
			popupButtons[16].SetIndex(5000);
			popupButtons[17].AddClicked(() => ShowStat(TowerKind.Kind15));
			popupButtons[17].SetSubtitle(StringTable.aVH());
			popupButtons[17].SetIndex(5000);
			popupButtons[18].AddClicked(() => ShowStat(TowerKind.Kind16));
			popupButtons[18].SetSubtitle(StringTable.aVh());
			popupButtons[18].SetIndex(5000);
			popupButtons[19].AddClicked(() => ShowStat(TowerKind.Kind17));
			popupButtons[19].SetSubtitle(StringTable.aVI());
			popupButtons[19].SetIndex(5000);
			popupButtons[20].AddClicked(() => ShowStat(TowerKind.Kind19));
			popupButtons[20].SetSubtitle(StringTable.aVi());
			popupButtons[20].SetIndex(5000);
			popupButtons[21].AddClicked(() => ShowStat(TowerKind.Kind20));
			popupButtons[21].SetSubtitle(StringTable.aVJ());
			popupButtons[21].SetIndex(5000);
			popupButtons[22].AddClicked(() => ShowStat(TowerKind.Kind22));
			popupButtons[22].SetSubtitle(StringTable.aVj());
			popupButtons[22].SetIndex(5000);
			popupButtons[23].AddClicked(() => ShowStat(TowerKind.Kind23));
			popupButtons[23].SetSubtitle(StringTable.aVK());
			popupButtons[23].SetIndex(5000);
			popupButtons[24].AddClicked(() => ShowStat(TowerKind.Kind24));
			popupButtons[24].SetSubtitle(StringTable.aVk());
			popupButtons[24].SetIndex(800);
		}
		else if (mode == PanelMode.Options)
		{
			popupButtons[0].AddClicked(() => ApplyOption(StringTable.Fh()));
			popupButtons[1].AddClicked(() => ApplyOption(StringTable.Em()));
			popupButtons[2].AddClicked(() => ApplyOption(StringTable.aIg()));
			popupButtons[3].AddClicked(() => ApplyOption(StringTable.aFb()));
			popupButtons[4].AddClicked(() => ApplyOption(StringTable.aVQ()));
			popupButtons[5].AddClicked(() => ApplyOption(StringTable.aVq()));
		}
		else if (mode == PanelMode.Boosts)
		{
			// The handler order matches the three boost labels above.
			popupButtons[0].AddClicked(ApplyRegenBoost);
			popupButtons[1].AddClicked(ApplyHealthBoost);
			popupButtons[2].AddClicked(ApplySpeedBoost);
		}
	}

	/// <summary>
	/// First removes the bonus that source's previous link gave, using the amount stored on the
	/// previously linked building (Glow for regen, LinkCount for health, Jump for speed). Then,
	/// unless type is None, it gives target a new bonus scaled by source.Level2 and stores that
	/// amount on target for the next removal.
	/// </summary>
	internal void ApplyLink(Building source, Building target, LinkType type)
	{
		Building previous = source.Link;
		LinkType previousType = source.ActiveArena;
		bool clearing = type == LinkType.None;
		// Removal subtracts the stored amount, not a recomputed one, so it cancels exactly what
		// was added even if the base stat changed in between.
		if (previous != null && previousType != LinkType.None)
		{
			switch (previousType)
			{
			case LinkType.Regen:
				previous.Regen(previous.Regen() - (long)previous.Glow);
				previous.Glow = 0f;
				break;
			case LinkType.Health:
				previous.Health(previous.Health() - previous.LinkCount);
				previous.LinkCount = 0L;
				break;
			case LinkType.Speed:
				previous.Scale += previous.Jump;
				previous.Jump = 0f;
				break;
			}
		}
		// Clearing returns before the particle effect, so only a new link shows a tether.
		if (clearing)
		{
			source.Link = null;
			source.ActiveArena = LinkType.None;
			return;
		}
		source.Link = target;
		source.ActiveArena = type;
		int level = source.Level2;
		switch (type)
		{
		case LinkType.Regen:
		{
			// Example: level 5 and regen 200 give a bonus of 200 * 0.15 = 30. For a fractional
			// bonus such as 30.7, (long) adds 30 now and the later removal subtracts (long)30.7 =
			// 30, so the two stay equal.
			float regenBonus = target.Regen() * (0.03f * (float)level);
			target.Regen(target.Regen() + (long)regenBonus);
			target.Glow = regenBonus;
			break;
		}
		case LinkType.Health:
		{
			// Example: level 5 and health 1000 give 1000 * 0.15 = 150 extra health, recorded in
			// LinkCount.
			long healthBonus = (long)((float)target.Health() * 0.03f * (float)level);
			target.Health(target.Health() + healthBonus);
			target.LinkCount = healthBonus;
			break;
		}
		case LinkType.Speed:
		{
			// Example: level 5 lowers target.Scale by 0.05; the removal adds Jump back to Scale.
			float speedBonus = 0.01f * (float)level;
			target.Scale -= speedBonus;
			target.Jump = speedBonus;
			break;
		}
		}
		// Both tether ends sit half a tile right and a third of a tile down from each building's
		// Position.
		Vector2 startPosition = source.Position + new Vector2((float)GameSession.GetInstance().Grid.GetTileSize() / 2f, (float)GameSession.GetInstance().Grid.GetTileSize() / 3f);
		Vector2 endPosition = target.Position + new Vector2((float)GameSession.GetInstance().Grid.GetTileSize() / 2f, (float)GameSession.GetInstance().Grid.GetTileSize() / 3f);
		GameSession.GetInstance().GetParticleSystem().SpawnTetherParticles(startPosition, endPosition, Color.White, 0.2f, 0.6f);
	}

	/// <summary>
	/// Maps each kind to a caption and icon, with a default pair for kinds not listed. It then
	/// turns placing on, marks Loaded, and closes the popup while dropping its buttons.
	/// </summary>
	public void ShowStat(TowerKind kind)
	{
		Caption = StringTable.aVL();
		switch (kind)
		{
		case TowerKind.Kind00:
			Caption = StringTable.Ek();
			Icon = Atlas.GetTexture33();
			break;
		case TowerKind.Kind01:
			Caption = StringTable.EL();
			Icon = Atlas.GetTexture412();
			break;
		case TowerKind.Kind02:
			Caption = StringTable.El();
			Icon = Atlas.GetTexture432();
			break;
		case TowerKind.Kind03:
			Caption = StringTable.je();
			Icon = Atlas.GetTexture342();
			break;
		case TowerKind.Kind04:
			Caption = StringTable.fH();
			Icon = Atlas.GetTexture302();
			break;
		case TowerKind.Kind05:
			Caption = StringTable.jj();
			Icon = Atlas.GetTexture37();
			break;
		case TowerKind.Kind07:
			Caption = StringTable.jD();
			Icon = Atlas.GetTexture362();
			break;
		case TowerKind.Kind18:
			Caption = StringTable.jF();
			Icon = Atlas.GetSprite51();
			break;
		case TowerKind.Kind25:
			Caption = StringTable.jf();
			Icon = Atlas.GetSprite32();
			break;
		case TowerKind.Kind06:
			Caption = StringTable.jJ();
			Icon = Atlas.GetTexture35();
			break;
		case TowerKind.Kind08:
			Caption = StringTable.eT();
			Icon = Atlas.GetTexture382();
			break;
		case TowerKind.Kind09:
			Caption = StringTable.ER();
			Icon = Atlas.GetTexture402();
			break;
		case TowerKind.Kind10:
			Caption = StringTable.Hu();
			Icon = Atlas.GetTexture61();
			break;
		case TowerKind.Kind11:
			Caption = StringTable.HV();
			Icon = Atlas.GetTexture62();
			break;
		case TowerKind.Kind12:
			Caption = StringTable.ee();
			Icon = Atlas.GetSprite17();
			break;
		case TowerKind.Kind13:
			Caption = StringTable.ja();
			Icon = Atlas.GetSprite19();
			break;
		case TowerKind.Kind14:
			Caption = StringTable.jG();
			Icon = Atlas.GetSprite25();
			break;
		case TowerKind.Kind15:
			Caption = StringTable.jd();
			Icon = Atlas.GetSprite30();
			break;
		case TowerKind.Kind16:
			Caption = StringTable.fa();
			Icon = Atlas.GetSprite31();
			break;
		case TowerKind.Kind17:
			Caption = StringTable.jk();
			Icon = Atlas.GetSprite49();
			break;
		case TowerKind.Kind19:
			Caption = StringTable.jB();
			Icon = Atlas.GetSprite53();
			break;
		case TowerKind.Kind20:
			Caption = StringTable.jb();
			Icon = Atlas.GetSprite55();
			break;
		case TowerKind.Kind21:
			Caption = StringTable.HO();
			Icon = Atlas.GetSprite58();
			break;
		case TowerKind.Kind22:
			Caption = StringTable.jE();
			Icon = Atlas.GetSprite59();
			break;
		case TowerKind.Kind23:
			Caption = StringTable.JZ();
			Icon = Atlas.GetSprite63();
			break;
		case TowerKind.Kind24:
			Caption = StringTable.hP();
			Icon = Atlas.GetSprite65();
			break;
		case TowerKind.Kind26:
			Caption = StringTable.jC();
			Icon = Atlas.GetSprite67();
			break;
		case TowerKind.Kind27:
			Caption = StringTable.jK();
			Icon = Atlas.GetSprite61();
			break;
		case TowerKind.Kind28:
			Caption = StringTable.jg();
			Icon = Atlas.GetSprite69();
			break;
		case TowerKind.Kind29:
			Caption = StringTable.jH();
			Icon = Atlas.GetTexture02();
			break;
		case TowerKind.Kind30:
			Caption = StringTable.jh();
			Icon = Atlas.GetTexture04();
			break;
		case TowerKind.Kind31:
			Caption = StringTable.fB();
			Icon = Atlas.GetTexture06();
			break;
		case TowerKind.Kind37:
			Caption = StringTable.fc();
			Icon = Atlas.GetTexture10();
			break;
		case TowerKind.Kind32:
			Caption = StringTable.jc();
			Icon = Atlas.GetTexture12();
			break;
		case TowerKind.Kind33:
			Caption = StringTable.jI();
			Icon = Atlas.GetTexture14();
			break;
		case TowerKind.Kind34:
			Caption = StringTable.jA();
			Icon = Atlas.GetTexture16();
			break;
		case TowerKind.Kind35:
			Caption = StringTable.ji();
			Icon = Atlas.GetTexture18();
			break;
		case TowerKind.Kind36:
			Caption = StringTable.HP();
			Icon = Atlas.GetTexture20();
			break;
		default:
			Caption = StringTable.aVl();
			Icon = Atlas.GetTexture132();
			break;
		}
		IsEnabled = true;
		Loaded = true;
		// When this runs from a popup button's handler during Update, the buttonSnapshot copy
		// keeps that loop valid after this clear.
		popupButtons.Clear();
		isPopupOpen = false;
	}

	/// <summary>
	/// Draws the popup buttons in order until it reaches the first one under the mouse. It then
	/// draws that button's panel and returns, so later buttons are not painted again in this call
	/// and cannot cover the panel.
	/// </summary>
	public void DrawTooltip(SpriteBatch spriteBatch)
	{
		if (!isPopupOpen)
		{
			return;
		}
		MouseState state = ScaledMouse.GetScaledState();
		Vector2 mousePosition = new Vector2(state.X, state.Y);
		// Cleared on every call, so it reflects only this frame's hover.
		tooltipShown = false;
		for (int i = 0; i < popupButtons.Count; i++)
		{
			HoverButton button = popupButtons[i];
			button.Draw(spriteBatch, drawIcons);
			Rectangle buttonBounds = new Rectangle((int)button.GetPosition().X, (int)button.GetPosition().Y, button.width, button.height);
			if (!buttonBounds.Contains(mousePosition))
			{
				continue;
			}
			Vector2 screenSize = new Vector2(GameSession.GetScreenViewport().Width, GameSession.GetScreenViewport().Height);
			// The button index doubles as the item index, which holds because BuildPopupButtons
			// creates inventory buttons in item order.
			if (currentMode == PanelMode.Inventory && i < GameSession.GetInstance().LocalPlayer.Items.Count)
			{
				tooltipShown = true;
				IItem item = GameSession.GetInstance().LocalPlayer.Items[i];
				StringBuilder stringBuilder = new StringBuilder();
				// Each stat line appears only when the value is positive, and fractional stats are
				// shown times 100: MaxDamage 0.15 prints 15.
				if (item.MaxDamage > 0f)
				{
					stringBuilder.AppendLine($"{StringTable.bm()}{(item.MaxDamage * 100f).ToString(StringTable.DQ())}{StringTable.aLg()}");
				}
				if (item.Value > 0f)
				{
					stringBuilder.AppendLine($"{StringTable.bm()}{(item.Value * 100f).ToString(StringTable.DO())}{StringTable.aVM()}");
				}
				if (item.MaxStack > 0)
				{
					stringBuilder.AppendLine($"{StringTable.bm()}{item.MaxStack}{StringTable.aLG()}");
				}
				if (item.Range > 0f)
				{
					stringBuilder.AppendLine($"{StringTable.bm()}{(item.Range * 100f).ToString(StringTable.DQ())}{StringTable.aVm()}");
				}
				if (item.MinDamage > 0f)
				{
					stringBuilder.AppendLine($"{TimeFormatter.FormatRemainder(item.MinDamage)}{StringTable.aVN()}");
				}
				if (item.Speed > 0f)
				{
					stringBuilder.AppendLine($"{StringTable.bm()}{(item.Speed * 100f).ToString(StringTable.DQ())}{StringTable.aVn()}");
				}
				// The property pattern matches only ItemDefinition instances whose Sharpness is
				// above zero.
				if (item is ItemDefinition { Sharpness: > 0f } definition)
				{
					stringBuilder.AppendLine($"{StringTable.bm()}{(definition.Sharpness * 100f).ToString(StringTable.DQ())}{StringTable.aVO()}");
				}
				if (item.HasModel)
				{
					stringBuilder.AppendLine($"{item.Tooltip}{StringTable.aVo()}{item.Tier}{StringTable.aVP()}");
					stringBuilder.AppendLine($"{item.Subtitle}");
				}
				// The default value of the Traits type means no trait, so the trait lines are
				// skipped.
				if (item.Traits != default)
				{
					stringBuilder.AppendLine($"{StringTable.aVp()}{TraitUtility.GetTraitName(item.Traits)}");
					stringBuilder.AppendLine(TraitUtility.GetTraitDescription(item.Traits));
				}
				// The rarity colors match BuildPopupButtons, except that unknown rarities are
				// white here and dark gray on the slot.
				GameSession.GetInstance().SelectionController.DrawPanel(spriteBatch, screenSize, item.Name, stringBuilder.ToString(), 0, item.Rarity switch
				{
					rarity.COMMON => Color.White, 
					rarity.RARE => Color.DeepSkyBlue, 
					rarity.MYTHIC => Color.MediumPurple, 
					rarity.LEGENDARY => Color.Orange, 
					rarity.GODLY => Color.Maroon, 
					rarity.CURSED => Color.DarkOrchid, 
					_ => Color.White, 
				});
				return;
			}
			// Shop labels with no tooltip entry fall through to the generic panel below.
			if (currentMode == PanelMode.Shop && shopTooltips.TryGetValue(button.label, out var lines))
			{
				GameSession.GetInstance().SelectionController.DrawStatsPanel(spriteBatch, screenSize, button.label, button.GetSubtitle(), button.GetIndex(), lines);
				return;
			}
			// Options, Boosts and the default layout all use the generic panel with the button's
			// subtitle and index.
			GameSession.GetInstance().SelectionController.DrawPanel(spriteBatch, screenSize, button.label, button.GetSubtitle(), button.GetIndex(), default(Color?));
			return;
		}
	}

	/// <summary>
	/// Tests the scaled mouse position against the strip, each entry, the extra buttons, then the
	/// popup and its buttons (only while open), and finally the link picker (only while open).
	/// </summary>
	public bool IsPointerOver()
	{
		MouseState mouseState = ScaledMouse.GetScaledState();
		Point point = new Point(mouseState.X, mouseState.Y);
		if (panelBounds.Contains(point))
		{
			return true;
		}
		foreach (MenuEntry entry in entries)
		{
			Rectangle entryBounds = entry.Bounds;
			if (entryBounds.Contains(point))
			{
				return true;
			}
		}
		foreach (HoverButton button in extraButtons)
		{
			Rectangle buttonBounds = new Rectangle((int)button.GetPosition().X, (int)button.GetPosition().Y, button.width, button.height);
			if (buttonBounds.Contains(point))
			{
				return true;
			}
		}
		if (isPopupOpen)
		{
			if (popupBounds.Contains(point))
			{
				return true;
			}
			foreach (HoverButton button in popupButtons)
			{
				Rectangle buttonBounds = new Rectangle((int)button.GetPosition().X, (int)button.GetPosition().Y, button.width, button.height);
				if (buttonBounds.Contains(point))
				{
					return true;
				}
			}
		}
		if (linkPickerOpen && linkPickerBounds.Contains(point))
		{
			return true;
		}
		return false;
	}

	// Placement: ShowStat picks a kind and turns placing on (IsEnabled) together with Loaded, which
	// makes the world ignore the click that picked it. A refused placement turns it off here.
	public void ClearSelection(bool placing)
	{
		IsEnabled = placing;
	}

	/// <summary>
	/// Reports whether the link picker is open.
	/// </summary>
	public bool IsAutoMapOpen()
	{
		return linkPickerOpen;
	}

	/// <summary>
	/// True only when the session has a BuildingCodex and it is open.
	/// </summary>
	public bool HasActivePrompt()
	{
		BuildingCodex panel = GameSession.GetInstance().GetPanel();
		return panel != null && panel.IsOpen;
	}

	public bool IsOpen()
	{
		return isPopupOpen;
	}

	/// <summary>
	/// Never closes an open popup; if one is already open, mode is ignored and the current layout
	/// stays.
	/// </summary>
	public void OpenIfClosed(PanelMode mode)
	{
		if (!isPopupOpen)
		{
			TogglePopup(mode);
		}
	}

	/// <summary>
	/// Closes the popup and drops its buttons in the same way the strip actions do.
	/// </summary>
	public void CloseWithoutSaving()
	{
		if (isPopupOpen)
		{
			isPopupOpen = false;
			popupButtons.Clear();
		}
	}

	private void ApplyOption(string option)
	{
	}

	/// <summary>
	/// Width comes from the screen height and height from the screen width. Example: 1280x720 gives
	/// a box 360 wide and 512 tall at (460, 104).
	/// </summary>
	private void DrawPreview(SpriteBatch spriteBatch)
	{
		int width = (int)((float)GameSession.GetInstance().ScreenHeight * 0.5f);
		int height = (int)((float)GameSession.GetInstance().ScreenWidth * 0.4f);
		int x = (GameSession.GetInstance().ScreenWidth - width) / 2;
		int y = (GameSession.GetInstance().ScreenHeight - height) / 2;
		Rectangle previewBounds = new Rectangle(x, y, width, height);
		spriteBatch.Draw(Atlas.GetTexture01(), previewBounds, Color.Black * 0.8f);
		if (GameSession.GetInstance().textures.GetSprite18() != null)
		{
			Rectangle portraitBounds = new Rectangle(previewBounds.X + 20, previewBounds.Y + 20, 64, 64);
			spriteBatch.Draw(GameSession.GetInstance().textures.GetSprite18(), portraitBounds, Color.White);
		}
		Vector2 origin = new Vector2(previewBounds.X + 100, previewBounds.Y + 20);
		// Status rows are LineSpacing + 10 apart, and each text is vertically centered on its
		// icon's height.
		float lineHeight = Font.LineSpacing + 10;
		int row = 0;
		foreach (KeyValuePair<Texture2D, string> status in GameSession.GetInstance().LocalPlayer.StatusIcons)
		{
			Texture2D statusIcon = status.Key;
			string statusText = status.Value;
			Vector2 iconPosition = origin + new Vector2(0f, row * lineHeight);
			Vector2 textPosition = iconPosition + new Vector2(statusIcon.Width + 10, ((float)statusIcon.Height - (float)Font.LineSpacing) / 2f);
			spriteBatch.Draw(statusIcon, iconPosition, Color.White);
			spriteBatch.DrawString(Font, statusText, textPosition, Color.White);
			row++;
		}
	}

	/// <summary>
	/// Rebuilds the buttons for currentMode inside the existing popupBounds; a closed popup is left
	/// alone.
	/// </summary>
	public void RefreshMode()
	{
		if (isPopupOpen)
		{
			BuildPopupButtons(currentMode);
		}
	}

	public void HidePreview()
	{
		previewVisible = false;
	}

	/// <summary>
	/// Returns the live list rather than a copy, so callers see later rebuilds and any changes they
	/// make affect the popup.
	/// </summary>
	public List<HoverButton> GetSlots()
	{
		return popupButtons;
	}

	public PanelMode GetMode()
	{
		return currentMode;
	}

	/// <summary>
	/// Tests the last stored popup rectangle whether or not the popup is open.
	/// </summary>
	public bool IsPointInPopup(Point point)
	{
		return popupBounds.Contains(point);
	}

	/// <summary>
	/// Resets the choice and sizes the picker 300 px wide: 20 px top padding, 70 px per option and
	/// a footer one hint line plus 20 px tall. With three options the height is 230 + the hint
	/// height.
	/// </summary>
	public void OpenLinkPicker()
	{
		linkPickerOpen = true;
		selectedLink = LinkType.None;
		int optionCount = linkOptions.Count;
		int padding = 20;
		int buttonHeight = 50;
		int footerHeight = (int)Font.MeasureString(StringTable.auv()).Y + padding;
		int width = 300;
		int height = padding + optionCount * (buttonHeight + padding) + footerHeight;
		int x = (GameSession.GetScreenViewport().Width - width) / 2;
		int y = (GameSession.GetScreenViewport().Height - height) / 2;
		linkPickerBounds = new Rectangle(x, y, width, height);
	}

	/// <summary>
	/// Only for a building whose linked target still HasHealth. It calls Board.ApplyLink twice,
	/// first with no target and LinkType.None, then with the saved target and type, so the bonus is
	/// applied again from the target's current stats and the source's current Level2.
	/// </summary>
	public void SwapLink(Building building)
	{
		if (building.Link != null && building.Link.HasHealth())
		{
			Building linked = building.Link;
			LinkType linkType = building.ActiveArena;
			GameSession.GetInstance().Board.ApplyLink(building, null, LinkType.None);
			GameSession.GetInstance().Board.ApplyLink(building, linked, linkType);
		}
	}

	/// <summary>
	/// Closes the popup without clearing popupButtons. With a pending entity it queues a message
	/// and a start time of 0; Messages and MessageTimes are appended together and stay
	/// index-aligned.
	/// </summary>
	private void ApplyRegenBoost()
	{
		isPopupOpen = false;
		if (GameSession.GetInstance().GetPendingEntity() == null)
		{
			return;
		}
		GameSession.GetInstance().Messages.Add(StringTable.aVR());
		GameSession.GetInstance().MessageTimes.Add(0f);
	}

	private void ApplyHealthBoost()
	{
		isPopupOpen = false;
		if (GameSession.GetInstance().GetPendingEntity() == null)
		{
			return;
		}
		int level = GameSession.GetInstance().GetPendingEntity().Level2;
		// Example: survivability 2000 at level 3 adds 2000 * 0.03 = 60 to MaxHealth, and each
		// click adds it again.
		long bonus = (long)((float)GameSession.GetInstance().GetPendingEntity().ComputeSurvivability() * (0.01f * (float)level));
		Building entity = GameSession.GetInstance().GetPendingEntity();
		entity.MaxHealth(entity.MaxHealth() + bonus);
		GameSession.GetInstance().Messages.Add(StringTable.aVr());
		GameSession.GetInstance().MessageTimes.Add(0f);
	}

	private void ApplySpeedBoost()
	{
		isPopupOpen = false;
		if (GameSession.GetInstance().GetPendingEntity() != null)
		{
			// Each click lowers Scale by 0.01 * Level2, so at level 4 every click takes off
			// another 0.04.
			GameSession.GetInstance().GetPendingEntity().Scale -= 0.01f * (float)GameSession.GetInstance().GetPendingEntity().Level2;
			GameSession.GetInstance().Messages.Add(StringTable.aVS());
			GameSession.GetInstance().MessageTimes.Add(0f);
		}
	}
}
