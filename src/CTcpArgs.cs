/*
 * TCP connection settings: host, port, millisecond timeouts and the no-delay flag.
 */
using UnityEngine;


public class CTcpArgs
{
	public string host;
	public int port;
	public int sendTimeout = 1000;
	public int receiveTimeout = 1000;
	public bool noDelay = true;
}
