using UnityEngine;
using System.Collections;

public class Wind : MonoBehaviour
{
	const float TIME = 0.5f;		// 날려 보내는 시간.

	ItemManager itemMan_;

	public void SetItemManager(ItemManager itemMan)
	{
		itemMan_ = itemMan;
	}

	/// <summary>
	/// Blows the item falling on the side of itemMan_.isLeft_ over to the other pan, the way the
	/// effect GameManager shows with it points. Nothing happens when no item is falling there.
	/// </summary>
	public void ShowWind()
	{
		Transform from = itemMan_.isLeft_ ? itemMan_.sideLeft_ : itemMan_.sideRight_;
		Transform to = itemMan_.isLeft_ ? itemMan_.sideRight_ : itemMan_.sideLeft_;

		for(int i = 0; i < from.childCount; ++i)
		{
			Transform item = from.GetChild(i);
			// Previews hang without gravity; landed items (and ones gone below the line) have firstHit1_.
			if(!item.gameObject.activeSelf || !item.rigidbody.useGravity || item.GetComponent<Item>().firstHit1_)
				continue;

			Vector3 pos = item.position;
			item.parent = to;
			item.position = pos;
			// Item keeps the side it reports on landing (and its balloon and coins) in ToggleSide.
			item.gameObject.SendMessage("ToggleSide");
			itemMan_.isLeft_ = !itemMan_.isLeft_;
			StartCoroutine(Blow(item, to.position.x));
			return;
		}
	}

	IEnumerator Blow(Transform item, float x)
	{
		float fromX = item.position.x;
		float time = 0f;
		// Stops if the item is reset meanwhile (back in the pool, or a preview again without gravity).
		while(time < TIME && item.gameObject.activeSelf && item.rigidbody.useGravity)
		{
			yield return null;
			time += Time.deltaTime;
			Vector3 pos = item.position;
			pos.x = Mathf.Lerp(fromX, x, time / TIME);
			item.position = pos;
		}
	}
}
