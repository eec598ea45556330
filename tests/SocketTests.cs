using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class SocketTests : GameTest
{
    SocketHelper socket;

    void StartSocket()
    {
        StartLua(RuntimePlatform.Android);
        socket = go.AddComponent<SocketHelper>();
        Lua(@"statuses, msgs = {}, {}
            function Setup(socket)
                socket:RegOnStatus(function(old, new) statuses[#statuses + 1] = old .. '>' .. new end)
                socket:RegOnMsg(function(msg) msgs[#msgs + 1] = msg end)
            end
            function Connect(socket, port)
                local args = CTcpArgs.__new()
                args.host = '127.0.0.1'
                args.port = port
                socket:Connect(args)
            end
            function Send(socket, ...)
                for _, msg in ipairs({...}) do socket:SendMsg(msg) end
            end
            function Statuses() return table.concat(statuses, ',') end
            function Msgs() return table.concat(msgs, ',') end");
        LuaMgr.Ins.CallFunction("Setup", socket);
    }

    void RunFramesUntil(Func<bool> done)
    {
        for (int i = 0; i < 300 && !done(); i++)
        {
            go.SendMessage("Update");
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

    string Statuses() { return (string)LuaMgr.Ins.CallFunction("Statuses")[0]; }

    [Fact]
    public void MessagesAndStatusesReachLuaAcrossReconnect()
    {
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client = await server.AcceptTcpClientAsync();
                _ = client.GetStream().CopyToAsync(client.GetStream());
            }
        });
        StartSocket();
        int port = ((IPEndPoint)server.LocalEndpoint).Port;

        LuaMgr.Ins.CallFunction("Connect", socket, port);
        RunFramesUntil(() => Statuses().EndsWith(">2"));
        Assert.True(socket.IsConnected());
        //Connecting is seen only when the connect outlasts a frame, which loopback seldom does
        Assert.Matches("^0>(1,1>)?2$", Statuses());
        Assert.Equal((int)ConnectStatus.ConnectSucc, socket.GetStatus());

        LuaMgr.Ins.CallFunction("Send", socket, "hi", "\0\u0001\u00ff");
        RunFramesUntil(() => ((string)LuaMgr.Ins.CallFunction("Msgs")[0]).Length == 6);
        Assert.Equal("hi,\0\u0001\u00ff", LuaMgr.Ins.CallFunction("Msgs")[0]);

        socket.Disconnect();
        RunFramesUntil(() => Statuses().EndsWith("2>0"));
        Assert.False(socket.IsConnected());
        LuaMgr.Ins.CallFunction("Connect", socket, port);
        RunFramesUntil(() => Statuses().EndsWith(">2"));
        LuaMgr.Ins.CallFunction("Send", socket, "!");
        RunFramesUntil(() => ((string)LuaMgr.Ins.CallFunction("Msgs")[0]).EndsWith(",!"));
        server.Stop();
    }

    [Fact]
    public void AFrameThatArrivesOneByteAReadStillReachesLua()
    {
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        _ = Task.Run(async () =>
        {
            TcpClient client = await server.AcceptTcpClientAsync();
            client.NoDelay = true;
            foreach (byte b in Codec.Encode(new byte[] { 0x6f, 0x6b }))
            {
                await client.GetStream().WriteAsync(new[] { b });
                await Task.Delay(100);
            }
        });
        StartSocket();

        LuaMgr.Ins.CallFunction("Connect", socket, ((IPEndPoint)server.LocalEndpoint).Port);
        RunFramesUntil(() => (string)LuaMgr.Ins.CallFunction("Msgs")[0] == "ok");
        Assert.True(socket.IsConnected());
        server.Stop();
    }

    [Fact]
    public void ConnectingToAClosedPortFails()
    {
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        StartSocket();

        LuaMgr.Ins.CallFunction("Connect", socket, port);
        RunFramesUntil(() => Statuses().EndsWith(">3"));
        Assert.False(socket.IsConnected());
    }
}
