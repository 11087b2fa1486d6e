namespace SeldaVik.Graphics.Direct3D11 {

	using SharpDX.Direct3D11;

	using GraphicsBase = SeldaVik.Core.Graphics;

	/// <summary>
	/// A convenient class for building <seealso cref="ResourceBindingTable"/>. The class provides
	/// functions for defining a set of shader stage outputs (Shader Resources Views, Write Views,
	/// buffers and samplers) and create a representative Resource Table. Use one builder object for defining
	/// multiple table variants with little effort. For binding samplers the class also provides
	/// functions for static samplers, which have a pre-defined state. Using static samplers will
	/// result in more efficient driver (performance) and more optimized code (using static samplers
	/// instead of referencing them through a value buffer).
	/// </summary>
	public sealed class ResourceBindingTableBuilder {

		/// <summary>
		/// One entry describes a contiguous run of count slots starting at slot, visible to the
		/// stages in flags.
		/// </summary>
		private struct BindingDesc {

			public int slot;
			public int count;
			public ResourceBindingStageFlags flags;
		}

		/// <summary>
		/// Records a pre-set pointer for one element of an entry: tableIndex is the entry's
		/// position in its list, resourceIndex the element within that entry's run.
		/// </summary>
		private struct StaticBindingDesc {

			public int tableIndex;
			public int resourceIndex;
			public System.IntPtr dataPointer;
		}

		/// <summary>
		/// List order is the table index passed to the ResourceBindingTable Init calls, so entries
		/// keep the index they were added with.
		/// </summary>
		private System.Collections.Generic.List<BindingDesc> shaderResources = new System.Collections.Generic.List<BindingDesc>();
		private System.Collections.Generic.List<BindingDesc> constantBuffers = new System.Collections.Generic.List<BindingDesc>();
		private System.Collections.Generic.List<BindingDesc> samplers = new System.Collections.Generic.List<BindingDesc>();
		private System.Collections.Generic.List<BindingDesc> uav = new System.Collections.Generic.List<BindingDesc>();

		private System.Collections.Generic.List<StaticBindingDesc> staticSamplers = new System.Collections.Generic.List<StaticBindingDesc>();
		private System.Collections.Generic.List<StaticBindingDesc> staticConstantBuffers = new System.Collections.Generic.List<StaticBindingDesc>();

		public int ConstantBufferCount { get { return constantBuffers.Count; } }

		public int ShaderResourceCount { get { return shaderResources.Count; } }

		public int SamplerCount { get { return samplers.Count; } }

		/// <summary>
		/// Adds a series of Shader Resource Views (Read Views) that can be attached to shader stages defined by
		/// the flags field.
		/// </summary>
		/// <param name="slot">A slot that the Read Views will be attached to</param>
		/// <param name="count">Resource Count (or Same as Slot Count)</param>
		/// <param name="flags">Descriptions of which stages that the Read Views can be attached to</param>
		public ResourceBindingTableBuilder AddShaderResourcesEntry(int slot, int count, ResourceBindingStageFlags flags) {
			shaderResources.Add(new BindingDesc {
				count = count,
				flags = flags,
				slot = slot,
			});
			return this;
		}

		/// <summary>
		/// Adds a series of Constant Buffers that can be attached to shader stages defined by the flags field.
		/// </summary>
		/// <param name="slot">A slot that the Constant Buffers will be attached to</param>
		/// <param name="count">Resource Count (or Same as Slot Count)</param>
		/// <param name="flags">Descriptions of which stages that the Constant Buffers can be attached to</param>
		public ResourceBindingTableBuilder AddConstantBufferEntry(int slot, int count, ResourceBindingStageFlags flags) {
			constantBuffers.Add(new BindingDesc {
				count = count,
				flags = flags,
				slot = slot,
			});
			return this;
		}

		/// <summary>
		/// Adds a series of Samplers that can be attached to shader stages defined by the flags field.
		/// </summary>
		/// <param name="slot">A slot that the Samplers  will be attached to</param>
		/// <param name="count">Resource Count (or Same as Slot Count)</param>
		/// <param name="flags">Descriptions of which stages that the Samplers can be attached to</param>
		public ResourceBindingTableBuilder AddSamplerEntry(int slot, int count, ResourceBindingStageFlags flags) {
			samplers.Add(new BindingDesc {
				count = count,
				flags = flags,
				slot = slot,
			});
			return this;
		}

		/// <summary>
		/// Adds a Sampler entry that does not need to be updated at runtime since it uses a pre-defined state.
		/// The table will still be able to attach the Sampler to shader stages corresponding to the flags argument.
		/// </summary>
		/// <param name="samplerState">Native pointer to sampler state</param>
		/// <param name="slot">A slot that the Samplers  will be attached to</param>
		/// <param name="flags">Descriptions of which stages that the Samplers can be attached to</param>
		public ResourceBindingTableBuilder AddStaticSamplerEntry(System.IntPtr samplerState, int slot, ResourceBindingStageFlags flags) {
			// The entry's index is taken before Add, so it equals the position the new entry lands
			// at; the static record must point at that same position.
			int tableIdx = samplers.Count;
			samplers.Add(new BindingDesc {
				count = 1,
				flags = flags,
				slot = slot,
			});
			staticSamplers.Add(new StaticBindingDesc {
				tableIndex = tableIdx,
				dataPointer = samplerState,
				resourceIndex = 0,
			});
			return this;
		}

		/// <summary>
		/// Adds a Constant Buffer entry that does not need to be updated at runtime since it uses a pre-defined buffer.
		/// The table will still be able to attach the Buffer to shader stages corresponding to the flags argument.
		/// </summary>
		/// <param name="constantBuffer">Native pointer to a constant buffer</param>
		/// <param name="slot">A slot that the Buffer  will be attached to</param>
		/// <param name="flags">Descriptions of which stages that the Buffer can be attached to</param>
		public ResourceBindingTableBuilder AddStaticConstantBufferEntry(System.IntPtr constantBuffer, int slot, ResourceBindingStageFlags flags) {
			// Same index rule as for static samplers: the count before Add is the new entry's
			// index.
			int tableIdx = constantBuffers.Count;
			constantBuffers.Add(new BindingDesc {
				count = 1,
				flags = flags,
				slot = slot,
			});
			staticConstantBuffers.Add(new StaticBindingDesc {
				tableIndex = tableIdx,
				dataPointer = constantBuffer,
				resourceIndex = 0,
			});
			return this;
		}

		/// <summary>
		/// Adds a series of Sampler States that does not need to be updated at runtime since it uses a pre-defined state.
		/// The table will still be able to attach the samplers to shader stages corresponding to the flags argument.
		/// </summary>
		/// <param name="samplerStates">An array of pointers samplers</param>
		/// <param name="slot">The start slot that the Samplers  will be attached to</param>
		/// <param name="flags">Descriptions of which stages that the Samplers can be attached to</param>
		public ResourceBindingTableBuilder AddStaticSamplerEntries(System.IntPtr[] samplerStates, int slot, ResourceBindingStageFlags flags) {
			// All states share one entry; each gets its own resourceIndex, so an array of 3 at
			// slot 4 fills slots 4, 5 and 6. An empty array adds an entry with count 0 and no
			// static records.
			int tableIdx = samplers.Count;
			samplers.Add(new BindingDesc {
				count = samplerStates.Length,
				flags = flags,
				slot = slot,
			});

			for(int i = 0; i < samplerStates.Length; i++) {
				staticSamplers.Add(new StaticBindingDesc {
					tableIndex = tableIdx,
					dataPointer = samplerStates[i],
					resourceIndex = i,
				});
			}
			return this;
		}


		/// <summary>
		/// Adds a series of Write Views (Unordered Access Views) that can be attached
		/// to the Compute Shader stage.
		/// </summary>
		/// <param name="slot">A slot that the Write Views will be attached to</param>
		/// <param name="count">Resource Count (or Same as Slot Count)</param>
		public ResourceBindingTableBuilder AddComputeWriteEntry(int slot, int count) {
			// Write views are only ever flagged for the compute stage here.
			uav.Add(new BindingDesc {
				count = count,
				flags = ResourceBindingStageFlags.Compute,
				slot = slot,
			});
			return this;
		}

		/// <summary>
		/// Creates a resource binding table (with both resource definitions and state representations) from the
		/// information collected by the builder object.
		/// </summary>
		public ResourceBindingTable Build() {

			// Every table entry is initialised before any static pointer is set, so SetSampler and
			// SetConstantBuffer always find their entry already sized.
			ResourceBindingTable rst = new ResourceBindingTable(
				shaderResources.Count,
				constantBuffers.Count,
				samplers.Count,
				uav.Count
			);

			for(int i = 0; i < shaderResources.Count; i++) {
				rst.InitShaderView(i, shaderResources[i].slot, shaderResources[i].count, shaderResources[i].flags);
			}

			for (int i = 0; i < constantBuffers.Count; i++) {
				rst.InitConstantBuffer(i, constantBuffers[i].slot, constantBuffers[i].count, constantBuffers[i].flags);
			}

			for (int i = 0; i < samplers.Count; i++) {
				rst.InitSampler(i, samplers[i].slot, samplers[i].count, samplers[i].flags);
			}

			for (int i = 0; i < uav.Count; i++) {
				rst.InitWriteView(i, uav[i].slot, uav[i].count);
			}

			// Static pointers are written into the table at build time; the builder keeps them, so
			// each Build call repeats the same writes.
			for(int i = 0; i < staticSamplers.Count; i++) {
				StaticBindingDesc desc = staticSamplers[i];
				rst.SetSampler(desc.tableIndex, desc.resourceIndex, desc.dataPointer);
			}

			for (int i = 0; i < staticConstantBuffers.Count; i++) {
				StaticBindingDesc desc = staticConstantBuffers[i];
				rst.SetConstantBuffer(desc.tableIndex, desc.resourceIndex, desc.dataPointer);
			}

			return rst;
		}
	}

	/// <summary>
	/// Provides types for extension methods for the Resource Binding details
	/// </summary>
	public static class ResourceBindingTableBuilderExtensionMethods {

		public static ResourceBindingTableBuilder AddStaticSampler(this ResourceBindingTableBuilder builder, SamplerState samplerState, int slot, ResourceBindingStageFlags flags) {
			// A null sampler state passes IntPtr.Zero as the pointer instead of throwing.
			System.IntPtr ptr = samplerState != null ? samplerState.NativePointer : System.IntPtr.Zero;
			return builder.AddStaticSamplerEntry(ptr, slot, flags);
		}

		public static ResourceBindingTableBuilder AddStaticSamplerPreset(this ResourceBindingTableBuilder builder, Direct3D11GraphicsDevice graphicsDevice, GraphicsBase.SamplerStatePreset samplerStatePreset, int slot, ResourceBindingStageFlags flags) {
			// The preset state comes from the device's shared sampler states.
			System.IntPtr ptr = graphicsDevice.RenderStates.Sampler.GetState(samplerStatePreset).NativePointer;
			return builder.AddStaticSamplerEntry(ptr, slot, flags);
		}
	}
}
