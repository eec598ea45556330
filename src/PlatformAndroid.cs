/*
 * Android bridge for PlatformBase. Awake fetches the current Unity activity and passes this
 * GameObject's name, with OnNativeCall and OnNativePersistCall, to the activity's SetCallArgs and
 * SetPersistCallArgs. innerCallNative invokes the named Java method with the JSON message and the
 * function name. If that call throws, a failure reply is routed through innerOnNativeCall with
 * isSucc false.
 */
using UnityEngine;
using LuaInterface;
using Debug = LuaInterface.Debugger;

public class PlatformAndroid : PlatformBase
{
    // 注意地址。这里使用的是unity与原生之间通讯的桥接类
    AndroidJavaObject mActivity;

    void Awake()
    {
        LogUtil.D("--- PlatformAndroid Awake");
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        mActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");

        mActivity.Call("SetCallArgs", transform.name, "OnNativeCall");
        mActivity.Call("SetPersistCallArgs", transform.name, "OnNativePersistCall");
    }

    protected override void innerCallNative(string funcName, string jsonMsg = "")
    {
        try
        {
            mActivity.Call(funcName, jsonMsg, funcName);
        }
        catch (System.Exception e)
        {
            PlatformData data = new PlatformData();
            data.func = funcName;
            data.msg = string.Format("NativeCallErr, funcName:{0} error:{1}", funcName, e.Message);
            innerOnNativeCall(LitJson.JsonMapper.ToJson(data), false);
        }
    }
}
