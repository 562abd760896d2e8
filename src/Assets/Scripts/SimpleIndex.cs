using System.Collections.Generic;

// A registry that numbers its objects 0..Count()-1 without gaps, so that saved games can refer to them by number.
public class SimpleIndex<T> where T : class, SimpleIndexable
{
	private List<T> items = new List<T>();

	public virtual void Add(T t)
	{
		t.SetIndex(items.Count);
		items.Add(t);
	}

	public virtual T Find(int i)
	{
		return items[i];
	}

	public virtual int Count()
	{
		return items.Count;
	}

	// The last object takes the place of the removed one, keeping the numbers dense.
	public virtual void Remove(T t)
	{
		int i = t.GetIndex();
		int last = items.Count - 1;
		if (i != last)
		{
			items[i] = items[last];
			items[i].SetIndex(i);
		}
		items.RemoveAt(last);
		t.SetIndex(-1);
	}
}
