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
    }
}
