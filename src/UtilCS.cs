using System;

// The generic array helpers of the C# scripts (Util holds the UnityScript ones).
public static class UtilCS
{
	public static void Shuffle<T>(T[] a, RandomStream rnd)
	{
		var len = a.Length;
		for (int i = 0; i < len; i++)
		{
			var j = rnd.Next(i, len);
			if (i != j)
			{
				var t = a[i];
				a[i] = a[j];
				a[j] = t;
			}
		}
	}

	// The array with more on its end, as UnityScript's array += gives it
	public static T[] Add<T>(this T[] a, T item)
	{
		return Utility.AddArrays(a, new T[] { item });
	}

	public static T[] AddArray<T>(this T[] a, params T[] b)
	{
		return Utility.AddArrays(a, b);
	}

	// The elements from index start up to (not including) end
	public static T[] RangeSubset<T>(this T[] a, int start, int end)
	{
		T[] r = new T[end - start];
		Array.Copy(a, start, r, 0, r.Length);
		return r;
	}

	public static T[] ArrayRemoveItem<T>(T[] a, T item)
	{
		int i = Array.IndexOf(a, item);
		return i < 0 ? a : ArrayRemoveItemAt(a, i);
	}

	public static T[] ArrayRemoveItemAt<T>(T[] a, int i)
	{
		T[] r = new T[a.Length - 1];
		Array.Copy(a, 0, r, 0, i);
		Array.Copy(a, i + 1, r, i, a.Length - i - 1);
		return r;
	}
}
