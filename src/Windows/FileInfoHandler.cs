/*
 * Reads and toggles the large-address-aware bit of a Windows PE image held as a byte array.
 * Analyze checks the MZ signature, follows the PE offset stored at 0x3C, checks the PE signature
 * and records the COFF Characteristics word and its file offset in a FileInfoData.
 * SetLargeAddressAware calls Analyze first, then writes the changed word back at that recorded
 * offset.
 */
using System.IO;
using taltaTro.Hurricane.InterOp.WinApi;

namespace taltaTro.Hurricane.InterOp.Windows
{
    public static class FileInfoHandler
    {
        public static FileInfoData Analyze(byte[] fileContent)
        {
            var result = new FileInfoData();
            using (var stream = new MemoryStream(fileContent))
            {
                using (var reader = new BinaryReader(stream))
                {
                    if (reader.ReadInt16() != 0x5A4D) //Check for magic value
                        return result;

                    result.HasMzHeader = true; // Valid MZ header

                    // Offset 0x3C holds the 32-bit file offset of the PE signature; an offset past
                    // the end of the data makes the next read throw.
                    reader.BaseStream.Position = 0x3C;
                    result.PePosition = reader.ReadInt32();
                    reader.BaseStream.Position = result.PePosition;

                    result.HasPeHeader = true;
                    if (reader.ReadInt32() != 0x00004550) //"PE\0\0", little-endian
                    {
                        result.HasPeHeader = false;
                        return result; // "Could not find PE header
                    }

                    // Skips the 18 bytes of COFF header fields before Characteristics: machine,
                    // section count, timestamp, symbol table pointer, symbol count and optional
                    // header size.
                    reader.BaseStream.Position += 18;
                    result.LaaFlagPosition = reader.BaseStream.Position;
                    result.LaaFlags = reader.ReadInt16();
                    result.IsLaaActivated = (result.LaaFlags & Constants.IMAGE_FILE_LARGE_ADDRESS_AWARE) == Constants.IMAGE_FILE_LARGE_ADDRESS_AWARE;
                    return result;
                }
            }
        }

        public static byte[] SetLargeAddressAware(byte[] data, bool enabled)
        {
            FileInfoData info = Analyze(data);

            if (!info.HasPeHeader) //Invalid file type
                return data;

            // Only this combination returns early; enabling a flag that is already set still
            // rewrites the word and returns a copy.
            if (!info.IsLaaActivated && !enabled) //Already disabled
                return data;

            // The stream writes straight into the passed array, so the caller's data changes too,
            // while ToArray returns a separate copy.
            using (var stream = new MemoryStream(data))
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Seek((int)info.LaaFlagPosition, SeekOrigin.Begin);
                    short laaFlags = info.LaaFlags;

                    if (enabled)
                    {
                        laaFlags |= Constants.IMAGE_FILE_LARGE_ADDRESS_AWARE;
                    }
                    else
                    {
                        laaFlags &= ~Constants.IMAGE_FILE_LARGE_ADDRESS_AWARE;
                    }

                    writer.Write(laaFlags);
                    writer.Flush();
                }

                return stream.ToArray();
            }
        }
    }

    public class FileInfoData
    {
        public bool HasMzHeader;
        public bool HasPeHeader;
        public int PePosition;
        public bool IsLaaActivated;
        public short LaaFlags;
        public long LaaFlagPosition;
    }
}
