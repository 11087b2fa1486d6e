/*
 * Holds the X, Y and Z thread-group counts of a compute dispatch.
 */
namespace SeldaVik.Core.Graphics
{
    public struct DispatchArgs
    {
        public int ThreadGroupX;
        public int ThreadGroupY;
        public int ThreadGroupZ;

        /// <summary>
        /// Each count defaults to one here, but new DispatchArgs() with no arguments gives all
        /// zeros, since that form of a struct does not call this constructor.
        /// </summary>
        public DispatchArgs(int threadGroupX = 1,
                            int threadGroupY = 1,
                            int threadGroupZ = 1)
        {
            ThreadGroupX = threadGroupX;
            ThreadGroupY = threadGroupY;
            ThreadGroupZ = threadGroupZ;
        }
    }
}
