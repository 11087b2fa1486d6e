/*
 * Recolours particles after integration, based on a sphere query against a histogram-pyramid grid.
 * Apply does nothing unless three conditions hold: the node is enabled, the system has a Color
 * attribute, and the grid hash is a HistoPyramidNode. It then sets the query position, radius and
 * both colours, and runs a Reset pass over every particle. A second Lookup pass reads particle
 * positions together with the grid.
 */
using System;
using System.ComponentModel;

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
    [SceneGraphNode(Name = "QueryRadius", Category = "Particles", SubCategory = "HistoPyramid", SystemName = "flt.dx11.sg.particles.fx.queryradiushistopyramid")]

    public class QueryRadiusHistoPyramidNode : ISceneGraphNodeInstance, IParticleBehaviourObject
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

            shader = EffectManager.Instance.GetInstance(container.RenderDevice, "particles.compute.behaviours.queries.HistoPyramidRadiusQuery");

            enabled = this.container.PresetEnabledToggle(true);

            // By default the query is a sphere of radius 0.1 centred at the origin.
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


            // Only a HistoPyramidNode supplies the grid this effect expects. A linked-list grid,
            // or none, returns early and leaves colours unchanged.
            if (particles.GridHash == null || !(particles.GridHash is HistoPyramidNode))
                return;

            var grid = particles.GridHash as HistoPyramidNode;

            particles.ApplyCountBuffer(shader);

            shader.SetBySemantic("QUERYPOSITION", position.Value);
            shader.SetBySemantic("QUERYRADIUS", radius.Value);
            shader.SetBySemantic("COLOROUTCELL", colorOut.Value);
            shader.SetBySemantic("COLORINCELL", colorIn.Value);

            // Reset must precede Lookup. Both write the Color attribute, and running Reset second
            // would overwrite Lookup's output. CleanUpCS between the passes releases the colour
            // binding before it is bound again.
            shader.SelectTechnique("Reset");
            particles.BindForWrite(shader, ParticleAttribute.Color);
            shader.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);
            context.CleanUpCS();

            shader.SelectTechnique("Lookup");
            // Unlike the cell query, Lookup also binds positions for reading, because the query is
            // a point and radius rather than a fixed cell index.
            particles.BindForRead(shader, ParticleAttribute.Position);
            particles.BindForWrite(shader, ParticleAttribute.Color);
            grid.ApplyGrid(shader);

            shader.ApplyPass(context, 0);

            // A single thread group, whatever the particle count.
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
