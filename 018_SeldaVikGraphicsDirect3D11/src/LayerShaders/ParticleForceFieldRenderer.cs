/*
 * Wraps a compiled particle force-field package as a particle behaviour that a graph node
 * publishes on its "Output" pin. The constructor splits one byte array into four parts: two
 * attribute masks and two compute shaders. Shader inputs are reflected from the first shader only,
 * and the resulting reflector is shared by both shaders. Apply binds those inputs, picks one of
 * the two shaders depending on whether the behaviour runs on a selection, dispatches over all
 * particles and then detaches the inputs.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX.Direct3D11;
using SharpDX.D3DCompiler;
using System;

namespace SeldaVik.Graphics.Direct3D11.LayerShaders
{
    public class ParticleForceFieldRenderer : IParticleBehaviour, IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        readonly IRootNodeContainer container;

        /// <summary>
        /// Holds two entries. Index 0 is used for the whole particle set and index 1 when the
        /// context asks to apply only on the selection.
        /// </summary>
        ComputeShaderResource[] computeShaders;

        IDataSink<bool> enabled;
        IDataSource<IParticleBehaviour> output;
        ShaderInputReflector inputReflector;

        BindingRequirements bindings;
        ParticleBehaviourKind kind;

        public bool Enabled => enabled.Value;

        public string Name => "Force Field";

        public BindingRequirements? BindingRequirements => bindings;

        public ParticleBehaviourKind Kind => kind;

        public ParticleForceFieldRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode, ParticleBehaviourKind kind)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;

            this.kind = kind;
            this.enabled = container.CreateDataSink(new PropertyMetadata("Enabled", 0), true);
            this.output = container.CreateDataSource<IParticleBehaviour>(new PropertyMetadata("Output", 0));

            // The node's output is this object itself, so downstream particle systems call Apply
            // and read Kind and BindingRequirements directly from it.
            this.output.Value = this;

            this.computeShaders = new ComputeShaderResource[2];

            // The parts are read by position: 0 and 1 each begin with a 32-bit attribute mask, and
            // 2 and 3 are the compute shader blobs.
            var bytecodes = MultiPartShaderReader.Split(shaderByteCode);

            var inAttribs = (ParticleAttribute)BitConverter.ToInt32(bytecodes[0], 0);
            var outAttribs = (ParticleAttribute)BitConverter.ToInt32(bytecodes[1], 0);

            this.computeShaders[0] = this.graphicsDevice.ResourceFactory.CreateComputeShader(new ShaderByteCode(ShaderByteCodeType.ComputeShader, bytecodes[2]));
            this.computeShaders[1] = this.graphicsDevice.ResourceFactory.CreateComputeShader(new ShaderByteCode(ShaderByteCodeType.ComputeShader, bytecodes[3]));

            // Only the first shader is reflected, so the pins and bindings created below follow
            // its resource layout, and the selection shader is expected to use the same one.
            var reflection = ShaderReflectionBuilder.ReflectShader(new ShaderReflection(bytecodes[2]));

            this.inputReflector = new ShaderInputReflector(this.graphicsDevice, container, new ParticleReflectionPredicate(), reflection, ResourceBindingStageFlags.Compute);

            // The masks read above tell the particle system which attributes this behaviour reads
            // and writes.
            bindings = new BindingRequirements(inAttribs, outAttribs, true);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref inputReflector);
            Utilities.SafeDisposeAll(computeShaders);
        }
        
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // Inputs are bound before the shader is set and the dispatch is issued, and they are
            // detached afterwards so the next behaviour starts without this one's resources.
            inputReflector.Apply(graphicsContext);

            if (behaviourContext.ApplyOnSelection)
            {
                graphicsContext.SetComputeState(computeShaders[1]);
            }
            else
            {
                graphicsContext.SetComputeState(computeShaders[0]);
            }

            behaviourContext.DispatchAll(graphicsContext);

            inputReflector.Detach(graphicsContext);
        }
    }
}
