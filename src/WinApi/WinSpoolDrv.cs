/*
 * Declares the spooler calls for sending raw bytes to a printer. A job runs in a fixed order:
 * OpenPrinter gives a handle, StartDocPrinter opens a document, StartPagePrinter a page,
 * WritePrinter sends the bytes, then EndPagePrinter, EndDocPrinter and ClosePrinter close them
 * again in reverse. Each returns false on failure, and SetLastError lets Marshal.GetLastWin32Error
 * read the cause.
 */
using System;
using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.WinApi
{
    /// <summary>
    ///     P/Invoke class for the print spooler API.
    /// </summary>
    public static class WinSpoolDrv
    {
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        /// <param name="level">1, since <paramref name="pDocInfo" /> has the DOC_INFO_1 layout.</param>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] RawPrinterInteropDto pDocInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// dwWritten reports how many of the dwCount bytes were taken, which can be fewer.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);
    }
}
