/*
 * Holds plain data for one selectable level: difficulty, title, description, text style and screen
 * rectangle, with no validation.
 */
namespace Menus
{
    using EvvaBex.Interfaces;

    using Microsoft.Xna.Framework;

    internal class LevelSelection
    {
        public DifficultyLevel Difficulty { get; set; }

        public TextStyle Style { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Rectangle is a struct, so reading Bounds yields a copy.
        /// </summary>
        public Rectangle Bounds { get; set; }
    }
}
