/*
 * QueryCell is a debug behaviour that colours particles to show which of them a HistoPyramid grid
 * holds in one chosen cell. It only acts when it is enabled, the particle system has colour
 * enabled, and the grid hash is a HistoPyramidNode; otherwise Apply returns with no GPU work. The
 * first compute dispatch runs the Reset technique over every emitted particle's colour. A second
 * single-group dispatch runs Lookup with the pyramid grid bound and the cell coordinates set, to
 * mark that cell's particles.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.Nodes.DX11;
using EvveTo.Particles;

using EvveTo;
using EvveTo.AssetCompiler;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Nodes.DX11.SceneGraph.Misc;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "QueryCell", Category = "Particles", SubCategory = "HistoPyramid", SystemName = "flt.dx11.sg.particles.fx.querycellhisto")]
    public class QueryCellHistoPyramidNode : ISceneGraphNodeInstance, IParticleBehaviourObject
    {
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private float XM_PI = (float)Math.PI;

        private RenderDevice device;
        private ISceneGraphNodeContainer container;
        private INodeParameter<bool> enabled;
        /// <summary>
        /// The cell coordinates default to 0,0,0 and are passed to the shader unclamped, as CELLX,
        /// CELLY and CELLZ.
        /// </summary>
        private INodeParameter<int> cellx;
        private INodeParameter<int> celly;
        private INodeParameter<int> cellz;
        private INodeParameter<Color4> colorOut;
        private INodeParameter<Color4> colorIn;

 
        private FeralTic.DX11.EffectInstance shader;
       

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
 
            this.container = container;
            this.container.BindInterface<IParticleBehaviourObject>(this);
            this.device = container.RenderDevice;

            this.shader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "particles.compute.behaviours.debug.HistoPyramidCellQuery");
          
            this.enabled = container.PresetEnabledToggle(true);
            this.cellx = container.CreateParameter<int>("Cell X", 0);
            this.celly = container.CreateParameter<int>("Cell Y", 0);
            this.cellz = container.CreateParameter<int>("Cell Z", 0);


            this.colorOut = container.CreateParameter<Color4>("Color Out", Color4.White);
            // A SharpDX Color is given here, and it is converted to Color4 for the parameter.
            this.colorIn = container.CreateParameter<Color4>("Color In", Color.Green);
          
        }
        public void Dispose()
        {
        }
        public bool AllowInPlace
        {
            get { return true; }
        }
        public bool PreCollide
        {
            // Unlike the force behaviours, this node reports false for PreCollide.
            get { return false; }
        }

        float Pow(float p, int e)
        {
            return (float)Math.Pow(p, e);
        }

        public void Apply(FeralTic.DX11.RenderContext context, EvveTo.Particles.ParticleSystem particles)
        {
            // Without colour enabled there is no colour buffer to write into, so the node returns
            // before touching the shader.
            if (!enabled.Value || !particles.Properties.EnableColor) return;

            bool useHisto = particles.GridHash != null && particles.GridHash is HistoPyramidNode;
            if (!useHisto) return;

            // This cast cannot yield null here, because the type check above already returned when
            // the grid hash is not a HistoPyramidNode.
            HistoPyramidNode hist = particles.GridHash as HistoPyramidNode;           

           
            // Cell indices, both colours and the count are set once before either technique, so
            // Reset and Lookup both see the same values.
            this.shader.SetBySemantic("CELLX", this.cellx.Value);
            this.shader.SetBySemantic("CELLY", this.celly.Value);
            this.shader.SetBySemantic("CELLZ", this.cellz.Value);

            this.shader.SetBySemantic("COLOROUTCELL", this.colorOut.Value);
            this.shader.SetBySemantic("COLORINCELL", this.colorIn.Value);
          
            this.shader.SetBySemantic("PARTICLECOUNT", particles.EmittedCount);
          


            this.shader.SelectTechnique("Reset");
            this.shader.SetBySemantic("RWCOLORBUFFER", particles.ColorBuffer.UnorderedView);

            this.shader.ApplyPass(context, 0);
            // Reset covers every emitted particle in 64-thread groups. For example, 200 emitted
            // particles give (200+63)/64 = 4 groups.
            context.Context.Dispatch((particles.EmittedCount + 63) / 64, 1, 1);
            // Clears the compute bindings so the Lookup pass starts from a clean state.
            context.CleanUpCS();

            this.shader.SelectTechnique("Lookup");

     
       
            // The colour buffer is bound again because CleanUpCS cleared the earlier binding.
            this.shader.SetBySemantic("RWCOLORBUFFER", particles.ColorBuffer.UnorderedView);
            // Binds the pyramid's resources, which the Reset pass did not receive.
            hist.ApplyGrid(this.shader);

            this.shader.ApplyPass(context, 0);
            // Lookup runs as exactly one thread group, regardless of how many particles are
            // emitted.
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();               
           
        }

        private Func<bool> jg;
        public Func<bool> UpdateProperties
        {
            get
            {
              return   this.jg;
            }
            set
            {
                this.jg = value;
            }
        }

        public void Initialize(FeralTic.DX11.RenderDevice device, EvveTo.IShaderManager shaderManager)
        {
        }

    }
}
