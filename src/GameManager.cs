/*
 * Runs one play session of a two-sided seesaw game. It waits on SceneMgr's isDestroyDone flag,
 * wires up the UI, item, weight, effect and background components, then tallies items and weights
 * dropped on each side. Every drop updates per-round counters and calls Rotate. Rotate either
 * tilts the seesaw from the weight difference or, on an exact balance, scores the round, advances
 * the combo and resets the counters. Combos listed in feverInfo_ queue a one-time timed fever that
 * Update starts and stops through flags. A side reaching five items breaks the combo and hammers
 * the seesaw clear.
 */
#region

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#endregion

public class GameManager : MonoBehaviour
{
	public Camera cam3D_;
	public Camera cam2D_;
	public Transform root_;
	public Transform hammer_;
	public UIGame UIGame_;
	public ItemManager itemMan_;
	public WeightManager weightMan_;

	/// <summary>
	/// 480 / 800 gives DEFAULT_RATIO 0.6, which Start passes to the camera adjustment calls.
	/// </summary>
	[HideInInspector]
	public const float DEFAULT_WIDTH = 480;

	[HideInInspector]
	public const float DEFAULT_HEIGHT = 800;

	[HideInInspector]
	public const float DEFAULT_ORTHO_SIZE = 2.8f;

	[HideInInspector]
	public const float DEFAULT_RATIO = 0.6f;

	//////////////////////////////////////////////////////////////////
	// Game 차원 저장 용.
	private BGMgr bgMan_;
	private bool pause_;
	private float blockTimer_;

	/// <summary>
	/// Per-round counters: items and summed weight on each side plus totals, zeroed by Reset after
	/// every balance, hammer reset or fever end.
	/// </summary>
	private int itemLeft_;
	private int itemRight_;
	private int itemCount_;

	private int weightLeft_;
	private int weightRight_;
	private int weightCount_;

	/// <summary>
	/// gold_ and the two counts cover the current round; the *Total_ fields accumulate only rounds
	/// that end through Reset(true).
	/// </summary>
	private uint gold_;
	private uint goldTotal_;
	
	private ushort goldCount_;
	private ushort goldCountTotal_;

	private ushort silverCount_;
	private ushort silverCountTotal_;

	/// <summary>
	/// True for the whole hammer sequence in ResetSeesaw; AddItem and TouchReset return early while
	/// it is set.
	/// </summary>
	private bool doingReset_;

	private Seesaw seesaw_;

	private GameObject bird_;
	private GameObject wind_;

	// 피버 모드 관련 정보.
	public bool FeverMode { get; set; }
	public int FeverLevel { get; set; }
	public float FeverTime { get; set; }
	public float FeverScore { get; set; }
	
	/// <summary>
	/// Handoff flags read by Update, so fever starts and stops happen there rather than inside the
	/// drop handlers.
	/// </summary>
	private bool feverStart_;
	private bool feverStop_;
	private float feverTimer_;

	/// <summary>
	/// Keyed by combo count; Rotate removes an entry once used, so each fever level fires once per
	/// GameManager.
	/// </summary>
	private Dictionary<uint, FeverInfo> feverInfo_ = new Dictionary<uint, FeverInfo>();

	public GameObject preview;
	private const int SAVE_COUNT = 3;
	/// <summary>
	/// Counts cleared rounds toward the next SaveResult, which runs when it reaches SAVE_COUNT.
	/// </summary>
	private int saveCount_;

	/// <summary>
	/// Set when the round contains a random box or a frog weight; they choose the scoring bonus and
	/// narration in Rotate and are cleared after scoring or in ResetSeesaw.
	/// </summary>
	private bool isRand_;
	private bool isFrog_;

	//////////////////////////////////////////////////////////////////

	class FeverInfo
	{
		public int level_;
		public float time_;
		public float score_;

		public FeverInfo( int level, float time, float score )
		{
			level_ = level;
			time_ = time;
			score_ = score;
		}
	}

