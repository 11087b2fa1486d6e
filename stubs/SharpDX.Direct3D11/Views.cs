// Stand-in for SharpDX.Direct3D11 (see README.md): views and states keep what they were made from.
using System;

namespace SharpDX.Direct3D11
{
    public abstract class ResourceView : DeviceChild
    {
        protected ResourceView(Device device, Resource resource) : base(device)
        {
            Resource = resource;
        }

        protected ResourceView(IntPtr nativePointer) : base(nativePointer)
        {
            Resource = Original<ResourceView>()?.Resource;
        }

        public Resource Resource { get; private set; }

        public T ResourceAs<T>() where T : Resource
        {
            return (T)Resource;
        }
    }

    public class ShaderResourceView : ResourceView
    {
        /// <summary>A view of the whole texture: its description is filled from the texture's, as Direct3D does.</summary>
        public ShaderResourceView(Device device, Resource resource) : base(device, resource)
        {
            // A multisampled texture still gets the plain Texture2D or Texture2DArray dimension
            // here, whereas Direct3D 11 gives a view made without a description a multisampled
            // dimension.
            var description = new ShaderResourceViewDescription();
            if (resource is Texture1D)
            {
                var d = ((Texture1D)resource).Description;
                description.Format = d.Format;
                description.Dimension = d.ArraySize > 1 ? SharpDX.Direct3D.ShaderResourceViewDimension.Texture1DArray : SharpDX.Direct3D.ShaderResourceViewDimension.Texture1D;
                description.Texture1D.MipLevels = d.MipLevels;
                description.Texture1DArray = new ShaderResourceViewDescription.Texture1DArrayResource { MipLevels = d.MipLevels, ArraySize = d.ArraySize };
            }
            else if (resource is Texture2D)
            {
                var d = ((Texture2D)resource).Description;
                description.Format = d.Format;
                description.Dimension = d.ArraySize > 1 ? SharpDX.Direct3D.ShaderResourceViewDimension.Texture2DArray : SharpDX.Direct3D.ShaderResourceViewDimension.Texture2D;
                description.Texture2D.MipLevels = d.MipLevels;
                description.Texture2DArray = new ShaderResourceViewDescription.Texture2DArrayResource { MipLevels = d.MipLevels, ArraySize = d.ArraySize };
            }
            else if (resource is Texture3D)
            {
                var d = ((Texture3D)resource).Description;
                description.Format = d.Format;
                description.Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.Texture3D;
                description.Texture3D.MipLevels = d.MipLevels;
            }
            else if (resource is Buffer && ((Buffer)resource).Description.StructureByteStride > 0)
            {
                // A structured buffer: the view spans every element, as Direct3D makes it.
                var d = ((Buffer)resource).Description;
                description.Format = SharpDX.DXGI.Format.Unknown;
                description.Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.Buffer;
                description.Buffer.ElementCount = d.SizeInBytes / d.StructureByteStride;
                description.BufferEx.ElementCount = description.Buffer.ElementCount;
            }
            Description = description;
        }

        /// <summary>Wraps the view a pointer stands for; a zero pointer is an empty binding slot.</summary>
        public ShaderResourceView(IntPtr nativePointer) : base(nativePointer) { }

        public ShaderResourceView(Device device, Resource resource, ShaderResourceViewDescription description) : base(device, resource)
        {
            // Buffer and BufferEx share their first and count fields in Direct3D's description.
            if (description.Buffer.FirstElement == 0 && description.Buffer.ElementCount == 0)
            {
                description.Buffer.FirstElement = description.BufferEx.FirstElement;
                description.Buffer.ElementCount = description.BufferEx.ElementCount;
            }
            else if (description.BufferEx.FirstElement == 0 && description.BufferEx.ElementCount == 0)
            {
                description.BufferEx.FirstElement = description.Buffer.FirstElement;
                description.BufferEx.ElementCount = description.Buffer.ElementCount;
            }
            Description = description;
        }

        public ShaderResourceViewDescription Description { get; private set; }
    }

