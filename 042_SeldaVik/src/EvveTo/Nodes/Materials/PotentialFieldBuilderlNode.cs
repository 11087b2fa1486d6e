/*
 * Builds a potential volume from metaballs gathered from all connected IMetaBallObject children
 * and exposes it as an SDF resource. Update copies each child's Vector4 metaballs into a dynamic
 * structured buffer until a limit is reached. At most once per frame, it then selects the cubic or
 * plain technique and dispatches a compute pass that writes the R32 volume. The begin-frame
 * handler clears the updated flag, and a resolution change recreates the volume.
 */
using System;
using System.Linq;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11;
using EvveTo.Particles;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;


namespace EvveTo.Nodes.Materials
{
    [SceneGraphNodeAttribute(Name = "PotentialField", Category = "Volumes", SubCategory = "", SystemName = "flt.dx11.potentialfield")]
    public class PotentialFieldBuilderlNode : ISceneGraphNodeInstance, ISdfResource
    {
        INodeParameter<bool> cubic;
        INodeParameter<int> resx;
        INodeParameter<int> resy;
        INodeParameter<int> resz;
        INodeParameter<int> maxmetaballs;

        /// <summary>
        /// Unlike a single-input handler, this collects every connected child, and the child order
        /// decides which metaballs fit under the limit.
        /// </summary>
        MultipleGenericHandler<IMetaBallObject> metaHandler;

        EffectInstance shader;
        /// <summary>
        /// A dynamic buffer of 512 Vector4 entries, fixed at creation and not resized when Max
        /// Metaballs changes.
        /// </summary>
        DX11StructuredBuffer metaballsBuffer;
        DX11RenderTexture3D volumeTarget;

        bool updated = false;

        ISceneGraphNodeContainer Container { get; set; }
        RenderContext RenderContext { get; set; }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.Container.Context.OnBeginFrame += Context_OnBeginFrame;
            this.RenderContext = container.RenderContext;
            this.Container.BindInterface<ISdfResource>(this);

            metaHandler = new MultipleGenericHandler<IMetaBallObject>(container);


            

            resx = container.CreateParameter<int>("Res X",  64);
            resx.ValueChanged += ResChanged;
            resy = container.CreateParameter<int>("Res Y",  64);
            resy.ValueChanged += ResChanged;
            resz = container.CreateParameter<int>("Res Z", 64);
            resz.ValueChanged += ResChanged;


            cubic = container.CreateParameter<bool>("Cubic", false);
            maxmetaballs = container.CreateParameter<int>("Max Metaballs", 512);


            volumeTarget = new DX11RenderTexture3D(container.RenderDevice, 64, 64, 64, SharpDX.DXGI.Format.R32_Float);


            metaballsBuffer = DX11StructuredBuffer.CreateDynamic<Vector4>(container.RenderDevice, 512);


            shader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "csg.MetaBallsToVolume");
        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            updated = false;
        }

        void ResChanged(object sender, EventArgs e)
        {
            if (this.volumeTarget != null)
            {
                this.volumeTarget.Dispose();
            }

            volumeTarget = new DX11RenderTexture3D(Container.RenderDevice, resx.Value, resy.Value, resz.Value, SharpDX.DXGI.Format.R32_Float);
        }

        public void Update(IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            int mcount = 0;
            // The buffer is mapped and refilled on every call, even when the dispatch below is
            // skipped for this frame. Unmap follows before the buffer is bound to the shader.
            DataStream mapped = this.metaballsBuffer.MapForWrite(settings.RenderContext);

            int count = 0;
            // The limit is the clamped maximum: at most 512 spheres, the buffer's capacity.
            int limit = Math.Min(maxmetaballs.Value, this.metaballsBuffer.ElementCount);
            //assemble the chilren
            foreach (IMetaBallObject mobj in this.metaHandler.Children)
            {
                // Metaballs are written back to back in child order; for example, two children
                // with 300 each and a limit of 512 yield all 300 of the first and 212 of the
                // second.
                Vector4[] metaballs = mobj.Metaballs;

                for (int i = 0; i < metaballs.Length; i++)
                {
                    mapped.Write<Vector4>(metaballs[i]);
                    count++;

                    // This break only leaves the current child's loop; the matching check after it
                    // stops the remaining children.
                    if (count >= limit)
                    {
                        break;
                    }
                }

                if (count >= limit)
                {
                    break;
                }

            }

            // Only this count goes to the shader, so entries left in the buffer from earlier,
            // longer fills fall outside the range passed.
            mcount = count;

            this.metaballsBuffer.Unmap(settings.RenderContext);

            RenderContext rc = settings.RenderContext;
            if (!updated)
            {

                // Cubic chooses between two techniques, and both receive the same bindings below.
                if (cubic.Value)
                {
                    shader.SelectTechnique("MetaballsCubic");
                }
                else
                {
                    shader.SelectTechnique("Metaballs");
                }


                // For example, a 64x32x64 volume gives (0.015625, 0.03125, 0.015625).
                Vector3 invg = new Vector3(1.0f / volumeTarget.Width, 1.0f / volumeTarget.Height, 1.0f / volumeTarget.Depth);

                shader.SetBySemantic("RWVOLUMETEXTURE", volumeTarget.UnorderedView); 
                shader.SetBySemantic("INVGRIDSIZE", invg);
                shader.SetBySemantic("METABALLSBUFFER", metaballsBuffer.ShaderView);
                shader.SetBySemantic("METABALLSCOUNT", mcount);

        

                shader.ApplyPass(rc, 0);

                // Threads are grouped in 4x4x4 blocks; the group count rounds up so every cell is
                // covered at any resolution.
                rc.Context.Dispatch((volumeTarget.Width + 3) / 4, (volumeTarget.Height + 3) / 4, (volumeTarget.Depth + 3) / 4);

                rc.CleanUpCS();


            }

            updated = true;

        }

        public void Dispose()
        {
            if (this.Container != null)
            {
                this.Container.Context.OnBeginFrame -= Context_OnBeginFrame;
            }

            if (this.volumeTarget != null)
            {
                this.volumeTarget.Dispose();
                this.volumeTarget = null;
            }

            // Both resources are nulled after disposal, so a repeated Dispose does nothing
            // further.
            if (this.metaballsBuffer != null)
            {
                this.metaballsBuffer.Dispose();
                this.metaballsBuffer = null;
            }
            
        }

        /// <summary>
        /// Each resolution change replaces this volume, so read the property each time rather than
        /// keeping the texture.
        /// </summary>
        public IDxTexture3D DistanceVolume
        {
            get
            {
                return this.volumeTarget;
            }

        }



    }



}
