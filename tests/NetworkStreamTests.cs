/*
 * Tests the System.ExNet NetworkStream over a real loopback TCP pair. When speed, mode and
 * interface are given, each write is wrapped in a frame with a header and a Modbus CRC. Each read
 * unwraps a reply frame and returns the payload length only when its CRC matches. Without those
 * settings, bytes pass straight through. Each test connects its own pair, disposes the stream,
 * then disposes the server socket.
 */
using System.Collections.Generic;
using System.ExNet;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using PeltaDor;
using Xunit;
using ExNetworkStream = System.ExNet.Sockets.NetworkStream;

namespace Tests
{
    public class NetworkStreamTests
    {
        /// <summary>
        /// A connected pair over loopback: the client socket and the listener's accepted socket.
        /// </summary>
        private static (Socket client, Socket server) Connect()
        {
            // Port 0 lets the system pick a free port, and LocalEndpoint then supplies it for the
            // connect.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            var server = listener.AcceptSocket();
            // Stopping the listener leaves the already accepted socket connected.
            listener.Stop();
            return (client, server);
        }

        private static byte[] Receive(Socket socket, int count)
        {
            var buffer = new byte[count];
            // Receive may return fewer bytes than asked, so the loop runs until all count bytes
            // have arrived.
            for (int got = 0; got < count;) got += socket.Receive(buffer, got, count - got, SocketFlags.None);
            return buffer;
        }

        [Fact]
        public void Write_WrapsDataInTunnelFrame()
        {
            var (client, server) = Connect();
            using (var stream = new ExNetworkStream(client, Speed.Br57600, Mode.Cp_8N1, PortInterface.Rs485, 1000))
            {
                stream.Write(new byte[] { 0x10, 0x20, 0x30 }, 0, 3);
                var frame = Receive(server, 14);
                // Twelve bytes of header and data are followed by two CRC bytes. 0x03E8 is 1000,
                // the last constructor argument, and 0x0003 is the data count.
                Assert.Equal(new byte[] { 1, 69, 1, 7, 3, 0x03, 0xE8, 0x00, 0x03, 0x10, 0x20, 0x30 }, frame.Take(12));
                // The CRC covers the whole 14-byte frame, its own two bytes included.
                Assert.True(CRC.XFCheckCRC_IBM(frame, 0, frame.Length));
                // Only the count bytes from offset are wrapped.
                stream.Write(new byte[] { 0xFF, 0x10, 0x20, 0x30, 0xFF }, 1, 3);
                // The wrapped bytes match the first write, so an identical frame is expected.
                Assert.Equal(frame, Receive(server, 14));
            }
            server.Dispose();
        }
        /// <summary>
        /// Builds a reply with a four-byte header whose 0x00 0x03 gives a payload length of 3, then
        /// payload 0A 0B 0C and its CRC. XOR with 0xFF spoils the last CRC byte, while 0 leaves it
        /// valid.
        /// </summary>
        private static byte[] Reply(byte crcChange)
        {
            var reply = new List<byte> { 1, 69, 0x00, 0x03, 0x0A, 0x0B, 0x0C };
            reply.AddRange(CRC.XFCRC_IBM(reply, 0, reply.Count));
            reply[reply.Count - 1] ^= crcChange;
            return reply.ToArray();
        }

        [Theory]
        [InlineData(0, 3)]
        [InlineData(0xFF, 0)]
        public void Read_ReturnsPayloadLengthOnlyForValidCrc(byte crcChange, int expected)
        {
            var (client, server) = Connect();
            using (var stream = new ExNetworkStream(client, Speed.Br9600, Mode.Cp_8N1, PortInterface.Rs232))
            {
                server.Send(Reply(crcChange));
                var buffer = new byte[5];
                Assert.Equal(expected, stream.Read(buffer, 0, buffer.Length));
                // Even with a bad CRC the payload is already in the buffer; only the returned
                // count drops to 0.
                Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, buffer.Take(3));
            }
            server.Dispose();
        }

        [Fact]
        public async Task Read_PutsPayloadAtOffsetAndWaitsForLaterSegments()
        {
            var (client, server) = Connect();
            using (var stream = new ExNetworkStream(client, Speed.Br9600, Mode.Cp_8N1, PortInterface.Rs232))
            {
                var reply = Reply(0);
                // Only the header and one payload byte go first; the rest follows after 200 ms, so
                // Read must wait for the later segment.
                server.Send(reply, 5, SocketFlags.None);
                var rest = Task.Run(async () => { await Task.Delay(200); server.Send(reply, 5, reply.Length - 5, SocketFlags.None); });
                var buffer = new byte[6];
                // Offset 2 with count 3 leaves bytes 0, 1 and 5 of the buffer at zero.
                Assert.Equal(3, stream.Read(buffer, 2, 3));
                Assert.Equal(new byte[] { 0, 0, 0x0A, 0x0B, 0x0C, 0 }, buffer);
                await rest;
            }
            server.Dispose();
        }

        // The stream ends inside the header, or after the header with no payload.
        [Theory]
        [InlineData(2)]
        [InlineData(4)]
        public void Read_FrameCutShortGivesNoData(int sent)
        {
            var (client, server) = Connect();
            using (var stream = new ExNetworkStream(client, Speed.Br9600, Mode.Cp_8N1, PortInterface.Rs232))
            {
                server.Send(Reply(0), sent, SocketFlags.None);
                // Shutting down the send side ends the stream, so Read sees the close instead of
                // blocking.
                server.Shutdown(SocketShutdown.Send);
                Assert.Equal(0, stream.Read(new byte[5], 0, 5));
            }
            server.Dispose();
        }

        [Fact]
        public void WithoutTunnelSettings_BytesPassThrough()
        {
            var (client, server) = Connect();
            // Given only a socket, the stream has no tunnel settings.
            using (var stream = new ExNetworkStream(client))
            {
                stream.Write(new byte[] { 7, 8, 9 }, 0, 3);
                Assert.Equal(new byte[] { 7, 8, 9 }, Receive(server, 3));
                server.Send(new byte[] { 4, 5 });
                var buffer = new byte[2];
                Assert.Equal(2, stream.Read(buffer, 0, 2));
                Assert.Equal(new byte[] { 4, 5 }, buffer);
            }
            server.Dispose();
        }
    }
}
