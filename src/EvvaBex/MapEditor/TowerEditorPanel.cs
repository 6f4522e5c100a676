/*
 * Edits a placed tower in place through EditorPanelBase's row controls. Open sets the tower and
 * the item library and ends any name typing. Each WalkPanel pass lays out the rows, applies clicks
 * to the PlacedTowerData at once, and then drops abilities that no longer match the chosen element
 * or sub-element. Name entry runs through the base class's extra-typing hooks while _typingName is
 * set, and delete or trigger requests leave through callbacks.
 */
using App.Rendering;
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvvaBex.MapEditor
{
    // ==================== TOWER EDITOR PANEL ====================
    // Built on EditorPanelBase's tunable-knob UI: rename, owner, tier, and
    // ±-adjustable stat overrides with the shared "-1 = use the tower's own
    // stat" convention. Shared pieces (preview, −/+ steppers, the element
    // cycle, the tunable-number steppers) live in EditorPanelBase.

    class TowerEditorPanel : EditorPanelBase
    {
        public PlacedTowerData Selected { get; private set; }
        public Action<PlacedTowerData> OnDeleteRequested;
        public Action<PlacedTowerData> OnAddTriggerRequested;

        /// <summary>
        /// True while the Name row is taking keystrokes. Clicking the row sets it; it is cleared
        /// when typing finishes and by Open, Close or CancelExtraTyping.
        /// </summary>
        private bool _typingName;

        public TowerEditorPanel(SpriteFont font, Texture2D pixel) : base(font, pixel) { }

        protected override bool HasSelection => Selected != null;
        /// <summary>
        /// Items come from the selected tower, or null when no tower is open, with at most 6
        /// allowed.
        /// </summary>
        protected override List<CustomItemData> SelectedItemList => Selected?.Items;
        protected override int MaxItems => 6;

        // Every ability id, from the SpellKeys string constants.
        private static readonly string[] AllUnlocks = typeof(SpellKeys)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.IsLiteral && f.FieldType == typeof(string))
            .Select(f => (string)f.GetRawConstantValue())
            .OrderBy(s => s)
            .ToArray();

        // Tower attack-draw types.
        private static readonly string[] AttackTypes =
        {
            "Default", "Sun Tower", "Missile Tower", "Blossom Tower", "Havoc Tower",
            "Angelic Tower", "Chi Tower", "Electric Tower", "Fairy Tower", "Radiation Tower",
            "Overload Tower", "Florb Tower", "Blade Tower", "Nova Tower"
        };

        /// <summary>
        /// Stores the tower and the item library, stops any name typing and resets the view, so
        /// each opening starts fresh.
        /// </summary>
        public void Open(PlacedTowerData tower, List<CustomItemData> library)
        {
            Selected = tower;
            _library = library;
            _typingName = false;
            ResetView();
        }

        public void Close() { Selected = null; _typingName = false; }

        public void CloseIfSelectedAt(int tileX, int tileY)
        {
            if (Selected != null && Selected.TileX == tileX && Selected.TileY == tileY) Close();
        }

        // The rename line types through the extra-typing hook.
        protected override void CancelExtraTyping() => _typingName = false;

        /// <summary>
        /// Returns false when the name is not being typed, which leaves the keys to the base class.
        /// Otherwise the name is edited up to 24 characters and written back each frame, and typing
        /// ends when HandleTyping returns true.
        /// </summary>
        protected override bool ProcessExtraTyping(KeyboardState kb, KeyboardState prevKb)
        {
            if (!_typingName) return false;

            string n = Selected.CustomName;
            if (HandleTyping(kb, prevKb, ref n, 24)) _typingName = false;
            Selected.CustomName = n;
            return true;
        }

        protected override void WalkPanel()
        {
            PlacedTowerData t = Selected;
            Header($"{t.Type}  ({t.TileX},{t.TileY})", Color.Gold);

            if (TextRow("Name", string.IsNullOrEmpty(t.CustomName) ? "(none)" : t.CustomName, _typingName)) _typingName = true;
            // Owner has only two states, so any non-zero delta flips EnemyOwned.
            if (CycleRow("Owner", t.EnemyOwned ? "Enemy AI" : "Player", out var explv) && explv != 0) t.EnemyOwned = !t.EnemyOwned;
            // Tier steps by 1, or by 10 when _stepBig is set, and is clamped to 1..100. Example:
            // tier 95 plus one large step gives 100.
            if (StepRow("Tier", t.Tier.ToString(), out var td)) t.Tier = Math.Clamp(t.Tier + td * (_stepBig ? 10 : 1), 1, 100);

            Header("Stats  (default = tower's own)", Color.LightGray);
            // Any negative value shows as 'default'. StepLong and StepFloat receive the current
            // value, the delta, the step size (5 damage, 25 HP, 25 range, 0.05 s cooldown, 1 crit)
            // and −1.
            if (StepRow("Damage", t.Damage < 0 ? "default" : t.Damage.ToString(), out var dd)) t.Damage = StepLong(t.Damage, dd, 5, -1);
            if (StepRow("Max HP", t.MaxHealth < 0 ? "default" : t.MaxHealth.ToString(), out var hd)) t.MaxHealth = StepLong(t.MaxHealth, hd, 25, -1);
            if (StepRow("Range", t.Range < 0 ? "default" : ((int)t.Range).ToString(), out var rd)) t.Range = StepFloat(t.Range, rd, 25, -1, 0);
            if (StepRow("Cooldown", t.AttackCooldown < 0 ? "default" : t.AttackCooldown.ToString("0.00") + "s", out var cd)) t.AttackCooldown = StepFloat(t.AttackCooldown, cd, 0.05f, -1, 0.05f);
            if (StepRow("Crit %", t.CritChance < 0 ? "default" : t.CritChance.ToString("0"), out var kd)) t.CritChance = StepFloat(t.CritChance, kd, 1f, -1, 0);

            Header("Passives & Attack", Color.LightGray);
            if (CycleRow("Element", t.Element, out var Ed) && Ed != 0) t.Element = CycleValue(Elements, t.Element, Ed);
            if (CycleRow("Sub-Element", t.SubElement, out var Sd) && Sd != 0) t.SubElement = CycleValue(Elements, t.SubElement, Sd);
            if (CycleRow("Attack Type", t.AttackType, out var Ad) && Ad != 0) t.AttackType = CycleValue(AttackTypes, t.AttackType, Ad);

            // The tower's kit = its element + sub-element unlock sets.
            // Picking a different element retires the old one's chosen abilities.
            Header("Abilities", Color.LightGray);
            // The kit is every ability id that starts with the element or sub-element name
            // followed by an underscore, and 'None' adds nothing. The row label shows only the
            // part after the first underscore.
            List<string> kit = AllUnlocks.Where(id =>
                (t.Element != "None" && id.StartsWith(t.Element + "_")) ||
                (t.SubElement != "None" && id.StartsWith(t.SubElement + "_"))).ToList();
            if (kit.Count == 0) Label("(pick an Element to unlock abilities)", Color.Gray);
            else
            {
                foreach (string id in kit)
                {
                    bool picked = t.Abilities.Contains(id);
                    if (ToggleRow(id.Substring(id.IndexOf('_') + 1), picked))
                    {
                        // A toggle flips the id's membership in t.Abilities.
                        if (picked) t.Abilities.Remove(id); else t.Abilities.Add(id);
                    }
                }
            }
            // Abilities whose element is no longer selected are removed, so changing an
            // element discards its old picks, also when the kit is left empty.
            t.Abilities.RemoveAll(id => !(t.Element != "None" && id.StartsWith(t.Element + "_")) &&
                                         !(t.SubElement != "None" && id.StartsWith(t.SubElement + "_")));

            WalkItemsSection();

            Header("", Color.White);   // spacer
            // Returning here skips the Delete button for this pass, so one walk raises at most one
            // of the two requests.
            if (Button("+ Trigger on this unit (on death)", false)) { OnAddTriggerRequested?.Invoke(Selected); return; }
            if (Button("Delete Tower", true))
            {
                OnDeleteRequested?.Invoke(Selected);
                Close();
            }
        }
    }
}
