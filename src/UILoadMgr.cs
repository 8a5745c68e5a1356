/*
 * Drives the loading scene as a small state machine of coroutines, from logos and title animation
 * through terms, login, connection and initial data loading to the Lobby scene. Cor_Loop
 * repeatedly runs whatever coroutine is in delState_; states, button handlers, SDK callbacks and
 * network receive handlers all steer the flow by assigning delState_, and while it is null the
 * loop just polls. Network replies reach this class through handlers registered with
 * Network.Inst.AddDelegate before each send. Shared flags such as bNext_, kakaoFriendsResponsed_
 * and BuddyListUpdateState_ let the waiting coroutines see when asynchronous callbacks have
 * finished.
 */
using UnityEngine;
using System.Collections;
using System.Timers;
using System.Collections.Generic;

public partial class UILoadMgr : UIMgrBase
{
	delegate IEnumerator StateDelegator();
	/// <summary>
	/// delState_ is the next state for Cor_Loop to run, delStateLoop_ remembers the one it last
	/// started, and delStateBack_ is where a failed connect returns to.
	/// </summary>
	StateDelegator delState_, delStateLoop_, delStateBack_;

	GameObject uiRoot_;
	GameObject uiLoadXML_;
	GameObject uiLoad_, uiLogo_, uiLogoKakao_, popupAnnounce_;
	GameObject uiTnC_, uiLogin_, uiLoginKakao_;
	
	/// <summary>
	/// bWait_ lets taps on the title count, and bNext_ is set by such a tap to end the blinking
	/// prompt and the loading state that waits on it.
	/// </summary>
	bool bWait_;
	bool bNext_;

	/// <summary>
	/// Set by both the success and the error friends callback, so the wait in Cor_Loading_Network
	/// ends either way.
	/// </summary>
	bool kakaoFriendsResponsed_ = false;

	void RecvGDMSDuplicateCheckRES(byte[] buf)
	{
		Network.Inst.RecvGDMSDuplicateCheckRES();

		string msg = Table.GetText(1000012, "사용 가능한 아이디");
		StartCoroutine(UIPopupMgr.SetMsg(msg, 2.0f));
	}

	void RecvGDMSDuplicateCheckRES(ushort result)
	{
		Network.Inst.RecvGDMSDuplicateCheckRES();

		string msg = Table.GetText(1000013, "중복 아이디");
		StartCoroutine(UIPopupMgr.SetMsg(msg, 2.0f));
	}

	/// <summary>
	/// This overload receives the raw reply buffer, while the ushort overload receives a result
	/// code; both are registered together for GDMS_CONNECT_RES.
	/// </summary>
	void RecvGDMSConnectRES(byte[] buf)
	{
		Network.Inst.RecvGDMSConnectRES(buf);
		// The connect success only switches state; Cor_Loading_Network does the loading.
		delState_ = Cor_Loading_Network;
	}

	void RecvGDMSConnectRES(ushort result)
	{
		StartCoroutine(Cor_RecvGDMSConnectRES(result));
	}

	/// <summary>
	/// Shows the error text and waits for the player to acknowledge it before acting. If the
	/// server's result code is 1024, the SDK registration is removed first; a failed removal shows
	/// its own error and ends here without changing state, so the flow stays idle.
	/// </summary>
	IEnumerator Cor_RecvGDMSConnectRES(ushort result)
	{
		Network.Inst.RecvGDMSConnectRES(result);

		string msg = Table.GetErr(result);
		yield return StartCoroutine(UIPopupMgr.SetYes(msg));
	
		if (result == 1024)
		{
			int ret = 0;
			string status = string.Empty;
			string message = string.Empty;
		
			KakaoNativeExtension.Instance.Unregister(
				() => ret = 1,
				(s, m) => {ret = -1; status = s; message = m;}
			);
			// The SDK reports back through callbacks, so ret is polled every 0.1 s until one of
			// them sets it to 1 or -1.
			while (ret == 0)
				yield return new WaitForSeconds(0.1f);
			
			if (ret == -1)
			{
				msg = Table.GetKakaoErrorString(status, message);
				yield return StartCoroutine(UIPopupMgr.SetYes(msg));
				yield break;
			}

			MobileManager.Instance.KakaoAuthorized = false;
		}

		// Sends the flow back to the state set when the connect was made, which is the terms
		// screen.
		delState_ = delStateBack_;
	}

