/*
 * Binds a geometry shader that colors faces from a palette buffer, using offset, divide, roughness
 * and reflectivity values taken from a mutable property bag. Recompile must run before Bind,
 * because Bind uses the shader that Recompile creates, and the macros passed to Recompile choose
 * the compiled variant. Bind reads the geometry's index buffer and the palette on every call, so
 * palette or property changes take effect on the next Bind.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering.ComputeGeometry;
using SeldaVik.DX11;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Core.DX11.Rendering.FaceColors
{
    public class GenerationFaceColorizer : IFaceColorizer
    {
        private readonly RenderDevice device;
        private readonly ISceneGraphNodeContainer container;
        private EffectInstance shader;

        public class Properties
        {
            public Properties() 
            {
                this.Offset = 0;
                this.Divide = 1;
                this.Roughness = 0.0f;
                this.Reflectivity = 0.0f;
            }

            public int Offset { get; set; }
            public int Divide { get; set; }
            public float Roughness { get; set; }
            public float Reflectivity { get; set; }
        }

        public Properties PropertyBag { get; set; }

        public GenerationFaceColorizer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.device = container.RenderDevice;
			PropertyBag = new Properties();
        }

        private IColorPaletteFactory palette;

        public IColorPaletteFactory Palette 
        { 
            get { return palette; }
            set { palette = value; }
        }

        public void Recompile(ShaderMacro[] macros)
        {
            shader = ShaderManager.Instance.GetShaderInstance(device, "deffered.materials.GenerationColorizeGS", macros);
        }

        public void Bind(StructuredGeometry geom, RenderContext context)
        {
            // With no palette, the geometry shader stage is cleared and nothing else is bound, so
            // faces draw without this colorizing stage.
            if (Palette == null) 
            {
                context.Context.GeometryShader.Set(null);
                return;
            }
            // Copy is called on the palette with the context before its buffer is bound, and
            // COLORCOUNT takes that buffer's element count.
            Palette.Palette.Copy(context);

            shader.SetBySemantic("INDEXBUFFER", geom.Indices.IndexReadBuffer.ShaderView);
            shader.SetBySemantic("COLORPALETTEBUFFER", Palette.Palette.Buffer.ShaderView);
            shader.SetBySemantic("COLORCOUNT", Palette.Palette.Buffer.ElementCount);

            shader.SetBySemantic("OFFSET", this.PropertyBag.Offset);
            shader.SetBySemantic("DIVIDER", this.PropertyBag.Divide);
            shader.SetBySemantic("ROUGHNESS", this.PropertyBag.Roughness);
            shader.SetBySemantic("REFLECTIVITY", this.PropertyBag.Reflectivity);

            shader.ApplyPass(context, 0);
        }
    }
}
