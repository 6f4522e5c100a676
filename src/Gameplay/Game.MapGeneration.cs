/*
 * Runs a two-sided arena mode in which owner codes -100 and -101 hold slots 0 and 1, tied to the
 * north and south halves of the tile map. GetOwnerSlot and GetOwnerCode translate between owner
 * codes and slots. CanPlaceUnits gates the placement check, unit lookup, spawn timer and arrival
 * handler. UpdateSpawnTimers ticks at most once per second and calls TrySpawnAt for four fixed
 * cells, at a level that grows with session time. TrySpawnAt uses the shared lockedCells,
 * openCells and damageByCell state to relevel a unit, label a tile, wait out a respawn time or
 * place a unit.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using GameContext = global::Boss.GameContext;
using LocalizedText = global::Localization.LocalizedText;

namespace Gameplay
{
    public partial class MainGame
    {
        /// <summary>
        /// Needs a tile map that reports a spawn queue holding at least one entry.
        /// </summary>
        internal bool HasQueuedSpawns()
        {
            return tileMap != null && tileMap.HasSpawnQueue() && tileMap.SpawnQueue().Count > 0;
        }

        internal bool CanPlaceUnits()
        {
            return ActiveBattle != null && !IsLoadingScreen() && tileMap != null && tileMap.IsArena();
        }

        internal static bool IsSpecialOwner(int owner)
        {
            return owner == -100 || owner == -101;
        }

        /// <summary>
        /// Codes -100 and 91 map to 0, and -101 and 92 map to 1. A non-negative owner uses keyMap
        /// when the running instance has an entry; otherwise odd owners map to 0 and even owners to
        /// 1 (3 gives 0, 4 gives 1). Any other negative owner gives -1.
        /// </summary>
        internal static int GetOwnerSlot(int owner)
        {
            if (owner == -100) return 0;
            if (owner == -101) return 1;
            if (owner == 91) return 0;
            if (owner == 92) return 1;
            if (owner >= 0)
            {
                MainGame game = Instance();
                if (game != null && game.keyMap.TryGetValue(owner, out var slot)) return slot;
                return owner % 2 == 1 ? 0 : 1;
            }
            return -1;
        }

        /// <summary>
        /// Slot 0 gives -100, and every other value, -1 included, gives -101.
        /// </summary>
        internal static int GetOwnerCode(int opposedTeam)
        {
            return opposedTeam == 0 ? -100 : -101;
        }

        /// <summary>
        /// Any nonzero slot, including -1, gets the second tag.
        /// </summary>
        internal static string GetOwnerTag(int slot)
        {
            if (slot != 0) return LocalizedText.SecondOwnerTag();
            return LocalizedText.FirstOwnerTag();
        }

        internal int CurrentOwnerSlot()
        {
            // With no Player, -1 goes in and -1 comes out.
            return GetOwnerSlot(Player?.OwnerCode() ?? -1);
        }

        /// <summary>
        /// Outside the arena, and for negative owners, nothing is blocked. Otherwise a cell is
        /// blocked when it lies outside its owner's half: slot 0 checks NorthCells and any other
        /// slot checks SouthCells.
        /// </summary>
        internal bool IsPlacementBlocked(Point cell, int owner)
        {
            if (!CanPlaceUnits())
                return false;
            if (owner < 0)
                return false;
            return !(GetOwnerSlot(owner) == 0 ? tileMap.NorthCells() : tileMap.SouthCells()).Contains(cell);
        }

        internal GameContext FindUnitAt(int slot)
        {
            if (!CanPlaceUnits())
                return null;
            // Only a living primary-kind unit owned by the slot's own code counts.
            Point cell = slot == 0 ? tileMap.NorthSpawnCell() : tileMap.SouthSpawnCell();
            if (!Cells.TryGetValue(cell, out var unit) || unit == null || !unit.IsAlive())
            {
                return null;
            }
            if (!(unit.Kind == LocalizedText.PrimaryUnitKind()) || unit.Owner != GetOwnerCode(slot))
            {
                return null;
            }
            return unit;
        }

        private void UpdateSpawnTimers(GameTime gameTime)
        {
            if (!CanPlaceUnits())
                return;
            if (IsEndlessMode())
                return;
            if (ActiveBattle == null || !ActiveBattle.IsRunning)
                return;
            // The timer is reset to 1 rather than incremented, so any overshoot past zero is
            // dropped.
            fireTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (fireTimer > 0f)
                return; // Not time yet
            fireTimer = 1f;
            // Minutes since sessionStart, floored at zero. The level is 1 plus whole two-minute
            // blocks, so 5 minutes gives 1 + 2 = 3.
            double minutes = Active ? Math.Max(0, (Elapsed().TotalSeconds - sessionStart) / 60.0) : 0;
            int multiplier = 1 + (int)(minutes / 2.0);

            TrySpawnAt(tileMap.NorthSpawnCell(), LocalizedText.PrimaryUnitKind(), -100, multiplier);
            TrySpawnAt(tileMap.NorthSupportCell(), LocalizedText.SupportUnitKind(), -100, multiplier);
            TrySpawnAt(tileMap.SouthSpawnCell(), LocalizedText.PrimaryUnitKind(), -101, multiplier);
            TrySpawnAt(tileMap.SouthSupportCell(), LocalizedText.SupportUnitKind(), -101, multiplier);
        }

        private void TrySpawnAt(Point cell, string kind, int owner, int level)
        {
            // An occupied cell is never replaced. A matching living unit is locked and releveled,
            // and any other occupant is left as is.
            if (Cells.TryGetValue(cell, out var existing) && existing != null)
            {
                if (existing.IsAlive() && existing.Kind == kind && existing.Owner == owner)
                {
                    lockedCells.Add(cell);
                    ClearTileTimer(cell);
                    SetLevel(existing, level);
                }
                return;
            }

            // Support cells listed in openCells are skipped.
            if (kind == LocalizedText.SupportUnitKind() && openCells.Contains(cell))
                return;

            // A locked cell with no damage entry only gets its tile labelled.
            if (lockedCells.Contains(cell) && !damageByCell.ContainsKey(cell))
            {
                MarkTileWithLabel(cell, kind, GetOwnerTag(GetOwnerSlot(owner)));
                return;
            }

            // The damageByCell value is the Elapsed time in seconds before which no respawn
            // happens.
            if (damageByCell.TryGetValue(cell, out var respawnTime))
            {
                if (Elapsed().TotalSeconds < respawnTime)
                    return;
            }

            // A failed placement changes nothing, so the next tick retries.
            if (TryPlaceUnit(cell, kind, owner, true, out var placed, false) == true)
            {
                lockedCells.Add(cell);
                ClearTileTimer(cell);
                SetLevel(placed, level);
            }
        }

        private void HandleUnitArrived(GameContext unit, Point cell)
        {
            if (!CanPlaceUnits() || unit == null)
                return;
            if (IsEndlessMode())
                return;
            if (unit.Kind != LocalizedText.SupportUnitKind() && unit.Kind != LocalizedText.PrimaryUnitKind())
                return;
            if (!IsSpecialOwner(unit.Owner))
                return;
            // Skips only when a battle exists but has stopped.
            if (ActiveBattle is { IsRunning: false })
                return;
            MarkTileWithLabel(cell, unit.Kind, GetOwnerTag(GetOwnerSlot(unit.Owner)));
        }
    }
}
