// Stand-in for the game's server: listens on a loopback port and echoes every byte it receives.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("echo server on {0}", listener.LocalEndpoint);
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(async () =>
    {
        using (client)
            await client.GetStream().CopyToAsync(client.GetStream());
    });
}
