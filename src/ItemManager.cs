/*
 * Spawns the falling items into two side containers, reusing pooled GameObjects per weight, and
 * runs the active spawn routine once per frame through the swappable generate_ delegate. Start
 * builds the item and level tables. InitNormal, or StartFeverMode with a level from 1 to 5, then
 * installs the routine. In normal mode a queue of previews is spawned ahead of time and advanced
 * on each drop, and the level reached by clearCount_ decides which weights can appear, their drag
 * and their respawn line. genFlag_ gates spawning: OnHit1 and the preview coroutines set it, and
 * the generators check it before spawning.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ItemManager : MonoBehaviour
{
	/// <summary>
	/// Drag for normal mode outside hard mode, and the default drag of GenerateItem.
	/// </summary>
	private const float cDrag = 12f;
	/// <summary>
	/// Respawn line used whenever a level's use[22] flag is off.
	/// </summary>
	private const float cRespawnLine_ = -100f;

	public Transform			sideLeft_;
	public Transform			sideRight_;
	/// <summary>
	/// Running count of clears, compared in LevelCheck against the cumulative Stage sums of the
	/// levels.
	/// </summary>
	public int					clearCount_;
	public float				drag_;
	/// <summary>
	/// Lowest drag_ reached since InitNormal; LevelCheck only ever lowers it.
	/// </summary>
	public float				bestDrag_;
	public float				respawnLine_;
	public float				feverDrag_;
	public float				feverRespawnLine_;

	[HideInInspector]
	public bool					genFlag_;
	[HideInInspector]
	public bool					isLeft_;
	private GameManager			gameMan_;

	/// <summary>
	/// Positive weights only; a weight-0 item draws its real weight from this array.
	/// </summary>
	private int[]				weights_;

	/// <summary>
	/// Current level number, used as the key into levelInfo_.
	/// </summary>
	private int					NowLevel_			= 1;

	private Dictionary<int, ItemInfo>	
								itemInfo_			= new Dictionary<int, ItemInfo>();
	private Dictionary<int, List<GameObject>>
								factory_			= new Dictionary<int, List<GameObject>>();

	private Dictionary<int, LevelInfo>	
								levelInfo_			= new Dictionary<int, LevelInfo>();

	/// <summary>
	/// Queued previews; index 0 is the next item to drop, and the list holds two entries between
	/// drops.
	/// </summary>
	private List<Preview>		previewList_		= new List<Preview>();

	/// <summary>
	/// Array snapshot of itemNextList_ for random picks, rebuilt on every AddNexts.
	/// </summary>
	private int[]				itemNext_;
	private List<int>			itemNextList_		= new List<int>();

	private int					feverItem_;
	private int[] 				itemFever_;

	/// <summary>
	/// Fever2 uses this as a one-time 15-second timer; Fever3 to Fever5 use it as the interval
	/// between spawns.
	/// </summary>
	private float				feverTime_; 
	private bool				feverFlag_;

	private Pair[]				itemPair_;

	public string				combo_				= string.Empty;

	#region Fever1
	/// <summary>
	/// Cycles five groups of five weights, switching sides between groups, starting on a random
	/// side.
	/// </summary>
	private void InitFever1()
	{
		this.isLeft_		= UnityEngine.Random.Range(0, 2) == 0 ? true : false;
		this.feverDrag_		= 4f;
		this.feverRespawnLine_	= -1.3f;

		feverItem_ = 0;
		itemFever_ = new int[] { 1, 1, 1, 1, 1,
								 5, 5, 5, 5, 5,
								 10, 10, 10, 10, 10,
								 15, 15, 15, 15, 15,
								 25, 25, 25, 25, 25};
		// Update calls the new routine from the next frame on.
		generate_ = GenerateFever1;
	}

	private void GenerateFever1()
	{
		if (!this.genFlag_)
			return;

		this.genFlag_ = false;

		// Flips every five items, at the wrap to index 0 too; the first flip only turns the
		// random side picked in InitFever1.
		if (feverItem_ % 5 == 0)
		{
			this.isLeft_ = !this.isLeft_;
		}

		int weight				= itemFever_[feverItem_];
		// The index wraps after 25 items, so the cycle repeats 1×5, 5×5, 10×5, 15×5, 25×5.
		feverItem_ = (feverItem_ + 1) % itemFever_.Length;

		Transform item		= GenerateItem(weight, this.isLeft_, feverDrag_, feverRespawnLine_);

		item.GetComponent<Item>().Down();
	}
	#endregion

	#region Fever2
	/// <summary>
	/// Drops a constant weight-2 stream on one side and switches sides once, 15 seconds after init.
	/// </summary>
	private void InitFever2()
	{
		this.isLeft_		= UnityEngine.Random.Range(0, 2) == 0 ? true : false;
		this.feverDrag_		= 4f;
		this.feverRespawnLine_	= -2f;

		this.feverTime_	= 0;
		this.feverFlag_ = true;

		generate_ = GenerateFever2;
	}

	private void GenerateFever2()
	{
		if (this.feverFlag_)
		{
			// feverFlag_ is cleared on the switch, so the side changes only once.
			feverTime_ += Time.deltaTime;
			if (feverTime_ >= 15)
			{
				this.feverFlag_ = false;
				this.isLeft_ = !this.isLeft_;
			}
		}

		// The timer runs even while the gate is closed, so the 15 seconds are counted from
		// InitFever2, not per spawn.
		if (!this.genFlag_)
			return;

		this.genFlag_ = false;

		Transform item		= GenerateItem(2, this.isLeft_, feverDrag_, feverRespawnLine_);

		item.GetComponent<Item>().Down();
	}
	#endregion

	#region Fever3
	/// <summary>
	/// Cycles weights 1, 10 and 25 on the side chosen at init, one item per second while the gate
	/// is open.
	/// </summary>
	private void InitFever3()
	{
		this.isLeft_		= UnityEngine.Random.Range(0, 2) == 0 ? true : false;
		this.feverDrag_		= 8f;
		this.feverRespawnLine_	= -2f;

		this.feverTime_	= 0;
		feverItem_ = 0;
		itemFever_ = new int[] { 1, 10, 25};
		generate_ = GenerateFever3;
	}

	private void GenerateFever3()
	{
		if (!this.genFlag_)
			return;

		// genFlag_ is not cleared here, so spawning repeats every second for as long as the gate
		// stays open.
		feverTime_ += Time.deltaTime;
		if (feverTime_ < 1f)
			return;

		feverTime_ = 0;

		int weight				= itemFever_[feverItem_];
		feverItem_ = (feverItem_ + 1) % itemFever_.Length;

		Transform item		= GenerateItem(weight, this.isLeft_, feverDrag_, feverRespawnLine_);

		item.GetComponent<Item>().Down();
	}
	#endregion

	#region Fever4
	/// <summary>
	/// No side is chosen here because GenerateFever4 picks a fresh side for each pair.
	/// </summary>
	private void InitFever4()
	{
		this.feverDrag_		= 8f;
		this.feverRespawnLine_	= -100f;

		feverTime_ = 0;

		feverItem_ = 0;
		itemPair_ = new Pair[] { new Pair(10, 5), new Pair(15, 10), new Pair(25, 20), new Pair(50, 45), new Pair(35, 30), new Pair(31, 36) };
		generate_ = GenerateFever4;
	}

	private void GenerateFever4()
	{
		if (!this.genFlag_)
			return;

		feverTime_ += Time.deltaTime;
		if (feverTime_ < 1.5f)
			return;

		feverTime_ = 0;

		// Example: pair (25, 20) puts weight 25 on the randomly chosen side and 20 on the other
		// side.
		Pair pair = itemPair_[Util.Rand(itemPair_.Length)];

		this.isLeft_ = Util.Rand(2) == 0 ? true : false;

		Transform item		= GenerateItem(pair.weight1_, isLeft_, feverDrag_, feverRespawnLine_);

		item.GetComponent<Item>().Down();

		item		= GenerateItem(pair.weight2_, !isLeft_, feverDrag_, feverRespawnLine_);

		item.GetComponent<Item>().Down();
	}
	#endregion

	#region Fever5
	/// <summary>
	/// Works like Fever4 with lighter pairs and a 2-second interval; the side chosen here is
	/// replaced on the first spawn.
	/// </summary>
	private void InitFever5()
	{
		this.isLeft_		= UnityEngine.Random.Range(0, 2) == 0 ? true : false;
		this.feverDrag_		= 8f;
		this.feverRespawnLine_	= -2f;

		feverTime_ = 0;

		feverItem_ = 0;
		itemPair_ = new Pair[] { new Pair(1, 2), new Pair(2, 7), new Pair(1, 11), new Pair(5, 20), new Pair(11, 36) };
		generate_ = GenerateFever5;
	}


	private void GenerateFever5()
	{
		if (!this.genFlag_)
			return;

		feverTime_ += Time.deltaTime;
		if (feverTime_ < 2f)
			return;

		feverTime_ = 0;

		Pair pair = itemPair_[Util.Rand(itemPair_.Length)];

		this.isLeft_ = Util.Rand(2) == 0 ? true : false;

		Transform item		= GenerateItem(pair.weight1_, isLeft_, feverDrag_, feverRespawnLine_);

		item.GetComponent<Item>().Down();

		item		= GenerateItem(pair.weight2_, !isLeft_, feverDrag_, feverRespawnLine_);

		item.GetComponent<Item>().Down();
	}
	#endregion

	/// <summary>
	/// Extra drag added to normal drops after ApplyBombHammer; it builds up across calls.
	/// </summary>
	private float SpeedDelay { get; set; }

	/// <summary>
	/// Number of remaining drops that still get SpeedDelay.
	/// </summary>
	private int SpeedDelayCount { get; set; }

	/// <summary>
	/// Needs Start to have filled levelInfo_, because hard mode indexes the level table with its
	/// Count - 1.
	/// </summary>
	private void InitNormal()
	{
		this.SpeedDelay		= 0f;
		this.SpeedDelayCount = 0;

		if (Database.itemBuy.hasHardMode_)
		{
			// Hard mode jumps straight to the last level entry and takes its weights, speed and
			// respawn line.
			LevelInfo.Now = Table.GetLevelInfo()[this.levelInfo_.Count - 1];
			this.SetNexts(LevelInfo.Now);
			this.drag_		= LevelInfo.Now.Speed;
			this.respawnLine_ = LevelInfo.Now.use[22] ? -2f : cRespawnLine_;
		}
		else
		{
			LevelInfo.Now = Table.GetLevelInfo()[0];
			// Outside hard mode, this fixed weight set replaces level 1's flags until LevelCheck
			// first moves to another level.
			this.SetNexts(new int[] {1,5,10,15,25});
			this.drag_		= cDrag;
			this.respawnLine_ = cRespawnLine_;

		}
		this.bestDrag_	= drag_;

		generate_ = GenerateNormal;
	}

	private System.Collections.IEnumerator HidePreview()
	{
		// The gate opens only after the UI fever intro finishes.
		yield return StartCoroutine(gameMan_.UIGame_.Cor_StartFeverMode());

		genFlag_ = true;

		// Hides the previews from last to first, one per second, and deactivates each item so
		// GetItem can reuse it; null items are skipped.
		for (int i = previewList_.Count - 1; i >= 0; --i)
		{
			Preview p = previewList_[i];

			if(!p.item_) continue;

			p.Hide();
			
			yield return new WaitForSeconds(1f);

			p.item_.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Respawns an item for every stored preview at its saved weight and side with the current
	/// normal drag, then reopens the gate.
	/// </summary>
	private System.Collections.IEnumerator ShowPreview()
	{ 
		yield return new WaitForEndOfFrame();

		foreach (Preview p in previewList_)
		{
			p.item_ = GenerateItem(p.weight_, p.isLeft_, drag_, respawnLine_);
		}

		genFlag_ = true;
	}

	#region Nexts
	/// <summary>
	/// Appends only weights present in itemInfo_ and not already listed. Example: list [1,5] and
	/// nexts [5,7] give [1,5,7].
	/// </summary>
	private void AddNexts(int[] nexts)
	{
		foreach (int v in nexts)
		{
			if (!itemInfo_.ContainsKey(v))
				continue;

			if (itemNextList_.Contains(v))
				continue;

			itemNextList_.Add(v);
		}

		itemNext_ = itemNextList_.ToArray();
	}

	/// <summary>
	/// Replaces the weight pool, resets the items held by the old previews, then spawns two new
	/// previews at target steps 3 and 2.
	/// </summary>
	private void SetNexts(int[] nexts)
	{
		itemNext_ = null;
		itemNextList_.Clear();
		AddNexts(nexts);

		foreach (Preview p in previewList_)
			p.item_.Get<Item>().Reset();
		previewList_.Clear();
		previewList_.Add(CreatePreview(3));
		previewList_.Add(CreatePreview(2));
	}

	/// <summary>
	/// Turns use flags 0 to 20 into weights through LevelInfo.GetWeight, drops those refused by
	/// CheckWeight, and appends them to the current pool.
	/// </summary>
	private void AddNexts(LevelInfo info)
	{
		List<int> nextList	= new List<int>();

		for (int i = 0; i < 21; ++i)
			if (info.use[i])
			{
				int itemWeight = LevelInfo.GetWeight(i);
				if (CheckWeight(itemWeight))
					nextList.Add(itemWeight);
			}

		AddNexts(nextList.ToArray());
	}


	/// <summary>
	/// Same mapping as AddNexts(LevelInfo), but it replaces the pool and the previews.
	/// </summary>
	private void SetNexts(LevelInfo info)
	{

		List<int> nextList	= new List<int>();

		for (int i = 0; i < 21; ++i)
			if (info.use[i])
			{
				int itemWeight = LevelInfo.GetWeight(i);
				if (CheckWeight(itemWeight))
					nextList.Add(itemWeight);
			}

		SetNexts(nextList.ToArray());
	}


	private bool CheckWeight(int weight)
	{
		// With hasItemReduce_ bought, weights 7, 13 and 36 are kept out of the pool.
		if (Database.itemBuy.hasItemReduce_)
		{
			if (weight == 7 || weight == 13 || weight == 36)
			{
				return false;
			}
		}

		return true;
	}

	#endregion

	/// <summary>
	/// Sets clearCount_ to the first clear of level NowLevel_ - down. Example: NowLevel_ 5, down 2
	/// sums the Stage of levels 1 and 2, so LevelCheck lands on level 3. If NowLevel_ &lt;= down +
	/// 1, it lands on level 1.
	/// </summary>
	public void LevelDown(int down)
	{
		clearCount_ = 0;
		if (NowLevel_ > (down + 1))
		{
			int levelMax = NowLevel_ - down;
			for (int i = 1; i < levelMax; ++i)
			{
				clearCount_ += levelInfo_[i].Stage;
			}
		}

		LevelCheck(clearCount_);
	}

	public void LevelDownZero()
	{
		clearCount_ = 0;
		LevelCheck(clearCount_);
	}

	/// <summary>
	/// Picks the first level whose cumulative Stage sum exceeds clearCount. Example: Stage values
	/// 3, 4 and 5 map clears 0–2 to level 1, 3–6 to level 2 and 7–11 to level 3. Assumes levelInfo_
	/// has keys 1 to levelMax; a count beyond all the sums leaves the level unchanged. A clear
	/// count of 0 replaces the weight pool, any other count adds to it.
	/// </summary>
	private void LevelCheck(int clearCount)
	{
		int levelMax = Table.GetLevelInfo()[this.levelInfo_.Count - 1].Level;

		if (Database.itemBuy.hasHardMode_)
		{
			NowLevel_ = levelMax;
			return;
		}

		int stageSum = 0;

		for (int level = 1; level <= levelMax; ++level)
		{
			LevelInfo info	= levelInfo_[level];
			stageSum += info.Stage;
			if (clearCount < stageSum)
			{
				// Staying on the same level skips the pool change, the time bonus and the speed
				// change.
				if (NowLevel_ == level)
					break;

				NowLevel_	= level;
				LevelInfo.Now = info;

				if (clearCount <= 0)
				{
					SetNexts(info);
				}
				else
				{
					AddNexts(info);
				}

				if (info.Plus_Time > 0)
				{
					gameMan_.UIGame_.timeCurr_ += info.Plus_Time;
					gameMan_.UIGame_.BonusMan_.Show(BonusEvent.Type.AddTime, info.Plus_Time);
				}

				drag_		= info.Speed;
				respawnLine_ = info.use[22] ? -2f : cRespawnLine_;
				break;
			}
		}

		if (bestDrag_ > drag_)
			bestDrag_	= drag_;
	}



	#region Preview
	private class Pair
	{
		public int weight1_;
		public int weight2_;
		public Pair(int weight1, int weight2)
		{
			weight1_ = weight1;
			weight2_ = weight2;
		}
	}
	
	/// <summary>
	/// An item already spawned and parked before its drop; targetStep_ is the step shown next and
	/// grows by one on each ShowNextStep.
	/// </summary>
	private class Preview
	{
		public int weight_;
		public bool isLeft_;
		public Transform item_;
		public int targetStep_;

		public Preview(int weight, bool isLeft, Transform item, int targetStep)
		{
			weight_ = weight;
			isLeft_ = isLeft;
			item_ = item;
			targetStep_ = targetStep;
		}

		public void ShowNextStep()
		{
			item_.GetComponent<Item>().ShowNextStep(targetStep_);
			++targetStep_;
		}

		public void Hide()
		{
			item_.GetComponent<Item>().Hide();
		}
	}

	/// <summary>
	/// Picks a random weight from itemNext_ and a random side, and spawns the item at once with the
	/// current normal drag.
	/// </summary>
	private Preview CreatePreview(int targetStep)
	{
		int weight = UnityExtension.Rand(itemNext_);

		bool isLeft = (UnityEngine.Random.Range(0, 2) == 0) ? true : false;

		Transform item		= GenerateItem(weight, isLeft, drag_, respawnLine_);

		return new Preview(weight, isLeft, item, targetStep);
	}

	#endregion

	/// <summary>
	/// Trace from [3,2]: appending a step-1 preview gives [3,2,1]; each shows its step and advances
	/// to [4,3,2]; the head drops with the UI's touch input and is removed, leaving [3,2].
	/// </summary>
	private void GenerateNormal()
	{
		if (!this.genFlag_)
			return;

		this.genFlag_ = false;

		Preview preview			= previewList_[0];
		isLeft_					= preview.isLeft_;

		previewList_.Add(CreatePreview(1));

		foreach (Preview p in previewList_)
			p.ShowNextStep();

		Transform item			= preview.item_;

		Item ii					= item.Get<Item>();
		ii.Down(gameMan_.UIGame_.GetNextItemTouch());

		previewList_.RemoveAt(0);

		var endDrag				= drag_;
		// Example: one ApplyBombHammer call gives the next three drops drag_ + 2, and after the
		// third drop SpeedDelay goes back to 0.
		if (this.SpeedDelayCount > 0)
		{
			endDrag				+= this.SpeedDelay;
			--this.SpeedDelayCount;
			if (this.SpeedDelayCount == 0)
				this.SpeedDelay	= 0f;
		}

		ii.SetDownInfo(endDrag, respawnLine_);
	}

	public void ApplyBombHammer()
	{
		// Repeated calls add up, for example two calls give +4, while the count is simply reset to
		// 3.
		this.SpeedDelay		+= 2f;
		this.SpeedDelayCount = 3;
	}

	#region Actions

	/// <summary>
	/// Null until a mode is initialised, and Update skips it while null.
	/// </summary>
	private System.Action generate_;

	#endregion

	void Start()
	{
		gameMan_			= GetComponent<GameManager>();

		// 종류 구성하기
		ItemInfo[] items	= Table.GetItemInfo();
		foreach (ItemInfo item in items)
		{
			// Dictionary.Add throws if two table rows share a WEIGHT.
			itemInfo_.Add(item.WEIGHT, item);
		}


		// 랜덤 아이템 가중치 저장
		weights_			= (from w in itemInfo_.Keys where (w > 0) select w).ToArray();

		LevelInfo[] levels	= Table.GetLevelInfo();
		foreach (LevelInfo level in levels)
		{
			levelInfo_.Add(level.Level, level);
		}

		clearCount_			= 0;

		if (Database.userInfo.ucTutorial == 1)
		{
			// Any other tutorial value leaves generate_ null, so nothing spawns until
			// StartFeverMode.
			InitNormal();
		}
	}

	/// <summary>
	/// Closes the gate, installs the fever routine for levels 1 to 5 (other values keep the current
	/// one), resets every side item except preview items, then starts HidePreview.
	/// </summary>
	public void StartFeverMode(int level)
	{
		genFlag_			= false;

		switch (level)
		{
			case 1: InitFever1();
				break;
			case 2: InitFever2();
				break;
			case 3: InitFever3();
				break;
			case 4: InitFever4();
				break;
			case 5: InitFever5();
				break;
		}


		for (int i = 0; i < this.sideLeft_.childCount; ++i)
			ResetDown(sideLeft_.GetChild(i));
		for (int i = 0; i < this.sideRight_.childCount; ++i)
			ResetDown(sideRight_.GetChild(i));

		StartCoroutine(HidePreview());
	}

	/// <summary>
	/// Resets all side items, restores normal spawning and respawns the saved previews through
	/// ShowPreview.
	/// </summary>
	public void StopFeverMode()
	{
		genFlag_			= false;

		for (int i = 0; i < this.sideLeft_.childCount; ++i)
		{
			Transform child = sideLeft_.GetChild(i);
			if (!child)
				continue;
			Item item	= child.Get<Item>();
			item.Reset();
		}
		for (int i = 0; i < this.sideRight_.childCount; ++i)
		{
			Transform child = sideRight_.GetChild(i);
			if (!child)
				continue;
			Item item	= child.Get<Item>();
			item.Reset();
		}

		generate_ = GenerateNormal;

		StartCoroutine(ShowPreview());
	}

    /// <summary>
    /// A clear counts toward the level before the items are reset, so LevelCheck may rebuild the
    /// previews first.
    /// </summary>
    public void Reset(bool isClear)
    {
		if(isClear)
		{
			++clearCount_;
			LevelCheck(clearCount_);
		}

        for (int i = 0; i < this.sideLeft_.childCount; ++i)
            Reset(sideLeft_.GetChild(i), isClear);
        for (int i = 0; i < this.sideRight_.childCount; ++i)
            Reset(sideRight_.GetChild(i), isClear);
    }

    private void Reset(Transform child, bool isClear)
    {
        if (!child)
        {
            return;
        }
        
        Item item = child.Get<Item>();
        // Under tutorial value 1, items with previewStep_ below 3 keep their state, and on a clear
        // only items that were hit are reset.
        if (Database.userInfo.ucTutorial == 1 && item.previewStep_ < 3)
        {
            return;
        }

        if (isClear && !item.isHit)
        {
            return;
        }

        item.Reset(isClear);
    }
    
    /// <summary>
    /// Resets one side item unless it belongs to a queued preview.
    /// </summary>
    private void ResetDown(Transform child)
	{
		if (!child)
			return;

		foreach (Preview p in previewList_)
		{
			if (p.item_ == child)
				return;
		}

		Item item	= child.Get<Item>();
		item.Reset();
	}

	private void OnHit1()
	{
		// Passed to Item.Init as the hit callback; it reopens the gate so the next Update can
		// spawn.
		this.genFlag_		= true;
	}

	private void OnHit2(GameObject item, int weight, int randomWeight, bool isLeft, uint gold)
	{
		// 중력 상태로 변경하기
		item.GetComponent<Rigidbody>().drag	= 0;

		bool isRandomBox	= false;
		// A weight of 0 marks a random box, which is counted as the randomWeight drawn in
		// GenerateItem.
		if (weight == 0)
		{
			SoundMgr.Play(SoundMgr.Type.Effect, item, "SND_EFT_RBOX");
			weight				= randomWeight;
			isRandomBox			= true;
		}

		gameMan_.AddItem(weight, isLeft, isRandomBox, gold);
	}

	#region Private Functions

	private List<GameObject> GetList(int weight)
	{
		if(!factory_.ContainsKey(weight))
		{
			factory_.Add(weight, new List<GameObject>());
		}
		
		return factory_[weight];
	}
	
	/// <summary>
	/// Returns the first inactive pooled object after activating it, or null when every object is
	/// in use.
	/// </summary>
	private GameObject GetItem(int weight)
	{
		foreach (GameObject item in GetList(weight))
		{
			if (!item.activeSelf)
			{
				item.SetActive(true);
				return item;
			}
		}

		return null;
	}
	
	private void AddItem(int weight, GameObject go)
	{
		GetList(weight).Add(go);
	}
	
	public Transform GenerateItem(int weight, bool isLeft, float drag = cDrag, float respawnLine = cRespawnLine_)
	{
		// An unknown weight throws KeyNotFoundException here.
		ItemInfo info		= itemInfo_[weight];

		GameObject go		= GetItem(weight);
		if (go == null)
		{
			go					= GameObject.Instantiate(info.Prefab) as GameObject;
			
			if (go == null)
			{
				return null;
			}

			go.name				= info.MODEL;
			
			go.AddComponent<Item>().preview_ = gameMan_.preview.transform;
			Rigidbody rb	= go.AddComponent<Rigidbody>();
			// Mass is weight / 10; weight 25 gives 2.5, and weight 0 gets 0.1.
			rb.mass			= (weight > 0) ? weight / 10f : 0.1f;
			// Only vertical movement remains free.
			rb.constraints	= RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;

			SphereCollider sc	= go.AddComponent<SphereCollider>();
			sc.center		= new Vector3(0, info.CENTER, 0);
			sc.radius		= info.RADIUS;
			
			AddItem(weight, go);
		}

		int randomWeight		= 0;
		if (info.WEIGHT == 0)
		{
			randomWeight		= UnityExtension.Rand(weights_);
		}
		
		Transform trans			= go.transform;
		
		// A pooled object is re-initialised on every reuse, not only when it is created.
		trans.GetComponent<Item>().Init(info, randomWeight, isLeft, respawnLine, OnHit1, OnHit2);
		(trans.rigidbody).drag	= drag;
		
		trans.parent			= (isLeft) ? sideLeft_ : sideRight_;
		trans.localPosition		= Vector3.zero;

		(trans.rigidbody).useGravity = false;
		(trans.collider).enabled = false;
		
		return trans;
	}
	#endregion

	private void Update()
	{
		if (null != this.generate_)
			this.generate_();
	}

}
