/*
 * Extracts a surface from a 3D density texture with three compute passes of the MarchingSlices
 * effect, limited to the box between MinSliceXYZ and MaxSliceXYZ. InitializeVertices first writes
 * vertex positions and fills a lookup buffer. It then calls the supplied callback to get the
 * vertex count buffer and dispatch arguments, and an indirect dispatch computes the normals.
 * InitializeIndices reads the same lookup buffer to append indices. That lookup buffer is the
 * state linking the two calls, so InitializeVertices must run first, and Dispose returns the
 * buffer to the pool. Both calls do nothing until SetField has supplied a volume.
 */
namespace SeldaVik.Core.DX11.Rendering
{
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SharpDX;
    using SharpDX.Direct3D11;

    public class MarchingSliceGenerator : IComputeGeometryInitializer
    {
        private EffectInstance shader;
        private RenderDevice device;
        /// <summary>
        /// Per-voxel lookup locked from the device resource pool in InitializeVertices and read by
        /// InitializeIndices. It is held until the next InitializeVertices or Dispose.
        /// </summary>
        private DX11StructuredBuffer lookup;

        /// <summary>
        /// Corners of the processed region. Each axis extent, Max minus Min, is divided by 4 with
        /// integer division for the dispatch, so a remainder is dropped; an extent of 30, for
        /// example, gives 7 groups.
        /// </summary>
        public Int3 MinSliceXYZ;
        public Int3 MaxSliceXYZ;
        private IDxTexture3D volume;

        #region Setters

        public Prop Properties { get; set; }

        #endregion

        #region Constructors

        public MarchingSliceGenerator(RenderDevice device)
        {
            this.device = device;
            this.shader = SeldaVik.DX11.EffectManager.Instance.GetInstance(this.device, "generators.MarchingSlices");
            this.variableCache = new VariableCache(shader);
            this.Properties = new Prop();
        }
        #endregion

        #region Dispatch
        /// <summary>
        /// Only stores the volume; the next vertex and index passes read it.
        /// </summary>
        public void SetField(IDxTexture3D volume)
        {
            this.volume = volume;
        }

        #endregion


        #region VariableBuffers

        /// <summary>
        /// Resolves effect variables by semantic and the three technique passes by name once, so
        /// later calls only set values.
        /// </summary>
        private class VariableCache
        {
            public EffectUnorderedAccessViewVariable RWVertexPositionBuffer;
            public EffectUnorderedAccessViewVariable RWVertexLookupBuffer;
            public EffectShaderResourceVariable DensityTexture;
            public EffectScalarVariable DensityTarget;
            public EffectScalarVariable VolumeWidth;
            public EffectScalarVariable VolumeHeight;
            public EffectVectorVariable InvVolumeSize;
            public EffectPass GenerateVertices;
            public EffectPass GenerateNormals;
            public EffectPass GenerateIndices;
            public EffectUnorderedAccessViewVariable RWNormalBuffer;
            public EffectShaderResourceVariable PositionBuffer;
            public EffectShaderResourceVariable PositionCountBuffer;
            public EffectUnorderedAccessViewVariable AppendIndexBuffer;
            public EffectShaderResourceVariable VertexLookupBuffer;
            public EffectVectorVariable MinSliceXYZ;
            public EffectVectorVariable MaxSliceXYZ;


            public VariableCache(EffectInstance instance)
            {
                this.RWVertexPositionBuffer = instance.GetVariableBySemantic("RWVERTEXPOSITIONBUFFER").AsUnorderedAccessView();
                this.RWVertexLookupBuffer = instance.GetVariableBySemantic("RWVERTEXLOOKUPBUFFER").AsUnorderedAccessView();
                this.DensityTarget = instance.GetVariableBySemantic("DENSITYTARGET").AsScalar();
                this.DensityTexture = instance.GetVariableBySemantic("DENSITYTEXTURE").AsShaderResource();
                this.VolumeWidth = instance.GetVariableBySemantic("VOLUMEWIDTH").AsScalar();
                this.VolumeHeight = instance.GetVariableBySemantic("VOLUMEHEIGHT").AsScalar();
                this.InvVolumeSize = instance.GetVariableBySemantic("INVVOLUMESIZE").AsVector();
                this.GenerateVertices = instance.Effect.GetTechniqueByName("GenerateVertices").GetPassByIndex(0);
                this.GenerateNormals = instance.Effect.GetTechniqueByName("GenerateNormals").GetPassByIndex(0);
                this.GenerateIndices = instance.Effect.GetTechniqueByName("GenerateIndices").GetPassByIndex(0);
                this.RWNormalBuffer = instance.GetVariableBySemantic("RWVERTEXNORMALBUFFER").AsUnorderedAccessView();
                this.PositionBuffer = instance.GetVariableBySemantic("VERTEXPOSITIONBUFFER").AsShaderResource();
                this.PositionCountBuffer = instance.GetVariableBySemantic("VERTEXCOUNTBUFFER").AsShaderResource();
                this.AppendIndexBuffer = instance.GetVariableBySemantic("APPENDINDEXBUFFER").AsUnorderedAccessView();
                this.VertexLookupBuffer = instance.GetVariableBySemantic("VERTEXLOOKUPBUFFER").AsShaderResource();
                this.MinSliceXYZ = instance.GetVariableBySemantic("MINSLICEXYZ").AsVector();
                this.MaxSliceXYZ = instance.GetVariableBySemantic("MAXSLICEXYZ").AsVector();
            }
        }
        private VariableCache variableCache;


        #endregion

        #region Public

