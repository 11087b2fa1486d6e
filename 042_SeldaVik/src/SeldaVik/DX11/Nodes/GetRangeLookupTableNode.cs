/*
 * Supplies a lookup table of consecutive indices: Count entries starting at Start Index, plus an
 * immutable raw buffer holding the entry count. A change to either parameter sets a flag through
 * ValueChanged, and the next Update disposes the old buffers and rebuilds both. Between changes,
 * Update leaves the existing buffers in place.
 */
#region Using Statements

using SeldaVik.API;
using SeldaVik.API.DX11; // AutoBinding
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using System;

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

#endregion Using Statements

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(
        Name = "GetRange",
        Category = "LookupTable",
        SubCategory = "",
        SystemName = "flt.dx11.sg.lookuptable.range")]
    public class GetRangeLookupTableNode : ISceneGraphNodeInstance, ILookupTableObject
    {
        #region Fields

        private ISceneGraphNodeContainer container;

        /// <summary>
        /// Any start value, negative ones included, is copied into the table as is.
        /// </summary>
        private INodeParameter<int> startIndex, count;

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

            this.startIndex = container.CreateParameter<int>("Start Index", 0);
            // Both parameters share one handler, so a change to either triggers a rebuild.
            this.startIndex.ValueChanged += valueChanged;

            this.count = container.CreateParameter<int>("Count", 1);
            this.count.ValueChanged += valueChanged;
        }

        /// <summary>
        /// Starts true so that the first Update builds the buffers before any parameter has
        /// changed.
        /// </summary>
        bool rebuild = true;
        private void valueChanged(object sender, EventArgs e)
        {
            rebuild = true;
        }

        /// <summary>
        /// countBuffer is created alongside indexBuffer, so one null check covers both.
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
            if (rebuild)
            {
                Dispose();

                // A count of zero or less produces the null structured buffer with a counter of 0,
                // instead of trying to allocate an empty or negative-length array.
                if (this.count.Value <= 0)
                {
                    indexBuffer = DX11StructuredBuffer.NullBuffer();

                    // counter
                    DataStream stream = new DataStream(16, true, true);
                    // The counter holds 0, matching the empty null table.
                    stream.Write<int>(0);
                    stream.Position = 0;

                    countBuffer =
                    DX11RawBuffer.CreateImmutable(
                    container.RenderDevice, stream,
                    new RawBufferBindings(false, false,
                        eRawBufferWriteMode.None));
                    stream.Dispose();
                    // done
                }
                else
                {
                    // Start 5 with count 3 gives indexes [5, 6, 7] and a counter of 3.
                    int si = this.startIndex.Value;
                    int[] indexes = new int[this.count.Value];
                    for (int i = 0; i < count.Value; i++)
                    {
                        indexes[i] = i + si;
                    }

                    indexBuffer = DX11StructuredBuffer.CreateImmutable<int>(container.RenderDevice, indexes);

                    // counter
                    DataStream stream = new DataStream(16, true, true);
                    // The counter records the entry count; only the first 4 of the 16 bytes are
                    // written, and Position returns to 0 before the buffer reads the stream.
                    stream.Write<int>(this.count.Value);
                    stream.Position = 0;

                    countBuffer =
                    DX11RawBuffer.CreateImmutable(
                    container.RenderDevice, stream,
                    new RawBufferBindings(false, false,
                        eRawBufferWriteMode.None));
                    stream.Dispose();
                }
                // Cleared only after both buffers exist, so later Updates do nothing until a
                // parameter changes again.
                rebuild = false;
            }
            // done
        }

        #endregion ISceneGraphNodeContainer
    }
}
