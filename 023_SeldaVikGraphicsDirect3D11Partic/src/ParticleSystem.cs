/*
 * Runs one GPU particle simulation step per Apply call by recording commands on the device's
 * command encoder. Emitters spawn particles, selectors fill pooled selections, and behaviours run
 * in force-field, pre-integrate and post-integrate phases, with an integrator advancing the
 * particles between them. The constructor builds the shared pieces from one
 * ParticleSystemProperties: the attribute buffers, a CPU or GPU particle counter, and a resource
 * binder over the buffers. It also builds emitter, behaviour, collider and selector contexts that
 * share that counter and binder. The firstStep flag carries state between calls: Apply clears it
 * and Reset sets it again, and it drives emit-on-reset-only behaviour. Selections acquired during
 * a call go back to the pool at its end, so they are valid for that call only.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleSystem : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private readonly ParticleIntegrator integrator;
        private readonly InitializerShaders initializers;

        /// <summary>
        /// Both handler fields point to the same count manager, chosen by GpuCounter in the
        /// constructor; it tracks the live particle count and also consumes each emitter's result.
        /// </summary>
        private IParticleCountHandler countHandler;
        private IParticleEmitterResultHandler emitResultHandler;
        private ParticleSystemProperties properties;
        private ParticleEmitterContext emitterContext;
        private ParticleBehaviourContext behaviourContext;
        private ParticleColliderContext colliderContext;
        private ParticleSelectorContext selectorContext;
        private ParticleReader particleReader;
        private ParticleDataStore particleData;
        private ParticleSelectionPool selectionPool;
        private ParticlesResourceBinder resourceBinder;
        /// <summary>
        /// Holds the step's delta time. Apply writes it, and it is bound at compute constant slot 0
        /// just before integration; the built-in integrator also receives it at construction.
        /// </summary>
        private DynamicConstantBuffer deltaTimeBuffer;
        /// <summary>
        /// Holds the age given to freshly emitted particles; the Reset Age step always writes 0
        /// into it.
        /// </summary>
        private DynamicConstantBuffer defaultAgeBuffer;

        public IParticleDataStore DataStore => particleData;
        public IParticleCountHandler CountHandler => countHandler;
        public ParticleSystemProperties Properties => properties;
        public ParticleReader DefaultReader => particleReader;

        /// <summary>
        /// Pairs each pooled selection with the behaviours that act on it; cleared at the start of
        /// each Apply, so entries never outlive one step.
        /// </summary>
        List<ParticleSelectionProcessor> selectionProcessors = new List<ParticleSelectionProcessor>();

        public ParticleSystem(Direct3D11GraphicsDevice graphicsDevice, ParticleSystemProperties properties,
                              CounterShaders counterShaders, IntegratorShaders integratorShaders, SelectionDispatchShaders selectionDispatchShaders,
                              InitializerShaders initializerShaders)
        {
            this.graphicsDevice = graphicsDevice;
            this.properties = properties;

            particleData = new ParticleDataStore(graphicsDevice, properties);

            // The factory runs whenever the pool needs a new selection, and each selection is
            // sized for properties.Count as read at that moment, since the lambda captures the
            // properties object.
            selectionPool = new ParticleSelectionPool(() => { return new ParticleSelection(graphicsDevice, selectionDispatchShaders, properties.Count, false); });

            // The chosen manager implements both the count-handler and emit-result-handler
            // interfaces, so emitted counts are reported to the same object that answers IsFull
            // and binds the counter.
            if (properties.GpuCounter)
            {
                var count = new GpuParticleCountManager(graphicsDevice, counterShaders, properties.Count);
                countHandler = count;
                emitResultHandler = count;
            }
            else
            {
                var count = new CpuParticleCountManager(graphicsDevice, properties.Count);
                countHandler = count;
                emitResultHandler = count;
            }

            // A single binder is shared by every context, so all stages see the same attribute
            // buffers in the same slot layout.
            resourceBinder = new ParticlesResourceBinder(particleData);
            emitterContext = new ParticleEmitterContext(countHandler, resourceBinder);
            behaviourContext = new ParticleBehaviourContext(countHandler, resourceBinder, properties.Count);

            colliderContext = new ParticleColliderContext(graphicsDevice, properties.Count, countHandler, resourceBinder);
            selectorContext = new ParticleSelectorContext(countHandler, resourceBinder);

            // The default reader reads from the same data store and counter and also gets the
            // collider context's read view.
            particleReader = new ParticleReader(properties, particleData, countHandler, null, colliderContext.ReadView);

            deltaTimeBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
            defaultAgeBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();

            initializers = initializerShaders;
            integrator = new ParticleIntegrator(this.graphicsDevice, integratorShaders, colliderContext, deltaTimeBuffer);
        }

        /// <summary>
        /// Clears the particle counter and marks the next Apply as a first step, which lets
        /// emitters run again when EmitOnResetOnly is set.
        /// </summary>
        public void Reset(Direct3D11GraphicsContext graphicsContext)
        {
            countHandler.ResetCounter(graphicsContext);
            firstStep = true;
        }

        /// <summary>
        /// True until the first Apply finishes and again after Reset; Apply only consults it for
        /// EmitOnResetOnly.
        /// </summary>
        private bool firstStep = true;
        /// <summary>
        /// Records one command per emitter inside an Emitters group. It then queues age and
        /// collision-data resets for the emitted particles, and finally records the
        /// PostEmitInitializer behaviours, so those initializers see particles whose age and
        /// collision data were already cleared.
        /// </summary>
        private void ApplyEmitters(Direct3D11GraphicsContext graphicsContext, IReadOnlyList<IParticleEmitter> emitters, IReadOnlyList<IParticleBehaviour> behaviours)
        {
            var pushedGroup = new GraphicsCommandGroup(Guid.Empty, "Emitters");
            graphicsDevice.CommandEncoder.PushGroup(ref pushedGroup);

            for (int i = 0; i < emitters.Count; i++)
            {
                bool shouldApply = true;

                // IsFull is read once per emitter while the loop records. When it is true and
                // StopEmitWhenFull is set, that emitter is skipped; otherwise a full system is
                // ignored.
                if (countHandler.IsFull)
                {
                    shouldApply = !properties.StopEmitWhenFull;
                }

                if (shouldApply)
                {
                    var renderCommand = new EmitterRenderCommand
                    {
                        Context = emitterContext,
                        Emitter = emitters[i],
                        ResultHandler = emitResultHandler
                    };

                    graphicsDevice.CommandEncoder.PushBaseCommand(renderCommand);
                }
            }

            // Reset Age after Spawning
            graphicsDevice.CommandEncoder.PopGroup();
            // Queued only when an Age buffer exists. The delegate sets the reset shader, writes 0
            // into defaultAgeBuffer at constant slot 0 and binds Age as write slot 0. It then
            // dispatches through DispatchEmitted and detaches the write view, freeing the Age
            // buffer for later stages.
            if (properties.Attributes.ContainsFlags(ParticleAttribute.Age))
            {
                graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Reset Age", (c) =>
                {
                    c.SetComputeState(initializers.ResetAge());
                    c.WriteConstantBuffer<float>(defaultAgeBuffer, 0);
                    c.ResourceBindings.AttachConstantBuffer(defaultAgeBuffer, 0, ResourceBindingStageFlags.Compute);
                    var writeBound = resourceBinder.BindForWrite(c, ParticleAttribute.Age, 0);
                    behaviourContext.DispatchEmitted(c);
                    writeBound.Dispose();
                });
            }

            // The collision-data reset is also queued through the command encoder, so it runs
            // after the emitter commands.
            if (properties.Attributes.ContainsFlags(ParticleAttribute.CollisionData))
            {
                // Follows the same pattern without a constant buffer: CollisionData is bound for
                // write at slot 0 and released after the dispatch.
                graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Reset Collision Data", (c) =>
                {
                    c.SetComputeState(initializers.ResetCollisionData());
                    var writeBound = resourceBinder.BindForWrite(c, ParticleAttribute.CollisionData, 0);
                    behaviourContext.DispatchEmitted(c);
                    writeBound.Dispose();
                });
            }

            // Runs with whatever selection the behaviour context holds, which here is none,
            // because Apply detaches selections before either emission point.
            ApplyBehaviours(graphicsContext, behaviours, ParticleBehaviourKind.PostEmitInitializer);
        }

        /// <summary>
        /// A reused list of the colliders whose Enabled flag is set, rebuilt in each Apply before
        /// integration.
        /// </summary>
        List<IParticleCollider> enabledColliders = new List<IParticleCollider>();

        /// <summary>
        /// Records each enabled behaviour of the requested kind, in list order, within a Behaviours
        /// group. A behaviour with binding requirements is recorded only when the system's
        /// attributes contain all its read flags and all its write flags; otherwise it is skipped
        /// without error. A behaviour with no requirements becomes a direct command that does no
        /// binding on its behalf.
        /// </summary>
        private void ApplyBehaviours(Direct3D11GraphicsContext graphicsContext, IReadOnlyList<IParticleBehaviour> behaviours,
                                     ParticleBehaviourKind behaviourKind)
        {

            var pushedGroup = new GraphicsCommandGroup(Guid.Empty, "Behaviours");
            graphicsDevice.CommandEncoder.PushGroup(ref pushedGroup);

            for (int i = 0; i < behaviours.Count; i++)
            {
                if (behaviours[i].Kind == behaviourKind && behaviours[i].Enabled)
                {
                    var binding = behaviours[i].BindingRequirements;
                    if (binding != null)
                    {
                        // With the default attributes Position|Velocity|Force, a behaviour that
                        // reads Position|Velocity and writes Force passes both checks, while one
                        // that reads Age is skipped unless Age was added to the attributes.
                        bool r = properties.Attributes.ContainsFlags(binding.Value.ReadResources);
                        bool w = properties.Attributes.ContainsFlags(binding.Value.WriteResources);
                        if (r && w)
                        {

                            var renderCommand = new BehaviourRenderCommand
                            {
                                Behaviour = behaviours[i],
                                Context = behaviourContext
                            };

                            graphicsDevice.CommandEncoder.PushBaseCommand(renderCommand);
                        }
                    }
                    else
                    {
                        var renderCommand = new BehaviourDirectRenderCommand
                        {
                            Behaviour = behaviours[i],
                            Context = behaviourContext
                        };

                        graphicsDevice.CommandEncoder.PushBaseCommand(renderCommand);
                    }
                }
            }

            graphicsDevice.CommandEncoder.PopGroup();
        }

        /// <summary>
        /// Records one selector command against the write selection currently attached to the
        /// selector context and returns whether anything was recorded. It returns false when the
        /// requirements are missing from the system's attributes. AutoAttach requirements get a
        /// command that binds the read and write attributes around the selector; otherwise the
        /// selector binds its own resources.
        /// </summary>
        private bool ApplySelector(Direct3D11GraphicsContext graphicsContext, IParticleSelector selector)
        {
            var binding = selector.BindingRequirements;
            if (binding != null)
            {
                bool r = properties.Attributes.ContainsFlags(binding.Value.ReadResources);
                bool w = properties.Attributes.ContainsFlags(binding.Value.WriteResources);
                if (r && w)
                {
                    if (binding.Value.AutoAttach)
                    {
                        var renderCommand = new SelectionAutoAttachRenderCommand
                        {
                            Context = selectorContext,
                            ResourceBinder = resourceBinder,
                            Selector = selector,
                        };

                        graphicsDevice.CommandEncoder.PushBaseCommand(renderCommand);
                        return true;
                    }
                    else
                    {
                        var renderCommand = new SelectionDirectRenderCommand
                        {
                            Context = selectorContext,
                            Selector = selector,
                        };

                        graphicsDevice.CommandEncoder.PushBaseCommand(renderCommand);
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                var renderCommand = new SelectionDirectRenderCommand
                {
                    Context = selectorContext,
                    Selector = selector,
                };

                graphicsDevice.CommandEncoder.PushBaseCommand(renderCommand);
                return true;
            }
        }

        /// <summary>
        /// Attaches each processor's selection to the behaviour context and runs that processor's
        /// behaviours of the given kind. The last selection stays attached afterwards, which is why
        /// Apply detaches after each phase.
        /// </summary>
        private void ApplySelectionBehaviours(Direct3D11GraphicsContext graphicsContext, IReadOnlyList<ParticleSelectionProcessor> processors,
                                      ParticleBehaviourKind kind)
        {
            for (int i = 0; i < processors.Count; i++)
            {
                var processor = processors[i];
                behaviourContext.AttachSelection(processor.Selection);
                ApplyBehaviours(graphicsContext, processor.Behaviour, kind);
            }
        }

        /// <summary>
        /// Records a full step in this order: counter reset, emission unless EmitLast, selection
        /// filling, force-field behaviours, pre-integrate behaviours, delta-time upload and
        /// integration, post-integrate behaviours, emission if EmitLast, then pool reset. In each
        /// phase the global list runs before the selection-bound behaviours. With enableBehaviours
        /// false, only emission happens; with integrate false, only the integrator is skipped.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IReadOnlyList<IParticleEmitter> emitters,
                          IReadOnlyList<IParticleBehaviour> behaviours, IReadOnlyList<IParticleCollider> colliders,
                          IReadOnlyList<ParticleBehaviourWithSelection> selectionBehaviours,
                          IParticleIntegrator customIntegrator, float deltaTime,
                          bool integrate, bool enableBehaviours)
        {
            // The frame counter is reset and bound before anything is recorded, and selections
            // left from an earlier call are detached, so emitters and behaviours start from a
            // clean context.
            countHandler.ResetFrame(graphicsContext);
            countHandler.Attach(graphicsContext);

            behaviourContext.DetachSelection();
            selectorContext.DetachReadSelection();
            selectionProcessors.Clear();

            // Emitters read the step's delta time from their context, so it must be set before
            // either emission point.
            emitterContext.DeltaTime = deltaTime;

            bool emit = true;

            graphicsDevice.CommandEncoder.PushGroupNameOnly("Particle System");

            // After the first step, EmitOnResetOnly switches emission off until Reset. For
            // example, with it set, Apply emits on call 1 but not on calls 2 and 3, then emits
            // again on the first call after Reset.
            if (firstStep == false)
            {
                emit = !properties.EmitOnResetOnly;
            }

            // Spawn
            if (emit && properties.EmitLast == false)
            {
                ApplyEmitters(graphicsContext, emitters, behaviours);
            }

            if (enableBehaviours)
            {
                graphicsDevice.CommandEncoder.PushGroupNameOnly("Selection");
                for (int i = 0; i < selectionBehaviours.Count; i++)
                {
                    var sel = selectionBehaviours[i];
                    // Entries with no selector, or a disabled one, get no pooled selection and no
                    // processor, so their behaviours do not run this step.
                    if (sel.Selection != null && sel.Selection.Enabled)
                    {
                        // Each selector writes into its own selection from the pool; the write
                        // attachment is removed right after recording so the next selector cannot
                        // write into it.
                        var selection = selectionPool.AcquireSelection();

                        selectorContext.AttachWriteSelection(selection);
                        ApplySelector(graphicsContext, sel.Selection);
                        selectorContext.DetachWriteSelection();

                        var processor = new ParticleSelectionProcessor
                        {
                            Selection = selection,
                            Behaviour = sel.Behaviours,
                        };
                        selectionProcessors.Add(processor);
                    }
                }
                graphicsDevice.CommandEncoder.PopGroup();

                // Execute ForceField
                ApplyBehaviours(graphicsContext, behaviours, ParticleBehaviourKind.ForceField);
                ApplySelectionBehaviours(graphicsContext, selectionProcessors, ParticleBehaviourKind.ForceField);

                behaviourContext.DetachSelection();

                // Execute Pre-Integrate
                ApplyBehaviours(graphicsContext, behaviours, ParticleBehaviourKind.PreIntegrate);
                ApplySelectionBehaviours(graphicsContext,selectionProcessors, ParticleBehaviourKind.PreIntegrate);

                behaviourContext.DetachSelection();

                // Bind Delta Time
                graphicsContext.WriteConstantBuffer<float>(deltaTimeBuffer, deltaTime);
                // Colliders are filtered even when integrate is false, though the list is only
                // passed on to the integrator.
                enabledColliders.Clear();
                for (int i = 0; i < colliders.Count; i++)
                {
                    if (colliders[i].Enabled)
                    {
                        enabledColliders.Add(colliders[i]);
                    }
                }

                // Integrate
                if (customIntegrator == null)
                {
                    // A null integrator argument falls back to the built-in one, which was
                    // constructed with deltaTimeBuffer and the collider context.
                    customIntegrator = integrator;
                }
                if (integrate)
                {
                    // The delta-time buffer is bound at compute constant slot 0 right before
                    // integrating; the upload above happens even when integrate is false.
                    graphicsContext.ResourceBindings.AttachConstantBuffer(deltaTimeBuffer, 0, ResourceBindingStageFlags.Compute);
                    customIntegrator.Integrate(graphicsContext, behaviourContext, enabledColliders, deltaTime);
                }

                // Postintegrate Behaviours
                ApplyBehaviours(graphicsContext, behaviours, ParticleBehaviourKind.PostIntegrate);
                ApplySelectionBehaviours(graphicsContext, selectionProcessors, ParticleBehaviourKind.PostIntegrate);

                behaviourContext.DetachSelection();
            }

            if (emit && properties.EmitLast)
            {
                ApplyEmitters(graphicsContext, emitters, behaviours);
            }

            // Returns every selection acquired in this call to the pool; the processors still
            // reference them until the next Apply clears the list.
            selectionPool.Reset();

            //Finalize
            firstStep = false;

            // Closes the Particle System group opened at the start of the call, after the
            // end-of-step emitters.
            graphicsDevice.CommandEncoder.PopGroup();
        }

        /// <summary>
        /// Releases the constant buffers, attribute buffers, counter, collider context and
        /// selection pool; the count manager is released once through countHandler, which also
        /// serves as emitResultHandler.
        /// </summary>
        public void Dispose()
        {
            defaultAgeBuffer.Dispose();
            deltaTimeBuffer.Dispose();
            particleData.Dispose();
            countHandler.Dispose();
            colliderContext.Dispose();
            selectionPool.Dispose();
        }
    }
}
