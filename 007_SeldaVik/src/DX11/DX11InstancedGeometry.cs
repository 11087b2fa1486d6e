/*
 * Wraps an existing geometry with a per-instance vertex buffer so that it can be drawn many times
 * in one call. Bind sets the topology and hands input assembly to a drawer, and Draw delegates to
 * the same drawer. The default drawer is DX11InstancedGeometryDrawer, and AssignDrawer can replace
 * it. InputLayout merges the wrapped geometry's elements with InstanceLayout, so Geometry and
 * InstanceLayout must both be set before the layout is read.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.DX11
{
    public class DX11InstancedGeometry : DX11BaseGeometry
    {
        protected IDX11GeometryDrawer<DX11InstancedGeometry> drawer;
        /// <summary>
        /// True only after the RenderDevice constructor; Dispose frees InstanceBuffer only when it
        /// is true, so copies made by ShallowCopy never dispose an instance buffer.
        /// </summary>
        protected bool ownsvbo = false;


        public IDX11GeometryDrawer<DX11InstancedGeometry> Drawer
        {
            get { return drawer; }
        }

        
        public InputElement[] InstanceLayout { get; set; }

        public DX11InstancedGeometry(RenderDevice device) : base(device,true)
        {
            this.drawer = new DX11InstancedGeometryDrawer();
            this.drawer.Assign(this);
            ownsvbo = true;
        }
        
        /// <summary>
        /// The drawer is shared, not reassigned, so it still reads the instance buffer, the count
        /// and the wrapped geometry from owner.
        /// </summary>
        public DX11InstancedGeometry(DxDevice device, DX11InstancedGeometry owner) : base(device,true)
        {
            this.ownsvbo = false;

            this.device = owner.device;
            this.drawer = owner.drawer;

            this.InputLayout = owner.InputLayout;
            this.Topology = owner.Topology;
            this.Geometry = owner.Geometry;
        }

        /// <summary>
        /// Rebuilt on every read, with the wrapped geometry's per-vertex elements first and the
        /// per-instance elements after them.
        /// </summary>
        public override InputElement[] InputLayout
        {
            get
            {
                List<InputElement> elements = new List<InputElement>();
                elements.AddRange(Geometry.InputLayout);
                elements.AddRange(InstanceLayout);
                return elements.ToArray();
            }
            set
            {
               
            }
        }

        /// <summary>
        /// Assign points the drawer back at this geometry, which its Draw and PrepareInputAssembler
        /// read from.
        /// </summary>
        public void AssignDrawer(IDX11GeometryDrawer<DX11InstancedGeometry> drawer)
        {
            this.drawer = drawer;
            this.drawer.Assign(this);
        }

        public IDxGeometry Geometry { get; set; }
        public SharpDX.Direct3D11.Buffer InstanceBuffer { get; set; }
        public int StartInstanceLocation { get; set; }
        public int InstanceCount { get; set; }
        public int InstanceStride { get; set; }

        /// <summary>
        /// The topology is set here, before the drawer binds the layout and the buffers.
        /// </summary>
        public override void Bind(RenderContext context,InputLayout layout)
        {
            context.Context.InputAssembler.PrimitiveTopology = Topology;
            drawer.PrepareInputAssembler(context,layout);
        }

        public override void Draw(RenderContext context)
        {
            drawer.Draw(context);
        }

        /// <summary>
        /// Only InstanceBuffer is released, and only when it is owned; the wrapped Geometry is not
        /// disposed here.
        /// </summary>
        public override void Dispose()
        {
            if (ownsvbo)
            {
                if (InstanceBuffer != null)
                {
                    InstanceBuffer.Dispose();
                }
            }
        }

        public override IDxGeometry ShallowCopy()
        {
            return new DX11InstancedGeometry(this.device, this); 
        }
    }
}
