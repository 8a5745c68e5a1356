// Stands in for the missing packet library's socket: a TCP client that frames each packet with an
// st_PktHdr and queues whole received packets for Network.cs to poll once a frame.
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

public class GSocket
{
	const int CONNECT_TIMEOUT_MS = 3000;
	const int MAX_BODY = 1 << 20;
	static readonly int HDR_SIZE = Marshal.SizeOf<st_PktHdr>();

	readonly ConcurrentQueue<GPacketInfo> received_ = new ConcurrentQueue<GPacketInfo>();
	readonly object sendLock_ = new object();
	Socket sock_;
	volatile bool broken_;
	long gameId_;

	/// <summary>
	/// Sent in every header; taken from the first reply header that carries one.
	/// </summary>
	public ulong GameID
	{
		get { return (ulong)Interlocked.Read(ref gameId_); }
		set { Interlocked.Exchange(ref gameId_, (long)value); }
	}

	/// <summary>
	/// Drops any open link, then connects; returns once connected or failed (see IsConnected).
	/// </summary>
	public void Connect(string host, int port)
	{
		Close();
		var s = new Socket(SocketType.Stream, ProtocolType.Tcp);
		try
		{
			if (!s.ConnectAsync(host, port).Wait(CONNECT_TIMEOUT_MS))
				throw new TimeoutException();
		}
		catch (Exception)
		{
			s.Dispose();
			return;
		}
		s.NoDelay = true;
		broken_ = false;
		sock_ = s;
		var reader = new Thread(() => ReadLoop(s)) { IsBackground = true, Name = "GSocket reader" };
		reader.Start();
	}

	public bool IsConnected()
	{
		return sock_ != null;
	}

	/// <summary>
	/// Connected and the link has not dropped since.
	/// </summary>
	public bool IsValid()
	{
		return sock_ != null && !broken_;
	}

	public void Close()
	{
		Socket s = sock_;
		sock_ = null;
		if (s == null)
			return;
		try { s.Shutdown(SocketShutdown.Both); } catch (Exception) { }
		s.Close();
	}

	/// <summary>
	/// The next whole packet received, or null when none is waiting.
	/// </summary>
	public GPacketInfo GetMessage()
	{
		GPacketInfo pi;
		return received_.TryDequeue(out pi) ? pi : null;
	}

	public void Send(SID sid, MID mid, byte[] body)
	{
		Socket s = sock_;
		if (s == null || broken_)
			return;
		int len = body == null ? 0 : body.Length;
		st_PktHdr hdr = new st_PktHdr();
		hdr.uiMagic = st_PktHdr.MAGIC;
		hdr.ucSvcId = (byte)sid;
		hdr.usMsgId = (ushort)mid;
		hdr.uiBodyLen = (uint)len;
		hdr.ullGameID = GameID;
		byte[] packet = new byte[HDR_SIZE + len];
		MemoryMarshal.Write(packet, in hdr);
		if (len > 0)
			Buffer.BlockCopy(body, 0, packet, HDR_SIZE, len);
		try
		{
			lock (sendLock_)
				s.Send(packet);
		}
		catch (Exception)
		{
			broken_ = true;
		}
	}

	void ReadLoop(Socket s)
	{
		byte[] head = new byte[HDR_SIZE];
		try
		{
			while (ReadFull(s, head))
			{
				st_PktHdr hdr = MemoryMarshal.Read<st_PktHdr>(head);
				if (hdr.uiMagic != st_PktHdr.MAGIC || hdr.uiBodyLen > MAX_BODY)
					break;
				byte[] body = new byte[hdr.uiBodyLen];
				if (!ReadFull(s, body))
					break;
				if (hdr.ullGameID != 0)
					GameID = hdr.ullGameID;
				received_.Enqueue(new GPacketInfo { svcId = hdr.ucSvcId, msgId = hdr.usMsgId, result = hdr.usResult, data = body });
			}
		}
		catch (Exception)
		{
		}
		if (sock_ == s)
			broken_ = true;
	}

	static bool ReadFull(Socket s, byte[] buf)
	{
		int got = 0;
		while (got < buf.Length)
		{
			int n = s.Receive(buf, got, buf.Length - got, SocketFlags.None);
			if (n <= 0)
				return false;
			got += n;
		}
		return true;
	}
}
