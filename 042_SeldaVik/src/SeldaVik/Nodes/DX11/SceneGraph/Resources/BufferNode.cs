/*
 * Scene graph nodes that expose a structured GPU buffer of float, float2, float3 or float4 values,
 * with one editable parameter per element. Element Count sets how many element parameters exist.
 * Immutable chooses between a dynamic buffer, created ahead of time and written in place, and an
 * immutable one that is rebuilt from the data. Any change only raises a flag; the Resource getter
 * copies the parameter values into the data array and uploads them the next time the buffer is
 * read.
 */
using System;
using System.Collections.Generic;

using SharpDX;

using SeldaVik.API;
using SeldaVik.API.DX11;

using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.Interfaces;
namespace SeldaVik.Nodes.DX11.SceneGraph.Resources
{
    public class BufferNode<T>: ISceneGraphNodeInstance, IResourceObject where T:struct
    {
        private INodeParameter<int> elementcount;
        private INodeParameter<bool> immut;

        ISceneGraphNodeContainer container;

        List<INodeParameter<T>> elements = new List<INodeParameter<T>>();
        DX11StructuredBuffer buffer;
        /// <summary>
        /// CPU copy sized to Element Count. Resource fills it from elements before each upload.
        /// </summary>
        T[] data;

        /// <summary>
        /// Starts true and is set by any element, count or Immutable change, so the first read of
        /// Resource uploads the data.
        /// </summary>
        private bool invalidate=true;


        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            container.BindInterface<IResourceObject>(this);
            elementcount = this.container.CreateParameter<int>("Element Count", 2);
            elementcount.ValueChanged += new EventHandler(pcount_ValueChanged);
            immut = this.container.CreateParameter<bool>("Immutable",false);
            immut.ValueChanged += new EventHandler(immut_ValueChanged);
            // Must come after immut is created, because SetBuffer reads it.
            SetBuffer();
        }

        /// <summary>
        /// Switching to immutable leaves buffer null until Resource builds it. Switching to dynamic
        /// makes a fresh dynamic buffer for the current count.
        /// </summary>
        private void immut_ValueChanged(object sender, EventArgs e)
        {
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }
            if (immut.Value == false)
                buffer = DX11StructuredBuffer.CreateDynamic<T>(container.RenderDevice, elementcount.Value);
            invalidate = true;
        }

        void pcount_ValueChanged(object sender, EventArgs e)
        {
            // Unsubscribing with a new delegate works because delegates compare by target and
            // method. Parameters are removed by name so SetBuffer can create them again; going
            // from 3 to 2 removes Element 1 to 3 and recreates Element 1 and 2 with default(T).
            elements.ForEach(nc =>
            {
                nc.ValueChanged -= new EventHandler(c_ValueChanged);
                container.RemoveParameter(nc.Name);
            });
            elements.Clear();
            SetBuffer();
        }

        private void SetBuffer()
        {
            // Reallocated to the new count so that indexes 0 to count-1 in Resource line up with
            // elements.
            data = new T[elementcount.Value];
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }
            if (immut.Value == false)
                buffer = DX11StructuredBuffer.CreateDynamic<T>(container.RenderDevice, elementcount.Value);
            else
                buffer = null;
                

            for (int i = 0; i < elementcount.Value; i++)
            {
                var p = container.CreateParameter<T>("Element " + (i+1).ToString(),default(T));
                p.ValueChanged += new EventHandler(c_ValueChanged);
                elements.Add(p);
                // Set inside the loop, so a count of zero leaves the flag as it was.
                invalidate = true;
            }
        }

        void c_ValueChanged(object sender, EventArgs e)
        {
            invalidate = true;
        }



        public void Dispose()
        {
            if (buffer != null)
                buffer.Dispose();
        }


        public IDxShaderResource Resource
        {
            get
            {
                if (invalidate)
                {
                    for (int i = 0; i < elementcount.Value; i++)
                        data[i] = elements[i].Value;
                    // An immutable Direct3D buffer cannot be written after creation, so each
                    // change disposes it and builds a new one from data.
                    if (immut.Value)
                    {
                        if (buffer != null)
                            buffer.Dispose();

                        buffer= DX11StructuredBuffer.CreateImmutable<T>(container.RenderDevice, this.data);
                    }
                    else
                    {
                        // Relies on the dynamic buffer created in SetBuffer or on an Immutable
                        // change when Immutable is false.
                        buffer.WriteData<T>(container.RenderContext, this.data); 
                    }
                    invalidate = false;
                }
                return buffer;
            }
        }

        public void Update(IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
        }
    }


    [SceneGraphNode(Name ="Buffer", Category ="Resources",SubCategory ="float",SystemName ="flt.dx11.sg.res.floatbuffer")]
    public class FloatBufferNode : BufferNode<float>
    {
    }
    [SceneGraphNode(Name = "Buffer", Category = "Resources", SubCategory = "float2", SystemName = "flt.dx11.sg.res.float2buffer")]
    public class Float2BufferNode : BufferNode<Vector2>
    {
    }
    [SceneGraphNode(Name = "Buffer", Category = "Resources", SubCategory = "float3", SystemName = "flt.dx11.sg.res.float3buffer")]
    public class Float3BufferNode : BufferNode<Vector3>
    {
    }
    [SceneGraphNode(Name = "Buffer", Category = "Resources", SubCategory = "float4", SystemName = "flt.dx11.sg.res.float4buffer")]
    public class Float4BufferNode : BufferNode<Vector4>
    {
    }
}
