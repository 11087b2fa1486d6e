/*
 * Supplies shadow override values through IShadowOverride, read from node parameters created in
 * AssignContainer. Each property reads its parameter's current value on every call, so edits apply
 * at the next read. The three override flags start false, the bias starts at 0.001, the shadow
 * width at 1 and the size at 0x0. AssignContainer must run before any property is read.
 */
using SeldaVik;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime;
using SharpDX;
using System;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "ShadowFilter",Category = "Shadows",SubCategory = "",SystemName = "flt.dx11.sg.shadowfilter")]
    public class ShadowFilterNode : ISceneGraphNodeInstance, EvveTo.PostProcessing.Lights.IShadowOverride
    {
        INodeParameter<bool> overMode;
        INodeParameter<bool> overBias;
        INodeParameter<bool> overWidth;


        INodeParameter<float> bias;
        INodeParameter<int> w;
        INodeParameter<int> h;
        INodeParameter<float> sw;
        INodeParameter<string> mode;

        public float Bias
        {
            get
            {
                return this.bias.Value;
            }
        }

        public bool OverrideBias
        {
            get
            {
                return this.overBias.Value;
            }
        }

        public bool OverrideMode
        {
            get
            {
                return this.overMode.Value;
            }
        }

        public bool OverrideWidth
        {
            get
            {
                return this.overWidth.Value;
            }
        }

        /// <summary>
        /// The Filter string is parsed case-sensitively. A null value, or one that names no enum
        /// member, throws inside the try and falls back to Basic.
        /// </summary>
        public EvveTo.PostProcessing.Lights.eShadowMode ShadowMode
        {
            get
            {
                try
                {
                    return (EvveTo.PostProcessing.Lights.eShadowMode)Enum.Parse(typeof(EvveTo.PostProcessing.Lights.eShadowMode), this.mode.Value);
                }
                catch
                {
                    return EvveTo.PostProcessing.Lights.eShadowMode.Basic;
                }
            }
        }

        public Size2 Size
        {
            get
            {
                // Width and Height both default to 0, so the size stays 0x0 until they are set.
                return new Size2(this.w.Value, this.h.Value);
            }
        }

        public float Width
        {
            get
            {
                return this.sw.Value;
            }
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<EvveTo.PostProcessing.Lights.IShadowOverride>(this);
            this.overMode = container.CreateParameter<bool>("Custom Filter",false);
            this.overBias = container.CreateParameter<bool>("Custom Bias", false);
            this.overWidth = container.CreateParameter<bool>("Custom Width", false);
            this.w = container.CreateParameter<int>("Width",0);
            this.h = container.CreateParameter<int>("Height",0);

            this.bias = container.CreateParameter<float>("Bias", 0.001f);
            this.sw = container.CreateParameter<float>("Shadow Width", 1.0f);

            // The choice callback returns the enum's member names, so the offered values are
            // exactly the names ShadowMode can parse.
            this.mode = container.CreateParameter<string>("Filter", "Basic").SetAsChoice(() => { return Enum.GetNames(typeof(EvveTo.PostProcessing.Lights.eShadowMode)); });

        }

       
        public void Dispose()
        {
          
        }
    }
}
