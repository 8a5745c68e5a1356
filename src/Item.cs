/*
 * Runs one falling item with a floating weight balloon and an optional coin. Init resets per-spawn
 * state and sets a coin roll, but builds the balloon and coin children only once, so later spawns
 * reuse them. Down turns physics on. The first collision, or falling below the respawn line, fires
 * the callbacks once. ShowNextStep and Hide move the balloon through numbered preview steps in
 * coroutines that share previewStep_. Reset pays out any pending bonuses and deactivates the
 * object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Item : MonoBehaviour
{
	/// <summary>
	/// Set on the first collision or when Update sees the item below respawnLine_, so onHit1_ is
	/// reached at most once per spawn.
	/// </summary>
	public bool firstHit1_;
	/// <summary>
	/// Set only by a collision; once true, later collisions are ignored and isHit reports true.
	/// </summary>
	private bool firstHit2_;


	private Transform		trans_;

	private		int		randomWeight_;
	private		int		weight_;
	private		float	center_;
	private		bool	isLeft_;
	/// <summary>
	/// Local y threshold below which Update fires onHit1_ without any collision.
	/// </summary>
	private		float	respawnLine_;

	public delegate void OnHit1 ();
	public delegate void OnHit2 (GameObject item, int weight, int randomWeight, bool isLeft, uint gold);
	private		OnHit1	onHit1_;
	private		OnHit2	onHit2_;
	
	private		GameObject	balloon_;
	private		Transform	balloonTrans_;
	private		Transform	balloonBack_;

	private		UIItemTouch	touch_;

	private		GameObject	coinGold_;
	private		Transform	coinGoldTrans_;
	private		GameObject	coinSilver_;
	private		Transform	coinSilverTrans_;
	
	/// <summary>
	/// Coin value held until Reset(true) pays it: 0, SILVER_UNIT or GOLD_UNIT.
	/// </summary>
	private		uint		gold_;

	// Preview State : 0 - Kid, 1 - Hide Balloon, 2 - Show Balloon, 3 - Pitching
	[HideInInspector]
	public	Transform	preview_;
	private	Vector3		balloonPosOrg_;
	[HideInInspector]
	public	int			previewStep_;

	[HideInInspector]
	public	static uint	GOLD_UNIT	= 100;
	[HideInInspector]
	public	static uint	SILVER_UNIT	= 15;

	#region Properties

	public bool isHit { get { return firstHit2_; } }

	#endregion


	public void Init (ItemInfo info, int randomWeight, bool isLeft, float respawnLine, OnHit1 onHit1, OnHit2 onHit2) {
		trans_ = transform;

		firstHit1_ = false;
		firstHit2_ = false;

		randomWeight_	= randomWeight;
		weight_			= info.WEIGHT;
		center_			= info.CENTER;
		isLeft_			= isLeft;
		respawnLine_	= respawnLine;

		onHit1_ = onHit1;
		onHit2_ = onHit2;

		// Runs only on the first Init, so the label text chosen below is only the initial text.
		if (!balloon_) {
			balloon_ = NGUITools.AddChild (gameObject);
			balloon_.name = "Balloon";
			balloonTrans_ = balloon_.transform;

			UISprite sprite = NGUITools.AddChild<UISprite> (balloon_);
			sprite.atlas = Resources.Load ("UI/Atlas/game_atlas", typeof(UIAtlas)) as UIAtlas;
			sprite.spriteName = "Game_IMG_WeightBG_02";
			sprite.depth = 0;
			sprite.MakePixelPerfect ();
			balloonBack_ = sprite.transform;

			UILabel label = NGUITools.AddChild<UILabel>(balloon_);
			label.trueTypeFont = Resources.Load ("UI/Font/NanumGothic-Bold") as Font;
			label.fontSize = 24;
			label.color = Color.black;
			// Shows the random weight when the view box is owned and the value is nonzero;
			// otherwise it shows the item weight, or "?" when that weight is 0.
			if (Database.itemBuy.hasViewBox_ && randomWeight_ != 0) {
				label.text = randomWeight_.ToString ();
			} else {
				label.text = info.WEIGHT == 0 ? "?" : (info.WEIGHT).ToString ();
			}
			label.depth = 1;

			balloonTrans_.localScale = Vector3.one * 0.005f;
		}

		// Refreshes the label on reused balloons, because the block above is skipped after the
		// first Init.
		if (Database.itemBuy.hasViewBox_ && randomWeight_ != 0) {
			balloon_.Get<UILabel> ("Label").text = randomWeight_.ToString ();
		}

		// Coins are created once, parented to the item and hidden until a roll turns one on.
		if (!coinGold_) {
			coinGold_ = Instantiate (Resources.Load ("Item/Coin_Gold")) as GameObject;
			coinGoldTrans_ = coinGold_.transform;
			coinGoldTrans_.parent = trans_;
			coinGoldTrans_.localScale = Vector3.one * 0.7f;
			coinGold_.SetActive (false);
		}

		if (!coinSilver_) {
			coinSilver_ = Instantiate (Resources.Load ("Item/Coin_Silver")) as GameObject;
			coinSilverTrans_ = coinSilver_.transform;
			coinSilverTrans_.parent = trans_;
			coinSilverTrans_.localScale = Vector3.one * 0.7f;
			coinSilver_.SetActive (false);
		}

		UpdateBalloon ();
		balloon_.SetActive (true);

		gold_ = 0;
		if (Database.userInfo.ucTutorial == 1) {
			// For example, f = 0.05 gives gold (gold_ = 100), f = 0.3 gives silver (gold_ = 15),
			// and f = 0.7 gives no coin.
			float f = Random.Range (0f, 1f);
			if (f < 0.1f) {
				gold_ = GOLD_UNIT;
				coinGold_.SetActive (true);
				coinSilver_.SetActive (false);
			} else if (f < 0.5f) {
				gold_ = SILVER_UNIT;
				coinGold_.SetActive (false);
				coinSilver_.SetActive (true);
			} else {
				coinGold_.SetActive (false);
				coinSilver_.SetActive (false);
			}
			UpdateCoins ();
		}

		PlayIdle ();

		// Starts each spawn with only the balloon visible, until Down or preview step 3 shows the
		// models.
		previewStep_ = 0;
		ShowModel (false);
	}

	private	List<GameObject>	models_;
	/// <summary>
	/// Objects with renderers are cached on the first call, so children added later are never
	/// toggled.
	/// </summary>
	public	void ShowModel (bool show) {
		if (models_ == null) {
			models_ = new List<GameObject> ();

			Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer> ();
			foreach (Renderer renderer in renderers) {
				models_.Add (renderer.gameObject);
			}
		}

		foreach (GameObject model in models_) {
			model.SetActive (show);
		}
	}

	void OnCollisionEnter (Collision collision) {
		if (firstHit2_) {
			return;
		}
		
		// firstHit1_ is set even when the callback is withheld, so Update cannot fire onHit1_
		// afterwards.
		if (!firstHit1_) {
			firstHit1_ = true;
			if (onHit1_ != null) {
				bool invoke = true;
				if (collision.collider) {
					Item item = collision.collider.GetComponent<Item> ();
					// Touching another item that has not yet been hit does not count as a landing
					// for onHit1_.
					if (item && !item.isHit) {
						invoke = false;
					}
				}
				if (invoke) {
					onHit1_ ();
				}
			}
		}
		
		firstHit2_ = true;
		balloon_.SetActive (false);
		if (onHit2_ != null) {
			onHit2_ (gameObject, weight_, randomWeight_, isLeft_, gold_);
		}

		// Releases the touch follower so it no longer tracks this item.
		if (touch_) {
			touch_.ResetTarget ();
			touch_ = null;
		}

		PlayDown ();
	}

	void Update () {
		// After the first hit, Update falls back to the idle clip once the down clip stops.
		if (firstHit1_) {
			if (!IsPlayingDown ()) {
				PlayIdle ();
			}
		} else {
			if (transform.localPosition.y < respawnLine_) {
				firstHit1_ = true;
				if (onHit1_ != null) {
					onHit1_ ();
				}
			}
		}

	}

	private void ToggleSide () {
		isLeft_ = !isLeft_;
		UpdateBalloon ();
		if (Database.userInfo.ucTutorial == 1) {
			UpdateCoins ();
		}
	}

	private void UpdateBalloon () {
		// Mirrors the balloon: when left, its back is turned 180° and it sits at x 0.4; otherwise
		// it sits at x -0.4. In both cases it is raised 0.15 above center_.
		balloonBack_.localEulerAngles = new Vector3 (0, isLeft_ ? 180f : 0f, 0);
		balloonTrans_.localPosition = new Vector3 (isLeft_ ? 0.4f : -0.4f, center_ + 0.15f, 0);
	}

	private void UpdateCoins () {
		// Coins sit on the side opposite the balloon, at z -1.
		Vector3 pos = new Vector3 (isLeft_ ? -0.24f : 0.24f, center_ + 0.1f, -1f);
		coinGoldTrans_.localPosition = pos;
		coinSilverTrans_.localPosition = pos;
	}

	public void ShowNextStep (int targetStep) {
		StartCoroutine (ShowPreview (targetStep));
	}

	/// <summary>
	/// Advances one step per loop pass with 0.2 s tweens, so a jump from 0 to 3 plays all three
	/// steps in order.
	/// </summary>
	private IEnumerator ShowPreview (int targetStep) {
		WaitForEndOfFrame waitEOF = new WaitForEndOfFrame ();
		yield return waitEOF;
		while (previewStep_ < targetStep) {
			++previewStep_;
			switch (previewStep_) {
			case 1:
				balloonPosOrg_ = balloonTrans_.localPosition;
				// Step 1 moves the balloon under preview_ and drops it from y 1.75 to 1. The
				// original local position is stored for the way back.
				balloonTrans_.parent = preview_;
				balloonTrans_.localPosition = new Vector3 (0f, 1.75f, 0f);
				iTween.MoveTo (balloon_, iTween.Hash (
					"y", 1f,
					"time", 0.2f,
					"islocal", true,
					"easetype", "linear"));
				yield return new WaitForSeconds (0.2f);
				break;
			case 2:
				iTween.MoveTo (balloon_, iTween.Hash (
					"y", 0.25f,
					"time", 0.2f,
					"islocal", true,
					"easetype", "linear"));
				yield return new WaitForSeconds (0.2f);
				break;
			case 3:
				ShowModel (true);
				iTween.MoveTo (balloon_, iTween.Hash (
					"y", -0.5f,
					"time", 0.2f,
					"islocal", true,
					"easetype", "linear"));
				yield return new WaitForSeconds (0.2f);
				// Example: with preview_ at y 5 and the stored local y 0.65, the balloon returns
				// once the item falls below 4.25.
				float y = preview_.position.y - balloonPosOrg_.y - 0.1f;
				while (true) {
					yield return waitEOF;
					if (y > trans_.position.y) {
						balloonTrans_.parent = trans_;
						iTween.MoveTo (balloon_, iTween.Hash (
							"position", balloonPosOrg_,
							"time", 0.2f,
							"islocal", true,
							"easetype", "linear"));
						break;
					}
				};
				break;
			}

		}
	}

	/// <summary>
	/// Puts the balloon back under the item so it is not left under preview_ while the item is
	/// inactive.
	/// </summary>
	public void Reset () {
		balloonTrans_.parent = trans_;
		trans_.localPosition = Vector3.zero;
		
		gameObject.SetActive (false);
	}

	public void Reset (bool isClear) {
		if (isClear) {
			if (gold_ > 0) {
				// Each bonus is zeroed after showing, so repeated clears do not pay it twice.
				BonusManager.Show (gameObject, BonusEvent.Type.GOLD, gold_);
				gold_ = 0;
			}
			if (randomWeight_ > 0) {
				BonusManager.Show (gameObject, BonusEvent.Type.RANDOM, LevelInfo.Now.Box_Score);
				randomWeight_ = 0;
			}
		}

		balloonTrans_.parent = trans_;
		trans_.localPosition = Vector3.zero;
		
		gameObject.SetActive (false);
	}

	public void Hide () {
		StartCoroutine (HidePreview ());
	}
	
	/// <summary>
	/// Runs the preview steps in reverse until step 0. Step 3 moves the balloon only if it is still
	/// under preview_.
	/// </summary>
	private IEnumerator HidePreview () {
		WaitForEndOfFrame waitEOF = new WaitForEndOfFrame ();
		yield return waitEOF;
		while (true) {
			switch (previewStep_) {
			case 3:
				if (balloonTrans_.parent != trans_) {
					iTween.MoveTo (balloon_, iTween.Hash (
						"y", 0.25f,
						"time", 0.2f,
						"islocal", true,
						"easetype", "linear"));
					yield return new WaitForSeconds (0.2f);
				}
				--previewStep_;
				break;
			case 2:
				iTween.MoveTo (balloon_, iTween.Hash (
					"y", 1f,
					"time", 0.2f,
					"islocal", true,
					"easetype", "linear"));
				yield return new WaitForSeconds (0.2f);
				--previewStep_;
				break;
			case 1:
				// Step 1 restores the parent and the stored position without a tween.
				balloonTrans_.parent = trans_;
				balloonTrans_.localPosition = balloonPosOrg_;
				--previewStep_;
				break;
			default:
				yield break;
			}
			
		}
	}

	/// <summary>
	/// With a touch, the touch follows the item's transform at center_. Without one, the models are
	/// shown at once.
	/// </summary>
	public void Down (UIItemTouch touch = null) {
		rigidbody.useGravity = true;
		collider.enabled = true;
		if (touch) {
			touch_ = touch;
			touch_.SetTarget (trans_, center_);
		} else {
			ShowModel (true);
		}
	}

	public void SetDownInfo (float drag, float respawnLine) {
		rigidbody.drag = drag;
		respawnLine_ = respawnLine;
	}

	public void QuickDown () {
		// Removes drag so the fixed downward speed of 10 is not slowed.
		rigidbody.drag = 0;
		rigidbody.velocity = new Vector3 (0f, -10f, 0f);
		PlayTouch ();
	}

	private void PlayIdle () {
		if (animation) {
			// The idle clip name comes from the GameObject name.
			animation.Play (name + "_Idle");
		}
	}

	private void PlayTouch () {
		if (animation) {
			animation.Play ("Ba_Com_Touch");
		}
	}

	private void PlayDown () {
		if (animation) {
			animation.Play ("Ba_Com_Down");
		}
	}

	/// <summary>
	/// Returns false when there is no Animation, so Update's PlayIdle call does nothing in that
	/// case.
	/// </summary>
	private bool IsPlayingDown () {
		if (animation) {
			return animation.IsPlaying ("Ba_Com_Down");
		}
		return false;
	}

}
