using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;

namespace SeldaVik.Core.DX11
{
    /// <summary>
    /// Binds the connected splines under the semantics the spline materials read.
    /// </summary>
    public class SplineBinder : IShaderBinder
    {
        private readonly SplineBinderProperties properties;

        private ISplineGeometryObject splines;
        private EffectInstance effect;

        public SplineBinder(SplineBinderProperties properties)
        {
            this.properties = properties;
        }

        public void AttachSplines(ISplineGeometryObject splines)
        {
            this.splines = splines;
        }

        public void AttachShader(EffectInstance effect)
        {
            this.effect = effect;
        }

        public void Bind()
        {
            // Binds nothing until both an effect and splines are attached.
            if (effect == null || this.splines == null) return;
            this.splines.Update(null, null);

            var s = this.splines.Splines;
            effect.SetBySemantic("CONTROLPOINTSBUFFER", s.PositionBuffer.ShaderView);
            effect.SetBySemantic("VERTEXPERSPLINE", s.VertexCountPerSpline);
            effect.SetBySemantic("CONTROLPOINTSPERSPLINE", s.ControlPointPerSpline);
            effect.SetBySemantic("SPLINECOUNT", s.SplineCount);
            effect.SetBySemantic("USERADIUS", s.UseRadius);
            if (s.UseRadius)
            {
                effect.SetBySemantic("SPLINERADIUSBUFFER", s.RadiusBuffer.ShaderView);
            }
        }
    }

    /// <summary>
    /// The spline binder has nothing to edit: it binds under fixed semantics.
    /// </summary>
    public class SplineBinderProperties
    {
    }
}
