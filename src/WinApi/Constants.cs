using System;

namespace taltaTro.Hurricane.InterOp.WinApi
{
    /// <summary>
    /// Win32 Constants
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Data operation message code.
        /// </summary>
        public const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Retrieves the window styles
        /// </summary>
        public const int GWL_STYLE = (-16);

        /// <summary>
        /// Gives the window a system menu (WS_SYSMENU)
        /// </summary>
        public const int WS_SYSMENU = 0x00080000;

        /// <summary>
        /// Win32 - Get icon
        /// </summary>
        public const uint SHGFI_ICON = 0x000000100;

        /// <summary>
        /// Win32 - Get large icon
        /// </summary>
        public const uint SHGFI_LARGEICON = 0x000000000;

        /// <summary>
        /// Win32 - Get small icon
        /// </summary>
        public const uint SHGFI_SMALLICON = 0x000000001;

        /// <summary>
        /// Raw target path... opposed to null, which is symbolic
        /// </summary>
        public const int DDD_RAW_TARGET_PATH = 0x1;

        /// <summary>
        /// Removes a subst from this target
        /// </summary>
        public const int DDD_REMOVE_DEFINITION = 0x2;

        /// <summary>
        /// If a subst already exists, match the path against identical paths... rather than using startwiths...
        /// </summary>
        public const int DDD_EXACT_MATCH_ON_REMOVE = 0x04;

        /// <summary>
        /// Undefined drive
        /// </summary>
        public const int DRIVE_UNKNOWN = 0;

        /// <summary>
        /// Non existing drive
        /// </summary>
        public const int DRIVE_NO_ROOT_DIR = 1;

        /// <summary>
        /// Non removable
        /// </summary>
        public const int DRIVE_FIXED = 3;

        /// <summary>
        /// Executable header characteristics flag. When it is set, a 32-bit process may use
        /// addresses above 2 GB.
        /// </summary>
        public const int IMAGE_FILE_LARGE_ADDRESS_AWARE = 0x0020;

        /// <summary>
        ///  Retains the current size (ignores the cx and cy parameters).
        /// </summary>
        public const uint SWP_NOSIZE = 0x0001;
        /// <summary>
        ///  Retains the current position (ignores the X and Y parameters).
        /// </summary>
        public const uint SWP_NOMOVE = 0x0002;
        /// <summary>
        ///  Retains the current Z order (ignores the hWndInsertAfter parameter).
        /// </summary>
        public const uint SWP_NOZORDER = 0x0004;
        /// <summary>
        ///  Does not redraw changes. If this flag is set, no repainting of any kind occurs. This applies to the client area, the nonclient area (including the title bar and scroll bars), and any part of the parent window uncovered as a result of the window being moved. When this flag is set, the application must explicitly invalidate or redraw any parts of the window and parent window that need redrawing.
        /// </summary>
        public const uint SWP_NOREDRAW = 0x0008;
        /// <summary>
        /// Does not activate the window.  If this flag is not set, the window is activated and moved to the top of either the topmost or non-topmost group (depending on the setting of the hWndInsertAfter member).
        /// </summary>
        public const uint SWP_NOACTIVATE = 0x0010;

        /// <summary>
        /// Sends a frame changed message to the window (source: winuser.h).
        /// </summary>
        public const uint SWP_FRAMECHANGED = 0x0020;

        /// <summary>
        /// Displays the window (source: winuser.h).
        /// </summary>
        public const uint SWP_SHOWWINDOW = 0x0040;

        /// <summary>
        /// Hides the window (source: winuser.h).
        /// </summary>
        public const uint SWP_HIDEWINDOW = 0x0080;

        /// <summary>
        /// Discards the contents of the client area (source: winuser.h).
        /// </summary>
        public const uint SWP_NOCOPYBITS = 0x0100;

        /// <summary>
        /// Source: winuser.h
        /// </summary>
        public const uint SWP_NOOWNERZORDER = 0x0200; // Don't do owner Z ordering

        /// <summary>
        /// Prevents the window from receiving the position changing message (source: winuser.h).
        /// </summary>
        public const uint SWP_NOSENDCHANGING = 0x0400;

        /// <summary>
        /// Places the window above all non-topmost windows.
        /// </summary>
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        /// <summary>
        /// Places the window above all non-topmost windows, behind all topmost windows.
        /// </summary>
        public static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);

        /// <summary>
        /// Places the window at the top of the Z order.
        /// </summary>
        public static readonly IntPtr HWND_TOP = new IntPtr(0);

        /// <summary>
        /// Places the window at the bottom of the Z order.
        /// </summary>
        public static readonly IntPtr HWND_BOTTOM = new IntPtr(1);

        /// <summary>
        /// Flags used when changing the topmost state of a window.
        /// </summary>
        public const uint TOPMOST_FLAGS = SWP_NOMOVE | SWP_NOSIZE | SWP_NOREDRAW | SWP_NOACTIVATE | SWP_NOOWNERZORDER | SWP_NOSENDCHANGING;
    }

}
