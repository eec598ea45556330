using System;
using System.IO;
using UnityEngine;

/// <summary>a data folder of its own and one GameObject with LuaMgr, as the start makes them</summary>
public class GameTest : IDisposable
{
    protected string dir = Directory.CreateTempSubdirectory("game").FullName;
    protected GameObject go;

    internal LuaMgr StartLua(RuntimePlatform platform, bool bundleMode = false)
    {
        Application.platform = platform;
        Application.dataPath = Application.streamingAssetsPath = Path.Combine(dir, "data");
        Application.persistentDataPath = Path.Combine(dir, "persistent");
        Const.LuaBundleMode = bundleMode;
        go = new GameObject("Game" + Guid.NewGuid());
        return go.AddComponent<LuaMgr>();
    }

    protected string Write(string path, string text)
    {
        path = Path.Combine(dir, path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>runs a chunk of Lua as a text mode module, through the state's own require</summary>
    protected object Lua(string code)
    {
        string name = "chunk" + Guid.NewGuid().ToString("N");
        Write("data/lua/" + name + ".lua", code);
        return LuaMgr.Ins.CallFunction("require", name)[0];
    }

    public void Dispose()
    {
        if (go != null)
            UnityEngine.Object.Destroy(go);
        LogUtil.ErrorHandler = null;
        Directory.Delete(dir, true);
    }
}
