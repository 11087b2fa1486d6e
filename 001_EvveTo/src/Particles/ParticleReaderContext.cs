/*
 * Gives consumers of a particle region read access to its attribute buffers, emit data buffer and
 * dispatch, optionally narrowed to a selection. The first constructor wraps a data store directly.
 * The second copies the store, count and count manager from a main context and adds a selection,
 * so dispatches then go through the selection's dispatcher instead of the count manager.
 * ParticleSelectionReaderContext pairs a selection buffer with the dispatcher that runs over it.
 */
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
namespace EvveTo.Particles
{
    public class ParticleReaderContext
    {
        private readonly IParticleDataStore dataStore;
        private readonly IParticleCountManager countManager;

        /// <summary>
        /// Fixed at construction; a context built over a selection keeps the main context's count,
        /// not the selection size.
        /// </summary>
        private readonly int particleCount;
        private readonly DX11NullGeometry nullDrawer;
        private ParticleSelectionReaderContext selectionReader;
        
        public IParticleDataStore DataStore { get { return dataStore; } }
        internal IParticleCountManager CountManager { get { return countManager; } }

        public ParticleReaderContext(  IParticleDataStore dataStore, int particleCount, DX11NullGeometry nullDrawer, IParticleCountManager countManager ) 
        {
            this.dataStore = dataStore;
            this.particleCount = particleCount;
            this.nullDrawer = nullDrawer;
            this.countManager = countManager;
            this.selectionReader = null;
        }
        /// <summary>
        /// nullDrawer comes from the argument, not from mainContext, while the store, count and
        /// count manager are shared with it.
        /// </summary>
        public ParticleReaderContext(ParticleReaderContext mainContext,  ParticleSelectionReaderContext selection,DX11NullGeometry nullDrawer)
        {
            this.dataStore = mainContext.dataStore;
            this.particleCount = mainContext.particleCount;
            this.countManager = mainContext.countManager;
            this.nullDrawer = nullDrawer;
            this.selectionReader = selection;
        }

        public bool HasSelection { get { return selectionReader != null; } }
        public ParticleSelectionReaderContext Selection { get { return selectionReader; } }

        /// <summary>
        /// Binds the count manager's emit data buffer to the cbEmitData constant buffer, which the
        /// effect must declare.
        /// </summary>
        public void ApplyCountBuffer(EffectInstance effect)
        {
            EffectConstantBuffer cb = effect.Effect.GetConstantBufferByName("cbEmitData").AsConstantBuffer();
            cb.SetConstantBuffer(countManager.EmitDataBuffer);
        }

        /// <summary>
        /// threadCount is only passed on the unselected path; the selection dispatcher is called
        /// without it.
        /// </summary>
        public void DispatchAll(RenderContext context, int threadCount=64 )
        {
            if (HasSelection)
            {
                selectionReader.Dispatch(context);
            }
            else
            {
                countManager.DispatchAll(context, threadCount);
            }
        }
        /// <summary>
        /// Set only from inside this assembly and stays null until something assigns it.
        /// </summary>
        public IGridHashObject GridHash
        {
            get;
            internal set;
        }
        public Buffer EmitDataBuffer
        {
            get { return countManager.EmitDataBuffer; }
        }
        public DX11NullGeometry NullDrawer
        {
            get { return nullDrawer; }
        }
        public bool HasAttribute(ParticleAttribute attribute)
        {
            return dataStore.HasAttribute(attribute);
        }
        public int ParticleCount
        {
            get
            {
                return particleCount;
            }
        }
        public ShaderResourceView GetShaderView(ParticleAttribute attribute)
        {
            return dataStore.GetShaderView(attribute);
        }
    }

    public class ParticleSelectionReaderContext
    {
        private readonly ParticleSelection selection;
        private readonly ParticleSelectionDispatcher dispatcher;


        public ParticleSelectionReaderContext( ParticleSelection selection, ParticleSelectionDispatcher dispatcher )
        {
            this.selection = selection;
            this.dispatcher = dispatcher;
        }
        public UnorderedAccessView SelectionView
        {
            get { return selection.SelectionBuffer.UnorderedView; }
        }
        public void BindSelection(EffectInstance effect)
        {
            selection.BindRead(effect);
        }
        public void Dispatch(RenderContext context)
        {
            dispatcher.Dispatch(context);
        }
    }
}
