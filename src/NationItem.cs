/*
 * Builds one selectable country row in a scrolling list. Init registers the row by nation code,
 * looks up its NationInfo, and creates a content child holding a flag sprite and a name label.
 * Click, press and release are routed through UIButtonMessage components to onCenter, onPress and
 * onRelease, which center the row in its parent and scale the row and flag up and back with
 * tweens.
 */
using UnityEngine;
using System.Collections.Generic;

public class NationItem : InGrid
{
    public NationInfo Info_;

    public GameObject content_;
    public GameObject frame_;

	/// <summary>
	/// Rows keyed by nation code; Init throws if the same code is added twice.
	/// </summary>
	static public Dictionary<ushort, NationItem> grid_ = new Dictionary<ushort, NationItem>();

	void Awake()
	{
		if (grid_ == null)
			grid_ = new Dictionary<ushort, NationItem>();

		if (!atlas_.ContainsKey("grid"))
        	atlas_.Add("grid", (UIAtlas)Resources.Load("UI/Atlas/menu_grid", typeof(UIAtlas)));

        if (!atlas_.ContainsKey("flag"))
            atlas_.Add("flag", (UIAtlas)Resources.Load("UI/Atlas/flag", typeof(UIAtlas)));

        if (!fonts_.ContainsKey("NGEB"))
            fonts_.Add("NGEB", (UIFont)Resources.Load("UI/Font/NGEB", typeof(UIFont)));
	}

	public void Init(ushort nationCode)
    {
		Awake();

		grid_.Add(nationCode, this);

		Info_ = Table.GetNationInfoByCode()[nationCode];

        // The content child takes the row's layer so it renders with the row, and unit scale with
        // zero offset keeps child positions relative to the row.
        content_ = new GameObject();
        content_.layer = gameObject.layer;
        content_.name = "content";
        content_.transform.parent = gameObject.transform;
        content_.transform.localScale = Vector3.one;
        content_.transform.localPosition = Vector3.zero;

        frame_ = gameObject.Get("frame");

        // Depths: the flag gets ++depth + 100 = 111 and the label 12, so the flag draws above the
        // label.
        int depth = 10;
        // The collider is fitted to the row's widgets and then made 4 units taller;
        // UIDragScrollView lets drags on the row scroll the list.
        BoxCollider bc = NGUITools.AddWidgetCollider(gameObject, true);
        bc.size += new Vector3(0, 4, 0);

        gameObject.Add<UIDragScrollView>();

        UISprite sf = NGUITools.AddWidget<UISprite>(content_);
        sf.name = "flag";
        sf.transform.localPosition = new Vector3(-127, 0, 0);
        sf.atlas = atlas_["flag"];
        sf.spriteName = Info_.FLAG + ".gif";
        sf.depth = ++depth + 100;
        sf.MakePixelPerfect();
        // MakePixelPerfect sets the native size, then fixing the height at 24 with BasedOnHeight
        // rescales the width to keep the flag's proportions.
        sf.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
        sf.height = 24;

        UILabel label = NGUITools.AddWidget<UILabel>(content_);
        label.transform.localPosition = new Vector3(20, 0, 0);
        label.bitmapFont = fonts_["NGEB"];
        label.fontSize = 16;
        label.text = Info_.NAME;
        label.color = new Color(0.3137255f, 0.3137255f, 0.3137255f);
        label.overflowMethod = UILabel.Overflow.ResizeFreely;
        label.depth = ++depth;

        // Three components on the same object, each mapping one trigger to a method on this row by
        // name.
        UIButtonMessage bm;
        bm = gameObject.AddComponent<UIButtonMessage>();
        bm.target = gameObject;
        bm.trigger = UIButtonMessage.Trigger.OnClick;
        bm.functionName = "onCenter";

        bm = gameObject.AddComponent<UIButtonMessage>();
        bm.target = gameObject;
        bm.trigger = UIButtonMessage.Trigger.OnPress;
        bm.functionName = "onPress";

        bm = gameObject.AddComponent<UIButtonMessage>();
        bm.target = gameObject;
        bm.trigger = UIButtonMessage.Trigger.OnRelease;
        bm.functionName = "onRelease";
    }

    void onCenter()
    {
        SoundMgr.Play(SoundMgr.Type.UI, "SND_EFT_BTN_CLICK");

        // Requires the parent to carry UICenterOnChild2.
        transform.parent.Get<UICenterOnChild2>().CenterOn(transform);
    }

    void onPress()
    {
        // On press the row grows 20% vertically over 0.1 s and the flag to 1.44 by 1.2 over 0.2 s;
        // onRelease returns both to unit scale over 0.4 s.
        TweenScale.Begin(gameObject, 0.1f, new Vector3(1f, 1.2f, 1f));

        TweenScale.Begin(content_.Get("flag"), 0.2f, new Vector3(1.44f, 1.2f, 1f));
    }

    void onRelease()
    {
        TweenScale.Begin(gameObject, 0.4f, Vector3.one);

        TweenScale.Begin(content_.Get("flag"), 0.4f, Vector3.one);
    }
}
