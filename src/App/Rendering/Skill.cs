/*
 * Holds one upgradeable skill node: display text, cost, a level counter and an optional effect run
 * on each upgrade. Level starts at zero, so a node reads as locked until Upgrade raises it, and
 * Upgrade stops at MaxLevel.
 */
using System;
using EvvaBex;
using Effects2;
using Microsoft.Xna.Framework.Graphics;

namespace App.Rendering
{
    internal class Skill
    {
        public string Title;
        public string Description;
        public int Cost;
        public int Level;

        public string UnlockKey;
        public int Tier;
        public ElementType Element;
        public bool IsHidden;
        public bool IsPassive;
        public Texture2D Icon;
        public Action<Hero> Effect;
        public bool IsUnlocked => Level > 0;

        public bool IsMaxLevel => Level >= MaxLevel;

        /// <summary>
        /// Starts at 99. The title-and-cost constructor keeps 99, and the unlock-key constructor
        /// replaces it with maxLevel, which defaults to 10.
        /// </summary>
        public int MaxLevel = 99;

        public Skill(string title, string description, int cost, Action<Hero> effect = null)
        {
            Title = title;
            Description = description;
            Cost = cost;
            Effect = effect;
            MaxLevel = 99;
        }

        public Skill(string title, string description, string unlockKey, int tier, ElementType element = ElementType.None, bool isHidden = false, int maxLevel = 10, int cost = 1, Texture2D icon = null, bool isPassive = false)
        {
            Title = title;
            Description = description;
            Cost = cost;
            UnlockKey = unlockKey;
            Tier = tier;
            Element = element;
            IsHidden = isHidden;
            MaxLevel = maxLevel;
            Icon = icon;
            IsPassive = isPassive;
        }

        /// <summary>
        /// Raises Level by one and then invokes Effect with the hero. At or above MaxLevel nothing
        /// happens and Effect is not run. With MaxLevel 1, one call moves Level from 0 to 1, after
        /// which IsUnlocked and IsMaxLevel are both true.
        /// </summary>
        public void Upgrade(Hero hero)
        {
            if (Level < MaxLevel)
            {
                Level++;
                Effect?.Invoke(hero);
            }
        }
    }
}
