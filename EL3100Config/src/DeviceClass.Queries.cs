/*
 * Builds the byte frames sent to the device and exchanges them over a network client or serial
 * port. Every builder except ConstructTransparentQuery starts with mode, a second byte (a count, a
 * length or a fixed value) and the connection byte, and every builder ends by calling AddCrc16 on
 * the finished list. ExecRequest writes a finished frame, polls for the reply and accepts it only
 * when its length and CheckCrc agree, retrying on timeout. The write builders consult LockedParams
 * and fwVerIntRepr to decide which parameters carry an 8-byte key. This part of the class also
 * holds default connection settings and nested records for tasks, archive entries and parameter
 * writes.
 */
using ExtensionMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using PeltaDor;
using static PeltaDor.Enums;

namespace EL3100Config
{
    public partial class DeviceClass : INotifyPropertyChanged
    {
        #region Parameters
        public int APNLength { get; set; } = 25;
        public int LoginLength { get; set; } = 20;
        public int PasswordLength { get; set; } = 20;

        /// <summary>
        /// Baud and frame settings are one-byte codes stored as given; nothing in this file
        /// interprets them, so any byte value is accepted.
        /// </summary>
        public byte Socket1Baud { get; set; } = 0x7;
        public byte Socket2Baud { get; set; } = 0x7;
        public byte Socket3Baud { get; set; } = 0x7;
        public byte ServerBaud { get; set; } = 0x7;
        public byte ServerBaud2 { get; set; } = 0x7;

        public byte Socket1FrameParameters { get; set; } = 0x03;
        public byte Socket2FrameParameters { get; set; } = 0x03;
        public byte Socket3FrameParameters { get; set; } = 0x03;
        public byte ServerFrameParameters { get; set; } = 0x03;
        public byte ServerFrameParameters2 { get; set; } = 0x03;

        public byte LockCode { get; set; } = 0x0;

        public byte Socket2Protocol { get; set; } = 0x68;
        public byte Socket3Protocol { get; set; } = 0x68;
        public byte SocketEventProtocol { get; set; } = 0x68;
        public byte Socket1Enabled { get; set; } = 0x01;

        public ushort Socket1UARTTimeout { get; set; } = 250;
        public ushort Socket2UARTTimeout { get; set; } = 250;
        public ushort Socket3UARTTimeout { get; set; } = 250;
        public ushort ServerUARTTimeout { get; set; } = 250;
        public ushort ServerUARTTimeout2 { get; set; } = 250;

        /// <summary>
        /// Scheduler masks default to all 32 bits set.
        /// </summary>
        public uint Socket1SchedulerMask { get; set; } = 0xFFFFFFFF;
        public uint Socket2SchedulerMask { get; set; } = 0xFFFFFFFF;
        public uint Socket3SchedulerMask { get; set; } = 0xFFFFFFFF;
        public uint SocketEventSchedulerMask { get; set; } = 0xFFFFFFFF;

        public uint USARTTimeout { get; set; } = 0xFFFFFFFF;

        /// <summary>
        /// Address lists are tab-separated host:port entries; each socket default holds three
        /// entries and each server default holds one.
        /// </summary>
        public string Socket1AddressList { get; set; } = "203.0.113.4:2975\t203.0.113.4:21266\t203.0.113.4:2975";
        public string Socket2AddressList { get; set; } = "0.0.0.0:0\t0.0.0.0:0\t0.0.0.0:0";
        public string Socket3AddressList { get; set; } = "0.0.0.0:0\t0.0.0.0:0\t0.0.0.0:0";
        public string SocketEventAddressList { get; set; } = "0.0.0.0:0\t0.0.0.0:0\t0.0.0.0:0";
        public string ServerAddressList { get; set; } = "0.0.0.0:30232";
        public string ServerAddressList2 { get; set; } = "0.0.0.0:30485";

        #endregion

        #region Structures
        public class ArchiveData
        {
            public ushort Number { get; set; }
            public ushort DeviceId { get; set; }
            public DateTime Date { get; set; }
            public String ValueMask { get; set; }
        }

