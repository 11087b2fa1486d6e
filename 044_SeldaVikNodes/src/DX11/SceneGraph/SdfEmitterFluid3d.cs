/*
 * Scene graph node that writes velocity into a 3D fluid volume from a signed distance field
 * supplied by another node. AssignContainer registers it as an IFluid3dEmitter, exposes its
 * Properties and creates a handler that tracks a connected ISdfResource. Emit does nothing until
 * such a resource is attached. Once one is, Emit updates it, pushes every setting to the effect by
 * semantic, binds the distance volume and current velocity for reading and the write velocity for
 * unordered access, then dispatches one compute pass over the velocity grid.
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
    [SceneGraphNode(Name = "SdfEmitter", Category = "Fluid3d", SubCategory = "Emitter", SystemName = "flt.dx11.sg.fluid3dsdfemit")]
    public class SdfEmitterFluid3d : ISceneGraphNodeInstance, IFluid3dEmitter
    {
        EffectInstance effect;
        RenderDevice device;

        Properties p = new Properties();
        /// <summary>
        /// Link to the node that provides the distance volume. HasInterface stays false while none
        /// is attached.
        /// </summary>
        GenericHandler<ISdfResource> sdfResource;

        /// <summary>
        /// InvY and DistanceScale are not set in the constructor, so they start at 0. MinBox and
        /// MaxBox default to the box from 0 to 1 on each axis.
        /// </summary>
        private class Properties
        {
            public float MinDistance { get; set; }
            public Vector3 VelocityScale { get; set; }
            public Vector3 MinBox { get; set; }
            public Vector3 MaxBox { get; set; }
            public float InvY { get; set; }
            public float DistanceScale { get; set; }
            public Vector3 VelocityDamp { get; set; }
            public float DistanceDamp { get; set; }

            public Properties()
            {
                MinDistance = 0.1f;
                VelocityScale = Vector3.One;
                VelocityDamp = Vector3.One;
                DistanceDamp = 1.0f;

                MinBox = new Vector3(0);
                MaxBox = new Vector3(1);
            }
        }


        public bool Update(IRenderObject parent, SceneGraphSettings settings)
        {
            return true;
        }
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IFluid3dEmitter>(this);
            container.RegisterProperties(p);

            sdfResource = new GenericHandler<ISdfResource>(container);
            device = container.RenderDevice;
            effect = EffectManager.Instance.GetInstance(container.RenderDevice, "fluids.3d.SdfFluidEmitter");
        }

        public void Dispose()
        {
        }

        public void Emit(RenderContext context, IDxTexture3D currentVelocity, IDxUnorderedResource writeVelocity)
        {
            if (!sdfResource.HasInterface) return;
            // The SDF node gets its Update call here, with null parent and settings, before its
            // DistanceVolume is read below.
            sdfResource.Interface.Update(null, null);

            // Every value is looked up by semantic on each call, since no variables are cached for
            // this effect.
            effect.SetBySemantic("VELOCITYSCALE", p.VelocityScale);
            effect.SetBySemantic("DISTANCESCALE", p.DistanceScale);
            effect.SetBySemantic("VELOCITYDAMP", p.VelocityDamp);
            effect.SetBySemantic("DISTDAMP", p.DistanceDamp);
            effect.SetBySemantic("MINDIST", p.MinDistance);
            effect.SetBySemantic("MINBOX", p.MinBox);
            effect.SetBySemantic("MAXBOX", p.MaxBox);

            effect.SetBySemantic("INVY", p.InvY);

            effect.SetBySemantic("DISTANCEFIELDTEXTURE", sdfResource.Interface.DistanceVolume.ShaderView);
            effect.SetBySemantic("SPEEDVOLUME", currentVelocity.ShaderView);
            effect.SetBySemantic("RWSPEEDVOLUME", writeVelocity.UnorderedView);
            effect.ApplyPass(context, 0);

            // The thread-group counts are width/16, height/4 and depth/4, using integer division.
            // For example, a 128x64x64 velocity volume gives 8x16x16 groups.
            context.Context.Dispatch(
                currentVelocity.Width / 16,
                currentVelocity.Height / 4,
                currentVelocity.Depth / 4);
            context.CleanUpCS();
        }
    }

}
