/*
 * Lifetime contracts: a deletion mark, creation flag and age advanced by Step with a time delta,
 * and observers notified on creation and deletion.
 */
namespace SeldaVik.Core.Lifetime
{
    /// <summary>
    /// Determines the lifetime of an object.
    /// </summary>
    public interface IObjectLifetime
    {
        void MarkForDeletion();
        bool MarkedForDeletion { get; }
        bool Created { get; }
        float Age { get; }
        void Step(float dt);
    }

    public interface IObjectLifetimeObserver<T>
    {
        void OnCreated(T obj);
        void OnDeleted(T obj);
    }
}