	void SendMSNGBuddyAddREQ(List<MSNGBuddyAddREQ.User> addList)
	{
		MSNGBuddyAddREQ req = new MSNGBuddyAddREQ();
		req.uiCount = (uint) addList.Count;
		req.uiReserved = 0;

		int offset;
		int userSize = RawSerializer.SizeOf<MSNGBuddyAddREQ.User>();
		// ToBytes is given the extra byte count for all user records and returns, in offset, where
		// they begin. For 3 users of size 8, 24 bytes are reserved and the records go to offset,
		// offset+8 and offset+16.
		byte[] buf = RawSerializer.ToBytes<MSNGBuddyAddREQ>(req, userSize * addList.Count, out offset);
		foreach (MSNGBuddyAddREQ.User user in addList)
		{
			RawSerializer.Copy(user, buf, offset);
			offset += userSize;
		}
		
		// The reply handler is registered before sending so the reply cannot arrive unhandled; it
		// removes itself on receipt.
		Network.Inst.AddDelegate(SID.MSNG, MID.MSNG_BUDDY_ADD_RES, RecvMSNGBuddyAddRES);

		foreach (MSNGBuddyAddREQ.User args in addList)
		{
			Dbg.Log("Req_MSNGBuddyAdd: " + args.ullLoginID);
		}
		Network.Inst.Send(SID.MSNG, MID.MSNG_BUDDY_ADD_REQ, buf);
	}

	void RecvMSNGBuddyAddRES(byte[] buf)
	{
		Network.Inst.RemoveDelegate(SID.MSNG, MID.MSNG_BUDDY_ADD_RES);

		// Sets only the add bit; Cor_Loading_Network waits until both the add and delete bits are
		// set.
		BuddyListUpdateState_ |= BuddyListAddDone_;
	}
	
	void SendMSNGBuddyDeleteREQ(List<MSNGBuddyDeleteREQ.User> delList)
	{
		MSNGBuddyDeleteREQ req = new MSNGBuddyDeleteREQ();
		req.uiCount = (uint) delList.Count;
		req.uiReserved = 0;
		
		int offset;
		int userSize = RawSerializer.SizeOf<MSNGBuddyDeleteREQ.User>();
		byte[] buf = RawSerializer.ToBytes<MSNGBuddyDeleteREQ>(req, userSize * delList.Count, out offset);
		foreach (MSNGBuddyDeleteREQ.User user in delList)
		{
			RawSerializer.Copy(user, buf, offset);
			offset += userSize;
		}
		
		Network.Inst.AddDelegate(SID.MSNG, MID.MSNG_BUDDY_DELETE_RES, RecvMSNGBuddyDeleteRES);

		foreach (MSNGBuddyDeleteREQ.User args in delList)
		{
			Dbg.Log("Req_MSNGBuddyDelete: " + args.ullGameID);
		}
		Network.Inst.Send(SID.MSNG, MID.MSNG_BUDDY_DELETE_REQ, buf);
	}
	
	void RecvMSNGBuddyDeleteRES(byte[] buf)
	{
		Network.Inst.RemoveDelegate(SID.MSNG, MID.MSNG_BUDDY_DELETE_RES);
		
		BuddyListUpdateState_ |= BuddyListDeleteDone_;
	}

	/// <summary>
	/// Waits before repositioning, so the grid is laid out after its children have been changed.
	/// </summary>
	IEnumerator UI_Reposition(GameObject go, float delay = 0)
	{
		yield return new WaitForSeconds(delay);
		go.Get<UIGrid>().Reposition();
	}

