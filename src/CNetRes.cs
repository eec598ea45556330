/*
 * Carries one decode result: an ENetError code, the payload bytes, and any exception.
 */
using System;
using LuaInterface;

public class CNetRes
{
    public int code = 1;
    [LuaByteBuffer]
    public byte[] buff = null;
    public Exception ex = null;
    [NoToLua]
    public CNetRes(ENetError c, Exception e) 
    {
        code = (int)c;
        ex = e;        
    }

    public CNetRes()
    {
    }
}
