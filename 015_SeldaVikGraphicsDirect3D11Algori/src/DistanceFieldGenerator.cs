/*
 * Computes a distance value for every voxel of a 3D R32_Float volume from an indexed triangle mesh
 * on the GPU, with an optional R16_UInt volume for object ids. The constructor creates the volumes
 * and their views, fills the distance volume with 10024, and derives the face count from the index
 * count. Callers then Attach, call Step one or more times, and Detach. Each Step uploads a face
 * range and dispatches over the whole volume. currentFaceIndex carries progress between Steps, so
 * a large mesh can be split into batches until CurrentFaceIndex equals the face count.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Simple compute distance field generator
	/// </summary>
	public class DistanceFieldGenerator : IDisposable
	{
		/// <summary>
		/// Group edge length passed to DispatchXYZ on all three axes.
		/// </summary>
		const int Group_Size = 8;

		private Direct3D11GraphicsDevice graphicsDevice;
		private DistanceFieldGeneratorShaders shaders;

		/// <summary>
		/// Must be indexed triangle list
		/// </summary>
		public Geometry geometry;


		private Int3 volumeSize;

		/// <summary>
		/// Vertex attributes found in the geometry by semantic name, bound at compute slots 1 and 2
		/// next to the index buffer at slot 0.
		/// </summary>
		private RawBufferReadView positionBuffer;
		private RawBufferReadView normalBuffer;

		/// <summary>
		/// First face not yet processed. Only Step moves it and nothing resets it, so one generator
		/// instance covers the mesh once.
		/// </summary>
		private int currentFaceIndex;
		/// <summary>
		/// Index count divided by three with integer division, e.g. 300 indices give 100 faces and
		/// 301 also give 100.
		/// </summary>
		private int geometryFaceCount;

		private Texture3dReadView distanceFieldView;
		/// <summary>
		/// Null unless exportObjectId was set.
		/// </summary>
		private Texture3dReadView idView;

		/// <summary>
		/// Unordered views over the same volumes as the read views. The shaders write through
		/// these, while callers read through DistanceFieldView and IdFieldView.
		/// </summary>
		private Texture3dUnorderedView distanceWriteView;
		private Texture3dUnorderedView idWriteView;

		public float Bias;

		private DynamicConstantBuffer constantBuffer;
		[StructLayout(LayoutKind.Sequential)]
		private struct cbuffer
		{
			public Matrix SDFTransform;
			/// <summary>
			/// Reciprocal of each volume dimension, e.g. a size of 64 gives 0.015625.
			/// </summary>
			public Vector3 InvSdfSize;
			public int FaceStart;
			public int FaceEnd;
			public float bias;
			public int flatNormals;
			public int flipNormals;
		}
		private cbuffer cb;


		public Texture3dReadView DistanceFieldView => distanceFieldView;
		public Texture3dReadView IdFieldView => idView;

		public int CurrentFaceIndex => currentFaceIndex;

		public readonly bool exportObjectId;


		public DistanceFieldGenerator(Direct3D11GraphicsDevice graphicsDevice, DistanceFieldGeneratorShaders shaders, Geometry geometry, Int3 volumeSize, bool exportObjectId)
		{
			this.exportObjectId = exportObjectId;
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			this.geometry = geometry;
			this.volumeSize = volumeSize;
			this.geometryFaceCount = geometry.ReadIndexCountDebug(graphicsDevice.GraphicsContext) / 3;

			// Only the acquired views are kept; the volume wrapper itself is disposed when the
			// using block ends.
			using (var volume = graphicsDevice.ResourceFactory.CreateWriteableVolume(volumeSize, Format.R32_Float))
			{
				distanceFieldView = volume.AcquireReadView();
				distanceWriteView = volume.AcquireUnorderedView();
			}

			// Elsewhere, a null idWriteView is what selects the position-only shader and skips
			// write slot 3.
			if (exportObjectId)
			{
				using (var volume = graphicsDevice.ResourceFactory.CreateWriteableVolume(volumeSize, Format.R16_UInt))
				{
					idView = volume.AcquireReadView();
					idWriteView = volume.AcquireUnorderedView();
				}
			}


			// Runs once before any Step, so every Step writes into the same volume and nothing
			// here clears it between batches.
			this.graphicsDevice.GraphicsContext.ClearWriteView(distanceWriteView, 10024f);

			constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

			cb.InvSdfSize = new Vector3(1f / volumeSize.X, 1f / volumeSize.Y, 1f / volumeSize.Z);
			cb.FaceStart = 0;

			this.geometry.TryGetReadView("POSITION", out positionBuffer);
			this.geometry.TryGetReadView("NORMAL", out normalBuffer);
		}


		/// <summary>
		/// Must run before Step, since Step only uploads constants and dispatches. The shader
		/// chosen here depends on whether the id volume exists.
		/// </summary>
		public void Attach(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.ResourceBindings.AttachBufferReadView(geometry.IndexBufferView.Value.ShaderReadView, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer, 1, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferReadView(normalBuffer, 2, ResourceBindingStageFlags.Compute);

			graphicsContext.ResourceBindings.AttachComputeTextureWriteView(distanceWriteView, 0);
			if (idWriteView != null)
			{
				graphicsContext.ResourceBindings.AttachComputeTextureWriteView(idWriteView, 3);
				graphicsContext.SetComputeState(shaders.ShaderPositionId());
			}
			else
			{
				graphicsContext.SetComputeState(shaders.ShaderPosition());
			}

			graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
		}


		/// <summary>
		/// Call between Attach and Detach. The range is clamped to the face count, e.g. with 100
		/// faces, starting at 90 with 20 gives an end of 100.
		/// </summary>
		public void Step(Direct3D11GraphicsContext graphicsContext, Matrix customMatrix, int faceCount, bool flatNormals, bool flipNormals)
		{
			// Transposed before upload, as DistanceFieldGeneratorGS also does with its matrix.
			cb.SDFTransform = Matrix.Transpose(customMatrix);
			cb.FaceStart = currentFaceIndex;
			cb.FaceEnd = currentFaceIndex + faceCount;
			cb.bias = Bias;
			cb.flatNormals = flatNormals ? 1 : 0;
			cb.flipNormals = flipNormals ? 1 : 0;
			// Once the mesh is done, currentFaceIndex equals geometryFaceCount, so later Steps get
			// an empty range with FaceStart equal to FaceEnd, yet they still dispatch.
			if (cb.FaceEnd >= geometryFaceCount)
			{
				cb.FaceEnd = geometryFaceCount;
			}

			graphicsContext.WriteConstantBuffer(constantBuffer, ref cb);
			// The whole volume is dispatched on each Step; only the face range in the constant
			// buffer differs between calls.
			graphicsContext.DispatchXYZ(volumeSize, new Int3(Group_Size, Group_Size, Group_Size));

			// Stored after clamping, so CurrentFaceIndex never exceeds the face count.
			currentFaceIndex = cb.FaceEnd;
		}


		public void Detach(Direct3D11GraphicsContext graphicsContext, bool doFlush)
		{
			// Unbinds read slots 0 to 2 and the write slots Attach used; the constant buffer stays
			// bound.
			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
			if (idWriteView != null)
			{
				graphicsContext.ResourceBindings.DetachWriteViewCompute(3);
			}

			if (doFlush)
			{
				graphicsContext.FlushCommandList();
			}
		}


		/// <summary>
		/// The geometry and shaders passed to the constructor are not disposed here; they stay with
		/// the caller.
		/// </summary>
		public void Dispose()
		{
			SafeDispose(ref distanceFieldView);

			SafeDispose(ref distanceWriteView);

			SafeDispose(ref idView);
			SafeDispose(ref idWriteView);

			SafeDispose(ref constantBuffer);
		}
	}
}
