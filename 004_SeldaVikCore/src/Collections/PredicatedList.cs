/*
 * A list that admits only items passing a predicate; Add stores passing items and hands rejected
 * ones to predicateFailAction instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Collections
{
    public sealed class PredicatedList<T>
    {
        private readonly Action<T> predicateFailAction;
        private readonly Predicate<T> predicate;
        List<T> data;

        public PredicatedList(Predicate<T> predicate, Action<T> predicateFailAction)
        {
            if (predicate == null) throw new ArgumentNullException("predicate");
            if (predicateFailAction == null) throw new ArgumentNullException("predicateFailAction");

            this.predicate = predicate;
            this.predicateFailAction = predicateFailAction;
            data = new List<T>();
        }

        /// <summary>
        /// With this constructor, rejected items are silently dropped.
        /// </summary>
        public PredicatedList(Predicate<T> predicate) : this(predicate, t=> { }) { }


        public T this[int index]
        {
            get
            {
                return data[index];
            }
        }

        /// <summary>
        /// Removal is not checked against the predicate and removes only the first equal item.
        /// </summary>
        public void Remove(T item)
        {
            data.Remove(item);
        }

        public int Count { get { return data.Count; } }

        /// <summary>
        /// Evaluates the predicate without adding, so CanAdd followed by Add runs it twice.
        /// </summary>
        public bool CanAdd(T item)
        {
            return predicate(item);
        }

        public void Add(T item)
        {
            if(predicate(item))
            {
                data.Add(item);
            }
            else
            {
                predicateFailAction?.Invoke(item);
            }
        }

    }
}
