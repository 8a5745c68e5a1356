// The printed screen: what the `show` command prints (labels, models, bars, buttons), and how the other commands find an object by path.
using System.Text;
using UnityEngine;

public static class ScreenText
{
	public static string PathOf(GameObject go)
	{
		string path = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent)
			path = t.name + "/" + path;
		return path;
	}

	/// <summary>Whether an active object is within the screen: a panel slid out to a side is not.</summary>
	public static bool OnScreen(GameObject go)
	{
		if (!go.activeInHierarchy)
			return false;
		float x = 0;
		for (Transform t = go.transform; t != null && t.name != "UI Root (2D)"; t = t.parent)
		{
			if (t.parent == null)
				return true;	// not in the 2D UI
			x += t.localPosition.x;
		}
		return Mathf.Abs(x) <= UnityEngine.Screen.width / 2 + 10;
	}

	/// <summary>
	/// The on-screen object whose path ends with the given one, or the button that holds it; one that
	/// takes touches comes first. "PATH#N" takes the Nth of several such buttons (rows of a list share names).
	/// </summary>
	public static GameObject Find(string path)
	{
		int nth = 1, mark = path.LastIndexOf('#');
		if (mark > 0 && int.TryParse(path.Substring(mark + 1), out nth))
			path = path.Substring(0, mark);
		GameObject found = null;
		foreach (GameObject go in Host.AllObjects)
		{
			if (!OnScreen(go))
				continue;
			string full = PathOf(go);
			if (full != path && !full.EndsWith("/" + path))
				continue;
			Transform button = go.transform;
			while (button != null && !IsButton(button.gameObject))
				button = button.parent;
			if (button != null && --nth == 0)
				return button.gameObject;
			if (found == null)
				found = go;
		}
		if (found == null)
			System.Console.WriteLine("nothing at " + path);
		return found;
	}

	/// <summary>A button is an active object with an enabled collider and something that answers a touch.</summary>
	public static bool IsButton(GameObject go)
	{
		Collider collider = go.GetComponent<Collider>();
		if (collider == null || !collider.enabled)
			return false;
		UIButton button = go.GetComponent<UIButton>();
		if (button != null && !button.isEnabled)
			return false;
		return go.GetComponent<UIButtonMessage>() != null || button != null || go.GetComponent<UIEventTrigger>() != null
			|| go.GetComponent<UIToggle>() != null || go.GetComponent<UIInput>() != null;
	}

	public static string Show()
	{
		var text = new StringBuilder();
		foreach (GameObject go in Host.AllObjects)
		{
			if (!OnScreen(go))
				continue;
			UILabel label = go.GetComponent<UILabel>();
			if (label != null && label.enabled && !string.IsNullOrEmpty(label.text))
				text.Append(PathOf(go)).Append(": ").Append(label.text.Replace("\n", " / ")).Append('\n');
			if (go.GetComponent<Renderer>() != null)
				text.Append("[model] ").Append(PathOf(go)).Append('\n');
			UISlider slider = go.GetComponent<UISlider>();
			if (slider != null)
				text.Append("[bar] ").Append(PathOf(go)).Append(": ").Append(slider.value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
			if (IsButton(go))
			{
				UIButtonMessage message = go.GetComponent<UIButtonMessage>();
				text.Append("[button] ").Append(PathOf(go));
				if (message != null && !string.IsNullOrEmpty(message.functionName))
					text.Append(" (").Append(message.functionName).Append(')');
				text.Append('\n');
			}
		}
		return text.ToString();
	}
}
