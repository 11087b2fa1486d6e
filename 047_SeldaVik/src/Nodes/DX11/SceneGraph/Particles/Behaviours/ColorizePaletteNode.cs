/*
 * Scene graph node for the ColorizePalette behaviour. It keeps the IColorPaletteFactory connected
 * as a sub-object and, on each UpdateProperties call, copies that factory's current Palette into
 * the behaviour's properties.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11.SceneGraph.Particles.Behaviours
{
    [SceneGraphNode(Name = "PaletteID", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.colorizepalette")]
    public class ColorizePaletteNode: AbstractParticleBehaviourNode<ColorizePalette>
    {
        IColorPaletteFactory palette;
        protected override void InitializeBehaviour(RenderDevice device)
        {
            Behaviour = new ColorizePalette();
            Behaviour.Initialize(device, SeldaVik.DX11.EffectManager.Instance);
            // Accepts IColorPaletteFactory sub-objects; the connect and disconnect handlers keep
            // the latest one in the palette field.
            Container.AddHandler<IColorPaletteFactory>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            Container.RegisterProperties(Behaviour.Properties);
            // Unlike the curve nodes, this stays enabled without an input. The palette is
            // cleared after a disconnect, and DoApply itself skips a null palette.
            Behaviour.UpdateProperties = () => {
                if(palette != null)
                {
                    // Reads palette.Palette on every update rather than once on connect, so a
                    // palette the factory replaces later is picked up.
                    Behaviour.Properties.Palette = palette.Palette;
                }
                else
                {
                    Behaviour.Properties.Palette = null;
                }
                return Behaviour.Properties.Enabled;
            };
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IColorPaletteFactory)
            {
                palette = instance as IColorPaletteFactory;
            }
        }

        /// <summary>
        /// Any disconnecting IColorPaletteFactory clears the field, and the next update then sets
        /// Palette to null.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IColorPaletteFactory)
            {
                palette = null;
            }

        }
    }
}
