using Microsoft.Xna.Framework;
using App.Rendering;

namespace Hud
{
    public partial class HoverPanel
    {
        /// <summary>
        /// Shown while it has a target and has not faded out; a closing panel counts as hidden
        /// (the same test HandleMouse uses to let clicks through).
        /// </summary>
        internal bool IsVisible()
        {
            return this.target != null && this.PreviousProgress > 0f;
        }

        /// <summary>The stats column, which the item grid's detail card lines up with.</summary>
        /// <summary>The vertical view is the expanded one, with the target-name bar under the buttons.</summary>
        internal bool IsExpanded()
        {
            return this.ViewState == ListDirection.Vertical;
        }

        /// <summary>While a name is being typed the panel takes the keyboard.</summary>
        /// <summary>Drops the pending-move range view.</summary>
        internal void Clear()
        {
            this.Hide();
        }
    }
}
