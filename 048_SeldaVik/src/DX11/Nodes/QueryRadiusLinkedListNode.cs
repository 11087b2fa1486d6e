/*
 * Runs the same sphere query as QueryRadiusHistoPyramidNode, but against a linked-list spatial
 * grid, recolouring particles after integration. Apply needs the node enabled, a Color attribute
 * and a LinkedListNode grid hash. It then sets the query values and runs two passes: Reset writes
 * the out colour over every particle, then Lookup reads positions and the grid to apply the query.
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
    [SceneGraphNode(Name = "QueryRadius", Category = "Particles", SubCategory = "LinkedList", SystemName = "flt.dx11.sg.particles.fx.queryradiuslinkedlist")]
    public class QueryRadiusLinkedListNode : ISceneGraphNodeInstance, IParticleBehaviourObject
    {
        private RenderDevice device;
        private ISceneGraphNodeContainer container;

        private INodeParameter<bool> enabled;

        private INodeParameter<Vector3> position;
        private INodeParameter<float> radius;
        private INodeParameter<Color4> colorOut;
        private INodeParameter<Color4> colorIn;

        private EffectInstance shader;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IParticleBehaviourObject>(this);
            device = container.RenderDevice;

            // This effect differs from the histogram-pyramid variant; it expects the grid layout
            // that LinkedListNode.ApplyGrid binds.
            shader = EffectManager.Instance.GetInstance(container.RenderDevice, "particles.compute.behaviours.queries.LinkedListRadiusQuery");

            enabled = this.container.PresetEnabledToggle(true);

            // The defaults place a sphere of radius 0.1 at the origin, with white as the out
            // colour and green as the in colour.
            position = container.CreateParameter("Position", Vector3.Zero);
            radius = container.CreateParameter("Radius", 0.1f);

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


            // A histogram-pyramid grid, or no grid, returns early here, so the colours written by
            // an earlier frame stay as they were.
            if (particles.GridHash == null || !(particles.GridHash is LinkedListNode))
                return;

            var grid = particles.GridHash as LinkedListNode;

            particles.ApplyCountBuffer(shader);

            shader.SetBySemantic("QUERYPOSITION", position.Value);
            shader.SetBySemantic("QUERYRADIUS", radius.Value);
            shader.SetBySemantic("COLOROUTCELL", colorOut.Value);
            shader.SetBySemantic("COLORINCELL", colorIn.Value);

            // The order matters. Reset covers every particle in groups of 64, and Lookup writes
            // after it, so the query result is the last colour written. CleanUpCS between the
            // passes frees the colour view before it is rebound.
            shader.SelectTechnique("Reset");
            particles.BindForWrite(shader, ParticleAttribute.Color);
            shader.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);
            context.CleanUpCS();

            shader.SelectTechnique("Lookup");
            // Position is read only by Lookup; Reset needs nothing but the colour target.
            particles.BindForRead(shader, ParticleAttribute.Position);
            particles.BindForWrite(shader, ParticleAttribute.Color);
            grid.ApplyGrid(shader);

            shader.ApplyPass(context, 0);

            // Lookup runs as one thread group and does not scale with particle count.
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
        }

        #region IFxComponent Members
        public System.Func<bool> UpdateProperties { get; set; }
        /// <summary>
        /// Empty because AssignContainer does all of the setup.
        /// </summary>
        public void Initialize(RenderDevice device, IEffectManager shaderManager) { }
        #endregion
    }
}
