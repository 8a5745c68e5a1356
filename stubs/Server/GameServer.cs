// The game server stand-in: listens on 127.0.0.1 (the login ports Network.GetPort picks, 18330..18345,
// and one game port that GDMS_GAME_SERVER_RES hands out), reads st_PktHdr-framed packets and answers
// them from the users it keeps in memory (Handlers.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public partial class GameServer
{
	public const int LOGIN_PORT = 18330, LOGIN_PORT_COUNT = 16, GAME_PORT = 18350;
	const int MAX_BODY = 1 << 20;
	const int PAGE = 20;	// list entries per reply packet

	readonly World world_;
	readonly int loginPort_, gamePort_;
	readonly List<TcpListener> listeners_ = new List<TcpListener>();
	readonly List<Session> sessions_ = new List<Session>();

	/// <summary>
	/// Prints each request and reply to the console.
	/// </summary>
	public bool Verbose;
	public int[] LoginPorts { get; private set; }
	public int GamePort { get; private set; }

	/// <summary>
	/// seedFile defaults to seed.txt beside the program; tablesDir to the nearest Resources/Table
	/// up from the program or the current folder. loginPort 0 (and gamePort 0) take one free port each.
	/// </summary>
	public GameServer(string seedFile = null, int loginPort = LOGIN_PORT, int gamePort = GAME_PORT, string tablesDir = null)
	{
		world_ = new World(seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.txt"), tablesDir);
		loginPort_ = loginPort;
		gamePort_ = gamePort;
	}

	public void Start()
	{
		int count = loginPort_ == 0 ? 1 : LOGIN_PORT_COUNT;
		List<int> ports = new List<int>();
		for (int i = 0; i < count; i++)
			ports.Add(Listen(loginPort_ == 0 ? 0 : loginPort_ + i));
		LoginPorts = ports.ToArray();
		GamePort = Listen(gamePort_);
	}

	public void Stop()
	{
		lock (listeners_)
		{
			foreach (TcpListener l in listeners_)
				l.Stop();
			listeners_.Clear();
		}
		lock (sessions_)
		{
			foreach (Session s in sessions_.ToArray())
				s.Close();
			sessions_.Clear();
		}
	}

	int Listen(int port)
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, port);
		l.Start();
		lock (listeners_)
			listeners_.Add(l);
		new Thread(() => AcceptLoop(l)) { IsBackground = true, Name = "accept " + port }.Start();
		return ((IPEndPoint)l.LocalEndpoint).Port;
	}

	void AcceptLoop(TcpListener l)
	{
		try
		{
			while (true)
			{
				Session s = new Session(this, l.AcceptSocket());
				lock (sessions_)
					sessions_.Add(s);
				new Thread(s.ReadLoop) { IsBackground = true, Name = "session" }.Start();
			}
		}
		catch (Exception)
		{
		}
	}

	class Session
	{
		readonly GameServer server_;
		readonly Socket sock_;
		readonly object sendLock_ = new object();
		public User User;

		public Session(GameServer server, Socket sock)
		{
			server_ = server;
			sock_ = sock;
			sock_.NoDelay = true;
		}

		public void ReadLoop()
		{
			byte[] head = new byte[RawSerializer.SizeOf<st_PktHdr>()];
			try
			{
				while (ReadFull(head))
				{
					st_PktHdr hdr = RawSerializer.ToStruct<st_PktHdr>(head);
					if (hdr.uiMagic != st_PktHdr.MAGIC || hdr.uiBodyLen > MAX_BODY)
						break;
					byte[] body = new byte[hdr.uiBodyLen];
					if (!ReadFull(body))
						break;
					lock (server_.world_.Lock)
						server_.Handle(this, hdr, body);
				}
			}
			catch (Exception e)
			{
				if (server_.Verbose)
					Console.WriteLine("connection dropped: " + e.Message);
			}
			Close();
			lock (server_.sessions_)
				server_.sessions_.Remove(this);
		}

		bool ReadFull(byte[] buf)
		{
			int got = 0;
			while (got < buf.Length)
			{
				int n = sock_.Receive(buf, got, buf.Length - got, SocketFlags.None);
				if (n <= 0)
					return false;
				got += n;
			}
			return true;
		}

		public void Send(SID sid, MID mid, byte[] body, ushort result)
		{
			st_PktHdr hdr = new st_PktHdr();
			hdr.uiMagic = st_PktHdr.MAGIC;
			hdr.ucSvcId = (byte)sid;
			hdr.usMsgId = (ushort)mid;
			hdr.usResult = result;
			hdr.uiBodyLen = (uint)body.Length;
			hdr.ullGameID = User == null ? 0 : User.GameID;
			byte[] packet = RawSerializer.ToBytes(hdr).Concat(body).ToArray();
			if (server_.Verbose)
				Console.WriteLine("  -> {0} result {1} ({2} bytes)", Name(sid, mid), result, body.Length);
			try
			{
				lock (sendLock_)
					sock_.Send(packet);
			}
			catch (Exception)
			{
			}
		}

		public void Close()
		{
			try { sock_.Shutdown(SocketShutdown.Both); } catch (Exception) { }
			sock_.Close();
		}
	}

	/// <summary>
	/// The message's name within its service (message numbers repeat across services).
	/// </summary>
	static string Name(SID sid, MID mid)
	{
		string name = Enum.GetNames(typeof(MID)).FirstOrDefault(n => n.StartsWith(sid + "_") && (MID)Enum.Parse(typeof(MID), n) == mid);
		return name ?? sid + " " + (ushort)mid;
	}

	// ---- reply helpers -------------------------------------------------------------------

	static byte[] Body<T>(T rec)
	{
		return RawSerializer.ToBytes(rec);
	}

	/// <summary>
	/// A header record followed by the item records, as Network.cs builds its list requests.
	/// </summary>
	static byte[] ListBody<THdr, TItem>(THdr hdr, IList<TItem> items)
	{
		int offset;
		int size = RawSerializer.SizeOf<TItem>();
		byte[] buf = RawSerializer.ToBytes(hdr, size * items.Count, out offset);
		foreach (TItem item in items)
		{
			RawSerializer.Copy(item, buf, offset);
			offset += size;
		}
		return buf;
	}

	/// <summary>
	/// The items that follow a header record in a request body.
	/// </summary>
	static List<TItem> ReadList<THdr, TItem>(byte[] body, uint count)
	{
		int hdrSize = RawSerializer.SizeOf<THdr>();
		int size = RawSerializer.SizeOf<TItem>();
		List<TItem> list = new List<TItem>();
		for (int i = 0; i < count && hdrSize + (i + 1) * size <= body.Length; i++)
			list.Add(RawSerializer.ToStruct<TItem>(body, hdrSize + i * size));
		return list;
	}

	/// <summary>
	/// Sends a list as pages of PAGE entries; makePage builds one page's body from its entries and the page count.
	/// </summary>
	static void SendPages<TItem>(Session s, SID sid, MID mid, List<TItem> all, Func<List<TItem>, ushort, byte[]> makePage)
	{
		ushort pages = (ushort)Math.Max(1, (all.Count + PAGE - 1) / PAGE);
		for (int p = 0; p < pages; p++)
			s.Send(sid, mid, makePage(all.Skip(p * PAGE).Take(PAGE).ToList(), pages), 0);
	}

	static T Read<T>(byte[] body) where T : class
	{
		return body.Length >= RawSerializer.SizeOf<T>() ? RawSerializer.ToStruct<T>(body) : null;
	}
}
