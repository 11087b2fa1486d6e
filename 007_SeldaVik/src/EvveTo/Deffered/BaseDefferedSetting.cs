using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11;
using SharpDX.Direct3D;

namespace EvveTo.Deffered
{
    /// <summary>
    /// A pass of the deferred renderer's post processing: it runs when enabled for the context
    /// and returns the target it wrote, or null when it drew in place.
    /// </summary>
    public abstract class BaseDefferedSetting
    {
        public bool Enabled { get; set; }

        public virtual bool ApplyInPlace
        {
            get { return false; }
        }

        public virtual bool EnableForContext(RenderContext context)
        {
            return this.Enabled;
        }

        public abstract DX11RenderTarget2D Apply(SeldaVik.DX11.SceneGraph.PostProcessorSettings settings);

        /// <summary>
        /// The effect of that dotted name from the shader folder, compiled with the defines.
        /// </summary>
        protected DX11Effect GetShader(string name, ShaderMacro[] defines)
        {
            return ShaderManager.Instance.GetShader(name, defines);
        }
    }
}
