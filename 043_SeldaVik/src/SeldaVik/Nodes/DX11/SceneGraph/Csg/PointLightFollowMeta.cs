/*
 * Drives a point light from a connected metaball source. Each read of Light copies the colour and
 * attenuation parameters and takes the first metaball's centre. It adds an offset, can transform
 * the result by a connected transform, and can smooth it with a one-euro filter. The filter's step
 * rate comes from the time since the previous read, kept in lastTime. AssignContainer must run
 * first, because it creates the light, the filter, the handlers and the parameters the getter
 * uses.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Graphics.Lights;
using SharpDX;
using SeldaVik.Core.DX11;
using SeldaVik.API;
using SeldaVik.Core.Maths.Filters;

namespace SeldaVik.Nodes.DX11.SceneGraph.Csg
{
    [SceneGraphNode(Name = "PointLight", Category = "Metaball", SubCategory="", SystemName = "flt.dx11.plmetaball")]
    public class PointLightFollowMeta : ISceneGraphNodeInstance, IPointLightObject
    {
        #region field
        private ISceneGraphNodeContainer container;

        /// <summary>
        /// Holds the context time of the previous Light read. It starts at zero and is updated on
        /// every read, whether or not the filter is enabled.
        /// </summary>
        private TimeSpan lastTime;

        private GenericHandler<IMetaBallObject> metaballObject;
        private GenericHandler<ITransformObject> transformObject;

        private PointLight light;
        /// <summary>
        /// The same instance is passed to the filter and registered with the container in
        /// AssignContainer.
        /// </summary>
        private OneEuroFilterProperties filterProperties = new OneEuroFilterProperties();

        private INodeParameter<Vector3> positionOffset;
        private INodeParameter<Color4> lightcolor;
        private INodeParameter<float> lightattenstart;
        private INodeParameter<float> lightattenend;
        private INodeParameter<bool> enableFilter;
        private INodeParameter<float> delay;
        private OneEuroFilter3 filter;
        #endregion

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.filter = new OneEuroFilter3(this.filterProperties);
            this.container = container;
            light = new PointLight();
            container.BindInterface<IPointLightObject>(this);

            this.metaballObject = new GenericHandler<IMetaBallObject>(this.container, null);
            this.transformObject = new GenericHandler<ITransformObject>(this.container, null);

            this.positionOffset = container.CreateParameter<Vector3>("Position Offset", Vector3.Zero);
            this.lightcolor = container.CreateParameter<Color4>("Light Color", Color4.White);
            this.lightattenstart = container.CreateParameter<float>("Attenuation Start", 0);
            this.lightattenend = container.CreateParameter<float>("Attenuation End", 5);
            this.enableFilter = container.CreateParameter("Enable Filter", false);
            this.delay = container.CreateParameter("Delay", 1.0f);

            
            this.container.RegisterProperties(this.filterProperties);

        }

        public void Dispose()
        {
        }

        public PointLight Light
        {
            get 
            {
                TimeSpan curTime = this.container.Context.Time;

                // Alpha is dropped; only the RGB channels reach the light.
                light.Color = new Vector3(lightcolor.Value.Red, lightcolor.Value.Green, lightcolor.Value.Blue);
                light.AttenuationStart = lightattenstart.Value;
                light.AttenuationEnd = lightattenend.Value;

                // With no metaball connected, or an empty array, the position is left untouched
                // and the reused light keeps its last position.
                if (this.metaballObject.HasInterface)
                {
                    var mb = metaballObject.Interface.Metaballs;
                    if (mb.Length > 0)
                    {
                        // The explicit cast keeps X, Y and Z and drops W, the radius. The offset
                        // is added before the transform, so it is expressed in the metaball's
                        // space.
                        var val1 = ((Vector3)mb[0])  +this.positionOffset.Value;
                        if (this.transformObject.HasInterface)
                        {
                            val1 = Vector3.TransformCoordinate(val1,this.transformObject.Interface.Matrix);
                        }

                        if (this.enableFilter.Value)
                        {
                            // For example, at a steady 60 frames per second the delta is about
                            // 0.0167 s, giving a rate of 60 that is then scaled by Delay. A zero
                            // or negative delta, such as two reads at the same time, falls back to
                            // the unfiltered position.
                            TimeSpan delta = curTime - lastTime;
                            if (delta.TotalSeconds > 0)
                            {
                                var frequency = (1.0f / (float)delta.TotalSeconds);
                                this.filter.Step(val1, frequency * this.delay.Value);
                                light.Position = filter.CurrentValue;
                            }
                            else
                            {
                                light.Position = val1;
                            }
                        }
                        else
                        {
                            light.Position = val1;
                        }
                    }

                }

                lastTime = curTime;

                return light;
            }
        }

        public bool CastShadow
        {
            get { return false; }
        }
    }
}
