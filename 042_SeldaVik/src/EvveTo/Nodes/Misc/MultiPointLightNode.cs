/*
 * Builds sets of point lights with random positions and hues for deferred lighting, in two forms.
 * RandomLightArrayNode binds itself as IPointLightArrayObject, and it rebuilds its light array
 * each time Light is read. RandomLightNode is a controller node. During Render it fills a dynamic
 * structured GPU buffer and hands it to a parent MultiPointLightNode. Both classes read the same
 * nine parameters. They generate the lights the same way: positions come from RandomGenerator, and
 * colours come from ColorSchemeGenerators.RandomHue.
 */
using SeldaVik.Core.Graphics.Lights;
using SharpDX;

using SeldaVik.DX11.Interfaces;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.SceneGraph;
using SeldaVik.DX11.Interfaces.Lights;

using EvveTo.PostProcessing.Lights;


using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Generators;



namespace EvveTo.Nodes.Misc
{
    /// <summary>
    /// Generates an array of deferred lighting points
    /// </summary>
    [SceneGraphNode(Name = "PointLights", SystemName = "flt.dx11.sg.res.randomplarray", Category = "Resources")]
    public class RandomLightArrayNode : ISceneGraphNodeInstance, IPointLightArrayObject
    {
        INodeParameter<int> count;
        INodeParameter<float> width;

        INodeParameter<float> attens;
        INodeParameter<float> attenend;

        INodeParameter<int> seed;

        INodeParameter<float> huemin;
        INodeParameter<float> huemax;
        INodeParameter<float> sat;
        INodeParameter<float> bright;

        PointLight[] larray;


        ISceneGraphNodeContainer Container { get; set; }

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;

            //Bind this access iface to the scenegraph
            this.Container.BindInterface<IPointLightArrayObject>(this);


            // Count is clamped to 0..4096. At 0 the getter returns an empty array and the fill
            // loop below does nothing.
            this.count = Container.CreateParameter<int>("Count", 4).SetLimit(0, 4096);
            this.width = Container.CreateParameter<float>("Width", 2f);
            this.attens = Container.CreateParameter<float>("Atten Start", 0.1f);
            this.attenend = Container.CreateParameter<float>("Atten End", 10f);

            this.seed = Container.CreateParameter<int>("Seed", 0);

            this.huemin = Container.CreateParameter<float>("Hue Min", 0f);
            this.huemax = Container.CreateParameter<float>("Hue Max", 1f);

            this.sat = Container.CreateParameter<float>("Saturation", 1f);
            this.bright = Container.CreateParameter<float>("Brightness", 1f);

        }

        public void Dispose()
        {

        }

        #endregion

        #region IPointLightArrayObject Members

        public PointLight[] Light
        {
            get
            {
                // A cached array is dropped when Count has changed, so its length always equals
                // Count when the loop indexes it. For example, going from 4 to 10 lights allocates
                // a new 10-element array, while an unchanged Count reuses the existing one.
                if (larray != null)
                {
                    if (larray.Length != this.count.Value)
                    {
                        larray = null;
                    }
                }

                if (larray == null)
                {
                    larray = new PointLight[this.count.Value];
                }

                //Update
                Vector3[] pos = RandomGenerator.GenerateVector3(count.Value, 50, width.Value);
                // Positions and colours are regenerated on every read of Light. Only the hue
                // generator receives the Seed parameter.
                Color4[] huecol = new Color4[count.Value];

                //This seems kind of odd...
                ColorSchemeGenerators.RandomHue(huecol, seed.Value, huemin.Value, huemax.Value, sat.Value, bright.Value);
                

                // ToVector3 keeps red, green and blue from the generated colour. Every light gets
                // the same attenuation start and end.
                for (int i = 0; i < count.Value; i++)
                {
                    larray[i].Position = pos[i];
                    larray[i].Color = huecol[i].ToVector3();
                    larray[i].AttenuationStart = attens.Value;
                    larray[i].AttenuationEnd = attenend.Value;
                }

                return larray;

            }
        }

