using UnityEngine;

public static class UILabelExtension
{
	/// <summary>
	/// text, cut and ended with ".." when wider than width pixels. Without font metrics a character
	/// counts as fontSize wide, or half that for ASCII.
	/// </summary>
	public static string CheckWidth(this UILabel label, string text, int width)
	{
		float size = label.fontSize, used = 0;
		int fit = 0;	// characters that fit together with ".." (two ASCII, so one size)
		for (int i = 0; i < text.Length; ++i)
		{
			used += text[i] < 128 ? size * 0.5f : size;
			if (used > width) return text.Substring(0, fit) + "..";
			if (used + size <= width) fit = i + 1;
		}
		return text;
	}
}
