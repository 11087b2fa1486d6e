/*
 * Scene graph nodes for three particle behaviours that are each driven by a curve from a connected
 * resource. Each node creates its behaviour, initializes it with the render device and shared
 * shader manager, and registers the behaviour's properties on the container. Connect and
 * disconnect events on the container's sink track one IResourceObject in a curve field. The
 * UpdateProperties delegate installed on the behaviour reads that field: it refreshes the
 * resource, copies it into the Curve property as a 1D texture, and returns the Enabled flag, or
 * returns false when no resource is connected.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;
using SeldaVik.Core;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using EvveTo;
using EvveTo.Particles;

namespace SeldaVik.Nodes.DX11.SceneGraph.Particles.Behaviours
{
    /// <summary>
    /// The attribute registers this node under the Particles/Behaviours category with the given
    /// system name.
    /// </summary>
    [SceneGraphNode(Name = "AgeBrownian", Category = "Particles", SubCategory="Behaviours", SystemName = "flt.dx11.sg.particles.fx.agebrownian")]
    public class AgeBrownianNode : AbstractParticleBehaviourNode<AgeBrownian>
    {
        /// <summary>
        /// Holds the resource most recently connected to the sink, or null after a resource
        /// disconnects.
        /// </summary>
        private IResourceObject curve;

        /// <summary>
        /// Called once from AssignContainer with the container's render device, before the
        /// behaviour is bound as an interface.
        /// </summary>
        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Behaviour = new AgeBrownian();
            this.Behaviour.Initialize(device, ShaderManager.Instance);

            // Declares the resource input whose connections raise the SubObjectConnected and
            // SubObjectDisconnected events handled below.
            this.Container.AddHandler<IResourceObject>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            // The predicate passed here decides which properties of BrownianProperties are exposed
            // on the node.
            this.Container.RegisterProperties<AgeBrownian.BrownianProperties>(this.Behaviour.Properties, pi => pi.EvveToAllowProperty());

            // Runs each time the behaviour asks for fresh properties, so the curve is re-read on
            // every update rather than only on connection.
            this.Behaviour.UpdateProperties = (() =>
            {
                if (curve != null)
                {
                    // Refreshes the connected resource before its Resource value is read, so the
                    // texture reflects the current state.
                    curve.Update(null, null);
                    // The as cast yields null when the resource is not a DX11Texture1D, so Curve
                    // can be null even while a resource is connected.
                    this.Behaviour.Properties.Curve = curve.Resource as DX11Texture1D;
                    return this.Behaviour.Properties.Enabled;
                }

                // With no curve connected the delegate reports false whatever Enabled holds.
                return false;
            });
        }

        /// <summary>
        /// Objects that are not IResourceObject are ignored; a new resource replaces any earlier
        /// one.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IResourceObject)
            {
                this.curve = instance as IResourceObject;
            }
        }

        /// <summary>
        /// Clears the curve on any resource disconnect without checking that it is the stored
        /// instance.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IResourceObject)
            {
                this.curve = null;
            }
        }
    }

    /// <summary>
    /// Same wiring as AgeBrownianNode, but for the AgeGravity behaviour and its
    /// AgeGravityProperties.
    /// </summary>
    [SceneGraphNode(Name = "AgeGravity", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.agegravity")]
    public class AgeGravityNode : AbstractParticleBehaviourNode<AgeGravity>
    {
        private IResourceObject curve;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Behaviour = new AgeGravity();
            this.Behaviour.Initialize(device, ShaderManager.Instance);

            this.Container.AddHandler<IResourceObject>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            // Only properties accepted by the predicate are exposed for AgeGravityProperties.
            this.Container.RegisterProperties<AgeGravity.AgeGravityProperties>(this.Behaviour.Properties, pi => pi.EvveToAllowProperty());

            // Returns Enabled only while a curve resource is connected, after copying its 1D
            // texture into Curve.
            this.Behaviour.UpdateProperties = (() =>
            {
                if (curve != null)
                {
                    curve.Update(null, null);
                    this.Behaviour.Properties.Curve = curve.Resource as DX11Texture1D;
                    return this.Behaviour.Properties.Enabled;
                }

                return false;
            });
        }

        /// <summary>
        /// Keeps the latest connected resource as the curve source.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IResourceObject)
            {
                this.curve = instance as IResourceObject;
            }
        }

        /// <summary>
        /// Any resource disconnect leaves the node without a curve, so the delegate returns false
        /// until another one connects.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IResourceObject)
            {
                this.curve = null;
            }
        }
    }

    /// <summary>
    /// Node named TimedMorph that drives a MorphOriginCurve behaviour, wired the same way as the
    /// two nodes above.
    /// </summary>
    [SceneGraphNode(Name = "TimedMorph", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.timedmorph")]
    public class TimedMorphNode : AbstractParticleBehaviourNode<MorphOriginCurve>
    {
        private IResourceObject curve;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Behaviour = new MorphOriginCurve();
            this.Behaviour.Initialize(device, ShaderManager.Instance);

            this.Container.AddHandler<IResourceObject>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            // Exposes the MorphOriginCurveProperties members accepted by the predicate.
            this.Container.RegisterProperties<MorphOriginCurve.MorphOriginCurveProperties>(this.Behaviour.Properties, pi => pi.EvveToAllowProperty());

            // The curve is copied into the morph properties on every update; without a connected
            // resource the delegate returns false.
            this.Behaviour.UpdateProperties = (() =>
            {
                if (curve != null)
                {
                    curve.Update(null, null);
                    this.Behaviour.Properties.Curve = curve.Resource as DX11Texture1D;
                    return this.Behaviour.Properties.Enabled;
                }

                return false;
            });
        }

        /// <summary>
        /// Stores the connected resource for the update delegate to read.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IResourceObject)
            {
                this.curve = instance as IResourceObject;
            }
        }

        /// <summary>
        /// Dropping the resource makes the update delegate return false on its next call.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IResourceObject)
            {
                this.curve = null;
            }
        }
    }
}
