/*
 * Builds a 3D float volume by rendering into it slice by slice with a geometry-shader effect,
 * optionally driven by one connected IDistanceFieldShader child. AssignContainer hooks frame start
 * and creates the resolution parameters, a 64x64x64 target, the BuildDistanceFieldGS effect and a
 * quad whose input layout is checked against pass 0. Once per frame, Update updates the child if
 * one is present, picks the technique, pushes the volume as render target and draws the quad once
 * per depth slice. DistanceVolume exposes the result.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Mathematics;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.Buffers.Classic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Patches.DX11;
using SeldaVik.Core;
using FeralTic.DX11.Geometry;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Maths;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "SdfLinker", Category = "Volumes", SubCategory = "", SystemName = "flt.dx11.sdfLinker")]
    public class SdfLinkerMaterialNode : ISceneGraphNodeInstance, ISdfResource
    {
        private INodeParameter<int> resx;
        private INodeParameter<int> resy;
        private INodeParameter<int> resz;

        private EffectInstance shader;

        private ISceneGraphNodeContainer Container { get; set; }

        private RenderContext RenderContext { get; set; }

        bool updated = false;
        /// <summary>
        /// The quad's layout is validated only against pass 0 of the technique active at setup. The
        /// same layout is used with either technique, so both must accept the same input signature.
        /// </summary>
        private DX11Geometry quad;
        private InputLayout quadlayout;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;

            this.Container.Context.OnBeginFrame += Context_OnBeginFrame;
            this.RenderContext = container.RenderContext;

            Container.BindInterface<ISdfResource>(this);

            // Single-child handler. HasInterface reports whether an IDistanceFieldShader is
            // connected, and every use of Interface below is guarded by it.
            sdfhandler = new GenericHandler<IDistanceFieldShader>(container, null);

            /// parameters
            resx = container.CreateParameter<int>("Res X", 64);
            resx.ValueChanged += ResChanged;
            resy = container.CreateParameter<int>("Res Y", 64);
            resy.ValueChanged += ResChanged;
            resz = container.CreateParameter<int>("Res Z", 64);
            resz.ValueChanged += ResChanged;

            volumeTarget = new DX11RenderTexture3D(container.RenderDevice, 64, 64, 64, Format.R32_Float, false);

            this.shader = SeldaVik.DX11.EffectManager.Instance.GetInstance(container.RenderDevice, "volumes.BuildDistanceFieldGS");

            quad = container.RenderDevice.Primitives.Quad(new SeldaVik.Core.Graphics.Geometry.Quad{ Size = new Vector2(2f) });
            quad.ValidateLayout(shader.GetPass(0).Description.Signature, out quadlayout);
        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            updated = false;
        }

        void ResChanged(object sender, EventArgs e)
        {
            if (volumeTarget != null)
                volumeTarget.Dispose();

            // Any axis change recreates the target from all three current values; for example, Res
            // Z at 32 gives 64x64x32 and 32 instanced slices in Update.
            volumeTarget = new DX11RenderTexture3D(Container.RenderDevice, resx.Value, resy.Value, resz.Value, Format.R32_Float, false);
        }

        private DX11RenderTexture3D volumeTarget;

        GenericHandler<IDistanceFieldShader> sdfhandler;

        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            RenderContext actx = settings.RenderContext;

            if (!updated)
            {
                // The child updates before its bindings are applied further down.
                if (sdfhandler.HasInterface)
                    sdfhandler.Interface.Update();

                // Selects technique 1 when a child is connected and technique 0 otherwise.
                shader.SelectTechnique((this.sdfhandler.HasInterface) ? 1 : 0);

                Vector3 invgridsize = new Vector3(1.0f / volumeTarget.Width, 1.0f / volumeTarget.Height, 1.0f / volumeTarget.Depth);

                // Push and Pop must stay paired so the earlier render targets are restored after
                // drawing.
                actx.RenderTargetStack.Push(this.volumeTarget);
                // SliceCount equals the instance count later passed to DrawInstanced.
                shader.SetByName("SliceCount",volumeTarget.Depth);
                quad.Bind(actx, quadlayout);
                shader.ApplyPass(actx, 0);
                // The child binds after ApplyPass, so its resources are set on top of what the
                // pass applied.
                if(sdfhandler.HasInterface)
                    sdfhandler.Interface.Bind(actx);

                quad.DrawInstanced(actx, volumeTarget.Depth);
                actx.RenderTargetStack.Pop();

            }
            updated = true;
        }

        public void Dispose()
        {
            // Unhooks the frame event and releases the target, quad and input layout created in
            // AssignContainer.
            if (this.Container != null)
                this.Container.Context.OnBeginFrame -= Context_OnBeginFrame;
            if (volumeTarget != null)
                volumeTarget.Dispose();
            if (quad != null)
                quad.Dispose();
            if (quadlayout != null)
                quadlayout.Dispose();
        }

        public IDxTexture3D DistanceVolume
        {
            get
            {
                return this.volumeTarget;
            }
        }
    }
}
