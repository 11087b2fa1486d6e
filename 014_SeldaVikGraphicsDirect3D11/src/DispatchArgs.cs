namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Contains the argument for a <see cref="D3D11ShaderPipelineComponent.Dispatch(ref DispatchArgs)"/> call.
    /// </summary>
    public struct DispatchArgs
    {
        /// <summary>
        /// The number of groups dispatched in the x direction.
        /// </summary>
        public int ThreadGroupX;

        /// <summary>
        /// The number of groups dispatched in the y direction.
        /// </summary>
        public int ThreadGroupY;

        /// <summary>
        /// The number of groups dispatched in the z direction.
        /// </summary>
        public int ThreadGroupZ;

        /// <summary>
        /// Defaults of 1 make each group count at least one. A count of zero in any direction
        /// dispatches nothing. Note that default(DispatchArgs) leaves all three counts at zero.
        /// </summary>
        public DispatchArgs(int threadGroupX = 1, int threadGroupY = 1, int threadGroupZ = 1)
        {
            ThreadGroupX = threadGroupX;
            ThreadGroupY = threadGroupY;
            ThreadGroupZ = threadGroupZ;
        }
    }
}
