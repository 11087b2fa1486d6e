/*
 * Fills a 3D distance-field volume on the GPU with a compute shader built by a sub-shader host,
 * and exposes that volume to other nodes as an ISdfResource. AssignContainer must run first: it
 * hooks the frame-begin event, binds the interface, starts the shader host and creates the
 * resolution parameters and a 64x64x64 single-float target. The compiled shader arrives later
 * through the ShaderCompiled event. Update fills the volume at most once per frame, because the
 * flag it sets is cleared only on OnBeginFrame. Changing any resolution parameter replaces the
 * target texture.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Patches.DX11;
using SharpDX;
using SeldaVik.DX11.Interfaces;
using EvveTo;
using System;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(SystemName = "flt.dx11.proceduralsdf",
                    Name = "ProceduralSdf",
                    Category = "Volumes",
                    SubCategory = "")]
    public class SdfSubMaterialNode : ISceneGraphNodeInstance, IDisposable, SeldaVik.DX11.SceneGraph.ISdfResource
    {
        /// <summary>
        /// Resolution per axis; a change to any one of these rebuilds the volume texture.
        /// </summary>
        INodeParameter<int> resx;
        INodeParameter<int> resy;
        INodeParameter<int> resz;

        private SubShaderHost subShaderHost = new SubShaderHost();
        /// <summary>
        /// Once-per-frame guard: Update sets it and Context_OnBeginFrame clears it, so repeated
        /// Update calls within one frame dispatch only once.
        /// </summary>
        private bool updated = false;
        /// <summary>
        /// Stays null until the host raises ShaderCompiled, and Update skips the dispatch while it
        /// is null.
        /// </summary>
        FeralTic.DX11.EffectInstance shader;

        FeralTic.DX11.Resources.DX11RenderTexture3D volumeTarget;

        private ISceneGraphNodeContainer Container { get; set; }
        private RenderContext RenderContext { get; set; }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.Container.Context.OnBeginFrame += Context_OnBeginFrame;
            this.RenderContext = container.RenderContext;
            this.Container.BindInterface<SeldaVik.DX11.SceneGraph.ISdfResource>(this);

            this.subShaderHost.Initialize(container,
                                     "volumes.BuildDistanceField",
                                     "DistanceField_Template.fx",
                                     "field",
                                     false);

            subShaderHost.ShaderCompiled += subShaderHost_ShaderCompiled;

            this.resx = container.CreateParameter<int>("Res X", 64);
            this.resx.ValueChanged += ResChanged;

            this.resy = container.CreateParameter<int>("Res Y", 64);
            this.resy.ValueChanged += ResChanged;

            this.resz = container.CreateParameter<int>("Res Z", 64);
            this.resz.ValueChanged += ResChanged;

            // Initial size matches the 64 defaults of the three parameters, so the texture agrees
            // with them before any change.
            this.volumeTarget = new FeralTic.DX11.Resources.DX11RenderTexture3D(container.RenderDevice as FeralTic.DX11.DxDevice,
                                                                                64,
                                                                                64,
                                                                                64,
                                                                                SharpDX.DXGI.Format.R32_Float); 

        }

        void subShaderHost_ShaderCompiled(FeralTic.DX11.EffectInstance instance)
        {
            this.shader = instance;
        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        /// <summary>
        /// All three current values are read, so changing one axis keeps the other two; for
        /// example, setting Res X to 128 from defaults gives 128x64x64. The old texture is disposed
        /// before its replacement is created.
        /// </summary>
        void ResChanged(object sender, EventArgs e)
        {
            if (volumeTarget != null)
                volumeTarget.Dispose();
            this.volumeTarget = new FeralTic.DX11.Resources.DX11RenderTexture3D(Container.RenderDevice as FeralTic.DX11.DxDevice,
                                                                                resx.Value,
                                                                                resy.Value,
                                                                                resz.Value,
                                                                                SharpDX.DXGI.Format.R32_Float); 
        }


        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            RenderContext rc = settings.RenderContext;
            if (!updated)
            {
                if (this.shader != null && this.subShaderHost.IsConnected)
                {
                    // Reciprocal voxel size per axis, for example 1/64 = 0.015625 at the default
                    // resolution.
                    Vector3 size = new Vector3(1.0f / volumeTarget.Width, 1.0f / volumeTarget.Height, 1.0f / volumeTarget.Depth);
                    this.shader.SetBySemantic("RWVOLUMETEXTURE", volumeTarget.UnorderedView);
                    this.shader.SetBySemantic("INVVOLUMESIZE", size);
                    // The host's inputs are applied before pass 0 is bound and the shader is
                    // dispatched.
                    this.subShaderHost.Apply();
                    shader.ApplyPass(rc, 0);
                    // Thread groups assume a 4x4x4 group size; the count rounds up, so a resolution
                    // of 66 dispatches 17 groups and covers all 66 voxels.
                    rc.Context.Dispatch((volumeTarget.Width+3)/4, (volumeTarget.Height+3)/4, (volumeTarget.Depth+3)/4);
                    rc.CleanUpCS();
                }
                
            }
            // Set even when no dispatch happened because the shader is not ready or not connected,
            // so the next attempt waits for the next OnBeginFrame.
            this.updated = true;
        }


        /// <summary>
        /// Unhooks the frame event only if a container was assigned, then releases the texture;
        /// DistanceVolume returns null afterwards.
        /// </summary>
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


        /// <summary>
        /// Returns whichever texture is current, and that instance changes each time a resolution
        /// parameter changes.
        /// </summary>
        public FeralTic.DX11.IDxTexture3D DistanceVolume
        {
            get { return this.volumeTarget;  }
        }
   }

}
