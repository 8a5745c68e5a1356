/*
 * Drives the overlay panel stops_ and its child panels start, fever, timeOver, pause and add10sec,
 * turning on only the child that matches the state. Set(State) switches panels at once. The
 * coroutine Set also waits: for Pause and Add10 it polls IsPaused every 0.2 s and hides the panel
 * once the game is no longer paused. For the other states it schedules a close after closeTime and
 * clears state_ after stopTime. UIGame reads state_ to freeze its timer and route Escape, and the
 * Add10 countdown calls Pause when it runs out.
 */
using UnityEngine;
using System.Collections;

public class StopsManager
{
    /// <summary>
    /// Stored as a byte; None means no overlay.
    /// </summary>
    public enum State : byte
	{
		None, Start, Fever, TimeOver, Pause, Add10
	}

	public UIGame		uiGame_;
	public GameObject	stops_;
	public State		state_;

	public StopsManager(UIGame uigame, GameObject stops)
	{
		uiGame_ = uigame;
		stops_ = stops;
	}
	
	public void Set(State state)
	{
		state_ = state;
		if(state == State.None)
		{
			stops_.SetActive(false);
			return;
		}

		stops_.SetActive(true);
		stops_.Get("start").SetActive((state == State.Start));
		stops_.Get("fever").SetActive((state == State.Fever));
		stops_.Get("timeOver").SetActive((state == State.TimeOver));
		stops_.Get("pause").SetActive((state == State.Pause));
		stops_.Get("add10sec").SetActive((state == State.Add10));
	}
	
	public IEnumerator Set(State state, float closeTime, float stopTime = 0)
	{
		state_ = state;
		// For None this overload only records the state and leaves the panel as it is, unlike
		// Set(State), which hides it.
		if(state == State.None) { yield break; }

		// 10초 추가의 경우 별갯수 갱신
		if(state == State.Add10)
		{
			Database.USERInfo dbu = Database.userInfo;
			// The label shows the user's cash; when ucAddSecFlag is 0 the buy button is switched
			// to the free-chance sprite.
			stops_.Get<UILabel>("add10sec/star").text = string.Format("{0:N0}", dbu.Cash);
			if(dbu.ucAddSecFlag == 0)
			{ stops_.Get<UISprite>("add10sec/btnTimeBuy").spriteName = "Menu_B_FreeChance_Normal"; }
		}

		stops_.SetActive(true);
		stops_.Get("start").SetActive((state == State.Start));
		stops_.Get("fever").SetActive((state == State.Fever));
		stops_.Get("timeOver").SetActive((state == State.TimeOver));
		stops_.Get("pause").SetActive((state == State.Pause));
		stops_.Get("add10sec").SetActive((state == State.Add10));
		
		if(state == State.Pause)
		{
			// The Pause panel stays up until IsPaused turns false, then hides itself and clears
			// state_.
			while(uiGame_.gameMan_.IsPaused())
			{ yield return new WaitForSeconds(0.2f); }
			
			stops_.SetActive(false);
			state_ = State.None;
		} else if(state == State.Add10)
		{
			// Start Animation
			uiGame_.StartCoroutine(stops_.Get<Animation>("add10sec/timeOver").Play("Ui_ExtraTime", false, null));

			// 닫기 타이머
			uiGame_.StartCoroutine(SetStopCloseAdd10());

			while(uiGame_.gameMan_.IsPaused())
			{ yield return new WaitForSeconds(0.2f); }
			
			stops_.SetActive(false);
			state_ = State.None;
		} else
		{
			uiGame_.StartCoroutine(SetStopClose(closeTime));

			// Closing and state reset run on separate clocks: Fever (1.6, 1.2) clears state_ after
			// 1.2 s but hides the panel at 1.6 s, while Start and TimeOver use 2 s for both.
			yield return new WaitForSeconds(stopTime);
			state_ = State.None;
		}
	}

	public IEnumerator SetStopCloseAdd10()
	{
		int count = 10;
		UISprite uiSprite = stops_.Get<UISprite>("add10sec/count");
		
		float _timeAtLastFrame = 0;
		float _timeAtCurrentFrame = 0;
		float deltaTime = 0;
		
		// Real time is used, not scaled game time, so the countdown advances even if game time is
		// stopped.
		_timeAtLastFrame = Time.realtimeSinceStartup;
		
		while(count > 0)
		{
			_timeAtCurrentFrame = Time.realtimeSinceStartup;
			deltaTime = _timeAtCurrentFrame - _timeAtLastFrame;
			
			// Example: 3.7 s elapsed gives count 7 and sprite Menu_IMG_TimeCount_07; after 10 s
			// count reaches 0 and the loop ends.
			count = 10 - (int)deltaTime;
			uiSprite.spriteName = string.Format("Menu_IMG_TimeCount_{0,2:D2}", count);
			uiSprite.MakePixelPerfect();
			
			yield return new WaitForEndOfFrame();

			// If the game is unpaused, by buying time or giving up, the countdown stops without
			// calling Pause.
			if(!uiGame_.gameMan_.IsPaused())
			{ yield break; }
		}
		
		// Reached only when the full 10 s pass while the game is still paused.
		uiGame_.gameMan_.Pause();
	}
	
	public IEnumerator SetStopClose(float closeTime = 0)
	{
		yield return new WaitForSeconds(closeTime);
		
		stops_.SetActive(false);
	}
}
