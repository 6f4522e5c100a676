/*
 * Sets up the process and then runs one GameSession until it ends. Setup runs the Velopack startup
 * hook, pins every culture to invariant, sets the GC latency mode and picks TargetPath from a
 * timestamp or a command-line option. Exceptions that escape the session, go unhandled on any
 * thread or are never observed from tasks are written to a crash file on the desktop.
 */
using Velopack;
using App.Strings;
using Core;
namespace Effects2;
internal static class Program
{
	[STAThread]
	private static void Main(string[] args)
	{
		VelopackApp.Build().Run();
		// Setting the defaults covers threads created later, and setting the current thread covers
		// this one, so number and date formatting does not depend on the machine's locale.
		var culture = System.Globalization.CultureInfo.InvariantCulture;
		System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
		System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
		Thread.CurrentThread.CurrentCulture = culture;
		Thread.CurrentThread.CurrentUICulture = culture;
		System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.SustainedLowLatency;
		// The suffix is TickCount modulo 10000, for example 123456789 gives 6789, and it is
		// negative once TickCount has wrapped below zero.
		TargetPath = DateTime.Now.ToString(StringTable.GetTimestampFormat()) + StringTable.GetSessionSeparator() + $"{Environment.TickCount % 10000}";
		// If the option appears more than once, the last one with a following value wins. An
		// option given as the final argument is ignored.
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == StringTable.GetPathOptionLong() || args[i] == StringTable.GetPathOptionShort())
			{
				if (i + 1 < args.Length)
				{
					TargetPath = args[i + 1];
				}
			}
		}
		// ExceptionObject may not be an Exception, in which case this passes null, and
		// WriteCrashLog copes with that through its null-conditional reads.
		AppDomain.CurrentDomain.UnhandledException += (_, e) => WriteCrashLog(StringTable.GetString6719(), e.ExceptionObject as Exception);
		System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) =>
		{
			WriteCrashLog(StringTable.GetString6720(), e.Exception);
			// Marking the exception observed stops the runtime from escalating it after it has
			// been logged.
			e.SetObserved();
		};
		try
		{
			// The using declaration disposes the session even when Run throws.
			using var session = new GameSession();
			session.Run();
		}
		catch (Exception ex)
		{
			WriteCrashLog(StringTable.GetFatalErrorContext(), ex);
		}
	}
	private static void WriteCrashLog(string context, Exception exception)
	{
		try
		{
			var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), StringTable.GetCrashFolderName());
			Directory.CreateDirectory(folder);
			var filePath = Path.Combine(folder, $"{StringTable.GetCrashFilePrefix()}{DateTime.Now.ToString(StringTable.GetCrashFileDateFormat())}{StringTable.GetCrashFileExtension()}");
			File.WriteAllText(filePath,
				$"{StringTable.GetContextHeader()}{context}{StringTable.GetNewLine()}" +
				$"{StringTable.GetMessageHeader()}{exception?.Message}{StringTable.GetNewLine()}" +
				$"{StringTable.GetStackTraceHeader()}{exception?.StackTrace}{StringTable.GetNewLine()}" +
				$"{StringTable.GetSourceHeader()}{exception?.Source}{StringTable.GetNewLine()}" +
				$"{StringTable.GetTargetSiteHeader()}{exception?.TargetSite}");
		}
		catch
		{
		}
	}
	/// <summary>
	/// Main overwrites this initial value before it reads any arguments.
	/// </summary>
	public static string TargetPath { get; private set; } = StringTable.GetDefaultTargetPath();
}
