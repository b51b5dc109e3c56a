/*
 * Checks the JalsaZo TCP and UDP connectors over loopback, using small test types for cipher,
 * authentication, logging and a command. ReversingSecurity changes the bytes on the wire, so a
 * side that skips decryption would not recover the text. UnreadableSecurity makes every decryption
 * throw, to count receive errors. The TCP test connects a client and a server, runs UpperCommand
 * through them and disconnects. Other tests cover listening on a port that was busy, a stream that
 * gives up after repeated unreadable reads, and UDP server discovery with right and wrong secrets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using JalsaZo;
using JalsaZo.TCPConnector;
using JalsaZo.UDPConnector;
using Xunit;

namespace MiraTix.Tests.JalsaZo
{
    /// <summary>A cipher that changes the text, so a missing decryption shows.</summary>
    internal class ReversingSecurity : ASecurity
    {
        /// <summary>
        /// Reversing is its own inverse, so decrypting undoes encrypting. For the bytes 0x61 0x62
        /// the output is 0x62 0x61.
        /// </summary>
        public override byte[] EncryptBytes(byte[] pData) => Enumerable.Reverse(pData).ToArray();
        public override byte[] DecryptBytes(byte[] pData) => Enumerable.Reverse(pData).ToArray();
        /// <summary>
        /// Strings go through UTF-8 and Base64, so the reversed bytes can travel as text.
        /// </summary>
        public override string EncryptString(string pData) => Convert.ToBase64String(EncryptBytes(Encoding.UTF8.GetBytes(pData)));
        public override string DecryptString(string pData) => Encoding.UTF8.GetString(DecryptBytes(Convert.FromBase64String(pData)));
    }

    /// <summary>A cipher whose reads all fail.</summary>
    internal class UnreadableSecurity : ReversingSecurity
    {
        /// <summary>
        /// DecryptString calls DecryptBytes, so string reads fail with the same exception.
        /// </summary>
        public override byte[] DecryptBytes(byte[] pData) => throw new InvalidOperationException("unreadable");
    }

    internal class SharedSecret : AAuthenticator
    {
        private readonly string _secret;
        public SharedSecret(string secret) { _secret = secret; }
        public override string GetAuthenticationString() => _secret;
        /// <summary>
        /// Authentication succeeds only when the received string equals the secret exactly.
        /// </summary>
        public override bool Authenticate(string pAuthenticationString) => pAuthenticationString == _secret;
    }

    internal class NoLog : ILogger
    {
        public void Log(string pMessage, Type pObjectType, string pObjectFriendlyName, DateTime pLogTime) { }
    }

    /// <summary>Upper-cases the text it is sent.</summary>
    internal class UpperCommand : ACommand
    {
        public string Text, Reply;
        public UpperCommand() { m_CommandID = 300; m_CommandFriendlyName = "Upper"; }
        public override PacketHeader Execute(PacketHeader pCommand)
        {
            var response = GetDefaultPacketHeader();
            // The response starts with the success flag byte, followed by the upper-cased UTF-8
            // text of the request.
            response.Data.Add(SUCCESS_FLAG);
            response.Data.AddRange(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(pCommand.Data.ToArray()).ToUpperInvariant()));
            return response;
        }
        public override bool CreateRequest(ref PacketHeader pRequest, ref string pErrors)
        {
            pRequest = GetDefaultPacketHeader();
            pRequest.Data.AddRange(Encoding.UTF8.GetBytes(Text));
            return true;
        }
        public override bool HandleResponse(PacketHeader pResponse, ref string pErrors)
        {
            // The first byte is the flag, so the text starts at offset 1 and is Count - 1 bytes
            // long. This expects at least the flag byte to be present.
            Reply = Encoding.UTF8.GetString(pResponse.Data.ToArray(), 1, pResponse.Data.Count - 1);
            return base.HandleResponse(pResponse, ref pErrors);
        }
    }

    public class ConnectorTests
    {
        [Fact]
        public void TcpConnectorConnectsRunsACommandAndDisconnects()
        {
            int port = LoopbackServer.FreePort();
            var server = new TCPConnector(new List<ACommand> { new UpperCommand() }, 9000, new NoLog(), "server");
            var client = new TCPConnector(new List<ACommand>(), 9000, new NoLog(), "client");
            bool accepted = false;
            // ReceiveConnection blocks until a client arrives, so it runs on its own thread. The
            // 300 ms sleep gives it time to start listening before the client connects.
            var accept = new Thread(() => accepted = server.ReceiveConnection(port, new SharedSecret("s3cret"), new ReversingSecurity(), 3, 5000));
            accept.Start();
            Thread.Sleep(300);
            Assert.True(client.Connect("127.0.0.1", port, new SharedSecret("s3cret"), new ReversingSecurity(), 5, 5000));
            accept.Join(10000);
            Assert.True(accepted);

            var command = new UpperCommand { Text = "inspection" };
            string errors = string.Empty;
            // The errors string filled by ExecuteCommand becomes the assertion message.
            Assert.True(client.ExecuteCommand(command, 5000, ref errors), errors);
            Assert.Equal("INSPECTION", command.Reply);

            client.Disconnect();
            // Both sides must notice the disconnect within 20 s. Their RemoteEndPoint stays set
            // afterwards.
            Assert.True(LoopbackServer.WaitFor(() => !server.Connected && !client.Connected, 20000));
            Assert.NotNull(server.RemoteEndPoint);
            Assert.NotNull(client.RemoteEndPoint);
        }

        [Fact]
        public void TcpSocketListensAgainAfterItsPortWasBusy()
        {
            int port = LoopbackServer.FreePort();
            // The listener occupies the port, so the first ReceiveConnection must fail within 1 s.
            var busy = new System.Net.Sockets.TcpListener(IPAddress.Any, port);
            busy.Start();
            var socket = new global::JalsaZo.NonBlockingSockets.NonBlockingTCPSocket(new NoLog(), "socket");
            string errors = string.Empty;
            Assert.False(socket.ReceiveConnection(new IPEndPoint(IPAddress.Any, port), 1000, ref errors));
            busy.Stop();
            using (var client = new System.Net.Sockets.TcpClient())
            {
                var connect = new Thread(() => { Thread.Sleep(300); client.Connect(IPAddress.Loopback, port); });
                connect.Start();
                // The same socket object must succeed on the same port once the listener has
                // stopped.
                Assert.True(socket.ReceiveConnection(new IPEndPoint(IPAddress.Any, port), 5000, ref errors), errors);
                connect.Join();
                socket.Disconnect();
            }
        }

        [Fact]
        public void StreamReleasesItsSocketAfterTooManyReceiveErrors()
        {
            int port = LoopbackServer.FreePort();
            var socket = new global::JalsaZo.NonBlockingSockets.NonBlockingTCPSocket(new NoLog(), "socket");
            using (var client = new System.Net.Sockets.TcpClient())
            {
                var connect = new Thread(() => { Thread.Sleep(300); client.Connect(IPAddress.Loopback, port); });
                connect.Start();
                string errors = string.Empty;
                Assert.True(socket.ReceiveConnection(new IPEndPoint(IPAddress.Any, port), 5000, ref errors), errors);
                connect.Join();
                // NetworkStreamManager is reached through reflection and built over the accepted
                // socket with the cipher that always fails.
                var type = typeof(TCPConnector).Assembly.GetType("JalsaZo.TCPConnector.NetworkStreamManager");
                object stream = Activator.CreateInstance(type, new object[] { socket, new UnreadableSecurity(), "stream", new NoLog() });
                // ReceivePacket blocks, so it runs on a separate thread while the loop feeds it
                // bytes.
                new Thread(() => type.GetMethod("ReceivePacket").Invoke(stream, new object[] { PacketHeaderDefinition.SystemPacketType.AuthData, null, null })).Start();
                var connected = type.GetProperty("Connected");
                // Each read that cannot be decrypted is one error; the sixth shuts the stream down.
                for (int i = 0; i < 8 && (bool)connected.GetValue(stream); i++)
                {
                    // The loop sends one byte every 300 ms and stops early once Connected turns
                    // false; the cap of 8 keeps it bounded.
                    client.GetStream().WriteByte(1);
                    Thread.Sleep(300);
                }
                Assert.True(LoopbackServer.WaitFor(() => !(bool)connected.GetValue(stream)));
            }
        }

        [Fact]
        public void UdpDiscoveryFindsTheServerWithARealCipher()
        {
            int serverPort = LoopbackServer.FreePort();
            var server = new UDPConnector(new IPEndPoint(IPAddress.Loopback, serverPort), new NoLog(), "server");
            // Port 0 lets the operating system pick a free port for the client.
            var client = new UDPConnector(new IPEndPoint(IPAddress.Loopback, 0), new NoLog(), "client");
            IPEndPoint found = null;
            server.OnUDPClientFound += (s, ep) => found = ep;
            server.StartServerNotificationThread(new SharedSecret("s3cret"), new ReversingSecurity(), 500, 100);
            try
            {
                var remote = new IPEndPoint(IPAddress.Any, 0);
                // FindServer fills the remote endpoint with the server's address, so its port must
                // equal serverPort.
                Assert.True(client.FindServer(new IPEndPoint(IPAddress.Loopback, serverPort), new SharedSecret("s3cret"), new ReversingSecurity(), 3, 2000, ref remote));
                Assert.Equal(serverPort, remote.Port);
                // The server raises OnUDPClientFound on another thread, so the test polls for it.
                Assert.True(LoopbackServer.WaitFor(() => found != null));
                // A client with the wrong secret must not find the server.
                Assert.False(client.FindServer(new IPEndPoint(IPAddress.Loopback, serverPort), new SharedSecret("wrong"), new ReversingSecurity(), 1, 1000, ref remote));
            }
            finally
            {
                // Both connectors are shut down even when an assertion fails.
                server.ShutDown();
                client.ShutDown();
            }
        }
    }
}
