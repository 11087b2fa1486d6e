using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;

namespace SeldaVik.Core.DX11
{
    /// <summary>
    /// Binds the grid hash (linked list) that the connected particle system builds, through the
    /// grid's own ApplyGrid.
    /// </summary>
    public class LinkedListBinder : IShaderBinder
    {
        private readonly LinkedListBinderProperties properties;

        private IParticleSystemObject particles;
        private EffectInstance effect;

        public LinkedListBinder(LinkedListBinderProperties properties)
        {
            this.properties = properties;
        }

        public void Attach(IParticleSystemObject particles)
        {
            this.particles = particles;
        }

        public void AttachShader(EffectInstance effect)
        {
            this.effect = effect;
        }

        public void Bind()
        {
            // Binds nothing until an effect and a particle system with a grid hash are attached.
            if (effect == null || this.particles == null || this.particles.Particles == null) return;
            var grid = this.particles.Particles.ReaderContext.GridHash;
            if (grid != null)
            {
                grid.ApplyGrid(effect);
            }
        }
    }

    /// <summary>
    /// The linked list binder has nothing to edit: the grid sets its own semantics.
    /// </summary>
    public class LinkedListBinderProperties
    {
    }
}
