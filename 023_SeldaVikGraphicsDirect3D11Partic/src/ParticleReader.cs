using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Performs readings based on several processing states on each frame 
    /// processed by the particle systems. Values which are processed every
    /// frame (the delta time for instance) are cached on this structure and 
    /// intended to be used until a new frame handling is performed.
    /// </summary>
    public sealed class ParticleReader
    {
        private readonly IParticleDataStore dataStore;
        private readonly IParticleCountHandler countHandler;
        private readonly ParticleSelection selection;
        private StructuredBufferReadView collisionDataBuffer;
        private ParticleSystemProperties properties;

        /// <summary>
        /// Public mutable fields that the caller updates each frame; the reader itself never writes
        /// them.
        /// </summary>
        public float LastStepSize;
        public int FrameIndex;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="properties">Current <see cref="ParticleSystemProperties"/> values.</param>
        /// <param name="dataStore">Properly <see cref="IParticleDataStore"/> instance
        /// mapping all the buffers to a particle engine.</param>
        /// <param name="countHandler">Properly <see cref="IParticleCountHandler"/> to 
        /// rule count operations like the global emitters' <see cref="IParticleEmitter"/> count 
        /// and <see cref="IParticleBehaviour"/> stages behaviour dispatches.</param>
        public ParticleReader(ParticleSystemProperties properties, IParticleDataStore dataStore, IParticleCountHandler countHandler, ParticleSelection particleSelection, StructuredBufferReadView collisionDataBuffer)
        {
            // No argument is null-checked; a null selection is valid and switches drawing to the
            // count handler.
            this.properties = properties;
            this.dataStore = dataStore;
            this.countHandler = countHandler;
            this.selection = particleSelection;
            this.collisionDataBuffer = collisionDataBuffer;
        }

        /// <summary>
        /// Current <see cref="IParticleCountHandler"/>.
        /// </summary>
        public IParticleCountHandler CountHandler => countHandler;

        /// <summary>
        /// Test if the given <paramref name="attribute"/> can be processed through the 
        /// implementation's <see cref="IParticleDataStore"/>.
        /// </summary>
        /// <param name="attribute">Attribute to be tested.</param>
        /// <returns>Test result. True if <see cref="IParticleDataStore"/> has 
        /// the attribute.</returns>
        public bool HasAttribute(ParticleAttribute attribute) => dataStore.HasAttribute(attribute);

        /// <summary>
        /// Returns a <see cref="StructuredBufferReadView"/> from the current 
        /// <see cref="IParticleDataStore"/> over the given <paramref name="attribute"/>.
        /// </summary>
        /// <param name="attribute">Attribute to querry its 
        /// <see cref="IParticleDataStore"/> read view.</param>
        /// <returns>Querried <see cref="StructuredBufferReadView"/>.</returns>
        public StructuredBufferReadView GetReadView(ParticleAttribute attribute) => dataStore.GetReadView(attribute);

        /// <summary>
        /// Returns the view given at construction, which is separate from the store's CollisionData
        /// attribute view.
        /// </summary>
        public StructuredBufferReadView GetCollisionInfo() => collisionDataBuffer;
        /// <summary>
        /// Returns the properties of the context.
        /// </summary>
        public ParticleSystemProperties Properties => properties;


        /// <summary>
        /// Returns the <see cref="ParticleEmitData"/> of the current 
        /// <see cref="IParticleCountHandler"/> of the implementation.
        /// </summary>
        /// <param name="graphicsContext">Current running 
        /// <see cref="Direct3D11GraphicsContext"/>.</param>
        /// <returns>Querried <see cref="IParticleCountHandler.GetEmitData(Direct3D11GraphicsContext)"/> 
        /// value.</returns>
        public ParticleEmitData GetEmitData(Direct3D11GraphicsContext graphicsContext) => countHandler.GetEmitData(graphicsContext);


        /// <summary>
        /// Indicates if some <see cref="ParticleSelection"/> based rendering is enabled 
        /// using this reader.
        /// </summary>
        public bool IsSelectionEnabled => selection != null;

        /// <summary>
        /// Returns the read view of the <see cref="ParticleSelection"/> if enabled. Returns
        /// null otherwise.
        /// </summary>
        /// <returns>
        /// Read view of the <see cref="ParticleSelection"/> if enabled. Null otherwise.
        /// </returns>
        public StructuredBufferReadView GetSelectionView()
        {
            // A null return means no selection is attached; callers then draw through the count
            // handler.
            if (selection == null) return null;
            return selection.ReadIndexView;
        }

        /// <summary>
        /// Forces full particles draw through <see cref="ParticleSelection"/> operations if
        /// <see cref="IsSelectionEnabled"/> is "true". Draw all particles via 
        /// <see cref="IParticleCountHandler"/> otherwise.
        /// </summary>
        /// <param name="graphicsContext">Current running 
        /// <see cref="Direct3D11GraphicsContext"/>.</param>
        public void DrawPoints(Direct3D11GraphicsContext graphicsContext)
        {
            // With a selection the draw count comes from the selection's indirect argument buffer
            // rather than the count handler.
            if (selection != null)
            {
                selection.DrawPoints(graphicsContext);
            }
            else
            {
                countHandler.DrawPoints(graphicsContext);
            }
        }

        /// <summary>
        /// Draws all particle vertices using current <see cref="IParticleCountHandler"/> if 
        /// <see cref="IsSelectionEnabled"/> is <see langword="false"/>.
        /// </summary>
        /// <param name="graphicsContext">Current 
        /// <see cref="Direct3D11GraphicsContext"/>.</param>
        /// <param name="geometry">Geometry to be used to draw all particles.</param>
        public void DrawGeometry(Direct3D11GraphicsContext graphicsContext, Geometry geometry)
        {
            // Nothing is drawn when a selection is enabled; this method has no selection-based
            // geometry path.
            if (selection == null)
            {
                countHandler.DrawGeometry(graphicsContext, geometry);
            }
        }
    }
}
