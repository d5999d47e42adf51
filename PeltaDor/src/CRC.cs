using System;
using System.Collections.Generic;
using System.Linq;


namespace PeltaDor {
	/// <summary>
	/// CRC, одна из реализаций
	/// </summary>
	public static class CRC {
		/// <summary>
		/// CRC Для IBM Mode slave
		/// 
		/// Что нужно: 
		/// хост посылает порции байтов, на которые он вичисляет длинну, etc.. и не забывает отнять 2, ибо
		/// после этих данных слдует расчетный CRC
		/// 
		/// устройство получает порцию байтов, вычисляет CRC и проверяет отношение
		/// </summary>
		/// <param name="data">
		/// Массив переданных данных 
		/// </param>
		/// <param name="inStart">
		/// Стартовый индекс для вычисления CRC. Рекомендуется <c>0</c>
		/// </param>
		/// <param name="inEnd">
		/// Индекс, до которого реализуется вычисление. Рекомедуется <c>array.Length</c>
		/// </param>
		/// <returns>
		/// Возвращает <see cref="Byte"/>[]
		/// </returns>
		public static IEnumerable<Byte> XFCRC_IBM(IList<Byte> data, int inStart, int inEnd) {
			// создаем массив байт
			Byte[] crc = new byte[2];
			// This is the Modbus CRC-16 with start value 0xFFFF and reflected polynomial 0xA001.
			// inEnd is exclusive.
			UInt16 wCRC = 0xFFFF; // проинициализированный CRC
			for (int i = inStart; i < inEnd; i++)
			{
				int val;
				// DivRem times 256 plus the remainder rebuilds wCRC unchanged, and + binds tighter
				// than ^. The net effect is wCRC ^= data[i].
				wCRC = (ushort)((Math.DivRem(wCRC, 256, out val) * 256) + val ^ data[i]); // создаем wCRC из 2-ух массивов
				for (int j = 0; j < 8; j++) // далее отбрасываем
				{
					if ((wCRC & 0x1) == 1) {
						wCRC = (UInt16)((wCRC >> 1) ^ 0xA001);
					} else {
						wCRC >>= 1;
					}
				}
			}
			// The low byte comes first, which is the order Modbus RTU sends the CRC on the wire.
			crc[0] = (Byte)(wCRC & 0xFF); // первый элемень массива
			crc[1] = (Byte)((wCRC & 0xFF00) >> 8);
			// второй элемент массива
			return crc;
		}
		
        
		/// <summary>
		///  Вычисляет контрольную сумму протокола СПТ оборудования MC7105
		/// </summary>
		/// <param name="data">Массив, содержащий байты выбранного элемента сообщения</param>
		/// <param name="inStart">Начальный индекс массива для вычисления CRC</param>
		/// <param name="count">Количество элементов, по которым вычисляем CRC</param>
		/// <returns>байт контрольной суммы</returns>
        public static Byte XFCRC_SPT(IList<Byte> data, int inStart, int count)
        {
            // This sums the bytes as ints, so there is no overflow for realistic lengths. An empty
            // range gives 0 and a checksum of 0xFF.
            var total = data.Skip(inStart).Take(count).Aggregate(0, (current, b) => current + b);
			// The checksum is the low byte of the inverted sum. For example, bytes 01 02 sum to 3,
			// giving 0xFC.
			byte crc = (byte)((~total) & 0xFF);
			return crc;
        }
		/// <summary>
        /// Рассчитывает CRC по алгоритму СRС-ССITT.
        /// </summary>
        /// <param name="data">массив байт</param>
        /// <param name="inStart">стартовый индекс для вычисления CRC</param>
        /// <param name="inEnd">конечный индекс для вычисления CRC</param>
        /// <returns>возвращает массив байтов с CRC</returns>
        public static Byte[] XFCRC_CCITT(IList<Byte> data, int inStart, int inEnd)
        {
            int pos;
            // The start value is 0 with polynomial 0x1021 (4129), shifted MSB-first. The int may
            // grow above 16 bits, but only the low 16 bits are output.
            int wCRCin = 0x0000;
            for (pos = inStart; pos < inEnd; pos++)
            {
                wCRCin ^= data[pos] << 8;
                for (int i = 0; i < 8; i++)
                {
                    // 32768 is bit 15, the top bit of the 16-bit register.
                    if ((wCRCin & 32768) != 0)
                    {
                        wCRCin = wCRCin << 1 ^ 4129;
                    }
                    else
                    {
                        wCRCin <<= 1;
                    }
                }
            }
            // The low byte comes first here, the same as in the IBM result.
            return new byte[] { (byte)(wCRCin & 0xFF), (byte)((wCRCin & 0xFF00) >> 8) };
        }

		/// <summary>
		/// Intereference for check any CRC on commands from mc73105 device
		/// </summary>
		/// <param name="data">the data from mc73105 device</param>
		/// <param name="inStart">the start index of the analysed array</param>
		/// <param name="inEnd">the end index of the analysed array</param>
		/// <returns></returns>
		public static bool XFCheckCRC_IBM(this IList<Byte> data, int inStart, int inEnd) {
			// inEnd includes the two received CRC bytes, which are the last two before inEnd.
			if (inStart < 0)
				return false;
			else if ((inEnd < 0))
				return false;
			else if ((inEnd < inStart))
				return false;
			else if (data.Count < 3)
				return false;
			else {
				// The CRC covers inStart up to inEnd - 2 and is compared with the two bytes at
				// inEnd - 2, low byte first.
				IEnumerable<Byte> sourceCrc = CRC.XFCRC_IBM(data, inStart, inEnd - 2);
				//сравниваем контрольные суммы
				IEnumerable<Byte> receivedCRC = data.Skip(inEnd - 2).Take(2);

				// замечательный трюк фрэймворка для сравлнения данных
				return sourceCrc.SequenceEqual(receivedCRC);
			}
		}

		/// <summary>
		/// Интереференс для проверки CRC с определенного начального индекса, до определенного конечного, для устройств MC7105
		/// </summary>
		/// <param name="array">массив, содержащий байты для проверки</param>
		/// <param name="inStart">Начальный индекс массива для вычисления CRC</param>
		/// <param name="count">Количество элементов, по которым вычисляем CRC</param>
		/// <returns>Если <paramref name="array"/> использовал СПТ для вычисления, вернет <c>Ество</c></returns>
		public static bool XfCheckCRC_SPT(this IList<Byte> array, UInt16 inStart, UInt16 count) {
			// The sum is taken over count bytes from inStart.
			IEnumerable<byte> data = array.Skip(inStart).Take(count);
            var crc = (byte)~data.Sum(b => b);
            // The computed checksum is compared with the second-to-last byte of the whole array,
            // not with a byte chosen by inStart or count.
            return array[array.Count - 2] == crc;
		}

	}
}
