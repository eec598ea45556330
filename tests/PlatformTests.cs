using UnityEngine;
using Xunit;

public class PlatformTests : GameTest
{
    T StartPlatform<T>(RuntimePlatform platform) where T : PlatformBase, new()
    {
        StartLua(platform);
        Lua(@"answers = {}
            function Answer(name) return function(msg, ok) answers[#answers + 1] = name .. ':' .. msg .. ':' .. tostring(ok) end end
            function Call(p, func, ...) p:CallNativeFunc(Answer(func), func, ...) end
            function Persist(p, func) p:RegPersistFunc(Answer(func), func) end
            function Answers() return table.concat(answers, ',') end");
        return go.AddComponent<T>();
    }

    string Answers() { return (string)LuaMgr.Ins.CallFunction("Answers")[0]; }

    [Fact]
    public void AndroidAnswersNativeCallsAndPersistentCalls()
    {
        PlatformAndroid platform = StartPlatform<PlatformAndroid>(RuntimePlatform.Android);
        LuaMgr.Ins.CallFunction("Call", platform, "GetInfo", "{\"k\":1}");
        Assert.Equal("GetInfo:{\"k\":1}:true", Answers());

        LuaMgr.Ins.CallFunction("Persist", platform, "OnPush");
        go.SendMessage("OnNativePersistCall", "{\"func\":\"OnPush\",\"msg\":\"m1\"}");
        go.SendMessage("OnNativePersistCall", "{\"func\":\"OnPush\",\"msg\":\"m2\"}");
        platform.CancelPersistFunc("OnPush");
        go.SendMessage("OnNativePersistCall", "{\"func\":\"OnPush\",\"msg\":\"m3\"}");
        Assert.Equal("GetInfo:{\"k\":1}:true,OnPush:m1:nil,OnPush:m2:nil", Answers());
    }

    [Fact]
    public void CancelledAndroidCallGetsNoLateAnswer()
    {
        PlatformAndroid platform = StartPlatform<PlatformAndroid>(RuntimePlatform.Android);
        //the Java side answers elsewhere, so the calls wait
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("SetCallArgs", "Elsewhere", "OnNativeCall");
        GameObject elsewhere = new GameObject("Elsewhere");
        LuaMgr.Ins.CallFunction("Call", platform, "A", "");
        LuaMgr.Ins.CallFunction("Call", platform, "B", "");
        platform.CancelFunc("A");
        go.SendMessage("OnNativeCall", "{\"func\":\"A\",\"msg\":\"late\"}");
        go.SendMessage("OnNativeCall", "{\"func\":\"B\",\"msg\":\"late\"}");
        Object.Destroy(elsewhere);
        Assert.Equal("B:late:true", Answers());
    }

    [Fact]
    public void IosWithoutRegisteredFunctionAnswersError()
    {
        PlatformIos platform = StartPlatform<PlatformIos>(RuntimePlatform.IPhonePlayer);
        LuaMgr.Ins.CallFunction("Call", platform, "GetInfo");
        Assert.Equal("GetInfo:NativeCallErr, funcName:GetInfo error:no reg ios native, funcName: GetInfo:false", Answers());
    }
}
