using System.Runtime.InteropServices;

namespace CymeMex.Platform;

/// <summary>
/// Reads the system DPI on Windows and turns it into a scale factor relative to 96 DPI.
/// </summary>
internal static class WindowsScreen
{
    private const double DefaultDpi = 96;

    [DllImport("user32.dll", EntryPoint = "GetDpiForSystem")]
    private static extern uint GetDpiForSystem();

    public static double? GetScale()
    {
        try
        {
            var dpi = GetDpiForSystem();
            // For example, 144 DPI / 96 = 1.5. A zero DPI gives null.
            return dpi > 0 ? dpi / DefaultDpi : null;
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
        {
            return null;
        }
    }
}
