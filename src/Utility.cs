// The typed twin of Boo's RuntimeServices.AddArrays.
public static class Utility
{
	public static T[] AddArrays<T>(T[] a, T[] b)
	{
		T[] r = new T[a.Length + b.Length];
		a.CopyTo(r, 0);
		b.CopyTo(r, a.Length);
		return r;
	}
}
