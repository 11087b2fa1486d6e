/*
 * Plane-reflection post-processor built on the simple post-processor base. On load it looks up the
 * effect's input and reflection texture variables by semantic. Process binds the effect and
 * returns a render target locked from the device pool, sized and formatted like the input texture.
 */
using EvveTo.PostProcessing;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;

namespace EvveTo.Modules.PostProcessing.Standard
{
    public struct ReflectionPlaneProperties
    {
        public float BlurSize;
        public int TextureSize;
        public float Scale;
        public float Amount;

        /// <summary>
        /// Defaults are a blur size of 5, a texture size of 1024, a scale of 10 and an amount of
        /// 0.5.
        /// </summary>
        public static ReflectionPlaneProperties Default
        {
            get
            {
                
                return new ReflectionPlaneProperties(){BlurSize = 5, TextureSize=1024, Scale = 10 , Amount = 0.5f};
                 
            }
        }

    }

    public class ReflectionPlane : PostProcessorSimple<ReflectionPlaneProperties>
    {

        private EffectShaderResourceVariable varInputTexture;
        private EffectShaderResourceVariable varReflectionTexture;

        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture
        { protected get; set; }



        /// <summary>
        /// Looks up both texture variables once, after the shader is available, so they are not
        /// fetched on every frame.
        /// </summary>
        protected override void OnLoad()
        {
            this.varInputTexture = this.Shader.Effect.GetVariableBySemantic("INPUTTEXTURE").AsShaderResource();
            this.varReflectionTexture = this.Shader.Effect.GetVariableBySemantic("REFLECTIONTEXTURE").AsShaderResource();
           
        }

        /// <summary>
        /// Points the base class at the PlaneReflect shader in the post namespace.
        /// </summary>
        protected override ShaderElement ShaderPath
        {
            get
            {
                string ns = "post";
                string element = "PlaneReflect";
                return new ShaderElement(ns, element);
            }
        }


        public override DX11RenderTarget2D Process(RenderContext context)
        {
            this.Bind(context);
            // The locked target copies the input texture's width, height and format, so
            // InputTexture must be set before Process is called.
            DX11RenderTarget2D renderTarget =  Device.ResourcePool.LockRenderTarget(InputTexture.Width, InputTexture.Height, InputTexture.Format, false, 1).Element;
            return renderTarget;
        }

    }

    
}
