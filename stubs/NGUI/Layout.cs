// Stand-in for NGUI's layout pieces (UIGrid, UITextList, UIDragObject): the grid places children,
// the text list keeps its lines, the drag object keeps its settings (nothing is dragged here).
using System.Collections.Generic;
using UnityEngine;

/// <summary>Places the active children in cells, maxPerLine to a row (0: one row), rows going down.</summary>
public class UIGrid : MonoBehaviour
{
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted;

	public void Reposition()
	{
		List<Transform> children = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (child.gameObject.activeSelf)
			{
				children.Add(child);
			}
		}
		if (sorted)
		{
			children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		}
		for (int i = 0; i < children.Count; i++)
		{
			int column = maxPerLine > 0 ? i % maxPerLine : i;
			int row = maxPerLine > 0 ? i / maxPerLine : 0;
			children[i].localPosition = new Vector3(cellWidth * column, -cellHeight * row, children[i].localPosition.z);
		}
	}
}

/// <summary>A list of text lines, shown one under the other on its label.</summary>
public class UITextList : MonoBehaviour
{
	public UILabel textLabel;
	protected float mScroll;

	List<string> mLines = new List<string>();

	public void Clear()
	{
		mLines.Clear();
		Show();
	}

	public void Add(string text)
	{
		mLines.Add(text);
		Show();
	}

	void Show()
	{
		if (textLabel != null)
		{
			textLabel.text = string.Join("\n", mLines.ToArray());
		}
	}
}

/// <summary>Drags its target along dragMovement; here it only holds the settings.</summary>
public class UIDragObject : MonoBehaviour
{
	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public Transform target;
	public Vector3 dragMovement = Vector3.one;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public float momentumAmount = 35f;
	public bool restrictWithinPanel;
}
