/*
 * Declares a compute modifier node listed as Defold, whose four settings live in a private Props
 * object that the node container registers during Initialized. On each run, PrepareShader copies
 * the current Props values into the shader instance by semantic name. After the modify pass, the
 * geometry's dispatchers are refreshed through the render context and then its index buffers are
 * swapped.
 */
using FeralTic.DX11;
using FeralTic.DX11.Geometry;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;

using SeldaVik.Patches.DX11;




namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
   [SceneGraphNode(Name = "Defold", Category = "Modifiers", SubCategory="Compute", SystemName = "flt.dx11.sg.csmod.defold")]
    public class DefldModifierNode : AbstractComputeLibraryModifierNode
    {
       /// <summary>
       /// Plain holder for the node's settings: the container registers its public properties, and
       /// PrepareShader reads them again on every run.
       /// </summary>
       private class Props
        {
            /// <summary>
            /// Both weights start at 1, and FixedRadius and PreserveCenter start false as bool
            /// defaults.
            /// </summary>
            public Props()
            {
                ShrinkWeight = 1f;
                ExtrudeWeight = 1f;
            }
            private float shr;
            private float exw;
            private bool fix;
            private bool prs;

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
            
            public bool PreserveCenter
            {
                get
                {
                    return this.prs;
                }
                set
                {
                    this.prs = value;
                }
            }
        }

        /// <summary>
        /// One instance serves for the node's lifetime: Initialized hands it to the container, and
        /// PrepareShader reads from the same object.
        /// </summary>
        private Props props = new Props();

        protected override void Initialized()
        {
            this.Container.RegisterProperties<Props>(props);
        }

        protected override string ShaderHostName
        {
            get { return "Defold"; }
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
        /// ShrinkWeight is sent under the RADIUSWEIGHT semantic rather than a name of its own,
        /// while the other three settings map one to one. The values are read at call time, so the
        /// shader gets whatever Props holds at that moment.
        /// </summary>
        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            ShaderInstance.SetBySemantic("RADIUSWEIGHT", this.props.ShrinkWeight);
            ShaderInstance.SetBySemantic("EXTRUDEWEIGHT", this.props.ExtrudeWeight);
            ShaderInstance.SetBySemantic("PRESERVECENTER", this.props.PreserveCenter);
            ShaderInstance.SetBySemantic("FIXEDRADIUS", this.props.FixedRadius);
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
