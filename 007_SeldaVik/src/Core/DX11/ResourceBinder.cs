using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;
using SharpDX.Direct3D11;

namespace SeldaVik.Core.DX11
{
    public class ResourceBinder : IShaderBinder
    {
        private readonly ResourceBinderProperties properties;

        private IResourceObject resiface;
        private EffectInstance effect;

        private EffectShaderResourceVariable resource;

        public ResourceBinder(ResourceBinderProperties properties)
        {
            this.properties = properties;
        }

        public void AttachResource(IResourceObject r)
        {
            this.resiface = r;
        }

        /// <summary>
        /// The variable is looked up only when a different non-null effect arrives.
        /// </summary>
        public void AttachShader(EffectInstance effect)
        {
            if (this.effect != effect && effect != null)
            {
                resource = effect.GetVariableBySemantic(properties.Resource).AsShaderResource();
            }
            this.effect = effect;
        }

        public void Bind()
        {
            // Binds nothing until both an effect and a resource are attached.
            if (effect == null || this.resiface == null) return;
            // The resource is refreshed first, as the curve inputs of the particle behaviours do.
            resiface.Update(null, null);
            if (resource != null && resiface.Resource != null) resource.SetResource(resiface.Resource.ShaderView);
        }
    }

    public class ResourceBinderProperties
    {
        public ResourceBinderProperties()
        {
            // Default semantic the shader variable must carry.
            this.Resource = "RESOURCE";
        }

        public string Resource { get; set; }
    }
}
