// Stand-in for Unity's Unity.Collections package and the AOT attribute namespace, written for
// this program: a NativeArray that holds a copy of its elements in managed memory.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp = 2
    }

    /// <summary>A fixed-length array of values, indexed like an array; Dispose releases it.</summary>
    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        private T[] m_items;

        public NativeArray(T[] array, Allocator allocator)
        {
            m_items = (T[])array.Clone();
        }

        public int Length => m_items == null ? 0 : m_items.Length;

        public T this[int index]
        {
            get
            {
                if (m_items == null || index < 0 || index >= m_items.Length)
                    throw new IndexOutOfRangeException($"Index {index} is out of range of '{Length}' Length.");
                return m_items[index];
            }
        }

        public void Dispose()
        {
            m_items = null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)(m_items ?? new T[0])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace AOT
{
    /// <summary>Marks a static method that native code calls back through a delegate.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
            this.type = type;
        }

        public Type type { get; }
    }
}
