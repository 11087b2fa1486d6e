/*
 * Exposes a point light to the scene graph whose colour and attenuation come from node parameters
 * and whose position is a parameter offset carried through an optional connected transform.
 * AssignContainer must run first, because it creates the filter, the light and every parameter and
 * binds the node as the point light interface. Each read of Light copies the current parameter
 * values into one reused PointLight instance. When filtering is on, the position is passed through
 * the OneEuroFilter3 at a rate derived from the time elapsed since the previous read. The same
 * light object is returned every time, so a caller holding it sees it change on the next read.
 */
namespace SeldaVik.Nodes.DX11.SceneGraph.Csg {
    using System;

    using SeldaVik.API;
    using SeldaVik.API.DX11;
    using SeldaVik.Core;
    using SeldaVik.Core.DX11;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Graphics.Lights;
    using SeldaVik.Core.Maths.Filters;
    using SeldaVik.DX11.Interfaces;
    using SeldaVik.DX11.SceneGraph;

    using SharpDX;

    [SceneGraphNode(Name = "PointLight", Category = "Transform", SystemName = "flt.dx11.pltransform")]
    public class PointLightTransformNode : ISceneGraphNodeInstance, IPointLightObject  {

        private ISceneGraphNodeContainer container;
        /// <summary>
        /// Context time of the previous Light read. It starts at zero, so the first filtered read
        /// uses all time elapsed so far as its delta.
        /// </summary>
        private TimeSpan lastTime;

        private GenericHandler<ITransformObject> transformObject;

        private PointLight light;

        private INodeParameter<Vector3> positionOffset;
        private INodeParameter<Color4> lightcolor;
        private INodeParameter<float> lightattenstart;
        private INodeParameter<float> lightattenend;

        private INodeParameter<bool> enableFilter;
        private INodeParameter<float> delay;

        /// <summary>
        /// The filter is built from this same object, which is also registered on the container, so
        /// the filter settings show up as node properties.
        /// </summary>
        private OneEuroFilterProperties filterProperties = new OneEuroFilterProperties();
        private SeldaVik.Core.Maths.Filters.OneEuroFilter3 filter;

        public void AssignContainer(ISceneGraphNodeContainer container) {
            filter = new OneEuroFilter3(this.filterProperties);
            this.container = container;
            this.light = new PointLight();

            this.container.BindInterface<IPointLightObject>(this);

            
            this.transformObject = new GenericHandler<ITransformObject>(container);
            positionOffset = container.CreateParameter("Position Offset", Vector3.Zero);
            lightcolor = container.CreateParameter("Light Color", Color4.White);
            lightattenstart = container.CreateParameter("Attenuation Start", 0f);
            lightattenend = container.CreateParameter("Attenuation End", 5f);
            enableFilter = container.CreateParameter("Enable Filter", false);
            delay = container.CreateParameter("Delay", 1f);
            container.RegisterProperties(this.filterProperties);

        }

        public void Dispose() {
        }

        public SeldaVik.Core.Graphics.Lights.PointLight Light {
            get {
                TimeSpan time = this.container.Context.Time;
                // Only red, green and blue are used; the alpha of the colour parameter is dropped.
                this.light.Color = new Vector3(lightcolor.Value.Red, lightcolor.Value.Green, lightcolor.Value.Blue);
                this.light.AttenuationStart = lightattenstart.Value;
                this.light.AttenuationEnd = lightattenend.Value;

                // With no transform connected the identity matrix is used, so the position is the
                // raw offset.
                Matrix tr = transformObject.HasInterface ? transformObject.Interface.Matrix : Matrix.Identity;
                Vector3 position = Vector3.TransformCoordinate(positionOffset.Value, tr);

                if (enableFilter.Value) {
                    TimeSpan delta = time - this.lastTime;
                    if (delta.TotalSeconds > 0) {
                        // The rate is the inverse of the delta and is then scaled by Delay. For
                        // example, a delta of 0.02 s gives 50; with Delay 1 the filter steps at
                        // 50, and with Delay 0.5 it steps at 25.
                        var fps = 1f / (float)delta.TotalSeconds;
                        filter.Step(position, fps*delay.Value);
                        light.Position = filter.CurrentValue;
                    }
                    else {
                        // A zero or negative delta, such as two reads at the same context time,
                        // skips the filter step and uses the unfiltered position.
                        this.light.Position = position;
                    }
                }
                else {
                    this.light.Position = position;
                }
                
                // This is updated even while filtering is off, so turning the filter on later
                // starts from a delta of one read interval.
                this.lastTime = time;
                return this.light;
            }
        }

        public bool CastShadow {
            get {
                return false;
            }
        }
    }
}
