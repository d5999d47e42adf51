/*
 * Reads the device's signal level, picking the query and reply layout by firmware version, then
 * stores it and signals the change; also packs an IPv4 address and port into bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using PeltaDor;
using static PeltaDor.Enums;
namespace EL3100Config
{
    public partial class DeviceClass : INotifyPropertyChanged
    {
        public bool UpdateSignalLevel()
        {
            byte[] buf;

            // Below 66390 an 8-byte single-value reply is read; otherwise a 40-byte status block
            // is read.
            if (fwVerIntRepr < 66390)
            {
                byte[] stream_16 = ConstructRead1103Query(3, 0, new[] { RHR_TYPE.RHR_SignalLevel });

                if (!ExecRequest(stream_16, 8, out buf))
                {
                    // On failure SignalLevel keeps its old value and no change is signalled.
                    return false;
                }

                SignalLevel = buf.XFGetInt32(2);
            }
            else
            {
                byte[] stream_101 = ConstructRead1103Query(3, 0, new[] { RHR_TYPE.RHR_DeviceStatus2 });

                if (!ExecRequest(stream_101, 40, out buf))
                {
                    return false;
                }

                // Signal level sits at offset 34, after four 64-bit memory figures.
                SignalLevel = buf.XFGetInt32(34);
                long ufsTotal = buf.XFGetInt64(2);
                long ufsFree = buf.XFGetInt64(10);
                long ramTotal = buf.XFGetInt64(18);
                long ramFree = buf.XFGetInt64(26);

                Console.WriteLine("UFS: {0:0.##}/{1:0.##} KB", ufsTotal / 1024.0, ufsFree / 1024.0);
                Console.WriteLine("RAM: {0:0.##}/{1:0.##} KB", ramTotal / 1024.0, ramFree / 1024.0);
            }

            SetField("SignalLevel");

            return true;
        }
        private byte[] ConstructAddress(string ip, ushort port)
        {
            List<byte> stream = new List<byte>();
            stream.XFAddUInt16(0, Endianness.Big);
            stream.XFAddUInt16(4, Endianness.Big);
            stream.XFAddUInt16(port, Endianness.Big);
            byte[] addressBytes = new byte[28];
            ip.Split('.').Select(a => byte.Parse(a)).ToArray().CopyTo(addressBytes, 0);
            stream.AddRange(addressBytes);

            return stream.ToArray();
        }
    }
}
