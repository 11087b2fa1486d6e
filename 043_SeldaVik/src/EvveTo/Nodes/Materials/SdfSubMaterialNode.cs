/*
 * Builds a 3D float volume with a compute effect that a SubShaderHost assembles from a template,
 * and can save and restore that effect as bytes. AssignContainer hooks frame start, initializes
 * the host and listens for its compile event, and creates the resolution parameters and a 64x64x64
 * target. The shader field stays null until ShaderCompiled delivers an instance, and Update skips
 * the dispatch while it is null or the host is not connected. Once per frame, Update binds the
 * volume and its inverse size, lets the host apply its settings, and dispatches over the volume.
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
using SeldaVik.Core.Maths;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.DX11;
using SeldaVik.Core.DX11;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "ProceduralSdf", Category = "Volumes", SubCategory = "", SystemName = "flt.dx11.proceduralsdf")]
    public class SdfSubMaterialNode : ISceneGraphNodeInstance, ISdfResource, IBinarySerializable
    {
        private INodeParameter<int> resx;
        private INodeParameter<int> resy;
        private INodeParameter<int> resz;


        private EffectInstance shader;

        private ISceneGraphNodeContainer Container { get; set; }

        private RenderContext RenderContext { get; set; }

        bool updated = false;


        /// <summary>
        /// Owns the generated effect; Update, ShaderCompiled and BinaryData all work through it.
        /// </summary>
        SubShaderHost subShaderHost = new SubShaderHost();

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;

            this.Container.Context.OnBeginFrame += Context_OnBeginFrame;
            this.RenderContext = container.RenderContext;

            Container.BindInterface<ISdfResource>(this);

            subShaderHost.Initialize(container, "volumes.BuildDistanceField", "DistanceField_Template.fx", "field");
            // Each compile replaces the instance that Update dispatches with.
            subShaderHost.ShaderCompiled += subShaderHost_ShaderCompiled;

            /// parameters
            resx = container.CreateParameter<int>("Res X", 64);
            resx.ValueChanged += ResChanged;
            resy = container.CreateParameter<int>("Res Y", 64);
            resy.ValueChanged += ResChanged;
            resz = container.CreateParameter<int>("Res Z", 64);
            resz.ValueChanged += ResChanged;
           

            volumeTarget = new DX11RenderTexture3D(container.RenderDevice, 64, 64, 64, Format.R32_Float, false);
        }

        void subShaderHost_ShaderCompiled(EffectInstance instance)
        {
            this.shader = instance;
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
            // Y at 32 gives 64x32x64.
            volumeTarget = new DX11RenderTexture3D(Container.RenderDevice, resx.Value, resy.Value, resz.Value, Format.R32_Float, false);
        }

        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            RenderContext actx = settings.RenderContext;

            // All three conditions must hold. Otherwise the volume keeps its earlier contents, and
            // updated is still set so no retry happens until the next frame.
            if (!updated && this.shader != null && subShaderHost.IsConnected)
            {
                // Set RWTexture
                Vector3 invgridsize = new Vector3(1.0f / volumeTarget.Width, 1.0f / volumeTarget.Height, 1.0f / volumeTarget.Depth);
                // Setup views
                shader.SetBySemantic("RWVOLUMETEXTURE", volumeTarget.UnorderedView);
                // A 64x32x64 volume gives (0.015625, 0.03125, 0.015625).
                shader.SetBySemantic("INVVOLUMESIZE", invgridsize);

                // Runs before ApplyPass, so the host's values are in place when the pass is
                // applied.
                subShaderHost.Apply();
                shader.ApplyPass(actx, 0);

                // Assumes 4x4x4 thread groups, rounded up so axes that are not multiples of 4 have
                // their last cells written.
                actx.Context.Dispatch((volumeTarget.Width + 3) / 4, (volumeTarget.Height + 3) / 4, (volumeTarget.Depth + 3) / 4);
                actx.CleanUpCS();

            }
            updated = true;
        }

        private DX11RenderTexture3D volumeTarget;

        public void Dispose()
        {
            if (this.Container != null)
                this.Container.Context.OnBeginFrame -= Context_OnBeginFrame;

            if (volumeTarget != null)
            {
                volumeTarget.Dispose();
                volumeTarget = null;
            }
        }

        public IDxTexture3D DistanceVolume
        {
            get
            {
                return this.volumeTarget;
            }
        }


        /// <summary>
        /// Returns the bytecode of the host's current effect, cast to a byte array; LoadBinaryData
        /// hands such bytes back to the host.
        /// </summary>
        public byte[] BinaryData
        {
            get
            {
               return (byte[])this.subShaderHost.Effect.ByteCode;
            }
        }

        /// <summary>
        /// Binds stored bytecode through the host, which does not take the template compile path
        /// used in AssignContainer.
        /// </summary>
        public void LoadBinaryData(byte[] data)
        {
            this.subShaderHost.BindShader(data);
        }
    }
}
