/*
 * Binds a palette buffer's shader view to an effect variable found by semantic. The semantic name
 * lives in a small properties object that raises an event when it changes. AttachShader,
 * AttachResource and Bind are called separately, and Bind does nothing until both an effect and a
 * palette source are attached.
 */
using SeldaVik.DX11.Interfaces;

using SeldaVik.DX11.SceneGraph;
using SharpDX;
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SeldaVik.Core.DX11.Rendering;
using System;

namespace SeldaVik.Core.DX11
{
    public class ColorPaletteBinder : IShaderBinder 
    {
        private readonly ColorPaletteBinderProperties properties;

        private IColorPaletteFactory resiface;
        private EffectInstance effect;

        private EffectShaderResourceVariable resource;

        public ColorPaletteBinder(ColorPaletteBinderProperties properties)
        {
            this.properties = properties;
        }

        public void AttachResource(IColorPaletteFactory r)
        {
            this.resiface = r;
        }

        public void AttachShader(EffectInstance effect)
        {
            // The variable is looked up only when a different, non-null effect arrives, so a later
            // change to properties.Resource is not seen until another effect is attached. Passing
            // null clears the effect but keeps the old variable.
            if (this.effect != effect && effect != null)
            {
                resource = effect.GetVariableBySemantic(properties.Resource).AsShaderResource();
            }
            this.effect = effect;
        }

        public void Bind()
        {
            if (effect == null || this.resiface == null) return;
            // The palette view is read on every bind, so a replaced palette buffer is picked up
            // without reattaching. If the lookup gave no variable, the bind is skipped.
            if (resource != null) resource.SetResource(resiface.Palette.Buffer.ShaderView);
        }
    }

    public class ColorPaletteBinderProperties
    {
        private string resource;
        
        public ColorPaletteBinderProperties()
        {
            this.resource = "COLORPALETTE";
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
