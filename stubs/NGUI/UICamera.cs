// Replaces NGUI's UICamera, the touch input: SimulateClick and SimulateDrag deliver a touch's messages
// (OnPress, OnClick, OnDragStart, OnDrag, OnDragEnd) to an object, as a finger on it would.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>The finger of the touch being delivered.</summary>
	public static int currentTouchID = -1;
	/// <summary>Where that touch is on the screen, in pixels.</summary>
	public static Vector2 lastTouchPosition = Vector2.zero;

	const int Finger = 0;
	const int DragSteps = 4;

	/// <summary>Press, release and click on the object, when it can take a touch.</summary>
	public static void SimulateClick(GameObject go)
	{
		if (!BeginTouch(go)) return;
		Notify(go, "OnPress", true);
		Notify(go, "OnPress", false);
		Notify(go, "OnClick", null);
	}

	/// <summary>Press, drag by delta screen pixels in a few steps, release; a drag is no click.</summary>
	public static void SimulateDrag(GameObject go, Vector2 delta)
	{
		if (!BeginTouch(go)) return;
		Notify(go, "OnPress", true);
		Notify(go, "OnDragStart", null);
		Vector2 step = delta / DragSteps;
		for (int i = 0; i < DragSteps; ++i)
		{
			lastTouchPosition += step;
			Notify(go, "OnDrag", step);
		}
		Notify(go, "OnDragEnd", null);
		Notify(go, "OnPress", false);
	}

	// A touch lands on an active object with an enabled collider (what a ray from the camera would hit).
	static bool BeginTouch(GameObject go)
	{
		Collider c = go ? go.GetComponent<Collider>() : null;
		if (!go || !go.activeInHierarchy || c == null || !c.enabled)
		{
			Debug.Log("touch: " + (go ? go.name : "nothing") + " takes no touches");
			return false;
		}
		currentTouchID = Finger;
		lastTouchPosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
		Camera cam = NGUITools.FindCameraForLayer(go.layer);
		if (cam != null)
		{
			Vector3 v = cam.WorldToViewportPoint(go.transform.position);
			lastTouchPosition = new Vector2(v.x * Screen.width, v.y * Screen.height);
		}
		return true;
	}

	static void Notify(GameObject go, string message, object arg)
	{
		if (!go || !go.activeInHierarchy) return;
		if (arg == null) go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
	}
}
