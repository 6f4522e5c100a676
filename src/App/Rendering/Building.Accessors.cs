using System;
using System.Collections.Generic;
using App.Strings;
using Core;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ItemDefinition = Items.ItemDefinition;

namespace App.Rendering
{
    /// <summary>
    /// The setters, upgrade and tally members that callers outside this class use, each backed
    /// by a field or member of this class.
    /// </summary>
    public partial class Building
    {

        internal void SetPower(long value) => Power = value;

        internal void SetShotCount(int value) => Ammo = value;

        internal void UpgradeArmor(bool free, bool silent) => Upgrade(free);

        /// <summary>
        /// Damage this building has dealt, for the end-of-game tally.
        /// </summary>
        private long damageDealt;

        internal void RecordDamage(long amount) => damageDealt += amount;

        internal float AttackCooldown { get => Threshold; set => Threshold = value; }

        internal long TotalDamage { get => damageDealt; set => damageDealt = value; }
    }
}
