/*
 * Builds a triangle mesh on the GPU from a 3D density texture in five compute passes and exposes
 * it as a Geometry whose vertex and index counts stay in a GPU counter buffer. SetSize allocates
 * the per-voxel buffers and builds the Geometry. SetTarget picks the texture and threshold, and
 * Apply runs the passes. The counter and constant buffers live as long as the object, while the
 * rest are rebuilt on each size change. SetSize and SetTarget must both run before Apply, which
 * binds what they set.
 */
using SharpDX;
using SharpDX.DXGI;
using System;
using SeldaVik.Core.Graphics;
using System.Runtime.InteropServices;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using SeldaVik.Core;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	public class MarchingCubes:IDisposable
	{
		/// <summary>
		/// Field order must match the shader's constant buffer: the Vector3 and the float fill the
		/// first 16 bytes, and VolumeSize starts at byte 16.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct cbData
		{
			public Vector3 inverseDimensions;
			public float DesnityTarget;
			public Int3 VolumeSize;
		}


		/// <summary>
		/// Byte offsets into counterBuffer: the vertex count is at 0, the index count at 4, and the
		/// normals pass's indirect dispatch arguments at 24, which leaves 20 bytes (five uints)
		/// after DrawLocation.
		/// </summary>
		const int VertexCountLocation = 0; // offset
		const int DrawLocation = 4; // offset
		const int DispatchLocation = 24; // offset

		Direct3D11GraphicsDevice graphicsDevice;
		MarchingCubesShaders shaders;

		DynamicConstantBuffer dataBuffer;
		ReadWriteStructuredBuffer vertexLookup;

		WriteableRawBuffer counterBuffer;
		RawBufferReadView counterReadView;
		RawBufferWriteView counterWriteView;

		WriteableRawBuffer positionBuffer;
		RawBufferReadView positionReadView;
		RawBufferWriteView positionWriteView;

		WriteableRawBuffer normalsBuffer;
		RawBufferReadView normalsReadView;
		RawBufferWriteView normalsWriteView;

		WriteableRawBuffer indexBuffer;
		RawBufferReadView indexReadView;
		RawBufferWriteView indexWriteView;

		Geometry result;
		public Geometry Geometry => result;

		cbData data;
		Texture3dReadView inputTexture;

		/// <summary>
		/// Thread-group extent passed with VolumeSize to both per-voxel dispatches in Apply.
		/// </summary>
		readonly Int3 groupSize= new Int3(8);

		public MarchingCubes(Direct3D11GraphicsDevice graphicsDevice, MarchingCubesShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;

			dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

			var counterBinding = new RawBufferBinding(
				RawBufferReadFlags.ShaderView | RawBufferReadFlags.IndirectArgument,
				RawBufferWriteMode.UnorderedView);
			counterBuffer = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(512, counterBinding, null);
			counterReadView = counterBuffer.AcquireReadView();
			counterWriteView = counterBuffer.AcquireWriteView();
		}


		public void SetSize(Int3 size)
		{
			// VolumeSize starts as zero, so a zero size on a new instance allocates nothing and
			// Geometry stays null.
			if (size != data.VolumeSize)
			{
				ReleaseResource();

				int volumeSize = size.X * size.Y * size.Z;
				// Twelve bytes per voxel, one float3 for positions and normals, and the index
				// buffer gets the same byte count. A 64x64x64 volume gives 262144 voxels, 3145728
				// bytes per buffer and 786432 lookup entries, three per voxel.
				int bufferSize = volumeSize * 12;

				// Bind flag
				var vertexBinding = new RawBufferBinding(
					RawBufferReadFlags.ShaderView,
					RawBufferWriteMode.UnorderedView);
				var indexBinding = new RawBufferBinding(
					RawBufferReadFlags.ShaderView | RawBufferReadFlags.IndexBuffer,
					RawBufferWriteMode.UnorderedView);

				positionBuffer = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(bufferSize, vertexBinding, null);
				normalsBuffer = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(bufferSize, vertexBinding, null);
				indexBuffer = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(bufferSize, indexBinding, null);

				positionReadView = positionBuffer.AcquireReadView();
				positionWriteView = positionBuffer.AcquireWriteView();
				normalsReadView = normalsBuffer.AcquireReadView();
				normalsWriteView = normalsBuffer.AcquireWriteView();
				indexReadView = indexBuffer.AcquireReadView();
				indexWriteView = indexBuffer.AcquireWriteView();

				// for vertex lookup table buffer.
				using (var buffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer<uint>(volumeSize*3))
					vertexLookup = new ReadWriteStructuredBuffer(buffer.AcquireReadView(), buffer.AcquireWriteView(StructuredBufferWriteViewOption.Default));

				data.VolumeSize = size;
				data.inverseDimensions = new Vector3(1f / size.X, 1f / size.Y, 1f / size.Z);

				{
					// index buffer read view
					var layout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3);
					var bindingId = graphicsDevice.GeometryBindingCache.GetBindingId(layout);
					// Counts are read from counterBuffer on the GPU, so a draw uses whatever the
					// last Apply wrote there, and positions and normals share the count at offset
					// 0.
					var idxBufferRV = new IndexBufferReadView()
					{
						Buffer= indexBuffer,
						FirstIndexLocation = 0,
						IndicesView = new IndexCounterView()
						{
							DispatchBuffer =counterBuffer,
							IsInGpuBuffer =true,
							IndexCountLocation =DrawLocation,
						},
						LargeIndexFormat = true,
						ShaderReadView = indexReadView,
					};

					// vertex buffer read view
					var posBufferRV = new VertexBufferReadView()
					{
						Buffer=positionBuffer,
						FirstVertexLocation= 0,
						ShaderReadView=positionReadView,
						VertexCountView= new VertexCounterView()
						{
							IsInGpuBuffer=true,
							VertexCountLocation= VertexCountLocation,
							DispatchBuffer= counterBuffer,
						},
						VertexSize =12,
					};
					var normalsBufferRV = new VertexBufferReadView()
					{
						Buffer = normalsBuffer,
						FirstVertexLocation = 0,
						ShaderReadView = normalsReadView,
						VertexCountView = new VertexCounterView()
						{
							IsInGpuBuffer = true,
							VertexCountLocation = VertexCountLocation,
							DispatchBuffer = counterBuffer,
						},
						VertexSize = 12,
					};

					// geometry
					result = new Geometry(PrimitiveTopology.TriangleList, layout,
						bindingId, idxBufferRV, null, posBufferRV,normalsBufferRV);
				}
			}
		}

		public void SetTarget(Texture3dReadView densityTexture, float densityTarget)
		{
			inputTexture = densityTexture;
			data.DesnityTarget = densityTarget;
		}

		public void Apply(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.ResourceBindings.AttachSampler(
				graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
				0, ResourceBindingStageFlags.Compute);

			// Constants are uploaded here, so changes made by SetSize or SetTarget reach the
			// shaders only on the next Apply.
			graphicsContext.WriteConstantBuffer(dataBuffer, ref data);
			graphicsContext.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachTextureReadView(inputTexture, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(counterWriteView, 1);


			// Clear Counter
			graphicsContext.SetComputeState(shaders.ClearCounter());
			graphicsContext.DispatchX(1);

			// Generate vertices
			graphicsContext.SetComputeState(shaders.GenerateVertices());
			graphicsContext.SetComputeState(shaders.GenerateVertices());
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(positionWriteView, 0);
			// The lookup is written through UAV slot 2, then detached so the index pass can read
			// it at slot 2, since Direct3D 11 does not keep one resource bound for writing and
			// reading at once.
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(vertexLookup.WriteView, 2,0);
			graphicsContext.DispatchXYZ(data.VolumeSize, groupSize);
			graphicsContext.ResourceBindings.DetachWriteViewCompute(2);

			// Generate indices
			graphicsContext.SetComputeState(shaders.GenerateIndices());
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(indexWriteView, 0);
			graphicsContext.ResourceBindings.AttachBufferReadView(vertexLookup.ReadView, 2, ResourceBindingStageFlags.Compute);
			graphicsContext.DispatchXYZ(data.VolumeSize, groupSize);

			// Generate Dispatch buffer
			graphicsContext.SetComputeState(shaders.BuildDispatch());
			// Must run before the DispatchIndirect below, which takes its group counts from
			// counterBuffer at DispatchLocation.
			graphicsContext.DispatchX(1);

			// compute normals
			graphicsContext.SetComputeState(shaders.GenerateNormals());
			// The counter moves from write slot 1 to read slot 1, and positions replace the lookup
			// at read slot 2, so normals are computed from the positions and counts just produced.
			graphicsContext.ResourceBindings.DetachWriteViewCompute(1);
			graphicsContext.ResourceBindings.AttachBufferReadView(counterReadView, 1, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferReadView(positionReadView, 2, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(normalsWriteView, 0);
			graphicsContext.DispatchIndirect(counterBuffer, DispatchLocation);


			// unbind
			graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
			graphicsContext.ResourceBindings.DetachWriteViewCompute(1);
			graphicsContext.ResourceBindings.DetachWriteViewCompute(2);
			// counter read view is passed to bound to vertext buffer.
			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Compute);
		}


		/// <summary>
		/// Releases only the size-dependent resources; the counter and constant buffers stay until
		/// Dispose.
		/// </summary>
		void ReleaseResource()
		{
			Utilities.SafeDispose(ref vertexLookup);
			Utilities.SafeDispose(ref positionBuffer);
			Utilities.SafeDispose(ref positionReadView);
			Utilities.SafeDispose(ref positionWriteView);

			Utilities.SafeDispose(ref normalsReadView);
			Utilities.SafeDispose(ref normalsBuffer);
			Utilities.SafeDispose(ref normalsWriteView);

			Utilities.SafeDispose(ref indexBuffer);
			Utilities.SafeDispose(ref indexReadView);
			Utilities.SafeDispose(ref indexWriteView);
		}

		public void Dispose()
		{
			ReleaseResource();
			Utilities.SafeDispose(ref dataBuffer);
			Utilities.SafeDispose(ref counterBuffer);
			Utilities.SafeDispose(ref counterReadView);
			Utilities.SafeDispose(ref counterWriteView);
		}
	}
}
