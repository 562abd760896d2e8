// Stand-in for the UnityScript runtime (UnityScript.Lang.dll): the dynamic Array and UnityRuntimeServices; see README.md.
using System;
using System.Collections;

namespace UnityScript.Lang
{
    // UnityScript's growable Array of objects.
    public class Array : ArrayList
    {
        public Array() { }
        public Array(params object[] items) : base(items) { }
        public int length
        {
            get { return Count; }
            set { if (value < Count) RemoveRange(value, Count - value); else while (Count < value) Add(null); }
        }
        public void Push(object value) { Add(value); }
        public object Pop() { object v = this[Count - 1]; RemoveAt(Count - 1); return v; }
        public object Shift() { object v = this[0]; RemoveAt(0); return v; }
        public void Unshift(object value) { Insert(0, value); }
        // A new Array: this one's elements, then value's, then each item's (an item that is no collection is added itself).
        public Array Concat(ICollection value, params object[] items)
        {
            var r = new Array(); r.AddRange(this); r.AddRange(value);
            foreach (var i in items) if (i is ICollection c) r.AddRange(c); else r.Add(i);
            return r;
        }
        public System.Array ToBuiltin(Type type) { return ToArray(type); }
    }

    public static class UnityRuntimeServices
    {
        public static readonly IEnumerator EmptyEnumerator = new object[0].GetEnumerator();

        // Over a list it remembers the place, so Update can write a changed value-type element back.
        class ListEnumerator : IEnumerator
        {
            internal readonly IList list; internal int index = -1;
            public ListEnumerator(IList list) { this.list = list; }
            public bool MoveNext() { return ++index < list.Count; }
            public object Current { get { return list[index]; } }
            public void Reset() { index = -1; }
        }

        public static IEnumerator GetEnumerator(object obj)
        {
            if (obj == null) return EmptyEnumerator;
            if (obj is IList l) return new ListEnumerator(l);
            return ((IEnumerable)obj).GetEnumerator();
        }

        public static void Update(IEnumerator e, object newValue)
        {
            if (e is ListEnumerator le && newValue is ValueType && !le.list.IsReadOnly) le.list[le.index] = newValue;
        }
    }
}
