/*
 * Two debug behaviour nodes that colour particles through a grid-hash lookup. Each one registers
 * itself as a particle behaviour, loads its compute shader and creates its parameters when it is
 * attached. Apply does nothing unless the node is enabled, the system has colour turned on and the
 * system's grid hash is a LinkedListNode. It then runs two compute passes on one shader. Reset
 * runs over every emitted particle with the colour buffer bound for writing. Lookup is fed with
 * the grid data through ApplyGrid and dispatches a single thread group. QueryCell queries by cell
 * index and QueryRadius by a position and radius.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTo.Particles;

using EvveTo;

using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

using SeldaVik;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Nodes.DX11.SceneGraph.Misc;

namespace SeldaVik.DX11.Nodes
{
    /// <summary>
    /// The parameters and the shader are only created in AssignContainer, so the fields stay null
    /// and Apply cannot run until the node has been attached.
    /// </summary>
    [SceneGraphNode(Name = "QueryCell", Category = "Particles", SubCategory = "LinkedList", SystemName = "flt.dx11.sg.particles.fx.querycelllinkedlist")]
    public class QueryCellLinkedListNode : ISceneGraphNodeInstance, IParticleBehaviourObject
    {
        private RenderDevice device;
        private ISceneGraphNodeContainer container;
        private INodeParameter<bool> enabled;
        private INodeParameter<int> cellid;
        private INodeParameter<Color4> colorOut;
        private INodeParameter<Color4> colorIn;

        /// <summary>
        /// The compute effect is fetched once from the shared ShaderManager. Both passes in Apply
        /// reuse it by switching technique.
        /// </summary>
        private EffectInstance shader;

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IParticleBehaviourObject>(this);
            device = container.RenderDevice;
            shader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "particles.compute.behaviours.debug.LinkedListCellQuery");

            enabled = container.PresetEnabledToggle();
            cellid = container.CreateParameter("Cell Index", 0);
            colorOut = container.CreateParameter("Color Out", Color4.White);
            // The cast makes the inferred parameter type Color4, so the result fits colorIn, which
            // is typed INodeParameter<Color4>.
            colorIn = container.CreateParameter("Color In", (Color4)Color.Green);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Nothing is released here, including the shader instance taken from ShaderManager.
        /// </summary>
        public void Dispose()
        {
            
        }

        #endregion

        #region IParticleBehaviourObject Members

        public bool AllowInPlace
        {
            get { return true; }
        }

        public bool PreCollide
        {
            get { return false; }
        }


        private float Pow(float p,int e)
        {
            return (float)Math.Pow(p, (double)e);
        }

        public void Apply(RenderContext context, ParticleSystem particles)
        {


            // Both passes bind ColorBuffer, so the node skips all GPU work when it is disabled or
            // when the system has colour turned off.
            if (!enabled.Value || !particles.Properties.EnableColor) return;

            // The "is" test already fails on null. Any grid hash that is not a LinkedListNode
            // turns this node into a no-op.
            var isLinked = (particles.GridHash != null && particles.GridHash is LinkedListNode);

            if (!isLinked) return;

            LinkedListNode node = particles.GridHash as LinkedListNode;

            #region Shader construct

            shader.SetBySemantic("CELLINDEX", cellid.Value);
            shader.SetBySemantic("COLOROUTCELL", colorOut.Value);
            shader.SetBySemantic("COLORINCELL", colorIn.Value);
            shader.SetBySemantic("PARTICLECOUNT", particles.EmittedCount);
            // Reset is dispatched and cleaned up before Lookup is selected, so Lookup always runs
            // on the colour buffer after Reset's dispatch.
            shader.SelectTechnique("Reset");
            shader.SetBySemantic("RWCOLORBUFFER", particles.ColorBuffer.UnorderedView);

            shader.ApplyPass(context, 0);

            // This rounds up to groups of 64. For example, 100 emitted particles give (100+63)/64
            // = 2 groups, or 128 threads. With 0 emitted particles the result is 0 groups.
            context.Context.Dispatch(((particles.EmittedCount + 63) / 64), 1, 1);
            context.CleanUpCS();

            shader.SelectTechnique("Lookup");
            // The colour view is set again after switching technique, so that it is in place for
            // the Lookup pass as well as for Reset.
            shader.SetBySemantic("RWCOLORBUFFER", particles.ColorBuffer.UnorderedView);

            // The grid node sets its own data on the shader. This has to happen before ApplyPass
            // so that the data is part of this pass.
            node.ApplyGrid(shader);

            shader.ApplyPass(context, 0);

            // Lookup is always a single thread group, whatever the particle count. Its reach
            // depends on the shader and on the grid data from ApplyGrid.
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();


            #endregion


        }

        private float XM_PI = 3.14159265F;

        #endregion

        #region IParticleEffectObject Members


        public Func<bool> UpdateProperties
        {
            get ;
            set ;
        }

        #endregion

        #region IDxResource Members

        public void Initialize(RenderDevice device, IShaderManager shaderManager)
        {

        }

        #endregion

    }


    /// <summary>
    /// This node has the same two-pass layout as QueryCell, but the query is a sphere given by
    /// Position and Radius instead of a cell index.
    /// </summary>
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

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IParticleBehaviourObject>(this);
            device = container.RenderDevice;
            shader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "particles.compute.behaviours.debug.LinkedListRadiusQuery");

            enabled = container.PresetEnabledToggle();
            position = container.CreateParameter("Position", Vector3.Zero);
            radius = container.CreateParameter("Radius", 0.1f);
            colorOut = container.CreateParameter("Color Out", Color4.White);
            colorIn = container.CreateParameter("Color In", (Color4)Color.Green);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            
        }

        #endregion

        #region IParticleBehaviourObject Members

        public bool AllowInPlace
        {
            get { return true; }
        }

        public bool PreCollide
        {
            get { return false; }
        }


        private float Pow(float p,int e)
        {
            return (float)Math.Pow(p, (double)e);
        }

        public void Apply(RenderContext context, ParticleSystem particles)
        {


            if (!enabled.Value || !particles.Properties.EnableColor) return;

            var isLinked = (particles.GridHash != null && particles.GridHash is LinkedListNode);

            if (!isLinked) return;

            LinkedListNode node = particles.GridHash as LinkedListNode;

            #region Shader construct

            shader.SetBySemantic("QUERYPOSITION", position.Value);
            shader.SetBySemantic("QUERYRADIUS", radius.Value);
            shader.SetBySemantic("COLOROUTCELL", colorOut.Value);
            shader.SetBySemantic("COLORINCELL", colorIn.Value);
            shader.SetBySemantic("PARTICLECOUNT", particles.EmittedCount);
            shader.SelectTechnique("Reset");
            shader.SetBySemantic("RWCOLORBUFFER", particles.ColorBuffer.UnorderedView);

            shader.ApplyPass(context, 0);

            // This uses the same round-up as QueryCell: 64 particles give 1 group and 65 give 2.
            context.Context.Dispatch(((particles.EmittedCount + 63) / 64), 1, 1);
            context.CleanUpCS();

            shader.SelectTechnique("Lookup");
            // Positions are bound only after Lookup is selected, so the Reset pass does not get
            // them.
            shader.SetBySemantic("POSITIONBUFFER", particles.PositionBuffer.ShaderView);
            shader.SetBySemantic("RWCOLORBUFFER", particles.ColorBuffer.UnorderedView);

            node.ApplyGrid(shader);

            shader.ApplyPass(context, 0);

            // As in QueryCell, the lookup is one thread group no matter how many particles were
            // emitted.
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();


            #endregion

        }

        private float XM_PI = 3.14159265F;

        #endregion

        #region IParticleEffectObject Members


        public Func<bool> UpdateProperties
        {
            get ;
            set ;
        }

        #endregion

        #region IDxResource Members

        public void Initialize(RenderDevice device, IShaderManager shaderManager)
        {

        }

        #endregion

    }


}
