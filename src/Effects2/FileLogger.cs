namespace Effects2;
/// <summary>
/// Appends session log lines to a text file in the game's AppData folder.
/// </summary>
internal static class FileLogger
{
    private static readonly string LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvvaBex", "session.log");

    public static void WriteLogLine(string message)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
        File.AppendAllText(LogPath, DateTime.Now.ToString("o") + " " + message + Environment.NewLine);
    }
}
