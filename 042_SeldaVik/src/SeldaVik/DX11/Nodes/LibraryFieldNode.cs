/*
 * ForceField accumulates a force computed by a user-supplied field function into each emitted
 * particle's force. A SingleFunctionHandler is set up with the Field compute effect and a callback
 * that splices the chosen function into the effect source. Apply does nothing until the handler
 * holds a compiled instance. Once it does, Apply binds the particle buffers, count and delta time,
 * lets the handler apply its own state, and dispatches the ApplyAccumulate technique.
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
    [SceneGraphNode(Name = "ForceField", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.funcfield")]
    public class LibraryFieldNode : ISceneGraphNodeInstance, IParticleBehaviourObject
    {
        ISceneGraphNodeContainer container;
        /// <summary>
        /// Holds the compiled effect instance once a function is chosen. ShaderInstance stays null
        /// until then, which Apply checks.
        /// </summary>
        SingleFunctionHandler<ForceFieldFunctionBuilder> builder;

        INodeParameter<bool> enabled;
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IParticleBehaviourObject>(this);


            this.enabled = container.PresetEnabledToggle(true);

            this.builder = new SingleFunctionHandler<ForceFieldFunctionBuilder>();
            // The callback receives the effect source and the selected function and swaps the
            // literal include line for the function's name. If that exact line is absent, the
            // source is returned unchanged.
            this.builder.Initialize(container, "particles.compute.behaviours.Field", (code, func) =>
            {             
               return
               code.Replace("#include <forcefunction.fxh>", func.FunctionName);
            });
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
            // Disabled means no dispatch, so forces from other behaviours are left as they are.
            if (!this.enabled.Value) return;

            if (this.builder.ShaderInstance != null)
            {
                var instance = this.builder.ShaderInstance;
                instance.SetBySemantic("POSITIONBUFFER", particles.PositionBuffer.ShaderView);
                // Selecting the technique before the remaining semantics are set is harmless,
                // because ApplyPass below is what commits them.
                instance.SelectTechnique("ApplyAccumulate");
                instance.SetBySemantic("RWFORCEBUFFER", particles.ForceBuffer.UnorderedView);
                instance.SetBySemantic("PARTICLECOUNT", particles.EmittedCount);
                instance.SetBySemantic("DELTATIME", particles.DeltaTime);
                // The handler applies its own settings after the particle semantics and before
                // ApplyPass, so they are part of the applied pass.
                this.builder.Apply();

                // One 64-thread group per 64 emitted particles, rounded up.
                int groupSize = (particles.EmittedCount + 63) / 64;
                // Uses the container's render context rather than the context argument for the
                // pass, the dispatch and the cleanup.
                instance.ApplyPass(this.container.RenderContext, 0);
                this.container.RenderContext.Context.Dispatch(groupSize, 1, 1);

                this.container.RenderContext.CleanUpCS();
            }
        }

        public void Initialize(RenderDevice device, IShaderManager shaderManager)
        {
        }
        private Func<bool> jc;
        public Func<bool> UpdateProperties
        {
            get
            {
              return   this.jc;
            }
            set
            {
                this.jc = value;
            }
        }
    }
}
