/*
 * Declares a compute modifier node listed as ShrinkField whose four settings sit in a private
 * Props object that the container registers in Initialized. On each run, PrepareShader pushes them
 * into the shader instance by semantic. After the modify pass, the geometry's dispatchers are
 * refreshed through the render context and then its index buffers are swapped.
 */
using FeralTic.DX11;
using FeralTic.DX11.Geometry;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;

using SeldaVik.Patches.DX11;




namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
   [SceneGraphNode(Name = "ShrinkField", Category = "Modifiers", SubCategory="Compute", SystemName = "flt.dx11.sg.csmod.shrinkfield")]
    public class ShrinkFieldModifierNode : AbstractComputeLibraryModifierNode
    {
        /// <summary>
        /// Settings holder whose public properties the container registers; PrepareShader reads
        /// them on every run.
        /// </summary>
        private class Props
        {
            /// <summary>
            /// Defaults are ShrinkWeight 1, ExtrudeWeight 1 and MinDispAmount -500, with
            /// FixedRadius false as the bool default.
            /// </summary>
            public Props()
            {
                ShrinkWeight = 1f;
                ExtrudeWeight = 1f;
                MinDispAmount = -500f;
            }
            private float shr;
            private float exw;
            private bool fix;
            private float dsp;

            public float ShrinkWeight
            {
                get
                {
                    return this.shr;
                }
                set
                {
                    this.shr = value;
                }
            }

            public float ExtrudeWeight
            {
                get
                {
                    return this.exw;
                }
                set
                {
                    this.exw = value;
                }
            }

            public bool FixedRadius
            {
                get
                {
                    return this.fix;
                }
                set
                {
                    this.fix = value;
                }
            }
            public float MinDispAmount
            {
                get
                {
                    return this.dsp;
                }
                set
                {
                    this.dsp = value;
                }
            }
        }

        /// <summary>
        /// A single instance is both registered in Initialized and read in PrepareShader.
        /// </summary>
        private Props props = new Props();

        protected override void Initialized()
        {
            this.Container.RegisterProperties<Props>(props);
        }

        protected override string ShaderHostName
        {
            // The shader host name here is FieldShrink, which differs from both the class name and
            // the node's listed name ShrinkField.
            get { return "FieldShrink"; }
        }

        protected override bool AllowDirection
        {
            get { return false; }
        }

        protected override bool AllowOperator
        {
            get { return true; }
        }

        protected override bool AllowPredicate
        {
            get { return true; }
        }

        /// <summary>
        /// ShrinkWeight goes out under RADIUSWEIGHT, and the other settings go under semantics
        /// matching their own names. The values are read fresh on each call, so the shader receives
        /// whatever Props holds at that moment.
        /// </summary>
        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            ShaderInstance.SetBySemantic("RADIUSWEIGHT", this.props.ShrinkWeight);
            ShaderInstance.SetBySemantic("EXTRUDEWEIGHT", this.props.ExtrudeWeight);
            ShaderInstance.SetBySemantic("FIXEDRADIUS", this.props.FixedRadius);
            ShaderInstance.SetBySemantic("MINDISPAMOUNT", this.props.MinDispAmount);
        }

        protected override void OnAfterModify(IComputeGeometryObject parent)
        {
            parent.Geometry.UpdateDispatchers(RenderContext);
            parent.Geometry.SwapIndexBuffers();
        }

        protected override bool PerVertex
        {
            get { return false; }
        }
   }
}
