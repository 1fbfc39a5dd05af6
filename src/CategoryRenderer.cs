/*
 * Base renderer for a store category. Items gathered by AttachItem are grouped by Render into
 * horizontal rows of three, two or one under this object. ClearRowsAndItems destroys both the rows
 * and the items.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CategoryRenderer : MonoBehaviour
{
	public Text Title;

	[System.NonSerialized]
	public List<Transform> items = new List<Transform>();

	private List<Transform> rows = new List<Transform>();

	public virtual void ProcessData(StoreContentCategory data)
	{
		if (Title != null)
		{
			Title.text = data.CategoryName;
		}		
	}

	public virtual void AttachItem(Transform item)
	{
		items.Add(item);
	}

	public virtual void ClearRowsAndItems()
	{
		foreach (Transform t in rows)
		{
			Destroy(t.gameObject);
		}

		foreach (Transform t in items)
		{
			Destroy(t.gameObject);
		}

		rows.Clear();
		items.Clear();
	}

	public virtual void Render()
	{
		// Rows are filled greedily with the largest size first. Seven items push two rows of 3 and
		// then one row of 1. The stack pops in reverse order, so the row of 1 is laid out first.
		int max = 3;
		int total = items.Count;
		System.Collections.Generic.Stack<int> rowSizes = new System.Collections.Generic.Stack<int>();
		while (total > 0 && max > 0)
		{
			int amount = Mathf.FloorToInt(total / max);
			total -= amount * max;
			for (int i = 0; i < amount; ++i)
			{
				rowSizes.Push(max);
			}
			--max;
		}

		// create rows
		int currItem = 0;
		while (rowSizes.Count > 0)
		{
			int rowSize = rowSizes.Pop();

			var row = new GameObject("Row of " + rowSize, typeof(HorizontalLayoutGroup));

			var grp = row.GetComponent<HorizontalLayoutGroup>();
			grp.spacing = 16;
			row.transform.SetParent(transform, false);

			rows.Add(row.transform);

			// while row is open
			while (rowSize > 0)
			{
				items[currItem].SetParent(row.transform, false);

				++currItem;

				--rowSize;
			}
		}
	}



}
