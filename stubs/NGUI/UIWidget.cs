// Replaces NGUI's widgets: UIWidget and its UISprite, UILabel and UITexture, with the atlas (UIAtlas, UISpriteData)
// and bitmap font (UIFont) they use. No drawing: widgets keep what is set on them.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
	public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

	[SerializeField] Color mColor = Color.white;
	[SerializeField] int mDepth;
	[SerializeField] int mWidth = 100;
	[SerializeField] int mHeight = 100;
	[SerializeField] Pivot mPivot = Pivot.Center;
	[SerializeField] AspectRatioSource mKeep = AspectRatioSource.Free;
	[SerializeField] float mAspect = 1f;

	public Color color { get { return mColor; } set { mColor = value; } }
	public float alpha { get { return mColor.a; } set { mColor.a = Mathf.Clamp01(value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

	/// <summary>Once set, changing one side changes the other so the width:height ratio of that moment stays.</summary>
	public AspectRatioSource keepAspectRatio
	{
		get { return mKeep; }
		set
		{
			mKeep = value;
			if (value != AspectRatioSource.Free && mHeight > 0)
				mAspect = (float)mWidth / mHeight;
		}
	}

	public int width
	{
		get { return mWidth; }
		set
		{
			mWidth = Mathf.Max(value, 2);
			if (mKeep == AspectRatioSource.BasedOnWidth)
				mHeight = Mathf.Max(Mathf.RoundToInt(mWidth / mAspect), 2);
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			mHeight = Mathf.Max(value, 2);
			if (mKeep == AspectRatioSource.BasedOnHeight)
				mWidth = Mathf.Max(Mathf.RoundToInt(mHeight * mAspect), 2);
		}
	}

	/// <summary>Sizes the widget to its art where the art's size is known (a sprite listed in its atlas).</summary>
	public virtual void MakePixelPerfect() { }

	// Where the pivot sits in the widget's rectangle: 0 = left/bottom edge, 1 = right/top edge.
	internal Vector2 PivotOffset
	{
		get
		{
			int p = (int)mPivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}
}

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

	public override void MakePixelPerfect()
	{
		UISpriteData data = mAtlas ? mAtlas.GetSprite(mSpriteName) : null;
		if (data == null) return;
		AspectRatioSource keep = keepAspectRatio;
		keepAspectRatio = AspectRatioSource.Free;
		width = data.width;
		height = data.height;
		keepAspectRatio = keep;
	}
}

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	[SerializeField] string mText = "";
	[SerializeField] UIFont mFont;
	[SerializeField] Font mTrueTypeFont;
	[SerializeField] int mFontSize = 16;
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public UIFont bitmapFont { get { return mFont; } set { mFont = value; if (value) mTrueTypeFont = null; } }
	public Font trueTypeFont { get { return mTrueTypeFont; } set { mTrueTypeFont = value; if (value) mFont = null; } }
	public int fontSize { get { return mFontSize; } set { mFontSize = value; } }
	public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; } }

	/// <summary>The size the font was made for: a bitmap font's own size, otherwise the label's.</summary>
	public int defaultFontSize { get { return mFont ? mFont.defaultSize : mFontSize; } }
}

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMaterial;

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
	public Material material { get { return mMaterial; } set { mMaterial = value; } }
}

/// <summary>One sprite's rectangle in an atlas.</summary>
public class UISpriteData
{
	public string name = "Sprite";
	public int x, y, width, height;
}

public class UIAtlas : MonoBehaviour
{
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();

	public List<UISpriteData> spriteList { get { return mSprites; } set { mSprites = value ?? new List<UISpriteData>(); } }

	/// <summary>The sprite of that name, or null.</summary>
	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (UISpriteData s in mSprites)
			if (s != null && s.name == name) return s;
		return null;
	}
}

public class UIFont : MonoBehaviour
{
	/// <summary>The size the font's glyphs were drawn at (set in its prefab).</summary>
	public int defaultSize = 16;
}