	/// <summary>
	/// Runs the cover fade to 1 and back around a 2 s hold, then hides the logo panel; the total is
	/// about 3 s.
	/// </summary>
	IEnumerator Tween_Kakao_Logo_InOut()
	{
		uiLogoKakao_.SetActive(true);
		float tweenTime = 0.5f;
		TweenAlpha tween = TweenAlpha.Begin(uiLogo_.Get("cover"), tweenTime, 1.0f);
		yield return new WaitForSeconds(tweenTime);
		yield return new WaitForSeconds(2.0f);
		tween.Toggle();
		yield return new WaitForSeconds(tweenTime);
		uiLogoKakao_.SetActive(false);
	}

	IEnumerator Tween_Logo_InOut()
	{
		float tweenTime = 0.5f;
		// Fades the cover to 0 to reveal the logo, restarts the sprite animation half a second
		// later, then fades back and hides the logo.
		TweenAlpha tween = TweenAlpha.Begin(uiLogo_.Get("cover"), tweenTime, 0);
		yield return new WaitForSeconds(tweenTime);
		yield return new WaitForSeconds(0.5f);
		uiLogo_.Get<UISpriteAnimation2>("scale/ani").ResetIndex();
		yield return new WaitForSeconds(1.5f);
		tween.Toggle();
		yield return new WaitForSeconds(tweenTime);
		uiLogo_.SetActive(false);
	}

	IEnumerator Tween_TermsandConditions_In()
	{
		uiTnC_.SetActive(true);
		// The button tween runs alongside the panel slide, and this coroutine finishes when the
		// slide does.
		StartCoroutine(Tween_Btn_In(uiTnC_.Get("pos/background/btnTnC")));
		yield return StartCoroutine(Tween_In_Right(uiTnC_));
	}

	IEnumerator Tween_TermsandConditions_Out()
	{
		yield return StartCoroutine(Tween_Out_Left(uiTnC_));
		uiTnC_.SetActive(false);
	}

	IEnumerator Tween_Login_In()
	{
		uiLogin_.SetActive(true);
		StartCoroutine(Tween_Btn_In(uiLogin_.Get("btnLogin")));
		yield return StartCoroutine(Tween_In_Right(uiLogin_));
	}

	IEnumerator Tween_Login_Out()
	{
		yield return StartCoroutine(Tween_Out_Left(uiLogin_));
		uiLogin_.SetActive(false);
	}

	IEnumerator Tween_Loading_InOut()
	{
		float tweenTime = 0.3f;
		float delayTime = 0.4f;
		// Blinks the touch prompt, one white tween and its reverse per pass (1.0 s), until a tap
		// sets bNext_.
		while (!bNext_)
		{
			TweenColor tween = TweenColor.Begin(uiLoad_.Get("touch"), tweenTime, Color.white);
			yield return new WaitForSeconds(tweenTime + delayTime);
			tween.Toggle();
			yield return new WaitForSeconds(tweenTime);
		}
	}

	void Awake()
	{
		// Keeps the screen awake during loading and raises the frame cap before anything else
		// runs.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		Application.targetFrameRate = 100;

		MobileManager.Instance.Init();
		
		uiRoot_ = gameObject.Get("UI Root (2D)");
	}


	void Start()
	{
		// The 3D camera is fitted with the width fixed and the 2D camera with the height fixed;
		// the prompt is then started by setting the first state and launching the loop.
		Camera cameraP = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		Camera cameraO = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
		Util.AdjustCamera3D(cameraP, 0.6f, 2.8f);	// PERSPECTIVE 3D 카메라 - 좌우 고정, 위아래 유동 고정
		Util.AdjustCamera2D(cameraO, 0.6f);	// ORTHOGRAPHIC 2D 카메라 - 좌우 유동, 위아래 고정

		MobileManager.Instance.RequestCountryIso(RecvCountryIso);

		delState_ = Cor_Init;
		StartCoroutine(Cor_Loop());
	}

