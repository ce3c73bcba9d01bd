/*
 * Runs a socket listener as a console server: it builds and initialises the listener, starts it on
 * a fixed port, waits for console input, then stops it, and reports any exception to the console.
 */
using System;
using Snda.Qidian.Tools.SocketLib;

namespace SocketService
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                int port = 1232;

                SocketListener listener = new SocketListener(10, 32767);

                listener.Init();

                listener.Start(port);

                Console.WriteLine("Press any key to terminate the server process...");
                // Blocks the main thread until input arrives, so the server keeps listening until
                // then.
                Console.Read();

                listener.Stop();
            }
            catch (IndexOutOfRangeException)
            {
                Console.WriteLine("Usage: SocketAsyncServer <port>");
            }
            catch (FormatException)
            {
                Console.WriteLine("Usage: SocketAsyncServer <port>.\r\n\t" +
                    "<port> Numeric value for the listening TCP port.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
            }
        }
    }
}
