/*
 * A post-processing scene-graph node that draws the render objects connected to its children pin
 * through an AlphaLayerSettings instance, using a chosen blend state and a read-only less-or-equal
 * depth test. Connecting and disconnecting a source pin keeps two lists in step: the node's own
 * children and the settings object's Children. Each Apply call first updates every child, then
 * builds the blend state from the Blend parameter's current string and applies the settings, then
 * gives every child its AfterRender call.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Graph.Interface;
using System.Collections.Generic;
using System.ComponentModel;
using EvveTo.Deffered;

namespace SeldaVik.DX11.SceneGraph
{
    [SceneGraphNode(Name = "AlphaLayer", Category = "Post", SubCategory = "Standard", SystemName = "flt.dx11.sg.post.alphalayer")]
    public class AlphaLayerNode : SceneGraphPostProcessorNode, IRenderObject
    {
        /// <summary>
        /// Render objects from connected source pins, kept in connection order; Apply walks this
        /// list to call Update before the draw and AfterRender after it.
        /// </summary>
        List<IRenderObject> children = new List<IRenderObject>();

        /// <summary>
        /// Holds its own Children list with the same objects; OnConnect and OnDisconnect change
        /// both lists together, otherwise it would draw objects that the node no longer updates.
        /// </summary>
        AlphaLayerSettings df = new AlphaLayerSettings();

        #region Creation
        /// <summary>
        /// Its choices are the device's blend state keys, and its string value picks the blend
        /// state on each Apply.
        /// </summary>
        SeldaVik.API.IEnumParameter blend;

        public override bool ApplyInPlace
        {
            get { return true; }
        }

        /// <summary>
        /// The depth-stencil state is set once in Initialized, and the blend state is replaced on
        /// every Apply before the state is handed to the settings object.
        /// </summary>
        FeralTic.DX11.RenderState state;

        RenderObjectSinkPin childrenpin;
        protected override void Initialized()
        { 
            Container.Sink.SubObjectConnected += new SeldaVik.DX11.SceneGraph.SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SeldaVik.DX11.SceneGraph.SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            childrenpin = Container.PinFactory.CreateRenderObjectSink();
            childrenpin.OnConnect += new SeldaVik.Runtime.Graph.DataPinConnectionDelegate(OnConnect);
            childrenpin.OnDisconnect += new SeldaVik.Runtime.Graph.DataPinConnectionDelegate(OnDisconnect);
            state = new FeralTic.DX11.RenderState();

            blend = Container.CreateEnumParameter("Blend");
            blend.SetEnum(new SeldaVik.Core.DynamicEnum(RenderDevice.BlendStates.EnumName, RenderDevice.BlendStates.StateKeys));
            // Selects index 2 of the blend state key list as the starting choice.
            blend.Value = 2;
            df.Parent = this;

            // Depth is tested at less-or-equal but not written, so the layer is clipped against
            // existing depth without changing it.
            state.DepthStencil = RenderDevice.DepthStencilStates.LessEqualReadOnly;
        }
        void OnConnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
        {
            // The cast expects only RenderObjectSourcePin instances to connect here; any other pin
            // type throws InvalidCastException.
            RenderObjectSourcePin src = (RenderObjectSourcePin)other;
            children.Add(src.Value);
            df.Children.Add(src.Value);
        }
        void OnDisconnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
        {
            RenderObjectSourcePin src = (RenderObjectSourcePin)other;
            // List.Remove drops only the first matching entry, so an object connected twice stays
            // in each list once.
            children.Remove(src.Value);
            df.Children.Remove(src.Value);

        }
        #endregion
        #region AbstractNodeInstance Members

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
        }

        void Sink_SubObjectConnected(object instance) { }

        void Sink_SubObjectDisconnected(object instance) { }


        #endregion       

        #region IPostProcessor Members

        #endregion
        #region IPostProcessor Members

        public override DX11RenderTarget2D Apply(PostProcessorSettings settings)
        {
            foreach (var child in children)
                child.Update(this, settings.SceneGraphSettings);
            
            df.Enabled = true;
            // The state is looked up by name on every call, so a change to the parameter takes
            // effect on the next Apply.
            state.Blend = RenderDevice.BlendStates.GetState(blend.ValueAsString);
            df.State = state;
            df.Apply(settings);

            foreach (var child in children)
                child.AfterRender(this, settings.SceneGraphSettings);

            return null;
        }
        #endregion
        #region IRenderObject Members

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            
        } 
        public void Render(IRenderObject parent, SceneGraphSettings settings)
        {
        } 

        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
        }

        #endregion
    }
}
