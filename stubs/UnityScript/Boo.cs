// Stand-in for the Boo runtime used by UnityScript (Boo.Lang.dll): generator base classes and RuntimeServices; see README.md.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Boo.Lang
{
    public abstract class GenericGenerator<T> : IEnumerable<T>
    {
        public abstract IEnumerator<T> GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // The compiler-made enumerators switch on _state in MoveNext and resume there; Yield/YieldDefault record where.
    public abstract class GenericGeneratorEnumerator<T> : IEnumerator<T>
    {
        protected int _state;
        protected T _current;
        public abstract bool MoveNext();
        public T Current { get { return _current; } }
        object IEnumerator.Current { get { return _current; } }
        protected bool Yield(int state, T value) { _state = state; _current = value; return true; }
        protected bool YieldDefault(int state) { _state = state; _current = default(T); return true; }
        public virtual void Reset() { throw new NotSupportedException(); }
        public virtual void Dispose() { }
    }
}

namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        // UnityScript's +: strings concatenate (null as ""), boxed numbers add.
        public static string op_Addition(string lhs, string rhs) { return lhs + rhs; }
        public static string op_Addition(string lhs, object rhs) { return lhs + rhs; }
        public static string op_Addition(object lhs, string rhs) { return lhs + rhs; }
        public static object op_Addition(object lhs, object rhs)
        {
            if (lhs is string || rhs is string) return string.Concat(lhs, rhs);
            if (IsNumber(lhs) && IsNumber(rhs))
            {
                if (lhs is double || rhs is double) return Convert.ToDouble(lhs) + Convert.ToDouble(rhs);
                if (lhs is float || rhs is float) return Convert.ToSingle(lhs) + Convert.ToSingle(rhs);
                if (lhs is long || rhs is long || lhs is ulong || rhs is ulong || lhs is uint || rhs is uint) return Convert.ToInt64(lhs) + Convert.ToInt64(rhs);
                return Convert.ToInt32(lhs) + Convert.ToInt32(rhs);
            }
            throw new InvalidOperationException("Operator + cannot be applied to " + Name(lhs) + " and " + Name(rhs) + ".");
        }
        static string Name(object o) { return o == null ? "null" : o.GetType().Name; }
        static bool IsNumber(object o)
        {
            return o is int || o is float || o is double || o is long || o is short || o is byte || o is sbyte || o is ushort || o is uint || o is ulong || o is char;
        }

        public static Array AddArrays(Type resultingElementType, Array lhs, Array rhs)
        {
            var r = Array.CreateInstance(resultingElementType, lhs.Length + rhs.Length);
            Array.Copy(lhs, 0, r, 0, lhs.Length);
            Array.Copy(rhs, 0, r, lhs.Length, rhs.Length);
            return r;
        }

        // Null-safe, numbers by value, and a destroyed UnityEngine.Object equals null.
        public static bool EqualityOperator(object lhs, object rhs)
        {
            if (lhs == rhs) return true;
            if ((lhs == null || lhs is UnityEngine.Object) && (rhs == null || rhs is UnityEngine.Object)) return (UnityEngine.Object)lhs == (UnityEngine.Object)rhs;
            if (lhs == null || rhs == null) return false;
            if (IsNumber(lhs) && IsNumber(rhs)) return Convert.ToDouble(lhs) == Convert.ToDouble(rhs);
            return lhs.Equals(rhs);
        }

        // null, false, a zero number and a destroyed UnityEngine.Object are false; anything else is true.
        public static bool ToBool(object value)
        {
            if (value == null) return false;
            if (value is bool b) return b;
            if (value is UnityEngine.Object o) return o != null;
            if (IsNumber(value)) return Convert.ToDouble(value) != 0;
            return true;
        }
    }
}
