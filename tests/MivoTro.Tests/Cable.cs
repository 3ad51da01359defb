/*
 * Relays TCP traffic between a client and the server port through a loopback listener that a test
 * can stop and start again on the same port, so a connected client sees the link drop and later
 * come back. Each accepted connection opens its own connection to the server. Two relay tasks then
 * copy bytes each way until either side closes. Unplug stops the listener and disposes every open
 * client, which ends those relays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace MivoTro.Tests
{
    /// <summary>A network cable between the phone and the server that can be pulled out: a TCP relay on its own port.</summary>
    public sealed class Cable : IDisposable
    {
        readonly int _serverPort;
        /// <summary>
        /// Both ends of every relayed pair. The list is locked because the accept loop adds to it
        /// while Unplug may dispose it from another thread.
        /// </summary>
        readonly List<TcpClient> _open = new List<TcpClient>();
        TcpListener _listener;

        public Cable(int serverPort)
        {
            _serverPort = serverPort;
            // Port 0 lets the system pick a free port, and Plug later listens again on that same
            // number.
            Listen(0);
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public int Port { get; }

        public void Plug() => Listen(Port);

        public void Unplug()
        {
            _listener.Stop();
            lock (_open)
            {
                _open.ForEach(c => c.Dispose());
                _open.Clear();
            }
        }

        public void Dispose() => Unplug();

        void Listen(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            // ReuseAddress lets Plug bind the port again right after Unplug has stopped it.
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            // The accept loop runs unawaited. Stopping this listener makes its pending accept
            // throw, and the catch below ends the loop quietly.
            _ = AcceptAsync(_listener);
        }

        async Task AcceptAsync(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    var phone = await listener.AcceptTcpClientAsync();
                    var server = new TcpClient();
                    await server.ConnectAsync(IPAddress.Loopback, _serverPort);
                    lock (_open)
                        _open.AddRange(new[] { phone, server });
                    _ = RelayAsync(phone, server);
                    _ = RelayAsync(server, phone);
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                // Unplugged.
            }
        }

        static async Task RelayAsync(TcpClient from, TcpClient to)
        {
            try
            {
                await from.GetStream().CopyToAsync(to.GetStream());
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            // Whichever direction ends first disposes both clients, so the opposite relay's copy
            // fails and its task ends too.
            from.Dispose();
            to.Dispose();
        }
    }
}
