using System;
using UnityEngine;

public class LogUtil
{
    public static Action<string> ErrorHandler;

    public static void D(string format, params object[] args)
    {
        Debug.Log(string.Format(format, args));
    }

    public static void E(string format, params object[] args)
    {
        string msg = string.Format(format, args);
        Debug.LogError(msg);
        if (ErrorHandler != null)
            ErrorHandler(msg);
    }
}
