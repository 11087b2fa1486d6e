/*
 * Adds a post-integrate particle behaviour that colours particles against one cell of a
 * histo-pyramid grid. The node reads the grid from the particle system's GridHash and does nothing
 * unless that is a HistoPyramidNode. Apply runs two compute passes on the colour attribute. The
 * Reset technique covers every particle, then the Lookup technique runs after the grid buffers are
 * bound. All setup happens in AssignContainer: it registers the behaviour interface, loads the
 * compute effect and creates the enable toggle, the three cell indices and the two colours.
 */
using System;
using System.Linq;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using EvveTo;
using EvveTo.Particles;
using FeralTic.DX11.Geometry;
using SeldaVik.Nodes.DX11.SceneGraph.Misc;
using SeldaVik.API.DX11;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.Nodes
{
    [API.DX11.SceneGraphNode(Name = "QueryCell", Category = "Particles", SubCategory = "HistoPyramid", SystemName = "flt.dx11.sg.particles.fx.querycellhisto")]
    public class QueryCellHistoPyramidNode : SeldaVik.API.DX11.ISceneGraphNodeInstance, IParticleBehaviourObject
    {
        RenderDevice device;
        API.DX11.ISceneGraphNodeContainer container;
        INodeParameter<bool> enabled;
        INodeParameter<int> cellx, celly, cellz;


        INodeParameter<Color4> colorOut;
        INodeParameter<Color4> colorIn;

        /// <summary>
        /// Compute effect shared by both passes; only the selected technique changes between them.
        /// </summary>
        EffectInstance shader;

        #region Initialization/Container
        public void AssignContainer(API.DX11.ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IParticleBehaviourObject>(this);
            device = container.RenderDevice;

            shader = EffectManager.Instance.GetInstance(
                container.RenderDevice,
                "particles.compute.behaviours.queries.HistoPyramidCellQuery");


            // The toggle starts enabled, the cell indices start at 0, "Color Out" defaults to
            // white and "Color In" to green.
            enabled = container.PresetEnabledToggle(true);
            cellx = container.CreateParameter<int>("Cell X", 0);
            celly = container.CreateParameter<int>("Cell Y", 0);
            cellz = container.CreateParameter<int>("Cell Z", 0);

            colorOut = container.CreateParameter<Color4>("Color Out", Color4.White);
            colorIn = container.CreateParameter<Color4>("Color In", Color.Green.ToColor4());
        }

        public void Dispose()
        {

        }
        #endregion

        #region Behaviour
        /// <summary>
        /// Always returns PostIntegrate for this behaviour.
        /// </summary>
        public BehaviourMode Mode
        {
            get { 
                return BehaviourMode.PostIntegrate; 
            }
        }

        float Pow(float p, int e)
        {
            return (float)Math.Pow(p,e);
        }

        public void Apply(RenderContext context, ParticleBehaviourContext particles)
        {
            // Without the Color attribute there is nothing to write, so the behaviour is skipped
            // entirely, just as when it is disabled.
            if (!enabled.Value || !particles.HasAttribute(ParticleAttribute.Color))
            {
                return;
            }

            // Any other grid structure, or no grid at all, also skips the behaviour, because only
            // HistoPyramidNode exposes the ApplyGrid bindings the Lookup pass needs.
            if (!(particles.GridHash != null && particles.GridHash is HistoPyramidNode)){
                return;
            }

            HistoPyramidNode
                histo = particles.GridHash as HistoPyramidNode;

            //reset colors
            particles.ApplyCountBuffer(shader);
            // The cell indices and both colours are set once here, before both techniques run;
            // they are not set again for Lookup.
            shader.SetBySemantic("CELLX", cellx.Value);
            shader.SetBySemantic("CELLY", celly.Value);
            shader.SetBySemantic("CELLZ", cellz.Value);
            shader.SetBySemantic("COLOROUTCELL", colorOut.Value);
            shader.SetBySemantic("COLORINCELL", colorIn.Value);
            shader.SelectTechnique("Reset");
            particles.BindForWrite(shader, ParticleAttribute.Color);
            shader.ApplyPass(context,0);
            // Dispatches over every particle in groups of 64, and compute bindings are then
            // cleaned up before the second pass.
            particles.DispatchAll(context, 64);
            context.CleanUpCS();

            //lookup and apply colors
            shader.SelectTechnique("Lookup");
            // The colour attribute is bound again because the cleanup above ran in between.
            particles.BindForWrite(shader, ParticleAttribute.Color);
            histo.ApplyGrid(shader);
            shader.ApplyPass(context, 0);
            // Lookup is dispatched as a single 1x1x1 group, not per particle.
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
        }
        #endregion

        public Func<bool> UpdateProperties
        {
            get;
            set;
        }

        /// <summary>
        /// Does nothing; the device and effect are obtained in AssignContainer.
        /// </summary>
        public void Initialize(RenderDevice device, IEffectManager shaderManager)
        {

        }
    }
}
