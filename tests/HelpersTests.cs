/*
 * Tests small helpers: reading bits in several integer types, Unix time conversion, CustomEnum
 * lookup, and reading typed values from a TaskArgument list by name and pipe number. The last test
 * finds a method's Void attribute by method name in an assembly.
 */
using System;
using System.Collections.Generic;
using PeltaDor;
using TaskExtension;
using Xunit;

namespace Tests
{
    public class HelpersTests
    {
        [Fact]
        public void GetBitvalue_CountsFromLowestBit()
        {
            Assert.True(((byte)0x04).XFGetBitvalue(2));
            Assert.False(((byte)0x04).XFGetBitvalue(1));
            // -32768 as a short is 0x8000, so the sign bit is bit 15.
            Assert.True(((short)-32768).XFGetBitvalue(15));
            Assert.True((0x80000000u).XFGetBitvalue(31));
        }

        [Fact]
        public void UnixTimeStamp_CountsSecondsFrom1970()
        {
            // 1,000,000,000 seconds after 1970-01-01 00:00 is 2001-09-09 01:46:40, with no time
            // zone shift expected.
            Assert.Equal(new DateTime(2001, 9, 9, 1, 46, 40), 1000000000u.XFConvertUnixTimeStampToDateTime());
        }

        [Fact]
        public void CustomEnum_GetsByIndexAndFindsValues()
        {
            var values = new CustomEnum<string>("a", "b");
            Assert.Equal("b", values.GetValue(1));
            Assert.True(values.Contains("a"));
            Assert.False(values.Contains("c"));
        }

        /// <summary>
        /// All three entries share one name: the first has no TrNumber, the second has 2, and the
        /// third has 4 but no Value.
        /// </summary>
        private static readonly List<TaskArgument> Args = new List<TaskArgument>
        {
            new TaskArgument { Name = "speed", Value = "9600" },
            new TaskArgument { Name = "speed", Value = "19200", TrNumber = 2 },
            new TaskArgument { Name = "speed", TrNumber = 4 },
        };

        [Fact]
        public void GetValue_ConvertsAndMatchesPipeNumber()
        {
            // Without a number the result is 9600, from the entry that has no TrNumber.
            Assert.Equal(9600, Args.GetValue<int>("speed"));
            Assert.Equal(19200, Args.GetValue<int?>("speed", 2));
            // The entry numbered 4 has no Value, so the nullable target gets null. An unknown name
            // or an unmatched number throws ArgumentException.
            Assert.Null(Args.GetValue<int?>("speed", 4));
            Assert.Throws<ArgumentException>(() => Args.GetValue<int>("mode"));
            Assert.Throws<ArgumentException>(() => Args.GetValue<int>("speed", 3));
        }

        [Void(CommandName = "read")]
        public static void Marked() { }

        [Fact]
        public void GetAttribute_FindsNamedMethodsAttribute()
        {
            var assembly = typeof(HelpersTests).Assembly;
            Assert.Equal("read", assembly.GetAttribute(nameof(Marked)).CommandName);
            // A method that lacks the attribute gives null rather than an exception.
            Assert.Null(assembly.GetAttribute(nameof(GetAttribute_FindsNamedMethodsAttribute)));
        }
    }
}
