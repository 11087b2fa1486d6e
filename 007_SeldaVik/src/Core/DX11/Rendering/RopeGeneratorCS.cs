/*
 * Generates rope vertices and indices with compute passes from a RopeBuilder's from and to
 * buffers. Both methods return early until RopeBuilder is set. VertexPerRope defaults to 16 and
 * sets how many vertices each rope gets. The vertex pass runs one group per 64 of the total, and
 * the index pass runs a two-dimensional grid with vertices along x and ropes along y. Indices are
 * written through an append view on the target.
 */
using System;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using SharpDX;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D;
using SeldaVik.DX11;
using SeldaVik.Patches.DX11;


namespace SeldaVik.Core.DX11.Rendering
{
    public class RopeGeneratorCS : IComputeGeometryInitializer
    {
        EffectInstance shader;
        RenderDevice device;

        public int VertexPerRope
        {
            get;
            set;
        }
        public RopeBuilder RopeBuilder
        {
            get;
            set;
        }


        public RopeGeneratorCS(RenderDevice device)
        {
            this.device = device;
            this.shader = ShaderManager.Instance.GetShaderInstance(device, "generators.Splines.RopeGenerator");
            this.VertexPerRope = 16;
        }

        public void InitializeVertices(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer, Func<StructuredGeometry> updateVertexArgAction)
        {
            if (this.RopeBuilder == null) return;

            // For example, 16 vertices per rope and 10 ropes give 160. That dispatches (160 + 63)
            // / 64 = 3 groups below, TOTALVERTEX receives 80, and the position view call receives
            // 320.
            int TotalVertex = this.VertexPerRope * this.RopeBuilder.RopeCount;

            this.shader.SelectTechnique("GenerateVertices");
            this.shader.SetBySemantic("FROMBUFFER", this.RopeBuilder.FromBuffer.ShaderView);
            this.shader.SetBySemantic("TOBUFFER", this.RopeBuilder.ToBuffer.ShaderView);
            this.shader.SetBySemantic("TOTALVERTEX", TotalVertex / 2);
            this.shader.SetBySemantic("VERTEXPERROPE", this.VertexPerRope);
            this.shader.SetBySemantic("CONTROLPOINTSPERROPE", this.RopeBuilder.ControlPointPerRope);
            this.shader.SetBySemantic("ROPECOUNT", this.RopeBuilder.RopeCount);
            this.shader.SetBySemantic("RWPOSITIONBUFFER", positionBuffer.UnorderedView, TotalVertex * 2);
            this.shader.SetBySemantic("RWNORMALSBUFFER", normalsBuffer.UnorderedView);

            this.shader.ApplyPass(context, 0);
            int group = (TotalVertex + 63) / 64;
            context.Context.Dispatch(group, 1, 1);
            context.CleanUpCS();
        }

        public void InitializeIndices(RenderContext context, DX11StructuredBuffer indexBuffer)
        {
            if (this.RopeBuilder == null) return;

            this.shader.SelectTechnique("GenerateIndices");
            this.shader.SetBySemantic("VERTEXPERROPE", this.VertexPerRope);
            this.shader.SetBySemantic("ROPECOUNT", this.RopeBuilder.RopeCount);
            this.shader.SetBySemantic("APPENDINDEXBUFFER", indexBuffer.UnorderedView);
            this.shader.ApplyPass(context, 0);


            // The grid is (VertexPerRope + 31) / 32 by (RopeCount + 3) / 4 groups, so 16 vertices
            // and 10 ropes give 1 by 3.
            int group_x = (this.VertexPerRope + 31) / 32;
            int group_y = (this.RopeBuilder.RopeCount + 3) / 4;
            context.Context.Dispatch(group_x, group_y, 1);

            context.CleanUpCS();
        }

        public void Dispose()
        {
        }
    }
}
