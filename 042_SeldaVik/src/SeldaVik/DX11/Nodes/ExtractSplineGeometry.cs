/*
 * Extracts one position per spline, its head or its tail, from a connected spline geometry object
 * into a counter structured buffer, using a compute pass. Update first updates the spline source.
 * It recreates the output buffer whenever the buffer's element count no longer matches the spline
 * count, and picks the technique from the Tail parameter. It then binds the control point buffer
 * and counts and dispatches ceil(count/16) groups. PositionBuffer returns the extracted buffer
 * while a source is connected, and a one-element zero buffer otherwise.
 */
using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;
using SeldaVik.API.DX11;
using SharpDX.Direct3D;
using SeldaVik.API;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Rendering.Splines;
using SharpDX;


namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "ExtractSpline", SystemName = "flt.dx11.sg.spline.extract", Category = "Geometry", SubCategory = "Compute")]
    public class ExtractSplineGeometry : ISceneGraphNodeInstance, IInstancedPositionBuffer
    {
        private ISceneGraphNodeContainer container;
        private ISplineGeometryObject geometry;

        /// <summary>
        /// One-element buffer holding Vector3.Zero. It is returned when no spline source is
        /// connected.
        /// </summary>
        private DX11StructuredBuffer dummy;
        /// <summary>
        /// Selects ExtractTail when true and ExtractHead when false.
        /// </summary>
        private INodeParameter<bool> tail;         

        private DX11StructuredBuffer splinebuffer;
        private EffectInstance shader;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.tail = this.container.CreateParameter<bool>("Tail", false);
            this.container.BindInterface<IInstancedPositionBuffer>(this);

            this.container.AddHandler<ISplineGeometryObject>(false);

            // The shader instance is loaded once here and reused by every Update.
            this.shader= ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "modifiers.compute.ExtractSpline", null);
            this.container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            // Built once, at the same time as the shader instance.
            Vector3[] data = new Vector3[] { Vector3.Zero };
            this.dummy = DX11StructuredBuffer.CreateImmutable<Vector3>(this.container.RenderDevice, data);
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if ((instance is ISplineGeometryObject)) this.geometry = (instance as ISplineGeometryObject);
            
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if ((instance is ISplineGeometryObject)) this.geometry = null;
            
        }

        public void Dispose()
        {
            
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {

            if (this.geometry != null)
            {
                RenderContext context = this.container.RenderContext;

                geometry.Update(parent, settings);

                ISplineGenerator spl = geometry.Splines;

                if (this.splinebuffer != null)
                {
                    // A change in spline count drops the buffer so that it is recreated below at
                    // the new size.
                    if (this.splinebuffer.ElementCount != spl.SplineCount)
                    {
                        this.splinebuffer.Dispose();
                        this.splinebuffer.Dispose();
                        this.splinebuffer = null;
                    }
                }

                if (this.splinebuffer == null)
                {
                    // One element per spline. For example, 100 splines give 100 elements.
                    this.splinebuffer = DX11StructuredBuffer.CreateCounter<Vector3>(this.container.RenderDevice, spl.SplineCount);
                }

                if (this.tail.Value)
                {
                    this.shader.SelectTechnique("ExtractTail");
                }
                else
                {
                    this.shader.SelectTechnique("ExtractHead");
                }

                // Control points are read per spline, using the count of points per spline and the
                // spline count to index them.
                this.shader.SetBySemantic("CONTROLPOINTSBUFFER", spl.PositionBuffer.ShaderView);
                this.shader.SetBySemantic("CONTROLPOINTSPERSPLINE", spl.ControlPointPerSpline);
                this.shader.SetBySemantic("SPLINECOUNT", spl.SplineCount);
                this.shader.SetBySemantic("RWPOSITIONBUFFER", splinebuffer.UnorderedView,0);
                this.shader.ApplyPass(context, 0);
                // Ceiling division by 16. For example, 100 splines need (100+15)/16 = 7 groups.
                int dispatch = (spl.SplineCount + 15) / 16;
                context.Context.Dispatch(dispatch, 1, 1);
                context.CleanUpCS();                               
            }
        }

        public DX11StructuredBuffer PositionBuffer
        {
            // Once a source is connected, this returns the extracted buffer, which stays null
            // until the first Update creates it.
            get { return (this.geometry!=null ? this.splinebuffer : this.dummy); }
        }
    }
}
