/*
 * Builds geometry from a 3D density texture with the MarchingCubes effect in three compute passes.
 * InitializeVertices locks a pooled uint lookup buffer with three entries per texel and runs
 * GenerateVertices over the volume. It then calls the supplied callback to obtain geometry whose
 * vertex count buffer and indirect dispatcher drive the GenerateNormals pass. InitializeIndices
 * reads the lookup buffer left by the last vertex pass, so it must follow InitializeVertices.
 * Properties.Target is the density value passed to every pass, and both methods return immediately
 * while no volume has been set.
 */
using System;

using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.DX11;

using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Core.DX11.Rendering
{
    public class MarchingCubesGenerator : IComputeGeometryInitializer
    {
        EffectInstance shader;
        RenderDevice device;

        /// <summary>
        /// Pool entry owned by this generator between InitializeVertices and Dispose; the index
        /// pass reads it.
        /// </summary>
        DX11StructuredBuffer lookup;
        IDxTexture3D volume;
        Prop properties = null;

        /// <summary>
        /// Replaceable settings object; the passes read Target from whatever instance is current.
        /// </summary>
        public Prop Properties
        {
            get { return properties; }
            set { properties = value; }
        }

        public MarchingCubesGenerator(RenderDevice device)
        {
            this.device = device;
            shader = ShaderManager.Instance.GetShaderInstance(device, "generators.MarchingCubes");
            Properties = new Prop();
        }

        public void SetField(IDxTexture3D volume)
        {
            this.volume = volume;
        }

        public void InitializeVertices(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer,Func<StructuredGeometry> updateVertexArg)
        {
            // Without a volume nothing is written, and the callback is not invoked.
            if (volume == null) return;

            // Texel count of the volume; for a 32*32*32 texture this is 32768.
            int bufferSize = volume.Width * volume.Height * volume.Depth;
            // Per-axis reciprocals of the volume size, e.g. 1/64 = 0.015625 for a 64-wide volume.
            Vector3 invVolume = new Vector3(1.0f/(float)volume.Width,1.0F/(float)volume.Height,1.0F/(float)volume.Depth);

            // Returns the previous lookup buffer before locking a new one, so repeated calls hold
            // only one pool entry.
            if (lookup != null)
            {
                device.ResourcePool.Unlock(lookup);
                
            }
            // Three uints per texel: the 32768-texel example locks 98304 entries.
            lookup = device.ResourcePool.LockStructuredBuffer<uint>(bufferSize * 3).Element;

            shader.SelectTechnique("GenerateVertices");
            shader.SetBySemantic("RWVERTEXPOSITIONBUFFER", positionBuffer.UnorderedView,0);
            shader.SetBySemantic("RWVERTEXLOOKUPBUFFER", lookup.UnorderedView);
            shader.SetBySemantic("DENSITYTEXTURE", volume.ShaderView);
            shader.SetBySemantic("DENSITYTARGET", this.Properties.Target);
            shader.SetBySemantic("VOLUMEWIDTH", volume.Width);
            shader.SetBySemantic("VOLUMEHEIGHT", volume.Height);
            shader.SetBySemantic("INVVOLUMESIZE", invVolume);
            shader.ApplyPass(context, 0);

            // Each axis is divided by 4 with integer division, so a 64-wide volume gives 16 groups
            // along x and a width of 30 gives 7.
            context.Context.Dispatch(volume.Width/4,volume.Height/4,volume.Depth/4);
            context.CleanUpCS();

            // Called between passes so that the returned geometry's vertex count buffer and
            // dispatcher can be used by the normals pass.
            var geom = updateVertexArg();

            shader.SelectTechnique("GenerateNormals");
            shader.SetBySemantic("VERTEXPOSITIONBUFFER", positionBuffer.ShaderView);
            shader.SetBySemantic("VERTEXCOUNTBUFFER", geom.Vertices.VertexCountBuffer.ShaderView);
            shader.SetBySemantic("RWVERTEXNORMALBUFFER", normalsBuffer.UnorderedView);
            shader.SetBySemantic("DENSITYTEXTURE", volume.ShaderView);
            shader.SetBySemantic("DENSITYTARGET", this.Properties.Target);
            shader.SetBySemantic("VOLUMEWIDTH", volume.Width);
            shader.SetBySemantic("VOLUMEHEIGHT", volume.Height);
            shader.SetBySemantic("INVVOLUMESIZE", invVolume);
            shader.ApplyPass(context, 0);

            // The thread count comes from the argument buffer at offset 0, so no vertex count is
            // read back to the CPU.
            context.Context.DispatchIndirect(geom.VertexDispatcher.ArgumentBuffer, 0);
            context.CleanUpCS();
        }

        public void InitializeIndices(RenderContext context, DX11StructuredBuffer indexBuffer)
        {
            // The volume check does not cover the lookup buffer, which is only set by
            // InitializeVertices; calling this first with a volume set reads a null lookup.
            if (volume == null) return;
            Vector3 invVolume = new Vector3(1.0f/(float)volume.Width,1.0F/(float)volume.Height,1.0F/(float)volume.Depth);

            shader.SelectTechnique("GenerateIndices");
            shader.SetBySemantic("APPENDINDEXBUFFER", indexBuffer.UnorderedView, 0);
            shader.SetBySemantic("VERTEXLOOKUPBUFFER", lookup.ShaderView);
            shader.SetBySemantic("DENSITYTEXTURE", volume.ShaderView);
            shader.SetBySemantic("DENSITYTARGET", this.Properties.Target);
            shader.SetBySemantic("VOLUMEWIDTH", volume.Width);
            shader.SetBySemantic("VOLUMEHEIGHT", volume.Height);
            shader.SetBySemantic("INVVOLUMESIZE", invVolume);
            shader.ApplyPass(context, 0);

            // Uses the same per-axis grid as the vertex pass, so both passes cover the same
            // texels.
            context.Context.Dispatch(volume.Width/4, volume.Height/4, volume.Depth/4);
            context.CleanUpCS();
        }

        /// <summary>
        /// Holds the density target, which defaults to 0.
        /// </summary>
        public class Prop
        {
            float delta = 0.0f;
            public float Target
            {
                get { return delta; }
                set { delta = value;}
            }
        }

        public void Dispose()
        {
            if (lookup != null)
            {
                // Gives the lookup buffer back to the device's resource pool and clears the
                // reference so it is not returned twice.
                device.ResourcePool.Unlock(lookup);
                lookup = null;
            }

        }
    }
}
