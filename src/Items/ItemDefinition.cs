/*
 * Holds one item's stats and presentation data, and lets a building trigger the item's attached
 * callback. Stats are set in the constructor. Afterwards they change only through Scale,
 * AddBonuses and the public setters. Activate, GetCountFor and the cost helpers derive
 * per-building numbers from Tier, Weight and Radius, using the building's stage multiplier when
 * its Kind matches one StringTable entry. Activate needs Model to be set, either by the
 * constructor or by Configure, and sets CooldownTimer, which blocks further activations while it
 * is above zero. Grade and colour lookups map enum values and text keys to StringTable entries or
 * fixed colours.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using EvvaBex;
using EvvaBex.Interfaces;

using Menus;
using Effects2;
using Core;
using App.Rendering;
using App.Strings;



namespace Items
{
    public class ItemDefinition : IItem
    {
        public const float ScaleStepOne = 0.15f;
        public const float ScaleStepTwo = 0.15f;
        public const float ScaleStepThree = 0.35f;
        public const float ScaleStepFour = 0.15f;

        public int Quantity
        {
            get; set;
        }

        public int? MaxCharges
        {
            get; set;
        }

        public bool IsEnabled
        {
            get; set;
        }

        /// <summary>
        /// Changed after construction only by Scale, which multiplies it; GetCostFor multiplies it
        /// by the building scale and truncates the result.
        /// </summary>
        public double Weight
        {
            get; private set;
        }

        /// <summary>
        /// Name of the item.
        /// </summary>
        public string Name
        {
            get; private set;
        }

        /// <summary>
        /// Rarity of the item.
        /// </summary>
        public rarity Rarity
        {
            get; private set;
        }

        /// <summary>
        /// Texture of the item.
        /// </summary>
        public Texture2D Icon
        {
            get; private set;
        }

        public float Value
        {
            get; private set;
        }

        public int MaxStack
        {
            get; private set;
        }

        public int Durability
        {
            get; private set;
        }

        public float MinDamage
        {
            get; private set;
        }

        public float MaxDamage
        {
            get; private set;
        }

        public float Range
        {
            get; private set;
        }

        public float Speed
        {
            get; private set;
        }

        public int Sockets
        {
            get; set;
        }

        public int Charges
        {
            get; set;
        }

        public ItemTrait Traits
        {
            get; set;
        }

        public int Rank
        {
            get; set;
        }

        public float Sharpness
        {
            get; set;
        }

        public ElementType Element
        {
            get; set;
        }

        /// <summary>
        /// The constructor does not set Element, so this result depends on the enum's default value
        /// until a caller assigns one.
        /// </summary>
        public bool HasElement
        {
            get { return Element != ElementType.None; }
        }

        public string Tags
        {
            get; set;
        }

        public bool HasTags
        {
            get { return !string.IsNullOrEmpty(Tags); }
        }

        /// <summary>
        /// A plain substring test on the whole Tags string, so the StringTable entry also matches
        /// when it sits inside a longer tag; the HasTags check keeps Contains from being called on
        /// a null string.
        /// </summary>
        public bool HasTag
        {
            get { return HasTags && Tags.Contains(StringTable.ci()); }
        }

        public bool IsCursed
        {
            get { return Rarity == rarity.CURSED; }
        }

        public ItemGrade Effect
        {
            get; set;
        }

        /// <summary>
        /// Byte values 0 through 4 are cast straight to ItemGrade; anything larger, for example 7,
        /// falls back to ItemGrade.Normal instead of producing an undefined enum value.
        /// </summary>
        public static ItemGrade GradeFromByte(byte value)
        {
            if (value > 4)
            {
                return ItemGrade.Normal;
            }
            return (ItemGrade)value;
        }

        /// <summary>
        /// Only the four named grades get their own text; Normal and any other value share the
        /// default entry.
        /// </summary>
        public static string GetGradeName(ItemGrade grade)
        {
            switch (grade)
            {
                case ItemGrade.Fine:
                    return StringTable.GetString6721();
                case ItemGrade.Superior:
                    return StringTable.GetString6722();
                case ItemGrade.Exquisite:
                    return StringTable.GetString6723();
                case ItemGrade.Masterwork:
                    return StringTable.GetString6724();
                default:
                    return StringTable.GetString6725();
            }
        }

        /// <summary>
        /// Mirrors GetGradeName with a parallel set of entries, so a grade added to one switch also
        /// needs adding to the other.
        /// </summary>
        public static string GetGradeDescription(ItemGrade grade)
        {
            switch (grade)
            {
                case ItemGrade.Fine:
                    return StringTable.GetString6726();
                case ItemGrade.Superior:
                    return StringTable.GetString6727();
                case ItemGrade.Exquisite:
                    return StringTable.GetString6728();
                case ItemGrade.Masterwork:
                    return StringTable.GetString6729();
                default:
                    return StringTable.GetString6730();
            }
        }

        /// <summary>
        /// Multiplies each numeric stat by the same factor. MaxStack and Durability are rounded
        /// with Math.Round's default to-even midpoint rule, so MaxStack 5 with factor 0.5 gives 2.5
        /// and then 2, while 7 gives 3.5 and then 4. MinDamage is capped at 0.6 after scaling,
        /// whatever its earlier value. Quantity, Tier, Radius, Sockets and Charges are left
        /// unchanged.
        /// </summary>
        internal void Scale(float factor)
        {
            Weight = Weight * factor;
            Value = Value * factor;
            MaxStack = (int)Math.Round((double)(MaxStack * factor));
            Durability = (int)Math.Round((double)(Durability * factor));
            MinDamage = Math.Min(0.6f, MinDamage * factor);
            MaxDamage = MaxDamage * factor;
            Range = Range * factor;
            Speed = Speed * factor;
            Sharpness = Sharpness * factor;
        }

        /// <summary>
        /// Adds to the three stats rather than replacing them; each argument defaults to zero, so a
        /// caller can pass only the bonus it needs by name.
        /// </summary>
        internal void AddBonuses(float maxDamage = 0f, float range = 0f, float value = 0f)
        {
            MaxDamage = MaxDamage + maxDamage;
            Range = Range + range;
            Value = Value + value;
        }

        public void SetIcon(Texture2D icon)
        {
            Icon = icon;
        }

        public void SetName(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Replaces the whole Traits value instead of combining it with traits already set.
        /// </summary>
        public void Trait(ItemTrait trait)
        {
            Traits = trait;
        }

        /// <summary>
        /// Sets Tier, not Effect; Tier then drives GetCountFor and so the count passed to Model in
        /// Activate.
        /// </summary>
        public void Grade(int tier)
        {
            Tier = tier;
        }

        /// <summary>
        /// True once a callback is assigned; Activate does nothing while this is false.
        /// </summary>
        public bool HasModel
        {
            get { return Model != null; }
        }

        public int Tier
        {
            get; set;
        }

        /// <summary>
        /// Activate uses this as the base cooldown length; the constructor parameter has the same
        /// default of 5.
        /// </summary>
        public float Radius
        {
            get; set;
        } = 5f;

        /// <summary>
        /// Activate only ever sets this; any value above zero makes Activate return early.
        /// </summary>
        public float CooldownTimer
        {
            get; set;
        }

        public string Tooltip
        {
            get; set;
        }

        public string Subtitle
        {
            get; set;
        }

        public string EquipSlot
        {
            get; set;
        }

        public Callback Model
        {
            get; set;
        }

        /// <summary>
        /// Sets the stats and presentation fields that are passed in. Sharpness, Sockets, Charges,
        /// Traits, Element, Tags, Effect, MaxCharges, IsEnabled and EquipSlot keep their type
        /// defaults until assigned.
        /// </summary>
        public ItemDefinition(int quantity, string name, rarity rarity, double weight, Texture2D icon, float value = 0f, int maxStack = 0, int durability = 0, float minDamage = 0f, int tier = 0, float radius = 5f, Callback model = null, string tooltip = null, string subtitle = null, float maxDamage = 0f, float range = 0f, float speed = 0f)
        {
            Quantity = quantity;
            Name = name;
            Rarity = rarity;
            Weight = weight;
            Icon = icon;
            Value = value;
            MaxStack = maxStack;
            Durability = durability;
            MinDamage = minDamage;
            MaxDamage = maxDamage;
            Range = range;
            Speed = speed;
            Tier = tier;
            Radius = radius;
            Model = model;
            Tooltip = tooltip;
            Subtitle = subtitle;
        }

        public void Use()
        {
        }

        /// <summary>
        /// Returns only the enum name of Rarity, not the item's name or stats.
        /// </summary>
        public String Summarize()
        {
            return Rarity.ToString();
        }

        /// <summary>
        /// Replaces the callback and both texts together; passing a null model disables Activate.
        /// </summary>
        public void Configure(Callback model, string tooltip, string subtitle)
        {
            Model = model;
            Tooltip = tooltip;
            Subtitle = subtitle;
        }

        /// <summary>
        /// The count is computed first so that the armor check and the callback see the same value.
        /// Nothing happens when there is no model, while the cooldown is running, or when the
        /// building's ArmorValue is below the count. The sound is optional and plays only if the
        /// session's effect host supplies one. After the callback runs, the cooldown is Radius for
        /// most buildings; for the matching kind it is Radius times the larger of 0.5 and the
        /// inverse stage multiplier.
        /// </summary>
        public void Activate(Building building)
        {
            int count = GetCountFor(building);
            if (!HasModel || CooldownTimer > 0f || building.ArmorValue() < count)
            {
                return;
            }
            SoundEffect sound = GameSession.GetInstance().EffectHost?.Effect22();
            if (sound != null)
            {
                AudioManager.PlaySoundAt(sound, 0.9f, building.GetAnchorPoint(), GameSession.GetInstance().Camera2.GetCenter(), 5000f);
            }
            Model?.Invoke(building, count, this);
            if (building.Kind == StringTable.jH())
            {
                // Example: Radius 5 with multiplier 4 gives 1/4 = 0.25, which is raised to 0.5, so
                // the cooldown is 2.5. Multiplier 1.25 gives 0.8 and a cooldown of 4. The 0.5
                // floor keeps high multipliers from cutting the cooldown below half of Radius.
                float factor = Math.Max(0.5f, 1f / building.GetStageMultiplier());
                CooldownTimer = Radius * factor;
                return;
            }
            CooldownTimer = Radius;
        }

        /// <summary>
        /// Buildings of any other kind scale by 1, so the cost and scale helpers return their
        /// inputs unchanged for them.
        /// </summary>
        public float GetScaleFor(Building building)
        {
            if (building.Kind == StringTable.jH())
            {
                return building.GetStageMultiplier();
            }
            return 1f;
        }

        /// <summary>
        /// The cast truncates toward zero: Weight 12.7 at scale 1.5 is 19.05, which gives 19.
        /// </summary>
        public long GetCostFor(Building building)
        {
            return (long)(Weight * GetScaleFor(building));
        }

        /// <summary>
        /// Multiplies in double and then truncates, so an amount of 10 at scale 1.25 gives 12.5 and
        /// then 12.
        /// </summary>
        public long ScaleLong(Building building, long amount)
        {
            return (long)((double)amount * (double)GetScaleFor(building));
        }

        public float ScaleFloat(Building building, float amount)
        {
            return amount * GetScaleFor(building);
        }

        /// <summary>
        /// For the matching kind, the count is Tier divided by the stage multiplier, truncated and
        /// kept at least 1. Tier 5 with multiplier 2 gives 2, and Tier 1 with multiplier 3 gives 0,
        /// which is raised to 1. Other buildings use Tier as it is, with no floor.
        /// </summary>
        public int GetCountFor(Building building)
        {
            if (building.Kind == StringTable.jH())
            {
                int count = (int)(Tier / building.GetStageMultiplier());
                return Math.Max(1, count);
            }
            return Tier;
        }

        /// <summary>
        /// A null key returns White before Length is read. Switching on length means each key is
        /// compared only with the StringTable entries listed for its length, using case-sensitive
        /// ordinal equality. A key that matches none of them, or whose length has no case, also
        /// ends as White.
        /// </summary>
        public Color ColorFor(string key)
        {
            if (key == null)
            {
                return Color.White;
            }
            switch (key.Length)
            {
                // Within a case the first matching entry wins, so the order of the checks decides
                // the colour if two entries ever have the same text.
                case 11:
                    if (key == StringTable.e()) return Color.OrangeRed;
                    if (key == StringTable.F()) return Color.LightBlue;
                    if (key == StringTable.WI()) return new Color(120, 120, 200);
                    if (key == StringTable.G()) return Color.YellowGreen;
                    if (key == StringTable.g()) return Color.Cyan;
                    if (key == StringTable.Wi()) return Color.OrangeRed;
                    if (key == StringTable.WJ()) return new Color(200, 150, 255);
                    if (key == StringTable.Wj()) return new Color(255, 150, 60);
                    break;
                case 13:
                    if (key == StringTable.f()) return Color.Gold;
                    if (key == StringTable.h()) return Color.Crimson;
                    if (key == StringTable.I()) return Color.MediumPurple;
                    if (key == StringTable.J()) return Color.Orange;
                    if (key == StringTable.WK()) return new Color(200, 190, 160);
                    if (key == StringTable.Wk()) return new Color(120, 230, 255);
                    break;
                case 16:
                    if (key == StringTable.H()) return Color.Gold;
                    if (key == StringTable.WL()) return new Color(255, 150, 60);
                    break;
                case 15:
                    if (key == StringTable.i()) return Color.Cyan;
                    if (key == StringTable.Wl()) return new Color(160, 255, 220);
                    if (key == StringTable.WM()) return new Color(120, 160, 255);
                    if (key == StringTable.Wm()) return new Color(150, 200, 255);
                    if (key == StringTable.WN()) return new Color(200, 40, 70);
                    if (key == StringTable.Wn()) return new Color(255, 215, 90);
                    break;
                case 12:
                    if (key == StringTable.WO()) return new Color(255, 120, 200);
                    if (key == StringTable.Wo()) return new Color(170, 90, 255);
                    if (key == StringTable.WP()) return new Color(120, 220, 90);
                    if (key == StringTable.Wp()) return new Color(190, 120, 255);
                    if (key == StringTable.WQ()) return new Color(120, 220, 255);
                    if (key == StringTable.Wq()) return new Color(255, 200, 90);
                    if (key == StringTable.WR()) return new Color(220, 40, 60);
                    break;
                case 14:
                    if (key == StringTable.Wr()) return new Color(150, 225, 255);
                    if (key == StringTable.WS()) return new Color(255, 200, 90);
                    if (key == StringTable.Ws()) return new Color(140, 210, 255);
                    if (key == StringTable.WT()) return new Color(175, 205, 235);
                    break;
                case 17:
                    if (key == StringTable.Wt()) return new Color(255, 235, 150);
                    if (key == StringTable.WU()) return new Color(130, 255, 150);
                    break;
                case 10:
                    if (key == StringTable.Wu()) return new Color(140, 210, 255);
                    if (key == StringTable.WV()) return new Color(255, 120, 40);
                    if (key == StringTable.Wv()) return new Color(255, 90, 30);
                    if (key == StringTable.WW()) return new Color(210, 175, 110);
                    if (key == StringTable.Ww()) return new Color(140, 255, 170);
                    break;
                case 9:
                    if (key == StringTable.WX()) return new Color(255, 215, 90);
                    break;
                case 18:
                    if (key == StringTable.WD()) return new Color(120, 220, 255);
                    break;
            }

            return Color.White;
        }
    }
}
