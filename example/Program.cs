/*
 * Runs five library features one after another: a C# snippet compiled at run time, a 10-byte
 * record read through HeaderMap, a map file compiled to BSP, a command echoed over a loopback
 * serial port and a string sent to a printer. Each file it writes goes into one fresh folder under
 * the temp path, and the finally block deletes that folder even when a step throws.
 */
using System;
using System.IO;
using taltaTro.Hurricane.InterOp.Devices.PortWrappers;
using taltaTro.Hurricane.InterOp.Devices.Spooler;
using taltaTro.Hurricane.InterOp.DotNet;
using taltaTro.Hurricane.InterOp.Marshalling;
using taltaTro.Hurricane.InterOp.Stubs;
using taltaTro.Hurricane.InterOp.Wrapper;
using taltaTro.Hurricane.InterOp.Wrapper.Structs;

namespace taltaTro.Hurricane.InterOp.Example
{
    public class Header
    {
        public int Version { get; set; }
        public short Count { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>
    /// Field order in Configure is the byte layout: 4 bytes Version, 2 bytes Count, 4 bytes Tag, 10
    /// in all.
    /// </summary>
    public class HeaderMap : MarshalMap<Header>
    {
        public override long Configure(Header instance, int length, long startIndex, MarshallingOperation unMap)
        {
            var index = startIndex;
            // Each Map call returns the number of bytes its field covers, so adding it moves index
            // to the next field.
            index += Map(x => x.Version, index);
            index += Map(x => x.Count, index);
            index += Map(x => x.Tag, index, 4);
            // Returns the bytes consumed rather than the end offset, e.g. 4 + 2 + 4 = 10 for any
            // startIndex.
            return index - startIndex;
        }
    }

    public static class Program
    {
        public static void Main()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                // Run a C# snippet.
                Console.WriteLine($"Snippet result: {new RunTimeCompiler().Execute<int>("return 6 * 7;")}");

                // Read a record from bytes.
                var header = Marshaller.GetInstance<HeaderMap, Header>(new byte[] { 2, 0, 0, 0, 5, 0, (byte)'M', (byte)'A', (byte)'P', (byte)'S' });
                Console.WriteLine($"Header: version {header.Version}, count {header.Count}, tag {header.Tag}");

                // Compile a map file.
                var mapFile = Path.Combine(folder, "room.map");
                // One worldspawn entity holding two brushes.
                File.WriteAllText(mapFile, "{ \"classname\" \"worldspawn\" { brush } { brush } }\n");
                using (var compiler = new GBSPLibWrapper())
                {
                    // Write rather than WriteLine, since the compiler's messages carry their own
                    // trailing newline.
                    compiler.OnMessageReceived += (sender, e) => Console.Write($"Compiler {e.Type}: {e.Message}");
                    // Compile returns the path of the BSP file it saved, or an empty string when a
                    // stage fails.
                    Console.WriteLine($"Compiled to {compiler.Compile(mapFile, new BspParms(), new VisParms { FullVis = 1 })}");
                }

                // Send a command over a serial port, here one with a loopback plug.
                var controller = new SerialPortController(new LoopbackSerialPort("COM1"));
                // The loopback plug sends PING straight back, so reading four characters returns
                // the command itself.
                Console.WriteLine($"Serial reply: {controller.GetReturnValue("PING", 4)}");

                // Print a string; the stand-in's printers are the folders under WINSPOOL_DIR.
                Environment.SetEnvironmentVariable("WINSPOOL_DIR", folder);
                var printer = Directory.CreateDirectory(Path.Combine(folder, "Label Printer")).FullName;
                RawPrinterService.SendStringToPrinter("Label Printer", "^XA^FDHello^FS^XZ", "label");
                // The job arrives as a file named after the document name passed above.
                Console.WriteLine($"Printed: {File.ReadAllText(Path.Combine(printer, "label"))}");
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
