namespace Core
{
    public static partial class SpriteCache
    {
        /// <summary>
        /// The sprite set the enemies of one level are drawn with: one of the loaded sets 27 to 50,
        /// the same one for the same level every time. -1 when none of them has a folder.
        /// </summary>
        public static int SpriteSetForLevel(int level)
        {
            return PickFromRange(SpriteSlot27, GameHost - SpriteSlot27, level);
        }
    }
}
