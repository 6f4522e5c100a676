// Trigger editor panel — the map's triggers: the list view shows them, "+ New
// Trigger" adds one, and picking a row opens the detail view that edits its
// name + event (+ its event's params) + conditions + ordered actions, or removes
// it. Unit/tile params come back from the host's pick-on-map flows.
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace EvvaBex.MapEditor
{
    /// <summary>
    /// Immediate-mode editor over a caller-owned trigger list: every WalkPanel pass rebuilds the
    /// rows from the current state, and _sel, _selAction and _selCond decide which view and which
    /// sub-editors appear. Pick buttons hand control to the host through OnPickUnitRequested or
    /// OnPickTileRequested and close the panel. The host brings it back with OpenTrigger.
    /// </summary>
    internal class TriggerEditorPanel : EditorPanelBase
    {
        // ---- catalogues ----
        private static readonly string[] Events =
        {
            "GameStart", "AfterSeconds", "EverySeconds",
            "WaveStart", "WaveComplete", "HeroEntersTile",
            "UnitDies",
        };
        /// <summary>
        /// These strings must match the case labels in WalkSelectedTrigger and DescribeAction. A
        /// type with no case there gets only its dropdown row, and its list row shows the raw type
        /// string.
        /// </summary>
        private static readonly string[] ActionTypes =
        {
            "ChatMessage", "SpawnMonster", "PlayEffect",
            "Shockwave", "ScreenShake", "LightFlash",
            "GiveGold", "TeleportMonsters", "BuffMonsters",
        };
        /// <summary>
        /// HeroAlive and HeroDead have no case in the condition editor's switch, so they show only
        /// the type dropdown and take no parameter.
        /// </summary>
        private static readonly string[] ConditionTypes =
        {
            "WaveAtLeast", "WaveAtMost", "GoldAtLeast",
            "TimeAtLeast", "UnitAlive", "UnitDead",
            "HeroAlive", "HeroDead",
        };
        /// <summary>
        /// MonsterIds and MonsterNames are parallel arrays. Enum.GetValues and Enum.GetNames list
        /// members in the same order, so index i of one matches index i of the other. The
        /// SpawnMonster dropdown relies on this to turn a chosen name back into its id.
        /// </summary>
        private static readonly int[] MonsterIds = (int[])Enum.GetValues(typeof(MonsterType));
        private static readonly string[] MonsterNames = Enum.GetNames(typeof(MonsterType));

        // ---- state ----
        private List<MapTriggerData> _triggers;
        /// <summary>
        /// When set, it must be an element of _triggers; OpenTrigger accepts a trigger only if the
        /// list contains it.
        /// </summary>
        private MapTriggerData _sel;          // null = the trigger list
        /// <summary>
        /// It can outlive its action, for example after a removal or after switching triggers. The
        /// action editor therefore runs only while _sel.Actions still contains it.
        /// </summary>
        private TriggerActionData _selAction; // currently selected action
        /// <summary>
        /// Same rule as _selAction: the condition editor is shown only while _sel.Conditions
        /// contains this object.
        /// </summary>
        private TriggerConditionData _selCond;
        /// <summary>
        /// _typingName and _typingText choose which text field ProcessExtraTyping feeds keys into.
        /// The name field is checked first, so it wins if both flags are set.
        /// </summary>
        private bool _typingName;
        private bool _typingText;

        /// <summary>Resolves a unit id to a friendly label for the pick rows (set by the host).</summary>
        public Func<int, string> DescribeUnit;

        /// <summary>Fired from a "Pick Unit..." row — the host arms the map pick for that unit-id param;
        /// the pick closes the editor, so the caller reopens via OpenTrigger.
        /// cond == null targets the EVENT param; a non-null cond its UnitId.</summary>
        public Action<MapTriggerData, TriggerConditionData> OnPickUnitRequested;

        /// <summary>Fired from a "Pick Tile..." row — tile clicks pick the clicked tile.
        /// act == null targets the EVENT tile (HeroEntersTile); a non-null action its own tile.</summary>
        public Action<MapTriggerData, TriggerActionData> OnPickTileRequested;

        /// <summary>
        /// Also drives HasSelection, so the base panel treats an open editor as having a selection.
        /// </summary>
        public bool IsOpen { get; private set; }

        public TriggerEditorPanel(SpriteFont font, Texture2D pixel) : base(font, pixel) { }

        protected override bool HasSelection => IsOpen;
        /// <summary>
        /// The panel keeps no CustomItemData list, so it returns null.
        /// </summary>
        protected override List<CustomItemData> SelectedItemList => null;

        protected override Rectangle ComputeBounds()
        {
            // Example on a 1920x1080 screen: the panel is 760 wide at x = (1920-760)/2 = 580,
            // starts at y = 50, and is 1080-100 = 980 tall, leaving 50 px below it.
            int panelW = 760;
            int viewW = GameSession.GetInstance().ScreenWidth;
            int viewH = GameSession.GetInstance().ScreenHeight;
            return new Rectangle((viewW - panelW) / 2, 50, panelW, viewH - 100);
        }

        public void OpenList(List<MapTriggerData> triggers)
        {
            // The list is kept by reference, so every add, remove and field edit goes straight
            // into the caller's list.
            _triggers = triggers;
            IsOpen = true;
            // Clearing all selections and typing flags makes every open start at the plain trigger
            // list with no field capturing keys.
            _sel = null;
            _selAction = null;
            _selCond = null;
            _typingName = _typingText = false;
            ResetView();
        }

        /// <summary>Reopens the list with one trigger already in view (after a pick-on-map flow closed us).</summary>
        public void OpenTrigger(List<MapTriggerData> triggers, MapTriggerData sel)
        {
            // OpenList clears _sel first. If sel is null or no longer in the list, the panel stays
            // on the list view instead of editing a detached trigger.
            OpenList(triggers);
            if (sel != null && triggers != null && triggers.Contains(sel))
                _sel = sel;
        }

        public void Close()
        {
            // Clearing the selections here means a later OpenList starts fresh. Closing the
            // dropdown keeps an open popup from surviving the panel.
            IsOpen = false;
            _sel = null;
            _selAction = null;
            _selCond = null;
            _typingName = _typingText = false;
            CloseDropdown();
        }

        protected override void CancelExtraTyping()
        {
            _typingName = false;
            _typingText = false;
        }

        /// <summary>
        /// Returns true while one of this panel's text fields is taking keyboard input. A true
        /// result from HandleTyping ends typing mode, and the edited string is written back each
        /// call. The limit passed is 30 for the name and 60 for the message text.
        /// </summary>
        protected override bool ProcessExtraTyping(KeyboardState kb, KeyboardState prevKb)
        {
            if (_typingName && _sel != null)
            {
                string v = _sel.Name;
                if (HandleTyping(kb, prevKb, ref v, 30)) _typingName = false;
                _sel.Name = v;
                return true;
            }
            if (_typingText && _selAction != null)
            {
                // A null Text is edited as an empty string, so finishing the edit stores "" rather
                // than null.
                string v = _selAction.Text ?? "";
                if (HandleTyping(kb, prevKb, ref v, 60)) _typingText = false;
                _selAction.Text = v;
                return true;
            }
            return false;
        }

        /// <summary>
        /// An id of zero or less means no unit has been picked. Otherwise the host's DescribeUnit
        /// is used, falling back to "unit #id" when it is unset or returns null.
        /// </summary>
        private string UnitLabel(int id)
        {
            if (id <= 0) return "(no unit picked)";
            return DescribeUnit?.Invoke(id) ?? ("unit #" + id);
        }

        protected override void WalkPanel()
        {
            // Without a list there is nothing to edit, so the panel closes itself.
            if (_triggers == null) { Close(); return; }
            Header("Map Triggers", Color.Gold);

            // Returning right after Close stops the rest of the rows from being walked against the
            // cleared state.
            if (Button("Close (Esc)")) { Close(); return; }

            if (_sel == null)
            {
                WalkTriggerList();
                return;
            }
            WalkSelectedTrigger();
        }

        private void WalkTriggerList()
        {
            if (_triggers.Count == 0)
                Label("No triggers yet - a trigger runs its actions when its event fires.", Color.Gray);
            // Iterating over a copy lets a row's remove click change _triggers without breaking
            // the enumeration.
            foreach (var t in new List<MapTriggerData>(_triggers))
            {
                // Conditions can be null on a trigger that never had any, so it counts as zero.
                int condN = t.Conditions?.Count ?? 0;
                // Example row: a trigger "Ambush" on WaveStart wave 3 with one condition and two
                // actions reads "Ambush   [wave 3 start]  if 1 cond  (2 actions)". The disabled
                // tag is appended only when Enabled is false.
                string row = $"{t.Name}   [{DescribeEvent(t)}]"
                           + (condN > 0 ? $"  if {condN} cond{(condN == 1 ? "" : "s")}" : "")
                           + $"  ({t.Actions.Count} action{(t.Actions.Count == 1 ? "" : "s")})"
                           + (t.Enabled ? "" : "  - DISABLED");
                if (RemovableRow(row, t.Enabled))
                {
                    // A selection also resets _scroll, so the detail view opens at the top.
                    if (RemoveClickedInstead) _triggers.Remove(t);
                    else { _sel = t; _selAction = null; _selCond = null; _scroll = 0; }
                }
            }
            // The new trigger is added and opened at once, with its defaults coming from
            // MapTriggerData's constructor.
            if (Button("+ New Trigger"))
            {
                var t = new MapTriggerData();
                _triggers.Add(t);
                _sel = t;
                _selAction = null;
                _selCond = null;
            }
        }

        private void WalkSelectedTrigger()
        {
            MapTriggerData t = _sel;
            // Going back keeps the trigger list but drops the action and condition selections, so
            // they cannot point into another trigger later.
            if (Button("< Back to trigger list"))
            {
                _sel = null;
                _selAction = null;
                _selCond = null;
                return;
            }
            // TextRow returning true starts name typing, which ProcessExtraTyping then handles.
            if (TextRow("Name", t.Name, _typingName)) _typingName = true;
            if (ToggleRow("Enabled", t.Enabled)) t.Enabled = !t.Enabled;

            // --- event + its params ---
            Header("Event  (when it fires)", Color.LightGray);
            if (DropdownRow("evt", "Event", Events, t.Event, out string ev)) t.Event = ev;
            switch (t.Event)
            {
                case "AfterSeconds":
                case "EverySeconds":
                    // EventSeconds is a float kept at least 1. Example: at 5 with a big step down,
                    // 5 + (-1)*10 = -5 becomes 1.
                    if (StepRow("Seconds", t.EventSeconds.ToString("0"), out int ds))
                        t.EventSeconds = Math.Max(1f, t.EventSeconds + ds * (_stepBig ? 10 : 1));
                    break;
                case "WaveStart":
                case "WaveComplete":
                    // Kept in 0..300. DescribeEvent treats 0 as every wave.
                    if (StepRow("Wave (0=every)", t.EventWave.ToString(), out int dw))
                        t.EventWave = Math.Clamp(t.EventWave + dw * (_stepBig ? 10 : 1), 0, 300);
                    break;
                case "HeroEntersTile":
                    if (StepRow("Tile X", t.EventTileX.ToString(), out int dx)) t.EventTileX = Math.Max(0, t.EventTileX + dx * (_stepBig ? 10 : 1));
                    if (StepRow("Tile Y", t.EventTileY.ToString(), out int dy)) t.EventTileY = Math.Max(0, t.EventTileY + dy * (_stepBig ? 10 : 1));
                    // A null action tells the host to write the picked tile into the event's tile
                    // fields. The panel closes and returns at once because Close clears _sel,
                    // which the remaining rows would need.
                    if (Button("Pick Tile (click the map)"))
                    {
                        OnPickTileRequested?.Invoke(t, null);
                        Close();
                        return;
                    }
                    break;
                case "UnitDies":
                    // Orange flags that no unit has been picked yet, cyan that one has.
                    Label("Unit: " + UnitLabel(t.EventUnitId), t.EventUnitId > 0 ? Color.Cyan : Color.Orange);
                    if (Button("Pick Unit (click it on the map)"))
                    {
                        OnPickUnitRequested?.Invoke(t, null);
                        Close();
                        return;
                    }
                    break;
            }

            // --- conditions ---
            Header("Conditions  (ALL must hold when the event fires)", Color.LightGray);
            // Creates the list before the loop and the Add button use it.
            t.Conditions ??= new List<TriggerConditionData>();
            for (int i = 0; i < t.Conditions.Count; i++)
            {
                TriggerConditionData c = t.Conditions[i];
                bool sel = _selCond == c;
                if (RemovableRow($"{i + 1}. {DescribeCondition(c)}", sel))
                {
                    // After a removal, i-- makes the next condition, now shifted into slot i, be
                    // visited instead of skipped.
                    if (RemoveClickedInstead) { t.Conditions.Remove(c); if (sel) _selCond = null; i--; }
                    else _selCond = c;
                }
            }
            if (Button("+ Add Condition"))
            {
                var c = new TriggerConditionData();
                t.Conditions.Add(c);
                _selCond = c;
            }
            // The Contains check hides the editor for a selection that was just removed or belongs
            // to another trigger.
            if (_selCond != null && t.Conditions.Contains(_selCond))
            {
                TriggerConditionData c = _selCond;
                Header("Edit Condition", Color.Gold);
                if (DropdownRow("cond", "Condition", ConditionTypes, c.Type, out string ct)) c.Type = ct;
                switch (c.Type)
                {
                    case "WaveAtLeast":
                    case "WaveAtMost":
                        // The A field holds a different quantity per condition type, each with its
                        // own step and floor: wave in 0..300 (step 1/10), gold at least 0 (step
                        // 100/1000), seconds at least 0 (step 5/30).
                        if (StepRow("Wave", c.A.ToString(), out int dwa)) c.A = Math.Clamp(c.A + dwa * (_stepBig ? 10 : 1), 0, 300);
                        break;
                    case "GoldAtLeast":
                        if (StepRow("Gold", c.A.ToString(), out int dg)) c.A = Math.Max(0, c.A + dg * (_stepBig ? 1000 : 100));
                        break;
                    case "TimeAtLeast":
                        if (StepRow("Seconds", c.A.ToString(), out int dt)) c.A = Math.Max(0, c.A + dt * (_stepBig ? 30 : 5));
                        break;
                    case "UnitAlive":
                    case "UnitDead":
                        Label("Unit: " + UnitLabel(c.UnitId), c.UnitId > 0 ? Color.Cyan : Color.Orange);
                        if (Button("Pick Unit (click it on the map)"))
                        {
                            // Passing the condition tells the host to write the picked unit into
                            // that condition's UnitId instead of the event's.
                            OnPickUnitRequested?.Invoke(t, c);
                            Close();
                            return;
                        }
                        break;
                }
            }

            // --- actions ---
            Header("Actions  (run in order)", Color.LightGray);
            for (int i = 0; i < t.Actions.Count; i++)
            {
                TriggerActionData a = t.Actions[i];
                bool sel = _selAction == a;
                if (RemovableRow($"{i + 1}. {DescribeAction(a)}", sel))
                {
                    // Same removal handling as conditions: i-- keeps the next action from being
                    // skipped.
                    if (RemoveClickedInstead) { t.Actions.Remove(a); if (sel) _selAction = null; i--; }
                    else _selAction = a;
                }
            }
            if (Button("+ Add Action"))
            {
                var a = new TriggerActionData();
                t.Actions.Add(a);
                _selAction = a;
            }
            // As with conditions, the editor appears only for an action still in this trigger.
            if (_selAction != null && t.Actions.Contains(_selAction))
            {
                TriggerActionData a = _selAction;
                Header("Edit Action", Color.Gold);
                if (DropdownRow("act", "Type", ActionTypes, a.Type, out string at)) a.Type = at;
                switch (a.Type)
                {
                    case "ChatMessage":
                        // Starting text typing here routes later keys into _selAction.Text through
                        // ProcessExtraTyping.
                        if (TextRow("Message", a.Text ?? "", _typingText))
                        {
                            _typingText = true;
                        }
                        break;
                    case "SpawnMonster":
                    {
                        // An id that is not a defined MonsterType shows as its number, which
                        // matches no dropdown entry.
                        string curName = Enum.GetName(typeof(MonsterType), a.MonsterTypeId) ?? a.MonsterTypeId.ToString();
                        if (DropdownRow("mon", "Monster", MonsterNames, curName, out string newName))
                        {
                            int i = Array.IndexOf(MonsterNames, newName);
                            // IndexOf maps the chosen name back through the parallel MonsterIds
                            // array. A name it cannot find leaves the id unchanged.
                            if (i >= 0) a.MonsterTypeId = MonsterIds[i];
                        }
                        var info = EntryTable.Find(a.MonsterTypeId);
                        // The preview shows only the first frame: a FrameWidth x FrameHeight
                        // rectangle at the texture origin.
                        if (info.Texture != null) PreviewRow(info.Texture, new Rectangle(0, 0, info.FrameWidth, info.FrameHeight), 96);
                        // Count stays in 1..50. Health is kept at least 1 (step 25/250) and Damage
                        // at least 0 (step 5/50), both using long arithmetic.
                        if (StepRow("Count", a.Count.ToString(), out int d1)) a.Count = Math.Clamp(a.Count + d1 * (_stepBig ? 10 : 1), 1, 50);
                        if (StepRow("Health", a.Health.ToString(), out int d2)) a.Health = Math.Max(1, a.Health + d2 * (_stepBig ? 250L : 25L));
                        if (StepRow("Damage", a.Damage.ToString(), out int d3)) a.Damage = Math.Max(0, a.Damage + d3 * (_stepBig ? 50L : 5L));
                        WalkTileRows(a);
                        break;
                    }
                    case "PlayEffect":
                    {
                        // The names come from TriggerEffects' reflection-built catalogue, sorted
                        // case-insensitively.
                        string[] names = TriggerEffects.Names;
                        if (names.Length == 0)
                        {
                            Label("(no effects available in this build)", Color.Gray);
                            WalkTileRows(a);
                            break;
                        }
                        // An empty Text falls back to the first effect name. If the dropdown does
                        // not change it, that name is written back, so the stored action matches
                        // what the row shows.
                        string cur = string.IsNullOrEmpty(a.Text) ? names[0] : a.Text;
                        if (DropdownRow("fx", "Effect", names, cur, out string fx)) a.Text = fx;
                        else if (string.IsNullOrEmpty(a.Text)) a.Text = cur;
                        WalkTileRows(a);
                        break;
                    }
                    case "Shockwave":
                        // A = radius in px, at least 200.
                        if (StepRow("Radius", Math.Max(200L, a.A).ToString(), out int dr))
                            a.A = Math.Max(200L, Math.Max(200L, a.A) + dr * (_stepBig ? 500L : 100L));
                        WalkTileRows(a);
                        break;
                    case "ScreenShake":
                        // A = intensity 1..40.
                        if (StepRow("Intensity", Math.Max(1L, a.A).ToString(), out int di))
                            a.A = Math.Clamp(Math.Max(1L, a.A) + di, 1L, 40L);
                        break;
                    case "LightFlash":
                        // A = radius in px, at least 400.
                        if (StepRow("Radius", Math.Max(400L, a.A).ToString(), out int dl))
                            a.A = Math.Max(400L, Math.Max(400L, a.A) + dl * (_stepBig ? 500L : 100L));
                        WalkTileRows(a);
                        break;
                    case "GiveGold":
                        // Gold steps by 100, or 1000 with a big step, and never goes below 0.
                        if (StepRow("Amount", a.A.ToString(), out int gold))
                            a.A = Math.Max(0L, a.A + gold * (_stepBig ? 1000L : 100L));
                        break;
                    case "TeleportMonsters":
                        // destination = the action's tile (+ tile pick).
                        WalkTileRows(a);
                        break;
                    case "BuffMonsters":
                        // A = damage %, B = health % (negative -> a nerf).
                        if (StepRow("Damage %", a.A.ToString(), out int dbd))
                            a.A = Math.Clamp(a.A + dbd * (_stepBig ? 25L : 5L), -90L, 1000L);
                        if (StepRow("Health %", a.B.ToString(), out int dbh))
                            a.B = Math.Clamp(a.B + dbh * (_stepBig ? 25L : 5L), -90L, 1000L);
                        break;
                }
            }
        }

        /// <summary>Tile X/Y steppers + a Pick Tile button for an action's own destination tile.</summary>
        private void WalkTileRows(TriggerActionData a)
        {
            // Tile coordinates are floored at 0 with no upper bound here.
            if (StepRow("Tile X", a.TileX.ToString(), out int dx)) a.TileX = Math.Max(0, a.TileX + dx * (_stepBig ? 10 : 1));
            if (StepRow("Tile Y", a.TileY.ToString(), out int dy)) a.TileY = Math.Max(0, a.TileY + dy * (_stepBig ? 10 : 1));
            if (Button("Pick Tile (click the map)"))
            {
                // Passing _sel with the action tells the host to write the picked tile into this
                // action's own TileX/TileY.
                OnPickTileRequested?.Invoke(_sel, a);
                Close();
            }
        }

        /// <summary>
        /// The default branch covers GameStart and any unrecognised event string.
        /// </summary>
        private string DescribeEvent(MapTriggerData t)
        {
            switch (t.Event)
            {
                case "AfterSeconds": return $"after {t.EventSeconds:0}s";
                case "EverySeconds": return $"every {t.EventSeconds:0}s";
                case "WaveStart": return t.EventWave > 0 ? $"wave {t.EventWave} start" : "every wave start";
                case "WaveComplete": return t.EventWave > 0 ? $"wave {t.EventWave} end" : "every wave end";
                case "HeroEntersTile": return $"hero at ({t.EventTileX},{t.EventTileY})";
                case "UnitDies": return UnitLabel(t.EventUnitId) + " dies";
                default: return "game start";
            }
        }

        /// <summary>
        /// Unknown condition types show their raw type string.
        /// </summary>
        private string DescribeCondition(TriggerConditionData c)
        {
            switch (c.Type)
            {
                case "WaveAtLeast": return $"wave >= {c.A}";
                case "WaveAtMost": return $"wave <= {c.A}";
                case "GoldAtLeast": return $"gold >= {c.A}";
                case "TimeAtLeast": return $"time >= {c.A}s";
                case "UnitAlive": return UnitLabel(c.UnitId) + " alive";
                case "UnitDead": return UnitLabel(c.UnitId) + " dead";
                case "HeroAlive": return "hero alive";
                case "HeroDead": return "hero dead";
                default: return c.Type;
            }
        }

        private static string DescribeAction(TriggerActionData a)
        {
            switch (a.Type)
            {
                case "ChatMessage": return "Say \"" + a.Text + "\"";
                // For a MonsterTypeId that is not a defined member, Enum.GetName returns null and
                // the monster name is left blank in the row.
                case "SpawnMonster": return $"Spawn {a.Count}x {Enum.GetName(typeof(MonsterType), a.MonsterTypeId)} at ({a.TileX},{a.TileY})";
                case "PlayEffect": return $"Effect {a.Text} at ({a.TileX},{a.TileY})";
                case "Shockwave": return $"Shockwave at ({a.TileX},{a.TileY})";
                case "ScreenShake": return $"Screen shake";
                case "LightFlash": return $"Light flash at ({a.TileX},{a.TileY})";
                case "GiveGold": return $"Give {a.A} gold";
                case "TeleportMonsters": return $"Teleport monsters to ({a.TileX},{a.TileY})";
                case "BuffMonsters": return $"Buff monsters +{a.A}% dmg +{a.B}% hp";
                default: return a.Type;
            }
        }
    }
}
