/*
 * Raises a building's level by one step through TryRunAction, choosing the effect by comparing
 * Kind with strings returned by StringTable. Shared caps and a minimum-balance gate run first,
 * then DetachChildren, then one kind branch takes its price and raises Level2 along with that
 * kind's stat. A shared tail follows: it adds a stack and spawns particles. On a paid run with
 * HintShown set, the same method is called on every neighbouring building with both flags true, so
 * neighbours level for free and never trigger their own neighbours. A paid run ends with two
 * refunds, one for chaining and one for the Group discount, both measured against the balance read
 * at entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Core;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace App.Rendering
{
    public partial class Building
    {
        /// <summary>
        /// This runs one auto-level step for this building's Kind. It returns false when a cap,
        /// currency gate or element check refuses, or when an exception is caught. Otherwise it
        /// returns true, including when Kind matches no branch; the shared tail at 1114 still runs
        /// then. isUpgradeCheck skips the cost and currency gates. isPreviewCheck also hides
        /// messages and popups (see 57).
        /// </summary>
        public bool TryRunAction(
            bool isPreviewCheck = false,
            bool isUpgradeCheck = false
        )
        {
            // Any exception becomes a false return with a message. Changes made before the throw,
            // such as deductions, Level2 or DetachChildren, are not undone.
            try
            {
                // This snapshot must be taken before any deduction. Both the chaining step (1150)
                // and the refund (1166) measure spending as startCurrency minus the current
                // balance. Taking it later would make the spend zero and turn both off.
                int startCurrency = GameSession.GetInstance().LocalPlayer.Gold;
                // This is decided once, before any branch. Only a paid run (not a preview or
                // upgrade check) counts. The building's Group must equal LocalPlayer.Level and ChainCharges
                // must be above 0. Later changes to ChainCharges in this call do not affect it.
                bool isChained = !isUpgradeCheck && !isPreviewCheck && Group == GameSession.GetInstance().LocalPlayer.Level && GameSession.GetInstance().ChainCharges > 0;
                // These two kinds have extra gates that run before the shared cap at 50. Because
                // they apply to every call, chained previews are also held to the cap of 5.
                if (Kind == StringTable.fH() || Kind == StringTable.ahH())
                {
                    // HasMaxBoost() is checked whatever the flags are. When it returns true, a
                    // neighbour trigger also refuses this building. The calling loop ignores that
                    // false return, so the neighbour still gets particles and floating text but no
                    // level.
                    if (GameSession.GetInstance().HasMaxBoost())
                    {
                        if (!isPreviewCheck)
                        {
                            // The message and its MessageTimes entry, which starts at 0.0f, are
                            // added together here. When isPreviewCheck is set both are skipped, so
                            // a refused neighbour trigger leaves nothing in either list.
                            GameSession.GetInstance().Messages.Add(StringTable.aIj());
                            GameSession.GetInstance().MessageTimes.Add(0.0f);
                        }
                        // This return comes before DetachChildren, before any deduction and before
                        // Stacks changes, so a refused call leaves the building and the balance
                        // exactly as they were.
                        return false;
                    }
                    // For the fH() and ahH() kinds, any Level2 of 5 or more ends every call here,
                    // so these two kinds never pass 5 through this method. A building at Level2 4
                    // passes and becomes 5.
                    if (Level2 >= 5)
                    {
                        if (!isPreviewCheck)
                        {
                            // This refusal is also silent for previews, so a neighbour at this cap
                            // gains nothing from a trigger and no message explains why.
                            GameSession.GetInstance().Messages.Add(StringTable.aIK());
                            GameSession.GetInstance().MessageTimes.Add(0.0f);
                        }
                        return false;
                    }
                }

                // This cap applies to every kind and every call, previews included, and it comes
                // before any currency check. This message is added without a MessageTimes entry.
                if (Level2 >= 100)
                {
                    if (!isPreviewCheck)
                        GameSession.GetInstance().Messages.Add("Heat Tower is already at Maxlevel.");
                    // Returning before DetachChildren means a building at the shared cap keeps its
                    // children. No currency is taken and Level2 stays put. A building at Level2 99
                    // passes and reaches 100 on this call.
                    return false;
                }
                // This runs for every call that passes the caps, previews included. It happens
                // before the currency gates, so a run refused for lack of currency has already
                // detached children.
                DetachChildren();
                // A preview also counts as an upgrade check. Every currency gate and deduction
                // guarded by !isUpgradeCheck is skipped for previews. Level2, the per-kind stats,
                // Stacks and DetachChildren still change, so a preview is not a dry run.
                if (isPreviewCheck)
                    isUpgradeCheck = true;
                // This is the shared minimum for paid runs. The kind checked at 108 is left out
                // because its price is MaxSpawnInterval.
                if (GameSession.GetInstance().LocalPlayer.Gold < 1000 && Kind != StringTable.eT() && !isUpgradeCheck && !isPreviewCheck)
                {
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("NOT ENOUGH SPICY NOODLES.");
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                    }
                    // A refusal here happens before Level2, any stat or Stacks changes, so the
                    // call differs from a no-op only by the detached children and the message
                    // pair. Example: 999 gold with an ordinary kind ends here, while the eT() kind
                    // goes on to its own MaxSpawnInterval check.
                    return false;
                }
                // These are scratch locals shared by many branches. xb holds a computed
                // MaxSpawnInterval candidate in the eT() branch and a plain copy of Level2 in
                // others. ms and m hold the scaled cursor for popups.
                int xb;
                MouseState ms;
                Vector2 m;

                // This kind is handled by a separate if, not part of the else-if chain from 108.
                // It has its own 5000 price and gate.
                if (Kind == StringTable.ee())
                {
                    // A paid run of the ee() kind needs 5000 and must also pass the shared 1000
                    // check. With 3000 gold the shared check passes and this one refuses, after
                    // DetachChildren has already run.
                    if (GameSession.GetInstance().LocalPlayer.Gold < 5000 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("NOT ENOUGH SPICY NOODLES.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        // The 5000 is taken only after both checks pass, so a refusal in this
                        // block costs nothing. The chaining and Group refunds at the end measure
                        // this 5000 as the spend.
                        GameSession.GetInstance().LocalPlayer.Gold -= 5000;
                    }
                    // Level2 rises on every call that gets this far, previews included, because
                    // only the deduction sits behind the isUpgradeCheck guard.
                    Level2 += 1;
                    // IncomeMultiplier grows by a fixed step, so 10 levels add 0.10.
                    float incomeStep = 0.01f;
                    IncomeMultiplier += incomeStep;
                    if (!isPreviewCheck)
                    {
                        // The message is put together from StringTable pieces around Kind and the
                        // new Level2, so it always reports the level after the increase.
                        GameSession.GetInstance().Messages.Add(StringTable.aIM() + Kind + StringTable.DL() + Level2.ToString() + StringTable.aIm());
                        // The popup is placed at the scaled cursor position, not at the building.
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }

                // This begins a fresh if rather than continuing from the block above. A Kind that
                // matched that block is compared again against every branch below. At most one
                // branch of this chain runs, and none when Kind matches no string.
                if (Kind == StringTable.eT())
                {
                    // This kind's price is MaxSpawnInterval, not a fixed amount, and the 1000 gate
                    // at 59 skips this kind. So the price can be below or above 1000, and it rises
                    // as the level rises (see 137).
                    if (GameSession.GetInstance().LocalPlayer.Gold < GameSession.GetInstance().MaxSpawnInterval && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("NOT ENOUGH SPICY NOODLES.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        // A refusal here takes nothing because the deduction comes after this
                        // check. Children are still detached, since DetachChildren ran before any
                        // branch.
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        // MaxSpawnInterval is read again for the deduction, before this block can
                        // raise it, so the amount taken equals the amount that passed the check
                        // just above.
                        GameSession.GetInstance().LocalPlayer.Gold -= GameSession.GetInstance().MaxSpawnInterval;
                    }

                    // Level2 is raised before GoldPerTick is rebuilt, so both formulas below use
                    // the new level, not the old one.
                    Level2 += 1;
                    // GoldPerTick is rebuilt from Level2 each time, not added to. Level 1 gives 7,
                    // level 2 gives 16, level 3 gives 25.
                    GoldPerTick = 7 + 9 * (Level2 - 1);
                    // When a dialog is open and GetIsReady() is false, this formula replaces the
                    // one above. The same condition, reversed, picks the x15 or x7 factor below.
                    if (GameSession.GetInstance().ActiveDialog != null && !GameSession.GetInstance().GetIsReady())
                    {
                        GoldPerTick = 100 + 25 * (Level2 - 1);
                    }

                    if (!isPreviewCheck)
                    {
                        if (GameSession.GetInstance().ActiveDialog == null || GameSession.GetInstance().GetIsReady())
                            xb = GoldPerTick * 15;
                        else
                            xb = GoldPerTick * 7;
                        // MaxSpawnInterval is only ever raised here, never lowered, and previews
                        // leave it unchanged. Example: Level2 becomes 3, so GoldPerTick is 7 + 9*2
                        // = 25 and xb is 25*15 = 375. If the dialog branch applies, GoldPerTick is
                        // 100 + 25*2 = 150 and xb is 150*7 = 1050.
                        if (GameSession.GetInstance().MaxSpawnInterval < xb)
                        {
                            // Because the next paid level of this kind costs MaxSpawnInterval,
                            // raising it here makes later levels dearer. After Level2 reaches 3
                            // outside the dialog case, the next run needs at least 375 gold, or
                            // more if MaxSpawnInterval was already higher.
                            GameSession.GetInstance().MaxSpawnInterval = xb;
                        }
                    }
                    // The sprite is set on every level of this kind, previews included.
                    Sprite = GameSession.GetInstance().textures.GetTexture39();
                    if (!isPreviewCheck)
                    {
                        // The message reports the new Level2. The popup that follows uses the
                        // scaled cursor position, so it appears wherever the pointer is, whatever
                        // the building's position.
                        GameSession.GetInstance().Messages.Add("Heat Tower is auto leveling Up " + Level2.ToString() + " times.");

                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.HO())
                {
                    // This repeats the shared 1000 check for paid runs. Previews skip both because
                    // isUpgradeCheck is true for them, so a neighbour of the HO() kind always gets
                    // through this check.
                    if (GameSession.GetInstance().LocalPlayer.Gold < 1000 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("NOT ENOUGH SPICY NOODLES.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                        // A paid run always passed the 1000 check above, so this flat deduction
                        // leaves the balance at zero or more. Example: 1000 gold becomes 0.
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                    }

                    // Level2 is raised before HealPerTick is recomputed, so the heal tracks the
                    // new level. Level 1 gives 5, and each further level adds 5.
                    Level2 += 1;
                    // HealPerTick is recomputed, not added to. Level 4 gives 20.
                    HealPerTick = 5 * Level2;
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("Heat Tower is auto leveling Up " + Level2.ToString() + " times.");

                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.ji())
                {
                    // This check comes before the deduction, so a refused run takes no currency.
                    // It applies to previews and upgrade checks too.
                    if (PrimaryElement() == EvvaBex.ElementType.None)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Jet Engine can't auto level up");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        // When PrimaryElement() is None, Level2 and currency stay unchanged, but
                        // DetachChildren has already run. A neighbour trigger on such a building
                        // is refused in the same way, and the loop carries on.
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        // No balance check sits in this branch, but a paid run has already passed
                        // the shared 1000 check, so taking 1000 here cannot push the balance below
                        // zero.
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // Level2 rises only after the element check passes. The message below then
                    // reads DescribeElement() and ScaleBonus() after the increase.
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // The percentage uses MathF.Round, which rounds halves to even. A
                        // ScaleBonus of 0.125 shows as 12, not 13.
                        GameSession.GetInstance().Messages.Add("Jet Engine is auto leveling Up " + (this.DescribeElement()).ToString() + " times." + Environment.NewLine

                                                    + "Giving + " + Level2.ToString() + " inner radius." + Environment.NewLine

                                                    + "Giving + " + ((int)MathF.Round(this.ScaleBonus() * 100f)).ToString() + "% chance to spawn flaming debris on kill"
                                                    );
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                    GameSession.GetInstance().MessageTimes.Add(0.0f);
                }
                else if (Kind == StringTable.jj())
                {
                    if (!isUpgradeCheck)
                    {
                        // This branch has no cap of its own. Its Level2 is limited only by the
                        // shared check of 100 at the top. A paid run pays the flat 1000 that the
                        // shared gate already made sure of.
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // This branch changes nothing except Level2 and the message pair. The
                        // popup and MessageTimes entry follow the same pattern as the other
                        // branches.
                        GameSession.GetInstance().Messages.Add("Cup Of Coffee is auto leveling Up " + (Level2).ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                    GameSession.GetInstance().MessageTimes.Add(0.0f);
                }
                else if (Kind == StringTable.fH() || Kind == StringTable.ahH())
                {
                    if (!isUpgradeCheck)
                    {
                        // A paid run reaches this deduction only after HasMaxBoost() returned
                        // false and Level2 was below 5 at the top of the method. So the fH() and
                        // ahH() kinds can buy at most five levels here, each for 1000.
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }

                    Level2 += 1;

                    if (!isPreviewCheck)
                    {
                        // xb is copied from the new Level2, so both numbers in this message are
                        // the same. At Level2 3 the text reads 3 -> 3.
                        xb = Level2;
                        GameSession.GetInstance().Messages.Add("Esport Sub is auto leveling Up " + (Level2).ToString() + " -> " + xb + " reduces +10% cost." + Environment.NewLine + "When auto leveling is complete switch to another tower for economy.");
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jD())
                {
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // The jD() branch has no cap of its own and changes only Level2, so every call
                    // that gets through the shared checks adds exactly one level.
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // Unlike most branches, this message starts with Kind itself instead of a
                        // fixed label, so its text follows whatever string Kind holds.
                        GameSession.GetInstance().Messages.Add(Kind + " is auto leveling Up " + (Level2).ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                    GameSession.GetInstance().MessageTimes.Add(0.0f);
                }
                else if (Kind == StringTable.jJ())
                {
                    if (Level2 >= 100)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // Level2 and DetectRange both rise on each call, previews included, so a
                    // neighbour trigger widens DetectRange just as a paid run does.
                    Level2 += 1;
                    // DetectRange is added to, so repeated levels stack. 10 levels add 50.
                    this.DetectRange(this.DetectRange() + 5f);
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("Buzzed Bread is auto leveling Up " + Level2.ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                    GameSession.GetInstance().MessageTimes.Add(0.0f);
                }
                else if (Kind == StringTable.Ek())
                {
                    if (Level2 >= 100)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    // Resonance is added to on each level. 20 levels add 0.1.
                    Resonance += 0.005f;
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("Autocatalyst is auto leveling Up " + Level2.ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                    GameSession.GetInstance().MessageTimes.Add(0.0f);
                }
                else if (Kind == StringTable.EL())
                {
                    if (Level2 >= 100)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    // Resonance grows by the same 0.005 per level as in the Ek() branch. Twenty
                    // levels of either kind add 0.1 on top of whatever Resonance started at.
                    Resonance += 0.005f;
                    if (!isPreviewCheck)
                    {
                        // This message uses the same StringTable pieces as the ee() branch but
                        // ends with aIV() instead of aIm(). Only the closing piece differs.
                        GameSession.GetInstance().Messages.Add(StringTable.aIM() + Kind + StringTable.DL() + Level2.ToString() + StringTable.aIV());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                    GameSession.GetInstance().MessageTimes.Add(0.0f);
                }
                else if (Kind == StringTable.El())
                {
                    if (Level2 >= 100)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // The El() branch changes Level2 and nothing else. Its message ends with the
                    // aIW() piece.
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add(StringTable.aIM() + Kind + StringTable.DL() + Level2.ToString() + StringTable.aIW());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                    GameSession.GetInstance().MessageTimes.Add(0.0f);
                }
                else if (Kind == StringTable.Hu())
                {
                    if (Level2 >= 100)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // Chance rises by 0.01 per level and stops at 0.7. Levels after that still add
                    // to AttackRange and Level2.
                    Chance = Math.Min(0.7f, Chance + 0.01f);
                    // Chance does not depend on Level2, so the order of these two steps changes
                    // nothing. Example: a Chance of 0.695 becomes 0.7, and 0.7 stays 0.7 on every
                    // later level.
                    Level2 += 1;

                    // AttackRange grows by 1 per level with no upper limit, unlike Chance. Thirty
                    // levels add 30, even though Chance stopped rising long before.
                    this.AttackRange(this.AttackRange() + 1f);
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("NPK is auto leveling Up " + Level2.ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                    GameSession.GetInstance().MessageTimes.Add(0.0f);
                }
                else if (Kind == StringTable.HV())
                {
                    if (Level2 >= 100)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }

                    // Power is computed from Level2 before it is increased, so it reflects the
                    // previous level. Example: Level2 10 gives 1.75 + 0.05 = 1.80, then Level2
                    // becomes 11.
                    Power = 1.75f + Level2 * 0.005f;
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // The message shows Level2 after the increase, one above the level that
                        // Power was computed from.
                        GameSession.GetInstance().Messages.Add("Flame Chamber is auto leveling Up " + Level2.ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.ER())
                {
                    // This kind stops at 10 for paid runs only. Upgrade checks and previews (see
                    // 57) skip this cap and can raise it up to the shared cap of 100.
                    if (Level2 >= 10 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        // A paid run at Level2 10 stops here after DetachChildren but before any
                        // currency is taken. Level2 9 passes and becomes 10, so paid runs can buy
                        // levels 1 through 10.
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // Neighbour triggers skip the cap of 10, so Level2 can go past it, and Growth
                    // follows it. Level2 12 gives 0.06.
                    Level2 += 1;

                    // Growth is set from the new level, not added to. Example: Level2 4 gives
                    // 0.02.
                    Growth = 0.005f * Level2;
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("Cursed Energy is auto leveling Up " + Level2.ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                    GameSession.GetInstance().MessageTimes.Add(0.0f);
                }
                else if (Kind == StringTable.ja())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // Level2 is raised first so that x below is worked out from the new level.
                    Level2 += 1;

                    // This counts the entries in BuildingsByCell that pass IsNearbyTarget at the
                    // moment of levelling. The bonus does not follow later changes in nearby
                    // buildings until the next level.
                    int towerCount = GameSession.GetInstance().BuildingsByCell.Values.Count(IsNearbyTarget);
                    // Slot and Tier both receive the same count used for BonusMultiplier, so all
                    // three agree for the level just applied.
                    Slot = towerCount;
                    Tier(towerCount);

                    // x is the per-building bonus at this level, 0.0006 per level. Level2 10 gives
                    // 0.006, and Level2 1 gives 0.0006.
                    float x = 0.0006f * Level2;
                    // Example: 5 matching buildings at Level2 10 gives 5 * 0.006 = 0.03. With no
                    // matching buildings the result is 0 whatever the level.
                    BonusMultiplier = towerCount * x;

                    // Decay is added to, not recomputed, so it grows by 0.0006 on every level,
                    // including previews.
                    Decay += 0.0006f;

                    // The message reports only the level. The neighbour count and the bonus stay
                    // hidden from the player.
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("Cursed Finger is auto leveling Up " + Level2.ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jG())
                {
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    // Unlike the Flame Chamber branch, Power here uses the level after the
                    // increase. Example: Level2 becomes 10, giving 1.5 + 0.6 = 2.1.
                    Power = 1.5f + (Level2 * 0.06f);
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("Gin Flask is auto leveling Up " + Level2.ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jd())
                {
                    // Both values use Level2 before the increase, and ChargeBonus is set before
                    // the currency step. Example: Level2 4 gives chance 0.05 and totalChance 10.4.
                    float chance = 0.01f + (0.01f * Level2);
                    float totalChance = 10 + (Level2 * 0.1f);

                    ChargeBonus = totalChance;
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("MoltenLava is auto leveling Up " + (Level2).ToString() + " -> " + (chance * 100) + "% chance twice. total " + totalChance + " chance to do it twice.");
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.fa())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // Level2 is raised before the message and before Board.SwapLink(this) is
                    // called, so that call runs after the new level is already in place.
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // The text after the level is fixed. No amount is computed for it in this
                        // branch.
                        GameSession.GetInstance().Messages.Add("Propane is auto leveling Up " + (Level2).ToString() + " + gives random cash for upgrades.");
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                    // This sits outside the isPreviewCheck guard, so Board.SwapLink(this) also runs for
                    // previews and neighbour triggers.
                    GameSession.GetInstance().Board.SwapLink(this);
                }
                else if (Kind == StringTable.jk())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // The jk() branch changes only Level2. The 25% in the message is fixed text,
                    // not a computed value.
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("SFC is auto leveling Up " + (Level2).ToString() + " + gives 25% cash for upgrades.");
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }

                }
                else if (Kind == StringTable.jF())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    // AttackRange grows by 1 per level here as well, the same step as in the Hu()
                    // branch, but with no Chance change.
                    this.AttackRange(this.AttackRange() + 1f);
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("Death Sparkles is auto leveling Up " + Level2.ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.je())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // The je() branch changes only Level2 and shows a message, with no stat update
                    // of its own.
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("Burning Soul is auto leveling Up " + (Level2).ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jB())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // The jb() branch has the same shape as the one above. Note that the stat
                    // change is in the separate jb() branch below, not here.
                    Level2 += 1;

                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("the source is auto leveling Up " + (Level2).ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jb())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    // DetectRange grows by 10 per level here, twice the step of the jJ() branch.
                    // Ten levels add 100.
                    this.DetectRange(this.DetectRange() + 10f);
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("Lava Cake is auto leveling Up " + (Level2).ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jE())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // The jE() branch changes only Level2.
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("Ice Cube is auto leveling Up " + (Level2).ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.JZ())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // The JZ() branch changes only Level2.
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("Ice Machine is auto leveling Up " + (Level2).ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jf())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // The jf() branch changes only Level2.
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("Ice Crean is auto leveling Up " + (Level2).ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.hP())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // Both numbers in this message are the same new Level2, so at level 4 it
                        // reads 4 -> 4.
                        GameSession.GetInstance().Messages.Add("Ice Cream Cone is auto leveling Up " + (Level2).ToString() + " -> " + (Level2).ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jC())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // Level2 is raised before the message, so the percentage shown is worked out
                    // from the new level.
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // The percentage shown is Level2 * 0.25, rounded to 3 places. Level 7
                        // shows 1.75.
                        GameSession.GetInstance().Messages.Add("Old Wood Shed is auto leveling Up " + (Level2).ToString() + " + " + MathF.Round((Level2 * 0.25f), 3) + "% energy cost reduction");
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jK())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // resistance is worked out only for the message and is not stored. Level2
                        // 6 gives 30.
                        float resistance = 5f * Level2;
                        GameSession.GetInstance().Messages.Add("Ice Cube is auto leveling Up " + (Level2).ToString() + " give + " + resistance + "% fire resistance");
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jg())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    // The jg() branch changes only Level2.
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        GameSession.GetInstance().Messages.Add("Ice Freeze is auto leveling Up " + (Level2).ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jH())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // bonus is Level2 converted to float and is used only in the message.
                        // Level2 12 shows 12 followed by a percent sign.
                        float bonus = Level2;
                        GameSession.GetInstance().Messages.Add("Iceyote is auto leveling Up " + (Level2).ToString() + " " + bonus + "%");
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jh())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // leash is 5 per level and is used only in the message. Level2 8 shows 40.
                        float leash = 5f * Level2;
                        GameSession.GetInstance().Messages.Add("Pear Tv is auto leveling Up " + (Level2).ToString() + " -> " + leash + " Leash length");
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.fB())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        // This kind takes 150 instead of 1000. A paid run must still pass the 1000
                        // gate at 59 before it gets here.
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 150;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 150;
                        }
                    }
                    // Because this kind's price is smaller, its chaining refund is small too. A
                    // spend of 150 gives a reduction of 45, so the net cost becomes 105 before any
                    // Group discount.
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // The displayed value is Level2*20. Level 5 shows 100.
                        GameSession.GetInstance().Messages.Add("AI Audio is auto leveling Up " + (Level2).ToString() + " -> " + (Level2 * 20));
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jc())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // MaxTargets() is read here only to build the text. The fuel figure shown
                        // is 5 per level, so Level2 4 shows 20.
                        GameSession.GetInstance().Messages.Add("Oilfield Machinery " + (Level2).ToString() + ", gives: -> " + MaxTargets() + " + " + (Level2 * 5) + "% Fuel Gain");
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jI())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // xb is a copy of the new Level2, so the two numbers placed between the
                        // StringTable pieces are always equal.
                        xb = Level2;
                        GameSession.GetInstance().Messages.Add(StringTable.aJC() + Level2.ToString() + StringTable.aJc() + xb.ToString() + StringTable.aJD());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }
                else if (Kind == StringTable.jA())
                {
                    if (Level2 >= 100 && !isUpgradeCheck)
                    {
                        if (!isPreviewCheck)
                        {
                            GameSession.GetInstance().Messages.Add("Max level already.");
                        }
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                        return false;
                    }
                    if (!isUpgradeCheck)
                    {
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 1000;
                        if (isPreviewCheck)
                        {
                            GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + 1000;
                        }
                    }
                    Level2 += 1;
                    if (!isPreviewCheck)
                    {
                        // The jA() branch changes only Level2 and shows the new level after a
                        // StringTable prefix.
                        GameSession.GetInstance().Messages.Add(StringTable.aJE() + Level2.ToString());
                        ms = ScaledMouse.GetScaledState();
                        m = new Vector2(ms.X, ms.Y);
                        FloatingTextManager.Show("Heat Upgrade ", "Heat Help ? >", m, Color.Gold, false, false, null, false, true, 1f, false, 0.0f);
                    }
                }

                // This shared tail runs for every kind that did not return early, previews
                // included. Each call adds one to Stacks and spawns particles at a fixed offset
                // from Position.
                int stacks = Stacks();
                Stacks(stacks + 1);
                // The offset is fixed in world units from Position. A building at (100, 200) gets
                // its particles centred at (250, 220).
                Vector2 spiralCenter = new Vector2(Position.X + 150.0f, Position.Y + 20.0f);
                // The building itself gets 8 cyan particles. Each triggered neighbour below gets
                // 12 gold ones, so the two effects can be told apart.
                GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(spiralCenter, 8, Color.Cyan, 1f);

                // Both flags must be false and HintShown must be set. Every nested neighbour call
                // passes true for both flags, so it skips this block and also the two refund
                // blocks below.
                if (!isPreviewCheck && !isUpgradeCheck && GameSession.GetInstance().HintShown)
                {
                    // NeighborFilter holds this building as Owner and, once they are set, the
                    // allowed cells. Its Accepts method is then used as the Where predicate over
                    // BuildingsByCell.
                    NeighborFilter neighborFilter = new NeighborFilter();
                    neighborFilter.Owner = this;
                    // IsThisElement is used to find this building's own cell. FirstOrDefault
                    // returns the default pair when no entry matches, which the check below tests
                    // for.
                    KeyValuePair<Point, Building> keyValuePair = Enumerable.FirstOrDefault(GameSession.GetInstance().BuildingsByCell, new Func<KeyValuePair<Point, Building>, bool>(this.IsThisElement));
                    // If this building has no entry in BuildingsByCell, the method returns here.
                    // That also skips the chaining step and the discount refund below, even when
                    // currency has already been taken.
                    if (keyValuePair.Equals(default(KeyValuePair<Point, Building>)))
                    {
                        return true;
                    }

                    // The allowed cells come from ElementSpread.GetNeighbors for this building's
                    // cell. They are put into a HashSet, so a cell returned twice still counts
                    // once.
                    neighborFilter.AllowedCells = new HashSet<Point>(ElementSpread.GetNeighbors(keyValuePair.Key));
                    // The matches are copied to a list before the loop. The neighbour calls then
                    // run while BuildingsByCell is not being enumerated, so changing it inside
                    // them cannot break this loop.
                    List<KeyValuePair<Point, Building>> list = Enumerable.ToList<KeyValuePair<Point, Building>>(Enumerable.Where<KeyValuePair<Point, Building>>(GameSession.GetInstance().BuildingsByCell, new Func<KeyValuePair<Point, Building>, bool>(neighborFilter.Accepts)));
                    if (list.Count > 0)
                    {
                        // Charges goes up once per trigger, however many neighbours match, and
                        // only when at least one matches.
                        Charges += 1;
                        // Neighbours are handled in list order. A false return from a neighbour's
                        // call does not stop the loop, so later neighbours still get their turn.
                        foreach (KeyValuePair<Point, Building> keyValuePair2 in list)
                        {
                            // building is the neighbour's instance from BuildingsByCell. The call
                            // below changes that building's own Level2, stats and Stacks.
                            Building building = keyValuePair2.Value;
                            // The neighbour runs as a preview, so it pays nothing and shows no
                            // messages. It still gains a level and its kind's stat change, because
                            // previews still apply the level. A preview never reaches the trigger
                            // block at 1119, so the chain goes only one step deep. The neighbour's
                            // own caps (100, the cap of 5, the element check) can still refuse it,
                            // and that refusal is ignored here.
                            building.TryRunAction(true, true);
                            // The dialog is told about each neighbour's cell and CurrentIndex
                            // after that neighbour's level step has run. Nothing is sent when
                            // ActiveDialog is null.
                            if (GameSession.GetInstance().ActiveDialog != null)
                            {
                                GameSession.GetInstance().ActiveDialog.SendObjectTag(keyValuePair2.Key, StringTable.eF(), building.CurrentIndex);
                            }
                            // This is the same offset used for this building's own particles at
                            // 1116, so the effect lines up on each neighbour.
                            Vector2 spiralColor = new Vector2(building.Position.X + 150.0f, building.Position.Y + 20.0f);
                            GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(spiralColor, 12, Color.Gold, 1f);
                            // The floating text joins a fixed label with the neighbour's
                            // CurrentIndex and is placed at the same centre as that neighbour's
                            // particles.
                            FloatingTextManager.Show("Subscription Triggered" + building.CurrentIndex, "", spiralColor, Color.Gold, false, false, null, false, false, 1f, false, 0.0f);
                        }
                    }
                }
                // The chaining refund runs before the Group refund, and one paid run can receive
                // both. isChained was settled at entry, so this block depends on the flags and
                // ChainCharges as they were then.
                if (isChained)
                {
                    // The spend is measured after the whole branch and the neighbour triggers. It
                    // is clamped at 0, so a balance that went up during the call counts as no
                    // spend. Example: start 3000, now 2000, spent 1000.
                    int spent = Math.Max(0, startCurrency - GameSession.GetInstance().LocalPlayer.Gold);
                    if (spent > 0)
                    {
                        // The amount is 30% of the spend, rounded up. Example: spent 1000 gives
                        // 300, and spent 5 gives 1.5, which rounds up to 2.
                        int reduction = (int)Math.Ceiling((double)((float)spent * 0.3f));
                        // The reduction is added back after all spending in this call. A 1000 run
                        // with chaining therefore costs 700 net.
                        GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold + reduction;
                        // ChainCharges is used up only when something was actually spent, and it never goes
                        // below 0. A free run (spent 0) leaves it unchanged.
                        GameSession.GetInstance().ChainCharges = Math.Max(0, GameSession.GetInstance().ChainCharges - 1);
                        // The message and its time entry are added only when a reduction was
                        // actually given, so a chained run that spent nothing stays silent.
                        GameSession.GetInstance().Messages.Add("Cost Reduced by: " + reduction.ToString() + " for upgrade chaining.");
                        GameSession.GetInstance().MessageTimes.Add(0.0f);
                    }
                }

                // This applies only to paid runs on a building whose Group matches
                // LocalPlayer.A(). Previews and upgrade checks never get a refund.
                if (!isUpgradeCheck && !isPreviewCheck && Group == GameSession.GetInstance().LocalPlayer.Level)
                {
                    // GetLevelBonus receives Group, which here equals LocalPlayer.Level. A result
                    // of 0 or less gives no refund.
                    float discount = GameSession.GetInstance().GetLevelBonus(Group);
                    if (discount > 0.0f)
                    {
                        // This runs after the chaining step, so the spend here is net of any amount
                        // that step returned. The cast truncates. Example: spent 999 with discount 0.1
                        // gives 99.9, which becomes 99. Spent 1300 with discount 0.1 gives 130.
                        int refund = (int)((float)Math.Max(0, startCurrency - GameSession.GetInstance().LocalPlayer.Gold) * discount);
                        // A refund that truncates to 0 is skipped. Example: a spend of 5 with
                        // discount 0.1 gives 0.5, which becomes 0.
                        if (refund > 0)
                        {
                            // Example with both refunds on a chained run: start 3000, pay 1000,
                            // chaining returns 300 for a balance of 2300. The spend is now 700,
                            // and a discount of 0.1 adds 70, ending at 2370.
                            GameSession.GetInstance().LocalPlayer.Gold += refund;
                        }
                    }
                }
                // True here means the step was applied. That holds even when Kind matched no
                // branch, when no neighbour matched, or when neither refund added anything.
                return true;
            }
            catch (Exception ex)
            {
                // The error text is shown only outside previews, but the MessageTimes entry is
                // added in both cases.
                if (!isPreviewCheck)
                {
                    // ex.ToString() includes the exception type, message and stack trace, so the
                    // whole text is placed between the two StringTable pieces in the message list.
                    GameSession.GetInstance().Messages.Add(StringTable.aJg() + ex.ToString() + StringTable.cd());
                }
                GameSession.GetInstance().MessageTimes.Add(0.0f);
                // Each neighbour's call runs inside its own try, so a neighbour's exception is
                // caught there and never reaches this handler. Only failures in this building's
                // own steps end here.
                return false;
            }
        }
    }
}
