using System.Runtime.InteropServices;

namespace CymeMex.Device.Discovery;

/// <summary>
/// Whether another program on the machine has a serial port open, asked without opening it
/// ourselves — that would take the port from the other program.
/// </summary>
public static class PortAccess
{
    /// <summary>
    /// The R_OK (4) and W_OK (2) bits of access(2), combined.
    /// </summary>
    private const int ReadAndWrite = 6;

    [DllImport("libc", EntryPoint = "access", SetLastError = true)]
    private static extern int access([MarshalAs(UnmanagedType.LPUTF8Str)] string path, int mode);

    /// <summary>
    /// On Linux: the port may be read and written by us, so an open that was refused means another
    /// program holds it. Elsewhere it can't be asked, which is <see langword="false"/>.
    /// </summary>
    public static bool IsHeldByAnotherProgram(string portName)
    {
        if (!OperatingSystem.IsLinux())
        {
            return false;
        }
        try
        {
            // Zero means the permissions allow read and write, so a refused open must come from
            // another holder; a nonzero result reports false.
            return access(portName, ReadAndWrite) == 0;
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
        {
            // Without a loadable libc the question can't be asked, which counts as not held.
            return false;
        }
    }
}