        /// <summary>
        /// Lights from this array never request shadows.
        /// </summary>
        public bool CastShadow
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// Generates an array of deferred lighting points
    /// </summary>
    [SceneGraphNode(Name = "RandomPL", SystemName = "flt.dx11.sg.res.randompl", Category = "Resources")]
    public class RandomLightNode : SeldaVik.DX11.SceneGraph.SceneGraphControllerNode
    {
        /// <summary>
        /// Supplies the device used to create the buffer and the context used to upload data into
        /// it.
        /// </summary>
        RenderContext context;

        INodeParameter<int> count;
        INodeParameter<float> width;

        INodeParameter<float> attens;
        INodeParameter<float> attenend;

        INodeParameter<int> seed;

        INodeParameter<float> huemin;
        INodeParameter<float> huemax;
        INodeParameter<float> sat;
        INodeParameter<float> bright;




        /// <summary>
        /// Owned by this node; disposed and recreated whenever its element count stops matching
        /// Count.
        /// </summary>
        DX11StructuredBuffer lights;

        PointLight[] larray;



        public RandomLightNode(RenderContext context)
        {
            this.context = context;
        }


        #region ISceneGraphNodeInstance Members

        /// <summary>
        /// Does anything only when the parent is a MultiPointLightNode; with any other parent,
        /// Render returns without touching the buffer.
        /// </summary>
        public override void Render(IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            //Inject lighting into parent..
            if (parent is Nodes.Deffered.MultiPointLightNode)
            {
                var node = (Nodes.Deffered.MultiPointLightNode)parent;

                // With zero lights the parent gets a null buffer. No buffer is created or written,
                // because a zero-element structured buffer would have nothing to hold.
                if (this.count.Value == 0)
                {
                    node.SetLightBuffer(null);
                    return;
                }

                // Example: when Count moves from 64 to 100, ElementCount 64 differs, so the old
                // buffer is disposed and a 100-element one is created below.
                if (this.lights != null)
                {
                    if (this.lights.ElementCount != this.count.Value)
                    {
                        this.lights.Dispose();
                        this.lights = null;
                    }
                }

                if (this.lights == null)
                {
                    //generate light buffer..
                    lights = DX11StructuredBuffer.CreateDynamic<PointLight>(context.Device, this.count.Value);
                    // The CPU-side array is allocated together with the buffer, so both always
                    // have Count elements when WriteData copies one into the other.
                    larray = new PointLight[count.Value];
                }

                //Update
                Vector3[] pos = RandomGenerator.GenerateVector3(count.Value, 50, width.Value);
                Color4[] huecol = new Color4[count.Value];

                //This seems kind of odd...
                ColorSchemeGenerators.RandomHue(huecol, seed.Value, huemin.Value, huemax.Value, sat.Value, bright.Value);


                for (int i = 0; i < count.Value; i++)
                {
                    larray[i].Position = pos[i];
                    larray[i].Color = huecol[i].ToVector3();
                    larray[i].AttenuationStart = attens.Value;
                    larray[i].AttenuationEnd = attenend.Value;
                }

                // The data is uploaded every frame before the buffer is handed over, so the parent
                // always sees the current positions and colours.
                this.lights.WriteData(context, larray);
                node.SetLightBuffer(this.lights);

            }


        }


        protected override void Initialized()
        {
            // Defaults to 64 lights here, against 4 in RandomLightArrayNode. The limit of 0..4096
            // is the same.
            this.count = Container.CreateParameter<int>("Count", 64).SetLimit(0, 4096);
            this.width = Container.CreateParameter<float>("Width", 2f);
            this.attens = Container.CreateParameter<float>("Atten Start", 0.1f);
            this.attenend = Container.CreateParameter<float>("Atten End", 10f);

            this.seed = Container.CreateParameter<int>("Seed", 0);

            this.huemin = Container.CreateParameter<float>("Hue Min", 0f);
            this.huemax = Container.CreateParameter<float>("Hue Max", 1f);

            this.sat = Container.CreateParameter<float>("Saturation", 1f);
            this.bright = Container.CreateParameter<float>("Brightness", 1f);
        }



        #endregion


    }
}
