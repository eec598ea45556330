public enum ConnectStatus
{
    ConnectClose,
    Connecting,
    ConnectSucc,
    ConnectFail,
}
