/*
 * Fills a 3D single-channel float texture with noise on the GPU using a compute shader. The
 * constructor creates a constant buffer and a binding table with one constant-buffer slot and one
 * compute write slot. Set sizes the texture and queues a command. When that command runs, Process
 * uploads Data, binds the table, picks the shader from Mode and dispatches over the whole volume,
 * and Result exposes the texture for reading.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SharpDX;
using SharpDX.DXGI;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    public class iqNoiseVolume3d : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private iqNoiseVolumeShaders shaders;

        private DynamicConstantBuffer cbuffer;
        
        private WriteableTexture3d outputVolume;
        private Texture3dUnorderedView outputVolumeWriteView;
        private Texture3dReadView outputVolumeReadView;

        private ResourceBindingTable table;
        
        public Texture3dReadView Result => this.outputVolumeReadView;
        

        
        /// <summary>
        /// Read by Process when the queued command runs, not when Set is called.
        /// </summary>
        public cbData Data;
        public VolumeNoiseMode Mode;


        [StructLayout(LayoutKind.Sequential)]
        public struct cbData
        {
            public Vector3 frequency;
            public float strength;
            public Vector3 offset;
            public float referenceValue;
            public Int3 resolution;
        }

        public iqNoiseVolume3d(Direct3D11GraphicsDevice graphicsDevice, iqNoiseVolumeShaders shaders)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = shaders;
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();
            this.table = new ResourceBindingTableBuilder()
                .AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Compute)
                .AddComputeWriteEntry(0, 1).Build();
            // The constant buffer is never replaced, so its pointer is bound to the table once
            // here and Process only rewrites its contents.
            this.table.SetConstantBuffer(0, 0, this.cbuffer.NativePointer);
        }

        private void Process(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref Data);
            graphicsContext.ResourceBindings.AttachTable(ref this.table);
            graphicsContext.SetComputeState(this.shaders.GetShader(this.Mode));
            // Passes the full volume size, with 8 along each axis, to the dispatch helper.
            graphicsContext.DispatchXYZ(this.outputVolume.Size3, new Int3(8));
            graphicsContext.ResourceBindings.DetachTable(ref this.table);
        }

        
        public void Set(Int3 size)
        {
            if (this.outputVolume != null)
            {
                // A volume of the same size is reused; only a size change disposes the texture and
                // both views.
                if (this.outputVolume.Size3 != size)
                {
                    Utilities.SafeDispose(ref this.outputVolume);
                    Utilities.SafeDispose(ref this.outputVolumeWriteView);
                    Utilities.SafeDispose(ref this.outputVolumeReadView);
                }
            }

            if (this.outputVolume == null)
            {
                this.outputVolume = this.graphicsDevice.ResourceFactory.CreateWriteableVolume(size, Format.R32_Float);
                this.outputVolumeReadView = this.outputVolume.AcquireReadView();
                this.outputVolumeWriteView = this.outputVolume.AcquireUnorderedView();
                // Written only when a new volume is created, which keeps the shader's resolution
                // equal to the texture size.
                this.Data.resolution = this.outputVolume.Size3;
                // The table is reused across recreations, so the new write view replaces the old
                // pointer in slot 0.
                this.table.SetWriteView(0,0, this.outputVolumeWriteView.View.NativePointer, 0);
            }
            
            GraphicsCommand command = default;
            command.Task = this.Process;
            command.Name = "NoiseVolume";
            this.graphicsDevice.CommandEncoder.PushCommand(ref command);
        }



        /// <summary>
        /// The shaders passed in by the caller are not released here.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref cbuffer);
            Utilities.SafeDispose(ref outputVolume);
            Utilities.SafeDispose(ref outputVolumeWriteView);
            Utilities.SafeDispose(ref outputVolumeReadView);
        }
    }
}
