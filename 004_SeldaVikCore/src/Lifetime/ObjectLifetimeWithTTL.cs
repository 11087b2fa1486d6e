using System;

namespace SeldaVik.Core.Lifetime
{
    /// <summary>
    /// Decorator for an object that adds "Time To Live" TTL or a custom lifetime creteria that takes into account age of the object.
    /// TTL is specified in seconds.
    /// </summary>
    /// <seealso cref="IObjectLifetime" />
    public class ObjectLifetimeWithTTL : IObjectLifetime
    {
        /// <summary>
        /// Wraps a plain ObjectLifetime and adds a countdown that marks it for deletion when it
        /// reaches zero.
        /// </summary>
        private readonly ObjectLifetime lifeTime;
        private bool hasTimeToLive = false;
        private float timeToLive = 0f;

        public ObjectLifetimeWithTTL(ObjectLifetime lifeTime)
        {
            if (lifeTime == null) throw new ArgumentNullException("lifeTime");

            this.lifeTime = lifeTime;
        }

        public bool MarkedForDeletion
        {
            get { return lifeTime.MarkedForDeletion; }
        }

        public bool Created
        {
            get { return lifeTime.Created; }
        }

        public float Age
        {
            get { return lifeTime.Age; }
        }

        /// <summary>
        /// The ttl counts from this call; calling again restarts it, and a value of zero or less
        /// deletes on the next Step.
        /// </summary>
        public void SetTimeToLive(float ttl)
        {
            this.hasTimeToLive = true;
            this.timeToLive = ttl;
        }

        public void MarkForDeletion()
        {
            lifeTime.MarkForDeletion();
        }

        /// <summary>
        /// Steps the lifetime forward by the given delta in seconds.
        /// </summary>
        /// <param name="dt">The delta to step forward by</param>
        public void Step(float dt)
        {
            if (hasTimeToLive)
            {
                // For example, a ttl of 1 with steps of 0.4 is marked on the third step, when the
                // remaining time is -0.2.
                timeToLive -= dt;
                if (timeToLive <= 0f)
                {
                    lifeTime.MarkForDeletion();
                }
            }

            // Stepped after marking, so an object that expires is aged and reported as marked in
            // the same frame.
            lifeTime.Step(dt);
        }
    }
}
