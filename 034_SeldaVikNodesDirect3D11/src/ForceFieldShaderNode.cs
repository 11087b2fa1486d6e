/*
 * Stores compiled compute shader bytes and keeps one ParticleForceFieldRenderer built from them
 * with ParticleBehaviourKind.ForceField. Bytes can arrive in either order relative to the
 * container: LoadBinaryData builds at once if a container is set, otherwise AssignContainer builds
 * from the stored bytes later. Each rebuild disposes the previous renderer first and runs inside
 * BeginBulkUpdate/EndBulkUpdate on the container. Evaluate is empty and Dispose frees the
 * renderer.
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
        Name = "ForceFieldShader",
        Category = "Direct3D11",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.forcefield",
        Header = "CodeFile")]
    [Script("HLSL_Effect", "ForceField.fx", "fx")]
    [Generator("hlsl.functiontoforcefield")]
    [ShaderByteCodeType(ShaderByteCodeType.ComputeShader)]
    public class ForceFieldShaderNode : IRootNodeInstance, IBinarySerializable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private ParticleForceFieldRenderer renderer;
        /// <summary>
        /// Holds the bytes for BinaryData and for a later AssignContainer replay.
        /// </summary>
        private byte[] currentByteCode;

        public ForceFieldShaderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // Re-runs the load path so bytes set before the container get a renderer now.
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
            // A null array changes nothing.
            if (data != null)
            {
                currentByteCode = data;
                if (container != null)
                {
                    // Disposing first means a rebuild with new bytes never leaves the old renderer
                    // alive.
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
