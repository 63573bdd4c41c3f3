// Stand-in for the gateway server X_Net_Windows, which XNetAPI drives and which does not exist
// here: no real devices stand behind it. It serves only what XNetPort sends, on 127.0.0.1:2323,
// and what ModbusPort sends, on 127.0.0.1:2322, against simulated devices and controllers whose
// memory lives as long as the process.
// Built as a native apphost so that Serve finds it by its process name.
using System.Net;
using System.Net.Sockets;

Listen(2323, stream => new XNetSession(stream).Run());
Listen(2322, stream => new ModbusSession(stream).Run());

static void Listen(int port, Action<NetworkStream> serve)
{
    TcpListener listener = new TcpListener(IPAddress.Loopback, port);
    listener.Start();
    new Thread(() =>
    {
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() =>
            {
                using (client)
                {
                    try { serve(client.GetStream()); }
                    catch (IOException) { }
                }
            }) { IsBackground = true }.Start();
        }
    }).Start();
}
