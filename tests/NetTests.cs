/*
 * Each test starts a GameServer whose login and game ports are chosen at start and read back
 * through LoginPorts and GamePort; Dispose stops it. Call sends a request and hands off to Wait.
 * Wait polls the socket and discards every packet that is not the wanted (service, message) pair,
 * giving up after five seconds. Login signs in on the login port, asks for the game server,
 * decodes its address and reconnects the same GSocket there. The tests then build bodies and walk
 * headers and records with RawSerializer. Replies are awaited under the pair given, which need not
 * match the request's own name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

/// <summary>
/// The packet records, GSocket and the game server stand-in, spoken to the way Network.cs does:
/// requests built and replies read with the game's RawSerializer, each reply awaited under the
/// (service, message) pair the game registers its handler with.
/// </summary>
public class NetTests : IDisposable
{
	/// <summary>
	/// Both ports are passed as 0, so the tests read the actual ports from the server instead of
	/// assuming fixed ones.
	/// </summary>
	readonly GameServer server_ = new GameServer(loginPort: 0, gamePort: 0);

	public NetTests() { server_.Start(); }
	public void Dispose() { server_.Stop(); }

	static GPacketInfo Call(GSocket sock, SID sid, MID mid, byte[] body, SID replySid, MID replyMid)
	{
		sock.Send(sid, mid, body);
		return Wait(sock, replySid, replyMid);
	}

	/// <summary>
	/// The next packet with this pair; others are passed over.
	/// </summary>
	static GPacketInfo Wait(GSocket sock, SID replySid, MID replyMid)
	{
		// Five-second budget; the loop sleeps 5 ms whenever the queue is empty.
		Stopwatch watch = Stopwatch.StartNew();
		while (watch.ElapsedMilliseconds < 5000)
		{
			GPacketInfo pi = sock.GetMessage();
			if (pi == null)
				Thread.Sleep(5);
			else if (pi.svcId == (byte)replySid && pi.msgId == (ushort)replyMid)
				return pi;
		}
		throw new TimeoutException(replySid + " " + replyMid);
	}

	/// <summary>
	/// Signs in on the login port, then moves the same socket to the game server it is handed.
	/// </summary>
	GSocket Login(string loginId)
	{
		GSocket sock = new GSocket();
		sock.Connect("127.0.0.1", server_.LoginPorts[0]);
		Assert.True(sock.IsConnected());

		GDMSConnectREQ req = new GDMSConnectREQ { szLoginID = loginId, szPassword = "token", ucCreate = 1, ucGameCode = 3 };
		GPacketInfo pi = Call(sock, SID.GDMS, MID.GDMS_CONNECT_REQ, RawSerializer.ToBytes(req), SID.GDMS, MID.GDMS_CONNECT_RES);
		GDMSConnectRES res = RawSerializer.ToStruct<GDMSConnectRES>(pi.data);
		// The packet's result field must be S_OK; the body alone does not show success.
		Assert.Equal(C.S_OK, (int)pi.result);
		Assert.Equal(loginId, res.szLoginID);
		Assert.NotEqual(0UL, res.ullGameID);
		// The socket takes its GameID from the connect reply.
		Assert.Equal(res.ullGameID, sock.GameID);

		pi = Call(sock, SID.GDMS, MID.GDMS_GAME_SERVER_REQ, RawSerializer.ToBytes(new GDMSGameServerREQ { ucGameCode = 3 }), SID.GDMS, MID.GDMS_GAME_SERVER_RES);
		GDMSGameServerRES gs = RawSerializer.ToStruct<GDMSGameServerRES>(pi.data);
		byte[] ip = BitConverter.GetBytes(gs.uiServerIPAddr);	// decoded as Network.GetIpAsString does
		Array.Reverse(ip);
		Assert.Equal("127.0.0.1", new IPAddress(ip).ToString());
		Assert.Equal(server_.GamePort, gs.usServerPort);
		// The same GSocket reconnects to the game port, so the GameID it took at sign-in carries
		// over.
		sock.Connect("127.0.0.1", gs.usServerPort);
		Assert.True(sock.IsValid());
		return sock;
	}

	[Fact]
	public void New_player_signs_in_and_gets_info_and_seeded_buddies()
	{
		GSocket sock = Login("10001");

		// A new player starts with 2000 gold, five hearts and the tutorial not done.
		GPacketInfo pi = Call(sock, SID.USER, MID.USER_INFO_REQ, RawSerializer.ToBytes(new USERInfoREQ { szLoginID = "10001" }), SID.USER, MID.GDMS_GOOGLE_BILLING_INFO_RES);
		USERInfoRES info = RawSerializer.ToStruct<USERInfoRES>(pi.data);
		Assert.Equal(2000u, info.uiGold);
		Assert.Equal(5u, info.uiHeart);
		Assert.Equal(0, info.ucTutorial);

		// The buddy list body walked as Database.BuddyList.Set does: header, then uiCount records.
		byte[] buf = Call(sock, SID.MSNG, MID.MSNG_BUDDY_LIST_REQ, null, SID.MSNG, MID.GDMS_GAME_SERVER_RES).data;
		MSNGBuddyListRES hdr = RawSerializer.ToStruct<MSNGBuddyListRES>(buf);
		int hdrSize = RawSerializer.SizeOf<MSNGBuddyListRES>(), size = RawSerializer.SizeOf<MSNGBuddyListRES.Buddy>();
		// The body must be exactly one header plus uiCount records, with nothing left over.
		Assert.Equal(buf.Length - hdrSize, size * (int)hdr.uiCount);
		Assert.Equal(1, hdr.usTotPage);
		var buddies = Enumerable.Range(0, (int)hdr.uiCount).Select(i => RawSerializer.ToStruct<MSNGBuddyListRES.Buddy>(buf, hdrSize + i * size)).ToList();
		// The seeded players come first and the new player's own record comes last.
		Assert.Equal(new ulong[] { 10004, 10002, 10003, 10001 }, buddies.Select(b => b.ullLoginID));
		Assert.Equal("Sora", buddies[0].szFriendNick);
		Assert.Equal(sock.GameID, buddies[3].ullFriendGID);
		sock.Close();
	}

	[Fact]
	public void Seed_lands_in_friend_inbox_and_item_buy_spends_gold()
	{
		GSocket me = Login("10001");
		GSocket mina = Login("10002");

		MSNGMessageSendREQ send = new MSNGMessageSendREQ { ullTargetGID = mina.GameID, ucMsgType = 1 };
		GPacketInfo pi = Call(me, SID.MSNG, MID.MSNG_MESSAGE_SEND_REQ, RawSerializer.ToBytes(send), SID.MSNG, MID.MSNG_MESSAGE_SEND_RES);
		// The sender gets a 3600-second wait before the next seed to that friend.
		Assert.Equal(3600, RawSerializer.ToStruct<MSNGMessageSendRES>(pi.data).usRemainTime);
		pi = Wait(me, SID.SHOP, MID.GDMS_USER_DELETE_RES);	// the friend point notify
		Assert.Equal(10u, RawSerializer.ToStruct<SHOPFriendPointNOTIFY>(pi.data).uiFriendPnt);

		// Mina's inbox now holds the seed, from the sender's game ID and with the same message
		// type.
		byte[] buf = Call(mina, SID.MSNG, MID.MSNG_MESSAGE_LIST_REQ, null, SID.MSNG, MID.GDMS_CONNECT_RES).data;
		int hdrSize = RawSerializer.SizeOf<MSNGMessageListRES>();
		Assert.Equal(1u, RawSerializer.ToStruct<MSNGMessageListRES>(buf).uiCount);
		MSNGMessageListRES.Message msg = RawSerializer.ToStruct<MSNGMessageListRES.Message>(buf, hdrSize);
		Assert.Equal(me.GameID, msg.ullReqFriendGID);
		Assert.Equal(1, msg.ucMsgType);

		// Built as Network.SendSHOPItemBuyREQ builds it: header, then the items back to back.
		SHOPItemBuyREQ.Item[] items = {
			new SHOPItemBuyREQ.Item { uiItemID = 10000, uiItemValue = 1, uiSpentGold = 300 },
			new SHOPItemBuyREQ.Item { uiItemID = 10001, uiItemValue = 1, uiSpentGold = 800 } };
		int offset, size = RawSerializer.SizeOf<SHOPItemBuyREQ.Item>();
		byte[] body = RawSerializer.ToBytes(new SHOPItemBuyREQ { uiItemCnt = 2 }, size * items.Length, out offset);
		foreach (SHOPItemBuyREQ.Item item in items) { RawSerializer.Copy(item, body, offset); offset += size; }
		pi = Call(me, SID.SHOP, MID.SHOP_ITEM_BUY_REQ, body, SID.SHOP, MID.SHOP_ITEM_BUY_RES);
		// The player's 2000 gold, less 300 and less 800, leaves 900.
		Assert.Equal(900u, RawSerializer.ToStruct<SHOPItemBuyRES>(pi.data).uiGold);

		buf = Call(me, SID.USER, MID.USER_ITEM_LIST_REQ, RawSerializer.ToBytes(new USERItemListREQ { uiType = 1 }), SID.USER, MID.GDMS_APPSTORE_BILLING_INFO_RES).data;
		USERItemListRES.Item hammers = RawSerializer.ToStruct<USERItemListRES.Item>(buf, RawSerializer.SizeOf<USERItemListRES>());
		Assert.Equal(10000u, hammers.uiItemID);
		Assert.Equal(4u, hammers.uiRemainCnt);
		me.Close();
		mina.Close();
	}
}
