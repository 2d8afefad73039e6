// Stand-in for UnityEngine.Pool: ObjectPool<T>, a stack of released items with create/get/release/destroy actions.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        T Get();

        void Release(T element);
    }

    /// <summary>
    /// Unlike Unity's ObjectPool, this stub has no CountAll, CountActive or CountInactive and no
    /// Get overload that returns a PooledObject.
    /// </summary>
    public class ObjectPool<T> : IDisposable, IObjectPool<T> where T : class
    {
        private readonly List<T> m_list;
        private readonly Func<T> m_createFunc;
        private readonly Action<T> m_actionOnGet;
        private readonly Action<T> m_actionOnRelease;
        private readonly Action<T> m_actionOnDestroy;
        private readonly int m_maxSize;
        private readonly bool m_collectionCheck;

        public ObjectPool(
            Func<T> createFunc,
            Action<T> actionOnGet = null,
            Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null,
            bool collectionCheck = true,
            int defaultCapacity = 10,
            int maxSize = 10000)
        {
            // The maxSize check runs before the createFunc check here. With both arguments wrong,
            // this throws ArgumentException, while Unity checks createFunc first and throws
            // ArgumentNullException.
            if (maxSize <= 0)
            {
                throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            }
            m_list = new List<T>(defaultCapacity);
            m_createFunc = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            m_actionOnGet = actionOnGet;
            m_actionOnRelease = actionOnRelease;
            m_actionOnDestroy = actionOnDestroy;
            m_maxSize = maxSize;
            m_collectionCheck = collectionCheck;
        }

        /// <summary>The last released item, or a new one from createFunc; then actionOnGet.</summary>
        public T Get()
        {
            T element;
            if (m_list.Count == 0)
            {
                element = m_createFunc();
            }
            else
            {
                element = m_list[m_list.Count - 1];
                m_list.RemoveAt(m_list.Count - 1);
            }
            m_actionOnGet?.Invoke(element);
            return element;
        }

        /// <summary>actionOnRelease, then kept for reuse; past maxSize kept items, actionOnDestroy instead.</summary>
        public void Release(T element)
        {
            if (m_collectionCheck && m_list.Exists(item => ReferenceEquals(item, element)))
            {
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            }
            m_actionOnRelease?.Invoke(element);
            if (m_list.Count < m_maxSize)
            {
                m_list.Add(element);
            }
            else
            {
                m_actionOnDestroy?.Invoke(element);
            }
        }

        /// <summary>actionOnDestroy on every kept item, then forgets them.</summary>
        public void Clear()
        {
            if (m_actionOnDestroy != null)
            {
                foreach (T item in m_list)
                {
                    m_actionOnDestroy(item);
                }
            }
            m_list.Clear();
        }

        public void Dispose() => Clear();
    }
}
