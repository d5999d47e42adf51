/*
 * WPF value converters that turn raw device settings into display text for data binding.
 * SchedulerToTextConverter reads an hour bitmask, ByteArrayToStringConverter round-trips byte
 * arrays through lowercase hex text, and ByteArrayToParameterNameConverter lists the parameter
 * types found in a byte array. The converters share no state. WriteParamStruct pairs a parameter
 * type with its raw value bytes and a size.
 */
using MahApps.Metro.Controls;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Data;

namespace EL3100Config
{
    public class SchedulerToTextConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing to uint? accepts a boxed uint or null; any other boxed type throws
            // InvalidCastException.
            var theValues = (uint?)value;
            if (theValues == null)
                return null;

            string val = "";

            // Bit 31 overrides the hour bits, so 0x80000001 still shows "Always online".
            if (((theValues >> 31) & 1) > 0)
            {
                val = "Always online";
                return val;
            }

            // Bits 0 to 23 stand for hours, e.g. 0x105 sets bits 0, 2 and 8 and gives "0,2,8".
            // Bits 24 to 30 are ignored, and 0 yields an empty string.
            for (int i = 0; i < 24; i++)
            {
                if (((theValues >> i) & 1) > 0)
                    val = val + i.ToString() + ",";
            }

            val = val.TrimEnd(new char[] { ',' });

            return val;
        }

        /// <summary>
        /// One-way binding only; edits are never written back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }

    public class ByteArrayToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public string ByteArrayToString(byte[] ba)
        {
            if (ba == null) return null;

            // Each byte becomes two lowercase digits, so {0x0A, 0xFF} gives "0aff".
            var hex = new System.Text.StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var theValues = (byte[])value;
            return ByteArrayToString(theValues);
        }

        static byte[] ConvertHexToBytes(string input)
        {
            var ret = new byte[(input.Length + 1) / 2];

            int index = 0;
            // An odd-length string is read as if it had a leading zero: "abc" gives ret[0]=0x0a,
            // then "bc" gives 0xbc. A non-hex character throws FormatException.
            if (input.Length % 2 == 1)
            {
                ret[0] = (byte)System.Convert.ToUInt32(input[0].ToString(), 16);
                index = 1;
            }

            for (int i = 0; i < input.Length / 2; i++)
            {
                ret[i + index] = (byte)System.Convert.ToUInt32(input.Substring(i * 2 + index, 2), 16);
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var p = value.ToString();

            return ConvertHexToBytes(p);
        }

        #endregion
    }

    public class ByteArrayToParameterNameConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var theValues = (byte[])value;
            if (theValues == null) return null;

            Console.WriteLine("convert val: {0}", BitConverter.ToString(theValues));

            string val = "";

            // Output keeps input order and repeats duplicates; unlisted bytes are dropped.
            foreach (var x in theValues)
            {
                switch (x)
                {
                    case (byte)RHR_TYPE.RHR_FW: val += "FW,"; break;
                    case (byte)RHR_TYPE.RHR_SignalLevel: val += "Signal strength,"; break;
                    case (byte)RHR_TYPE.RHR_IMEI: val += "IMEI,"; break;
                    case (byte)RHR_TYPE.RHR_OPName: val += "Mobile operator,"; break;
                    case (byte)RHR_TYPE.RHR_ICCID: val += "ICCID,"; break;
                    case (byte)RHR_TYPE.RHR_IdentificationString: val += "Custom ID,"; break;
                    default: break;
                }
            }

            val = val.TrimEnd(new char[] { ',' });

            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }

    public class WriteParamStruct
    {
        public RHR_TYPE Parameter { get; set; }
        public byte[] Value { get; set; }
        public byte Size { get; set; }
    }
}
