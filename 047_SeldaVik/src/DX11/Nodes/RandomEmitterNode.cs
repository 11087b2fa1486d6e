/*
 * BoxEmitter node wrapping a PositionEmitter. Besides registering the emitter's properties, it
 * adds an Edit Mode parameter and hooks the context's begin-frame event to upload the emitter's
 * buffers. It also exposes the position and a box view to viewport tools.
 */
using System;
using EvveTo.Particles;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SharpDX;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name="BoxEmitter" , Category = "Particles", SubCategory = "Emitters",  SystemName="flt.dx11.sg.particles.emit.random")]
    public class RandomEmitterNode : AbstractParticleEmitterNode<PositionEmitter>
    {
        INodeParameter<bool> editMode;

        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            this.editMode = Container.CreateParameter<bool>("Edit Mode", false);
            this.Container.Context.OnBeginFrame += new EventHandler(Context_OnBeginFrame);
            this.Emitter = new PositionEmitter();
            this.Emitter.Initialize(device, EffectManager.Instance);
            this.Container.RegisterProperties<PositionEmitter.PositionEmitterProperties>(this.Emitter.Properties);

            this.Emitter.UpdateProperties = () =>
            {
                var p = this.Emitter.Properties;

                return this.Emitter.Properties.Enabled;
            };


        }

        private bool firstFrame = true;
        
        /// <summary>
        /// Uploads on the first frame, then on later frames only while Edit Mode is set.
        /// </summary>
        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            if (firstFrame || editMode.Value)
            {
                this.Emitter.UploadBuffers(this.RenderContext);
                this.firstFrame = false;
            }
        }

        [ViewportTool(Runtime.ViewportToolType.Translate)]
        public Vector3 Position
        {
            get { return this.Emitter.Properties.Position; }
            set { this.Emitter.Properties.Position = value; }
        }

        [ViewportDisplay()]
        public BoundingBox BoxView
        {
            get
            {
                // The box is centred on Position, with PositionDeviation as its full size:
                // Position (0,0,0) and deviation (2,4,6) give corners (-1,-2,-3) and (1,2,3).
                var p = this.Emitter.Properties.Position;
                var d = this.Emitter.Properties.PositionDeviation * 0.5f;
                return new BoundingBox(p - d, p + d);
            }
        }

        protected override void OnDispose()
        {
            // Removing a new delegate instance works because delegates with the same target and
            // method compare equal.
            this.Container.Context.OnBeginFrame -= new EventHandler(Context_OnBeginFrame);
        }
    }
}
