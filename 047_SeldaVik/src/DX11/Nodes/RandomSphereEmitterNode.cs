/*
 * SphereEmitter node that builds a SphereEmitter, registers its property set with the container,
 * and returns the Enabled flag from UpdateProperties. Position forwards straight to the emitter
 * properties, so the viewport translate tool edits the same value that SphereView draws with the
 * emitter's Radius.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SharpDX;
using SeldaVik.Runtime.Attributes;
using EvveTo.Particles;

namespace SeldaVik.DX11.Nodes 
{
    [SceneGraphNode(Name = "SphereEmitter", Category = "Particles", SubCategory = "Emitters", SystemName="flt.dx11.sg.particles.emit.sphere")]
    public class RandomSphereEmitterNode : AbstractParticleEmitterNode<SphereEmitter>
    {
        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            this.Emitter = new SphereEmitter();
            this.Emitter.Initialize(device, EffectManager.Instance);            
            this.Container.RegisterProperties<SphereEmitter.EmitterProperties>(this.Emitter.Properties);

            this.Emitter.UpdateProperties = () =>
            {
                var p = this.Emitter.Properties;

                return this.Emitter.Properties.Enabled;
            };
        }
        
       [ViewportTool( Runtime.ViewportToolType.Translate)]
        public Vector3 Position { get { return this.Emitter.Properties.Position; } set { this.Emitter.Properties.Position = value; } }

        [ViewportDisplay( )]
        public BoundingSphere SphereView { get { return new BoundingSphere(this.Emitter.Properties.Position, this.Emitter.Properties.Radius); } }
    }
}
