/*
 * Computes the points for each clear and keeps the running total, the clear count and the combo.
 * Score starts from the level's base score, or the fever score in fever mode, times the number of
 * dropped items. It adds a bonus fraction picked by the weight count, and, outside fever mode
 * only, a combo percentage and frog or box extras. It pushes the total to UIGame.Score and writes
 * a debug breakdown onto ItemManager.
 */
using System.Collections.Generic;

public class ScoreManager
{
	public uint baseScore_;
	public uint bestCombo_;
	public uint frogCount_;
	public uint chickCount_;
	public uint randBoxCount_;
	public uint clear_;
	private uint mCombo;

	public UIGame uiGame_;

	public uint totalScore_;
	public float nowScore_;

	/// <summary>
	/// The bonus fraction is indexed by weight count: index 0 gives none, 1 and 2 give 50%, and the
	/// fraction falls to 0 at index 8, which also serves every larger count after clamping.
	/// </summary>
	public List<float> weightScore_;

	public uint combo_
	{
		get { return mCombo; }
		set
		{
			// bestCombo_ only ever rises; resetting the combo to 0 leaves it untouched.
			if(bestCombo_ < value)
			{ bestCombo_ = value; }
			mCombo = value;
		}
	}

	public ScoreManager(UIGame uigame)
	{
		baseScore_ = 10;
		uiGame_ = uigame;
		weightScore_ = new List<float>();
		weightScore_.Add(0);
		weightScore_.Add(0.5f);
		weightScore_.Add(0.5f);
		weightScore_.Add(0.4f);
		weightScore_.Add(0.3f);
		weightScore_.Add(0.2f);
		weightScore_.Add(0.1f);
		weightScore_.Add(0.05f);
		weightScore_.Add(0);
	}

	public void Score(int weightCount, int itemLeft, int itemRight, bool isFrog, bool isRand)
	{
		// Without current level info nothing changes, not even the combo.
		if(LevelInfo.Now == null) { return; }

		baseScore_ = LevelInfo.Now.Score;
		float addWeight = 0;
		float addScore = 0;
		float addCombo = 0;

		// The combo holds only when each side has fewer than 5 dropped items.
		bool hasCombo = ( ( itemLeft < 5 && itemRight < 5 ) ? true : false );

		// 피버모드인 경우 기본 점수를 피버 모드로 대체
		if(uiGame_.gameMan_.FeverMode == true)
		{ nowScore_ = uiGame_.gameMan_.FeverScore; }
		else
		{ nowScore_ = baseScore_; }

		// 떨어진 아이템
		nowScore_ = nowScore_ * (itemLeft + itemRight);

		// 보너스
		if(weightCount > weightScore_.Count - 1) { weightCount = weightScore_.Count -1; }
		addWeight = weightScore_[weightCount];
		addScore = nowScore_ * addWeight;
		nowScore_ += addScore;

		// In fever mode the clear count, combo and frog or box extras are all skipped, so the
		// combo neither grows nor resets.
		if(uiGame_.gameMan_.FeverMode == false)
		{
			clear_++;
			
			// 콤보
			if(hasCombo)
			{
				// Example: base 10 with 3+2 items gives 50, weight count 3 adds 0.4 to reach 70,
				// combo 2 adds 70*2*0.01=1.4 to reach 71.4, and the total then grows by the
				// truncated 71.
				combo_++;
				addCombo = nowScore_ * combo_ * 0.01f;
				nowScore_ += addCombo;
			} else
			{
				combo_ = 0;
			}

			if(isFrog) { nowScore_ += LevelInfo.Now.Frog_Score; }
			if(isRand) { nowScore_ += LevelInfo.Now.Box_Score; }
		}

		// 총합
		totalScore_ += (uint)nowScore_;

		uiGame_.Score = totalScore_;

		// debug message
		string debugText = string.Format("combo     :{0,2}({1})\n" +		// 콤보(성공여부)
			"weight Cnt:{2,2}\n" +		// 고무줄의 와이어 갯수
			"item Count:{3,2}\n" +		// 떨어진 아이템의 갯수
			"bonus     :{4,2}\n" +		// 보너스
			"base Score:{5,2}\n" +		// 기본 점수
			"bonusScore:{6,2}\n" +		// 보너스 추가 점수
			"comboScore:{7,2}" +		// 콤보 추가 점수
			"{8}" +						// 개구리 점수상세
			"{9}" +						// 랜덤료드 점수상세
			"\nnow  Score:{10:N0}",	// 현재 증가된 점수
			hasCombo, combo_, weightCount, itemLeft + itemRight, addWeight, baseScore_, addScore, addCombo,
			isFrog ? string.Format("\nfrog Score:{0,2}", LevelInfo.Now.Frog_Score) : string.Empty,
			isRand ? string.Format("\nbox  Score:{0,2}", LevelInfo.Now.Box_Score) : string.Empty, nowScore_);
		// The breakdown is stored in ItemManager's combo_ string field, not shown by this class.
		uiGame_.gameMan_.GetComponent<ItemManager>().combo_ = debugText;
	}
}
