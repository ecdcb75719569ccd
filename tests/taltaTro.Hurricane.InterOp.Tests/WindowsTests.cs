/*
 * Exercises the registry, PE-file and icon-location helpers. The context menu test creates an
 * extension key whose default value names a file type. It expects the verb under that type's shell
 * key, with the caption as default value and the command in a command subkey, and removes both
 * keys afterwards. The PE tests read this test assembly's own bytes and toggle the
 * large-address-aware bit. When no MZ or PE header is found, they expect the setter to return the
 * very same array. The icon test covers parsing of path,index text, formatting, equality and
 * hashing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using taltaTro.Hurricane.InterOp.Windows;
using Xunit;

namespace taltaTro.Hurricane.InterOp.Tests
{
    public class WindowsTests
    {
        [Fact]
        public void ContextMenuEntriesAreCreatedUpdatedAndDeleted()
        {
            const string extension = ".hurricanetest";
            const string fileType = "hurricanetest.file";
            // Entries are expected under the file type named here, so an extension with no such
            // key, like .nosuchextension below, makes Create return false.
            using (var key = Registry.ClassesRoot.CreateSubKey(extension))
                key.SetValue("", fileType);
            Registry.ClassesRoot.CreateSubKey(fileType).Close();
            try
            {
                Assert.True(ExplorerContextMenuEntry.Create(extension, "compile", "Compile map", "compile %1"));
                Assert.True(ExplorerContextMenuEntry.Update(extension, "compile", "Compile it", "compile2 %1"));
                using (var entry = Registry.ClassesRoot.OpenSubKey(fileType + @"\shell\compile"))
                {
                    Assert.Equal("Compile it", entry.GetValue(""));
                    Assert.Equal("compile2 %1", entry.OpenSubKey("command").GetValue(""));
                }

                Assert.True(ExplorerContextMenuEntry.Delete(extension, "compile"));
                Assert.Null(Registry.ClassesRoot.OpenSubKey(fileType + @"\shell\compile"));
                // Deleting an entry that is already gone returns false.
                Assert.False(ExplorerContextMenuEntry.Delete(extension, "compile"));
                Assert.False(ExplorerContextMenuEntry.Create(".nosuchextension", "compile", "Compile", "compile %1"));
            }
            finally
            {
                // These keys live in the real classes root, so both trees are removed even when an
                // assertion fails.
                Registry.ClassesRoot.DeleteSubKeyTree(extension);
                Registry.ClassesRoot.DeleteSubKeyTree(fileType);
            }
        }

        [Fact]
        public void TheLargeAddressAwareFlagOfAPeFileIsReadAndToggled()
        {
            var data = File.ReadAllBytes(typeof(WindowsTests).Assembly.Location);

            var info = FileInfoHandler.Analyze(data);
            Assert.True(info.HasMzHeader);
            Assert.True(info.HasPeHeader);
            // The flag word sits 22 bytes past the PE header offset: the 4-byte PE signature, then
            // the Characteristics field at offset 18 of the COFF header.
            Assert.Equal(info.PePosition + 4 + 18, info.LaaFlagPosition);

            var disabled = FileInfoHandler.SetLargeAddressAware(data, false);
            Assert.False(FileInfoHandler.Analyze(disabled).IsLaaActivated);
            // 0x20 is the large-address-aware bit, and clearing it must leave every other bit of
            // the word unchanged.
            Assert.Equal(info.LaaFlags & ~0x20, BitConverter.ToInt16(disabled, (int)info.LaaFlagPosition));
            var enabled = FileInfoHandler.SetLargeAddressAware(disabled, true);
            Assert.True(FileInfoHandler.Analyze(enabled).IsLaaActivated);
            Assert.Equal(info.LaaFlags | 0x20, BitConverter.ToInt16(enabled, (int)info.LaaFlagPosition));
        }

        [Fact]
        public void BytesThatAreNoPeFileAreLeftAlone()
        {
            var noMz = new byte[0x80];
            Assert.False(FileInfoHandler.Analyze(noMz).HasMzHeader);
            Assert.Same(noMz, FileInfoHandler.SetLargeAddressAware(noMz, true));

            var mzWithoutPe = new byte[0x80];
            mzWithoutPe[0] = (byte)'M';
            mzWithoutPe[1] = (byte)'Z';
            // Offset 0x3C holds the PE header offset, here 0x40. The bytes there are zero, not the
            // PE signature, so HasPeHeader must be false.
            mzWithoutPe[0x3C] = 0x40;
            var info = FileInfoHandler.Analyze(mzWithoutPe);
            Assert.True(info.HasMzHeader);
            Assert.False(info.HasPeHeader);
            Assert.Same(mzWithoutPe, FileInfoHandler.SetLargeAddressAware(mzWithoutPe, true));
        }

        [Fact]
        public void ProgramIconsAreParsedPrintedAndCompared()
        {
            // Surrounding quotes are stripped, and the number after the comma becomes Index.
            var icon = ProgramIcon.Parse("\"app.exe,2\"");

            Assert.Equal("app.exe", icon.Path);
            Assert.Equal(2, icon.Index);
            Assert.Equal("app.exe,2", icon.ToString());
            // Without a comma the index becomes 0, and empty input gives an empty path.
            Assert.Equal("shell32.dll,0", ProgramIcon.Parse("shell32.dll").ToString());
            Assert.Equal(",0", ProgramIcon.Parse("").ToString());
            Assert.True(icon == new ProgramIcon("app.exe", 2));
            Assert.True(icon != new ProgramIcon("app.exe", 3));
            // Lookup in a HashSet needs equal icons to have equal hash codes as well.
            Assert.Contains(new ProgramIcon("app.exe", 2), new HashSet<ProgramIcon> { icon });
            Assert.False(icon.Equals(null));
            // The == operator must accept null operands without throwing.
            Assert.True((ProgramIcon)null == null);
            // A non-numeric index throws FormatException instead of falling back to 0.
            Assert.Throws<FormatException>(() => ProgramIcon.Parse("app.exe,two"));
        }
    }
}
