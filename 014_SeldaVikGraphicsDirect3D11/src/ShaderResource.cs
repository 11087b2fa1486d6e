/*
 * Wraps a Direct3D 11 shader object and ties its lifetime to the ResourceTracker. Construction
 * registers the shader, and Dispose unregisters and disposes it. UpdateShader swaps the inner
 * shader in place, which is how hot reload replaces a shader without changing the wrapper. One
 * sealed subclass per pipeline stage lets callers and reflection tell the shader kinds apart by
 * type.
 */
using SeldaVik.Core;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Graphics.Direct3D11 {
  public class ShaderResource<TShader> : IDisposable where TShader : DeviceChild {
    private readonly ResourceTracker resourceTracker;

    private TShader shader;
    internal TShader Shader {
      get {
        return shader;
      }
    }

    /// <summary>
    /// The current shader is released through Dispose before the new one is stored, so the old
    /// device object does not stay alive after a reload.
    /// </summary>
    internal void UpdateShader(TShader shader) {
      this.Dispose();

      this.shader = shader;
    }



    internal ShaderResource(TShader shader, ResourceTracker resourceTracker) {
      this.shader = shader;
      this.resourceTracker = resourceTracker;

      this.resourceTracker.RegisterShader(shader);
    }

    /// <summary>
    /// The shader is unregistered first, while the tracker can still hand the live object to its
    /// listeners, and only then disposed.
    /// </summary>
    public void Dispose() {
      resourceTracker.UnRegisterShader(shader);


      Utilities.SafeDispose(ref shader);
    }
  }

  public sealed class ComputeShaderResource : ShaderResource<ComputeShader> {
    internal ComputeShaderResource(ComputeShader shader, ResourceTracker resourceTracker) : base(shader, resourceTracker) {
    }
  }

  public sealed class VertexShaderResource : ShaderResource<VertexShader> {
    internal VertexShaderResource(VertexShader shader, ResourceTracker resourceTracker) : base(shader, resourceTracker) {
    }
  }

  public sealed class DomainShaderResource : ShaderResource<DomainShader> {
    internal DomainShaderResource(DomainShader shader, ResourceTracker resourceTracker) : base(shader, resourceTracker) {
    }
  }

  public sealed class HullShaderResource : ShaderResource<HullShader> {
    internal HullShaderResource(HullShader shader, ResourceTracker resourceTracker) : base(shader, resourceTracker) {
    }
  }

  public sealed class GeometryShaderResource : ShaderResource<GeometryShader> {
    internal GeometryShaderResource(GeometryShader shader, ResourceTracker resourceTracker) : base(shader, resourceTracker) {
    }
  }

  public sealed class PixelShaderResource : ShaderResource<PixelShader> {
    internal PixelShaderResource(PixelShader shader, ResourceTracker resourceTracker) : base(shader, resourceTracker) {
    }
  }
}
