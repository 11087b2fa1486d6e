/*
 * Turns shader reflection data into graph inputs and GPU bindings. The constructor walks each
 * constant buffer and resource the predicate accepts. It creates one device constant buffer per
 * accepted cbuffer, and for each supported variable or read-mode resource it creates a named data
 * sink on the container plus a property object tied to that sink. Apply then copies sink values
 * into the constant buffers, uploads and binds them, and binds each resource from its sink; Detach
 * unbinds the resource properties. Dispose releases the constant buffers created here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core.D3DCompiler.Reflection;


namespace SeldaVik.Graphics.Direct3D11.Effects
{
	/// <summary>
	/// Decides which reflected constant buffers and resources get inputs; returning false makes
	/// ShaderInputReflector skip the item entirely, creating neither a device buffer nor any sink
	/// for it.
	/// </summary>
	public interface IShaderReflectionPredicate
	{
		bool TestConstantBuffer(ShaderConstantBuffer constantBuffer);
		bool TestResource(ShaderResource resource);
	}

	public class ShaderInputReflector : IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;

		/// <summary>
		/// One device constant buffer per accepted cbuffer, in reflection order; these are the only
		/// objects Dispose releases.
		/// </summary>
		private List<UnmanagedDynamicConstantBuffer> constantBuffers = new List<UnmanagedDynamicConstantBuffer>();
		/// <summary>
		/// Writers that copy sink values into the buffers above; several entries can share one
		/// buffer when a cbuffer has several variables.
		/// </summary>
		private List<IConstantBufferProperty> properties = new List<IConstantBufferProperty>();
		private List<IShaderResourceProperty> shaderResources = new List<IShaderResourceProperty>();

		/// <summary>
		/// The three lists are filled only here, so the set of inputs is fixed once construction
		/// ends. Each sink is named after its shader variable or resource.
		/// </summary>
		public ShaderInputReflector(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, IShaderReflectionPredicate reflectionPredicate, ShaderReflectionResult reflectionResult, ResourceBindingStageFlags resourceBinding)
		{
			this.graphicsDevice = graphicsDevice;

			foreach (var cbuffer in reflectionResult.ConstantsBuffers)
			{
				if (reflectionPredicate.TestConstantBuffer(cbuffer))
				{
					// Sized from the reflected total size and given the reflected bind slot and
					// stage flags, which Apply relies on when it attaches the buffer to its
					// default slot.
					var constantBuffer = graphicsDevice.ResourceFactory.CreateUnmanagedConstantBuffer(cbuffer.TotalSize, cbuffer.BindSlot, resourceBinding);
					constantBuffers.Add(constantBuffer);

					// Each variable kind gets a sink of the matching managed type, started at the
					// reflected default value; kinds not tested below get no sink and no property,
					// so nothing here ever writes their bytes.
					foreach (var variable in cbuffer.Variables)
					{
						if (variable.Kind == VariableKind.Bool)
						{
							var p = container.CreateDataSink<Boolean>(new PropertyMetadata(variable.Name), (Boolean)variable.DefaultValue);
							// The reflected location is passed on so the property knows where in
							// this buffer its value belongs.
							properties.Add(new ConstantBufferProperty<Boolean>(p, constantBuffer, variable.Location));
						}

						if (variable.Kind == VariableKind.Float)
						{
							var p = container.CreateDataSink<Single>(new PropertyMetadata(variable.Name), (Single)variable.DefaultValue);
							properties.Add(new ConstantBufferProperty<Single>(p, constantBuffer, variable.Location));
						}

						if (variable.Kind == VariableKind.Int)
						{
							var p = container.CreateDataSink<Int32>(new PropertyMetadata(variable.Name), (Int32)variable.DefaultValue);
							properties.Add(new ConstantBufferProperty<Int32>(p, constantBuffer, variable.Location));
						}

						if (variable.Kind == VariableKind.Matrix)
						{
							var p = container.CreateDataSink<Matrix>(new PropertyMetadata(variable.Name), (Matrix)variable.DefaultValue);
							properties.Add(new ConstantBufferProperty<Matrix>(p, constantBuffer, variable.Location));
						}

						if (variable.Kind == VariableKind.Vector2)
						{
							var p = container.CreateDataSink<Vector2>(new PropertyMetadata(variable.Name), (Vector2)variable.DefaultValue);
							properties.Add(new ConstantBufferProperty<Vector2>(p, constantBuffer, variable.Location));
						}

						if (variable.Kind == VariableKind.Vector3)
						{
							// Names containing "color" in any letter case become Color4 inputs
							// instead of Vector3; for example BaseColor with default (0.2, 0.4,
							// 0.6) starts as Color4(0.2, 0.4, 0.6, 1).
							if (variable.Name.ToLower().Contains("color"))
							{
								var vdef = (Vector3)variable.DefaultValue;
								var cdef = new Color4(vdef.X, vdef.Y, vdef.Z, 1);
								
								var p = container.CreateDataSink<Color4>(new PropertyMetadata(variable.Name), cdef);
								// The shader variable still holds three floats, so the converter
								// drops alpha before the write; the alpha of 1 set above only
								// appears on the input.
								properties.Add(new ConstantBufferPropertyWithConverter<Color4, Vector3>(p, c => c.ToVector3(), constantBuffer, variable.Location));
							}
							else
							{
								var p = container.CreateDataSink<Vector3>(new PropertyMetadata(variable.Name), (Vector3)variable.DefaultValue);
								properties.Add(new ConstantBufferProperty<Vector3>(p, constantBuffer, variable.Location));
							}
						}

						if (variable.Kind == VariableKind.Vector4)
						{
							// Same name rule for four-component values, but here all four
							// components, alpha included, go to the buffer with no converter.
							if (variable.Name.ToLower().Contains("color"))
							{
								var vdef = (Vector4)variable.DefaultValue;
								var cdef = new Color4(vdef.X, vdef.Y, vdef.Z, vdef.W);
								
								var p = container.CreateDataSink<Color4>(new PropertyMetadata(variable.Name), cdef);
								properties.Add(new ConstantBufferProperty<Color4>(p, constantBuffer, variable.Location));
							}
							else
							{
								var p = container.CreateDataSink<Vector4>(new PropertyMetadata(variable.Name), (Vector4)variable.DefaultValue);
								properties.Add(new ConstantBufferProperty<Vector4>(p, constantBuffer, variable.Location));
							}
						}
					}
				}
			}

			// Only accepted resources in Read mode get inputs; other modes, and kinds not listed
			// below, are skipped. Each binding uses the reflected bind point as its slot and the
			// same stage flags as the constant buffers.
			foreach (var shaderResource in reflectionResult.ShaderResources)
			{
				if (reflectionPredicate.TestResource(shaderResource))
				{
					if (shaderResource.Mode == ShaderResourceMode.Read)
					{
						if(shaderResource.Kind == ShaderResourceKind.ByteAddressBuffer)
						{
							var input = container.CreateDataSink<RawBufferReadView>(new PropertyMetadata(shaderResource.Name));
							shaderResources.Add(new RawBufferReadViewResourceProperty(input, shaderResource.BindPoint,resourceBinding));
						}
						
						if (shaderResource.Kind == ShaderResourceKind.StructuredBuffer)
						{
							var input = container.CreateDataSink<StructuredBufferReadView>(new PropertyMetadata(shaderResource.Name));
							shaderResources.Add(new StructuredBufferReadViewResourceProperty(input, shaderResource.BindPoint, resourceBinding));
						}

						if (shaderResource.Kind == ShaderResourceKind.Texture1D)
						{
							var input = container.CreateDataSink<Texture1dReadView>(new PropertyMetadata(shaderResource.Name));
							shaderResources.Add(new Texture1dReadViewResourceProperty(input, shaderResource.BindPoint,  resourceBinding));
						}

						if (shaderResource.Kind == ShaderResourceKind.Texture2D)
						{
							var input = container.CreateDataSink<Texture2dReadView>(new PropertyMetadata(shaderResource.Name));
							shaderResources.Add(new Texture2dReadViewResourceProperty(input, shaderResource.BindPoint, resourceBinding));
						}

						if (shaderResource.Kind == ShaderResourceKind.Texture3D)
						{
							var input = container.CreateDataSink<Texture3dReadView>(new PropertyMetadata(shaderResource.Name));
							shaderResources.Add(new Texture3dReadViewResourceProperty(input, shaderResource.BindPoint, resourceBinding));
						}

						if (shaderResource.Kind == ShaderResourceKind.Sampler)
						{
							var input = container.CreateDataSink<SharpDX.Direct3D11.SamplerState>(new PropertyMetadata(shaderResource.Name));
							shaderResources.Add(new SamplerResourceProperty(input, shaderResource.BindPoint, resourceBinding));
						}
					}
				}
			}
		}

		/// <summary>
		/// Every property writes before any buffer is flushed, so each upload carries all values
		/// written in this call; resources are bound last, each reading its sink's current value at
		/// that moment.
		/// </summary>
		public void Apply(Direct3D11GraphicsContext graphicsContext)
		{
			for (var i = 0; i < properties.Count; i++)
			{
				properties[i].WritePart();
			}

			for (var i = 0; i < constantBuffers.Count; i++)
			{
				constantBuffers[i].Flush(graphicsContext);
				constantBuffers[i].AttachToDefaultSlot(graphicsContext);
			}

			for (var i = 0; i < shaderResources.Count; i++)
			{
				shaderResources[i].Attach(graphicsContext);
			}
		}

		/// <summary>
		/// Only resource properties are detached; the constant buffers bound by Apply stay bound.
		/// </summary>
		public void Detach(Direct3D11GraphicsContext graphicsContext)
		{
			for (var i = 0; i < shaderResources.Count; i++)
			{
				shaderResources[i].Detach(graphicsContext);
			}
		}

		/// <summary>
		/// Releases only the constant buffers; the sinks were created on the container and are not
		/// disposed here. Call after the last Apply.
		/// </summary>
		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDisposeAll(constantBuffers.ToArray());
		}

	}


	/// <summary>
	/// Binds whatever raw buffer view the sink holds at the time of Attach to a fixed slot for the
	/// given stages; Detach clears that same slot and stages. The buffer and texture classes below
	/// repeat this pattern, differing only in view type and attach call.
	/// </summary>
	public class RawBufferReadViewResourceProperty : IShaderResourceProperty
	{
		private readonly IDataSink<RawBufferReadView> input;
		private readonly int slot;
		private ResourceBindingStageFlags binding;

		public RawBufferReadViewResourceProperty(IDataSink<RawBufferReadView> input, int slot, ResourceBindingStageFlags binding)
		{
			this.input = input;
			this.slot = slot;
			this.binding = binding;
		}

		public void Attach(Direct3D11GraphicsContext context)
		{
			context.ResourceBindings.AttachBufferReadView(input.Value, slot, binding);
		}

		public void Detach(Direct3D11GraphicsContext context)
		{
			context.ResourceBindings.DetachResourceReadView(slot, binding);
		}
	}

	/// <summary>
	/// Structured buffers use the same buffer attach call as raw buffers.
	/// </summary>
	public class StructuredBufferReadViewResourceProperty : IShaderResourceProperty
	{
		private readonly IDataSink<StructuredBufferReadView> input;
		private readonly int slot;
		private ResourceBindingStageFlags binding;

		public StructuredBufferReadViewResourceProperty(IDataSink<StructuredBufferReadView> input, int slot, ResourceBindingStageFlags binding)
		{
			this.input = input;
			this.slot = slot;
			this.binding = binding;
		}

		public void Attach(Direct3D11GraphicsContext context)
		{
			context.ResourceBindings.AttachBufferReadView(input.Value, slot, binding);
		}

		public void Detach(Direct3D11GraphicsContext context)
		{
			context.ResourceBindings.DetachResourceReadView(slot, binding);
		}
	}

	/// <summary>
	/// Textures of every dimension use AttachTextureReadView and the shared read-view detach.
	/// </summary>
	public class Texture1dReadViewResourceProperty : IShaderResourceProperty
	{
		private readonly IDataSink<Texture1dReadView> input;
		private readonly int slot;
		private ResourceBindingStageFlags binding;

		public Texture1dReadViewResourceProperty(IDataSink<Texture1dReadView> input, int slot, ResourceBindingStageFlags binding)
		{
			this.input = input;
			this.slot = slot;
			this.binding = binding;
		}

		public void Attach(Direct3D11GraphicsContext context)
		{
			context.ResourceBindings.AttachTextureReadView(input.Value, slot, binding);
		}

		public void Detach(Direct3D11GraphicsContext context)
		{
			context.ResourceBindings.DetachResourceReadView(slot, binding);
		}
	}

	public class Texture2dReadViewResourceProperty : IShaderResourceProperty
	{
		private readonly IDataSink<Texture2dReadView> input;
		private readonly int slot;
		private ResourceBindingStageFlags binding;

		public Texture2dReadViewResourceProperty(IDataSink<Texture2dReadView> input, int slot, ResourceBindingStageFlags binding)
		{
			this.input = input;
			this.slot = slot;
			this.binding = binding;
		}

		public void Attach(Direct3D11GraphicsContext context)
		{
			context.ResourceBindings.AttachTextureReadView(input.Value, slot, binding);
		}

		public void Detach(Direct3D11GraphicsContext context)
		{
			context.ResourceBindings.DetachResourceReadView(slot, binding);
		}
	}

	public class Texture3dReadViewResourceProperty : IShaderResourceProperty
	{
		private readonly IDataSink<Texture3dReadView> input;
		private readonly int slot;
		private ResourceBindingStageFlags binding;

		public Texture3dReadViewResourceProperty(IDataSink<Texture3dReadView> input, int slot, ResourceBindingStageFlags binding)
		{
			this.input = input;
			this.slot = slot;
			this.binding = binding;
		}

		public void Attach(Direct3D11GraphicsContext context)
		{
			context.ResourceBindings.AttachTextureReadView(input.Value, slot, binding);
		}

		public void Detach(Direct3D11GraphicsContext context)
		{
			context.ResourceBindings.DetachResourceReadView(slot, binding);
		}
	}

	/// <summary>
	/// Binds the sampler state taken from its sink at the reflected slot for the given stages.
	/// </summary>
	public class SamplerResourceProperty : IShaderResourceProperty
	{
		private readonly IDataSink<SharpDX.Direct3D11.SamplerState> input;
		private readonly int slot;
		private ResourceBindingStageFlags binding;

		public SamplerResourceProperty(IDataSink<SharpDX.Direct3D11.SamplerState> input, int slot, ResourceBindingStageFlags binding)
		{
			this.input = input;
			this.slot = slot;
			this.binding = binding;
		}

		public void Attach(Direct3D11GraphicsContext context)
		{
			context.ResourceBindings.AttachSampler(input.Value, slot, binding);
		}

		public void Detach(Direct3D11GraphicsContext context)
		{

		}
	}
}
