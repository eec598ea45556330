/*
 * Frames messages with a two-byte length header and splits received buffers back into payloads.
 * Encode writes the payload length, passed through Converter.GetLittleEndian, ahead of the bytes.
 * Decode reads that header, copies the payload into a CNetRes, and recurses on any trailing bytes,
 * so each frame packed into one buffer yields its own result. DecodeToArr wraps Decode so callers
 * get an array in which a thrown exception appears as a DecodeError entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LuaFramework;
using LuaInterface;

public class Codec
{
    //---Static---
    public static byte[] Encode(byte[] buff)
    {
        // Null or empty input yields null, not a header-only frame.
        if (buff == null || buff.Length == 0)
            return null;
        byte[] arr = null;
        using (MemoryStream ms = new MemoryStream(buff.Length + 2))
        {
            ms.Position = 0;
            BinaryWriter bwriter = new BinaryWriter(ms);

            //写入字符串长度
            ushort littleEndian = Converter.GetLittleEndian((UInt16)buff.Length);
            // The length is cast to UInt16, so the header can describe at most 65535 bytes.
            bwriter.Write(littleEndian);

            //写入内容
            bwriter.Write(buff);

            bwriter.Flush();
            // ToArray returns only the written bytes, e.g. a 3-byte payload becomes a 5-byte
            // frame.
            arr = ms.ToArray();
        }
        return arr;
    }

    /// <summary>
    /// 解码返回数据
    /// 使用Lua中提示的粘包处理方法
    /// </summary>
    /// <param name="buff"></param>
    /// <param name="resArr"></param>
    [NoToLua]
    public static void Decode(byte[] buff, List<CNetRes> resArr)
    {
        if (buff == null || buff.Length < 2)
        {
            resArr.Add(new CNetRes(ENetError.BufferLenError, new Exception(string.Format("--- buff len:{0} < 2", buff == null ? 0 : buff.Length))));
            return;
        }
        byte[] head = new byte[] { buff[0], buff[1] };
        int totalLen = buff.Length;

        //解码协议长度
        ushort msgLen = Converter.GetLittleEndian(BitConverter.ToUInt16(head, 0));

        if (msgLen > 65535 || msgLen < 0)
        {
            resArr.Add(new CNetRes(ENetError.BufferLenError, new Exception(string.Format("--- buff len:{0} out of 0~65533", msgLen))));
            return;
        }

        //剩余的包的长度小于协议长度，继续等待下一个协议
        if (msgLen > totalLen - 2)
        {
            // A declared length larger than the bytes after the header is reported as an error,
            // and results added by earlier recursion levels stay in resArr.
            resArr.Add(new CNetRes(ENetError.BufferLenError, new Exception(string.Format("--- buff error, msgLen:{0} > realLen:{1}", msgLen, totalLen - 2))));
            return;
        }

        // Header plus payload, e.g. msgLen 5 means 7 bytes consumed.
        int msgLenTotal = msgLen + 2;
        //获取协议体内容
        using (var ms = new MemoryStream(msgLen))
        {
            ms.Position = 0;
            ms.Write(buff, 2, msgLen);
            CNetRes res = new CNetRes(ENetError.Ok, null);
            res.buff = ms.ToArray();
            resArr.Add(res);
        }

        //粘包，还有剩余，需要继续解析
        if (totalLen > msgLenTotal)
        {
            // Example: a 12-byte buffer whose header says 5 consumes 7 bytes, and the remaining 5
            // are copied out and decoded as the next frame.
            using (var ms = new MemoryStream(totalLen - msgLenTotal))
            {
                ms.Position = 0;
                LogUtil.D("--- MsgParser 111, 粘包, totalLen:{0}, msgLenTotal:{1}, msgLen:{2}", totalLen, msgLenTotal, msgLen);
                ms.Write(buff, msgLenTotal, totalLen - msgLenTotal);
                Decode(ms.ToArray(), resArr);
            }
        }
    }

    public static CNetRes[] DecodeToArr(byte[] buff)
    {
        List<CNetRes> arr = new List<CNetRes>();
        try
        {
            Decode(buff, arr);
        }
        catch (System.Exception e)
        {
            // The error is appended after any results Decode added before throwing.
            arr.Add(new CNetRes(ENetError.DecodeError, e));
        }
        return arr.ToArray();
    }
}
