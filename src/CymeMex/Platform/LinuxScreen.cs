using System.Globalization;
using System.Runtime.InteropServices;

namespace CymeMex.Platform;

/// <summary>
/// The desktop's scale, read straight from the X server's resource database
/// (<c>Xft.dpi</c>). Without an X display there's no answer.
/// </summary>
internal static class LinuxScreen
{
	/// <summary>
	/// The versioned soname is used because the unversioned one usually ships only with development
	/// packages.
	/// </summary>
	const string X11Library = "libX11.so.6";

	[DllImport(X11Library)]
	static extern IntPtr XOpenDisplay(IntPtr displayName);

	[DllImport(X11Library)]
	static extern int XCloseDisplay(IntPtr display);

	[DllImport(X11Library)]
	static extern IntPtr XResourceManagerString(IntPtr display);

	/// <summary>
	/// The scale the desktop reports right now, from its <c>Xft.dpi</c> (1.25 for
	/// 120); null when there's no X display at all or the server doesn't say. A
	/// UNO_DISPLAY_SCALE_OVERRIDE takes precedence, where set.
	/// </summary>
	public static double? GetScale()
	{
		if (!OperatingSystem.IsLinux())
			return null;

		// An override that is zero, negative or unparsable is ignored and the X read goes ahead.
		if (float.TryParse(
			Environment.GetEnvironmentVariable("UNO_DISPLAY_SCALE_OVERRIDE"),
			NumberStyles.Any, CultureInfo.InvariantCulture, out var forced) && forced > 0)
		{
			return forced;
		}

		// With DISPLAY unset there is no server to reach, so the native call is skipped
		// altogether.
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
			return null;
		// A missing libX11 throws DllNotFoundException, which this catch turns into null.
		try
		{
			var display = XOpenDisplay(IntPtr.Zero);
			if (display == IntPtr.Zero)
				return null;
			try
			{
				// The string belongs to the display and is copied here before XCloseDisplay frees
				// it.
				var resources = Marshal.PtrToStringAnsi(XResourceManagerString(display));
				return ParseXftDpiScale(resources);
			}
			finally
			{
				XCloseDisplay(display);
			}
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// The scale from a <c>Xft.dpi</c> line within an X resource database (96 is 1.0);
	/// null when the database doesn't say one. Split out from the read itself so the
	/// parse can be tested against real readings.
	/// </summary>
	internal static double? ParseXftDpiScale(string? resources)
	{
		if (string.IsNullOrEmpty(resources))
			return null;

		foreach (var line in resources.Split('\n'))
		{
			var colon = line.IndexOf(':');
			// Only the key before the first colon is compared, so other resources such as
			// Xft.antialias are skipped.
			if (colon < 0 || line[..colon].Trim() != "Xft.dpi")
				continue;
			if (int.TryParse(line[(colon + 1)..].Trim(), NumberStyles.Integer,
				CultureInfo.InvariantCulture, out var dpi) && dpi > 0)
			{
				// For example, 144 dpi gives 1.5. A non-integer value such as 96.0 fails the parse
				// and the scan moves on.
				return dpi / 96.0;
			}
		}
		return null;
	}
}
