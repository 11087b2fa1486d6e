/*
 * Declares the shader stages used to draw Bezier segments with hardware tessellation, and picks
 * one combination of them per draw. The graphics device's InjectShaders fills the fields from
 * their ShaderDescriptor attributes. The array fields hold one compiled variant per bool macro
 * combination. Create is the path that returns a filled instance, and GetPipeline then chooses the
 * domain and pixel shader variants from the selection options.
 */
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
   public sealed class BezierSegmentShaders
   {
      [ShaderDescriptor(baseVS + "/VertexID.fx", "VS", ShaderByteCodeType.VertexShader)]
      VertexShader vs = null;


      const string baseVS = "/fx/base/VS/";
      
      [ShaderDescriptor(baseHS + "/LineTesselation.fx", "HS", ShaderByteCodeType.HullShader)]
      HullShader hs = null;

      const string baseHS = "/fx/base/HS/";

      [ShaderDescriptor(baseDS + "/BezierTesselation.fx", "DS_Quadratic_VertexID", ShaderByteCodeType.DomainShader)]
      [ShaderBoolMacro("ENABLE_COLOR")]
      [ShaderMacro("OUTPUT_CLIP_SPACE", "1")]
      DomainShader[] ds_quadratic = null;

      [ShaderDescriptor(baseDS + "/BezierTesselation.fx", "DS_Cubic_VertexID", ShaderByteCodeType.DomainShader)]
      [ShaderBoolMacro("ENABLE_COLOR")]
      [ShaderBoolMacro("OUTPUT_TEXCOORD")]
      [ShaderMacro("OUTPUT_CLIP_SPACE", "1")]
      DomainShader[] ds_cubic = null;

      const string baseDS = "/fx/base/DS/";

      [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Constant", ShaderByteCodeType.PixelShader)]
      PixelShader ps_constant = null;
      [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
      PixelShader ps_attribute_constant_multiply = null;
      [ShaderDescriptor(basePS + "/Textured_Gradient1d.fx", "PS", ShaderByteCodeType.PixelShader)]
      [ShaderBoolMacro("USE_COLOR_ATTRIBUTE")]
      PixelShader[] ps_textured = null;
      const string basePS = "/fx/base/PS/";

      public struct ShaderSelectionOptions
      {
         public bool EnableColor;
         public bool IsTextured;
         public bool IsCubic;
      }

      public PipelineState GetPipeline(ShaderSelectionOptions options)
      {
         // Cubic and quadratic curves use separate domain shader entry points from the same file.
         DomainShader[] ds = options.IsCubic ? ds_cubic : ds_quadratic;

         // The cubic domain shader array is indexed by two flags: color adds 2 and texturing adds 1. So
         // color plus textured picks slot 3, and neither picks slot 0. This assumes the injected
         // cubic array holds four permutations in that order. The quadratic array has one bool
         // macro, so slot 1 is the color variant and slot 0 is the one without it.
         int ds_selection = options.EnableColor ? (options.IsCubic ? 2 : 1) : 0;
         if (options.IsCubic && options.IsTextured) ds_selection++;
         DomainShader selected_ds = ds[ds_selection];

         PixelShader selected_ps;
         // The textured pixel shaders come from an array whose only bool macro is the color
         // attribute, so enabling color picks slot 1. For example, a textured, colored quadratic
         // segment gets ds_quadratic[1] and ps_textured[1], because the textured flag does not
         // change the quadratic domain shader.
         if (options.IsTextured)
         {
            int ps_selection = options.EnableColor ? 1 : 0;
            selected_ps = ps_textured[ps_selection];
         }
         else
         {
            selected_ps = options.EnableColor ?
               ps_attribute_constant_multiply :
               ps_constant;
         }

         // The vertex and hull shaders are shared by every combination, and the fourth stage slot
         // is passed null.
         return new PipelineState(
            vs,
            hs,
            selected_ds,
            null,
            selected_ps);
      }
      public static BezierSegmentShaders Create(Direct3D11GraphicsDevice graphicsDevice)
      {
         BezierSegmentShaders result = new BezierSegmentShaders();
         graphicsDevice.InjectShaders(result);
         return result;
      }
   }
}
