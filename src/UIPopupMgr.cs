/*
 * Manages a single popup layer under the 2D UI root: a dimming cover, a waiting indicator, a
 * fading debug text line and a stack of modal popups. It creates itself on first use, and the
 * static entry points forward to that one instance. Each modal helper fills in the popup's text,
 * fades the cover in if it was off, and pushes the popup. It then polls every 0.5 s until YesNo
 * records an answer, fades the cover out if it turned it on, and pops the popup. A push raises the
 * cover depth by 10 and moves the cover and popup in z, and a pop undoes the same amounts, so
 * every show needs a matching hide.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class UIPopupMgr : MonoBehaviour
{
    static UIPopupMgr s_Inst = null;
    /// <summary>
    /// Uses an existing component in the scene if there is one, otherwise creates a GameObject
    /// carrying one. Init runs only when the cached reference was null, so the UI lookups happen
    /// once per cached instance.
    /// </summary>
    static UIPopupMgr Inst
    {
        get
        {
            if (s_Inst == null)
            {
                s_Inst = FindObjectOfType(typeof(UIPopupMgr)) as UIPopupMgr;

                if (s_Inst == null)
                {
                    var obj = new GameObject("UIPopupMgr");
                    s_Inst = obj.AddComponent(typeof(UIPopupMgr)) as UIPopupMgr;
                }

                if (s_Inst) s_Inst.Init();
            }

            return s_Inst;
        }
    }

    /// <summary>
    /// Clearing the cache on quit means any later access searches or creates again instead of using
    /// a stale reference.
    /// </summary>
    void OnApplicationQuit()
    {
        s_Inst = null;
    }

    /// <summary>
    /// Holds one popup's answer, which starts at READY, and an optional callback that receives the
    /// answer when it is set.
    /// </summary>
    public class PopupInfo
    {
        public PopupInfo(Action<int> onClose)
        {
            yesNo_ = READY;
            onClose_ = onClose;
        }

        public int yesNo_;
        public Action<int> onClose_;
    }

    /// <summary>
    /// READY (0) means unanswered, and every wait loop below keeps polling while the answer equals
    /// it.
    /// </summary>
    public const int READY = 0;
    public const int YES = 1;
    public const int NO = -1;

    public GameObject goPopupMgr_;
    public GameObject goSceneMgr_;

    public GameObject uiRoot_;
    public GameObject uiPopup_;

    GameObject debug_;
    GameObject typeText_;

    UIPanel CoverPanel_;
    GameObject Cover_;
    GameObject Wait_;

    GameObject typePopupYesNo_;
    GameObject typePopupImageYesNo_;
    GameObject typePopupYes_;
    GameObject typePopupMsg_;

    GameObject typePopup_;

    /// <summary>
    /// popupList_ is the stack, with its last element on top. popupInfo_ is keyed by the same
    /// objects, so showing a popup that is already open throws on Dictionary.Add.
    /// </summary>
    List<GameObject> popupList_ = new List<GameObject>();
    Dictionary<GameObject, PopupInfo> popupInfo_ = new Dictionary<GameObject, PopupInfo>();

    void Init()
    {
        // Keeps the manager and its popup UI alive across scene loads.
        DontDestroyOnLoad(gameObject);
        goPopupMgr_ = gameObject;

        Set();
    }

    PopupInfo GetTopPopupInfo()
    {
        // With an empty stack this returns a new throwaway record: reading YesNo gives READY, and
        // setting it changes nothing that is kept.
        if (popupList_.Count == 0)
        {
            return new PopupInfo(null);
        }

        return popupInfo_[popupList_[popupList_.Count - 1]];
    }

    /// <summary>
    /// Setting this answers the top popup once and calls its close callback; the waiting coroutine
    /// then sees a non-READY value and closes it. A popup already answered keeps its answer.
    /// </summary>
    public static int YesNo {
        get
        {
            return Inst.GetTopPopupInfo().yesNo_;
        }

        set
        {
            PopupInfo info = Inst.GetTopPopupInfo();
            if (info.yesNo_ != READY)
            {
                return;
            }
            info.yesNo_ = value;

            if (info.onClose_ != null)
            {
                info.onClose_(info.yesNo_);
            }
        }
    }
    
    void Set()
    {
        // The lookups run only while uiRoot_ is null, so the repeated Set calls from each entry
        // point cost little after the first. If no object has the root's name, the transform
        // access below throws.
        if (uiRoot_ == null)
        {
            uiRoot_ = GameObject.Find("UI Root (2D)");

            String str = "ui_popup";

            // A root with a parent hands setup to the parent through Init; a root without one sets
            // itself up through InitInGame.
            if (uiRoot_.transform.parent)
            {
                goSceneMgr_ = uiRoot_.transform.parent.gameObject;
                goSceneMgr_.Add<UIBaseEx>().Init(str, goSceneMgr_);
            }
            else
            {
                goSceneMgr_ = uiRoot_;
                goSceneMgr_.Add<UIBaseEx>().InitInGame(str, uiRoot_);
            }

            uiPopup_ = uiRoot_.Get(str);
            debug_ = uiPopup_.Get("debug");
            typeText_ = debug_.Get("text");

            // These resolve the cover panel, the cover and waiting objects, and the four popup
            // templates from child paths of the popup UI.
            CoverPanel_ = uiPopup_.Get<UIPanel>("cover");
            Cover_ = uiPopup_.Get("cover/cover");
            Wait_ = uiPopup_.Get("cover/waiting");
            typePopupYesNo_ = uiPopup_.Get("popupYesNo");
            typePopupImageYesNo_ = uiPopup_.Get("popupImageYesNo");
            typePopupYes_ = uiPopup_.Get("popupYes");
            typePopupMsg_ = uiPopup_.Get("popupMsg");
        }
    }

	public static bool CloseOpened()
	{
		return Inst.CloseOpened_();
	}

	/// <summary>
	/// Answers the top popup with NO unless it is already answered; returns false when nothing is
	/// open or the top popup is inactive.
	/// </summary>
	bool CloseOpened_()
	{
		if ( !IsOpened() )
			return false;
		
		YesNo = NO;
		
		return true;
	}

    /// <summary>
    /// Only the top of the stack is checked; this returns false for an empty stack or an inactive
    /// top popup.
    /// </summary>
    bool IsOpened()
    {
        if (popupList_.Count == 0)
        {
            return false;
        }

        return popupList_[popupList_.Count - 1].activeSelf;
    }

    IEnumerator _Wait(float time, bool ignoretimescale)
    {
        // 일시정지
        if (ignoretimescale) {
            var endTime = Time.realtimeSinceStartup + time;
            while (Time.realtimeSinceStartup < endTime)
            {
                yield return null;
            }
        }
        else {
            yield return new WaitForSeconds(time);
        }
    }

    public static void SetText(string str)
    {
        Inst.SetText_(str);
    }

    void SetText_(string str)
    {
        Set();

        // An empty label means no fade is running, so a new one starts. Otherwise only the text is
        // replaced and alpha is reset to 1, which the running loop notices and answers with a
        // fresh 2 s hold.
        if (typeText_.Get<UILabel>().text == string.Empty)
        {
            StartCoroutine(Cor_SetText(str));
        }
        else
        {
            debug_.Get<UIPanel>().alpha = 1.0f;
            typeText_.Get<UILabel>().text = str;
        }
    }

    IEnumerator Cor_SetText(string str)
    {
        yield return new WaitForFixedUpdate();

        debug_.Get<UIPanel>().alpha = 1.0f;
        typeText_.Get<UILabel>().text = str;

        yield return new WaitForSeconds(2);
        // Alpha drops by 0.05 every 0.1 s, so a full fade from 1 takes about 20 steps, roughly 2
        // s, after the first 2 s hold.
        while (debug_ && debug_.Get<UIPanel>().alpha > 0)
        {
            if (debug_)
                debug_.Get<UIPanel>().alpha -= 0.05f;

            yield return new WaitForSeconds(0.1f);

            // Alpha equals 1 here only if SetText_ reset it during the last step.
            if ((debug_) && (debug_.Get<UIPanel>().alpha == 1.0f))
                yield return new WaitForSeconds(2);
        }

        // Clearing the text lets the next SetText_ start a new coroutine.
        if (typeText_)
            typeText_.Get<UILabel>().text = string.Empty;
    }

    public static void Cover_On()
    {
        Inst.Cover_On_();
    }

    void Cover_On_()
    {
        Set();
        StartCoroutine(Tween_Cover_On());
    }

    public static void Cover_Off()
    {
        Inst.Cover_Off_();
    }

    void Cover_Off_()
    {
        Set();
        StartCoroutine(Tween_Cover_Off());
    }

    public static void Wait_On()
    {
        Inst.Wait_On_();
    }
    
    void Wait_On_()
    {
        Wait_.SetActive(true);
    }
    
    public static void Wait_Off()
    {
        Inst.Wait_Off_();
    }
    
    void Wait_Off_()
    {
        Wait_.SetActive(false);
    }

    /// <summary>
    /// Callers pass (10, -200) when pushing and (-10, 200) when popping, so the cover climbs 10
    /// depth and 200 z units toward the camera for each open popup. For example, cover depth 5
    /// becomes 15 and then 25.
    /// </summary>
    void Cover_Depth( int depth, float zOffset = 0.0f)
    {
        Set();
        CoverPanel_.depth += depth;

        if (zOffset != 0.0f)
        {
            Transform transCover = Cover_.transform;
            Vector3 posCover = transCover.localPosition;
            posCover.z += zOffset;
            transCover.localPosition = posCover;
        }
    }

    IEnumerator Tween_Cover_On(bool ignoretimescale = false)
    {
        float tweenTime = 0.5f;
        // The cover fades to half alpha. Tween_Cover_Off deactivates it only after its wait, so
        // the fade-out stays visible.
        TweenAlpha.Begin(Cover_, tweenTime, 0.5f);
        Cover_.SetActive( true );
        yield return StartCoroutine(_Wait(tweenTime, ignoretimescale));
    }

    IEnumerator Tween_Cover_Off(bool ignoretimescale = false)
    {
        float tweenTime = 0.5f;
        TweenAlpha.Begin(Cover_, tweenTime, 0.0f);
        yield return StartCoroutine(_Wait(tweenTime, ignoretimescale));
        Cover_.SetActive(false);
    }

    IEnumerator Tween_Popup_On(GameObject popup, bool ignoretimescale = false)
    {
        popup.SetActive(true);

        float tweenTime = 0.5f;

        popup.transform.localScale = Vector3.zero;
        // Scales the popup up from zero with the same time basis as the wait, so the coroutine
        // ends when the tween does.
        iTween.ScaleTo(popup, iTween.Hash("time", tweenTime, "islocal", true, "x", 1, "y", 1, "z", 1, "easetype", iTween.EaseType.easeOutQuart, "ignoretimescale", ignoretimescale));

        yield return StartCoroutine(_Wait(tweenTime, ignoretimescale));
    }

    IEnumerator Tween_Popup_Off(GameObject popup, bool ignoretimescale = false)
    {
        float tweenTime = 0.5f;
        popup.transform.localScale = Vector3.one;
        iTween.ScaleTo(popup, iTween.Hash("time", tweenTime, "islocal", true, "x", 0, "y", 0, "z", 0, "easetype", iTween.EaseType.easeOutQuart, "ignoretimescale", ignoretimescale));

        yield return StartCoroutine(_Wait(tweenTime, ignoretimescale));
        popup.SetActive(false);
    }

    IEnumerator ShowPopup_(GameObject popup, Action<int> onClose, bool tween, bool ignoretimescale)
    {
        //코루틴에서 UIpanel접근관련 예외처리
        yield return new WaitForEndOfFrame();
        
        // Pushes the popup and traces its offsets. If the cover depth is 5, it becomes 15, and
        // each panel in the popup gains 15 - 10 = 5. The popup's z drops by 200 times the new
        // stack size: 200 for the first popup, 400 for the second.
        popupList_.Add(popup);
        popupInfo_.Add(popup, new PopupInfo(onClose));

        Cover_Depth(10, -200.0f);
        
        Transform trans = popup.transform;
        Vector3 pos = trans.localPosition;
        pos.z -= popupList_.Count * 200.0f;
        trans.localPosition = pos;


        UIPanel[] panels = popup.GetComponentsInChildren<UIPanel>(true);
        foreach ( UIPanel panel in panels)
        {
            panel.depth += CoverPanel_.depth - 10;
        }

        if ( tween )
        {
            yield return StartCoroutine(Tween_Popup_On(popup, ignoretimescale));
        }
        else
        {
            popup.SetActive(true);
        }
    }

    IEnumerator HidePopup_(GameObject popup, bool tween, bool ignoretimescale)
    {
        // An empty stack returns without changing depths or positions.
        if (popupList_.Count == 0)
        {
            yield break;
        }
        
        if (tween)
        {
            yield return StartCoroutine(Tween_Popup_Off(popup, ignoretimescale));
        }
        else
        {
            popup.SetActive(false);
        }
        
        // The panel and z offsets are subtracted using the current cover depth and stack size.
        // They undo the push only when this popup is on top and the cover depth has not changed
        // since it was pushed. The popup is removed from the stack last, so it stays listed while
        // it animates out.
        UIPanel[] panels = popup.GetComponentsInChildren<UIPanel>(true);
        foreach (UIPanel panel in panels)
        {
            panel.depth -= CoverPanel_.depth - 10;
        }
        
        Transform trans = popup.transform;
        Vector3 pos = trans.localPosition;
        pos.z += popupList_.Count * 200.0f;
        trans.localPosition = pos;
        
        Cover_Depth(-10, 200.0f);
        
        popupInfo_.Remove(popup);
        popupList_.Remove(popup);
    }

    /// <summary>
    /// Returns the enumerator without starting it; nothing happens until the caller runs it, for
    /// example with StartCoroutine. The other static wrappers work the same way.
    /// </summary>
    public static IEnumerator SetYesNo(string str, Action<int> onClose, bool ignoretimescale = false)
    {
        return Inst.SetYesNo_(str, onClose, ignoretimescale);
    }

    IEnumerator SetYesNo_(string str, Action<int> onClose, bool ignoretimescale)
    {
        Set();

        // Only the call that found the cover off turns it off again, so nested popups share one
        // cover. The cover tweens are started without waiting, so they run alongside the popup's
        // scale tween.
        bool cover = !Cover_.activeSelf;

        UILabel label = typePopupYesNo_.Get<UILabel>("text");
        label.text = str;

        if (cover)
        {
			StartCoroutine(Tween_Cover_On(ignoretimescale));
        }

        yield return StartCoroutine(ShowPopup_(typePopupYesNo_, onClose, true, ignoretimescale));

        // YesNo always writes to the top popup, so this loop ends only once this popup is on top
        // when it is answered. An answer can take up to 0.5 s to be noticed.
        PopupInfo info = popupInfo_[typePopupYesNo_];

        while (info.yesNo_ == READY)
        {
            yield return StartCoroutine (_Wait(0.5f, ignoretimescale));
        }

        if (cover)
        {
			StartCoroutine(Tween_Cover_Off(ignoretimescale));
        }

        yield return StartCoroutine(HidePopup_(typePopupYesNo_, true, ignoretimescale));
    }

    public static IEnumerator SetImageYesNo(string image, string str, Action<int> onClose, bool ignoretimescale = false)
    {
        return Inst.SetImageYesNo_(image, str, onClose, ignoretimescale);
    }

    IEnumerator SetImageYesNo_(string image, string str, Action<int> onClose, bool ignoretimescale)
    {
        Set();

        bool cover = !Cover_.activeSelf;

        // Same flow as SetYesNo_, with a sprite name set on the image child as well.
        UISprite symbol = typePopupImageYesNo_.Get<UISprite>("image");
        symbol.spriteName = image;

        UILabel label = typePopupImageYesNo_.Get<UILabel>("text");
        label.text = str;

        if (cover)
        {
			StartCoroutine(Tween_Cover_On(ignoretimescale));
        }

        yield return StartCoroutine(ShowPopup_(typePopupImageYesNo_, onClose, true, ignoretimescale));

        PopupInfo info = popupInfo_[typePopupImageYesNo_];

        while (info.yesNo_ == READY)
        {
            yield return StartCoroutine(_Wait(0.5f, ignoretimescale));
        }

        if (cover)
        {
			StartCoroutine(Tween_Cover_Off(ignoretimescale));
        }

        yield return StartCoroutine(HidePopup_(typePopupImageYesNo_, true, ignoretimescale));
    }

    public static IEnumerator SetYes(string str)
    {
        return Inst.SetYes_(str);
    }

    IEnumerator SetYes_(string str)
    {
        Set();

        bool cover = !Cover_.activeSelf;

        UILabel label = typePopupYes_.Get<UILabel>("text");
        label.text = str;

        if (cover)
        {
            StartCoroutine(Tween_Cover_On());
        }

        // No close callback is registered, and only scaled time is used, so this popup stalls
        // while Time.timeScale is 0.
        yield return StartCoroutine(ShowPopup_(typePopupYes_, null, true, false));

        PopupInfo info = popupInfo_[typePopupYes_];

        while (info.yesNo_ == READY)
        {
            yield return new WaitForSeconds(0.5f);
        }

        if (cover)
        {
            StartCoroutine(Tween_Cover_Off());
        }

        yield return StartCoroutine(HidePopup_(typePopupYes_, true, false));
    }

    public static IEnumerator SetMsg(string str, float delay = 2.0f)
    {
        return Inst.SetMsg_(str, delay);
    }

    IEnumerator SetMsg_(string str, float delay)
    {
        Set();

        bool cover = !Cover_.activeSelf;

        UILabel label = typePopupMsg_.Get<UILabel>("text");
        label.text = str;

        if (cover)
        {
            StartCoroutine(Tween_Cover_On());
        }

        yield return StartCoroutine(ShowPopup_(typePopupMsg_, null, true, false));

        PopupInfo info = popupInfo_[typePopupMsg_];

        // The popup closes on an answer or after delay seconds, checking every tenth of delay. The
        // default 2.0 gives up to 10 checks at 0.2 s. A delay of zero or less skips the loop and
        // closes at once.
        float time = 0.0f;
        float checkTime = delay * 0.1f;

        while (info.yesNo_ == READY && (time < delay))
        {
            yield return new WaitForSeconds(checkTime);
            time += checkTime;
        }

        if (cover)
        {
            StartCoroutine(Tween_Cover_Off());
        }

        yield return StartCoroutine(HidePopup_(typePopupMsg_, true, false));
    }

    public static IEnumerator ShowPopup(GameObject go, bool ignoretimescale = false)
    {
        return Inst.ShowPopup_(go, ignoretimescale);
    }

    IEnumerator ShowPopup_(GameObject go, bool ignoretimescale)
    {
        Set();

        bool cover = !Cover_.activeSelf;

        // typePopup_ holds the caller's object while it is open and is cleared after the hide.
        typePopup_ = go;

        if (cover)
        {
            StartCoroutine(Tween_Cover_On(ignoretimescale));
        }

        yield return StartCoroutine(ShowPopup_(typePopup_, null, true, ignoretimescale));

        PopupInfo info = popupInfo_[typePopup_];

        while (info.yesNo_ == READY)
        {
            yield return StartCoroutine(_Wait(0.5f, ignoretimescale));
        }

        if (cover)
        {
            StartCoroutine(Tween_Cover_Off(ignoretimescale));
        }

        yield return StartCoroutine(HidePopup_(typePopup_, true, ignoretimescale));

        typePopup_ = null;
    }

    /// <summary>
    /// Only pushes the popup: there is no cover and no wait. The caller must close it with
    /// HidePopup, and an answer set through YesNo only calls onClose.
    /// </summary>
    public static IEnumerator ShowPopup(GameObject popup, Action<int> onClose, bool tween = true, bool ignoretimescale = false)
    {
        return Inst.ShowPopup_(popup, onClose, tween, ignoretimescale);
    }

    public static IEnumerator HidePopup(GameObject popup, bool tween = true, bool ignoretimescale = false)
    {
        return Inst.HidePopup_(popup, tween, ignoretimescale);
    }

    public static IEnumerator ShowError(uint result)
    {
        return Inst.ShowError_(result);
    }

    IEnumerator ShowError_(uint result)
    {
        // Builds the text from Table.GetErr plus the numeric code; a result of 5 gives the table
        // text followed by a line reading (Error = 5). It is then shown as a single-button popup.
        string str = string.Format("{0}\n(Error = {1})", Table.GetErr(result), result);
        return SetYes_(str);
    }
}
