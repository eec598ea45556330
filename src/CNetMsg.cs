/*
 * Holds one received message: its reader, total length and start position.
 */
using System.IO;

public class CNetMsg
{
	public CNetMsg(BinaryReader r, long l, long p) 
	{ 
		reader = r;
		len = l;
		pos = p;
	}

	public BinaryReader reader;
	public long len;
	public long pos;
}
