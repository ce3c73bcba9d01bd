/*
 * Runs a TCP echo server over a fixed pool of reusable asynchronous socket states, one per allowed
 * connection. Init fills the pool and must run before Start, which binds on all IPv4 addresses and
 * starts a background accept thread. That thread takes a free state, attaches the accepted socket
 * as its token and starts a receive. Process then alternates receive and send on that state until
 * the client closes or fails, then puts the state back. The accept thread and completion callbacks
 * share the pool.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Snda.Qidian.Tools.SocketLib
{
    // Echo server: every chunk a client sends goes back to it.
    public class SocketListener
    {
        private int numConnections;
        private int bufferSize;
        private BlockingCollection<SocketAsyncEventArgs> pool = new BlockingCollection<SocketAsyncEventArgs>();
        private Socket listenSocket;

        public SocketListener(int numConnections, int bufferSize)
        {
            this.numConnections = numConnections;
            this.bufferSize = bufferSize;
        }

        // One state and receive buffer per connection, made once.
        public void Init()
        {
            for (int i = 0; i < numConnections; i++)
            {
                SocketAsyncEventArgs e = new SocketAsyncEventArgs();
                e.SetBuffer(new byte[bufferSize], 0, bufferSize);
                // Asynchronous completions run the same loop that handles synchronous ones.
                e.Completed += (sender, args) => Process(args);
                pool.Add(e);
            }
        }

        public void Start(int port)
        {
            listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listenSocket.Bind(new IPEndPoint(IPAddress.Any, port));
            listenSocket.Listen(numConnections);
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listenSocket.Close();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    // A further client waits until a state is free.
                    SocketAsyncEventArgs e = pool.Take();
                    e.UserToken = listenSocket.Accept();
                    // Restores the full buffer, which the previous connection's last send may have
                    // left shrunk to its echoed byte count.
                    e.SetBuffer(0, bufferSize);
                    if (!((Socket)e.UserToken).ReceiveAsync(e))
                    {
                        Process(e);
                    }
                }
            }
            catch (Exception)
            {
                // Stop closed the listening socket.
            }
        }

        // Echoes until the client closes or fails.
        private void Process(SocketAsyncEventArgs e)
        {
            Socket client = (Socket)e.UserToken;
            bool pending;
            do
            {
                if (e.SocketError != SocketError.Success || e.BytesTransferred == 0)
                {
                    client.Close();
                    pool.Add(e);
                    return;
                }
                if (e.LastOperation == SocketAsyncOperation.Receive)
                {
                    // Sends back only the bytes just received; for example, 5 bytes received into
                    // a 16-byte buffer sends 5.
                    e.SetBuffer(0, e.BytesTransferred);
                    // A false return means the operation finished synchronously, so the loop
                    // handles it because Completed will not fire.
                    pending = client.SendAsync(e);
                }
                else
                {
                    e.SetBuffer(0, bufferSize);
                    pending = client.ReceiveAsync(e);
                }
            } while (!pending);
        }
    }
}
