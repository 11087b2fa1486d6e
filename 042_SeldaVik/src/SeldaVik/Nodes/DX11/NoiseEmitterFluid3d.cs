/*
 * Adds noise to a 3D fluid velocity volume with a compute shader when a solver calls Emit.
 * AssignContainer registers the node as an IFluid3dEmitter, exposes the noise properties and loads
 * the shader. Update does no work; all GPU work happens inside Emit, which reads one velocity
 * volume and writes the other.
 */
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.Nodes.SceneGraph;


using SeldaVik.Core.DX11;
using SharpDX;
using SharpDX.Direct3D11;


namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "NoiseEmitter", Category = "Fluid3d", SubCategory = "Emitter", SystemName = "flt.dx11.sg.fluid3dnoiseemit")]
    public class NoiseEmitterFluid3d : ISceneGraphNodeInstance, IFluid3dEmitter
    {
        /// <summary>
        /// Frequency, offset and strength of the noise, registered with the container so they can
        /// be edited. The defaults are unit frequency, zero offset and strength 1.
        /// </summary>
        private class Properties
        {
            public Properties()
            {
                Frequency = Vector3.One;
                Offset = Vector3.Zero;
                Strength = 1.0f;
            }

            public Vector3 Frequency { get; set; }
            public Vector3 Offset { get; set; }
            public float Strength { get; set; }
        } Properties p = new Properties();

        private EffectInstance effect;
        private RenderDevice device;

        /// <summary>
        /// Always reports success, since there is no per-frame state to refresh.
        /// </summary>
        public bool Update(IRenderObject parent, SceneGraphSettings settings)
        {
          return true;
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IFluid3dEmitter>(this);
            container.RegisterProperties<Properties>(this.p);
     
            this.device = container.RenderDevice;
            this.effect = SeldaVik.DX11.ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "fluids.3d.Noise3dEmitter");
        }

        public void Dispose()
        {
            
        }

        public void Emit(RenderContext context, IDxTexture3D currentVelocity, IDxUnorderedResource writeVelocity)
        {
            // The volume size is taken from the read volume, so the write target is expected to
            // have the same dimensions.
            this.effect.SetBySemantic("VOLUMESIZE", new SharpDX.Vector3(currentVelocity.Width, currentVelocity.Height, currentVelocity.Depth));
            this.effect.SetBySemantic("FREQUENCY", this.p.Frequency);
            this.effect.SetBySemantic("OFFSET", this.p.Offset);
            this.effect.SetBySemantic("STRENGTH", this.p.Strength);
        

            this.effect.SetBySemantic("SPEEDVOLUME", currentVelocity.ShaderView);
            this.effect.SetBySemantic("RWSPEEDVOLUME", writeVelocity.UnorderedView);

            this.effect.ApplyPass(context, 0);
            // One thread group per 16×4×4 block of texels. A 64×64×64 volume gives 4×16×16 groups.
            context.Context.Dispatch(currentVelocity.Width / 16, currentVelocity.Height / 4, currentVelocity.Depth / 4);

            context.CleanUpCS();
        }
    }
}