	/// <summary>
	/// Only fills the nation when none is stored yet (code 0). The first table row whose ALPHA2 or
	/// FLAG equals the reported ISO wins, and the code is also persisted.
	/// </summary>
	void RecvCountryIso(string countryIso)
	{
		Database.USERInfo userInfo = Database.userInfo;
		if (userInfo.usNationCode != 0)
			return;

		foreach (NationInfo node in Table.GetNationInfo())
		{
			if (node.ALPHA2 == countryIso || node.FLAG == countryIso)
			{
				userInfo.usNationCode = node.CODE;

				Settings.SetInt("Log_Nation", node.CODE);
				Settings.Flush();
				break;
			}
		}
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			btnCancelSound();

			// Popup 열린게 있으면 Close!!
			if (!UIPopupMgr.CloseOpened())
			{
				// Only the terms panel and the SDK login panel offer exit on Escape; other screens
				// ignore it.
				if (uiTnC_ && uiTnC_.activeSelf ||
					uiLoginKakao_ && uiLoginKakao_.activeSelf)
				{
					StartCoroutine(IsExitApplication());
				}
			}

			return;
		}
	}
	
	/// <summary>
	/// After a state finishes, delState_ is cleared only if it still holds that same state, so a
	/// state that assigns a different next state chains straight into it. Example: Cor_Init ends
	/// after Cor_StateCheck sets Cor_TermsandConditions_Init, so the terms state starts with no
	/// pause. When delState_ is null, the loop polls every 0.1 s for callbacks to set one.
	/// </summary>
	IEnumerator Cor_Loop()
	{
		while (true)
		{
			if (delState_ != null)
			{
				delStateLoop_ = delState_;
				yield return StartCoroutine(delState_());
			}

			if (delStateLoop_ == delState_)
				delState_ = null;

			if (delState_ == null)
				yield return new WaitForSeconds(0.1f);
		}
	}

	IEnumerator Cor_Init()
	{
		// LoadInit must run first, because the logo tweens below use the objects it looks up.
		LoadInit();

		MobileManager.Instance.kakaoAuthorizedCallback_ = kakaoAuthorized;

		yield return StartCoroutine(Tween_Kakao_Logo_InOut());
		yield return StartCoroutine(Tween_Logo_InOut());

		SoundMgr.Play(SoundMgr.Type.Sfx, "SND_BGM_LOGIN_TITLE");

		// pet ani 출력
		GameObject pet = Instantiate(Resources.Load("Monster/Title_Ani")) as GameObject;

		GameObject anim = uiLoad_.Get("SeeSawPop");
		anim.SetActive(true);
		// Waits for the longer of the two title clips before checking the login state.
		float waitTime = anim.Get<Animation>().clip.length;

		anim = uiLoad_.Get("Title");
		anim.SetActive(true);
		if (waitTime < anim.Get<Animation>().clip.length)
			waitTime = anim.Get<Animation>().clip.length;

		yield return new WaitForSeconds(waitTime);

		yield return StartCoroutine(Cor_StateCheck());
	}

	void LoadInit()
	{
		string uiLoadXML = "ui_load";
		gameObject.Add<UIBaseEx>().Init(uiLoadXML, null);
		uiLoadXML_ = uiRoot_.Get(uiLoadXML);
		uiLoad_ = uiLoadXML_.Get("center/load");
		uiLogo_ = uiLoadXML_.Get("center/logo");
		uiLogoKakao_ = uiLoadXML_.Get("center/logo_kakao");

		var popup = uiLoadXML_.Get("center/popup");
		popupAnnounce_ = popup.Get("popupAnnounce");
		Create_button(popupAnnounce_.Get("frame/btnBack"), gameObject, "onBack_g_popup");
		Create_button(popupAnnounce_.Get("frame/btnDetail"), gameObject, "onAnnounceDetail");

		popupAnnounce_.Get<UIButtonMessage>("image/Texture").target = gameObject;
		popupAnnounce_.Get<UIButtonMessage>("image/Texture").functionName = "onAnnounceDetail";
		
		var check = popupAnnounce_.Get<UIToggle>("frame/btnCheck");
		check.onChange.Add(new EventDelegate(onAnnounceToggle));
	}

	void onAnnounceToggle()
	{
		var check = popupAnnounce_.Get<UIToggle>("frame/btnCheck");
		Settings.SetBool("doNotShowToday", check.value);
		Settings.SetInt("doNotShowTodayTime", Util.GetTimeT());
		Settings.Flush();
	}

	void onAnnounceDetail()
	{
		btnClickSound();
		Application.OpenURL(Table.GetText(4000000));	// 토요타워 홈페이지
	}

	IEnumerator Cor_StateCheck()
	{
		// With a stored SDK user id and access token, it connects at once and leaves delState_
		// null until the connect reply chooses the next state; otherwise the terms screen comes
		// first.
		if (Network.isNetwork)
		{
			Database.USERInfo dbu = Database.userInfo;
			dbu.LoginID = KakaoLocalUser.Instance.userId;
			dbu.LoginPW = KakaoNativeExtension.getAccessToken();

			if (dbu.LoginID != null && dbu.LoginPW != null && dbu.LoginID.Length > 0 && dbu.LoginPW.Length > 0)
			{
				Network.Inst.AddDelegate(SID.GDMS, MID.GDMS_CONNECT_RES, RecvGDMSConnectRES, RecvGDMSConnectRES);
				Network.Inst.Connect(Network.IP, dbu.LoginID, dbu.LoginPW);
				delState_ = null;
				delStateBack_ = Cor_TermsandConditions_Init;
			}
			else
			{
				delState_ = Cor_TermsandConditions_Init;
			}
		}
		else
		{
			delState_ = Cor_Loading_OffLine;
		}
		yield break;
	}

	IEnumerator Cor_TermsandConditions_Init()
	{
		uiTnC_ = uiLoad_.Get("TnC");
		Create_button(uiTnC_.Get("pos/background/btnTnC"), gameObject, "onTnCOk");
		yield return StartCoroutine(Cor_TermsandConditions_Set());
	}

	IEnumerator Cor_TermsandConditions_Set()
	{
		yield return StartCoroutine(Tween_TermsandConditions_In());
		delState_ = null;
	}

	IEnumerator Cor_Login_Kakao_Init()
	{
		// Only shows the login panel; the state then ends and the flow resumes from the SDK login
		// callbacks, which end in kakaoLocalUserComplete.
		uiLoginKakao_ = uiLoad_.Get("login_kakao");

		uiLoginKakao_.SetActive(true);
		yield break;
	}

	IEnumerator Cor_Login_Init()
	{
		uiLogin_ = uiLoad_.Get("login");

		yield return StartCoroutine(Cor_Login_Set());
	}

	IEnumerator Cor_Login_Set()
	{
		yield return StartCoroutine(Tween_Login_In());
		delState_ = null;
	}

	/// <summary>
	/// Also reached from onOffline after isNetwork is cleared, which is how offline mode ends up in
	/// Cor_Loading_OffLine.
	/// </summary>
	IEnumerator Cor_Login_Connect()
	{
		if (Network.isNetwork)
		{
			Database.USERInfo dbu = Database.userInfo;
			Network.Inst.AddDelegate(SID.GDMS, MID.GDMS_CONNECT_RES, RecvGDMSConnectRES, RecvGDMSConnectRES);
			Network.Inst.Connect(Network.IP, dbu.LoginID, dbu.LoginPW);
			delState_ = null;
			delStateBack_ = Cor_TermsandConditions_Init;
		}
		else
		{
			delState_ = Cor_Loading_OffLine;
		}
		yield break;
	}

	IEnumerator Cor_Loading_OffLine()
	{
		UILabel label = uiLoad_.Get<UILabel>("text");
		label.text = "Touch Please!!\n(OffLine Mode)";

		bWait_ = true;
		bNext_ = false;

		StartCoroutine(Tween_Loading_InOut());

		while (!bNext_)
			yield return new WaitForSeconds(0.5f);

		delState_ = null;
		SceneMgr.LoadLevel("Lobby");
	}

	/// <summary>
	/// Waits for user info, requests the first pages of messages, buddies, challenges and items
	/// plus the announcement and attendance, then waits until buddies, messages and items have
	/// arrived.
	/// </summary>
	IEnumerator Cor_Loading_Network()
	{
		var wait = new WaitForSeconds(0.1f);

		// 유저 정보
		while (Network.Inst.State != NetworkState.USER_Info_Received)
			yield return wait;

		Network.Inst.SendMSNGMessageListREQ_First();
		Network.Inst.SendMSNGBuddyListREQ_First();
		Network.Inst.SendMSNGChallengeListREQ_First();
		Network.Inst.SendUSERItemListREQ_First();
		Network.Inst.SendMSNGAnnounceREQ();
		Network.Inst.SendSHOPWeeklyAttendREQ();

		while (!Database.buddyList.isSet || !Database.messageList.isSet || !Database.itemList.isSet)
			yield return wait;

		// 카카오 친구 목록과 서버 친구 목록을 맞춘다
		kakaoFriendsResponsed_ = false;
		KakaoNativeExtension.Instance.Friends(kakaoFriendsComplete, kakaoFriendsError);
		while (!kakaoFriendsResponsed_)
			yield return wait;

		// When sync requests were sent, it waits for both replies, then clears isSet and fetches
		// the buddy list again so the local list reflects the server.
		if (UpdateBuddyList())
		{
			while (BuddyListUpdateState_ != BuddyListUpdateDone_)
				yield return wait;

			Database.buddyList.isSet = false;
			Network.Inst.SendMSNGBuddyListREQ();
			while (!Database.buddyList.isSet)
				yield return wait;
		}

		// 끊겼던 결제 검증
		Network.Inst.CheckAndSendBillingVerifyREQ();

		// 전체 순위 (프로필 이미지 준비가 이 목록을 읽는다)
		yield return StartCoroutine(Database.Inst.ProcessRankList());
		Database.Inst.PrepareProfileImage();
		yield return StartCoroutine(Database.Inst.ProcessKakaoFlag());

		// 공지 - "오늘 하루 보지 않기"를 체크한 날에는 보이지 않는다
		while (!Database.announceList.isSet)
			yield return wait;
		// Both times are divided by 86400 and the quotients compared, so the check holds only
		// within the same bucket: 172800 and 259199 both give 2, 259200 gives 3.
		bool today = Settings.GetBool("doNotShowToday") && Settings.GetInt("doNotShowTodayTime") / 86400 == Util.GetTimeT() / 86400;
		if (Database.announceList.count > 0 && !today)
		{
			Texture2D tex;
			// The texture is looked up by the first announcement's URL; if it is not cached, the
			// popup keeps whatever texture it already had.
			if (Database.announceList.dicTex.TryGetValue(Database.announceList.list[0].szURL, out tex))
				popupAnnounce_.Get<UITexture>("image/Texture").mainTexture = tex;
			yield return StartCoroutine(UIPopupMgr.ShowPopup(popupAnnounce_));
		}

		bWait_ = true;
		bNext_ = false;

		StartCoroutine(Tween_Loading_InOut());

		while (!bNext_)
			yield return new WaitForSeconds(0.5f);

		delState_ = null;
		SceneMgr.LoadLevel("Lobby");
	}

	void onTitlePick()
	{
		// Taps before the prompt is up are ignored.
		if (!bWait_)
			return;

		btnClickSound();
		bNext_ = true;
	}

	IEnumerator onTnCOk()
	{
		// Play Button Sound
		btnClickSound();
		yield return StartCoroutine(Tween_TermsandConditions_Out());
		// Hands control to the SDK login panel only after the terms panel has slid out.
		delState_ = Cor_Login_Kakao_Init;
	}

	IEnumerator onLoginOk()
	{
		// Play Button Sound
		btnClickSound();

		Database.USERInfo dbu = Database.userInfo;
		dbu.LoginID = uiLogin_.Get<UIInput>("ID").value;
		dbu.LoginPW = uiLogin_.Get<UIInput>("PW").value;

		string failMsg = string.Empty;
		// An empty ID is reported first and an empty password only after; either one leaves the
		// state unchanged.
		if (dbu.LoginID == string.Empty)
		{
			failMsg = Table.GetText(1000006, "아이디를 입력하세요.");
			yield return StartCoroutine(UIPopupMgr.SetMsg(failMsg, 2.0f));
			yield break;
		}
		else if (dbu.LoginPW == string.Empty)
		{
			failMsg = Table.GetText(1000007, "비밀번호를 입력하세요.");
			yield return StartCoroutine(UIPopupMgr.SetMsg(failMsg, 2.0f));
			yield break;
		}

		delState_ = Cor_Login_Connect;
	}


	IEnumerator onOffline()
	{
		// Play Button Sound
		btnClickSound();

		// 주의 문구 후 오프라인으로 진행 될 수 있도록
		// 예 아니요
		int yesNo = 0;
		string AskMsg = string.Empty;

		AskMsg = Table.GetText(1000009, "오프라인 모드에서는 랭킹, 점수 기록, 아이템 없이 기본 게임 플레이만 가능합니다.\n\n오프라인 모드로 플레이 하시겠습니까?");
		// Each of the three prompts must return 1; any other answer stops here and leaves the flow
		// where it was.
		yield return StartCoroutine(UIPopupMgr.SetYesNo(AskMsg, (int r)=>{yesNo = r;}, false));
		if (yesNo != 1)
			yield break;
		AskMsg = Table.GetText(1000010, "정말로 오프라인 모드로 하시겠습니까?");
		yield return StartCoroutine(UIPopupMgr.SetYesNo(AskMsg, (int r)=>{yesNo = r;}, false));
		if (yesNo != 1)
			yield break;

		// 온라인 모드로 진행할 수 있도록 한번 더
		AskMsg = Table.GetText(1000011, "오프라인 모드로 진행합니다.");
		yield return StartCoroutine(UIPopupMgr.SetYesNo(AskMsg, (int r)=>{yesNo = r;}, false));
		if (yesNo != 1)
			yield break;


		Network.isNetwork = false;
		delState_ = Cor_Login_Connect;
	}

	void OnKakaoLogin()
	{
		MobileManager.Instance.kakaoTokenCallback_ = kakaoTokenSaved;
		KakaoNativeExtension.Instance.Login(kakaoLoginComplete, kakaoLoginFail);
	}

	/// <summary>
	/// Registered in Cor_Init. Authorized users go straight to fetching local user data; otherwise
	/// the login panel is shown if it already exists.
	/// </summary>
	void kakaoAuthorized(bool authorized)
	{
		if (authorized)
		{
			KakaoNativeExtension.Instance.LocalUser(kakaoLocalUserComplete, kakaoError);
		}
		else if (uiLoginKakao_)
		{
			uiLoginKakao_.SetActive(true);
		}
	}

	void kakaoTokenSaved()
	{
		if (KakaoNativeExtension.hasValidTokenCache())
		{
			KakaoNativeExtension.Instance.LocalUser(kakaoLocalUserComplete, kakaoError);
		}
		else if (uiLoginKakao_)
		{
			uiLoginKakao_.SetActive(true);
		}
	}

	void kakaoLoginComplete()
	{
		if (uiLoginKakao_)
			uiLoginKakao_.SetActive(false);
	}

	void kakaoLoginFail(string status, string message)
	{
		kakaoError(status, message);
	}

	/// <summary>
	/// Copies the SDK user id and access token into the login fields that Cor_Login_Connect sends.
	/// </summary>
	void kakaoLocalUserComplete()
	{
		var localUser = KakaoLocalUser.Instance;
		var dbUser = Database.userInfo;

		dbUser.LoginID = localUser.userId;
		dbUser.LoginPW = KakaoNativeExtension.getAccessToken();

		delState_ = Cor_Login_Connect;
	}

	void kakaoFriendsComplete()
	{
		kakaoFriendsResponsed_ = true;
	}

	void kakaoFriendsError(string status, string message)
	{
		kakaoFriendsResponsed_ = true;
		kakaoError(status, message);
	}

	void kakaoError(string status, string message)
	{
		string msg = Table.GetKakaoErrorString(status, message);
		StartCoroutine(UIPopupMgr.SetYes(msg));
	}

	/// <summary>
	/// Bit flags: add done is 1, delete done is 2, and both together equal 3.
	/// </summary>
	const int BuddyListAddDone_ = 1;
	const int BuddyListDeleteDone_ = 2;
	const int BuddyListUpdateDone_ = 3;
	int BuddyListUpdateState_ = 0;

	/// <summary>
	/// Returns true when at least one add or delete request was sent and a reply is still awaited.
	/// Each side whose list is empty sets its bit at once; for example, no adds and two deletes
	/// leave the state at 1 until the delete reply sets it to 3.
	/// </summary>
	bool UpdateBuddyList()
	{
		BuddyListUpdateState_ = 0;

		// 로그인 유저가 카카오 계정일 경우
		if (KakaoLocalUser.Instance.hashedTalkUserId.Length > 0)
		{
			// 카카오 친구 중 토요타워 유저가 아닌 사람을 서버에 추가요청
			List<MSNGBuddyAddREQ.User> addList = new List<MSNGBuddyAddREQ.User>();
			foreach (KakaoFriends.Friend node in KakaoFriends.Instance.appFriends)
			{
				ulong id = ulong.Parse(node.userid);
				if (!Database.buddyList.IsExistByLID(id))
				{
					MSNGBuddyAddREQ.User req = new MSNGBuddyAddREQ.User();
					req.ullLoginID = id;
					addList.Add(req);
				}
			}

			if (addList.Count > 0)
				SendMSNGBuddyAddREQ(addList);
			else BuddyListUpdateState_ |= BuddyListAddDone_;

			// 서버에 저장된 친구목록 중 토요타워 친구가 아닌 사람을 서버에 삭제요청
			ulong myID = ulong.Parse(KakaoLocalUser.Instance.userId);
			List<MSNGBuddyDeleteREQ.User> delList = new List<MSNGBuddyDeleteREQ.User>();
			foreach (Database.Buddy node in Database.buddyList.list)
			{
				// 나는 삭제 대상이 아님
				if (node.ullLoginID == myID)
					continue;

				if (KakaoFriends.Instance.IsExist(node.ullLoginID.ToString()))
					continue;

				MSNGBuddyDeleteREQ.User req = new MSNGBuddyDeleteREQ.User();
				req.ullGameID = node.ullFriendGID;
				delList.Add(req);
			}

			if (delList.Count > 0)
				SendMSNGBuddyDeleteREQ(delList);
			else BuddyListUpdateState_ |= BuddyListDeleteDone_;
		}
		// 로그인 유저가 카카오 계정이 아닐 경우
		else
		{
			// Assigned rather than OR-ed because accounts that are not SDK accounts never send
			// adds.
			BuddyListUpdateState_ = BuddyListAddDone_;

			// 서버에 저장된 친구목록을 모두 삭제요청
			List<MSNGBuddyDeleteREQ.User> delList = new List<MSNGBuddyDeleteREQ.User>();
			foreach (Database.Buddy node in Database.buddyList.list)
			{
				// 나는 삭제 대상이 아님
				if (node.ullFriendGID == Network.Inst.GameID)
					continue;

				MSNGBuddyDeleteREQ.User req = new MSNGBuddyDeleteREQ.User();
				req.ullGameID = node.ullFriendGID;
				delList.Add(req);
			}

			if (delList.Count > 0)
				SendMSNGBuddyDeleteREQ(delList);
			else BuddyListUpdateState_ |= BuddyListDeleteDone_;

			// 다음번 로그인을 대비하여 카카오 친구 정보도 초기화
			KakaoFriends.Instance.clear();

			// flag도 삭제해준다
			Database.userInfo.ucImgFlag = 0;
			Network.Inst.SendUSERFlagChangeREQ((byte)UserFlag.Image, 0, null, null);
		}

		// False means both bits were set without sending anything, so the caller skips waiting and
		// refetching.
		return BuddyListUpdateState_ != BuddyListUpdateDone_;
	}

	void onOk_g_popup()
	{
		// YesNo of 0 means unanswered, so only the first press of either button counts.
		if (UIPopupMgr.YesNo == 0)
		{
			btnClickSound();
			UIPopupMgr.YesNo = 1;
		}
	}
	
	void onNo_g_popup()
	{
		if (UIPopupMgr.YesNo == 0)
		{
			btnClickSound();
			UIPopupMgr.YesNo = -1;
		}
	}
	
	void onBack_g_popup()
	{
		// The announcement popup's back button is routed here, so closing it counts as a No
		// answer.
		onNo_g_popup();
	}
}
