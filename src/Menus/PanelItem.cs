/*
 * Pairs an IItem host with an order number, a screen rectangle and a scale; the constructor starts
 * the scale at zero and leaves Area default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Myra.Graphics2D;
using Myra.Graphics2D.UI;

namespace Menus
{
    internal class PanelItem
    {
        public IItem Host;

        public Microsoft.Xna.Framework.Rectangle Area;

        public float Scale;

        public int Order;

        public PanelItem(IItem host, int order)
        {
            this.Host = host;
            this.Order = order;
            this.Scale = 0f;
        }
    }
}
