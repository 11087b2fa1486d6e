// Stand-in for SharpDX.Direct3D11 (see README.md): views and states keep what they were made from.
namespace SharpDX.Direct3D11
{
    public abstract class ResourceView : DeviceChild
    {
        protected ResourceView(Device device, Resource resource) : base(device)
        {
            Resource = resource;
        }

        public Resource Resource { get; private set; }
    }

    public class ShaderResourceView : ResourceView
    {
        public ShaderResourceView(Device device, Resource resource) : base(device, resource) { }

        public ShaderResourceView(Device device, Resource resource, ShaderResourceViewDescription description) : base(device, resource)
        {
            Description = description;
        }

        public ShaderResourceViewDescription Description { get; private set; }
    }

    public class RenderTargetView : ResourceView
    {
        public RenderTargetView(Device device, Resource resource) : base(device, resource) { }

        public RenderTargetView(Device device, Resource resource, RenderTargetViewDescription description) : base(device, resource)
        {
            Description = description;
        }

        public RenderTargetViewDescription Description { get; private set; }
    }

    public class DepthStencilView : ResourceView
    {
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
    }

    public class SamplerState : DeviceChild
    {
        public SamplerState(Device device, SamplerStateDescription description) : base(device)
        {
            Description = description;
        }

        public SamplerStateDescription Description { get; private set; }
    }

    public class VertexShader : DeviceChild { public VertexShader(Device device) : base(device) { } }
    public class HullShader : DeviceChild { public HullShader(Device device) : base(device) { } }
    public class DomainShader : DeviceChild { public DomainShader(Device device) : base(device) { } }
    public class GeometryShader : DeviceChild { public GeometryShader(Device device) : base(device) { } }
    public class PixelShader : DeviceChild { public PixelShader(Device device) : base(device) { } }
    public class ComputeShader : DeviceChild { public ComputeShader(Device device) : base(device) { } }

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
    }
}
