/*
 * Runs the in-game HUD. Start looks up the UI parts, creates the score, stops and bonus helpers
 * and the UITouch, and applies the tutorial and bought time. Cor_Start then shows the start
 * overlay, may run a tutorial, starts the game and launches three polling coroutines for the time
 * bar, background and star. Update keeps overlay markers over their 3D objects, routes Escape by
 * StopsMan_.state_, and counts down timeCurr_ only with no overlay, no pause and no fever. When
 * time runs out and ucTutorial is 1, CheckTimePlus decides between an Add10 offer and time over;
 * otherwise the clock refills to the maximum.
 */
using System.Collections;
using UnityEngine;

public class UIGame : UIBase
{
	/// <summary>
	/// The setter also refreshes the score label with thousands separators.
	/// </summary>
	public uint Score
	{
		get { return inGameScore_; }
		set
		{
			inGameScore_ = value;
			scoreText_.text = string.Format("{0:N0}", value);
		}
	}

	public GameManager gameMan_;
	public ScoreManager ScoreMan_;
	public StopsManager StopsMan_;
	public BonusManager BonusMan_;
	private UISlider timeBar_;
	private UILabel scoreText_;
	private UILabel coinText_;
	private Transform timeEffect_;
	private Transform hammerHead_;
	private GameObject resetSeesaw_;
	private Transform resetSeesawTrans_;
	private UISprite bombCount_;
	private GameObject quickDown_;
	private UITouch touch_;
	private Transform touchLeftTrans_;
	private Transform touchRightTrans_;
	public GameObject frogLeft_;
	public GameObject frogRight_;
	private UIItemTouch uiItemTouch1_;
	private UIItemTouch uiItemTouch2_;
	private GameObject combo_;
	private UILabel comboLabel_;
	private UILabel leftLabel_;
	private UILabel rightLabel_;
	public UILabel debug_;

	/// <summary>
	/// Seconds: timeCurr_ is what remains and timeMax_ a full bar; their ratio drives the bar, the
	/// blinking and the star thresholds.
	/// </summary>
	public float timeCurr_ = 90;
	public float timeMax_ = 90;
	public float timePlay_ = 1;

	// for pause menu showing
	private int saveLeft;
	private int saveRight;
	/// <summary>
	/// Null at first, so the first GetNextItemTouch returns uiItemTouch1_ and later calls
	/// alternate.
	/// </summary>
	private UIItemTouch nextItemTouch_;

	/// <summary>
	/// Allows the Add10 offer only on the first expiry.
	/// </summary>
	private bool first_ = true;
	
	/// <summary>
	/// Handle to the looping countdown sound; stays null until time first drops to 10 s.
	/// </summary>
	private AudioSource as10;

	private uint inGameScore_;

	public void btnClickSound()
	{ SoundMgr.Play(SoundMgr.Type.Chanel, "SND_EFT_BTN_CLICK"); }

	private void onOk_g_popup()
	{
		// YesNo 0 means unanswered; only the first click is recorded, as 1 for yes or -1 for no.
		if(UIPopupMgr.YesNo == 0)
		{
			btnClickSound();
			UIPopupMgr.YesNo = 1;
		}
	}

	private void onNo_g_popup()
	{
		if(UIPopupMgr.YesNo == 0)
		{
			btnClickSound();
			UIPopupMgr.YesNo = -1;
		}
	}

	private void onBack_g_popup()
	{
		onNo_g_popup();
	}

