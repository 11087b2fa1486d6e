/*
 * Combines the distance volumes of child ISdfResource nodes into a 3D float volume with a compute
 * shader. AssignContainer hooks frame start, registers ComposeMode and the two offsets, and
 * creates the resolution parameters, a 64x64x64 target and the ComposeVolume effect. Once per
 * frame, Update acts on the child count. With two children it updates both and composes their
 * volumes into its own target. With one it only updates that child, and DistanceVolume then hands
 * out the child's volume directly. With no children or more than two, nothing is rendered and
 * DistanceVolume returns the node's own target.
 */
using System;
using System.Linq;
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
    [SceneGraphNode(Name = "SdfComposer", Category = "Volumes", SubCategory = "", SystemName = "flt.dx11.sdfcomposer")]
    public class SdfComposerNode : ISceneGraphNodeInstance, ISdfResource
    {
        #region Property Properties

        /// <summary>
        /// Member names are passed as strings to BindClass in Update, so renaming a member changes
        /// which shader class is bound.
        /// </summary>
        public enum eComposeMode
        {
            Union,
            Intersect,
            Substract,
            ReverseSubstract
        }

        public eComposeMode ComposeMode { get; set; }

        public float Offset1 { get; set; }
        public float Offset2 { get; set; }

        #endregion

        private INodeParameter<int> resx;
        private INodeParameter<int> resy;
        private INodeParameter<int> resz;

        private EffectInstance shader;
        ISceneGraphNodeContainer container;

        private RenderContext renderContext;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;

            this.container.Context.OnBeginFrame += Context_OnBeginFrame;
            this.renderContext = container.RenderContext;

            this.container.BindInterface<ISdfResource>(this);

            // Holds the connected ISdfResource children; Update does work only when ChildCount is
            // 1 or 2.
            composehandler = new MultipleGenericHandler<ISdfResource>(container, null);

            /// register properties for render pass description
            container.RegisterProperty(this, () => ComposeMode);
            container.RegisterProperty(this, () => Offset1);
            container.RegisterProperty(this, () => Offset2);

            /// parameters
            resx = container.CreateParameter<int>("Res X", 64);
            resx.ValueChanged += ResChanged;
            resy = container.CreateParameter<int>("Res Y", 64);
            resy.ValueChanged += ResChanged;
            resz = container.CreateParameter<int>("Res Z", 64);
            resz.ValueChanged += ResChanged;

            volumeTarget = new DX11RenderTexture3D(container.RenderDevice, 64, 64, 64, Format.R32_Float, false);

            shader = SeldaVik.DX11.EffectManager.Instance.GetInstance(container.RenderDevice, "csg.ComposeVolume");
        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            updated = false;
        }

        void ResChanged(object sender, EventArgs e)
        {
            if (volumeTarget != null)
                volumeTarget.Dispose();

            volumeTarget = new DX11RenderTexture3D(container.RenderDevice, resx.Value, resy.Value, resz.Value, Format.R32_Float, false);
        }

        /// <summary>
        /// Cleared at frame start and set after the first Update, so repeated calls in one frame do
        /// nothing.
        /// </summary>
        bool updated = false;
        private DX11RenderTexture3D volumeTarget;

        private MultipleGenericHandler<ISdfResource> composehandler;

        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            RenderContext actx = settings.RenderContext;     

            if (!updated && composehandler.ChildCount == 2)
            {
              
                // Children are updated first, so their volumes are filled this frame before being
                // bound; each child keeps its own once-per-frame guard.
                composehandler.ForEach((s) =>
                {
                    s.Update(parent, settings);
                });

                // Child order decides the slots: the first child feeds VOLUMETEXTURE1 and the
                // second feeds VOLUMETEXTURE2, which matters for any mode that treats the two
                // inputs differently.
                shader.SetBySemantic("VOLUMETEXTURE1", composehandler.Children.First().DistanceVolume.ShaderView);
                shader.SetBySemantic("VOLUMETEXTURE2", composehandler.Children.ElementAt(1).DistanceVolume.ShaderView);
                shader.SetBySemantic("OFFSET1", Offset1);
                shader.SetBySemantic("OFFSET2", Offset2);                  
                // Binds the shader class named after the mode; for example, Intersect binds class
                // "Intersect" to the "composer" slot.
                shader.BindClass(this.ComposeMode.ToString(), "composer");

                shader.SetBySemantic("RWVOLUMETEXTURE", volumeTarget.UnorderedView);               
                // Applied after every variable is set. For a 64x64x64 target, the dispatch below
                // launches 4 x 4 x 16 groups.
                shader.ApplyPass(actx, 0);

                // Group counts divide X and Y by 16 and Z by 4, rounded up so edge cells are covered.
                actx.Context.Dispatch((volumeTarget.Width + 15) / 16, (volumeTarget.Height + 15) / 16, (volumeTarget.Depth + 3) / 4);
                actx.CleanUpCS();
            }
            else if (!updated && composehandler.ChildCount == 1)
            {
                // No composing is done here; the single child is updated so the volume that
                // DistanceVolume forwards is current.
                composehandler.ForEach((s) =>
                {
                    s.Update(parent, settings);
                });
            }
             
            updated = true;

        }

        public void Dispose()
        {
            if (this.container != null)
                this.container.Context.OnBeginFrame -= Context_OnBeginFrame;
            if (volumeTarget != null)
            {
                volumeTarget.Dispose();
                volumeTarget = null;
            }
            // The shader is released only if the instance implements IDisposable, and the field is
            // cleared either way.
            var disposableShader = shader as IDisposable;
            if (disposableShader != null)
                disposableShader.Dispose();
            shader = null;
        }

        public IDxTexture3D DistanceVolume
        {
            get
            {
                // This pass-through matches the one-child branch of Update; with any other count,
                // the node's own target is returned.
                if (composehandler.ChildCount == 1)
                    return composehandler.Children.First().DistanceVolume;
                return this.volumeTarget;
            }
        }
    }
}
