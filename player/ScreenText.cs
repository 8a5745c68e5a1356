// The printed screen: what the `show` command prints, and how the other commands find an object by path.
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

	/// <summary>The active object whose path ends with the given one; one that takes touches comes first.</summary>
	public static GameObject Find(string path)
	{
		GameObject found = null;
		foreach (GameObject go in Host.AllObjects)
		{
			if (!go.activeInHierarchy)
				continue;
			string full = PathOf(go);
			if (full != path && !full.EndsWith("/" + path))
				continue;
			if (IsButton(go))
				return go;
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
			if (!go.activeInHierarchy)
				continue;
			UILabel label = go.GetComponent<UILabel>();
			if (label != null && label.enabled && !string.IsNullOrEmpty(label.text))
				text.Append(PathOf(go)).Append(": ").Append(label.text.Replace("\n", " / ")).Append('\n');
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
