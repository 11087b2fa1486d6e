/*
 * Holds an effect's compiled byte code and keeps one render host built from it through the factory
 * delegate supplied at construction. Byte code and container can arrive in either order, and
 * whichever arrives second triggers the build, so a host exists only once both are present.
 * LoadBinaryData replaces the byte code and rebuilds the host straight away, and Dispose releases
 * the current host.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Graphics.Direct3D11.Effects {
    /// <summary>
    /// Represents a Node containing an Effect or EffectUnit as binary data.
    /// </summary>
    public class EffectBinaryHostNode : IRootNodeInstance, IBinarySerializable {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;

        /// <summary>
        /// Factory that is given the device, the container and the byte code, and is called again
        /// on every rebuild.
        /// </summary>
        private Func<Direct3D11GraphicsDevice, IRootNodeContainer, Byte[], IRenderHost> renderHostConstructor;
        private IRenderHost renderHost;
        private Byte[] currentByteCode;

        public EffectBinaryHostNode(Direct3D11GraphicsDevice graphicsDevice,
            Func<Direct3D11GraphicsDevice, IRootNodeContainer, Byte[], IRenderHost> renderHostConstructor) {
            this.graphicsDevice = graphicsDevice;
            this.renderHostConstructor = renderHostConstructor;
        }

        public void AssignContainer(IRootNodeContainer container) {
            this.container = container;
            if (currentByteCode != null) {
                this.renderHost = this.renderHostConstructor.Invoke(
                    this.graphicsDevice,
                    container,
                    this.currentByteCode);
            }
        }

        public void Evaluate() {
        }

        public Byte[] BinaryData => this.currentByteCode;

        public void LoadBinaryData(byte[] data) {
            if (data != null) {
                currentByteCode = data;
                // The old host is released before a new one is built, even when no container is
                // set, so until AssignContainer runs the node has no host at all.
                Utilities.SafeDispose(ref this.renderHost);
                if (this.container != null) {
                    this.container.BeginBulkUpdate();
                    // full reconstruct
                    renderHost = this.renderHostConstructor.Invoke(
                        this.graphicsDevice,
                        container,
                        this.currentByteCode);
                    this.container.EndBulkUpdate();
                }
            }
        }

        public void Dispose() {
            Utilities.SafeDispose(ref this.renderHost);
        }
    }
}
