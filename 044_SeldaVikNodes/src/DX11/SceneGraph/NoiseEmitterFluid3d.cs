/*
 * Scene graph node that adds a noise-driven term to a 3D fluid velocity volume on the GPU.
 * AssignContainer registers the node as an IFluid3dEmitter, exposes its Properties, and looks up
 * the noise effect and its variables once into a Cache. AssignContainer must run before Emit,
 * because Emit reads those cached fields. Each Emit call binds the current velocity volume for
 * reading and the write volume for unordered access, uploads the grid size and noise settings,
 * then runs one compute dispatch over the volume.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Nodes.DX11.SceneGraph
{
    [SceneGraphNode(Name = "NoiseEmitter", Category = "Fluid3d", SubCategory = "Emitter", SystemName = "flt.dx11.sg.fluid3dnoiseemit")]
    public class NoiseEmitterFluid3d : ISceneGraphNodeInstance, IFluid3dEmitter
    {
        EffectInstance effect;
        RenderDevice device;

        /// <summary>
        /// Editable settings registered with the container. Emit reads them on every call, so a
        /// change takes effect at the next emission.
        /// </summary>
        Properties p = new Properties();
        Cache cache;

        /// <summary>
        /// The defaults are unit frequency on every axis, no offset and a strength of 1.
        /// </summary>
        private class Properties
        {
            public Vector3 Frequency { get; set; }
            public Vector3 Offset { get; set; }
            public float Strength { get; set; }

            public Properties()
            {
                Frequency = Vector3.One;
                Offset = Vector3.Zero;
                Strength = 1;
            }
        }

        /// <summary>
        /// Holds the pass and the effect variables, each resolved once by semantic. Emit then only
        /// sets values and never searches the effect again.
        /// </summary>
        private class Cache
        {
            public EffectPass Pass;
            public EffectVectorVariable VOLUMESIZE;
            public EffectVectorVariable FREQUENCY;
            public EffectVectorVariable OFFSET;
            public EffectScalarVariable STRENGTH;
            public EffectShaderResourceVariable SPEEDVOLUME;
            public EffectUnorderedAccessViewVariable RWSPEEDVOLUME;
            public Cache(EffectInstance instance)
            {
                // Only the first pass of the first technique is ever applied.
                Pass = instance.Effect.GetTechniqueByIndex(0).GetPassByIndex(0);
                VOLUMESIZE = instance.GetVariableBySemantic("VOLUMESIZE").AsVector();
                FREQUENCY = instance.GetVariableBySemantic("FREQUENCY").AsVector();
                OFFSET = instance.GetVariableBySemantic("OFFSET").AsVector();
                STRENGTH = instance.GetVariableBySemantic("STRENGTH").AsScalar();
                SPEEDVOLUME = instance.GetVariableBySemantic("SPEEDVOLUME").AsShaderResource();
                RWSPEEDVOLUME = instance.GetVariableBySemantic("RWSPEEDVOLUME").AsUnorderedAccessView();
            }
        }


        public bool Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // There is nothing to refresh per frame, so the node always reports success.
            return true;
        }
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IFluid3dEmitter>(this);
            container.RegisterProperties(p);

            device = container.RenderDevice;
            effect = EffectManager.Instance.GetInstance(container.RenderDevice, "fluids.3d.Noise3dEmitter");
            cache = new Cache(effect);
        }

        public void Dispose()
        {
        }

        public void Emit(RenderContext context, IDxTexture3D currentVelocity, IDxUnorderedResource writeVelocity)
        {
            // The grid size in cells comes from the input volume, not from the write target.
            cache.VOLUMESIZE.Set(new Vector3(currentVelocity.Width, currentVelocity.Height, currentVelocity.Depth));
            cache.FREQUENCY.Set(p.Frequency);
            cache.OFFSET.Set(p.Offset);
            cache.STRENGTH.Set(p.Strength);
            cache.SPEEDVOLUME.SetResource(currentVelocity.ShaderView);
            cache.RWSPEEDVOLUME.Set(writeVelocity.UnorderedView);

            cache.Pass.Apply(context.Context);
            // The thread-group counts are width/16, height/4 and depth/4, using integer division.
            // For example, a 64x64x64 volume gives 4x16x16 groups.
            context.Context.Dispatch(currentVelocity.Width / 16, currentVelocity.Height / 4, currentVelocity.Depth / 4);
            context.CleanUpCS();
        }
    }
}
