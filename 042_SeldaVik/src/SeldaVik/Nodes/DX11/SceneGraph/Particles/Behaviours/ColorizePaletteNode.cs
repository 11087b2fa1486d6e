/*
 * Connects an IColorPaletteFactory to a ColorizePalette behaviour. InitializeBehaviour creates the
 * behaviour, accepts palette factory connections, registers the properties allowed by
 * EvveToAllowProperty and installs an update delegate. The connection handlers store or clear the
 * factory, and the delegate copies its palette into the behaviour each time it runs.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using EvveTo;
using EvveTo.Particles;
using FeralTic.DX11;
using System.Reflection;

namespace SeldaVik.Nodes.DX11.SceneGraph.Particles.Behaviours
{
    [SceneGraphNode(Name = "PaletteID", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.colorizepalette")]
    public class ColorizePaletteNode : AbstractParticleBehaviourNode<ColorizePalette>
    {
        IColorPaletteFactory palette;
        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Behaviour = new ColorizePalette();
            this.Behaviour.Initialize(device, ShaderManager.Instance);
            this.Container.AddHandler<IColorPaletteFactory>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            
            this.Container.RegisterProperties<ColorizePalette.ColorizePaletteProperties>(this.Behaviour.Properties,
                (PropertyInfo pi) => pi.EvveToAllowProperty(),
                null);

            this.Behaviour.UpdateProperties = delegate()
            {
                // Unlike the curve nodes, a missing factory does not make the delegate return
                // false. Palette becomes null and the delegate still returns Enabled, leaving
                // ColorizePalette.Apply to skip the dispatch.
                if (this.palette != null)
                {
                    // The palette is read again on every run, so a factory whose Palette changes
                    // is picked up on the next update.
                    this.Behaviour.Properties.Palette = this.palette.Palette;
                }
                else
                {
                    this.Behaviour.Properties.Palette = null;
                }

                return this.Behaviour.Properties.Enabled;

            };
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IColorPaletteFactory)
            {
                this.palette = (IColorPaletteFactory)instance;
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            // Any disconnecting palette factory clears the field, whichever one is stored.
            if (instance is IColorPaletteFactory)
            {
                this.palette = null;
            }
        }
    }

}
