/*
 * Builds splines whose drawn amount is decided on the GPU. The hidden counter of a structured
 * buffer's unordered view is copied into a small raw count buffer. A compute shader then turns
 * that count into indirect draw arguments for the null geometry and into indirect dispatch
 * arguments. Expected order: SetResolution allocates the buffers, GPU work fills a counter-backed
 * position buffer, UpdateIndirectBuffers runs, and then Geometry is drawn or
 * IndirectDispatchBuffer is dispatched. SplineProperties separately holds a spline count and a
 * control-point count, raising PropertyChanged only on real changes.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Rendering.Splines
{
    public class SplineOriginGenerator : ISplineGenerator, IDisposable
    {
        private RenderDevice device;
        private DX11NullGeometry geom;
        private DX11NullIndirectDrawer drawer;
        private DispatchIndirectBuffer indirectDispatchBuffer;
        private FeralTic.DX11.EffectInstance shader;
        private DX11RawBuffer countbuffer;
        public int ControlPointPerSpline { get; set; }
        public int SplineCount { get; private set; }
        public int VertexCountPerSpline { get; set; }
        public bool UseRadius { get; private set; }
        public SplineOriginGenerator(RenderDevice device)
        {
            this.device = device;
            drawer = new DX11NullIndirectDrawer();
            // Starts the drawer with arguments of 0 and 0, before any GPU-generated arguments
            // exist.
            drawer.Update(device, 0, 0);

            geom = new DX11NullGeometry(device, drawer);
            geom.Topology = PrimitiveTopology.PatchListWith1ControlPoints;

            shader = ShaderManager.Instance.GetShaderInstance(device, "splines.GenerateIndirectBuffers");
            indirectDispatchBuffer = new DispatchIndirectBuffer(device);

            // A 16-byte raw buffer in counter write mode; it receives the structure count at
            // offset 0.
            countbuffer = DX11RawBuffer.CreateWriteable(device, 16, new RawBufferBindings() { WriteMode = eRawBufferWriteMode.Counter });
        }
        public DispatchIndirectBuffer IndirectDispatchBuffer
        {
            get { return indirectDispatchBuffer; }
        }
        public DX11RawBuffer CountBuffer
        {
            get { return countbuffer; }
        }

        public void UpdateIndirectBuffers(RenderContext context, DX11StructuredBuffer positionBuffer)
        {
            // Direct3D 11 CopyStructureCount copies the hidden counter of the view into byte
            // offset 0 of the count buffer. The passed buffer's unordered view must have been
            // created with an append or counter flag.
            context.Context.CopyStructureCount(countbuffer.Buffer, 0, positionBuffer.UnorderedView);

            // First pass: the shader reads the counter and VERTEXPERSPLINE and writes draw
            // arguments into the drawer's write buffer using a single thread group. CleanUpCS runs
            // before UpdateArgumentBuffer is called on the same drawer arguments.
            shader.SelectTechnique("GenerateDrawCall");
            shader.SetBySemantic("ROOTCOUNTERBUFFER", countbuffer.ShaderView);
            shader.SetBySemantic("VERTEXPERSPLINE", VertexCountPerSpline);
            shader.SetBySemantic("RWDRAWBUFFER", drawer.IndirectArgs.WriteBuffer.UnorderedView);
            shader.ApplyPass(context, 0);
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
            drawer.IndirectArgs.UpdateArgumentBuffer(context);

            // Second pass reads the same counter, so draw and dispatch arguments are derived from
            // one count. Here CONTROLPOINTSPERSPLINE feeds the dispatch arguments.
            shader.SelectTechnique("GenerateDispatchCall");
            shader.SetBySemantic("ROOTCOUNTERBUFFER", countbuffer.ShaderView);
            shader.SetBySemantic("CONTROLPOINTSPERSPLINE", ControlPointPerSpline);
            shader.SetBySemantic("RWDRAWBUFFER", indirectDispatchBuffer.WriteBuffer.UnorderedView);
            
            shader.ApplyPass(context, 0);
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
            indirectDispatchBuffer.UpdateArgumentBuffer(context);
        }
        /// <summary>
        /// No vertex count is assigned here, unlike the other generators, because the indirect
        /// arguments supply it.
        /// </summary>
        public DX11NullGeometry Geometry
        {
            get
            {
                return geom;
            }
        }
        public bool UsePrevious
        {
            get
            {
                return false;
            }
        }
        public DX11StructuredBuffer PositionBuffer { get; private set; }
        public DX11StructuredBuffer PreviousPositionBuffer
        {
            get
            {
                return PositionBuffer;
            }
        }
        public DX11StructuredBuffer RadiusBuffer { get; private set; }
        public bool FirstFrame { get; private set; }
        public void Mark()
        {
            FirstFrame = false;
        }
        /// <summary>
        /// Always frees and reallocates. With 16 control points and 100 splines, PositionBuffer
        /// holds 1600 Vector3s and, when useradius is true, RadiusBuffer holds 1600 floats.
        /// </summary>
        public void SetResolution(int cpperspline, int splinecount, bool useradius)
        {
            DisposeBuffers();
            PositionBuffer = DX11StructuredBuffer.CreateWriteable<Vector3>(device, cpperspline * splinecount);
            if (useradius)
            {
                RadiusBuffer = DX11StructuredBuffer.CreateWriteable<float>(device, cpperspline * splinecount);
            }
            ControlPointPerSpline = cpperspline;
            SplineCount = splinecount;
            UseRadius = useradius;
            FirstFrame = true;
        }
        public void Dispose()
        {
            // Releases the size-dependent buffers and the objects created in the constructor:
            // shader instance, drawer, dispatch buffer and count buffer.
            DisposeBuffers();
            shader.Dispose();
            drawer.Dispose();
            indirectDispatchBuffer.Dispose();
            countbuffer.Dispose();
        }
        private void DisposeBuffers()
        {
            if (PositionBuffer != null)
            {
                PositionBuffer.Dispose();
            }
            if (RadiusBuffer != null)
            {
                RadiusBuffer.Dispose();
            }
        }
    }

    /// <summary>
    /// Defaults to 1 spline with 16 control points.
    /// </summary>
    public class SplineProperties
    {
        private int splineCount;
        private int controlPointCount;
        public SplineProperties()
        {
            splineCount = 1;
            controlPointCount = 16;
        }
        public int SplineCount
        {
            get { return splineCount; }
            set
            {
                // Assigning the current value raises no event.
                if (splineCount != value)
                {
                    splineCount = value;
                    RaisePropertyChanged();
                }
            }
        }
        public int ControlPointCount
        {
            get { return controlPointCount;  }
            set
            {
                if (controlPointCount != value)
                {
                    controlPointCount = value;
                    RaisePropertyChanged();
                }
            }
        }
        public event EventHandler PropertyChanged;
        private void RaisePropertyChanged()
        {
            // The check skips raising when there are no subscribers.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new EventArgs());
            }
        }
    }
}
