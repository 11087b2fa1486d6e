/*
 * Wraps a MiscIDMorph behaviour in a scene graph node. Through a callback, it feeds the behaviour
 * an instanced position buffer from whichever node supplies IInstancedPositionBuffer, together
 * with an enabled flag and a lerp value.
 */
using System.ComponentModel;


using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;


using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;

using SeldaVik.Nodes.DX11.SceneGraph.Misc;

using EvveTo;
using EvveTo.Particles;

using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "MorphMiscID", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.morphmiscid")]
    public class MorphMiscID : AbstractParticleBehaviourNode<MiscIDMorph>
    {
        private INodeParameter<bool> enabled;
        private INodeParameter<float> strength;

        private GenericHandler<IInstancedPositionBuffer> positionHandler;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Behaviour = new MiscIDMorph();
            this.Behaviour.Initialize(device, EffectManager.Instance);

            positionHandler = new GenericHandler<IInstancedPositionBuffer>(Container, null);

            // Unlike the nodes that use the preset enabled toggle, this one starts disabled.
            this.enabled = this.Container.CreateParameter("Enabled", false);
            this.strength = this.Container.CreateParameter("Lerp Value", 1f);
           
            // The callback refreshes the connected position source before it reads the source's
            // buffer. When no source is connected, MorphBuffer keeps its last value. The callback
            // returns true only when the node is enabled and a source is connected.
            this.Behaviour.UpdateProperties = () =>
            {
                if (positionHandler.HasInterface)
                {
                    positionHandler.Interface.Update(null,null);
                    Behaviour.Properties.MorphBuffer = positionHandler.Interface.PositionBuffer;
                }

                this.Behaviour.Properties.Enabled = this.enabled.Value;
                this.Behaviour.Properties.LerpValue = this.strength.Value;

                return (Behaviour.Properties.Enabled && positionHandler.HasInterface);
            };
        }
    }
}
