using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using taltaTro.Hurricane.InterOp.WinApi;

namespace taltaTro.Hurricane.InterOp.Devices.Spooler {
    /// <summary>
    /// Writes bytes to a Windows print queue as a "RAW" document, so the spooler passes them to the
    /// printer unchanged.
    /// </summary>
    public class RawPrinterService {
        // ### FIELDS & PROPERTIES ###

        private const string RawDataDocumentTypeName = "RAW";

        /// <summary>
        /// Win32 error code compared with GetLastWin32Error in ValidatePrint. Only this code
        /// throws.
        /// </summary>
        private const int InvalidPrinterNameErrorCode = 1801;

        /// <summary>
        /// Reset to 0 at the start of every send and set only when the send fails.
        /// </summary>
        public static int LastError { get; private set; }

        // ### METHODS ###

        /// <summary>
        /// This function opens the given file, reads all the data and sends the data to the given printer.
        /// </summary>
        /// <param name="printerName">Printername. Open the printer settings and copy the printer name exactly.</param>
        /// <param name="file">Full path to the raw-file which should be send to the printer.</param>
        /// <returns>Positive or false, dependent on whether the transfer was successful.</returns>
        public static bool SendFileToPrinter(string printerName, FileInfo file) {
            //Reads the file and returns the bytes of them
            byte[] documentBytes = ReadFromFile(file);

            // The whole file is held in memory and then copied once more into unmanaged memory for
            // the spooler call.
            int fileStreamLength = documentBytes.Length;

            IntPtr unmanagedBytes = Marshal.AllocCoTaskMem(fileStreamLength);

            Marshal.Copy(documentBytes, 0, unmanagedBytes, fileStreamLength);

            try {
                return SendBytesToPrinter(printerName, unmanagedBytes, fileStreamLength, file.Name, RawDataDocumentTypeName);
            } finally {
                Marshal.FreeCoTaskMem(unmanagedBytes);
            }
        }

        /// <summary>
        /// Reads all data from the given file and returns a byte array with it.
        /// </summary>
        /// <param name="file">Path to the file to read the contents from.</param>
        /// <returns>The bytes contained in the file.</returns>
        private static byte[] ReadFromFile(FileInfo file) {
            using (FileStream fileStream = file.OpenRead()) {
                return ReadFromStream(fileStream);
            }
        }

        /// <summary>
        /// Reads all data from the given filestream and returns a byte array with it.
        /// </summary>
        /// <param name="fileStream">Filestream to read data from.</param>
        /// <returns>The bytes contained in the file.</returns>
        private static byte[] ReadFromStream(Stream fileStream) {
            using (BinaryReader binaryReader = new BinaryReader(fileStream)) {
                // Disposing the reader also closes the stream. The outer using then disposes it a
                // second time, which has no further effect.
                return binaryReader.ReadBytes((int)fileStream.Length);
            }
        }

        /// <summary>
        /// Sends the given stringvalue to the given printername.
        /// <para>Uses the RAW-access-method for printing.</para>
        /// </summary>
        /// <param name="printerName">Printername. Open the printer settings and copy the printer name exactly.</param>
        /// <param name="stringToPrint">The string which should printed to the printer.</param>
        /// <param name="printJobName">Name of the printjob which should be shown in the print queue.</param>
        /// <returns>Positive or false, depending on whether the transfer was successful.</returns>
        public static bool SendStringToPrinter(string printerName, string stringToPrint, string printJobName) {
            // Converts with the system ANSI code page, where a character can take more than one
            // byte, and adds a trailing zero byte. The count passed on is of the converted bytes
            // without that zero byte, so it is not sent.
            int    stringLength       = Encoding.Default.GetByteCount(stringToPrint);
            IntPtr unmanagedBytes      = Marshal.StringToCoTaskMemAnsi(stringToPrint);
            try {
                return SendBytesToPrinter(printerName, unmanagedBytes, stringLength, printJobName,
                                                     RawDataDocumentTypeName);
            } finally {
                Marshal.FreeCoTaskMem(unmanagedBytes);
            }
        }

