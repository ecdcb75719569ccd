/*
 * Checks a MarshalMap round trip with RecordMap: a Record is written to bytes, read back and
 * compared field by field, padding and map reuse are checked, and data that ends early leaves
 * later fields at their defaults.
 */
using System.Text;
using taltaTro.Hurricane.InterOp.Marshalling;
using Xunit;

namespace taltaTro.Hurricane.InterOp.Tests
{
    public class Record
    {
        public int Id { get; set; }
        public short Count { get; set; }
        public bool Flag { get; set; }
        public double Value { get; set; }
        public string Name { get; set; }
        public char Letter { get; set; }
        public byte Kind { get; set; }
    }

    public class RecordMap : MarshalMap<Record>
    {
        public override long Configure(Record instance, int length, long startIndex, MarshallingOperation unMap)
        {
            // ASCII gives one byte per character, so the 5-character Name takes exactly 5 bytes.
            Encoding(System.Text.Encoding.ASCII);
            var index = startIndex;
            // Offsets: Id 0 (4 bytes), Count 4 (2), Flag 6 (1), Value 7 (8), Name 15 (5), Letter
            // 20 (2), Kind 22 (1).
            index += Map(x => x.Id, index);
            index += Map(x => x.Count, index);
            index += Map(x => x.Flag, index);
            index += Map(x => x.Value, index);
            index += Map(x => x.Name, index, 5);
            index += Map(x => x.Letter, index);
            index += Map(x => x.Kind, index);
            // Returns 23, the byte count of the whole record.
            return index - startIndex;
        }
    }

    public class MarshallerTests
    {
        [Fact]
        public void ARecordIsWrittenToBytesAndReadBack()
        {
            var record = new Record { Id = 513, Count = -2, Flag = true, Value = 2.5, Name = "Hello", Letter = 'A', Kind = 7 };

            var data = Marshaller.GetData<RecordMap, Record>(record);
            long size = 0;
            var read = Marshaller.GetInstance<RecordMap, Record>(data, ref size);

            // 23 = 4 + 2 + 1 + 8 + 5 + 2 + 1.
            Assert.Equal(23, data.Length);
            Assert.Equal(513, System.BitConverter.ToInt32(data, 0));
            Assert.Equal("Hello", Encoding.ASCII.GetString(data, 15, 5));
            // size receives the bytes the read consumed, matching the written length.
            Assert.Equal(23, size);
            Assert.Equal(513, read.Id);
            Assert.Equal(-2, read.Count);
            Assert.True(read.Flag);
            Assert.Equal(2.5, read.Value);
            Assert.Equal("Hello", read.Name);
            Assert.Equal('A', read.Letter);
            Assert.Equal(7, read.Kind);
        }

        [Fact]
        public void AShorterStringIsPaddedToItsMappedLength()
        {
            // "Hi" is padded to its mapped 5 bytes, so the length stays 23 and Kind still reads
            // from offset 22.
            var data = Marshaller.GetData<RecordMap, Record>(new Record { Name = "Hi", Letter = 'A', Kind = 7 });

            Assert.Equal(23, data.Length);
            Assert.Equal(7, Marshaller.GetInstance<RecordMap, Record>(data).Kind);
        }

        [Fact]
        public void AMapInstanceIsUsedAgainForReadingAndWriting()
        {
            var map = new RecordMap();
            var first = new Record { Id = 1, Name = "First", Kind = 1 };
            var second = new Record { Id = 2, Name = "Other", Kind = 2 };
            long size = 0;

            // The same map reads first and then writes; its output must equal a fresh map's, so
            // nothing from the read may carry over.
            map.DoMapping(Marshaller.GetData<RecordMap, Record>(first), ref size);

            Assert.Equal(Marshaller.GetData<RecordMap, Record>(second), map.DoUnMapping(second));
        }

        [Fact]
        public void FieldsPastTheEndOfTheDataKeepTheirDefaults()
        {
            // Nine bytes cover Id (4), Count (2) and Flag (1); the 2 bytes left are too few for
            // the 8-byte Value, so Value and every later field keep their defaults.
            var data = new byte[] { 9, 0, 0, 0, 1, 0, 1, 0, 0 };
            long size = 0;

            var read = Marshaller.GetInstance<RecordMap, Record>(data, ref size);

            Assert.Equal(9, read.Id);
            Assert.Equal(1, read.Count);
            Assert.True(read.Flag);
            Assert.Equal(0, read.Value);
            Assert.Null(read.Name);
        }
    }
}