	//////////////////////////////////////////////////////////////////

	void Awake()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep; // 화면꺼짐 방지.
		Application.targetFrameRate = 100;
	}

	void Start()
	{
		Table.LoadAll();

		Camera effectCam = GameObject.FindGameObjectWithTag( "Effect Camera" ).GetComponent<Camera>();
		Util.AdjustCamera3D( effectCam, DEFAULT_RATIO, DEFAULT_ORTHO_SIZE );
		Util.AdjustCamera3D( cam3D_, DEFAULT_RATIO, DEFAULT_ORTHO_SIZE );
		Util.AdjustCamera2D( cam2D_, DEFAULT_RATIO );

		// 세이브 카메라 때문에 위치조절 필요.
		float diff = cam3D_.orthographicSize - DEFAULT_ORTHO_SIZE;
		// Only a view taller than the reference is compensated: at orthographic size 3.0 the diff
		// is 0.2, so the camera rises 0.2 and preview rises 0.4.
		if ( diff > 0 )
		{
			Vector3 p = cam3D_.transform.position;
			p.y += diff;
			cam3D_.transform.position = p;

			p = preview.transform.position;
			p.y += diff * 2;
			preview.transform.position = p;
		}

		// UI 사이즈 변경.
		float w = Screen.width;
		float h = Screen.height;
		float ratio = h / w;
		// Since ratio is h / w, w * ratio is the screen height, so a 720 x 1280 screen gets
		// manualHeight 1280; the 0.5 rounds before truncation.
		root_.GetComponent<UIRoot>().manualHeight = (int)( ( w * ratio ) + 0.5f );

		// 이후 작업의 치명적인 에러를 방지한다.
		StartCoroutine( Cor_Start() );
	}

	IEnumerator Cor_Start()
	{
		// 리소스의 병렬 처리중 문제가 발생하므로 어쩔 수 없이 Hard Coding 한다.
		while ( !SceneMgr.Inst.isDestroyDone )
			yield return null;

		// Cleared after use, so a later wait on the flag blocks until SceneMgr sets it again.
		SceneMgr.Inst.isDestroyDone = false;
		UIGame_ = root_.gameObject.AddComponent<UIGame>();
		itemMan_ = GetComponent<ItemManager>();
		weightMan_ = GetComponent<WeightManager>();
		bgMan_ = GameObject.Find( "Stage" ).GetComponent<BGMgr>();
		// LoadAll publishes EffectManager.Inst, which ResetSeesaw and ShowWind use later.
		GetComponent<EffectManager>().LoadAll();

		// 시소.
		GameObject go = GameObject.Find( "Stage/Seesaw" );
		if ( go )
			seesaw_ = go.AddComponent<Seesaw>();

		// 망치.
		go = GameObject.Find( "Stage/Hammer/Head" );
		if ( go )
			UIGame_.SetHammerHead( go.transform );

		// 메뉴가 비동기로 생성되고 있으므로 아쉰대로 기다려야 한다.
		while ( !UIGame_.gameObject.Get( "ui_game/top/menu" ) )
			yield return null;

		yield return StartCoroutine( AniMgr.Play( UIGame_.gameObject.Get( "ui_game/top/menu" ), "Frame_2_open" ) );

		// The bird and wind objects must exist before ShowBird or ShowWind runs.
		CreateBird();
		CreateWind();

		feverStart_ = false;
		feverStop_ = false;
		FeverMode = false;
		// Fever level i starts at combo 10 * i, for 20 s (fever 2 turns sides at 15 s) at 10 * (i + 1) a drop.
		for ( int i = 1; i <= 5; ++i )
			feverInfo_[ ( uint )( 10 * i ) ] = new FeverInfo( i, 20f, 10f * ( i + 1 ) );
		goldTotal_ = goldCountTotal_ = silverCountTotal_ = 0;
	}

	public void StartGame()
	{
		// With nothing placed, Rotate only levels the seesaw and refreshes the weight display,
		// because diff and itemCount_ are both 0.
		Rotate();
		itemMan_.genFlag_ = true;
	}

	void Update()
	{
		// 일반 모드일 때에만 새, 바람 출현.
		if ( !FeverMode && Database.userInfo.ucTutorial == 1 && itemLeft_ < 2 && itemRight_ < 2 )
		{
			// The timer advances only while fever is off, the tutorial flag equals 1 and both
			// sides hold fewer than two items; otherwise it keeps its value.
			blockTimer_ += Time.deltaTime;
			if ( blockTimer_ > 4.2f )
			{
				blockTimer_ = 0f;
				// Bird and Wind are per-mille chances rolled every 4.2 s: a Bird of 150 gives a 15
				// % chance.
				if ( LevelInfo.Now != null && Random.Range( 0, 1000 ) < LevelInfo.Now.Bird )
				{
					ShowBird( itemMan_.isLeft_ );
				}

				if ( LevelInfo.Now != null && Random.Range( 0, 1000 ) < LevelInfo.Now.Wind )
				{
					ShowWind();
				}
			}
		}

		// 피버타임 체크
		if ( FeverMode )
		{
			// feverTimer_ uses scaled time, so pausing freezes the countdown.
			feverTimer_ += Time.deltaTime;
			if ( feverTimer_ >= FeverTime )
			{
				feverStop_ = true;
			}
			else
			{
				// The combo display doubles as a countdown: FeverTime 20 and timer 4.3 give
				// (uint)16.7 = 16.
				UIGame_.SetCombo( ( uint )( FeverTime - feverTimer_ + 1 ) );
			}
			
			// feverStop_ can also be set by AddItem when a side fills during fever.
			if ( feverStop_ )
			{
				feverStop_ = false;
				StopFeverMode();
			}
		}
		else
		{
			// Rotate sets this flag and finishes its Reset before this next Update starts fever.
			if ( feverStart_ )
			{
				feverStart_ = false;
				StartFeverMode();
			}
		}
	}

	/// <summary>
	/// Copies the session stats into Database.result and mirrors each one into Settings under keys
	/// prefixed with the game id, then flushes; weight-usage slots 1 to 5 are read from the result,
	/// not set here.
	/// </summary>
	public void SaveResult()
	{
		ulong id = Database.userInfo.ullGameID;
		Database.Result result = Database.result;
		result.req.uiLapTime = ( uint )UIGame_.timePlay_;
		result.req.uiGetScore = UIGame_.ScoreMan_.totalScore_;
		result.req.uiCombo = UIGame_.ScoreMan_.bestCombo_;
		result.req.uiFrog = UIGame_.ScoreMan_.frogCount_;
		result.req.uiChick = UIGame_.ScoreMan_.chickCount_;
		result.req.uiRandBox = UIGame_.ScoreMan_.randBoxCount_;
		result.req.usGetGold = goldCountTotal_;
		result.req.usGetSilver = silverCountTotal_;
		// The score is integer-divided before the float multiply: 1234 gives 24 * 0.2 + 40 = 44.8,
		// stored as 44; a zero score gives 0.
		result.req.uiExp = UIGame_.ScoreMan_.totalScore_ > 0 ? ( uint )( ( float )( UIGame_.ScoreMan_.totalScore_ / 50 ) * 0.2f + 40 ) : 0; // 50점당 0.2 증가 및 기본 경험치 + 40
		result.req.szImgUrl = KakaoLocalUser.Instance.profileImageUrl;
		result.uiClear = UIGame_.ScoreMan_.clear_;
		result.isSet = true;
		Settings.SetBool( string.Format( "{0}_{1}", id, "Saved" ), true );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_01" ), ( int )result.req.uiLapTime );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_02" ), ( int )result.req.uiGetScore );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_03" ), ( int )result.req.uiCombo );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_04" ), ( int )result.req.uiFrog );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_05" ), ( int )result.req.uiChick );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_06" ), ( int )result.req.uiRandBox );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_07_1" ), result.req.usGetGold );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_07_2" ), result.req.usGetSilver );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_08" ), ( int )result.req.uiExp );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_08_1" ), result.req.szWeightUse[1] );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_08_2" ), result.req.szWeightUse[2] );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_08_3" ), result.req.szWeightUse[3] );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_08_4" ), result.req.szWeightUse[4] );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_08_5" ), result.req.szWeightUse[5] );
		Settings.SetString( string.Format( "{0}_{1}", id, "Save_08_6" ), result.req.szImgUrl );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_09" ), ( int )result.uiClear );
		// Stored as hundredths in an int, so 1.234 becomes 123.
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_10" ), ( int )( UIGame_.gameMan_.itemMan_.bestDrag_ * 100f ) );
		Settings.Flush();
	}

	/// <summary>
	/// Reloads Database.result from the keys SaveResult wrote, except the Saved flag and Save_10;
	/// narrowing casts restore the ushort and byte fields.
	/// </summary>
	public static void GetResult()
	{
		ulong id = Database.userInfo.ullGameID;
		Database.Result result = Database.result;
		result.req.uiLapTime = ( uint )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_01" ) );
		result.req.uiGetScore = ( uint )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_02" ) );
		result.req.uiCombo = ( uint )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_03" ) );
		result.req.uiFrog = ( uint )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_04" ) );
		result.req.uiChick = ( uint )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_05" ) );
		result.req.uiRandBox = ( uint )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_06" ) );
		result.req.usGetGold = ( ushort )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_07_1" ) );
		result.req.usGetSilver = ( ushort )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_07_2" ) );
		result.req.uiExp = ( uint )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_08" ) );
		result.req.szWeightUse[1] = ( byte )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_08_1" ) );
		result.req.szWeightUse[2] = ( byte )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_08_2" ) );
		result.req.szWeightUse[3] = ( byte )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_08_3" ) );
		result.req.szWeightUse[4] = ( byte )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_08_4" ) );
		result.req.szWeightUse[5] = ( byte )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_08_5" ) );
		result.req.szImgUrl = Settings.GetString( string.Format( "{0}_{1}", id, "Save_08_6" ) );
		result.uiClear = ( uint )Settings.GetInt( string.Format( "{0}_{1}", id, "Save_09" ) );
	}

	/// <summary>
	/// Zeroes every saved key and flushes, then calls GetResult so that Database.result holds the
	/// same zeroed values.
	/// </summary>
	public static void ClearResult()
	{
		ulong id = Database.userInfo.ullGameID;
		Settings.SetBool( string.Format( "{0}_{1}", id, "Saved" ), false );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_01" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_02" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_03" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_04" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_05" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_06" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_07_1" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_07_2" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_08" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_08_1" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_08_2" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_08_3" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_08_4" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_08_5" ), 0 );
		Settings.SetString( string.Format( "{0}_{1}", id, "Save_08_6" ), string.Empty );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_09" ), 0 );
		Settings.SetInt( string.Format( "{0}_{1}", id, "Save_10" ), 0 );
		Settings.Flush();
		GetResult();
	}

	/// <summary>
	/// Ends a round. With isClear, the round's gold and coin counts are banked into the totals, and
	/// every SAVE_COUNT-th clear saves results. In both cases the per-round counters, the item
	/// manager and the seesaw angle return to zero.
	/// </summary>
	private void Reset( bool isClear )
	{
		if ( isClear )
		{
			SoundMgr.Play( SoundMgr.Type.Effect, "SND_EFT_WEIGHT_CLEAR" );
			goldTotal_ += gold_;
			goldCountTotal_ += goldCount_;
			silverCountTotal_ += silverCount_;
			UIGame_.SetGold( goldTotal_ );

			if ( ++saveCount_ == SAVE_COUNT )
			{
				saveCount_ = 0;
				SaveResult();
			}
		}

		itemLeft_ = itemRight_ = itemCount_ = 0;
		weightLeft_ = weightRight_ = weightCount_ = 0;
		gold_ = goldCount_ = silverCount_ = 0;
		itemMan_.Reset( isClear );

		if ( seesaw_ )
			seesaw_.Rotate( 0 );

		UIGame_.SetWeight( weightLeft_, weightRight_ );
	}

	/// <summary>
	/// Records a dropped item on one side; gold equal to GOLD_UNIT or SILVER_UNIT also counts one
	/// coin of that kind. Five items on one side break the combo and either end fever or start the
	/// penalty reset; otherwise Rotate re-evaluates the balance.
	/// </summary>
	public void AddItem( int weight, bool isLeft, bool isRand, uint gold )
	{
		if ( doingReset_ )
			return;

		if ( isLeft )
		{
			itemLeft_++;
			weightLeft_ += weight;
		}
		else
		{
			itemRight_++;
			weightRight_ += weight;
		}

		itemCount_++;
		gold_ += gold;

		if ( gold == Item.GOLD_UNIT )
		{
			goldCount_++;
		}
		else if ( gold == Item.SILVER_UNIT )
		{
			silverCount_++;
		}

		if ( isRand )
		{
			UIGame_.ScoreMan_.randBoxCount_++;
		}

		if ( itemLeft_ == 5 || itemRight_ == 5 )
		{
			UIGame_.ScoreMan_.combo_ = 0;
			UIGame_.SetCombo( 0 );
			if ( FeverMode )
			{
				feverStop_ = true;
			}
			else
			{
				StartCoroutine( Cor_Reset() );
			}
		}
		else
		{
			if ( isRand )
				isRand_ = true;

			Rotate();
		}
	}

	/// <summary>
	/// Swings the hammer, waits for the swing plus 0.3 s, then saves and loads the Result scene;
	/// iTween calls OnHammerDone when the swing ends, returning the hammer to level.
	/// </summary>
	IEnumerator Cor_GameOver()
	{
		SoundMgr.Play( SoundMgr.Type.Effect, "SND_EFT_HAMMER" );

		// 게임 오버 시 망치 방향.
		float zAngle = ( itemLeft_ == 5 ) ? 50 : -50;
		float time = 0.5f;
		float delay = 0.3f;

		iTween.RotateTo( hammer_.gameObject, iTween.Hash( "z", zAngle, "time", time, "easetype", "easeOutBounce", "oncomplete", "OnHammerDone", "oncompletetarget", gameObject ) );
		yield return new WaitForSeconds( time + delay );

		SaveResult();
		SceneMgr.LoadLevel( "Result" );
	}

	IEnumerator Cor_Reset()
	{
		// Penalty for an overflowing side: ten seconds come off the current timer, and the seesaw
		// is cleared with Over effects rather than hammer hits.
		UIGame_.timeCurr_ -= 10.0f;

		itemMan_.LevelDownZero();
		yield return StartCoroutine( ResetSeesaw( false ) );
	}

	void OnHammerDone()
	{
		iTween.RotateTo( hammer_.gameObject, iTween.Hash( "z", 0, "time", 0.3f ) );
	}

	public void TouchReset()
	{
		if ( doingReset_ )
			return;

		StartCoroutine( ResetSeesaw( true ) );
	}

	/// <summary>
	/// Clears the seesaw with a left swing, a right swing and a Reset, taking 1 s of scaled time in
	/// total (0.3 + 0.2 twice). doingReset_ blocks drops and touch resets until the end, and item
	/// generation resumes only after Reset.
	/// </summary>
	IEnumerator ResetSeesaw( bool isBombHammer )
	{
		doingReset_ = true;
		float time = 0.3f;
		float delay = 0.2f;
		// 초기화.
		if ( UIGame_.frogLeft_.activeSelf ) UIGame_.frogLeft_.SetActive( false );
		if ( UIGame_.frogRight_.activeSelf ) UIGame_.frogRight_.SetActive( false );
		isFrog_ = false;
		isRand_ = false;

		// 왼쪽짓기
		iTween.RotateTo( hammer_.gameObject, iTween.Hash( "z", -50.0f, "time", time, "easetype", "easeOutBounce" ) );
		yield return new WaitForSeconds( time );
		SoundMgr.Play( SoundMgr.Type.Effect, "SND_EFT_HAMMER" );

		if ( isBombHammer )
			EffectManager.Inst.ShowHammerHit( new Vector3( 1.2f, 1.5f, 0 ) );
		else
			EffectManager.Inst.ShowOver( new Vector3( 1.2f, 1.5f, 0 ) );

		iTween.RotateTo( hammer_.gameObject, iTween.Hash( "z", 0, "time", delay ) );
		yield return new WaitForSeconds( delay );

		// 오른쪽 짓기
		iTween.RotateTo( hammer_.gameObject, iTween.Hash( "z", 50.0f, "time", time, "easetype", "easeOutBounce" ) );
		yield return new WaitForSeconds( time );
		SoundMgr.Play( SoundMgr.Type.Effect, "SND_EFT_HAMMER" );

		if ( isBombHammer )
			EffectManager.Inst.ShowHammerHit( new Vector3( -1.2f, 1.5f, 0 ) );
		else
			EffectManager.Inst.ShowOver( new Vector3( -1.2f, 1.5f, 0 ) );

		iTween.RotateTo( hammer_.gameObject, iTween.Hash( "z", 0, "time", delay ) );
		yield return new WaitForSeconds( delay );

		// The bomb hammer is applied before Reset(false) clears the side counters.
		if ( isBombHammer )
			itemMan_.ApplyBombHammer();

		Reset( false );
		itemMan_.genFlag_ = true;
		doingReset_ = false;
	}

	/// <summary>
	/// Adds to a side's weight and to weightCount_, which feeds scoring. A frog marks the round and
	/// shows that side's frog; other weights go to the usage tally, and weight 1 also counts as a
	/// chick.
	/// </summary>
	public void AddWeight( int weight, bool isLeft, bool isFrog )
	{
		if ( isLeft )
			weightLeft_ += weight;
		else
			weightRight_ += weight;

		weightCount_++;

		if ( isFrog )
		{
			UIGame_.ScoreMan_.frogCount_++;
			isFrog_ = true;
			if ( isLeft )
				UIGame_.frogLeft_.SetActive( true );
			else
				UIGame_.frogRight_.SetActive( true );
		}
		else
		{
			// 무게 추(닭)를 사용한 갯수 카운트
			Database.Inst.AddWeightUsage( weight );

			if ( weight == 1 ) // 닭 추인지 체크
				UIGame_.ScoreMan_.chickCount_++;
		}

		Rotate();
	}

	/// <summary>
	/// Compares the side weights. An exact balance with at least one item placed scores the round,
	/// plays one narration (frog before random box before gold), pays frog bonuses and starts the
	/// next round. An imbalance only tilts the seesaw. The weight display is refreshed in both
	/// cases.
	/// </summary>
	private void Rotate()
	{
		int angle = 0;
		int diff = weightLeft_ - weightRight_;

		if ( diff == 0 )
		{
			if ( itemCount_ > 0 )
			{
				UIGame_.ScoreMan_.Score( weightCount_, itemLeft_, itemRight_, isFrog_, isRand_ );

				if ( isFrog_ )
					SoundMgr.Play( SoundMgr.Type.Narration, BonusManager.bonus, "SND_EFT_FROGCLR", 1 );
				else if ( isRand_ )
					SoundMgr.Play( SoundMgr.Type.Narration, BonusManager.bonus, "SND_EFT_RBOXCLR", 1 );
				else if ( gold_ > 0 )
					SoundMgr.Play( SoundMgr.Type.Narration, BonusManager.bonus, "SND_EFT_COINCLR", 1 );

				if ( isFrog_ )
				{
					if ( UIGame_.frogLeft_.activeSelf )
					{
						UIGame_.frogLeft_.SetActive( false );
						BonusManager.Show( UIGame_.frogLeft_, BonusEvent.Type.Left, LevelInfo.Now.Frog_Score );
					}
					if ( UIGame_.frogRight_.activeSelf )
					{
						UIGame_.frogRight_.SetActive( false );
						BonusManager.Show( UIGame_.frogRight_, BonusEvent.Type.Left, LevelInfo.Now.Frog_Score );
					}
				}

				isRand_ = false;
				isFrog_ = false;
				uint combo = UIGame_.ScoreMan_.combo_;
				UIGame_.SetCombo( combo );

				// During fever a balance banks no gold, because Reset(false) skips the totals and
				// the save counter.
				if ( FeverMode )
				{
					Reset( false );
				}
				else
				{
					// Reaching a combo listed in feverInfo_ queues fever and also uses
					// Reset(false), so that round's gold is not banked.
					if ( feverInfo_.ContainsKey( combo ) )
					{
						feverStart_ = true;
						FeverLevel = feverInfo_[ combo ].level_;
						FeverTime = feverInfo_[ combo ].time_;
						FeverScore = feverInfo_[ combo ].score_;
						feverInfo_.Remove( combo ); // 해당 콤보의 피버 모드는 1회성.
						Reset( false );
					}
					else
					{
						// Rule 21 of the current level shows a frog on every fifth combo, such as
						// 5 or 15; combos that still have a fever entry take the branch above
						// instead.
						if ( LevelInfo.Now != null && LevelInfo.Now.use[ 21 ] && !FeverMode && combo > 0 && combo % 5 == 0 )
							weightMan_.ShowFrog();

						Reset( true );
					}
				}
			}
		}
		else
		{
			// Integer arithmetic: any diff smaller than 25 in size gives ±4, and larger diffs
			// truncate 4 * diff / 25, so diff 60 gives 9 and the ±25 clamp starts at a diff of
			// 157.
			int abs = Mathf.Abs( diff );
			if ( abs < 25 )
			{
				angle = 4 * diff / abs;
			}
			else
			{
				angle = 4 * diff / 25;
			}
			if ( angle > 25 )
				angle = 25;
			else if ( angle < -25 )
				angle = -25;
		}

		if ( seesaw_ )
			seesaw_.Rotate( angle );

		UIGame_.SetWeight( weightLeft_, weightRight_ );
	}

	/// <summary>
	/// Maps through viewport space with depth equal to the 3D camera's negated z, which puts the
	/// result on z = 0 for a camera on negative z facing +z.
	/// </summary>
	public Vector3 GetPosIn3D( Vector3 pos )
	{
		Vector3 p = cam2D_.WorldToViewportPoint( pos );
		p.z = -cam3D_.transform.position.z;
		return cam3D_.ViewportToWorldPoint( p );
	}

	public Vector3 GetPosIn2D( Vector3 pos )
	{
		Vector3 p = cam3D_.WorldToViewportPoint( pos );
		p.z = -cam2D_.transform.position.z;
		return cam2D_.ViewportToWorldPoint( p );
	}

	public bool IsPaused()
	{
		return pause_;
	}

	/// <summary>
	/// timeScale 0 also stops Update's timers and every WaitForSeconds in this class's coroutines.
	/// </summary>
	public void Pause()
	{
		pause_ = !pause_;
		Time.timeScale = pause_ ? 0 : 1;
		PauseTouch( !pause_ );
	}

	/// <summary>
	/// Switches every collider under the UI root except those named pause, so the pause button can
	/// still resume the game.
	/// </summary>
	private void PauseTouch( bool enable )
	{
		Collider[] list = root_.GetComponentsInChildren<Collider>();
		foreach ( Collider collider in list )
		{
			if ( collider.name != "pause" )
				collider.enabled = enable;
		}
	}

	void CreateBird()
	{
		bird_ = Instantiate( Resources.Load( "Item/Item_Bird" ) ) as GameObject;
		bird_.AddComponent<Bird>().SetItemManager( itemMan_ );
	}

	void ShowBird( bool toLeft )
	{
		bird_.GetComponent<Bird>().ShowBird( toLeft );
	}

	void CreateWind()
	{
		wind_ = new GameObject( "Wind" );
		wind_.AddComponent<Wind>().SetItemManager( itemMan_ );
	}

	void ShowWind()
	{
		EffectManager.Inst.ShowWind( itemMan_.isLeft_ );
		wind_.GetComponent<Wind>().ShowWind();
	}

	/// <summary>
	/// Does nothing if fever is already on; the combo display switches to the fever duration, which
	/// Update then counts down.
	/// </summary>
	void StartFeverMode()
	{
		if ( FeverMode )
			return;

		FeverMode = true;
		SoundMgr.Inst.SetPitch( SoundMgr.Type.BGM, 1.5f );
		bgMan_.StartFeverMode();
		UIGame_.StartFeverMode();
		itemMan_.StartFeverMode( FeverLevel );
		feverTimer_ = 0.0f;
		UIGame_.SetCombo( ( uint )FeverTime );
	}

	/// <summary>
	/// Resets the round before restoring normal pitch, background, UI and items, then shows the
	/// real combo again, which AddItem has zeroed if a full side ended the fever.
	/// </summary>
	void StopFeverMode()
	{
		if ( !FeverMode )
			return;

		FeverMode = false;
		Reset( false );
		SoundMgr.Inst.SetPitch( SoundMgr.Type.BGM, 1f );
		bgMan_.StopFeverMode();
		UIGame_.StopFeverMode();
		itemMan_.StopFeverMode();
		UIGame_.SetCombo( UIGame_.ScoreMan_.combo_ );
	}

	/// <summary>
	/// Builds an NGUI sprite button under parent whose click sends onResetSeesaw to this object,
	/// with a pressed scale of 1.2, local scale 0.005 and local height 0.7.
	/// </summary>
	void CreateResetButton( GameObject parent )
	{
		GameObject go = NGUITools.AddChild( parent );
		go.name = "resetSeesaw";

		// 스프라이트
		UISprite spr = go.AddComponent<UISprite>();
		spr.atlas = ( UIAtlas )Resources.Load( "UI/Atlas/game_atlas", typeof( UIAtlas ) );
		spr.spriteName = "Game_B_Reset_Normal";
		spr.depth = 0;
		spr.MakePixelPerfect();

		// 충돌체
		NGUITools.AddWidgetCollider( go );

		// Event Handler
		go.AddComponent<UIButton>().tweenTarget = go;

		UIButtonScale btnScale = go.AddComponent<UIButtonScale>();
		btnScale.hover = Vector3.one;
		btnScale.pressed = Vector3.one * 1.2f;
		btnScale.duration = 0.1f;

		UIButtonMessage btnMessage = go.AddComponent<UIButtonMessage>();
		btnMessage.target = gameObject;
		btnMessage.trigger = UIButtonMessage.Trigger.OnClick;
		btnMessage.functionName = "onResetSeesaw";

		go.transform.localScale = Vector3.one * 0.005f;
		go.transform.localPosition = new Vector3( 0, 0.7f, 0 );
	}

	void onResetSeesaw()
	{
	}

	public int GetWeight( bool isLeft )
	{
		return isLeft ? weightLeft_ : weightRight_;
	}

	public int GetItemCount( bool isLeft )
	{
		return isLeft ? itemLeft_ : itemRight_;
	}
}
