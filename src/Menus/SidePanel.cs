using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Menus
{
    /// <summary>
    /// Side panel that runs one queued action while it is shown. GameSession updates it only
    /// while IsActive is true.
    /// </summary>
    internal sealed class SidePanel
    {
        private Action pending;

        public bool IsActive()
        {
            return pending != null;
        }

        public void Run(Action action)
        {
            pending = action;
        }

        /// <summary>
        /// The action is taken off before it runs, so an action that queues another keeps the
        /// panel active for the next frame.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            Action action = pending;
            pending = null;
            action?.Invoke();
        }

        /// <summary>
        /// The panel shows nothing of its own: it only holds the action until the next Update.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
        }
    }
}
