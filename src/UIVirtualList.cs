using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Recycling scroll list on a grid's "List" object: its few InGrid rows show itemCount entries.
/// Row k always holds the visible entry whose index % rows == k, so a drag re-binds (SetItem)
/// only the rows that scroll out. Rows past itemCount are hidden.
/// </summary>
public class UIVirtualList : MonoBehaviour
{
	List<InGrid> rows_ = new List<InGrid>();
	List<int> bound_ = new List<int>();	// entry each row shows, -1 = must be re-bound
	float scroll_;						// pixels scrolled past the first entry
	int itemCount_;
	int endCount_ = -1;					// itemCount when UpdateContents was last called

	public int itemCount
	{
		get { return itemCount_; }
		set { itemCount_ = value; Layout(); }
	}

	/// <summary>
	/// Row pitch in pixels.
	/// </summary>
	public int itemSize { get; set; }

	/// <summary>
	/// Takes the rows in name order; InGrid.SetItem names them "item_0007", so that is entry order.
	/// </summary>
	public void SortAlphabetically()
	{
		rows_.Clear();
		for (int i = 0; i < transform.childCount; ++i)
		{
			InGrid row = transform.GetChild(i).GetComponent<InGrid>();
			if (row) rows_.Add(row);
		}
		rows_.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		bound_.Clear();
		for (int i = 0; i < rows_.Count; ++i) bound_.Add(i);
		scroll_ = 0;
		Layout();
	}

	public void Invalidate()
	{
		Invalidate(itemCount_, 0);
	}

	/// <summary>
	/// The entries from removedIndex on moved up by one, so the rows showing them are re-bound.
	/// </summary>
	public void Invalidate(int newCount, int removedIndex)
	{
		itemCount_ = newCount;
		for (int i = 0; i < bound_.Count; ++i)
		{
			if (bound_[i] >= removedIndex) bound_[i] = -1;
		}
		Layout();
	}

	// NGUI drag, on the list itself or passed on from a row's UIDragScrollView; up shows later entries.
	void OnDrag(Vector2 delta)
	{
		scroll_ += delta.y;
		Layout();
	}

	void Layout()
	{
		int n = rows_.Count;
		if (n == 0 || itemSize <= 0) return;

		float max = itemCount_ > n ? (itemCount_ - n) * itemSize : 0;
		scroll_ = scroll_ < 0 ? 0 : (scroll_ > max ? max : scroll_);
		int first = (int)(scroll_ / itemSize);

		for (int k = 0; k < n; ++k)
		{
			int index = first + ((k - first) % n + n) % n;
			InGrid row = rows_[k];
			row.gameObject.SetActive(index < itemCount_);
			if (index >= itemCount_)
			{
				bound_[k] = -1;
				continue;
			}
			if (bound_[k] != index)
			{
				row.SetItem(index);
				bound_[k] = index;
			}
			Vector3 pos = row.transform.localPosition;
			row.transform.localPosition = new Vector3(pos.x, scroll_ - index * itemSize, pos.z);
		}

		// The last entry is in view: let its row load more (RankItem asks for the next page).
		if (0 < itemCount_ && itemCount_ <= first + n && endCount_ != itemCount_)
		{
			endCount_ = itemCount_;
			rows_[(itemCount_ - 1) % n].UpdateContents(itemCount_ - 1);
		}
	}
}
