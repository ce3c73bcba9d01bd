using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Snda.Qidian.Tools.SocketLib
{
    // Sends text and raises recInfo with the text of each chunk the server sends back.
    public class SocketClient : IDisposable
    {
        private string hostName;
        private int port;
        private Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        public event Action<string> recInfo;

        public SocketClient(string hostName, int port)
        {
            this.hostName = hostName;
            this.port = port;
        }

        public void Connect()
        {
            socket.Connect(hostName, port);
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public void Send(string text)
        {
            socket.Send(Encoding.UTF8.GetBytes(text));
        }

        // Ends the sending side only; replies on their way are still received.
        public void Disconnect()
        {
            socket.Shutdown(SocketShutdown.Send);
        }

        public void Dispose()
        {
            socket.Close();
        }

        private void Receive()
        {
            byte[] buffer = new byte[32767];
            try
            {
                int count;
                while ((count = socket.Receive(buffer)) > 0)
                {
                    recInfo?.Invoke(Encoding.UTF8.GetString(buffer, 0, count));
                }
            }
            catch (Exception)
            {
                // The server reset the connection, or Dispose closed the socket.
            }
        }
    }
}
