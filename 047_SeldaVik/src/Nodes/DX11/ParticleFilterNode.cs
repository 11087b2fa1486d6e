/*
 * Filter node that passes on either the full output of an upstream particle system or a subset
 * chosen by a connected selector. Each Update first updates the upstream IParticleSystemObject. If
 * no selector is connected, it forwards the upstream Particles unchanged. Otherwise it makes sure
 * selection resources exist for the current upstream and particle count, runs the selector into a
 * ParticleSelection, updates that selection's counter, builds indirect dispatch arguments, and
 * copies the selected count into the vertex count of a null geometry's indirect draw arguments.
 * Particles then points at a reader context that wraps the upstream particles with this selection.
 * AssignContainer must run before Update, because it creates the handlers and the indirect drawer.
 */
using System;
using System.Linq;
using EvveTo;
using EvveTo.Particles;
using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Nodes.DX11
{
    /// <summary>
    /// The node also implements IParticleSystemObject, so it can be used wherever an upstream
    /// particle system is expected.
    /// </summary>
    [SceneGraphNode(Name = "Filter", Category = "Particles", SubCategory = "", SystemName = "flt.dx11.sg.particles.filter")]
    public class ParticleFilterNode : ISceneGraphNodeInstance, IParticleSystemObject
    {

        private ISceneGraphNodeContainer container;

        /// <summary>
        /// Reader context published as Particles when a selector is active. It is rebuilt together
        /// with the selection.
        /// </summary>
        private ParticleReaderContext readerContext;

        private ParticleSelection selection;

        private ParticleSelectionDispatcher dispatcher;

        /// <summary>
        /// Pairs the selection with its dispatcher. Its SelectionView is the source of the selected
        /// count.
        /// </summary>
        private ParticleSelectionReaderContext newContext;

        /// <summary>
        /// Null geometry whose draw size comes from GPU-side indirect arguments rather than from
        /// vertex data.
        /// </summary>
        private DX11NullGeometry nullGeom;

        private DX11NullIndirectDrawer indirectDrawer;

        private ParticleSelectorBuilderContext selectorContext;

        /// <summary>
        /// Upstream reader context the current selection resources were built for. A different
        /// reference triggers a rebuild.
        /// </summary>
        private ParticleReaderContext selectedParticles;

        /// <summary>
        /// Particle count the selection was sized for. For example, an upstream that grows from
        /// 1000 to 2000 particles causes the selection to be recreated at 2000.
        /// </summary>
        private int selectedCount;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            var device = container.RenderDevice;
            this.container = container;
            // Registering this node as IParticleSystemObject allows another Filter or a consumer
            // to chain onto its output.
            container.BindInterface<IParticleSystemObject>((IParticleSystemObject)this);

            this.particleHandler = new GenericHandler<IParticleSystemObject>(container, null);
            this.selectorHandler = new GenericHandler<IParticleSelectorObject>((ISceneGraphNodeContainer)container, null);

            this.nullGeom = new DX11NullGeometry((DxDevice)device);
            this.indirectDrawer = new DX11NullIndirectDrawer((DxDevice)device);
            // Sets up the indirect drawer with initial arguments of 1 and 1. Later, the vertex
            // count is overwritten every frame from the selection.
            this.indirectDrawer.Update((DxDevice)device, 1, 1);
            // Attaching the drawer makes draws of nullGeom use the indirect arguments updated in
            // Update.
            this.nullGeom.AssignDrawer((IDX11GeometryDrawer<DX11NullGeometry>)this.indirectDrawer);

        }

        /// <summary>
        /// Output for consumers. It stays null until the first Update with an upstream connected.
        /// If no upstream is connected, Update leaves the previous value in place.
        /// </summary>
        public ParticleReaderContext Particles
        {
            get;
            private set;
        }

        #region Update

        private GenericHandler<IParticleSelectorObject> selectorHandler;

        private GenericHandler<IParticleSystemObject> particleHandler;

        /// <summary>
        /// Must be called every frame. The upstream update comes first so that its particle buffers
        /// and count are current before selection runs.
        /// </summary>
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.particleHandler.HasInterface)
            {
                this.particleHandler.Interface.Update(parent, settings);
                if (!this.selectorHandler.HasInterface)
                {
                    this.Particles = this.particleHandler.Interface.Particles;
                }
                else
                {
                    // Selection resources are built lazily on the first frame a selector is
                    // connected, sized from the upstream particle count at that moment; they are
                    // rebuilt when that count or the upstream particle system changes.
                    var upstream = this.particleHandler.Interface.Particles;
                    if (this.selection == null || upstream != this.selectedParticles || upstream.ParticleCount != this.selectedCount)
                    {
                        // Old selection and dispatcher resources are released before new ones
                        // replace them. On the first build, there is nothing to release.
                        if (this.selection != null)
                        {
                            this.selection.Dispose();
                            this.dispatcher.Dispose();
                        }
                        this.selectedParticles = upstream;
                        this.selectedCount = upstream.ParticleCount;
                        this.selection = new ParticleSelection((FeralTic.DX11.RenderDevice)this.container.RenderDevice, this.particleHandler.Interface.Particles.ParticleCount);
                        this.dispatcher = new ParticleSelectionDispatcher((FeralTic.DX11.RenderDevice)this.container.RenderDevice, EffectManager.Instance);
                        this.newContext = new ParticleSelectionReaderContext(this.selection, this.dispatcher);
                        this.readerContext = new ParticleReaderContext(this.particleHandler.Interface.Particles, this.newContext, this.nullGeom);
                        // The third argument is a delegate that always returns false.
                        this.selectorContext = new ParticleSelectorBuilderContext(this.particleHandler.Interface.Particles, this.selection, () => false);
                    }

                    FeralTic.DX11.RenderContext renderContext = settings.RenderContext;

                    var fullUp =this.particleHandler.Interface.Particles;
                    // Order matters here. Select writes the selection, UpdateCounter reads back
                    // how many particles were selected, the dispatcher sizes its arguments from
                    // that count using 64, and only then is the count copied into the draw
                    // arguments.
                    this.selectorHandler.Interface.Select(renderContext, this.selectorContext);
                    this.selection.UpdateCounter(renderContext);
                    this.dispatcher.UpdateDispatcher(renderContext, this.selection, 64);
                    this.indirectDrawer.IndirectArgs.CopyVertexCount(renderContext, this.newContext.SelectionView);

                    this.Particles = this.readerContext;
                }
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// The selection and dispatcher exist only after a selector has been connected, hence the
        /// null check. Clearing the selection field prevents a second Dispose from releasing it
        /// again.
        /// </summary>
        public void Dispose()
        {
            if (this.selection != null)
            {
                this.selection.Dispose();
                this.selection = null;
                this.dispatcher.Dispose();
            }
            this.indirectDrawer.Dispose();
        }

        #endregion

    }
}
