/*
 * Supplies a lookup table with exactly one entry, the value of the Index parameter. Each Update
 * disposes the previous buffers and creates a fresh immutable one-element int structured buffer,
 * together with an immutable raw counter buffer whose first int is 1.
 */
#region Using Statements

using SeldaVik.API;
using SeldaVik.API.DX11; // AutoBinding
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;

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
using SharpDX;

using System;


#endregion Using Statements

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(
        Name = "GetIndex",
        Category = "LookupTable",
        SubCategory = "",
        SystemName = "flt.dx11.sg.lookuptable.elementid")]
    public class GetElementIndex : ISceneGraphNodeInstance, ILookupTableObject
    {
        #region Fields

        private ISceneGraphNodeContainer container;

        /// <summary>
        /// Stored as is; any int, negative ones included, becomes the single table entry.
        /// </summary>
        private INodeParameter<int> elementIndex;

        private DX11StructuredBuffer indexBuffer;
        private DX11RawBuffer countBuffer;

        #endregion Fields

        #region ILookupTableObject

        public DX11StructuredBuffer LookupTable { get { return indexBuffer; } }

        public DX11RawBuffer LookupCounterBuffer
        {
            get
            {
                return countBuffer;
            }
        }

        public bool CustomCounter { get { return true; } }

        #endregion ILookupTableObject

        #region ISceneGraphNodeInstance

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<ILookupTableObject>(this);

            this.elementIndex = container.CreateParameter<int>("Index", 0);
        }

        /// <summary>
        /// countBuffer is always created together with indexBuffer, so one null check covers both.
        /// </summary>
        public void Dispose()
        {
            if (indexBuffer != null)
            {
                this.indexBuffer.Dispose();
                this.indexBuffer = null;
                this.countBuffer.Dispose();
                this.countBuffer = null;
            }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // Buffers are rebuilt on every Update, whether or not the parameter changed.
            Dispose();

            indexBuffer = DX11StructuredBuffer.CreateImmutable<int>(container.RenderDevice, new int[] { this.elementIndex.Value });

            // counter
            DataStream stream = new DataStream(16, true, true);
            // The counter holds 1, the number of entries; only the first 4 of the 16 bytes are
            // written, and Position is reset so the buffer is filled from the start.
            stream.Write<int>(1);
            stream.Position = 0;

            countBuffer =
            DX11RawBuffer.CreateImmutable(
            container.RenderDevice, stream,
            new RawBufferBindings(false, false,
                eRawBufferWriteMode.None));
            // The stream is needed only to fill the immutable buffer and is released right after.
            stream.Dispose();

            // done
        }

        #endregion ISceneGraphNodeContainer
    }
}
