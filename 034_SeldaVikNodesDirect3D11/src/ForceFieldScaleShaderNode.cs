/*
 * Keeps compiled compute shader bytes and builds a ParticleForceFieldRenderer from them once the
 * node has a container. LoadBinaryData stores the bytes and, when a container is present, disposes
 * any previous renderer and builds a new one inside a container bulk update. AssignContainer
 * replays stored bytes, so bytes loaded before the container arrives are applied at that point.
 * Evaluate does nothing and Dispose releases the renderer.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(
        Name = "ForceFieldScaleShader",
        Category = "Direct3D11",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.forcefieldscale",
        Header = "CodeFile")]
    [Script("HLSL_Effect", "ForceField.fx", "fx")]
    [Generator("hlsl.functiontoforcefieldscale")]
    [ShaderByteCodeType(ShaderByteCodeType.ComputeShader)]
    public class ForceFieldScaleShaderNode : IRootNodeInstance, IBinarySerializable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private ParticleForceFieldRenderer renderer;
        /// <summary>
        /// Last non-null bytes passed to LoadBinaryData, returned by BinaryData and replayed by
        /// AssignContainer.
        /// </summary>
        private byte[] currentByteCode;

        public ForceFieldScaleShaderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // Bytes can be loaded before any container exists; this replay is what gives them a
            // renderer.
            if (currentByteCode != null)
            {
                LoadBinaryData(currentByteCode);
            }
        }

        public void Evaluate()
        {

        }

        public byte[] BinaryData => currentByteCode;

        public void LoadBinaryData(byte[] data)
        {
            // Null input is ignored, leaving both the stored bytes and the current renderer
            // unchanged.
            if (data != null)
            {
                currentByteCode = data;
                if (container != null)
                {
                    // The old renderer is released before its replacement is built, so only one is
                    // ever held.
                    if (renderer != null)
                    {
                        renderer.Dispose();
                        renderer = null;
                    }
                    container.BeginBulkUpdate();
                    renderer = new ParticleForceFieldRenderer(graphicsDevice, container, data, ParticleBehaviourKind.ForceField);
                    container.EndBulkUpdate();
                }
            }
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref renderer);
        }
    }
}
