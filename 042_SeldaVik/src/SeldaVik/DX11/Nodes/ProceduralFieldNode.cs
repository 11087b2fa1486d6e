/*
 * ProceduralForceField accumulates a force from a field built as a sub-shader into each emitted
 * particle's force buffer. The compiled effect arrives asynchronously through the SubShaderHost's
 * ShaderCompiled event and is kept in a field. Apply therefore does nothing until a shader has
 * arrived and the host reports a connection. The node also persists itself: PersistObject hands
 * out the host effect's bytecode, and LoadObject feeds stored bytecode back to the host, but only
 * when the application is in Playing mode.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic;
using FeralTic.DX11;
using FeralTic.Nodes.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using AM.Nodes.DX11;
using EvveTo.Particles;
using EvveTo;
using EvveTo.AssetCompiler;
using SeldaVik.API.Pins;
using SeldaVik.Resources;
using SeldaVik.Library;
using SeldaVik.Patches.DX11;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "ProceduralForceField", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.procfield")]
    public class ProceduralFieldNode : ISceneGraphNodeInstance, IParticleBehaviourObject, IBinaryPersistableNodeInstance
    {
        ISceneGraphNodeContainer container;
        INodeParameter<bool> enabled;
        /// <summary>
        /// Created with the node, so it exists before AssignContainer initialises it.
        /// </summary>
        SubShaderHost subShaderHost = new SubShaderHost();
        /// <summary>
        /// Set only by the ShaderCompiled handler, so it stays null until the first compile. Each
        /// later compile replaces it.
        /// </summary>
        EffectInstance shader;
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IParticleBehaviourObject>(this);
            this.enabled = container.PresetEnabledToggle(true);
           

            this.subShaderHost.Initialize(container, "particles.compute.behaviours.ProceduralField", "ProceduralField.fx", "field", false);
            // The handler just stores the newest instance, and Apply picks it up on its next call.
            this.subShaderHost.ShaderCompiled += new SubShaderCompiledDelegate(subShaderHost_ShaderCompiled);
        }
        private void subShaderHost_ShaderCompiled(EffectInstance instance)
        {
            this.shader = instance;
        }
        public void Dispose()
        {
        }
        public bool AllowInPlace
        {
            get { return true; }
        }
        public bool PreCollide
        {
            get { return true; }
        }
        public void Apply(RenderContext context, ParticleSystem particles)
        {
            if (!this.enabled.Value) return;

            // Both conditions are needed: a compiled shader from an earlier connection is skipped
            // while the host reports no connection.
            if (this.shader != null && this.subShaderHost.IsConnected)
            {
                shader.SetBySemantic("POSITIONBUFFER", particles.PositionBuffer.ShaderView);
                shader.SelectTechnique("ApplyAccumulate");
                shader.SetBySemantic("RWFORCEBUFFER", particles.ForceBuffer.UnorderedView);
                shader.SetBySemantic("PARTICLECOUNT", particles.EmittedCount);
                shader.SetBySemantic("DELTATIME", particles.DeltaTime);
                // The host applies its own sub-shader state after the particle semantics are set
                // and before the pass is applied.
                this.subShaderHost.Apply();

                // For example, 130 emitted particles give (130+63)/64 = 3 groups of 64 threads.
                int groupSize = (particles.EmittedCount + 63) / 64;
                shader.ApplyPass(this.container.RenderContext, 0);
                this.container.RenderContext.Context.Dispatch(groupSize, 1, 1);

                this.container.RenderContext.CleanUpCS();
            }
        }        

        public void Initialize(RenderDevice device, IShaderManager shaderManager)
        {

        }
        private Func<bool> jf;
        public Func<bool> UpdateProperties
        {
            get
            {
              return   this.jf;
            }
            set
            {
                this.jf = value;
            }
        }

        /// <summary>
        /// Any exception while reading the bytecode, such as a missing effect, is swallowed, and an
        /// empty array is returned instead.
        /// </summary>
        public byte[] PersistObject
        {
            get {
                try
                {
                    return (byte[])this.subShaderHost.Effect.ByteCode;
                }
                catch
                {
                    return new byte[0];
                }
           
            }
        }

        public void LoadObject(byte[] data)
        {
            // In any other mode the stored bytecode is ignored, and the shader comes only from the
            // host's own compilation.
            if (this.container.Context.AppMode == eAppMode.Playing)
            {
                this.subShaderHost.BindShader(data);
            }
        }
    }
}
