using System.Diagnostics;
using Xunit;

namespace XNetAPI.Tests
{
    public class ServeTests
    {
        [Fact]
        public void StartsChecksAndStopsTheServer()
        {
            Serve serve = new Serve();
            Assert.True(ServerFixture.Stopped(serve));

            serve.XnetServerStart();
            Assert.True(serve.IfServerIsRunning());
            // A second start while running must not launch another X_Net_Windows process.
            serve.XnetServerStart();
            Assert.Single(Process.GetProcessesByName("X_Net_Windows"));

            Assert.True(ServerFixture.Stopped(serve));
            // Once the server is stopped, a fresh XNetPort fails to connect with -1.
            Assert.Equal(-1, new XNetPort().ConnectServer());
        }
    }
}
