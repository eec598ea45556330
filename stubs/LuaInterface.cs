// Stand-in for tolua (LuaInterface): a small working replacement that hands the Lua VM on to MoonSharp.
// MoonSharp has no native lua_State, so GetLuaPtr gives a GCHandle of the Script that identifies the state.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;
using UnityEngine;

namespace LuaInterface
{
    public class NoToLuaAttribute : Attribute { }

    public class LuaByteBufferAttribute : Attribute { }

    public struct LuaByteBuffer
    {
        public byte[] buffer;

        public LuaByteBuffer(byte[] buf)
        {
            buffer = buf;
        }
    }

    public class Debugger
    {
        public static void LogError(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }
    }

    public class LuaException : Exception
    {
        public static Action<string, string> ErrorCallback;

        public LuaException(string msg, Exception inner) : base(msg, inner) { }
    }

    public class LuaFileUtils
    {
        public static LuaFileUtils instance;
        public bool beZip = false;
        public Dictionary<string, AssetBundle> zipMap = new Dictionary<string, AssetBundle>();

        public void AddSearchBundle(string name, AssetBundle bundle)
        {
            zipMap[name] = bundle;
        }

        public virtual byte[] ReadFile(string fileName)
        {
            return System.IO.File.Exists(fileName) ? System.IO.File.ReadAllBytes(fileName) : null;
        }
    }

    public class LuaFunction
    {
        Closure func;

        public LuaFunction(Closure func)
        {
            this.func = func;
        }

        public object[] Call(params object[] args)
        {
            DynValue ret;
            try
            {
                ret = func.Call(args);
            }
            catch (InterpreterException e)
            {
                string stack = "stack traceback:";
                if (e.CallStack != null)
                    foreach (var item in e.CallStack)
                        stack += string.Format("\n\t{0}: in {1}", item.Location, item.Name);
                if (LuaException.ErrorCallback == null)
                    throw new LuaException(e.DecoratedMessage ?? e.Message, e);
                LuaException.ErrorCallback(e.DecoratedMessage ?? e.Message, stack);
                return null;
            }
            if (ret.Type == DataType.Void)
                return new object[0];
            if (ret.Type != DataType.Tuple)
                return new object[] { ret.ToObject() };
            return Array.ConvertAll(ret.Tuple, v => v.ToObject());
        }

        public void Call<T1, T2>(T1 arg1, T2 arg2)
        {
            Call(new object[] { arg1, arg2 });
        }

        public void Dispose()
        {
            func = null;
        }
    }

    public class LuaState
    {
        static Encoding raw = Encoding.Latin1;
        Script script;
        GCHandle handle;

        static LuaState()
        {
            //MoonSharp 见到 UnityEngine 的类型就当作在Unity里(print无输出); 这里是.NET, 告诉它不是
            Type detector = typeof(MoonSharp.Interpreter.Platforms.PlatformAutoDetector);
            detector.GetMethod("AutoDetectPlatformFlags", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            detector.GetProperty("IsRunningOnUnity").SetValue(null, false);

            //LuaByteBuffer 和 byte[] 与lua string互转, 一个字节一个字符
            var conv = Script.GlobalOptions.CustomConverters;
            conv.SetClrToScriptCustomConversion<LuaByteBuffer>((s, b) => DynValue.NewString(raw.GetString(b.buffer)));
            conv.SetClrToScriptCustomConversion<byte[]>((s, b) => DynValue.NewString(raw.GetString(b)));
            conv.SetScriptToClrCustomConversion(DataType.String, typeof(LuaByteBuffer), v => new LuaByteBuffer(raw.GetBytes(v.String)));
            conv.SetScriptToClrCustomConversion(DataType.String, typeof(byte[]), v => raw.GetBytes(v.String));
            conv.SetScriptToClrCustomConversion(DataType.Function, typeof(LuaFunction), v => new LuaFunction(v.Function));
        }

        public LuaState()
        {
            script = new Script(CoreModules.Preset_Complete);
            script.Options.ScriptLoader = new Loader();
            handle = GCHandle.Alloc(script);
        }

        public object this[string name]
        {
            set { script.Globals[name] = value; }
        }

        /// <summary>the public types of the assembly reachable from Lua by their names, as tolua's bindings</summary>
        public void Bind(Assembly assembly)
        {
            var types = new List<Type>(assembly.GetExportedTypes());
            types.Add(typeof(Application));
            foreach (Type t in types)
            {
                UserData.RegisterType(t);
                script.Globals[t.Name] = UserData.CreateStatic(t);
            }
        }

        public LuaFunction GetFunction(string name, bool beLogMiss = true)
        {
            DynValue v = script.Globals.Get(name);
            if (v.Type == DataType.Function)
                return new LuaFunction(v.Function);
            if (beLogMiss)
                Debugger.LogError("Lua function {0} not exists", name);
            return null;
        }

        public IntPtr GetLuaPtr()
        {
            return GCHandle.ToIntPtr(handle);
        }

        public void Dispose()
        {
            handle.Free();
            script = null;
        }

        //require 通过 LuaFileUtils.instance.ReadFile 读取
        class Loader : ScriptLoaderBase
        {
            public override string ResolveModuleName(string modname, Table globalContext)
            {
                return modname;
            }

            public override bool ScriptFileExists(string name)
            {
                return true;
            }

            public override object LoadFile(string file, Table globalContext)
            {
                byte[] data = LuaFileUtils.instance.ReadFile(file);
                if (data == null || data.Length == 0)
                    throw new ScriptRuntimeException("module '{0}' not found", file);
                return data;
            }
        }
    }

    public class LuaClient : MonoBehaviour
    {
        protected LuaState luaState;

        protected virtual LuaFileUtils InitLoader()
        {
            return LuaFileUtils.instance = new LuaFileUtils();
        }

        protected virtual void Awake()
        {
            InitLoader();
            luaState = new LuaState();
            OpenLibs();
            luaState.Bind(GetType().Assembly);
            LoadLuaFiles();
        }

        protected virtual void OpenLibs() { }

        protected virtual void LoadLuaFiles()
        {
            StartMain();
        }

        protected virtual void StartMain()
        {
            CallMain();
        }

        protected virtual void CallMain() { }

        protected virtual void OnDestroy()
        {
            Destroy();
        }

        public virtual void Destroy()
        {
            if (luaState != null)
                luaState.Dispose();
            luaState = null;
        }
    }
}
