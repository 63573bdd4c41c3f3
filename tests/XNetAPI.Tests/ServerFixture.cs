using System;
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The server is one process and ModbusPort's transaction counter is static: no two tests at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XNetAPI.Tests
{
    /// <summary>
    /// Starts the server stand-in as a program would, with Serve, and stops it after the collection.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
            new Serve().XnetServerStart();
            Assert.True(WaitFor(() => Accepts(2323) && Accepts(2322)), "the server did not start");
        }

        public void Dispose()
        {
            Assert.True(Stopped(new Serve()), "the server did not stop");
        }

        /// <summary>
        /// Stops the server and waits until it is gone: a killed process can be listed for a moment.
        /// </summary>
        public static bool Stopped(Serve serve)
        {
            return WaitFor(() =>
            {
                serve.XnetServerClose();
                return !serve.IfServerIsRunning();
            });
        }

        public static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(20)) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        static bool Accepts(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
