/*
 * A root-patch node that owns a standalone shader patch and publishes its rendered image. At
 * control creation the patch gets the render context passed to the constructor, a render target
 * shown on an "Output" data source, and simple pixel input and output providers. AttachAndDraw
 * keeps its default of true, so each patch evaluation draws into that target.
 */
using SeldaVik.Core.DX11;
using SeldaVik.Graph.Interface.RootPatch;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;
using FeralTic.DX11.Resources;
using SharpDX.DXGI;
using FeralTic.DX11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.API;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core;

namespace SeldaVik.Graph.Interface.RootPatch
{
    [RootPatchNode(Name = "ShaderPatch", Category = "Patches", Unique = false, AlwaysRun = true, SystemName = "flt.root.dx11.shaderpatch")]
    public class ShaderPatchNodeInstance : BasePatchNodeInstance<ShaderPatch>
    {
        private FeralTic.DX11.RenderContext dxcontext;
        private IDataSource<IDxTexture2D> texture;

        public ShaderPatchNodeInstance(FeralTic.DX11.RenderContext context)
        {
            this.dxcontext = context;
        }

        protected override void CreateControl()
        {
            texture = Container.PinFactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Output"));
            patch.RenderContext = this.dxcontext;
            // Fixed 1024 by 768 RGBA8 target with one sample at quality 0; the same object is the
            // value carried by the Output pin.
            patch.RenderTarget = new FeralTic.DX11.Resources.DX11RenderTarget2D(this.dxcontext.Device, 1024, 768, new SampleDescription(1, 0), Format.R8G8B8A8_UNorm);
            texture.Value = patch.RenderTarget;
            patch.inputProvider = new SeldaVik.Core.DX11.SimplePixelInput();
            patch.outputProvider = new SeldaVik.Core.DX11.SimplePixelOutput();
            
        }

        protected override void Initialized(){

        }
    }
}
