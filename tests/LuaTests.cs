using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using LuaInterface;
using UnityEngine;
using Xunit;

public class LuaTests : GameTest
{
    [Fact]
    public void LuaMgrSetsGlobalsCallsFunctionsAndDestroys()
    {
        LuaMgr mgr = StartLua(RuntimePlatform.Android);
        Assert.Equal("2 false false", Lua("return __PLATFORM__ .. ' ' .. tostring(__UNITY_EDITOR__) .. ' ' .. tostring(__DEBUG_DRAW__)"));
        Lua("function Add(a, b) return a + b, a * b end");
        Assert.Equal(new object[] { 5.0, 6.0 }, mgr.CallFunction("Add", 2, 3));
        Assert.NotEqual(IntPtr.Zero, mgr.GetLuaPtr());

        mgr.OnStart();
        LogUtil.ErrorHandler = msg => { };
        UnityEngine.Object.Destroy(go);
        go = null;
        Assert.Null(mgr.CallFunction("Add", 2, 3));
        Assert.Null(LuaException.ErrorCallback);
        Assert.Null(LogUtil.ErrorHandler);
    }

    [Fact]
    public void CallErrorsAreLoggedThrownOrRoutedToTraceback()
    {
        LuaMgr mgr = StartLua(RuntimePlatform.WindowsEditor);
        var errors = new List<string>();
        LogUtil.ErrorHandler = errors.Add;
        Assert.Null(mgr.CallFunction("NoSuchFunction"));
        Assert.Contains("NoSuchFunction", Assert.Single(errors));

        Lua("function Fail() error('boom') end function __G__TRACKBACK__(msg, stack) caught = msg end");
        Assert.Throws<LuaException>(() => mgr.CallFunction("Fail"));
        mgr.OnStart();
        Assert.Null(mgr.CallFunction("Fail"));
        Assert.Contains("boom", (string)Lua("return caught"));
    }

    [Fact]
    public void TextModeRequiresFromDataPathToluaPathAndRealPath()
    {
        Write("data/lua/a/b.lua", "return 'a.b'");
        Write("data/lua/tolua/event.lua", "return 'event'");
        string real = Write("elsewhere/real.lua", "return 'real'");
        StartLua(RuntimePlatform.WindowsEditor);

        Assert.Equal("a.b", Lua("return require 'a.b'"));
        Assert.Equal("event", Lua("return require 'event'"));
        Assert.Equal("real", Lua("return require '" + real + "'"));
        Assert.Contains("not found", (string)Lua("local ok, err = pcall(require, 'missing') return err"));
    }

    [Fact]
    public void BundleModeRequiresFromBundlesAndRefreshBundleReloads()
    {
        Write("data/lua/asset_list.json", "{\"files\": {\"a/b.lua.bytes\": \"lua_a\", \"tolua/event.lua.bytes\": \"lua_tolua\"}}");
        Bundle("data/lua/lua", "AssetBundleManifest", "lua_a.unity3d\nlua_tolua.unity3d\n");
        Bundle("data/lua/lua_a.unity3d", "assets/lua/a/b.lua.bytes", "return 'old'");
        Bundle("data/lua/lua_tolua.unity3d", "assets/lua/tolua/event.lua.bytes", "function Reload(name) package.loaded[name] = nil return require(name) end return 'event'");
        LuaMgr mgr = StartLua(RuntimePlatform.Android, true);

        Assert.Equal("event", mgr.CallFunction("require", "event")[0]);
        Assert.Equal("old", mgr.CallFunction("Reload", "a.b")[0]);

        Bundle("persistent/lua/lua_a.unity3d", "assets/lua/a/b.lua.bytes", "return 'new'");
        mgr.RefreshBundle("lua_a.unity3d");
        Assert.Equal("new", mgr.CallFunction("Reload", "a.b")[0]);
    }

    void Bundle(string path, string entry, string text)
    {
        path = Path.Combine(dir, path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (Stream s = zip.CreateEntry(entry).Open())
            s.Write(Encoding.UTF8.GetBytes(text));
    }
}
