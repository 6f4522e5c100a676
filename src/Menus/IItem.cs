/*
 * Defines the contract for an item: its display data, stack, stat, charge and socket properties, a
 * model callback set through Configure, and the Use, Summarize and ColorFor operations. HasModel
 * is a default member, so implementers get it without writing it. Quantity, Radius, Tooltip,
 * Subtitle, EquipSlot, MaxCharges, Charges, Model, Sockets and Rank are settable, and every other
 * property is read-only.
 */
using System;
using Core;
using EvvaBex;
using EvvaBex.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Menus
{
    public interface IItem
    {
        Texture2D Icon { get; }

        int Quantity { get; set; }

        double Weight { get; }

        string Name { get; }

        rarity Rarity { get; }

        float Value { get; }

        int MaxStack { get; }

        int Durability { get; }

        float MinDamage { get; }

        float MaxDamage { get; }

        float Range { get; }

        float Speed { get; }

        float Radius { get; set; }

        string Tooltip { get; set; }

        string Subtitle { get; set; }

        int Tier { get; }

        string EquipSlot { get; set; }

        /// <summary>
        /// Nullable, so an item can have no charge cap at all, unlike Charges, which is always a
        /// number.
        /// </summary>
        int? MaxCharges { get; set; }

        int Charges { get; set; }

        Callback Model { get; set; }

        void Configure(Callback model, string first, string second);

        int Sockets { get; set; }

        ItemTrait Traits { get; }

        ItemGrade Effect { get; }

        ElementType Element { get; }

        int Rank { get; set; }

        void Use();

        string Summarize();

        Color ColorFor(string key);

        /// <summary>
        /// Default implementation: true whenever Model is not null.
        /// </summary>
        bool HasModel
        {
            get
            {
                return Model != null;
            }
        }
    }
}
