using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;

namespace System.ExNet.Sockets
{
    public class NetworkStream : Net.Sockets.NetworkStream
    {
        private readonly Speed? _speed;
        private Mode? _mode;
        private PortInterface? _portInterface;
        private ushort? _timeout;

        public NetworkStream(Net.Sockets.Socket socket, Speed speed, Mode mode, PortInterface portInterface, ushort timeOut = 2000) : base(socket)
        {
            _speed = speed;
            _mode = mode;
            _portInterface = portInterface;
            _timeout = timeOut;
        }
        public NetworkStream(Net.Sockets.Socket socket, bool ownsSocket, Speed speed, Mode mode, PortInterface portInterface, ushort timeOut = 2000) : base(socket, ownsSocket)
        {
            _speed = speed;
            _mode = mode;
            _portInterface = portInterface;
            _timeout = timeOut;
        }
        public NetworkStream(Net.Sockets.Socket socket, IO.FileAccess access, bool ownsSocket, Speed speed, Mode mode,
            PortInterface portInterface, ushort timeOut = 2000) : base(socket, access, ownsSocket)
        {
            _speed = speed;
            _mode = mode;
            _portInterface = portInterface;
            _timeout = timeOut;
        }

        public NetworkStream(Net.Sockets.Socket socket) : base(socket) { }
        public NetworkStream(Net.Sockets.Socket socket, bool ownsSocket) : base(socket, ownsSocket) { }
        public NetworkStream(Net.Sockets.Socket socket, IO.FileAccess access) : base(socket, access) { }
        public NetworkStream(Net.Sockets.Socket socket, IO.FileAccess access, bool ownsSocket) : base(socket, access, ownsSocket) { }


        public override int Read(byte[] buffer, int offset, int size)
        {
            // Tunnel framing applies only when all four settings are set; the constructors without
            // them leave these null, so traffic passes straight through.
            if (_speed != null && _portInterface != null && _mode != null && _timeout != null)
            {
                // The header and the payload may each come in several segments, so each is read
                // until it is whole or the stream ends; the count of bytes got is returned.
                int ReadAll(byte[] part)
                {
                    int got = 0, n;
                    while (got < part.Length && (n = base.Read(part, got, part.Length - got)) > 0) got += n;
                    return got;
                }
                var frame = new List<byte>();
                var header = new byte[4];
                var bytesRead = ReadAll(header);
                if (bytesRead == 4)
                {
                    frame.AddRange(header);
                    // The payload length is read from header bytes 3 and 4, high byte first, so
                    // they are swapped for little-endian BitConverter; 0x00,0x05 gives 5. The two
                    // CRC bytes follow the payload.
                    var payload = new byte[BitConverter.ToUInt16(new[]{header[3], header[2]}, 0) + 2];
                    bytesRead = ReadAll(payload);
                    if (bytesRead == payload.Length)
                    {
                        // The CRC covers the four header bytes, the payload and the two trailing
                        // CRC bytes.
                        frame.AddRange(payload);
                        // The payload goes to buffer at offset, as much of it as size allows. A
                        // failed CRC is reported as zero bytes read; otherwise that count is
                        // returned.
                        size = Math.Min(size, payload.Length - 2);
                        Array.Copy(payload, 0, buffer, offset, size);
                        return !frame.CheckCrc() ? 0 : size;
                    }
                }
                // A frame cut short by the end of the stream gives no data.
                return 0;
            }
            return base.Read(buffer, offset, size);
        }
        public override void Write(byte[] buffer, int offset, int size)
        {
            if (_speed != null && _portInterface != null && _mode != null && _timeout != null)
            {
                // Only the size bytes from offset are wrapped.
                var transparentQuery = ConstructTransparentQuery(_portInterface.Value, _speed.Value, _mode.Value, buffer.Skip(offset).Take(size).ToArray(), _timeout.Value);
                base.Write(transparentQuery, 0, transparentQuery.Length);
            }
            else
            {
                base.Write(buffer, offset, size);
            }
        }

        private static byte[] ConstructTransparentQuery(PortInterface portInterface, Speed speed, Mode mode, byte[] data, ushort timeout = 1000, byte networkAddress = 1)
        {
            var result = new List<byte>();
            // The frame order is address, 69, interface, speed, mode, timeout, length, data, then
            // CRC16. Each enum value is sent as one byte.
            result.AddRange(new[]{networkAddress, (byte) 69});
            result.Add((byte)portInterface);
            result.Add((byte)speed);
            result.Add((byte)mode);
            result.AddRange(timeout.ToByteArray());
            // The length field is a ushort, so data over 65535 bytes would wrap.
            result.AddRange(((ushort)data.Length).ToByteArray());
            result.AddRange(data);
            // добавляю CRC16 и возвращаю результат
            result.AddCrc16();
            return result.ToArray();
        }
    }
}
