/*
 * Forwards each modify call to at most one connected sub-modifier, chosen from the geometry's
 * index plus a user offset. Sub-modifiers are collected from the container's sink in connection
 * order and removed as they disconnect. Modify raises PreModify first. If the node is enabled and
 * has sub-modifiers, it then raises PostModify and calls the chosen sub-modifier, passing itself
 * as the parent modifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11.Resources;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Patches.DX11;

namespace SeldaVik.Patches.DX11
{
    [SceneGraphNode(
         Name = "SwapIndexed",
         Category = "Modifiers",
         SubCategory = "Compute",
         SystemName="flt.dx11.sg.csmod.swapmodifierindexed")]
    public class SwapModifierIndexedNode : ISceneGraphNodeInstance,  IComputeModifierObject
    {
        INodeParameter<int> offset;
        protected INodeParameter<bool> enabled;

        /// <summary>
        /// Filled by the sink events in connection order; an object connected twice appears twice,
        /// and Remove drops only its first entry.
        /// </summary>
        protected List<IComputeModifierObject> submodifiers = new List<IComputeModifierObject>();

        /// <summary>
        /// Node Container
        /// </summary>
        protected ISceneGraphNodeContainer Container { get; private set; }

        /// <summary>
        /// RenderDevice
        /// </summary>
        protected FeralTic.DX11.RenderDevice RenderDevice { get; private set; }
        /// <summary>
        /// RenderContext
        /// </summary>
        protected FeralTic.DX11.RenderContext RenderContext { get; private set; }

        public bool IsInPlace
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Binds this node as the container's IComputeModifierObject before wiring the sub-modifier
        /// handler and events; Offset is limited to zero and above, and Enabled defaults to true.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.Container.BindInterface<SeldaVik.DX11.SceneGraph.IComputeModifierObject>(this);
            this.RenderContext = container.RenderContext;
            this.RenderDevice = container.RenderDevice;

            Container.AddHandler<SeldaVik.DX11.SceneGraph.IComputeModifierObject>(true);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            // Create Parameters
            this.enabled = container.PresetEnabledToggle(true);
            this.offset = container.CreateParameter<int>("Offset",0).SetLimit(0,int.MaxValue);

        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is SeldaVik.DX11.SceneGraph.IComputeModifierObject)
            {
                this.submodifiers.Remove((SeldaVik.DX11.SceneGraph.IComputeModifierObject)instance);
            }
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is SeldaVik.DX11.SceneGraph.IComputeModifierObject)
            {
                this.submodifiers.Add((SeldaVik.DX11.SceneGraph.IComputeModifierObject)instance);
            }
        }

        #region IComputeProcess Members

        public void Dispose()
        {

        }

        public event EventHandler<SeldaVik.DX11.SceneGraph.IComputeGeometryObject> PreModify;
        public event EventHandler<SeldaVik.DX11.SceneGraph.IComputeGeometryObject> PostModify;

        public void Modify(SeldaVik.DX11.SceneGraph.IComputeGeometryObject parent, SeldaVik.DX11.SceneGraph.IComputeModifierObject parentmodifier, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            if (PreModify != null)
            {
                PreModify(this, parent);
            }

            if (this.enabled.Value && submodifiers.Count > 0)
            {
                // A negative sum clamps to 0, and the modulo wraps the rest into range: Index 5
                // with Offset 2 and three sub-modifiers gives 7 % 3 = 1.
                int modindex = Math.Max(0,parent.Geometry.Index + this.offset.Value);
                modindex %= submodifiers.Count;


                // Raised before the sub-modifier runs and only in this branch, so a disabled or
                // empty node raises PreModify alone.
                if (PostModify != null)
                {
                    PostModify(this, parent);
                }

                // Passes this node as parentmodifier, not the incoming one.
                submodifiers[modindex].Modify(parent, this, settings);
            }
        }

        #endregion



    }
}
