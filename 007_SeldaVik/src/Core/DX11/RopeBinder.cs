using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;

namespace SeldaVik.Core.DX11
{
    /// <summary>
    /// Binds the connected ropes under the semantics the rope materials read.
    /// </summary>
    public class RopeBinder : IShaderBinder
    {
        private readonly RopeBinderProperties properties;

        private IRopeGeometryObject ropes;
        private EffectInstance effect;

        public RopeBinder(RopeBinderProperties properties)
        {
            this.properties = properties;
        }

        public void AttachRopes(IRopeGeometryObject ropes)
        {
            this.ropes = ropes;
        }

        public void AttachShader(EffectInstance effect)
        {
            this.effect = effect;
        }

        public void Bind()
        {
            // Binds nothing until both an effect and ropes are attached.
            if (effect == null || this.ropes == null) return;
            this.ropes.Update(null, null);

            var r = this.ropes.Ropes;
            // Before its first SetResolution a rope builder has no buffers yet.
            if (r.FromBuffer == null) return;
            effect.SetBySemantic("FROMBUFFER", r.FromBuffer.ShaderView);
            effect.SetBySemantic("TOBUFFER", r.ToBuffer.ShaderView);
            effect.SetBySemantic("VERTEXPERROPE", r.VertexCountPerRope);
            effect.SetBySemantic("CONTROLPOINTSPERROPE", r.ControlPointPerRope);
            effect.SetBySemantic("ROPECOUNT", r.RopeCount);
        }
    }

    /// <summary>
    /// The rope binder has nothing to edit: it binds under fixed semantics.
    /// </summary>
    public class RopeBinderProperties
    {
    }
}
