using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays the atlas sprites whose names start with namePrefix, in name order, on this UISprite.
/// Unlike NGUI's UISpriteAnimation it can be restarted from the first frame with ResetIndex.
/// </summary>
public class UISpriteAnimation2 : MonoBehaviour
{
	public int framesPerSecond = 30;
	public string namePrefix = string.Empty;
	public bool loop = true;

	UISprite sprite_;
	List<string> frames_ = new List<string>();
	int index_;
	float delta_;
	bool active_ = true;

	void Start()
	{
		sprite_ = GetComponent<UISprite>();
		frames_.Clear();
		if (sprite_ && sprite_.atlas)
		{
			foreach (UISpriteData data in sprite_.atlas.spriteList)
			{
				if (data.name.StartsWith(namePrefix)) frames_.Add(data.name);
			}
			frames_.Sort(string.CompareOrdinal);
		}
	}

	void Update()
	{
		if (!active_ || frames_.Count < 2 || framesPerSecond <= 0) return;

		delta_ += Time.deltaTime;
		float rate = 1f / framesPerSecond;
		while (active_ && rate < delta_)
		{
			delta_ -= rate;
			if (++index_ >= frames_.Count)
			{
				index_ = loop ? 0 : frames_.Count - 1;
				active_ = loop;
			}
		}
		sprite_.spriteName = frames_[index_];
	}

	public void ResetIndex()
	{
		index_ = 0;
		delta_ = 0;
		active_ = true;
		if (sprite_ && frames_.Count > 0) sprite_.spriteName = frames_[index_];
	}
}
