using System.IO;
using UnityEngine;

public class Utils
{
    /// <summary>
    /// lua资源路径, 热更目录(persistentDataPath)优先, 否则用包内(streamingAssetsPath)
    /// </summary>
    public static string GetLuaAssetsPath(string name)
    {
        string path = Path.Combine(Application.persistentDataPath, "lua", name);
        if (File.Exists(path))
            return path;
        return Path.Combine(Application.streamingAssetsPath, "lua", name);
    }

    public static bool IsFileInStreamingAssetsPath(string path)
    {
        return path.StartsWith(Application.streamingAssetsPath);
    }

    //Android下streamingAssets在包内, 只能用WWW读
    public static string ReadAllTextFromWWW(string path)
    {
        return new WWW(path).text;
    }

    public static string ReadAllTextFromFile(string path)
    {
        if (!File.Exists(path))
            return null;
        return File.ReadAllText(path);
    }

    public static byte[] ReadAllBytesFromFile(string path)
    {
        if (!File.Exists(path))
            return null;
        return File.ReadAllBytes(path);
    }

    public static AssetBundle CreateBundleFromFile(string path)
    {
        if (!File.Exists(path))
            return null;
        return AssetBundle.LoadFromFile(path);
    }

    public static byte[] GetLuaByteData(string path, bool logMiss)
    {
        byte[] data = ReadAllBytesFromFile(Path.Combine(Application.dataPath, path));
        if (data == null && logMiss)
            LogUtil.E("GetLuaByteData, 文件不存在: {0}", path);
        return data;
    }
}
