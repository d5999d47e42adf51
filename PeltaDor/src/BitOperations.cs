using System;

namespace PeltaDor
{
    /// <summary>
    ///     Содержит расширения для работы с примитивными типами, для работы с битами
    /// </summary>
    /// <returns>
    ///     <c>Boolean</c>
    /// </returns>
    public static class BitOperations
    {
        /// <summary>
        /// Возвращает значение бита из байта
        /// </summary>
        /// <param name="value">Значение байта</param>
        /// <param name="index">индекс бита</param>
        /// <returns></returns>
        public static bool XFGetBitvalue(this byte value, byte index)
        {
            // The bit is counted from the least significant, with index 0 as the lowest bit. For
            // example, 0x04 with index 2 gives true.
            return ((value >> index) & 1) == 1;
        }

        /// <summary>
        /// Возвращает значение бита из 2-ого байта целого числа
        /// </summary>
        /// <param name="value">Значение 2-байта целого чиста</param>
        /// <param name="index">индекс бита</param>
        /// <returns></returns>
        public static bool XFGetBitvalue(this Int16 value, byte index)
        {
            // The short is promoted to int, and a negative value keeps its sign bits when shifted.
            // Index 15 therefore reads the sign bit.
            return ((value >> index) & 1) == 1;
        }
        /// <summary>
        /// Возвращает значение бита из 4-ого байта целого числа
        /// </summary>
        /// <param name="value">Значение 4-байта целого числа</param>
        /// <param name="index">индекс бита</param>
        /// <returns></returns>
        public static bool XFGetBitvalue(this Int32 value, byte index)
        {
            // C# masks the shift count to the low five bits, so index 32 reads bit 0.
            return ((value >> index) & 1) == 1;
        }

        /// <summary>
        /// Возвращает значение бита из 8-ого байта целого числа
        /// </summary>
        /// <param name="value">Значение 8-байта целого числа</param>
        /// <param name="index">индекс бита</param>
        /// <returns></returns>
        public static bool XFGetBitvalue(this Int64 value, byte index)
        {
            // The shift count is masked to six bits, so index 64 reads bit 0.
            return ((value >> index) & 1) == 1;
        }



        /// <summary>
        /// Возвращает значение бита из 2-ого байта целого беззнакового числа
        /// </summary>
        /// <param name="value">Значение 2-байта беззнакового целого числа</param>
        /// <param name="index">индекс бита</param>
        /// <returns></returns>
        public static bool XFGetBitvalue(this UInt16 value, byte index)
        {
            // This reads a bit of the unsigned 16-bit value, with index 0 as the lowest bit.
            return ((value >> index) & 1) == 1;
        }

        /// <summary>
        /// This reads a bit of the unsigned 32-bit value, with index 0 as the lowest bit. The shift
        /// count is masked to five bits.
        /// </summary>
        public static bool XFGetBitvalue(this UInt32 value, byte index)
        {
            return ((value >> index) & 1) == 1;
        }

        /// <summary>
        /// This reads a bit of the unsigned 64-bit value, with index 0 as the lowest bit. The shift
        /// count is masked to six bits.
        /// </summary>
        public static bool XFGetBitvalue(this UInt64 value, byte index)
        {
            return ((value >> index) & 1) == 1;
        }

        
    }
}