	private void Start()
	{
		SoundMgr.Play(SoundMgr.Type.BGM, "SND_BGM_MAINGAME");

		// UI Base Init
		if(!Init("UI/ui_game")) { return; }

		// NGUI Setting
		gameMan_ = GameObject.FindWithTag("GameController").GetComponent<GameManager>();
		timeBar_ = GetUIComponent<UISlider>("timeBar");
		timeEffect_ = GetGameObject("TimeStarEffect").transform;
		scoreText_ = GetUIComponent<UILabel>("scoreText");
		coinText_ = GetUIComponent<UILabel>("coinText");
		ScoreMan_ = new ScoreManager(this);
		StopsMan_ = new StopsManager(this, GetGameObject("stops"));
		BonusMan_ = new BonusManager(this, GetGameObject("bonus"));
		// The add10sec close and buy buttons reach onGiveUp and onTimeBuy by method name.
		Create_button(StopsMan_.stops_.Get("add10sec/close"), gameObject, "onGiveUp");
		Create_button(StopsMan_.stops_.Get("add10sec/btnTimeBuy"), gameObject, "onTimeBuy");
		resetSeesaw_ = GetGameObject("resetSeesaw");
		resetSeesawTrans_ = resetSeesaw_.transform;
		quickDown_ = GetGameObject("quickDown");
		// Widens the hit box of the quick-down button.
		quickDown_.GetComponent<BoxCollider>().size = new Vector3(100, 100, 0);

		GameObject temp = GetGameObject("touch");
		touch_ = temp.AddComponent<UITouch>();
		touch_.target_ = GameObject.Find("Object/Weights/Pick").transform;
		touch_.left_ = GameObject.Find("Stage/Seesaw/Obj_Ball_001_left").transform;
		touch_.right_ = GameObject.Find("Stage/Seesaw/Obj_Ball_001_right").transform;

		// combo
		combo_ = GetGameObject("combo");
		comboLabel_ = GetUIComponent<UILabel>(combo_, "comboLabel");

		temp = GetGameObject("touch_left");
		touchLeftTrans_ = temp.transform;
		frogLeft_ = temp.Get("frog");
		leftLabel_ = temp.Get<UILabel>("label");
		
		temp = GetGameObject("touch_right");
		touchRightTrans_ = temp.transform;
		frogRight_ = temp.Get("frog");
		rightLabel_ = temp.Get<UILabel>("label");
		
		temp = GetGameObject("item_touch_1");
		uiItemTouch1_ = temp.AddComponent<UIItemTouch>();
		
		temp = GetGameObject("item_touch_2");
		uiItemTouch2_ = temp.AddComponent<UIItemTouch>();

		// 튜토리얼 처리
		if(Database.userInfo.ucTutorial != 1)
		{
			// A user whose ucTutorial is not 1 gets the tutorial component and one extra bomb
			// hammer before the count is shown.
			gameObject.AddComponent<UIGameTutorial>();
			++Database.itemBuy.cntBombHammer_;
		}
		
		// 아이템 컨트롤
		SetBombCount(Database.itemBuy.cntBombHammer_);

		// 타임업
		if(Database.itemBuy.hasTimePlusBeforStart_)
		{
			// Bought and passive time are added to both current and maximum, so the bar still
			// starts full.
			timeCurr_ += 30; // 30초
			timeMax_ += 30; // 30초
		}

		// 패시브도 30초
		timeCurr_ += Database.userInfo.ucAddSec; // ex)30초
		timeMax_ += Database.userInfo.ucAddSec; // ex)30초
		
		StartCoroutine(Cor_Start());
	}

	private IEnumerator Cor_Start()
	{
		// Waits out the start overlay's 2 s stopTime before anything starts.
		yield return StartCoroutine(StopsMan_.Set(StopsManager.State.Start, 2, 2));
		
		// Online, any ucTutorial other than 1 runs the tutorial; offline only 2 does, and in both
		// cases Start has already added the component.
		if(Network.isNetwork)
		{
			if(Database.userInfo.ucTutorial != 1)
			{ GetComponent<UIGameTutorial>().StartTutorial(gameMan_, touch_); }
		} else
		{
			// 튜토리얼?
			if(Database.userInfo.ucTutorial == 2)
			{ GetComponent<UIGameTutorial>().StartTutorial(gameMan_, touch_); }
		}

		// 시작
		gameMan_.StartGame();

		StartCoroutine(TimeBarColor());
		StartCoroutine(TopBackColor());
		StartCoroutine(SetTimeStar());
	}

	public IEnumerator Cor_StartFeverMode()
	{
		yield return StartCoroutine(StopsMan_.Set(StopsManager.State.Fever, 1.6f, 1.2f));
	}

	public IEnumerator Cor_TimeOver()
	{
		// as10 is null unless the warning sound has started.
		if(as10) as10.Stop();

		SoundMgr.Play(SoundMgr.Type.Chanel, "SND_EFT_TIMEOVER");

		yield return StartCoroutine(StopsMan_.Set(StopsManager.State.TimeOver, 2, 2));

		// After the 2 s time-over overlay, the result is saved and the Result scene loads.
		gameMan_.SaveResult();
		
		SceneMgr.LoadLevel("Result");
	}

	public void StartFeverMode()
	{
		resetSeesaw_.GetComponent<UIButton>().isEnabled = false;
		quickDown_.GetComponent<UIButton>().isEnabled = false;
	}

