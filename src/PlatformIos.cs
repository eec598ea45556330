/*
 * iOS bridge for PlatformBase that dispatches native calls through a dictionary of C# delegates
 * keyed by function name. innerCallNative hands the registered delegate the JSON message, turning
 * a null or empty message into "{}", plus the function name. An unregistered name or any thrown
 * exception is reported back through innerOnNativeCall as a failure.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LuaInterface;
using Debug = LuaInterface.Debugger;

public class PlatformIos : PlatformBase
{
    Dictionary<string, System.Action<string, string>> mFuncDict = new Dictionary<string, System.Action<string, string>>();

    void Awake()
    {
        LogUtil.D("--- PlatformIos Awake");
        RegNativeFunc();
    }

    protected override void innerCallNative(string funcName, string jsonMsg = "")
    {
        try
        {
            if (!mFuncDict.ContainsKey(funcName))
                throw new System.Exception(string.Format("no reg ios native, funcName: {0}", funcName));
            if (jsonMsg == null || jsonMsg.Length == 0)
                jsonMsg = "{}";
            mFuncDict[funcName](jsonMsg, funcName);
        }
        catch (System.Exception e)
        {
            PlatformData data = new PlatformData();
            data.func = funcName;
            data.msg = string.Format("NativeCallErr, funcName:{0} error:{1}", funcName, e.Message);
            innerOnNativeCall(LitJson.JsonMapper.ToJson(data), false);
        }
    }

    void RegNativeFunc()
    {
    }
}
