using Velopack;
using Velopack.Sources;

namespace CymeMex.Services;

/// <summary>
/// The result of an update check: its outcome, the version that is ready to apply,
/// or the error that stopped it.
/// </summary>
public sealed record UpdateCheck(
	UpdateOutcome Outcome,
	string? Version = null,
	string? Error = null);

/// <summary>
/// The check-and-apply flow: Velopack against the published feed's per-OS path,
/// downloading a new build, then applying it and restarting on request.
/// </summary>
public sealed class UpdateService : IUpdates
{
	/// <summary>
	/// The per-OS feed path is appended to this base in FeedUrl.
	/// </summary>
	public const string FeedBase = "https://downloads.jalnetec.com/velopack/remapper";

	UpdateManager? manager;
	UpdateInfo? pendingUpdate;

	/// <summary>
	/// The version running per the install's own record, or the assembly version
	/// when there's no install to consult (the dev runs, and any launch the manager
	/// can't make sense of).
	/// </summary>
	public string CurrentVersion
	{
		get
		{
			try
			{
				// Each read builds a fresh manager; this property is not cached.
				var installed = new UpdateManager(FeedUrl);
				if (installed.IsInstalled && installed.CurrentVersion is { } current)
					return current.ToString();
			}
			catch
			{
				// Not an install this build recognises: the assembly version stands in.
			}

			return typeof(UpdateService).Assembly.GetName().Version?.ToString(3) ?? "dev";
		}
	}

	/// <summary>The release channel for this OS.</summary>
	static string Channel =>
		OperatingSystem.IsMacOS() ? "osx"
		: OperatingSystem.IsLinux() ? "linux" : "win";

	/// <summary>
	/// This copy's own update feed, per OS and, on macOS, architecture.
	/// </summary>
	static string FeedUrl =>
		$"{FeedBase}/{(OperatingSystem.IsMacOS()
			? (System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture
				== System.Runtime.InteropServices.Architecture.Arm64 ? "osx-arm64" : "osx-x64")
			: OperatingSystem.IsLinux() ? "linux-x64" : "win")}";

	/// <summary>
	/// Looks for an update and downloads it if one is out; the outcome says whether
	/// one is ready to apply and what to say otherwise.
	/// </summary>
	public async Task<UpdateCheck> CheckAndDownloadAsync()
	{
		// Once a download has finished, later checks report it again without touching the feed.
		if (pendingUpdate is { } waiting)
			return new UpdateCheck(UpdateOutcome.Ready, waiting.TargetFullRelease.Version.ToString());

		try
		{
			var feedManager = new UpdateManager(
				new SimpleWebSource(FeedUrl),
				new UpdateOptions { ExplicitChannel = Channel });
			// A dev run or an unpackaged run can't apply updates, so the check stops before
			// reaching the network.
			if (!feedManager.IsInstalled)
				return new UpdateCheck(UpdateOutcome.NotInstalled);

			var update = await feedManager.CheckForUpdatesAsync();
			if (update is null)
				return new UpdateCheck(UpdateOutcome.UpToDate);

			await feedManager.DownloadUpdatesAsync(update);
			// Stored only after the download succeeds, so ApplyAndRestart never acts on a partial
			// download.
			manager = feedManager;
			pendingUpdate = update;
			return new UpdateCheck(UpdateOutcome.Ready,
				update.TargetFullRelease.Version.ToString());
		}
		catch (Exception e)
		{
			// Offline, the feed unreachable, any read failing midstream: this is never
			// app critical.
			return new UpdateCheck(UpdateOutcome.Failed, Error: e.Message);
		}
	}

	/// <summary>Swap to the downloaded build and relaunch into it.</summary>
	public void ApplyAndRestart()
	{
		// Does nothing unless a check has already downloaded an update.
		if (manager is not null && pendingUpdate is not null)
			manager.ApplyUpdatesAndRestart(pendingUpdate);
	}
}
