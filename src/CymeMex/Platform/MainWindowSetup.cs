using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;

namespace CymeMex.Platform;

internal static class MainWindowSetup
{
    // Default window size, in logical units (DIPs) at 1× DPI scaling. Actual pixel size scales
    // with the display.
    private const int WindowLogicalWidth = 1080;
    private const int WindowLogicalHeight = 680;
    private const int WindowMinWidth = 800;
    private const int WindowMinHeight = 600;

    // On macOS the initial size is nudged once — then restored — to force a fresh layout pass.
    private const double MacNudgeHeightFactor = (double)WindowMinHeight / WindowLogicalHeight;

    public static void Configure(Window window, string appName, Action quit)
    {
        if (OperatingSystem.IsMacOS())
        {
            try
            {
                MacNativeMenu.Install(
                    appName,
                    onAbout: null,
                    onQuit: () =>
                    {
                        var queue = window.DispatcherQueue;
                        if (queue is null)
                        {
                            quit();
                            return;
                        }

                        // Quit is posted to the UI thread because AppKit invokes the callback from
                        // the native menu. It runs inline only if the window has no queue.
                        queue.TryEnqueue(() => quit());
                    });
            }
            catch
            {
                // Native macOS menu setup is cosmetic. Do not block startup if AppKit rejects it.
            }
        }

        if (OperatingSystem.IsLinux())
        {
            // Refresh the desktop entry in the background. Not awaited — setup must not delay
            // the window appearing.
            _ = Task.Run(LinuxDesktopEntry.Refresh);
        }

        if (OperatingSystem.IsWindows())
        {
            window.AppWindow.SetIcon("Assets/iconLogo.targetsize-256.png");
        }
    }

    public static void SizeAndShow(Window window)
    {
        Resize(window);
        window.Activate();

        if (OperatingSystem.IsMacOS())
        {
            // Low, so this runs after Frame/page layout.
            window.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                // Two resizes in a row force a fresh layout pass while leaving the final size
                // unchanged.
                Resize(window, MacNudgeHeightFactor);
                Resize(window, 1);
            });
        }
    }

    /// <summary>
    /// Restores the window if it is minimized, then activates it and brings the app forward.
    /// </summary>
    public static void BringToFront(Window window)
    {
        try
        {
            // Only an overlapped presenter can be minimized and restored; other presenters skip
            // straight to activation.
            if (window?.AppWindow.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Minimized } presenter)
            {
                presenter.Restore();
            }

            window?.Activate();
            // On macOS, Activate alone may not bring the app in front of others. ActivateApp does
            // nothing on other platforms.
            MacNativeMenu.ActivateApp();
        }
        catch
        {
            // Deliberately: a failure to restore/activate is cosmetic and never worth surfacing.
        }
    }

    /// <summary>
    /// Width and height are scaled by the display factor, so at 2× the default becomes 2160×1360
    /// pixels. heightFactor scales the height only.
    /// </summary>
    private static void Resize(Window window, double heightFactor = 1)
    {
        try
        {
            if (window.AppWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.PreferredMinimumWidth = WindowMinWidth;
                presenter.PreferredMinimumHeight = WindowMinHeight;
            }

            var dpi = DpiScaling();
            window.AppWindow.Resize(new Windows.Graphics.SizeInt32
            {
                Width = (int)(WindowLogicalWidth * dpi),
                Height = (int)(WindowLogicalHeight * dpi * heightFactor),
            });
        }
        catch
        {

        }
    }

    /// <summary>
    /// Any platform, or failed query, without a known scale uses 1, meaning the logical size in
    /// pixels.
    /// </summary>
    private static double DpiScaling() => OperatingSystem.IsMacOS()
        ? MacScreen.GetBackingScaleFactor() ?? 1
        : OperatingSystem.IsWindows()
            ? WindowsScreen.GetScale() ?? 1
            : OperatingSystem.IsLinux()
                ? LinuxScreen.GetScale() ?? 1
            : 1;
}
