/*
 * Edits one placed hero in the map editor. Open binds a PlacedHeroData and the custom item
 * library, and each WalkPanel pass lays out rows and writes any clicked change straight into that
 * hero object. Rows report clicks through their return values and out deltas from the base panel,
 * so every edit is applied in the same pass that draws it. Deletion and trigger creation go to
 * whoever set the two callbacks. The panel stays bound until Close or CloseIfSelectedAt clears
 * Selected.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;
namespace EvvaBex.MapEditor
{
    internal class HeroEditorPanel : EditorPanelBase
    {
        public PlacedHeroData? Selected { get; private set; }

        /// <summary>
        /// Invoked by the Delete Hero button with the selected hero; the panel closes itself right
        /// after the call.
        /// </summary>
        public System.Action<PlacedHeroData>? OnDeleteRequested;
        public System.Action<PlacedHeroData>? OnAddTriggerRequested;

        /// Class icon for the given hero class.
        internal static Texture2D ClassIconFor(string heroClass)
        {
            var t = GameSession.GetInstance().textures;
            // Matching is exact and case-sensitive, so any other spelling gets the default icon.
            return heroClass switch
            {
                "Tank"    => t.GetTexture232(),
                "Holy"    => t.GetTexture25(),
                "Shadow"  => t.GetTexture24(),
                "Warrior" => t.LoadTexture("warrior_hero_icon"),
                _         => t.GetTexture22(),
            };
        }

        public HeroEditorPanel(SpriteFont font, Texture2D pixel) : base(font, pixel) { }

        protected override bool HasSelection => Selected != null;
        protected override List<CustomItemData>? SelectedItemList => Selected?.Items;
        protected override int MaxItems => 2;

        /// <summary>
        /// WalkPanel reads Selected with a null-forgiving operator and no check, so Open must be
        /// called before the panel is drawn.
        /// </summary>
        public void Open(PlacedHeroData hero, List<CustomItemData> library)
        {
            Selected = hero;
            _library = library;
            ResetView();
        }

        public void Close() => Selected = null;

        // Close the panel when the selected hero is removed - otherwise edits
        // after that point would write into an orphaned PlacedHeroData that
        // never gets compiled into the level.
        public void CloseIfSelectedAt(int tileX, int tileY)
        {
            // Matching is by tile position only, so removing anything at the hero's tile also
            // closes the panel.
            if (Selected != null && Selected.TileX == tileX && Selected.TileY == tileY)
                Close();
        }

        /// <summary>
        /// The Class row cycles through the HeroClass names in their declared order.
        /// </summary>
        private static readonly string[] Classes = Enum.GetNames(typeof(HeroClass));

        protected override void WalkPanel()
        {
            var hero = Selected!;
            Header($"Hero  ({hero.TileX},{hero.TileY})", Color.Gold);
            // Class icon preview, then the Class / Owner rows under it.
            PreviewRow(ClassIconFor(hero.HeroClass), null, 96);

            if (CycleRow("Class", hero.HeroClass, out int dir) && dir != 0)
            {
                hero.HeroClass = CycleValue(Classes, hero.HeroClass, dir);
                hero.Abilities.Clear();          // picks belong to the old class
            }
            if (CycleRow("Owner", hero.EnemyOwned ? "Enemy AI" : "Player", out dir) && dir != 0)
                hero.EnemyOwned = !hero.EnemyOwned;

            // Each click moves the level by 1, or by 10 when the big-step flag is set, and the
            // result is clamped to 1..100; for example, level 95 with a big step up gives 105,
            // which is stored as 100.
            if (StepRow("Level", hero.Level.ToString(), out int dl)) hero.Level = Math.Clamp(hero.Level + dl * (_stepBig ? 10 : 1), 1, 100);
            if (ToggleRow("Allowed to be leveled", hero.AllowLeveling)) hero.AllowLeveling = !hero.AllowLeveling;

            Header("Bonus Stats  (added on top)", Color.LightGray);
            // Bonus stats never drop below zero; for example, Bonus HP 30 with one small step down
            // gives 30 - 50 = -20, which is stored as 0.
            if (StepRow("Bonus HP", hero.BonusHealth.ToString(), out int dhp))          hero.BonusHealth   = Math.Max(0L, hero.BonusHealth + (_stepBig ? 500L : 50L) * dhp);
            if (StepRow("Bonus Dmg", hero.BonusDamage.ToString(), out int ddmg))        hero.BonusDamage   = Math.Max(0L, hero.BonusDamage + (_stepBig ? 50L : 5L) * ddmg);
            if (StepRow("Bonus Armor", hero.BonusArmor.ToString(), out int darm))       hero.BonusArmor    = Math.Max(0L, hero.BonusArmor + (_stepBig ? 10L : 1L) * darm);
            if (StepRow("Bonus Speed", hero.BonusMoveSpeed.ToString("0"), out int dsp))  hero.BonusMoveSpeed = Math.Max(0f, hero.BonusMoveSpeed + (_stepBig ? 50f : 10f) * dsp);

            if (!hero.EnemyOwned)
            {
                // The class string is parsed ignoring case; if it names no HeroClass, neither the
                // ability list nor the passive list is shown.
                if (Enum.TryParse<HeroClass>(hero.HeroClass, true, out var cls))
                {
                    Header("Abilities", Color.LightGray);
                    foreach (var ab in UpgradeCatalog.UpgradesFor(cls))
                    {
                        // Abilities and passives share the one Abilities name list, so a toggle
                        // adds or removes just that name.
                        bool on = hero.Abilities.Contains(ab.Name);
                        if (ToggleRow(ab.Description, on))
                        {
                            if (on) hero.Abilities.Remove(ab.Name);
                            else    hero.Abilities.Add(ab.Name);
                        }
                    }

                    Header("Passives", Color.LightGray);
                    foreach (var p in UpgradeCatalog.SpecialUpgradesFor(cls))
                    {
                        bool on = hero.Abilities.Contains(p.Name);
                        if (ToggleRow(p.Description, on))
                        {
                            if (on) hero.Abilities.Remove(p.Name);
                            else    hero.Abilities.Add(p.Name);
                        }
                    }
                }
            }
            else
            {
                Label("(enemy guards use class AI - no ability picks)", Color.Gray);
            }

            WalkItemsSection();

            Header("", Color.White);
            // Shortcut to place a trigger that fires when this hero dies.
            if (Button("+ Trigger on this unit (on death)", danger: false)) { OnAddTriggerRequested?.Invoke(Selected!); return; }
            // Close runs after the callback, so Selected is still set while the handler runs.
            if (Button("Delete Hero", danger: true)) { OnDeleteRequested?.Invoke(Selected!); Close(); }
        }
    }
}
