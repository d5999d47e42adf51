/*
 * Reads the device's configuration through request/reply exchanges and copies the reply fields
 * into DeviceClass properties, calling SetField so bound views are told of each change.
 * ReadParameters first fetches the firmware version into fwVerIntRepr. Every later block uses that
 * number to pick request contents, the size passed to ExecRequest and the byte offsets it parses.
 * The ReadLevel argument decides which blocks run: bulk settings, SMS notification texts, network
 * values, three sockets, the splitter, the event server and two servers. Most failed requests set
 * CurrentAction to an error text and return false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using PeltaDor;
using static PeltaDor.Modbus;
using static PeltaDor.Enums;

namespace EL3100Config
{
    public partial class DeviceClass : INotifyPropertyChanged
    {
        #region Read
        #region Methods
        /// <summary>
        /// Returns true when the selected blocks have been read and false when a required request
        /// fails. Each block tests the level on its own, so ReadAll enters every block except the
        /// splitter block, which runs only for ReadSplitterCFG. The version, IMEI and
        /// interface-timeout reads at the top run for every level. Values assigned before a failure
        /// are not rolled back, so a false result can leave the properties partly updated.
        /// </summary>
        public bool ReadParameters(ReadLevel level)
        {
            // In demo mode nothing is sent to the device. The properties keep whatever values they
            // already hold, and the call still reports success.
            if (DemoMode) return true;
            // Raising the notifications before any request makes bound views show the current
            // values. The same notifications are raised again after reading so the views pick up
            // the new values.
            SetField("APN");
            SetField("Login");
            SetField("Password");
            SetField("Model");
            SetField("FW");
            SetField("IMEI");
            SetField("ICCID");
            SetField("OpName");
            SetField("SignalLevel");
            SetField("RS232Status");
            SetField("RS485Status");
            SetField("Status");
            SetField("DevCode");
            // The status text (Russian for "Reading parameters") stays up while requests run. Each
            // fatal failure below replaces it with "Unable to read parameters".
            CurrentAction = "Чтение параметров";
            SetField("CurrentAction");
            byte[] readed;


            // The first request asks only for the firmware record. Its reply holds the three
            // version bytes at offsets 2, 3 and 4, after two leading bytes that this block does
            // not parse.
            byte[] q = ConstructRead1103Query(3, 0, RHR_TYPE.RHR_FW);
            if (!ExecRequest(q, 7, out readed))
            {
                CurrentAction = "Не удаётся прочитать параметры";
                SetField("CurrentAction");
                return false;
            }
            // The version string joins the three bytes with dots, so bytes 1, 0, 28 give "1.0.28".
            // SetField is called at once, so the version is shown even if the next request fails.
            FW = string.Format("{0}.{1}.{2}", readed[2], readed[3], readed[4]);
            SetField("FW");


            // The second request repeats the firmware record together with the IMEI. In the reply
            // the version is again at 2..4, followed by the IMEI characters starting at 5.
            q = ConstructRead1103Query(3, 0, RHR_TYPE.RHR_FW, RHR_TYPE.RHR_IMEI);
            if (!ExecRequest(q, 22, out readed))
            {
                CurrentAction = "Не удаётся прочитать параметры";
                SetField("CurrentAction");
                return false;
            }
            // fwVerIntRepr packs the three version bytes as major<<16 | minor<<8 | patch, so
            // version thresholds compare as plain integers. For example, bytes 1, 0, 28 give 65536
            // + 0 + 28 = 65564, the threshold used below for the eight-address layouts. Likewise
            // 66405 unpacks to 1, 3, 101. The value is set here, before any level test, so every
            // block sees it even when only one block was requested.
            fwVerIntRepr = (readed[2] << 16) | (readed[3] << 8) | readed[4];
            // The IMEI is taken as exactly 15 ASCII characters from offset 5, with no trimming.
            IMEI = Encoding.ASCII.GetString(readed, 5, 15);
            // FW is rebuilt from this reply, but its notification waits for the SetField calls
            // further down.
            FW = string.Format("{0}.{1}.{2}", readed[2], readed[3], readed[4]);



            // The interface-activity record carries one 32-bit word at offset 2 that packs two
            // settings.
            q = ConstructRead1103Query(3, 0, RHR_TYPE.RHR_InterfaceActivityTime);
            if (!ExecRequest(q, 8, out readed))
            {
                CurrentAction = "Не удаётся прочитать параметры";
                SetField("CurrentAction");
                return false;
            }
            // The word is read twice and masked two ways. The low 31 bits become USARTTimeout and
            // the top bit becomes UseRelayFix. For example, 0x80000BB8 gives a USARTTimeout of
            // 3000 (0x0BB8) with UseRelayFix true, and 0x00000BB8 gives the same timeout with
            // UseRelayFix false. Both reads pass false as the third argument, so they decode the
            // word the same way.
            USARTTimeout = PeltaDor.ArrayExtensions.XFGetUInt32(readed, 2, false) & 0x7FFFFFFF;
            Console.WriteLine("USART TIMEOUT: {0}", USARTTimeout);
            UseRelayFix = (PeltaDor.ArrayExtensions.XFGetUInt32(readed, 2, false) & 0x80000000) != 0;
            SetField("USARTTimeout");
            SetField("UseRelayFix");


            // The bulk block reads the socket and network settings in one request instead of many
            // per-record requests. It runs only for ReadAll on firmware at or above 65564. Later
            // blocks in the same ReadAll pass request many of these values again and overwrite
            // them, but LockCode is assigned only here.
            if (level == ReadLevel.ReadAll)
            {
                if (fwVerIntRepr >= 65564)
                {
                    // Unlike the other reads, this query passes 189 as its first argument and
                    // names no record types. ExecRequest is called with the extra arguments 5,
                    // false, false, false.
                    q = ConstructRead1103Query(189, 0);
                    if (!ExecRequest(q, 321, out readed, 5, false, false, false))
                    {
                        CurrentAction = "Не удаётся прочитать параметры";
                        SetField("CurrentAction");
                        return false;
                    }
                    bool isnewver = true;
                    // The layout is chosen from the actual reply length. A reply of 400 bytes or
                    // more selects the wide credential layout, and a shorter reply selects the
                    // narrow one. The fixed offsets below assume the reply is long enough for the
                    // chosen layout.
                    if (readed.Length < 400) isnewver = false;
                    // ICCID occupies 21 bytes from offset 2, and NUL characters are removed
                    // wherever they appear, not only at the end.
                    ICCID = Encoding.ASCII.GetString(readed, 2, 21).Replace("\0","");
                    // The 16-bit word at offset 23 feeds two properties. DevCode keeps all 16
                    // bits, while LockCode takes only the top four bits. For example, 0x3005 gives
                    // a DevCode of 0x3005 and a LockCode of 3.
                    DevCode = ArrayExtensions.XFGetUInt16(readed, 23);
                    LockCode = (byte)(ArrayExtensions.XFGetUInt16(readed, 23) >> 12);
                    // SignalLevel is a signed 32-bit value at 25..28. The 25-byte operator name
                    // follows at 29..53, trimmed of NULs at both ends.
                    SignalLevel = ArrayExtensions.XFGetInt32(readed, 25);
                    OpName = Encoding.ASCII.GetString(readed, 29, 25).Trim('\0');
                    int k = 0;
                    // The credential fields start at offset 54 in both layouts; only their widths
                    // differ. In the narrow layout APN, Login and Password are 25, 20 and 20
                    // bytes, ending at 118. In the wide layout they are 51, 50 and 50 bytes,
                    // ending at 204. The *Length properties record which widths were found.
                    if (!isnewver)
                    {
                        APN = Encoding.ASCII.GetString(readed, 54, 25).Trim('\0');
                        Login = Encoding.ASCII.GetString(readed, 79, 20).Trim('\0');
                        Password = Encoding.ASCII.GetString(readed, 99, 20).Trim('\0');
                        APNLength = 25;
                        LoginLength = 20;
                        PasswordLength = 20;
                    } else
                    {
                        APN = Encoding.ASCII.GetString(readed, 54, 51).Trim('\0');
                        Login = Encoding.ASCII.GetString(readed, 105, 50).Trim('\0');
                        Password = Encoding.ASCII.GetString(readed, 155, 50).Trim('\0');
                        // k shifts every later offset. The wide credentials take 151 bytes against
                        // 65 in the narrow layout, which is 86 more, and 106 - 20 is 86. For
                        // example, the options byte sits at 119 in a narrow reply and at 205 in a
                        // wide one.
                        k = 106 - 20;
                        APNLength = 51;
                        LoginLength = 50;
                        PasswordLength = 50;
                    }
                    // One byte packs two settings: bits 0..6 give AutoDetectNetworkSettings and
                    // bit 7 gives PreferedSim. For example, 0x81 gives 1 and 1, while 0x01 gives 1
                    // and 0.
                    AutoDetectNetworkSettings = (byte)(readed[119 + k] & 0b01111111);
                    PreferedSim = (byte)(readed[119 + k] >> 7);
                    // The SMS centre number occupies 20 bytes at 120+k. The listed filler
                    // characters are removed from anywhere in the string.
                    SMSCenterNumber = Encoding.ASCII.GetString(readed, 120 + k, 20).Replace("\0", "").Replace("ÿ", "");
                    // The 16-bit word at 140+k splits into EdgeEnabled, from its high byte, and
                    // GPRSClass, from its low byte. For example, 0x010C gives an EdgeEnabled of 1
                    // and a GPRSClass of 12.
                    var edge = ArrayExtensions.XFGetUInt16(readed, (ushort)(140 + k));
                    EdgeEnabled = (byte)((edge >> 8) & 0xFF);
                    GPRSClass = (byte)(edge & 0xFF);
                    // Socket 1's record starts at 142+k and is 59 bytes long. It holds the enabled
                    // flag (1 byte), UART timeout (2), protocol (1), scheduler mask (4), then
                    // baud, frame parameters and interface (1 each), then eight 6-byte address
                    // entries. 1+2+1+4+3+48 = 59, and sockets 2 and 3 repeat the same record at
                    // 59-byte steps.
                    Socket1Enabled = readed[142 + k];
                    Socket1UARTTimeout = ArrayExtensions.XFGetUInt16(readed, (ushort)(143 + k));
                    Socket1Protocol = readed[145 + k];
                    Socket1SchedulerMask = ArrayExtensions.XFGetUInt32(readed, (ushort)(146 + k));
                    Socket1Baud = readed[150 + k];
                    Socket1FrameParameters = readed[151 + k];
                    Socket1Interface = readed[152 + k];


                    string S1A1IP = $"{readed[153+ k]}.{readed[154+ k]}.{readed[155+ k]}.{readed[156+ k]}";
                    UInt16 S1A1Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(157+ k));
                    string S1A2IP = $"{readed[159+ k]}.{readed[160+ k]}.{readed[161+ k]}.{readed[162+ k]}";
                    UInt16 S1A2Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(163+ k));
                    string S1A3IP = $"{readed[165+ k]}.{readed[166+ k]}.{readed[167+ k]}.{readed[168+ k]}";
                    UInt16 S1A3Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(169+ k));
                    string S1A4IP = $"{readed[171+ k]}.{readed[172+ k]}.{readed[173+ k]}.{readed[174+ k]}";
                    UInt16 S1A4Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(175+ k));
                    string S1A5IP = $"{readed[177+ k]}.{readed[178+ k]}.{readed[179+ k]}.{readed[180+ k]}";
                    UInt16 S1A5Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(181+ k));
                    string S1A6IP = $"{readed[183+ k]}.{readed[184+ k]}.{readed[185+ k]}.{readed[186+ k]}";
                    UInt16 S1A6Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(187+ k));
                    string S1A7IP = $"{readed[189+ k]}.{readed[190+ k]}.{readed[191+ k]}.{readed[192+ k]}";
                    UInt16 S1A7Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(193+ k));
                    string S1A8IP = $"{readed[195+ k]}.{readed[196+ k]}.{readed[197+ k]}.{readed[198+ k]}";
                    UInt16 S1A8Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(199+ k));
                    Socket1AddressList = String.Format
                        (
                        $"{S1A1IP}:{S1A1Port}\t{S1A2IP}:{S1A2Port}\t{S1A3IP}:{S1A3Port}\t{S1A4IP}:{S1A4Port}\t{S1A5IP}:{S1A5Port}\t{S1A6IP}:{S1A6Port}\t{S1A7IP}:{S1A7Port}\t{S1A8IP}:{S1A8Port}"
                        );

                    // offset moves the same field offsets onto socket 2's record. With offset = 59
                    // + k, socket 2's enabled byte is at 201 in the narrow layout and 287 in the
                    // wide one.
                    int offset = 59 + k;
                    Socket2Enabled = readed[142 + offset];
                    Socket2UARTTimeout = ArrayExtensions.XFGetUInt16(readed, (ushort)(143 + offset));
                    Socket2Protocol = readed[145 + offset];
                    Socket2SchedulerMask = ArrayExtensions.XFGetUInt32(readed, (ushort)(146 + offset));
                    Socket2Baud = readed[150 + offset];
                    Socket2FrameParameters = readed[151 + offset];
                    Socket2Interface = readed[152 + offset];


                    string S2A1IP = $"{readed[153 + offset]}.{readed[154 + offset]}.{readed[155 + offset]}.{readed[156 + offset]}";
                    UInt16 S2A1Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(157 + offset));
                    string S2A2IP = $"{readed[159 + offset]}.{readed[160 + offset]}.{readed[161 + offset]}.{readed[162 + offset]}";
                    UInt16 S2A2Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(163 + offset));
                    string S2A3IP = $"{readed[165 + offset]}.{readed[166 + offset]}.{readed[167 + offset]}.{readed[168 + offset]}";
                    UInt16 S2A3Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(169 + offset));
                    string S2A4IP = $"{readed[171 + offset]}.{readed[172 + offset]}.{readed[173 + offset]}.{readed[174 + offset]}";
                    UInt16 S2A4Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(175 + offset));
                    string S2A5IP = $"{readed[177 + offset]}.{readed[178 + offset]}.{readed[179 + offset]}.{readed[180 + offset]}";
                    UInt16 S2A5Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(181 + offset));
                    string S2A6IP = $"{readed[183 + offset]}.{readed[184 + offset]}.{readed[185 + offset]}.{readed[186 + offset]}";
                    UInt16 S2A6Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(187 + offset));
                    string S2A7IP = $"{readed[189 + offset]}.{readed[190 + offset]}.{readed[191 + offset]}.{readed[192 + offset]}";
                    UInt16 S2A7Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(193 + offset));
                    string S2A8IP = $"{readed[195 + offset]}.{readed[196 + offset]}.{readed[197 + offset]}.{readed[198 + offset]}";
                    UInt16 S2A8Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(199 + offset));
                    Socket2AddressList = String.Format
                        (
                        $"{S2A1IP}:{S2A1Port}\t{S2A2IP}:{S2A2Port}\t{S2A3IP}:{S2A3Port}\t{S2A4IP}:{S2A4Port}\t{S2A5IP}:{S2A5Port}\t{S2A6IP}:{S2A6Port}\t{S2A7IP}:{S2A7Port}\t{S2A8IP}:{S2A8Port}"
                        );

                    // A second 59-byte step reaches socket 3. Its enabled byte is at 260 in the
                    // narrow layout or 346 in the wide one, and its last port byte is at 318+k.
                    offset += 59;
                    Socket3Enabled = readed[142 + offset];
                    Socket3UARTTimeout = ArrayExtensions.XFGetUInt16(readed, (ushort)(143 + offset));
                    Socket3Protocol = readed[145 + offset];
                    Socket3SchedulerMask = ArrayExtensions.XFGetUInt32(readed, (ushort)(146 + offset));
                    Socket3Baud = readed[150 + offset];
                    Socket3FrameParameters = readed[151 + offset];
                    Socket3Interface = readed[152 + offset];


                    string S3A1IP = $"{readed[153 + offset]}.{readed[154 + offset]}.{readed[155 + offset]}.{readed[156 + offset]}";
                    UInt16 S3A1Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(157 + offset));
                    string S3A2IP = $"{readed[159 + offset]}.{readed[160 + offset]}.{readed[161 + offset]}.{readed[162 + offset]}";
                    UInt16 S3A2Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(163 + offset));
                    string S3A3IP = $"{readed[165 + offset]}.{readed[166 + offset]}.{readed[167 + offset]}.{readed[168 + offset]}";
                    UInt16 S3A3Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(169 + offset));
                    string S3A4IP = $"{readed[171 + offset]}.{readed[172 + offset]}.{readed[173 + offset]}.{readed[174 + offset]}";
                    UInt16 S3A4Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(175 + offset));
                    string S3A5IP = $"{readed[177 + offset]}.{readed[178 + offset]}.{readed[179 + offset]}.{readed[180 + offset]}";
                    UInt16 S3A5Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(181 + offset));
                    string S3A6IP = $"{readed[183 + offset]}.{readed[184 + offset]}.{readed[185 + offset]}.{readed[186 + offset]}";
                    UInt16 S3A6Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(187 + offset));
                    string S3A7IP = $"{readed[189 + offset]}.{readed[190 + offset]}.{readed[191 + offset]}.{readed[192 + offset]}";
                    UInt16 S3A7Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(193 + offset));
                    string S3A8IP = $"{readed[195 + offset]}.{readed[196 + offset]}.{readed[197 + offset]}.{readed[198 + offset]}";
                    UInt16 S3A8Port = ArrayExtensions.XFGetUInt16(readed, (ushort)(199 + offset));
                    Socket3AddressList = String.Format
                        (
                        $"{S3A1IP}:{S3A1Port}\t{S3A2IP}:{S3A2Port}\t{S3A3IP}:{S3A3Port}\t{S3A4IP}:{S3A4Port}\t{S3A5IP}:{S3A5Port}\t{S3A6IP}:{S3A6Port}\t{S3A7IP}:{S3A7Port}\t{S3A8IP}:{S3A8Port}"
                        );
                    // The notifications for the bulk values are raised together once every field
                    // has been parsed.
                    SetField("APNLength");
                    SetField("LoginLength");
                    SetField("PasswordLength");
                    SetField("Model");
                    SetField("FW");
                    SetField("IMEI");
                    SetField("ICCID");
                    SetField("OpName");
                    SetField("SignalLevel");
                    SetField("APN");
                    SetField("DevCode");
                    SetField("Login");
                    SetField("Password");
                    SetField("LockCode");
                    SetField("SMSCenterNumber");
                    SetField("AutoDetectNetworkSettings");
                    SetField("PreferedSim");
                    SetField("EdgeEnabled");
                    SetField("GPRSClass");


                    SetField("Socket1AddressList");
                    SetField("Socket1Protocol");
                    SetField("Socket1Baud");
                    SetField("Socket1FrameParameters");
                    SetField("Socket1Interface");
                    SetField("ConnectionStatus1");
                    SetField("Socket1Enabled");
                    SetField("Socket1UARTTimeout");
                    SetField("Socket1SchedulerMask");

                    SetField("Socket2AddressList");
                    SetField("Socket2Protocol");
                    SetField("Socket2Baud");
                    SetField("Socket2FrameParameters");
                    SetField("Socket2Interface");
                    SetField("ConnectionStatus2");
                    SetField("Socket2Enabled");
                    SetField("Socket2UARTTimeout");
                    SetField("Socket2SchedulerMask");

                    SetField("Socket3AddressList");
                    SetField("Socket3Protocol");
                    SetField("Socket3Baud");
                    SetField("Socket3FrameParameters");
                    SetField("Socket3Interface");
                    SetField("ConnectionStatus3");
                    SetField("Socket3Enabled");
                    SetField("Socket3UARTTimeout");
                    SetField("Socket3SchedulerMask");
                }
            }

            // The SMS notification block needs firmware at or above 66405 and runs for ReadAll or
            // ReadSMSParameters. The version picks one of three reply formats. From 66416 on,
            // twelve records are read one per request, each with ten phone slots. At exactly
            // 66415, twelve fixed-size records arrive in a single reply. From 66405 to 66414, a
            // single reply holds only the three GPIO records.
            if ((level == ReadLevel.ReadAll || level == ReadLevel.ReadSMSParameters) && fwVerIntRepr >= 66405)
            {

                // This query for record 0 is used only by the single-request branch. The
                // per-record loop builds its own query for each index.
                q = ConstructRead1103Query(3, 0, RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS);

                if (fwVerIntRepr >= 66416)
                {
                    // j is sent as the record index and also selects where the values go: 0..2
                    // fill GPIO1..3, 3..10 fill EL1501X1..8, and 11 fills SIMCHANGED. A failure at
                    // any index ends the read with false, and records from earlier indexes stay
                    // updated.
                    for (byte j = 0; j < 12; j++)
                    {
                        q = ConstructRead1103Query(3, j, RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS);

                        // Each index gets its own request, so twelve round trips are made on this
                        // firmware.
                        if (!ExecRequest(q, 456, out readed))
                        {
                            CurrentAction = "Не удаётся прочитать параметры";
                            SetField("CurrentAction");
                            return false;
                        }
                        // A per-record reply holds a 64-byte rise message at 2, a 64-byte fall
                        // message at 66, ten 32-byte phone slots at 130..449, a 16-bit reaction
                        // delay at 450 and a 16-bit flag word at 452.
                        string RiseMessage = Encoding.ASCII.GetString(readed, 2, 64).Trim('\0');
                        string FallMessage = Encoding.ASCII.GetString(readed, 66, 64).Trim('\0');

                        string phones = "";
                        // Non-empty phone slots are appended with a trailing comma, and the last
                        // comma is trimmed afterwards. For example, the slots "111", "", "222"
                        // followed by seven empty slots give "111,222". Ten empty slots give an
                        // empty string.
                        for (int i = 0; i < 10; i++)
                        {
                            string p = Encoding.ASCII.GetString(readed, 130 + i * 32, 32).Trim('\0');
                            if (!String.IsNullOrEmpty(p)) phones += p + ",";
                        }

                        phones = phones.TrimEnd(',');
                        ushort ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 450, false);
                        // Only bit 0 of the flag word enables SMS, so 0x0003 and 0x0001 both read
                        // as enabled and 0x0002 as disabled.
                        bool sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 452, false) & 1) == 1;

                        // The switch copies the parsed values into the property group for index j
                        // and raises that group's notifications at once. Each record therefore
                        // becomes visible as soon as its own request succeeds.
                        switch (j)
                        {
                            case 0:
                                GPIO1_RiseMessage = RiseMessage;
                                GPIO1_FallMessage = FallMessage;
                                GPIO1_Phone = phones;
                                GPIO1_ReactionDelay = ReactionDelay;
                                GPIO1_SMS_ENABLED = sms_enabled;
                                SetField("GPIO1_RiseMessage");
                                SetField("GPIO1_FallMessage");
                                SetField("GPIO1_Phone");
                                SetField("GPIO1_ReactionDelay");
                                SetField("GPIO1_SMS_ENABLED");
                                break;
                            case 1:
                                GPIO2_RiseMessage = RiseMessage;
                                GPIO2_FallMessage = FallMessage;
                                GPIO2_Phone = phones;
                                GPIO2_ReactionDelay = ReactionDelay;
                                GPIO2_SMS_ENABLED = sms_enabled;
                                SetField("GPIO2_RiseMessage");
                                SetField("GPIO2_FallMessage");
                                SetField("GPIO2_Phone");
                                SetField("GPIO2_ReactionDelay");
                                SetField("GPIO2_SMS_ENABLED");
                                break;
                            case 2:
                                GPIO3_RiseMessage = RiseMessage;
                                GPIO3_FallMessage = FallMessage;
                                GPIO3_Phone = phones;
                                GPIO3_ReactionDelay = ReactionDelay;
                                GPIO3_SMS_ENABLED = sms_enabled;
                                SetField("GPIO3_RiseMessage");
                                SetField("GPIO3_FallMessage");
                                SetField("GPIO3_Phone");
                                SetField("GPIO3_ReactionDelay");
                                SetField("GPIO3_SMS_ENABLED");
                                break;
                            case 3:
                                EL1501X1_RiseMessage = RiseMessage;
                                EL1501X1_FallMessage = FallMessage;
                                EL1501X1_Phone = phones;
                                EL1501X1_ReactionDelay = ReactionDelay;
                                EL1501X1_SMS_ENABLED = sms_enabled;
                                SetField("EL1501X1_RiseMessage");
                                SetField("EL1501X1_FallMessage");
                                SetField("EL1501X1_Phone");
                                SetField("EL1501X1_ReactionDelay");
                                SetField("EL1501X1_SMS_ENABLED");
                                break;
                            case 4:
                                EL1501X2_RiseMessage = RiseMessage;
                                EL1501X2_FallMessage = FallMessage;
                                EL1501X2_Phone = phones;
                                EL1501X2_ReactionDelay = ReactionDelay;
                                EL1501X2_SMS_ENABLED = sms_enabled;
                                SetField("EL1501X2_RiseMessage");
                                SetField("EL1501X2_FallMessage");
                                SetField("EL1501X2_Phone");
                                SetField("EL1501X2_ReactionDelay");
                                SetField("EL1501X2_SMS_ENABLED");
                                break;
                            case 5:
                                EL1501X3_RiseMessage = RiseMessage;
                                EL1501X3_FallMessage = FallMessage;
                                EL1501X3_Phone = phones;
                                EL1501X3_ReactionDelay = ReactionDelay;
                                EL1501X3_SMS_ENABLED = sms_enabled;
                                SetField("EL1501X3_RiseMessage");
                                SetField("EL1501X3_FallMessage");
                                SetField("EL1501X3_Phone");
                                SetField("EL1501X3_ReactionDelay");
                                SetField("EL1501X3_SMS_ENABLED");
                                break;
                            case 6:
                                EL1501X4_RiseMessage = RiseMessage;
                                EL1501X4_FallMessage = FallMessage;
                                EL1501X4_Phone = phones;
                                EL1501X4_ReactionDelay = ReactionDelay;
                                EL1501X4_SMS_ENABLED = sms_enabled;
                                SetField("EL1501X4_RiseMessage");
                                SetField("EL1501X4_FallMessage");
                                SetField("EL1501X4_Phone");
                                SetField("EL1501X4_ReactionDelay");
                                SetField("EL1501X4_SMS_ENABLED");
                                break;
                            case 7:
                                EL1501X5_RiseMessage = RiseMessage;
                                EL1501X5_FallMessage = FallMessage;
                                EL1501X5_Phone = phones;
                                EL1501X5_ReactionDelay = ReactionDelay;
                                EL1501X5_SMS_ENABLED = sms_enabled;
                                SetField("EL1501X5_RiseMessage");
                                SetField("EL1501X5_FallMessage");
                                SetField("EL1501X5_Phone");
                                SetField("EL1501X5_ReactionDelay");
                                SetField("EL1501X5_SMS_ENABLED");
                                break;
                            case 8:
                                EL1501X6_RiseMessage = RiseMessage;
                                EL1501X6_FallMessage = FallMessage;
                                EL1501X6_Phone = phones;
                                EL1501X6_ReactionDelay = ReactionDelay;
                                EL1501X6_SMS_ENABLED = sms_enabled;
                                SetField("EL1501X6_RiseMessage");
                                SetField("EL1501X6_FallMessage");
                                SetField("EL1501X6_Phone");
                                SetField("EL1501X6_ReactionDelay");
                                SetField("EL1501X6_SMS_ENABLED");
                                break;
                            case 9:
                                EL1501X7_RiseMessage = RiseMessage;
                                EL1501X7_FallMessage = FallMessage;
                                EL1501X7_Phone = phones;
                                EL1501X7_ReactionDelay = ReactionDelay;
                                EL1501X7_SMS_ENABLED = sms_enabled;
                                SetField("EL1501X7_RiseMessage");
                                SetField("EL1501X7_FallMessage");
                                SetField("EL1501X7_Phone");
                                SetField("EL1501X7_ReactionDelay");
                                SetField("EL1501X7_SMS_ENABLED");
                                break;
                            case 10:
                                EL1501X8_RiseMessage = RiseMessage;
                                EL1501X8_FallMessage = FallMessage;
                                EL1501X8_Phone = phones;
                                EL1501X8_ReactionDelay = ReactionDelay;
                                EL1501X8_SMS_ENABLED = sms_enabled;
                                SetField("EL1501X8_RiseMessage");
                                SetField("EL1501X8_FallMessage");
                                SetField("EL1501X8_Phone");
                                SetField("EL1501X8_ReactionDelay");
                                SetField("EL1501X8_SMS_ENABLED");
                                break;
                            case 11:
                                SIMCHANGED_RiseMessage = RiseMessage;
                                SIMCHANGED_FallMessage = FallMessage;
                                SIMCHANGED_Phone = phones;
                                SIMCHANGED_ReactionDelay = ReactionDelay;
                                SIMCHANGED_SMS_ENABLED = sms_enabled;
                                SetField("SIMCHANGED_RiseMessage");
                                SetField("SIMCHANGED_FallMessage");
                                SetField("SIMCHANGED_Phone");
                                SetField("SIMCHANGED_ReactionDelay");
                                SetField("SIMCHANGED_SMS_ENABLED");
                                break;

                        }
                    }
                } else
                {
                    // The older formats return all records in one reply. ExecRequest is given 496
                    // below 66415, when only the three GPIO records exist, and 1972 at exactly
                    // 66415, when there are twelve. Versions at 66416 and above never reach this
                    // branch.
                    if (!ExecRequest(q, (UInt16)(fwVerIntRepr < 66415 ? 496 : 1972), out readed))
                    {
                        CurrentAction = "Не удаётся прочитать параметры";
                        SetField("CurrentAction");
                        return false;
                    }
                    // In both single-reply layouts each record is 164 bytes: rise 64, fall 64, one
                    // 32-byte phone string, delay 2 and flags 2. Record n begins at 2 + 164n, so
                    // GPIO2 starts at 166 and GPIO3 at 330, and three records end at offset 493.
                    if (fwVerIntRepr < 66415)
                    {
                        // Unlike the per-record format, each record here has one 32-byte phone
                        // field, stored as read after trimming NULs from both ends.
                        string GPIO1_RiseMessage = Encoding.ASCII.GetString(readed, 2, 64).Trim('\0');
                        string GPIO1_FallMessage = Encoding.ASCII.GetString(readed, 66, 64).Trim('\0');
                        string GPIO1_phones = Encoding.ASCII.GetString(readed, 130, 32).Trim('\0');
                        ushort GPIO1_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 162, false);
                        bool GPIO1_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 164, false) & 0b1) == 1;

                        string GPIO2_RiseMessage = Encoding.ASCII.GetString(readed, 166, 64).Trim('\0');
                        string GPIO2_FallMessage = Encoding.ASCII.GetString(readed, 230, 64).Trim('\0');
                        string GPIO2_phones = Encoding.ASCII.GetString(readed, 294, 32).Trim('\0');
                        ushort GPIO2_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 326, false);
                        bool GPIO2_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 328, false) & 0b1) == 1;

                        string GPIO3_RiseMessage = Encoding.ASCII.GetString(readed, 330, 64).Trim('\0');
                        string GPIO3_FallMessage = Encoding.ASCII.GetString(readed, 394, 64).Trim('\0');
                        string GPIO3_phones = Encoding.ASCII.GetString(readed, 458, 32).Trim('\0');
                        ushort GPIO3_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 490, false);
                        bool GPIO3_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 492, false) & 0b1) == 1;
                        // The locals reuse the property names, so these assignments need "this."
                        // to reach the properties. The phone and enable locals are spelled
                        // differently and need no prefix.
                        this.GPIO1_RiseMessage = GPIO1_RiseMessage;
                        this.GPIO1_FallMessage = GPIO1_FallMessage;
                        GPIO1_Phone = GPIO1_phones;
                        this.GPIO1_ReactionDelay = GPIO1_ReactionDelay;
                        GPIO1_SMS_ENABLED = GPIO1_sms_enabled;
                        this.GPIO2_RiseMessage = GPIO2_RiseMessage;
                        this.GPIO2_FallMessage = GPIO2_FallMessage;
                        GPIO2_Phone = GPIO2_phones;
                        this.GPIO2_ReactionDelay = GPIO2_ReactionDelay;
                        GPIO2_SMS_ENABLED = GPIO2_sms_enabled;
                        this.GPIO3_RiseMessage = GPIO3_RiseMessage;
                        this.GPIO3_FallMessage = GPIO3_FallMessage;
                        GPIO3_Phone = GPIO3_phones;
                        this.GPIO3_ReactionDelay = GPIO3_ReactionDelay;
                        GPIO3_SMS_ENABLED = GPIO3_sms_enabled;

                        SetField("GPIO1_RiseMessage");
                        SetField("GPIO1_FallMessage");
                        SetField("GPIO1_Phone");
                        SetField("GPIO1_ReactionDelay");
                        SetField("GPIO1_SMS_ENABLED");

                        SetField("GPIO2_RiseMessage");
                        SetField("GPIO2_FallMessage");
                        SetField("GPIO2_Phone");
                        SetField("GPIO2_ReactionDelay");
                        SetField("GPIO2_SMS_ENABLED");

                        SetField("GPIO3_RiseMessage");
                        SetField("GPIO3_FallMessage");
                        SetField("GPIO3_Phone");
                        SetField("GPIO3_ReactionDelay");
                        SetField("GPIO3_SMS_ENABLED");

                    } else
                    {
                        // The twelve-record layout opens with the same three GPIO records at the
                        // same offsets as the three-record branch, so a change to the record shape
                        // must be made in both branches.
                        string GPIO1_RiseMessage = Encoding.ASCII.GetString(readed, 2, 64).Trim('\0');
                        string GPIO1_FallMessage = Encoding.ASCII.GetString(readed, 66, 64).Trim('\0');
                        string GPIO1_phones = Encoding.ASCII.GetString(readed, 130, 32).Trim('\0');
                        ushort GPIO1_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 162, false);
                        bool GPIO1_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 164, false) & 0b1) == 1;

                        string GPIO2_RiseMessage = Encoding.ASCII.GetString(readed, 166, 64).Trim('\0');
                        string GPIO2_FallMessage = Encoding.ASCII.GetString(readed, 230, 64).Trim('\0');
                        string GPIO2_phones = Encoding.ASCII.GetString(readed, 294, 32).Trim('\0');
                        ushort GPIO2_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 326, false);
                        bool GPIO2_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 328, false) & 0b1) == 1;

                        string GPIO3_RiseMessage = Encoding.ASCII.GetString(readed, 330, 64).Trim('\0');
                        string GPIO3_FallMessage = Encoding.ASCII.GetString(readed, 394, 64).Trim('\0');
                        string GPIO3_phones = Encoding.ASCII.GetString(readed, 458, 32).Trim('\0');
                        ushort GPIO3_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 490, false);
                        bool GPIO3_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 492, false) & 0b1) == 1;

                        // The EL1501X records follow at 494, 658, 822, 986, 1150, 1314, 1478 and
                        // 1642, each starting 164 bytes after the previous one. Within a record,
                        // the delay sits at start + 160 and the flags at start + 162. For example,
                        // the first starts at 2 + 164*3 = 494, so its delay is at 654 and its
                        // flags at 656.
                        string x1a1_RiseMessage = Encoding.ASCII.GetString(readed, 494, 64).Trim('\0');
                        string x1a1_FallMessage = Encoding.ASCII.GetString(readed, 558, 64).Trim('\0');
                        string x1a1_phones = Encoding.ASCII.GetString(readed, 622, 32).Trim('\0');
                        ushort x1a1_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 654, false);
                        bool x1a1_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 656, false) & 0b1) == 1;
                        string x1a2_RiseMessage = Encoding.ASCII.GetString(readed, 658, 64).Trim('\0');
                        string x1a2_FallMessage = Encoding.ASCII.GetString(readed, 722, 64).Trim('\0');
                        string x1a2_phones = Encoding.ASCII.GetString(readed, 786, 32).Trim('\0');
                        ushort x1a2_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 818, false);
                        bool x1a2_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 820, false) & 0b1) == 1;

                        string x1a3_RiseMessage = Encoding.ASCII.GetString(readed, 822, 64).Trim('\0');
                        string x1a3_FallMessage = Encoding.ASCII.GetString(readed, 886, 64).Trim('\0');
                        string x1a3_phones = Encoding.ASCII.GetString(readed, 950, 32).Trim('\0');
                        ushort x1a3_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 982,false);
                        bool x1a3_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 984, false) & 0b1) == 1;

                        string x1a4_RiseMessage = Encoding.ASCII.GetString(readed, 986, 64).Trim('\0');
                        string x1a4_FallMessage = Encoding.ASCII.GetString(readed, 1050, 64).Trim('\0');
                        string x1a4_phones = Encoding.ASCII.GetString(readed, 1114, 32).Trim('\0');
                        ushort x1a4_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 1146, false);
                        bool x1a4_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 1148, false) & 0b1) == 1;

                        string x1a5_RiseMessage = Encoding.ASCII.GetString(readed, 1150, 64).Trim('\0');
                        string x1a5_FallMessage = Encoding.ASCII.GetString(readed, 1214, 64).Trim('\0');
                        string x1a5_phones = Encoding.ASCII.GetString(readed, 1278, 32).Trim('\0');
                        ushort x1a5_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 1310, false);
                        bool x1a5_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 1312, false) & 0b1) == 1;

                        string x1a6_RiseMessage = Encoding.ASCII.GetString(readed, 1314, 64).Trim('\0');
                        string x1a6_FallMessage = Encoding.ASCII.GetString(readed, 1378, 64).Trim('\0');
                        string x1a6_phones = Encoding.ASCII.GetString(readed, 1442, 32).Trim('\0');
                        ushort x1a6_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 1474, false);
                        bool x1a6_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 1476, false) & 0b1) == 1;

                        string x1a7_RiseMessage = Encoding.ASCII.GetString(readed, 1478, 64).Trim('\0');
                        string x1a7_FallMessage = Encoding.ASCII.GetString(readed, 1542, 64).Trim('\0');
                        string x1a7_phones = Encoding.ASCII.GetString(readed, 1606, 32).Trim('\0');
                        ushort x1a7_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 1638, false);
                        bool x1a7_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 1640, false) & 0b1) == 1;

                        string x1a8_RiseMessage = Encoding.ASCII.GetString(readed, 1642, 64).Trim('\0');
                        string x1a8_FallMessage = Encoding.ASCII.GetString(readed, 1706, 64).Trim('\0');
                        string x1a8_phones = Encoding.ASCII.GetString(readed, 1770, 32).Trim('\0');
                        ushort x1a8_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 1802, false);
                        bool x1a8_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 1804, false) & 0b1) == 1;

                         // The SIM-change record is record 11, at 2 + 164*11 = 1806. Its flag word
                         // at 1968..1969 is the last field read from this reply.
                         string SIM_RiseMessage = Encoding.ASCII.GetString(readed, 1806, 64).Trim('\0');
                        string SIM_FallMessage = Encoding.ASCII.GetString(readed, 1870, 64).Trim('\0');
                        string SIM_phones = Encoding.ASCII.GetString(readed, 1934, 32).Trim('\0');
                        ushort SIM_ReactionDelay = ArrayExtensions.XFGetUInt16(readed, 1966, false);
                        bool SIM_sms_enabled = (ArrayExtensions.XFGetUInt16(readed, 1968, false) & 0b1) == 1;




                        // In this branch every group is assigned before any notification is
                        // raised, so the views update together once the whole reply has been
                        // parsed.
                        this.GPIO1_RiseMessage = GPIO1_RiseMessage;
                        this.GPIO1_FallMessage = GPIO1_FallMessage;
                        GPIO1_Phone = GPIO1_phones;
                        this.GPIO1_ReactionDelay = GPIO1_ReactionDelay;
                        GPIO1_SMS_ENABLED = GPIO1_sms_enabled;

                        this.GPIO2_RiseMessage = GPIO2_RiseMessage;
                        this.GPIO2_FallMessage = GPIO2_FallMessage;
                        GPIO2_Phone = GPIO2_phones;
                        this.GPIO2_ReactionDelay = GPIO2_ReactionDelay;
                        GPIO2_SMS_ENABLED = GPIO2_sms_enabled;


                        this.GPIO3_RiseMessage = GPIO3_RiseMessage;
                        this.GPIO3_FallMessage = GPIO3_FallMessage;
                        GPIO3_Phone = GPIO3_phones;
                        this.GPIO3_ReactionDelay = GPIO3_ReactionDelay;
                        GPIO3_SMS_ENABLED = GPIO3_sms_enabled;

                        EL1501X1_RiseMessage = x1a1_RiseMessage;
                        EL1501X1_FallMessage = x1a1_FallMessage;
                        EL1501X1_Phone = x1a1_phones;
                        EL1501X1_ReactionDelay = x1a1_ReactionDelay;
                        EL1501X1_SMS_ENABLED = x1a1_sms_enabled;


                        EL1501X2_RiseMessage = x1a2_RiseMessage;
                        EL1501X2_FallMessage = x1a2_FallMessage;
                        EL1501X2_Phone = x1a2_phones;
                        EL1501X2_ReactionDelay = x1a2_ReactionDelay;
                        EL1501X2_SMS_ENABLED = x1a2_sms_enabled;


                        EL1501X3_RiseMessage = x1a3_RiseMessage;
                        EL1501X3_FallMessage = x1a3_FallMessage;
                        EL1501X3_Phone = x1a3_phones;
                        EL1501X3_ReactionDelay = x1a3_ReactionDelay;
                        EL1501X3_SMS_ENABLED = x1a3_sms_enabled;

                        EL1501X4_RiseMessage = x1a4_RiseMessage;
                        EL1501X4_FallMessage = x1a4_FallMessage;
                        EL1501X4_Phone = x1a4_phones;
                        EL1501X4_ReactionDelay = x1a4_ReactionDelay;
                        EL1501X4_SMS_ENABLED = x1a4_sms_enabled;


                        EL1501X5_RiseMessage = x1a5_RiseMessage;
                        EL1501X5_FallMessage = x1a5_FallMessage;
                        EL1501X5_Phone = x1a5_phones;
                        EL1501X5_ReactionDelay = x1a5_ReactionDelay;
                        EL1501X5_SMS_ENABLED = x1a5_sms_enabled;

                        EL1501X6_RiseMessage = x1a6_RiseMessage;
                        EL1501X6_FallMessage = x1a6_FallMessage;
                        EL1501X6_Phone = x1a6_phones;
                        EL1501X6_ReactionDelay = x1a6_ReactionDelay;
                        EL1501X6_SMS_ENABLED = x1a6_sms_enabled;

                        EL1501X7_RiseMessage = x1a7_RiseMessage;
                        EL1501X7_FallMessage = x1a7_FallMessage;
                        EL1501X7_Phone = x1a7_phones;
                        EL1501X7_ReactionDelay = x1a7_ReactionDelay;
                        EL1501X7_SMS_ENABLED = x1a7_sms_enabled;

                        EL1501X8_RiseMessage = x1a8_RiseMessage;
                        EL1501X8_FallMessage = x1a8_FallMessage;
                        EL1501X8_Phone = x1a8_phones;
                        EL1501X8_ReactionDelay = x1a8_ReactionDelay;
                        EL1501X8_SMS_ENABLED = x1a8_sms_enabled;

                        SIMCHANGED_RiseMessage = SIM_RiseMessage;
                        SIMCHANGED_FallMessage = SIM_FallMessage;
                        SIMCHANGED_Phone = SIM_phones;
                        SIMCHANGED_ReactionDelay = SIM_ReactionDelay;
                        SIMCHANGED_SMS_ENABLED = SIM_sms_enabled;

                        SetField("GPIO1_RiseMessage");
                        SetField("GPIO1_FallMessage");
                        SetField("GPIO1_Phone");
                        SetField("GPIO1_ReactionDelay");
                        SetField("GPIO1_SMS_ENABLED");

                        SetField("GPIO2_RiseMessage");
                        SetField("GPIO2_FallMessage");
                        SetField("GPIO2_Phone");
                        SetField("GPIO2_ReactionDelay");
                        SetField("GPIO2_SMS_ENABLED");

                        SetField("GPIO3_RiseMessage");
                        SetField("GPIO3_FallMessage");
                        SetField("GPIO3_Phone");
                        SetField("GPIO3_ReactionDelay");
                        SetField("GPIO3_SMS_ENABLED");

                        SetField("EL1501X1_RiseMessage");
                        SetField("EL1501X1_FallMessage");
                        SetField("EL1501X1_Phone");
                        SetField("EL1501X1_ReactionDelay");
                        SetField("EL1501X1_SMS_ENABLED");

                        SetField("EL1501X2_RiseMessage");
                        SetField("EL1501X2_FallMessage");
                        SetField("EL1501X2_Phone");
                        SetField("EL1501X2_ReactionDelay");
                        SetField("EL1501X2_SMS_ENABLED");

                        SetField("EL1501X3_RiseMessage");
                        SetField("EL1501X3_FallMessage");
                        SetField("EL1501X3_Phone");
                        SetField("EL1501X3_ReactionDelay");
                        SetField("EL1501X3_SMS_ENABLED");

                        SetField("EL1501X4_RiseMessage");
                        SetField("EL1501X4_FallMessage");
                        SetField("EL1501X4_Phone");
                        SetField("EL1501X4_ReactionDelay");
                        SetField("EL1501X4_SMS_ENABLED");

                        SetField("EL1501X5_RiseMessage");
                        SetField("EL1501X5_FallMessage");
                        SetField("EL1501X5_Phone");
                        SetField("EL1501X5_ReactionDelay");
                        SetField("EL1501X5_SMS_ENABLED");

                        SetField("EL1501X6_RiseMessage");
                        SetField("EL1501X6_FallMessage");
                        SetField("EL1501X6_Phone");
                        SetField("EL1501X6_ReactionDelay");
                        SetField("EL1501X6_SMS_ENABLED");

                        SetField("EL1501X7_RiseMessage");
                        SetField("EL1501X7_FallMessage");
                        SetField("EL1501X7_Phone");
                        SetField("EL1501X7_ReactionDelay");
                        SetField("EL1501X7_SMS_ENABLED");

                        SetField("EL1501X8_RiseMessage");
                        SetField("EL1501X8_FallMessage");
                        SetField("EL1501X8_Phone");
                        SetField("EL1501X8_ReactionDelay");
                        SetField("EL1501X8_SMS_ENABLED");

                        SetField("SIMCHANGED_RiseMessage");
                        SetField("SIMCHANGED_FallMessage");
                        SetField("SIMCHANGED_Phone");
                        SetField("SIMCHANGED_ReactionDelay");
                        SetField("SIMCHANGED_SMS_ENABLED");
                    }
                }
            }
            // The network block runs for ReadAll or ReadNetworkParameters and reads eight records
            // in one request.
            if (level == ReadLevel.ReadAll || level == ReadLevel.ReadNetworkParameters)
            {


                // ExecRequest is given 129 below 66404 and 215 from 66404 on. The difference, 215
                // - 129 = 86, equals the credential widening that k accounts for below.
                q = ConstructRead1103Query(3, 0, RHR_TYPE.RHR_SN, RHR_TYPE.RHR_FW, RHR_TYPE.RHR_IMEI, RHR_TYPE.RHR_OPName, RHR_TYPE.RHR_SignalLevel, RHR_TYPE.RHR_DevType, RHR_TYPE.RHR_AuthParams, RHR_TYPE.RHR_Clock);
                if (!ExecRequest(q, (UInt16)(fwVerIntRepr < 66404 ? 129 : 215), out readed))
                {
                    CurrentAction = "Не удаётся прочитать параметры";
                    SetField("CurrentAction");
                    return false;
                }

                // This reply starts with bytes at 2..5 that are not parsed here. Then come the
                // version at 6..8, the IMEI at 9..23, the operator name at 24..48, the signal
                // level at 49..52 and DevCode at 53..54. From the credentials on, its offsets are
                // one greater than in the bulk reply.
                FW = string.Format("{0}.{1}.{2}", readed[6], readed[7], readed[8]);
                IMEI = Encoding.ASCII.GetString(readed, 9, 15);
                OpName = Encoding.ASCII.GetString(readed, 24, 25).Trim('\0');
                SignalLevel = ArrayExtensions.XFGetInt32(readed, 49);
                DevCode = ArrayExtensions.XFGetUInt16(readed, 53);

                // Here the credential widths switch on version 66404 rather than on reply length,
                // with the same widths and the same k of 86. Narrow layout: APN 55..79, Login
                // 80..99, Password 100..119, options byte at 120. Wide layout: APN 55..105, Login
                // 106..155, Password 156..205, options byte at 206.
                int k = 0;
                if (fwVerIntRepr < 66404)
                {
                    APN = Encoding.ASCII.GetString(readed, 55, 25).Trim('\0');
                    Login = Encoding.ASCII.GetString(readed, 80, 20).Trim('\0');
                    Password = Encoding.ASCII.GetString(readed, 100, 20).Trim('\0');

                    APNLength = 25;
                    LoginLength = 20;
                    PasswordLength = 20;
                } else
                {
                    APN = Encoding.ASCII.GetString(readed, 55, 51).Trim('\0');
                    Login = Encoding.ASCII.GetString(readed, 106, 50).Trim('\0');
                    Password = Encoding.ASCII.GetString(readed, 156, 50).Trim('\0');
                    k = 106 - 20;
                    APNLength = 51;
                    LoginLength = 50;
                    PasswordLength = 50;
                }
                // The options byte packs AutoDetectNetworkSettings in bits 0..6 and PreferedSim in
                // bit 7, exactly as in the bulk reply.
                Console.WriteLine("Autodetect: {0}", readed[120 + k]);
                AutoDetectNetworkSettings = (byte)(readed[120 + k] & 0b01111111);
                PreferedSim = (byte)(readed[120 + k] >> 7);
                // The six bytes after the options byte hold a clock structure that is only logged,
                // as hyphen-separated hex pairs, and is not stored.
                Console.WriteLine("Clock struct: {0}", BitConverter.ToString(readed, 121 + k, 6));
                // fwVerIntRepr is refreshed from this reply's version bytes. The credential layout
                // above was chosen with the earlier value, and the version tests that follow use
                // the refreshed one.
                fwVerIntRepr = (readed[6] << 16) | (readed[7] << 8) | readed[8];
                // From 65551 on, the ICCID is 21 characters and ExecRequest is given 25. Older
                // firmware sends 19 characters and is given 23. In both cases NULs are removed
                // from the whole string.
                if (fwVerIntRepr >= 65551)
                {
                    q = ConstructRead1103Query(3, 0, RHR_TYPE.RHR_ICCID);
                    if (!ExecRequest(q, 25, out readed))
                    {
                        CurrentAction = "Не удаётся прочитать параметры";
                        SetField("CurrentAction");
                        return false;
                    }
                    ICCID = Encoding.ASCII.GetString(readed, 2, 21).Replace("\0","");
                } else
                {
                    q = ConstructRead1103Query(3, 0, RHR_TYPE.RHR_ICCID);
                    if (!ExecRequest(q, 23, out readed))
                    {
                        CurrentAction = "Не удаётся прочитать параметры";
                        SetField("CurrentAction");
                        return false;
                    }
                    ICCID = Encoding.ASCII.GetString(readed, 2, 19).Replace("\0", "");
                }


                // From 65553 on, the SMS centre number is read. Unlike most failures, a failed
                // request here only sets the error text and reading continues. The previous
                // SMSCenterNumber is then kept, and the method can still return true.
                if (fwVerIntRepr >= 65553)
                {
                    q = ConstructRead1103Query(3, 0, RHR_TYPE.RHR_SMSCenterNumber);
                    if (!ExecRequest(q, 24, out readed))
                    {
                        CurrentAction = "Не удаётся прочитать параметры";
                        SetField("CurrentAction");
                    } else
                    {
                        SMSCenterNumber = Encoding.ASCII.GetString(readed, 2, 20).Replace("\0", "").Replace("ÿ","");
                        Console.WriteLine("SMSC: {0}", BitConverter.ToString(readed));
                    }

                }


                // From 65560 on, the GPRS class record is read and its two controls are shown;
                // older versions collapse them.
                if (fwVerIntRepr >= 65560)
                {
                    // Dispatcher.Invoke runs the visibility change on the window's dispatcher
                    // thread at Background priority and waits for it to finish before the request
                    // below is sent.
                    Window.Dispatcher.Invoke(() =>
                    {
                        Window.GPRSClass.Visibility = Visibility.Visible;
                        Window.EdgeEnable.Visibility = Visibility.Visible;

                    }, DispatcherPriority.Background);
                    q = ConstructRead1103Query(3, 0, RHR_TYPE.RHR_GPRSClass);
                    // As with the SMS centre number, a failed GPRS read is not fatal: the error
                    // text is set and the block carries on.
                    if (!ExecRequest(q, 6, out readed))
                    {
                        CurrentAction = "Не удаётся прочитать параметры";
                        SetField("CurrentAction");
                    } else
                    {
                        // The word at offset 2 splits like the bulk reply's: high byte to
                        // EdgeEnabled, low byte to GPRSClass. For example, 0x0008 gives 0 and 8.
                        UInt16 edgedata = ArrayExtensions.XFGetUInt16(readed, 2);
                        EdgeEnabled = (byte)((edgedata >> 8) & 0xFF);
                        GPRSClass = (byte)(edgedata & 0xFF);
                        Console.WriteLine("EdgeEnabled: {0}", EdgeEnabled);
                        SetField("EdgeEnabled");
                        SetField("GPRSClass");
                        Console.WriteLine("edgedata: {0}", edgedata);
                    }
                } else
                {
                    Window.Dispatcher.Invoke(() =>
                    {
                        Window.GPRSClass.Visibility = Visibility.Collapsed;
                        Window.EdgeEnable.Visibility = Visibility.Collapsed;
                    }, DispatcherPriority.Background);
                }
                // The notifications for the network values are raised only after every request in
                // this block, including the optional ones, has finished.
                SetField("Model");
                SetField("FW");
                SetField("IMEI");
                SetField("ICCID");
                SetField("OpName");
                SetField("SignalLevel");
                SetField("APN");
                SetField("DevCode");
                SetField("Login");
                SetField("Password");
                SetField("LockCode");
                SetField("SMSCenterNumber");
                SetField("AutoDetectNetworkSettings");
                SetField("PreferedSim");
                SetField("APNLength");
                SetField("LoginLength");
                SetField("PasswordLength");
                Console.WriteLine("Readed");
                Console.WriteLine("FW: {0:X}", fwVerIntRepr);
                Console.WriteLine(OpName);
            }




            // Each connection block requests the same nine records for one connection index and
            // parses one shared reply layout. The indexes are 0, 1 and 2 for sockets 1..3, 3 and 4
            // for the two servers, and 5 for the event server.
            if (level == ReadLevel.ReadAll || level == ReadLevel.ReadSocket1)
            {

                q = ConstructRead1103Query(3, 0, RHR_TYPE.RHR_GetConnectionStatus, RHR_TYPE.RHR_TransparentParams, RHR_TYPE.RHR_Mode, RHR_TYPE.RHR_ConnectionEnabled, RHR_TYPE.RHR_USARTTimeout, RHR_TYPE.RHR_ShedulerParams, RHR_TYPE.RHR_ConnectionStructs, RHR_TYPE.RHR_Identification, RHR_TYPE.RHR_IdentificationString);
                // ExecRequest is given 321 from 65564 on, when eight address records exist, and
                // 151 before, when there are three. A failure returns false without changing
                // CurrentAction.
                if (!ExecRequest(q, (UInt16)(fwVerIntRepr >= 65564 ? 321 : 151), out readed, 3)) return false;

                // The reply header holds the connection status at 2 (any non-zero value counts as
                // connected), baud at 3, frame parameters at 4, interface at 5, protocol at 7, the
                // enabled flag at 8, the UART timeout at 9..10 and the scheduler mask at 11..14.
                // Byte 6 is not read.
                ConnectionStatus1 = readed[2] > 0;
                Socket1Baud = readed[3];
                Socket1FrameParameters = readed[4];
                Socket1Interface = readed[5];
                Socket1Protocol = readed[7];
                Socket1Enabled = readed[8];

                Socket1UARTTimeout = PeltaDor.ArrayExtensions.XFGetUInt16(readed, 9);
                Socket1SchedulerMask = PeltaDor.ArrayExtensions.XFGetUInt32(readed, 11);

                UInt16 s1a1family = ArrayExtensions.XFGetUInt16(readed, 15);
                UInt16 S1A1Port = ArrayExtensions.XFGetUInt16(readed, 19);
                string S1A1IP = s1a1family == 4 ? Encoding.ASCII.GetString(readed, 21, 28) : $"{readed[21]}.{readed[22]}.{readed[23]}.{readed[24]}";
                UInt16 s1a2family = ArrayExtensions.XFGetUInt16(readed, 49);
                UInt16 S1A2Port = ArrayExtensions.XFGetUInt16(readed, 53);
                string S1A2IP = s1a2family == 4 ? Encoding.ASCII.GetString(readed, 55, 28) : $"{readed[55]}.{readed[56]}.{readed[57]}.{readed[58]}";
                UInt16 s1a3family = ArrayExtensions.XFGetUInt16(readed, 83);
                UInt16 S1A3Port = ArrayExtensions.XFGetUInt16(readed, 87);
                string S1A3IP = s1a3family == 4 ? Encoding.ASCII.GetString(readed, 89, 28) : $"{readed[89]}.{readed[90]}.{readed[91]}.{readed[92]}";
                // From 65564 on there are eight records, at 15, 49, 83, 117, 151, 185, 219 and
                // 253, and the last ends at 286. Older replies hold three records, ending at 116,
                // and the address list gets only three pairs.
                if (fwVerIntRepr >= 65564)
                {
                    UInt16 s1a4family = ArrayExtensions.XFGetUInt16(readed, 117);
                    UInt16 S1A4Port = ArrayExtensions.XFGetUInt16(readed, 121);
                    string S1A4IP = s1a4family == 4 ? Encoding.ASCII.GetString(readed, 123, 28) : $"{readed[123]}.{readed[124]}.{readed[125]}.{readed[126]}";
                    UInt16 s1a5family = ArrayExtensions.XFGetUInt16(readed, 151);
                    UInt16 S1A5Port = ArrayExtensions.XFGetUInt16(readed, 155);
                    string S1A5IP = s1a5family == 4 ? Encoding.ASCII.GetString(readed, 157, 28) : $"{readed[157]}.{readed[158]}.{readed[159]}.{readed[160]}";
                    UInt16 s1a6family = ArrayExtensions.XFGetUInt16(readed, 185);
                    UInt16 S1A6Port = ArrayExtensions.XFGetUInt16(readed, 189);
                    string S1A6IP = s1a6family == 4 ? Encoding.ASCII.GetString(readed, 191, 28) : $"{readed[191]}.{readed[192]}.{readed[193]}.{readed[194]}";
                    UInt16 s1a7family = ArrayExtensions.XFGetUInt16(readed, 219);
                    UInt16 S1A7Port = ArrayExtensions.XFGetUInt16(readed, 223);
                    string S1A7IP = s1a7family == 4 ? Encoding.ASCII.GetString(readed, 225, 28) : $"{readed[225]}.{readed[226]}.{readed[227]}.{readed[228]}";
                    UInt16 s1a8family = ArrayExtensions.XFGetUInt16(readed, 253);
                    UInt16 S1A8Port = ArrayExtensions.XFGetUInt16(readed, 257);
                    string S1A8IP = s1a8family == 4 ? Encoding.ASCII.GetString(readed, 259, 28) : $"{readed[259]}.{readed[260]}.{readed[261]}.{readed[262]}";

                    Socket1AddressList = String.Format
                    (
                    $"{S1A1IP}:{S1A1Port}\t{S1A2IP}:{S1A2Port}\t{S1A3IP}:{S1A3Port}\t{S1A4IP}:{S1A4Port}\t{S1A5IP}:{S1A5Port}\t{S1A6IP}:{S1A6Port}\t{S1A7IP}:{S1A7Port}\t{S1A8IP}:{S1A8Port}"
                    );
                } else
                {
                    Socket1AddressList = String.Format
                    (
                    $"{S1A1IP}:{S1A1Port}\t{S1A2IP}:{S1A2Port}\t{S1A3IP}:{S1A3Port}"
                    );
                }
                // Identification data follows the address records. With eight records there are 16
                // bytes at 287 and a 16-byte custom ID at 303; with three records they sit at 117
                // and 133. Skip and Take build new arrays, and on a short reply Take returns fewer
                // bytes rather than throwing.
                Socket1IdentificationParameters = readed.Skip(fwVerIntRepr >= 65564 ? 287 : 117).Take(16).ToArray();
                Socket1CustomID = readed.Skip(fwVerIntRepr >= 65564 ? 303 : 133).Take(16).ToArray();




                SetField("Socket1IdentificationParameters");
                SetField("Socket1CustomID");
                SetField("Socket1AddressList");
                SetField("Socket1Protocol");
                SetField("Socket1Baud");
                SetField("Socket1FrameParameters");
                SetField("Socket1Interface");
                SetField("ConnectionStatus1");
                SetField("Socket1Enabled");
                SetField("Socket1UARTTimeout");
                SetField("Socket1SchedulerMask");
            }
            // Socket 2 reads connection index 1 with exactly the socket 1 layout and offsets; only
            // the destination properties differ.
            if (level == ReadLevel.ReadAll || level == ReadLevel.ReadSocket2)
            {

                q = ConstructRead1103Query(3, 1, RHR_TYPE.RHR_GetConnectionStatus, RHR_TYPE.RHR_TransparentParams, RHR_TYPE.RHR_Mode, RHR_TYPE.RHR_ConnectionEnabled, RHR_TYPE.RHR_USARTTimeout, RHR_TYPE.RHR_ShedulerParams, RHR_TYPE.RHR_ConnectionStructs, RHR_TYPE.RHR_Identification, RHR_TYPE.RHR_IdentificationString);
                if (!ExecRequest(q, (UInt16)(fwVerIntRepr >= 65564 ? 321 : 151), out readed, 3)) return false;

                ConnectionStatus2 = readed[2] > 0;
                Socket2Baud = readed[3];
                Socket2FrameParameters = readed[4];
                Socket2Interface = readed[5];
                Socket2Protocol = readed[7];
                Socket2Enabled = readed[8];
                Socket2UARTTimeout = PeltaDor.ArrayExtensions.XFGetUInt16(readed, 9);
                Socket2SchedulerMask = PeltaDor.ArrayExtensions.XFGetUInt32(readed, 11);

                UInt16 s2a1family = ArrayExtensions.XFGetUInt16(readed, 15);
                UInt16 S2A1Port = ArrayExtensions.XFGetUInt16(readed, 19);
                string S2A1IP = s2a1family == 4 ? Encoding.ASCII.GetString(readed, 21, 28) : $"{readed[21]}.{readed[22]}.{readed[23]}.{readed[24]}";
                UInt16 s2a2family = ArrayExtensions.XFGetUInt16(readed, 49);
                UInt16 S2A2Port = ArrayExtensions.XFGetUInt16(readed, 53);
                string S2A2IP = s2a2family == 4 ? Encoding.ASCII.GetString(readed, 55, 28) : $"{readed[55]}.{readed[56]}.{readed[57]}.{readed[58]}";
                UInt16 s2a3family = ArrayExtensions.XFGetUInt16(readed, 83);
                UInt16 S2A3Port = ArrayExtensions.XFGetUInt16(readed, 87);
                string S2A3IP = s2a3family == 4 ? Encoding.ASCII.GetString(readed, 89, 28) : $"{readed[89]}.{readed[90]}.{readed[91]}.{readed[92]}";
                if (fwVerIntRepr >= 65564)
                {
                    UInt16 s2a4family = ArrayExtensions.XFGetUInt16(readed, 117);
                    UInt16 S2A4Port = ArrayExtensions.XFGetUInt16(readed, 121);
                    string S2A4IP = s2a4family == 4 ? Encoding.ASCII.GetString(readed, 123, 28) : $"{readed[123]}.{readed[124]}.{readed[125]}.{readed[126]}";
                    UInt16 s2a5family = ArrayExtensions.XFGetUInt16(readed, 151);
                    UInt16 S2A5Port = ArrayExtensions.XFGetUInt16(readed, 155);
                    string S2A5IP = s2a5family == 4 ? Encoding.ASCII.GetString(readed, 157, 28) : $"{readed[157]}.{readed[158]}.{readed[159]}.{readed[160]}";
                    UInt16 s2a6family = ArrayExtensions.XFGetUInt16(readed, 185);
                    UInt16 S2A6Port = ArrayExtensions.XFGetUInt16(readed, 189);
                    string S2A6IP = s2a6family == 4 ? Encoding.ASCII.GetString(readed, 191, 28) : $"{readed[191]}.{readed[192]}.{readed[193]}.{readed[194]}";
                    UInt16 s2a7family = ArrayExtensions.XFGetUInt16(readed, 219);
                    UInt16 S2A7Port = ArrayExtensions.XFGetUInt16(readed, 223);
                    string S2A7IP = s2a7family == 4 ? Encoding.ASCII.GetString(readed, 225, 28) : $"{readed[225]}.{readed[226]}.{readed[227]}.{readed[228]}";
                    UInt16 s2a8family = ArrayExtensions.XFGetUInt16(readed, 253);
                    UInt16 S2A8Port = ArrayExtensions.XFGetUInt16(readed, 257);
                    string S2A8IP = s2a8family == 4 ? Encoding.ASCII.GetString(readed, 259, 28) : $"{readed[259]}.{readed[260]}.{readed[261]}.{readed[262]}";
                    Socket2AddressList = String.Format($"{S2A1IP}:{S2A1Port}\t{S2A2IP}:{S2A2Port}\t{S2A3IP}:{S2A3Port}\t{S2A4IP}:{S2A4Port}\t{S2A5IP}:{S2A5Port}\t{S2A6IP}:{S2A6Port}\t{S2A7IP}:{S2A7Port}\t{S2A8IP}:{S2A8Port}");
                } else
                {
                    Socket2AddressList = String.Format($"{S2A1IP}:{S2A1Port}\t{S2A2IP}:{S2A2Port}\t{S2A3IP}:{S2A3Port}");
                }
                Socket2IdentificationParameters = readed.Skip(fwVerIntRepr >= 65564 ? 287 : 117).Take(16).ToArray();
                Socket2CustomID = readed.Skip(fwVerIntRepr >= 65564 ? 303 : 133).Take(16).ToArray();

                SetField("Socket2IdentificationParameters");
                SetField("Socket2CustomID");
                SetField("Socket2AddressList");
                SetField("Socket2Protocol");
                SetField("Socket2Baud");
                SetField("Socket2FrameParameters");
                SetField("Socket2Interface");
                SetField("ConnectionStatus2");
                SetField("Socket2Enabled");
                SetField("Socket2UARTTimeout");



                SetField("Socket2SchedulerMask");
            }
            // Socket 3 reads connection index 2, again with the socket 1 layout and offsets.
            if (level == ReadLevel.ReadAll || level == ReadLevel.ReadSocket3)
            {
                
                q = ConstructRead1103Query(3, 2, RHR_TYPE.RHR_GetConnectionStatus, RHR_TYPE.RHR_TransparentParams, RHR_TYPE.RHR_Mode, RHR_TYPE.RHR_ConnectionEnabled, RHR_TYPE.RHR_USARTTimeout, RHR_TYPE.RHR_ShedulerParams, RHR_TYPE.RHR_ConnectionStructs, RHR_TYPE.RHR_Identification, RHR_TYPE.RHR_IdentificationString);
                if (!ExecRequest(q, (UInt16)(fwVerIntRepr >= 65564 ? 321 : 151), out readed, 3)) return false;

                ConnectionStatus3 = readed[2] > 0;
                Socket3Baud = readed[3];
                Socket3FrameParameters = readed[4];
                Socket3Interface = readed[5];
                Socket3Protocol = readed[7];
                Socket3Enabled = readed[8];
                Socket3UARTTimeout = PeltaDor.ArrayExtensions.XFGetUInt16(readed, 9);
                Socket3SchedulerMask = PeltaDor.ArrayExtensions.XFGetUInt32(readed, 11);

                UInt16 s3a1family = ArrayExtensions.XFGetUInt16(readed, 15);
                UInt16 S3A1Port = ArrayExtensions.XFGetUInt16(readed, 19);
                string S3A1IP = s3a1family == 4 ? Encoding.ASCII.GetString(readed, 21, 28) : $"{readed[21]}.{readed[22]}.{readed[23]}.{readed[24]}";
                UInt16 s3a2family = ArrayExtensions.XFGetUInt16(readed, 49);
                UInt16 S3A2Port = ArrayExtensions.XFGetUInt16(readed, 53);
                string S3A2IP = s3a2family == 4 ? Encoding.ASCII.GetString(readed, 55, 28) : $"{readed[55]}.{readed[56]}.{readed[57]}.{readed[58]}";
                UInt16 s3a3family = ArrayExtensions.XFGetUInt16(readed, 83);
                UInt16 S3A3Port = ArrayExtensions.XFGetUInt16(readed, 87);
                string S3A3IP = s3a3family == 4 ? Encoding.ASCII.GetString(readed, 89, 28) : $"{readed[89]}.{readed[90]}.{readed[91]}.{readed[92]}";
                if (fwVerIntRepr >= 65564)
                {
                    UInt16 s3a4family = ArrayExtensions.XFGetUInt16(readed, 117);
                    UInt16 S3A4Port = ArrayExtensions.XFGetUInt16(readed, 121);
                    string S3A4IP = s3a4family == 4 ? Encoding.ASCII.GetString(readed, 123, 28) : $"{readed[123]}.{readed[124]}.{readed[125]}.{readed[126]}";
                    UInt16 s3a5family = ArrayExtensions.XFGetUInt16(readed, 151);
                    UInt16 S3A5Port = ArrayExtensions.XFGetUInt16(readed, 155);
                    string S3A5IP = s3a5family == 4 ? Encoding.ASCII.GetString(readed, 157, 28) : $"{readed[157]}.{readed[158]}.{readed[159]}.{readed[160]}";
                    UInt16 s3a6family = ArrayExtensions.XFGetUInt16(readed, 185);
                    UInt16 S3A6Port = ArrayExtensions.XFGetUInt16(readed, 189);
                    string S3A6IP = s3a6family == 4 ? Encoding.ASCII.GetString(readed, 191, 28) : $"{readed[191]}.{readed[192]}.{readed[193]}.{readed[194]}";
                    UInt16 s3a7family = ArrayExtensions.XFGetUInt16(readed, 219);
                    UInt16 S3A7Port = ArrayExtensions.XFGetUInt16(readed, 223);
                    string S3A7IP = s3a7family == 4 ? Encoding.ASCII.GetString(readed, 225, 28) : $"{readed[225]}.{readed[226]}.{readed[227]}.{readed[228]}";
                    UInt16 s3a8family = ArrayExtensions.XFGetUInt16(readed, 253);
                    UInt16 S3A8Port = ArrayExtensions.XFGetUInt16(readed, 257);
                    string S3A8IP = s3a8family == 4 ? Encoding.ASCII.GetString(readed, 259, 28) : $"{readed[259]}.{readed[260]}.{readed[261]}.{readed[262]}";
                    Socket3AddressList = String.Format($"{S3A1IP}:{S3A1Port}\t{S3A2IP}:{S3A2Port}\t{S3A3IP}:{S3A3Port}\t{S3A4IP}:{S3A4Port}\t{S3A5IP}:{S3A5Port}\t{S3A6IP}:{S3A6Port}\t{S3A7IP}:{S3A7Port}\t{S3A8IP}:{S3A8Port}");
                } else
                {
                    Socket3AddressList = String.Format($"{S3A1IP}:{S3A1Port}\t{S3A2IP}:{S3A2Port}\t{S3A3IP}:{S3A3Port}");
                }
                Socket3IdentificationParameters = readed.Skip(fwVerIntRepr >= 65564 ? 287 : 117).Take(16).ToArray();
                Socket3CustomID = readed.Skip(fwVerIntRepr >= 65564 ? 303 : 133).Take(16).ToArray();
                SetField("Socket3IdentificationParameters");
                SetField("Socket3CustomID");
                // The identification bytes are written to the console as hyphen-separated hex
                // pairs.
                Console.WriteLine("SIP3: {0}", BitConverter.ToString(Socket3IdentificationParameters));



                SetField("Socket3AddressList");
                SetField("Socket3Protocol");
                SetField("Socket3Baud");
                SetField("Socket3FrameParameters");
                SetField("Socket3Interface");
                SetField("ConnectionStatus3");
                SetField("Socket3Enabled");
                SetField("Socket3UARTTimeout");
                SetField("Socket3SchedulerMask");
            }
            // The packed version is logged as eight hex digits, so 65564 prints as 0x0001001C.
            Console.WriteLine("FW: 0x{0:X8}", fwVerIntRepr);

            // The splitter block runs only when ReadSplitterCFG is requested, never under ReadAll,
            // and needs firmware from 66350. It sends Modbus RTU frames for unit 1 wrapped in
            // transparent queries, first reading holding registers and then coil states.
            if (level == ReadLevel.ReadSplitterCFG)
            {
                if (fwVerIntRepr >= 66350)
                {
                    byte[] counters = new byte[64];
                    // Reading 32 holding registers from address 0 yields 64 data bytes. They are
                    // copied from reply offset 6 into counters, so register n occupies
                    // counters[2n] and counters[2n+1].
                    byte[] mbpacket = new ModbusRTUPacketStruct(1, ModbusFunction.READ_HOLDING_REGISTERS, 0, 32).ToArray();
                    // Both splitter requests wrap their Modbus frame with the same arguments 2,
                    // 10, 3.
                    q = ConstructTransparentQuery(2, 10, 3, mbpacket).ToArray();
                    if (!ExecRequest(q, 74, out readed, 3)) return true;
                    readed.Skip(6).Take(64).ToArray().CopyTo(counters, 0);
                    // Offsets 44 and 46 in counters are registers 22 and 23 (44/2 and 46/2). They
                    // are decoded with the true flag.
                    RelayMode = counters.XFGetUInt16(44, true);
                    RelayTimeout = counters.XFGetUInt16(46, true);
                    SetField("RelayMode");
                    SetField("RelayTimeout");
                    // The second request reads eight coils from address 0. Their states arrive
                    // packed in one byte at reply offset 6, with coil 0 in bit 0.
                    mbpacket = new ModbusRTUPacketStruct(1, ModbusFunction.READ_COIL_STATUS, 0, 8).ToArray();
                    q = ConstructTransparentQuery(2, 10, 3, mbpacket).ToArray();
                    if (!ExecRequest(q, 11, out readed, 3)) return false;
                    byte ports = readed[6];
                    // Bit 4, which is coil 4, picks the active port, and exactly one of the two
                    // flags ends up true. For example, 0x10 or 0x1F make Port1Active true, while
                    // 0x0F or 0x00 make Port2Active true.
                    if ((ports & 0b10000) > 0)
                    {
                        Port1Active = true;
                        Port2Active = false;
                    } else
                    {
                        Port2Active = true;
                        Port1Active = false;
                    }

                    SetField("Port1Active");
                    SetField("Port2Active");
                }
            }
            // The event server block uses connection index 5 and needs firmware from 65582.
            // Because 65582 is above 65564, the reply here is always the eight-address form. Only
            // the status, protocol, enabled flag, scheduler mask and addresses are taken from it.
            if (level == ReadLevel.ReadAll || level == ReadLevel.ReadEventServer)
            {
                if (fwVerIntRepr >= 65582)
                {
                    q = ConstructRead1103Query(3, 5, RHR_TYPE.RHR_GetConnectionStatus, RHR_TYPE.RHR_TransparentParams, RHR_TYPE.RHR_Mode, RHR_TYPE.RHR_ConnectionEnabled, RHR_TYPE.RHR_USARTTimeout, RHR_TYPE.RHR_ShedulerParams, RHR_TYPE.RHR_ConnectionStructs, RHR_TYPE.RHR_Identification, RHR_TYPE.RHR_IdentificationString);
                    if (!ExecRequest(q, (UInt16)(fwVerIntRepr >= 65564 ? 321 : 151), out readed, 3)) return false;

                    ConnectionStatusEvent = readed[2] > 0;
                    SocketEventProtocol= readed[7];
                    SocketEventEnabled = readed[8];
                    SocketEventSchedulerMask = PeltaDor.ArrayExtensions.XFGetUInt32(readed, 11);

                    UInt16 eva1family = ArrayExtensions.XFGetUInt16(readed, 15);
                    UInt16 EvA1Port = ArrayExtensions.XFGetUInt16(readed, 19);
                    string EvA1IP = eva1family == 4 ? Encoding.ASCII.GetString(readed, 21, 28) : $"{readed[21]}.{readed[22]}.{readed[23]}.{readed[24]}";
                    UInt16 eva2family = ArrayExtensions.XFGetUInt16(readed, 49);
                    UInt16 EvA2Port = ArrayExtensions.XFGetUInt16(readed, 53);
                    string EvA2IP = eva2family == 4 ? Encoding.ASCII.GetString(readed, 55, 28) : $"{readed[55]}.{readed[56]}.{readed[57]}.{readed[58]}";
                    UInt16 eva3family = ArrayExtensions.XFGetUInt16(readed, 83);
                    UInt16 EvA3Port = ArrayExtensions.XFGetUInt16(readed, 87);
                    string EvA3IP = eva3family == 4 ? Encoding.ASCII.GetString(readed, 89, 28) : $"{readed[89]}.{readed[90]}.{readed[91]}.{readed[92]}";
                    if (fwVerIntRepr >= 65564)
                    {
                        UInt16 eva4family = ArrayExtensions.XFGetUInt16(readed, 117);
                        UInt16 EvA4Port = ArrayExtensions.XFGetUInt16(readed, 121);
                        string EvA4IP = eva4family == 4 ? Encoding.ASCII.GetString(readed, 123, 28) : $"{readed[123]}.{readed[124]}.{readed[125]}.{readed[126]}";
                        UInt16 eva5family = ArrayExtensions.XFGetUInt16(readed, 151);
                        UInt16 EvA5Port = ArrayExtensions.XFGetUInt16(readed, 155);
                        string EvA5IP = eva5family == 4 ? Encoding.ASCII.GetString(readed, 157, 28) : $"{readed[157]}.{readed[158]}.{readed[159]}.{readed[160]}";
                        UInt16 eva6family = ArrayExtensions.XFGetUInt16(readed, 185);
                        UInt16 EvA6Port = ArrayExtensions.XFGetUInt16(readed, 189);
                        string EvA6IP = eva6family == 4 ? Encoding.ASCII.GetString(readed, 191, 28) : $"{readed[191]}.{readed[192]}.{readed[193]}.{readed[194]}";
                        UInt16 eva7family = ArrayExtensions.XFGetUInt16(readed, 219);
                        UInt16 EvA7Port = ArrayExtensions.XFGetUInt16(readed, 223);
                        string EvA7IP = eva7family == 4 ? Encoding.ASCII.GetString(readed, 225, 28) : $"{readed[225]}.{readed[226]}.{readed[227]}.{readed[228]}";
                        UInt16 eva8family = ArrayExtensions.XFGetUInt16(readed, 253);
                        UInt16 EvA8Port = ArrayExtensions.XFGetUInt16(readed, 257);
                        string EvA8IP = eva8family == 4 ? Encoding.ASCII.GetString(readed, 259, 28) : $"{readed[259]}.{readed[260]}.{readed[261]}.{readed[262]}";
                        SocketEventAddressList = String.Format($"{EvA1IP}:{EvA1Port}\t{EvA2IP}:{EvA2Port}\t{EvA3IP}:{EvA3Port}\t{EvA4IP}:{EvA4Port}\t{EvA5IP}:{EvA5Port}\t{EvA6IP}:{EvA6Port}\t{EvA7IP}:{EvA7Port}\t{EvA8IP}:{EvA8Port}");
                    } else
                    {
                        SocketEventAddressList = String.Format($"{EvA1IP}:{EvA1Port}\t{EvA2IP}:{EvA2Port}\t{EvA3IP}:{EvA3Port}");
                    }

                    SetField("SocketEventAddressList");
                    SetField("ConnectionStatusEvent");
                    SetField("SocketEventEnabled");
                    SetField("SocketEventProtocol");
                    SetField("SocketEventSchedulerMask");

                }
            }
            // The first server block uses connection index 3 and needs firmware from 65581. It
            // reads the baud, frame parameters, interface, enabled flag and UART timeout, but not
            // the protocol or scheduler mask.
            if (level == ReadLevel.ReadAll || level == ReadLevel.ReadServer)
            {
                if (fwVerIntRepr >= 65581)
                {
                    q = ConstructRead1103Query(3, 3, RHR_TYPE.RHR_GetConnectionStatus, RHR_TYPE.RHR_TransparentParams, RHR_TYPE.RHR_Mode, RHR_TYPE.RHR_ConnectionEnabled, RHR_TYPE.RHR_USARTTimeout, RHR_TYPE.RHR_ShedulerParams, RHR_TYPE.RHR_ConnectionStructs, RHR_TYPE.RHR_Identification, RHR_TYPE.RHR_IdentificationString);
                    if (!ExecRequest(q, (UInt16)(fwVerIntRepr >= 65564 ? 321 : 151), out readed, 3)) return false;

                    ConnectionStatusServer = readed[2] > 0;
                    ServerBaud = readed[3];
                    ServerFrameParameters = readed[4];
                    ServerInterface = readed[5];
                    ServerEnabled = readed[8];
                    ServerUARTTimeout = PeltaDor.ArrayExtensions.XFGetUInt16(readed, 9);
                    

                    UInt16 srv1a1family = ArrayExtensions.XFGetUInt16(readed, 15);
                    UInt16 Srv1A1Port = ArrayExtensions.XFGetUInt16(readed, 19);
                    string Srv1A1IP = srv1a1family == 4 ? Encoding.ASCII.GetString(readed, 21, 28) : $"{readed[21]}.{readed[22]}.{readed[23]}.{readed[24]}";
                    UInt16 srv1a2family = ArrayExtensions.XFGetUInt16(readed, 49);
                    UInt16 Srv1A2Port = ArrayExtensions.XFGetUInt16(readed, 53);
                    string Srv1A2IP = srv1a2family == 4 ? Encoding.ASCII.GetString(readed, 55, 28) : $"{readed[55]}.{readed[56]}.{readed[57]}.{readed[58]}";
                    UInt16 srv1a3family = ArrayExtensions.XFGetUInt16(readed, 83);
                    UInt16 Srv1A3Port = ArrayExtensions.XFGetUInt16(readed, 87);
                    string Srv1A3IP = srv1a3family == 4 ? Encoding.ASCII.GetString(readed, 89, 28) : $"{readed[89]}.{readed[90]}.{readed[91]}.{readed[92]}";
                    // Every version that reaches this line is at or above 65564, so only the first
                    // address record goes into ServerAddressList even though three are parsed.
                    if (fwVerIntRepr >= 65564)
                    {
                        ServerAddressList = String.Format($"{Srv1A1IP}:{Srv1A1Port}");
                    } else
                    {
                        ServerAddressList = String.Format($"{Srv1A1IP}:{Srv1A1Port}\t{Srv1A2IP}:{Srv1A2Port}\t{Srv1A3IP}:{Srv1A3Port}");
                    }

                    SetField("ServerAddressList");
                    SetField("ServerBaud");
                    SetField("ServerFrameParameters");
                    SetField("ServerInterface");
                    SetField("ConnectionStatusServer");
                    SetField("ServerEnabled");
                    SetField("ServerUARTTimeout");
                    // Switching level to ReadServer2 makes the next block run after a successful
                    // ReadServer read, so both servers are read together. Under ReadAll the switch
                    // has the same effect, and no test after the next block looks at level.
                    level = ReadLevel.ReadServer2;
                }
            }
            // The second server uses connection index 4 with the same layout, version rules and
            // single-address list as the first, writing the *2 properties.
            if (level == ReadLevel.ReadAll || level == ReadLevel.ReadServer2)
            {
                if (fwVerIntRepr >= 65581)
                {
                    q = ConstructRead1103Query(3, 4, RHR_TYPE.RHR_GetConnectionStatus, RHR_TYPE.RHR_TransparentParams, RHR_TYPE.RHR_Mode, RHR_TYPE.RHR_ConnectionEnabled, RHR_TYPE.RHR_USARTTimeout, RHR_TYPE.RHR_ShedulerParams, RHR_TYPE.RHR_ConnectionStructs, RHR_TYPE.RHR_Identification, RHR_TYPE.RHR_IdentificationString);
                    if (!ExecRequest(q, (UInt16)(fwVerIntRepr >= 65564 ? 321 : 151), out readed, 3)) return false;

                    ConnectionStatusServer2 = readed[2] > 0;
                    ServerBaud2 = readed[3];
                    ServerFrameParameters2 = readed[4];
                    ServerInterface2 = readed[5];
                    ServerEnabled2 = readed[8];
                    ServerUARTTimeout2 = PeltaDor.ArrayExtensions.XFGetUInt16(readed, 9);

                    UInt16 srv2a1family = ArrayExtensions.XFGetUInt16(readed, 15);
                    UInt16 Srv2A1Port = ArrayExtensions.XFGetUInt16(readed, 19);
                    string Srv2A1IP = srv2a1family == 4 ? Encoding.ASCII.GetString(readed, 21, 28) : $"{readed[21]}.{readed[22]}.{readed[23]}.{readed[24]}";
                    UInt16 srv2a2family = ArrayExtensions.XFGetUInt16(readed, 49);
                    UInt16 Srv2A2Port = ArrayExtensions.XFGetUInt16(readed, 53);
                    string Srv2A2IP = srv2a2family == 4 ? Encoding.ASCII.GetString(readed, 55, 28) : $"{readed[55]}.{readed[56]}.{readed[57]}.{readed[58]}";
                    UInt16 srv2a3family = ArrayExtensions.XFGetUInt16(readed, 83);
                    UInt16 Srv2A3Port = ArrayExtensions.XFGetUInt16(readed, 87);
                    string Srv2A3IP = srv2a3family == 4 ? Encoding.ASCII.GetString(readed, 89, 28) : $"{readed[89]}.{readed[90]}.{readed[91]}.{readed[92]}";
                    if (fwVerIntRepr >= 65564)
                    {
                        ServerAddressList2 = String.Format($"{Srv2A1IP}:{Srv2A1Port}");
                    } else
                    {
                        ServerAddressList2 = String.Format($"{Srv2A1IP}:{Srv2A1Port}\t{Srv2A2IP}:{Srv2A2Port}\t{Srv2A3IP}:{Srv2A3Port}");
                    }

                    SetField("ServerAddressList2");
                    SetField("ServerBaud2");
                    SetField("ServerFrameParameters2");
                    SetField("ServerInterface2");
                    SetField("ConnectionStatusServer2");
                    SetField("ServerEnabled2");
                    SetField("ServerUARTTimeout2");
                }
                
            }
            // The common identity and status properties are raised once more at the end, whatever
            // level was read.
            SetField("APN");
            SetField("Login");
            SetField("Password");
            SetField("Model");
            SetField("FW");
            SetField("IMEI");
            SetField("ICCID");
            SetField("OpName");
            SetField("SignalLevel");
            SetField("RS232Status");
            SetField("RS485Status");
            SetField("Status");
            SetField("DevCode");
            SetField("LockCode");
            // Reaching this line means every fatal request of the selected blocks succeeded.
            // Optional reads that failed along the way changed only CurrentAction.
            return true;


        }
        #endregion
        #endregion
    }
}
