/*
 * Builds a minimal macOS application menu by calling the Objective-C runtime directly. The menu
 * holds an optional About item, a separator and a Quit item bound to Command+Q. A class created at
 * runtime supplies the action methods, and both share one managed callback. HandleAction routes
 * each call to the managed Action stored in Actions under the receiving instance and selector.
 * Install runs to completion at most once per process, guarded by isInstalled. ActivateApp brings
 * the app forward, preferring the newer activate message and falling back to the older one.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace CymeMex.Platform;

/// <summary>
/// Builds the native macOS menu bar with Objective-C directly, so the app's About and Quit actions
/// can be hooked up without XAML menu controls.
/// </summary>
internal static class MacNativeMenu
{
    private const string ObjCLibrary = "/usr/lib/libobjc.A.dylib";
    /// <summary>
    /// The AppKit Command-key modifier flag, bit 20, passed as the menu item's key-equivalent
    /// modifier mask.
    /// </summary>
    private const ulong CommandModifierMask = 1uL << 20;

    /// <summary>
    /// Both selectors share one native implementation, so the key includes the selector to tell
    /// About from Quit when HandleAction runs.
    /// </summary>
    private static readonly ConcurrentDictionary<(IntPtr Target, IntPtr Command), Action> Actions = new();
    /// <summary>
    /// Held in a static field so the delegate is not collected while AppKit still holds the
    /// function pointer made from it in CreateTargetInstance.
    /// </summary>
    private static readonly ObjCMethodCallback ActionCallback = HandleAction;
    /// <summary>
    /// Registered once at type initialisation and reused for class_addMethod, the menu item actions
    /// and the Actions keys, so all three refer to the same selector.
    /// </summary>
    private static readonly IntPtr AboutSelector = sel_registerName("showAbout:");
    private static readonly IntPtr QuitSelector = sel_registerName("quitApplication:");
    private static IntPtr targetInstance;
    /// <summary>
    /// Set only as the last step of Install, so an Install that throws partway leaves it false and
    /// a later call starts over.
    /// </summary>
    private static bool isInstalled;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ObjCMethodCallback(IntPtr self, IntPtr command, IntPtr sender);

    [DllImport(ObjCLibrary, EntryPoint = "objc_getClass")]
    private static extern IntPtr objc_getClass(string name);

    [DllImport(ObjCLibrary, EntryPoint = "objc_allocateClassPair")]
    private static extern IntPtr objc_allocateClassPair(IntPtr superclass, string name, IntPtr extraBytes);

    [DllImport(ObjCLibrary, EntryPoint = "objc_registerClassPair")]
    private static extern void objc_registerClassPair(IntPtr cls);

    [DllImport(ObjCLibrary, EntryPoint = "class_addMethod")]
    private static extern bool class_addMethod(IntPtr cls, IntPtr name, IntPtr imp, string types);

    [DllImport(ObjCLibrary, EntryPoint = "sel_registerName")]
    private static extern IntPtr sel_registerName(string name);

    [DllImport(ObjCLibrary, EntryPoint = "objc_msgSend")]
    private static extern IntPtr objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector);

    [DllImport(ObjCLibrary, EntryPoint = "objc_msgSend")]
    private static extern IntPtr objc_msgSend_IntPtr_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1);

    [DllImport(ObjCLibrary, EntryPoint = "objc_msgSend")]
    private static extern IntPtr objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr(
        IntPtr receiver,
        IntPtr selector,
        IntPtr arg1,
        IntPtr arg2,
        IntPtr arg3);

    [DllImport(ObjCLibrary, EntryPoint = "objc_msgSend")]
    private static extern void objc_msgSend_Void_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1);

    [DllImport(ObjCLibrary, EntryPoint = "objc_msgSend")]
    private static extern void objc_msgSend_Void_UIntPtr(IntPtr receiver, IntPtr selector, nuint arg1);

    public static void ActivateApp()
    {
        if (!OperatingSystem.IsMacOS())
        {
            return;
        }

        var sharedApplication = SendIntPtr(objc_getClass("NSApplication"), "sharedApplication");
        var activateSelector = sel_registerName("activate");

        // respondsToSelector: returns a BOOL, and any nonzero value means the newer activate
        // message is available.
        if (objc_msgSend_IntPtr_IntPtr(
                sharedApplication,
                sel_registerName("respondsToSelector:"),
                activateSelector) != IntPtr.Zero)
        {
            objc_msgSend_IntPtr(sharedApplication, activateSelector);
            return;
        }

        // Fallback for runtimes without activate, passing YES (1) as the ignoring-other-apps flag.
        objc_msgSend_Void_IntPtr(
            sharedApplication,
            sel_registerName("activateIgnoringOtherApps:"),
            new IntPtr(1));
    }

    public static void Install(string appName, Action? onAbout, Action onQuit)
    {
        // On other platforms, and after a successful install, the call does nothing.
        if (!OperatingSystem.IsMacOS() || isInstalled)
            return;

        var app = SendIntPtr(objc_getClass("NSApplication"), "sharedApplication");
        var mainMenu = SendAllocInit(objc_getClass("NSMenu"));
        var appMenuItem = SendAllocInit(objc_getClass("NSMenuItem"));

        // The first item of the main menu acts as the application menu, and its submenu is
        // attached at the end.
        SendVoid(mainMenu, "addItem:", appMenuItem);
        SendVoid(app, "setMainMenu:", mainMenu);

        var appMenu = SendAllocInit(objc_getClass("NSMenu"));
        targetInstance = CreateTargetInstance();
        // Quit is always routed; About gets an entry, menu item and separator only when a handler
        // is supplied.
        Actions[(targetInstance, QuitSelector)] = onQuit;

        if (onAbout is not null)
        {
            Actions[(targetInstance, AboutSelector)] = onAbout;

            // An empty key equivalent gives the About item no keyboard shortcut.
            var aboutItem = CreateMenuItem("About " + appName, AboutSelector, string.Empty);
            SendVoid(aboutItem, "setTarget:", targetInstance);
            SendVoid(appMenu, "addItem:", aboutItem);

            var separatorItem = SendIntPtr(objc_getClass("NSMenuItem"), "separatorItem");
            SendVoid(appMenu, "addItem:", separatorItem);
        }

        var quitItem = CreateMenuItem("Quit " + appName, QuitSelector, "q");
        SendVoid(quitItem, "setTarget:", targetInstance);
        // Combined with the "q" key equivalent, this makes the shortcut Command+Q.
        SendVoid(quitItem, "setKeyEquivalentModifierMask:", (nuint)CommandModifierMask);

        SendVoid(appMenu, "addItem:", quitItem);

        SendVoid(appMenuItem, "setSubmenu:", appMenu);
        isInstalled = true;
    }

    private static IntPtr CreateTargetInstance()
    {
        const string className = "JalneTecConnectNativeMenuTarget";
        // objc_getClass returns the class if an earlier call already registered it, so the class
        // is built only once; allocating a pair under an existing name would fail.
        var cls = objc_getClass(className);

        if (cls == IntPtr.Zero)
        {
            var superclass = objc_getClass("NSObject");
            cls = objc_allocateClassPair(superclass, className, IntPtr.Zero);

            if (cls == IntPtr.Zero)
            {
                throw new InvalidOperationException("Failed to allocate native menu target class.");
            }

            var callback = Marshal.GetFunctionPointerForDelegate(ActionCallback);
            // The type encoding means a void return with object self, selector and object sender,
            // matching ObjCMethodCallback.
            if (!class_addMethod(cls, AboutSelector, callback, "v@:@"))
            {
                throw new InvalidOperationException("Failed to add About action method.");
            }

            if (!class_addMethod(cls, QuitSelector, callback, "v@:@"))
            {
                throw new InvalidOperationException("Failed to add Quit action method.");
            }

            // Methods must be added before the class pair is registered.
            objc_registerClassPair(cls);
        }

        // Each call creates a fresh instance, and that instance pointer becomes part of the
        // Actions keys.
        return SendInit(SendAlloc(cls));
    }

    private static IntPtr CreateMenuItem(string title, IntPtr actionSelector, string keyEquivalent)
    {
        var menuItemClass = objc_getClass("NSMenuItem");
        var item = SendAlloc(menuItemClass);
        var titleString = CreateNSString(title);
        var keyEquivalentString = CreateNSString(keyEquivalent);

        return SendIntPtr(
            item,
            "initWithTitle:action:keyEquivalent:",
            titleString,
            actionSelector,
            keyEquivalentString);
    }

    private static IntPtr CreateNSString(string value)
    {
        var nsStringClass = objc_getClass("NSString");
        // The UTF-8 buffer is freed in finally because stringWithUTF8String: copies the bytes into
        // the new NSString.
        var nativeValue = Marshal.StringToCoTaskMemUTF8(value);

        try
        {
            return SendIntPtr(nsStringClass, "stringWithUTF8String:", nativeValue);
        }
        finally
        {
            Marshal.FreeCoTaskMem(nativeValue);
        }
    }

    private static void HandleAction(IntPtr self, IntPtr command, IntPtr sender)
    {
        // An unknown receiver and selector pair is ignored rather than raising an error.
        if (Actions.TryGetValue((self, command), out var action))
        {
            action();
        }
    }

    private static IntPtr SendAlloc(IntPtr receiver) => SendIntPtr(receiver, "alloc");

    private static IntPtr SendInit(IntPtr receiver) => SendIntPtr(receiver, "init");

    private static IntPtr SendAllocInit(IntPtr receiver) => SendInit(SendAlloc(receiver));

    /// <summary>
    /// Each helper resolves the selector by name on every call, and sel_registerName returns the
    /// same selector for the same name.
    /// </summary>
    private static IntPtr SendIntPtr(IntPtr receiver, string selector)
        => objc_msgSend_IntPtr(receiver, sel_registerName(selector));

    private static IntPtr SendIntPtr(IntPtr receiver, string selector, IntPtr arg1)
        => objc_msgSend_IntPtr_IntPtr(receiver, sel_registerName(selector), arg1);

    private static IntPtr SendIntPtr(
        IntPtr receiver,
        string selector,
        IntPtr arg1,
        IntPtr arg2,
        IntPtr arg3)
        => objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr(receiver, sel_registerName(selector), arg1, arg2, arg3);

    private static void SendVoid(IntPtr receiver, string selector, IntPtr arg1)
        => objc_msgSend_Void_IntPtr(receiver, sel_registerName(selector), arg1);

    /// <summary>
    /// The nuint overload is for unsigned arguments such as the modifier mask, which are not object
    /// pointers.
    /// </summary>
    private static void SendVoid(IntPtr receiver, string selector, nuint arg1)
        => objc_msgSend_Void_UIntPtr(receiver, sel_registerName(selector), arg1);
}
