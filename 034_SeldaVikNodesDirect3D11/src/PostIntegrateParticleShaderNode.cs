/*
 * Keeps compiled compute shader bytes and a ParticleForceFieldRenderer made from them, passing
 * ParticleBehaviourKind.ForceField, the same kind the force field nodes use. LoadBinaryData stores
 * the bytes and, only when a container is set, disposes the current renderer and creates a new one
 * between BeginBulkUpdate and EndBulkUpdate. AssignContainer calls LoadBinaryData again with
 * stored bytes, so loading before or after the container gives the same result. Evaluate does
 * nothing.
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
        Name = "PostIntegrateShader",
        Category = "Direct3D11",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.postintegrate",
        Header = "CodeFile")]
    [Script("HLSL_Effect", "ParticleEffect.fx", "fx")]
    [Generator("hlsl.functiontopostintegrate")]
    [ShaderByteCodeType(ShaderByteCodeType.ComputeShader)]
    public class PostIntegrateParticleShaderNode : IRootNodeInstance, IBinarySerializable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private ParticleForceFieldRenderer renderer;
        /// <summary>
        /// Most recent bytes from LoadBinaryData, served by BinaryData.
        /// </summary>
        private byte[] currentByteCode;

        public PostIntegrateParticleShaderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // Without this, bytes loaded before the container would sit unused.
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
            // Passing null leaves every field as it was.
            if (data != null)
            {
                currentByteCode = data;
                if (container != null)
                {
                    // Releases the old renderer before replacement so none is left undisposed.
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
