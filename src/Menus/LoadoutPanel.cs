/*
 * Runs a modal character panel with two roles: it lets the player pick a hero when the session has
 * no current caster, and otherwise shows a dashboard, an overview, an upgrade list or an inventory
 * view of that caster's stats, upgrades, hotbar slots and items. Draw lays out the active view and
 * records every clickable rectangle (buttons, upgrade rows, hotbar slots, item cells) in fields
 * and lists. On the next frame, Update hit-tests the scaled mouse against those rectangles and
 * calls Caster and GameSession to unlock, rank up, slot, equip or buy. The two methods share the
 * view flags, the dragged upgrade name, the scroll counts and the hit lists, so clicks only land
 * after at least one Draw has run. Open resets the view and snapshots input, and many formatted
 * strings are cached in fields and rebuilt only when their source values change.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using EvvaBex.Interfaces;
using Effects2;
using Hud;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Menus
{
public class LoadoutPanel
{
/// <summary>
/// Update adds FadeSpeed * delta to fade each frame, so it goes from 0 to 1 in 0.25 s. At 60 fps
/// that is about 0.067 per frame, or 15 frames. Every color drawn by this class is multiplied by
/// fade, so the whole panel fades in together.
/// </summary>
private const float FadeSpeed = 4f;
/// <summary>
/// Upper bounds for the panel size. GetPanelBounds uses the smaller of these and the viewport size
/// minus 40, so the panel keeps a 20 px margin on small screens.
/// </summary>
private const int MaxWidth = 1280;
private const int MaxHeight = 760;

/// <summary>
/// The order of this array is the index shared by HeroCards, heroCardBounds and hoveredHero. Static
/// field initializers run in textual order, so this array must stay above HeroCards, whose builder
/// reads it.
/// </summary>
private static readonly HeroClass[] HeroClasses = new HeroClass[]
{
HeroClass.Tank,
HeroClass.Holy,
HeroClass.Archer,
HeroClass.Shadow,
HeroClass.Warrior
};
/// <summary>
/// Built once at type initialization from Caster.GetClassStats. The hero cards therefore show each
/// class's base stats, not a live caster's.
/// </summary>
private static readonly HeroCard[] HeroCards = BuildHeroCards();
/// <summary>
/// Thirteen labels looked up by index through NumberLabel. Any number outside 0..12 falls back to
/// its plain ToString.
/// </summary>
private static readonly string[] NumberLabels = new string[]
{
StringTable.DS(),
StringTable.DK(),
StringTable.ayi(),
StringTable.ayJ(),
StringTable.ayj(),
StringTable.ayK(),
StringTable.ayk(),
StringTable.ayL(),
StringTable.ayl(),
StringTable.ayM(),
StringTable.aym(),
StringTable.ayN(),
StringTable.ayn()
};
/// <summary>
/// Built once by concatenating two table strings around the literal 100. It is shared by the
/// prestige buttons of the overview and the dashboard.
/// </summary>
private static readonly string PrestigeLabel = StringTable.ayO() + 100 + StringTable.ayo();
/// <summary>
/// Memo dictionaries keyed by level, used by LevelBadge and RequiredLevelLabel. Each distinct level
/// adds one entry, and the dictionaries are never cleared.
/// </summary>
private static readonly Dictionary<int, string> LevelBadges = new Dictionary<int, string>();
private static readonly Dictionary<int, string> RequiredLevelLabels = new Dictionary<int, string>();
/// <summary>
/// Eleven rank captions, one for each rank 0 through 10, filled by BuildRankLabels.
/// </summary>
private static readonly string[] RankLabels = BuildRankLabels();

/// <summary>
/// Stored by Open and passed to GameSession.SpawnHero when a hero card is clicked.
/// </summary>
private Building building;
private float fade;
/// <summary>
/// Together with inventoryView, this selects the active view. Escape clears both flags, and Draw
/// and Update check them in a fixed precedence: hero selection first, then inventory, dashboard,
/// upgrade list and overview.
/// </summary>
private bool upgradesView;
/// <summary>
/// Copies of the previous frame's input. Update compares against them to detect the transitions of
/// the Escape key, the mouse buttons and the scroll wheel.
/// </summary>
private KeyboardState previousKeyboard;
private MouseState previousMouse;
/// <summary>
/// Fetched lazily on the first Draw. Every drawing helper uses them, so Draw returns early while
/// either is still null.
/// </summary>
private SpriteFont font;
private Texture2D pixel;
private bool inventoryView;
/// <summary>
/// These rectangles are rewritten by Draw every frame and read by Update on the next one.
/// Rectangle.Empty marks a button that is currently hidden, such as start while the caster is
/// locked.
/// </summary>
private Rectangle startButton;
private Rectangle upgradesButton;
private Rectangle inventoryButton;
private Rectangle backButton;
private Rectangle closeButton;
/// <summary>
/// Holds the Name of the upgrade being dragged, or null when no drag is active. It is set by a
/// press over a drag source and consumed by the release. While it is set, clicks outside the panel
/// do not close it and hotbar slots are not cleared.
/// </summary>
private string draggedUpgrade;
/// <summary>
/// The scroll wheel moves this value without bounds while the inventory is open.
/// DrawInventoryTooltip wraps it into the range of equipped items before use.
/// </summary>
private int compareIndex;
private Rectangle bonusButton;
private Rectangle prestigeButton;
/// <summary>
/// Seconds accumulated by Update while the panel is open. Open does not reset it. It drives the
/// dashboard's pulse, sparks, stars, glint and sprite frames.
/// </summary>
private float elapsed;
/// <summary>
/// DrawDashboard writes the scroll counts and scrollArea. Update reads them to clamp wheel
/// scrolling, so the clamp always uses the layout of the previous frame.
/// </summary>
private int scrollOffset;
private int scrollItemCount;
private int scrollVisibleCount;
private Rectangle scrollArea;
/// <summary>
/// Memo for GetSortedUpgrades. The list is reused only while the hero class matches
/// cachedHeroClass, and hasCachedUpgrades guards the first call.
/// </summary>
private List<Upgrade> cachedUpgrades;
private HeroClass cachedHeroClass;
private bool hasCachedUpgrades;

/// <summary>
/// Each cached string is paired with the values it was built from. The sentinels long.MinValue,
/// int.MinValue and NaN, plus the null text, force a build on first use; after that the string is
/// rebuilt only when a source value changes.
/// </summary>
private string damageText;
private long damageValue = long.MinValue;
private string healthText;
private long healthCurrent = long.MinValue;
private long healthMax = long.MinValue;
private string maxHealthText;
private long maxHealthValue = long.MinValue;
private string rateText;
private float rateValue = float.NaN;
private string bonusText;
private long bonusValue = long.MinValue;
private string armorText;
private long armorValue = long.MinValue;
private string regenText;
private float regenValue = float.NaN;
private string rangeText;
private bool rangeFlag;
private float rangeValue = float.NaN;
private string critText;
private float critValue = float.NaN;
private string extraText;
private float extraValue = float.NaN;
private string levelText;
private int levelTextValue = int.MinValue;
private string xpText;
private int xpCurrent = int.MinValue;
private int xpRequired = int.MinValue;
private string pointsText;
private int pointsValue = int.MinValue;
private string unlockedText;
private int unlockedCount = int.MinValue;
private int unlockedTotal = int.MinValue;
private string slotsText;
private int slotsCount = int.MinValue;
private string stashText;
private int stashCount = int.MinValue;
private string subtitleText;
private int subtitleLevel = int.MinValue;
private string subtitleName;
private string skillPointsText;
private int skillPointsValue = int.MinValue;
private string prestigeHintText;
private int prestigeHintLevel = int.MinValue;
private string cycleText;
private int cycleIndex = int.MinValue;
private int cycleCount = int.MinValue;

private readonly Color accentColor = new Color(64, 132, 222);
private readonly Color highlightColor = new Color(120, 205, 255);
private readonly Color deepColor = new Color(30, 60, 120);
private readonly Color backgroundColor = new Color(12, 18, 34);
private readonly Color panelColor = new Color(14, 22, 44);
/// <summary>
/// Index into HeroClasses of the card under the mouse, or -1 when none. lastHoveredHero keeps last
/// frame's value, so the hover sound plays only when the pointer enters a card.
/// </summary>
private int hoveredHero = -1;
private int lastHoveredHero = -1;
/// <summary>
/// Filled by DrawHeroSelection and hit-tested by Update. The array is sized from HeroClasses, so
/// the two stay in step.
/// </summary>
private readonly Rectangle[] heroCardBounds = new Rectangle[HeroClasses.Length];
/// <summary>
/// Hit-test lists. Each is cleared and refilled by the view that draws it, then scanned by Update
/// on the next frame. A tuple stores the rectangle together with the upgrade, item or stat that a
/// click should act on.
/// </summary>
private readonly List<(Rectangle rect, Upgrade offer)> unlockButtons = new List<(Rectangle, Upgrade)>();
private readonly List<(Rectangle rect, Upgrade offer)> rankUpButtons = new List<(Rectangle, Upgrade)>();
private readonly List<(Rectangle rect, Upgrade offer)> dragSources = new List<(Rectangle, Upgrade)>();
private readonly List<Rectangle> slotBounds = new List<Rectangle>();
private readonly List<(Rectangle rect, ItemDefinition item, int slot)> inventoryCells = new List<(Rectangle, ItemDefinition, int)>();
private readonly List<(Rectangle rect, ItemDefinition item)> equippedCells = new List<(Rectangle, ItemDefinition)>();
private readonly List<(Rectangle rect, Priority stat)> statUpgradeButtons = new List<(Rectangle, Priority)>();
private readonly List<(Rectangle rect, Upgrade offer)> upgradeRows = new List<(Rectangle, Upgrade)>();
/// <summary>
/// Reused row buffers: DrawOverview and DrawDashboard overwrite all eight stat rows, and
/// DrawInventory all six inventory rows, each frame without allocating new arrays. The optional
/// Priority is the stat that a plus button upgrades; null means the row has no button.
/// </summary>
private readonly (string label, string value, Color color, Priority? upgrade)[] statRows = new (string, string, Color, Priority?)[8];
private readonly (string label, string value, Color color)[] inventoryStats = new (string, string, Color)[6];
/// <summary>
/// Keyed by Upgrade instance. An entry is built once per upgrade and never refreshed, so later
/// changes to that upgrade's level, cooldown or details text do not show in its tooltip.
/// </summary>
private readonly Dictionary<Upgrade, ItemTooltip> tooltipCache = new Dictionary<Upgrade, ItemTooltip>();

public bool IsOpen { get; private set; }

/// <summary>
/// Precomputed text for one hero-selection card: the class description split into lines, plus
/// label/value/color rows for its base stats.
/// </summary>
private sealed class HeroCard
{
public string[] DescriptionLines;

public (string label, string value, Color color)[] StatRows;
}

/// <summary>
/// Cached text for an upgrade: a subtitle line, and the details text split on newlines into
/// separate draw calls.
/// </summary>
private sealed class ItemTooltip
{
public string Subtitle;

public string[] DetailLines;
}

/// <summary>
/// Builds one card per HeroClasses entry, at the same index. The fourth element of GetClassStats is
/// discarded. The fifth (isBoss) chooses between two range captions instead of a number. Damage and
/// health are shown with plain ToString, and rate uses a format string plus a suffix.
/// </summary>
private static HeroCard[] BuildHeroCards()
{
HeroCard[] cards = new HeroCard[HeroClasses.Length];
for (int i = 0; i < cards.Length; i++)
{
HeroClass heroClass = HeroClasses[i];
var (damage, health, rate, _, isBoss) = Caster.GetClassStats(heroClass);
string rangeLabel = isBoss ? StringTable.axU() : StringTable.axt();
cards[i] = new HeroCard
{
DescriptionLines = GetClassDescription(heroClass).Split('\n'),
StatRows = new (string, string, Color)[]
{
(StringTable.yG(), damage.ToString(), Color.OrangeRed),
(StringTable.Fh(), health.ToString(), Color.GreenYellow),
(StringTable.axu(), rate.ToString(StringTable.aHF()) + StringTable.Is(), Color.HotPink),
(StringTable.aIg(), rangeLabel, Color.LightSkyBlue)
}
};
}
return cards;
}

/// <summary>
/// Returns the cached tooltip, or builds it. The subtitle has three forms: a special upgrade shows
/// only its level, while rare and ordinary upgrades show level and cooldown after different
/// prefixes. The detail lines come from DetailsText split on '\n', so an empty DetailsText still
/// gives one empty line.
/// </summary>
private ItemTooltip GetTooltip(Upgrade upgrade)
{
if (!tooltipCache.TryGetValue(upgrade, out ItemTooltip tooltip))
{
string subtitle;
if (upgrade.IsSpecial)
{
subtitle = StringTable.axW() + upgrade.Level;
}
else if (upgrade.IsRare)
{
subtitle = StringTable.axv() + upgrade.Level + StringTable.Ct() + upgrade.Cooldown.ToString(StringTable.DS()) + StringTable.axV();
}
else
{
subtitle = StringTable.Da() + upgrade.Level + StringTable.Ct() + upgrade.Cooldown.ToString(StringTable.DS()) + StringTable.axV();
}
tooltip = new ItemTooltip
{
Subtitle = subtitle,
DetailLines = upgrade.DetailsText.Split('\n')
};
tooltipCache[upgrade] = tooltip;
}
return tooltip;
}

/// <summary>
/// Examples: 4 gives NumberLabels[4]; 15 gives "15"; -1 gives "-1". Rank costs that exceed the
/// table therefore still render, as digits.
/// </summary>
private static string NumberLabel(int number)
{
if (number < 0 || number >= NumberLabels.Length)
{
return number.ToString();
}
return NumberLabels[number];
}

/// <summary>
/// Returns the memoized badge for a level, building and storing it on a miss. Repeated draws of the
/// same level reuse one string.
/// </summary>
private static string LevelBadge(int level)
{
if (!LevelBadges.TryGetValue(level, out string text))
{
text = StringTable.awp() + level;
LevelBadges[level] = text;
}
return text;
}

/// <summary>
/// Caches the string form of caster.GetEndTicks() and rebuilds it only when that value changes. The
/// other Get...Text helpers follow the same pattern with their own fields.
/// </summary>
private string GetDamageText(Caster caster)
{
long value = caster.GetEndTicks();
if (damageText == null || damageValue != value)
{
damageText = value.ToString();
damageValue = value;
}
return damageText;
}

/// <summary>
/// Caches the two-part text built from GetElapsedTicks and GetSpawnTicks, joined by a table
/// separator. It is rebuilt if either value changes.
/// </summary>
private string GetHealthText(Caster caster)
{
long current = caster.GetElapsedTicks();
long max = caster.GetSpawnTicks();
if (healthText == null || healthCurrent != current || healthMax != max)
{
healthText = current + StringTable.DA() + max;
healthCurrent = current;
healthMax = max;
}
return healthText;
}

private string GetMaxHealthText(Caster caster)
{
long value = caster.GetSpawnTicks();
if (maxHealthText == null || maxHealthValue != value)
{
maxHealthText = value.ToString();
maxHealthValue = value;
}
return maxHealthText;
}

/// <summary>
/// Uses float.Equals instead of ==, because Equals treats NaN as equal to NaN. A NaN stat therefore
/// does not force a rebuild every frame, and the NaN sentinel works together with the null check.
/// </summary>
private string GetRateText(Caster caster)
{
float value = caster.GetTimer();
if (rateText == null || !rateValue.Equals(value))
{
rateText = TimeFormatter.FormatRate(value);
rateValue = value;
}
return rateText;
}

/// <summary>
/// Zero or negative values show a fixed table string instead of a number. For example, 0 and -3
/// both show that string, while 12 shows "12" plus a suffix.
/// </summary>
private string GetBonusText(Caster caster)
{
long value = caster.GetTimeOffset();
if (bonusText == null || bonusValue != value)
{
bonusText = value <= 0L ? StringTable.DS() : value + StringTable.aHf();
bonusValue = value;
}
return bonusText;
}

private string GetArmorText(Caster caster)
{
long value = caster.GetStartTicks();
if (armorText == null || armorValue != value)
{
armorText = value.ToString();
armorValue = value;
}
return armorText;
}

private string GetRegenText(Caster caster)
{
float value = caster.GetStamina();
if (regenText == null || !regenValue.Equals(value))
{
regenText = value.ToString(StringTable.DQ()) + StringTable.aHf();
regenValue = value;
}
return regenText;
}

/// <summary>
/// The text depends on two inputs. When IsNotSupportClass() is true, a fixed caption is shown.
/// Otherwise GetTotalPower() is truncated, not rounded: 12.9 shows "12". Either input changing
/// triggers a rebuild.
/// </summary>
private string GetRangeText(Caster caster)
{
bool flag = caster.IsNotSupportClass();
float value = caster.GetTotalPower();
if (rangeText == null || rangeFlag != flag || !rangeValue.Equals(value))
{
rangeText = flag ? StringTable.axt() : ((int)value).ToString();
rangeFlag = flag;
rangeValue = value;
}
return rangeText;
}

/// <summary>
/// Scales the value by 100 before formatting, so 0.25 becomes 25 followed by a suffix.
/// </summary>
private string GetCritText(Caster caster)
{
float value = caster.GetCooldown();
if (critText == null || !critValue.Equals(value))
{
critText = (value * 100f).ToString(StringTable.DS()) + StringTable.Dq();
critValue = value;
}
return critText;
}

/// <summary>
/// Truncates GetAlpha() to an int for display: 7.8 shows "7".
/// </summary>
private string GetExtraStatText(Caster caster)
{
float value = caster.GetAlpha();
if (extraText == null || !extraValue.Equals(value))
{
extraText = ((int)value).ToString();
extraValue = value;
}
return extraText;
}

/// <summary>
/// Archer has no case of its own, so it and any other class value get the default green.
/// </summary>
private static Color GetClassColor(HeroClass heroClass)
{
switch (heroClass)
{
case HeroClass.Tank:
return new Color(235, 145, 65);
case HeroClass.Holy:
return new Color(125, 170, 255);
case HeroClass.Shadow:
return new Color(185, 110, 255);
case HeroClass.Warrior:
return new Color(235, 70, 45);
default:
return new Color(120, 220, 130);
}
}

/// <summary>
/// Portraits come from the session's ArtCatalog. Warrior's is loaded by name, while the others use
/// fixed getters. Callers skip drawing when the result is null.
/// </summary>
private static Texture2D GetClassPortrait(HeroClass heroClass)
{
ArtCatalog art = GameSession.GetInstance().textures;
switch (heroClass)
{
case HeroClass.Tank:
return art.GetTexture232();
case HeroClass.Holy:
return art.GetTexture25();
case HeroClass.Shadow:
return art.GetTexture24();
case HeroClass.Warrior:
return art.LoadTexture(StringTable.axw());
default:
return art.GetTexture22();
}
}

private static string GetClassTitle(HeroClass heroClass)
{
switch (heroClass)
{
case HeroClass.Tank:
return StringTable.axX();
case HeroClass.Holy:
return StringTable.axx();
case HeroClass.Shadow:
return StringTable.axY();
case HeroClass.Warrior:
return StringTable.axy();
default:
return StringTable.axZ();
}
}

private static string GetClassDescription(HeroClass heroClass)
{
switch (heroClass)
{
case HeroClass.Tank:
return StringTable.axz();
case HeroClass.Holy:
return StringTable.aYA();
case HeroClass.Shadow:
return StringTable.aYa();
case HeroClass.Warrior:
return StringTable.aYB();
default:
return StringTable.aYb();
}
}

/// <summary>
/// Binds the panel to a building and resets the view, drag, fade and scroll. The elapsed time and
/// the cached strings are kept.
/// </summary>
public void Open(Building building)
{
this.building = building;
IsOpen = true;
upgradesView = false;
inventoryView = false;
draggedUpgrade = null;
fade = 0f;
scrollOffset = 0;
// Snapshotting input here means a mouse button or Escape that is still held from opening the panel
// is not seen as a new press on the first Update.
previousKeyboard = Keyboard.GetState();
previousMouse = ScaledMouse.GetScaledState();
}

/// <summary>
/// Returns the class's core upgrades plus its special ones, sorted by level. For two upgrades at
/// the same level, the core one sorts first, because false compares below true. The sorted list is
/// cached per class and returned by reference, so callers share one instance.
/// </summary>
private List<Upgrade> GetSortedUpgrades(HeroClass heroClass)
{
if (hasCachedUpgrades && cachedHeroClass == heroClass && cachedUpgrades != null)
{
return cachedUpgrades;
}
List<Upgrade> list = UpgradeCatalog.UpgradesFor(heroClass);
list.AddRange(UpgradeCatalog.SpecialUpgradesFor(heroClass));
list.Sort((x, y) =>
{
int byLevel = x.Level.CompareTo(y.Level);
return byLevel == 0 ? x.IsSpecial.CompareTo(y.IsSpecial) : byLevel;
});
cachedUpgrades = list;
cachedHeroClass = heroClass;
hasCachedUpgrades = true;
return list;
}

/// <summary>
/// Only hides the panel. The view flags and drag state are reset by the next Open instead.
/// </summary>
public void Close()
{
IsOpen = false;
}

/// <summary>
/// Lets other code check whether a point falls on the open panel. The answer is false whenever the
/// panel is closed.
/// </summary>
public bool IsPointInside(Point point)
{
if (IsOpen)
{
return GetPanelBounds().Contains(point);
}
return false;
}

/// <summary>
/// Example: a 1920x1080 viewport gives a 1280x760 panel at (320,160), and a 1024x600 viewport gives
/// a 984x560 panel at (20,20), keeping the 20 px margin.
/// </summary>
private Rectangle GetPanelBounds()
{
Viewport viewport = GameSession.GetScreenViewport();
int width = Math.Min(MaxWidth, viewport.Width - 40);
int height = Math.Min(MaxHeight, viewport.Height - 40);
return new Rectangle((viewport.Width - width) / 2, (viewport.Height - height) / 2, width, height);
}

/// <summary>
/// Processes one frame of input. Escape steps back out of a sub-view or closes the panel. Otherwise
/// input goes to the branch for the current view, then the close button and clicks outside the
/// panel are handled. All hit tests use rectangles stored by the previous Draw.
/// </summary>
public void Update(GameTime gameTime)
{
if (!IsOpen)
{
return;
}
float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
fade = Math.Min(1f, fade + FadeSpeed * delta);
elapsed += delta;
KeyboardState keyboard = Keyboard.GetState();
MouseState mouse = ScaledMouse.GetScaledState();
// Each flag is true only on the frame the button changes state. Holding the left button fires
// clicked and pressed once, and releasing fires released once. The clicked and pressed flags test
// the same transition.
bool clicked = mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
bool pressed = mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
bool released = mouse.LeftButton == ButtonState.Released && previousMouse.LeftButton == ButtonState.Pressed;
bool rightClicked = mouse.RightButton == ButtonState.Pressed && previousMouse.RightButton == ButtonState.Released;
// Escape is edge-detected. It first leaves the upgrade or inventory view, cancelling any drag, and
// only a second press closes the panel. Escape skips every other handler that frame, including the
// close checks.
if (keyboard.IsKeyDown(Keys.Escape) && previousKeyboard.IsKeyUp(Keys.Escape))
{
if (upgradesView || inventoryView)
{
upgradesView = false;
inventoryView = false;
draggedUpgrade = null;
}
else
{
Close();
}
}
else
{
// A null caster means no hero exists yet, so the input goes to the hero cards recorded by
// DrawHeroSelection.
Caster caster = GameSession.GetInstance().GetCurrentScreen();
if (caster == null)
{
hoveredHero = -1;
// The loop keeps the last matching index rather than breaking, but the cards never overlap, so at
// most one can match.
for (int i = 0; i < heroCardBounds.Length; i++)
{
if (heroCardBounds[i].Contains(mouse.Position))
{
hoveredHero = i;
}
}
if (hoveredHero != lastHoveredHero && hoveredHero >= 0)
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect23(), 0.8f, null, null, 5000f);
}
// Spawns the hovered class at the building passed to Open. The panel stays open, and the next
// frame sees a caster and switches view.
if (clicked && hoveredHero >= 0)
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
GameSession.GetInstance().SpawnHero(HeroClasses[hoveredHero], building);
}
lastHoveredHero = hoveredHero;
}
else if (GameSession.GetInstance().HasActiveLayout() && !inventoryView)
{
// The wheel moves one row per notch event: down increases the offset and up decreases it. The
// offset is clamped to [0, item count - visible rows] from the last dashboard layout, and only
// when the pointer is over the list.
int wheel = mouse.ScrollWheelValue - previousMouse.ScrollWheelValue;
if (wheel != 0 && scrollArea.Contains(mouse.Position))
{
scrollOffset = Math.Clamp(scrollOffset + (wheel < 0 ? 1 : -1), 0, Math.Max(0, scrollItemCount - scrollVisibleCount));
}
// A drag starts on the press frame over an owned core row, unless the pointer is on an unlock or
// rank-up button inside that row. This lets those buttons take the click instead of starting a
// drag.
if (pressed && draggedUpgrade == null)
{
bool overButton = false;
foreach (var (rect, _) in unlockButtons)
{
if (rect.Contains(mouse.Position))
{
overButton = true;
break;
}
}
foreach (var (rect, _) in rankUpButtons)
{
if (rect.Contains(mouse.Position))
{
overButton = true;
break;
}
}
if (!overButton)
{
foreach (var (rect, offer) in dragSources)
{
if (rect.Contains(mouse.Position))
{
draggedUpgrade = offer.Name;
break;
}
}
}
}
// Each click goes to exactly one target, in this priority: unlock button, rank-up button, stat
// plus button, occupied hotbar slot, then the bottom buttons. A handled flag stops later groups.
if (clicked)
{
bool handled = false;
foreach (var (rect, offer) in unlockButtons)
{
if (rect.Contains(mouse.Position))
{
if (caster.TryUnlockAbility(offer))
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
}
handled = true;
break;
}
}
if (!handled)
{
foreach (var (rect, offer) in rankUpButtons)
{
if (rect.Contains(mouse.Position))
{
if (caster.TryRankUpAbility(offer))
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect08(), 0.9f, null, null, 5000f);
}
handled = true;
break;
}
}
}
if (!handled)
{
foreach (var (rect, stat) in statUpgradeButtons)
{
if (rect.Contains(mouse.Position))
{
if (caster.TryUseAbility(stat))
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
}
handled = true;
break;
}
}
}
// Clicking a filled slot empties it. This is skipped if a drag began on this same press, so
// grabbing a row never clears a slot. It indexes AbilityKeys by slot, so AbilityKeys must have at
// least as many entries as slotBounds.
if (!handled && draggedUpgrade == null)
{
for (int i = 0; i < slotBounds.Count; i++)
{
Rectangle slot = slotBounds[i];
if (slot.Contains(mouse.Position) && caster.AbilityKeys[i] != null)
{
caster.ClearHotbarSlot(i);
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
handled = true;
}
}
}
if (!handled)
{
// The start button reacts only when it has a rectangle and IsDead2() is false. It enables aim mode
// and closes the panel.
if (startButton != Rectangle.Empty && startButton.Contains(mouse.Position) && !caster.IsDead2())
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
GameSession.GetInstance().SetAimMode(true);
Close();
}
else if (inventoryButton.Contains(mouse.Position))
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
inventoryView = true;
}
else if (bonusButton != Rectangle.Empty && bonusButton.Contains(mouse.Position))
{
if (GameSession.GetInstance().TryBuyUpgrade())
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
}
}
else if (prestigeButton != Rectangle.Empty && prestigeButton.Contains(mouse.Position) && GameSession.GetInstance().TryUpgradeHero())
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
}
}
}
// On release, a dragged name lands in the first slot under the pointer. The drag is cleared even
// when it is dropped elsewhere, which simply cancels it.
if (released && draggedUpgrade != null)
{
for (int i = 0; i < slotBounds.Count; i++)
{
Rectangle slot = slotBounds[i];
if (slot.Contains(mouse.Position))
{
caster.SetHotbarSlot(i, draggedUpgrade);
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
break;
}
}
draggedUpgrade = null;
}
}
else if (upgradesView)
{
// The upgrade-list view uses the same press-to-drag logic, with only unlock buttons excluded,
// because this view draws no rank-up buttons.
if (pressed && draggedUpgrade == null)
{
bool overButton = false;
foreach (var (rect, _) in unlockButtons)
{
if (rect.Contains(mouse.Position))
{
overButton = true;
break;
}
}
if (!overButton)
{
foreach (var (rect, offer) in dragSources)
{
if (rect.Contains(mouse.Position))
{
draggedUpgrade = offer.Name;
break;
}
}
}
}
// Unlock, slot clearing and the back button are checked independently here, not through a handled
// flag. A single click can therefore trigger more than one of them only if their rectangles
// overlap.
if (clicked)
{
foreach (var (rect, offer) in unlockButtons)
{
if (rect.Contains(mouse.Position))
{
if (caster.TryUnlockAbility(offer))
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
}
break;
}
}
if (draggedUpgrade == null)
{
for (int i = 0; i < slotBounds.Count; i++)
{
Rectangle slot = slotBounds[i];
if (slot.Contains(mouse.Position) && caster.AbilityKeys[i] != null)
{
caster.ClearHotbarSlot(i);
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
}
}
}
if (backButton.Contains(mouse.Position))
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
upgradesView = false;
}
}
if (released && draggedUpgrade != null)
{
for (int i = 0; i < slotBounds.Count; i++)
{
Rectangle slot = slotBounds[i];
if (slot.Contains(mouse.Position))
{
caster.SetHotbarSlot(i, draggedUpgrade);
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
break;
}
}
draggedUpgrade = null;
}
}
else if (inventoryView)
{
// Any wheel movement shifts the compared equipped item by one. The shift is skipped when nothing
// is equipped, because the normalization in DrawInventoryTooltip divides by the equipped count.
int wheel = mouse.ScrollWheelValue - previousMouse.ScrollWheelValue;
if (wheel != 0 && caster.Abilities.Count > 0)
{
compareIndex += wheel < 0 ? 1 : -1;
}
// Left and right clicks act the same way here. The bitwise OR combines two flags that are already
// computed.
if (clicked | rightClicked)
{
foreach (var (rect, item, _) in inventoryCells)
{
if (rect.Contains(mouse.Position))
{
// Items with HasTag are refused. A message and its start time are appended to the session's
// parallel lists, and the loop stops.
if (item.HasTag)
{
GameSession.GetInstance().Messages.Add(StringTable.aYC());
GameSession.GetInstance().MessageTimes.Add(0f);
break;
}
// The item leaves the player's item list only after TryAddItem succeeds. A failed equip therefore
// leaves both sides unchanged. The overlay is closed after a successful move.
if (caster.TryAddItem(item))
{
GameSession.GetInstance().LocalPlayer.Items.Remove((IItem)item);
GameSession.GetInstance().CloseOverlay();
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
}
break;
}
}
// Clicking an equipped cell mirrors equipping: the item is returned to the player's list only if
// TryRemoveItem succeeds.
foreach (var (rect, item) in equippedCells)
{
if (rect.Contains(mouse.Position))
{
if (caster.TryRemoveItem(item))
{
GameSession.GetInstance().LocalPlayer.Items.Add((IItem)item);
GameSession.GetInstance().CloseOverlay();
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
}
break;
}
}
if (backButton.Contains(mouse.Position))
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
inventoryView = false;
}
}
}
else if (clicked && startButton != Rectangle.Empty && startButton.Contains(mouse.Position) && !caster.IsDead2())
{
// This branch is the plain overview. Each button needs a click inside its rectangle, and the
// start, bonus and prestige buttons must also be shown, which Draw marks with a non-Empty
// rectangle.
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
GameSession.GetInstance().SetAimMode(true);
Close();
}
else if (clicked && upgradesButton.Contains(mouse.Position))
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
upgradesView = true;
}
else if (clicked && inventoryButton.Contains(mouse.Position))
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
inventoryView = true;
}
else if (clicked && bonusButton != Rectangle.Empty && bonusButton.Contains(mouse.Position))
{
if (GameSession.GetInstance().TryBuyUpgrade())
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
}
}
else if (clicked && prestigeButton != Rectangle.Empty && prestigeButton.Contains(mouse.Position))
{
if (GameSession.GetInstance().TryUpgradeHero())
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
}
}
else if (clicked)
{
// In the overview, a click that missed every button may hit a stat plus button. These were
// recorded only for rows that had a point to spend.
foreach (var (rect, stat) in statUpgradeButtons)
{
if (rect.Contains(mouse.Position))
{
if (caster.TryUseAbility(stat))
{
AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
}
break;
}
}
}
// After the view logic, a click on the close button closes the panel. A click outside the panel
// also closes it, but not while a drag is in progress.
if (clicked && closeButton.Contains(mouse.Position))
{
Close();
}
else if (clicked && draggedUpgrade == null)
{
Rectangle bounds = GetPanelBounds();
if (!bounds.Contains(mouse.Position))
{
Close();
}
}
}
// Stored at the end so the next frame's edge detection compares against this frame. This also
// happens on frames where Escape was handled.
previousKeyboard = keyboard;
previousMouse = mouse;
}

/// <summary>
/// Draws the dimmed backdrop, the panel frame, the title and the close button, then one view body
/// and finally the dragged icon. Along the way it rewrites the rectangles that the next Update will
/// hit-test, so skipping Draw leaves Update using stale layout.
/// </summary>
public void Draw(SpriteBatch spriteBatch)
{
if (!IsOpen)
{
return;
}
// The font and pixel texture are fetched once from the session. If either is still unavailable,
// nothing is drawn this frame.
if (font == null)
{
font = GameSession.GetInstance().Font;
}
if (pixel == null)
{
pixel = GameSession.GetInstance().textures.GetTexture01();
}
if (font == null || pixel == null)
{
return;
}
Viewport viewport = GameSession.GetScreenViewport();
// The order matters. First a full-screen black overlay at 75% of fade, then an 8 px glow, the
// frame and the opaque background. After those come an 82 px header tint and a 2 px rule at y+80
// that the views lay out beneath.
spriteBatch.Draw(pixel, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.Black * (0.75f * fade));
Rectangle panel = GetPanelBounds();
Rectangle glow = panel;
glow.Inflate(8, 8);
spriteBatch.Draw(pixel, glow, accentColor * (0.2f * fade));
DrawFrame(spriteBatch, panel, 2, accentColor * (0.85f * fade));
spriteBatch.Draw(pixel, panel, backgroundColor * fade);
spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Y, panel.Width, 82), accentColor * (0.1f * fade));
spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Y + 80, panel.Width, 2), accentColor * (0.5f * fade));
DrawCornerAccents(spriteBatch, panel);
Caster caster = GameSession.GetInstance().GetCurrentScreen();
bool choosingHero = caster == null;
// The dashboard requires an active layout, an existing caster and the inventory view being off.
// Inventory therefore takes precedence over the dashboard, matching Update's branch order.
bool dashboard = GameSession.GetInstance().HasActiveLayout() && !choosingHero && !inventoryView;
// The title follows the same precedence as the body dispatch below: hero selection, dashboard,
// upgrade list, inventory, then overview.
string title = choosingHero ? StringTable.aYe() : dashboard ? StringTable.aYE() : upgradesView ? StringTable.aYd() : inventoryView ? StringTable.aYD() : StringTable.aYc();
float titleScale = 1.6f;
Vector2 titleSize = font.MeasureString(title) * titleScale;
Vector2 titlePosition = new Vector2(panel.X + (panel.Width - titleSize.X) / 2f, panel.Y + 16);
spriteBatch.DrawString(font, title, titlePosition + new Vector2(2f, 2f), Color.Black * (0.7f * fade), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
spriteBatch.DrawString(font, title, titlePosition, highlightColor * fade, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
spriteBatch.DrawString(font, upgradesView || inventoryView ? StringTable.aYf() : StringTable.aYF(), new Vector2(panel.X + 20, panel.Y + 30), highlightColor * (0.6f * fade), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
// The close button is placed 46 px from the right edge and stored for Update. It is redrawn every
// frame in every view.
closeButton = new Rectangle(panel.Right - 46, panel.Y + 18, 28, 28);
bool closeHovered = closeButton.Contains(ScaledMouse.GetScaledState().Position);
DrawFrame(spriteBatch, closeButton, 1, (closeHovered ? Color.White : highlightColor) * (0.7f * fade));
Vector2 closeSize = font.MeasureString(StringTable.awl());
spriteBatch.DrawString(font, StringTable.awl(), new Vector2(closeButton.X + (closeButton.Width - closeSize.X) / 2f, closeButton.Y + (closeButton.Height - closeSize.Y) / 2f), (closeHovered ? Color.White : Color.LightGray) * fade);
if (choosingHero)
{
DrawHeroSelection(spriteBatch, panel);
}
else if (inventoryView)
{
DrawInventory(spriteBatch, panel, caster);
}
else if (dashboard)
{
DrawDashboard(spriteBatch, panel, caster);
}
else if (upgradesView)
{
DrawUpgradeList(spriteBatch, panel, caster);
}
else
{
DrawOverview(spriteBatch, panel, caster);
}
// The dragged icon is drawn last so it sits on top of everything. It is centered on the cursor at
// 56x56 and is drawn only if the upgrade name has a texture.
if (draggedUpgrade != null && GameSession.GetInstance().textures.GetTextureLookup().TryGetValue(draggedUpgrade, out Texture2D dragIcon) && dragIcon != null)
{
Point mousePosition = ScaledMouse.GetScaledState().Position;
spriteBatch.Draw(dragIcon, new Rectangle(mousePosition.X - 28, mousePosition.Y - 28, 56, 56), Color.White * 0.9f);
}
}

/// <summary>
/// Lays out one card per hero class and records their bounds for Update. With a 1280 px panel,
/// cardWidth = (1280 - 6*30) / 5 = 220, cards start every 250 px after a 30 px margin, and
/// cardHeight = 760 - 220 = 540.
/// </summary>
private void DrawHeroSelection(SpriteBatch spriteBatch, Rectangle panel)
{
string hint = StringTable.aYG();
Vector2 hintSize = font.MeasureString(hint) * 0.9f;
spriteBatch.DrawString(font, hint, new Vector2(panel.X + (panel.Width - hintSize.X) / 2f, panel.Y + 96), Color.LightGray * (0.85f * fade), 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
int cardWidth = (panel.Width - (HeroClasses.Length + 1) * 30) / HeroClasses.Length;
int cardHeight = panel.Height - 220;
int cardTop = panel.Y + 130;
for (int i = 0; i < HeroClasses.Length; i++)
{
HeroClass heroClass = HeroClasses[i];
Rectangle card = new Rectangle(panel.X + 30 + i * (cardWidth + 30), cardTop, cardWidth, cardHeight);
heroCardBounds[i] = card;
bool hovered = i == hoveredHero;
Color classColor = GetClassColor(heroClass);
if (hovered)
{
Rectangle glow = card;
glow.Inflate(5, 5);
spriteBatch.Draw(pixel, glow, classColor * (0.25f * fade));
}
// A hovered card blends 16% of the class color into the panel color instead of 5%, gets a thicker
// frame, and shows the pick strip at its bottom.
Color fill = Color.Lerp(panelColor, classColor, hovered ? 0.16f : 0.05f);
spriteBatch.Draw(pixel, card, fill * fade);
DrawFrame(spriteBatch, card, hovered ? 2 : 1, (hovered ? Color.Lerp(highlightColor, classColor, 0.5f) : classColor * 0.45f) * fade);
spriteBatch.Draw(pixel, new Rectangle(card.X, card.Y, card.Width, 3), Color.White * (0.06f * fade));
Texture2D portrait = GetClassPortrait(heroClass);
int portraitSize = 128;
Rectangle portraitRect = new Rectangle(card.X + (card.Width - portraitSize) / 2, card.Y + 24, portraitSize, portraitSize);
Rectangle portraitFrame = portraitRect;
portraitFrame.Inflate(6, 6);
spriteBatch.Draw(pixel, portraitFrame, deepColor * (0.6f * fade));
DrawFrame(spriteBatch, portraitFrame, 1, classColor * (0.7f * fade));
if (portrait != null)
{
spriteBatch.Draw(portrait, portraitRect, Color.White * fade);
}
string name = Caster.GetHeroNameKey(heroClass);
float nameScale = 1.2f;
Vector2 nameSize = font.MeasureString(name) * nameScale;
Vector2 namePosition = new Vector2(card.X + (card.Width - nameSize.X) / 2f, portraitRect.Bottom + 18);
spriteBatch.DrawString(font, name, namePosition + Vector2.One, Color.Black * (0.6f * fade), 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
spriteBatch.DrawString(font, name, namePosition, classColor * fade, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
string role = GetClassTitle(heroClass);
Vector2 roleSize = font.MeasureString(role) * 0.85f;
spriteBatch.DrawString(font, role, new Vector2(card.X + (card.Width - roleSize.X) / 2f, namePosition.Y + nameSize.Y + 4f), Color.LightGray * (0.8f * fade), 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
int dividerY = (int)(namePosition.Y + nameSize.Y + 30f);
spriteBatch.Draw(pixel, new Rectangle(card.X + 20, dividerY, card.Width - 40, 1), classColor * (0.35f * fade));
// Description lines and stat rows come from the precomputed HeroCards at the same index. The text
// flows downward from the divider, each line advancing by its measured height.
HeroCard info = HeroCards[i];
float y = dividerY + 12;
foreach (string line in info.DescriptionLines)
{
Vector2 lineSize = font.MeasureString(line) * 0.8f;
spriteBatch.DrawString(font, line, new Vector2(card.X + (card.Width - lineSize.X) / 2f, y), Color.Gray * fade, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
y += lineSize.Y + 2f;
}
y += 10f;
foreach (var (label, value, color) in info.StatRows)
{
spriteBatch.DrawString(font, label, new Vector2(card.X + 28, y), Color.LightGray * (0.75f * fade), 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
Vector2 valueSize = font.MeasureString(value) * 0.85f;
spriteBatch.DrawString(font, value, new Vector2(card.Right - 28 - valueSize.X, y), color * fade, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
y += valueSize.Y + 6f;
}
if (hovered)
{
string pick = StringTable.aYg();
Vector2 pickSize = font.MeasureString(pick);
Rectangle pickRect = new Rectangle(card.X + 20, card.Bottom - 44, card.Width - 40, 32);
spriteBatch.Draw(pixel, pickRect, classColor * (0.25f * fade));
DrawFrame(spriteBatch, pickRect, 1, classColor * (0.8f * fade));
spriteBatch.DrawString(font, pick, new Vector2(pickRect.X + (pickRect.Width - pickSize.X) / 2f, pickRect.Y + (pickRect.Height - pickSize.Y) / 2f), Color.White * fade);
}
}
}

/// <summary>
/// Draws the non-dashboard overview. A left column shows the portrait, level and XP bar, status,
/// start, bonus and prestige buttons. The right side shows the stat grid with plus buttons, an icon
/// strip of core upgrades, and buttons into the upgrade list and the inventory. It refreshes
/// startButton, bonusButton, prestigeButton, upgradesButton, inventoryButton and
/// statUpgradeButtons.
/// </summary>
private void DrawOverview(SpriteBatch spriteBatch, Rectangle panel, Caster caster)
{
Color classColor = GetClassColor(caster.GetHeroClass());
int top = panel.Y + 100;
Rectangle side = new Rectangle(panel.X + 30, top, 300, panel.Height - 130);
spriteBatch.Draw(pixel, side, panelColor * (0.85f * fade));
DrawFrame(spriteBatch, side, 1, classColor * (0.4f * fade));
spriteBatch.Draw(pixel, new Rectangle(side.X, side.Y, side.Width, 3), Color.White * (0.05f * fade));
Texture2D portrait = GetClassPortrait(caster.GetHeroClass());
int portraitSize = 140;
Rectangle portraitRect = new Rectangle(side.X + (side.Width - portraitSize) / 2, side.Y + 22, portraitSize, portraitSize);
Rectangle portraitFrame = portraitRect;
portraitFrame.Inflate(8, 8);
spriteBatch.Draw(pixel, portraitFrame, deepColor * (0.6f * fade));
DrawFrame(spriteBatch, portraitFrame, 2, classColor * (0.8f * fade));
if (portrait != null)
{
spriteBatch.Draw(portrait, portraitRect, Color.White * fade);
}
string name = caster.GetClassName();
float nameScale = 1.25f;
Vector2 nameSize = font.MeasureString(name) * nameScale;
Vector2 namePosition = new Vector2(side.X + (side.Width - nameSize.X) / 2f, portraitRect.Bottom + 16);
spriteBatch.DrawString(font, name, namePosition + Vector2.One, Color.Black * (0.6f * fade), 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
spriteBatch.DrawString(font, name, namePosition, classColor * fade, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
string role = GetClassTitle(caster.GetHeroClass());
Vector2 roleSize = font.MeasureString(role) * 0.85f;
spriteBatch.DrawString(font, role, new Vector2(side.X + (side.Width - roleSize.X) / 2f, namePosition.Y + nameSize.Y + 2f), Color.LightGray * (0.8f * fade), 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
int levelY = (int)(namePosition.Y + nameSize.Y + 34f);
string levelLabel;
// A level of int.MaxValue or more is treated as maxed: a fixed label replaces the number, and the
// XP bar below is shown full.
if (caster.GetLevel2() >= int.MaxValue)
{
levelLabel = StringTable.aYH();
}
else
{
if (levelText == null || levelTextValue != caster.GetLevel2())
{
levelText = StringTable.aYh() + caster.GetLevel2();
levelTextValue = caster.GetLevel2();
}
levelLabel = levelText;
}
spriteBatch.DrawString(font, levelLabel, new Vector2(side.X + 24, levelY), new Color(255, 225, 140) * fade, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
Rectangle xpBar = new Rectangle(side.X + 24, levelY + 26, side.Width - 48, 16);
spriteBatch.Draw(pixel, xpBar, deepColor * (0.8f * fade));
// The fill fraction is GetTier() / GetLevelAlias(). For example, 30 of 120 gives 0.25, and the 252
// px bar (300 - 48) fills 63 px.
float progress = caster.GetLevel2() >= int.MaxValue ? 1f : (float)caster.GetTier() / (float)caster.GetLevelAlias();
spriteBatch.Draw(pixel, new Rectangle(xpBar.X, xpBar.Y, (int)(xpBar.Width * progress), xpBar.Height), new Color(255, 205, 90) * fade);
DrawFrame(spriteBatch, xpBar, 1, new Color(255, 225, 140) * (0.5f * fade));
string xpLabel;
if (caster.GetLevel2() >= int.MaxValue)
{
xpLabel = StringTable.aYI();
}
else
{
int required = caster.GetLevelAlias();
if (xpText == null || xpCurrent != caster.GetTier() || xpRequired != required)
{
xpText = caster.GetTier() + StringTable.DA() + required + StringTable.Jp();
xpCurrent = caster.GetTier();
xpRequired = required;
}
xpLabel = xpText;
}
Vector2 xpSize = font.MeasureString(xpLabel) * 0.7f;
spriteBatch.DrawString(font, xpLabel, new Vector2(xpBar.X + (xpBar.Width - xpSize.X) / 2f, xpBar.Y + (xpBar.Height - xpSize.Y) / 2f), Color.White * fade, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
// IsDead2() chooses the status pill's text and colors. It also decides whether a start button
// exists at all.
bool locked = caster.IsDead2();
string status = locked ? StringTable.cn() : StringTable.aYi();
Color statusColor = locked ? new Color(120, 40, 35) : new Color(60, 160, 80);
Vector2 statusSize = font.MeasureString(status) * 0.9f;
Rectangle statusRect = new Rectangle((int)(side.X + (side.Width - statusSize.X - 28f) / 2f), xpBar.Bottom + 16, (int)statusSize.X + 28, (int)statusSize.Y + 10);
Rectangle statusOutline = statusRect;
statusOutline.Inflate(1, 1);
spriteBatch.Draw(pixel, statusOutline, statusColor * (0.7f * fade));
spriteBatch.Draw(pixel, statusRect, statusColor * (0.25f * fade));
spriteBatch.DrawString(font, status, new Vector2(statusRect.X + 14, statusRect.Y + 5), (locked ? new Color(255, 120, 110) : Color.LightGreen) * fade, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
// When locked, startButton is set to Empty and only a caption is drawn, so Update's start check
// cannot fire.
Rectangle startRect = new Rectangle(side.X + 24, side.Bottom - 72, side.Width - 48, 46);
if (!locked)
{
startButton = startRect;
bool startHovered = startRect.Contains(ScaledMouse.GetScaledState().Position);
spriteBatch.Draw(pixel, startRect, Color.Lerp(deepColor, highlightColor, startHovered ? 0.45f : 0.15f) * fade);
DrawFrame(spriteBatch, startRect, startHovered ? 2 : 1, highlightColor * ((startHovered ? 1f : 0.6f) * fade));
string startLabel = StringTable.aYJ();
Vector2 startSize = font.MeasureString(startLabel);
spriteBatch.DrawString(font, startLabel, new Vector2(startRect.X + (startRect.Width - startSize.X) / 2f, startRect.Y + (startRect.Height - startSize.Y) / 2f), Color.White * fade);
}
else
{
startButton = Rectangle.Empty;
string lockedLabel = StringTable.aYj();
Vector2 lockedSize = font.MeasureString(lockedLabel) * 0.95f;
spriteBatch.DrawString(font, lockedLabel, new Vector2(startRect.X + (startRect.Width - lockedSize.X) / 2f, startRect.Y + 10), new Color(255, 150, 140) * fade, 0f, Vector2.Zero, 0.95f, SpriteEffects.None, 0f);
}
// The right-hand content starts 30 px past the side column and stops 30 px before the panel edge.
int contentX = side.Right + 30;
int contentWidth = panel.Right - 30 - contentX;
if (pointsText == null || pointsValue != caster.GetRank())
{
pointsText = StringTable.aYK() + caster.GetRank();
pointsValue = caster.GetRank();
}
string points = pointsText;
Vector2 pointsSize = font.MeasureString(points) * 0.9f;
Color pointsColor = caster.GetRank() > 0 ? new Color(60, 160, 80) : new Color(70, 80, 105);
Rectangle pointsRect = new Rectangle(contentX + contentWidth - (int)pointsSize.X - 28, top - 6, (int)pointsSize.X + 24, (int)pointsSize.Y + 10);
Rectangle pointsOutline = pointsRect;
pointsOutline.Inflate(1, 1);
spriteBatch.Draw(pixel, pointsOutline, pointsColor * (0.7f * fade));
spriteBatch.Draw(pixel, pointsRect, pointsColor * (0.25f * fade));
spriteBatch.DrawString(font, points, new Vector2(pointsRect.X + 12, pointsRect.Y + 5), (caster.GetRank() > 0 ? Color.LightGreen : Color.LightGray) * fade, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
// The header's rule is shortened by the points pill width plus 40 px so it ends before the pill at
// the top right.
DrawSectionHeader(spriteBatch, StringTable.aYk(), contentX, top, contentWidth - pointsRect.Width - 40);
// Only statUpgradeButtons is cleared here. This view registers plus buttons and nothing else from
// the hit lists.
statUpgradeButtons.Clear();
int statsTop = top + 36;
int statWidth = (contentWidth - 20) / 2;
var rows = statRows;
rows[0] = (StringTable.yG(), GetDamageText(caster), Color.OrangeRed, Priority.a);
rows[1] = (StringTable.Fh(), GetHealthText(caster), Color.GreenYellow, Priority.A);
rows[2] = (StringTable.aEf(), GetRateText(caster), Color.HotPink, Priority.B);
rows[3] = (StringTable.aeu(), GetBonusText(caster), Color.MediumPurple, Priority.b);
rows[4] = (StringTable.EM(), GetArmorText(caster), Color.BurlyWood, Priority.C);
rows[5] = (StringTable.aYL(), GetRegenText(caster), Color.SpringGreen, Priority.c);
// Range gets a plus button only when IsNotSupportClass() is false and CountStat(Priority.D) is
// below 40. The last row never gets one.
bool rangeUpgradable = !caster.IsNotSupportClass() && caster.CountStat(Priority.D) < 40;
rows[6] = (StringTable.aIg(), GetRangeText(caster), Color.LightSkyBlue, rangeUpgradable ? Priority.D : (Priority?)null);
rows[7] = (StringTable.aFC(), GetCritText(caster), Color.Crimson, null);
// pulse oscillates between 0 and 1 at 5 rad/s of session time and animates the plus buttons.
float pulse = 0.5f + 0.5f * (float)Math.Sin(GameSession.GetInstance().GetElapsedTime().TotalSeconds * 5d);
// Eight rows fill two columns by four rows. Index i goes to column i%2 and row i/2 on a 52 px
// pitch, so row 5 sits in the right column, third row.
for (int i = 0; i < rows.Length; i++)
{
int column = i % 2;
int row = i / 2;
Rectangle rowRect = new Rectangle(contentX + column * (statWidth + 20), statsTop + row * 52, statWidth, 44);
// A plus button appears only for rows with an upgrade stat while GetRank() is above 0. The value
// padding grows from 14 to 44 px to leave room for the 24 px button.
bool canUpgrade = rows[i].upgrade.HasValue && caster.GetRank() > 0;
DrawStatRow(spriteBatch, rowRect, rows[i].label, rows[i].value, rows[i].color, canUpgrade ? 44 : 14);
if (canUpgrade)
{
Rectangle plus = new Rectangle(rowRect.Right - 30, rowRect.Y + (rowRect.Height - 24) / 2, 24, 24);
bool plusHovered = plus.Contains(ScaledMouse.GetScaledState().Position);
Rectangle plusGlow = plus;
plusGlow.Inflate(3, 3);
spriteBatch.Draw(pixel, plusGlow, new Color(90, 220, 110) * ((0.15f + 0.3f * pulse) * fade));
spriteBatch.Draw(pixel, plus, new Color(60, 160, 80) * ((plusHovered ? 0.85f : 0.45f + 0.2f * pulse) * fade));
DrawFrame(spriteBatch, plus, plusHovered ? 2 : 1, new Color(120, 220, 140) * ((0.6f + 0.4f * pulse) * fade));
DrawCenteredText(spriteBatch, StringTable.bm(), plus, Color.White, 0.95f);
statUpgradeButtons.Add((plus, rows[i].upgrade.Value));
}
}
// The prestige button is always placed. Its text is grayed unless the player has at least 100000
// gold, but the click still goes to TryUpgradeHero, which decides.
prestigeButton = new Rectangle(side.X + 24, side.Bottom - 176, side.Width - 48, 40);
bool prestigeHovered = prestigeButton.Contains(ScaledMouse.GetScaledState().Position);
bool canAffordPrestige = GameSession.GetInstance().LocalPlayer.Gold >= 100000;
Color prestigeColor = new Color(200, 120, 60);
spriteBatch.Draw(pixel, prestigeButton, prestigeColor * ((prestigeHovered ? 0.5f : 0.22f) * fade));
DrawFrame(spriteBatch, prestigeButton, prestigeHovered ? 2 : 1, prestigeColor * ((prestigeHovered ? 1f : 0.65f) * fade));
DrawCenteredText(spriteBatch, PrestigeLabel, prestigeButton, canAffordPrestige ? new Color(255, 210, 160) : Color.Gray, 0.85f);
if (prestigeHovered)
{
if (prestigeHintText == null || prestigeHintLevel != caster.GetLevel2())
{
prestigeHintText = StringTable.aYl() + caster.GetLevel2() + StringTable.aYM();
prestigeHintLevel = caster.GetLevel2();
}
string prestigeHint = prestigeHintText;
Vector2 prestigeHintSize = font.MeasureString(prestigeHint) * 0.72f;
spriteBatch.DrawString(font, prestigeHint, new Vector2(panel.X + (panel.Width - prestigeHintSize.X) / 2f, panel.Bottom - 50), new Color(255, 210, 160) * (0.9f * fade), 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
}
// The bonus button exists only from level 50. It is reset to Empty first, so it disappears when
// that condition stops holding.
bonusButton = Rectangle.Empty;
if (caster.GetLevel2() >= 50)
{
bonusButton = new Rectangle(side.X + 24, side.Bottom - 128, side.Width - 48, 40);
bool bonusHovered = bonusButton.Contains(ScaledMouse.GetScaledState().Position);
bool canAffordBonus = GameSession.GetInstance().LocalPlayer.Gold >= 5000;
Color bonusColor = new Color(200, 165, 60);
spriteBatch.Draw(pixel, bonusButton, bonusColor * ((bonusHovered ? 0.5f : 0.25f) * fade));
DrawFrame(spriteBatch, bonusButton, bonusHovered ? 2 : 1, bonusColor * ((bonusHovered ? 1f : 0.7f) * fade));
DrawCenteredText(spriteBatch, StringTable.aYm(), bonusButton, canAffordBonus ? new Color(255, 230, 150) : Color.Gray, 0.85f);
}
// The unlock section starts below the four stat rows: 4 * 52 = 208 px, plus a 14 px gap.
int unlockTop = statsTop + 208 + 14;
DrawSectionHeader(spriteBatch, StringTable.aXn(), contentX, unlockTop, contentWidth);
// Icons run left to right on a 90 px pitch without wrapping. Owned ones get the class-colored
// frame and full opacity. Unowned ones are dimmed and carry a badge with their required level.
List<Upgrade> upgrades = UpgradeCatalog.UpgradesFor(caster.GetHeroClass());
int unlocked = 0;
foreach (Upgrade upgrade in upgrades)
{
if (caster.HasTalent(upgrade.Name))
{
unlocked++;
}
}
int iconTop = unlockTop + 36;
int iconSize = 76;
for (int i = 0; i < upgrades.Count; i++)
{
Upgrade upgrade = upgrades[i];
Rectangle iconRect = new Rectangle(contentX + i * (iconSize + 14), iconTop, iconSize, iconSize);
bool owned = caster.HasTalent(upgrade.Name);
spriteBatch.Draw(pixel, iconRect, panelColor * (0.85f * fade));
DrawFrame(spriteBatch, iconRect, 1, (owned ? classColor : accentColor * 0.4f) * fade);
if (GameSession.GetInstance().textures.GetTextureLookup().TryGetValue(upgrade.Name, out Texture2D icon) && icon != null)
{
Rectangle inner = new Rectangle(iconRect.X + 4, iconRect.Y + 4, iconRect.Width - 8, iconRect.Height - 8);
spriteBatch.Draw(icon, inner, Color.White * ((owned ? 1f : 0.28f) * fade));
}
if (!owned)
{
string badge = LevelBadge(upgrade.Level);
Vector2 badgeSize = font.MeasureString(badge) * 0.7f;
spriteBatch.DrawString(font, badge, new Vector2(iconRect.X + (iconRect.Width - badgeSize.X) / 2f, iconRect.Bottom - badgeSize.Y - 3f), Color.LightGray * fade, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
}
}
int buttonTop = iconTop + iconSize + 22;
int buttonWidth = (contentWidth - 16) / 2;
upgradesButton = new Rectangle(contentX, buttonTop, buttonWidth, 46);
bool upgradesHovered = upgradesButton.Contains(ScaledMouse.GetScaledState().Position);
spriteBatch.Draw(pixel, upgradesButton, Color.Lerp(deepColor, classColor, upgradesHovered ? 0.4f : 0.15f) * fade);
DrawFrame(spriteBatch, upgradesButton, upgradesHovered ? 2 : 1, classColor * ((upgradesHovered ? 1f : 0.6f) * fade));
// The button caption counts owned core upgrades against the total. It is rebuilt only when either
// count changes.
if (unlockedText == null || unlockedCount != unlocked || unlockedTotal != upgrades.Count)
{
unlockedText = StringTable.aYN() + unlocked + StringTable.cp() + upgrades.Count + StringTable.cd();
unlockedCount = unlocked;
unlockedTotal = upgrades.Count;
}
DrawCenteredText(spriteBatch, unlockedText, upgradesButton, Color.White, 0.9f);
inventoryButton = new Rectangle(contentX + buttonWidth + 16, buttonTop, buttonWidth, 46);
bool inventoryHovered = inventoryButton.Contains(ScaledMouse.GetScaledState().Position);
spriteBatch.Draw(pixel, inventoryButton, Color.Lerp(deepColor, classColor, inventoryHovered ? 0.4f : 0.15f) * fade);
DrawFrame(spriteBatch, inventoryButton, inventoryHovered ? 2 : 1, classColor * ((inventoryHovered ? 1f : 0.6f) * fade));
int equipped = caster.Abilities.Count;
if (slotsText == null || slotsCount != equipped)
{
slotsText = StringTable.aYn() + equipped + StringTable.cp() + caster.GetInventoryCapacity() + StringTable.cd();
slotsCount = equipped;
}
DrawCenteredText(spriteBatch, slotsText, inventoryButton, Color.White, 0.9f);
string footer = StringTable.aYO();
Vector2 footerSize = font.MeasureString(footer) * 0.78f;
spriteBatch.DrawString(font, footer, new Vector2(panel.X + (panel.Width - footerSize.X) / 2f, panel.Bottom - 28), highlightColor * (0.55f * fade), 0f, Vector2.Zero, 0.78f, SpriteEffects.None, 0f);
}

/// <summary>
/// Draws core upgrades sorted by level in the left column and special upgrades in the right, with
/// four hotbar slots beneath the specials and a back button. It refills unlockButtons, dragSources
/// and slotBounds for Update.
/// </summary>
private void DrawUpgradeList(SpriteBatch spriteBatch, Rectangle panel, Caster caster)
{
unlockButtons.Clear();
dragSources.Clear();
slotBounds.Clear();
Color classColor = GetClassColor(caster.GetHeroClass());
MouseState mouse = ScaledMouse.GetScaledState();
List<Upgrade> upgrades = UpgradeCatalog.UpgradesFor(caster.GetHeroClass());
upgrades.Sort((x, y) => x.Level.CompareTo(y.Level));
List<Upgrade> specials = UpgradeCatalog.SpecialUpgradesFor(caster.GetHeroClass());
// The subtitle is rebuilt when either the level or the class name changes. Names are compared
// ordinally.
if (subtitleText == null || subtitleLevel != caster.GetLevel2() || !string.Equals(subtitleName, caster.GetClassName(), StringComparison.Ordinal))
{
subtitleText = caster.GetClassName() + StringTable.aYo() + caster.GetLevel2() + StringTable.aYP();
subtitleLevel = caster.GetLevel2();
subtitleName = caster.GetClassName();
}
string subtitle = subtitleText;
Vector2 subtitleSize = font.MeasureString(subtitle) * 0.85f;
spriteBatch.DrawString(font, subtitle, new Vector2(panel.X + (panel.Width - subtitleSize.X) / 2f, panel.Y + 92), Color.LightGray * (0.85f * fade), 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
if (skillPointsText == null || skillPointsValue != caster.GetExperience())
{
skillPointsText = StringTable.aYp() + caster.GetExperience();
skillPointsValue = caster.GetExperience();
}
string points = skillPointsText;
Vector2 pointsSize = font.MeasureString(points);
Color pointsColor = caster.GetExperience() > 0 ? new Color(60, 160, 80) : new Color(70, 80, 105);
Rectangle pointsRect = new Rectangle((int)(panel.Right - pointsSize.X - 76f), panel.Y + 24, (int)pointsSize.X + 24, (int)pointsSize.Y + 10);
Rectangle pointsOutline = pointsRect;
pointsOutline.Inflate(1, 1);
spriteBatch.Draw(pixel, pointsOutline, pointsColor * (0.7f * fade));
spriteBatch.Draw(pixel, pointsRect, pointsColor * (0.25f * fade));
spriteBatch.DrawString(font, points, new Vector2(pointsRect.X + 12, pointsRect.Y + 5), (caster.GetExperience() > 0 ? Color.LightGreen : Color.LightGray) * fade, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
// With a 1280 px panel, each column is (1280 - 84) / 2 = 598 px, and the right column starts 24 px
// after the left ends.
int columnWidth = (panel.Width - 60 - 24) / 2;
int leftX = panel.X + 30;
int rightX = leftX + columnWidth + 24;
int listTop = panel.Y + 124;
int rowHeight = 64;
int rowGap = 8;
DrawSectionHeader(spriteBatch, StringTable.aYQ(), leftX, listTop - 26, columnWidth);
DrawSectionHeader(spriteBatch, StringTable.aYq(), rightX, listTop - 26, columnWidth);
for (int i = 0; i < upgrades.Count; i++)
{
Rectangle row = new Rectangle(leftX, listTop + i * (rowHeight + rowGap), columnWidth, rowHeight);
DrawUpgradeRow(spriteBatch, row, upgrades[i], caster, classColor, true);
}
for (int i = 0; i < specials.Count; i++)
{
Rectangle row = new Rectangle(rightX, listTop + i * (rowHeight + rowGap), columnWidth, rowHeight);
DrawUpgradeRow(spriteBatch, row, specials[i], caster, classColor, false);
}
// Four 64 px slots with 14 px gaps take 298 px and are centered in the right column. They sit 46
// px below the last special row, so their position moves with the specials count.
int slotSize = 64;
int slotGap = 14;
int slotsWidth = 4 * slotSize + 3 * slotGap;
int slotsX = rightX + (columnWidth - slotsWidth) / 2;
int slotsY = listTop + specials.Count * (rowHeight + rowGap) + 46;
string slotsTitle = StringTable.aYR();
Vector2 slotsTitleSize = font.MeasureString(slotsTitle) * 0.8f;
spriteBatch.DrawString(font, slotsTitle, new Vector2(rightX + (columnWidth - slotsTitleSize.X) / 2f, slotsY - 24), highlightColor * (0.7f * fade), 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
for (int i = 0; i < 4; i++)
{
Rectangle slot = new Rectangle(slotsX + i * (slotSize + slotGap), slotsY, slotSize, slotSize);
slotBounds.Add(slot);
bool dropTarget = draggedUpgrade != null && slot.Contains(mouse.Position);
spriteBatch.Draw(pixel, slot, new Color(11, 16, 30) * (0.9f * fade));
DrawFrame(spriteBatch, slot, dropTarget ? 2 : 1, (dropTarget ? Color.Gold : classColor) * ((dropTarget ? 1f : 0.55f) * fade));
string slotted = caster.AbilityKeys[i];
if (slotted != null && GameSession.GetInstance().textures.GetTextureLookup().TryGetValue(slotted, out Texture2D icon) && icon != null)
{
Rectangle inner = new Rectangle(slot.X + 4, slot.Y + 4, slot.Width - 8, slot.Height - 8);
spriteBatch.Draw(icon, inner, Color.White * fade);
}
// NumberLabel(i + 1) numbers the slots from 1 to 4.
spriteBatch.DrawString(font, NumberLabel(i + 1), new Vector2(slot.X + 4, slot.Y + 2), Color.White * (0.7f * fade), 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
}
backButton = new Rectangle(panel.X + (panel.Width - 200) / 2, panel.Bottom - 52, 200, 38);
bool backHovered = backButton.Contains(mouse.Position);
spriteBatch.Draw(pixel, backButton, Color.Lerp(deepColor, highlightColor, backHovered ? 0.4f : 0.15f) * fade);
DrawFrame(spriteBatch, backButton, backHovered ? 2 : 1, highlightColor * ((backHovered ? 1f : 0.6f) * fade));
DrawCenteredText(spriteBatch, StringTable.aWY(), backButton, Color.White, 0.85f);
}

/// <summary>
/// Draws one upgrade row in one of four states. Owned rows are class-tinted, and core ones become
/// drag sources. Affordable rows get an unlock button registered for Update. Rows that meet the
/// level but lack points show the cost. Rows below the required level show a locked badge.
/// </summary>
private void DrawUpgradeRow(SpriteBatch spriteBatch, Rectangle row, Upgrade upgrade, Caster caster, Color classColor, bool isCore)
{
MouseState mouse = ScaledMouse.GetScaledState();
bool owned = caster.HasTalent(upgrade.Name);
bool levelReached = caster.GetLevel2() >= upgrade.Level;
int cost = upgrade.Tier;
// The cost is upgrade.Tier, paid from GetExperience(). affordable and tooExpensive split the
// unowned rows whose level is reached, so at most one of them is true. When the level is not
// reached, neither is.
bool affordable = !owned & levelReached && !(caster.GetExperience() < cost);
bool tooExpensive = !owned & levelReached && caster.GetExperience() < cost;
// The equipped badge is shown only for core upgrades that are owned and present in the hotbar.
bool equippedInSlot = isCore & owned && caster.IsInHotbar(upgrade.Name);
bool hovered = row.Contains(mouse.Position);
Color fill = owned ? Color.Lerp(panelColor, classColor, 0.18f) : affordable ? Color.Lerp(panelColor, new Color(60, 160, 80), 0.15f) : panelColor * 0.7f;
spriteBatch.Draw(pixel, row, fill * fade);
Color border = owned ? classColor : affordable ? new Color(90, 200, 110) : accentColor * 0.35f;
DrawFrame(spriteBatch, row, hovered ? 2 : 1, border * ((hovered ? 1f : 0.6f) * fade));
int iconSize = row.Height - 12;
Rectangle iconRect = new Rectangle(row.X + 6, row.Y + 6, iconSize, iconSize);
spriteBatch.Draw(pixel, iconRect, deepColor * (0.6f * fade));
DrawFrame(spriteBatch, iconRect, 1, border * (0.7f * fade));
if (GameSession.GetInstance().textures.GetTextureLookup().TryGetValue(upgrade.Name, out Texture2D icon) && icon != null)
{
spriteBatch.Draw(icon, iconRect, Color.White * ((owned | affordable ? 1f : 0.4f) * fade));
}
int textX = iconRect.Right + 10;
spriteBatch.DrawString(font, upgrade.Description, new Vector2(textX, row.Y + 4), (owned ? classColor : Color.White) * fade, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
ItemTooltip tooltip = GetTooltip(upgrade);
string subtitle = tooltip.Subtitle;
spriteBatch.DrawString(font, subtitle, new Vector2(textX, row.Y + 22), Color.LightGray * (0.75f * fade), 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
float lineY = row.Y + 36;
foreach (string line in tooltip.DetailLines)
{
spriteBatch.DrawString(font, line, new Vector2(textX, lineY), Color.LightGray * (0.7f * fade), 0f, Vector2.Zero, 0.58f, SpriteEffects.None, 0f);
lineY += font.LineSpacing * 0.58f;
}
// The badge box is 88x22, centered vertically and inset 8 px from the right. Its contents depend
// on the row state.
Rectangle badge = new Rectangle(row.Right - 96, row.Y + (row.Height - 22) / 2, 88, 22);
if (owned)
{
Color badgeColor = equippedInSlot ? Color.Gold : new Color(90, 200, 110);
spriteBatch.Draw(pixel, badge, badgeColor * (0.22f * fade));
DrawFrame(spriteBatch, badge, 1, badgeColor * (0.75f * fade));
DrawCenteredText(spriteBatch, equippedInSlot ? StringTable.aYs() : isCore ? StringTable.aYS() : StringTable.aYr(), badge, equippedInSlot ? Color.Gold : Color.LightGreen, 0.78f);
if (isCore)
{
dragSources.Add((row, upgrade));
}
}
else if (affordable)
{
bool buttonHovered = badge.Contains(mouse.Position);
spriteBatch.Draw(pixel, badge, new Color(60, 160, 80) * ((buttonHovered ? 0.6f : 0.35f) * fade));
DrawFrame(spriteBatch, badge, buttonHovered ? 2 : 1, new Color(120, 220, 140) * fade);
// A cost of exactly 1 uses its own caption. Any other cost is shown as a number between two table
// strings.
string label = cost != 1 ? StringTable.aYT() + cost + StringTable.cd() : StringTable.aYt();
DrawCenteredText(spriteBatch, label, badge, Color.White, 0.78f);
unlockButtons.Add((badge, upgrade));
}
else if (tooExpensive)
{
spriteBatch.Draw(pixel, badge, new Color(120, 90, 30) * (0.35f * fade));
DrawFrame(spriteBatch, badge, 1, new Color(200, 160, 70) * (0.7f * fade));
DrawCenteredText(spriteBatch, StringTable.aYU() + cost + StringTable.aYu(), badge, new Color(240, 210, 130), 0.78f);
}
else
{
spriteBatch.Draw(pixel, badge, new Color(60, 30, 30) * (0.4f * fade));
DrawFrame(spriteBatch, badge, 1, new Color(120, 60, 55) * (0.6f * fade));
DrawCenteredText(spriteBatch, StringTable.aYV(), badge, new Color(220, 130, 120), 0.78f);
}
}

/// <summary>
/// Draws the full dashboard. It has a header with portrait, level and XP bar and status, a left
/// column of stats with plus buttons, a right column with a scrollable upgrade list, rank-up
/// buttons and four hotbar slots, and a bottom row of inventory, prestige and optional bonus
/// buttons. It clears every hit list it uses and then rebuilds them.
/// </summary>
private void DrawDashboard(SpriteBatch spriteBatch, Rectangle panel, Caster caster)
{
unlockButtons.Clear();
rankUpButtons.Clear();
dragSources.Clear();
slotBounds.Clear();
statUpgradeButtons.Clear();
upgradeRows.Clear();
// upgradesButton and startButton are emptied because this view draws neither. Without this, stale
// rectangles from the overview could still be hit.
upgradesButton = Rectangle.Empty;
Color classColor = GetClassColor(caster.GetHeroClass());
MouseState mouse = ScaledMouse.GetScaledState();
// This pulse follows the panel's own elapsed time at 4 rad/s and stays within 0 to 1.
float pulse = 0.5f + 0.5f * (float)Math.Sin(elapsed * 4d);
// The backdrop and border effects go first so the header, columns and buttons draw over them.
DrawBiomeBackdrop(spriteBatch, panel);
DrawBorderSparks(spriteBatch, panel, classColor, elapsed, fade);
LootPicker.DrawEmbers(spriteBatch, pixel, new Rectangle(panel.X + 8, panel.Y + 6, panel.Width - 16, 74), classColor, elapsed, 0, 12, 0.55f * fade);
int margin = 24;
int gap = 24;
Rectangle header = new Rectangle(panel.X + margin, panel.Y + 90, panel.Width - margin * 2, 56);
LootPicker.DrawVerticalGradient(spriteBatch, pixel, header, Color.Lerp(panelColor, classColor, 0.16f), panelColor, 0.86f * fade);
DrawFrame(spriteBatch, header, 1, classColor * (0.45f * fade));
Texture2D portrait = GetClassPortrait(caster.GetHeroClass());
Rectangle portraitRect = new Rectangle(header.X + 8, header.Y + 6, 44, 44);
Rectangle portraitFrame = portraitRect;
portraitFrame.Inflate(4, 4);
spriteBatch.Draw(pixel, portraitFrame, classColor * ((0.18f + 0.12f * pulse) * fade));
DrawFrame(spriteBatch, portraitFrame, 1, classColor * (0.8f * fade));
if (portrait != null)
{
spriteBatch.Draw(portrait, portraitRect, Color.White * fade);
}
int nameX = portraitRect.Right + 14;
spriteBatch.DrawString(font, caster.GetClassName(), new Vector2(nameX, header.Y + 6) + Vector2.One, Color.Black * (0.6f * fade), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
spriteBatch.DrawString(font, caster.GetClassName(), new Vector2(nameX, header.Y + 6), classColor * fade, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
spriteBatch.DrawString(font, GetClassTitle(caster.GetHeroClass()), new Vector2(nameX, header.Y + 32), Color.LightGray * (0.75f * fade), 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
if (levelText == null || levelTextValue != caster.GetLevel2())
{
levelText = StringTable.aYh() + caster.GetLevel2();
levelTextValue = caster.GetLevel2();
}
// The level text cache is refreshed even at the maxed level, but in that case the fixed maxed
// label is shown instead.
string levelLabel = caster.GetLevel2() >= int.MaxValue ? StringTable.aYH() : levelText;
Vector2 levelSize = font.MeasureString(levelLabel) * 1.05f;
int levelX = header.X + 330;
spriteBatch.DrawString(font, levelLabel, new Vector2(levelX, header.Y + (header.Height - levelSize.Y) / 2f), new Color(255, 225, 140) * fade, 0f, Vector2.Zero, 1.05f, SpriteEffects.None, 0f);
// The XP bar is 330 px wide and starts 18 px after the measured level label, so its position
// shifts as the label's width changes.
Rectangle xpBar = new Rectangle(levelX + (int)levelSize.X + 18, header.Y + (header.Height - 16) / 2, 330, 16);
spriteBatch.Draw(pixel, xpBar, deepColor * (0.8f * fade));
float progress = caster.GetLevel2() >= int.MaxValue ? 1f : (float)caster.GetTier() / (float)caster.GetLevelAlias();
spriteBatch.Draw(pixel, new Rectangle(xpBar.X, xpBar.Y, (int)(xpBar.Width * progress), xpBar.Height), new Color(255, 205, 90) * fade);
int glintWidth = 26;
// A 26 px glint sweeps across the bar on a sine. It is drawn only while it lies fully inside the
// filled part, so an empty bar shows no glint.
int glintX = xpBar.X + (int)((xpBar.Width - glintWidth) * (0.5f + 0.5f * MathF.Sin(elapsed * 1.6f)));
if (glintX + glintWidth < xpBar.X + xpBar.Width * progress)
{
spriteBatch.Draw(pixel, new Rectangle(glintX, xpBar.Y, glintWidth, xpBar.Height), Color.White * (0.1f * fade));
}
DrawFrame(spriteBatch, xpBar, 1, new Color(255, 225, 140) * (0.5f * fade));
if (caster.GetLevel2() < int.MaxValue)
{
int required = caster.GetLevelAlias();
if (xpText == null || xpCurrent != caster.GetTier() || xpRequired != required)
{
xpText = caster.GetTier() + StringTable.DA() + required + StringTable.Jp();
xpCurrent = caster.GetTier();
xpRequired = required;
}
Vector2 xpSize = font.MeasureString(xpText) * 0.62f;
spriteBatch.DrawString(font, xpText, new Vector2(xpBar.X + (xpBar.Width - xpSize.X) / 2f, xpBar.Y + (xpBar.Height - xpSize.Y) / 2f), Color.White * fade, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
}
bool locked = caster.IsDead2();
startButton = Rectangle.Empty;
int statusRight = header.Right - 10;
// When locked, a caption occupies the right 188 px of the header, and the status pill moves left
// to end 10 px before it.
if (locked)
{
Rectangle lockedRect = new Rectangle(header.Right - 188, header.Y + 8, 180, 40);
DrawCenteredText(spriteBatch, StringTable.aYj(), lockedRect, new Color(255, 150, 140), 0.78f);
statusRight = lockedRect.X - 10;
}
string status = locked ? StringTable.cn() : StringTable.aYi();
Color statusColor = locked ? new Color(120, 40, 35) : new Color(60, 160, 80);
Vector2 statusSize = font.MeasureString(status) * 0.72f;
Rectangle statusRect = new Rectangle(statusRight - (int)statusSize.X - 24, header.Y + (header.Height - (int)statusSize.Y - 8) / 2, (int)statusSize.X + 24, (int)statusSize.Y + 8);
Rectangle statusOutline = statusRect;
statusOutline.Inflate(1, 1);
spriteBatch.Draw(pixel, statusOutline, statusColor * (0.7f * fade));
spriteBatch.Draw(pixel, statusRect, statusColor * (0.25f * fade));
spriteBatch.DrawString(font, status, new Vector2(statusRect.X + 12, statusRect.Y + 4), (locked ? new Color(255, 120, 110) : Color.LightGreen) * fade, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
int buttonY = panel.Bottom - 62;
int buttonHeight = 40;
int inventoryWidth = 280;
int prestigeWidth = 250;
int bonusWidth = 250;
int buttonGap = 20;
bool bonusAvailable = caster.GetLevel2() >= 50;
// Example: without the bonus button the row is 280 + 20 + 250 = 550 px wide; with it, 820 px. The
// row is centered in the panel either way.
int buttonRowWidth = inventoryWidth + buttonGap + prestigeWidth + (bonusAvailable ? buttonGap + bonusWidth : 0);
int buttonRowX = panel.X + (panel.Width - buttonRowWidth) / 2;
inventoryButton = new Rectangle(buttonRowX, buttonY, inventoryWidth, buttonHeight);
bool inventoryHovered = inventoryButton.Contains(mouse.Position);
spriteBatch.Draw(pixel, inventoryButton, Color.Lerp(deepColor, classColor, inventoryHovered ? 0.4f : 0.15f) * fade);
DrawFrame(spriteBatch, inventoryButton, inventoryHovered ? 2 : 1, classColor * ((inventoryHovered ? 1f : 0.6f) * fade));
int equipped = caster.Abilities.Count;
if (slotsText == null || slotsCount != equipped)
{
slotsText = StringTable.aYn() + equipped + StringTable.cp() + caster.GetInventoryCapacity() + StringTable.cd();
slotsCount = equipped;
}
DrawCenteredText(spriteBatch, slotsText, inventoryButton, Color.White, 0.88f);
prestigeButton = new Rectangle(buttonRowX + inventoryWidth + buttonGap, buttonY, prestigeWidth, buttonHeight);
bool prestigeHovered = prestigeButton.Contains(mouse.Position);
Color prestigeColor = new Color(200, 120, 60);
spriteBatch.Draw(pixel, prestigeButton, prestigeColor * ((prestigeHovered ? 0.5f : 0.2f) * fade));
DrawFrame(spriteBatch, prestigeButton, prestigeHovered ? 2 : 1, prestigeColor * ((prestigeHovered ? 1f : 0.6f) * fade));
DrawCenteredText(spriteBatch, PrestigeLabel, prestigeButton, GameSession.GetInstance().LocalPlayer.Gold >= 100000 ? new Color(255, 210, 160) : Color.Gray, 0.78f);
bonusButton = Rectangle.Empty;
if (bonusAvailable)
{
bonusButton = new Rectangle(buttonRowX + inventoryWidth + buttonGap + prestigeWidth + buttonGap, buttonY, bonusWidth, buttonHeight);
bool bonusHovered = bonusButton.Contains(mouse.Position);
Color bonusColor = new Color(200, 165, 60);
spriteBatch.Draw(pixel, bonusButton, bonusColor * ((bonusHovered ? 0.5f : 0.22f) * fade));
DrawFrame(spriteBatch, bonusButton, bonusHovered ? 2 : 1, bonusColor * ((bonusHovered ? 1f : 0.65f) * fade));
DrawCenteredText(spriteBatch, StringTable.aYm(), bonusButton, GameSession.GetInstance().LocalPlayer.Gold >= 5000 ? new Color(255, 230, 150) : Color.Gray, 0.78f);
}
int columnsTop = header.Bottom + 16;
int columnsHeight = buttonY - 14 - columnsTop;
// With a 1280 px panel, the left column takes 40% of (1280 - 48 - 24) = 483 px. The right column
// takes the remaining width, 725 px.
int leftWidth = (int)((panel.Width - margin * 2 - gap) * 0.4f);
Rectangle left = new Rectangle(panel.X + margin, columnsTop, leftWidth, columnsHeight);
Rectangle right = new Rectangle(left.Right + gap, columnsTop, panel.Right - margin - (left.Right + gap), columnsHeight);
LootPicker.DrawVerticalGradient(spriteBatch, pixel, left, Color.Lerp(panelColor, classColor, 0.08f), panelColor, 0.78f * fade);
DrawFrame(spriteBatch, left, 1, classColor * (0.35f * fade));
DrawSectionHeader(spriteBatch, StringTable.aYv(), left.X + 16, left.Y + 12, left.Width - 32);
if (pointsText == null || pointsValue != caster.GetRank())
{
pointsText = StringTable.aYK() + caster.GetRank();
pointsValue = caster.GetRank();
}
bool hasPoints = caster.GetRank() > 0;
Color pointsColor = hasPoints ? new Color(60, 160, 80) : new Color(70, 80, 105);
Vector2 pointsSize = font.MeasureString(pointsText) * 0.85f;
Rectangle pointsRect = new Rectangle(left.X + 16, left.Y + 42, (int)pointsSize.X + 24, (int)pointsSize.Y + 10);
Rectangle pointsOutline = pointsRect;
pointsOutline.Inflate(1, 1);
spriteBatch.Draw(pixel, pointsOutline, pointsColor * ((hasPoints ? 0.55f + 0.35f * pulse : 0.5f) * fade));
spriteBatch.Draw(pixel, pointsRect, pointsColor * (0.25f * fade));
spriteBatch.DrawString(font, pointsText, new Vector2(pointsRect.X + 12, pointsRect.Y + 5), (hasPoints ? Color.LightGreen : Color.LightGray) * fade, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
int statsTop = pointsRect.Bottom + 14;
int statWidth = (left.Width - 32 - 16) / 2;
var rows = statRows;
rows[0] = (StringTable.yG(), GetDamageText(caster), Color.OrangeRed, Priority.a);
rows[1] = (StringTable.Fh(), GetHealthText(caster), Color.GreenYellow, Priority.A);
rows[2] = (StringTable.aEf(), GetRateText(caster), Color.HotPink, Priority.B);
rows[3] = (StringTable.aeu(), GetBonusText(caster), Color.MediumPurple, Priority.b);
rows[4] = (StringTable.EM(), GetArmorText(caster), Color.BurlyWood, Priority.C);
rows[5] = (StringTable.aYL(), GetRegenText(caster), Color.SpringGreen, Priority.c);
bool rangeUpgradable = !caster.IsNotSupportClass() && caster.CountStat(Priority.D) < 40;
rows[6] = (StringTable.aIg(), GetRangeText(caster), Color.LightSkyBlue, rangeUpgradable ? Priority.D : (Priority?)null);
rows[7] = (StringTable.aFC(), GetCritText(caster), Color.Crimson, null);
for (int i = 0; i < rows.Length; i++)
{
int column = i % 2;
int row = i / 2;
// The same eight-row grid as the overview, but inside the left column on a 56 px pitch starting
// below the points pill.
Rectangle rowRect = new Rectangle(left.X + 16 + column * (statWidth + 16), statsTop + row * 56, statWidth, 46);
bool canUpgrade = rows[i].upgrade.HasValue && caster.GetRank() > 0;
DrawStatRow(spriteBatch, rowRect, rows[i].label, rows[i].value, rows[i].color, canUpgrade ? 44 : 14);
if (canUpgrade)
{
Rectangle plus = new Rectangle(rowRect.Right - 30, rowRect.Y + (rowRect.Height - 24) / 2, 24, 24);
bool plusHovered = plus.Contains(mouse.Position);
Rectangle plusGlow = plus;
plusGlow.Inflate(3, 3);
spriteBatch.Draw(pixel, plusGlow, new Color(90, 220, 110) * ((0.15f + 0.3f * pulse) * fade));
spriteBatch.Draw(pixel, plus, new Color(60, 160, 80) * ((plusHovered ? 0.85f : 0.45f + 0.2f * pulse) * fade));
DrawFrame(spriteBatch, plus, plusHovered ? 2 : 1, new Color(120, 220, 140) * ((0.6f + 0.4f * pulse) * fade));
DrawCenteredText(spriteBatch, StringTable.bm(), plus, Color.White, 0.95f);
statUpgradeButtons.Add((plus, rows[i].upgrade.Value));
}
}
// An extra read-only row goes in grid index 8, the next free cell: column 0, row 4. It shows
// GetCooldownTimer() * 100 with a prefix and suffix.
int extraIndex = rows.Length;
Rectangle extraRect = new Rectangle(left.X + 16 + extraIndex % 2 * (statWidth + 16), statsTop + extraIndex / 2 * 56, statWidth, 46);
DrawStatRow(spriteBatch, extraRect, StringTable.aYW(), StringTable.bm() + (caster.GetCooldownTimer() * 100f).ToString(StringTable.DQ()) + StringTable.Dq(), Color.MediumOrchid, 14);
LootPicker.DrawVerticalGradient(spriteBatch, pixel, right, Color.Lerp(panelColor, classColor, 0.08f), panelColor, 0.78f * fade);
DrawFrame(spriteBatch, right, 1, classColor * (0.35f * fade));
DrawSectionHeader(spriteBatch, StringTable.aYw(), right.X + 16, right.Y + 12, right.Width - 32);
Modifiers biome = BiomeData.CurrentBiome;
if (skillPointsText == null || skillPointsValue != caster.GetExperience())
{
skillPointsText = StringTable.aYp() + caster.GetExperience();
skillPointsValue = caster.GetExperience();
}
bool hasSkillPoints = caster.GetExperience() > 0;
Color skillColor = hasSkillPoints ? new Color(60, 160, 80) : new Color(70, 80, 105);
Vector2 skillSize = font.MeasureString(skillPointsText) * 0.8f;
Rectangle skillRect = new Rectangle(right.X + 16, right.Y + 40, (int)skillSize.X + 20, (int)skillSize.Y + 8);
Rectangle skillOutline = skillRect;
skillOutline.Inflate(1, 1);
spriteBatch.Draw(pixel, skillOutline, skillColor * ((hasSkillPoints ? 0.55f + 0.35f * pulse : 0.5f) * fade));
spriteBatch.Draw(pixel, skillRect, skillColor * (0.25f * fade));
spriteBatch.DrawString(font, skillPointsText, new Vector2(skillRect.X + 10, skillRect.Y + 4), (hasSkillPoints ? Color.LightGreen : Color.LightGray) * fade, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
string skillHint = hasSkillPoints ? StringTable.aYx() : StringTable.aYX();
spriteBatch.DrawString(font, skillHint, new Vector2(skillRect.Right + 12, right.Y + 46), highlightColor * (0.75f * fade), 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
// The biome pill appears only when a current biome exists and has a non-empty Prefix. It is
// right-aligned in the list header.
if (biome != null && !string.IsNullOrEmpty(biome.Prefix))
{
string biomeLabel = biome.DisplayName + StringTable.q() + biome.Prefix;
Vector2 biomeSize = font.MeasureString(biomeLabel) * 0.66f;
Rectangle biomeRect = new Rectangle(right.Right - 16 - (int)biomeSize.X - 20, right.Y + 40, (int)biomeSize.X + 20, (int)biomeSize.Y + 10);
Rectangle biomeGlow = biomeRect;
biomeGlow.Inflate(2, 2);
spriteBatch.Draw(pixel, biomeGlow, biome.PrimaryColor * ((0.25f + 0.2f * pulse) * fade));
spriteBatch.Draw(pixel, biomeRect, Color.Lerp(biome.SecondaryColor, Color.Black, 0.3f) * (0.9f * fade));
DrawFrame(spriteBatch, biomeRect, 1, biome.PrimaryColor * (0.85f * fade));
spriteBatch.DrawString(font, biomeLabel, new Vector2(biomeRect.X + 10, biomeRect.Y + 5), Color.Lerp(biome.PrimaryColor, Color.White, 0.4f) * fade, 0f, Vector2.Zero, 0.66f, SpriteEffects.None, 0f);
}
// The list uses the cached core-plus-special order. Each row is drawn as core or special based on
// IsSpecial, so a special row gets no drag source.
List<Upgrade> upgrades = GetSortedUpgrades(caster.GetHeroClass());
int slotSize = 54;
int slotGap = 12;
int slotsY = right.Bottom - 12 - slotSize;
int listTop = right.Y + 72;
int listBottom = slotsY - 36;
int rowGap = 6;
int rowHeight = 44;
// The list area spans from 72 px below the column top to 36 px above the hotbar, and is never
// shorter than one row.
scrollArea = new Rectangle(right.X + 16, listTop, right.Width - 32, Math.Max(rowHeight, listBottom - listTop));
// Rows are 44 px with 6 px gaps, a 50 px pitch. The extra gap in the numerator lets the last row
// fit without a trailing gap. For example, a 320 px area gives (320 + 6) / 50 = 6 visible rows.
int visibleRows = Math.Max(1, (scrollArea.Height + rowGap) / (rowHeight + rowGap));
scrollItemCount = upgrades.Count;
scrollVisibleCount = visibleRows;
int maxScroll = Math.Max(0, upgrades.Count - visibleRows);
// The offset is clamped again here because the list length or area can change between frames. This
// keeps the loop below inside the list.
scrollOffset = Math.Clamp(scrollOffset, 0, maxScroll);
bool scrollable = maxScroll > 0;
int listRowWidth = scrollArea.Width - (scrollable ? 16 : 0);
for (int i = 0; i < visibleRows && scrollOffset + i < upgrades.Count; i++)
{
Upgrade upgrade = upgrades[scrollOffset + i];
DrawCompactUpgradeRow(spriteBatch, new Rectangle(scrollArea.X, listTop + i * (rowHeight + rowGap), listRowWidth, rowHeight), upgrade, caster, classColor, pulse, !upgrade.IsSpecial);
}
// When scrollable, rows shrink by 16 px to make room for an 8 px track at the right edge. Dividing
// by maxScroll below is safe only because this branch requires maxScroll > 0.
if (scrollable)
{
Rectangle track = new Rectangle(scrollArea.Right - 10, listTop, 8, visibleRows * (rowHeight + rowGap) - rowGap);
spriteBatch.Draw(pixel, track, deepColor * (0.5f * fade));
DrawFrame(spriteBatch, track, 1, classColor * (0.35f * fade));
// Example: 12 upgrades with 6 visible give a 294 px track (6*50 - 6) and a 147 px thumb. With
// maxScroll 6 and offset 3, the thumb starts (294 - 147) * 3 / 6 = 73 px down.
int thumbHeight = Math.Max(18, track.Height * visibleRows / upgrades.Count);
int thumbY = track.Y + (track.Height - thumbHeight) * scrollOffset / maxScroll;
spriteBatch.Draw(pixel, new Rectangle(track.X + 1, thumbY, track.Width - 2, thumbHeight), classColor * (0.8f * fade));
bool listHovered = scrollArea.Contains(mouse.Position);
// Counts of hidden rows above and below are shown beneath the track, each only when rows are
// hidden in that direction.
if (scrollOffset > 0)
{
spriteBatch.DrawString(font, StringTable.aYY() + scrollOffset + StringTable.aYy(), new Vector2(scrollArea.X, track.Bottom + 4), classColor * ((listHovered ? 0.9f : 0.6f) * fade), 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
}
if (scrollOffset < maxScroll)
{
spriteBatch.DrawString(font, StringTable.aYZ() + (maxScroll - scrollOffset) + StringTable.aYz(), new Vector2(scrollArea.Right - 150, track.Bottom + 4), classColor * ((listHovered ? 0.9f : 0.6f) * fade), 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
}
}
// Four 54 px slots with 12 px gaps take 252 px and are centered at the bottom of the right column.
int slotsWidth = 4 * slotSize + 3 * slotGap;
int slotsX = right.X + (right.Width - slotsWidth) / 2;
string slotsTitle = StringTable.ayA();
Vector2 slotsTitleSize = font.MeasureString(slotsTitle) * 0.72f;
spriteBatch.DrawString(font, slotsTitle, new Vector2(right.X + (right.Width - slotsTitleSize.X) / 2f, slotsY - 22), highlightColor * (0.7f * fade), 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
for (int i = 0; i < 4; i++)
{
Rectangle slot = new Rectangle(slotsX + i * (slotSize + slotGap), slotsY, slotSize, slotSize);
slotBounds.Add(slot);
bool dropTarget = draggedUpgrade != null && slot.Contains(mouse.Position);
// The fourth slot always gets a pulsing gold glow and a gold frame. While a drag is active, every
// slot frame brightens with the pulse, and the slot under the cursor is framed thicker in gold.
bool lastSlot = i == 3;
Color goldTint = new Color(255, 205, 90);
if (lastSlot)
{
Rectangle glow = slot;
glow.Inflate(3, 3);
spriteBatch.Draw(pixel, glow, goldTint * ((0.18f + 0.12f * pulse) * fade));
}
spriteBatch.Draw(pixel, slot, new Color(11, 16, 30) * (0.9f * fade));
DrawFrame(spriteBatch, slot, dropTarget ? 2 : 1, (dropTarget ? Color.Gold : lastSlot ? goldTint : classColor) * ((dropTarget ? 1f : 0.55f + (draggedUpgrade != null ? 0.35f * pulse : 0f)) * fade));
string slotted = caster.AbilityKeys[i];
if (slotted != null && GameSession.GetInstance().textures.GetTextureLookup().TryGetValue(slotted, out Texture2D icon) && icon != null)
{
spriteBatch.Draw(icon, new Rectangle(slot.X + 4, slot.Y + 4, slot.Width - 8, slot.Height - 8), Color.White * fade);
}
spriteBatch.DrawString(font, NumberLabel(i + 1), new Vector2(slot.X + 4, slot.Y + 1), Color.White * (0.7f * fade), 0f, Vector2.Zero, 0.65f, SpriteEffects.None, 0f);
}
// The tooltip is drawn after the list and slots so it overlays them. It uses the upgradeRows just
// refilled this frame.
DrawUpgradeTooltip(spriteBatch, mouse, caster);
}

/// <summary>
/// Draws one compact dashboard row and registers it in upgradeRows for tooltips. Owned core rows
/// are also registered as drag sources, and an affordable rank step adds a rank-up button. Unowned
/// rows show their required level, with the next one to unlock highlighted in gold.
/// </summary>
private void DrawCompactUpgradeRow(SpriteBatch spriteBatch, Rectangle row, Upgrade upgrade, Caster caster, Color classColor, float pulse, bool isCore)
{
MouseState mouse = ScaledMouse.GetScaledState();
bool owned = caster.HasTalent(upgrade.Name);
bool equippedInSlot = isCore & owned && caster.IsInHotbar(upgrade.Name);
bool hovered = row.Contains(mouse.Position);
// nextUnlock marks rows whose level equals the lowest level still above the caster's among unowned
// upgrades. Only upcoming rows at that level pulse gold.
bool nextUnlock = !owned && upgrade.Level == NextUnlockLevel(caster);
upgradeRows.Add((row, upgrade));
Color fill = owned ? Color.Lerp(panelColor, classColor, hovered ? 0.26f : 0.18f) : nextUnlock ? Color.Lerp(panelColor, new Color(255, 205, 90), hovered ? 0.18f : 0.1f) : panelColor * 0.7f;
spriteBatch.Draw(pixel, row, fill * fade);
Color border = owned ? classColor : nextUnlock ? new Color(255, 205, 90) * (0.6f + 0.3f * pulse) : accentColor * 0.35f;
DrawFrame(spriteBatch, row, hovered ? 2 : 1, border * ((hovered ? 1f : 0.6f) * fade));
int iconSize = row.Height - 10;
Rectangle iconRect = new Rectangle(row.X + 5, row.Y + 5, iconSize, iconSize);
spriteBatch.Draw(pixel, iconRect, deepColor * (0.6f * fade));
DrawFrame(spriteBatch, iconRect, 1, border * (0.7f * fade));
if (GameSession.GetInstance().textures.GetTextureLookup().TryGetValue(upgrade.Name, out Texture2D icon) && icon != null)
{
spriteBatch.Draw(icon, iconRect, Color.White * ((owned ? 1f : 0.4f) * fade));
}
int textX = iconRect.Right + 8;
spriteBatch.DrawString(font, upgrade.Description, new Vector2(textX, row.Y + 5), (owned ? classColor : Color.White) * fade, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
spriteBatch.DrawString(font, GetTooltip(upgrade).Subtitle, new Vector2(textX, row.Y + 25), Color.LightGray * (0.7f * fade), 0f, Vector2.Zero, 0.55f, SpriteEffects.None, 0f);
Rectangle badge = new Rectangle(row.Right - 82, row.Y + (row.Height - 20) / 2, 76, 20);
if (owned)
{
Color badgeColor = equippedInSlot ? Color.Gold : isCore ? new Color(90, 200, 110) : classColor;
spriteBatch.Draw(pixel, badge, badgeColor * (0.22f * fade));
DrawFrame(spriteBatch, badge, 1, badgeColor * (0.75f * fade));
DrawCenteredText(spriteBatch, equippedInSlot ? StringTable.aYs() : isCore ? StringTable.aYS() : StringTable.aya(), badge, equippedInSlot ? Color.Gold : isCore ? Color.LightGreen : Color.Lerp(classColor, Color.White, 0.4f), 0.68f);
if (isCore)
{
dragSources.Add((row, upgrade));
}
// Ranks run from 0 to 10. The cost of the next step is Upgrade.StepsForLevel(rank + 1), paid from
// GetExperience(). At rank 10 no button or cost is shown, only the maxed label in gold. This
// branch runs for special upgrades as well.
int rank = caster.GetAbilityRank(upgrade.Name);
bool maxed = rank >= 10;
int rankCost = maxed ? 0 : Upgrade.StepsForLevel(rank + 1);
bool canRankUp = !maxed && !(caster.GetExperience() < rankCost);
Rectangle rankButton = new Rectangle(badge.X - 34, row.Y + (row.Height - 24) / 2, 24, 24);
string rankLabel = RankLabel(rank);
Vector2 rankSize = font.MeasureString(rankLabel) * 0.62f;
Color rankColor = maxed ? Color.Gold : rank > 0 ? Color.Lerp(classColor, Color.White, 0.5f) : Color.LightGray * 0.8f;
spriteBatch.DrawString(font, rankLabel, new Vector2(rankButton.X - 8 - rankSize.X, row.Y + (row.Height - rankSize.Y) / 2f), rankColor * fade, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
if (!maxed)
{
bool rankHovered = rankButton.Contains(mouse.Position);
if (canRankUp)
{
Color glowColor = new Color(110, 240, 130);
float beat = 0.5f + 0.5f * MathF.Sin(elapsed * 5f);
// Three halo rectangles are drawn from the largest to the smallest. Their alpha stacks toward the
// button, and their size breathes by up to 2 px with beat.
for (int ring = 3; ring >= 1; ring--)
{
Rectangle halo = rankButton;
halo.Inflate(ring * 3 + (int)(2f * beat), ring * 3 + (int)(2f * beat));
spriteBatch.Draw(pixel, halo, glowColor * ((0.1f + 0.12f * beat) * fade));
}
spriteBatch.Draw(pixel, rankButton, new Color(60, 170, 85) * ((rankHovered ? 0.95f : 0.65f + 0.3f * beat) * fade));
DrawFrame(spriteBatch, rankButton, rankHovered ? 2 : 1, Color.Lerp(glowColor, Color.White, rankHovered ? 0.8f : 0.35f + 0.35f * beat) * fade);
spriteBatch.Draw(pixel, new Rectangle(rankButton.X + 2, rankButton.Y + 2, rankButton.Width - 4, 2), Color.White * ((0.25f + 0.25f * beat) * fade));
DrawCenteredText(spriteBatch, StringTable.bm(), rankButton, Color.White, 1.05f);
// A rank-up button is registered only when the step can be paid, so Update never calls
// TryRankUpAbility from a grayed button.
rankUpButtons.Add((rankButton, upgrade));
}
else
{
// An unaffordable step shows its cost in gray through NumberLabel. Costs above 12 therefore show
// as plain digits.
spriteBatch.Draw(pixel, rankButton, new Color(40, 50, 70) * (0.6f * fade));
DrawFrame(spriteBatch, rankButton, 1, accentColor * (0.35f * fade));
DrawCenteredText(spriteBatch, NumberLabel(rankCost), rankButton, Color.Gray, 0.7f);
}
}
}
else
{
Color labelColor = nextUnlock ? new Color(255, 205, 90) : new Color(220, 130, 120);
spriteBatch.Draw(pixel, badge, (nextUnlock ? new Color(90, 70, 25) : new Color(60, 30, 30)) * (0.4f * fade));
DrawFrame(spriteBatch, badge, 1, labelColor * ((nextUnlock ? 0.5f + 0.4f * pulse : 0.6f) * fade));
DrawCenteredText(spriteBatch, RequiredLevelLabel(upgrade.Level), badge, labelColor, 0.64f);
}
}

/// <summary>
/// Memoizes the "required level" caption per level. It uses the same prefix as the overview level
/// text.
/// </summary>
private static string RequiredLevelLabel(int level)
{
if (!RequiredLevelLabels.TryGetValue(level, out string text))
{
text = StringTable.aYh() + level;
RequiredLevelLabels[level] = text;
}
return text;
}

/// <summary>
/// Entries 0 through 9 combine a prefix, the rank, a separator and the literal 10. Entry 10 is a
/// separate maxed caption.
/// </summary>
private static string[] BuildRankLabels()
{
string[] labels = new string[11];
for (int i = 0; i <= 10; i++)
{
labels[i] = i < 10 ? StringTable.ayB() + i + StringTable.cp() + 10 : StringTable.ayb();
}
return labels;
}

/// <summary>
/// The rank is clamped to 0..10, so out-of-range values from GetAbilityRank show the nearest end
/// label instead of throwing.
/// </summary>
private static string RankLabel(int rank)
{
return RankLabels[Math.Clamp(rank, 0, 10)];
}

/// <summary>
/// Finds the smallest Level among unowned upgrades strictly above the caster's level. For example,
/// at level 7 with unowned levels 5, 10 and 15, it returns 10. Upgrades already within reach are
/// excluded. It returns int.MaxValue when none remain.
/// </summary>
private int NextUnlockLevel(Caster caster)
{
int next = int.MaxValue;
foreach (Upgrade upgrade in GetSortedUpgrades(caster.GetHeroClass()))
{
if (!caster.HasTalent(upgrade.Name) && upgrade.Level > caster.GetLevel2() && upgrade.Level < next)
{
next = upgrade.Level;
}
}
return next;
}

/// <summary>
/// Paints the current biome behind the dashboard. The layers are a vertical gradient, 90 drifting
/// twinkling stars, four faint halos and an animated sprite from the biome's sheet. With no biome
/// it draws nothing. With no sheet it stops after the stars and halos. The sprite needs the batch
/// to be restarted.
/// </summary>
private void DrawBiomeBackdrop(SpriteBatch spriteBatch, Rectangle panel)
{
Modifiers biome = BiomeData.CurrentBiome;
if (biome == null)
{
return;
}
Rectangle area = new Rectangle(panel.X + 2, panel.Y + 82, panel.Width - 4, panel.Height - 84);
LootPicker.DrawVerticalGradient(spriteBatch, pixel, area, Color.Lerp(backgroundColor, biome.SecondaryColor, 0.7f), Color.Lerp(backgroundColor, biome.SecondaryColor, 0.25f), 0.95f * fade);
for (int i = 0; i < 90; i++)
{
// Multiplying the star index by a fixed odd constant spreads its bits. Each star therefore gets
// stable pseudo-random values that repeat every frame without any stored state.
uint hash = (uint)(i * 2654435761L);
// Bits 8-23 give the starting x and bits 24-31 the y, each as a fraction of the area. Bits 0-7 set
// a drift speed of 0.006 to 0.018 area widths per second.
float startX = (hash >> 8 & 65535u) / 65535f;
float starY = (hash >> 24 & 255u) / 255f;
float speed = 0.006f + 0.012f * ((hash & 255u) / 255f);
// x wraps with % 1f, so stars that drift past the right edge reappear at the left.
float starX = (startX + elapsed * speed) % 1f;
float twinkle = 0.35f + 0.65f * (0.5f + 0.5f * MathF.Sin(elapsed * (1.5f + (hash & 7u) * 0.4f) + i));
// Stars whose bits 8-9 are both clear (mask 768) are 2 px; the rest are 1 px. Stars whose bits
// 12-13 are clear (mask 12288) are tinted toward the biome color.
int starSize = (hash & 768u) == 0u ? 2 : 1;
Color starColor = (hash & 12288u) == 0u ? Color.Lerp(biome.PrimaryColor, Color.White, 0.5f) : Color.White;
spriteBatch.Draw(pixel, new Rectangle(area.X + (int)(starX * area.Width), area.Y + (int)(starY * area.Height), starSize, starSize), starColor * (0.35f * twinkle * fade));
}
Texture2D[] sheets = GameSession.GetInstance().textures.IconFrames;
// The sheet is picked by using biome.Behavior as an index into IconFrames. A missing array, an
// out-of-range index or a null entry all skip the sprite.
Texture2D sheet = sheets != null && (int)biome.Behavior >= 0 && (int)biome.Behavior < sheets.Length ? sheets[(int)biome.Behavior] : null;
if (sheet == null)
{
return;
}
// The sprite is sized from the area height minus 40, kept between 200 and 640 px.
int drawSize = Math.Clamp(area.Height - 40, 200, 640);
Vector2 center = new Vector2(panel.Center.X, area.Y + area.Height / 2f);
float breath = 0.5f + 0.5f * MathF.Sin(elapsed * 0.9f);
for (int ring = 4; ring >= 1; ring--)
{
int radius = (int)(drawSize * (0.52f + 0.07f * ring + 0.02f * breath));
spriteBatch.Draw(pixel, new Rectangle((int)center.X - radius, (int)center.Y - radius, radius * 2, radius * 2), biome.PrimaryColor * (0.025f * fade));
}
(int frameSize, int frameCount) = ArtCatalog.GetStripLayout(sheet);
// The sprite plays at 18 frames per second, looped by frameCount. Frames are read from a grid 10
// columns wide: frame 23 is at column 3, row 2.
int frame = (int)(elapsed * 18f) % frameCount;
Rectangle source = new Rectangle(frame % 10 * frameSize, frame / 10 * frameSize, frameSize, frameSize);
// The batch is ended and restarted with PointClamp, a sampler that does not smooth the sprite, and
// then restarted again. The caller's batch must already be active, and afterwards it is active
// with the default blend and sampler states and the UI scale matrix.
spriteBatch.End();
spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, GameSession.GetUiScaleMatrix());
spriteBatch.Draw(sheet, center, source, Color.White * (0.55f * fade), 0f, new Vector2(frameSize / 2f), (float)drawSize / (float)frameSize, SpriteEffects.None, 0f);
spriteBatch.End();
spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GameSession.GetUiScaleMatrix());
}

/// <summary>
/// Finds the first compact row under the cursor and draws a tooltip box for it. The box shows the
/// description, subtitle, details, the required level if unowned, rank, scaling and next-rank lines
/// if owned, and biome lines for core upgrades. It sizes the box from measured text and keeps it on
/// screen.
/// </summary>
private void DrawUpgradeTooltip(SpriteBatch spriteBatch, MouseState mouse, Caster caster)
{
foreach (var (rect, upgrade) in upgradeRows)
{
if (!rect.Contains(mouse.Position))
{
continue;
}
ItemTooltip tooltip = GetTooltip(upgrade);
bool owned = caster.HasTalent(upgrade.Name);
string requirement = owned ? null : StringTable.ayC() + upgrade.Level;
string rankLine = null;
string summary = null;
string scalingLine = null;
string nextRankLine = null;
if (owned)
{
int rank = caster.GetAbilityRank(upgrade.Name);
rankLine = RankLabel(rank);
summary = upgrade.Summary;
if (rank > 0)
{
if (upgrade.IsSpecial)
{
// Special upgrades show a flat 10% per rank. For example, rank 3 shows (1 + 0.3) * 100 = 130.
scalingLine = StringTable.ayc() + ((1f + 0.1f * rank) * 100f).ToString(StringTable.DS()) + StringTable.ayD();
}
else
{
// Core upgrades compare a copy at the current rank with the base. Damage, range and duration are
// shown as percentages of the base, followed by the ranked cooldown. Base damage is floored at
// 0.0001 before dividing, and range or duration parts are left out when their base is not
// positive.
Upgrade ranked = upgrade.WithLevel(rank);
string damagePart = StringTable.ayc() + (ranked.Damage / Math.Max(0.0001f, upgrade.Damage) * 100f).ToString(StringTable.DS()) + StringTable.QL();
string rangePart = !(upgrade.Range > 0f) ? StringTable.t() : StringTable.r() + (ranked.Range / upgrade.Range * 100f).ToString(StringTable.DS()) + StringTable.Ql();
string durationPart = !(upgrade.Duration > 0f) ? StringTable.t() : StringTable.r() + (ranked.Duration / upgrade.Duration * 100f).ToString(StringTable.DS()) + StringTable.QM();
scalingLine = damagePart + rangePart + durationPart + StringTable.r() + ranked.Cooldown.ToString(StringTable.DQ()) + StringTable.axV();
// When base damage is zero or negative, one table substring in the scaling line is replaced by
// another.
if (upgrade.Damage <= 0f)
{
scalingLine = scalingLine.Replace(StringTable.ayd(), StringTable.ayc());
}
}
}
// Below rank 10, this line names the cost of the next step. A plural suffix is added when that
// cost is greater than 1.
nextRankLine = rank < 10 ? StringTable.ayE() + Upgrade.StepsForLevel(rank + 1) + StringTable.aye() + (Upgrade.StepsForLevel(rank + 1) > 1 ? StringTable.Is() : StringTable.t()) : null;
}
Modifiers biome = BiomeData.CurrentBiome;
// Biome lines are added only for core upgrades, and only when a current biome has at least one
// line.
bool showBiome = biome != null && !upgrade.IsSpecial && biome.Lines.Length != 0;
string biomeTitle = showBiome ? biome.DisplayName + StringTable.agQ() + biome.Prefix : null;
// The box width is the widest line measured at the scale it will be drawn with, plus 28 px of
// padding.
float width = font.MeasureString(upgrade.Description).X * 0.85f;
width = Math.Max(width, font.MeasureString(tooltip.Subtitle).X * 0.7f);
foreach (string line in tooltip.DetailLines)
{
width = Math.Max(width, font.MeasureString(line).X * 0.72f);
}
if (requirement != null)
{
width = Math.Max(width, font.MeasureString(requirement).X * 0.7f);
}
int extraLines = 0;
if (rankLine != null)
{
width = Math.Max(width, font.MeasureString(rankLine + StringTable.Ct() + summary).X * 0.68f);
extraLines++;
}
if (scalingLine != null)
{
width = Math.Max(width, font.MeasureString(scalingLine).X * 0.68f);
extraLines++;
}
if (nextRankLine != null)
{
width = Math.Max(width, font.MeasureString(nextRankLine).X * 0.68f);
extraLines++;
}
if (showBiome)
{
width = Math.Max(width, font.MeasureString(biomeTitle).X * 0.7f);
foreach (string line in biome.Lines)
{
width = Math.Max(width, font.MeasureString(line).X * 0.72f);
}
}
int boxWidth = (int)width + 28;
// The height adds up the same steps the drawing code advances by: a fixed 54 px for the header
// lines and margins, one scaled line height per detail line, 26 px for the requirement, a 14 px
// margin, 10 + 19 px per extra line, and the biome block if shown. Changing one side without the
// other clips or pads the box.
int boxHeight = 54 + tooltip.DetailLines.Length * (int)(font.LineSpacing * 0.72f) + (requirement != null ? 26 : 0) + 14 + (extraLines > 0 ? 10 + extraLines * 19 : 0) + (showBiome ? 44 + biome.Lines.Length * (int)(font.LineSpacing * 0.72f) + 6 : 0);
Viewport viewport = GameSession.GetScreenViewport();
// The box sits 22 px below and right of the cursor but is pulled back so it ends at least 8 px
// inside the viewport's right and bottom edges.
int boxX = Math.Min(mouse.Position.X + 22, viewport.Width - boxWidth - 8);
int boxY = Math.Min(mouse.Position.Y + 22, viewport.Height - boxHeight - 8);
Rectangle box = new Rectangle(boxX, boxY, boxWidth, boxHeight);
Color classColor = GetClassColor(caster.GetHeroClass());
Rectangle glow = box;
glow.Inflate(3, 3);
spriteBatch.Draw(pixel, glow, classColor * (0.35f * fade));
spriteBatch.Draw(pixel, box, new Color(10, 14, 26) * (0.97f * fade));
DrawFrame(spriteBatch, box, 1, classColor * (0.8f * fade));
float y = box.Y + 10;
spriteBatch.DrawString(font, upgrade.Description, new Vector2(box.X + 14, y), classColor * fade, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
y += 24f;
spriteBatch.DrawString(font, tooltip.Subtitle, new Vector2(box.X + 14, y), Color.LightGray * (0.75f * fade), 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
y += 20f;
foreach (string line in tooltip.DetailLines)
{
spriteBatch.DrawString(font, line, new Vector2(box.X + 14, y), Color.LightGray * (0.9f * fade), 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
y += font.LineSpacing * 0.72f;
}
if (requirement != null)
{
y += 4f;
spriteBatch.DrawString(font, requirement, new Vector2(box.X + 14, y), new Color(255, 215, 130) * (0.95f * fade), 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
y += 22f;
}
if (extraLines > 0)
{
y += 6f;
spriteBatch.Draw(pixel, new Rectangle(box.X + 12, (int)y, box.Width - 24, 1), classColor * (0.4f * fade));
y += 4f;
Color rankColor = new Color(170, 215, 255);
spriteBatch.DrawString(font, rankLine + StringTable.Ct() + summary, new Vector2(box.X + 14, y), rankColor * fade, 0f, Vector2.Zero, 0.68f, SpriteEffects.None, 0f);
y += 19f;
if (scalingLine != null)
{
spriteBatch.DrawString(font, scalingLine, new Vector2(box.X + 14, y), Color.Lerp(classColor, Color.White, 0.5f) * fade, 0f, Vector2.Zero, 0.68f, SpriteEffects.None, 0f);
y += 19f;
}
if (nextRankLine != null)
{
spriteBatch.DrawString(font, nextRankLine, new Vector2(box.X + 14, y), new Color(140, 235, 160) * (0.95f * fade), 0f, Vector2.Zero, 0.68f, SpriteEffects.None, 0f);
y += 19f;
}
}
if (showBiome)
{
y += 10f;
spriteBatch.Draw(pixel, new Rectangle(box.X + 12, (int)y, box.Width - 24, 1), biome.PrimaryColor * (0.5f * fade));
y += 10f;
spriteBatch.DrawString(font, biomeTitle, new Vector2(box.X + 14, y), Color.Lerp(biome.PrimaryColor, Color.White, 0.3f) * fade, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
y += 24f;
foreach (string line in biome.Lines)
{
spriteBatch.DrawString(font, line, new Vector2(box.X + 14, y), Color.Lerp(biome.PrimaryColor, Color.White, 0.55f) * (0.92f * fade), 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
y += font.LineSpacing * 0.72f;
}
}
// Only one tooltip is drawn per frame, even if rows overlapped.
return;
}
}

/// <summary>
/// Two effects run around the panel border. Two sparks chase each other half a lap apart, each with
/// a fading 14-dot trail. Up to three jagged bolts fade in and out along the edges. Everything is
/// derived from time, with no stored state.
/// </summary>
private void DrawBorderSparks(SpriteBatch spriteBatch, Rectangle bounds, Color tint, float time, float alpha)
{
float perimeter = 2f * (bounds.Width + bounds.Height);
for (int spark = 0; spark < 2; spark++)
{
// The spark head advances 220 px per second along the perimeter. For a 1280x760 panel (perimeter
// 4080), a lap takes about 18.5 s.
float head = (time * 220f / perimeter + spark * 0.5f) % 1f;
for (int i = 0; i < 14; i++)
{
// Trail dots sit 16 px apart behind the head. The double modulo keeps t in [0,1) even when the
// subtraction goes negative.
float t = ((head - i * 16f / perimeter) % 1f + 1f) % 1f;
Vector2 position = PointOnPerimeter(bounds, t);
float falloff = 1f - i / 14f;
// The head dot is 5 px and white. Trail dots go from 4 px down to a minimum of 2 px. The squared
// falloff fades the tail quickly.
int size = i == 0 ? 5 : Math.Max(2, 4 - i / 5);
Color color = i == 0 ? Color.White : Color.Lerp(tint, Color.White, 0.25f);
spriteBatch.Draw(pixel, new Rectangle((int)position.X - size / 2, (int)position.Y - size / 2, size, size), color * (falloff * falloff * 0.85f * alpha));
}
}
for (int bolt = 0; bolt < 3; bolt++)
{
float phase = time / 1.1f + bolt * 0.37f;
int cycle = (int)phase;
// Each bolt lives for 1.1 s. Its strength is sin squared over that cycle, zero at both ends, and
// the dimmest frames below 0.05 are skipped.
float strength = MathF.Sin((phase - cycle) * 3.1415927f);
strength *= strength;
if (strength < 0.05f)
{
continue;
}
// The seed changes with each cycle, so each appearance of a bolt picks a new start point (bits
// 4-13) and a length of 90 to 217 px (bits 14-20).
int seed = Hash(bolt * 131 + cycle * 7919 + 17);
float start = (seed >> 4 & 1023) / 1023f;
float length = (90f + (seed >> 14 & 127)) / perimeter;
float flicker = 0.75f + 0.25f * MathF.Sin(time * 43f + bolt * 9f);
Vector2 previous = default(Vector2);
for (int step = 0; step <= 18; step++)
{
float t = step / 18f;
Vector2 basePoint = PointOnPerimeter(bounds, (start + length * t) % 1f);
float envelope = MathF.Sin(t * 3.1415927f);
// Two sine waves give the jag. The envelope pins both ends to the border, and the offset pushes
// the middle inward along the nearest edge's normal.
float offset = MathF.Sin(t * 21f + seed + time * 14f) * 6f + MathF.Sin(t * 47f - seed * 0.7f + time * 23f) * 3f;
Vector2 point = basePoint + InwardNormal(bounds, basePoint) * (offset * envelope * strength);
if (step > 0)
{
DrawGlowLine(spriteBatch, previous, point, tint, strength * flicker * alpha);
}
previous = point;
}
}
}

/// <summary>
/// Mixes the bits with three shift-and-xor steps. The final mask clears the sign bit, so the result
/// is never negative, and the bit-field reads above yield non-negative fractions.
/// </summary>
private static int Hash(int value)
{
value ^= value << 13;
value ^= value >> 17;
value ^= value << 5;
return value & int.MaxValue;
}

/// <summary>
/// Maps t in [0,1) to a point on the border, clockwise from the top-left: the top edge, the right
/// edge, the bottom from right to left, then the left from bottom to top. Example: for a 100x50
/// rectangle, t = 0.5 is 150 px along, which is the bottom-right corner.
/// </summary>
private static Vector2 PointOnPerimeter(Rectangle bounds, float t)
{
float perimeter = 2f * (bounds.Width + bounds.Height);
float distance = t * perimeter;
if (distance < bounds.Width)
{
return new Vector2(bounds.X + distance, bounds.Y);
}
distance -= bounds.Width;
if (distance < bounds.Height)
{
return new Vector2(bounds.Right, bounds.Y + distance);
}
distance -= bounds.Height;
if (distance < bounds.Width)
{
return new Vector2(bounds.Right - distance, bounds.Bottom);
}
distance -= bounds.Width;
return new Vector2(bounds.X, bounds.Bottom - distance);
}

/// <summary>
/// Returns the unit vector pointing into the rectangle from its nearest edge. Ties resolve in the
/// order left, right, top, bottom, so a corner point counts as being on the left or right edge.
/// </summary>
private static Vector2 InwardNormal(Rectangle bounds, Vector2 point)
{
float toLeft = point.X - bounds.X;
float toRight = bounds.Right - point.X;
float toTop = point.Y - bounds.Y;
float toBottom = bounds.Bottom - point.Y;
float nearest = Math.Min(Math.Min(toLeft, toRight), Math.Min(toTop, toBottom));
if (nearest == toLeft)
{
return new Vector2(1f, 0f);
}
if (nearest == toRight)
{
return new Vector2(-1f, 0f);
}
if (nearest == toTop)
{
return new Vector2(0f, 1f);
}
return new Vector2(0f, -1f);
}

/// <summary>
/// Draws a segment as three stretched copies of the pixel, 5, 2 and 1 px thick, each brighter than
/// the last. The origin (0, 0.5) centers each one on the line. Segments shorter than 0.4 px are
/// skipped.
/// </summary>
private void DrawGlowLine(SpriteBatch spriteBatch, Vector2 from, Vector2 to, Color color, float alpha)
{
Vector2 delta = to - from;
float length = delta.Length();
if (length < 0.4f)
{
return;
}
float angle = MathF.Atan2(delta.Y, delta.X);
spriteBatch.Draw(pixel, from, null, color * (0.16f * alpha), angle, new Vector2(0f, 0.5f), new Vector2(length, 5f), SpriteEffects.None, 0f);
spriteBatch.Draw(pixel, from, null, color * (0.55f * alpha), angle, new Vector2(0f, 0.5f), new Vector2(length, 2f), SpriteEffects.None, 0f);
spriteBatch.Draw(pixel, from, null, Color.Lerp(color, Color.White, 0.75f) * (0.85f * alpha), angle, new Vector2(0f, 0.5f), new Vector2(length, 1f), SpriteEffects.None, 0f);
}

/// <summary>
/// Draws the player's items on the left and the caster's equipped items on the right, with a stat
/// block below the equipped grid and a back button. It refills inventoryCells and equippedCells,
/// then draws the hover tooltip or comparison.
/// </summary>
private void DrawInventory(SpriteBatch spriteBatch, Rectangle panel, Caster caster)
{
inventoryCells.Clear();
equippedCells.Clear();
MouseState mouse = ScaledMouse.GetScaledState();
string hint = StringTable.ayF();
Vector2 hintSize = font.MeasureString(hint) * 0.85f;
spriteBatch.DrawString(font, hint, new Vector2(panel.X + (panel.Width - hintSize.X) / 2f, panel.Y + 92), Color.LightGray * (0.85f * fade), 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
int columnWidth = (panel.Width - 60 - 24) / 2;
int leftX = panel.X + 30;
int rightX = leftX + columnWidth + 24;
int gridTop = panel.Y + 140;
DrawSectionHeader(spriteBatch, StringTable.ayf(), leftX, gridTop - 26, columnWidth);
int cellSize = 64;
int cellGap = 10;
// Example: a 598 px column with 64 px cells and 10 px gaps fits (598 + 10) / 74 = 8 columns.
// Max(1, ...) keeps at least one column in a very narrow panel.
int columns = Math.Max(1, (columnWidth + cellGap) / (cellSize + cellGap));
List<IItem> items = GameSession.GetInstance().LocalPlayer.Items;
for (int i = 0; i < items.Count; i++)
{
int column = i % columns;
int row = i / columns;
Rectangle cell = new Rectangle(leftX + column * (cellSize + cellGap), gridTop + row * (cellSize + cellGap), cellSize, cellSize);
// Drawing stops at the first cell that would cross 60 px above the panel bottom. Items past that
// point are neither drawn nor clickable.
if (cell.Bottom > panel.Bottom - 60)
{
break;
}
bool hovered = cell.Contains(mouse.Position);
ItemDefinition item = items[i] as ItemDefinition;
spriteBatch.Draw(pixel, cell, panelColor * (0.9f * fade));
Color rarityColor = item != null ? GetRarityColor(item.Rarity) : accentColor * 0.5f;
DrawFrame(spriteBatch, cell, hovered ? 2 : 1, (hovered ? Color.Lerp(rarityColor, Color.White, 0.45f) : rarityColor * 0.85f) * fade);
Texture2D icon = items[i]?.Icon;
if (icon != null)
{
spriteBatch.Draw(icon, new Rectangle(cell.X + 4, cell.Y + 4, cell.Width - 8, cell.Height - 8), Color.White * fade);
}
// Only entries that are ItemDefinition become clickable. Other IItem entries are drawn with a
// neutral frame but cannot be equipped from here.
if (item != null)
{
inventoryCells.Add((cell, item, i));
}
}
if (items.Count == 0)
{
spriteBatch.DrawString(font, StringTable.ayG(), new Vector2(leftX, gridTop), Color.Gray * (0.7f * fade), 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
}
int equipped = caster.Abilities.Count;
if (stashText == null || stashCount != equipped)
{
stashText = StringTable.aXO() + equipped + StringTable.cp() + caster.GetInventoryCapacity() + StringTable.cd();
stashCount = equipped;
}
DrawSectionHeader(spriteBatch, stashText, rightX, gridTop - 26, columnWidth);
int equipColumns = 3;
// The equipped grid has one cell per unit of capacity, three per row. Cells beyond the equipped
// count stay empty.
for (int i = 0; i < caster.GetInventoryCapacity(); i++)
{
int column = i % equipColumns;
int row = i / equipColumns;
Rectangle cell = new Rectangle(rightX + column * (cellSize + cellGap), gridTop + row * (cellSize + cellGap), cellSize, cellSize);
bool hovered = cell.Contains(mouse.Position);
spriteBatch.Draw(pixel, cell, panelColor * (0.9f * fade));
ItemDefinition item = i < caster.Abilities.Count ? caster.Abilities[i] : null;
Color rarityColor = item != null ? GetRarityColor(item.Rarity) : accentColor * 0.5f;
DrawFrame(spriteBatch, cell, hovered ? 2 : 1, (hovered ? Color.Lerp(rarityColor, Color.White, 0.45f) : rarityColor * 0.85f) * fade);
if (i < caster.Abilities.Count)
{
ItemDefinition equippedItem = caster.Abilities[i];
if (equippedItem.Icon != null)
{
spriteBatch.Draw(equippedItem.Icon, new Rectangle(cell.X + 4, cell.Y + 4, cell.Width - 8, cell.Height - 8), Color.White * fade);
}
if (equippedItem.HasModel)
{
spriteBatch.DrawString(font, StringTable.DT(), new Vector2(cell.X + 4, cell.Y + 2), Color.Gold * fade, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
}
equippedCells.Add((cell, equippedItem));
}
}
// Rounds up to whole rows: a capacity of 7 gives (7 + 2) / 3 = 3 rows. This places the stats
// header below the last row.
int equipRows = (caster.GetInventoryCapacity() + equipColumns - 1) / equipColumns;
int statsHeaderY = gridTop + equipRows * (cellSize + cellGap) + 16;
DrawSectionHeader(spriteBatch, StringTable.ayg(), rightX, statsHeaderY, columnWidth);
int statsTop = statsHeaderY + 32;
int statWidth = (columnWidth - 16) / 2;
var stats = inventoryStats;
stats[0] = (StringTable.yG(), GetDamageText(caster), Color.OrangeRed);
stats[1] = (StringTable.Fh(), GetMaxHealthText(caster), Color.GreenYellow);
stats[2] = (StringTable.axu(), GetRateText(caster), Color.HotPink);
stats[3] = (StringTable.EM(), GetArmorText(caster), Color.BurlyWood);
stats[4] = (StringTable.aFC(), GetCritText(caster), Color.Crimson);
stats[5] = (StringTable.ayH(), GetExtraStatText(caster), Color.LightSkyBlue);
for (int i = 0; i < stats.Length; i++)
{
int column = i % 2;
int row = i / 2;
Rectangle rowRect = new Rectangle(rightX + column * (statWidth + 16), statsTop + row * 42, statWidth, 34);
// Stat rows that would come within 58 px of the panel bottom are dropped, so they never overlap
// the back button.
if (rowRect.Bottom > panel.Bottom - 58)
{
break;
}
DrawStatRow(spriteBatch, rowRect, stats[i].label, stats[i].value, stats[i].color, 14);
}
backButton = new Rectangle(panel.X + (panel.Width - 200) / 2, panel.Bottom - 52, 200, 38);
bool backHovered = backButton.Contains(mouse.Position);
spriteBatch.Draw(pixel, backButton, Color.Lerp(deepColor, highlightColor, backHovered ? 0.4f : 0.15f) * fade);
DrawFrame(spriteBatch, backButton, backHovered ? 2 : 1, highlightColor * ((backHovered ? 1f : 0.6f) * fade));
DrawCenteredText(spriteBatch, StringTable.aWY(), backButton, Color.White, 0.85f);
DrawInventoryTooltip(spriteBatch, mouse, caster);
}

/// <summary>
/// Hovering an equipped cell shows that item in its cell. Hovering an inventory cell compares it
/// with one equipped item chosen by compareIndex and highlights that item's cell. It shows a plain
/// view when nothing is equipped.
/// </summary>
private void DrawInventoryTooltip(SpriteBatch spriteBatch, MouseState mouse, Caster caster)
{
foreach (var (rect, item) in equippedCells)
{
if (rect.Contains(mouse.Position))
{
GameSession.GetInstance().SelectionController?.DrawInBounds(spriteBatch, rect, (IItem)item, fade);
return;
}
}
foreach (var (rect, item, _) in inventoryCells)
{
if (!rect.Contains(mouse.Position))
{
continue;
}
List<ItemDefinition> equipped = caster.Abilities;
if (equipped.Count == 0)
{
GameSession.GetInstance().SelectionController?.DrawInBounds(spriteBatch, rect, (IItem)item, fade);
return;
}
// Wraps any wheel-driven value into [0, count). For example, -1 with 3 equipped gives ((-1 % 3) +
// 3) % 3 = 2. The normalized value is written back so later scrolling starts from it.
compareIndex = (compareIndex % equipped.Count + equipped.Count) % equipped.Count;
ItemDefinition compared = equipped[compareIndex];
// The highlight is drawn only if the compared item also has a visible equipped cell.
if (compareIndex < equippedCells.Count)
{
Rectangle highlight = equippedCells[compareIndex].rect;
highlight.Inflate(4, 4);
DrawFrame(spriteBatch, highlight, 2, Color.Gold * fade);
}
GameSession.GetInstance().Hud?.DrawComparison(spriteBatch, (IItem)item, (IItem)compared, mouse.Position);
// The cycle hint appears only when there is more than one item to compare against. Its text is
// rebuilt when the index or the count changes.
if (equipped.Count > 1)
{
if (cycleText == null || cycleIndex != compareIndex || cycleCount != equipped.Count)
{
cycleText = StringTable.ayh() + (compareIndex + 1) + StringTable.cp() + equipped.Count + StringTable.ayI();
cycleIndex = compareIndex;
cycleCount = equipped.Count;
}
string cycle = cycleText;
float scale = 0.75f;
Vector2 cycleSize = font.MeasureString(cycle) * scale;
Rectangle panel = GetPanelBounds();
spriteBatch.DrawString(font, cycle, new Vector2(panel.X + (panel.Width - cycleSize.X) / 2f, panel.Bottom - 76), Color.Gold * (0.85f * fade), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
}
return;
}
}

/// <summary>
/// Maps each rarity to a frame color. Unlisted values fall back to white, the same as COMMON.
/// </summary>
private static Color GetRarityColor(rarity value)
{
switch (value)
{
case rarity.COMMON:
return Color.White;
case rarity.RARE:
return Color.DeepSkyBlue;
case rarity.MYTHIC:
return Color.MediumPurple;
case rarity.LEGENDARY:
return Color.Orange;
case rarity.GODLY:
return Color.Crimson;
case rarity.CURSED:
return Color.DarkOrchid;
default:
return Color.White;
}
}

/// <summary>
/// Centers text in a rectangle using its measured size at the given scale, and applies fade to the
/// color.
/// </summary>
private void DrawCenteredText(SpriteBatch spriteBatch, string text, Rectangle bounds, Color color, float scale = 0.85f)
{
Vector2 size = font.MeasureString(text) * scale;
spriteBatch.DrawString(font, text, new Vector2(bounds.X + (bounds.Width - size.X) / 2f, bounds.Y + (bounds.Height - size.Y) / 2f), color * fade, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
}

/// <summary>
/// Draws a heading, followed by a 1 px rule filling the rest of the given width at the heading's
/// mid-height. A heading wider than the width leaves a zero or negative rule width.
/// </summary>
private void DrawSectionHeader(SpriteBatch spriteBatch, string text, int x, int y, int width)
{
spriteBatch.DrawString(font, text, new Vector2(x, y), highlightColor * fade, 0f, Vector2.Zero, 1.05f, SpriteEffects.None, 0f);
Vector2 size = font.MeasureString(text) * 1.05f;
spriteBatch.Draw(pixel, new Rectangle(x + (int)size.X + 12, y + (int)(size.Y / 2f), width - (int)size.X - 12, 1), accentColor * (0.4f * fade));
}

/// <summary>
/// Draws a 1 px colored outline by painting an enlarged rectangle and covering it with the fill. It
/// adds a 4 px color bar on the left, the label at 0.85 scale, and the value at full scale
/// right-aligned inside valuePadding.
/// </summary>
private void DrawStatRow(SpriteBatch spriteBatch, Rectangle bounds, string label, string value, Color color, int valuePadding = 14)
{
Rectangle outline = bounds;
outline.Inflate(1, 1);
spriteBatch.Draw(pixel, outline, color * (0.35f * fade));
spriteBatch.Draw(pixel, bounds, panelColor * fade);
spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, 4, bounds.Height), color * (0.8f * fade));
spriteBatch.DrawString(font, label, new Vector2(bounds.X + 14, bounds.Y + (bounds.Height - font.LineSpacing * 0.85f) / 2f), Color.LightGray * (0.85f * fade), 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
Vector2 valueSize = font.MeasureString(value);
spriteBatch.DrawString(font, value, new Vector2(bounds.Right - valuePadding - valueSize.X, bounds.Y + (bounds.Height - valueSize.Y) / 2f), color * fade);
}

/// <summary>
/// Draws L-shaped 16x2 px marks at all four corners, two rectangles per corner.
/// </summary>
private void DrawCornerAccents(SpriteBatch spriteBatch, Rectangle bounds)
{
int length = 16;
int thickness = 2;
Color color = highlightColor * (0.55f * fade);
spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, length, thickness), color);
spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, length), color);
spriteBatch.Draw(pixel, new Rectangle(bounds.Right - length, bounds.Y, length, thickness), color);
spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, length), color);
spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, length, thickness), color);
spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - length, thickness, length), color);
spriteBatch.Draw(pixel, new Rectangle(bounds.Right - length, bounds.Bottom - thickness, length, thickness), color);
spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Bottom - length, thickness, length), color);
}

/// <summary>
/// Draws four edges inside the bounds, so a thicker frame grows inward and the outer size stays the
/// same. Corner pixels are painted twice, which matters only for translucent colors.
/// </summary>
private void DrawFrame(SpriteBatch spriteBatch, Rectangle bounds, int thickness, Color color)
{
spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, thickness), color);
spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, bounds.Width, thickness), color);
spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, bounds.Height), color);
spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, bounds.Height), color);
}
}
}
