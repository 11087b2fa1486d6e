/*
 * The code builds a triangle index buffer holding only the triangles that pass a connected
 * predicate subshader. A compute shader is made from host code with the predicate's code spliced
 * in. It runs over the geometry's index dispatcher, writes the surviving indices into
 * RawIndexBuffer and counts them in countbuffer, from which the geometry builds its draw call. The
 * shader is compiled only when the predicate handler raises InvalidateRequest. Until then, or if
 * compiling fails, the shader stays null, Enabled is false and Apply does nothing.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;


namespace SeldaVik.Core.DX11.Rendering.ComputeGeometry.Hybrids
{
    public class PredicateIndexBuilder
    {
      
        GenericHandler<TrianglePredicateBuilder> predicateHandler;
        EffectInstance shader;
        ISceneGraphNodeContainer container;
        DX11StructuredBuffer countbuffer;
        
        private string GetHostCode()
        {

            return ShaderManager.Instance.GetShaderHostCode("modifiers.hybrid.BuildIndexBufferPredicate");
        }

        public PredicateIndexBuilder(ISceneGraphNodeContainer container)
        {
            this.container = container;
     
            this.predicateHandler = new GenericHandler<TrianglePredicateBuilder>(container, null);
            this.predicateHandler.InvalidateRequest += InvalidateRequest;
            // Counter buffer of four ints. Its unordered view is bound as RWINDEXCOUNTER and then
            // used by GenerateDrawCallFromUAV.
            countbuffer = DX11StructuredBuffer.CreateCounter<int>(this.container.RenderDevice, 4);
        }

        public void Apply(RenderContext context, IComputeGeometryObject geom)
        {
            // Returns when no predicate is connected yet or when the last compile failed.
            if (this.shader == null) return;
            geom.Geometry.Vertices.BindForWrite(this.shader);
            geom.Geometry.Indices.BindAppendConsume(this.shader);

            this.predicateHandler.Interface.Apply(this.shader);
            shader.SetBySemantic("RWINDEXCOUNTER", countbuffer.UnorderedView, 0);
            shader.SetBySemantic("RWINDEXBUFFER", geom.Geometry.RawIndexBuffer.UnorderedView);
            shader.ApplyPass(context, 0);
            context.Context.DispatchIndirect(geom.Geometry.IndexDispatcher.ArgumentBuffer, 0);
            // Clears the compute-stage bindings before the count buffer's view is handed on for
            // draw-call generation.
            context.CleanUpCS();
            geom.Geometry.GenerateDrawCallFromUAV(context, countbuffer.UnorderedView);
          
        }

        private void InvalidateRequest(object sender, EventArgs e)
        {
            this.CompileShader();
        }

        public bool Enabled
        {
            get
            {
                return this.shader != null;
            }
        }

        private void CompileShader()
        {
          
            // The old effect is disposed first, so a failed or skipped compile leaves the builder
            // disabled rather than running stale code.
            if (this.shader != null) { this.shader.Dispose(); this.shader = null; }

            if (this.predicateHandler.Interface!=null)
            {
               
                List<SharpDX.Direct3D.ShaderMacro> macroadd = new List<SharpDX.Direct3D.ShaderMacro>();
                string codeSource = this.GetHostCode();
                string appendcode = "";
                if (this.predicateHandler.Interface != null)
                {
                    appendcode += predicateHandler.Interface.IncludeCode;
                    appendcode += predicateHandler.Interface.HiddenCbufferCode;
                }
                // The subshader include line is replaced by the predicate's include and hidden
                // constant-buffer code.
                codeSource = codeSource.Replace("#include <subshaders.fxh>", appendcode);
                // The predicate placeholder becomes an assignment from the predicate called on
                // "tri".
                codeSource = codeSource.Replace("#include <predicate_apply.fxh>", "predicate=" + predicateHandler.Interface.FunctionCall("tri"));
                var shaderEffect = ShaderManager.Instance.GetHostShader(container.NodeId, "modifiers.hybrid.", codeSource, macroadd.ToArray());
                // When compiling fails, shader stays null and Apply keeps skipping.
                if (shaderEffect.IsCompiled)
                {
                    this.shader = new EffectInstance(container.RenderDevice, shaderEffect);
                }
            }
            
        }
    }
}
