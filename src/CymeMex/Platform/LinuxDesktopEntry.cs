using System.Text;

namespace CymeMex.Platform;

/// <summary>
/// Gives a running AppImage a desktop launcher: its icon and menu entry the way an
/// installed app has them, pointing back at this file. Linux only; everything is
/// best effort and never stops the app from starting.
/// </summary>
internal static class LinuxDesktopEntry
{
	/// <summary>The icon's and desktop file's name: the usual app id.</summary>
	public const string Id = "cymemex";

	/// <summary>
	/// Writes the launcher for the AppImage this process runs from: the icon and
	/// desktop file under the per-user XDG data home. Each file is only rewritten
	/// when its content differs, and the icon theme folder gets a fresh time stamp
	/// only when the icon changed, so the icon cache picks it up.
	/// </summary>
	public static void Refresh()
	{
		try
		{
			if (!OperatingSystem.IsLinux())
				return;

			// Set only when the process runs from an AppImage; without it there is no stable path
			// to launch.
			var appImage = Environment.GetEnvironmentVariable("APPIMAGE");
			if (string.IsNullOrEmpty(appImage) || !File.Exists(appImage))
				return;

			var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			var data = string.IsNullOrEmpty(dataHome)
				? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
					".local", "share")
				: dataHome;
			var hicolor = Path.Combine(data, "icons", "hicolor");
			var icon = Path.Combine(AppContext.BaseDirectory, "Assets", "AboutIcon.png");
			// Only a changed icon touches the theme folder's time stamp, which prompts the icon
			// cache to rebuild.
			if (File.Exists(icon) && WriteIfChanged(
				Path.Combine(hicolor, "256x256", "apps", Id + ".png"),
				File.ReadAllBytes(icon)))
				Directory.SetLastWriteTimeUtc(hicolor, DateTime.UtcNow);
			// Rewritten whenever the AppImage path changes, for example after the file is moved,
			// so Exec keeps pointing at it.
			WriteIfChanged(
				Path.Combine(data, "applications", Id + ".desktop"),
				Encoding.UTF8.GetBytes(Entry(appImage)));
		}
		catch
		{
			// No launcher is a missing nicety, never a startup problem.
		}
	}

	/// <summary>
	/// The desktop file, with the run's AppImage path in Exec (quoted, so a home
	/// directory with a space still launches).
	/// </summary>
	public static string Entry(string appImage) =>
		"[Desktop Entry]\n" +
		"Type=Application\n" +
		"Name=DMX Core Re-Mapper\n" +
		"Comment=Configure the DMX Core Pico 2 Re-Mapper\n" +
		$"Exec=\"{appImage}\"\n" +
		$"Icon={Id}\n" +
		"Terminal=false\n" +
		"Categories=Utility;\n" +
		"StartupWMClass=CymeMex\n";

	/// <summary>Writes the bytes only when the file isn't already exactly that.</summary>
	static bool WriteIfChanged(string path, byte[] content)
	{
		// Comparing bytes avoids needless writes and, for the icon, needless cache refreshes.
		if (File.Exists(path) && File.ReadAllBytes(path).SequenceEqual(content))
			return false;
		Directory.CreateDirectory(Path.GetDirectoryName(path)!);
		File.WriteAllBytes(path, content);
		return true;
	}
}