        /// <summary>
        /// Task record that ToArray packs into a fixed 46-byte layout.
        /// </summary>
        public class TaskStruct
        {
            public byte DeviceId { get; set; }
            public byte DataType { get; set; }
            public byte K { get; set; }
            public Boolean Enable { get; set; }
            public byte RequestLength { get; set; }
            public byte[] Request { get; set; }
            public byte ResponseLength { get; set; }
            public byte ValueSize { get; set; }
            public byte ValueOffset { get; set; }
            public byte ValueType { get; set; }
            public byte UOM { get; set; }
            public ushort Period { get; set; }
            public byte InterfaceCode { get; set; }
            public byte SpeedCode { get; set; }
            public byte FormatCode { get; set; }
            public byte ArchiveMethod { get; set; }
            public byte ReportMethod { get; set; }

            public Byte[] ToArray()
            {
                var result = new List<Byte>();
                result.Add(DeviceId);
                // DataType fills the low nibble and K the high one, so DataType must stay below 16
                // or its bits mix with K; e.g. DataType 2 and K 3 give 0x32.
                result.Add((byte)(DataType | K << 4));
                result.Add((byte)(Enable ? 1 : 0));
                result.Add(RequestLength);
                // Request is copied into a zero-padded 32-byte field: a null Request throws, and
                // one longer than 32 bytes makes CopyTo throw ArgumentException. RequestLength is
                // sent as set and is not derived from Request.
                var request = new Byte[32];
                Request.CopyTo(request, 0);
                result.AddRange(request);
                result.Add(ResponseLength);
                result.Add(ValueSize);
                result.Add(ValueOffset);
                result.Add((byte)(ValueType | UOM << 4));
                // Period takes two bytes, low byte first per the Endianness.Little argument;
                // ValueType and UOM above share one byte in the same nibble packing as DataType
                // and K.
                result.XFAddUInt16(Period, Endianness.Little);
                result.Add(InterfaceCode);
                result.Add(SpeedCode);
                result.Add(FormatCode);
                // ArchiveMethod lands at bit 1 and ReportMethod from bit 2, with bit 0 left clear;
                // e.g. both set to 1 give 0x06. An ArchiveMethod above 1 overlaps ReportMethod's
                // bits.
                result.Add((byte)(ArchiveMethod << 1 | ReportMethod << 2));
                // Length: 4 leading bytes, 32 request bytes, 4 value-description bytes, 2 period
                // bytes and 4 trailing bytes, 46 in all.
                return result.ToArray();
            }
        }

        /// <summary>
        /// One parameter write: Size is sent as the length field while Value is appended in full,
        /// so the builders rely on the caller keeping Size equal to Value's length.
        /// </summary>
        public class WriteParamStruct
        {
            public RHR_TYPE Parameter { get; set; }
            public Byte[] Value { get; set; }
            public UInt16 Size { get; set; }
        }
        #endregion

        #region Query constructing functions

        /// <summary>
        /// Pass-through frame: a fixed three-byte prefix, the port interface, speed and mode bytes,
        /// the data length as two little-endian bytes, then the data and the CRC; e.g. 5 data bytes
        /// give length bytes 05 00.
        /// </summary>
        private IEnumerable<Byte> ConstructTransparentQuery(Byte portInterface, Byte speed, Byte mode, Byte[] data)
        {
            var result = new List<byte>() { 0x0A, 0x00, 0x00 };
            result.Add(portInterface);
            result.Add(speed);
            result.Add(mode);
            result.XFAddUInt16((UInt16)data.Length, Endianness.Little);
            result.AddRange(data);
            result.AddCrc16();
            return result.ToArray();
        }