	public void StopFeverMode()
	{
		// The reset button comes back only if bombs remain, while quick-down always does.
		if(Database.itemBuy.cntBombHammer_ > 0)
		{ resetSeesaw_.GetComponent<UIButton>().isEnabled = true; }
		quickDown_.GetComponent<UIButton>().isEnabled = true;
	}

	public void SetHammerHead(Transform hammerHead) { hammerHead_ = hammerHead; }
	public void SetWeight(int left, int right)
	{
		leftLabel_.text = left.ToString();
		rightLabel_.text = right.ToString();
	}

	public void HideWeight()
	{
		// The labels must hold integers here, so each HideWeight needs a ShowWeight before the
		// next one.
		saveLeft = int.Parse(leftLabel_.text);
		saveRight = int.Parse(rightLabel_.text);
		leftLabel_.text = string.Empty;
		rightLabel_.text = string.Empty;
	}

	public void ShowWeight()
	{
		leftLabel_.text = saveLeft.ToString();
		rightLabel_.text = saveRight.ToString();
	}

	public UIItemTouch GetNextItemTouch()
	{
		if(nextItemTouch_ == uiItemTouch1_)
		{ nextItemTouch_ = uiItemTouch2_; }
		else
		{ nextItemTouch_ = uiItemTouch1_; }

		return nextItemTouch_;
	}

	public void SetCombo(uint combo)
	{
		string c = combo.ToString();
		// The punch animation plays only when the shown number changes.
		if(c != comboLabel_.text)
		{
			comboLabel_.text = combo.ToString();
			iTween.PunchScale(combo_, Vector3.one, 0.5f);
		}
	}

	private void onPause()
	{
		// The weights are hidden before pausing; onContinue restores them.
		HideWeight();
		gameMan_.Pause();
		StartCoroutine(StopsMan_.Set(StopsManager.State.Pause, 0, 0));
	}

	private void onContinue()
	{
		ShowWeight();
		gameMan_.Pause();
	}

	private void onMain()
	{
		gameMan_.Pause();
		gameMan_.SaveResult();
		SceneMgr.LoadLevel("Result");
	}

	private IEnumerator onTimeBuy()
	{
		Database.USERInfo dbu = Database.userInfo;
		string AskMsg = string.Empty;
		// With ucAddSecFlag nonzero and under 5 cash, only a notice popup appears and no time is
		// added.
		if(dbu.ucAddSecFlag != 0 && dbu.Cash < 5)
		{
			AskMsg = string.Format(Table.GetText(1020003u, "별이 부족합니다."));
			yield return StartCoroutine(UIPopupMgr.SetYes(AskMsg));
			yield break;
		}

		// add 10처리
		Settings.SetBool(string.Format("{0}_{1}", dbu.ullGameID, "add10"), true); // add10
		Settings.Flush();

		timeCurr_ += 10;
		// Example: 0 s left of 90 becomes 10, so the bar reads about 0.111 and the effect moves to
		// about x 42.3, the bar value scaled by 381.
		timeBar_.value = timeCurr_/timeMax_;
		timeEffect_.localPosition = new Vector3(timeBar_.value * 381, 0, 0);
		// The Add10 overlay coroutine and its countdown both watch IsPaused, so they react to this
		// call.
		gameMan_.Pause();
	}
	
	private void onGiveUp()
	{
		gameMan_.Pause();
	}

	private void onQuickDown()
	{
		EffectManager.Inst.ShowTouch(gameMan_.GetPosIn3D(quickDown_.transform.position));
		bool t1 = uiItemTouch1_.IsTargetActive();
		bool t2 = uiItemTouch2_.IsTargetActive();
		// With both targets active, the one with the lower or equal Y gets QuickDown; with neither
		// active, nothing happens.
		if(t1 && t2)
		{
			float y1 = uiItemTouch1_.GetYPos();
			float y2 = uiItemTouch2_.GetYPos();
			if(y1 <= y2)
			{
				uiItemTouch1_.QuickDown();
			} else
			{
				uiItemTouch2_.QuickDown();
			}
		} else if(t1 && !t2)
		{
			uiItemTouch1_.QuickDown();
		} else if(!t1 && t2)
		{
			uiItemTouch2_.QuickDown();
		}
	}

