-- 示例主入口: 连接服务器, 收发两条消息, Codec编解码, 一次原生调用, 然后退出
local CONNECTING, SUCC = 1, 2

function Main(socket, platform, host, port)
    local received = 0

    socket:RegOnStatus(function(old, new)
        print(string.format("status %d -> %d", old, new))
        if new == SUCC then
            socket:SendMsg("hello server")
            socket:SendMsg("\0\1\2\255 binary")
        elseif new ~= CONNECTING then
            Application.Quit()
        end
    end)

    socket:RegOnMsg(function(msg)
        received = received + 1
        print(string.format("message %d (%d bytes): %q", received, #msg, msg))
        if received < 2 then
            return
        end
        local res = Codec.DecodeToArr(Codec.Encode(msg))
        print(string.format("codec round trip: code %d, same bytes %s", res[1].code, tostring(res[1].buff == msg)))
        if platform then
            platform:CallNativeFunc(function(answer, ok)
                print("native answer:", answer, ok)
            end, "GetInfo", '{"key":"version"}')
        end
        socket:Disconnect()
    end)

    local args = CTcpArgs.__new()
    args.host = host
    args.port = port
    socket:Connect(args)
end
