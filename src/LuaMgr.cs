/*
 * Subclass of tolua's LuaClient that installs LuaFileLoader as the script loader, exposes a static
 * instance through Ins, and sets platform globals before the base class loads Lua files. CallMain
 * and StartMain are overridden with empty bodies; Lua functions are instead invoked by name
 * through CallFunction. OnStart marks the client started and forwards Lua errors to the Lua global
 * __G__TRACKBACK__.
 */
using UnityEngine;
using System;
using LuaInterface;
using Debug = LuaInterface.Debugger;

class LuaMgr : LuaClient
{
    static LuaMgr _instance;

    LuaFileLoader luaLoader;

    public bool isStart = false;

    public static LuaMgr Ins
    {
        get { return _instance; }
    }
    protected override LuaFileUtils InitLoader()
    {
        // The loader is kept so RefreshBundle can reach it later.
        luaLoader = new LuaFileLoader();
        return luaLoader;
    }

    public void RefreshBundle(string bundleName)
    {
        // Outside bundle mode the call does nothing.
        if (luaLoader != null && luaLoader.beZip)
        {
            luaLoader.AddBundle(bundleName);
        }
    }

    protected override void Awake()
    {
        // Set before base.Awake, so Ins is already non-null while it runs.
        _instance = this;
        base.Awake();
    }

    protected override void OpenLibs()
    {
        base.OpenLibs();
    }

    protected override void LoadLuaFiles()
    {
        // These globals are assigned before base.LoadLuaFiles so loaded scripts can read them.
        luaState["__UNITY_EDITOR__"] = false;
        luaState["__DEBUG_DRAW__"] = false;
        // Windows editor 0, Windows player 1, Android 2, iOS 3; any other platform leaves
        // __PLATFORM__ unset.
        if (Application.platform == RuntimePlatform.WindowsPlayer)
            luaState["__PLATFORM__"] = 1;
        else if (Application.platform == RuntimePlatform.Android)
            luaState["__PLATFORM__"] = 2;
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
            luaState["__PLATFORM__"] = 3;
        else if (Application.platform == RuntimePlatform.WindowsEditor)
            luaState["__PLATFORM__"] = 0;
        base.LoadLuaFiles();
    }

    /// <summary>
    /// Returns null when there is no Lua state or no such function; otherwise the function's return
    /// values.
    /// </summary>
    public object[] CallFunction(string func, params object[] args)
    {
        if (luaState == null)
            return null;

        LuaFunction lfunc = luaState.GetFunction(func, true);
        object[] lret = null;
        if (lfunc == null)
        {
            LogUtil.E("call lua function {0} fail, function no exist", func);
            return null;
        }
        lret = lfunc.Call(args);
        lfunc.Dispose();        //!!必须要Dispose
        lfunc = null;
        return lret;
    }

    /// <summary>
    /// 获取lua_State指针
    /// </summary>
    /// <returns></returns>
    public System.IntPtr GetLuaPtr()
    {
        return luaState.GetLuaPtr();
    }

    public void OnStart()
    {
        isStart = true;
        LuaException.ErrorCallback = (msg, stack) =>
        {
            Ins.CallFunction("__G__TRACKBACK__", msg, stack);
        };
    }

    /// <summary>
    /// 一般用于重载
    /// </summary>
    protected override void CallMain() { }

    /// <summary>
    /// 一般用于重载
    /// </summary>
    protected override void StartMain() { }

    protected override void OnDestroy()
    {
        // Clears both static handlers before teardown so they no longer reach this object.
        LuaException.ErrorCallback = null;
        LogUtil.ErrorHandler = null;
        base.Destroy();
    }
}
