/*
 * Drives a SocketTcp from Unity's main thread and connects it to Lua. Each Update reports any
 * change in the socket's status to the status callback, hands every pending message to the message
 * callback as a LuaByteBuffer, then prints log lines that socket threads queued through PushLog.
 * Update calls both callbacks without null checks, so Lua must register them through RegOnMsg and
 * RegOnStatus before any status change or message occurs.
 */
using System.Collections.Generic;
using LuaInterface;
using UnityEngine;

public class SocketHelper : MonoBehaviour
{
    SocketTcp mSocketTcp;
    ConnectStatus mLastStatus;
    LuaFunction mOnMsgFn;
    LuaFunction mOnStatusFn;

    static List<string> logArr = new List<string>();
    [NoToLua]
    public static void PushLog(string msg)
    {
        // Locked because socket callbacks push from other threads while Update drains on the main
        // thread.
        lock (logArr)
        {
            logArr.Add(string.Format("Socket Err, msg: {0}", msg));
        }
    }
    [NoToLua]
    public static void DumpLog()
    {
        lock(logArr) 
        {
            foreach (var one in logArr)
            {
                Debug.LogFormat(one);
            }
            logArr.Clear();
        }
    }

    void Awake()
    {
        mSocketTcp = new SocketTcp();
        // Replaces the shared list, dropping lines queued before this component woke.
        logArr = new List<string>();
    }

    void Update()
    {
        CheckStatus();
        HandleSocketMsg();

        DumpLog();
    }

    //! OnDestroy
    void OnDestroy()
    {
        //! disconnect net, If connected
        if (mSocketTcp != null)
        {
            mSocketTcp.Disconnect();
            mSocketTcp = null;
        }
        mOnMsgFn = null;
        mOnStatusFn = null;
    }

    void HandleSocketMsg()
    {
        CNetMsg[] arr = mSocketTcp.GetPendingMsg();
        if (arr == null)
            return;
        foreach (var one in arr)
        {
            // pos is 0 for messages from SocketTcp, so this reads the whole payload.
            byte[] msg = one.reader.ReadBytes((int)(one.len - one.pos));
            mOnMsgFn.Call(new LuaByteBuffer(msg));
            one.reader.Close();
        }
    }

    void CheckStatus()
    {
        ConnectStatus status = mSocketTcp.NetStatus;
        if (status != mLastStatus) 
        {
            // Called with the previous and new status as ints; mLastStatus starts at the enum
            // default.
            mOnStatusFn.Call((int)mLastStatus, (int)status);
            mLastStatus = status;
        }
    }

    public void SendMsg(LuaByteBuffer msg)
    {
        mSocketTcp.SendLuaMsg(msg);
    }

    public void Connect(CTcpArgs args)
    {
        mSocketTcp.ConnectServer(args);
    }

    public void Disconnect()
    {
        mSocketTcp.Disconnect();
    }

    public bool IsConnected()
    {
        return mSocketTcp.IsConnected();
    }

    public int GetStatus()
    {
        return (int)mSocketTcp.NetStatus;
    }

    public void RegOnMsg(LuaFunction fn)
    {
        mOnMsgFn = fn;
    }

    public void RegOnStatus(LuaFunction fn)
    {
        mOnStatusFn = fn;
    }
}
