// Stand-in for the NGUI library: the grid and the draggable (scrolling) panel.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>Lays the active children out in order, one cell apart.</summary>
	public void Reposition ()
	{
		Transform t = transform;
		int i = 0;
		for (int c = 0; c < t.childCount; c++)
		{
			Transform child = t.GetChild(c);
			if (!child.gameObject.activeSelf) continue;
			child.localPosition = (arrangement == Arrangement.Horizontal) ?
				new Vector3(i * cellWidth, 0f, 0f) : new Vector3(0f, -i * cellHeight, 0f);
			i++;
		}
	}
}

public class UIDraggablePanel : MonoBehaviour
{
	bool mStarted;
	Vector3 mStart;

	/// <summary>True while the host's drag holds the panel.</summary>
	public bool Pressed { get; set; }

	void Awake () { Begin(); }

	// The start is taken the first time the panel is touched, so a script that moves it in its
	// own Awake still leaves the position the scene gave it.
	void Begin ()
	{
		if (mStarted) return;
		mStarted = true;
		mStart = transform.localPosition;
	}

	public void MoveRelative (Vector3 relative)
	{
		Begin();
		transform.localPosition = transform.localPosition + relative;
	}

	public void ResetPosition ()
	{
		Begin();
		transform.localPosition = mStart;
	}

	/// <summary>
	/// Scrolls to x, y (0 = left/top, 1 = right/bottom) of the span of the active children's
	/// positions: amount 1 brings the last child to where the first one was. An axis on which
	/// the children do not spread does not move.
	/// </summary>
	public void SetDragAmount (float x, float y, bool updateScrollbars)
	{
		Begin();
		Transform t = transform;
		bool any = false;
		float minX = 0f, maxX = 0f, minY = 0f, maxY = 0f;
		for (int c = 0; c < t.childCount; c++)
		{
			Transform child = t.GetChild(c);
			if (!child.gameObject.activeSelf) continue;
			Vector3 p = child.localPosition;
			if (!any) { minX = maxX = p.x; minY = maxY = p.y; any = true; }
			minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
			minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
		}
		t.localPosition = mStart + new Vector3(-x * (maxX - minX), y * (maxY - minY), 0f);
	}
}
