// The start: plays Unity's part for the game's C# side, then hands on to the Lua main.
// dotnet run --project example -- [--bundle] [--platform Android|IPhonePlayer|WindowsPlayer] [--data DIR] host port
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

string data = AppContext.BaseDirectory;
Application.platform = RuntimePlatform.Android;
var pos = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--bundle")
        Const.LuaBundleMode = true;
    else if (args[i] == "--platform")
        Application.platform = Enum.Parse<RuntimePlatform>(args[++i]);
    else if (args[i] == "--data")
        data = args[++i];
    else
        pos.Add(args[i]);
}
Application.dataPath = Application.streamingAssetsPath = Application.persistentDataPath = data;

bool running = true;
Application.quitting += () => running = false;

GameObject go = new GameObject("GameManager");
go.AddComponent<LuaMgr>();
SocketHelper socket = go.AddComponent<SocketHelper>();
PlatformBase platform = null;
if (Application.platform == RuntimePlatform.Android)
    platform = go.AddComponent<PlatformAndroid>();
else if (Application.platform == RuntimePlatform.IPhonePlayer)
    platform = go.AddComponent<PlatformIos>();

LuaMgr.Ins.OnStart();
LuaMgr.Ins.CallFunction("require", "Main");
LuaMgr.Ins.CallFunction("Main", socket, platform, pos[0], int.Parse(pos[1]));
while (running)
{
    go.SendMessage("Update");
    Thread.Sleep(16);
}
UnityEngine.Object.Destroy(go);
