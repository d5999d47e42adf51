/*
 * Sets a relay by wrapping a Modbus force-single-coil request in a transparent query and sending
 * it to the device, reporting whether the exchange succeeded.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using System.ComponentModel;
using System.IO.Packaging;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using PeltaDor;
using static PeltaDor.Enums;
using static PeltaDor.Modbus;

namespace EL3100Config
{
    public partial class DeviceClass: INotifyPropertyChanged
    {
        public bool WriteRelayStatus(byte status)
        {
            // Addresses unit 1, coil 4, with the status byte as the only payload byte.
            var packet = new ModbusRTUPacketStruct(1, ModbusFunction.FORCE_SINGLE_COIL, 4, new byte[] { status }, Endianness.Little).ToArray();
            var data = ConstructTransparentQuery(2, 10, 3, packet).ToArray();
            // Returns false when the request fails; the reply is not inspected.
            if (!ExecRequest(data, 12, out var result, 1, false, false, true)) { return false; }
            return true;
        }
    }
}
