/*
 * Exercises the listener and client over loopback ports. The tests cover an echo longer than the
 * buffer, a second client reusing a single pooled slot, ordered replies to several sends, and
 * refused connections once the listener is stopped.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Snda.Qidian.Tools.SocketLib;
using Xunit;

namespace Tests
{
    public class SocketTests
    {
        [Fact]
        public void ListenerEchoesReusesItsSlotAndRefusesAfterStop()
        {
            // One slot: the second client is served once the first leaves.
            SocketListener listener = new SocketListener(1, 16);
            listener.Init();
            listener.Start(52301);
            // This is 31 bytes against a 16-byte buffer, so the server echoes it over at least two
            // receive-and-send rounds.
            byte[] data = Encoding.ASCII.GetBytes("more than sixteen bytes of echo");
            foreach (TcpClient client in new[] { new TcpClient("127.0.0.1", 52301), new TcpClient("127.0.0.1", 52301) })
            {
                client.ReceiveTimeout = 5000;
                Stream stream = client.GetStream();
                stream.Write(data);
                // The server then reads zero bytes after the echo, so it closes the connection and
                // CopyTo ends.
                client.Client.Shutdown(SocketShutdown.Send);
                MemoryStream echoed = new MemoryStream();
                stream.CopyTo(echoed);
                Assert.Equal(data, echoed.ToArray());
            }
            listener.Stop();
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 52301));
        }

        [Fact]
        public void ClientGetsRepliesInOrderAndConnectFailsWithNothingListening()
        {
            SocketListener listener = new SocketListener(10, 32767);
            listener.Init();
            listener.Start(52302);
            string sent = "";
            StringBuilder received = new StringBuilder();
            using (SocketClient client = new SocketClient("127.0.0.1", 52302))
            {
                client.Connect();
                // Nothing arrives before the first Send, so attaching the handler after Connect
                // misses no reply.
                client.recInfo += info => received.Append(info);
                for (int i = 0; i < 10; i++)
                {
                    client.Send(i + " message;");
                    sent += i + " message;";
                }
                client.Disconnect();
                // Waits up to five seconds for all the echoed text; the assertion after disposal
                // checks order and completeness.
                SpinWait.SpinUntil(() => received.Length >= sent.Length, 5000);
            }
            Assert.Equal(sent, received.ToString());
            listener.Stop();
            Assert.Throws<SocketException>(() => new SocketClient("127.0.0.1", 52302).Connect());
        }
    }
}
