/*
 * Models one controller for the configuration UI. Its state sits in plain properties that raise no
 * change events themselves, so each change is announced by passing the property name to SetField,
 * which raises PropertyChanged. ConstructSocket resets the identity and status fields and opens
 * Client. The request methods build a byte packet with a Construct…Query helper, send it through
 * ExecRequest with an expected reply length, and decode fixed offsets of the reply into tasks,
 * archive records, file entries or a pass/fail result. Long jobs report through CurrentAction,
 * ReadArchiveProgress and UpdateProgress, which they set and announce as they go.
 */
using ExtensionMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PeltaDor;
using static PeltaDor.Enums;
using System.IO.Ports;
using System.Net.Sockets;
using System.Collections;

namespace EL3100Config
{
    public partial class DeviceClass : INotifyPropertyChanged
    {
        public SerialPort SerialPort { get; set; }
        public int? Model { get; set; }
        public bool DemoMode { get; set; }
        /// <summary>
        /// Set by ConstructSocket: a connected TcpClient on success, null when the address cannot
        /// be parsed or the connection fails.
        /// </summary>
        public TcpClient Client;
        public void Init() { }

        /// <summary>
        /// Returns every character of IMEI except the last eight. A 15-character IMEI gives the
        /// first 7 here and the last 8 from IMEIHigh. A non-null IMEI shorter than eight characters
        /// makes Substring throw.
        /// </summary>
        public string IMEILow
        {
            get
            {
                if (IMEI != null)
                {
                    int len = IMEI.Length;
                    return IMEI.Substring(0, len - 8);
                }
                else return null;
            }
            // Writes are ignored; the value always follows IMEI, whose setter also announces this
            // property.
            set { }
        }

        /// <summary>
        /// Returns the last eight characters of IMEI, or null while IMEI is null; together with
        /// IMEILow it covers the whole string.
        /// </summary>
        public string IMEIHigh
        {
            get
            {
                if (IMEI != null)
                {
                    int len = IMEI.Length;
                    return IMEI.Substring(len - 8);
                }
                else return null;
            }
            // Writes are ignored, as for IMEILow.
            set { }
        }

        public bool UseRelayFix { get; set; }

        public byte[] Socket1IdentificationParameters { get; set; }
        public byte[] Socket2IdentificationParameters { get; set; }
        public byte[] Socket3IdentificationParameters { get; set; }

        public byte[] Socket1CustomID { get; set; }
        public byte[] Socket2CustomID { get; set; }
        public byte[] Socket3CustomID { get; set; }

        public float ReadArchiveProgress { get; set; }

        public float UpdateProgress { get; set; }

        public byte Socket1Interface { get; set; }
        public byte Socket2Interface { get; set; }
        public byte Socket3Interface { get; set; }
        public byte ServerInterface { get; set; }
        public byte ServerInterface2 { get; set; }
        public byte Socket1Protocol { get; set; } = 0x68;
        public byte Socket2Enabled { get; set; }
        public byte Socket3Enabled { get; set; }
        public byte ServerEnabled { get; set; }
        public byte ServerEnabled2 { get; set; }
        public byte SocketEventEnabled { get; set; }
        public int fwVerIntRepr { get; set; }
        public ushort DevCode { get; set; }
        public string SMSCenterNumber { get; set; }
        /// <summary>
        /// Unlike the auto-properties, this setter raises change events itself, for IMEI and for
        /// both derived halves, so bindings on IMEILow and IMEIHigh refresh with it.
        /// </summary>
        public string IMEI
        {
            get { return _imei; }
            set
            {
                _imei = value;
                SetField("IMEI");
                SetField("IMEILow");
                SetField("IMEIHigh");
            }
        }

        public bool? RS232Status { get; set; }
        public bool? RS485Status { get; set; }

        public bool? ConnectionStatus1 { get; set; }
        public bool? ConnectionStatus2 { get; set; }
        public bool? ConnectionStatus3 { get; set; }
        public bool? ConnectionStatusEvent { get; set; }
        public bool? ConnectionStatusServer { get; set; }
        public bool? ConnectionStatusServer2 { get; set; }
        public string UserName { get; set; }
        public int UserId { get; set; }
        public bool? Status { get; set; }
        public string CurrentAction { get; set; }

        public byte EdgeEnabled { get; set; }

