/*
 * Fills a 3D single-channel float volume from metaball data collected from child nodes, and
 * exposes it as a distance volume through ISdfResource. AssignContainer must run first. It hooks
 * the frame-start event, creates the resolution, cubic and count parameters, and allocates a
 * 64x64x64 volume, a 512-entry dynamic Vector4 buffer and the compute effect with its cached
 * variables. Each Update copies child metaball data into the buffer, then binds the buffer and
 * volume and dispatches one of two compute passes. The updated flag, cleared at frame start,
 * limits that dispatch to once per frame.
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
using FeralTic.DX11.Geometry;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.DX11;
using SeldaVik.Core.DX11;

namespace EvveTo.Nodes.Materials

{
    [SceneGraphNode(Name = "PotentialField", Category = "Volumes", SubCategory = "", SystemName = "flt.dx11.potentialfield")]
    public class PotentialFieldBuilderlNode : ISceneGraphNodeInstance, ISdfResource
    {
        private INodeParameter<bool> cubic;
        private INodeParameter<int> resx;
        private INodeParameter<int> resy;
        private INodeParameter<int> resz;

        private INodeParameter<int> maxmetaballs;

        /// <summary>
        /// Collects each connected child that exposes IMetaBallObject. Update walks Children in
        /// order, so earlier children fill the buffer first when the limit is reached.
        /// </summary>
        private MultipleGenericHandler<IMetaBallObject> metaHandler;

        private EffectInstance shader;

        private ISceneGraphNodeContainer Container { get; set; }

        private RenderContext RenderContext { get; set; }

        /// <summary>
        /// Set to true after the first Update of a frame and cleared by Context_OnBeginFrame, so
        /// later Update calls in the same frame skip the dispatch.
        /// </summary>
        bool updated = false;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;

            this.Container.Context.OnBeginFrame += Context_OnBeginFrame;
            this.RenderContext = container.RenderContext;

            Container.BindInterface<ISdfResource>(this);

            metaHandler = new MultipleGenericHandler<IMetaBallObject>(container, null);

            /// parameters
            resx = container.CreateParameter<int>("Res X", 64);
            // All three axes share one handler, so changing any one of them recreates the whole
            // volume from all three current values.
            resx.ValueChanged += ResChanged;
            resy = container.CreateParameter<int>("Res Y", 64);
            resy.ValueChanged += ResChanged;
            resz = container.CreateParameter<int>("Res Z", 64);
            resz.ValueChanged += ResChanged;

            cubic = container.CreateParameter<bool>("Cubic", false);

            maxmetaballs = container.CreateParameter<int>("Max Metaballs", 512);

            // The initial size matches the 64 defaults of the resolution parameters; ResChanged
            // replaces this texture when any of them changes.
            volumeTarget = new DX11RenderTexture3D(container.RenderDevice, 64, 64, 64, Format.R32_Float, false);
            // Fixed capacity of 512 vectors; a larger Max Metaballs value is clamped to this by
            // the Math.Min in Update.
            metaballsBuffer = DX11StructuredBuffer.CreateDynamic<Vector4>(container.RenderDevice, 512);

            shader = SeldaVik.DX11.EffectManager.Instance.GetInstance(container.RenderDevice, "csg.MetaBallsToVolume");

            // Looks up the shader variables and both passes once, so Update only has to set
            // values.
            vc = new VariableCache(shader);
        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            updated = false;
        }

        void ResChanged(object sender, EventArgs e)
        {
            if (volumeTarget != null)
                volumeTarget.Dispose();

            // For example, Res X set to 128 with Y and Z left at 64 gives a 128x64x64 volume.
            volumeTarget = new DX11RenderTexture3D(Container.RenderDevice, resx.Value, resy.Value, resz.Value, Format.R32_Float, false);
        }

        /// <summary>
        /// Holds effect handles fetched by semantic or technique name. Standard and Cubic are pass
        /// 0 of the Metaballs and MetaballsCubic techniques, and Update picks one from the Cubic
        /// parameter.
        /// </summary>
        private class VariableCache
        {
            public EffectUnorderedAccessViewVariable RWVolumeTexture;
            public EffectVectorVariable InvGridSize;

            public EffectShaderResourceVariable MetaballsBuffer;
            public EffectScalarVariable MetaballCount;

            public EffectPass Standard;
            public EffectPass Cubic;


            public VariableCache(EffectInstance instance)
            {
                RWVolumeTexture = instance.GetVariableBySemantic("RWVOLUMETEXTURE").AsUnorderedAccessView();
                InvGridSize = instance.GetVariableBySemantic("INVGRIDSIZE").AsVector();

                MetaballsBuffer = instance.GetVariableBySemantic("METABALLSBUFFER").AsShaderResource();
                MetaballCount = instance.GetVariableBySemantic("METABALLSCOUNT").AsScalar();

                this.Standard = instance.GetTechniqueByName("Metaballs").GetPassByIndex(0);
                this.Cubic = instance.GetTechniqueByName("MetaballsCubic").GetPassByIndex(0);
            }
        }

        private VariableCache vc;

        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            int copiedVectors = 0;

            // The buffer is mapped and refilled on every Update call, outside the once-per-frame
            // check below.
            DataStream stream = metaballsBuffer.MapForWrite(settings.RenderContext);
            int n = 0;
            // With Max Metaballs at 1000 the limit is 512, and at 100 it is 100. The check follows
            // the write, so one vector is still written when the limit is zero or below and a
            // child has data.
            int limit = Math.Min(maxmetaballs.Value, metaballsBuffer.ElementCount);
            foreach (var p in metaHandler.Children)
            {
                var vx = p.Metaballs;
                for (int i = 0; i < vx.Length; i++)
                {
                    stream.Write(vx[i]);
                    n++;
                    // Stops at the limit, which is capped by the 512-vector buffer size.
                    if (n >= limit)
                        break;
                }
                if (n >= limit)
                    break;
            }
            // Only this count reaches the shader, so entries beyond it that remain from earlier
            // frames are not reported as metaballs.
            copiedVectors = n;

            // Unmap comes before the buffer's shader view is bound for the dispatch below.
            metaballsBuffer.Unmap(settings.RenderContext);


            // render into target
            var context = settings.RenderContext;

            if (!updated)
            {
                // This is the reciprocal cell size per axis, passed as INVGRIDSIZE; a 64-wide axis
                // gives 1/64 = 0.015625.
                Vector3 invgridsize = new Vector3(1.0f / volumeTarget.Width, 1.0f / volumeTarget.Height, 1.0f / volumeTarget.Depth);
                // Setup views
                vc.RWVolumeTexture.Set(volumeTarget.UnorderedView);
                vc.InvGridSize.Set(invgridsize);

                vc.MetaballsBuffer.SetResource(metaballsBuffer.ShaderView);
                vc.MetaballCount.Set(copiedVectors);

                if (cubic.Value)
                    vc.Cubic.Apply(context);
                else
                    vc.Standard.Apply(context);

                // Rounds up for 4x4x4 thread groups so every cell is covered; a resolution of 66
                // gives 17 groups.
                context.Context.Dispatch((volumeTarget.Width + 3) / 4, (volumeTarget.Height + 3) / 4, (volumeTarget.Depth + 3) / 4);
                // Called after the dispatch to reset compute-shader state on the context.
                context.CleanUpCS();
            }
            updated = true;
        }

        private DX11StructuredBuffer metaballsBuffer;
        private DX11RenderTexture3D volumeTarget;

        public void Dispose()
        {
            // Unhooks the frame event before releasing the volume and buffer, so no later frame
            // start reaches this node.
            if (this.Container != null)
                this.Container.Context.OnBeginFrame -= Context_OnBeginFrame;
            if (volumeTarget != null)
            {
                volumeTarget.Dispose();
                volumeTarget = null;
            }
            if (metaballsBuffer != null)
            {
                metaballsBuffer.Dispose();
                metaballsBuffer = null;
            }
        }

        /// <summary>
        /// Returns the current texture object, which is a new instance after each resolution
        /// change.
        /// </summary>
        public IDxTexture3D DistanceVolume
        {
            get
            {
                return volumeTarget;
            }
        }
    }
}
