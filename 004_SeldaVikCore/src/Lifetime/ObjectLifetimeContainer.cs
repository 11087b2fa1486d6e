/*
 * Keeps a list of objects together with callbacks that create, fetch and destroy each object's
 * lifetime, and sweeps them on Step. Step advances the lifetimes and gathers those marked for
 * deletion, then destroys and removes them in a second pass, so the first pass never edits the
 * list it iterates.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Lifetime
{
    public class ObjectLifetimeContainer<T, TLifeTime> where TLifeTime : IObjectLifetime
    {
        private List<T> objects;

        private readonly Action<T> createLifeTimeFunc;
        private readonly Func<T, TLifeTime> getLifeTimeFunc;
        private readonly Action<T, TLifeTime> destroyObjectFunc;

        private List<T> deleteList;

        public List<T> Objects { get { return objects; } }

        public ObjectLifetimeContainer(int initialCapacity, Action<T> createLifeTimeFunc, Func<T, TLifeTime> getLifeTimeFunc, Action<T, TLifeTime> destroyObjectFunc)
        {
            // Zero is accepted; only negative capacities throw.
            if (initialCapacity < 0) throw new ArgumentOutOfRangeException("initialCapacity", "should be greater than zero");
            if (createLifeTimeFunc == null) throw new ArgumentNullException("createLifeTimeFunc");
            if (getLifeTimeFunc == null) throw new ArgumentNullException("getLifeTimeFunc");
            if (destroyObjectFunc == null) throw new ArgumentNullException("destroyObjectFunc");

            this.createLifeTimeFunc = createLifeTimeFunc;
            this.getLifeTimeFunc = getLifeTimeFunc;
            this.destroyObjectFunc = destroyObjectFunc;

            this.objects = new List<T>(initialCapacity);
            this.deleteList = new List<T>(initialCapacity);
        }

        public void CreateObjectLifeTime(T obj)
        {
            // The object joins Objects before createLifeTimeFunc runs, so the callback already
            // sees it in the list.
            objects.Add(obj);

            createLifeTimeFunc.Invoke(obj);
        }

        public void CreateObjectLifeTime(Func<T> objectFactory)
        {
            // A null factory throws NullReferenceException at the Invoke.
            CreateObjectLifeTime(objectFactory.Invoke());
        }

        public void Step(float dt)
        {
            // deleteList is a field reused by every Step, so clearing drops the previous call's
            // entries.
            deleteList.Clear();

            for (int i = 0; i < objects.Count; i++)
            {
                T obj = objects[i];
                TLifeTime lifeTime = getLifeTimeFunc.Invoke(obj);

                // A lifetime that is marked and no longer Created is queued without stepping; one
                // still Created is stepped first even if already marked, then queued once the
                // check below sees the mark.
                if (!lifeTime.Created && lifeTime.MarkedForDeletion)
                {
                    deleteList.Add(obj);
                }
                else
                {
                    lifeTime.Step(dt);

                    if (lifeTime.MarkedForDeletion)
                    {
                        deleteList.Add(obj);
                    }
                }
            }

            for (int i = 0; i < deleteList.Count; i++)
            {
                T objToBeDeleted = deleteList[i];
                TLifeTime lifeTimeToBeDestroyed = getLifeTimeFunc.Invoke(objToBeDeleted);

                // destroyObjectFunc runs before the object leaves Objects, and Remove takes out
                // only the first equal entry.
                destroyObjectFunc.Invoke(objToBeDeleted, lifeTimeToBeDestroyed);

                objects.Remove(objToBeDeleted);
            }
        }
    }
}
