using EvveTo.Particles;
using FeralTic.DX11;
using SeldaVik.Core.DX11.Rendering;
using SharpDX;

namespace SeldaVik.DX11.Nodes
{
    /// <summary>
    /// What the tessellating geometry emitters share: one thread per index of the geometry, each
    /// triangle emitting between MinTessel and MaxTessel particles after the ones already emitted.
    /// </summary>
    internal static class TesselatedGeometryEmission
    {
        /// <summary>
        /// Picks the technique (the emit colour when the particles have colours), binds the
        /// particle buffers for write and sets the transform, sizes, tessellation and velocity
        /// scale; false without a geometry with indices.
        /// </summary>
        public static bool Bind(EffectInstance shader, ParticleEmitterContext emitterContext, StructuredGeometry geometry, Matrix transform,
            Color4 color, float minSize, float maxSize, float minTessel, float maxTessel, float velocityScale)
        {
            if (geometry == null || geometry.Indices == null)
            {
                return false;
            }
            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;
            if (emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                shader.SelectTechnique("EmitColor");
                shader.SetBySemantic("EMITCOLOR", color);
                attributes |= ParticleAttribute.Color;
            }
            else
            {
                shader.SelectTechnique("Emit");
            }
            if (emitterContext.HasAttribute(ParticleAttribute.Size))
            {
                attributes |= ParticleAttribute.Size;
            }

            emitterContext.ApplyCountBuffer(shader);
            emitterContext.BindForWrite(shader, attributes, true);

            shader.SetBySemantic("TRANSFORM", transform);
            shader.SetBySemantic("MINSIZE", minSize);
            shader.SetBySemantic("MAXSIZE", maxSize);
            shader.SetBySemantic("MINTESSEL", minTessel);
            shader.SetBySemantic("MAXTESSEL", maxTessel);
            shader.SetBySemantic("VELOCITYSCALE", velocityScale);
            return true;
        }

        /// <summary>
        /// Binds the geometry, runs a thread per index and reads the count back from the position
        /// counter.
        /// </summary>
        public static ParticleEmitterResult Dispatch(RenderContext context, EffectInstance shader, ParticleEmitterContext emitterContext, StructuredGeometry geometry)
        {
            shader.SetBySemantic("GEOMETRYINDEXCOUNTERBUFFER", geometry.Indices.IndexCountBuffer.ShaderView);
            shader.SetBySemantic("GEOMETRYPOSITIONBUFFER", geometry.Vertices.PositionBuffer.ShaderView);
            shader.SetBySemantic("GEOMETRYINDEXBUFFER", geometry.Indices.IndexReadBuffer.ShaderView);

            shader.ApplyPass(context, 0);
            context.Context.DispatchIndirect(geometry.IndexDispatcher.ArgumentBuffer, 0);
            context.CleanUpCS();
            return emitterContext.GetPositionCounter();
        }
    }
}
