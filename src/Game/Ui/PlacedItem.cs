/*
 * Holds an item's placement on screen: the owning item, its slot, its bounds, and a fade value
 * that starts at 0.
 */
namespace Game.Ui
{
    using Microsoft.Xna.Framework;
    using Gameplay.Ui;

    internal class PlacedItem
    {
        public Item Owner;
        public Rectangle Bounds;
        public float Fade;
        public int Slot;

        public PlacedItem(Item owner, int slot)
        {
            Owner = owner;
            Slot = slot;
            Fade = 0f;
        }
    }
}
