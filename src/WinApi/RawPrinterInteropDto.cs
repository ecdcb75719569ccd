using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.WinApi
{
    /// <summary>
    /// The DOC_INFO_1 structure handed to StartDocPrinter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class RawPrinterInteropDto
    {
        public string _printjobName;
        public string _outputFile;
        public string _printType;
    }
}