	private void onResetSeesaw()
	{
		// 리셋 툴 Count 체크 -> 0이면 처리 안함
		Database.SHOPItemBuy sib = Database.itemBuy;
		// With no hammers left the button does nothing.
		if(sib.cntBombHammer_ == 0) { return; }

		// Count 감소
		--sib.cntBombHammer_;

		// 튜토리얼인 경우 튜토리얼 완료 기록(bomb=1)
		if(Database.userInfo.ucTutorial == 1)
		{
			ulong id = Database.userInfo.ullGameID;
			// This per-game counter grows on every hammer use while ucTutorial is 1, not just the
			// first.
			int cnt = Settings.GetInt(string.Format("{0}_{1}", id, "bomb"), 0);
			Settings.SetInt(string.Format("{0}_{1}", id, "bomb"), ++cnt);
			Settings.Flush();
		}

		// Bomb Count Set
		SetBombCount(sib.cntBombHammer_);

		// 터치 이펙트
		EffectManager.Inst.ShowTouch(gameMan_.GetPosIn3D(resetSeesawTrans_.position));

		// 게임 초기화
		gameMan_.TouchReset();
	}

	// Update is called once per frame
	private void Update()
	{
		if(!gameMan_) { return; }

		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape continues from pause and gives up during the Add10 offer; in any other state
			// it is ignored.
			switch(StopsMan_.state_)
			{
			case StopsManager.State.Pause:
				onContinue();
				return;
			case StopsManager.State.Add10:
				onGiveUp();
				return;
			default:
				// 게임 종료 처리가 없어서 중지처리
				break;
			}
		}

		// Markers follow their objects every frame, even while an overlay is up.
		resetSeesawTrans_.position = gameMan_.GetPosIn2D(hammerHead_.position);
		touchLeftTrans_.position = gameMan_.GetPosIn2D(touch_.left_.position);
		touchRightTrans_.position = gameMan_.GetPosIn2D(touch_.right_.position);

		// The timer is frozen during any overlay, pause or fever mode.
		if(StopsMan_.state_ != StopsManager.State.None) { return; }

		if(gameMan_.IsPaused()) { return; }
		if(gameMan_.FeverMode) { return; }

