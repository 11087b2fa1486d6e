/*
 * Hosts a shader sub-patch as a pixel material, set up like the distance-function node but with
 * deferred pixel input and output providers and registered under IPixelMaterialObject. Update
 * rebuilds the patch and Bind attaches the shader once one exists.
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

namespace SeldaVik.Core.DX11.Patches.Shader
{
    [SceneGraphNode(Name = "PixelMaterial", Category = "Shader", SubCategory = "Patch", SystemName = "flt.root.dx11.pixelmatpatch")]
    public class ShaderPixMatNodeInstance : ShaderSubPatchNodeInstance<ShaderPatch>, IPixelMaterialObject
    {
        public ShaderPixMatNodeInstance() : base()
        {
        }

        protected override void CreateControl()
        {
            this.patch.AttachAndDraw = false;
            this.patch.RenderContext = this.Container.RenderContext;
            this.patch.inputProvider = new DefferedPixelInput();
            this.patch.outputProvider = new DefferedPixelOutput();
        }

        protected override void Initialized()
        {
            Container.BindInterface<IPixelMaterialObject>(this);
        }

        public void Update()
        {
            this.patch.Evaluate();
        }

        public void Bind(FeralTic.DX11.RenderContext context)
        {
           // Attach binds the patch's pixel shader and buffers directly, so it is only reached
           // after a build has produced a shader.
           if (this.patch.IsValid)
            {
                this.patch.Attach(context);
            }
        }
    }
}
