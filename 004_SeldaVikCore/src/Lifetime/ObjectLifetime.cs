namespace SeldaVik.Core.Lifetime
{
    /// <summary>
    /// Raw, simplest, dumb implementation of IObjectLifetime interface.
    /// It is meant to live inside a container together with its object (root entities).
    /// </summary>
    public class ObjectLifetime : IObjectLifetime
    {
        private bool justCreated;
        private bool shouldDelete;

        private float age;

        public ObjectLifetime()
        {
            // Created stays true until the first Step, which lets the container skip deletion in
            // the frame an object appears.
            this.justCreated = true;
            this.shouldDelete = false;
            this.age = 0f;
        }

        public bool MarkedForDeletion { get { return shouldDelete; } }

        public bool Created { get { return justCreated; } }

        public float Age { get { return age; } }

        public void MarkForDeletion()
        {
            shouldDelete = true;
        }

        /// <summary>
        /// Steps the lifetime age forward by the given delta in seconds.
        /// </summary>
        /// <param name="dt">The delta to step forward the age by. In seconds.</param>
        public void Step(float dt)
        {
            // Age grows by dt without limit; a negative dt makes it smaller.
            age += dt;
            justCreated = false;
        }
    }
}
