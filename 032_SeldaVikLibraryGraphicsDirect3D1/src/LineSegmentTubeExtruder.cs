/*
 * Supplies the geometry shader that expands line segments into tubes, together with the radius
 * that shader reads from a constant buffer. GetShader picks a shader variant from the source's
 * output topology and flags. Attach uploads the radius and binds it to the geometry stage. This
 * stores the radius and returns the instance as the extruder.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class LineSegmentTubeExtruder : IDisposable, ISegmentExtruder
    {
        Direct3D11GraphicsDevice graphicsDevice;
        LineSegmentTubeExtrudeShaders shaders;
        /// <summary>
        /// A one-float buffer holding the tube radius.
        /// </summary>
        DynamicConstantBuffer cbuffer;

        float radius;

        public LineSegmentTubeExtruder(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<LineSegmentTubeExtrudeShaders>(SchaderCollectionStorage.PreferIsolated);
            this.cbuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
        }

        [Metadata("flt.library.graphics.direct3d11.linesegment.extruders.tube", "TubeExtruder", "Direct3D11", SubCategory = "LineSegment", Author = "jdoe", Help = "")]
        [Operator(false)]
        public ISegmentExtruder This(float radius = 0.1f)
        {
            this.radius = radius;
            return this;
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            this.cbuffer.Dispose();
        }

        public GeometryShaderResource GetShader(ref LineSegmentRendererOptions rendererOptions, ref LineSegmentSourceOptions sourceOptions)
        {
            // Sources that output whole lines get the Line variant. Every other topology,
            // including the PointFromTo that this library's sources report, gets the from-to point
            // variant. The variant flags come from the source's radius and color support and from
            // the renderer's texture coordinate setting.
            if (sourceOptions.OutputTopology == LineSegmentSourceOutputTopology.Line)
                return this.shaders.GS_Line(sourceOptions.AllowRadius, sourceOptions.EnableColor, rendererOptions.GenerateTexCoord);
            else
                return this.shaders.GS_PointFromTo(sourceOptions.AllowRadius, sourceOptions.EnableColor, rendererOptions.GenerateTexCoord);
        }

        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            // The radius is written on every Attach, so a new value set through This takes effect
            // on the next draw.
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref this.radius);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Geometry);
        }
        public void Detach(Direct3D11GraphicsContext graphicsContext)
        {

        }
    }

}
