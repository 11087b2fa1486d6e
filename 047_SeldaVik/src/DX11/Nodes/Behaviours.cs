/*
 * Generic scene graph node that creates a particle behaviour with new(), initializes it with the
 * device and the shared EffectManager, registers its properties and binds it as an
 * IParticleBehaviourObject. Each attributed subclass below only chooses the behaviour and
 * properties types and declares its node name, category and system name.
 */
using EvveTo;
using EvveTo.Particles;
using FeralTic.DX11;
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API;

namespace SeldaVik.DX11.Nodes
{
    /// <summary>
    /// TBehaviour needs a parameterless constructor because AssignContainer creates it. TProperties
    /// is the properties class handed to the container.
    /// </summary>
    public abstract class ParticleBehaviourNode<TBehaviour, TProperties> : ISceneGraphNodeInstance
        where TBehaviour : IParticleBehaviourObject<TProperties>, new()
        where TProperties : ParticleBehaviourProperties
    {
        private ISceneGraphNodeContainer container;
        private TBehaviour behaviour;
        /// <summary>
        /// Becomes the behaviour's UpdateProperties delegate, so the flag it returns is always the
        /// Enabled property; there is no input to wait for.
        /// </summary>
        private bool IsEnabled() => behaviour.Properties.Enabled;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.behaviour = new TBehaviour();
            // The cast goes through object so a generic TBehaviour can be viewed as
            // AbstractParticleBehaviour<TProperties>. It throws InvalidCastException if TBehaviour
            // does not derive from that class.
            var shaderBehaviour = (AbstractParticleBehaviour<TProperties>)(object)this.behaviour;
            shaderBehaviour.Initialize(container.RenderDevice, EffectManager.Instance);
            shaderBehaviour.UpdateProperties = this.IsEnabled;
            // Passes the behaviour's own Properties object, which is a class instance, not a copy.
            this.container.RegisterProperties<TProperties>(this.behaviour.Properties);
            this.container.BindInterface<IParticleBehaviourObject>(this.behaviour);
        }

        /// <summary>
        /// Nothing is disposed when the field is null or the behaviour type does not implement
        /// IDisposable.
        /// </summary>
        public void Dispose()
        {
            (this.behaviour as System.IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// None of the node classes below add code. The attribute supplies the names, and the base type
    /// arguments pick the behaviour and its nested properties class.
    /// </summary>
    [SceneGraphNode(Name = "Attractor", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.attractor")]
    public class AttractorNode : ParticleBehaviourNode<Attractor, Attractor.AttractorProperties>
    {
    }

    [SceneGraphNode(Name = "AttractorInitial", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.attractorinitial")]
    public class AttractorInitialNode : ParticleBehaviourNode<AttractorInitial, AttractorInitial.AttractorInitialProperties>
    {
    }

    [SceneGraphNode(Name = "Bounds", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.bounds")]
    public class BoundsNode : ParticleBehaviourNode<Bounds, Bounds.BoundsProperties>
    {
    }

    [SceneGraphNode(Name = "Brownian", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.brownian")]
    public class BrownianNode : ParticleBehaviourNode<Brownian, Brownian.BrownianProperties>
    {
    }

    [SceneGraphNode(Name = "NoiseForce", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.noiseforce")]
    public class NoiseForceNode : ParticleBehaviourNode<NoiseForce, NoiseForce.NoiseForceProperties>
    {
    }

    [SceneGraphNode(Name = "VelocityDamp", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.damping")]
    public class VelocityDampNode : ParticleBehaviourNode<VelocityDamp, VelocityDamp.VelocityDampProperties>
    {
    }

    [SceneGraphNode(Name = "Gravity", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.gravity")]
    public class GravityNode : ParticleBehaviourNode<Gravity, Gravity.GravityProperties>
    {
    }

    [SceneGraphNode(Name = "MorphOrigin", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.origin")]
    public class MorphOriginNode : ParticleBehaviourNode<MorphOrigin, MorphOrigin.MorphOriginProperties>
    {
    }

    /// <summary>
    /// The properties type is MorphOriginDelay's own nested MorphOriginProperties, which shares its
    /// name with the one nested in MorphOrigin.
    /// </summary>
    [SceneGraphNode(Name = "MorphOriginDelay", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.origindelay")]
    public class MorphOriginDelayNode : ParticleBehaviourNode<MorphOriginDelay, MorphOriginDelay.MorphOriginProperties>
    {
    }

    /// <summary>
    /// The node named FreezeRandom uses the FreezeBuffer behaviour, and FreezeRandomDual below uses
    /// FreezeBufferDual.
    /// </summary>
    [SceneGraphNode(Name = "FreezeRandom", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.freezeRandom")]
    public class FreezeRandomNode: ParticleBehaviourNode<FreezeBuffer, FreezeBuffer.FreezeProperties>
    {

    }

    [SceneGraphNode(Name = "FreezeRandomDual", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.freezeRandomDual")]
    public class FreezeRandomDualNode: ParticleBehaviourNode<FreezeBufferDual, FreezeBufferDual.FreezeProperties>
    {

    }

    [SceneGraphNode(Name = "Wall", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.wall")]
    public class WallNode : ParticleBehaviourNode<Wall, Wall.WallProperties>
    {

    }
}
