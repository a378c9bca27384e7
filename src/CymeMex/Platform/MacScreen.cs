using System.Runtime.InteropServices;

namespace CymeMex.Platform;

/// <summary>
/// Queries the main screen of a native macOS app, asking <c>NSScreen</c> for the scale of the
/// main display.
/// </summary>
internal static class MacScreen
{
    private const string ObjCLibrary = "/usr/lib/libobjc.A.dylib";

    [DllImport(ObjCLibrary, EntryPoint = "objc_getClass")]
    private static extern IntPtr objc_getClass(string name);

    [DllImport(ObjCLibrary, EntryPoint = "sel_registerName")]
    private static extern IntPtr sel_registerName(string name);

    [DllImport(ObjCLibrary, EntryPoint = "objc_msgSend")]
    private static extern IntPtr objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector);

    /// <summary>
    /// Return type double, so the value is read from the floating-point register that
    /// backingScaleFactor uses.
    /// </summary>
    [DllImport(ObjCLibrary, EntryPoint = "objc_msgSend")]
    private static extern double objc_msgSend_Double(IntPtr receiver, IntPtr selector);

    public static double? GetBackingScaleFactor()
    {
        if (!OperatingSystem.IsMacOS())
            return null;

        try
        {
            var nsScreen = objc_getClass("NSScreen");
            if (nsScreen == IntPtr.Zero)
                return null;

            var screen = objc_msgSend_IntPtr(nsScreen, sel_registerName("mainScreen"));
            if (screen == IntPtr.Zero)
                return null;

            var scale = objc_msgSend_Double(screen, sel_registerName("backingScaleFactor"));
            // A zero or negative scale is treated as unknown, so the caller falls back to its
            // default.
            return scale > 0 ? scale : null;
        }
        catch
        {
            // Deliberately: any failure to ask NSScreen should never break startup on macOS.
            return null;
        }
    }
}