        /// <summary>
        /// Sends the given stringvalue to the given printername.
        /// <para>Uses the RAW-access-method for printing.</para>
        /// </summary>
        /// <param name="printerName">Printername. Open the printer settings and copy the printer name exactly.</param>
        /// <param name="stringToPrint">The string which should printed to the printer.</param>
        /// <param name="printJobName">Name of the print job which should be shown in the print queue.</param>
        public static bool SendUtf8StringToPrinter(string printerName, string stringToPrint, string printJobName) {
            // Prefixes the UTF-8 byte order mark EF BB BF to mark the data as UTF-8. "A" is sent
            // as the 4 bytes EF BB BF 41.
            var unicodeBytes = Encoding.UTF8.GetBytes(stringToPrint);
            var printBytes = new byte[unicodeBytes.Length + 3];
            Array.Copy(unicodeBytes, 0, printBytes, 3, unicodeBytes.Length);
            printBytes[0] = 0xEF;
            printBytes[1] = 0xBB;
            printBytes[2] = 0xBF;
            var unicodePtr = Marshal.AllocCoTaskMem(printBytes.Length);
            Marshal.Copy(printBytes, 0, unicodePtr, printBytes.Length);

            try {
                return SendBytesToPrinter(printerName, unicodePtr, printBytes.Length, printJobName,
                                                     RawDataDocumentTypeName);
            } finally {
                Marshal.FreeCoTaskMem(unicodePtr);
            }
        }

        /// <summary>
        /// Sends an unmanaged byte array to the given printer.
        /// </summary>
        /// <param name="printerName">Printername. Open the printer settings and copy the printer name exactly.</param>
        /// <param name="unmanagedBytes">The pointer to the unmanaged bytes which should be send to the printer.</param>
        /// <param name="fileStreamLength">Length of the "datastream" to print.</param>
        /// <param name="printjobName">Name of the printjob which should be shown in the print queue.</param>
        /// <param name="printjobType">Type of the printjob. Normally "RAW".</param>
        /// <returns>Positive or false, dependent on whether the transfer was successful.</returns>
        private static bool SendBytesToPrinter(string printerName, IntPtr unmanagedBytes, int fileStreamLength, string printjobName, string printjobType) {
            IntPtr                hPrinter            = default(IntPtr);
            RawPrinterInteropDto  printerInteropDto   = new RawPrinterInteropDto();
            bool                  transmissionSuccess = false;
            LastError = 0;

            printerInteropDto._printjobName = printjobName;
            printerInteropDto._printType = printjobType;

            // Each End or Close call runs only if its matching Open or Start call succeeded, and
            // they run in reverse order. The spooler therefore never receives an end without a
            // start.
            if (WinSpoolDrv.OpenPrinter(printerName.Normalize(), out hPrinter, IntPtr.Zero)) {
                if (WinSpoolDrv.StartDocPrinter(hPrinter, 1, printerInteropDto)) {
                    if (WinSpoolDrv.StartPagePrinter(hPrinter)) {
                        int dwWritten;
                        // Success depends on WritePrinter alone. The results of EndPagePrinter,
                        // EndDocPrinter and ClosePrinter are not checked.
                        transmissionSuccess = WinSpoolDrv.WritePrinter(hPrinter, unmanagedBytes, fileStreamLength, out dwWritten);
                        WinSpoolDrv.EndPagePrinter(hPrinter);
                    }

                    WinSpoolDrv.EndDocPrinter(hPrinter);
                }

                WinSpoolDrv.ClosePrinter(hPrinter);
            }

            // Also reached when OpenPrinter, StartDocPrinter or StartPagePrinter fails, because
            // transmissionSuccess stays false.
            if (transmissionSuccess == false) {
                LastError = Marshal.GetLastWin32Error();
                // May throw InvalidDataException instead of returning false.
                ValidatePrint(LastError, printerName);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the invalid-printer-name code becomes an exception. Any other code is left in
        /// LastError for the caller.
        /// </summary>
        private static void ValidatePrint(int errorCode, string printerName) {
            // ReSharper disable once SwitchStatementMissingSomeCases
            switch (errorCode) {
                case InvalidPrinterNameErrorCode:
                    throw new InvalidDataException($"Printername: {printerName} is invalid. Printer not found.");
                default:
                    break;
            }
        }
    }
}
