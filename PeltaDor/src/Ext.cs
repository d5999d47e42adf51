using System.Collections.Generic;
using PeltaDor;

namespace ExtensionMethods
{
    public static class Ext
    {
        /// <summary>
        /// Appends the CRC16 (IBM) of the whole list, low byte first, as Modbus RTU sends it.
        /// </summary>
        public static void AddCrc16(this List<byte> source)
        {
            source.AddRange(CRC.XFCRC_IBM(source, 0, source.Count));
        }

        /// <summary>
        /// True when the last two bytes are the CRC16 (IBM) of the bytes before them.
        /// </summary>
        public static bool CheckCrc(this IList<byte> source)
        {
            return source.XFCheckCRC_IBM(0, source.Count);
        }

        /// <summary>
        /// The two bytes of the value, high byte first.
        /// </summary>
        public static byte[] ToByteArray(this ushort value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }
    }
}
