/*
 * Exposes the output of an upstream compute-geometry node as ordinary drawable geometry whose draw
 * counts stay on the GPU. Each Update first updates the upstream node and sizes writeable vertex
 * buffers to its vertex count. It then runs compute passes of one effect that copy positions,
 * normals and, when present, the first weight channel from the upstream structured buffers into
 * those vertex buffers. The draw is indirect: its argument buffer comes from the upstream
 * geometry, so vertex and index counts are never read back to the CPU. AssignContainer must run
 * first, since it creates the handler, shader, parameters and empty fallback geometry that Update
 * and the geometry getters rely on.
 */
#region Using Statements

using SeldaVik.API;
using SeldaVik.API.DX11; // AutoBinding
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using System;
using System.Linq;

using SVector2 = SharpDX.Vector2;
using SVector3 = SharpDX.Vector3;
using SVector4 = SharpDX.Vector4;
using SMatrix = SharpDX.Matrix;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SharpDX.DXGI;

using EvveTo.Particles;

#endregion Using Statements

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(
        Name = "AsStandardGeometry",
        Category = "Geometry",
        SubCategory = "Compute",
        SystemName = "flt.dx11.sg.csg.asgeometry")]
    public class AsStandardGeometry : ISceneGraphNodeInstance, IGeometryObject
    {
        #region Fields

        /// <summary>
        /// Set once in AssignContainer and supplies the render device and context used by every
        /// later call.
        /// </summary>
        private ISceneGraphNodeContainer container;

        /// <summary>
        /// Link to the upstream compute geometry; when its Interface is null, Update releases all
        /// buffers and the node presents the empty fallback geometry.
        /// </summary>
        private GenericHandler<IComputeGeometryObject> geometryHandler;

        /// <summary>
        /// the main geometry we are manipulating
        /// </summary>
        private DX11VertexBuffer positionBuffer, normalsBuffer, weightsBuffer1;
        /// <summary>
        /// Raw unordered views over the three vertex buffers, used as compute outputs by the copy
        /// passes; wUAV exists only while weightsBuffer1 does.
        /// </summary>
        private UnorderedAccessView nUAV, pUAV, wUAV;
        /// <summary>
        /// One effect that holds both the CopyFloat3 and CopyFloat techniques; Dispose releases it.
        /// </summary>
        private EffectInstance shader;

        /// <summary>
        /// Replaced on every Update that has an upstream geometry, and set to null when the
        /// upstream is disconnected.
        /// </summary>
        private DX11IndirectGeometry mainGeometry;

        /// <summary>
        /// Returned while there is no mainGeometry, so after AssignContainer consumers never
        /// receive null.
        /// </summary>
        private DX11Geometry nullgeometry;

        /// <summary>
        /// When true the draw is non-indexed and uses the per-vertex argument buffer; when false it
        /// uses the upstream index buffer and its indexed arguments.
        /// </summary>
        private INodeParameter<bool> perVertex;
        /// <summary>
        /// Copied onto mainGeometry on each Update, so a change shows after the next rebuild.
        /// </summary>
        private INodeParameter<PrimitiveTopology> topology;

        #endregion Fields

        #region IGeometryObject

        // since we don't modify the geometry in itself we don't derive
        // from the base geometry modifier

        private class DX11NoGeometry : DX11Geometry
        {
            public DX11NoGeometry(DxDevice device) : base(device)
            { }

            /// <summary>
            /// Issues no draw call, so binding this geometry renders nothing.
            /// </summary>
            public override void Draw(RenderContext context)
            {
            }
        }

        public IDxGeometry InitialGeometry
        {
            get
            {
                // Falls back to nullgeometry before the first Update that finds an upstream
                // geometry, and again after a disconnect.
                if (mainGeometry != null)
                    return mainGeometry;
                return nullgeometry;
            }
        }

        public IDxGeometry Geometry
        {
            get
            {
                return InitialGeometry;
            }
            // Assignments are ignored; the exposed geometry is either the one built from the
            // upstream buffers or the empty fallback.
            set
            {
                // do nothing here
            }
        }

        #endregion IGeometryObject

        #region ISceneGraphNodeInstance

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;

            // Registers this instance under IGeometryObject on the container.
            this.container.BindInterface<IGeometryObject>(this);

            this.geometryHandler =
                new GenericHandler<IComputeGeometryObject>(container, null);

            // The effect is looked up by name once; Update selects its techniques pass by pass.
            this.shader = EffectManager.Instance.GetInstance(container.RenderDevice, "modifiers.compute.BuildVertexBuffer");

            this.perVertex = this.container.CreateParameter<bool>("Per vertex", false);
            this.topology = this.container.CreateParameter<PrimitiveTopology>("Topology", PrimitiveTopology.TriangleList);

            this.nullgeometry = new DX11NoGeometry(this.container.RenderDevice);
        }

        public void Dispose()
        {
            // The shader is released unconditionally, so Dispose assumes AssignContainer has run.
            this.shader.Dispose();

            // positionBuffer stands for the whole set: positions, normals and their two views are
            // created together, and the weight pair only alongside them.
            if (this.positionBuffer != null)
            {
                pUAV.Dispose();
                nUAV.Dispose();

                this.positionBuffer.Dispose();
                this.positionBuffer = null;

                this.normalsBuffer.Dispose();
                this.normalsBuffer = null;

                if (weightsBuffer1 != null)
                {
                    wUAV.Dispose();

                    this.weightsBuffer1.Dispose();
                    this.weightsBuffer1 = null;
                }
            }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.geometryHandler.Interface != null)
            {
                RenderContext rc = container.RenderContext;
                // The upstream node is updated first so its structured geometry and counters are
                // current before any copy pass reads them.
                geometryHandler.Interface.Update(parent, settings);
                StructuredGeometry sgeom = this.geometryHandler.Interface.Geometry;

                // First, generate draw call
                sgeom.GenerateDrawCall(container.RenderContext, 1);

                // Build a draw call type for vertices
                // used for writing computed positions into vertex buffer
                sgeom.Vertices.GenerateVertexDrawCall(container.RenderContext);

                // get compute buffer reference
                ComputeVertexGeometry geom = sgeom.Vertices;

                // KISS for the moment, always rebuild buffers if structure changes
                if (this.positionBuffer != null)
                {
                    // A change in vertex count is the only condition that triggers reallocation;
                    // while the count stays the same, buffers and views are reused across Updates.
                    if (this.positionBuffer.VerticesCount != sgeom.Vertices.PositionBuffer.ElementCount)
                    {
                        pUAV.Dispose();
                        nUAV.Dispose();

                        this.positionBuffer.Dispose();
                        this.positionBuffer = null;

                        this.normalsBuffer.Dispose();
                        this.normalsBuffer = null;

                        if (weightsBuffer1 != null)
                        {
                            wUAV.Dispose();
                            wUAV = null;

                            this.weightsBuffer1.Dispose();
                            this.weightsBuffer1 = null;
                        }
                    }
                }

                // new instances/position buffers
                if (this.positionBuffer == null)
                {
                    // Each position is three 32-bit floats, 12 bytes: 1000 upstream vertices give
                    // a 12000-byte buffer, and the raw view below spans 3000 words.
                    this.positionBuffer =
                        DX11VertexBuffer.CreateWriteable(
                        this.container.RenderDevice,
                        sgeom.Vertices.PositionBuffer.ElementCount,
                        12, eVertexBufferWriteMode.StructuredBuffer);

                    this.normalsBuffer =
                        DX11VertexBuffer.CreateWriteable(
                        this.container.RenderDevice,
                        sgeom.Vertices.PositionBuffer.ElementCount,
                        12, eVertexBufferWriteMode.StructuredBuffer);

                    // Raw views address the buffer in 4-byte words, so ElementCount is three words
                    // per vertex. The same description is reused for the weight buffer, with one
                    // word per vertex.
                    UnorderedAccessViewDescription desc = new UnorderedAccessViewDescription()
                    {
                        Format = Format.R32_Typeless,
                        Dimension = UnorderedAccessViewDimension.Buffer,
                        Buffer = new UnorderedAccessViewDescription.BufferResource()
                        {
                            ElementCount = sgeom.Vertices.PositionBuffer.ElementCount * 3,
                            FirstElement = 0,
                            Flags = UnorderedAccessViewBufferFlags.Raw
                        }
                    };

                    pUAV = new UnorderedAccessView(container.RenderDevice.Device, positionBuffer.Buffer, desc);
                    nUAV = new UnorderedAccessView(container.RenderDevice.Device, normalsBuffer.Buffer, desc);

                    // The last argument is the input slot: positions use slot 0, normals 1 and
                    // weights 2, matching the order in which the buffers are added to mainGeometry
                    // below.
                    this.positionBuffer.SetInputElements(new InputElement("POSITION", 0, Format.R32G32B32_Float, 0));
                    this.normalsBuffer.SetInputElements(new InputElement("NORMAL", 0, Format.R32G32B32_Float, 1));

                    // Only the first weight channel is copied, however many the upstream reports;
                    // a count of zero leaves weightsBuffer1 and wUAV null.
                    if (sgeom.Vertices.WeightBufferCount > 0)
                    {
                        this.weightsBuffer1 =
                        DX11VertexBuffer.CreateWriteable(
                        this.container.RenderDevice,
                        sgeom.Vertices.PositionBuffer.ElementCount,
                        4, eVertexBufferWriteMode.StructuredBuffer);
                        this.weightsBuffer1.SetInputElements(
                            new InputElement("TEXCOORD", 0, Format.R32_Float, 2));

                        // For 1000 vertices this gives a 1000-word view over the 4000-byte weight
                        // buffer.
                        desc.Buffer.ElementCount = sgeom.Vertices.PositionBuffer.ElementCount;
                        wUAV = new UnorderedAccessView(container.RenderDevice.Device, weightsBuffer1.Buffer, desc);
                    }
                }

                // Get/Update the main geometry
                this.mainGeometry = new DX11IndirectGeometry(this.container.RenderDevice);
                // Positions and normals go first so they occupy slots 0 and 1; the weight buffer,
                // if any, is appended afterwards to land on slot 2.
                this.mainGeometry.AddVertexBuffers(new DX11VertexBuffer[] { this.positionBuffer, this.normalsBuffer });

                this.mainGeometry.Topology = this.topology.Value;

                // Indexed picks the draw call in DX11IndirectGeometry.Draw and must agree with the
                // argument buffer assigned just below.
                this.mainGeometry.Indexed = !this.perVertex.Value;
			    if (!this.perVertex.Value)
			    {
				    this.mainGeometry.AttachIndexBuffer(sgeom.IndexBuffer);
                    this.mainGeometry.argsBuffer = sgeom.IndexDrawer.ArgumentBuffer;
			    }
			    else
			    {
                    // Non-indexed draws take their counts from the upstream per-vertex argument
                    // buffer, so no index buffer is attached.
                    this.mainGeometry.argsBuffer = sgeom.Vertices.PerVertexDrawer.ArgumentBuffer;
			    }

                if (this.weightsBuffer1 != null)
                    this.mainGeometry.AddVertexBuffers(new DX11VertexBuffer[] { this.weightsBuffer1 });


                //Copy locations
                rc.CleanUpCS();

                // CopyFloat3 stays selected for the normals pass below, which only rebinds its
                // buffers.
                shader.SelectTechnique("CopyFloat3");
                shader.SetBySemantic("ELEMENTCOUNTBUFFER", geom.VertexCountBuffer.ShaderView);
                shader.SetBySemantic("FLOAT3BUFFER", geom.PositionBuffer.ShaderView);
                shader.SetBySemantic("RWVERTEXBUFFER", pUAV);
                shader.ApplyPass(rc, 0);
                // Thread-group counts come from the upstream dispatch argument buffer at offset 0,
                // so each copy follows the GPU-side vertex count without a readback.
                rc.Context.DispatchIndirect(sgeom.VertexDispatcher.ArgumentBuffer, 0);

                // Compute bindings are cleared between passes, so each copy runs only with the
                // views it sets itself.
                rc.CleanUpCS();

                // Copy normals
                shader.SetBySemantic("ELEMENTCOUNTBUFFER", geom.VertexCountBuffer.ShaderView);
                shader.SetBySemantic("FLOAT3BUFFER", geom.NormalsBuffer.ShaderView);
                shader.SetBySemantic("RWVERTEXBUFFER", nUAV);
                shader.ApplyPass(rc, 0);
                rc.Context.DispatchIndirect(sgeom.VertexDispatcher.ArgumentBuffer, 0);

                rc.CleanUpCS();

                // Copy weights
                if (wUAV != null)
                {
                    // Weights are single floats, so this pass switches to CopyFloat and binds
                    // FLOATBUFFER instead of FLOAT3BUFFER.
                    shader.SelectTechnique("CopyFloat");
                    shader.SetBySemantic("ELEMENTCOUNTBUFFER", geom.VertexCountBuffer.ShaderView);
                    shader.SetBySemantic("FLOATBUFFER", geom.GetWeightBuffer(0).ShaderView);
                    shader.SetBySemantic("RWVERTEXBUFFER", wUAV);
                    shader.ApplyPass(rc, 0);
                    rc.Context.DispatchIndirect(sgeom.VertexDispatcher.ArgumentBuffer, 0);

                    rc.CleanUpCS();
                }
            }
            else
            {
                // Clearing mainGeometry makes InitialGeometry return the empty fallback while
                // disconnected.
                mainGeometry = null;
                // clear and dispose currently used geometry
                if (this.positionBuffer != null)
                {
                    pUAV.Dispose();
                    nUAV.Dispose();

                    this.positionBuffer.Dispose();
                    this.positionBuffer = null;
                    this.normalsBuffer.Dispose();
                    this.normalsBuffer = null;
                    if (weightsBuffer1 != null)
                    {
                        wUAV.Dispose();
                        wUAV = null;
                        this.weightsBuffer1.Dispose();
                        this.weightsBuffer1 = null;
                    }
                }
            }
        }

        #endregion ISceneGraphNodeContainer

        /// <summary>
        /// Geometry whose counts live in a GPU argument buffer; Update sets argsBuffer and Indexed
        /// before it can be drawn.
        /// </summary>
        private class DX11IndirectGeometry : DX11Geometry
        {
            public SharpDX.Direct3D11.Buffer argsBuffer;
            public bool Indexed;
            public DX11IndirectGeometry(DxDevice device) : base(device)
            { }

            public override void Draw(RenderContext context)
            {
                // Both calls read their arguments from argsBuffer at byte offset 0; the indexed
                // form also needs the index buffer attached in Update.
                if (Indexed)
                    context.Context.DrawIndexedInstancedIndirect(this.argsBuffer, 0);
                else
                    context.Context.DrawInstancedIndirect(this.argsBuffer, 0);
            }
        }
    }
}
