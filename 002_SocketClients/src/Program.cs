/*
 * Runs a console client that connects to a host, taken from the first argument or a default, and
 * subscribes to incoming messages. It then sends ten messages alternating between a long and a
 * short string, disconnects and waits for a key. Received text arrives through the client's
 * recInfo event and is printed by InfoChange, and any failure is caught and printed.
 */
using System;
using Snda.Qidian.Tools.SocketLib;

namespace SocketClients
{
    class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                string hostName = args.Length > 0 ? args[0] : "192.168.70.100";
                int port = 1232;
                short iterations = 10;
                using (SocketClient client = new SocketClient(hostName, port))
                {
                    //链接服务
                    client.Connect();
                    //订阅事件
                    client.recInfo += InfoChange;
                    //循环发送
                    for (int i = 0; i < iterations; i++)
                    {
                        // Even passes (i = 0, 2, 4, 6, 8) send the long string and odd passes the
                        // short one, so ten iterations give five of each.
                        if (i%2==0)
                        {
                            client.Send("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
                        }
                        else
                        {
                            client.Send("222");
                        }
                    }
                    //关闭
                    client.Disconnect();
                    Console.WriteLine("Press any key to terminate the client process...");
                    Console.Read();
                }
            }
            catch (IndexOutOfRangeException)
            {
                Console.WriteLine("Usage: SocketAsyncClient <host> <port> [iterations]");
            }
            catch (FormatException)
            {
                Console.WriteLine("Usage: SocketAsyncClient <host> <port> [iterations].\r\n" +
                    "\t<host> Name of the host to connect.\r\n" +
                    "\t<port> Numeric value for the host listening TCP port.\r\n" +
                    "\t[iterations] Number of iterations to the host.");
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: " + e.Message);
            }
        }
        /// <summary>
        /// Handler for the client's recInfo event, called with each received string.
        /// </summary>
        private static void InfoChange(string info)
        {
            Console.WriteLine("收到信息：{0}", info);
        }
    }
}
