/*
 * Describes items: ItemDefinition holds an item's text fields, cost, level, weight, quantity, tags
 * and Grant values. Grant values are built only through four factories, each stamping a different
 * Orientation so readers know which of Trait, Text and Amount apply.
 */
using System;
using Microsoft.Xna.Framework;

namespace Core
{
    internal readonly struct Grant
    {
        public readonly Orientation Kind;
        public readonly EvvaBex.ItemTrait Trait;
        public readonly string Text;
        public readonly float Amount;

        private Grant(Orientation kind, EvvaBex.ItemTrait trait, string text, float amount)
        { Kind = kind; Trait = trait; Text = text; Amount = amount; }

        /// <summary>
        /// The integer amount is stored in the float Amount, and Text stays null.
        /// </summary>
        public static Grant FromTrait(EvvaBex.ItemTrait trait, int amount = 1) => new(Orientation.A, trait, null, amount);
        public static Grant FromText(string text) => new(Orientation.a, EvvaBex.ItemTrait.None, text, 0f);
        public static Grant FromTextAmount(string text, float amount) => new(Orientation.B, EvvaBex.ItemTrait.None, text, amount);
        public static Grant FromLabel(string text) => new(Orientation.b, EvvaBex.ItemTrait.None, text, 0f);
    }

    internal class ItemDefinition
    {
        public string Key;
        public string Name;
        public string Description;
        public string Category;
        public int Cost;
        public int Level;
        public int Weight;
        public int Quantity = 1;
        public string[] Tags = Array.Empty<string>();
        public Grant[] Grants = Array.Empty<Grant>();
        /// <summary>
        /// Null tags or grants become empty arrays, so neither field is null after construction.
        /// </summary>
        public ItemDefinition(string key, string name, string description, string category, int cost, int level, int weight, string[] tags, params Grant[] grants) { Key = key; Name = name; Description = description; Category = category; Cost = cost; Level = level; Weight = weight; Tags = tags ?? Array.Empty<string>(); Grants = grants ?? Array.Empty<Grant>(); }
        /// <summary>
        /// Changes this same instance and returns it for chaining; otherwise Quantity stays 1.
        /// </summary>
        public ItemDefinition WithQuantity(int quantity) { Quantity = quantity; return this; }
    }
}
