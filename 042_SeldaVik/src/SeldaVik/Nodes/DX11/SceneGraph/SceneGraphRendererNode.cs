/*
 * Root renderer node of the scene graph; it receives a render device at construction and builds a
 * SceneGraphSettings for that device. The host supplies a root pin factory through
 * SetSubPinFactory, which creates a "Texture Output" data source. Dispose deletes that pin, so
 * SetSubPinFactory must have run before Dispose. AssignContainer creates the handler for the child
 * render object.
 */
namespace SeldaVik.Nodes.DX11.SceneGraph {
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;

    using SeldaVik.API.DX11;
    using SeldaVik.Core;
    using SeldaVik.Core.DX11;
    using SeldaVik.Core.DX11.Rendering;
    using SeldaVik.API;
    using SeldaVik.Runtime.Graph;
    using SeldaVik.DX11.SceneGraph;
    using System.Windows.Forms;
    using SeldaVik.Core.Graphics;


    [SceneGraphNode(Name = "Renderer", Category = "", Header = "output", SystemName = "flt.dx11.scene.renderer", Help = @"
        This is the main root renderer, use to render scene
        Additional field usage: [Width] [Height]")]
    public class SceneGraphRendererNode : ISceneGraphNodeInstance, IInletNode<IRootPatchPinFactory>, ISceneGraphRootNode  {

        private readonly RenderDevice renderDevice;
        private ISceneGraphNodeContainer container;

        private IRootPatchPinFactory rootPinFactory;
        private IDataSource<IDxTexture2D> rootTextureOutput;

        /// <summary>
        /// Created in AssignContainer for the container's child render object.
        /// </summary>
        private RenderObjectHandler childRenderObject;
        private SceneGraphSettings sceneGraphSettings;

        public SceneGraphRendererNode(RenderDevice renderDevice) {
            this.renderDevice = renderDevice;
            this.sceneGraphSettings = new SceneGraphSettings(renderDevice);        
        }

        public void AssignContainer(ISceneGraphNodeContainer container) {
            this.container = container;
            this.childRenderObject = new RenderObjectHandler(container);
        }
                

        public void SetSubPinFactory(IRootPatchPinFactory pinfactory) {
            this.rootPinFactory = pinfactory;
            this.rootTextureOutput = pinfactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Texture Output"));
        }

        public void Render() {

        }

        private void PerformRenderPhase(RenderPhaseType phaseType) {
           
        }

        public void Dispose() {
            // Throws a NullReferenceException if SetSubPinFactory never ran. The cast requires the
            // data source returned by CreateDataSource to also be an IPinInstance, otherwise it
            // throws InvalidCastException.
            this.rootPinFactory.DeletePin((IPinInstance)this.rootTextureOutput);
        }
    }
}
