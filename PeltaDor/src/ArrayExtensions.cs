namespace PeltaDor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;

    /// <summary>
	/// Description of ArrayExtensions.
	/// </summary>
	public static class ArrayExtensions
    {
        /// <summary>
        /// Добавляет 2 байта в массив, используемый endiannes
        /// </summary>
        /// <param name="source">
        ///     Массив для добавления
        /// </param>
        /// <param name="value">
        ///     Значение
        /// </param>
        /// <param name="endiannes">
        ///     0 - Little
        ///     1 - Big
        /// </param>
        /// <example>
        /// @private static readonly uint[] array = new uint[] { 1,
        ///                                                     2,
        ///                                                     3,
        ///                                                     4 };
        /// 
        /// static void Main(string[] args)
        /// {
        ///     List&lt;byte&gt; lst = new List&lt;byte&gt;{1,2,3,4,5,6,7,8,9,10};
        ///     lst.XFAddInt16(48);
        /// }
        /// </example>
        public static void XFAddInt16(this List<byte> source, short value, Enums.Endianness endiannes = Enums.Endianness.Big)
        {
            // BitConverter writes bytes in the machine's native order, so they are reversed when
            // that order differs from the one asked for. 0x0102 with Big adds 01 02, and with
            // Little adds 02 01.
            source.AddRange((endiannes == Enums.Endianness.Little) == BitConverter.IsLittleEndian ? BitConverter.GetBytes(value) : BitConverter.GetBytes(value).Reverse());
        }

        /// <summary>
        /// Добавляет 4 байта в массив, используемый endiannes
        /// </summary>
        /// <param name="source">
        ///     Массив для добавления
        /// </param>
        /// <param name="value">
        ///     Значение
        /// </param>
        /// <param name="endiannes">
        ///     0 - Little
        ///     1 - Big
        /// </param>
        public static void XFAddInt32(this List<byte> source, int value, Enums.Endianness endiannes = Enums.Endianness.Big)
        {
            // This appends four bytes in the order asked for. The same branch rule as the 16-bit
            // version applies.
            source.AddRange((endiannes == Enums.Endianness.Little) == BitConverter.IsLittleEndian ? BitConverter.GetBytes(value) : BitConverter.GetBytes(value).Reverse());
        }

        /// <summary>
        /// Добавляет 8 байтов в массив, используемый endiannes
        /// </summary>
        /// <param name="source">
        ///     Массив для добавления
        /// </param>
        /// <param name="value">
        ///     Значение
        /// </param>
        /// <param name="endiannes">
        ///     0 - Little
        ///     1 - Big
        /// </param>
        public static void XFAddInt64(this List<byte> source, long value, Enums.Endianness endiannes = Enums.Endianness.Big)
        {
            // This appends eight bytes in the order asked for. The same branch rule as the 16-bit
            // version applies.
            source.AddRange((endiannes == Enums.Endianness.Little) == BitConverter.IsLittleEndian ? BitConverter.GetBytes(value) : BitConverter.GetBytes(value).Reverse());
        }

        /// <summary>
        /// Добавляет 2 байта в массив, используемый endiannes
        /// </summary>
        /// <param name="source">
        ///     Массив для добавления
        /// </param>
        /// <param name="value">
        ///     Значение
        /// </param>
        /// <param name="endiannes">
        ///     0 - Little
        ///     1 - Big
        /// </param>
        public static void XFAddUInt16(this List<byte> source, ushort value, Enums.Endianness endiannes = Enums.Endianness.Big)
        {
            // This appends two bytes of the unsigned value. The order comes from BitConverter's
            // native layout and is reversed when it differs from the one asked for.
            source.AddRange((endiannes == Enums.Endianness.Little) == BitConverter.IsLittleEndian ? BitConverter.GetBytes(value) : BitConverter.GetBytes(value).Reverse());
        }

        /// <summary>
        /// Добавляет 4 байта в массив, используемый endiannes
        /// </summary>
        /// <param name="source">
        ///     Массив для добавления
        /// </param>
        /// <param name="value">
        ///     Значение
        /// </param>
        /// <param name="endiannes">
        ///     0 - Little
        ///     1 - Big
        /// </param>
        public static void XFAddUInt32(this List<byte> source, uint value, Enums.Endianness endiannes = Enums.Endianness.Big)
        {
            // This appends four bytes of the unsigned value. The byte order rule is the same as in
            // the other add methods.
            source.AddRange((endiannes == Enums.Endianness.Little) == BitConverter.IsLittleEndian ? BitConverter.GetBytes(value) : BitConverter.GetBytes(value).Reverse());
        }
        /// <summary>
        /// Добавляет 8 байтов в массив, используемый endiannes
        /// </summary>
        /// <param name="source">
        ///     Массив для добавления
        /// </param>
        /// <param name="value">
        ///     Значение
        /// </param>
        /// <param name="endiannes">
        ///     0 - Little
        ///     1 - Big
        /// </param>
        public static void XFAddUInt64(this List<byte> source, ulong value, Enums.Endianness endiannes = Enums.Endianness.Big)
        {
            // This appends eight bytes of the unsigned value. The byte order rule is the same as
            // in the other add methods.
            source.AddRange((endiannes == Enums.Endianness.Little) == BitConverter.IsLittleEndian ? BitConverter.GetBytes(value) : BitConverter.GetBytes(value).Reverse());
        }

        /// <summary>
        /// Добавляет 4 байта в массив, используемый endiannes
        /// </summary>
        /// <param name="source">
        ///     Массив для добавления
        /// </param>
        /// <param name="value">
        ///     Значение
        /// </param>
        /// <param name="endiannes">
        ///     0 - Little
        ///     1 - Big
        /// </param>
        public static void XFAddSingle(this List<byte> source, float value, Enums.Endianness endiannes = Enums.Endianness.Big)
        {
            // The parameter is a float, so the float overload of GetBytes is chosen and the four
            // bytes of the IEEE single are appended.
            source.AddRange((endiannes == Enums.Endianness.Little) == BitConverter.IsLittleEndian ? BitConverter.GetBytes(value) : BitConverter.GetBytes(value).Reverse());
        }
        /// <summary>
        /// Добавляет массив байтов в массив, размерностью, равной массиву строки
        /// </summary>
        /// <param name="source">
        ///     Массив для добавления
        /// </param>
        /// <param name="value">
        ///     Значение
        /// </param>
        public static void XFAddASCIIString(this List<byte> source, string value)
        {
            // Each character gives one byte, so the list grows by value.Length. A null value
            // throws from GetBytes.
            source.AddRange(System.Text.Encoding.ASCII.GetBytes(value));
        }

        /// <summary>
        /// Добавляет массив байтов в массив, размерностью, равной массиву строки
        /// </summary>
        /// <param name="source">
        ///     Массив для добавления
        /// </param>
        /// <param name="encoding">
        ///     Енкодинг, котоырй используется для перекодирования строки в массив байтов
        /// </param>
        /// <param name="value">
        ///     Значение
        /// </param>
        public static void XFAddString(this List<byte> source, System.Text.Encoding encoding, string value)
        {
            // The number of bytes added depends on the encoding and may differ from the character
            // count.
            source.AddRange(encoding.GetBytes(value));
        }

        /// <summary>
        /// Получает 2 байта, используемый endiannes из массива
        /// </summary>
        /// <param name="source">
        ///     Массив для получнеия
        /// </param>
        /// <param name="startIndex">
        ///     Стартовый индекс массива для получения
        /// </param>
        /// <param name="reversed">
        ///     true - нужно перевернуть выходной массив элементов
        /// </param>
        /// <returns>
        ///     знаковое целое из двух байтов
        /// </returns>
        /// <example>
        /// static void Main(string[] args)
        /// {
        ///     byte[] array = new byte[]{ 0xAA, 0xFF};
        ///     ushort var = array.XFGetUInt16(0);
        /// }
        /// </example>
        public static short XFGetInt16(this IList<byte> source, ushort startIndex, bool reversed = false)
        {
            // With reversed, the two bytes from startIndex are flipped before conversion. Without
            // it, BitConverter reads the whole copied array at startIndex and throws if fewer than
            // two bytes remain. In the reversed path, fewer than two bytes give a short array and
            // ToInt16 throws.
            if (reversed)
                return BitConverter.ToInt16(source.Skip(startIndex).Take(2).Reverse().ToArray(), 0);
            else
                return BitConverter.ToInt16(source.ToArray(), startIndex);
        }
        
        /// <summary>
        /// Получает 4 байта, используемый endiannes из массива
        /// </summary>
        /// <param name="source">
        ///     Массив для получнеия
        /// </param>
        /// <param name="startIndex">
        ///     Стартовый индекс массива для получения
        /// </param>
        /// <param name="reversed">
        ///     true - нужно перевернуть выходной массив элементов
        /// </param>
        /// <returns>
        ///     знаковое целое из четырех байтов
        /// </returns>
        /// <example>
        /// static void Main(string[] args)
        /// {
        ///     byte[] array = new byte[]{ 0xAA, 0xFF};
        ///     ushort var = array.XFGetUInt16(0);
        /// }
        /// </example>
        public static int XFGetInt32(this IList<byte> source, ushort startIndex, bool reversed = false)
        {
            // This is the same rule as the 16-bit reader, but for four bytes.
            if (reversed)
                return BitConverter.ToInt32(source.Skip(startIndex).Take(4).Reverse().ToArray(), 0);
            else
                return BitConverter.ToInt32(source.ToArray(), startIndex);
        }
        /// <summary>
        /// Получает 8 байт, используемый endiannes из массива
        /// </summary>
        /// <param name="source">
        ///     Массив для получнеия
        /// </param>
        /// <param name="startIndex">
        ///     Стартовый индекс массива для получения
        /// </param>
        /// <param name="reversed">
        ///     true - нужно перевернуть выходной массив элементов
        /// </param>
        /// <returns>
        ///     знаковое целое из восьми байтов
        /// </returns>
        /// <example>
        /// static void Main(string[] args)
        /// {
        ///     byte[] array = new byte[]{ 0xAA, 0xFF};
        ///     ushort var = array.XFGetUInt16(0);
        /// }
        /// </example>
        public static long XFGetInt64(this IList<byte> source, ushort startIndex, bool reversed = false)
        {
            // This is the same rule as the 16-bit reader, but for eight bytes.
            if (reversed)
                return BitConverter.ToInt64(source.Skip(startIndex).Take(8).Reverse().ToArray(), 0);
            else
                return BitConverter.ToInt64(source.ToArray(), startIndex);
        }

        /// <summary>
        /// Получает 2 байта, используемый endiannes из массива
        /// </summary>
        /// <param name="source">
        ///     Массив для получнеия
        /// </param>
        /// <param name="startIndex">
        ///     Стартовый индекс массива для получения
        /// </param>
        /// <param name="reversed">
        ///     true - нужно перевернуть выходной массив элементов
        /// </param>
        /// <returns>
        ///     беззнаковое целое из двух байтов
        /// </returns>
        /// <example>
        /// static void Main(string[] args)
        /// {
        ///     byte[] array = new byte[]{ 0xAA, 0xFF};
        ///     ushort var = array.XFGetUInt16(0);
        /// }
        /// </example>
        public static ushort XFGetUInt16(this IList<byte> source, ushort startIndex, bool reversed = false)
        {
            // With reversed, two bytes are taken from startIndex and flipped. Otherwise the value
            // is read in native order from the copied array.
            if (reversed)
                return BitConverter.ToUInt16(source.Skip(startIndex).Take(2).Reverse().ToArray(), 0);
            else
                return BitConverter.ToUInt16(source.ToArray(), startIndex);
        }

        /// <summary>
        /// Получает 4 байта, используемый endiannes из массива
        /// </summary>
        /// <param name="source">
        ///     Массив для получнеия
        /// </param>
        /// <param name="startIndex">
        ///     Стартовый индекс массива для получения
        /// </param>
        /// <param name="reversed">
        ///     true - нужно перевернуть выходной массив элементов
        /// </param>
        /// <returns>
        ///     беззнаковое целое из четырех байтов
        /// </returns>
        /// <example>
        /// static void Main(string[] args)
        /// {
        ///     byte[] array = new byte[]{ 0xAA, 0xFF};
        ///     ushort var = array.XFGetUInt16(0);
        /// }
        /// </example>
        public static uint XFGetUInt32(this IList<byte> source, ushort startIndex, bool reversed = false)
        {
            // With reversed, four bytes are taken from startIndex and flipped. Otherwise the value
            // is read in native order.
            if (reversed)
                return BitConverter.ToUInt32(source.Skip(startIndex).Take(4).Reverse().ToArray(), 0);
            else
                return BitConverter.ToUInt32(source.ToArray(), startIndex);
        }

        /// <summary>
        /// Получает 8 байт, используемый endiannes из массива
        /// </summary>
        /// <param name="source">
        ///     Массив для получнеия
        /// </param>
        /// <param name="startIndex">
        ///     Стартовый индекс массива для получения
        /// </param>
        /// <param name="reversed">
        ///     true - нужно перевернуть выходной массив элементов
        /// </param>
        /// <returns>
        ///     беззнаковое целое из восьми байтов
        /// </returns>
        /// <example>
        /// static void Main(string[] args)
        /// {
        ///     byte[] array = new byte[]{ 0xAA, 0xFF};
        ///     ushort var = array.XFGetUInt16(0);
        /// }
        /// </example>
        public static ulong XFGetUInt64(this IList<byte> source, ushort startIndex, bool reversed = false)
        {
            // With reversed, eight bytes are taken from startIndex and flipped. Otherwise the
            // value is read in native order.
            if (reversed)
                return BitConverter.ToUInt64(source.Skip(startIndex).Take(8).Reverse().ToArray(), 0);
            else
                return BitConverter.ToUInt64(source.ToArray(), startIndex);
        }

        /// <summary>
        /// Получает 4 байта, используемый endiannes из массива
        /// </summary>
        /// <param name="source">
        ///     Массив для получнеия
        /// </param>
        /// <param name="startIndex">
        ///     Стартовый индекс массива для получения
        /// </param>
        /// <param name="reversed">
        ///     true - нужно перевернуть выходной массив элементов
        /// </param>
        /// <returns>
        ///     число с плавающей точкой из четырех байтов
        /// </returns>
        /// <example>
        /// static void Main(string[] args)
        /// {
        ///     byte[] array = new byte[]{ 0xAA, 0xFF};
        ///     ushort var = array.XFGetUInt16(0);
        /// }
        /// </example>
        public static float XFGetSingle(this IList<byte> source, ushort startIndex, bool reversed = false)
        {
            // Four bytes are read as an IEEE single. The reversed flag flips them the same way as
            // in the integer readers.
            if (reversed)
                return BitConverter.ToSingle(source.Skip(startIndex).Take(4).Reverse().ToArray(), 0);
            else
                return BitConverter.ToSingle(source.ToArray(), startIndex);
        }

        /// <summary>
        /// Возвращает int24 из массива байтов, с учетом endiannes
        /// (беззнаковое значение из трех байтов)
        /// </summary>
        /// <param name="source">
        ///     Исходновния массив, из которого нужно выскнуть данные
        /// </param>
        /// <param name="startIndex">
        ///     Стартовый индекс массива
        /// </param>
        /// <param name="reversed">
        ///     true - с учетом перевернутого массива
        /// </param>
        public static int XFGetInt24(this IList<byte> source, ushort startIndex, bool reversed = false)
        {
            // This is assembled arithmetically, so it does not depend on machine order. Without
            // reversed, the first byte is least significant; reversed makes the first byte most
            // significant. For example, 01 02 03 gives 0x030201 normally and 0x010203 reversed.
            // The result is 0 to 16777215 and is never negative.
            if (reversed)
                return source[startIndex + 2] + (source[startIndex + 1] * 256) + (source[startIndex] * 65536);
            else
                return source[startIndex] + (source[startIndex + 1] * 256) + (source[startIndex + 2] * 65536);
        }
        /// <summary>
        /// Разбивает строку на массив строк, длинной в characterCount
        /// </summary>
        /// <param name="input">
        ///     Входная строка
        /// </param>
        /// <param name="characterCount">
        ///     Размер строки на выходе
        /// </param>
        /// <returns>
        ///     Массив строк, нарезанный, по длинне characterCount
        /// </returns>
        public static IEnumerable<String> XFSplitIntoLengths(this string input, int characterCount)
        {
            // Select numbers the characters 0, 1, 2 and so on, afresh on each enumeration.
			// Group key index / characterCount puts consecutive characters in the same chunk.
			// "abcdefg" with count 3 gives "abc", "def", "g". A characterCount of zero throws
			// DivideByZeroException when enumerated.
			return from b in input.Select((c, index) => new { c, index })
			       group b.c by b.index / characterCount into g
			       select new string(g.ToArray());
        }
        /// <summary>
        /// Возвращает BCD
        /// </summary>
        /// <param name="val">
        ///     значение
        /// </param>
        public static byte XFConvertBCDToByte(this byte val)
        {
            // The high nibble is the tens and the low nibble is the units, so 0x45 becomes 45.
            // Nibbles above 9 are not rejected.
            return (byte)(((val >> 4) * 10) + (val & 15));
        }

        /// <summary>
        /// Возвращает еогициальное значение из BCD
        /// </summary>
        /// <param name="value">
        ///     BCD значение
        /// </param>
        public static byte XFConvertByteToBCD(this byte value)
        {
            // This is the inverse of the BCD decoder, so 45 becomes 0x45. Values of 100 and above
            // overflow the tens nibble and are truncated by the byte cast.
            return (byte)(((value / 10) << 4) + (value % 10));
        }

        /// <summary>
        /// Converts TC57 and other BCD values into byte array
        /// </summary>
        /// <param name="bcdSequence">
        /// A bcd byte array sequence
        /// </param>
        /// <returns>
        /// A byte array
        /// </returns>
        public static IEnumerable<byte> XFConverBCDToByteSequence(this IList<byte> bcdSequence)
        {
            // This is a lazy sequence decoded per byte, so it is evaluated on enumeration.
            return bcdSequence.Select(XFConvertBCDToByte);
        }


        /// <summary>
        /// Клонирует объект, реализуемый ICloneable, а именно содержит метод Clone
        /// </summary>
        /// <param name="listToClone">
        /// </param>
        public static IEnumerable<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
        {
            // Each element is cloned through ICloneable, and ToList materializes the copies
            // immediately.
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// Convert to not empty DataTable
        /// </summary>
        /// <param name="list">
        /// Данные типа T
        /// </param>
        /// <param name="tableName">the name of the <see cref="T:System.Data.DataTable" />, required if T is a String</param>
        /// <typeparam name="T">anytype</typeparam>
        /// <returns>DataTable</returns>
        public static DataTable ToDataTable<T>(this IEnumerable<T> list, string tableName) where T : class
        {
            // The columns come from the public properties of T, not of each item's runtime type.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();
            for (int i = 0; i < properties.Count; i++) {
                PropertyDescriptor propertyDescriptor = properties[i];
                // Nullable property types are unwrapped because DataColumn does not accept
                // Nullable<T>. Null values are then stored as DBNull.
                table.Columns.Add(propertyDescriptor.Name, Nullable.GetUnderlyingType(propertyDescriptor.PropertyType) ??
                                                           propertyDescriptor.PropertyType);
            }
            // One buffer is reused for every row. This works because Rows.Add copies the values
            // into the row.
            object[] values = new object[properties.Count];
            foreach (T item in list) {
                for (int i = 0; i < values.Length; i++) {
                    // Null property values become DBNull so they fit the column types.
                    values[i] = properties[i].GetValue(item) ?? DBNull.Value;
                }
                // An empty list yields a table with columns and no rows.
                table.Rows.Add(values);
            }
            table.TableName = tableName;
            return table;
        }
    }

    /// <summary>
    ///     ObservableCollection с поддержкой пакетного добавления
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RangeEnabledObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        ///     Добавить диапозон значений
        /// </summary>
        /// <param name="items"></param>
        /// <remarks>
        ///     автоматически вызывает <see cref="ObservableCollection{T}.CollectionChanged" />
        /// </remarks>
        public void InsertRange(IEnumerable<T> items)
        {
            // This throws if a CollectionChanged handler is modifying the collection, just as the
            // built-in Add does.
            CheckReentrancy();
            // Adding to Items bypasses the per-item notifications. The only notifications are the
            // Count and indexer changes and the single Reset below.
            foreach (var item in items)
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // Reset tells listeners to reread the whole collection, so they do not get one event
            // per item.
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.
                Reset));
        }
    }
    /// <summary>
    /// Extension class for BackgroundWorker
    /// </summary>
    class BackgroundWorkerExt
    {
        public BackgroundWorkerExt()
        {}
    }
}
