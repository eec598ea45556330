// Stand-in for LuaFramework's Converter: byte order helpers.
using System;
using System.Buffers.Binary;

namespace LuaFramework
{
    public class Converter
    {
        /// <summary>the value in little-endian byte order</summary>
        public static UInt16 GetLittleEndian(UInt16 value)
        {
            return BitConverter.IsLittleEndian ? value : BinaryPrimitives.ReverseEndianness(value);
        }
    }
}