        /// <summary>
        /// Parameter-write frame: mode, count, connection, then per parameter its id byte, a length
        /// field and the value. Mode 0x06 becomes 7 once fwVerIntRepr reaches 66419; in mode 7 the
        /// length field is two bytes in reversed BitConverter order (high byte first on a
        /// little-endian host), otherwise it is one byte holding only the low byte of the size.
        /// </summary>
        public Byte[] ConstructWrite1103Query(Byte mode, Byte connection, String key, params WriteParamStruct[] parameters)
        {
            Console.WriteLine("bt");
            if (fwVerIntRepr >= 66419 && mode == 0x06) mode = 7;
            // The count byte is set after the loop to the number of parameters actually sent,
            // since a locked parameter is skipped for an unparsable key.
            var result = new List<Byte>() { mode, (Byte)parameters.Length, connection };
            int skipped = 0;
            foreach (var param in parameters)
            {
                // With fwVerIntRepr at least 66419, a locked parameter carries the key as 8
                // BitConverter bytes before its value, and its length field counts those 8 bytes;
                // e.g. Size 4 in mode 7 gives length bytes 00 0C. A null or unparsable key drops
                // only the locked parameters, and the others are still sent.
                if (LockedParams.Contains(param.Parameter) && fwVerIntRepr >= 66419)
                {
                    UInt64 KEY = 0;
                    if(!UInt64.TryParse(key, out KEY)) { skipped++; continue; }
                    var keyBytes = BitConverter.GetBytes(KEY);
                    result.Add((Byte)param.Parameter);
                    if (mode != 7) result.Add((Byte)(param.Size + 8));
                    else result.AddRange(BitConverter.GetBytes((UInt16)(param.Size + 8)).Reverse());
                    result.AddRange(keyBytes);
                    result.AddRange(param.Value);
                }
                else 
                {
                    result.Add((Byte)param.Parameter);
                    if (mode != 7) result.Add((Byte)param.Size);
                    else result.AddRange(BitConverter.GetBytes(param.Size).Reverse());
                    result.AddRange(param.Value);
                }
            }
            // If every parameter is skipped the count becomes 0 and the frame still goes out with
            // only the three header bytes and the CRC.
            result[1] = (Byte)(parameters.Length - skipped);
            result.AddCrc16();
            Console.WriteLine(">>>{0}", BitConverter.ToString(result.ToArray()));
            return result.ToArray();
        }

        /// <summary>
        /// Same layout as ConstructWrite1103Query, but mode is passed through unchanged and the
        /// length field always takes the two-byte reversed form, whatever the mode.
        /// </summary>
        public Byte[] ConstructWrite1103QueryX7(Byte mode, Byte connection, String key, params WriteParamStruct[] parameters)
        {
            Console.WriteLine("bt");
            var result = new List<Byte>() { mode, (Byte)parameters.Length, connection };
            int skipped = 0;
            foreach (var p in parameters) {

                if (LockedParams.Contains(p.Parameter) && fwVerIntRepr >= 66419)
                {
                    UInt64 KEY = 0;
                    if (!UInt64.TryParse(key, out KEY)) { skipped++; continue; }
                    var keyBytes = BitConverter.GetBytes(KEY);
                    result.Add((Byte)p.Parameter);
                    result.AddRange(BitConverter.GetBytes((UInt16)(p.Size + 8)).Reverse());
                    result.AddRange(keyBytes);
                    result.AddRange(p.Value);
                }
                else
                {
                    result.Add((Byte)p.Parameter);
                    result.AddRange(BitConverter.GetBytes(p.Size).Reverse());
                    result.AddRange(p.Value);
                }
            }
            result[1] = (Byte)(parameters.Length - skipped);
            result.AddCrc16();
            Console.WriteLine(">>>{0}", BitConverter.ToString(result.ToArray()));
            return result.ToArray();
        }

        /// <summary>
        /// Requested parameter ids follow the header one byte each; e.g. RHR_FW and RHR_IMEI give
        /// 02 0A. An empty call sends only mode, 0, connection and the CRC.
        /// </summary>
        private Byte[] ConstructRead1103Query(Byte mode, Byte connection, params RHR_TYPE[] parameters)
        {
            Console.WriteLine("bt");
            var result = new List<Byte>() { mode, (Byte)parameters.Length, connection };
            result.AddRange(parameters.Select(a => (Byte)a));
            result.AddCrc16();
            Console.WriteLine(">>>{0}", BitConverter.ToString(result.ToArray()));
            return result.ToArray();
        }

        /// <summary>
        /// The second header byte is fixed at 0x00 instead of a count, and the query bytes follow
        /// as given.
        /// </summary>
        private Byte[] ConstructATQuery(Byte mode, Byte connection, Byte[] query)
        {
            Console.WriteLine("bt");
            var result = new List<Byte>() { mode, 0x00, connection };
            result.AddRange(query);
            result.AddCrc16();
            Console.WriteLine(">>>{0}", BitConverter.ToString(result.ToArray()));
            return result.ToArray();
        }

        /// <summary>
        /// The second byte carries the key length, and a constant 0x03 byte comes before the key
        /// bytes.
        /// </summary>
        private Byte[] ConstructUnlock1103Query(Byte mode, Byte connection, Byte[] key)
        {
            Console.WriteLine("bt");
            var result = new List<Byte>() { mode, (Byte)key.Length, connection, 0x03 };
            result.AddRange(key);
            result.AddCrc16();
            Console.WriteLine(">>>{0}", BitConverter.ToString(result.ToArray()));
            return result.ToArray();
        }