        public byte GPRSClass { get; set; }
        public string APN { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

        public byte AutoDetectNetworkSettings { get; set; }
        public byte PreferedSim { get; set; }

        public ushort RelayMode { get; set; }

        public ushort RelayTimeout { get; set; }

        public bool Port1Active { get; set; }
        public bool Port2Active { get; set; }
        public bool GPIO1_SMS_ENABLED { get; set; }
        public string GPIO1_Phone { get; set; }
        public ushort GPIO1_ReactionDelay { get; set; }

        public string GPIO1_RiseMessage { get; set; }

        public string GPIO1_FallMessage { get; set; }

        public bool GPIO2_SMS_ENABLED { get; set; }
        public string GPIO2_Phone { get; set; }
        public ushort GPIO2_ReactionDelay { get; set; }

        public string GPIO2_RiseMessage { get; set; }

        public string GPIO2_FallMessage { get; set; }

        public bool GPIO3_SMS_ENABLED { get; set; }
        public string GPIO3_Phone { get; set; }
        public ushort GPIO3_ReactionDelay { get; set; }

        public string GPIO3_RiseMessage { get; set; }

        public string GPIO3_FallMessage { get; set; }
        public bool EL1501X1_SMS_ENABLED { get; set; }
        public string EL1501X1_Phone { get; set; }
        public ushort EL1501X1_ReactionDelay { get; set; }
        public string EL1501X1_RiseMessage { get; set; }
        public string EL1501X1_FallMessage { get; set; }
        public bool EL1501X2_SMS_ENABLED { get; set; }
        public string EL1501X2_Phone { get; set; }
        public ushort EL1501X2_ReactionDelay { get; set; }
        public string EL1501X2_RiseMessage { get; set; }
        public string EL1501X2_FallMessage { get; set; }
        public bool EL1501X3_SMS_ENABLED { get; set; }
        public string EL1501X3_Phone { get; set; }
        public ushort EL1501X3_ReactionDelay { get; set; }
        public string EL1501X3_RiseMessage { get; set; }
        public string EL1501X3_FallMessage { get; set; }
        public bool EL1501X4_SMS_ENABLED { get; set; }
        public string EL1501X4_Phone { get; set; }
        public ushort EL1501X4_ReactionDelay { get; set; }
        public string EL1501X4_RiseMessage { get; set; }
        public string EL1501X4_FallMessage { get; set; }
        public bool EL1501X5_SMS_ENABLED { get; set; }
        public string EL1501X5_Phone { get; set; }
        public ushort EL1501X5_ReactionDelay { get; set; }
        public string EL1501X5_RiseMessage { get; set; }
        public string EL1501X5_FallMessage { get; set; }
        public bool EL1501X6_SMS_ENABLED { get; set; }
        public string EL1501X6_Phone { get; set; }
        public ushort EL1501X6_ReactionDelay { get; set; }
        public string EL1501X6_RiseMessage { get; set; }
        public string EL1501X6_FallMessage { get; set; }
        public bool EL1501X7_SMS_ENABLED { get; set; }
        public string EL1501X7_Phone { get; set; }
        public ushort EL1501X7_ReactionDelay { get; set; }
        public string EL1501X7_RiseMessage { get; set; }
        public string EL1501X7_FallMessage { get; set; }
        public bool EL1501X8_SMS_ENABLED { get; set; }
        public string EL1501X8_Phone { get; set; }
        public ushort EL1501X8_ReactionDelay { get; set; }
        public string EL1501X8_RiseMessage { get; set; }
        public string EL1501X8_FallMessage { get; set; }
        public bool SIMCHANGED_SMS_ENABLED { get; set; }
        public string SIMCHANGED_Phone { get; set; }
        public ushort SIMCHANGED_ReactionDelay { get; set; }

        public string SIMCHANGED_RiseMessage { get; set; }

        public string SIMCHANGED_FallMessage { get; set; }

        /// <summary>
        /// This clears identity and status fields and notifies the view, so stale values from a
        /// previous device are not shown, then connects Client to the controller at address
        /// ("host:port"). It returns whether the connection was made.
        /// </summary>
        public bool ConstructSocket(string address)
        {
            CurrentAction = "Подключение к контроллеру";
            SetField("CurrentAction");

            // Clears the identity and status fields before connecting, so nothing from the earlier
            // device stays in them even when the connection fails.
            Model = null;
            FW = null;
            IMEI = null;
            ICCID = null;
            OpName = null;
            SignalLevel = 0;
            RS232Status = null;
            RS485Status = null;
            Status = null;
            APN = null;
            Login = null;
            Password = null;

            SetField("Model");
            SetField("FW");
            SetField("IMEI");
            SetField("ICCID");
            SetField("OpName");
            SetField("SignalLevel");
            SetField("RS232Status");
            SetField("RS485Status");
            SetField("Status");
            try
            {
                // Splits at the last colon, so "host:4001" gives host "host" and port 4001. With
                // no colon the index is -1, Substring throws, and the catch below returns false. A
                // non-numeric port makes int.Parse throw and ends the same way.
                int colon = address.LastIndexOf(':');
                // The TcpClient(host, port) constructor connects at once, so reaching the next
                // line means the connection is open.
                Client = new TcpClient(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
                return true;
            }
            catch (Exception)
            {
                // Resets Client, so a failed attempt never leaves the earlier connection in place.
                Client = null;
                return false;
            }
        }

        /// <summary>
        /// The three identification arrays are auto-properties with no change event of their own.
        /// This announces all three at once, so views re-read them after their contents change.
        /// </summary>
        public void RefreshIdentFields()
        {
            SetField("Socket1IdentificationParameters");
            SetField("Socket2IdentificationParameters");
            SetField("Socket3IdentificationParameters");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate to a local first, so a handler removed on another thread between the
        /// null check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Only raises PropertyChanged for the given name and always returns true. The property
        /// must already hold its new value when this is called.
        /// </summary>
        protected bool SetField(string propertyName)
        {
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Yields every start index where needle occurs in haystack, overlapping matches included.
        /// A haystack of 01 01 01 with needle 01 01 yields 0 and 1. An empty needle matches at
        /// every index from 0 to haystack.Length.
        /// </summary>
        private IEnumerable<int> search(byte[] haystack, byte[] needle)
        {
            for (int i = 0; i <= haystack.Length - needle.Length; i++)
            {
                if (match(haystack, needle, i))
                {
                    yield return i;
                }
            }
        }

        /// <summary>
        /// Compares needle byte by byte against haystack starting at start. It returns false at
        /// once if needle would run past the end of haystack, so the loop never indexes beyond it.
        /// </summary>
        private bool match(byte[] haystack, byte[] needle, int start)
        {
            if (needle.Length + start > haystack.Length)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < needle.Length; i++)
                {
                    if (needle[i] != haystack[i + start])
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Always reports 0; nothing is read from the device.
        /// </summary>
        private void SearchFWVer(out int FwVerInt)
        {
            FwVerInt = 0;
        }

        /// <summary>
        /// Reads the task table, then walks the archive area in blocks of archiveReadStep bytes,
        /// decoding each 16-byte record. It returns the records read up to the first record whose
        /// month byte is 0, null if any request fails, or the whole list once the archive area is
        /// exhausted. Progress is announced through ReadArchiveProgress.
        /// </summary>
        public List<ArchiveData> ReadArchiveData()
        {
            List<TaskStruct> tasks = new List<TaskStruct>();
            // Reads 460 bytes from address 2, the task table. The reply is 464 bytes, and task
            // data starts at offset 2 of it.
            var packet = ConstructArchiveReadQuery(0xBB, 0, 2, 460);
            byte[] result;
            if (ExecRequest(packet, 464, out result))
            {
                // With a stride of 46 and a bound of 0x1CE - 2 = 460, i takes the values 2, 48, …,
                // 416. That is exactly ten task records, the same count WriteTaskList writes.
                for (int i = 2; i < 0x1CE - 2; i += 46)
                {
                    ushort devkey = result.XFGetUInt16((ushort)i, false);

                    // Unpacks the key word: bits 0–7 are the device address, bits 8–11 the data
                    // type and bits 12–15 K.
                    byte devaddr = (byte)(devkey & 0b_1111_1111);
                    byte datatype = (byte)(devkey >> 8 & 0b_1111);
                    byte K = (byte)(devkey >> 12 & 0b_1111);

                    bool taskstate = result[i + 2] == 1;
                    byte reqlen = result[i + 3];
                    // The request bytes start at offset 4 of the record, and the answer length
                    // sits at offset 36. That leaves at most 32 request bytes per task, of which
                    // reqlen are kept.
                    byte[] request = result.Skip(i + 4).Take(reqlen).ToArray();
                    byte answerlen = result[i + 36];
                    byte valueSize = result[i + 37];
                    byte valueOffset = result[i + 38];
                    byte valType = result[i + 39];
                    ushort period = result.XFGetUInt16((ushort)(i + 40), false);
                    byte interfaceCode = result[i + 42]; //код интерфейса
                    byte formatCode = result[i + 44]; //код типа в котором передать данные
                    byte speedCode = result[i + 43];  //код скорости с которой опрашивать устройство
                    byte taskMflags = result[i + 45]; //бит 1 метод архивирования (0 - result; 1 - мин/сред/макс) бит 2 метод оповещения (0 - старт/стоп; 1 - периодично)
                    tasks.Add(new TaskStruct()
                    {
                        K = K,
                        DataType = datatype,
                        DeviceId = devaddr,
                        Enable = taskstate,
                        RequestLength = reqlen,
                        Request = request,
                        ResponseLength = answerlen,
                        ValueSize = valueSize,
                        ValueOffset = valueOffset,
                        ValueType = (byte)(valType & 0b_1111),
                        UOM = (byte)(valType >> 4 & 0b_1111),
                        Period = period,
                        InterfaceCode = interfaceCode,
                        FormatCode = formatCode,
                        SpeedCode = speedCode,
                        ArchiveMethod = (byte)(taskMflags >> 1 & 1),
                        ReportMethod = (byte)(taskMflags >> 2 & 1)
                    });
                }
                // The UOM list comes from the window resources as key/value pairs. Its Value is
                // matched against a task's UOM code below, and its Key is appended to the
                // displayed value.
                List<DictionaryEntry> uomList = (((ArrayList)Window.Resources["UOMList"]).Cast<DictionaryEntry>().ToList());
                List<ArchiveData> dataList = new List<ArchiveData>();
                int n = 0;
                // The archive area starts at 462, right after the task table (2 + 460), and covers
                // 32 × 1024 bytes. The counter is a ushort, but its upper bound of 33230 stays
                // below 65535.
                for (ushort i = 462; i < 462 + 1024 * 32; i += archiveReadStep)
                {
                    // Percentage of the archive area already requested. The 100 / 100f factor is
                    // 1. At i = 462 + 16384 this gives 16384 / 32768 × 100 = 50.
                    ReadArchiveProgress = (i - 462) / (100 / 100f * 1024 * 32) * 100;
                    SetField("ReadArchiveProgress");
                    var packet1 = ConstructArchiveReadQuery(0xBB, 0, i, archiveReadStep);
                    if (ExecRequest(packet1, (ushort)(archiveReadStep + 4), out result))
                    {
                        // Each block reply carries its data from offset 2. Records are 16 bytes
                        // long, so one block holds archiveReadStep / 16 records.
                        for (int j = 2; j < archiveReadStep + 2; j += 16)
                        {
                            // n counts every record visited, including those dropped later for a
                            // bad date, so Number keeps each record's position in the archive.
                            n++;
                            ushort devkey = result.XFGetUInt16((ushort)j, false);
                            byte devMinute = result[j + 2];
                            byte devMonth = result[j + 3];
                            // A month byte of 0 marks the first unused record. Reading stops
                            // there, and the records gathered so far are returned with progress
                            // set to 100.
                            if (devMonth == 0)
                            {
                                ReadArchiveProgress = 100;
                                SetField("ReadArchiveProgress");
                                return dataList;
                            }
                            // The timestamp bytes come in the order minute, month, year, hour,
                            // day, second. The year is stored as an offset from 2000.
                            int devYear = result[j + 4] + 2000;
                            byte devHour = result[j + 5];
                            byte devDay = result[j + 6];
                            byte devSecond = result[j + 7];

                            string value = "";
                            // The high byte of the key describes the value: its upper nibble is
                            // valueLen and its lower nibble the value type. Only the low byte
                            // stays as the device id matched against the tasks.
                            int valueLenDivider = devkey >> 8 & 0b_1111_1111;
                            int valueLen = valueLenDivider >> 4;
                            int valueType = (valueLenDivider & 0b_1111);
                            devkey = (ushort)(devkey & 0b_1111_1111);
                            switch (valueType)
                            {
                                case 0:
                                    // Type 0 shows valueLen bytes as 8-digit binary groups. Bytes
                                    // 0x05 and 0xA0 with valueLen 2 give "0000010110100000".
                                    value = string.Join("", result.Skip(j + 8).Take(valueLen).Select(a => Convert.ToString(a, 2).PadLeft(8, '0')));
                                    break;
                                case 1:
                                    // Type 1 reads a signed 16-bit value and divides it by
                                    // valueLen as a float. A raw 250 with valueLen 10 shows as
                                    // "25".
                                    value = (result.XFGetInt16((ushort)(j + 8), true) / (float)valueLen).ToString();
                                    break;
                                default:
                                    // Any other type shows all 8 value bytes as hyphen-separated
                                    // hex pairs.
                                    value = BitConverter.ToString(result, j + 8, 8);
                                    break;
                            }
                            // The unit comes from the first task whose DeviceId equals the
                            // record's device id. Records with no matching task keep a bare value.
                            var task = tasks.FirstOrDefault(a => a.DeviceId == devkey);
                            if ((task != null))
                            {
                                byte uomCode = task.UOM;
                                var suom = uomList.FirstOrDefault(a => a.Value.ToString() == uomCode.ToString());
                                // The unit name is appended only for a non-zero code below the
                                // list count. Code 0 always leaves the value without a unit.
                                if (uomCode < uomList.Count && uomCode != 0) value = string.Format("{0} {1}", value, suom.Key);
                            }
                            // An impossible date, such as day 0 or month 13, makes the DateTime
                            // constructor throw. The catch drops only that record and reading
                            // continues.
                            try
                            {
                                DateTime currentTime = new DateTime(devYear, devMonth, devDay, devHour, devMinute, devSecond);
                                dataList.Add(new ArchiveData()
                                {
                                    Date = currentTime,
                                    DeviceId = devkey,
                                    ValueMask = value,
                                    Number = (ushort)n
                                });
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        // A failed block request discards every record read so far. The caller
                        // gets null and the progress shows 0.
                        ReadArchiveProgress = 0;
                        SetField("ReadArchiveProgress");
                        return null;
                    }
                }
                ReadArchiveProgress = 100;
                SetField("ReadArchiveProgress");
                return dataList;
            }
            return null;
        }

        /// <summary>
        /// Writes task slots 0 to 9, one request per slot, in order. The list must hold at least
        /// ten entries, or indexing throws. The first failed request stops the loop and returns
        /// false, and slots already written keep their new contents.
        /// </summary>
        public bool WriteTaskList(List<TaskStruct> tasks)
        {
            for (byte i = 0; i < 10; i++)
            {
                // Function 188 takes the slot index and that task's serialized bytes. Each
                // acknowledgement is expected to be 8 bytes long.
                byte[] tp = ConstructArchiveWriteTaskQuery(188, 0, i, tasks[i].ToArray());
                byte[] result;
                if (!ExecRequest(tp, 8, out result))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Decodes the ten 46-byte task records with the same layout ReadArchiveData uses. It
        /// returns null if the table request fails.
        /// </summary>
        public List<TaskStruct> ReadTaskList()
        {
            List<TaskStruct> tasks = new List<TaskStruct>();
            var packet = ConstructArchiveReadQuery(0xBB, 0, 2, 460);
            byte[] result;
            if (ExecRequest(packet, 464, out result))
            {
                for (int i = 2; i < 0x1CE - 2; i += 46)
                {
                    ushort devkey = result.XFGetUInt16((ushort)i, false);

                    byte devaddr = (byte)(devkey & 0b_1111_1111);
                    byte datatype = (byte)(devkey >> 8 & 0b_1111);
                    byte K = (byte)(devkey >> 12 & 0b_1111);

                    bool taskstate = result[i + 2] == 1;
                    byte reqlen = result[i + 3];
                    byte[] request = result.Skip(i + 4).Take(reqlen).ToArray();
                    byte answerlen = result[i + 36];
                    byte valueSize = result[i + 37];
                    byte valueOffset = result[i + 38];
                    byte valType = result[i + 39];
                    ushort period = result.XFGetUInt16((ushort)(i + 40), false);
                    byte interfaceCode = result[i + 42];
                    byte formatCode = result[i + 44];
                    byte speedCode = result[i + 43];
                    byte taskMflags = result[i + 45];
                    tasks.Add(new TaskStruct()
                    {
                        K = K,
                        DataType = datatype,
                        DeviceId = devaddr,
                        Enable = taskstate,
                        RequestLength = reqlen,
                        Request = request,
                        ResponseLength = answerlen,
                        ValueSize = valueSize,
                        ValueOffset = valueOffset,
                        ValueType = (byte)(valType & 0b_1111),
                        UOM = (byte)(valType >> 4 & 0b_1111),
                        Period = period,
                        InterfaceCode = interfaceCode,
                        FormatCode = formatCode,
                        SpeedCode = speedCode,
                        ArchiveMethod = (byte)(taskMflags >> 1 & 1),
                        ReportMethod = (byte)(taskMflags >> 2 & 1)
                    });
                }
            }
            else
            {
                return null;
            }
            return tasks;
        }

        /// <summary>
        /// Sends the file in 1010-byte pages, each needing a matching acknowledgement, then sends a
        /// start request. It returns false when a page cannot be sent or stays unacknowledged. In
        /// DemoMode it returns true without reading the file or sending anything.
        /// </summary>
        public bool UpdateFW(string fileName)
        {
            int pageSize = 1010;
            if (DemoMode) return true;
            var firmware = File.ReadAllBytes(fileName);
            // Rounds up so a partial last page is still sent. A 2500-byte file gives three pages
            // of 1010, 1010 and 480 bytes.
            int pageCount = firmware.Length / pageSize;
            if (firmware.Length % pageSize != 0) pageCount++;
            var page = new List<byte>();
            // Each page's share of the total. With three pages, progress after pages 0, 1 and 2
            // reads 0, 33.3 and 66.7, then 100 after the loop.
            var pageShare = 1 / (float)pageCount;
            for (int x = 0; x < pageCount; x++)
            {
                page.Clear();
                // x never equals pageCount inside the loop, so every page takes the slicing branch.
                if (x != pageCount)
                {
                    page.AddRange(firmware.Skip(x * pageSize).Take(pageSize));
                }
                else
                {
                }
                byte[] pageQuery = ConstructPageQuery(page, (ushort)x);

                int retries = 0;
                // Each page gets up to 15 attempts. A failed ExecRequest aborts the whole update
                // at once. A reply with the wrong page number or a non-zero status byte costs one
                // attempt and a one-second pause, and the 15th such reply aborts.
                for (int r = 0; r < 15; r++)
                {
                    byte[] answer;
                    if (!ExecRequest(pageQuery, 8, out answer)) { CurrentAction = "Не удаётся записать ПО"; SetField("CurrentAction"); return false; }
                    // The device echoes the low byte of the page number at offset 1 of its reply,
                    // as placed by ConstructPageQuery, and reports success with 0 at offset 3.
                    if (answer[1] != (byte)x || answer[3] != 0)
                    {
                        retries = retries + 1;
                        if (retries >= 15) { CurrentAction = "Не удаётся записать ПО"; SetField("CurrentAction"); return false; }
                        Console.WriteLine("Retry: {0}  {1}!={2}", retries, answer[1], x);
                        Thread.Sleep(1000);
                    }
                    else { Console.WriteLine("{0}/{1}", x, pageCount); break; }

                }

                UpdateProgress = pageShare * x * 100;
                Console.WriteLine(UpdateProgress);
                SetField("UpdateProgress");
            }
            UpdateProgress = 100;
            SetField("UpdateProgress");
            // Once every page is in, a start request with page 0 and 16 zero bytes is sent. Its
            // result does not change the return value.
            byte[] startQuery = ConstructFWUpdateStart(new byte[16].ToList(), 0);
            byte[] startAnswer;
            if (!ExecRequest(startQuery, 8, out startAnswer, 1)) { }

            return true;
        }
        /// <summary>
        /// Builds the packet: function, low byte of page, 0, page as big-endian 16-bit, data length
        /// as big-endian 16-bit, the data, then a CRC16 appended by AddCrc16. Page 3 with 1010
        /// bytes starts F2 03 00 00 03 03 F2.
        /// </summary>
        public byte[] ConstructPageQuery(List<Byte> data, ushort page, byte function = 242)
        {
            Console.WriteLine("bt");
            List<byte> arr = new List<byte>() { function, (byte)(page), 0 };
            arr.XFAddUInt16((ushort)page, Endianness.Big);
            arr.XFAddUInt16((ushort)(data.Count), Endianness.Big);
            arr.AddRange(data);
            Console.WriteLine("Page size: {0}", data.Count);
            arr.AddCrc16();
            return arr.ToArray();
        }
        /// <summary>
        /// Same layout as ConstructPageQuery, except that the two bytes 0xDE 0xAD take the place of
        /// the length field, and the default function is 244.
        /// </summary>
        public byte[] ConstructBootPageQuery(List<Byte> data, ushort page, byte function = 244)
        {
            Console.WriteLine("bt");
            List<byte> arr = new List<byte>() { function, (byte)(page), 0 };
            arr.XFAddUInt16((ushort)page, Endianness.Big);
            arr.Add(0xde);
            arr.Add(0xad);
            arr.AddRange(data);
            arr.AddCrc16();
            return arr.ToArray();
        }
        /// <summary>
        /// Same layout as ConstructPageQuery, except that the function byte is fixed at 0xF9 and
        /// the second and third bytes are always 0. The finished packet is logged as hex.
        /// </summary>
        public byte[] ConstructFWUpdateStart(List<Byte> data, ushort page)
        {
            Console.WriteLine("bt");
            List<byte> arr = new List<byte>() { 0xF9, (byte)0x00, (byte)0x00 };
            arr.XFAddUInt16((ushort)page, Endianness.Big);
            arr.XFAddUInt16((ushort)(data.Count), Endianness.Big);
            arr.AddRange(data);
            arr.AddCrc16();
            Console.WriteLine(">>>{0}", BitConverter.ToString(arr.ToArray()));
            return arr.ToArray();
        }

        /// <summary>
        /// Reads fileName from offset 0 in chunks of perQuery bytes and joins the payloads. If any
        /// chunk fails, the whole read returns null and CurrentAction shows the failure.
        /// </summary>
        public byte[] ReadFileData(string fileName, uint size, ushort perQuery = 2048, bool useStrongCheck = true)
        {
            List<byte> data = new List<byte>();
            int count = 0;
            for (int addr = 0; addr < size; addr += perQuery)
            {
                // The last chunk is cut to what remains. A size of 5000 with perQuery 2048
                // requests 2048, 2048 and then 904 bytes.
                if (size - addr < perQuery)
                    count = (int)(size - addr);
                else count = perQuery;
                var packet = ConstructReadFileQuery(0xBE, 0, fileName, (uint)addr, (ushort)count);
                if (useStrongCheck)
                {
                    byte[] result;
                    // With the strong check, the reply must be count + 8 bytes long. The payload
                    // starts at offset 6 of the reply.
                    if (!ExecRequest(packet, (ushort)(count + 8), out result, rCnt: 5, useStrongSizeCheck: useStrongCheck))
                    {
                        CurrentAction = "Не удаётся прочитать параметры";
                        SetField("CurrentAction");
                        return null;
                    }
                    data.AddRange(result.Skip(6).Take(count));
                }
                else
                {
                    byte[] result;
                    // Without the strong check, only 6 bytes are given as the expected length. The
                    // payload is still taken from offset 6, at most count bytes of it.
                    if (!ExecRequest(packet, (ushort)(6), out result, rCnt: 5, useStrongSizeCheck: useStrongCheck))
                    {
                        CurrentAction = "Не удаётся прочитать параметры";
                        SetField("CurrentAction");
                        return null;
                    }
                    data.AddRange(result.Skip(6).Take(count));
                }
            }
            return data.ToArray();
        }

        /// <summary>
        /// Sends one delete request, function 0xBF, for fileName. It returns an empty array on
        /// success and null on failure.
        /// </summary>
        public byte[] DeleteFile(string fileName)
        {
            List<byte> data = new List<byte>();
            int count = 0;
            Console.WriteLine("FILE: {0}", fileName);
            {
                var packet = ConstructDeleteFileListQuery(0xBF, 0, fileName);
                byte[] result;
                if (!ExecRequest(packet, 8, out result, rCnt: 5, useStrongSizeCheck: true))
                {
                    CurrentAction = "Не удаётся прочитать параметры";
                    SetField("CurrentAction");
                    return null;
                }
            }
            return data.ToArray();
        }

        /// <summary>
        /// Sends function 0xC3 with an empty file name, offset 0, length 0 and one zero byte. The
        /// result says only whether the 8-byte reply arrived.
        /// </summary>
        public bool UpdateZVM()
        {
            {
                var packet = ConstructWriteFileQuery(0xC3, 0, "", 0, 0, new byte[1]);
                byte[] result;
                if (!ExecRequest(packet, 8, out result, rCnt: 5, useStrongSizeCheck: false))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes data to fileName from offset 0 in chunks of perQuery bytes, by default 2048 / 4 +
        /// 6 = 518. Each chunk needs a 12-byte acknowledgement. It returns the input array on
        /// success, or null at the first failed chunk, when earlier chunks are already written.
        /// </summary>
        public byte[] WriteFileData(string fileName, uint size, byte[] data, ushort perQuery = 2048 / 4 + 6)
        {
            int count = 0;
            for (int addr = 0; addr < size; addr += perQuery)
            {
                if (size - addr < perQuery)
                    count = (int)(size - addr);
                else count = perQuery;
                // Chunks are sliced from data at the same offset they are written to in the file.
                byte[] cdata = data.Skip(addr).Take(count).ToArray();
                Console.WriteLine("Write: {0} - {1}", addr, addr + count);
                var packet = ConstructWriteFileQuery(0xC1, 0, fileName, (uint)(addr), (ushort)count, cdata);
                byte[] result;
                if (!ExecRequest(packet, 12, out result, rCnt: 5, useStrongSizeCheck: true))
                {
                    CurrentAction = "Не удаётся прочитать параметры";
                    SetField("CurrentAction");
                    return null;
                }
            }
            return data.ToArray();
        }

        /// <summary>
        /// Like the overload above, but each chunk lands at file address addr + offset while data
        /// is still read from index 0. With offset 100, size 600 and perQuery 528, data[0..528)
        /// goes to 100 and data[528..600) to 628. A call with only four arguments binds to the
        /// other overload, so offset is used only when perQuery is given too.
        /// </summary>
        public byte[] WriteFileData(string fileName, uint size, byte[] data, ushort offset, ushort perQuery = 2048 / 4 + 16)
        {
            int count = 0;
            for (int addr = 0; addr < size; addr += perQuery)
            {
                if (size - addr < perQuery)
                    count = (int)(size - addr);
                else count = perQuery;
                byte[] cdata = data.Skip(addr).Take(count).ToArray();
                Console.WriteLine("Write: {0} - {1}", addr, addr + count);
                var packet = ConstructWriteFileQuery(0xC1, 0, fileName, (uint)(addr + offset), (ushort)count, cdata);
                byte[] result;
                if (!ExecRequest(packet, 12, out result, rCnt: 5, useStrongSizeCheck: true))
                {
                    CurrentAction = "Не удаётся прочитать параметры";
                    SetField("CurrentAction");
                    return null;
                }
            }
            return data.ToArray();
        }

        /// <summary>
        /// Lists the entries matching path + "\*.*". An empty path gives "\*.*" and "logs" gives
        /// "logs\*.*". It returns null if the request fails.
        /// </summary>
        public FileEntity[] GetFileList(string path = "")
        {
            var packet = ConstructReadFileListQuery(0xC0, 0, path + "\\*.*");
            byte[] result;
            if (!ExecRequest(packet, 10, out result, rCnt: 5, useStrongSizeCheck: false))
            {
                CurrentAction = "Не удаётся прочитать параметры";
                SetField("CurrentAction");
                return null;
            }
            {
                // Entries start after a 6-byte header. Each one is 36 bytes: a 32-byte ASCII name
                // padded with zero bytes, then a 4-byte size read by BitConverter in machine byte
                // order.
                byte[] data = result.Skip(6).ToArray();
                List<FileEntity> files = new List<FileEntity>();
                // The bound stops the loop from starting an entry within the last two bytes.
                for (int i = 0; i < data.Length - 2; i += 36)
                {
                    string fileName = Encoding.ASCII.GetString(data, i, 32).Trim('\0');
                    uint size = BitConverter.ToUInt32(data, i + 32);
                    files.Add(new FileEntity() { Name = fileName, Size = size });
                }
                return files.ToArray();
            }
        }
        /// <summary>
        /// Sends one AT command and logs the command and the reply text. It returns false for null
        /// or empty input or a failed request, otherwise true whatever the reply says.
        /// </summary>
        public bool SendATCMD(string cmd)
        {
            if (string.IsNullOrEmpty(cmd)) return false;
            byte[] result;
            // The command goes in a fixed 128-byte zero-padded buffer after CRLF is appended.
            // Commands longer than 126 characters no longer fit, and CopyTo throws.
            byte[] command = new byte[128];
            cmd += "\r\n";
            Encoding.ASCII.GetBytes(cmd).CopyTo(command, 0);
            List<byte> payload = new List<byte>();
            // The payload is the value 1000 as big-endian 16-bit, followed by the 128-byte command
            // buffer.
            payload.XFAddUInt16(1000, Endianness.Big);
            payload.AddRange(command);
            byte[] packet = ConstructATQuery(0x88, 0, payload.ToArray());
            if (!ExecRequest(packet, 8, out result, rCnt: 1, useStrongSizeCheck: false))
            {
                return false;
            }
            else
            {
                // The reply carries a 32-bit text length at offset 1 and the text from offset 5.
                int ans_len = (BitConverter.ToInt32(result, 1));
                string ans = Encoding.ASCII.GetString(result, 5, ans_len);
                Console.WriteLine(">>> CORE {0}", cmd);
                Console.WriteLine("CORE >>> {0}", ans);
                return true;
            }

        }

        /// <summary>
        /// Sends the key as an unlock request and returns whether it was accepted. Input that is
        /// null, empty or not a decimal number from 0 to ulong.MaxValue returns false without
        /// sending anything.
        /// </summary>
        public bool UnLockDevice(string key)
        {
            if (string.IsNullOrEmpty(key)) return false;
            ulong keyNum;
            byte[] result;
            if (!ulong.TryParse(key, out keyNum)) { return false; }
            // The key is sent as the 8 bytes of a ulong in machine order. On a little-endian
            // machine, 258 becomes 02 01 00 00 00 00 00 00.
            byte[] n0 = BitConverter.GetBytes(keyNum);
            byte[] packet = ConstructUnlock1103Query(0xAA, 0, n0);
            if (!ExecRequest(packet, 8, out result, rCnt: 1, useStrongSizeCheck: true))
            {
                return false;
            }
            else
            {
                return true;
            }

        }

    }
}
