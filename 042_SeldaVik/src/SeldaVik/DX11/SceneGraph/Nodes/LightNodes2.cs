/*
 * Defines scene graph nodes that expose one light each: a directional light with a shadow camera,
 * a plain directional light, a point light and a spot light. Each node binds its light interface
 * on AssignContainer and creates its parameters. Each Light getter copies the current parameter
 * values into a stored light object before returning it, so callers always see values from the
 * moment of the read. Colour parameters are Color4, but only red, green and blue reach the light,
 * so alpha is ignored.
 */
using SeldaVik.Core.Graphics.Lights;
using SharpDX;

using SeldaVik.DX11.Interfaces;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Nodes.SceneGraph;
using SeldaVik.DX11.Interfaces.Lights;

using EvveTo.PostProcessing.Lights;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    /// <summary>
    /// Directional light with shadowmap projection
    /// </summary>
    [SceneGraphNode(Name = "ShadowDirectional", SystemName = "flt.dx11.sg.res.dirshadowlight", Category="Resources")]
    public class DirLightShadowNode : ISceneGraphNodeInstance, IDirectionalLightShadowObject
    {
        DirectionalLight light;
        GenericHandler<ICameraObject> camera;

        INodeParameter<Vector3> lightdir;
        INodeParameter<Color4> lightcolor;


        /// <summary>
        /// Fallback camera used for the shadow projection when no camera object is connected; built
        /// once from default CameraSettings.
        /// </summary>
        CameraSettings cs = new CameraSettings();
        CameraInterface ci;

        protected ISceneGraphNodeContainer Container { get; private set; }

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.ci = new CameraInterface(cs);
            this.light = new DirectionalLight();
            this.Container = container;

            this.Container.BindInterface<IDirectionalLightShadowObject>(this);

            // Resolves an ICameraObject connected to this node's container, if any; Camera checks
            // it on every read.
            this.camera = new GenericHandler<ICameraObject>(container);

            this.lightdir = this.Container.CreateParameter<Vector3>("Light Direction", Vector3.Zero);
            this.lightcolor = this.Container.CreateParameter<Color4>("Light Color", Color4.White);

        }

        public void Dispose()
        {

        }



        #endregion

        #region ILightObject Members

        /// <summary>
        /// Direction defaults to Vector3.Zero until the parameter is set. The getter writes
        /// whatever vector is given without normalising it.
        /// </summary>
        public DirectionalLight Light
        {
            get 
            {
                //Update direction, colors..
                light.Direction = lightdir.Value;
                light.Color = new Vector3(lightcolor.Value.Red, lightcolor.Value.Green,
                    lightcolor.Value.Blue);

                return light; 
            }
        }

        /// <summary>
        /// A connected camera wins. Its camera is wrapped in a new CameraInterface on each read.
        /// Without one, the same fallback interface instance is returned every time.
        /// </summary>
        public EvveTo.ICameraObject Camera
        {
            get
            {
                
                if (this.camera.Interface != null)
                {
                    return new Core.DX11.CameraInterface(this.camera.Interface.Camera);
                }

                return this.ci;

            }
        }

        

        #endregion
    }

    /// <summary>
    /// Simple directional light
    /// </summary>
    [SceneGraphNode(Name = "DirLight", SystemName = "flt.dx11.sg.res.ditlight", Category="Resources")]
    public class DirLightNode : ISceneGraphNodeInstance, Interfaces.Lights.IDirectionalLightObject
    {
        DirectionalLight light;

        INodeParameter<Vector3> lightdir;
        INodeParameter<Color4> lightcolor;


        protected ISceneGraphNodeContainer Container { get; private set; }

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.light = new DirectionalLight();
            this.Container = container;

            this.Container.BindInterface<Interfaces.Lights.IDirectionalLightObject>(this);

            this.lightdir = this.Container.CreateParameter<Vector3>("Light Direction", Vector3.Zero);
            this.lightcolor = this.Container.CreateParameter<Color4>("Light Color", Color4.White);

        }

        public void Dispose()
        {

        }



        #endregion

        #region ILightObject Members

        /// <summary>
        /// Same refresh as the shadow variant: direction is copied as given, and colour drops
        /// alpha.
        /// </summary>
        public DirectionalLight Light
        {
            get {
                //Update direction, colors..
                light.Direction = lightdir.Value;
                light.Color = new Vector3(lightcolor.Value.Red, lightcolor.Value.Green,
                    lightcolor.Value.Blue);

                return light; 
            }
        }

        /// <summary>
        /// This directional light never requests a shadow; DirLightShadowNode is the shadowing
        /// variant.
        /// </summary>
        public bool CastShadow
        {
            get { return false; }
        }



        #endregion
    }


    /// <summary>
    /// Point Light
    /// </summary>
    [SceneGraphNode(Name = "PointLight", SystemName = "flt.dx11.sg.res.pointlight", Category="Resources")]
    public class PointLightNode : ISceneGraphNodeInstance, IPointLightObject
    {
        PointLight light;

        INodeParameter<Vector3> lightpos;
        INodeParameter<Color4> lightcolor;
        INodeParameter<float> lightattenstart;
        INodeParameter<float> lightattenend;

        protected ISceneGraphNodeContainer Container { get; private set; }

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.light = new PointLight();
            this.Container = container;

            this.Container.BindInterface<IPointLightObject>(this);



            this.lightpos = this.Container.CreateParameter<Vector3>("Light Pos", Vector3.Zero);
            this.lightcolor = this.Container.CreateParameter<Color4>("Light Color", Color4.White);


            // Attenuation defaults to starting at 0 and ending at 5. The getter passes both values
            // through unchecked, so start may exceed end.
            this.lightattenstart = this.Container.CreateParameter<float>("Atten Start", 0);
            this.lightattenend = this.Container.CreateParameter<float>("Atten End", 5);


        }

        public void Dispose()
        {

        }



        #endregion

        #region ILightObject Members

        public PointLight Light
        {
            get
            {
                //Update direction, colors..
                light.Position = lightpos.Value;
                light.Color = new Vector3(lightcolor.Value.Red, lightcolor.Value.Green,
                    lightcolor.Value.Blue);

                light.AttenuationStart = this.lightattenstart.Value;
                light.AttenuationEnd = this.lightattenend.Value;


                return light;
            }
        }

        public bool CastShadow
        {
            get { return false; }
        }



        #endregion
    }



    /// <summary>
    /// Spot Light
    /// </summary>
    [SceneGraphNode(Name = "SpotLight", SystemName = "flt.dx11.sg.res.spotlight", Category="Resources")]
    public class SpotLightNode : ISceneGraphNodeInstance, ISpotLightObject
    {
        SpotLight light;

        INodeParameter<Vector3> lightpos;
        INodeParameter<Vector3> lightdir;
        INodeParameter<Color4> lightcolor;
        INodeParameter<float> lightattenstart;
        INodeParameter<float> lightattenend;
        INodeParameter<float> lightfov;
        INodeParameter<float> lightfovdecay;

        protected ISceneGraphNodeContainer Container { get; private set; }

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.light = new SpotLight();
            this.Container = container;

            this.Container.BindInterface<ISpotLightObject>(this);

            // Defaults place the light at (0, 5, 0) pointing straight down along -Y.
            this.lightpos = this.Container.CreateParameter<Vector3>("Light Pos", new Vector3(0, 5, 0));
            this.lightdir = this.Container.CreateParameter<Vector3>("Light Dir", new Vector3(0, -1, 0));
            this.lightcolor = this.Container.CreateParameter<Color4>("Light Color", Color4.White);

            this.lightattenstart = this.Container.CreateParameter<float>("Atten Start", 0);
            this.lightattenend = this.Container.CreateParameter<float>("Atten End", 5);

            // Fov and Fov Decay are copied straight into the SpotLight; this node applies no range
            // or unit conversion.
            this.lightfov = this.Container.CreateParameter<float>("Fov", 2);
            this.lightfovdecay = this.Container.CreateParameter<float>("Fov Decay", 5);


        }

        public void Dispose()
        {

        }



        #endregion

        #region ILightObject Members

        /// <summary>
        /// All seven parameters are copied on every read, so changes made between frames take
        /// effect on the next access.
        /// </summary>
        public SpotLight Light
        {
            get
            {
                //Update direction, colors..
                light.Position = lightpos.Value;
                light.Color = new Vector3(lightcolor.Value.Red, lightcolor.Value.Green,
                    lightcolor.Value.Blue);

                light.AttenuationStart = this.lightattenstart.Value;
                light.AttenuationEnd = this.lightattenend.Value;

                light.Direction = lightdir.Value;
                light.Fov = this.lightfov.Value;
                light.FovDecay = this.lightfovdecay.Value;

                return light;
            }
        }

        public bool CastShadow
        {
            get { return false; }
        }



        #endregion
    }
}
