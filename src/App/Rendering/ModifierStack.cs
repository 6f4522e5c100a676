/*
 * Keeps an ordered list of modifiers and combines their stats into totals. Multipliers combine as
 * a product, counts and durations as a sum, and a flag is set if any modifier has it. Totals are
 * cached and recomputed when the list count differs from the count at the last computation; Add2
 * and Clear2 recompute at once. Editing a modifier or replacing an entry in place leaves the count
 * unchanged, so the cached totals stay as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;

namespace App.Rendering
{
    /// <summary>
    /// Ordered set of modifiers with cached combined totals.
    /// </summary>
    public class ModifierStack
    {
        /// <summary>
        /// Applied only when the speed total is read; the cached product itself isn't limited.
        /// </summary>
        private const float MaxSpeedMultiplier = 1.5f;

        private List<Modifier> _modifiers = new List<Modifier>();
        /// <summary>
        /// -1 never equals a list count, so the first read computes the totals.
        /// </summary>
        private int _cachedCount = -1;
        private float _damageMultiplier = 1f;
        private float _speedMultiplier = 1f;
        private float _rangeMultiplier = 1f;
        private float _scaleMultiplier = 1f;
        private int _extraShots;
        private int _extraChains;
        private int _extraPierce;
        private float _cooldown;
        private bool _homing;
        private long _lifetime;
        private bool _explosive;

        public int Rank { get; set; }

        public List<Modifier> Modifiers
        {
            get => _modifiers;
            private set => _modifiers = value;
        }

        private void EnsureTotals()
        {
            if (_cachedCount == this.Modifiers.Count)
                return;
            this.RecalculateTotals();
        }

        /// <summary>
        /// Rebuilds every total from scratch and records the count it saw.
        /// </summary>
        private void RecalculateTotals()
        {
            float damage = 1f;
            float speed = 1f;
            float range = 1f;
            float scale = 1f;
            double cooldown = 0d;
            int shots = 0;
            int chains = 0;
            int pierce = 0;
            long lifetime = 0L;
            bool homing = false;
            bool explosive = false;
            for (int i = 0; i < this.Modifiers.Count; i++)
            {
                Modifier modifier = this.Modifiers[i];
                // Two modifiers with damage 1.2 each give 1.2 × 1.2 = 1.44, not 1.4.
                damage *= modifier.DamageMultiplier;
                speed *= modifier.SpeedMultiplier;
                range *= modifier.RangeMultiplier;
                scale *= modifier.ScaleMultiplier;
                shots += modifier.ExtraShots;
                chains += modifier.ExtraChains;
                pierce += modifier.ExtraPierce;
                // Summed as a double and stored as a float at the end.
                cooldown += modifier.Cooldown;
                lifetime += modifier.Lifetime;
                if (modifier.Homing)
                    homing = true;
                if (modifier.Explosive)
                    explosive = true;
            }
            _damageMultiplier = damage;
            _speedMultiplier = speed;
            _rangeMultiplier = range;
            _scaleMultiplier = scale;
            _extraShots = shots;
            _extraChains = chains;
            _extraPierce = pierce;
            _cooldown = (float)cooldown;
            _lifetime = lifetime;
            _homing = homing;
            _explosive = explosive;
            _cachedCount = this.Modifiers.Count;
        }

        public float TotalDamageMultiplier
        {
            get
            {
                this.EnsureTotals();
                return _damageMultiplier;
            }
        }

        public float TotalSpeedMultiplier
        {
            get
            {
                // An empty stack returns 1 at once. Otherwise two speed modifiers of 1.3 give
                // 1.69, which reads as 1.5.
                if (this.Modifiers.Count == 0)
                    return 1f;
                this.EnsureTotals();
                return Math.Min(_speedMultiplier, MaxSpeedMultiplier);
            }
        }

        public float TotalRangeMultiplier
        {
            get
            {
                this.EnsureTotals();
                return _rangeMultiplier;
            }
        }

        public float TotalScaleMultiplier
        {
            get
            {
                this.EnsureTotals();
                return _scaleMultiplier;
            }
        }

        public int TotalExtraShots
        {
            get
            {
                this.EnsureTotals();
                return _extraShots;
            }
        }

        public int TotalExtraChains
        {
            get
            {
                this.EnsureTotals();
                return _extraChains;
            }
        }

        public int TotalExtraPierce
        {
            get
            {
                this.EnsureTotals();
                return _extraPierce;
            }
        }

        public float TotalCooldown
        {
            get
            {
                this.EnsureTotals();
                return _cooldown;
            }
        }

        public bool HasHoming
        {
            get
            {
                this.EnsureTotals();
                return _homing;
            }
        }

        public long TotalLifetime
        {
            get
            {
                this.EnsureTotals();
                return _lifetime;
            }
        }

        public bool HasExplosive
        {
            get
            {
                this.EnsureTotals();
                return _explosive;
            }
        }

        public bool HasModifiers => this.Modifiers.Count > 0;

        /// <summary>
        /// Null is ignored; the same modifier can be added twice and then counts twice.
        /// </summary>
        public void Add2(Modifier modifier)
        {
            if (modifier != null)
            {
                this.Modifiers.Add(modifier);
                this.RecalculateTotals();
            }
        }

        public void Clear2()
        {
            this.Modifiers.Clear();
            this.RecalculateTotals();
        }

        public string JoinLabels()
        {
            // An empty stack returns a fixed string from the table rather than an empty join.
            // Otherwise labels keep list order.
            if (this.Modifiers.Count == 0)
                return StringTable.aLB();
            return string.Join(StringTable.aLb(), this.Modifiers.Select(m => m.Label));
        }

        public string JoinDescriptions()
        {
            if (this.Modifiers.Count == 0)
                return StringTable.aLC();
            // Each description gets the same prefix before the items are joined with a separator.
            return string.Join(StringTable.ch(), this.Modifiers.Select(m => StringTable.BAO() + m.Description));
        }
    }
}
