/*
 * Recolours particles after integration, based on a query against one cell of a linked-list
 * spatial grid. Apply leaves particles untouched unless three conditions hold: the node is
 * enabled, the system has a Color attribute, and the grid hash is a LinkedListNode. It then sets
 * the cell index and the two colours, runs a Reset pass over every particle, and runs a Lookup
 * pass with the grid bound.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.API.DX11;

using SeldaVik.Nodes.DX11.SceneGraph.Misc;

using EvveTo;
using EvveTo.Particles;

using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using SeldaVik.API;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "QueryCell", Category = "Particles", SubCategory = "LinkedList", SystemName = "flt.dx11.sg.particles.fx.querycelllinkedlist")]
    public class QueryCellLinkedListNode : ISceneGraphNodeInstance, IParticleBehaviourObject
    {
        private RenderDevice device;
        private ISceneGraphNodeContainer container;

        private INodeParameter<bool> enabled;
        private INodeParameter<int> cellid;
        private INodeParameter<Color4> colorOut;
        private INodeParameter<Color4> colorIn;
        private EffectInstance shader;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IParticleBehaviourObject>(this);
            device = container.RenderDevice;

            shader = EffectManager.Instance.GetInstance(container.RenderDevice, "particles.compute.behaviours.queries.LinkedListCellQuery");

            // Enabled defaults to on. The query defaults to cell 0, with white as the out colour
            // and green as the in colour.
            enabled = this.container.PresetEnabledToggle(true);

            cellid = container.CreateParameter("Cell Index", 0);
            colorOut = container.CreateParameter("Color Out", Color4.White);
            colorIn = container.CreateParameter("Color In", (Color4)Color.Green);
        }

        public void Dispose()
        {
        }

        public BehaviourMode Mode
        {
            get
            {
                return BehaviourMode.PostIntegrate;
            }
        }

        private float Pow(float p, int e)
        {
            return (float)Math.Pow(p , e);
        }

        public void Apply(FeralTic.DX11.RenderContext context, ParticleBehaviourContext  particles)
        {
            if (!enabled.Value || !particles.HasAttribute(ParticleAttribute.Color))
                return;


            // The Lookup pass reads the grid through LinkedListNode.ApplyGrid. Any other grid
            // hash, or none, therefore skips the query entirely and leaves colours as they were.
            if (particles.GridHash == null || !(particles.GridHash is LinkedListNode))
                return;

            var grid = particles.GridHash as LinkedListNode;

            particles.ApplyCountBuffer(shader);

            shader.SetBySemantic("CELLINDEX", cellid.Value);
            shader.SetBySemantic("COLOROUTCELL", colorOut.Value);
            shader.SetBySemantic("COLORINCELL", colorIn.Value);

            // Reset runs first over all particles, in groups of 64. CleanUpCS then drops its
            // bindings, and colour is bound again for Lookup, so Lookup's writes land after
            // Reset's and are not overwritten.
            shader.SelectTechnique("Reset");
            particles.BindForWrite(shader, ParticleAttribute.Color);
            shader.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);
            context.CleanUpCS();

            shader.SelectTechnique("Lookup");
            particles.BindForWrite(shader, ParticleAttribute.Color);
            grid.ApplyGrid(shader);

            shader.ApplyPass(context, 0);

            // Dispatches a single thread group regardless of particle count; how much work that
            // group does is decided by the Lookup shader.
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
        }

        #region IFxComponent Members
        public System.Func<bool> UpdateProperties { get; set; }
        /// <summary>
        /// Empty because AssignContainer does all of the setup.
        /// </summary>
        public void Initialize(RenderDevice device, IEffectManager shaderManager){ }
        #endregion
    }
}
