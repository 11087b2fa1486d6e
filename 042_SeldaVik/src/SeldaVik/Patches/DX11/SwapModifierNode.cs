/*
 * Routes a compute geometry to a single one of its connected sub-modifiers, chosen by the Index
 * parameter. The sink events keep the connected compute modifiers in a list in connection order,
 * and Modify picks one by wrapping the index around the list length. When the node is disabled or
 * nothing is connected, only PreModify fires and the geometry goes nowhere else.
 */
using SeldaVik.API;
using FeralTic.DX11;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Library;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;
using Newtonsoft.Json;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SeldaVik.Patches.DX11 {
    [SceneGraphNode(Category = "Modifiers", SubCategory = "Compute", Name = "Swap", SystemName = "flt.dx11.sg.csmod.swapmodifier")]
    public class SwapModifierNode : ISceneGraphNodeInstance , IComputeModifierObject {
        private INodeParameter<int> index;
        protected INodeParameter<bool> enabled;
        /// <summary>
        /// Filled and emptied by the sink events; a modifier connected twice appears twice, and a
        /// disconnect removes only its first entry.
        /// </summary>
        protected List<IComputeModifierObject> submodifiers = new List<IComputeModifierObject>();
        public bool IsInPlace => true;
        protected ISceneGraphNodeContainer Container { get; private set; }
        protected RenderDevice RenderDevice { get; private set; }
        protected RenderContext RenderContext { get; private set; }

        public event EventHandler<IComputeGeometryObject> PreModify;
        public event EventHandler<IComputeGeometryObject> PostModify;

        public void AssignContainer(ISceneGraphNodeContainer container) {
            Container = container;
            Container.BindInterface<IComputeModifierObject>(this);

            this.RenderContext = container.RenderContext;
            this.RenderDevice = container.RenderDevice;

            Container.AddHandler<IComputeModifierObject>(true);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            this.enabled = Container.PresetEnabledToggle(true);
            // The index is limited to zero or above, and Modify also clamps it and wraps it.
            this.index = Container.CreateParameter<int>("Index", 0).SetLimit(0, int.MaxValue);
        }

        private void Sink_SubObjectDisconnected(object instance) {
            if (instance is IComputeModifierObject)
                submodifiers.Remove((IComputeModifierObject)instance);
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeModifierObject)
                submodifiers.Add((IComputeModifierObject)instance);
        }

        public void Dispose()
        {
            
        }

        public void Modify(IComputeGeometryObject parent, IComputeModifierObject parentmodifier, SceneGraphSettings settings) {
            if (PreModify != null)
                PreModify(this, parent);

            // When the node is disabled or the list is empty, neither PostModify nor any
            // sub-modifier runs.
            if (enabled.Value && submodifiers.Count > 0) {
                // Example: with 3 sub-modifiers and Index 7, i is 7 % 3 = 1, so the second
                // connected modifier runs; a negative value is clamped to 0 first.
                int i = Math.Max(0,index.Value);
                i = i % submodifiers.Count;
                // PostModify is raised before the chosen sub-modifier changes the geometry, and
                // this node is passed to that modifier as its parent modifier.
                if (PostModify != null)
                    PostModify(this, parent);
                submodifiers[i].Modify(parent,this,settings);
            }                
        }
    }
}
