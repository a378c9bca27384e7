using Microsoft.UI.Xaml;
using CymeMex.Device;
using CymeMex.Services;
using Uno.UI.Hosting;

namespace CymeMex;

public class Program
{
	/// <summary>
	/// The single-instance gate for this process (null if claiming it failed). Exposed so the
	/// shell can re-activate the running instance when a second launch is refused.
	/// </summary>
	public static SingleInstance? Instance { get; private set; }

	/// <summary>
	/// Velopack's hook first (it may handle an install or update step and exit), then the log, then
	/// the single-instance gate: a running copy that answered is brought forward and this one
	/// exits; otherwise Instance holds the gate and App wires re-activation to it. Then the Uno X11
	/// host runs the app until its window closes.
	/// </summary>
	private static void Main(string[] args)
	{
		Velopack.VelopackApp.Build().Run();
		LogFile.Start();
		try
		{
			Instance = SingleInstance.Start(out var exit);
			if (exit)
				return;
			UnoPlatformHostBuilder.Create().App(() => new App()).UseX11().Build().Run();
		}
		finally
		{
			Instance?.Dispose();
			LogFile.Stop();
		}
	}
}