        /// <summary>
        /// Offset and count each go as two little-endian bytes after a fixed 0x04 second byte; e.g.
        /// offset 1024 and count 16 give 00 04 10 00.
        /// </summary>
        private Byte[] ConstructArchiveReadQuery(Byte mode, Byte connection, UInt16 offset, UInt16 count )
        {
            Console.WriteLine("bt");
            var result = new List<Byte>() { mode, 0x04, connection };
            result.XFAddUInt16(offset, Endianness.Little);
            result.XFAddUInt16(count, Endianness.Little); 
            result.AddCrc16();
            Console.WriteLine(">>>{0}", BitConverter.ToString(result.ToArray()));
            return result.ToArray();
        }

        /// <summary>
        /// The file name goes into a zero-padded 32-byte ASCII field (non-ASCII characters become
        /// '?', and a name over 32 bytes makes CopyTo throw), followed by the offset as four
        /// little-endian bytes and the count as two.
        /// </summary>
        private byte[] ConstructReadFileQuery(byte mode, byte connection, string fileName, uint offset, ushort count)
        {
            Console.WriteLine("bt");
            var file = new Byte[32];
            Encoding.ASCII.GetBytes(fileName).CopyTo(file, 0);
            var result = new List<Byte>() { mode, 0x04, connection, 0x00 };
            result.AddRange(file);
            result.XFAddUInt32(offset, Endianness.Little);
            result.XFAddUInt16(count, Endianness.Little);
            result.AddCrc16();
            Console.WriteLine(">>>{0}", BitConverter.ToString(result.ToArray()));
            return result.ToArray();
        }

        /// <summary>
        /// Only the 32-byte pattern field follows the header; the bytes are identical to those of
        /// ConstructDeleteFileListQuery, so the caller's mode alone tells the two requests apart.
        /// </summary>
        private byte[] ConstructReadFileListQuery(byte mode, byte connection, string pattern)
        {
            Console.WriteLine("bt");
            var file = new Byte[32];
            Encoding.ASCII.GetBytes(pattern).CopyTo(file, 0);
            var result = new List<Byte>() { mode, 0x04, connection, 0x00 };
            result.AddRange(file);
            result.AddCrc16();
            Console.WriteLine(">>>{0}", BitConverter.ToString(result.ToArray()));
            return result.ToArray();
        }

        private byte[] ConstructDeleteFileListQuery(byte mode, byte connection, string pattern)
        {
            Console.WriteLine("bt");
            var file = new Byte[32];
            Encoding.ASCII.GetBytes(pattern).CopyTo(file, 0);
            var result = new List<Byte>() { mode, 0x04, connection, 0x00 };
            result.AddRange(file);
            result.AddCrc16();
            Console.WriteLine(">>>{0}", BitConverter.ToString(result.ToArray()));
            return result.ToArray();
        }

        /// <summary>
        /// Same header and name field as ConstructReadFileQuery, with data appended; count is sent
        /// as passed and is not taken from data.Length.
        /// </summary>
        private byte[] ConstructWriteFileQuery(byte mode, byte connection, string fileName, uint offset, ushort count, byte[] data)
        {
            Console.WriteLine("bt");
            var file = new Byte[32];
            Encoding.ASCII.GetBytes(fileName).CopyTo(file, 0);
            var result = new List<Byte>() { mode, 0x04, connection, 0x00 };
            result.AddRange(file);
            result.XFAddUInt32(offset, Endianness.Little);
            result.XFAddUInt16(count, Endianness.Little);
            result.AddRange(data);
            result.AddCrc16();
            Console.WriteLine(">>>{0}", BitConverter.ToString(result.ToArray()));
            return result.ToArray();
        }

        /// <summary>
        /// The task index fills the fourth header byte and data is appended unchanged.
        /// </summary>
        private Byte[] ConstructArchiveWriteTaskQuery(Byte mode, Byte connection, byte index, Byte[] data)
        {
            Console.WriteLine("bt");
            var result = new List<Byte>() { mode, 0x04, connection, index };
            result.AddRange(data);
            result.AddCrc16();
            Console.WriteLine(">>>{0}", BitConverter.ToString(result.ToArray()));
            return result.ToArray();
        }
        #endregion

        #region Query executing functions

        /// <summary>
        /// Evaluated as each DeviceClass is constructed, so Application.Current must be set then; a
        /// main window of another type makes the cast throw.
        /// </summary>
        private MainWindow Window = (MainWindow)System.Windows.Application.Current.MainWindow;

