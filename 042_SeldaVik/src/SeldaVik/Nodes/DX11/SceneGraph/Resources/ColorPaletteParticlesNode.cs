/*
 * Offers a particle system's per-particle color buffer as a color palette. The node registers
 * itself as IColorPaletteFactory and watches its container for a connected IParticleSystemObject.
 * Each read of Palette updates that system and wraps it in a fresh ParticleColorPalette, whose
 * Buffer looks up the Color attribute on every access. When no particle system is connected, or
 * the system carries no Color attribute, null is returned instead of a buffer.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources
{
    [SceneGraphNode(
        Name = "Palette",
        Category = "Particles",
        SystemName = "flt.dx11.sg.res.paletteparticles")]
    public class ColorPaletteParticlesNode : ISceneGraphNodeInstance, IColorPaletteFactory
    {
        class ParticleColorPalette : IColorPalette
        {
            private readonly IParticleSystemObject particles;
            public ParticleColorPalette(IParticleSystemObject ps)
            {
                this.particles = ps;
            }
            public DX11StructuredBuffer Buffer
            {
                // Queried on each access, so it follows the particle data's current color buffer,
                // and returns null when the Color attribute is absent.
                get
                {
                    if (particles.Particles.ParticleData.HasAttribute(EvveTo.Particles.ParticleAttribute.Color))
                    {
                        return (DX11StructuredBuffer)particles.Particles.ParticleData.GetBuffer(EvveTo.Particles.ParticleAttribute.Color);
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// Does nothing, because Buffer reads straight from the particle data.
            /// </summary>
            public void Copy(RenderContext context)
            {
            }
        }

        private ISceneGraphNodeContainer container;
        GenericHandler<IParticleSystemObject> particleHandler;

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IColorPaletteFactory>(this);
            this.particleHandler = new GenericHandler<IParticleSystemObject>(this.container);
        }

        public void Dispose()
        {
        }

        public IColorPalette Palette
        {
            get
            {
                // The particle system's Update is called with null parent and settings before
                // wrapping, so it has run before its color buffer is read.
                if (particleHandler.HasInterface)
                {
                    particleHandler.Interface.Update(null, null);
                    return new ParticleColorPalette(particleHandler.Interface);
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion
    }
}
