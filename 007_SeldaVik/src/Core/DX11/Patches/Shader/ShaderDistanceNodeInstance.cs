/*
 * Hosts a shader sub-patch as a distance function. The patch gets distance-specific pixel input
 * and output providers and is set to build without drawing. The node registers itself under
 * IDistanceFieldShader. Callers rebuild the patch with Update and then attach its pixel shader to
 * their render context with Bind.
 */
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Interfaces;
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Serialization;
using SharpDX.DXGI;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Core.DX11.Patches.Shader
{
    [SceneGraphNode(Name = "DistanceFunction", Category = "Shader", SubCategory = "Patch", SystemName = "flt.root.dx11.distancepatch")]
    public class ShaderDistanceNodeInstance : ShaderSubPatchNodeInstance<ShaderPatch>, IDistanceFieldShader
    {
        public ShaderDistanceNodeInstance() : base()
        {
        }

        protected override void CreateControl()
        {
            // With AttachAndDraw off, the patch still builds and keeps its pixel shader but skips
            // its own full-screen draw, so the shader only reaches the pipeline through Bind.
            this.patch.AttachAndDraw = false;
            this.patch.RenderContext = this.Container.RenderContext;
            this.patch.inputProvider = new DistancePixelInput();
            this.patch.outputProvider = new DistancePixelOutput();
        }

        protected override void Initialized()
        {
            Container.BindInterface<IDistanceFieldShader>(this);
        }

        public void Update()
        {
            this.patch.Evaluate();
        }

        public void Bind(FeralTic.DX11.RenderContext context)
        {
            // IsValid turns true only after a build produced a pixel shader, so Bind does nothing
            // before the first successful Update.
            if (this.patch.IsValid)
            {
                this.patch.Attach(context);
            }
        }
    }
}