    public class RenderTargetView : ResourceView
    {
        /// <summary>
        /// Without a description, Description stays all zero here; SharpDX reads it back from
        /// Direct3D, which fills it from the resource.
        /// </summary>
        public RenderTargetView(Device device, Resource resource) : base(device, resource) { }

        public RenderTargetView(Device device, Resource resource, RenderTargetViewDescription description) : base(device, resource)
        {
            Description = description;
        }

        public RenderTargetViewDescription Description { get; private set; }
    }

    public class DepthStencilView : ResourceView
    {
        /// <summary>
        /// As for render target views, Description stays zeroed when no description is given.
        /// </summary>
        public DepthStencilView(Device device, Resource resource) : base(device, resource) { }

        public DepthStencilView(Device device, Resource resource, DepthStencilViewDescription description) : base(device, resource)
        {
            Description = description;
        }

        public DepthStencilViewDescription Description { get; private set; }
    }

    public class UnorderedAccessView : ResourceView
    {
        public UnorderedAccessView(Device device, Resource resource) : base(device, resource) { }

        public UnorderedAccessView(Device device, Resource resource, UnorderedAccessViewDescription description) : base(device, resource)
        {
            Description = description;
        }

        public UnorderedAccessViewDescription Description { get; private set; }

        /// <summary>The hidden counter of an append or counter view.</summary>
        internal int Counter;
    }

    public class SamplerState : DeviceChild
    {
        /// <summary>
        /// A new sampler is made on each call and its description goes unchecked, unlike Direct3D
        /// 11, which hands back the existing object for an identical description.
        /// </summary>
        public SamplerState(Device device, SamplerStateDescription description) : base(device)
        {
            Description = description;
        }

        public SamplerStateDescription Description { get; private set; }
    }

    public class VertexShader : DeviceChild
    {
        public VertexShader(Device device) : base(device) { }
        /// <summary>
        /// The bytecode is kept as given with no check, here and in the shader classes below;
        /// Direct3D 11 fails to create a shader from bytecode that is not a compiled shader of that
        /// stage.
        /// </summary>
        public VertexShader(Device device, byte[] shaderBytecode) : base(device) { Bytecode = shaderBytecode; }
        public byte[] Bytecode { get; private set; }
    }
    public class HullShader : DeviceChild
    {
        public HullShader(Device device) : base(device) { }
        public HullShader(Device device, byte[] shaderBytecode) : base(device) { Bytecode = shaderBytecode; }
        public byte[] Bytecode { get; private set; }
    }
    public class DomainShader : DeviceChild
    {
        public DomainShader(Device device) : base(device) { }
        public DomainShader(Device device, byte[] shaderBytecode) : base(device) { Bytecode = shaderBytecode; }
        public byte[] Bytecode { get; private set; }
    }
    public class GeometryShader : DeviceChild
    {
        public GeometryShader(Device device) : base(device) { }
        public GeometryShader(Device device, byte[] shaderBytecode) : base(device) { Bytecode = shaderBytecode; }
        public byte[] Bytecode { get; private set; }
    }
    public class PixelShader : DeviceChild
    {
        public PixelShader(Device device) : base(device) { }
        public PixelShader(Device device, byte[] shaderBytecode) : base(device) { Bytecode = shaderBytecode; }
        public byte[] Bytecode { get; private set; }
    }
    public class ComputeShader : DeviceChild
    {
        public ComputeShader(Device device) : base(device) { }
        public ComputeShader(Device device, byte[] shaderBytecode) : base(device) { Bytecode = shaderBytecode; }
        public byte[] Bytecode { get; private set; }
    }

    public abstract class Asynchronous : DeviceChild
    {
        protected Asynchronous(Device device) : base(device) { }
    }

    public class Query : Asynchronous
    {
        public Query(Device device, QueryDescription description) : base(device)
        {
            Description = description;
        }

        public QueryDescription Description { get; private set; }

        /// <summary>The time a timestamp query recorded at its last End.</summary>
        internal long Timestamp;
    }
}
