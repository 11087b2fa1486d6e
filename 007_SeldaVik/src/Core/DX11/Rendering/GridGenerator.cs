/*
 * Builds a regular grid mesh with compute shaders. SetSize stores the column count (x) and row
 * count (y). InitializeVertices then writes gridX*gridY positions and normals, and
 * InitializeIndices fills index data for the (gridX-1)*(gridY-1) cells. AssignBuilder swaps the
 * vertex effect for one compiled from the ParametricGrid host source, with the builder's include
 * code and function call spliced in; a null builder restores the default grid effect. Index
 * generation always uses its own default instance, so a parametric builder never changes the
 * indices.
 */
using System;

using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.DX11;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

namespace SeldaVik.Core.DX11.Rendering
{
    public class GridGenerator : IComputeGeometryInitializer
    {
        /// <summary>
        /// Both sizes start at 0 until SetSize is called, so SetSize must come before either
        /// initialization.
        /// </summary>
        private int gridX;
        private int gridY;

        public void SetSize(int x, int y)
        {
            this.gridX = x;
            this.gridY = y;
        }

        EffectInstance indicesShader;
        EffectInstance shader;
        RenderDevice device;

        public GridGenerator(RenderDevice device)
        {
            this.device = device;
            shader = ShaderManager.Instance.GetShaderInstance(device, "generators.GenerateGrid");
            indicesShader = ShaderManager.Instance.GetShaderInstance(device, "generators.GenerateGrid");
        }

        ParametricFunctionBuilder builder;

        /// <summary>
        /// The uid keys the compiled host shader, so each caller gets its own parametric variant.
        /// </summary>
        public void AssignBuilder(ParametricFunctionBuilder builder,Guid uid)
        {
            this.builder = builder;
            //Update Shader
            if (builder != null)
            {
                
                //Load Shader Code;
                var host = ShaderManager.Instance.GetShaderHostCode("geometry.compute.ParametricGrid");

                host = host.Replace("#include <subshaders.fxh>", this.builder.IncludeCode);
                // Replaces the include marker with a call, so a function name F becomes the
                // statement F(uv,pos,norm); inside the host code.
                host = host.Replace("#include <paramfunction.fxh>", this.builder.FunctionName + "(uv,pos,norm);");

                var effect = ShaderManager.Instance.GetHostShader(uid, "geometry.compute.ParametricGrid", host);

                // When compilation fails the existing shader instance stays in place.
                if (effect.IsCompiled)
                {
                    if (shader != null) shader.Dispose();
                    shader = new EffectInstance(device, effect);
                }
            }
            else
            {
                if (shader != null)
                {
                    //dispose old grid;
                    shader.Dispose();
                }

                   // Without a builder the vertex pass falls back to the same default effect used
                   // at construction.
                   shader = ShaderManager.Instance.GetShaderInstance(device, "generators.GenerateGrid");
                
            }
        }

        public void InitializeVertices(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer,Func<StructuredGeometry> updateVertexArgAction)
        {
            int vertexCount = gridX * gridY;

            shader.SelectTechnique("GenerateVertices");

            // Lets the builder push its own parameter values onto the effect before the pass is
            // applied.
            if (builder != null) builder.Apply(shader);
            shader.SetByName("rowcount", gridY);
            shader.SetByName("colcount", gridX);
            shader.SetByName("ElementCount", vertexCount);
            // Reciprocal of cells per axis. A grid of 11 columns gives 0.1, so column indices
            // 0..10 map to 0..1. A size of 1 gives 1/0, which in float arithmetic is infinity.
            Vector2 invGridSize = new Vector2(1.0f / (gridX - 1), 1.0f / (gridY - 1));
            shader.SetByName("invgridsize", invGridSize);
           

            shader.SetBySemantic("RWPOSITIONBUFFER", positionBuffer.UnorderedView, vertexCount);
            shader.SetBySemantic("RWNORMALSBUFFER", normalsBuffer.UnorderedView);
            shader.ApplyPass(context, 0);
            //: dispatch vertex threads. across 64 threads
            context.Context.Dispatch(((vertexCount + 63) / 64), 1, 1);
            context.CleanUpCS();
        }

        public void InitializeIndices(RenderContext context, DX11StructuredBuffer indexBuffer)
        {
            indicesShader.SelectTechnique("GenerateIndices");            

            // One entry per grid cell: an 11 by 11 grid gives 10*10 = 100 cells.
            int indexCount = (gridX - 1) * (gridY - 1);

            indicesShader.SetByName("rowcount", gridY);
            indicesShader.SetByName("colcount", gridX);
            indicesShader.SetByName("ElementCount", indexCount);
            indicesShader.SetBySemantic("RWINDEXBUFFER", indexBuffer.UnorderedView, indexCount * 2); //: each maps to two triangle
            indicesShader.ApplyPass(context, 0);
            //: dispatch index threads. across 64 threads
            context.Context.Dispatch(((indexCount + 63) / 64), 1, 1);
            context.CleanUpCS();
        }

        public void Dispose()
        {

        }



    }

}
