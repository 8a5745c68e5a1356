using UnityEngine;

/// <summary>
/// On a grid: moves the grid so that a chosen row sits at the grid parent's centre.
/// </summary>
public class UICenterOnChild2 : MonoBehaviour
{
	/// <summary>
	/// Rows seen at once (set by the view).
	/// </summary>
	public int visibleCount = 5;

	public void CenterOn(Transform target)
	{
		Vector3 pos = target.localPosition;
		transform.localPosition = new Vector3(-pos.x, -pos.y, transform.localPosition.z);
	}
}
