/*
 * Builds a floating bonus popup for gold, score or time out of NGUI widgets added as children,
 * then raises and fades it. Init creates the widgets for one kind and starts the tween. Set later
 * finds the same widgets by child name, changes their content and replays the tween. The static
 * depth_ counter is shared by every popup, so each showing draws above earlier ones. The atlas and
 * fonts are loaded once into the atlas_ and fonts_ dictionaries from InGrid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BonusEvent : InGrid
{
    /// <summary>
    /// The aliases share the three real values, so a switch on Type sends Left and RANDOM to the
    /// Score case and AddTime to Time. End and Max both equal 3 and match no case in Init or Set,
    /// so they only replay the tween.
    /// </summary>
    public enum Type : byte
    {
        Gold,
        Score,
        Time,
        End,
        // Other names the callers use for these kinds.
        Max = End,
        GOLD = Gold,
        Left = Score,       // the frog bonus, LevelInfo.Frog_Score
        RANDOM = Score,     // the random box bonus, LevelInfo.Box_Score
        AddTime = Time,     // LevelInfo.Plus_Time seconds
    }

    /// <summary>
    /// Every widget Init creates goes into these lists, so Cor_Tween can reset depth and alpha on
    /// each one at every replay.
    /// </summary>
    private List<UISprite> spriteList = new List<UISprite>();
    private List<UILabel> labelList = new List<UILabel>();
    /// <summary>
    /// Only grows, across all instances; each widget gets the next value whenever a tween starts.
    /// </summary>
    private static int depth_ = 0;

    /// <summary>
    /// The ContainsKey checks make repeated calls harmless, since Dictionary.Add throws on a key
    /// already present.
    /// </summary>
    void Awake()
    {
        if (!atlas_.ContainsKey("game"))
        {
            atlas_.Add("game", Resources.Load("UI/Atlas/game_atlas", typeof(UIAtlas)) as UIAtlas);
        }
        
        if(!fonts_.ContainsKey("GoldBonus"))
        {
            fonts_.Add("GoldBonus", Resources.Load("UI/Font/game_Menu_T_GoldBonus", typeof(UIFont)) as UIFont);
        }
        
        if(!fonts_.ContainsKey("TimeBonus"))
        {
            fonts_.Add("TimeBonus", Resources.Load("UI/Font/game_Menu_T_TimeBonus", typeof(UIFont)) as UIFont);
        }
    }
    
    public void Init(Type type, uint value, bool destroy)
    {
        // Called explicitly so the atlas and fonts exist even if Unity has not yet run Awake on
        // this object.
        Awake();
        
        switch (type)
        {
        case Type.Gold:
            Init_Gold(value);
            break;
        case Type.Score:
            Init_Score(value);
            break;
        case Type.Time:
            Init_Time(value);
            break;
        }

        Tween(destroy);
    }

    /// <summary>
    /// The icon sits 10 units above centre and the label 10 below; a value of 250 shows "+250".
    /// </summary>
    void Init_Gold(uint value)
    {
        UISprite sprite = NGUITools.AddWidget<UISprite>(gameObject);
        sprite.gameObject.name = "name";
        sprite.transform.localPosition = new Vector3(0f, 10f, 0f);
        sprite.atlas = atlas_["game"];
        sprite.spriteName = "Game_Play_GoldBonus";
        sprite.MakePixelPerfect();
        spriteList.Add(sprite);

        UILabel label = NGUITools.AddWidget<UILabel>(gameObject);
        label.gameObject.name = "label";
        label.transform.localPosition = new Vector3(0f, -10f, 0f);
        label.bitmapFont = fonts_["GoldBonus"];
        label.fontSize = label.defaultFontSize;
        label.text = string.Format("+{0}", value);
        label.overflowMethod = UILabel.Overflow.ResizeFreely;
        label.MakePixelPerfect();
        labelList.Add(label);
    }
    
    /// <summary>
    /// Always creates both a sprite named "sprite" and a label named "label" and leaves only one of
    /// them active, so Set_Score can switch between them later.
    /// </summary>
    void Init_Score(uint value)
    {
        UISprite sprite = NGUITools.AddWidget<UISprite>(gameObject);
        sprite.gameObject.name = "name";
        sprite.transform.localPosition = new Vector3(0f, 10f, 0f);
        sprite.atlas = atlas_["game"];
        sprite.spriteName = "Game_Play_ScoreBonus";
        sprite.MakePixelPerfect();
        spriteList.Add(sprite);

        UILabel label;

		bool hasSprite = true;
        string spriteName = "Game_Play_ScoreBonus_";
        // Only these seven values have a drawn image, from 100 with suffix 01 up to 5000 with 07,
        // so 1500 gives Game_Play_ScoreBonus_04. Any other value falls back to the text label.
        switch(value)
        {
        case 100:
            spriteName += "01";
            break;
        case 500:
            spriteName += "02";
            break;
        case 1000:
            spriteName += "03";
            break;
        case 1500:
            spriteName += "04";
            break;
        case 2000:
            spriteName += "05";
            break;
        case 3000:
            spriteName += "06";
            break;
        case 5000:
            spriteName += "07";
            break;
        default:
            hasSprite = false;
            break;
        }

		sprite = NGUITools.AddWidget<UISprite>(gameObject);
		sprite.gameObject.name = "sprite";
		sprite.transform.localPosition = new Vector3(0f, -10f, 0f);
		sprite.atlas = atlas_["game"];
		sprite.spriteName = spriteName;
		sprite.MakePixelPerfect();
		spriteList.Add(sprite);

        label = NGUITools.AddWidget<UILabel>(gameObject);
        label.gameObject.name = "label";
        label.transform.localPosition = new Vector3(0f, -10f, 0f);
        label.bitmapFont = fonts_["GoldBonus"];
        label.fontSize = label.defaultFontSize;
        label.text = string.Format("+{0}", value);
        label.overflowMethod = UILabel.Overflow.ResizeFreely;
        label.MakePixelPerfect();
		labelList.Add(label);
        
		// Example: 500 hides the label and shows the image; 750 hides the image and shows "+750".
		if(hasSprite)
		{
			label.gameObject.SetActive(false);
		}
		else
		{
			sprite.gameObject.SetActive(false);
		}
    }
    
    void Init_Time(uint value)
    {
        UISprite sprite = NGUITools.AddWidget<UISprite>(gameObject);
        sprite.gameObject.name = "name";
        sprite.transform.localPosition = new Vector3(0f, 10f, 0f);
        sprite.atlas = atlas_["game"];
        sprite.spriteName = "Game_Play_TimeBonus";
        sprite.MakePixelPerfect();
        spriteList.Add(sprite);

        UILabel label = NGUITools.AddWidget<UILabel>(gameObject);
        label.gameObject.name = "label";
        label.transform.localPosition = new Vector3(0f, -10f, 0f);
        label.bitmapFont = fonts_["TimeBonus"];
        label.fontSize = label.defaultFontSize;
        label.text = string.Format("+{0}", value);
        label.overflowMethod = UILabel.Overflow.ResizeFreely;
        label.MakePixelPerfect();
        labelList.Add(label);
    }
    
    /// <summary>
    /// Needs an earlier Init with the same type on this object, because the Set_ methods look up
    /// children by the names Init gave them. A missing child makes Get return null.
    /// </summary>
    public void Set(Type type, uint value)
    {
        switch (type)
        {
        case Type.Gold:
            Set_Gold(value);
            break;
        case Type.Score:
            Set_Score(value);
            break;
        case Type.Time:
            Set_Time(value);
            break;
        }

        Tween(false);
    }

    void Set_Gold(uint value)
    {
        UILabel label = gameObject.Get<UILabel>("label");
        label.text = string.Format("+{0}", value);
    }
    
    /// <summary>
    /// Repeats the value-to-suffix mapping of Init_Score and toggles which widget is active, so a
    /// popup first shown as text can switch to an image and back.
    /// </summary>
    void Set_Score(uint value)
    {
        UISprite sprite;
        UILabel label;

        bool hasSprite = true;
        string spriteName = "Game_Play_ScoreBonus_";
        switch(value)
        {
        case 100:
            spriteName += "01";
            break;
        case 500:
            spriteName += "02";
            break;
        case 1000:
            spriteName += "03";
            break;
        case 1500:
            spriteName += "04";
            break;
        case 2000:
            spriteName += "05";
            break;
        case 3000:
            spriteName += "06";
            break;
        case 5000:
            spriteName += "07";
            break;
        default:
            hasSprite = false;
            break;
        }

        sprite = gameObject.Get<UISprite>("sprite");
        label = gameObject.Get<UILabel>("label");
        
        if(hasSprite)
        {
            sprite.gameObject.SetActive(true);
            sprite.spriteName = spriteName;
            label.gameObject.SetActive(false);
        }
        else
        {
            label.gameObject.SetActive(true);
            label.text = string.Format("+{0}", value);
            sprite.gameObject.SetActive(false);
        }
    }

    void Set_Time(uint value)
    {
        UILabel label = gameObject.Get<UILabel>("label");
        label.text = string.Format("+{0}", value);
    }
    
    void Tween(bool destroy)
    {
        // A Unity coroutine cannot start on an inactive GameObject, so the popup is activated
        // first. This also re-shows a popup that the previous tween hid.
        gameObject.SetActive(true);
        StartCoroutine(Cor_Tween(destroy));
    }
    
    /// <summary>
    /// Timeline: the popup rises from its local origin to y=100 over 3 s. At 1 s every widget
    /// starts fading to alpha 0 over 2 s, so the rise and the fade both end at 3 s, when the popup
    /// is deactivated.
    /// </summary>
    IEnumerator Cor_Tween(bool destroy)
    {
        float upTime = 3f;
        float hideStartTime = 1f;
        float hideTime = 2f;
        
        foreach (UISprite sprite in spriteList)
        {
            // Pre-increment: with depth_ at 0 and two widgets, they get depths 1 and 2, and the
            // next popup starts at 3.
            sprite.depth = ++depth_;
            sprite.alpha = 1f;
        }
        foreach (UILabel label in labelList)
        {
            label.depth = ++depth_;
            label.alpha = 1f;
        }
        
        // Resetting the position makes a replay from Set start again at the bottom instead of
        // where the last rise ended.
        transform.localPosition = Vector3.zero;
        TweenPosition.Begin(gameObject, upTime, new Vector3(0f, 100f, 0f));
        
        yield return new WaitForSeconds(hideStartTime);
        
        foreach (UISprite sprite in spriteList)
        {
            TweenAlpha.Begin(sprite.gameObject, hideTime, 0f);
        }
        foreach (UILabel label in labelList)
        {
            TweenAlpha.Begin(label.gameObject, hideTime, 0f);
        }
        
        yield return new WaitForSeconds(hideTime);
        gameObject.SetActive(false);
        // With destroy set, the parent object is removed along with this popup, so the popup must
        // have a parent.
        if (destroy)
        {
            Destroy(transform.parent.gameObject);
        }
    }
}
