using Microsoft.UI.Xaml;
using CymeMex.Device;
using CymeMex.Services;

namespace CymeMex;

public class Program
{
	/// <summary>
	/// The single-instance gate for this process (null if claiming it failed). Exposed so the
	/// shell can re-activate the running instance when a second launch is refused.
	/// </summary>
	public static SingleInstance? Instance { get; private set; }

	/// <summary>
	/// Instance is never assigned here, so it stays null and no re-activation handler is attached.
	/// </summary>
	private static void Main(string[] args)
		=> Microsoft.UI.Xaml.Application.Start(_ => new App());
}