        /// <summary>
        /// Executes query.
        /// </summary>
        /// <param name="query">Byte[] query</param>
        /// <param name="respLength">Expected response length (may vary when executing custom AT queries)</param>
        /// <param name="rCnt">Retry count</param>
        /// <param name="response">Retrieved response</param>
        /// <param name="show">Show output in console stdout</param>
        private Boolean ExecRequest(byte[] query, ushort respLength, out byte[] response, byte rCnt = 5, bool show = false, bool isFwUpdate = false, bool useStrongSizeCheck = true)
        {
            var r = 0;
            // An empty query means listen only: one attempt, nothing written, and respList is not
            // cleared.
            if (query.Length == 0) rCnt = 1; 
            var respList = new List<byte>();
            var buffer = new Byte[2048];
            // Each attempt polls 600 times with 10 ms sleeps, about 6 s, so the default 5 attempts
            // wait up to about 30 s; an rCnt of 0 returns false at once.
            while (r < rCnt)
            {
                if (query.Length != 0)
                {
                    respList.Clear();
                    Console.WriteLine(">>>{0}", BitConverter.ToString(query.ToArray()));
                    if (Client != null) Client.GetStream().Write(query, 0, query.Length);
                    else SerialPort.Write(query, 0, query.Length);
                }
                var t = 0;
                while (t < 600)
                {
                    Thread.Sleep(10);
                    Console.Write('.');
                    if ((Client != null ? Client.Available : SerialPort.BytesToRead) > 0)
                    {
                        // Bytes accumulate across polls within one attempt, up to 2048 per read;
                        // Client is used whenever it is set, SerialPort otherwise.
                        var cnt = Client != null ? Client.GetStream().Read(buffer, 0, 2048) : SerialPort.Read(buffer, 0, 2048);
                        respList.AddRange(buffer.Take(cnt));
                        Console.WriteLine("{1}<{0}", BitConverter.ToString(respList.ToArray()), respList.Count);
                    }
                    // The strong check needs exactly respLength bytes and a passing CheckCrc, so
                    // once more bytes arrive no match is possible and the attempt runs out its
                    // polls. The loose check accepts respLength or more and returns everything
                    // received.
                    if (respList.Count > 3)
                    {
                        if (useStrongSizeCheck == true)
                        {
                            if (respList.Count == respLength && respList.CheckCrc())
                            {
                                // During a firmware update, a checked reply that does not start
                                // with 0xF2 ends this attempt early, so the query is sent again on
                                // the next one.
                                if (isFwUpdate && respList[0] != 0xF2) 
                                {
                                    break;
                                }
                                response = respList.ToArray();
                                return true;
                            }
                        }
                        else
                        {
                            if (respList.Count >= respLength && respList.CheckCrc())
                            {
                                if (isFwUpdate && respList[0] != 0xF2)
                                {
                                    break;
                                }
                                response = respList.ToArray();
                                return true;
                            }
                        }
                    }
                    t++;
                }
                r++;
            }
            // Logs only the bytes gathered in the last attempt; the caller gets null either way.
            if (show)
            {
                
                Console.WriteLine(BitConverter.ToString(respList.ToArray()));
            }
            response = null;
            return false;
        }
        #endregion

        #region Request parameters
        private string _imei = "n/a";
        public string FW { get; set; } = "n/a";
        public string ICCID { get; set; } = "n/a";
        public string OpName { get; set; } = "n/a";
        public int SignalLevel { get; set; } = -113;
        #endregion

        #region Service methods
        private UInt16 archiveReadStep = 0x0400; // 1024
        #endregion

        /// <summary>
        /// Parameters that the write builders prefix with the 8-byte key when fwVerIntRepr is at
        /// least 66419.
        /// </summary>
        private RHR_TYPE[] LockedParams = new RHR_TYPE[]
        {
                RHR_TYPE.RHR_DevType,
                RHR_TYPE.RHR_Mode,
                RHR_TYPE.RHR_AuthParams,
                RHR_TYPE.RHR_ConnectionStructs,
                RHR_TYPE.RHR_ShedulerParams,
                RHR_TYPE.RHR_TransparentParams,
                RHR_TYPE.RHR_ConnectionEnabled,
                RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                RHR_TYPE.RHR_Identification,
                RHR_TYPE.RHR_IdentificationString,
                RHR_TYPE.RHR_SMSCenterNumber,
                RHR_TYPE.RHR_GPRSClass
        };
    }
}
