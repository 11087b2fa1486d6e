/*
 * Exposes this node itself as an IRenderObject on a "Layer" pin, so the graph below it can be
 * drawn from wherever that pin is used. It draws and updates nothing on its own. The pin is
 * created on the first SetSubPinFactory call, takes the container's title when the node is
 * renamed, and is deleted on Dispose.
 */
using SeldaVik.Core;
using System;
using SeldaVik.API;
using SeldaVik.Runtime.Graph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API.DX11;
using SeldaVik.Runtime;

namespace SeldaVik.DX11.SceneGraph.Nodes {
    [SceneGraphNode(Name = "Output", Category = "RenderObject", Header = "output", SystemName = "flt.dx11.sg.layeroutput")]
    public class SceneRenderObjectOutputNode : SceneGraphRenderObjectNode, IInletNode<IRootPatchPinFactory> {
        
        IDataSource<IRenderObject> rootoutput;
        IRootPatchPinFactory rootfactory;
        protected override bool NeedParent {
            get { return false; }
        }
        protected override void Initialized() {
            Container.Renamed += OnRename;
        }

        /// <summary>
        /// Keeps the pin name in step with the container title after each rename.
        /// </summary>
        private void OnRename(object sender, EventArgs e) {
            ((IPinInstance)rootoutput).Name = Container.Title.Value;
        }

        public void SetSubPinFactory(IRootPatchPinFactory pinfactory) {
            rootfactory = pinfactory;
            // Later calls keep the first pin but store the new factory, and Dispose deletes the
            // pin through that stored factory.
            if (rootoutput == null) {
                rootoutput = rootfactory.CreateDataSource<IRenderObject>(new PropertyMetadata("Layer"));
                // The pin carries this node, so consumers reach the graph through its render
                // object interface.
                rootoutput.Value = this;
            }
        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings) {
            
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings) {

        }

        public override void Dispose() {
            base.Dispose();
            // Deleting the pin needs SetSubPinFactory to have run, since rootfactory is otherwise
            // null.
            rootfactory.DeletePin((IPinInstance)rootoutput);
        }
    }


}
