/*
 * Routes calls between Lua and native platform code, leaving the actual native invocation to
 * subclasses. CallNativeFunc stores a one-shot Lua callback under the function name, then calls
 * innerCallNative. A JSON reply naming that function reaches innerOnNativeCall, which removes the
 * callback and calls it with the message and a success flag. Callbacks from RegPersistFunc live in
 * a separate map and fire on every OnNativePersistCall naming them. Each map keeps one callback
 * per name; registering again replaces it.
 */
using UnityEngine;
using System.Collections.Generic;
using LuaInterface;
using LitJson;
using Debug = LuaInterface.Debugger;

/// <summary>
/// JSON shape used in both directions: the function name and its message text.
/// </summary>
internal class PlatformData
{
    public string func;
    public string msg;
}

/// <summary>
/// 平台接口
/// </summary>
public abstract class PlatformBase : MonoBehaviour
{
    Dictionary<string, LuaFunction> mCallMap = new Dictionary<string, LuaFunction>();
    Dictionary<string, LuaFunction> mPersistCallMap = new Dictionary<string, LuaFunction>();

    protected abstract void innerCallNative(string funcName, string jsonMsg = "");

    [NoToLua]
    public void OnNativeCall(string data)
    {
        innerOnNativeCall(data, true);
    }

    [NoToLua]
    protected void innerOnNativeCall(string data, bool isSucc)
    {
        PlatformData d = JsonMapper.ToObject<PlatformData>(data);
        LuaFunction f = null;
        if (mCallMap.TryGetValue(d.func, out f))
        {
            // Removed before the call, so a callback that registers the same name again keeps its
            // new entry.
            mCallMap.Remove(d.func);
            if (f != null)
            {
                f.Call<string, bool>(d.msg, isSucc);
            }
        }
    }

    [NoToLua]
    public void OnNativePersistCall(string data)
    {
        PlatformData d = JsonMapper.ToObject<PlatformData>(data);
        // Replies for unregistered names are ignored.
        if (mPersistCallMap.ContainsKey(d.func))
            mPersistCallMap[d.func].Call(d.msg);
    }

    public void CallNativeFunc(LuaFunction cb, string funcName, string jsonMsg = "")
    {
        // With no callback nothing is registered, and an earlier callback under this name stays
        // waiting.
        if (cb == null)
        {
            innerCallNative(funcName, jsonMsg);
            return;
        }

        if (mCallMap.ContainsKey(funcName))
            mCallMap.Remove(funcName);
        mCallMap.Add(funcName, cb);
        innerCallNative(funcName, jsonMsg);
    }

    public void CancelFunc(string funcName)
    {
        if (mCallMap.ContainsKey(funcName))
            mCallMap.Remove(funcName);
    }

    public void RegPersistFunc(LuaFunction cb, string funcName)
    {
        if (mPersistCallMap.ContainsKey(funcName))
            mPersistCallMap.Remove(funcName);
        mPersistCallMap.Add(funcName, cb);
    }

    public void CancelPersistFunc(string funcName)
    {
        if (mPersistCallMap.ContainsKey(funcName))
            mPersistCallMap.Remove(funcName);
    }
}
