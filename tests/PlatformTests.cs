using UnityEngine;
using Xunit;

public class PlatformTests : GameTest
{
    const string Callbacks = @"answers = {}
        function Answer(name) return function(msg, ok) answers[#answers + 1] = name .. ':' .. msg .. ':' .. tostring(ok) end end
        function Answers() return table.concat(answers, ',') end";

    string Answers() { return (string)LuaMgr.Ins.CallFunction("Answers")[0]; }

    [Fact]
    public void AndroidAnswersNativeCallsAndPersistentCalls()
    {
        StartLua(RuntimePlatform.Android);
        PlatformAndroid platform = go.AddComponent<PlatformAndroid>();
        Lua(Callbacks);

        Lua("function Call(p) p:CallNativeFunc(Answer('info'), 'GetInfo', '{\"k\":1}') end");
        LuaMgr.Ins.CallFunction("Call", platform);
        Assert.Equal("info:{\"k\":1}:true", Answers());

        Lua("function Persist(p) p:RegPersistFunc(Answer('push'), 'OnPush') end");
        LuaMgr.Ins.CallFunction("Persist", platform);
        go.SendMessage("OnNativePersistCall", "{\"func\":\"OnPush\",\"msg\":\"m1\"}");
        go.SendMessage("OnNativePersistCall", "{\"func\":\"OnPush\",\"msg\":\"m2\"}");
        platform.CancelPersistFunc("OnPush");
        go.SendMessage("OnNativePersistCall", "{\"func\":\"OnPush\",\"msg\":\"m3\"}");
        Assert.Equal("info:{\"k\":1}:true,push:m1:nil,push:m2:nil", Answers());
    }

    [Fact]
    public void CancelledAndroidCallGetsNoLateAnswer()
    {
        StartLua(RuntimePlatform.Android);
        PlatformAndroid platform = go.AddComponent<PlatformAndroid>();
        Lua(Callbacks);
        //the Java side answers elsewhere, so the calls wait
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("SetCallArgs", "Elsewhere", "OnNativeCall");
        GameObject elsewhere = new GameObject("Elsewhere");
        Lua("function Wait(p) p:CallNativeFunc(Answer('a'), 'A') p:CallNativeFunc(Answer('b'), 'B') end");
        LuaMgr.Ins.CallFunction("Wait", platform);
        platform.CancelFunc("A");
        go.SendMessage("OnNativeCall", "{\"func\":\"A\",\"msg\":\"late\"}");
        go.SendMessage("OnNativeCall", "{\"func\":\"B\",\"msg\":\"late\"}");
        Object.Destroy(elsewhere);
        Assert.Equal("b:late:true", Answers());
    }

    [Fact]
    public void IosWithoutRegisteredFunctionAnswersError()
    {
        StartLua(RuntimePlatform.IPhonePlayer);
        PlatformIos platform = go.AddComponent<PlatformIos>();
        Lua(Callbacks);
        Lua("function Call(p) p:CallNativeFunc(Answer('info'), 'GetInfo') end");
        LuaMgr.Ins.CallFunction("Call", platform);
        Assert.Equal("info:NativeCallErr, funcName:GetInfo error:no reg ios native, funcName: GetInfo:false", Answers());
    }
}
