/*
 * Runs a full-screen panel tied to a Building, with two modes. In combine mode, two items are
 * moved from the backpack or the caster's abilities into input slots and merged for gold. In
 * inventory mode, items move between the caster and the backpack. Open resets all state; after
 * that, Update and Draw run each frame, and each calls UpdateLayout first, so hit tests and
 * drawing use the same rectangles. Update turns mouse-button edges into moves between the inputs
 * array, the backpack list and the caster. Draw only reads that state plus a cached combine
 * preview, and items that cannot go back to the backpack become LootBeacon rewards.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hud
{
    /// <summary>
    /// Keeps all panel state in instance fields. It reaches the player, backpack, gold, random
    /// source and message lists through GameSession.GetInstance() on each call instead of storing
    /// them.
    /// </summary>
    internal class CombinePanel
    {
        /// <summary>
        /// Equals the literal 1000 that the cost code passes to ScaleCost as the price of a single
        /// combine.
        /// </summary>
        public const int BaseCraftCost = 1000;

        public const int DisplayCountCap = 100;

        /// <summary>
        /// Same value as the 0.2 second window after opening during which Update ignores clicks.
        /// </summary>
        private const float ClickDelay = 0.2f;

        /// <summary>
        /// Gates Update and Draw. Open sets it when it accepts a target, and Close clears it.
        /// </summary>
        private bool isOpen;

        /// <summary>
        /// The building the panel works on. Its Level2 is passed to every combine call and shown in
        /// the headings, and Update closes the panel as soon as it is null or HasHealth() is false.
        /// </summary>
        private Building building;

        /// <summary>
        /// Seconds since Open. It drives every looping animation: pulses, glints, the portrait bob
        /// and the hue of godly items.
        /// </summary>
        private float time;

        /// <summary>
        /// Also seconds since Open, reset and advanced together with time. It feeds the intro
        /// slide, the fade-in alpha and the 0.2 second click lock.
        /// </summary>
        private float openTime;

        /// <summary>
        /// Set by Open. While true, Update ignores input until both mouse buttons are seen
        /// released, so a button already held when the panel opens is not taken as a click inside
        /// it.
        /// </summary>
        private bool waitForRelease;

        /// <summary>
        /// Mouse state from the previous Update. A click is counted only on the frame a button goes
        /// from Released to Pressed.
        /// </summary>
        private MouseState previousMouse;

        /// <summary>
        /// Outer panel bounds. UpdateLayout rebuilds them every frame, so they follow screen size
        /// and the intro slide; a left click outside them closes the panel.
        /// </summary>
        private Rectangle panelRect;

        private Rectangle closeButtonRect;

        private Rectangle portraitRect;

        /// <summary>
        /// The caster and combine sections both start at the top of the right column and overlap.
        /// Only the one for the current mode is drawn and hit-tested.
        /// </summary>
        private Rectangle casterSectionRect;

        private Rectangle backpackSectionRect;

        /// <summary>
        /// One rectangle per caster inventory slot, used in inventory mode. UpdateLayout clears and
        /// refills it to match GetInventoryCapacity().
        /// </summary>
        private readonly List<Rectangle> casterSlotRects = new List<Rectangle>(8);

        /// <summary>
        /// Fixed 50 cells, the 10 by 5 backpack grid. Index i lines up with LocalPlayer.Items[i],
        /// and cells past the item count are drawn empty.
        /// </summary>
        private readonly Rectangle[] backpackSlotRects = new Rectangle[50];

        /// <summary>
        /// Together with BackpackRows this gives the 50 cells the layout fills; UpdateLayout uses
        /// the literals 10 and 5 directly.
        /// </summary>
        private const int BackpackColumns = 10;

        private const int BackpackRows = 5;

        /// <summary>
        /// Hover blend from 0 to 1, moved by UpdateHover and used to tint the close button.
        /// </summary>
        private float closeHover;

        /// <summary>
        /// The last item made by CombineSelected. DrawSlot compares items by reference to give it a
        /// blinking gold highlight while highlightTimer is above zero.
        /// </summary>
        private ItemDefinition highlightedItem;

        private float highlightTimer;

        /// <summary>
        /// Strength of the portrait ring and aura, decaying toward zero in Update. Open resets it
        /// to zero.
        /// </summary>
        private float portraitPulse;

        /// <summary>
        /// Set to 1 when a combine is refused. Update decays it at 2.5 per second, so the hovered
        /// button shakes for 0.4 seconds.
        /// </summary>
        private float shakeTimer;

        /// <summary>
        /// True for combine mode, false for inventory mode. Open starts in combine mode, and every
        /// way of leaving it returns the inputs first.
        /// </summary>
        private bool combineMode;

        /// <summary>
        /// The two combine inputs. An item put here has already been removed from the backpack or
        /// the caster, so the panel holds it until ReturnInput, ReturnAllInputs or a combine takes
        /// it out.
        /// </summary>
        private readonly IItem[] inputs = new IItem[2];

        /// <summary>
        /// Index into inputs whose model wins the combine, or -1 when none is chosen. The trait and
        /// element choices below follow the same rule, and ResetChoices sets all three back to -1
        /// whenever an input changes.
        /// </summary>
        private int modelChoice = -1;

        private int traitChoice = -1;

        private int elementChoice = -1;

        /// <summary>
        /// Two clickable boxes per choice row, one per input. They are only hit-tested while the
        /// matching Has...Choice method is true.
        /// </summary>
        private readonly Rectangle[] modelChoiceRects = new Rectangle[2];

        private readonly Rectangle[] traitChoiceRects = new Rectangle[2];

        private readonly Rectangle[] elementChoiceRects = new Rectangle[2];

        private Rectangle modeToggleRect;

        private Rectangle combineSectionRect;

        /// <summary>
        /// Slot 0 and slot 1 line up with inputs[0] and inputs[1]; clicking an occupied slot sends
        /// that item back.
        /// </summary>
        private readonly Rectangle[] inputSlotRects = new Rectangle[2];

        private Rectangle resultSlotRect;

        private Rectangle combineButtonRect;

        private Rectangle returnButtonRect;

        /// <summary>
        /// Pressing this button arms combineAllConfirmTimer, and a second press within 2.5 seconds
        /// runs CombineAll.
        /// </summary>
        private Rectangle combineAllButtonRect;

        /// <summary>
        /// Smaller copy of the caster slots shown above the recipe in combine mode. These are the
        /// slots Update tests in that mode instead of casterSlotRects.
        /// </summary>
        private readonly List<Rectangle> combineCasterSlotRects = new List<Rectangle>(8);

        private float combineAllHover;

        /// <summary>
        /// Seconds left to confirm CombineAll. Update subtracts dt without clamping, so it can go
        /// below zero; every check uses &gt; 0.
        /// </summary>
        private float combineAllConfirmTimer;

        private float toggleHover;

        private float combineHover;

        private float returnHover;

        /// <summary>
        /// Strength of the ring and aura around the result slot after a combine, decaying at 0.8
        /// per second, which is 1.25 seconds from 1.
        /// </summary>
        private float resultFlash;

        /// <summary>
        /// Cache key for PreviewResult: the two inputs by reference, the building level and the
        /// three choices. The combined item is rebuilt only when one of these differs.
        /// </summary>
        private IItem previewFirst;

        private IItem previewSecond;

        private IItem previewResult;

        private int previewLevel = -1;

        private int previewModelChoice = -1;

        private int previewTraitChoice = -1;

        private int previewElementChoice = -1;

        /// <summary>
        /// Fixed palette shared by all drawing methods; each is multiplied by the fade-in alpha at
        /// draw time.
        /// </summary>
        private static readonly Color DeepColor = new Color(12, 10, 22);

        private static readonly Color PanelColor = new Color(20, 16, 34);

        private static readonly Color Gold = new Color(255, 215, 0);

        private static readonly Color GoldLight = new Color(255, 240, 170);

        private static readonly Color GoldDark = new Color(120, 90, 10);

        private static readonly Color Violet = new Color(180, 100, 255);

        private static readonly Color TextLight = new Color(200, 190, 230);

        private static readonly Color TextMuted = new Color(140, 130, 170);

        private static readonly Color SlotColor = new Color(18, 24, 44);

        private static readonly Color SlotBorder = new Color(60, 66, 96);

        #region Choices

        /// <summary>
        /// A model row is offered only when both inputs are set, both have a model, and their
        /// Tooltip strings differ. Two items with equal tooltips leave nothing to pick.
        /// </summary>
        private bool HasModelChoice()
        {
            return this.inputs[0] != null && this.inputs[1] != null && this.inputs[0].HasModel && this.inputs[1].HasModel && this.inputs[0].Tooltip != this.inputs[1].Tooltip;
        }

        private bool HasTraitChoice()
        {
            // Offered when both inputs carry a trait other than None and the two trait values
            // differ.
            return this.inputs[0] != null && this.inputs[1] != null && this.inputs[0].Traits != EvvaBex.ItemTrait.None && this.inputs[1].Traits != EvvaBex.ItemTrait.None && this.inputs[0].Traits != this.inputs[1].Traits;
        }

        private bool HasElementChoice()
        {
            // Same rule for elements: both must have an element other than None, and the two must
            // differ.
            return this.inputs[0] != null && this.inputs[1] != null && this.inputs[0].Element != EvvaBex.ElementType.None && this.inputs[1].Element != EvvaBex.ElementType.None && this.inputs[0].Element != this.inputs[1].Element;
        }

        /// <summary>
        /// Returns 1 only when both inputs exist and inputs[1] has strictly higher rarity; equal
        /// rarity or a missing input gives 0. DrawCombineSection uses it to highlight a box while
        /// no choice has been clicked.
        /// </summary>
        private int DefaultChoiceIndex()
        {
            if (this.inputs[0] == null || this.inputs[1] == null || this.inputs[1].Rarity <= this.inputs[0].Rarity)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Maps modelChoice to the chosen input, or null while it is -1. So the highlighted default
        /// in a choice row is not passed to the factory until the player clicks it.
        /// </summary>
        private IItem ModelSource()
        {
            if (this.modelChoice < 0)
            {
                return null;
            }
            return this.inputs[this.modelChoice];
        }

        private IItem TraitSource()
        {
            if (this.traitChoice < 0)
            {
                return null;
            }
            return this.inputs[this.traitChoice];
        }

        private IItem ElementSource()
        {
            if (this.elementChoice < 0)
            {
                return null;
            }
            return this.inputs[this.elementChoice];
        }

        /// <summary>
        /// Called whenever an input is added or removed, so a choice index never points at an item
        /// that has left its slot.
        /// </summary>
        private void ResetChoices()
        {
            this.modelChoice = -1;
            this.traitChoice = -1;
            this.elementChoice = -1;
        }

        #endregion Choices

        #region Public API

        /// <summary>Whether the panel is open.</summary>
        public bool IsOpen()
        {
            // Draw and Update both return at once while this is false.
            return this.isOpen;
        }

        /// <summary>The building the panel is open on.</summary>
        public Building CurrentStage()
        {
            return this.building;
        }

        /// <summary>
        /// Does nothing when the target is null or the session has no active layout. Otherwise it
        /// resets every timer, hover value, input and choice so no state carries over from an
        /// earlier opening.
        /// </summary>
        public void Open(Building target)
        {
            if (target == null || !GameSession.GetInstance().HasActiveLayout())
            {
                return;
            }
            this.building = target;
            this.isOpen = true;
            this.time = 0f;
            this.openTime = 0f;
            // Together with the openTime check in Update, this keeps the button press that opened
            // the panel from also hitting something inside it.
            this.waitForRelease = true;
            this.closeHover = 0f;
            this.highlightedItem = null;
            this.highlightTimer = 0f;
            this.portraitPulse = this.shakeTimer = 0f;
            // The panel always opens in combine mode with both inputs empty.
            this.combineMode = true;
            this.inputs[0] = this.inputs[1] = null;
            this.ResetChoices();
            this.toggleHover = this.combineHover = this.returnHover = 0f;
            this.combineAllConfirmTimer = 0f;
            this.resultFlash = 0f;
            // Seeds edge detection with the current mouse, so a button already down is not read as
            // a new press on the first frame.
            this.previousMouse = ScaledMouse.GetScaledState();
            GameSession.GetInstance().Hud?.Collapse();
            AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect15(), 0.8f);
        }

        /// <summary>Closes the panel and returns both inputs to the backpack.</summary>
        public void Close()
        {
            // Inputs go back to the backpack, or to loot beacons, before the panel forgets them;
            // otherwise items held in inputs would be lost.
            this.ReturnAllInputs();
            this.combineMode = false;
            this.isOpen = false;
            this.building = null;
        }

        public bool ContainsPoint(Point point)
        {
            // Ignores the point and returns isOpen, so every point counts as inside while the
            // panel is open.
            return this.isOpen;
        }

        #endregion Public API

        #region Update

        /// <summary>
        /// Per-frame logic. It decays timers, closes when the building or player is gone, refreshes
        /// layout and hover values, then handles at most one click. Each branch returns after
        /// acting, so the order of the checks sets priority: close, mode toggle, then the controls
        /// of the current mode, then click-outside.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!this.isOpen)
            {
                return;
            }
            GameSession session = GameSession.GetInstance();
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            this.time += dt;
            this.openTime += dt;
            // Decay rates per second: highlight 1, portrait pulse 0.9, shake 2.5, result flash
            // 0.8. Each is clamped at zero.
            if (this.highlightTimer > 0f)
            {
                this.highlightTimer = Math.Max(0f, this.highlightTimer - dt);
            }
            if (this.portraitPulse > 0f)
            {
                this.portraitPulse = Math.Max(0f, this.portraitPulse - dt * 0.9f);
            }
            if (this.shakeTimer > 0f)
            {
                this.shakeTimer = Math.Max(0f, this.shakeTimer - dt * 2.5f);
            }
            if (this.resultFlash > 0f)
            {
                this.resultFlash = Math.Max(0f, this.resultFlash - dt * 0.8f);
            }
            // Runs after the timers decay. Because it returns here when session.player is null,
            // later code can read caster.Abilities without a null check.
            if (this.building == null || !this.building.HasHealth() || session.player == null)
            {
                this.Close();
                return;
            }
            // Layout must be rebuilt before any hit test so the rectangles match what Draw shows
            // this frame, including the intro slide offset.
            this.UpdateLayout();
            MouseState mouse = ScaledMouse.GetScaledState();
            Point mousePos = mouse.Position;
            UpdateHover(ref this.closeHover, this.closeButtonRect.Contains(mousePos), dt);
            UpdateHover(ref this.toggleHover, this.modeToggleRect.Contains(mousePos), dt);
            // The three combine-mode hover values are held false outside combine mode, so they
            // fade out instead of staying lit on hidden buttons.
            UpdateHover(ref this.combineHover, this.combineMode && this.combineButtonRect.Contains(mousePos), dt);
            UpdateHover(ref this.returnHover, this.combineMode && this.returnButtonRect.Contains(mousePos), dt);
            UpdateHover(ref this.combineAllHover, this.combineMode && this.combineAllButtonRect.Contains(mousePos), dt);
            if (this.combineAllConfirmTimer > 0f)
            {
                this.combineAllConfirmTimer -= dt;
            }
            // While waiting, previousMouse is still updated, so the first click after release is a
            // real Released-to-Pressed edge.
            if (this.waitForRelease)
            {
                if (mouse.LeftButton == ButtonState.Released && mouse.RightButton == ButtonState.Released)
                {
                    this.waitForRelease = false;
                }
                this.previousMouse = mouse;
                return;
            }
            bool leftClick = mouse.LeftButton == ButtonState.Pressed && this.previousMouse.LeftButton == ButtonState.Released;
            bool rightClick = mouse.RightButton == ButtonState.Pressed && this.previousMouse.RightButton == ButtonState.Released;
            this.previousMouse = mouse;
            // previousMouse is updated before this check, so a press during the first 0.2 seconds
            // is used up, not delayed to a later frame.
            if ((!leftClick && !rightClick) || this.openTime < 0.2f)
            {
                return;
            }
            if (leftClick && this.closeButtonRect.Contains(mousePos))
            {
                AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 1f);
                this.Close();
                return;
            }
            // Leaving combine mode returns both inputs first. Entering it only flips the flag,
            // since inputs are already empty then.
            if (leftClick && this.modeToggleRect.Contains(mousePos))
            {
                AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 1f);
                if (this.combineMode)
                {
                    this.ReturnAllInputs();
                    this.combineMode = false;
                    return;
                }
                this.combineMode = true;
                return;
            }
            Caster caster = session.player;
            if (this.combineMode)
            {
                // CombineSelected checks for two inputs and enough gold itself. This click is
                // handled even when Draw shows the button as disabled.
                if (leftClick && this.combineButtonRect.Contains(mousePos))
                {
                    this.CombineSelected();
                    return;
                }
                // Two-step confirm. The first click arms a 2.5 second window and plays a sound; a
                // second click inside it clears the timer and runs CombineAll. After the window
                // runs out, the next click only arms it again.
                if (leftClick && this.combineAllButtonRect.Contains(mousePos))
                {
                    if (this.combineAllConfirmTimer > 0f)
                    {
                        this.combineAllConfirmTimer = 0f;
                        this.CombineAll();
                        return;
                    }
                    this.combineAllConfirmTimer = 2.5f;
                    AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 0.8f);
                    return;
                }
                // For each index i, the model, trait and element boxes are tested in that order.
                // Only rows that are currently offered respond, and a click sets that row's choice
                // to i.
                if (leftClick && this.inputs[0] != null && this.inputs[1] != null)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        if (this.HasModelChoice() && this.modelChoiceRects[i].Contains(mousePos))
                        {
                            this.modelChoice = i;
                            AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 0.9f);
                            return;
                        }
                        else if (this.HasTraitChoice() && this.traitChoiceRects[i].Contains(mousePos))
                        {
                            this.traitChoice = i;
                            AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 0.9f);
                            return;
                        }
                        else if (this.HasElementChoice() && this.elementChoiceRects[i].Contains(mousePos))
                        {
                            this.elementChoice = i;
                            AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 0.9f);
                            return;
                        }
                    }
                }
                if (leftClick && this.returnButtonRect.Contains(mousePos))
                {
                    AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 1f);
                    this.ReturnAllInputs();
                    this.combineMode = false;
                    return;
                }
                // A click of either button on an input slot ends handling here, even when the slot
                // is empty. An occupied slot is emptied back into the backpack.
                for (int i = 0; i < this.inputSlotRects.Length; i++)
                {
                    if (this.inputSlotRects[i].Contains(mousePos))
                    {
                        if (this.inputs[i] != null)
                        {
                            this.ReturnInput(i);
                        }
                        return;
                    }
                }
                // Skipped while the caster is dead. Otherwise the left button sends the ability
                // into a free input and the right button sends it to the backpack; the choice is
                // made in TakeFromCaster.
                if (caster != null && !caster.IsDead2())
                {
                    for (int i = 0; i < this.combineCasterSlotRects.Count && i < caster.Abilities.Count; i++)
                    {
                        if (this.combineCasterSlotRects[i].Contains(mousePos))
                        {
                            this.TakeFromCaster(caster.Abilities[i], leftClick);
                            return;
                        }
                    }
                }
                // In combine mode either button on a backpack cell tries to put that item into an
                // input. The loop is bounded by both the item count and the 50 cells.
                List<IItem> backpackItems = session.LocalPlayer.Items;
                for (int i = 0; i < backpackItems.Count && i < this.backpackSlotRects.Length; i++)
                {
                    if (this.backpackSlotRects[i].Contains(mousePos))
                    {
                        this.PlaceInInput(backpackItems[i]);
                        return;
                    }
                }
                // Only a left click outside the panel closes it; clicks on empty space inside the
                // panel do nothing.
                if (leftClick && !this.panelRect.Contains(mousePos))
                {
                    this.Close();
                }
                return;
            }
            // Inventory mode. Either button on an occupied caster slot unequips that ability and
            // moves it to the backpack, or to a LootBeacon at the caster when AddItem refuses it.
            for (int i = 0; i < this.casterSlotRects.Count && i < caster.Abilities.Count; i++)
            {
                if (this.casterSlotRects[i].Contains(mousePos))
                {
                    ItemDefinition equipped = caster.Abilities[i];
                    if (caster.TryRemoveItem(equipped))
                    {
                        if (!session.LocalPlayer.AddItem(equipped))
                        {
                            session.Rewards.Add(new LootBeacon(equipped, caster.Position, equipped.Icon));
                        }
                        session.CloseOverlay();
                        AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 1f);
                    }
                    return;
                }
            }
            // Inventory mode, backpack cell clicked. Entries that are not ItemDefinition are
            // ignored; the others are either used or equipped onto the caster.
            List<IItem> backpack = session.LocalPlayer.Items;
            for (int i = 0; i < backpack.Count && i < this.backpackSlotRects.Length; i++)
            {
                if (this.backpackSlotRects[i].Contains(mousePos))
                {
                    ItemDefinition item = backpack[i] as ItemDefinition;
                    if (item == null)
                    {
                        return;
                    }
                    // Items with HasTag are never equipped here. A left click closes the panel and
                    // then passes the item to session.UseItem, and a right click does nothing.
                    if (item.HasTag)
                    {
                        if (leftClick)
                        {
                            this.Close();
                            session.UseItem(item);
                        }
                        return;
                    }
                    // A dead caster or one without a free slot refuses the item with a message,
                    // and the backpack is left untouched.
                    if (caster.IsDead2())
                    {
                        session.Messages.Add(StringTable.BeJ());
                        session.MessageTimes.Add(0f);
                        return;
                    }
                    if (!caster.HasInventorySpace())
                    {
                        session.Messages.Add(StringTable.Bej() + caster.GetInventoryCapacity() + StringTable.BeK());
                        session.MessageTimes.Add(0f);
                        return;
                    }
                    // The item leaves the backpack only after TryAddItem succeeds, so a refused
                    // add keeps it where it was.
                    if (caster.TryAddItem(item))
                    {
                        backpack.Remove(item);
                        session.CloseOverlay();
                        AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 1f);
                    }
                    return;
                }
            }
            if (leftClick && !this.panelRect.Contains(mousePos))
            {
                this.Close();
            }
        }

        #endregion Update

        #region Costs

        /// <summary>
        /// Moves a hover blend 7 units per second toward 1 when hovered and toward 0 otherwise,
        /// clamped to 0..1. A full fade takes about 0.14 seconds.
        /// </summary>
        private static void UpdateHover(ref float value, bool hovered, float dt)
        {
            value = MathHelper.Clamp(value + (hovered ? dt * 7f : -dt * 7f), 0f, 1f);
        }

        /// <summary>
        /// Turns a base gold price into what is charged. Steps in order: double it if session flag
        /// 2 is unlocked; scale by BiomeData.Potency; cut by ArmorBonus, at most 50 percent; then
        /// pass it through the player's ReduceByDefence when a player exists. The potency and armor
        /// steps never go below 1.
        /// </summary>
        private static int ScaleCost(int baseCost)
        {
            GameSession session = GameSession.GetInstance();
            // Worked example: base 1000 with the flag set gives 2000, potency 1.5 gives 3000,
            // ArmorBonus 0.2 gives 2400, and ReduceByDefence then adjusts that figure.
            int cost = session.IsFlagUnlocked(2) ? baseCost * 2 : baseCost;
            if (BiomeData.Potency != 1f)
            {
                cost = Math.Max(1, (int)Math.Round(cost * BiomeData.Potency));
            }
            if (session.ArmorBonus > 0f)
            {
                // An ArmorBonus of 0.8 counts as 0.5 here, so this step at most halves the cost.
                cost = Math.Max(1, (int)Math.Round(cost * (1f - Math.Min(0.5f, session.ArmorBonus))));
            }
            return session.player?.ReduceByDefence(cost) ?? cost;
        }

        #endregion Costs

        #region Combining

        /// <summary>
        /// Returns the item the current inputs would make, for the result slot. The preview comes
        /// from ItemFactory.CombineItems, a different factory call from the CombineAndUpgrade used
        /// when actually combining. With a missing input or no building it clears the cache and
        /// returns null.
        /// </summary>
        private IItem PreviewResult()
        {
            if (this.building == null || this.inputs[0] == null || this.inputs[1] == null)
            {
                this.previewResult = null;
                this.previewFirst = this.previewSecond = null;
                this.previewLevel = -1;
                return null;
            }
            int level = this.building.Level2;
            // Draw calls this every frame. The factory runs again only when an input reference,
            // the building level or one of the three choices has changed since the cached result.
            if (this.previewResult == null || this.previewFirst != this.inputs[0] || this.previewSecond != this.inputs[1] || this.previewLevel != level || this.previewModelChoice != this.modelChoice || this.previewTraitChoice != this.traitChoice || this.previewElementChoice != this.elementChoice)
            {
                this.previewFirst = this.inputs[0];
                this.previewSecond = this.inputs[1];
                this.previewLevel = level;
                this.previewModelChoice = this.modelChoice;
                this.previewTraitChoice = this.traitChoice;
                this.previewElementChoice = this.elementChoice;
                this.previewResult = ItemFactory.CombineItems(this.previewFirst, this.previewSecond, level, this.ModelSource(), this.TraitSource(), this.ElementSource());
            }
            return this.previewResult;
        }

        /// <summary>
        /// True while at least one of the two inputs is empty.
        /// </summary>
        private bool HasFreeInput()
        {
            return this.inputs[0] == null || this.inputs[1] == null;
        }

        /// <summary>
        /// Moves an equipped ability off the caster, into a free input when toInput is true and one
        /// is free, otherwise into the backpack. When AddItem refuses it, a LootBeacon is placed at
        /// the caster's position instead.
        /// </summary>
        private void TakeFromCaster(ItemDefinition item, bool toInput)
        {
            GameSession session = GameSession.GetInstance();
            Caster caster = session.player;
            if (caster == null || item == null)
            {
                return;
            }
            // At most one HasTags item may sit in the inputs. If one is already there, this item
            // is sent to the backpack even when an input was asked for.
            if (item.HasTags)
            {
                if ((this.inputs[0] as ItemDefinition)?.HasTags == true || (this.inputs[1] as ItemDefinition)?.HasTags == true)
                {
                    toInput = false;
                }
            }
            // If the caster refuses to give the item up, nothing moves and no sound plays.
            if (!caster.TryRemoveItem(item))
            {
                return;
            }
            // The first empty input wins, so inputs[0] fills before inputs[1]. Any change resets
            // the choices.
            if (toInput && this.HasFreeInput())
            {
                for (int i = 0; i < this.inputs.Length; i++)
                {
                    if (this.inputs[i] == null)
                    {
                        this.inputs[i] = item;
                        this.ResetChoices();
                        break;
                    }
                }
            }
            else if (!session.LocalPlayer.AddItem(item))
            {
                session.Rewards.Add(new LootBeacon(item, caster.Position, item.Icon));
            }
            session.CloseOverlay();
            AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 1f);
        }

        /// <summary>
        /// Puts a backpack item into the first empty input and removes it from LocalPlayer.Items.
        /// Each refusal adds a message and leaves the backpack unchanged.
        /// </summary>
        private void PlaceInInput(IItem item)
        {
            GameSession session = GameSession.GetInstance();
            if (item == null)
            {
                return;
            }
            ItemDefinition tagged = item as ItemDefinition;
            // Items with HasTag are refused outright.
            if (tagged != null && tagged.HasTag)
            {
                session.Messages.Add(StringTable.Bek());
                session.MessageTimes.Add(0f);
                return;
            }
            ItemDefinition definition = item as ItemDefinition;
            // Same limit as TakeFromCaster: a second HasTags item is refused while one already
            // sits in an input.
            if (definition != null && definition.HasTags)
            {
                if ((this.inputs[0] as ItemDefinition)?.HasTags == true || (this.inputs[1] as ItemDefinition)?.HasTags == true)
                {
                    session.Messages.Add(StringTable.BeL());
                    session.MessageTimes.Add(0f);
                    return;
                }
            }
            for (int i = 0; i < this.inputs.Length; i++)
            {
                if (this.inputs[i] == null)
                {
                    this.inputs[i] = item;
                    this.ResetChoices();
                    // The item is removed from the backpack only after it is placed, and only when
                    // a slot was free.
                    session.LocalPlayer.Items.Remove(item);
                    session.CloseOverlay();
                    AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 1f);
                    return;
                }
            }
            // Reached only when both inputs are already filled.
            session.Messages.Add(StringTable.Bel());
            session.MessageTimes.Add(0f);
        }

        /// <summary>
        /// Empties one input. The item goes back to the end of the backpack when the backpack holds
        /// fewer than 50 items; otherwise it becomes a LootBeacon at the player, or at
        /// LocalPlayer's position when there is no player.
        /// </summary>
        private void ReturnInput(int index)
        {
            GameSession session = GameSession.GetInstance();
            IItem item = this.inputs[index];
            if (item == null)
            {
                return;
            }
            this.inputs[index] = null;
            this.ResetChoices();
            // Compares against 50 and calls Items.Add directly instead of going through AddItem.
            if (session.LocalPlayer.Items.Count < 50)
            {
                session.LocalPlayer.Items.Add(item);
            }
            else
            {
                session.Rewards.Add(new LootBeacon(item, session.player?.Position ?? session.LocalPlayer.Position, item.Icon));
            }
            session.CloseOverlay();
            AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 1f);
        }

        /// <summary>
        /// Empties both inputs with the same 50-item rule as ReturnInput. It plays no sound, so
        /// callers that want one play it themselves.
        /// </summary>
        private void ReturnAllInputs()
        {
            GameSession session = GameSession.GetInstance();
            bool changed = false;
            for (int i = 0; i < this.inputs.Length; i++)
            {
                IItem item = this.inputs[i];
                if (item != null)
                {
                    this.inputs[i] = null;
                    changed = true;
                    if (session.LocalPlayer.Items.Count < 50)
                    {
                        session.LocalPlayer.Items.Add(item);
                    }
                    else
                    {
                        session.Rewards.Add(new LootBeacon(item, session.player?.Position ?? session.LocalPlayer.Position, item.Icon));
                    }
                }
            }
            // CloseOverlay is called only when at least one item actually moved.
            if (changed)
            {
                session.CloseOverlay();
            }
        }

        /// <summary>
        /// Builds a new list of backpack entries that are ItemDefinition and do not have HasTags,
        /// in backpack order. CombineAll merges this list, and DrawCombineSection uses its count to
        /// price the button.
        /// </summary>
        private List<ItemDefinition> GetCombinableItems()
        {
            List<ItemDefinition> result = new List<ItemDefinition>();
            foreach (IItem entry in GameSession.GetInstance().LocalPlayer.Items)
            {
                ItemDefinition item = entry as ItemDefinition;
                if (item != null && !item.HasTags)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Merges every combinable backpack item into one. It checks count and gold first and picks
        /// random model, trait and element donors, then folds the items left to right through
        /// CombineAndUpgrade. It copies the donors' features onto the result, and only then charges
        /// gold and swaps the items for the result.
        /// </summary>
        private void CombineAll()
        {
            GameSession session = GameSession.GetInstance();
            if (this.building == null)
            {
                return;
            }
            List<ItemDefinition> items = this.GetCombinableItems();
            // At least two items are needed; fewer gives a message and a shake with no charge.
            if (items.Count < 2)
            {
                session.Messages.Add(StringTable.BeM());
                session.MessageTimes.Add(0f);
                this.shakeTimer = 1f;
                return;
            }
            // One combine price for each merge step. For example, five items with a scaled price
            // of 1000 cost 1000 × 4 = 4000 gold.
            int cost = ScaleCost(1000) * (items.Count - 1);
            if (session.LocalPlayer.Gold < cost)
            {
                session.Messages.Add(StringTable.Bem() + cost.ToString(StringTable.DO()) + StringTable.BeN() + (cost - session.LocalPlayer.Gold).ToString(StringTable.DO()) + StringTable.Ben());
                session.MessageTimes.Add(0f);
                this.shakeTimer = 1f;
                return;
            }
            // Donors are drawn at random from all candidates, not from the merged chain, so any
            // item with a model, trait or element can supply the final one. Each list that comes
            // up empty leaves that feature as the fold produced it.
            List<ItemDefinition> withModel = items.FindAll((ItemDefinition p) => p.HasModel);
            List<ItemDefinition> withTrait = items.FindAll((ItemDefinition p) => p.Traits != EvvaBex.ItemTrait.None);
            List<ItemDefinition> withElement = items.FindAll((ItemDefinition p) => p.HasElement);
            ItemDefinition modelSource = withModel.Count > 0 ? withModel[session.random.Next(withModel.Count)] : null;
            ItemDefinition traitSource = withTrait.Count > 0 ? withTrait[session.random.Next(withTrait.Count)] : null;
            ItemDefinition elementSource = withElement.Count > 0 ? withElement[session.random.Next(withElement.Count)] : null;
            // Fold example for items A, B, C: combined = CombineAndUpgrade(CombineAndUpgrade(A,
            // B), C), always at the building's current level and with null sources.
            IItem combined = items[0];
            for (int i = 1; i < items.Count; i++)
            {
                combined = ItemFactory.CombineAndUpgrade(combined, items[i], this.building.Level2, null, null, null);
            }
            ItemDefinition result = combined as ItemDefinition;
            // If the fold yields no ItemDefinition, the process stops before any gold or items
            // change hands.
            if (result == null)
            {
                session.Messages.Add(StringTable.BeO());
                session.MessageTimes.Add(0f);
                return;
            }
            if (traitSource != null)
            {
                result.Trait(traitSource.Traits);
            }
            if (elementSource != null)
            {
                result.Element = elementSource.Element;
            }
            // The model donor supplies model, tooltip, subtitle, charges, tier, radius and enabled
            // state together, so these stay consistent with each other.
            if (modelSource != null)
            {
                result.Configure(modelSource.Model, modelSource.Tooltip, modelSource.Subtitle);
                result.MaxCharges = modelSource.MaxCharges;
                result.Grade(modelSource.Tier);
                result.Radius = modelSource.Radius;
                result.IsEnabled = modelSource.IsEnabled;
            }
            // Gold and the source items are removed only after a valid result exists. Items are
            // removed by reference, so the backpack keeps any entries that were not combinable.
            session.LocalPlayer.Gold -= cost;
            foreach (ItemDefinition item in items)
            {
                session.LocalPlayer.Items.Remove(item);
            }
            // The result goes back into the backpack, or into a LootBeacon at the player or
            // LocalPlayer position when AddItem refuses it.
            if (!session.LocalPlayer.AddItem(result))
            {
                session.Rewards.Add(new LootBeacon(result, session.player?.Position ?? session.LocalPlayer.Position, result.Icon));
            }
            session.CloseOverlay();
            this.resultFlash = 1f;
            AudioManager.PlaySoundAt(session.EffectHost.Effect22(), 1f);
            // Floating text is placed just above the result slot; the message names the result and
            // adds tooltip and trait details only when a donor supplied them.
            FloatingTextManager.Show(StringTable.Beo(), (StringTable.BeP() + items.Count + StringTable.bS()), new Vector2(this.resultSlotRect.Center.X, this.resultSlotRect.Y - 6f), new Color(255, 215, 90), false, false, null, false, false, 1.3f);
            session.Messages.Add(StringTable.Bep() + items.Count + StringTable.BeQ() + result.Name + (modelSource != null ? StringTable.Beq() + result.Tooltip : StringTable.t()) + (traitSource != null ? StringTable.BeR() + TraitUtility.GetTraitName(result.Traits) + StringTable.BL() : StringTable.BL()));
            session.MessageTimes.Add(0f);
        }

        /// <summary>
        /// Combines the two inputs using the picked choices. It refuses with a message and shake
        /// when an input is missing or gold is short, and with a message alone when the factory
        /// returns no ItemDefinition. Nothing is consumed or charged before the result exists.
        /// </summary>
        private void CombineSelected()
        {
            GameSession session = GameSession.GetInstance();
            if (this.building == null)
            {
                return;
            }
            if (this.inputs[0] == null || this.inputs[1] == null)
            {
                session.Messages.Add(StringTable.Ber());
                session.MessageTimes.Add(0f);
                this.shakeTimer = 1f;
                return;
            }
            // The price of one combine, recomputed at click time; Draw shows the same
            // ScaleCost(1000).
            int cost = ScaleCost(1000);
            if (session.LocalPlayer.Gold < cost)
            {
                // The message shows the shortfall, cost minus current gold.
                session.Messages.Add(StringTable.BeS() + (cost - session.LocalPlayer.Gold).ToString(StringTable.DO()) + StringTable.Ben());
                session.MessageTimes.Add(0f);
                this.shakeTimer = 1f;
                return;
            }
            ItemDefinition result = ItemFactory.CombineAndUpgrade(this.inputs[0], this.inputs[1], this.building.Level2, this.ModelSource(), this.TraitSource(), this.ElementSource()) as ItemDefinition;
            if (result == null)
            {
                session.Messages.Add(StringTable.Bes());
                session.MessageTimes.Add(0f);
                return;
            }
            // From here on the combine is committed: gold is charged and both inputs are cleared,
            // with first and second kept for the MirrorForge check below.
            session.LocalPlayer.Gold -= cost;
            IItem first = this.inputs[0];
            IItem second = this.inputs[1];
            this.inputs[0] = this.inputs[1] = null;
            this.ResetChoices();
            // Chance to keep one input grows by 0.5 for each MirrorForge trait on the player,
            // capped at 0.9. One trait gives 50 percent; two or more give 90 percent, since 2 ×
            // 0.5 = 1.0 is capped.
            int baneCount = session.player?.CountTrait(EvvaBex.ItemTrait.MirrorForge) ?? 0;
            if (baneCount > 0 && session.random.NextDouble() < Math.Min(0.9f, 0.5f * baneCount))
            {
                // The higher-rarity input is found first, with ties counting as first, and the
                // other one is spared. Equal rarities therefore spare the second input; a higher
                // second input spares the first.
                IItem spared = (second.Rarity > first.Rarity ? second : first) == first ? second : first;
                // A spared item with HasTags is not returned.
                if ((spared as ItemDefinition)?.HasTags != true)
                {
                    if (!session.LocalPlayer.AddItem(spared as ItemDefinition))
                    {
                        session.Rewards.Add(new LootBeacon(spared, session.player?.Position ?? session.LocalPlayer.Position, spared.Icon));
                    }
                    session.Messages.Add(StringTable.BeT() + spared.Name + StringTable.Bet());
                    session.MessageTimes.Add(0f);
                    FloatingTextManager.Show(StringTable.BeU(), StringTable.Beu(), new Vector2(this.inputSlotRects[0].Center.X, this.inputSlotRects[0].Y - 10), Violet, false, false, null, false, true);
                }
            }
            // On success the new item is highlighted in the backpack for 1.6 seconds. Otherwise it
            // becomes a LootBeacon and a different message is used.
            if (session.LocalPlayer.AddItem(result))
            {
                session.Messages.Add(StringTable.BeV() + result.Name + StringTable.FJ() + result.Summarize() + StringTable.Bev() + cost.ToString(StringTable.DO()) + StringTable.BCO());
                this.highlightedItem = result;
                this.highlightTimer = 1.6f;
            }
            else
            {
                session.Rewards.Add(new LootBeacon(result, session.player?.Position ?? session.LocalPlayer.Position, result.Icon));
                session.Messages.Add(StringTable.BeV() + result.Name + StringTable.BdZ());
            }
            session.MessageTimes.Add(0f);
            session.CloseOverlay();
            this.resultFlash = 1f;
            AudioManager.PlaySoundAt(session.EffectHost.Effect15(), 1f);
            FloatingTextManager.Show(StringTable.BeW(), StringTable.Bew(), new Vector2(this.resultSlotRect.Center.X, this.resultSlotRect.Y - 6f), LootPicker.GetRarityColor(result.Rarity), false, false, null, false, true);
        }

        #endregion Combining

        #region Layout

        /// <summary>
        /// Computes every rectangle from the screen size, openTime, caster capacity and mode. It
        /// runs at the start of both Update and Draw, so hit tests never use stale positions after
        /// a resize, a capacity change or a mode toggle.
        /// </summary>
        private void UpdateLayout()
        {
            GameSession session = GameSession.GetInstance();
            int screenWidth = session.ScreenWidth;
            int screenHeight = session.ScreenHeight;
            // The panel keeps 30 px of margin on each side and is capped at 1180 × 720; on a 1280
            // × 720 screen it is 1180 × 660.
            int panelWidth = Math.Min(1180, screenWidth - 60);
            int panelHeight = Math.Min(720, screenHeight - 60);
            // Cubic ease-out over 0.28 seconds. At openTime 0.14, intro is 0.5, eased is 1 - 0.5³
            // = 0.875, and the slide is 0.125 × 40 = 5 px, so the panel moves up into its centered
            // place.
            float intro = MathHelper.Clamp(this.openTime / 0.28f, 0f, 1f);
            float eased = 1f - (1f - intro) * (1f - intro) * (1f - intro);
            int slide = (int)((1f - eased) * 40f);
            this.panelRect = new Rectangle((screenWidth - panelWidth) / 2, (screenHeight - panelHeight) / 2 - slide, panelWidth, panelHeight);
            this.closeButtonRect = new Rectangle(this.panelRect.Right - 46, this.panelRect.Y + 12, 34, 34);
            int margin = 22;
            int headerHeight = 84;
            // At the full 1180 width, 1180 / 4 + 40 = 335 is capped to 300, so the portrait is
            // min(276, 200) = 200 px.
            int leftWidth = Math.Min(300, panelWidth / 4 + 40);
            Rectangle leftColumn = new Rectangle(this.panelRect.X + margin, this.panelRect.Y + headerHeight, leftWidth, panelHeight - headerHeight - margin);
            Rectangle rightColumn = new Rectangle(leftColumn.Right + margin, this.panelRect.Y + headerHeight, this.panelRect.Right - margin - (leftColumn.Right + margin), panelHeight - headerHeight - margin);
            int portraitSize = Math.Min(leftWidth - 24, 200);
            this.portraitRect = new Rectangle(leftColumn.X + (leftColumn.Width - portraitSize) / 2, leftColumn.Y + 12, portraitSize, portraitSize);
            int toggleHeight = 60;
            // The 80 px gap under the portrait leaves room for the nameplate and level line that
            // DrawPortrait places there.
            int toggleY = this.portraitRect.Bottom + 80;
            this.modeToggleRect = new Rectangle(leftColumn.X + 10, toggleY, leftColumn.Width - 20, toggleHeight);
            // Without a player the layout assumes 4 slots; the same fallback appears in
            // DrawCasterSection.
            int capacity = session.player?.GetInventoryCapacity() ?? 4;
            int slotSize = 84;
            int slotGap = 16;
            int casterHeight = slotSize + 62;
            this.casterSectionRect = new Rectangle(rightColumn.X, rightColumn.Y + 12, rightColumn.Width, casterHeight);
            this.casterSlotRects.Clear();
            // Row width for capacity n is 84n + 16(n - 1). Four slots give 336 + 48 = 384 px,
            // centered in the section.
            int rowWidth = capacity * slotSize + (capacity - 1) * slotGap;
            int rowX = this.casterSectionRect.X + (this.casterSectionRect.Width - rowWidth) / 2;
            int rowY = this.casterSectionRect.Y + 44;
            for (int i = 0; i < capacity; i++)
            {
                this.casterSlotRects.Add(new Rectangle(rowX + i * (slotSize + slotGap), rowY, slotSize, slotSize));
            }
            int smallSlot = 56;
            int smallGap = 10;
            int stripY = rightColumn.Y + 12 + 46;
            int inputY = stripY + smallSlot + 18;
            // The recipe row sits 46 + 56 + 18 = 120 px below the section top. Adding the 84 px
            // slot, 34 px of labels and 86 px for three choice rows gives 324 px.
            int combineHeight = inputY - (rightColumn.Y + 12) + slotSize + 34 + 86;
            this.combineSectionRect = new Rectangle(rightColumn.X, rightColumn.Y + 12, rightColumn.Width, combineHeight);
            int operatorGap = 40;
            int recipeWidth = 3 * slotSize + 2 * operatorGap;
            int buttonWidth = 170;
            // The recipe block (3 slots and 2 gaps, 332 px) is centered in the space left of the
            // 170 px button column, but never starts closer than 20 px to the section edge.
            int recipeX = this.combineSectionRect.X + Math.Max(20, (this.combineSectionRect.Width - 30 - buttonWidth - recipeWidth) / 2);
            this.combineCasterSlotRects.Clear();
            int stripWidth = capacity * smallSlot + (capacity - 1) * smallGap;
            // The small caster strip is centered over the recipe, not over the section, so it
            // lines up with the input slots.
            int stripX = recipeX + (recipeWidth - stripWidth) / 2;
            for (int i = 0; i < capacity; i++)
            {
                this.combineCasterSlotRects.Add(new Rectangle(stripX + i * (smallSlot + smallGap), stripY, smallSlot, smallSlot));
            }
            this.inputSlotRects[0] = new Rectangle(recipeX, inputY, slotSize, slotSize);
            this.inputSlotRects[1] = new Rectangle(recipeX + slotSize + operatorGap, inputY, slotSize, slotSize);
            this.resultSlotRect = new Rectangle(recipeX + 2 * (slotSize + operatorGap), inputY, slotSize, slotSize);
            int choiceY = inputY + slotSize + 28;
            int choiceLabelWidth = 64;
            // With the 332 px recipe and a 64 px label column, each choice box is (332 - 64 - 8) /
            // 2 = 130 px wide. The three rows are 28 px apart.
            int choiceWidth = (recipeWidth - choiceLabelWidth - 8) / 2;
            for (int i = 0; i < 2; i++)
            {
                this.modelChoiceRects[i] = new Rectangle(recipeX + choiceLabelWidth + i * (choiceWidth + 8), choiceY, choiceWidth, 22);
                this.traitChoiceRects[i] = new Rectangle(recipeX + choiceLabelWidth + i * (choiceWidth + 8), choiceY + 28, choiceWidth, 22);
                this.elementChoiceRects[i] = new Rectangle(recipeX + choiceLabelWidth + i * (choiceWidth + 8), choiceY + 56, choiceWidth, 22);
            }
            // The buttons stack in the right-hand column: combine (40 px), return (32 px), then
            // combine all (32 px), with 8 px between them.
            int buttonX = this.combineSectionRect.Right - 16 - buttonWidth;
            this.combineButtonRect = new Rectangle(buttonX, inputY + 4, buttonWidth, 40);
            this.returnButtonRect = new Rectangle(buttonX, inputY + 4 + 40 + 8, buttonWidth, 32);
            this.combineAllButtonRect = new Rectangle(buttonX, inputY + 4 + 40 + 8 + 32 + 8, buttonWidth, 32);
            // The backpack starts below whichever upper section is showing, so it moves when the
            // mode flips.
            Rectangle upperSection = this.combineMode ? this.combineSectionRect : this.casterSectionRect;
            this.backpackSectionRect = new Rectangle(rightColumn.X, upperSection.Bottom + 16, rightColumn.Width, rightColumn.Bottom - (upperSection.Bottom + 16));
            int cellGap = 6;
            // Cell size is the largest that fits 10 columns and 5 rows, clamped to 32..66 px. On a
            // small screen cells stay at 32 px even if the grid then overflows its section.
            int cellSize = Math.Min((this.backpackSectionRect.Width - 24 - 9 * cellGap) / 10, (this.backpackSectionRect.Height - 60 - 4 * cellGap) / 5);
            cellSize = Math.Max(32, Math.Min(cellSize, 66));
            int gridWidth = 10 * cellSize + 9 * cellGap;
            int gridHeight = 5 * cellSize + 4 * cellGap;
            int gridX = this.backpackSectionRect.X + (this.backpackSectionRect.Width - gridWidth) / 2;
            int gridY = this.backpackSectionRect.Y + 44 + Math.Max(0, (this.backpackSectionRect.Height - 44 - 12 - gridHeight) / 2);
            for (int row = 0; row < 5; row++)
            {
                for (int col = 0; col < 10; col++)
                {
                    // Cell index is row × 10 + col, so backpack items fill rows left to right,
                    // matching the order of LocalPlayer.Items.
                    this.backpackSlotRects[row * 10 + col] = new Rectangle(gridX + col * (cellSize + cellGap), gridY + row * (cellSize + cellGap), cellSize, cellSize);
                }
            }
        }

        #endregion Layout

        #region Render

        /// <summary>
        /// Draws the dimmed backdrop, the panel chrome, header, gold counter, portrait and mode
        /// toggle, then the section for the current mode, the backpack and the footer. It also
        /// collects the hovered item for the tooltip. It returns without drawing when the panel is
        /// closed, has no building, or the pixel texture or font is missing.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!this.isOpen || this.building == null)
            {
                return;
            }
            GameSession session = GameSession.GetInstance();
            Texture2D pixel = session.textures.GetTexture01();
            SpriteFont font = session.Font;
            if (pixel == null || font == null)
            {
                return;
            }
            // Layout is rebuilt here as well, so drawing is correct even on frames where Update
            // has not run since a change.
            this.UpdateLayout();
            int screenWidth = session.ScreenWidth;
            int screenHeight = session.ScreenHeight;
            // Fades in over 0.2 seconds (openTime × 5), the same span as the click lock.
            float alpha = MathHelper.Clamp(this.openTime * 5f, 0f, 1f);
            // Maps a sine wave to 0..1 with a period of about 2.5 seconds (2π / 2.5); glows and
            // highlights use it.
            float pulse = (float)(Math.Sin(this.time * 2.5) * 0.5 + 0.5);
            MouseState mouse = ScaledMouse.GetScaledState();
            Point mousePos = mouse.Position;
            spriteBatch.Draw(pixel, new Rectangle(0, 0, screenWidth, screenHeight), Color.Black * (0.62f * alpha));
            Rectangle panel = this.panelRect;
            Rectangle outerGlow = panel;
            outerGlow.Inflate(18, 18);
            spriteBatch.Draw(pixel, outerGlow, Gold * ((0.05f + 0.02f * pulse) * alpha));
            Rectangle innerGlow = panel;
            innerGlow.Inflate(8, 8);
            spriteBatch.Draw(pixel, innerGlow, Gold * ((0.12f + 0.04f * pulse) * alpha));
            Rectangle frame = panel;
            frame.Inflate(4, 4);
            spriteBatch.Draw(pixel, frame, Gold * (0.85f * alpha));
            spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Y, frame.Width, 1), GoldLight * alpha);
            spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Y, 1, frame.Height), GoldLight * alpha);
            spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Bottom - 1, frame.Width, 1), GoldDark * alpha);
            spriteBatch.Draw(pixel, new Rectangle(frame.Right - 1, frame.Y, 1, frame.Height), GoldDark * alpha);
            LootPicker.DrawVerticalGradient(spriteBatch, pixel, panel, Color.Lerp(PanelColor, Gold, 0.16f), DeepColor, alpha * 0.98f);
            LootPicker.DrawDotPattern(spriteBatch, pixel, panel, Color.White * (0.022f * alpha), 18);
            LootPicker.DrawShadow(spriteBatch, pixel, panel, alpha);
            Rectangle inset = panel;
            inset.Inflate(-6, -6);
            LootPicker.DrawBorder(spriteBatch, pixel, inset, 1, GoldLight * (0.25f * alpha));
            LootPicker.DrawGridLines(spriteBatch, pixel, inset, Gold * (0.45f * alpha), 14);
            LootPicker.DrawCornerBrackets(spriteBatch, pixel, panel, 22, 2, GoldLight * alpha);
            // A gold disc sits on each of the four panel corners, and one more on the middle of
            // the bottom edge.
            foreach (Point corner in new Point[]
            {
                new Point(panel.X, panel.Y),
                new Point(panel.Right, panel.Y),
                new Point(panel.X, panel.Bottom),
                new Point(panel.Right, panel.Bottom)
            })
            {
                LootPicker.DrawDisc(spriteBatch, pixel, corner, 7, Gold * alpha, Color.White * (0.85f * alpha));
            }
            LootPicker.DrawDisc(spriteBatch, pixel, new Point(panel.Center.X, panel.Bottom), 5, Gold * (0.9f * alpha), GoldLight * alpha);
            LootPicker.DrawEmbers(spriteBatch, pixel, panel, Gold, this.time, 7, 18, alpha * 0.8f);
            LootPicker.DrawSweepGlint(spriteBatch, pixel, panel, this.time * 0.6f, alpha * 0.35f);
            spriteBatch.Draw(pixel, new Rectangle(panel.X + 1, panel.Y + 1, panel.Width - 2, 3), Gold * (0.7f * alpha));
            spriteBatch.Draw(pixel, new Rectangle(panel.X + panel.Width / 4, panel.Y + 2, panel.Width / 2, 1), Color.White * (0.5f * alpha));
            string title = StringTable.ahs();
            float titleScale = 1.45f;
            Vector2 titleSize = font.MeasureString(title) * titleScale;
            Vector2 titlePos = new Vector2(panel.X + (panel.Width - titleSize.X) / 2f, panel.Y + 16);
            spriteBatch.DrawString(font, title, titlePos + new Vector2(3f, 3f), Color.Black * (0.7f * alpha), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, titlePos + Vector2.One, Violet * (0.45f * alpha), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, titlePos, Gold * alpha, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            string subtitle = StringTable.BeX() + this.building.Level2 + StringTable.Bex();
            float subtitleScale = 0.8f;
            Vector2 subtitleSize = font.MeasureString(subtitle) * subtitleScale;
            spriteBatch.DrawString(font, subtitle, new Vector2(panel.X + (panel.Width - subtitleSize.X) / 2f, titlePos.Y + titleSize.Y + 2f), TextLight * (0.85f * alpha), 0f, Vector2.Zero, subtitleScale, SpriteEffects.None, 0f);
            int dividerY = panel.Y + 78;
            spriteBatch.Draw(pixel, new Rectangle(panel.X + 40, dividerY, panel.Width - 80, 1), Gold * (0.4f * alpha));
            LootPicker.DrawDisc(spriteBatch, pixel, new Point(panel.X + 40, dividerY), 3, Gold * alpha, GoldLight * alpha);
            LootPicker.DrawDisc(spriteBatch, pixel, new Point(panel.Right - 40, dividerY), 3, Gold * alpha, GoldLight * alpha);
            DrawGoldCounter(spriteBatch, pixel, font, new Vector2(panel.X + 22, panel.Y + 20), alpha);
            Color closeColor = Color.Lerp(TextMuted, Gold, this.closeHover);
            spriteBatch.Draw(pixel, this.closeButtonRect, SlotColor * (0.9f * alpha));
            LootPicker.DrawBorder(spriteBatch, pixel, this.closeButtonRect, 1, closeColor * alpha);
            string closeText = StringTable.awl();
            Vector2 closeSize = font.MeasureString(closeText) * 0.9f;
            spriteBatch.DrawString(font, closeText, new Vector2(this.closeButtonRect.X + (this.closeButtonRect.Width - closeSize.X) / 2f, this.closeButtonRect.Y + (this.closeButtonRect.Height - closeSize.Y) / 2f), closeColor * alpha, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
            this.DrawPortrait(spriteBatch, pixel, font, alpha, pulse);
            // The toggle shows a price only in inventory mode, where pressing it enters combine
            // mode. In combine mode the cost line is StringTable.t(), so DrawButton treats it as
            // having no cost unless that value is non-empty.
            string toggleCost = !this.combineMode ? ScaleCost(1000).ToString(StringTable.DO()) + StringTable.iV() : StringTable.t();
            this.DrawButton(spriteBatch, pixel, font, this.modeToggleRect, this.combineMode ? StringTable.Bey() : StringTable.BeY(), toggleCost, this.combineMode ? StringTable.Bez() : StringTable.BeZ(), Violet, true, this.toggleHover, alpha, pulse);
            IItem hoveredItem = null;
            Rectangle hoveredRect = Rectangle.Empty;
            if (this.combineMode)
            {
                this.DrawCombineSection(spriteBatch, pixel, font, alpha, pulse, mousePos, out hoveredItem, out hoveredRect);
            }
            else
            {
                this.DrawCasterSection(spriteBatch, pixel, font, alpha, pulse, mousePos, out ItemDefinition casterItem, out hoveredRect);
                hoveredItem = casterItem;
            }
            this.DrawBackpack(spriteBatch, pixel, font, alpha, pulse, mousePos, out IItem backpackItem, out Rectangle backpackRect);
            string footer = this.combineMode ? StringTable.BFa() : StringTable.BFA();
            float footerScale = 0.62f;
            Vector2 footerSize = font.MeasureString(footer) * footerScale;
            // Footer text wider than the panel minus 40 px is scaled down to fit.
            if (footerSize.X > panel.Width - 40)
            {
                footerScale *= (panel.Width - 40) / footerSize.X;
                footerSize = font.MeasureString(footer) * footerScale;
            }
            spriteBatch.DrawString(font, footer, new Vector2(panel.X + (panel.Width - footerSize.X) / 2f, panel.Bottom - footerSize.Y - 8f), TextMuted * (0.9f * alpha), 0f, Vector2.Zero, footerScale, SpriteEffects.None, 0f);
            // A hovered item in the upper section wins over one in the backpack; only one tooltip
            // is drawn per frame.
            if (hoveredItem != null)
            {
                session.SelectionController?.DrawInBounds(spriteBatch, hoveredRect, hoveredItem, alpha);
                return;
            }
            if (backpackItem != null)
            {
                session.SelectionController?.DrawInBounds(spriteBatch, backpackRect, backpackItem, alpha);
            }
        }

        /// <summary>
        /// Static so other panels can call it. The box width follows the measured gold text: 10 px
        /// inset, 26 px icon, 8 px gap and the text, plus padding.
        /// </summary>
        internal static void DrawGoldCounter(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Vector2 position, float alpha)
        {
            GameSession session = GameSession.GetInstance();
            string text = session.LocalPlayer.Gold.ToString(StringTable.DO());
            float scale = 0.95f;
            Vector2 textSize = font.MeasureString(text) * scale;
            int iconSize = 26;
            Rectangle box = new Rectangle((int)position.X, (int)position.Y, iconSize + 14 + (int)textSize.X + 16, Math.Max(iconSize, (int)textSize.Y) + 10);
            LootPicker.DrawRoundedFill(spriteBatch, pixel, box, Color.Lerp(DeepColor, Gold, 0.3f) * (0.95f * alpha), GoldLight * (0.6f * alpha));
            Texture2D coin = session.textures.GetTile62();
            Rectangle iconRect = new Rectangle(box.X + 10, box.Y + (box.Height - iconSize) / 2, iconSize, iconSize);
            // Without the coin texture a gold disc of the same size stands in.
            if (coin != null)
            {
                spriteBatch.Draw(coin, iconRect, Color.White * alpha);
            }
            else
            {
                LootPicker.DrawDisc(spriteBatch, pixel, iconRect.Center, iconSize / 2, Gold * alpha, GoldLight * alpha);
            }
            LootPicker.DrawOutlinedText(spriteBatch, font, text, new Vector2(iconRect.Right + 8, box.Y + (box.Height - textSize.Y) / 2f), scale, GoldLight * alpha, Color.Black * (0.8f * alpha));
        }

        /// <summary>
        /// Draws the framed portrait with rays, the bobbing art, the nameplate and a level line
        /// flanked by rules.
        /// </summary>
        private void DrawPortrait(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, float alpha, float pulse)
        {
            GameSession session = GameSession.GetInstance();
            Rectangle portrait = this.portraitRect;
            Rectangle frame = portrait;
            frame.Inflate(5, 5);
            spriteBatch.Draw(pixel, frame, Gold * (0.8f * alpha));
            spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Y, frame.Width, 1), GoldLight * alpha);
            spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Y, 1, frame.Height), GoldLight * alpha);
            spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Bottom - 1, frame.Width, 1), GoldDark * alpha);
            spriteBatch.Draw(pixel, new Rectangle(frame.Right - 1, frame.Y, 1, frame.Height), GoldDark * alpha);
            spriteBatch.Draw(pixel, portrait, new Color(25, 20, 40) * alpha);
            Point center = portrait.Center;
            LootPicker.DrawRadialRays(spriteBatch, pixel, center.ToVector2(), portrait, Gold, alpha, this.time, 3, 0.35f + 0.65f * this.portraitPulse);
            Texture2D art = session.textures.@GetSprite17();
            if (art != null)
            {
                Rectangle area = portrait;
                area.Inflate(-10, -10);
                // Scales the art uniformly so its larger side fits inside the portrait less 10 px
                // on each edge, keeping its aspect ratio.
                float fit = Math.Min((float)area.Width / art.Width, (float)area.Height / art.Height);
                int artWidth = (int)(art.Width * fit);
                int artHeight = (int)(art.Height * fit);
                // Bobs the art up to 3 px each way; 1.6 radians per second is a period of about
                // 3.9 seconds.
                int bob = (int)(Math.Sin(this.time * 1.6) * 3);
                Rectangle artRect = new Rectangle(area.X + (area.Width - artWidth) / 2, area.Y + (area.Height - artHeight) / 2 + bob, artWidth, artHeight);
                spriteBatch.Draw(pixel, new Rectangle(artRect.X + 6, artRect.Bottom - 6, artRect.Width - 12, 8), Color.Black * (0.45f * alpha));
                spriteBatch.Draw(art, artRect, Color.White * alpha);
            }
            foreach (Point corner in new Point[]
            {
                new Point(portrait.X, portrait.Bottom),
                new Point(portrait.Right, portrait.Bottom)
            })
            {
                LootPicker.DrawDisc(spriteBatch, pixel, corner, 4, Gold * (0.9f * alpha), GoldLight * alpha);
            }
            // The violet ring grows outward as the pulse decays. At pulse 0.5 it is inflated by 20
            // px and drawn at half strength.
            if (this.portraitPulse > 0f)
            {
                float spread = 1f - this.portraitPulse;
                Rectangle ring = portrait;
                ring.Inflate((int)(spread * 40f), (int)(spread * 40f));
                LootPicker.DrawBorder(spriteBatch, pixel, ring, 2, Violet * (this.portraitPulse * alpha));
                LootPicker.DrawAura(spriteBatch, pixel, portrait, GoldLight, this.time, 2, 3, this.portraitPulse * alpha);
            }
            string name = StringTable.ee();
            float nameScale = 0.95f;
            Vector2 nameSize = font.MeasureString(name) * nameScale;
            Rectangle nameplate = new Rectangle(portrait.X - 4, portrait.Bottom + 12, portrait.Width + 8, (int)nameSize.Y + 8);
            LootPicker.DrawRoundedFill(spriteBatch, pixel, nameplate, Color.Lerp(DeepColor, Gold, 0.4f) * (0.95f * alpha), GoldLight * (0.7f * alpha));
            LootPicker.DrawOutlinedText(spriteBatch, font, name, new Vector2(nameplate.X + (nameplate.Width - nameSize.X) / 2f, nameplate.Y + 4), nameScale, Color.White * alpha, Color.Black * (0.85f * alpha));
            string levelText = StringTable.atP() + this.building.Level2;
            float levelScale = 0.72f;
            Vector2 levelSize = font.MeasureString(levelText) * levelScale;
            Vector2 levelPos = new Vector2(portrait.X + (portrait.Width - levelSize.X) / 2f, nameplate.Bottom + 4);
            LootPicker.DrawOutlinedText(spriteBatch, font, levelText, levelPos, levelScale, GoldLight * alpha, Color.Black * (0.7f * alpha));
            // Gold rules run from the portrait edges to 10 px short of the level text on each
            // side, with small discs just outside the text.
            int lineY = (int)(levelPos.Y + levelSize.Y / 2f);
            spriteBatch.Draw(pixel, new Rectangle(portrait.X, lineY, (int)(levelPos.X - portrait.X - 10f), 1), Gold * (0.45f * alpha));
            spriteBatch.Draw(pixel, new Rectangle((int)(levelPos.X + levelSize.X + 10f), lineY, (int)(portrait.Right - (levelPos.X + levelSize.X + 10f)), 1), Gold * (0.45f * alpha));
            LootPicker.DrawDisc(spriteBatch, pixel, new Point((int)levelPos.X - 8, lineY), 3, Gold * alpha, GoldLight * alpha);
            LootPicker.DrawDisc(spriteBatch, pixel, new Point((int)(levelPos.X + levelSize.X) + 8, lineY), 3, Gold * alpha, GoldLight * alpha);
        }

        /// <summary>
        /// Shared button renderer. enabled dims the colors and turns the cost red; hover brightens
        /// the glow and adds a sweep glint. The title is scaled to fit, the cost line with a coin
        /// sits under the title, and an optional caption is drawn below the rect.
        /// </summary>
        private void DrawButton(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Rectangle rect, string title, string costText, string caption, Color accent, bool enabled, float hover, float alpha, float pulse)
        {
            // rect is a copy, so the shake moves only this frame's drawing. Only the button under
            // the mouse shakes, by up to 4 px times shakeTimer.
            if (this.shakeTimer > 0f)
            {
                MouseState mouse = ScaledMouse.GetScaledState();
                if (rect.Contains(mouse.Position))
                {
                    rect.X += (int)(Math.Sin(this.time * 60f) * 4 * this.shakeTimer);
                }
            }
            float strength = enabled ? 1f : 0.55f;
            Color edge = enabled ? Color.Lerp(accent, Color.White, 0.25f * hover) : TextMuted;
            Rectangle glow = rect;
            glow.Inflate(6, 6);
            spriteBatch.Draw(pixel, glow, edge * ((enabled ? 0.1f + 0.22f * hover + 0.04f * pulse : 0.03f) * alpha));
            Rectangle border = rect;
            border.Inflate(2, 2);
            spriteBatch.Draw(pixel, border, edge * (0.9f * strength * alpha));
            LootPicker.DrawVerticalGradient(spriteBatch, pixel, rect, Color.Lerp(PanelColor, accent, enabled ? 0.35f + 0.15f * hover : 0.12f), DeepColor, alpha);
            LootPicker.DrawDotPattern(spriteBatch, pixel, rect, Color.White * (0.03f * alpha), 12);
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, rect.Width, 2), Color.Lerp(edge, Color.White, 0.5f) * (0.8f * strength * alpha));
            LootPicker.DrawCornerBrackets(spriteBatch, pixel, rect, 10, 1, Color.Lerp(edge, Color.White, 0.5f) * (strength * alpha));
            if (enabled && hover > 0.01f)
            {
                LootPicker.DrawSweepGlint(spriteBatch, pixel, rect, this.time * 1.3f, alpha * hover);
            }
            float titleScale = 0.9f;
            Vector2 titleSize = font.MeasureString(title) * titleScale;
            // Titles wider than the button minus 20 px are scaled down to fit.
            if (titleSize.X > rect.Width - 20)
            {
                titleScale *= (rect.Width - 20) / titleSize.X;
                titleSize = font.MeasureString(title) * titleScale;
            }
            bool hasCost = !string.IsNullOrEmpty(costText);
            float costScale = 0.7f;
            Vector2 costSize = hasCost ? (font.MeasureString(costText) * costScale) : Vector2.Zero;
            // Title and cost are centered as one block; the cost line adds its height plus 2 px
            // when present.
            float blockHeight = titleSize.Y + (hasCost ? costSize.Y + 2f : 0f);
            float titleY = rect.Y + (rect.Height - blockHeight) / 2f;
            LootPicker.DrawOutlinedText(spriteBatch, font, title, new Vector2(rect.X + (rect.Width - titleSize.X) / 2f, titleY), titleScale, (enabled ? Color.White : TextMuted) * alpha, Color.Black * (0.85f * alpha));
            if (hasCost)
            {
                Color costColor = enabled ? GoldLight : new Color(230, 110, 110);
                // When a coin texture exists, the text shifts right by half the coin width plus 2
                // px and the coin is drawn to its left, so coin and text together stay near the
                // center.
                Vector2 costPos = new Vector2(rect.X + (rect.Width - costSize.X) / 2f, titleY + titleSize.Y + 2f);
                Texture2D coin = GameSession.GetInstance().textures.GetTile62();
                if (coin != null)
                {
                    int coinSize = (int)costSize.Y;
                    costPos.X += coinSize / 2f + 2f;
                    spriteBatch.Draw(coin, new Rectangle((int)costPos.X - coinSize - 4, (int)costPos.Y, coinSize, coinSize), Color.White * (strength * alpha));
                }
                LootPicker.DrawOutlinedText(spriteBatch, font, costText, costPos, costScale, costColor * alpha, Color.Black * (0.7f * alpha));
            }
            if (!string.IsNullOrEmpty(caption))
            {
                float captionScale = 0.58f;
                Vector2 captionSize = font.MeasureString(caption) * captionScale;
                // Captions may be up to 20 px wider than the button before they are scaled down.
                if (captionSize.X > rect.Width + 20)
                {
                    captionScale *= (rect.Width + 20) / captionSize.X;
                    captionSize = font.MeasureString(caption) * captionScale;
                }
                spriteBatch.DrawString(font, caption, new Vector2(rect.X + (rect.Width - captionSize.X) / 2f, rect.Bottom + 3), TextMuted * (0.9f * alpha), 0f, Vector2.Zero, captionScale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Draws a section frame with a title tab at the top left, optional info text at the top
        /// right, and a rule filling the space between them.
        /// </summary>
        private void DrawSectionHeader(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Rectangle rect, string title, string info, float alpha)
        {
            spriteBatch.Draw(pixel, rect, Color.Black * (0.3f * alpha));
            LootPicker.DrawBorder(spriteBatch, pixel, rect, 1, Gold * (0.28f * alpha));
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, rect.Width, 1), GoldLight * (0.35f * alpha));
            LootPicker.DrawCornerBrackets(spriteBatch, pixel, rect, 12, 1, Gold * (0.6f * alpha));
            float titleScale = 0.85f;
            Vector2 titleSize = font.MeasureString(title) * titleScale;
            Rectangle tab = new Rectangle(rect.X + 14, rect.Y + 8, (int)titleSize.X + 28, (int)titleSize.Y + 8);
            LootPicker.DrawRoundedFill(spriteBatch, pixel, tab, Color.Lerp(DeepColor, Gold, 0.35f) * (0.95f * alpha), GoldLight * (0.6f * alpha));
            LootPicker.DrawOutlinedText(spriteBatch, font, title, new Vector2(tab.X + 14, tab.Y + 4), titleScale, Color.White * alpha, Color.Black * (0.85f * alpha));
            if (!string.IsNullOrEmpty(info))
            {
                float infoScale = 0.72f;
                Vector2 infoSize = font.MeasureString(info) * infoScale;
                spriteBatch.DrawString(font, info, new Vector2(rect.Right - infoSize.X - 16f, tab.Y + (tab.Height - infoSize.Y) / 2f), TextLight * (0.9f * alpha), 0f, Vector2.Zero, infoScale, SpriteEffects.None, 0f);
            }
            int lineY = tab.Center.Y;
            // The rule's width leaves room for the info text at 0.72 scale plus 12 px, and is
            // clamped at zero so a long title or info does not give it a negative width.
            spriteBatch.Draw(pixel, new Rectangle(tab.Right + 8, lineY, Math.Max(0, rect.Right - 16 - (tab.Right + 8) - (string.IsNullOrEmpty(info) ? 0 : (int)(font.MeasureString(info).X * 0.72f) + 12)), 1), Gold * (0.3f * alpha));
        }

        /// <summary>
        /// Inventory mode: header with class name and used/total slot counts, then one framed slot
        /// per capacity slot, reporting the hovered ability for the tooltip.
        /// </summary>
        private void DrawCasterSection(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, float alpha, float pulse, Point mousePos, out ItemDefinition hoveredItem, out Rectangle hoveredRect)
        {
            hoveredItem = null;
            hoveredRect = Rectangle.Empty;
            Caster caster = GameSession.GetInstance().player;
            int capacity = caster?.GetInventoryCapacity() ?? 4;
            int count = caster != null ? caster.Abilities.Count : 0;
            string casterName = caster != null ? caster.GetClassName() : StringTable.aua();
            this.DrawSectionHeader(spriteBatch, pixel, font, this.casterSectionRect, StringTable.BFB(), casterName + StringTable.Ct() + count + StringTable.cp() + capacity + StringTable.BFb(), alpha);
            for (int i = 0; i < this.casterSlotRects.Count; i++)
            {
                Rectangle slot = this.casterSlotRects[i];
                // Slots past the caster's ability count are drawn empty.
                ItemDefinition item = (caster != null && i < caster.Abilities.Count) ? caster.Abilities[i] : null;
                bool hovered = slot.Contains(mousePos);
                this.DrawSlot(spriteBatch, pixel, font, slot, item, hovered, alpha, pulse, i, true);
                if (item != null && hovered)
                {
                    hoveredItem = item;
                    hoveredRect = slot;
                }
            }
        }

        /// <summary>
        /// Combine mode: the caster strip, both inputs, the operator symbols, the preview slot with
        /// its labels, the choice rows and the three buttons. It reports whichever of these items
        /// is hovered.
        /// </summary>
        private void DrawCombineSection(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, float alpha, float pulse, Point mousePos, out IItem hoveredItem, out Rectangle hoveredRect)
        {
            hoveredItem = null;
            hoveredRect = Rectangle.Empty;
            GameSession session = GameSession.GetInstance();
            int level = this.building?.Level2 ?? 1;
            // The shown level is capped at 100 even when the building level is higher.
            this.DrawSectionHeader(spriteBatch, pixel, font, this.combineSectionRect, StringTable.BFC(), Math.Min(100, level) + StringTable.BFc(), alpha);
            Caster caster = session.player;
            caster?.GetInventoryCapacity();
            if (this.combineCasterSlotRects.Count > 0)
            {
                string stripLabel = StringTable.BFB();
                float labelScale = 0.6f;
                Vector2 labelSize = font.MeasureString(stripLabel) * labelScale;
                Rectangle firstSlot = this.combineCasterSlotRects[0];
                LootPicker.DrawOutlinedText(spriteBatch, font, stripLabel, new Vector2(firstSlot.X - labelSize.X - 14f, firstSlot.Y + (firstSlot.Height - labelSize.Y) / 2f), labelScale, TextLight * alpha, Color.Black * (0.8f * alpha));
                for (int i = 0; i < this.combineCasterSlotRects.Count; i++)
                {
                    Rectangle slot = this.combineCasterSlotRects[i];
                    ItemDefinition item = (caster != null && i < caster.Abilities.Count) ? caster.Abilities[i] : null;
                    bool hovered = slot.Contains(mousePos);
                    // Indexes from 30 upward, like 20 and 21 for the inputs and 22 for the result,
                    // give each slot its own phase for the godly hue cycle and aura.
                    this.DrawSlot(spriteBatch, pixel, font, slot, item, hovered, alpha, pulse, 30 + i, true, false, false, true);
                    if (item != null && hovered)
                    {
                        hoveredItem = item;
                        hoveredRect = slot;
                    }
                }
                Rectangle lastSlot = this.combineCasterSlotRects[this.combineCasterSlotRects.Count - 1];
                int lineY = firstSlot.Bottom + 9;
                spriteBatch.Draw(pixel, new Rectangle(firstSlot.X - 20, lineY, lastSlot.Right - firstSlot.X + 40, 1), Violet * (0.35f * alpha));
                LootPicker.DrawDisc(spriteBatch, pixel, new Point((firstSlot.X + lastSlot.Right) / 2, lineY), 3, Violet * alpha, Color.White * (0.8f * alpha));
            }
            // A faint band spans from the first input to the result slot, inflated 14 × 12 px.
            Rectangle recipeBand = Rectangle.Union(this.inputSlotRects[0], this.resultSlotRect);
            recipeBand.Inflate(14, 12);
            spriteBatch.Draw(pixel, recipeBand, Violet * ((0.05f + 0.03f * pulse) * alpha));
            for (int i = 0; i < 2; i++)
            {
                Rectangle slot = this.inputSlotRects[i];
                IItem item = this.inputs[i];
                bool hovered = slot.Contains(mousePos);
                this.DrawSlot(spriteBatch, pixel, font, slot, item, hovered, alpha, pulse, 20 + i, true, true);
                if (item != null && hovered)
                {
                    hoveredItem = item;
                    hoveredRect = slot;
                }
            }
            this.DrawOperator(spriteBatch, pixel, StringTable.bm(), new Rectangle(this.inputSlotRects[0].Right, this.inputSlotRects[0].Y, this.inputSlotRects[1].X - this.inputSlotRects[0].Right, this.inputSlotRects[0].Height), font, alpha, pulse);
            this.DrawOperator(spriteBatch, pixel, StringTable.Hf(), new Rectangle(this.inputSlotRects[1].Right, this.inputSlotRects[1].Y, this.resultSlotRect.X - this.inputSlotRects[1].Right, this.inputSlotRects[1].Height), font, alpha, pulse);
            IItem preview = this.PreviewResult();
            Rectangle resultRect = this.resultSlotRect;
            bool resultHovered = this.resultSlotRect.Contains(mousePos);
            // The result slot is drawn with hovered false, so it never shows a hover border or
            // hint, though hovering it still shows the preview tooltip.
            this.DrawSlot(spriteBatch, pixel, font, resultRect, preview, false, alpha, pulse, 22, true, false, true, false);
            if (preview != null && resultHovered)
            {
                hoveredItem = preview;
                hoveredRect = resultRect;
            }
            // An empty preview shows a pulsing placeholder symbol in place of an item.
            if (preview == null)
            {
                string placeholder = StringTable.cl();
                float placeholderScale = 1.3f;
                Vector2 placeholderSize = font.MeasureString(placeholder) * placeholderScale;
                spriteBatch.DrawString(font, placeholder, new Vector2(resultRect.X + (resultRect.Width - placeholderSize.X) / 2f, resultRect.Y + (resultRect.Height - placeholderSize.Y) / 2f), Violet * ((0.5f + 0.3f * pulse) * alpha), 0f, Vector2.Zero, placeholderScale, SpriteEffects.None, 0f);
            }
            if (this.resultFlash > 0f)
            {
                float spread = 1f - this.resultFlash;
                Rectangle ring = resultRect;
                ring.Inflate((int)(spread * 36f), (int)(spread * 36f));
                LootPicker.DrawBorder(spriteBatch, pixel, ring, 2, GoldLight * (this.resultFlash * alpha));
                LootPicker.DrawAura(spriteBatch, pixel, resultRect, Violet, this.time, 5, 4, this.resultFlash * alpha);
            }
            // Index 0 and 1 label the inputs and index 2 the preview. Names take the rarity color
            // lightened 35 percent, and labels wider than the slot plus 30 px are scaled down.
            for (int i = 0; i < 3; i++)
            {
                IItem item = i < 2 ? this.inputs[i] : preview;
                Rectangle slot = i < 2 ? this.inputSlotRects[i] : resultRect;
                string label = (item != null) ? item.Name : (i < 2 ? StringTable.JY() : StringTable.BFD());
                Color labelColor = (item != null) ? Color.Lerp(LootPicker.GetRarityColor(item.Rarity), Color.White, 0.35f) : TextMuted;
                float labelScale = 0.58f;
                Vector2 labelSize = font.MeasureString(label) * labelScale;
                int maxWidth = slot.Width + 30;
                if (labelSize.X > maxWidth)
                {
                    labelScale *= maxWidth / labelSize.X;
                    labelSize = font.MeasureString(label) * labelScale;
                }
                LootPicker.DrawOutlinedText(spriteBatch, font, label, new Vector2(slot.X + (slot.Width - labelSize.X) / 2f, slot.Bottom + 6), labelScale, labelColor * alpha, Color.Black * (0.8f * alpha));
            }
            // Choice rows appear only with both inputs set. While a row has no pick, it highlights
            // the higher-rarity input from DefaultChoiceIndex.
            if (this.inputs[0] != null && this.inputs[1] != null)
            {
                int defaultChoice = this.DefaultChoiceIndex();
                if (this.HasModelChoice())
                {
                    this.DrawChoiceRow(spriteBatch, pixel, font, this.modelChoiceRects, StringTable.axN(), this.inputs[0].Tooltip ?? StringTable.et(), this.inputs[1].Tooltip ?? StringTable.et(), (this.modelChoice >= 0) ? this.modelChoice : defaultChoice, mousePos, alpha, pulse);
                }
                if (this.HasTraitChoice())
                {
                    this.DrawChoiceRow(spriteBatch, pixel, font, this.traitChoiceRects, StringTable.axm(), TraitUtility.GetTraitName(this.inputs[0].Traits), TraitUtility.GetTraitName(this.inputs[1].Traits), (this.traitChoice >= 0) ? this.traitChoice : defaultChoice, mousePos, alpha, pulse);
                }
                if (this.HasElementChoice())
                {
                    this.DrawChoiceRow(spriteBatch, pixel, font, this.elementChoiceRects, StringTable.BFd(), this.inputs[0].Element.ToString(), this.inputs[1].Element.ToString(), (this.elementChoice >= 0) ? this.elementChoice : defaultChoice, mousePos, alpha, pulse);
                }
            }
            bool hasResult = preview != null;
            // The combine button is enabled only when a preview exists and gold covers the scaled
            // price.
            bool canAfford = session.LocalPlayer.Gold >= ScaleCost(1000);
            this.DrawButton(spriteBatch, pixel, font, this.combineButtonRect, StringTable.BFC(), ScaleCost(1000).ToString(StringTable.DO()) + StringTable.iV(), StringTable.t(), Gold, hasResult && canAfford, this.combineHover, alpha, pulse);
            this.DrawButton(spriteBatch, pixel, font, this.returnButtonRect, StringTable.BFE(), StringTable.t(), StringTable.t(), TextMuted, true, this.returnHover, alpha, pulse);
            // The combine-all price uses the same formula as CombineAll, scaled price × (count -
            // 1). With fewer than two items the cost line switches to other text and the button is
            // disabled; while confirming it changes title and turns orange.
            int combinableCount = this.GetCombinableItems().Count;
            bool canCombineAll = combinableCount >= 2;
            int combineAllCost = canCombineAll ? ScaleCost(1000) * (combinableCount - 1) : 0;
            bool confirming = this.combineAllConfirmTimer > 0f;
            this.DrawButton(spriteBatch, pixel, font, this.combineAllButtonRect, confirming ? StringTable.BCe() : StringTable.BFe(), !canCombineAll ? StringTable.BFF() : (combinableCount + StringTable.BFf() + combineAllCost.ToString(StringTable.DO()) + StringTable.iV()), StringTable.t(), confirming ? new Color(255, 120, 60) : Violet, canCombineAll && session.LocalPlayer.Gold >= combineAllCost, this.combineAllHover, alpha, pulse);
        }

        /// <summary>
        /// Draws one label plus two boxes. The selected index is gold, the other box lights up on
        /// hover, and each text is scaled to fit its box less 10 px.
        /// </summary>
        private void DrawChoiceRow(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Rectangle[] rects, string label, string firstText, string secondText, int selected, Point mousePos, float alpha, float pulse)
        {
            float labelScale = 0.5f;
            Vector2 labelSize = font.MeasureString(label) * labelScale;
            LootPicker.DrawOutlinedText(spriteBatch, font, label, new Vector2(rects[0].X - 8 - labelSize.X, rects[0].Y + (rects[0].Height - labelSize.Y) / 2f), labelScale, TextMuted * alpha, Color.Black * (0.8f * alpha));
            for (int i = 0; i < 2; i++)
            {
                Rectangle rect = rects[i];
                bool isSelected = selected == i;
                bool hovered = rect.Contains(mousePos);
                spriteBatch.Draw(pixel, rect, ((isSelected ? Gold * (0.22f + 0.06f * pulse) : Violet * 0.1f)) * alpha);
                LootPicker.DrawBorder(spriteBatch, pixel, rect, 1, ((isSelected ? Gold : (hovered ? GoldLight : Violet * 0.6f))) * alpha);
                // Null or empty option text falls back to StringTable.et(), the same fallback the
                // model row uses for a null tooltip.
                string text = string.IsNullOrEmpty(i == 0 ? firstText : secondText) ? StringTable.et() : ((i == 0) ? firstText : secondText);
                float textScale = 0.52f;
                Vector2 textSize = font.MeasureString(text) * textScale;
                if (textSize.X > rect.Width - 10)
                {
                    textScale *= (rect.Width - 10) / textSize.X;
                    textSize = font.MeasureString(text) * textScale;
                }
                LootPicker.DrawOutlinedText(spriteBatch, font, text, new Vector2(rect.X + (rect.Width - textSize.X) / 2f, rect.Y + (rect.Height - textSize.Y) / 2f), textScale, ((isSelected ? Color.White : (hovered ? GoldLight : TextMuted))) * alpha, Color.Black * (0.8f * alpha));
            }
        }

        /// <summary>
        /// Centers a symbol at 1.4 scale in the gap between two recipe slots, pulsing between 30
        /// and 50 percent toward white.
        /// </summary>
        private void DrawOperator(SpriteBatch spriteBatch, Texture2D pixel, string symbol, Rectangle rect, SpriteFont font, float alpha, float pulse)
        {
            float scale = 1.4f;
            Vector2 size = font.MeasureString(symbol) * scale;
            Vector2 position = new Vector2(rect.X + (rect.Width - size.X) / 2f, rect.Y + (rect.Height - size.Y) / 2f);
            LootPicker.DrawOutlinedText(spriteBatch, font, symbol, position, scale, Color.Lerp(Violet, Color.White, 0.3f + 0.2f * pulse) * alpha, Color.Black * (0.8f * alpha));
        }

        /// <summary>
        /// Draws all 50 cells, whatever the item count. The header shows the count out of 50.
        /// </summary>
        private void DrawBackpack(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, float alpha, float pulse, Point mousePos, out IItem hoveredItem, out Rectangle hoveredRect)
        {
            hoveredItem = null;
            hoveredRect = Rectangle.Empty;
            List<IItem> items = GameSession.GetInstance().LocalPlayer.Items;
            this.DrawSectionHeader(spriteBatch, pixel, font, this.backpackSectionRect, StringTable.BFG(), items.Count + StringTable.cp() + 50, alpha);
            for (int i = 0; i < this.backpackSlotRects.Length; i++)
            {
                Rectangle slot = this.backpackSlotRects[i];
                // Only the first Items.Count cells get an item; the rest are drawn empty.
                IItem item = (i < items.Count) ? items[i] : null;
                bool hovered = slot.Contains(mousePos);
                this.DrawSlot(spriteBatch, pixel, font, slot, item, hovered, alpha, pulse, i, false);
                if (item != null && hovered)
                {
                    hoveredItem = item;
                    hoveredRect = slot;
                }
            }
        }

        /// <summary>
        /// Common slot renderer. The border and glow take the item's rarity color, and godly items
        /// cycle through hues. The last combine result gets a gold highlight; framed slots add a
        /// gradient, brackets and a top disc. Icons and marker badges come next, and a hover hint
        /// shows what a click will do.
        /// </summary>
        private void DrawSlot(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Rectangle rect, IItem item, bool hovered, float alpha, float pulse, int index, bool framed, bool isInput = false, bool isResult = false, bool isCasterStrip = false)
        {
            Color rarityColor = (item != null) ? LootPicker.GetRarityColor(item.Rarity) : SlotBorder;
            // Godly color: hue advances 0.25 per second plus 0.07 per index, wrapped to 0..1, so
            // neighboring slots are offset in hue.
            bool godly = item != null && item.Rarity == EvvaBex.Interfaces.rarity.GODLY;
            if (godly)
            {
                rarityColor = LootPicker.HsvToColor((this.time * 0.25f + index * 0.07f) % 1f, 0.75f, 1f);
            }
            // Compared by reference to the item CombineSelected last added, and only while its
            // timer is running.
            bool highlighted = item != null && item == this.highlightedItem && this.highlightTimer > 0f;
            if (item != null)
            {
                // Glow strength is 0.1 at rest, +0.25 when hovered, and up to +0.5 more while
                // highlighted, blinking with sin(time × 12).
                float glowStrength = 0.1f + 0.25f * (hovered ? 1f : 0f) + (highlighted ? 0.5f * (0.5f + 0.5f * (float)Math.Sin(this.time * 12f)) : 0f);
                Rectangle glow = rect;
                glow.Inflate(framed ? 8 : 4, framed ? 8 : 4);
                spriteBatch.Draw(pixel, glow, ((highlighted ? GoldLight : rarityColor)) * (glowStrength * alpha));
            }
            // Unframed slots are backpack cells; framed ones are the caster, input and result
            // slots.
            spriteBatch.Draw(pixel, rect, (framed ? new Color(22, 18, 40) : SlotColor) * (0.95f * alpha));
            if (framed)
            {
                LootPicker.DrawVerticalGradient(spriteBatch, pixel, rect, Color.Lerp(SlotColor, rarityColor, (item != null) ? 0.25f : 0.06f), new Color(14, 12, 26), alpha);
                LootPicker.DrawDotPattern(spriteBatch, pixel, rect, Color.White * (0.03f * alpha), 10);
            }
            int borderWidth = hovered ? 2 : 1;
            Color borderColor = ((item != null) ? rarityColor : SlotBorder) * (((item != null) ? 0.95f : 0.7f) * alpha);
            if (highlighted)
            {
                borderColor = GoldLight * alpha;
            }
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, rect.Width, borderWidth), borderColor);
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Bottom - borderWidth, rect.Width, borderWidth), borderColor);
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, borderWidth, rect.Height), borderColor);
            spriteBatch.Draw(pixel, new Rectangle(rect.Right - borderWidth, rect.Y, borderWidth, rect.Height), borderColor);
            if (framed)
            {
                LootPicker.DrawCornerBrackets(spriteBatch, pixel, rect, 10, 1, Color.Lerp(borderColor, Color.White, 0.4f));
                LootPicker.DrawDisc(spriteBatch, pixel, new Point(rect.Center.X, rect.Y), 3, rarityColor * (0.9f * alpha), Color.White * (0.8f * alpha));
            }
            // Empty slots stop here. Framed empty slots draw a placeholder disc, plus a text hint
            // when hovered.
            if (item == null)
            {
                if (framed)
                {
                    LootPicker.DrawDisc(spriteBatch, pixel, rect.Center, rect.Width / 5, new Color(40, 44, 70) * alpha, new Color(70, 76, 110) * alpha);
                    if (hovered)
                    {
                        string emptyText = StringTable.JY();
                        Vector2 emptySize = font.MeasureString(emptyText) * 0.55f;
                        spriteBatch.DrawString(font, emptyText, new Vector2(rect.X + (rect.Width - emptySize.X) / 2f, rect.Bottom - emptySize.Y - 4f), TextMuted * alpha, 0f, Vector2.Zero, 0.55f, SpriteEffects.None, 0f);
                    }
                }
                return;
            }
            ItemDefinition definition = item as ItemDefinition;
            bool tagged = definition != null && definition.HasTags;
            // HasTags items use a fixed 4 px padding. Others get width / 8 with a minimum of 4: an
            // 84 px slot pads 10 px, a 56 px strip slot 7 px, a 32 px cell 4 px.
            int padding = tagged ? 4 : Math.Max(4, rect.Width / 8);
            Rectangle iconRect = new Rectangle(rect.X + padding, rect.Y + padding, rect.Width - padding * 2, rect.Height - padding * 2);
            if (item.Icon != null)
            {
                if (framed)
                {
                    spriteBatch.Draw(pixel, iconRect, rarityColor * (0.18f * alpha));
                }
                spriteBatch.Draw(item.Icon, iconRect, Color.White * alpha);
            }
            // Markers: a symbol at the top left when the item has a tooltip, and a violet dot at
            // the top right when it has any trait.
            if (!string.IsNullOrEmpty(item.Tooltip))
            {
                spriteBatch.DrawString(font, StringTable.DT(), new Vector2(rect.X + 3, rect.Y + 1), Gold * alpha, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
            }
            if (item.Traits != EvvaBex.ItemTrait.None)
            {
                LootPicker.DrawDisc(spriteBatch, pixel, new Point(rect.Right - 7, rect.Y + 7), 3, Violet * alpha, Color.White * (0.9f * alpha));
            }
            // HasTags items get a small dark badge in the bottom-left corner.
            if (tagged)
            {
                string badge = StringTable.axO();
                float badgeScale = 0.5f;
                Vector2 badgeSize = font.MeasureString(badge) * badgeScale;
                Rectangle badgeRect = new Rectangle(rect.X + 2, rect.Bottom - (int)badgeSize.Y - 4, (int)badgeSize.X + 6, (int)badgeSize.Y + 2);
                spriteBatch.Draw(pixel, badgeRect, Color.Black * (0.75f * alpha));
                spriteBatch.DrawString(font, badge, new Vector2(badgeRect.X + 3, badgeRect.Y + 1), Gold * alpha, 0f, Vector2.Zero, badgeScale, SpriteEffects.None, 0f);
            }
            if (godly)
            {
                LootPicker.DrawAura(spriteBatch, pixel, rect, Color.Lerp(rarityColor, Color.White, 0.45f), this.time, index, 1, alpha * 0.8f);
            }
            if (highlighted)
            {
                LootPicker.DrawSweepGlint(spriteBatch, pixel, rect, this.time * 2f, alpha);
            }
            // The hint follows the same routing as Update. Input slots show one text. Caster strip
            // slots change with whether an input is free. In combine mode backpack cells change
            // with HasTags. In inventory mode framed caster slots show one text and backpack cells
            // another, chosen by HasTags.
            if (hovered && !isResult)
            {
                string hint = isInput ? StringTable.BFJ() : (isCasterStrip ? (this.HasFreeInput() ? StringTable.BFI() : StringTable.BFh()) : (this.combineMode ? (tagged ? StringTable.BFi() : StringTable.BFI()) : (framed ? StringTable.BFh() : (tagged ? StringTable.BFH() : StringTable.BFg()))));
                float hintScale = 0.55f;
                Vector2 hintSize = font.MeasureString(hint) * hintScale;
                Rectangle hintRect = new Rectangle(rect.Center.X - (int)hintSize.X / 2 - 6, rect.Bottom - (int)hintSize.Y - 6, (int)hintSize.X + 12, (int)hintSize.Y + 4);
                // The hint box takes violet on framed slots and the item's rarity color on
                // backpack cells, with black text on top.
                spriteBatch.Draw(pixel, hintRect, (framed ? Violet : rarityColor) * (0.9f * alpha));
                LootPicker.DrawBorder(spriteBatch, pixel, hintRect, 1, Color.White * (0.8f * alpha));
                spriteBatch.DrawString(font, hint, new Vector2(hintRect.X + 6, hintRect.Y + 2), Color.Black * (0.9f * alpha), 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
            }
        }

        #endregion Render
    }
}
