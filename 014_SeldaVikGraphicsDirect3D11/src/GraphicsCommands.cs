namespace SeldaVik.Graphics.Direct3D11
{
    using System;

    /// <summary>
    /// A graphics command means a unit of work to execute on graphics content 
    /// </summary>
    public struct GraphicsCommand
    {
        /// <summary>
        /// The identifier
        /// </summary>
        public Guid Id;

        /// <summary>
        /// The name
        /// </summary>
        public string Name;

        /// <summary>
        /// The task
        /// </summary>
        public GraphicsCommandDelegate Task;

        /// <summary>
        /// Split this group into different
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>A graphics command</returns>
        public static GraphicsCommand SplitCommand(string name)
        {
            // The command does nothing when run; only its new Id and name mark a split point.
            return new GraphicsCommand()
            {
                Id = Guid.NewGuid(),
                Name = name,
                Task = (Direct3D11GraphicsContext ctx) => { }
            };
        }
    }

    /// <summary>
    /// A graphics command group allows adding debug information to a command
    /// </summary>
    public struct GraphicsCommandGroup
    {
        /// <summary>
        /// The identifier
        /// </summary>
        public Guid Id;

        /// <summary>
        /// The name
        /// </summary>
        public string Name;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsCommandGroup" /> struct.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        public GraphicsCommandGroup(Guid id, string name)
        {
            // The Id is taken as given, so two groups can share one if the caller reuses it.
            this.Id = id;
            this.Name = name;
        }
    }
}
