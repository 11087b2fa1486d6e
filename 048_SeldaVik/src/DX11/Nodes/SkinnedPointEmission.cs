using SDX = SharpDX;
using SD11 = SharpDX.Direct3D11;

using FeralTic.DX11;

using SeldaVik.Core.DX11.Interfaces;

using EvveTo.Particles;

namespace SeldaVik.DX11.Nodes
{
    /// <summary>
    /// What the skinned point emitters share: every subset of the skinned mesh is drawn as points,
    /// the vertex shader skinning each vertex and the pixel shader, rasterizing all points to one
    /// pixel, writing its particles after the ones already emitted.
    /// </summary>
    internal static class SkinnedPointEmission
    {
        /// <summary>
        /// The model texture, when connected, gives each particle the colour under its vertex;
        /// otherwise every particle takes the emit colour. Returns the attributes the pass writes.
        /// </summary>
        public static ParticleAttribute SelectTechnique(EffectInstance shader, ParticleEmitterContext emitterContext, ParticleAttribute attributes, IDxShaderResource modelTexture, SDX.Color4 emitColor)
        {
            if (!emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                shader.SelectTechnique("Emit");
                return attributes;
            }
            if (modelTexture != null)
            {
                shader.SelectTechnique("EmitTexture");
                shader.SetBySemantic("MODELTEXTURE", modelTexture.ShaderView);
            }
            else
            {
                shader.SelectTechnique("EmitColor");
                shader.SetBySemantic("EMITCOLOR", emitColor);
            }
            return attributes | ParticleAttribute.Color;
        }

        /// <summary>
        /// Binds the skinning and draws every subset, each told its first vertex; returns the
        /// vertices drawn. The layout matches the geometry's vertex elements, so it is made again
        /// only when another geometry comes in.
        /// </summary>
        public static int Draw(RenderContext context, EffectInstance shader, IAnimatedSkinnedGeometry skinned, ref SD11.InputLayout layout, ref ISkinnedGeometry layoutGeometry)
        {
            var geometry = skinned.Geometry;
            if (geometry != layoutGeometry)
            {
                if (layout != null)
                {
                    layout.Dispose();
                }
                layout = new SD11.InputLayout(context.Device.Device, shader.GetPass(0).Description.Signature, geometry.InputElements);
                layoutGeometry = geometry;
            }

            shader.SetByName("SkinningMatrices", skinned.AnimationTransforms);
            shader.SetByName("SkinningIndices", geometry.BoneLookupTable);
            shader.SetByName("BindPose", geometry.BindPose);

            context.Context.Rasterizer.SetViewport(new SDX.ViewportF(0, 0, 1, 1));
            int vertexCount = 0;
            for (int i = 0; i < geometry.SubsetCount; i++)
            {
                shader.SetBySemantic("VERTEXOFFSET", vertexCount);
                shader.ApplyPass(context, 0);
                geometry.AttachAndDrawPerVertex(context, layout, i, SDX.Direct3D.PrimitiveTopology.PointList);
                vertexCount += geometry.GetVertexCount(i);
            }
            context.CleanUpPS();
            context.CleanUpVS();
            context.ClearShaderStages();
            context.Context.OutputMerger.SetTargets(0, new SD11.UnorderedAccessView[8], new int[8]);
            return vertexCount;
        }
    }
}
