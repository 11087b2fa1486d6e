/*
 * Pools objects of one type on a stack: the constructor pre-creates defaultPoolSize instances,
 * Acquire pops one or builds a new one when empty, and Recycle pushes it back. initializeAction
 * runs on every Acquire, for pooled and new objects alike, so per-use setup belongs there; a null
 * action becomes a no-op.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Collections
{
    public class ManagedObjectPool<TType>
    {
        private readonly Func<TType> objectConstructor;
        private readonly Action<TType> initializeAction;

        Stack<TType> available = new Stack<TType>();

        public ManagedObjectPool(
            Func<TType> objectConstructor,
            Action<TType> initializeAction,
            int defaultPoolSize)
        {
            this.objectConstructor = objectConstructor;
            this.initializeAction = initializeAction ?? (t => { });

            for (int i = 0; i < defaultPoolSize; i++)
            {
                available.Push(objectConstructor());
            }
        }

        public TType Acquire()
        {
            if (available.Count > 0)
            {
                var inst = available.Pop();
                initializeAction(inst);
                return inst;
            }
            else
            {
                var newInst = objectConstructor();
                initializeAction(newInst);
                return newInst;
            }
        }

        public static ManagedObjectPool<TNew> CreateNew<TNew>(Action<TNew> initializeAction, int defaultPoolSize) where TNew : new()
        {
            return new ManagedObjectPool<TNew>(() => new TNew(), initializeAction, defaultPoolSize);
        }

        /// <summary>
        /// There is no duplicate check, so recycling the same object twice lets two Acquire calls
        /// return it.
        /// </summary>
        public void Recycle(TType obj)
        {
            available.Push(obj);
        }

        /// <summary>
        /// Only drops objects currently in the pool; acquired objects are unaffected.
        /// </summary>
        public void Reset()
        {
            available.Clear();
        }
    }


}
