/*
 * Tests PeltaDor's byte and collection helpers: adding and reading integers and floats in both
 * byte orders, 24-bit reads, splitting a string into fixed lengths, BCD conversion, cloning a
 * list, building a DataTable, and a bulk insert on an observable collection. Each test builds its
 * own input, and no state is shared between tests. The private Item class serves both the cloning
 * test and the DataTable test.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using PeltaDor;
using Xunit;
using static PeltaDor.Enums;

namespace Tests
{
    public class ArrayExtensionsTests
    {
        // Big adds the high byte first and Little the low byte first; the readers read native
        // order, little-endian on the machines this runs on, or the reversed bytes with reversed.
        [Theory]
        [InlineData(Endianness.Big, true, new byte[] { 0x01, 0x02 })]
        [InlineData(Endianness.Little, false, new byte[] { 0x02, 0x01 })]
        public void AddAndGet_RoundTripInBothOrders(Endianness order, bool reversed, byte[] uint16Bytes)
        {
            var bytes = new List<byte>();
            // Each add appends its value, so the offsets read below are 0, 2, 4, 8, 12 and 20, and
            // the list ends at 28 bytes.
            bytes.XFAddInt16(-2, order);
            bytes.XFAddUInt16(0x0102, order);
            bytes.XFAddInt32(-3, order);
            bytes.XFAddUInt32(0x01020304, order);
            bytes.XFAddInt64(-4, order);
            bytes.XFAddUInt64(0x0102030405060708, order);
            // The two bytes at offset 2 hold the UInt16 0x0102 exactly as stored, which shows
            // which order the add used.
            Assert.Equal(uint16Bytes, bytes.Skip(2).Take(2));
            Assert.Equal(-2, bytes.XFGetInt16(0, reversed));
            Assert.Equal(0x0102, bytes.XFGetUInt16(2, reversed));
            Assert.Equal(-3, bytes.XFGetInt32(4, reversed));
            Assert.Equal(0x01020304u, bytes.XFGetUInt32(8, reversed));
            Assert.Equal(-4L, bytes.XFGetInt64(12, reversed));
            Assert.Equal(0x0102030405060708ul, bytes.XFGetUInt64(20, reversed));
        }

        [Fact]
        public void AddAndGetSingle_FourBytesInBothOrders()
        {
            var bytes = new List<byte>();
            bytes.XFAddSingle(1.5f, Endianness.Little);
            // With no order given, this value reads back only with reversed set, so the default
            // stores the bytes opposite to Little.
            bytes.XFAddSingle(1.5f);
            Assert.Equal(8, bytes.Count);
            Assert.Equal(1.5f, bytes.XFGetSingle(0));
            Assert.Equal(1.5f, bytes.XFGetSingle(4, true));
        }

        [Fact]
        public void GetInt24_FirstByteLowOrHighWhenReversed()
        {
            var bytes = new byte[] { 0xFF, 0x01, 0x02, 0x03 };
            // From index 1 the bytes are 01 02 03; the first byte is taken as low to give
            // 0x030201, or as high when reversed to give 0x010203. The leading 0xFF checks that
            // the start index is honoured.
            Assert.Equal(0x030201, bytes.XFGetInt24(1));
            Assert.Equal(0x010203, bytes.XFGetInt24(1, true));
        }

        [Fact]
        public void SplitIntoLengths_LeavesShortLastPiece()
        {
            var pieces = "abcdefg".XFSplitIntoLengths(3);
            Assert.Equal(new[] { "abc", "def", "g" }, pieces);
            // Repeating the check enumerates the result a second time and expects the same pieces
            // again.
            Assert.Equal(new[] { "abc", "def", "g" }, pieces);
        }

        [Fact]
        public void Bcd_ConvertsBothWays()
        {
            // BCD 0x45 holds the digits 4 and 5, which gives 45; the reverse packs 45 back into
            // 0x45, and 0x99 becomes 99.
            Assert.Equal(45, ((byte)0x45).XFConvertBCDToByte());
            Assert.Equal(0x45, ((byte)45).XFConvertByteToBCD());
            Assert.Equal(new byte[] { 12, 99 }, new byte[] { 0x12, 0x99 }.XFConverBCDToByteSequence());
        }

        private class Item : ICloneable
        {
            public int? Number { get; set; }
            public string Text { get; set; }
            /// <summary>
            /// Clone copies both properties into a new Item, so a list clone can be checked both by
            /// reference and by value.
            /// </summary>
            public object Clone() => new Item { Number = Number, Text = Text };
        }

        [Fact]
        public void Clone_GivesCopies()
        {
            var source = new List<Item> { new Item { Number = 1, Text = "a" } };
            // Single also asserts that the copy has exactly one element.
            var copy = source.Clone().Single();
            Assert.NotSame(source[0], copy);
            Assert.Equal("a", copy.Text);
        }

        [Fact]
        public void ToDataTable_UnwrapsNullableAndStoresDbNull()
        {
            var table = new[] { new Item { Number = 5, Text = null }, new Item { Number = null, Text = "b" } }.ToDataTable("items");
            Assert.Equal("items", table.TableName);
            // DataTable columns cannot take Nullable types, so int? becomes an int column and null
            // values are stored as DBNull.
            Assert.Equal(typeof(int), table.Columns["Number"].DataType);
            Assert.Equal(5, table.Rows[0]["Number"]);
            Assert.Equal(DBNull.Value, table.Rows[0]["Text"]);
            Assert.Equal(DBNull.Value, table.Rows[1]["Number"]);
        }

        [Fact]
        public void InsertRange_RaisesOneReset()
        {
            var collection = new RangeEnabledObservableCollection<int>();
            var events = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => events.Add(e.Action);
            collection.InsertRange(new[] { 1, 2, 3 });
            // Three inserted items raise one Reset event rather than three Add events.
            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, events);
            Assert.Equal(new[] { 1, 2, 3 }, collection);
        }
    }
}
