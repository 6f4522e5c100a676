/*
 * Builds and runs a Myra window that lists summonable monsters as clickable cards, with a side
 * panel where the local hero spends rank on percentage bonuses. Show passes a fixed monster list
 * to SetMonsters. SetMonsters lays out the card grid, header and scroll viewer, restores the saved
 * size and position, attaches both panels to the desktop and marks the menu open. A card click
 * runs a SummonHandler, which charges gold and sends spawn requests with stats scaled by the
 * hero's bonuses. An upgrade click runs PurchaseUpgrade, which replaces the hero's bonus record.
 * Both paths end in RefreshLabels, and HandleInput must be polled each frame to move, resize and
 * save the window.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Hero = Effects2.Hero;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Myra.Graphics2D;
using Myra.Graphics2D.Brushes;
using Myra.Graphics2D.TextureAtlases;
using Myra.Graphics2D.UI;

namespace Menus
{
    internal sealed partial class MonsterMenuPanel
    {
        /// <summary>
        /// Static data for one card: display texts, artwork, the base stats that the hero's
        /// percentage bonuses scale, and the gold price.
        /// </summary>
        public class MonsterDefinition
        {
            public string Name;

            public string Description;

            public Texture2D Icon;

            public Texture2D Portrait;

            /// <summary>
            /// Tier defaults to 8; every definition in Show after the first sets it to 6.
            /// </summary>
            public int Tier = 8;

            /// <summary>
            /// Pixel size of the card's icon image; Show uses 64 for the first eight monsters and
            /// 128 for the last four.
            /// </summary>
            public int IconWidth = 64;

            public int IconHeight = 64;

            /// <summary>
            /// Base values that get scaled. Attack and defense are multiplied by (1 + bonus/100)
            /// both on the card labels and in the spawn request; health is scaled only when
            /// spawning.
            /// </summary>
            public int BaseAttack = 30;

            public int BaseHealth = 430;

            public int BaseDefense = 5;

            /// <summary>
            /// Gold price of one summon. Half of it, rounded down by integer division, is added to
            /// the hero's rank, so a cost of 325 grants 162.
            /// </summary>
            public int Cost = 10;

            /// <summary>
            /// Monster type number passed as the first argument of SendEntityFull when summoning.
            /// </summary>
            public int Id;

            /// <summary>
            /// When set, the card draws only this sub-rectangle of Icon instead of the whole
            /// texture.
            /// </summary>
            public Rectangle? SourceRect;

            /// <summary>
            /// Card tooltip; when null the card falls back to Description.
            /// </summary>
            public string Tooltip;
        }

        /// <summary>
        /// Which pointer interaction HandleInput is tracking; it is set on a fresh left press
        /// inside the panel and cleared on release.
        /// </summary>
        private enum DragMode
        {
            None,
            /// <summary>
            /// Top is chosen by a press in the header strip and moves the panel without changing
            /// its size.
            /// </summary>
            Top,
            Right,
            Bottom,
            /// <summary>
            /// Corner resizes width and height together; it wins when the press is inside both the
            /// right and bottom grips.
            /// </summary>
            Corner
        }

        /// <summary>
        /// The five purchasable bonuses. Each purchase adds 4 to one field of the hero's Facing
        /// record.
        /// </summary>
        private enum UpgradeKind
        {
            Attack,
            Defense,
            /// <summary>
            /// Speed maps to HealthBonus: buying it raises HealthBonus, and the Speed row displays
            /// HealthBonus.
            /// </summary>
            Speed,
            Range,
            Luck
        }

        /// <summary>
        /// Per-button click target that remembers which bonus its row buys. CreateUpgradeRow makes
        /// one for each row.
        /// </summary>
        private sealed class UpgradeClickHandler
        {
            public UpgradeKind Upgrade;

            public MonsterMenuPanel Owner;

            internal void OnClick(object sender, EventArgs e)
            {
                Owner.PurchaseUpgrade(Upgrade);
            }
        }

        /// <summary>
        /// Per-card click target that holds the card's definition. Clicking a card checks funds and
        /// an optional target building, pays, grants rank, and sends spawn requests.
        /// </summary>
        private sealed class SummonHandler
        {
            public MonsterMenuPanel Owner;

            public MonsterDefinition Monster;

            internal void OnClick(object sender, EventArgs e)
            {
                // Listeners fire first, on every click, including clicks that are later refused
                // for lack of gold or an invalid target.
                Owner.selectionListeners?.Invoke(Monster);
                Hero hero = GameSession.GetInstance().LocalPlayer;
                // A missing hero is treated like one without enough gold: a message is posted and
                // nothing is charged.
                if (hero == null || hero.Gold < Monster.Cost)
                {
                    GameSession.GetInstance().Messages.Add(StringTable.GetString6801());
                    return;
                }
                Building building = null;
                // With no pending entity the summon goes to all four lanes; with one, it must
                // resolve to a known building.
                if (GameSession.GetInstance().GetPendingEntity() != null)
                {
                    // The pending entity counts only if it is one of the values in
                    // BuildingsByCell; otherwise the summon is refused with a message before any
                    // gold is taken.
                    building = GameSession.GetInstance().BuildingsByCell.ContainsValue(GameSession.GetInstance().GetPendingEntity()) ? GameSession.GetInstance().GetPendingEntity() : null;
                    if (building == null)
                    {
                        GameSession.GetInstance().Messages.Add(StringTable.GetString6802());
                        return;
                    }
                }
                // Payment and the rank reward happen here, before the spawn checks below. When
                // there is no active level or the definition has no Icon, the cost is still taken
                // and nothing is sent.
                hero.Gold -= Monster.Cost;
                hero.Rank += Monster.Cost / 2;
                GameSession.GetInstance().Messages.Add($"{StringTable.GetString6803()}{Monster.Cost / 2}{StringTable.GetString6804()}");
                EnemySpawner spawner = GameSession.GetInstance().ActiveLevel;
                if (spawner != null && Monster.Icon != null)
                {
                    Facing bonuses = hero.Mode;
                    // Bonuses are whole percentages, so an AttackBonus of 8 gives a scale of 1.08.
                    float attackScale = 1f + (float)bonuses.AttackBonus / 100f;
                    float defenseScale = 1f + (float)bonuses.DefenseBonus / 100f;
                    float healthScale = 1f + (float)bonuses.HealthBonus / 100f;
                    int range = bonuses.RangeBonus;
                    int luck = bonuses.LuckBonus;
                    // Scaled stats are rounded to the nearest whole number, with MathF.Round
                    // sending exact halves to the even neighbour. Example: BaseAttack 120 at 1.08
                    // is 129.6, which becomes 130.
                    long attack = (long)MathF.Round((float)Monster.BaseAttack * attackScale);
                    long defense = (long)MathF.Round((float)Monster.BaseDefense * defenseScale);
                    int health = (int)MathF.Round((float)Monster.BaseHealth * healthScale);
                    int level = GameSession.GetInstance().LocalPlayer.Level;
                    if (building != null)
                    {
                        // AdvanceId moves nextId on before it is read, so each request gets a new
                        // number.
                        spawner.AdvanceId();
                        // The id joins the decimal digits of the player level and nextId as text.
                        // Level 3 and nextId 17 give "317", which parses to 317. int.Parse throws
                        // an OverflowException once the combined digits exceed the Int32 range.
                        int instanceId = int.Parse(level + spawner.nextId.ToString());
                        GameSession.GetInstance().ActiveDialog.SendEntityFull(Monster.Id, building.GetCenter(), attack, health, defense, range, luck, hero.Level, instanceId, false, 0f, false, 0L, false, 0, 0, false, 0, 0, -1);
                    }
                    else
                    {
                        // One payment sends four requests, one per lane 0 to 3, each with its own
                        // instance id and that lane's spawn point.
                        for (int lane = 0; lane < 4; lane++)
                        {
                            spawner.AdvanceId();
                            int instanceId = int.Parse(level + spawner.nextId.ToString());
                            Vector2 position = spawner.SpawnPointAt(lane);
                            GameSession.GetInstance().ActiveDialog.SendEntityFull(Monster.Id, position, attack, health, defense, range, luck, hero.Level, instanceId, false, 0f, false, 0L, false, 0, 0, false, 0, 0, -1);
                        }
                    }
                }
                if (hero != null)
                {
                    Owner.RefreshLabels();
                }
            }
        }

        /// <summary>
        /// Multicast delegate managed through AddSelectionListener and RemoveSelectionListener; it
        /// may be null when no listener is registered.
        /// </summary>
        private Action<MonsterDefinition> selectionListeners;

        private readonly Desktop desktop;

        private Label rankLabel;

        /// <summary>
        /// Number of card columns, never below 1, so the row and column arithmetic in SetMonsters
        /// never divides by zero.
        /// </summary>
        private readonly int columns;

        /// <summary>
        /// Fixed width and height of each card button; the constructor's default is 160 by 160.
        /// </summary>
        private readonly Point cellSize;

        private readonly Thickness cellMargin;

        private Panel rootPanel;

        /// <summary>
        /// True between SetMonsters and Close. HandleInput, CenterPanel and Close do nothing while
        /// it is false.
        /// </summary>
        private bool isOpen;

        private Grid headerGrid;

        private ScrollViewer scrollViewer;

        /// <summary>
        /// Thickness in pixels of the resize strips along the right and bottom edges. HandleInput
        /// applies the same 14 when classifying a press.
        /// </summary>
        private const int ResizeGrip = 14;

        private DragMode dragMode = DragMode.None;

        /// <summary>
        /// Pointer position and panel bounds captured at the start of a drag. Every frame rebuilds
        /// the bounds from these plus the total offset, so small rounding errors cannot build up.
        /// </summary>
        private Point dragStart;

        private Rectangle dragStartBounds;

        /// <summary>
        /// Mouse state from the last polled frame. A press counts as new only when the left button
        /// is down now and was released in this state.
        /// </summary>
        private MouseState previousMouse;

        private const int MinWidth = 320;

        private const int MinHeight = 240;

        private Panel upgradePanel;

        private Label attackLabel;

        private Label defenseLabel;

        private Label speedLabel;

        private Label costLabel;

        private Label rangeLabel;

        private Button attackButton;

        private Button defenseButton;

        private Button speedButton;

        private Button rangeButton;

        private Label luckLabel;

        private Button luckButton;

        private const int UpgradePanelWidth = 260;

        /// <summary>
        /// Rank price of one upgrade. PurchaseUpgrade and the cost label use the same value written
        /// as the literal 500.
        /// </summary>
        private const int UpgradeCost = 500;

        public Panel RootPanel
        {
            get { return rootPanel; }
            private set { rootPanel = value; }
        }

        public bool IsOpen => isOpen;

        /// <summary>
        /// One entry per card: its definition plus the attack and defense labels that
        /// UpdateMonsterStats rewrites. SetMonsters clears the list before rebuilding the cards.
        /// </summary>
        private List<(MonsterDefinition, Label, Label)> monsterStatLabels = new List<(MonsterDefinition, Label, Label)>();

        /// <summary>
        /// Height of the header strip. HandleInput treats presses at or above top plus this value
        /// as header drags, and resizing subtracts it from the scroll viewer height.
        /// </summary>
        private int headerHeight = 40;

        public void AddSelectionListener(Action<MonsterDefinition> listener)
        {
            selectionListeners += listener;
        }

        public void RemoveSelectionListener(Action<MonsterDefinition> listener)
        {
            selectionListeners -= listener;
        }

        /// <summary>
        /// Only creates the empty root panel; nothing is shown until SetMonsters fills and attaches
        /// it.
        /// </summary>
        public MonsterMenuPanel(Desktop desktop, int columns = 6, Point? cellSize = null, Thickness? cellMargin = null)
        {
            this.desktop = desktop ?? throw new ArgumentNullException(StringTable.DesktopArgument());
            // A column count of 0 or below is raised to 1.
            this.columns = Math.Max(1, columns);
            this.cellSize = cellSize ?? new Point(160, 160);
            this.cellMargin = cellMargin ?? new Thickness(6);
            Panel panel = new Panel();
            // The default width fits one row of cards plus 32 pixels: with 6 columns, 160-pixel
            // cells and 6-pixel margins, that is 6 × (160 + 6 + 6) + 32 = 1064.
            panel.Width = this.columns * (this.cellSize.X + this.cellMargin.Left + this.cellMargin.Right) + 32;
            panel.Height = 520;
            panel.Padding = new Thickness(10);
            panel.Background = new SolidBrush(Color.Black * 0.88f);
            RootPanel = panel;
        }

        /// <summary>
        /// Prefers the desktop's root container as the parent, unless the root is this panel
        /// itself, and falls back to the desktop's top-level list.
        /// </summary>
        private IList<Widget> GetHostWidgets()
        {
            if (desktop.Root is Container container && container != RootPanel)
            {
                return container.Widgets;
            }
            return desktop.Widgets;
        }

        /// <summary>
        /// Removes the widget from its current parent and from the desktop list before adding it,
        /// so it never appears in two lists at once.
        /// </summary>
        private void AttachWidget(Widget widget)
        {
            IList<Widget> host = GetHostWidgets();
            if (widget.Parent is Container container)
            {
                container.Widgets.Remove(widget);
            }
            desktop.Widgets.Remove(widget);
            host.Add(widget);
        }

        /// <summary>
        /// Null is ignored, which lets Close detach the upgrade panel even before it exists.
        /// </summary>
        private void DetachWidget(Widget widget)
        {
            if (widget == null)
            {
                return;
            }
            if (widget.Parent is Container container)
            {
                container.Widgets.Remove(widget);
            }
            desktop.Widgets.Remove(widget);
        }

        /// <summary>
        /// Rebuilds the whole window from the given definitions, shows it, and brings the upgrade
        /// panel and all labels up to date. Calling it again replaces the cards and reopens a
        /// closed menu.
        /// </summary>
        public void SetMonsters(IReadOnlyList<MonsterDefinition> monsters)
        {
            RootPanel.Widgets.Clear();
            monsterStatLabels.Clear();
            // A saved size is used only when it is positive, and it is raised to at least 320 by
            // 240. A zero or negative saved value keeps the current size.
            if (EvvaBex.Settings.SettingsManager.Current.MonsterMenuPanelWidth > 0)
            {
                RootPanel.Width = Math.Max(320, EvvaBex.Settings.SettingsManager.Current.MonsterMenuPanelWidth);
            }
            if (EvvaBex.Settings.SettingsManager.Current.MonsterMenuPanelHeight > 0)
            {
                RootPanel.Height = Math.Max(240, EvvaBex.Settings.SettingsManager.Current.MonsterMenuPanelHeight);
            }
            Grid grid = new Grid();
            for (int i = 0; i < columns; i++)
            {
                grid.ColumnsProportions.Add(new Proportion(ProportionType.Auto));
            }
            // Rows are the ceiling of count / columns: 12 monsters in 6 columns make 2 rows, and
            // 13 would make 3.
            int rowCount = (int)Math.Ceiling((float)monsters.Count / (float)columns);
            for (int row = 0; row < rowCount; row++)
            {
                grid.RowsProportions.Add(new Proportion(ProportionType.Auto));
            }
            // Cards fill the grid row by row; index 7 with 6 columns lands in column 1, row 1.
            for (int index = 0; index < monsters.Count; index++)
            {
                Widget card = CreateMonsterCard(monsters[index]);
                card.GridColumn = index % columns;
                card.GridRow = index / columns;
                grid.Widgets.Add(card);
            }
            // Read after the saved size is applied, so the viewer and the position below use the
            // restored size.
            int panelWidth = RootPanel.Width.GetValueOrDefault();
            int panelHeight = RootPanel.Height.GetValueOrDefault();
            // Inner size is the panel size minus padding on both sides, clamped at 0. With a width
            // of 1064 and 10-pixel padding, the viewer is 1044 wide.
            int innerWidthRaw = panelWidth - (RootPanel.Padding.Left + RootPanel.Padding.Right);
            int innerHeightRaw = panelHeight - (RootPanel.Padding.Top + RootPanel.Padding.Bottom);
            int innerWidth = Math.Max(0, innerWidthRaw);
            int innerHeight = Math.Max(0, innerHeightRaw);
            int headerSize = 40;
            Grid header = new Grid();
            header.HorizontalAlignment = HorizontalAlignment.Stretch;
            header.Height = headerSize;
            header.Background = new SolidBrush(Color.Black * 0.6f);
            header.ColumnsProportions.Add(new Proportion(ProportionType.Auto));
            header.ColumnsProportions.Add(new Proportion(ProportionType.Fill));
            header.ColumnsProportions.Add(new Proportion(ProportionType.Auto));
            Label titleLabel = new Label(StringTable.StyleName())
            {
                Text = StringTable.MenuTitle()
            };
            titleLabel.HorizontalAlignment = HorizontalAlignment.Center;
            titleLabel.VerticalAlignment = VerticalAlignment.Center;
            titleLabel.TextColor = Color.Gold;
            titleLabel.Padding = new Thickness(0, 6);
            titleLabel.GridColumn = 1;
            // Shows 0 when there is no local hero.
            int rank = GameSession.GetInstance().LocalPlayer?.Rank ?? 0;
            rankLabel = new Label(StringTable.StyleName())
            {
                Text = StringTable.RankPrefix() + rank
            };
            rankLabel.HorizontalAlignment = HorizontalAlignment.Right;
            rankLabel.VerticalAlignment = VerticalAlignment.Center;
            rankLabel.TextColor = Color.Gold;
            rankLabel.Padding = new Thickness(8, 6);
            HorizontalStackPanel rankStack = new HorizontalStackPanel();
            rankStack.VerticalAlignment = VerticalAlignment.Center;
            rankStack.Spacing = 6;
            rankStack.Padding = new Thickness(8, 0);
            rankStack.Widgets.Add(new Image
            {
                Renderable = new TextureRegion(GameSession.GetInstance().textures.GetTile62()),
                Width = 18,
                Height = 18
            });
            rankStack.Widgets.Add(rankLabel);
            rankStack.GridColumn = 2;
            header.Widgets.Add(titleLabel);
            header.Widgets.Add(rankStack);
            headerGrid = header;
            headerHeight = headerSize;
            ScrollViewer viewer = new ScrollViewer(StringTable.StyleName());
            viewer.Content = grid;
            viewer.Background = new SolidBrush(Color.Transparent);
            viewer.Width = innerWidth;
            // The scroll viewer takes the inner height left below the header.
            viewer.Height = innerHeight - headerSize;
            scrollViewer = viewer;
            VerticalStackPanel layout = new VerticalStackPanel();
            layout.Spacing = 6;
            layout.HorizontalAlignment = HorizontalAlignment.Stretch;
            layout.VerticalAlignment = VerticalAlignment.Stretch;
            layout.Widgets.Add(header);
            layout.Widgets.Add(viewer);
            RootPanel.Widgets.Add(layout);
            Rectangle clientBounds = GameSession.GetInstance().Window.ClientBounds;
            // A saved position is used only when both coordinates are non-negative. It is clamped
            // so the panel stays inside the window; otherwise the panel is centred.
            if (EvvaBex.Settings.SettingsManager.Current.MonsterMenuPanelX >= 0 && EvvaBex.Settings.SettingsManager.Current.MonsterMenuPanelY >= 0)
            {
                RootPanel.Left = Math.Max(0, Math.Min(EvvaBex.Settings.SettingsManager.Current.MonsterMenuPanelX, Math.Max(0, clientBounds.Width - panelWidth)));
                RootPanel.Top = Math.Max(0, Math.Min(EvvaBex.Settings.SettingsManager.Current.MonsterMenuPanelY, Math.Max(0, clientBounds.Height - panelHeight)));
            }
            else
            {
                RootPanel.Left = Math.Max(0, (clientBounds.Width - panelWidth) / 2);
                RootPanel.Top = Math.Max(0, (clientBounds.Height - panelHeight) / 2);
            }
            // Detaching first makes repeated calls re-add the panel rather than leave it where it
            // was.
            DetachWidget(RootPanel);
            AttachWidget(RootPanel);
            isOpen = true;
            // The upgrade panel is built on the first call only; later calls reuse it, then
            // reposition and reattach it.
            BuildUpgradePanel();
            PositionUpgradePanel();
            AttachWidget(upgradePanel);
            // Card labels start at base values; this pass rewrites them with the hero's current
            // bonuses.
            RefreshLabels();
        }

        /// <summary>
        /// Creates the side panel once, with a title, a cost line and one row per UpgradeKind. The
        /// out parameters fill the label and button fields that RefreshLabels writes to.
        /// </summary>
        private void BuildUpgradePanel()
        {
            // Returns at once when the panel already exists, so labels and click handlers are
            // never duplicated.
            if (upgradePanel != null)
            {
                return;
            }
            // Starts at the root panel's height; PositionUpgradePanel keeps the two heights in
            // step afterwards.
            upgradePanel = new Panel
            {
                Width = 260,
                Height = RootPanel.Height,
                Padding = new Thickness(10),
                Background = new SolidBrush(Color.Black * 0.88f)
            };
            Label titleLabel = new Label(StringTable.StyleName())
            {
                Text = StringTable.UpgradesTitle(),
                TextColor = Color.Gold
            };
            titleLabel.HorizontalAlignment = HorizontalAlignment.Center;
            titleLabel.Padding = new Thickness(0, 6, 0, 10);
            // The cost text is built once from the literal 500 and is not refreshed later.
            costLabel = new Label(StringTable.StyleName())
            {
                Text = StringTable.UpgradeCostPrefix() + 500 + StringTable.UpgradeCostSuffix(),
                TextColor = Color.MonoGameOrange
            };
            costLabel.HorizontalAlignment = HorizontalAlignment.Center;
            costLabel.Padding = new Thickness(0, 0, 0, 10);
            VerticalStackPanel stack = new VerticalStackPanel();
            stack.Spacing = 10;
            stack.HorizontalAlignment = HorizontalAlignment.Stretch;
            stack.Widgets.Add(titleLabel);
            stack.Widgets.Add(costLabel);
            stack.Widgets.Add(CreateUpgradeRow(StringTable.AttackUpgradeLabel(), out attackLabel, out attackButton, UpgradeKind.Attack));
            stack.Widgets.Add(CreateUpgradeRow(StringTable.DefenseUpgradeLabel(), out defenseLabel, out defenseButton, UpgradeKind.Defense));
            stack.Widgets.Add(CreateUpgradeRow(StringTable.SpeedUpgradeLabel(), out speedLabel, out speedButton, UpgradeKind.Speed));
            stack.Widgets.Add(CreateUpgradeRow(StringTable.RangeUpgradeLabel(), out rangeLabel, out rangeButton, UpgradeKind.Range));
            stack.Widgets.Add(CreateUpgradeRow(StringTable.LuckUpgradeLabel(), out luckLabel, out luckButton, UpgradeKind.Luck));
            upgradePanel.Widgets.Add(stack);
        }

        /// <summary>
        /// Keeps the side panel 12 pixels to the right of the root panel, but never further right
        /// than 270 pixels from the window's right edge. Example: window 1280, root at 100 with
        /// width 1064 gives min(1010, 1176) = 1010.
        /// </summary>
        private void PositionUpgradePanel()
        {
            if (upgradePanel != null && RootPanel != null)
            {
                Rectangle clientBounds = GameSession.GetInstance().Window.ClientBounds;
                int panelWidth = RootPanel.Width.GetValueOrDefault();
                int panelHeight = RootPanel.Height.GetValueOrDefault();
                upgradePanel.Left = Math.Min(clientBounds.Width - 260 - 10, RootPanel.Left + panelWidth + 12);
                upgradePanel.Top = RootPanel.Top;
                upgradePanel.Height = panelHeight;
            }
        }

        /// <summary>
        /// Rewrites every bonus value, the rank label and each card's attack and defense from the
        /// hero's current Facing. Call it after anything changes rank or bonuses.
        /// </summary>
        public void RefreshLabels()
        {
            // Before SetMonsters has built the upgrade panel, nothing is updated, including the
            // card stats.
            if (upgradePanel == null)
            {
                return;
            }
            Hero hero = GameSession.GetInstance().LocalPlayer;
            int rank = hero?.Rank ?? 0;
            // With no hero, a freshly constructed Facing supplies the displayed bonuses.
            Facing bonuses = hero?.Mode ?? new Facing();
            if (attackLabel != null)
            {
                attackLabel.Text = StringTable.BonusPrefix() + bonuses.AttackBonus + StringTable.BonusSuffix();
            }
            if (defenseLabel != null)
            {
                defenseLabel.Text = StringTable.BonusPrefix() + bonuses.DefenseBonus + StringTable.BonusSuffix();
            }
            // The Speed row displays HealthBonus, the field that the Speed purchase raises.
            if (speedLabel != null)
            {
                speedLabel.Text = StringTable.BonusPrefix() + bonuses.HealthBonus + StringTable.BonusSuffix();
            }
            if (rangeLabel != null)
            {
                rangeLabel.Text = StringTable.BonusPrefix() + bonuses.RangeBonus + StringTable.BonusSuffix();
            }
            if (luckLabel != null)
            {
                luckLabel.Text = StringTable.BonusPrefix() + bonuses.LuckBonus + StringTable.BonusSuffix();
            }
            if (rankLabel != null)
            {
                rankLabel.Text = StringTable.RankPrefix() + rank;
            }
            UpdateMonsterStats(bonuses);
        }

        /// <summary>
        /// Applies the same scale and rounding as SummonHandler, so a card shows the attack and
        /// defense a summon would get. Example: BaseDefense 5 with DefenseBonus 12 is 5.6, shown as
        /// 6. Health is not shown.
        /// </summary>
        private void UpdateMonsterStats(Facing bonuses)
        {
            float attackScale = 1f + (float)bonuses.AttackBonus / 100f;
            float defenseScale = 1f + (float)bonuses.DefenseBonus / 100f;
            foreach (var item in monsterStatLabels)
            {
                var (monster, attackText, defenseText) = item;
                long attack = (long)MathF.Round((float)monster.BaseAttack * attackScale);
                long defense = (long)MathF.Round((float)monster.BaseDefense * defenseScale);
                if (attackText != null)
                {
                    attackText.Text = attack.ToString();
                }
                if (defenseText != null)
                {
                    defenseText.Text = defense.ToString();
                }
            }
        }

        /// <summary>
        /// Spends 500 rank for +4 on one bonus. Checks run in order: hero present, enough rank,
        /// then the caps for Range and Luck. A refusal posts a message and changes nothing.
        /// </summary>
        private void PurchaseUpgrade(UpgradeKind upgrade)
        {
            Hero hero = GameSession.GetInstance().LocalPlayer;
            if (hero == null)
            {
                GameSession.GetInstance().Messages.Add(StringTable.NoHeroMessage());
                return;
            }
            // Exactly 500 rank is enough and leaves 0.
            if (hero.Rank < 500)
            {
                GameSession.GetInstance().Messages.Add(StringTable.NotEnoughRankMessage());
                return;
            }
            // The cap is checked before adding, so a Range of 28 may still rise to 32 before later
            // purchases are refused. Luck behaves the same at 100, since 96 + 4 reaches it
            // exactly.
            if (upgrade == UpgradeKind.Range && hero.Mode.RangeBonus >= 30)
            {
                GameSession.GetInstance().Messages.Add(StringTable.RangeMaxedMessage());
                return;
            }
            if (upgrade == UpgradeKind.Luck && hero.Mode.LuckBonus >= 100)
            {
                GameSession.GetInstance().Messages.Add(StringTable.LuckMaxedMessage());
                return;
            }
            // Rank is taken before the switch; each case then replaces Mode with a new Facing that
            // copies four fields and adds 4 to the chosen one.
            hero.Rank -= 500;
            switch (upgrade)
            {
                case UpgradeKind.Attack:
                    hero.Mode = new Facing
                    {
                        AttackBonus = hero.Mode.AttackBonus + 4,
                        DefenseBonus = hero.Mode.DefenseBonus,
                        HealthBonus = hero.Mode.HealthBonus,
                        RangeBonus = hero.Mode.RangeBonus,
                        LuckBonus = hero.Mode.LuckBonus
                    };
                    break;
                case UpgradeKind.Defense:
                    hero.Mode = new Facing
                    {
                        AttackBonus = hero.Mode.AttackBonus,
                        DefenseBonus = hero.Mode.DefenseBonus + 4,
                        HealthBonus = hero.Mode.HealthBonus,
                        RangeBonus = hero.Mode.RangeBonus,
                        LuckBonus = hero.Mode.LuckBonus
                    };
                    break;
                case UpgradeKind.Speed:
                    hero.Mode = new Facing
                    {
                        AttackBonus = hero.Mode.AttackBonus,
                        DefenseBonus = hero.Mode.DefenseBonus,
                        HealthBonus = hero.Mode.HealthBonus + 4,
                        RangeBonus = hero.Mode.RangeBonus,
                        LuckBonus = hero.Mode.LuckBonus
                    };
                    break;
                case UpgradeKind.Range:
                    hero.Mode = new Facing
                    {
                        AttackBonus = hero.Mode.AttackBonus,
                        DefenseBonus = hero.Mode.DefenseBonus,
                        HealthBonus = hero.Mode.HealthBonus,
                        RangeBonus = hero.Mode.RangeBonus + 4,
                        LuckBonus = hero.Mode.LuckBonus
                    };
                    break;
                case UpgradeKind.Luck:
                    hero.Mode = new Facing
                    {
                        AttackBonus = hero.Mode.AttackBonus,
                        DefenseBonus = hero.Mode.DefenseBonus,
                        HealthBonus = hero.Mode.HealthBonus,
                        RangeBonus = hero.Mode.RangeBonus,
                        LuckBonus = hero.Mode.LuckBonus + 4
                    };
                    break;
            }
            RefreshLabels();
        }

        /// <summary>
        /// Removes both panels from the desktop but keeps them and their state; calling SetMonsters
        /// again shows the menu.
        /// </summary>
        public void Close()
        {
            if (IsOpen)
            {
                DetachWidget(RootPanel);
                DetachWidget(upgradePanel);
                isOpen = false;
            }
        }

        /// <summary>
        /// Centres the root panel in the window at its current size and moves the side panel with
        /// it. Does nothing while closed.
        /// </summary>
        public void CenterPanel()
        {
            if (IsOpen)
            {
                Rectangle clientBounds = GameSession.GetInstance().Window.ClientBounds;
                int panelWidth = RootPanel.Width.GetValueOrDefault();
                int panelHeight = RootPanel.Height.GetValueOrDefault();
                RootPanel.Left = Math.Max(0, (clientBounds.Width - panelWidth) / 2);
                RootPanel.Top = Math.Max(0, (clientBounds.Height - panelHeight) / 2);
                PositionUpgradePanel();
            }
        }

        /// <summary>
        /// Polled once per frame. A new left press inside the panel starts a move or resize, held
        /// movement applies it, and release ends it and saves the bounds to settings.
        /// </summary>
        public void HandleInput()
        {
            // Closing or losing the panel cancels any drag in progress.
            if (!IsOpen || RootPanel == null)
            {
                dragMode = DragMode.None;
                return;
            }
            MouseState mouseState = ScaledMouse.GetScaledState();
            Point point = new Point(mouseState.X, mouseState.Y);
            bool leftDown = mouseState.LeftButton == ButtonState.Pressed;
            bool leftPressed = leftDown && previousMouse.LeftButton == ButtonState.Released;
            Rectangle clientBounds = GameSession.GetInstance().Window.ClientBounds;
            int left = RootPanel.Left;
            int top = RootPanel.Top;
            // A panel without an explicit size is treated as 320 by 240.
            int width = RootPanel.Width.GetValueOrDefault(320);
            int height = RootPanel.Height.GetValueOrDefault(240);
            Rectangle bounds = new Rectangle(left, top, width, height);
            // Only a press that starts this frame inside the panel can begin a drag; a press in
            // the body below the header and away from the grips leaves dragMode at None.
            if (dragMode == DragMode.None)
            {
                if (leftPressed && bounds.Contains(point))
                {
                    // With the panel at left 100 and width 1064, the right grip covers x from 1150
                    // to the edge.
                    bool onRightEdge = point.X >= left + width - 14;
                    bool onBottomEdge = point.Y >= top + height - 14;
                    bool onHeader = point.Y <= top + headerHeight;
                    // Priority is corner, then right edge, then bottom edge, then header; a press
                    // in the header's right end therefore resizes.
                    if (onRightEdge && onBottomEdge)
                    {
                        dragMode = DragMode.Corner;
                    }
                    else if (onRightEdge)
                    {
                        dragMode = DragMode.Right;
                    }
                    else if (onBottomEdge)
                    {
                        dragMode = DragMode.Bottom;
                    }
                    else if (onHeader)
                    {
                        dragMode = DragMode.Top;
                    }
                    if (dragMode != DragMode.None)
                    {
                        dragStart = point;
                        dragStartBounds = bounds;
                    }
                }
                // The previous state is stored on every idle frame, so a button held since an
                // earlier frame never counts as a new press.
                previousMouse = mouseState;
            }
            else if (!leftDown)
            {
                // Release ends the drag and stores the final left, top, width and height, then
                // saves settings. This also runs after a pure move, so the next SetMonsters
                // restores the position.
                dragMode = DragMode.None;
                previousMouse = mouseState;
                EvvaBex.Settings.SettingsManager.Current.MonsterMenuPanelX = RootPanel.Left;
                EvvaBex.Settings.SettingsManager.Current.MonsterMenuPanelY = RootPanel.Top;
                EvvaBex.Settings.SettingsManager.Current.MonsterMenuPanelWidth = RootPanel.Width.GetValueOrDefault(width);
                EvvaBex.Settings.SettingsManager.Current.MonsterMenuPanelHeight = RootPanel.Height.GetValueOrDefault(height);
                EvvaBex.Settings.SettingsManager.Save();
            }
            else
            {
                // The offset is measured from the press point, not the previous frame.
                int deltaX = point.X - dragStart.X;
                int deltaY = point.Y - dragStart.Y;
                int newX = dragStartBounds.X;
                int newY = dragStartBounds.Y;
                int newWidth = dragStartBounds.Width;
                int newHeight = dragStartBounds.Height;
                switch (dragMode)
                {
                    case DragMode.Top:
                        newX = dragStartBounds.X + deltaX;
                        newY = dragStartBounds.Y + deltaY;
                        break;
                    case DragMode.Right:
                        newWidth = dragStartBounds.Width + deltaX;
                        break;
                    case DragMode.Bottom:
                        newHeight = dragStartBounds.Height + deltaY;
                        break;
                    case DragMode.Corner:
                        newWidth = dragStartBounds.Width + deltaX;
                        newHeight = dragStartBounds.Height + deltaY;
                        break;
                }
                // The minimum size is applied before position clamping, so a panel dragged below
                // 320 wide stays 320 and may then shift left to fit.
                if (newWidth < 320)
                {
                    newWidth = 320;
                }
                if (newHeight < 240)
                {
                    newHeight = 240;
                }
                // Negative coordinates are clamped to 0. Then, when the window size is known, the
                // panel is pushed left or up so its far edge fits, never past 0.
                if (newX < 0)
                {
                    newX = 0;
                }
                if (newY < 0)
                {
                    newY = 0;
                }
                if (clientBounds.Width > 0 && newX + newWidth > clientBounds.Width)
                {
                    newX = Math.Max(0, clientBounds.Width - newWidth);
                }
                if (clientBounds.Height > 0 && newY + newHeight > clientBounds.Height)
                {
                    newY = Math.Max(0, clientBounds.Height - newHeight);
                }
                RootPanel.Left = newX;
                RootPanel.Top = newY;
                // A move keeps the size. A resize also resizes the scroll viewer to the new inner
                // area minus the header height, clamped at 0.
                if (dragMode != DragMode.Top)
                {
                    RootPanel.Width = newWidth;
                    RootPanel.Height = newHeight;
                    if (scrollViewer != null)
                    {
                        int innerWidth = Math.Max(0, newWidth - (RootPanel.Padding.Left + RootPanel.Padding.Right));
                        int innerHeight = Math.Max(0, newHeight - (RootPanel.Padding.Top + RootPanel.Padding.Bottom));
                        scrollViewer.Width = innerWidth;
                        scrollViewer.Height = Math.Max(0, innerHeight - headerHeight);
                    }
                }
                // The side panel follows every drag frame, keeping its offset and matching height.
                PositionUpgradePanel();
                previousMouse = mouseState;
            }
        }

        /// <summary>
        /// Builds twelve definitions with Ids 1 to 12 and rising costs from 250 to 15000, and hands
        /// them to the panel, which rebuilds and shows itself. Each monster uses the same texture
        /// for Icon and Portrait.
        /// </summary>
        public static void Show(Desktop desktop, MonsterMenuPanel panel)
        {
            ArtCatalog art = GameSession.GetInstance().textures;
            // Only the first three entries have names of their own; the rest share one name string
            // and differ by description, art and stats. All twelve have a BaseHealth of 430.
            List<MonsterDefinition> monsters = new List<MonsterDefinition>
            {
                new MonsterDefinition
                {
                    Name = StringTable.Monster1Name(),
                    Description = StringTable.Monster1Description(),
                    Portrait = art.GetTexture31(),
                    Icon = art.GetTexture31(),
                    Tier = 8,
                    IconWidth = 64,
                    IconHeight = 64,
                    BaseAttack = 120,
                    BaseHealth = 430,
                    BaseDefense = 5,
                    Cost = 250,
                    Id = 1
                },
                new MonsterDefinition
                {
                    Name = StringTable.Monster2Name(),
                    Description = StringTable.Monster2Description(),
                    Portrait = art.GetTexture322(),
                    Icon = art.GetTexture322(),
                    Tier = 6,
                    IconWidth = 64,
                    IconHeight = 64,
                    BaseAttack = 150,
                    BaseHealth = 430,
                    BaseDefense = 7,
                    Cost = 325,
                    Id = 2
                },
                new MonsterDefinition
                {
                    Name = StringTable.Monster3Name(),
                    Description = StringTable.Monster3Description(),
                    Portrait = art.GetTexture51(),
                    Icon = art.GetTexture51(),
                    Tier = 6,
                    IconWidth = 64,
                    IconHeight = 64,
                    BaseAttack = 200,
                    BaseHealth = 430,
                    BaseDefense = 10,
                    Cost = 425,
                    Id = 3
                },
                new MonsterDefinition
                {
                    Name = StringTable.UnknownMonsterName(),
                    Description = StringTable.Monster4Description(),
                    Portrait = art.GetTexture522(),
                    Icon = art.GetTexture522(),
                    Tier = 6,
                    IconWidth = 64,
                    IconHeight = 64,
                    BaseAttack = 320,
                    BaseHealth = 430,
                    BaseDefense = 16,
                    Cost = 600,
                    Id = 4
                },
                new MonsterDefinition
                {
                    Name = StringTable.UnknownMonsterName(),
                    Description = StringTable.Monster5Description(),
                    Portrait = art.GetTexture60(),
                    Icon = art.GetTexture60(),
                    Tier = 6,
                    IconWidth = 64,
                    IconHeight = 64,
                    BaseAttack = 550,
                    BaseHealth = 430,
                    BaseDefense = 26,
                    Cost = 900,
                    Id = 5
                },
                new MonsterDefinition
                {
                    Name = StringTable.UnknownMonsterName(),
                    Description = StringTable.Monster6Description(),
                    Portrait = art.GetTexture53(),
                    Icon = art.GetTexture53(),
                    Tier = 6,
                    IconWidth = 64,
                    IconHeight = 64,
                    BaseAttack = 950,
                    BaseHealth = 430,
                    BaseDefense = 42,
                    Cost = 1350,
                    Id = 6
                },
                new MonsterDefinition
                {
                    Name = StringTable.UnknownMonsterName(),
                    Description = StringTable.Monster7Description(),
                    Portrait = art.GetTexture54(),
                    Icon = art.GetTexture54(),
                    Tier = 6,
                    IconWidth = 64,
                    IconHeight = 64,
                    BaseAttack = 1650,
                    BaseHealth = 430,
                    BaseDefense = 67,
                    Cost = 2000,
                    Id = 7
                },
                new MonsterDefinition
                {
                    Name = StringTable.UnknownMonsterName(),
                    Description = StringTable.Monster8Description(),
                    Portrait = art.GetTexture55(),
                    Icon = art.GetTexture55(),
                    Tier = 6,
                    IconWidth = 64,
                    IconHeight = 64,
                    BaseAttack = 2900,
                    BaseHealth = 430,
                    BaseDefense = 105,
                    Cost = 3000,
                    Id = 8
                },
                new MonsterDefinition
                {
                    Name = StringTable.UnknownMonsterName(),
                    Description = StringTable.Monster9Description(),
                    Portrait = art.GetTexture59(),
                    Icon = art.GetTexture59(),
                    Tier = 6,
                    IconWidth = 128,
                    IconHeight = 128,
                    BaseAttack = 5200,
                    BaseHealth = 430,
                    BaseDefense = 165,
                    Cost = 4500,
                    Id = 9
                },
                new MonsterDefinition
                {
                    Name = StringTable.UnknownMonsterName(),
                    Description = StringTable.Monster10Description(),
                    Portrait = art.GetSprite23(),
                    Icon = art.GetSprite23(),
                    Tier = 6,
                    IconWidth = 128,
                    IconHeight = 128,
                    BaseAttack = 9400,
                    BaseHealth = 430,
                    BaseDefense = 260,
                    Cost = 6750,
                    Id = 10
                },
                new MonsterDefinition
                {
                    Name = StringTable.UnknownMonsterName(),
                    Description = StringTable.Monster11Description(),
                    Portrait = art.GetSprite22(),
                    Icon = art.GetSprite22(),
                    Tier = 6,
                    IconWidth = 128,
                    IconHeight = 128,
                    BaseAttack = 17000,
                    BaseHealth = 430,
                    BaseDefense = 410,
                    Cost = 10000,
                    Id = 11
                },
                new MonsterDefinition
                {
                    Name = StringTable.UnknownMonsterName(),
                    Description = StringTable.Monster12Description(),
                    Portrait = art.GetSprite21(),
                    Icon = art.GetSprite21(),
                    Tier = 6,
                    IconWidth = 128,
                    IconHeight = 128,
                    BaseAttack = 31000,
                    BaseHealth = 430,
                    BaseDefense = 650,
                    Cost = 15000,
                    Id = 12
                }
            };
            panel.SetMonsters(monsters);
        }

        /// <summary>
        /// Creates an Enemy from the sprite registered for monsterId, gives it the passed stats,
        /// places ownerId in its Lane, and adds it straight to the active level.
        /// </summary>
        public void SpawnMonster(int monsterId, Vector2 position, int attack, int health, int defense, int ownerId)
        {
            // A missing texture ends the call with a message, and nothing is spawned.
            MonsterSprite sprite = EntryTable.Find(monsterId);
            if (sprite.Texture == null)
            {
                GameSession.GetInstance().Messages.Add(StringTable.MissingSpriteMessage());
                return;
            }
            Enemy enemy = new Enemy(position, sprite.Texture, sprite.Width, sprite.Height, sprite.FrameCount, sprite.FrameWidth, sprite.FrameHeight);
            // The fourth stat is always passed as 0.
            enemy.SetBaseStats(attack, health, defense, 0L);
            enemy.Lane = ownerId;
            enemy.SetElementStatus(LoreKey.A);
            GameSession.GetInstance().ActiveLevel.AddEnemyDirect(enemy);
        }

        /// <summary>
        /// A card is one button: the monster's icon, its name, the attack and defense figures and
        /// its gold cost. Clicking it summons the monster through a SummonHandler. The attack and
        /// defense labels are registered in monsterStatLabels, so UpdateMonsterStats rewrites them
        /// with the boosted values.
        /// </summary>
        private Widget CreateMonsterCard(MonsterDefinition monster)
        {
            // Card parts are stacked vertically: optional icon, name, attack and defense side by
            // side, then the gold cost with a coin image.
            VerticalStackPanel content = new VerticalStackPanel();
            content.Spacing = 4;
            content.HorizontalAlignment = HorizontalAlignment.Center;
            // A card without an Icon shows no image but still lists text and cost.
            if (monster.Icon != null)
            {
                content.Widgets.Add(new Image
                {
                    Renderable = monster.SourceRect.HasValue ? new TextureRegion(monster.Icon, monster.SourceRect.Value) : new TextureRegion(monster.Icon),
                    Width = monster.IconWidth,
                    Height = monster.IconHeight,
                    HorizontalAlignment = HorizontalAlignment.Center
                });
            }
            Label nameLabel = new Label(StringTable.StyleName())
            {
                Text = monster.Name,
                TextColor = Color.Gold,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            content.Widgets.Add(nameLabel);
            Label attackLabel = new Label(StringTable.StyleName())
            {
                Text = monster.BaseAttack.ToString(),
                TextColor = Color.IndianRed
            };
            Label defenseLabel = new Label(StringTable.StyleName())
            {
                Text = monster.BaseDefense.ToString(),
                TextColor = Color.LightSkyBlue
            };
            HorizontalStackPanel stats = new HorizontalStackPanel();
            stats.Spacing = 10;
            stats.HorizontalAlignment = HorizontalAlignment.Center;
            stats.Widgets.Add(attackLabel);
            stats.Widgets.Add(defenseLabel);
            content.Widgets.Add(stats);
            HorizontalStackPanel cost = new HorizontalStackPanel();
            cost.Spacing = 4;
            cost.HorizontalAlignment = HorizontalAlignment.Center;
            cost.Widgets.Add(new Image
            {
                Renderable = new TextureRegion(GameSession.GetInstance().textures.GetTile62()),
                Width = 14,
                Height = 14
            });
            cost.Widgets.Add(new Label(StringTable.StyleName())
            {
                Text = monster.Cost.ToString(),
                TextColor = Color.Gold
            });
            content.Widgets.Add(cost);
            Button card = new Button(StringTable.StyleName());
            card.Content = content;
            // Every card has the same fixed size and margin, so the Auto grid columns and rows
            // line up at cell size plus margins.
            card.Width = cellSize.X;
            card.Height = cellSize.Y;
            card.Margin = cellMargin;
            // Tooltip takes precedence; Description is shown when Tooltip is null.
            card.Tooltip = monster.Tooltip ?? monster.Description;
            card.Background = new SolidBrush(Color.Black * 0.55f);
            card.OverBackground = new SolidBrush(new Color(60, 50, 90) * 0.8f);
            card.PressedBackground = new SolidBrush(new Color(40, 34, 64) * 0.9f);
            // The handler holds this card's definition, so every card summons its own monster.
            SummonHandler handler = new SummonHandler();
            handler.Owner = this;
            handler.Monster = monster;
            card.Click += handler.OnClick;
            monsterStatLabels.Add((monster, attackLabel, defenseLabel));
            return card;
        }

        /// <summary>
        /// Builds one row: the title with the current bonus text under it, and an upgrade button in
        /// a right-hand Auto column. The bonus label and button are returned through out parameters
        /// so the caller can keep them.
        /// </summary>
        private Widget CreateUpgradeRow(string title, out Label valueLabel, out Button button, UpgradeKind upgrade)
        {
            Label titleLabel = new Label(StringTable.StyleName());
            titleLabel.Text = title;
            titleLabel.TextColor = Color.White;
            // The initial text is replaced by the real bonus on the first RefreshLabels.
            Label bonusLabel = new Label(StringTable.StyleName())
            {
                Text = StringTable.InitialBonusText(),
                TextColor = Color.LightGreen
            };
            VerticalStackPanel textStack = new VerticalStackPanel();
            textStack.Spacing = 2;
            textStack.Widgets.Add(titleLabel);
            textStack.Widgets.Add(bonusLabel);
            Grid grid = new Grid();
            grid.HorizontalAlignment = HorizontalAlignment.Stretch;
            grid.ColumnsProportions.Add(new Proportion(ProportionType.Fill));
            grid.ColumnsProportions.Add(new Proportion(ProportionType.Auto));
            Label buttonText = new Label(StringTable.StyleName())
            {
                Text = StringTable.UpgradeButtonText(),
                TextColor = Color.Black
            };
            Button upgradeButton = new Button(StringTable.StyleName());
            upgradeButton.Content = buttonText;
            upgradeButton.Padding = new Thickness(8, 6);
            upgradeButton.Enabled = true;
            upgradeButton.Visible = true;
            upgradeButton.Background = new SolidBrush(Color.IndianRed);
            upgradeButton.OverBackground = new SolidBrush(Color.IndianRed * 0.85f);
            upgradeButton.PressedBackground = new SolidBrush(Color.IndianRed * 0.75f);
            button = upgradeButton;
            // Each row gets its own handler holding its UpgradeKind, so clicks call
            // PurchaseUpgrade with the right bonus.
            UpgradeClickHandler handler = new UpgradeClickHandler();
            handler.Upgrade = upgrade;
            handler.Owner = this;
            button.Click += handler.OnClick;
            textStack.GridColumn = 0;
            button.GridColumn = 1;
            grid.Widgets.Add(textStack);
            grid.Widgets.Add(button);
            valueLabel = bonusLabel;
            return grid;
        }
    }
}
