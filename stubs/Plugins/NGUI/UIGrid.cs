// Stand-in for NGUI's layout and scrolling pieces (UIGrid, UITable, UIWrapContent, UIScrollView, UIProgressBar, UIScrollBar, UISpriteAnimation):
// Reposition lays the active children out in cells; scrolling and sprite frames are kept as state only.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public bool repositionNow = false;

	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	public void AddChild(Transform trans)
	{
		if (trans == null) return;
		trans.parent = transform;
		Reposition();
	}

	// Cell i sits i cells to the right of the grid's origin, on one line.
	public void Reposition()
	{
		List<Transform> list = ActiveChildren(transform);
		for (int i = 0; i < list.Count; i++)
			list[i].localPosition = new Vector3(i * cellWidth, 0f, list[i].localPosition.z);
	}

	internal static List<Transform> ActiveChildren(Transform parent)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform t = parent.GetChild(i);
			if (t.gameObject.activeSelf) list.Add(t);
		}
		return list;
	}
}

// Each active child takes its widget's size plus padding; a row wraps after columns children (0: one row).
public class UITable : MonoBehaviour
{
	public int columns = 0;
	public Vector2 padding = Vector2.zero;
	public bool repositionNow = false;

	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	public void Reposition()
	{
		float x = 0f, y = 0f, rowHeight = 0f;
		int col = 0;
		foreach (Transform t in UIGrid.ActiveChildren(transform))
		{
			UIWidget w = t.GetComponent<UIWidget>();
			float width = (w != null ? w.width : 0) + padding.x * 2f;
			float height = (w != null ? w.height : 0) + padding.y * 2f;
			t.localPosition = new Vector3(x + padding.x, -y - padding.y, t.localPosition.z);
			x += width;
			rowHeight = Mathf.Max(rowHeight, height);
			if (columns > 0 && ++col >= columns)
			{
				col = 0;
				x = 0f;
				y += rowHeight;
				rowHeight = 0f;
			}
		}
	}
}

// Puts the children back in order along the scroll direction, itemSize apart.
public class UIWrapContent : MonoBehaviour
{
	public int itemSize = 100;
	public bool horizontal = true;

	public void SortBasedOnScrollMovement()
	{
		List<Transform> list = UIGrid.ActiveChildren(transform);
		list.Sort(delegate(Transform a, Transform b)
		{
			return horizontal ? a.localPosition.x.CompareTo(b.localPosition.x) : b.localPosition.y.CompareTo(a.localPosition.y);
		});
		for (int i = 0; i < list.Count; i++)
		{
			float z = list[i].localPosition.z;
			list[i].localPosition = horizontal ? new Vector3(i * itemSize, 0f, z) : new Vector3(0f, -i * itemSize, z);
		}
	}
}

public class UIScrollView : MonoBehaviour
{
}

public class UIProgressBar : MonoBehaviour
{
	float mValue;

	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

public class UIScrollBar : UIProgressBar
{
}

public class UISpriteAnimation : MonoBehaviour
{
	bool mActive = true;

	public void Play()
	{
		mActive = true;
	}

	public void Pause()
	{
		mActive = false;
	}
}
