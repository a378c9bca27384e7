using CymeMex.Device;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Serilog;

namespace CymeMex.Services;

/// <summary>
/// The app's rolling diagnostic log, kept in a <c>CymeMex</c> folder under the
/// system's temporary folder so it can be handed over when filing an issue. Unhandled
/// exceptions, unobserved task faults and everything the app logs end up there, next to
/// a startup line naming the version and the platform.
/// </summary>
public static class LogFile
{
	/// <summary>
	/// The folder the log, this session's and those from before, is written to; created
	/// on demand.
	/// </summary>
	public static string Folder { get; } =
		Path.Combine(Path.GetTempPath(), "CymeMex");

	/// <summary>
	/// Held so Stop can dispose it and flush buffered events; null before Start and after Stop.
	/// </summary>
	private static Serilog.Core.Logger? logger;

	/// <summary>
	/// Opens the log: wires the daily rolling file to the logger factory
	/// (<see cref="AppLog"/>) the app logs through. Call once at startup; a folder that
	/// can't be written just leaves logging off.
	/// </summary>
	public static void Start()
	{
		try
		{
			// The folder must exist before Serilog opens the first file in it.
			Directory.CreateDirectory(Folder);
			// Files roll daily and at 5 MiB (5 * 1024 * 1024 = 5,242,880 bytes), and only the
			// newest seven are retained, so the folder stays bounded.
			logger = new LoggerConfiguration()
				.MinimumLevel.Information()
				.WriteTo.File(
					Path.Combine(Folder, "remapper-.log"),
					outputTemplate:
						"{Timestamp:yyyy-MM-dd HH:mm:ss.fff} {Level:u3} [{SourceContext}] {Message:lj}{NewLine}{Exception}",
					fileSizeLimitBytes: 5 * 1024 * 1024,
					rollingInterval: RollingInterval.Day,
					rollOnFileSizeLimit: true,
					retainedFileCountLimit: 7)
				.Enrich.FromLogContext()
				.CreateLogger();
			// Until this runs, AppLog.Factory is whatever it was before, so anything logged
			// earlier does not reach the file.
			AppLog.Factory = new Serilog.Extensions.Logging.SerilogLoggerFactory(logger);
		}
		catch (Exception e) when (e is IOException or UnauthorizedAccessException)
		{
			// File logging just isn't available; the app proceeds without it.
			return;
		}

		// These handlers are attached only after the file opened; on the early return nothing is
		// hooked.
		AppDomain.CurrentDomain.UnhandledException += (_, e) =>
			AppLog.For("App").LogCritical(
				e.ExceptionObject as Exception, "Unhandled exception; the app ends: {Error}",
				e.ExceptionObject);
		TaskScheduler.UnobservedTaskException += (_, e) =>
			AppLog.For("App").LogError(e.Exception, "Unobserved task exception");

		// Logged after the factory swap so the version line is the first entry of the session.
		var version = new UpdateService().CurrentVersion;
		AppLog.For("App").LogInformation(
			"DMX Core Re-Mapper {Version} starting on {Os} ({Arch}), .NET {Runtime}, process {Pid}",
			version, System.Runtime.InteropServices.RuntimeInformation.OSDescription,
			System.Runtime.InteropServices.RuntimeInformation.OSArchitecture,
			Environment.Version, Environment.ProcessId);
	}

	/// <summary>
	/// Records the end of the session and flushes what's buffered; the last thing the
	/// log carries is why it was closed.
	/// </summary>
	public static void Stop(string reason = "Exiting")
	{
		// Written before the factory is cleared, otherwise the closing reason would go to the null
		// logger.
		AppLog.For("App").LogInformation("{Reason}", reason);
		// Cleared before the dispose so any log call racing with shutdown hits the null factory
		// rather than a disposed logger.
		AppLog.Factory = NullLoggerFactory.Instance;
		logger?.Dispose();
		logger = null;
	}

	/// <summary>
	/// Reveals the log folder in the OS file manager: Finder, the desktop's file
	/// manager, or Explorer. Best effort; a machine missing the tool just stays quiet.
	/// </summary>
	public static void OpenFolder()
	{
		try
		{
			Directory.CreateDirectory(Folder);
			// UseShellExecute is off, so the tool name must resolve on PATH and the folder goes as
			// a single argument, spaces included.
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
				OperatingSystem.IsMacOS() ? "open"
				: OperatingSystem.IsLinux() ? "xdg-open"
				: "explorer.exe")
			{
				ArgumentList = { Folder },
				UseShellExecute = false
			});
		}
		catch (Exception e) when (e is IOException
			or UnauthorizedAccessException or System.ComponentModel.Win32Exception)
		{
			AppLog.For("App").LogWarning(e, "Could not open the log folder {Folder}", Folder);
		}
	}
}