        public void InitializeVertices(RenderContext context, 
            DX11StructuredBuffer positionBuffer, 
            DX11StructuredBuffer normalsBuffer,
            System.Func<StructuredGeometry> updateVertexArg)
        {
            if (volume == null) return;

            // The lookup holds three uint entries per voxel of the whole volume, even when the
            // slice region is smaller; a 64x64x64 volume needs 786432 entries.
            var voxelCount = volume.Width * volume.Height * volume.Depth;

            // Reciprocal size per axis; a width of 64 gives 0.015625, and a zero dimension gives
            // infinity.
            var invVolumeSize = new Vector3(1.0f / (float)volume.Width, 1.0f / (float)volume.Height, 1.0f / (float)volume.Depth);

            //Create Lookup buffer
            var x = MaxSliceXYZ.X - MinSliceXYZ.X;
            // The slice extents x and y, not the texture size, are what is sent as VolumeWidth and
            // VolumeHeight.
            var y = MaxSliceXYZ.Y - MinSliceXYZ.Y;

            // Returns the previous lookup to the pool before locking a fresh one sized for the
            // current volume, so repeated calls do not keep several buffers locked.
            if (lookup != null) device.ResourcePool.Unlock(lookup);
            lookup = device.ResourcePool.LockStructuredBuffer<uint>(voxelCount * 3, eDxBufferMode.Default).Element;


            // The initial count of 0 resets the position buffer's UAV counter, so this pass starts
            // writing from zero.
            variableCache.RWVertexPositionBuffer.Set(positionBuffer.UnorderedView, 0);
            variableCache.RWVertexLookupBuffer.Set(lookup.UnorderedView);
            variableCache.DensityTexture.SetResource(volume.ShaderView);
            variableCache.DensityTarget.Set(this.Properties.Target);
            variableCache.VolumeWidth.Set(x);
            variableCache.VolumeHeight.Set(y);
            variableCache.InvVolumeSize.Set(invVolumeSize);
            variableCache.MinSliceXYZ.Set(MinSliceXYZ);
            variableCache.MaxSliceXYZ.Set(MaxSliceXYZ);
            
            // Every value above must be set before Apply, because Apply is what pushes them to the
            // device context.
            variableCache.GenerateVertices.Apply(context);

            //Dispatch to create vertices positions and build lookup
            Int3 dim = MaxSliceXYZ-MinSliceXYZ;
            // One thread group per 4 voxels on each axis; extents of 32, 32 and 16 dispatch 8 by 8
            // by 4 groups.
            context.Context.Dispatch(dim.X / 4, dim.Y/4, dim.Z / 4);

            // Unbinds compute resources so the position buffer can be bound for reading in the
            // normals pass.
            context.CleanUpCS();

            //Create vertices' normals
            var structure = updateVertexArg();

            // The callback is called after the vertex pass. Its geometry supplies the vertex count
            // buffer and the indirect dispatch arguments used below.
            variableCache.PositionBuffer.SetResource(positionBuffer.ShaderView);
            variableCache.PositionCountBuffer.SetResource(structure.Vertices.VertexCountBuffer.ShaderView);
            variableCache.RWNormalBuffer.Set(normalsBuffer.UnorderedView);
            // The density and size variables are set again for the normals pass.
            variableCache.DensityTexture.SetResource(volume.ShaderView);
            variableCache.DensityTarget.Set(this.Properties.Target);
            variableCache.VolumeWidth.Set(x);
            variableCache.VolumeHeight.Set(y);
            variableCache.InvVolumeSize.Set( invVolumeSize);

            variableCache.GenerateNormals.Apply(context);

            // Group counts are read on the GPU from the argument buffer at offset 0, so no
            // CPU-side vertex count is needed.
            context.Context.DispatchIndirect(structure.VertexDispatcher.ArgumentBuffer, 0);

            context.CleanUpCS();
        }


        /// <summary>
        /// Must follow InitializeVertices, which creates the lookup buffer bound here.
        /// </summary>
        public void InitializeIndices(RenderContext context, DX11StructuredBuffer indexBuffer)
        {
            if (volume == null) return;

            var voxelCount = volume.Width * volume.Height * volume.Depth;

            var invVolumeSize = new Vector3(1.0f / (float)volume.Width, 1.0f / (float)volume.Height, 1.0f / (float)volume.Depth);

            var x = MaxSliceXYZ.X - MinSliceXYZ.X;
            var y = MaxSliceXYZ.Y - MinSliceXYZ.Y;
            

            // The counter is reset to 0 so indices are appended from the start of the index
            // buffer.
            variableCache.AppendIndexBuffer.Set(indexBuffer.UnorderedView, 0);
            variableCache.VertexLookupBuffer.SetResource(lookup.ShaderView);
            variableCache.DensityTexture.SetResource(volume.ShaderView);
            variableCache.DensityTarget.Set(this.Properties.Target);
            variableCache.VolumeWidth.Set(x);
            variableCache.VolumeHeight.Set(y);
            variableCache.InvVolumeSize.Set(invVolumeSize);
            variableCache.MinSliceXYZ.Set(MinSliceXYZ);
            variableCache.MaxSliceXYZ.Set(MaxSliceXYZ);
            
            variableCache.GenerateIndices.Apply(context);

            //Dispatch to build the indices from the lookup
            Int3 dim = MaxSliceXYZ - MinSliceXYZ;
            // Uses the same thread-group grid as the vertex pass.
            context.Context.Dispatch(dim.X / 4, dim.Y / 4, dim.Z / 4);

            context.CleanUpCS();
        }


        #endregion


        #region Disposer
        /// <summary>
        /// Returns the lookup buffer to the device pool and clears the field, so a second call does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (lookup != null) device.ResourcePool.Unlock(lookup);
            lookup = null;
        }
        #endregion


        public class Prop
        {
            /// <summary>
            /// Density threshold passed to every pass as DensityTarget; it defaults to 0.
            /// </summary>
            public float Target { get; set; }
        }
    }
}
