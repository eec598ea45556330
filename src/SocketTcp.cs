/*
 * Asynchronous TCP client that frames outgoing messages with Codec.Encode and splits incoming
 * bytes into length-prefixed messages. ConnectServer resolves the host, creates a client of the
 * matching address family and begins connecting. OnConnect starts a read loop in which OnRead
 * passes each chunk to OnReceive, which appends it to mMemStream and moves every complete message
 * into mPendingMsg, and then issues the next read. The async callbacks can run off the main
 * thread, so mLockTcp guards the client, mLockMem guards the receive stream and mPendingMsg locks
 * itself. The main thread drains messages with GetPendingMsg and polls NetStatus; failures set the
 * status to ConnectFail or ConnectClose and are logged through SocketHelper.PushLog.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO;
using UnityEngine;
using LuaFramework;
using LuaInterface;

public class SocketTcp
{
    TcpClient mTcp;

    //读取数据缓冲区
    byte[] mByteBuffer = new byte[MAX_READ];
    /// <summary>
    /// Holds received bytes that do not yet form a whole message, kept at the start of the stream
    /// between reads.
    /// </summary>
    MemoryStream mMemStream;
    BinaryReader mReader;
    const int MAX_READ = 8192;
    /// <summary>
    /// Written by callbacks and Close, read by the main thread through NetStatus.
    /// </summary>
    ConnectStatus mNetStatus;
    /// <summary>
    /// Complete messages awaiting GetPendingMsg; the list is also its own lock.
    /// </summary>
    List<CNetMsg> mPendingMsg;

    //异步读取后的回调
    AsyncCallback mOnReadACB;
    AsyncCallback mOnWriteACB;
    AsyncCallback mOnConnectACB;

    /// <summary>
    /// Guards mTcp and the connect, read and write completions on it.
    /// </summary>
    object mLockTcp;
    /// <summary>
    /// Guards mMemStream and mReader during parsing and Close.
    /// </summary>
    object mLockMem;

    public SocketTcp()
    {
        mOnReadACB = new AsyncCallback(OnRead);
        mOnWriteACB = new AsyncCallback(OnWrite);
        mOnConnectACB = new AsyncCallback(OnConnect);
        mPendingMsg = new List<CNetMsg>();
        mLockTcp = new object();
        mLockMem = new object();
        mMemStream = new MemoryStream();
        mReader = new BinaryReader(mMemStream);
    }

    public ConnectStatus NetStatus
    {
        get { return mNetStatus; }
    }

    public void ConnectServer(CTcpArgs args)
    {
        try
        {
            IPAddress[] addresses = Dns.GetHostAddresses(args.host);
            // An empty resolution result fails at once without creating a client.
            if (addresses.Length == 0)
            {
                SocketHelper.PushLog("ConnectServer, host invalid");
                mNetStatus = ConnectStatus.ConnectFail;
                return;
            }

            // The socket family follows the first resolved address, so an IPv6-only host gets an
            // IPv6 socket.
            if (addresses[0].AddressFamily == AddressFamily.InterNetworkV6)
                mTcp = new TcpClient(AddressFamily.InterNetworkV6);
            else
                mTcp = new TcpClient(AddressFamily.InterNetwork);

            mTcp.SendTimeout = args.sendTimeout;
            mTcp.ReceiveTimeout = args.receiveTimeout;
            mTcp.NoDelay = args.noDelay;
            // Close sets these to null and OnReceive ignores data while the stream is null, so
            // each connect creates a fresh pair with no bytes left from an earlier connection.
            mMemStream = new MemoryStream();
            mReader = new BinaryReader(mMemStream);
            mNetStatus = ConnectStatus.Connecting;
            // Status stays Connecting until OnConnect sets ConnectSucc or ConnectFail.
            mTcp.BeginConnect(args.host, args.port, mOnConnectACB, null);
        }
        catch (Exception e)
        {
            SocketHelper.PushLog(string.Format("ConnectServer, Exception msg: {0}\nstack: {1}", e.Message, e.StackTrace));
            mNetStatus = ConnectStatus.ConnectFail;
        }
    }

    void OnConnect(IAsyncResult asr)
    {
        bool isOk = true;
        try
        {
            lock (mLockTcp)
            {
                // A null client means Disconnect ran before the connect finished, which counts as
                // failure.
                if (mTcp != null)
                {
                    mTcp.EndConnect(asr);
                    if (!mTcp.Connected)
                    {
                        SocketHelper.PushLog("OnConnect, client.Connected is false");
                        isOk = false;
                    }
                }
                else
                    isOk = false;
            }
        }
        catch (Exception e)
        {
            SocketHelper.PushLog(string.Format("OnConnect, Exception msg: {0}\nstack: {1}", e.Message, e.StackTrace));
            isOk = false;
        }

        if (isOk)
        {
            lock (mLockTcp)
            {
                if (mTcp != null)
                {
                    mNetStatus = ConnectStatus.ConnectSucc;
                    // The client is passed as state so OnRead can ignore reads that belong to a
                    // client since closed.
                    mTcp.GetStream().BeginRead(mByteBuffer, 0, MAX_READ, mOnReadACB, mTcp);
                }
                else
                    mNetStatus = ConnectStatus.ConnectFail;
            }
        }
        else
            mNetStatus = ConnectStatus.ConnectFail;
    }

    void WriteBuff(byte[] message)
    {
        if (message == null)
            return;

        lock (mLockTcp)
        {
            // Writes go out only while isConnOK holds, otherwise the status becomes ConnectClose;
            // the encoded frame is written asynchronously and finished in OnWrite.
            if (isConnOK)
            {
                byte[] newMessage = Codec.Encode(message);
                mTcp.GetStream().BeginWrite(newMessage, 0, newMessage.Length, mOnWriteACB, null);
            }
            else
            {
                SocketHelper.PushLog("WriteBuff, not connected");
                mNetStatus = ConnectStatus.ConnectClose;
            }
        }
    }

    void OnRead(IAsyncResult asr)
    {
        int bytesRead = 0;
        try
        {
            lock (mLockTcp)
            {
                //断开前发起的读取,不属于当前连接
                if (asr.AsyncState != mTcp)
                    return;
                if (isConnOK)
                {
                    bytesRead = mTcp.GetStream().EndRead(asr);
                    // EndRead returning 0 means the peer closed the stream.
                    if (bytesRead < 1)
                    {
                        SocketHelper.PushLog(string.Format("OnRead, bytesRead: {0} < 1", bytesRead));
                        mNetStatus = ConnectStatus.ConnectClose;
                        return;
                    }
                }
                else
                {
                    mNetStatus = ConnectStatus.ConnectClose;
                    return;
                }
            }
            // Parsing holds only mLockMem, so the client lock is free while bytes are split into
            // messages.
            lock (mLockMem)
            {
                OnReceive(mByteBuffer, bytesRead);
            }
            lock (mLockTcp)
            {
                if (isConnOK)
                {
                    Array.Clear(mByteBuffer, 0, mByteBuffer.Length);   //clear 数组
                    // Re-arming the read here keeps exactly one read outstanding per connection.
                    mTcp.GetStream().BeginRead(mByteBuffer, 0, MAX_READ, mOnReadACB, mTcp);
                }
                else
                {
                    SocketHelper.PushLog("OnRead, read while close");
                    mNetStatus = ConnectStatus.ConnectClose;
                }
            }
        }
        catch (Exception e)
        {
            SocketHelper.PushLog(string.Format("OnRead, Exception msg: {0}\nstack: {1}", e.Message, e.StackTrace));
            mNetStatus = ConnectStatus.ConnectClose;
        }
    }

    void OnWrite(IAsyncResult asr)
    {
        try
        {
            lock (mLockTcp)
            {
                if (isConnOK)
                {
                    mTcp.GetStream().EndWrite(asr);
                }
                else
                    mNetStatus = ConnectStatus.ConnectClose;
            }
        }
        catch (Exception e)
        {
            SocketHelper.PushLog(string.Format("OnWrite, Exception msg: {0}\nstack: {1}", e.Message, e.StackTrace));
            mNetStatus = ConnectStatus.ConnectClose;
        }
    }

    void OnReceive(byte[] bytes, int length)
    {
        if (mMemStream == null)
            return;

        //Seek to end
        mMemStream.Seek(0, SeekOrigin.End);
        mMemStream.Write(bytes, 0, length);

        //Reset to beginning
        mMemStream.Seek(0, SeekOrigin.Begin);
        // Needs more than 2 bytes, so a zero-length message that is the last thing buffered waits
        // for more data. Example: 9 bytes holding header 3, a 3-byte payload, header 5 and 1 byte
        // yield one message, then stop with 4 bytes kept.
        while (RemainingBytes() > 2)
        {
            UInt16 package_length = Converter.GetLittleEndian(mReader.ReadUInt16());

            //包数据不完整,等待下一包数据
            if (RemainingBytes() < package_length)
            {
                // Steps back over the header so the next call rereads it.
                mMemStream.Position = mMemStream.Position - 2;
                break;
            }

            // Each message gets its own stream positioned at 0 for the reader in CNetMsg.
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            writer.Write(mReader.ReadBytes(package_length));
            ms.Seek(0, SeekOrigin.Begin);
            OnReceivedMessage(ms);
        }

        // Unread bytes are moved to the start of a cleared stream, so only the incomplete tail is
        // carried between reads.
        byte[] leftover = mReader.ReadBytes((int)RemainingBytes());
        mMemStream.SetLength(0);           //Clear
        mMemStream.Write(leftover, 0, leftover.Length);
    }

    private long RemainingBytes()
    {
        return mMemStream.Length - mMemStream.Position;
    }

    void OnReceivedMessage(MemoryStream ms)
    {
        BinaryReader r = new BinaryReader(ms);
        lock (mPendingMsg)
        {
            // pos is 0 here, so readers take ms.Length bytes.
            mPendingMsg.Add(new CNetMsg(r, ms.Length, ms.Position));
        }
    }

    //关闭连接
    void Close()
    {
        // Each resource is released under its own lock and pending messages are dropped; a read
        // still in flight for the old client is ignored by OnRead because mTcp no longer matches.
        lock (mLockTcp)
        {
            if (mTcp != null)
            {
                mTcp.Close();
                mTcp = null;
            }
        }
        lock (mLockMem)
        {
            if (mReader != null)
            {
                mReader.Close();
                mReader = null;
            }
            if (mMemStream != null)
            {
                mMemStream.Close();
                mMemStream = null;
            }
        }
        lock (mPendingMsg)
        {
            mPendingMsg.Clear();
        }
        mNetStatus = ConnectStatus.ConnectClose;
    }

    public void Disconnect()
    {
        Close();
    }

    private bool isConnOK
    {
        // All three must hold, so once a callback sets ConnectClose, reads and writes stop even if
        // the socket is still open.
        get { return mTcp != null && mTcp.Connected && mNetStatus == ConnectStatus.ConnectSucc; }
    }

    public bool IsConnected()
    {
        lock (mLockTcp)
        {
            return isConnOK;
        }
    }

    public void SendLuaMsg(LuaByteBuffer msg)
    {
        WriteBuff(msg.buffer);
    }

    public CNetMsg[] GetPendingMsg()
    {
        lock (mPendingMsg)
        {
            // Returns null rather than an empty array when nothing is waiting; otherwise the list
            // is swapped out under the lock so each message is handed over once.
            if (mPendingMsg.Count == 0)
                return null;
            CNetMsg[] tmp = mPendingMsg.ToArray();
            mPendingMsg.Clear();
            return tmp;
        }
    }
}