		timeCurr_ -= Time.deltaTime;
		timePlay_ += Time.deltaTime;
		if(timeCurr_ < 0)
		{
			timeCurr_ = 0;
			timeBar_.value = 0;
			timeEffect_.localPosition = new Vector3(timeBar_.value * 381, 0, 0);

			// 튜토리얼 처리
			if(Database.userInfo.ucTutorial == 1)
			{
				StartCoroutine(CheckTimePlus());
			} else
			{ timeCurr_ = timeMax_; }
		}
		timeBar_.value = timeCurr_/timeMax_;
		timeEffect_.localPosition = new Vector3(timeBar_.value * 381, 0, 0);
	}

	private IEnumerator TimeBarColor()
	{
		UISprite sprite = timeBar_.gameObject.Get<UISprite>("Foreground");

		int saveNum = 1;
		int num = 1;
		while(true)
		{
			if(gameMan_.IsPaused())
			{
				yield return new WaitForSeconds(0.1f);
				continue;
			}

			if(gameMan_.FeverMode)
			{
				yield return new WaitForSeconds(0.1f);
				continue;
			}

			// Above a third of the time, sprite 1 is checked every 0.1 s; below it, sprites 4 and
			// 3 alternate each second. Example: 29 of 90 gives 0.322, so it blinks.
			if(timeCurr_/timeMax_ > 0.33333334f)
			{
				num = 1;
				yield return new WaitForSeconds(0.1f);
			} else
			{
				num = (num == 4) ? 3 : 4;
				yield return new WaitForSeconds(1f);
			}

			// The sprite is rewritten only when the number changes.
			if(saveNum == num)
			{ continue; }

			saveNum = num;
			sprite.spriteName = ("Game_TimeBar_0" + num);
		}
	}

	private IEnumerator TopBackColor()
	{
		UISprite sprite = GetUIComponent<UISprite>("topBackground");
		
		bool saveRed = false;
		bool red = false;
		bool temp = false;
		while(true)
		{
			if(gameMan_.IsPaused())
			{
				yield return new WaitForSeconds(0.1f);
				continue;
			}
			
			if(gameMan_.FeverMode)
			{
				yield return new WaitForSeconds(0.1f);
				continue;
			}

			// Under ten seconds the warning sound starts once (temp) and BGM is muted until the
			// clock is above ten again; the background blinks every 0.3 s.
			if(timeCurr_ > 10f)
			{
				red = false;
				if(temp)
				{
					as10.Stop();
					SoundMgr.SetGlobal(SoundMgr.Type.BGM, "SND_BGM_MAINGAME");
					temp = false;
				}
				yield return new WaitForSeconds(0.1f);
			} else
			{
				if(!temp)
				{
					as10 = SoundMgr.Play(SoundMgr.Type.Effect, sprite.gameObject, "SND_EFT_54321");
					as10.loop = true;
					SoundMgr.SetGlobal(SoundMgr.Type.BGM, "SND_BGM_MAINGAME", 0f);
					temp = true;
				}

				red = !red;
				yield return new WaitForSeconds(0.3f);
			}

			if(saveRed == red)
			{ continue; }
			
			saveRed = red;
			sprite.spriteName = (red ? "Game_Play_Warning_BG" : "Game_Play_BG");
		}
	}

	private IEnumerator SetTimeStar()
	{
		GameObject timeStar = GetGameObject("TimeStar01");

		int saveNum = 1;
		int num = 1;
		while(true)
		{
			if(gameMan_.IsPaused())
			{
				yield return new WaitForSeconds(0.1f);
				continue;
			}

			if(gameMan_.FeverMode)
			{
				yield return new WaitForSeconds(0.1f);
				continue;
			}

			// Thresholds of 75, 50, 25 and 2.5 percent pick stars 1 to 5; for example 20 of 90
			// gives 0.222, which picks star 4.
			if(timeCurr_/timeMax_ > 0.75f)
			{
				num = 1;
				yield return new WaitForSeconds(0.1f);
			} else if(timeCurr_/timeMax_ > 0.5f)
			{
				num = 2;
				yield return new WaitForSeconds(0.1f);
			} else if(timeCurr_/timeMax_ > 0.25f)
			{
				num = 3;
				yield return new WaitForSeconds(0.1f);
			} else if(timeCurr_/timeMax_ > 0.025f)
			{
				num = 4;
				yield return new WaitForSeconds(0.1f);
			} else
			{
				num = 5;
				yield return new WaitForSeconds(0.1f);
			}

			if(saveNum != num)
			{
				// Hides the star for the previous number and shows the one for the new number.
				timeStar = GetGameObject("TimeStar0" + saveNum);
				timeStar.SetActive(false);
				timeStar = GetGameObject("TimeStar0" + num);
				timeStar.SetActive(true);
				saveNum = num;
			}
		}
	}

	private IEnumerator CheckTimePlus()
	{
		// With no network state, the game goes straight to time over.
		if(Network.Inst.State == NetworkState.None)
		{
			StartCoroutine(Cor_TimeOver());
			yield break;
		}

		// The first expiry offers Add10 with the same affordability rule as onTimeBuy; later
		// expiries go straight to time over.
		if(first_)
		{
			// 첫 번째 시 중단
			first_ = false;

			Database.USERInfo dbu = Database.userInfo;
			if(dbu.ucAddSecFlag != 0 && dbu.Cash < 5)
			{
				StartCoroutine(Cor_TimeOver());
			} else
			{
				gameMan_.Pause();
				StartCoroutine(StopsMan_.Set(StopsManager.State.Add10, 0, 0));
				yield break;
			}
			yield break;
		}
		StartCoroutine(Cor_TimeOver());
	}

	public void SetBombCount(int count)
	{
		// The sprite is looked up on first use. Counts of 3 or more show the 3 sprite, and 0 or
		// less hides it.
		if(!bombCount_) { bombCount_ = GetUIComponent<UISprite>(resetSeesaw_, "bombCount"); }
		if(bombCount_)
		{
			if(count >= 3)
			{ bombCount_.spriteName = "Game_IMG_ResetCount_3"; }
			else if(count == 2)
			{ bombCount_.spriteName = "Game_IMG_ResetCount_2"; }
			else if(count == 1)
			{ bombCount_.spriteName = "Game_IMG_ResetCount_1"; }
			else
			{ bombCount_.gameObject.SetActive(false); }
		}
		if(count == 0)
		{
			// The button is disabled only at exactly 0.
			resetSeesaw_.GetComponent<UIButton>().isEnabled = false;
		}
	}

	public void SetGold(uint gold)
	{
		// The label is looked up on first use if it is missing.
		if(!coinText_) { coinText_ = GetUIComponent<UILabel>("coinText"); }
		if(coinText_)
		{
			coinText_.text = string.Format("{0:N0}", gold);
		}
	}
}
