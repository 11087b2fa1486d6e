/*
 * Combines two signed-distance volumes into a third with a compute shader and publishes the result
 * through ISdfResource. AssignContainer sets the node up: it hooks the frame-begin event, collects
 * child SDF resources, registers the mode and offset properties, and creates the 64×64×64 float
 * target and the compose shader. Update runs at most once per frame, because OnBeginFrame clears
 * the updated flag. With exactly two children it updates both and writes the combined field into
 * volumeTarget; with one child it only updates that child. In the one-child case DistanceVolume
 * forwards the child's volume, and otherwise it returns volumeTarget.
 */
using SeldaVik.Runtime;
using System;
using System.Linq;

using SharpDX;

using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;

using SeldaVik.API;
using SeldaVik.API.DX11;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.Core.DX11;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "SdfComposer", Category = "Volumes", SubCategory = "", SystemName = "flt.dx11.sdfcomposer")]
    public class SdfComposerNode : ISceneGraphNodeInstance, ISdfResource
    {
        /// <summary>
        /// Grid size of the output volume. A change to any of the three rebuilds volumeTarget from
        /// the current values of all three.
        /// </summary>
        private IParameter<int> resx;
        private IParameter<int> resy;
        private IParameter<int> resz;

        /// <summary>
        /// The member name, not its number, reaches the shader. Update passes
        /// ComposeMode.ToString() to BindClass, so renaming a member changes which shader class is
        /// looked up.
        /// </summary>
        public enum eComposeMode
        {
            Union = 0,
            Intersect = 1,
            Substract = 2,
            ReverseSubstract = 3
        }

        private EffectInstance shader;
       
        private DX11RenderTexture3D volumeTarget;

        private ISceneGraphNodeContainer container;

        private RenderContext renderContext;

        /// <summary>
        /// Connected ISdfResource inputs. Their count picks the Update path: two composes, one
        /// passes through, and any other count does nothing.
        /// </summary>
        private MultipleGenericHandler<SeldaVik.DX11.SceneGraph.ISdfResource> composehandler;
        private eComposeMode _composeMode;
        private float _offset1;
        private float _offset2;

        public eComposeMode ComposeMode
        {
            get { return _composeMode; }
            set { _composeMode = value; }
        }

        public float Offset1
        {
            get { return _offset1; }
            set { _offset1 = value; }
        }

        
        public float Offset2
        {
            get { return _offset2; }
            set { _offset2 = value; }
        }
        
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;

            this.container.Context.OnBeginFrame += Context_OnBeginFrame;
            this.renderContext = container.RenderContext;

            this.container.BindInterface<ISdfResource>(this);

            composehandler = new MultipleGenericHandler<SeldaVik.DX11.SceneGraph.ISdfResource>(container);

            container.RegisterProperty(this, () => this.ComposeMode);

            container.RegisterProperty(this, () => this.Offset1);

            container.RegisterProperty(this, () => this.Offset2);


            this.resx = container.CreateParameter<int>("Res X", 64);
            this.resx.ValueChanged += this.ResChanged;

            this.resy = container.CreateParameter<int>("Res Y", 64);
            this.resy.ValueChanged += this.ResChanged;

            this.resz = container.CreateParameter<int>("Res Z", 64);
            this.resz.ValueChanged += this.ResChanged;

            // Starts at 64×64×64 to match the parameter defaults, with four 32-bit float channels
            // per texel; ResChanged replaces it when a resolution changes.
            this.volumeTarget = new DX11RenderTexture3D(container.RenderDevice, 64, 64, 64, SharpDX.DXGI.Format.R32G32B32A32_Float);
            this.shader = SeldaVik.DX11.ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "csg.ComposeVolume");
        }


        /// <summary>
        /// Subscribed in AssignContainer. Clearing the flag here re-arms Update for the new frame.
        /// </summary>
        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        /// <summary>
        /// Disposes the current volume before allocating one at the new size. Any of the three
        /// resolution parameters triggers it.
        /// </summary>
        private void ResChanged(object sender, EventArgs e)
        {
            if (this.volumeTarget != null)
            {
                this.volumeTarget.Dispose();
            }

            // Dispatch divides width and height by 16 and depth by 4 rounding up, so sizes that
            // are not multiples of those are still covered; 40 gives 3 groups covering 48 texels.
            this.volumeTarget = new DX11RenderTexture3D(this.container.RenderDevice, resx.Value, resy.Value, resz.Value, SharpDX.DXGI.Format.R32G32B32A32_Float);
        }

        /// <summary>
        /// Set at the end of Update and cleared on frame begin, so several parents calling Update
        /// in one frame produce a single compose.
        /// </summary>
        bool updated = false;
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            RenderContext context = settings.RenderContext;

            
            if (!this.updated)
            {

                if (this.composehandler.ChildCount == 2)
                {
                    // Children are updated first so their distance volumes hold this frame's data
                    // before they are bound as inputs.
                    this.composehandler.ForEach((s) => s.Update(parent, settings));

                    // The first child is bound as input 1 and paired with Offset1, and the second
                    // as input 2 with Offset2. The order of children therefore decides which
                    // volume each offset applies to.
                    this.shader.SetBySemantic("VOLUMETEXTURE1", this.composehandler.Children.First().DistanceVolume.ShaderView);
                    this.shader.SetBySemantic("VOLUMETEXTURE2", this.composehandler.Children.ElementAt(1).DistanceVolume.ShaderView);

                    this.shader.SetBySemantic("OFFSET1", this.Offset1);
                    this.shader.SetBySemantic("OFFSET2", this.Offset2);

                    // Binds the class named after the current mode into the shader's composer
                    // slot, which selects the combine function.
                    this.shader.BindClass(this._composeMode.ToString(), "composer");

                    // The result is written through the unordered view of volumeTarget, the same
                    // texture DistanceVolume returns.
                    this.shader.SetBySemantic("RWVOLUMETEXTURE", this.volumeTarget.UnorderedView);
                    this.shader.ApplyPass(context, 0);

                    // Thread-group counts per axis. The default 64×64×64 target gives 4×4×16
                    // groups.
                    context.Context.Dispatch((this.volumeTarget.Width + 15) / 16, (this.volumeTarget.Height + 15) / 16, (this.volumeTarget.Depth + 3) / 4);

                    context.CleanUpCS();
                }
                else if (this.composehandler.ChildCount == 1)
                {
                    // Nothing is composed with a single child, but the child is still updated
                    // because DistanceVolume returns its volume directly.
                    this.composehandler.ForEach((s) => s.Update(parent, settings));
                }
            }

            // Set even when no branch ran, so a missing or extra input is not retried until the
            // next frame.
            this.updated = true;
        }

        /// <summary>
        /// Unhooks the frame event and frees the output volume. Children are not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (this.container != null)
            {
                this.container.Context.OnBeginFrame -= Context_OnBeginFrame;
            }

            if (this.volumeTarget != null)
            {
                this.volumeTarget.Dispose();
                this.volumeTarget = null;
            }
        }


        /// <summary>
        /// With one child this forwards that child's volume, and with two it is the composed
        /// target. With zero or more than two it is volumeTarget, which Update does not write in
        /// that case.
        /// </summary>
        public IDxTexture3D DistanceVolume
        {
            get 
            {
                if (this.composehandler.ChildCount == 1)
                {
                    return composehandler.Children.First().DistanceVolume;
                }

                return this.volumeTarget; 
            }
        }
    }
}
