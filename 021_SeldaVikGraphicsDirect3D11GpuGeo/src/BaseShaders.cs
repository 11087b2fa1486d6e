/*
 * Holds two compute shaders from GenerateDispatchCalls.fx: the full dispatch-call entry point and
 * its index-only variant. Create passes a fresh instance to the device's InjectShaders and returns
 * it; the getters hand back the fields as they stand.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class BaseShaders : IDisposable
    {
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref generateDispatchCalls);
            SeldaVik.Core.Utilities.SafeDispose(ref generateDispatchCallsIndex);
        }

        public SharpDX.Direct3D11.ComputeShader GenerateDispatchCalls()
        {
            return generateDispatchCalls;
        }

        public SharpDX.Direct3D11.ComputeShader GenerateDispatchCallsIndex()
        {
            return generateDispatchCallsIndex;
        }

        /// <summary>
        /// Both fields start as null and no other code in this class assigns them, so an instance
        /// built with new instead of Create returns null from both getters.
        /// </summary>
        public static BaseShaders Create(Direct3D11GraphicsDevice graphicsDevice)
        {
            var result = new BaseShaders();
            graphicsDevice.InjectShaders(result);
            return result;
        }

        [SeldaVik.Core.Graphics.ShaderDescriptorAttribute("/fx/modifiers/GenerateDispatchCalls.fx", "CS_GenerateDispatchCalls", Core.Graphics.ShaderByteCodeType.ComputeShader)]
        SharpDX.Direct3D11.ComputeShader generateDispatchCalls = null;
        [SeldaVik.Core.Graphics.ShaderDescriptorAttribute("/fx/modifiers/GenerateDispatchCalls.fx", "CS_GenerateDispatchCalls_IndexOnly", Core.Graphics.ShaderByteCodeType.ComputeShader)]
        SharpDX.Direct3D11.ComputeShader generateDispatchCallsIndex = null;
    }
}
