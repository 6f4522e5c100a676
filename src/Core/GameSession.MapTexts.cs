namespace Core
{
    public partial class GameSession : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Map texts are typed on one line in the trigger editor, so a line break is written there
        /// as the two characters backslash and n. This turns each of them back into a real line
        /// break; null comes back as null.
        /// </summary>
        internal static string DecodeNewlines(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return text.Replace("\\n", "\n");
        }

        /// <summary>
        /// The instance the kill board (Hud/Hm.M.cs) is limited to, and its level. A session here
        /// is one shared map that is never split into instances, so there is none: the board reads
        /// level -1 and ranks every building.
        /// </summary>
        internal App.Rendering.Building InstanceInfo => null;

        internal App.Rendering.Building ActiveInstance => null;
    }
}
