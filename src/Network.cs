/*
 * A Unity component, kept as a lazily created singleton, that owns the game's socket and turns
 * request and response messages into callbacks. Outgoing requests go through Send, which
 * serializes a struct and, while the socket is invalid or the device IP has changed, parks the
 * message in the Temp queue and starts a reconnect. A coroutine started in Init polls one incoming
 * packet per loop and runs a keep-alive timer. Packets are routed by service id and message id
 * through per-service handler tables: Send* methods register a handler and their Recv*
 * counterparts remove it. Login runs as a chain: connect to GDMS, fetch Google Play billing info,
 * ask for the game server address, connect to MGMS, then request user info until the state reaches
 * USER_Info_Received. A purchase is saved to Settings before it is verified, so an interrupted one
 * can be replayed at the next start.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Network : MonoBehaviour
{
	///////////////////////////////////////////////
	// event handling
	/////////////////////////////////////////////////////
	private const uint ALIVE_RETRY_COUNT_MAX = 3;
	/// <summary>
	/// Seconds of accumulated Time.deltaTime between keep-alive checks in UpdateMGMS; at 60 fps
	/// that is about 600 frames.
	/// </summary>
	private const float ALIVE_SEND_TIME_MAX = 10.0f;

	/// <summary>
	/// Each success and fail pair holds the caller's callbacks for one outstanding request of that
	/// kind. A second Send of the same kind overwrites them, so only one request per kind can be
	/// pending, and the matching Recv clears a callback after calling it once.
	/// </summary>
	private Action<string> onGoogleBillingVerifySuccess;
	private Action<ushort> onGoogleBillingVerifyFail;
	private Action<SHOPCashBuyRES> onCashBuySuccess;
	private Action<ushort> onCashBuyFail;
	private Action onUSERDeleteSuccess_;
	private Action<ushort> onUSERDeleteFail_;
	private Action<SHOPGiftDrawRES> onSHOPGiftDrawSuccess_;
	private Action<ushort> onSHOPGiftDrawFail_;
	private Action<ushort> onMSNGMessageSendSuccess_;
	private Action<ushort> onMSNGMessageSendFail_;
	private Action<MSNGMessageConfirmRES> onMSNGMessageConfirmSuccess_;
	private Action<ushort> onMSNGMessageConfirmFail_;
	private Action<ulong> onMSNGChallengeCancelSuccess_;
	private Action<ushort> onMSNGChallengeCancelFail_;
	private Action<MSNGChallengeResultRES> onMSNGChallengeResultSuccess_;
	private Action<ushort> onMSNGChallengeResultFail_;
	private Action<byte, byte> onUSERFlagChangeSuccess_;
	private Action<ushort> onUSERFlagChangeFail_;
	private Action<USERBuddyInfoRES> onUSERBuddyInfoSuccess_;
	private Action<ushort> onUSERBuddyInfoFail_;

	///////////////////////////////////////////////
	// singleton
	/////////////////////////////////////////////////////
	private static bool s_isNetwork = true;
    public static string IP = "203.0.113.10";

    private static Network s_Inst = null;
	/// <summary>
	/// Finds an existing Network in the scene or creates a GameObject named "Network" to hold one.
	/// Init runs only on this first lookup, so the socket, the persistent handlers and the update
	/// loop start when Inst is first read.
	/// </summary>
	public static Network Inst
	{
		get
		{
			if(s_Inst == null)
			{	// If there is no instance already
				s_Inst = FindObjectOfType(typeof(Network)) as Network;
				if(s_Inst == null)
				{
					GameObject obj = new GameObject("Network");
					s_Inst = obj.AddComponent(typeof(Network)) as Network;
				}
				if(s_Inst)
				{
					s_Inst.Init();
				}
			}
			return s_Inst;
		}
	}
	public static bool isNetwork
	{
		get
		{
			return s_isNetwork;
		}
		set
		{
			s_isNetwork = value;
		}
	}
	public static void ResetNetwork()
	{
		s_isNetwork = true;
	}

	///////////////////////////////////////////////
	// other public members
	/////////////////////////////////////////////////////
	public NetworkState State { get { return state_; } }
	/// <summary>
	/// Returns the id held in the stored connect request; for guest logins RecvGDMSConnectRES
	/// replaces "guest" with the id the server assigned.
	/// </summary>
	public string LoginID { get { return GDMSConnectREQ_.szLoginID; } }
	/// <summary>
	/// Reads 0 until Init has created the socket.
	/// </summary>
	public ulong GameID { get { return sock_ == null ? 0 : sock_.GameID; } }

	///////////////////////////////////////////////
	// private members
	/////////////////////////////////////////////////////
	private NetworkState state_;

	/// <summary>
	/// Created in Init; Send returns silently while this is null.
	/// </summary>
	private GSocket sock_;
	/// <summary>
	/// Number of keep-alive checks since the last keep-alive reply; Send refuses ordinary messages
	/// once it exceeds 1, and UpdateMGMS times out once it exceeds 3.
	/// </summary>
	private uint aliveTryCount_;
	/// <summary>
	/// Sent and received keep-alive counts are equal while every keep-alive has been answered;
	/// UpdateMGMS compares them to decide between a fresh send and a retry.
	/// </summary>
	private uint aliveSendCount_;
	private uint aliveRecvCount_;
	private float aliveSendTimer_;

	/// <summary>
	/// Built by Connect or DuplicateCheck and sent later by SendGDMSConnectREQ, after TryConnection
	/// has opened the socket.
	/// </summary>
	private GDMSConnectREQ GDMSConnectREQ_;

	private string serverAddr_;
	private int serverPort_;

	private int MGMSPort_;

	/// <summary>
	/// One handler table per service, keyed by message id. A message id holds a single handler, so
	/// a later AddDelegate replaces the earlier one, and the error tables mirror the success tables
	/// for every service except END.
	/// </summary>
	private Dictionary<MID, Action<byte[]>> GDMS = new Dictionary<MID, Action<byte[]>>();
	private Dictionary<MID, Action<byte[]>> MGMS = new Dictionary<MID, Action<byte[]>>();
	private Dictionary<MID, Action<byte[]>> USER = new Dictionary<MID, Action<byte[]>>();
	private Dictionary<MID, Action<byte[]>> SHOP = new Dictionary<MID, Action<byte[]>>();
	private Dictionary<MID, Action<byte[]>> MSNG = new Dictionary<MID, Action<byte[]>>();
	private Dictionary<MID, Action<ushort>> GDMSError = new Dictionary<MID, Action<ushort>>();
	private Dictionary<MID, Action<ushort>> MGMSError = new Dictionary<MID, Action<ushort>>();
	private Dictionary<MID, Action<ushort>> USERError = new Dictionary<MID, Action<ushort>>();
	private Dictionary<MID, Action<ushort>> SHOPError = new Dictionary<MID, Action<ushort>>();
	private Dictionary<MID, Action<ushort>> MSNGError = new Dictionary<MID, Action<ushort>>();
	private Dictionary<MID, Action<byte[]>> END = new Dictionary<MID, Action<byte[]>>();

	/// <summary>
	/// Holds messages that Send could not deliver, together with the state to restore once the
	/// reconnect completes.
	/// </summary>
	private Temp temp_ = new Temp();
	/// <summary>
	/// Device IP captured in Init and again after a reconnect; CheckAddress compares it with the
	/// current IP to detect a change of network.
	/// </summary>
	private string localAddr_ = string.Empty;

	private uint uiClientVer_ = 100;	// 1.0.0
	private byte ucCreate_ = 1;			// 0:계정생성x, 1:계정생성o
	private byte ucLocale_ = 1;			// 1:한국, 2:미국, 3:일본
	/// <summary>
	/// Game server address and port saved by RecvGameServerRES, so that Reconnect can reach the
	/// same server again.
	/// </summary>
	private string MGMSAddr_ = string.Empty;

	#region BillingEvents
	/// <summary>
	/// Registers the reply handler before sending, so the response finds it when Cor_UpdatePacket
	/// dispatches it.
	/// </summary>
	private void SendGDMSGoogleBillingInfoREQ()
	{
		AddDelegate(SID.GDMS, MID.GDMS_GOOGLE_BILLING_INFO_RES, RecvGDMSGoogleBillingInfoRES);

		GDMSGoogleBillingInfoREQ tmp = new GDMSGoogleBillingInfoREQ();
		tmp.ucGameCode = 3; // BS
		this.Send<GDMSGoogleBillingInfoREQ>(
			SID.GDMS, MID.GDMS_GOOGLE_BILLING_INFO_REQ, tmp
		);
	}

	private void RecvGDMSGoogleBillingInfoRES(byte[] buf)
	{
		RemoveDelegate(SID.GDMS, MID.GDMS_GOOGLE_BILLING_INFO_RES);

		int offset;
		// ToStruct also returns the offset at which the fixed-size product-id records begin.
		GDMSGoogleBillingInfoRES header = RawSerializer.ToStruct<GDMSGoogleBillingInfoRES>(
			buf, out offset
		);

		// A reply for a different game code is dropped, and the login chain stops here because
		// SendGameServerREQ is never reached.
		if (header.ucGameCode != 3) { return; }

		int SIZE_OF_PRODUCTID = RawSerializer.SizeOf<GDMSGoogleBillingInfoRES.ProductID>();
		List<string> prodIds = new List<string>();
		// Record i is read at offset + i * SIZE_OF_PRODUCTID; for example, with an offset of 100
		// and a record size of 64, the second record starts at byte 164.
		for (int i = 0; i < header.uiProdCnt; ++i)
		{
			GDMSGoogleBillingInfoRES.ProductID item = RawSerializer.ToStruct<GDMSGoogleBillingInfoRES.ProductID>(
				buf, offset + i * SIZE_OF_PRODUCTID
			);
			prodIds.Add(item.szGoogleProdID);
		}

		// The key and the product list are stored before BillingInit runs and before the next
		// login step starts.
		Database.Inst.GoogleLicenseKey = header.szGoogleLicenseKey;
		Database.Inst.ProdIds = prodIds;

		// google
		MobileManager.Instance.BillingInit();

		// next
		SendGameServerREQ();
	}

	/// <summary>
	/// 인터넷 연결이 끊어지는 등으로 검증이 완료되지 않았다면
	/// 어플리케이션 첫 시작 후 구매를 요청한다.
	/// </summary>
	public void CheckAndSendBillingVerifyREQ()
	{
		// Runs the replay coroutine, which does nothing unless a saved purchase record exists for
		// the current user.
		StartCoroutine(CheckAndSendGoogleBillingVerifyREQ());
	}

	/// <summary>
	/// The json node must hold the purchase object and its signature; the request is saved to
	/// Settings before it is sent.
	/// </summary>
	public void VerifyReceipt(
		ulong ullTargetGID, bool isGift, uint uiItemID, SimpleJSON.JSONNode json,
		Action<string> onSuccess, Action<ushort> onFail
	)
	{
		SendGDMSGoogleBillingVerifyREQ(
			ullTargetGID, isGift, uiItemID, json, onSuccess, onFail
		);
	}

	/// <summary>
	/// D01GDMS - GDMSGoogleBillingVerifyREQ
	/// </summary>
	private IEnumerator CheckAndSendGoogleBillingVerifyREQ()
	{
		// Guest logins key their saved records by the login id, and other logins by the platform
		// user id, in the same way as SendGDMSGoogleBillingVerifyREQ, so the record it saved is
		// the one found here.
		string id = null;
		if (Database.Inst.GuestLogin) { id = LoginID; }	
		else { id = KakaoLocalUser.Instance.userId; }

		// The _b00 flag equals "true" only between SaveGoogleBillingVerifyREQ and
		// ClearGoogleBillingVerifyREQ, which the successful verify reply triggers.
		string saved = Settings.GetString(id + "_b00", string.Empty);
		if (saved != "true") { yield break; }

		// load
		GDMSGoogleBillingVerifyREQ req = new GDMSGoogleBillingVerifyREQ();
		// All these keys were written together with the flag by SaveGoogleBillingVerifyREQ, so
		// each Parse reads text produced by the matching ToString.
		req.ucGameCode = (byte)int.Parse(Settings.GetString(id + "_b01", string.Empty));
		req.ullTargetGID = ulong.Parse(Settings.GetString(id + "_b02", string.Empty));
		req.szPackageName = Settings.GetString(id + "_b03", string.Empty);
		req.szProdID = Settings.GetString(id + "_b04", string.Empty);
		req.tPurchageTime = long.Parse(Settings.GetString(id + "_b05", string.Empty));
		req.szOrderID = Settings.GetString(id + "_b06", string.Empty);
		req.szPurchageToken = Settings.GetString(id + "_b07", string.Empty);
		req.szSignature = Settings.GetString(id + "_b08", string.Empty);
		req.szLoginID = Settings.GetString(id + "_b09", string.Empty);
		bool isGift = bool.Parse(Settings.GetString(id + "_b10", string.Empty));
		uint uiItemID = uint.Parse(Settings.GetString(id + "_b11", "0"));

		// verify
		ShopInfo info = Table.GetShopInfoByID(uiItemID);
		// If the saved item id has no shop entry, nothing is sent and the record stays for a later
		// start.
		if(info == null) { yield break; }

		// A result of -1 means still pending; the callbacks set it to C.S_OK or to the server's
		// error code, and the loop below polls every 0.1 s until one of them runs.
		int result = -1;
		string szChargeID = string.Empty;
		// Uses the overload that takes an already built request, so the saved record is not
		// written a second time.
		SendGDMSGoogleBillingVerifyREQ(
			req, delegate(string s) { result = C.S_OK; szChargeID = s; },
			delegate(ushort e) { result = e; }
		);

		while (result == -1) { yield return new WaitForSeconds(0.1f); }
		// On a verify error, the coroutine shows the error popup and stops before the cash
		// purchase.
		if (result != C.S_OK) { yield return StartCoroutine(UIPopupMgr.ShowError((uint)result)); yield break; }

		// buy
		result = -1;
		SHOPCashBuyRES res = null;
		SendSHOPCashBuyREQ(
			info.Sell_Star, info.Price_Cash, szChargeID,
			delegate(SHOPCashBuyRES r) { result = C.S_OK; res = r; },
			delegate(ushort e) { result = e; }
		);
		while (result == -1) { yield return new WaitForSeconds(0.1f); }
		if (result != C.S_OK) { yield return StartCoroutine(UIPopupMgr.ShowError((uint)result)); yield break; }
	}

	/// <summary>
	/// Stores every request field as a string under keys id + "_b01" to "_b11", sets the "_b00"
	/// flag, and flushes at once, so the record is written before the request leaves.
	/// </summary>
	private void SaveGoogleBillingVerifyREQ(
		string id, GDMSGoogleBillingVerifyREQ req, bool isGift, uint uiItemID
	)
	{
		// save
		Settings.SetString(id + "_b00", "true");
		Settings.SetString(id + "_b01", req.ucGameCode.ToString());
		Settings.SetString(id + "_b02", req.ullTargetGID.ToString());
		Settings.SetString(id + "_b03", req.szPackageName);
		Settings.SetString(id + "_b04", req.szProdID);
		Settings.SetString(id + "_b05", req.tPurchageTime.ToString());
		Settings.SetString(id + "_b06", req.szOrderID);
		Settings.SetString(id + "_b07", req.szPurchageToken);
		Settings.SetString(id + "_b08", req.szSignature);
		Settings.SetString(id + "_b09", req.szLoginID);
		Settings.SetString(id + "_b10", isGift.ToString());
		Settings.SetString(id + "_b11", uiItemID.ToString());
		Settings.Flush();

	}

	/// <summary>
	/// Emptying "_b00" is enough to stop the replay, because CheckAndSendGoogleBillingVerifyREQ
	/// reads the flag first; the other keys are blanked too.
	/// </summary>
	private void ClearGoogleBillingVerifyREQ(string id)
	{
		Settings.SetString(id + "_b00", string.Empty);
		Settings.SetString(id + "_b01", string.Empty);
		Settings.SetString(id + "_b02", string.Empty);
		Settings.SetString(id + "_b03", string.Empty);
		Settings.SetString(id + "_b04", string.Empty);
		Settings.SetString(id + "_b05", string.Empty);
		Settings.SetString(id + "_b06", string.Empty);
		Settings.SetString(id + "_b07", string.Empty);
		Settings.SetString(id + "_b08", string.Empty);
		Settings.SetString(id + "_b09", string.Empty);
		Settings.SetString(id + "_b10", string.Empty);
		Settings.SetString(id + "_b11", string.Empty);
		Settings.Flush();
	}

	private void SendGDMSGoogleBillingVerifyREQ(
		ulong ullTargetGID, bool isGift, uint uiItemID, SimpleJSON.JSONNode json,
		Action<string> onSuccess, Action<ushort> onFail
	)
	{
		// The purchase fields come from the nested purchase node, while the signature sits on the
		// outer json node.
		SimpleJSON.JSONNode purchase = json[BillingStringKeys.IAB.purchase];
		GDMSGoogleBillingVerifyREQ req = new GDMSGoogleBillingVerifyREQ();
		req.ucGameCode = 3; // BS
		req.ullTargetGID = ullTargetGID;
		req.szPackageName = purchase[BillingStringKeys.IAB.packageName];
		req.szProdID = purchase[BillingStringKeys.IAB.productId];
		// purchaseTime must be numeric text, because long.Parse throws on anything else.
		req.tPurchageTime = long.Parse(purchase[BillingStringKeys.IAB.purchaseTime]);
		req.szOrderID = purchase[BillingStringKeys.IAB.orderId];
		req.szPurchageToken = purchase[BillingStringKeys.IAB.purchaseToken];
		req.szSignature = json[BillingStringKeys.IAB.signature];
		if (Database.Inst.GuestLogin) { req.szLoginID = LoginID; }
		else { req.szLoginID = KakaoLocalUser.Instance.userId; }

		// save
		SaveGoogleBillingVerifyREQ(req.szLoginID, req, isGift, uiItemID);

		// verify
		SendGDMSGoogleBillingVerifyREQ(req, onSuccess, onFail);
	}

	/// <summary>
	/// D01GDMS - GDMSGoogleBillingVerifyREQ
	/// </summary>
	public void SendGDMSGoogleBillingVerifyREQ(
		GDMSGoogleBillingVerifyREQ req, Action<string> onSuccess, Action<ushort> onFail
	)
	{
		// The success and fail callbacks are replaced on each call, so a second verify sent before
		// the first reply takes over both callbacks.
		onGoogleBillingVerifySuccess = onSuccess;
		onGoogleBillingVerifyFail = onFail;
		AddDelegate(
			SID.GDMS, MID.GDMS_GOOGLE_BILLING_VERIFY_RES,
			RecvGDMSGoogleBillingVerifyRES, RecvGDMSGoogleBillingVerifyRES
		);

		this.Send<GDMSGoogleBillingVerifyREQ>(
			SID.GDMS, MID.GDMS_GOOGLE_BILLING_VERIFY_REQ, req
		);
	}

	/// <summary>
	/// The saved record is cleared only on a successful reply, and before the callback runs, so the
	/// callback's own work is not repeated at the next start.
	/// </summary>
	private void RecvGDMSGoogleBillingVerifyRES(byte[] buf)
	{
		RemoveDelegate(SID.GDMS, MID.GDMS_GOOGLE_BILLING_VERIFY_RES);

		GDMSGoogleBillingVerifyRES res = RawSerializer.ToStruct<GDMSGoogleBillingVerifyRES>(buf);

		// clear before
		if (Database.Inst.GuestLogin) { ClearGoogleBillingVerifyREQ(LoginID); }
		else { ClearGoogleBillingVerifyREQ(KakaoLocalUser.Instance.userId); }

		// next
		if (onGoogleBillingVerifySuccess != null)
		{
			// The caller receives the order id echoed by the server;
			// CheckAndSendGoogleBillingVerifyREQ passes it on as the charge id of the cash
			// purchase.
			onGoogleBillingVerifySuccess(res.szOrderID);
			onGoogleBillingVerifySuccess = null;
		}
	}

	/// <summary>
	/// On an error the saved record is kept, so CheckAndSendBillingVerifyREQ will try the purchase
	/// again at the next start.
	/// </summary>
	private void RecvGDMSGoogleBillingVerifyRES(ushort result)
	{
		RemoveDelegate(SID.GDMS, MID.GDMS_GOOGLE_BILLING_VERIFY_RES);

		if (onGoogleBillingVerifyFail != null)
		{
			onGoogleBillingVerifyFail(result);
			onGoogleBillingVerifyFail = null;
		}
	}
	#endregion

	#region SHOP
	/// <summary>
	/// The market, OS and currency fields come from Database; the caller supplies only the amounts
	/// and the charge id.
	/// </summary>
	public void SendSHOPCashBuyREQ(
		uint uiBuyCash, uint uiCharge, string szChargeID,
		Action<SHOPCashBuyRES> onSuccess, Action<ushort> onFail
	)
	{
		onCashBuySuccess = onSuccess;
		onCashBuyFail = onFail;
		AddDelegate(
			SID.SHOP, MID.SHOP_CASH_BUY_RES,
			RecvSHOPCashBuyRES, RecvSHOPCashBuyRES
		);

		SHOPCashBuyREQ req = new SHOPCashBuyREQ();
		req.uiBuyCash = uiBuyCash;
		req.szMarket = Database.Inst.GetMarket();
		req.szOS = Database.Inst.GetOS();
		req.ucChargedCurrency = Database.Inst.GetChargedCurrency();
		req.ucChargeMarket = Database.Inst.GetChargeMarket();
		req.uiCharge = uiCharge;
		req.szChargeID = szChargeID;
		this.Send<SHOPCashBuyREQ>(
			SID.SHOP, MID.SHOP_CASH_BUY_REQ, req
		);
	}

	/// <summary>
	/// Removes its own registration first, then hands the parsed reply to the stored callback once.
	/// </summary>
	private void RecvSHOPCashBuyRES(byte[] buf)
	{
		RemoveDelegate(SID.SHOP, MID.SHOP_CASH_BUY_RES);

		var res = RawSerializer.ToStruct<SHOPCashBuyRES>(buf);
		if (onCashBuySuccess != null)
		{
			onCashBuySuccess(res);
			onCashBuySuccess = null;
		}
	}

	private void RecvSHOPCashBuyRES(ushort result)
	{
		RemoveDelegate(SID.SHOP, MID.SHOP_CASH_BUY_RES);

		if (onCashBuyFail != null)
		{
			onCashBuyFail(result);
			onCashBuyFail = null;
		}
	}
	#endregion

	///////////////////////////////////////////////
	// network and packet
	/////////////////////////////////////////////////////
	// mid : { handlers }
	public void AddDelegate(SID sid, MID mid, Action<byte[]> onRecv, Action<ushort> onRecvError = null)
	{
		// Without a success handler, nothing is registered, so an error handler cannot be added on
		// its own.
		if(onRecv == null)
		{
			return;
		}

		// Assignment replaces any handler already stored for this message id. A null onRecvError
		// leaves an earlier error handler in place.
		switch(sid)
		{
		case SID.GDMS:
			GDMS[mid] = onRecv;
			if(onRecvError != null)
				GDMSError[mid] = onRecvError;
			break;
		case SID.MGMS:
			MGMS[mid] = onRecv;
			if(onRecvError != null)
				MGMSError[mid] = onRecvError;
			break;
		case SID.USER:
			USER[mid] = onRecv;
			if(onRecvError != null)
				USERError[mid] = onRecvError;
			break;
		case SID.SHOP:
			SHOP[mid] = onRecv;
			if(onRecvError != null)
				SHOPError[mid] = onRecvError;
			break;
		case SID.MSNG:
			MSNG[mid] = onRecv;
			if(onRecvError != null)
				MSNGError[mid] = onRecvError;
			break;
		// END has no error table, so onRecvError is ignored for it.
		case SID.END:
			END[mid] = onRecv;
			break;
		default:
			break;
		}
	}
	/// <summary>
	/// Drops both the success and the error handler for one message id; an id that is not present
	/// is skipped.
	/// </summary>
	public void RemoveDelegate(SID sid, MID mid)
	{
		switch(sid)
		{
		case SID.GDMS:
			if(GDMS.ContainsKey(mid)) GDMS.Remove(mid);
			if(GDMSError.ContainsKey(mid)) GDMSError.Remove(mid);
			break;
		case SID.MGMS:
			if(MGMS.ContainsKey(mid)) MGMS.Remove(mid);
			if(MGMSError.ContainsKey(mid)) MGMSError.Remove(mid);
			break;
		case SID.USER:
			if(USER.ContainsKey(mid)) USER.Remove(mid);
			if(USERError.ContainsKey(mid)) USERError.Remove(mid);
			break;
		case SID.SHOP:
			if(SHOP.ContainsKey(mid)) SHOP.Remove(mid);
			if(SHOPError.ContainsKey(mid)) SHOPError.Remove(mid);
			break;
		case SID.MSNG:
			if(MSNG.ContainsKey(mid)) MSNG.Remove(mid);
			if(MSNGError.ContainsKey(mid)) MSNGError.Remove(mid);
			break;
		case SID.END:
			if(END.ContainsKey(mid)) END.Remove(mid);
			break;
		}
	}
	/// <summary>
	/// Clears every handler of one service, including those registered by Init.
	/// </summary>
	public void RemoveDelegate(SID sid)
	{
		switch(sid)
		{
		case SID.GDMS:
			GDMS.Clear();
			GDMSError.Clear();
			break;
		case SID.MGMS:
			MGMS.Clear();
			MGMSError.Clear();
			break;
		case SID.USER:
			USER.Clear();
			USERError.Clear();
			break;
		case SID.SHOP:
			SHOP.Clear();
			SHOPError.Clear();
			break;
		case SID.MSNG:
			MSNG.Clear();
			MSNGError.Clear();
			break;
		case SID.END:
			END.Clear();
			break;
		}
	}
	/// <summary>
	/// Also removes the server-push handlers added in Init, which no longer run afterwards.
	/// </summary>
	public void RemoveAllDelegates()
	{
		GDMS.Clear();
		GDMSError.Clear();
		MGMS.Clear();
		MGMSError.Clear();
		USER.Clear();
		USERError.Clear();
		SHOP.Clear();
		SHOPError.Clear();
		MSNG.Clear();
		MSNGError.Clear();
		END.Clear();
	}
	/// <summary>
	/// Runs the handler synchronously and returns false when no handler is registered;
	/// Cor_UpdatePacket uses that false for its 255/255 check.
	/// </summary>
	private bool Dispatch(SID sid, MID mid, byte[] buf)
	{
		switch(sid)
		{
		case SID.GDMS:
			if(!GDMS.ContainsKey(mid)) return false;
			GDMS[mid](buf);
			break;
		case SID.MGMS:
			if(!MGMS.ContainsKey(mid)) return false;
			MGMS[mid](buf);
			break;
		case SID.USER:
			if(!USER.ContainsKey(mid)) return false;
			USER[mid](buf);
			break;
		case SID.SHOP:
			if(!SHOP.ContainsKey(mid)) return false;
			SHOP[mid](buf);
			break;
		case SID.MSNG:
			if(!MSNG.ContainsKey(mid)) return false;
			MSNG[mid](buf);
			break;
		case SID.END:
			if(!END.ContainsKey(mid)) return false;
			END[mid](buf);
			break;
		default:
			return false;
		}
		return true;
	}
	/// <summary>
	/// An sid outside the listed cases, END included, leaves the switch and returns true, so
	/// Cor_UpdatePacket takes no fallback action for it.
	/// </summary>
	private bool DispatchError(SID sid, MID mid, ushort result)
	{
		switch(sid)
		{
		case SID.GDMS:
			if(!GDMSError.ContainsKey(mid)) return false;
			GDMSError[mid](result);
			break;
		case SID.MGMS:
			if(!MGMSError.ContainsKey(mid)) return false;
			MGMSError[mid](result);
			break;
		case SID.USER:
			if(!USERError.ContainsKey(mid)) return false;
			USERError[mid](result);
			break;
		case SID.SHOP:
			if(!SHOPError.ContainsKey(mid)) return false;
			SHOPError[mid](result);
			break;
		case SID.MSNG:
			if(!MSNGError.ContainsKey(mid)) return false;
			MSNGError[mid](result);
			break;
		}
		return true;
	}

	/// <summary>
	/// The socket is closed right after the disconnect request is handed to it.
	/// </summary>
	private void SendMGMSDisconnectREQ()
	{
		this.AddDelegate(SID.MGMS, MID.MGMS_DISCONNECT_RES, RecvMGMSDisconnectRES);
		Send(SID.MGMS, MID.MGMS_DISCONNECT_REQ);
		sock_.Close();
	}
	private void RecvMGMSDisconnectRES(byte[] buf)
	{
		sock_.Close();
	}

	/// <summary>
	/// Each send increments aliveSendCount_; UpdateMGMS compares this count with the replies.
	/// </summary>
	private void SendMGMSAliveREQ()
	{
		this.AddDelegate(SID.MGMS, MID.MGMS_ALIVE_RES, RecvMGMSAliveRES);
		Send(SID.MGMS, MID.MGMS_ALIVE_REQ);
		++aliveSendCount_;
	}
	/// <summary>
	/// Any reply resets the try count, which lifts the gate in Send on ordinary messages.
	/// </summary>
	private void RecvMGMSAliveRES(byte[] buf)
	{
		++aliveRecvCount_;
		aliveTryCount_ = 0;
	}

    /// <summary>
    /// Sends the request that Connect built earlier; TryConnection calls this once the socket is
    /// connected in the GDMS_Connecting state.
    /// </summary>
    private void SendGDMSConnectREQ()
    {
        Send(SID.GDMS, MID.GDMS_CONNECT_REQ, GDMSConnectREQ_);
    }

    /// <summary>
    /// For a guest login the server-assigned id is saved under "guest_ID" and replaces "guest" in
    /// the stored request, so LoginID and later requests use it.
    /// </summary>
    public void RecvGDMSConnectRES(byte[] buf)
    {
		GDMSConnectRES res = RawSerializer.ToStruct<GDMSConnectRES>(buf);

        if (GDMSConnectREQ_.szLoginID == "guest")
        {
            Settings.SetString("guest_ID", res.szLoginID);
            Settings.Flush();
			GDMSConnectREQ_.szLoginID = res.szLoginID;
        }

		Database.GDMSInitFlag = res.uiInitFlag;
		Database.userInfo.ullGameID = res.ullGameID;

        // The login chain continues with the billing-info request.
        state_ = NetworkState.GDMS_Connected;
		SendGDMSGoogleBillingInfoREQ();
    }

    public void RecvGDMSConnectRES(ushort result)
    {
        state_ = NetworkState.None;
    }

    public void SendGDMSDuplicateCheckREQ()
    {
        GDMSDuplicateCheckREQ req;
        req = new GDMSDuplicateCheckREQ();
        req.szLoginID = LoginID;
        Send(SID.GDMS, MID.GDMS_DUPLICATE_CHECK_REQ, req);
    }

    public void RecvGDMSDuplicateCheckRES()
    {
        state_ = NetworkState.None;
    }

	/// <summary>
	/// Sent from RecvGDMSGoogleBillingInfoRES; the reply gives the game server's address and port.
	/// </summary>
	private void SendGameServerREQ()
	{
		AddDelegate(SID.GDMS, MID.GDMS_GAME_SERVER_RES, RecvGameServerRES);

        GDMSGameServerREQ req;
        req = new GDMSGameServerREQ();
        req.ucGameCode = 3;
        req.uiResourceCnt = 0;
        Send(SID.GDMS, MID.GDMS_GAME_SERVER_REQ, req);
	}
    private void RecvGameServerRES(byte[] buf)
    {
        GDMSGameServerRES res = RawSerializer.ToStruct<GDMSGameServerRES>(buf);
		// Only a reply for game code 3 continues the login chain.
		if(res.ucGameCode != 3) { return; } // BS

        // The state is set before Connect, so TryConnection routes a successful connect to
        // OnGameServerConnected.
        state_ = NetworkState.MGMS_Connecting;
		MGMSAddr_ = GetIpAsString(res.uiServerIPAddr);
        MGMSPort_ = res.usServerPort;
		Connect(MGMSAddr_, MGMSPort_);
	}

	private string GetIpAsString(uint ipVal)
	{
		byte[] arr = BitConverter.GetBytes(ipVal);
		Array.Reverse(arr);
		System.Net.IPAddress ip = new System.Net.IPAddress(arr);
		return ip.ToString();
	}

	public void SendMSNGAnnounceREQ()
	{
		this.AddDelegate(SID.MSNG, MID.MGMS_ALIVE_RES, RecvMSNGAnnounceRES);
		Send(SID.MSNG, MID.MSNG_ANNOUNCE_REQ);
	}
	private void RecvMSNGAnnounceRES(byte[] buf)
	{
		this.RemoveDelegate(SID.MSNG, MID.MSNG_ANNOUNCE_RES);
		Database.announceList.Set(buf);
	}

	public void SendMSNGRemainTimeREQ()
	{
		this.AddDelegate(SID.MSNG, MID.MSNG_REMAINTIME_RES, RecvMSNGRemainTimeRES);
		Send(SID.MSNG, MID.MSNG_REMAINTIME_REQ);
	}
	private void RecvMSNGRemainTimeRES(byte[] buf)
	{
		this.RemoveDelegate(SID.MSNG, MID.MSNG_REMAINTIME_RES);
		MSNGRemainTimeRES res = RawSerializer.ToStruct<MSNGRemainTimeRES>(buf);
	}

	/// <summary>
	/// One-shot request; the registered handlers remove themselves and call the stored callback
	/// once.
	/// </summary>
	public void SendUSERDeleteREQ(Action onSuccess, Action<ushort> onFail)
	{
		onUSERDeleteSuccess_ = onSuccess;
		onUSERDeleteFail_ = onFail;
		Inst.AddDelegate(
			SID.USER, MID.USER_DELETE_RES,
			RecvUSERDeleteRES, RecvUSERDeleteRES
		);
		Inst.Send(SID.USER, MID.USER_DELETE_REQ);
	}

	private void RecvUSERDeleteRES(byte[] buf)
	{
		Inst.RemoveDelegate(SID.USER, MID.USER_DELETE_RES);

		if (onUSERDeleteSuccess_ != null)
		{
			onUSERDeleteSuccess_();
			onUSERDeleteSuccess_ = null;
		}
	}

	private void RecvUSERDeleteRES(ushort result)
	{
		Inst.RemoveDelegate(SID.USER, MID.USER_DELETE_RES);

		if (onUSERDeleteFail_ != null)
		{
			onUSERDeleteFail_(result);
			onUSERDeleteFail_ = null;
		}
	}

	private void SendUSERInfoREQ_First()
	{
        AddDelegate(SID.USER, MID.GDMS_GOOGLE_BILLING_INFO_RES, RecvUSERInfoRES_First);
        
		Database.USERInfo info = Database.userInfo;
        // The first user-info request carries the login id and the nation code already held in
        // Database.userInfo.
        USERInfoREQ req = new USERInfoREQ();
        req.szLoginID = LoginID;
        req.uiNationCode = info.usNationCode;
        Send(SID.USER, MID.USER_INFO_REQ, req);
	}

    public void SendUSERInfoREQ()
    {
        Send(SID.USER, MID.USER_INFO_REQ);
    }
    private void RecvUSERInfoRES_First(byte[] buf)
    {
        // Clears the create flag on the stored connect request once user info has arrived.
        GDMSConnectREQ_.ucCreate = 0;

        USERInfoRES res = RawSerializer.ToStruct<USERInfoRES>(buf);
		Database.userInfo.Set(res);
		// If the server's nickname is empty, null or different from the platform user's nickname,
		// a change request is sent; either way the additional-info request follows.
		if( res.szNickName == string.Empty || 
			res.szNickName == null ||
			res.szNickName != KakaoLocalUser.Instance.nickName ) {
			SendUSERNicknameChangeREQ(KakaoLocalUser.Instance.nickName);
		}
		SendUSERAdditionalInfoREQ_First();
    }

    private void SendUSERAdditionalInfoREQ_First()
    {
        AddDelegate(SID.USER, MID.USER_ADDITIONAL_INFO_RES, RecvUSERAdditionalInfoRES_First);
        Send(SID.USER, MID.USER_ADDITIONAL_INFO_REQ);
    }
    public void SendUSERAdditionalInfoREQ()
    {
        Send(SID.USER, MID.USER_ADDITIONAL_INFO_REQ);
    }
    /// <summary>
    /// Reaching USER_Info_Received is the condition OnGameServerConnected waits for before it
    /// flushes the queued messages after a reconnect.
    /// </summary>
    private void RecvUSERAdditionalInfoRES_First(byte[] buf)
    {
        USERAdditionalInfoRES res = RawSerializer.ToStruct<USERAdditionalInfoRES>(buf);
		Database.userInfo.Set(res);
        state_ = NetworkState.USER_Info_Received;
    }

	private void SendUSERNicknameChangeREQ(string nick)
	{
		AddDelegate(SID.USER, MID.USER_NICKNAME_CHANGE_RES, RecvUSERNicknameChangeRES);
		
        USERNicknameChangeREQ req;
        req = new USERNicknameChangeREQ();
        req.szNickName = nick;
        Send(SID.USER, MID.USER_NICKNAME_CHANGE_REQ, req);
	}
    /// <summary>
    /// Database takes the nickname the server returns, not the one that was sent.
    /// </summary>
    private void RecvUSERNicknameChangeRES(byte[] buf)
    {
        USERNicknameChangeRES res = RawSerializer.ToStruct<USERNicknameChangeRES>(buf);
        Database.userInfo.szNickName = res.szNickName;
    }

    public void SendMSNGMessageListREQ_First()
    {
        AddDelegate(SID.MSNG, MID.GDMS_CONNECT_RES, RecvMSNGMessageListRES_First);
        SendMSNGMessageListREQ();
    }
    /// <summary>
    /// The plain variant registers nothing, so its reply reaches only a handler already registered
    /// for that message id.
    /// </summary>
    public void SendMSNGMessageListREQ()
    {
        Send(SID.MSNG, MID.MSNG_MESSAGE_LIST_REQ);
    }
    private void RecvMSNGMessageListRES_First(byte[] buf)
    {
        Database.messageList.Set(buf);
    }

    public void SendMSNGBuddyListREQ_First()
    {
        AddDelegate(SID.MSNG, MID.GDMS_GAME_SERVER_RES, RecvMSNGBuddyListRES_First);
        SendMSNGBuddyListREQ();
    }
    public void SendMSNGBuddyListREQ()
    {
        Send(SID.MSNG, MID.MSNG_BUDDY_LIST_REQ);
    }
    private void RecvMSNGBuddyListRES_First(byte[] buf)
    {
        Database.buddyList.Set(buf);
    }

	public IEnumerator SendMSNGRankListREQ(
		uint uiNationCode, uint uiStartPos, Action<byte[]> onSuccess, Action<int> onFail
	)
	{
		MSNGRankListREQ req = new MSNGRankListREQ();
		req.uiNationCode = uiNationCode;
		req.uiStartPos = uiStartPos;

		// The same pending/-1 polling pattern as the billing replay: the loop waits in 0.1 s steps
		// until a handler sets the result, and the error callback runs only when the result is
		// greater than C.S_OK.
		int result = -1;
		byte[] buf = null;
		AddDelegate(SID.MSNG, MID.SHOP_ITEM_BUY_RES, delegate(byte[] b) { result = C.S_OK; buf = b; }, delegate(ushort r) { result = r;});
		this.Send<MSNGRankListREQ>(SID.MSNG, MID.MSNG_RANK_LIST_REQ, req);
		
		while (result == -1) { yield return new WaitForSeconds(0.1f); }
		RemoveDelegate(SID.MSNG, MID.MSNG_RANK_LIST_RES);
		if (result == C.S_OK && onSuccess != null) { onSuccess(buf); }
		else if (result > C.S_OK && onFail != null) { onFail(result); }
	}

	public IEnumerator SendMSNGRankREQ(
		ulong ullGameID, uint uiNationCode, Action<byte[]> onSuccess, Action<int> onFail
	)
	{
		MSNGRankREQ req;
		req = new MSNGRankREQ();
		req.ullGameID = ullGameID;
		req.uiNationCode = uiNationCode;

		int result = -1;
		byte[] buf = null;
		AddDelegate(SID.MSNG, MID.GDMS_USER_DELETE_RES, delegate(byte[] b) { result = C.S_OK; buf = b; }, delegate(ushort r) { result = r;});
		this.Send<MSNGRankREQ>(SID.MSNG, MID.MSNG_RANK_REQ, req);
		
		while (result == -1) { yield return new WaitForSeconds(0.1f); }
		RemoveDelegate(SID.MSNG, MID.MSNG_RANK_RES);
		if (result == C.S_OK && onSuccess != null) { onSuccess(buf); }
		else if (result > C.S_OK && onFail != null) { onFail(result); }
	}
	
	public void SendMSNGChallengeListREQ_First()
	{
		AddDelegate(SID.MSNG, MID.SHOP_GIFT_DRAW_RES, RecvMSNGChallengeListRES_First);
		SendMSNGChallengeListREQ();
	}

	public void SendMSNGChallengeListREQ()
	{
		Send(SID.MSNG, MID.MSNG_CHALLENGE_LIST_REQ);
	}
	private void RecvMSNGChallengeListRES_First(byte[] buf)
	{
		Database.challengeList.Set(buf);
	}

    public void SendUSERGameStartREQ()
    {
        // Sends the request that Database has already prepared; no reply handler is registered
        // here.
        USERGameStartREQ req = Database.Inst.gameStartREQ;

        Send(SID.USER, MID.USER_GAME_START_REQ, req);
    }
    public void SendUSERGameStopREQ()
    {
        USERGameStopREQ req = Database.result.req;
        byte[] tmp = req.szWeightUse;

        Send(SID.USER, MID.USER_GAME_STOP_REQ, Database.result.req);
    }

    /// <summary>
    /// Only the request is sent; any reply goes to whatever handler is registered for its id.
    /// </summary>
    public void SendSHOPCurrencyExchangeREQ(uint uiSpentCash, uint uiBuyGold, uint uiBuySeed)
    {
        SHOPCurrencyExchangeREQ req;
        req = new SHOPCurrencyExchangeREQ();
        req.uiSpentCash = uiSpentCash;
        req.uiBuyGold = uiBuyGold;
        req.uiBuySeed = uiBuySeed;
        Send(SID.SHOP, MID.SHOP_CURRENCY_EXCHANGE_REQ, req);
    }

	/// <summary>
	/// Builds a variable-length packet. The header is serialized with SIZE * count bytes of room
	/// after it, and each item is copied right after the one before. With 3 items of 8 bytes, the
	/// items land at offset, offset + 8 and offset + 16; an empty list sends a header with count 0
	/// and no items.
	/// </summary>
	public void SendSHOPItemBuyREQ(List<SHOPItemBuyREQ.Item> items)
	{
		int count = items.Count;
				
		SHOPItemBuyREQ header = new SHOPItemBuyREQ();
		header.uiItemCnt = (uint)count;
		int offset;
		int SIZE = RawSerializer.SizeOf<SHOPItemBuyREQ.Item>();
		byte[] buf = RawSerializer.ToBytes<SHOPItemBuyREQ>(header, SIZE*count, out offset);
		foreach(SHOPItemBuyREQ.Item tmp in items)
		{
			RawSerializer.Copy<SHOPItemBuyREQ.Item>(tmp, buf, offset);
			offset += SIZE;
		}
		
		// The byte[] overload is used, so the assembled buffer is sent without being serialized
		// again.
		Send(SID.SHOP, MID.SHOP_ITEM_BUY_REQ, buf);
	}

    public void SendUSERItemListREQ_First()
    {
        AddDelegate(SID.USER, MID.GDMS_APPSTORE_BILLING_INFO_RES, RecvUSERItemList_First);
        SendUSERItemListREQ();
    }
    public void SendUSERItemListREQ()
    {
        USERItemListREQ req;
        req = new USERItemListREQ();
        req.uiType = 1; // csv and type이 0 이라면 서버가 누락일 수 있으니 매번 무기를 통해 요청
        Send(SID.USER, MID.USER_ITEM_LIST_REQ, req);
    }
    private void RecvUSERItemList_First(byte[] buf)
    {
        Database.itemList.Set(buf);
    }
	
	/// <summary>
	/// Uses the same header-plus-items layout as SendSHOPItemBuyREQ.
	/// </summary>
	public void SendUSERItemUseREQ(List<USERItemUseREQ.Item> items)
	{
		int count = items.Count;
		
		USERItemUseREQ header = new USERItemUseREQ();
		header.uiItemCnt = (uint)count;
		int offset;
		int SIZE = RawSerializer.SizeOf<USERItemUseREQ.Item>();
		byte[] buf = RawSerializer.ToBytes<USERItemUseREQ>(header, SIZE*count, out offset);
		foreach(USERItemUseREQ.Item tmp in items)
		{
			RawSerializer.Copy<USERItemUseREQ.Item>(tmp, buf, offset);
			offset += SIZE;
		}
		
		Send(SID.USER, MID.USER_ITEM_USE_REQ, buf);
	}

	public void SendSHOPGiftDrawREQ(
		uint uiSelected, Action<SHOPGiftDrawRES> onSuccess, Action<ushort> onFail
	)
	{
		// One-shot: a new call replaces the stored callbacks, and whichever reply arrives removes
		// the registration.
		onSHOPGiftDrawSuccess_ = onSuccess;
		onSHOPGiftDrawFail_ = onFail;

		SHOPGiftDrawREQ req = new SHOPGiftDrawREQ();
		req.uiSelected = uiSelected;

		AddDelegate(SID.SHOP, MID.SHOP_GIFT_DRAW_RES,
			RecvSHOPGiftDrawRES, RecvSHOPGiftDrawRES
		);
		this.Send<SHOPGiftDrawREQ>(SID.SHOP, MID.SHOP_GIFT_DRAW_REQ, req);
	}

	private void RecvSHOPGiftDrawRES(byte[] buf)
	{
		RemoveDelegate(SID.SHOP, MID.SHOP_GIFT_DRAW_RES);

		var res = RawSerializer.ToStruct<SHOPGiftDrawRES>(buf);
		if (onSHOPGiftDrawSuccess_ != null)
		{
			onSHOPGiftDrawSuccess_(res);
			onSHOPGiftDrawSuccess_ = null;
		}
	}

	private void RecvSHOPGiftDrawRES(ushort result)
	{
		RemoveDelegate(SID.SHOP, MID.SHOP_GIFT_DRAW_RES);

		if (onSHOPGiftDrawFail_ != null)
		{
			onSHOPGiftDrawFail_(result);
			onSHOPGiftDrawFail_ = null;
		}
	}

	public void SendMSNGMessageSendREQ(
		ulong ullTargetGID, uint uiItemID, uint uiValue, ulong ullExp,
		byte ucMsgType, byte ucChallengeRst, byte ucChargedCurrency, byte ucChargeMarket, uint uiCharge, string szChargeID,
		string szSubTitle, string szDesc, Action<ushort> onSuccess, Action<ushort> onFail
	)
	{
		onMSNGMessageSendSuccess_ = onSuccess;
		onMSNGMessageSendFail_ = onFail;

		MSNGMessageSendREQ req = new MSNGMessageSendREQ();
		// The sender's nickname comes from Database rather than from the caller.
		req.szNickName = Database.userInfo.szNickName;
		req.ullTargetGID = ullTargetGID;
		req.uiItemID = uiItemID;
		req.uiValue = uiValue;
		req.ullExp = ullExp;
		req.ucMsgType = ucMsgType;
		req.ucChargedCurrency = ucChargedCurrency;
		req.ucChargeMarket = ucChargeMarket;
		req.ucChallengeRst = ucChallengeRst;
		req.uiCharge = uiCharge;
		req.szChargeID = szChargeID;
		req.szSubTitle = szSubTitle;
		req.szDesc = szDesc;

		AddDelegate(SID.MSNG, MID.MSNG_MESSAGE_SEND_RES,
			RecvMSNGMessageSendRES, RecvMSNGMessageSendRES
		);
		this.Send<MSNGMessageSendREQ>(
			SID.MSNG, MID.MSNG_MESSAGE_SEND_REQ, req
		);
	}

	private void RecvMSNGMessageSendRES(byte[] buf)
	{
		RemoveDelegate(SID.MSNG, MID.MSNG_MESSAGE_SEND_RES);

		var res = RawSerializer.ToStruct<MSNGMessageSendRES>(buf);
		if (onMSNGMessageSendSuccess_ != null)
		{
			// The success callback receives only the remaining time field of the reply.
			onMSNGMessageSendSuccess_(res.usRemainTime);
			onMSNGMessageSendSuccess_ = null;
		}
	}

	private void RecvMSNGMessageSendRES(ushort result)
	{
		RemoveDelegate(SID.MSNG, MID.MSNG_MESSAGE_SEND_RES);

		if (onMSNGMessageSendFail_ != null)
		{
			onMSNGMessageSendFail_(result);
			onMSNGMessageSendFail_ = null;
		}
	}

	public void SendMSNGMessageConfirmREQ(
		ulong ullMsgIdx, byte ucYorNFlag,
		byte ucMsgType, byte ucChallengeRst, byte ucTrophyCnt,
		uint uiItemID, uint uiValue, ulong ullExp,
		Action<MSNGMessageConfirmRES> onSuccess, Action<ushort> onFail
	)
	{
		// The callbacks are kept until the reply and cleared after one use.
		onMSNGMessageConfirmSuccess_ = onSuccess;
		onMSNGMessageConfirmFail_ = onFail;

		MSNGMessageConfirmREQ req = new MSNGMessageConfirmREQ();
		req.ullMsgIdx = ullMsgIdx;
		req.ucYorNFlag = ucYorNFlag;
		req.ucMsgType = ucMsgType;
		req.ucChallengeRst = ucChallengeRst;
		req.ucTrophyCnt = ucTrophyCnt;
		req.uiItemID = uiItemID;
		req.uiValue = uiValue;
		req.ullExp = ullExp;

		AddDelegate(SID.MSNG, MID.MGMS_DISCONNECT_RES,
			RecvMSNGMessageConfirmRES, RecvMSNGMessageConfirmRES
		);
		this.Send<MSNGMessageConfirmREQ>(SID.MSNG, MID.MSNG_MESSAGE_CONFIRM_REQ, req);
	}

	private void RecvMSNGMessageConfirmRES(byte[] buf)
	{
		RemoveDelegate(SID.MSNG, MID.MSNG_MESSAGE_CONFIRM_RES);

		var res = RawSerializer.ToStruct<MSNGMessageConfirmRES>(buf);
		if (onMSNGMessageConfirmSuccess_ != null)
		{
			onMSNGMessageConfirmSuccess_(res);
			onMSNGMessageConfirmSuccess_ = null;
		}
	}

	private void RecvMSNGMessageConfirmRES(ushort result)
	{
		RemoveDelegate(SID.MSNG, MID.MSNG_MESSAGE_CONFIRM_RES);

		if (onMSNGMessageConfirmFail_ != null)
		{
			onMSNGMessageConfirmFail_(result);
			onMSNGMessageConfirmFail_ = null;
		}
	}

	public void SendMSNGChallengeCancelREQ(
		ulong ullMsgIdx, ulong ullReqGameID, Action<ulong> onSuccess, Action<ushort> onFail
	)
	{
		onMSNGChallengeCancelSuccess_ = onSuccess;
		onMSNGChallengeCancelFail_ = onFail;

		MSNGChallengeCancelREQ req;
		req = new MSNGChallengeCancelREQ();
		req.ullMsgIdx = ullMsgIdx;
		req.ullReqGameID = ullReqGameID;

		AddDelegate(SID.MSNG, MID.MSNG_CHALLENGE_CANCEL_RES,
			RecvMSNGChallengeCancelRES, RecvMSNGChallengeCancelRES
		);
		this.Send<MSNGChallengeCancelREQ>(SID.MSNG, MID.MSNG_CHALLENGE_CANCEL_REQ, req);
	}

	private void RecvMSNGChallengeCancelRES(byte[] buf)
	{
		RemoveDelegate(SID.MSNG, MID.MSNG_CHALLENGE_CANCEL_RES);

		var res = RawSerializer.ToStruct<MSNGChallengeCancelRES>(buf);
		if (onMSNGChallengeCancelSuccess_ != null)
		{
			// The success callback receives the message index echoed in the reply.
			onMSNGChallengeCancelSuccess_(res.ullMsgIdx);
			onMSNGChallengeCancelSuccess_ = null;
		}
	}

	private void RecvMSNGChallengeCancelRES(ushort result)
	{
		RemoveDelegate(SID.MSNG, MID.MSNG_CHALLENGE_CANCEL_RES);

		if (onMSNGChallengeCancelFail_ != null)
		{
			onMSNGChallengeCancelFail_(result);
			onMSNGChallengeCancelFail_ = null;
		}
	}

	public void SendMSNGChallengeResultREQ(
		ulong ullMsgIdx, ulong ullReqGameID, Action<MSNGChallengeResultRES> onSuccess, Action<ushort> onFail
	)
	{
		onMSNGChallengeResultSuccess_ = onSuccess;
		onMSNGChallengeResultFail_ = onFail;

		MSNGChallengeResultREQ req = new MSNGChallengeResultREQ();
		req.ullMsgIdx = ullMsgIdx;
		req.ullReqGameID = ullReqGameID;

		AddDelegate(SID.MSNG, MID.MSNG_CHALLENGE_RESULT_RES,
			RecvMSNGChallengeResultRES, RecvMSNGChallengeResultRES
		);
		this.Send<MSNGChallengeResultREQ>(SID.MSNG, MID.MSNG_CHALLENGE_RESULT_REQ, req);
	}

	private void RecvMSNGChallengeResultRES(byte[] buf)
	{
		RemoveDelegate(SID.MSNG, MID.MSNG_CHALLENGE_RESULT_RES);

		var res = RawSerializer.ToStruct<MSNGChallengeResultRES>(buf);
		if (onMSNGChallengeResultSuccess_ != null)
		{
			onMSNGChallengeResultSuccess_(res);
			onMSNGChallengeResultSuccess_ = null;
		}
	}

	private void RecvMSNGChallengeResultRES(ushort result)
	{
		RemoveDelegate(SID.MSNG, MID.MSNG_CHALLENGE_RESULT_RES);

		if (onMSNGChallengeResultFail_ != null)
		{
			onMSNGChallengeResultFail_(result);
			onMSNGChallengeResultFail_ = null;
		}
	}

	public void SendUSERFlagChangeREQ(byte type, byte value, Action<byte, byte> onSuccess, Action<ushort> onFail)
	{
		onUSERFlagChangeSuccess_ = onSuccess;
		onUSERFlagChangeFail_ = onFail;

		USERFlagChangeREQ req;
		req = new USERFlagChangeREQ();
		req.ucFlagType = type;
		req.ucFlagValue = value;
		AddDelegate(SID.USER, MID.USER_FLAG_CHANGE_RES, RecvUSERFlagChangeRES, RecvUSERFlagChangeRES);
		this.Send<USERFlagChangeREQ>(SID.USER, MID.USER_FLAG_CHANGE_REQ, req);
	}

	private void RecvUSERFlagChangeRES(byte[] buf)
	{
		RemoveDelegate(SID.USER, MID.USER_FLAG_CHANGE_RES);

		var res = RawSerializer.ToStruct<USERFlagChangeRES>(buf);
		if (onUSERFlagChangeSuccess_ != null)
		{
			// The success callback receives the flag type and value from the reply, which may
			// differ from what was sent.
			onUSERFlagChangeSuccess_(res.ucFlagType, res.ucFlagValue);
			onUSERFlagChangeSuccess_ = null;
		}
	}

	private void RecvUSERFlagChangeRES(ushort result)
	{
		RemoveDelegate(SID.USER, MID.USER_FLAG_CHANGE_RES);

		if (onUSERFlagChangeFail_ != null)
		{
			onUSERFlagChangeFail_(result);
			onUSERFlagChangeFail_ = null;
		}
	}

	/// <summary>
	/// One-shot request for a buddy's info, keyed by game id.
	/// </summary>
	public void SendUSERBuddyInfoREQ(ulong ullGameID, Action<USERBuddyInfoRES> onSuccess, Action<ushort> onFail)
	{
		onUSERBuddyInfoSuccess_ = onSuccess;
		onUSERBuddyInfoFail_ = onFail;

		AddDelegate(SID.USER, MID.USER_BUDDY_INFO_RES, RecvUserBuddyInfoRES, RecvUserBuddyInfoRES);
		
		var req = new USERBuddyInfoREQ();
		req.ullGameID = ullGameID;

		this.Send<USERBuddyInfoREQ>(SID.USER, MID.USER_BUDDY_INFO_REQ, req);
	}

	private void RecvUserBuddyInfoRES(byte[] buf)
	{
		RemoveDelegate(SID.USER, MID.USER_BUDDY_INFO_RES);

		var res = RawSerializer.ToStruct<USERBuddyInfoRES>(buf);

		if (onUSERBuddyInfoSuccess_ != null)
		{
			onUSERBuddyInfoSuccess_(res);
			onUSERBuddyInfoSuccess_ = null;
		}
	}

	private void RecvUserBuddyInfoRES(ushort result)
	{
		RemoveDelegate(SID.USER, MID.USER_BUDDY_INFO_RES);

		if (onUSERBuddyInfoFail_ != null)
		{
			onUSERBuddyInfoFail_(result);
			onUSERBuddyInfoFail_ = null;
		}
	}
	#region coupon
	public IEnumerator SendSHOPCouponInputREQ(
		string szCouponID, Action<byte[]> onSuccess, Action<int> onFail
	)
	{
		var req = new SHOPCouponInputREQ();
		req.szCouponID = szCouponID;
		
		// Uses the same polling pattern as the rank requests; a result still at -1 keeps the
		// coroutine waiting.
		int result = -1;
		byte[] buf = null;
		AddDelegate(SID.SHOP, MID.SHOP_COUPON_INPUT_RES, delegate(byte[] b) { result = C.S_OK; buf = b; }, delegate(ushort r) { result = r;});
		this.Send<SHOPCouponInputREQ>(SID.SHOP, MID.SHOP_COUPON_INPUT_REQ, req);
		
		while (result == -1) { yield return new WaitForSeconds(0.1f); }
		RemoveDelegate(SID.SHOP, MID.SHOP_COUPON_INPUT_RES);
		if (result == C.S_OK && onSuccess != null) { onSuccess(buf); }
		else if (result > C.S_OK && onFail != null) { onFail(result); }
	}
	#endregion
	private void OnApplicationQuit()
	{
		if(s_Inst)
		{
			// Compares the underlying enum values, so the result depends on NetworkState's
			// declaration order; in the other branch only the static reference is dropped.
			if(s_Inst.State > NetworkState.MGMS_Connected)
			{
				s_Inst.Disconnect();
			}
			else
			{
				s_Inst = null;
			}
		}
	}

	private void RecvMGMSTerminateForced(byte[] buf)
	{
		// Closing the socket makes the next Send find it invalid and start a reconnect.
		sock_.Close();
	}

	private void RecvMSNGWeeklyRankNOTIFY(byte[] buf)
	{
		Database.weeklyRank.Set(buf);
	}

	private void RecvSHOPFriendPointNOTIFY(byte[] buf)
	{
		SHOPFriendPointNOTIFY res = RawSerializer.ToStruct<SHOPFriendPointNOTIFY>(buf);
		// Server-pushed value; only the friend point total is stored.
		Database.userInfo.FriendPoint = res.uiFriendPnt;
	}

	private void RecvSHOPCashInfoUpdateRES(byte[] buf)
	{
		SHOPCashInfoUpdateRES res = RawSerializer.ToStruct<SHOPCashInfoUpdateRES>(buf);
		// The whole reply is stored as the invite reward.
		Database.inviteReward.reward = res;
	}

	/// <summary>
	/// Registers both handlers; on success the reply bytes go to Database.attendCheck.
	/// </summary>
	public void SendSHOPWeeklyAttendREQ()
	{
		AddDelegate(SID.SHOP, MID.SHOP_WEEKLY_ATTEND_RES, RecvSHOPWeeklyAttendRES, RecvSHOPWeeklyAttendRES);
		Send(SID.SHOP, MID.SHOP_WEEKLY_ATTEND_REQ);
	}

	private void RecvSHOPWeeklyAttendRES(byte[] buf)
	{
		RemoveDelegate(SID.SHOP, MID.SHOP_WEEKLY_ATTEND_RES);
		Database.attendCheck.Set(buf);
	}

	private void RecvSHOPWeeklyAttendRES(ushort result)
	{
	}

    ///////////////////////////////////////////////////
    // connections
    //////////////////////////////////////////////////
	public void Disconnect()
	{
		// Setting None first stops the keep-alive in Cor_Update, because IsMGMSConnected becomes
		// false.
		state_ = NetworkState.None;
		SendMGMSDisconnectREQ();
	}

	/// <summary>
	/// sid, mid를 byte[]로 직렬화 해서 보낸다
	/// </summary>
	public void Send<T>(SID sid, MID mid, T msg)
	{
		Send(sid, mid, RawSerializer.ToBytes<T>(msg));
	}

	/// <summary>
	/// sid, mid를 다른 객체로 분해해서 보낸다
	/// </summary>
	public void Send(SID sid, MID mid, byte[] msgBytes = null)
	{
        // Before Init creates the socket, messages are dropped without being queued.
        if (sock_ == null)
        {
            return;
        }
        // An invalid socket forces a reconnect, and the message waits in temp_ until
        // OnGameServerConnected flushes it.
        if (!sock_.IsValid())
        {
            CheckAddress(true);
            temp_.SaveMessage(sid, mid, msgBytes);
            return;
        }
        // A changed device IP or a reconnect already under way also queues the message.
        if (!CheckAddress(false))
        {
            temp_.SaveMessage(sid, mid, msgBytes);
            return;
        }
        // Once two or more keep-alive checks have gone unanswered (aliveTryCount_ of 2), every
        // message except the MGMS keep-alive is refused with a popup and is not queued.
        if (aliveTryCount_ > 1 && (sid != SID.MGMS || mid != MID.MGMS_ALIVE_REQ))
        {
			UIPopupMgr.SetText("서버 연결 상태가 불안정합니다. 잠시 후 다시 시도해주세요.");
			return;
        }
        sock_.Send(sid, mid, msgBytes);
	}

    /// <summary>
    /// Returns true only when no reconnect is under way, forced is false and the device IP is
    /// unchanged. Every false path except the reconnecting one first saves the state in temp_ and
    /// schedules Reconnect after 1 s; if the state is already MGMS_Disconnected, a changed IP
    /// schedules nothing new.
    /// </summary>
    private bool CheckAddress(bool forced)
    {
        if (state_ == NetworkState.MGMS_Reconnecting)
        {
            return false;
        }
        if (forced)
        {
            temp_.StateChange(this, state_);
            StartCoroutine(Reconnect(1.0f));
            return false;
        }

        string cur = UnityEngine.Network.player.ipAddress;
        if (cur != localAddr_)
        {
            if (state_ != NetworkState.MGMS_Disconnected)
            {
                temp_.StateChange(this, state_);
                StartCoroutine(Reconnect(1.0f));
            }
            return false;
        }
        return true;
    }

	///////////////////////////////////////////////	
	// connections
	/////////////////////////////////////////////////////
	public void Connect(string ip, string id, string pwd)
	{
		// Builds a fresh connect request each time, copying the version, locale and create flag
		// from the fields above.
		if(!isNetwork)
		{
			return;
		}

        // set 
        state_ = NetworkState.GDMS_Connecting;
		GDMSConnectREQ_ = new GDMSConnectREQ();
		GDMSConnectREQ_.uiClientVer = uiClientVer_;
		GDMSConnectREQ_.ucLocale = ucLocale_;
        GDMSConnectREQ_.ucCreate = ucCreate_;
		GDMSConnectREQ_.ucGameCode = 3; // BS
		GDMSConnectREQ_.ucSystemMode = 0; // normal
        GDMSConnectREQ_.szLoginID = id;
        GDMSConnectREQ_.szPassword = pwd;

        // The port is chosen from the login id.
        Connect(ip, GetPort(id));
	}

    public void DuplicateCheck(string ip, string id)
    {
		if(!isNetwork)
		{
			return;
		}
        // The request built here carries only the login id, which SendGDMSDuplicateCheckREQ reads
        // through LoginID.
        state_ = NetworkState.GDMS_DuplicateCheck;
		GDMSConnectREQ_ = new GDMSConnectREQ();
        GDMSConnectREQ_.szLoginID = id;
        Connect(ip, GetPort(id));
    }

    /// <summary>
    /// Picks one of 16 ports from 18330 to 18345. For a named id the value is the sum of its UTF-8
    /// bytes: "ab" gives 97 + 98 = 195, 195 % 16 = 3, so port 18333; "guest" uses the current time
    /// instead.
    /// </summary>
    private int GetPort(string id)
    {
        int val = 0;
        if (id == "guest")
        {
            val = Util.GetTimeT();
        }
        else
        {
            byte[] buf = System.Text.Encoding.UTF8.GetBytes(id);
            for (int i = 0; i < buf.Length; ++i)
                val += buf[i];
        }
        return 18330 + (val % 16);
    }

    /// <summary>
    /// Stores the target so that TryConnection, and later Reconnect through MGMSAddr_, can use it.
    /// </summary>
    private void Connect(string ip, int port)
    {
        serverAddr_ = ip;
        serverPort_ = port;
        StartCoroutine(TryConnection());
    }

    /// <summary>
    /// Makes up to 3 attempts, 1 s apart, checking IsConnected right after each Connect call. On
    /// success, the state set before the call picks the first request; after the third failure it
    /// waits 1 s more, clears the saved login and exits the app.
    /// </summary>
    private IEnumerator TryConnection()
    {
		int count = 3;
        while (count > 0)
        {
            --count;
            // try
            sock_.Connect(serverAddr_, serverPort_);

            // success
            if (sock_.IsConnected())
            {
                switch (state_)
                {
                    // GDMS
                    case NetworkState.GDMS_DuplicateCheck:
                        SendGDMSDuplicateCheckREQ();
                        break;
                    case NetworkState.GDMS_Connecting:
                        SendGDMSConnectREQ();
                        break;
                    // MGMS
                    case NetworkState.MGMS_Connecting:
                    case NetworkState.MGMS_Reconnecting:
                        StartCoroutine(OnGameServerConnected());
                        break;
                }
                yield break;
            }

            // retry
            yield return new WaitForSeconds(1.0f);
        }

        // fail
        UIPopupMgr.SetText("서버에 연결할 수 없습니다.");
		Settings.SetString("LoginID", string.Empty);
		Settings.SetString("LoginPW", string.Empty);
		Settings.Flush();
		SceneMgr.ExitApplication();
		yield break;
	}

    private IEnumerator OnGameServerConnected()
    {
        // The previous state is read before it is overwritten, to tell a fresh game-server login
        // from a reconnect.
        NetworkState prevState = state_;
        if (prevState == NetworkState.MGMS_Reconnecting)
        {
            // Restores the state saved at disconnection and records the new device IP, so
            // CheckAddress accepts messages again.
            temp_.Reconnected(this);
        }

        state_ = NetworkState.MGMS_Connected;
		
		// get info for first time for both new user and old user
        SendUSERInfoREQ_First();

        // On a reconnect, queued messages are sent only after user info has arrived again, in the
        // order they were queued.
        if (prevState == NetworkState.MGMS_Reconnecting)
        {
			while(state_ != NetworkState.USER_Info_Received)
			{
				yield return new WaitForSeconds(0.1f);
			}
            temp_.SendMessages(this);
        }
    }

    /// <summary>
    /// Only the first pending Reconnect that finds MGMS_Disconnected connects; it sets
    /// MGMS_Reconnecting, so later ones skip.
    /// </summary>
    private IEnumerator Reconnect(float wait)
    {
        yield return new WaitForSeconds(wait);
        if (state_ == NetworkState.MGMS_Disconnected)
        {
            state_ = NetworkState.MGMS_Reconnecting;
            Connect(MGMSAddr_, MGMSPort_);
        }
    }

    ///////////////////////////////////////////
    ////// update network
    //////////////////////////////////////////
    private void Init()
    {
		// Keeps the component alive across scene loads, and creates the socket even when
		// networking is off.
		DontDestroyOnLoad(gameObject);

		state_ = NetworkState.None;
		sock_ = new GSocket();

		if (!isNetwork)
		{
			return;
		}

		// Handlers for server-pushed messages stay registered for the object's lifetime unless
		// RemoveAllDelegates or RemoveDelegate(sid) clears them.
		AddDelegate(SID.MGMS, MID.GDMS_TERMINATE_FORCED, RecvMGMSTerminateForced);
		AddDelegate(SID.MSNG, MID.GDMS_PASSWORD_CHANGE_REQ, RecvMSNGWeeklyRankNOTIFY);
		AddDelegate(SID.SHOP, MID.GDMS_USER_DELETE_RES, RecvSHOPFriendPointNOTIFY);
		AddDelegate(SID.SHOP, MID.GDMS_GAME_SERVER_RES, RecvSHOPCashInfoUpdateRES);

		// Baseline for the IP comparison in CheckAddress.
		localAddr_ = UnityEngine.Network.player.ipAddress;

		StartCoroutine(Cor_Update());
	}

	private bool IsMGMSConnected()
	{
		// Keep-alive runs only in these two states, so it is off during login, reconnects and
		// after Disconnect.
		return state_ == NetworkState.USER_Info_Received || state_ == NetworkState.MGMS_Connected;
	}

	/// <summary>
	/// Each loop waits for the end of a frame, runs the keep-alive when connected, and then handles
	/// one incoming packet. If UpdateMGMS returns false, packet handling is skipped for that frame.
	/// </summary>
	private IEnumerator Cor_Update()
	{
		while(isNetwork)
		{
			yield return new WaitForEndOfFrame();
			
			if(IsMGMSConnected())
			{
				if (!UpdateMGMS())
				{
					continue;
				}
			}
			yield return StartCoroutine(Cor_UpdatePacket());
		}
	}

	// Invoke looks methods up by name on this object, so SceneMgr's static one is reached from here.
	private void ExitApplication()
	{
		SceneMgr.ExitApplication();
	}

	/// <summary>
	/// Trace with no replies: at about 10 s, try is 1 and the counts are equal, so a keep-alive is
	/// sent. At 20 s and 30 s, try is 2 and then 3, and the send count is rolled back and the
	/// keep-alive resent. At 40 s, try is 4 and the timeout popup appears, with exit 2 s later.
	/// </summary>
	private bool UpdateMGMS()
	{
		// update alive
		aliveSendTimer_ += Time.deltaTime;
		if(aliveSendTimer_ > ALIVE_SEND_TIME_MAX)
		{
			aliveSendTimer_ = 0;
			++aliveTryCount_;
            
            // Equal counts mean the last keep-alive was answered.
            if (aliveSendCount_ == aliveRecvCount_)
			{
				SendMGMSAliveREQ();
			}
			else
			{
                if (state_ != NetworkState.None)
                {
                    if (aliveTryCount_ > 3)
                    {
                        UIPopupMgr.SetText("서버와 연결이 끊어졌습니다. (time-out)");
                        state_ = NetworkState.None;
                        Invoke("ExitApplication", 2.0f);
                    }
                    else
                    {
                        // Rolling back the send count before resending keeps the sent count one
                        // ahead of the replies instead of letting it drift.
                        --aliveSendCount_;
                        SendMGMSAliveREQ();
                    }
                }
                return false;
			}
		}
		return true;
	}

	private IEnumerator Cor_UpdatePacket()
	{
		// receive
		GPacketInfo pi = sock_.GetMessage();
		if(pi == null)
		{
			yield break;
		}

		if(pi.result != C.S_OK)
		{
			// A registered error handler consumes the error; otherwise only the cases below act,
			// and any other error is dropped.
			if(DispatchError((SID)pi.svcId, (MID)pi.msgId, pi.result))
			{
				yield break;
			}
			else
			{
				switch((SID)pi.svcId)
				{
				case SID.GDMS:
					switch((MID)pi.msgId)
					{
					// A forced termination without a registered error handler closes the socket
					// and exits the app 2 s later.
					case MID.GDMS_TERMINATE_FORCED:
						sock_.Close();
						state_ = NetworkState.None;
						yield return new WaitForSeconds(2.0f);
						SceneMgr.ExitApplication();
						yield break;
					// An error reply to the connect request with no error handler registered ends
					// the app 2 s later.
					case MID.GDMS_CONNECT_RES:
						state_ = NetworkState.GDMS_Connected;
						yield return new WaitForSeconds(2.0f);
						SceneMgr.ExitApplication();
						yield break;
					}
					break;
				case SID.MGMS:
					if (pi.msgId == 19)
					{
						sock_.Close();
						yield return new WaitForSeconds(2.0f);
						SceneMgr.ExitApplication();
						yield break;
					}
					break;
				}
				yield break;
			}
		}

		// A successful packet with no handler is dropped, unless both its ids are 255.
		if (!Dispatch((SID)pi.svcId, (MID)pi.msgId, pi.data))
		{// dispatch에서 실패 했는데
			if (pi.svcId == 255 && pi.msgId == 255) // 끊겨도 ok라는 의미
			{
				sock_.Close();
			}
		}
	}

	/////////////////////////////
	// Inner Class
	////////////////////////////
	private class Temp
	{
		/// <summary>
		/// Created on first use and set back to null after a flush, so null means nothing is
		/// queued.
		/// </summary>
		private List<Message> messages_;
		/// <summary>
		/// The Network state captured when the connection was marked lost; Reconnected writes it
		/// back.
		/// </summary>
		private NetworkState state_;

		public class Message
		{
			public SID sid;
			public MID mid;
			public byte[] msgBytes;

			public Message(SID sid, MID mid, byte[] msgBytes)
			{
				this.sid = sid;
				this.mid = mid;
				this.msgBytes = msgBytes;
			}
		}

		public Temp()
		{
		}

		/// <summary>
		/// Saves the caller's state and marks the network MGMS_Disconnected, the state that
		/// Reconnect waits for.
		/// </summary>
		public void StateChange(Network net, NetworkState state)
		{
			state_ = state;
			net.state_ = NetworkState.MGMS_Disconnected;
		}
		/// <summary>
		/// Messages keep their order, and msgBytes is stored by reference; it is null for messages
		/// without a body.
		/// </summary>
		public void SaveMessage(SID sid, MID mid, byte[] msgBytes)
		{
			if(messages_ == null)
			{
				messages_ = new List<Message>();
			}
			messages_.Add(new Message(sid, mid, msgBytes));
		}
		/// <summary>
		/// Puts back the saved state, resets its own copy, and takes the current device IP as the
		/// new baseline.
		/// </summary>
		public void Reconnected(Network net)
		{
			net.state_ = state_;
			state_ = NetworkState.None;
			net.localAddr_ = UnityEngine.Network.player.ipAddress;
		}
		/// <summary>
		/// Sends straight through the socket, so the address check and keep-alive gate in
		/// Network.Send do not apply to queued messages.
		/// </summary>
		public void SendMessages(Network net)
		{
			if(messages_ == null)
			{
				return;
			}

			foreach(Message m in messages_)
			{
				net.sock_.Send(m.sid, m.mid, m.msgBytes);
			}

			messages_.Clear();
			messages_ = null;
		}
	};
}
