/*
 * Turns shader descriptors into live Direct3D 11 shader objects. Every request first gets compiled
 * byte code from the byte code builder, then asks the device's resource factory for the matching
 * shader wrapper. When hot reload is on, each created shader also gets a file watcher on its
 * resolved source path. A change only queues a rebuild, and the queued rebuilds run when Flush is
 * called, which swaps the new shader into the existing wrapper so holders of that wrapper need not
 * change.
 */
using SeldaVik.Core.Graphics;
using System;
using SeldaVik.Core.Collections;
using SeldaVik.Core.IO;
using System.Runtime.CompilerServices;

namespace SeldaVik.Graphics.Direct3D11 {
  public class Direct3D11ShaderFactory {

    private readonly Direct3D11GraphicsDevice graphicsDevice;
    private readonly IShaderByteCodeBuilder byteCodeBuilder;

    /// <summary>
    /// Read only when a shader is created, so turning it on later would not add watchers to shaders
    /// that already exist.
    /// </summary>
    private bool hotReload;

    /// <summary>
    /// File watcher events only push work here. Nothing is rebuilt or replaced on the watcher's
    /// side until Flush drains the queue.
    /// </summary>
    private ActionQueue replaceShaderActions = new ActionQueue();

    public Direct3D11ShaderFactory(Direct3D11GraphicsDevice graphicsDevice, IShaderByteCodeBuilder byteCodeBuilder, bool enableHotReload) {
      if (graphicsDevice == null) {
        throw new ArgumentNullException(nameof(graphicsDevice));
      }

      if (byteCodeBuilder == null) {
        throw new ArgumentNullException(nameof(byteCodeBuilder));
      }

      this.graphicsDevice = graphicsDevice;
      this.byteCodeBuilder = byteCodeBuilder;
      this.hotReload = enableHotReload;
    }

    /// <summary>
    /// Get the vertex shader signature. Useful when the default Semantics should be overriden.
    /// </summary>
    /// <param name="shaderDescriptor">Shader descriptor</param>
    /// <returns>Vertex Sahder Signature</returns>
    public byte[] GetVertexShaderSignature(ShaderDescriptor shaderDescriptor) {
      // Returns the complete compiled vertex shader byte code, which serves as the input signature
      // when a binding context is created.
      return byteCodeBuilder.GetByteCode(shaderDescriptor).Data;
    }

    /// <summary>
    /// Precompile shader byte code
    /// </summary>
    /// <param name="shaderDescriptor"></param>
    public void BuildByteCode(ShaderDescriptor shaderDescriptor) {
      byteCodeBuilder.GetByteCode(shaderDescriptor);
    }

    /// <summary>
    /// Loads a vertex shader and retreives the shader signature
    /// </summary>
    /// <param name="shaderDescriptor">Shader descriptor</param>
    /// <returns>an active vertex shader</returns>
    public VertexShaderResource GetVertexShaderWithSignature(ShaderDescriptor shaderDescriptor, out ShaderByteCode vertexSignature) {
      // The byte code is handed back to the caller as well as used to build the shader, so one
      // compile serves both the shader and the input layout signature.
      vertexSignature = byteCodeBuilder.GetByteCode(shaderDescriptor);

      var vertexShader = graphicsDevice.ResourceFactory.CreateVertexShader(vertexSignature);

      // The reload action builds a fresh vertex shader wrapper only to take its inner shader and
      // push it into the existing wrapper, so the object returned below stays the same across
      // reloads.
      AttachFileWatcher(shaderDescriptor, byteCode => vertexShader.UpdateShader(graphicsDevice.ResourceFactory.CreateVertexShader(byteCode).Shader));

      return vertexShader;
    }

    /// <summary>
    /// Flushes all hotreload requests. Needs to be called from the UI Thread
    /// </summary>
    public void Flush() {
      replaceShaderActions.Flush();
    }

    /// <summary>
    /// Does nothing unless hot reload was enabled in the constructor. The watcher is not stored in
    /// a field, so this class never stops or disposes it.
    /// </summary>
    private void AttachFileWatcher(ShaderDescriptor shaderDescriptor, Action<ShaderByteCode> updateAction) {
      if (hotReload) {
        var watcher = new FileWatcher(byteCodeBuilder.ResolveShaderPath(shaderDescriptor));
        // Each change event queues one rebuild, so several saves before a Flush compile the shader
        // that many times. The last successful one is what remains.
        watcher.Changed += (s, a) => { replaceShaderActions.Push(() => {
          try {
            var reloadedByteCode = byteCodeBuilder.GetByteCode(shaderDescriptor);
            updateAction(reloadedByteCode);

          } catch {

          }
          
          }); };
      }

    }


    public object GetShaderResource(ShaderDescriptor shaderDescriptor) {
      ShaderByteCode byteCode = byteCodeBuilder.GetByteCode(shaderDescriptor);

      object resource = null;
      // The descriptor's shader type selects the factory method. Each branch wires up a reload
      // action that recreates the same kind of shader.
      if(shaderDescriptor.ShaderType == ShaderByteCodeType.ComputeShader) {
        var shader = graphicsDevice.ResourceFactory.CreateComputeShader(byteCode);
        AttachFileWatcher(shaderDescriptor, bc => shader.UpdateShader(graphicsDevice.ResourceFactory.CreateComputeShader(bc).Shader));
        _ = shader.Shader;
        resource = shader;
      } else if(shaderDescriptor.ShaderType == ShaderByteCodeType.VertexShader) {
        var shader = graphicsDevice.ResourceFactory.CreateVertexShader(byteCode);
        _ = shader.Shader;        
        resource = shader;
        AttachFileWatcher(shaderDescriptor, bc => shader.UpdateShader(graphicsDevice.ResourceFactory.CreateVertexShader(bc).Shader));
      } else if(shaderDescriptor.ShaderType == ShaderByteCodeType.PixelShader) {
        var shader = graphicsDevice.ResourceFactory.CreatePixelShader(byteCode);
        _ = shader.Shader;        
        resource = shader;
        AttachFileWatcher(shaderDescriptor, bc => shader.UpdateShader(graphicsDevice.ResourceFactory.CreatePixelShader(bc).Shader));
      } else if(shaderDescriptor.ShaderType == ShaderByteCodeType.DomainShader) {
        var shader = graphicsDevice.ResourceFactory.CreateDomainShader(byteCode);
        _ = shader.Shader;
        resource = shader;
        AttachFileWatcher(shaderDescriptor, bc => shader.UpdateShader(graphicsDevice.ResourceFactory.CreateDomainShader(bc).Shader));

      } else if(shaderDescriptor.ShaderType == ShaderByteCodeType.HullShader) {
        var shader = graphicsDevice.ResourceFactory.CreateHullShader(byteCode);
        _ = shader.Shader;
        resource = shader;
        AttachFileWatcher(shaderDescriptor, bc => shader.UpdateShader(graphicsDevice.ResourceFactory.CreateHullShader(bc).Shader));
      } else if(shaderDescriptor.ShaderType == ShaderByteCodeType.GeometryShader) {
        var shader = graphicsDevice.ResourceFactory.CreateGeometryShader(byteCode);
        _ = shader.Shader;
        resource = shader;
        AttachFileWatcher(shaderDescriptor, bc => shader.UpdateShader(graphicsDevice.ResourceFactory.CreateGeometryShader(bc).Shader));
      } else {
        // Reached for any shader type not covered by the six branches above.
        throw new Exception("Invalid Shader type");
      }

      return resource;
    }

  }
}
