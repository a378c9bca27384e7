using System.Diagnostics;
using System.IO.Pipes;
using System.Runtime.InteropServices;

namespace CymeMex.Services;

/// <summary>
/// One copy of the app per user. The first owns a lock file for its lifetime and
/// answers each later copy's "activate" signal instead of starting a second window.
/// This is also what keeps a Velopack update's apply-relaunch from colliding with the
/// copy that spawned it: the new process waits for the old one to finish exiting.
/// </summary>
public sealed class SingleInstance : IDisposable
{
	/// <summary>
	/// How long a copy that can neither reach a running copy nor take the lock keeps
	/// retrying before it gives up and proceeds without it.
	/// </summary>
	static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

	/// <summary>
	/// Passed to <c>AllowSetForegroundWindow</c> to allow any process to take the
	/// foreground, letting the copy that owns the lock bring itself to the front on
	/// Windows; its constant in the Win32 API (<c>ASFW_ANY</c>, <c>(DWORD)-1</c>).
	/// </summary>
	const int AsfwAny = -1;

	[DllImport("user32.dll")]
	static extern bool AllowSetForegroundWindow(int processId);

	readonly FileStream lockFile;
	readonly string pipeName;
	readonly CancellationTokenSource stop = new();
	/// <summary>
	/// Guards the handler and the pending flag together: a signal and a subscription on another
	/// thread at the same moment must not both miss, or both deliver, the activation.
	/// </summary>
	readonly Lock sync = new();
	/// <summary>
	/// Set when a signal arrives with no handler yet, so the first subscriber still receives it.
	/// </summary>
	bool activationPending;
	Action? activationRequested;

	/// <summary>
	/// Fired when a later copy asks this one to come forward. Raised on a background
	/// thread. A request that arrived before anyone was listening is delivered
	/// straight away.
	/// </summary>
	public event Action? ActivationRequested
	{
		add
		{
			// Adding then checking the pending flag replays a signal that came in before any
			// subscriber, and does so only once.
			lock (sync)
			{
				activationRequested += value;
				if (activationPending)
				{
					activationPending = false;
					value();
				}
			}
		}
		remove => activationRequested -= value;
	}

	SingleInstance(FileStream lockFile, string pipeName)
	{
		this.lockFile = lockFile;
		this.pipeName = pipeName;
		// The listener starts with the instance, so a later copy can reach it as soon as the lock
		// is held.
		_ = Task.Run(ListenAsync);
	}

	/// <summary>
	/// Claims this user's slot. <paramref name="exit"/> tells the caller to stop
	/// because a running copy answered; <c>null</c> without it means the slot
	/// couldn't be claimed within <see cref="Wait"/>.
	/// </summary>
	public static SingleInstance? Start(out bool exit)
	{
		exit = false;
		string lockPath;
		string pipeName;
		try
		{
			var folder = Path.Combine(Environment.GetFolderPath(
				Environment.SpecialFolder.LocalApplicationData,
				Environment.SpecialFolderOption.Create), "CymeMex");
			Directory.CreateDirectory(folder);
			lockPath = Path.Combine(folder, "instance.lock");
		}
		catch
		{
			return null;
		}

		// Scoped per user name, so different users each keep their own copy.
		pipeName = "CymeMex-" + Environment.UserName;

		var deadline = Stopwatch.StartNew();
		while (true)
		{
			// The pipe is tried first so a running copy gets woken; only when nobody answers is
			// the lock attempted.
			if (SignalRunningCopy(pipeName))
			{
				exit = true;
				return null;
			}

			// The lock can fail while an exiting copy still holds the file, which is why the loop
			// retries instead of quitting.
			if (TryLock(lockPath) is { } stream)
				return new SingleInstance(stream, pipeName);

			// Past five seconds this gives up and returns null with exit false, and the app runs
			// without single-instance protection.
			if (deadline.Elapsed > Wait)
				return null;
			Thread.Sleep(200);
		}
	}

	/// <summary>Releases the lock and stops answering.</summary>
	public void Dispose()
	{
		stop.Cancel();
		// Closing the stream releases the FileShare.None lock for the next copy.
		lockFile.Dispose();
	}

	static FileStream? TryLock(string path)
	{
		try
		{
			// FileShare.None makes a second open fail with IOException while another process holds
			// the file, which is what serves as the lock.
			return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
		}
		catch (IOException)
		{
			return null;
		}
		catch (UnauthorizedAccessException)
		{
			return null;
		}
	}

	/// <summary>Connects to the running copy's pipe; true if one answered.</summary>
	static bool SignalRunningCopy(string pipeName)
	{
		try
		{
			// Lets the running copy bring its window to the front; otherwise Windows
			// may only flash its taskbar button.
			if (OperatingSystem.IsWindows())
				AllowSetForegroundWindow(AsfwAny);
			using var pipe = new NamedPipeClientStream(
				".", pipeName, PipeDirection.Out, PipeOptions.CurrentUserOnly);
			// Connecting alone is the signal; nothing is written. A timeout throws and counts as
			// no running copy.
			pipe.Connect(500);
		}
		catch
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Keeps one pending listen on the pipe at a time; each connect delivers one
	/// signal and the next listen is only set up once the server stream is
	/// disposed, which frees the pipe instance for the next
	/// <c>WaitForConnectionAsync</c>.
	/// </summary>
	async Task ListenAsync()
	{
		while (!stop.IsCancellationRequested)
		{
			try
			{
				// Allows at most one server instance, so it must be disposed before the next loop
				// iteration creates another.
				await using var server = new NamedPipeServerStream(
					this.pipeName, PipeDirection.In, 1,
					PipeTransmissionMode.Byte,
					PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
				// Cancelled by Dispose, which ends the loop through the OperationCanceledException
				// branch.
				await server.WaitForConnectionAsync(stop.Token);
				lock (sync)
				{
					if (activationRequested is { } handler)
						handler();
					else
						activationPending = true;
				}
			}
			catch (OperationCanceledException)
			{
				break;
			}
			catch
			{
				// A broken pipe instance is replaced by the next iteration; back off
				// a little on the odd case of a creation that fails every time.
				try
				{
					await Task.Delay(TimeSpan.FromSeconds(5), stop.Token);
				}
				catch (OperationCanceledException)
				{
					break;
				}
			}
		}
	}
}
