/*
 * Drives the Windows API wrappers and checks each effect on disk or in the returned values. Before
 * calling a wrapper, each test points an environment variable at a folder or file under the
 * per-test folder: DOSDEVICES_DIR for drive mappings, WINSPOOL_DIR for printer queues and
 * CREDUI_INPUT for credential answers. The tests then inspect those paths, which Dispose removes
 * afterwards. Icon loading is checked for both sizes and for leaving no temporary files with its
 * extension.
 */
using System;
using System.IO;
using System.Text;
using taltaTro.Hurricane.InterOp.Devices.Spooler;
using taltaTro.Hurricane.InterOp.Media;
using taltaTro.Hurricane.InterOp.Windows;
using Xunit;

namespace taltaTro.Hurricane.InterOp.Tests
{
    /// <summary>
    /// Jobs that call Windows DLLs; under Mono they run through the stand-in in stubs/.
    /// </summary>
    public class WindowsApiTests : TemporaryFolderTest
    {
        [Fact]
        public void DriveLettersAreMappedAndRemoved()
        {
            var devices = Directory.CreateDirectory(Path.Combine(_folder, "devices")).FullName;
            var mapped = Directory.CreateDirectory(Path.Combine(_folder, "mapped")).FullName;
            Environment.SetEnvironmentVariable("DOSDEVICES_DIR", devices);
            File.WriteAllText(Path.Combine(mapped, "file.txt"), "reached");

            // Mapping q must expose the target as devices/q:. A second Create for the same letter
            // must fail, and Delete must remove the entry again.
            Assert.True(DriveMapper.Create('q', mapped));
            Assert.Equal("reached", File.ReadAllText(Path.Combine(devices, "q:", "file.txt")));
            Assert.False(DriveMapper.Create('q', mapped));
            Assert.True(DriveMapper.Delete('q', mapped));
            Assert.False(Directory.Exists(Path.Combine(devices, "q:")));

            // Create fails for a target folder that does not exist, and Delete fails for a letter
            // that is not mapped.
            Assert.False(DriveMapper.Create('r', Path.Combine(_folder, "missing")));
            Assert.False(DriveMapper.Delete('r', mapped));
        }

        [Fact]
        public void FileIconsComeInBothSizesAndLeaveNoTemporaryFile()
        {
            Assert.Equal(16, FileIconLoader.GetSmallIcon("map.hurricaneicon").Width);
            Assert.Equal(32, FileIconLoader.GetIcon("map.hurricaneicon").Height);
            // An empty file name must throw ArgumentNullException rather than return an icon.
            Assert.Throws<ArgumentNullException>(() => FileIconLoader.GetIcon(""));
            // Any temporary file the loader creates with this extension must be gone from the temp
            // path afterwards.
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "*.hurricaneicon"));
        }

        [Fact]
        public void RawPrintingLeavesTheExactBytesInThePrintersFolder()
        {
            var printer = Directory.CreateDirectory(Path.Combine(_folder, "spool", "Label Printer")).FullName;
            // The variable names the spool folder. Each printer is a subfolder of it, and each job
            // name becomes a file name inside that subfolder.
            Environment.SetEnvironmentVariable("WINSPOOL_DIR", Path.GetDirectoryName(printer));
            var file = new FileInfo(Path.Combine(_folder, "label.raw"));
            File.WriteAllBytes(file.FullName, new byte[] { 0, 1, 2, 255 });

            Assert.True(RawPrinterService.SendStringToPrinter("Label Printer", "^XA^XZ", "plain"));
            Assert.True(RawPrinterService.SendUtf8StringToPrinter("Label Printer", "Ä", "utf8"));
            Assert.True(RawPrinterService.SendFileToPrinter("Label Printer", file));

            Assert.Equal("^XA^XZ", File.ReadAllText(Path.Combine(printer, "plain")));
            // UTF-8 with a byte order mark: EF BB BF, then C3 84 for Ä.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, 0xC3, 0x84 }, File.ReadAllBytes(Path.Combine(printer, "utf8")));
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(Path.Combine(printer, "label.raw")));
            // An unknown printer throws InvalidDataException, and LastError must then read 1801.
            Assert.Throws<InvalidDataException>(() => RawPrinterService.SendStringToPrinter("No Printer", "x", "job"));
            Assert.Equal(1801, RawPrinterService.LastError);
        }

        [Fact]
        public void CredentialsAreRequestedAndAnEmptyAnswerFails()
        {
            var input = Path.Combine(_folder, "credentials");
            Environment.SetEnvironmentVariable("CREDUI_INPUT", input);

            // The user name and the password are given one per line, and an empty file must make
            // the request fail.
            File.WriteAllText(input, "alice\nsecret\n", Encoding.ASCII);
            var credentials = WindowsCredentialsForm.Request();
            Assert.True(credentials.RequestSucceeded);
            Assert.Equal("alice", credentials.UserName);
            Assert.Equal("secret", credentials.Password);

            File.WriteAllText(input, "");
            Assert.False(WindowsCredentialsForm.Request().RequestSucceeded);
        }
    }
}
