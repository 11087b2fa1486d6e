/*
 * Broadcasts object creation and deletion to a changeable list of observers, in attach order. One
 * lock guards the list in Attach, Detach and both notifications, so list changes from other
 * threads wait until a running broadcast finishes.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Lifetime
{
    public class CompositeMutableObjectLifetimeObserver<T> : IObjectLifetimeObserver<T>
    {
        private List<IObjectLifetimeObserver<T>> observers = new List<IObjectLifetimeObserver<T>>();
        private object syncRoot = new object();

        public void Attach(IObjectLifetimeObserver<T> observer)
        {
            if (observer == null) throw new ArgumentNullException("observer");

            lock (syncRoot)
            {
                // Duplicates are allowed: attaching the same observer twice makes it be notified
                // twice per event.
                observers.Add(observer);
            }
        }

        public void Detach(IObjectLifetimeObserver<T> observer)
        {
            if (observer == null) throw new ArgumentNullException("observer");

            lock (syncRoot)
            {
                // Remove drops only the first matching entry and does nothing if the observer is
                // absent.
                observers.Remove(observer);
            }
        }

        public void OnCreated(T obj)
        {
            lock (syncRoot)
            {
                for (int i = 0; i < observers.Count; i++)
                {
                    observers[i].OnCreated(obj);
                }
            }
        }

        public void OnDeleted(T obj)
        {
            lock (syncRoot)
            {
                for (int i = 0; i < observers.Count; i++)
                {
                    observers[i].OnDeleted(obj);
                }
            }
        }
    }
}
