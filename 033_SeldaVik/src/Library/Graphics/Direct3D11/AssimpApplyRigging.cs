/*
 * Skins a RiggedGeometry on the GPU with a compute shader and returns one Geometry per subset,
 * whose position and normal streams are written by that shader. When no bone buffer exists yet,
 * GetGeometry allocates a structured buffer for bone matrices and, for each subset, two raw
 * buffers that are both unordered-access targets and vertex buffers, wrapped in a Geometry that
 * reuses the source index buffer and bounds. On every call it evaluates the animation controllers
 * at the given time, uploads transposed bone matrices, and dispatches the skinning shader once per
 * subset. The returned spread keeps the same Geometry objects across calls, so the data inside
 * them changes without the objects being replaced.
 */
using Assimp;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Nodes.Rigging;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CD3D11 = SharpDX.Direct3D11;
using DX11 = SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class AssimpApplyRigging : IDisposable
    {
        /// <summary>
        /// The shader collection and the constant buffer are created once here and shared by every
        /// dispatch; a null device throws before anything is allocated.
        /// </summary>
        public AssimpApplyRigging(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            skinningShader = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ApplySkinningShaders>(SeldaVik.Core.Graphics.SchaderCollectionStorage.Default);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        Direct3D11GraphicsDevice graphicsDevice;
        ApplySkinningShaders skinningShader;
        /// <summary>
        /// result, positions and normals are parallel spreads indexed by subset: slot i of result
        /// draws from the buffers in slot i of positions and normals.
        /// </summary>
        Spread<Geometry> result = new Spread<Geometry>();
        Spread<ReadWriteRawBuffer> positions = new Spread<ReadWriteRawBuffer>();
        Spread<ReadWriteRawBuffer> normals = new Spread<ReadWriteRawBuffer>();

        private RiggedGeometry currentRiggedGeometry;
        private DynamicStructuredBuffer boneTransformsBuffer;
        private StructuredBufferReadView boneTransformBufferReadView;
        /// <summary>
        /// CPU staging array with one matrix per bone, in the order of BoneNames, copied whole into
        /// boneTransformsBuffer on each call.
        /// </summary>
        private SharpDX.Matrix[] boneTransforms;

        DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Sequential layout keeps the field order fixed for the constant buffer bound at compute
        /// slot 0; count carries a subset's vertex count and writeoffset is always 0 here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct data
        {
            public uint count;
            public uint writeoffset;
        }

        [Metadata("flt.library.graphics.direct3d11.assimp.applyrigging", "ApplyRiggingAnimation", "Direct3D11", 
            SubCategory = "Assimp", Author = "daldetro")]
        [Operator(false)]
        public Spread<Geometry> GetGeometry(RiggedGeometry riggedGeometry, float time)
        {
            if (this.currentRiggedGeometry != riggedGeometry)
            {
                this.Dispose();
                this.currentRiggedGeometry = riggedGeometry;
            }
            // A null geometry skips both this block and the dispatch block, so the spreads are
            // returned as they already are.
            if (this.boneTransformsBuffer == null && this.currentRiggedGeometry != null)
            {
                this.boneTransformsBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<SharpDX.Matrix>(this.currentRiggedGeometry.BoneCount);
                this.boneTransformBufferReadView = this.boneTransformsBuffer.AcquireReadView();
                this.boneTransforms = new SharpDX.Matrix[currentRiggedGeometry.BoneCount];

                result.SliceCount = currentRiggedGeometry.SubsetCount;
                positions.SliceCount = currentRiggedGeometry.SubsetCount;
                normals.SliceCount = currentRiggedGeometry.SubsetCount;

                for (int i = 0; i < result.SliceCount; i++)
                {
                    Geometry srcGeometry = currentRiggedGeometry.subsets[i];

                    // Sized as VertexCount times 12 bytes, e.g. 1000 vertices give 12000 bytes;
                    // the binding lets the shader write the buffer through an unordered view and
                    // the draw read it as a vertex buffer.
                    ReadWriteRawBuffer positionBuffer =new ReadWriteRawBuffer(
                       graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(
                           currentRiggedGeometry.meshSubset[i].VertexCount * SharpDX.Utilities.SizeOf<SharpDX.Vector3>(),
                           new RawBufferBinding(RawBufferReadFlags.ShaderView | RawBufferReadFlags.VertexBuffer, RawBufferWriteMode.UnorderedView),
                           null)
                        );

                    ReadWriteRawBuffer normalBuffer = new ReadWriteRawBuffer(
                        graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(
                            currentRiggedGeometry.meshSubset[i].VertexCount * SharpDX.Utilities.SizeOf<SharpDX.Vector3>(),
                            new RawBufferBinding(RawBufferReadFlags.ShaderView | RawBufferReadFlags.VertexBuffer, RawBufferWriteMode.UnorderedView),
                        null)
                     );

                    // Position3_Normal3 with Array packing matches the two separate streams in
                    // bufferViews below, position in the first and normal in the second.
                    GeometryLayout newLayout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3, VertexLayoutPacking.Array);
                    int newBindingId = this.graphicsDevice.GeometryBindingCache.GetBindingId(newLayout);

                    VertexBufferReadView[] bufferViews = new VertexBufferReadView[2];
                    // VertexSize 12 is one Vector3 of three floats, matching the stride used to
                    // size the buffer; the vertex count is supplied as a CPU value rather than
                    // from a GPU buffer.
                    bufferViews[0] = new VertexBufferReadView()
                    {
                        Buffer = positionBuffer.Buffer,
                        FirstVertexLocation = 0,
                        ShaderReadView = positionBuffer.ReadView,
                        VertexCountView = new VertexCounterView()
                        {
                            VertexCount = currentRiggedGeometry.meshSubset[i].VertexCount,
                            IsInGpuBuffer = false
                        },
                        VertexSize = 12
                    };
                    bufferViews[1] = new VertexBufferReadView()
                    {
                        Buffer = normalBuffer.Buffer,
                        FirstVertexLocation = 0,
                        ShaderReadView = normalBuffer.ReadView,
                        VertexCountView = new VertexCounterView()
                        {
                            VertexCount = currentRiggedGeometry.meshSubset[i].VertexCount,
                            IsInGpuBuffer = false
                        },
                        VertexSize = 12
                    };
                    // Indices and bounding box come unchanged from the source subset, so the
                    // bounds are those of the source geometry, not of the animated pose.
                    Geometry geo = new Geometry(
                        SharpDX.Direct3D.PrimitiveTopology.TriangleList,
                        newLayout,
                        newBindingId,
                        srcGeometry.IndexBufferView,
                        srcGeometry.BoundingBox,
                        bufferViews);

                    result[i]=geo;
                    positions[i] = positionBuffer;
                    normals[i] = normalBuffer;

                }
            }

            if (this.currentRiggedGeometry != null)
            {


                // Traverse returns transforms keyed by node name, and a bone name missing from it
                // makes the indexer throw. Each controller pass writes every slot of
                // boneTransforms, so with several controllers the values from the last one in the
                // list are the ones uploaded.
                for (int animationIndex = 0; animationIndex < this.currentRiggedGeometry.animationControllers.Count; animationIndex++)
                {
                    Dictionary<string, Matrix> combinedTransforms = this.currentRiggedGeometry.animationControllers[animationIndex].Traverse(time);
                    for (int i = 0; i < this.currentRiggedGeometry.BoneNames.Length; i++)
                    {
                        Matrix transform = combinedTransforms[this.currentRiggedGeometry.BoneNames[i]];
                        // Each matrix is transposed before the upload, turning SharpDX's row-major
                        // storage into column order.
                        boneTransforms[i] = Matrix.Transpose(transform);
                    }
                }
                graphicsDevice.GraphicsContext.WriteStructuredBuffer<SharpDX.Matrix>(boneTransformsBuffer, boneTransforms, boneTransforms.Length);

                var gc = graphicsDevice.GraphicsContext;

                // Slots shared by every subset are bound once here: constants at 0, bind pose at
                // 4, bone matrices at 5, bone lookup table at 6; slots 0 to 3 and both write views
                // change per subset inside the loop.
                gc.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
                gc.ResourceBindings.AttachBufferReadView(currentRiggedGeometry.BindPose, 4, ResourceBindingStageFlags.Compute);
                gc.ResourceBindings.AttachBufferReadView(this.boneTransformBufferReadView, 5, ResourceBindingStageFlags.Compute);
                gc.ResourceBindings.AttachBufferReadView(currentRiggedGeometry.BoneLookupTable, 6, ResourceBindingStageFlags.Compute);


                for (int subsetIndex = 0; subsetIndex < result.SliceCount; subsetIndex++)
                {
                    Geometry geometry = currentRiggedGeometry.subsets[subsetIndex];
                    RawBufferReadView positionView;
                    RawBufferReadView normalView;

                    // Input is the source subset's own POSITION and NORMAL streams, which are
                    // never written, so each call skins from the rest pose rather than from the
                    // previous result.
                    geometry.TryGetReadView("POSITION", out positionView);
                    geometry.TryGetReadView("NORMAL", out normalView);


                    data d = new data()
                    {
                        count = (uint)currentRiggedGeometry.meshSubset[subsetIndex].VertexCount,
                        writeoffset = 0
                    };

                    // The constant buffer is rewritten before each dispatch so that dispatch sees
                    // its own subset's vertex count.
                    gc.WriteConstantBuffer<data>(cbuffer, ref d);

                    // Read slots 0 and 1 share numbers with write slots 0 and 1, but one set holds
                    // shader-resource views and the other unordered-access views.
                    gc.ResourceBindings.AttachBufferReadView(positionView, 0, ResourceBindingStageFlags.Compute);
                    gc.ResourceBindings.AttachBufferReadView(normalView, 1, ResourceBindingStageFlags.Compute);
                    gc.ResourceBindings.AttachBufferReadView(currentRiggedGeometry.boneWeightBuffer[subsetIndex], 2, ResourceBindingStageFlags.Compute);
                    gc.ResourceBindings.AttachBufferReadView(currentRiggedGeometry.boneIndexBuffer[subsetIndex], 3, ResourceBindingStageFlags.Compute);
                    gc.ResourceBindings.AttachBufferWriteViewCompute(positions[subsetIndex].WriteView, 0);
                    gc.ResourceBindings.AttachBufferWriteViewCompute(normals[subsetIndex].WriteView, 1);


                    // One dispatch per subset, sized from the subset's vertex count with 128 as
                    // the second argument.
                    gc.SetComputeState(skinningShader.Apply());
                    gc.DispatchX((int)d.count, 128);
                }

                // Clearing the compute read slots and both write views afterwards leaves the
                // output buffers unbound from the compute stage before the returned geometries are
                // drawn.
                gc.ResourceBindings.DetachResourceReadViews(0, 7, ResourceBindingStageFlags.Compute);
                gc.ResourceBindings.DetachWriteViewCompute(0);
                gc.ResourceBindings.DetachWriteViewCompute(1);
            }
            return result;
        }



        public void Dispose()
        {
        }
    }
}
