/*
 * Binds an FFT texture's shader view to an effect variable found by semantic. On every bind it
 * first refreshes the FFT source through the render context stored at construction. The semantic
 * name lives in a properties object that raises an event on change. AttachShader resolves the
 * variable, AttachResource sets the source, and Bind does nothing until both exist.
 */
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Core.DX11
{
    public class FFTBinder : IShaderBinder
    {
        private readonly FFTBinderProperties properties;

        private IFFTObject resiface;
        private EffectInstance effect;

        private EffectShaderResourceVariable resource;
        private RenderContext context;

        public FFTBinder(RenderContext context, FFTBinderProperties properties)
        {
            this.properties = properties;
            this.context = context;
        }

        public void AttachResource(IFFTObject r)
        {
            this.resiface = r;
        }

        public void AttachShader(EffectInstance effect)
        {
            // The lookup runs only for a new, non-null effect, so a later change to
            // properties.Resource is not seen until a different effect is attached.
            if (this.effect != effect && effect != null)
            {
                resource = effect.GetVariableBySemantic(properties.Resource).AsShaderResource();
            }
            this.effect = effect;
        }

        public void Bind()
        {
            if (effect == null || this.resiface == null) return;
            // Update runs before the view is read, even when no variable was found, so the source
            // is refreshed once on every Bind call.
            resiface.Update(context);
            if (resource != null) resource.SetResource(resiface.FFT.FFTTexture.ShaderView);
        }
    }

    public class FFTBinderProperties
    {
        private string resource;

        public FFTBinderProperties()
        {
            this.resource = "FFTTEXTURE";
        }

        public string Resource
        {
            get
            {
                return resource;
            }
            set
            {
                if (resource != value)
                {
                    this.resource = value;
                    RaisePropertyChanged();
                }
            }
        }

        private void RaisePropertyChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new EventArgs());
            }
        }

        public event EventHandler PropertyChanged;
    }
}
