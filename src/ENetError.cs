public enum ENetError
{
    Ok,
    BufferLenError,
    DecodeError,
}
