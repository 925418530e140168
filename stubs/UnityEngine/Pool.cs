// Stand-in for UnityEngine.Pool.ObjectPool<T>: a real pool that calls the create, get, release
// and destroy callbacks the code hands it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class ObjectPool<T> : IDisposable where T : class
    {
        private readonly Stack<T> stack = new Stack<T>();
        private readonly Func<T> createFunc;
        private readonly Action<T> actionOnGet;
        private readonly Action<T> actionOnRelease;
        private readonly Action<T> actionOnDestroy;
        private readonly bool collectionCheck;
        private readonly int maxSize;

        /// <summary>
        /// defaultCapacity is accepted but ignored in this stub; in Unity it only sets the starting
        /// capacity of the pool's storage, so behaviour is the same.
        /// </summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            this.createFunc = createFunc;
            this.actionOnGet = actionOnGet;
            this.actionOnRelease = actionOnRelease;
            this.actionOnDestroy = actionOnDestroy;
            this.collectionCheck = collectionCheck;
            this.maxSize = maxSize;
        }

        public int CountAll { get; private set; }
        public int CountInactive => stack.Count;

        public T Get()
        {
            T element;
            if (stack.Count == 0) { element = createFunc(); CountAll++; }
            else element = stack.Pop();
            actionOnGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (collectionCheck && stack.Count > 0 && stack.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            actionOnRelease?.Invoke(element);
            if (CountInactive < maxSize) stack.Push(element);
            else { CountAll--; actionOnDestroy?.Invoke(element); }
        }

        public void Clear()
        {
            if (actionOnDestroy != null) foreach (T item in stack) actionOnDestroy(item);
            stack.Clear();
            CountAll = 0;
        }

        public void Dispose() { Clear(); }
    }
}
