using UnityEngine;

/// <summary>
/// The weight the player places next. A tap cycles through the weights of WEIGHT_TBL in table
/// order (levels only gate the frog, through use[Frog] in GameManager); ShowFrog offers one frog
/// until it is placed. The shown model waits at Pick's resting place and rides on the dragged Pick.
/// </summary>
public class WeightManager : MonoBehaviour
{
	GameManager gameMan_;

	int[] weights_;
	GameObject[] models_;		// one per weight: the item model of the same weight, null without one
	GameObject frog_;
	int index_;
	bool isFrog_;

	Transform home_;			// Pick's parent ("Object/Weights")
	Vector3 homePos_;			// Pick's resting place in home_
	Transform parent_;			// where the shown model sits now: home_ or the dragged Pick
	GameObject shown_;

	void Start()
	{
		gameMan_ = GetComponent<GameManager>();

		Transform pick = GameObject.Find("Object/Weights/Pick").transform;
		home_ = pick.parent;
		homePos_ = pick.localPosition;
		parent_ = home_;

		WeightInfo[] infos = Table.GetWeightInfo();
		ItemInfo[] items = Table.GetItemInfo();
		weights_ = new int[infos.Length];
		models_ = new GameObject[infos.Length];
		for(int i = 0; i < infos.Length; ++i)
		{
			weights_[i] = infos[i].WEIGHT;
			foreach(ItemInfo item in items)
			{
				if(item.WEIGHT == weights_[i])
				{
					models_[i] = CreateModel(item.Prefab, item.MODEL);
					break;
				}
			}
		}
		frog_ = CreateModel(Resources.Load("Item/Item_Frog"), "Item_Frog");

		Show(Current());
	}

	GameObject CreateModel(Object prefab, string name)
	{
		GameObject go = prefab ? Instantiate(prefab) as GameObject : null;
		if(!go) return null;

		go.name = name;
		Place(go.transform, home_);
		go.SetActive(false);
		return go;
	}

	void Place(Transform model, Transform parent)
	{
		model.parent = parent;
		model.localPosition = (parent == home_) ? homePos_ : Vector3.zero;
		model.localScale = Vector3.one;
	}

	GameObject Current()
	{
		if(isFrog_) return frog_;
		return (models_.Length > 0) ? models_[index_] : null;
	}

	void Show(GameObject model)
	{
		if(shown_)
		{
			Place(shown_.transform, home_);
			shown_.SetActive(false);
		}

		shown_ = model;
		if(shown_)
		{
			shown_.SetActive(true);
			Place(shown_.transform, parent_);
			BtnAniMgr.Play(shown_, shown_.name + "_Idle");
		}
	}

	/// <summary>
	/// The frog weighs what the lighter pan lacks, so put there it balances the board.
	/// </summary>
	public int GetWeight()
	{
		if(isFrog_) return Mathf.Abs(gameMan_.GetWeight(true) - gameMan_.GetWeight(false));
		return (weights_.Length > 0) ? weights_[index_] : 0;
	}

	public bool IsFrog()
	{
		return isFrog_;
	}

	/// <summary>
	/// A tap, or a drag given up: the model goes home and the next weight shows. An offered frog
	/// stays until it is placed.
	/// </summary>
	public void ShowNext()
	{
		parent_ = home_;
		if(!isFrog_ && weights_.Length > 0) index_ = (index_ + 1) % weights_.Length;
		Show(Current());
	}

	public void ShowFrog()
	{
		isFrog_ = true;
		Show(Current());
	}

	public void ChangeWeightParent(Transform pickTarget)
	{
		parent_ = pickTarget;
		if(shown_) Place(shown_.transform, parent_);
	}

	/// <summary>
	/// Called once the weight has reached its pan; a frog is used up then.
	/// </summary>
	public void RestoreWeightParent()
	{
		parent_ = home_;
		isFrog_ = false;
		Show(Current());
	}

	// The clips the item models carry (Item.PlayTouch, PlayIdle, PlayDown).
	public void PlayTouch()
	{
		if(shown_) BtnAniMgr.Play(shown_, "Ba_Com_Touch");
	}

	public void PlayUp()
	{
		if(shown_) BtnAniMgr.Play(shown_, shown_.name + "_Idle");
	}

	public void PlayPick()
	{
		if(shown_) BtnAniMgr.Play(shown_, "Ba_Com_Down");
	}
}
