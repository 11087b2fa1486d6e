/*
 * Renders distance field slices through a geometry shader pipeline whose pixel shader comes from
 * the attached Generator. Draw uploads the slice count and the bounding box matrix, pushes a
 * no-culling state, and selects the pipeline state built for the generator's pixel shader. It then
 * lets the generator bind its own resources, draws three vertices per instance with one instance
 * per slice, and restores the earlier state.
 */
using SharpDX;
using System;
using System.Runtime.InteropServices;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{

	/// <summary>
	/// Simple geometry shader distance field generator
	/// </summary>
	public class DistanceFieldGeneratorGS : IDisposable
	{

		private Direct3D11GraphicsDevice graphicsDevice;
		private DistanceFieldGeneratorGSShaders shaders;
		private RenderState renderState;

		/// <summary>
		/// Draw does nothing while this is null.
		/// </summary>
		public IPixelDistanceFieldGenerator Generator;

		/// <summary>
		/// Write-only. The value is transposed on assignment and reaches the GPU on the next Draw.
		/// </summary>
		public Matrix BoundingBoxTransform
		{
			set => cb.BoundingBoxTransform = Matrix.Transpose(value);
		}

		private DynamicConstantBuffer constantBuffer;
		[StructLayout(LayoutKind.Sequential)]
		private struct cbuffer
		{
			public Matrix BoundingBoxTransform;
			public int SliceCount;
		}
		private cbuffer cb;


		public DistanceFieldGeneratorGS(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DistanceFieldGeneratorGSShaders>();
			this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
			this.renderState = this.graphicsDevice.RenderStates.Combined.GetState(Core.Graphics.RenderStatePreset.NoCulling);
		}


		public void Draw(Direct3D11GraphicsContext graphicsContext, int sliceCount)
		{
			if (Generator != null)
			{
				cb.SliceCount = sliceCount;
				graphicsContext.WriteConstantBuffer<cbuffer>(constantBuffer, ref cb);
				graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Geometry);

				graphicsContext.PushState(renderState);
				graphicsContext.SetPipelineState(shaders.GetPipelineState(Generator.PixelShader));

				Generator.Attach(graphicsContext);
				// No input layout is bound, so the vertices carry only system values such as
				// vertex and instance ids.
				graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
				graphicsContext.DrawPointsInstanced(3, sliceCount);

				graphicsContext.PopState();
			}
		}


		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
			SafeDispose(ref constantBuffer);
		}
	}
}
